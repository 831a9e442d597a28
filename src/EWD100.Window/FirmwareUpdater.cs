using System;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;

namespace EWD100
{
    /// <summary>
    /// Sends a firmware file (.enc) to the device's bootloader in the background, reports its
    /// progress in percent, and always leaves a message as its Result: success, or what failed.
    /// </summary>
    public class FirmwareUpdater : BackgroundWorker
    {
        private const byte FirmwareBlock = 0xF4;
        private const int BlockSize = 64;

        private string portName;
        private string fileName;

        public FirmwareUpdater()
        {
            this.WorkerReportsProgress = true;
            this.DoWork += FirmwareUpdater_DoWork;
        }

        /// <summary>
        /// Starts the update. The port is opened by name, so whoever held it must have closed it.
        /// </summary>
        public void Start(string portName, string fileName)
        {
            this.portName = portName;
            this.fileName = fileName;
            RunWorkerAsync();
        }

        private void FirmwareUpdater_DoWork(object sender, DoWorkEventArgs e)
        {
            byte[] firmware;
            try
            {
                firmware = File.ReadAllBytes(this.fileName);
            }
            catch (Exception ex)
            {
                e.Result = "Die Firmware-Datei konnte nicht gelesen werden.\r\n" + ex.Message;
                return;
            }

            // The same line settings as the window's connection: 19200 baud, even parity, 8 data
            // bits, 1 stop bit.
            SerialPort port = new SerialPort(this.portName, 19200, Parity.Even, 8, StopBits.One);
            try
            {
                port.Open();
            }
            catch (Exception ex)
            {
                e.Result = "Die Verbindung konnte nicht aufgebaut werden.\r\n" + ex.Message;
                return;
            }

            try
            {
                ComPortDevice device = new ComPortDevice(port);
                for (int offset = 0; offset < firmware.Length; offset += BlockSize)
                {
                    byte[] block = new byte[Math.Min(BlockSize, firmware.Length - offset)];
                    Array.Copy(firmware, offset, block, 0, block.Length);
                    // Like a program entry, each block gives the device time to write its memory.
                    byte[] answer = device.SendCommandToDevice(FirmwareBlock, block, 10, 50);
                    if (answer.Length == 0)
                    {
                        e.Result = "Der Block ab Byte " + offset + " wurde nicht bestätigt.\r\nDas Firmwareupdate wurde abgebrochen.";
                        return;
                    }
                    ReportProgress((offset + block.Length) * 100 / firmware.Length);
                }
                e.Result = "Das Firmwareupdate wurde erfolgreich durchgeführt.";
            }
            finally
            {
                port.Close();
            }
        }
    }
}
