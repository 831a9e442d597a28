using System.Collections.Generic;
using System.Management;

namespace EWD100
{
    /// <summary>
    /// A serial port as the system lists it: the name to open and the device's description.
    /// </summary>
    public class COMPortInfo
    {
        /// <summary>
        /// The name to open, such as COM3
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The device's description, such as the name of its USB serial converter
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Asks WMI for the working devices whose caption names a port, such as
        /// "USB Serial Port (COM3)".
        /// </summary>
        public static List<COMPortInfo> GetCOMPortsInfo()
        {
            List<COMPortInfo> comPortInfoList = new List<COMPortInfo>();
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                "SELECT * FROM Win32_PnPEntity WHERE ConfigManagerErrorCode = 0 AND Caption LIKE '%(COM%'");
            foreach (ManagementObject obj in searcher.Get())
            {
                // The port stands in the last brackets of the caption.
                string caption = obj["Caption"].ToString();
                int start = caption.LastIndexOf('(') + 1;
                int end = caption.LastIndexOf(')');
                if (start > 0 && end > start)
                {
                    COMPortInfo comPortInfo = new COMPortInfo();
                    comPortInfo.Name = caption.Substring(start, end - start);
                    comPortInfo.Description = obj["Description"].ToString();
                    comPortInfoList.Add(comPortInfo);
                }
            }
            return comPortInfoList;
        }
    }
}
