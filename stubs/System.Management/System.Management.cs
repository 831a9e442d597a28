// Stand-in for System.Management (WMI), which only Windows has. It holds only the members that
// EWD100.COMPortInfo calls, and answers from the links in /dev/serial/by-id, where Linux lists USB
// serial devices: each link is a device whose description is the link's name and whose caption
// names the port it points to, as a Windows caption does, e.g. "usb-Name-if00 (/dev/ttyUSB0)".
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    /// <summary>
    /// Lists the serial devices; the query is not read, since the links hold nothing else.
    /// </summary>
    public class ManagementObjectSearcher
    {
        private const string LinkFolder = "/dev/serial/by-id";

        public ManagementObjectSearcher(string queryString)
        {
        }

        public List<ManagementObject> Get()
        {
            List<ManagementObject> devices = new List<ManagementObject>();
            if (!Directory.Exists(LinkFolder))
            {
                return devices;
            }
            foreach (string link in Directory.GetFiles(LinkFolder))
            {
                FileSystemInfo port = new FileInfo(link).ResolveLinkTarget(true);
                if (port != null)
                {
                    ManagementObject device = new ManagementObject();
                    device.Properties["Description"] = Path.GetFileName(link);
                    device.Properties["Caption"] = Path.GetFileName(link) + " (" + port.FullName + ")";
                    devices.Add(device);
                }
            }
            return devices;
        }
    }

    /// <summary>
    /// One device with its properties by name.
    /// </summary>
    public class ManagementObject
    {
        internal Dictionary<string, object> Properties = new Dictionary<string, object>();

        public object this[string propertyName]
        {
            get { return this.Properties[propertyName]; }
        }
    }
}
