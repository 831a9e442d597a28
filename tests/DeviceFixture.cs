using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace EWD100.Tests
{
    /// <summary>
    /// Runs the device stand-in for the tests of one collection, which share its port and the
    /// link that names it, and runs the tool against it as a user does.
    /// </summary>
    public class DeviceFixture : IDisposable
    {
        private Process device;
        private List<string> deviceLines = new List<string>();

        public DeviceFixture()
        {
            this.device = Start("EWD100Device.dll");
            this.device.OutputDataReceived += (sender, e) =>
            {
                lock (this.deviceLines)
                {
                    this.deviceLines.Add(e.Data);
                }
            };
            this.device.BeginOutputReadLine();
            while (this.DeviceLineCount == 0 && !this.device.HasExited)
            {
            }
            this.PortName = this.deviceLines[0];
        }

        /// <summary>
        /// The port side that the stand-in printed
        /// </summary>
        public string PortName { get; private set; }

        /// <summary>
        /// Runs the tool with the arguments under an English locale, whose decimal separator is the
        /// point, and gives what it printed.
        /// </summary>
        public string RunTool(params string[] arguments)
        {
            Process tool = Start("EWD100.dll", arguments);
            string output = tool.StandardOutput.ReadToEnd();
            tool.WaitForExit();
            return output;
        }

        /// <summary>
        /// Whether the stand-in prints the line within a second
        /// </summary>
        public bool DevicePrints(string line)
        {
            for (int i = 0; i < 20; i++)
            {
                lock (this.deviceLines)
                {
                    if (this.deviceLines.Contains(line))
                    {
                        return true;
                    }
                }
                Thread.Sleep(50);
            }
            return false;
        }

        /// <summary>
        /// How many lines the stand-in has printed, read after a while so that all it printed
        /// for a command that just ended counts
        /// </summary>
        public int DeviceLineCount
        {
            get
            {
                Thread.Sleep(300);
                lock (this.deviceLines)
                {
                    return this.deviceLines.Count;
                }
            }
        }

        public void Dispose()
        {
            // SIGTERM lets the stand-in remove its link.
            Process.Start("kill", "-TERM " + this.device.Id).WaitForExit();
            this.device.WaitForExit();
        }

        private static Process Start(string assembly, params string[] arguments)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("dotnet");
            startInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, assembly));
            foreach (string argument in arguments)
            {
                startInfo.ArgumentList.Add(argument);
            }
            startInfo.Environment["LANG"] = "en_US.UTF-8";
            startInfo.RedirectStandardOutput = true;
            return Process.Start(startInfo);
        }
    }

    [CollectionDefinition("Device")]
    public class DeviceCollection : ICollectionFixture<DeviceFixture>
    {
    }
}
