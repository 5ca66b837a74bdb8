using System.Management;

namespace FirstFloor.ModernUI.App.Tools.WindowsManager
{
    public class OsHelper
    {
        /// <summary>
        /// WMI classes; each name is written as is into a WMI query.
        /// </summary>
        public enum HardwareEnum
        {
            Win32_PnPEntity,
            Win32_OperatingSystem
        }

        /// <summary>
        /// The OS name and version, for example "Microsoft Windows 10 Pro 10.0.19045".
        /// </summary>
        public string OSystem
        {
            get
            {
                using (var searcher = new ManagementObjectSearcher("select Caption,Version from " + HardwareEnum.Win32_OperatingSystem))
                {
                    foreach (ManagementBaseObject item in searcher.Get())
                    {
                        return item["Caption"] + " " + item["Version"];
                    }
                }
                return string.Empty;
            }
        }
    }
}
