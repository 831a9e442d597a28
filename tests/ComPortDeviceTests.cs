/*
 * Plays the device side of a pseudo-terminal pair by hand to check that ComPortDevice returns an
 * empty array when no fitting answer comes, and when its port was never opened.
 */
using System.IO.Ports;
using System.Threading.Tasks;
using EWD100Device;
using Xunit;

namespace EWD100.Tests
{
    /// <summary>
    /// ComPortDevice against a pseudo-terminal whose device side the test plays.
    /// </summary>
    public class ComPortDeviceTests
    {
        /// <summary>
        /// Cases: no answer; the right frame with checksum 0x00 instead of 0x14
        /// (0x02^0x10^0x03^0x05); a valid frame for opcode 0x20.
        /// </summary>
        [Theory]
        [InlineData(new byte[0])]
        [InlineData(new byte[] { 0x02, 0x10, 0x03, 0x00, 0x00, 0x05, 0x00 })]
        [InlineData(new byte[] { 0x02, 0x20, 0x03, 0x00, 0x00, 0x05, 0x24 })]
        public async Task AnswerMissingWrongOrForOtherOpcodeGivesEmptyArray(byte[] answer)
        {
            PseudoTerminal terminal = PseudoTerminal.Open();
            SerialPort port = new SerialPort(terminal.PortName, 19200, Parity.Even, 8, StopBits.One);
            port.Open();
            // Runs on its own task, since the call blocks up to 200 ms (timeout 2) while the test
            // answers.
            Task<byte[]> request = Task.Run(() => new ComPortDevice(port).SendCommandToDevice(0x10, 5, 2));

            byte[] frame = new byte[7];
            terminal.Device.ReadExactly(frame);
            terminal.Device.Write(answer);

            Assert.Equal(new byte[] { 0x02, 0x10, 0x03, 0x00, 0x00, 0x05, 0x14 }, frame);
            Assert.Empty(await request);
            port.Close();
        }

        [Fact]
        public void PortNotOpenGivesEmptyArray()
        {
            SerialPort port = new SerialPort("/dev/null");

            Assert.Empty(new ComPortDevice(port).SendCommandToDevice(0xF0, new byte[0], 1));
        }
    }
}
