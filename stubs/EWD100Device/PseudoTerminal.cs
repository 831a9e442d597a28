// Part of the stand-in for the EWD 100 device, which isn't here: a pseudo-terminal pair whose
// port side System.IO.Ports opens like any serial port, while the device side is read and
// written here.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace EWD100Device
{
    /// <summary>
    /// A pseudo-terminal pair from libc.
    /// </summary>
    public class PseudoTerminal
    {
        private const int ReadWrite = 0x2;
        private const int NoControllingTerminal = 0x100;

        [DllImport("libc", SetLastError = true)]
        private static extern int posix_openpt(int flags);

        [DllImport("libc", SetLastError = true)]
        private static extern int grantpt(int fd);

        [DllImport("libc", SetLastError = true)]
        private static extern int unlockpt(int fd);

        [DllImport("libc", SetLastError = true)]
        private static extern int ptsname_r(int fd, byte[] buffer, UIntPtr length);

        [DllImport("libc", SetLastError = true)]
        private static extern int tcgetattr(int fd, byte[] settings);

        [DllImport("libc", SetLastError = true)]
        private static extern int tcsetattr(int fd, int when, byte[] settings);

        private int fd;

        /// <summary>
        /// The line settings the pair was made with (struct termios, read and written whole)
        /// </summary>
        private byte[] initialSettings = new byte[64];

        /// <summary>
        /// The path of the port side, such as /dev/pts/3
        /// </summary>
        public string PortName { get; private set; }

        /// <summary>
        /// The device side: what the port side writes is read here, and the other way round.
        /// </summary>
        public FileStream Device { get; private set; }

        public static PseudoTerminal Open()
        {
            int fd = posix_openpt(ReadWrite | NoControllingTerminal);
            byte[] name = new byte[128];
            if (fd < 0 || grantpt(fd) != 0 || unlockpt(fd) != 0 || ptsname_r(fd, name, (UIntPtr)name.Length) != 0)
            {
                throw new IOException("No pseudo-terminal: errno " + Marshal.GetLastWin32Error());
            }
            PseudoTerminal terminal = new PseudoTerminal();
            terminal.fd = fd;
            tcgetattr(fd, terminal.initialSettings);
            terminal.PortName = Encoding.ASCII.GetString(name, 0, Array.IndexOf(name, (byte)0));
            terminal.Device = new FileStream(new SafeFileHandle((IntPtr)fd, true), FileAccess.ReadWrite, 0);
            return terminal;
        }

        /// <summary>
        /// Puts the port side back to the settings the pair was made with, once no one holds it
        /// open. A pseudo-terminal drops the even parity that System.IO.Ports sets, and glibc
        /// reports that as a failure unless other settings change too, so a port opened again
        /// with the same settings would fail.
        /// </summary>
        public void ResetSettings()
        {
            byte[] settings = new byte[this.initialSettings.Length];
            tcgetattr(this.fd, settings);
            if (!settings.AsSpan().SequenceEqual(this.initialSettings))
            {
                tcsetattr(this.fd, 0, this.initialSettings);
            }
        }
    }
}
