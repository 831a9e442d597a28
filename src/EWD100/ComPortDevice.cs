using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;

namespace EWD100
{
    /// <summary>
    /// Sends one command frame to the device and waits for its answer. A frame, both ways, is
    /// 0x02, the opcode, the number of data bytes, the data and one checksum byte, the XOR of all
    /// bytes before it. The caller opens and closes the port.
    /// </summary>
    public class ComPortDevice
    {
        private const byte StartByte = 0x02;

        private SerialPort port;

        public ComPortDevice(SerialPort port)
        {
            this.port = port;
        }

        /// <summary>
        /// Sends the value as three bytes, high byte first, in two's complement, e.g. -125 goes
        /// out as 0xFF, 0xFF, 0x83.
        /// </summary>
        /// <param name="timeout">How long to wait for the answer, in tenths of a second</param>
        public byte[] SendCommandToDevice(byte opcode, int value, int timeout)
        {
            byte[] data = new byte[] { (byte)(value >> 16), (byte)(value >> 8), (byte)value };
            return SendCommandToDevice(opcode, data, timeout);
        }

        /// <param name="timeout">How long to wait for the answer, in tenths of a second</param>
        public byte[] SendCommandToDevice(byte opcode, byte[] data, int timeout)
        {
            return SendCommandToDevice(opcode, data, timeout, 0);
        }

        /// <summary>
        /// Returns the whole answer frame when one with the same opcode and a right checksum comes
        /// in time; otherwise, and when the port can't be written, an empty array.
        /// </summary>
        /// <param name="timeout">How long to wait for the answer, in tenths of a second</param>
        /// <param name="writeDelay">Milliseconds to wait after sending before reading, while the
        /// device writes its memory</param>
        public byte[] SendCommandToDevice(byte opcode, byte[] data, int timeout, int writeDelay)
        {
            byte[] frame = new byte[data.Length + 4];
            frame[0] = StartByte;
            frame[1] = opcode;
            frame[2] = (byte)data.Length;
            Array.Copy(data, 0, frame, 3, data.Length);
            frame[frame.Length - 1] = Checksum(frame, frame.Length - 1);

            List<byte> received = new List<byte>();
            try
            {
                // An answer left over from an earlier command must not be taken for this one.
                this.port.DiscardInBuffer();
                this.port.Write(frame, 0, frame.Length);
                Thread.Sleep(writeDelay);
                DateTime deadline = DateTime.Now.AddMilliseconds(timeout * 100);
                while (DateTime.Now < deadline)
                {
                    int count = this.port.BytesToRead;
                    if (count == 0)
                    {
                        Thread.Sleep(5);
                        continue;
                    }
                    byte[] buffer = new byte[count];
                    count = this.port.Read(buffer, 0, count);
                    for (int i = 0; i < count; i++)
                    {
                        received.Add(buffer[i]);
                    }
                    byte[] answer = FindAnswer(received, opcode);
                    if (answer != null)
                    {
                        return answer;
                    }
                }
            }
            catch (Exception)
            {
                // A port that isn't open or fails to write or read gives no answer.
            }
            return new byte[0];
        }

        /// <summary>
        /// Looks for a whole frame with the opcode and a right checksum in what has come so far.
        /// Bytes before it, and frames that don't fit, are dropped.
        /// </summary>
        private static byte[] FindAnswer(List<byte> received, byte opcode)
        {
            while (received.Count > 0)
            {
                if (received[0] != StartByte)
                {
                    received.RemoveAt(0);
                    continue;
                }
                if (received.Count < 3 || received.Count < received[2] + 4)
                {
                    // The frame isn't whole yet.
                    return null;
                }
                byte[] frame = received.GetRange(0, received[2] + 4).ToArray();
                if (frame[1] == opcode && Checksum(frame, frame.Length - 1) == frame[frame.Length - 1])
                {
                    return frame;
                }
                received.RemoveAt(0);
            }
            return null;
        }

        private static byte Checksum(byte[] frame, int length)
        {
            byte checksum = 0;
            for (int i = 0; i < length; i++)
            {
                checksum ^= frame[i];
            }
            return checksum;
        }
    }
}
