/*
 * Holds details reported for a device, such as supported tracks and NFC, battery and charging
 * state, version strings, key serial numbers and the serial number, all as strings, so yes/no and
 * numeric values stay text.
 */
namespace FirstFloor.ModernUI.App.Models
{
    /// <summary>
    /// 设备类
    /// </summary>
    public class DeviceInfo
    {
        /// <summary>
        /// Names start lowercase, so name-matched serialization of this type expects exactly these
        /// spellings.
        /// </summary>
        public string productID { get; set; }
        public string formatID { get; set; }
        public string vendorID { get; set; }
        public string isSupportedTrack1 { get; set; }
        public string isSupportedTrack2 { get; set; }
        public string isSupportedTrack3 { get; set; }
        public string isSupportedNfc { get; set; }
        public string batteryPercentage { get; set; }
        public string bootloaderVersion { get; set; }
        public string firmwareVersion { get; set; }
        public string isUsbConnected { get; set; }
        public string isCharging { get; set; }
        public string batteryLevel { get; set; }
        public string hardwareVersion { get; set; }
        public string pinKsn { get; set; }
        public string trackKsn { get; set; }
        public string emvKsn { get; set; }
        public string uid { get; set; }
        public string terminalSettingVersion { get; set; }
        public string deviceSettingVersion { get; set; }
        public string serialNumber { get; set; }
        public string macKsn { get; set; }
    }
} 
