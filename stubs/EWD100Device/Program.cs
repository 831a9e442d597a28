// Stand-in for the EWD 100 device, which isn't here. It opens a pseudo-terminal pair, prints the
// port side's path, links it as a USB serial device shows on Linux, and answers ComPortDevice's
// frames as the device would, printing one line for each command that it takes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace EWD100Device
{
    public static class Program
    {
        private const string LinkPath = "/dev/serial/by-id/usb-Elektronische_Widerstandsdekade-if00";

        /// <summary>
        /// The values that the set commands (Opcode.cs) keep, by opcode
        /// </summary>
        private static Dictionary<byte, int> values = new Dictionary<byte, int>();

        /// <summary>
        /// The program table: temperature in tenths and resistance, by index
        /// </summary>
        private static Dictionary<int, int[]> programm = new Dictionary<int, int[]>();

        /// <summary>
        /// What the bootloader has received of a firmware file
        /// </summary>
        private static List<byte> firmware = new List<byte>();

        public static void Main()
        {
            PseudoTerminal terminal = PseudoTerminal.Open();
            Directory.CreateDirectory(Path.GetDirectoryName(LinkPath));
            File.Delete(LinkPath);
            File.CreateSymbolicLink(LinkPath, terminal.PortName);
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => File.Delete(LinkPath)))
            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, context => File.Delete(LinkPath)))
            {
                Console.WriteLine(terminal.PortName);
                Serve(terminal);
            }
        }

        /// <summary>
        /// Reads frames for ever. While no one holds the port side open, reading fails, so it
        /// puts the port's settings back, waits and tries again.
        /// </summary>
        private static void Serve(PseudoTerminal terminal)
        {
            FileStream device = terminal.Device;
            List<byte> received = new List<byte>();
            byte[] buffer = new byte[512];
            while (true)
            {
                int count = 0;
                try
                {
                    count = device.Read(buffer, 0, buffer.Length);
                }
                catch (IOException)
                {
                    terminal.ResetSettings();
                }
                if (count == 0)
                {
                    Thread.Sleep(50);
                    continue;
                }
                for (int i = 0; i < count; i++)
                {
                    received.Add(buffer[i]);
                }
                byte[] frame;
                while ((frame = TakeFrame(received)) != null)
                {
                    byte[] answer = Answer(frame);
                    if (answer != null)
                    {
                        device.Write(answer, 0, answer.Length);
                        device.Flush();
                    }
                }
            }
        }

        /// <summary>
        /// Takes the first whole frame (0x02, opcode, length, data, checksum) out of what has
        /// come; bytes before a start byte are dropped. Null while no frame is whole.
        /// </summary>
        private static byte[] TakeFrame(List<byte> received)
        {
            while (received.Count > 0 && received[0] != 0x02)
            {
                received.RemoveAt(0);
            }
            if (received.Count < 3 || received.Count < received[2] + 4)
            {
                return null;
            }
            byte[] frame = received.GetRange(0, received[2] + 4).ToArray();
            received.RemoveRange(0, frame.Length);
            return frame;
        }

        /// <summary>
        /// Carries out one frame and gives the answer to send, or null for no answer: an unknown
        /// opcode, a wrong length or a wrong checksum.
        /// </summary>
        private static byte[] Answer(byte[] frame)
        {
            byte opcode = frame[1];
            int length = frame[2];
            if (Checksum(frame, frame.Length - 1) != frame[frame.Length - 1])
            {
                return null;
            }
            switch (opcode)
            {
                case 0x10:
                case 0x20:
                case 0x21:
                case 0x22:
                case 0x30:
                case 0x31:
                    if (length != 3)
                    {
                        return null;
                    }
                    values[opcode] = ReadSigned(frame, 3, 3);
                    Console.WriteLine("0x{0:X2} {1}", opcode, values[opcode]);
                    return frame;
                case 0xF0:
                    Console.WriteLine("0xF0");
                    // Bootloader 1.0.300, application 2.1.1000: major, minor, build high, build low
                    return MakeFrame(opcode, new byte[] { 1, 0, 0x01, 0x2C, 2, 1, 0x03, 0xE8 });
                case 0xF1:
                    Console.WriteLine("0xF1");
                    return frame;
                case 0xF2:
                    values.Clear();
                    programm.Clear();
                    firmware.Clear();
                    Console.WriteLine("0xF2");
                    return frame;
                case 0xF3:
                    if (length != 7)
                    {
                        return null;
                    }
                    int index = (frame[3] << 8) + frame[4];
                    programm[index] = new int[] { ReadSigned(frame, 5, 2), ReadSigned(frame, 7, 3) };
                    Console.WriteLine("0xF3 {0} {1} {2}", index, programm[index][0], programm[index][1]);
                    return frame;
                case 0xF4:
                    for (int i = 3; i < 3 + length; i++)
                    {
                        firmware.Add(frame[i]);
                    }
                    Console.WriteLine("0xF4 {0}", firmware.Count);
                    return frame;
                default:
                    return null;
            }
        }

        /// <summary>
        /// A signed number of count bytes, high byte first, in two's complement
        /// </summary>
        private static int ReadSigned(byte[] frame, int start, int count)
        {
            int value = 0;
            for (int i = start; i < start + count; i++)
            {
                value = (value << 8) + frame[i];
            }
            int sign = 1 << (8 * count - 1);
            return (value ^ sign) - sign;
        }

        private static byte[] MakeFrame(byte opcode, byte[] data)
        {
            byte[] frame = new byte[data.Length + 4];
            frame[0] = 0x02;
            frame[1] = opcode;
            frame[2] = (byte)data.Length;
            data.CopyTo(frame, 3);
            frame[frame.Length - 1] = Checksum(frame, frame.Length - 1);
            return frame;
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
