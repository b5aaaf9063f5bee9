using System;
using System.Management;
using System.Text.RegularExpressions;

namespace NorbeVel.Util
{
    /// <summary>
    /// The COM port of a USB-serial converter, found through WMI by its serial number and
    /// description.
    /// </summary>
    public class SerialPortInfo
    {
        /// <summary>
        /// The COM port, e.g. "COM3"; null where no such converter is plugged in.
        /// </summary>
        public string Port { get; private set; }

        /// <summary>
        /// Never throws: a failed WMI query leaves Port null.
        /// </summary>
        public static SerialPortInfo GetPort(string serial, string description)
        {
            var info = new SerialPortInfo();
            try
            {
                using (var searcher = new ManagementObjectSearcher(
                    "SELECT Name, Description, PNPDeviceID FROM Win32_PnPEntity WHERE Name LIKE '%(COM%'"))
                {
                    foreach (ManagementBaseObject device in searcher.Get())
                    {
                        string name = device["Name"] as string ?? string.Empty;
                        string text = name + " " + (device["Description"] as string);
                        string id = device["PNPDeviceID"] as string ?? string.Empty;
                        Match port = Regex.Match(name, @"\((COM\d+)\)");

                        if (port.Success
                            && id.IndexOf(serial, StringComparison.OrdinalIgnoreCase) >= 0
                            && text.IndexOf(description, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            info.Port = port.Groups[1].Value;
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                info.Port = null;
            }
            return info;
        }
    }
}
