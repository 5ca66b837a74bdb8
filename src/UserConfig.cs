/*
 * Holds process-wide static settings: a version tag, the device serial number and its hash, SFTP
 * log-upload settings and OTA server values. Setting ProductionMode sets ProductionSFTP, which
 * overwrites the SFTP fields, and then assigns SerialNumber. The SerialNumber setter renames the
 * log file and recomputes SerialNumberSha1. ActualSerialNumber has to be set before ProductionMode
 * becomes true, or the production serial is never applied.
 */
using FirstFloor.ModernUI.App.Log;
using System;
using System.Linq;

namespace FirstFloor.ModernUI.App
{
    public class UserConfig
    {
        /// <summary>
        /// Prefixes "W" to the file version of the running executable; it is read once, when the
        /// class is first used.
        /// </summary>
        public static string FileVersion = $"W{System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Windows.Forms.Application.ExecutablePath).FileVersion}";
        private static string _serialNumber;
        private static bool _productionSftp;
        private static bool _productionMode;
        private static Manager.LastConnectedDevice _lastConnectedDevice;
        /// <summary>
        /// Created lazily on first read, so callers never get null from the getter; assigning null
        /// makes the next read create a fresh instance.
        /// </summary>
        public static Manager.LastConnectedDevice LastConnectedDevice
        {
            get
            {
                if (_lastConnectedDevice == null)
                {
                    _lastConnectedDevice = new Manager.LastConnectedDevice();
                }
                return _lastConnectedDevice;
            }
            set
            {
                _lastConnectedDevice = value;
            }
        }
        public static readonly string OTA_SERVER_URL = @"https://tms-demo.ota-service.example:63357/HSMKeyWebService.svc/";
        public static string SFTPIp = "203.0.113.10";
        public static string SFTPPort = "15022";

        public static string SFTPUserName = "sftpuser1";
        public static string SFTPPassword = "<SFTP_PASSWORD>";
        public static string SFTPRemotePath = @"writable/Genius by Obdator Log(Windows)/";
        public static string ActualSerialNumber { get; set; }

        public static string UpdateSettingsResultFileName = "UpdateSettingsResult.dat";

        public static string TestSerialNumber = "WSC101608777777";
        public static string SerialNumber
        {
            get
            {
                return _serialNumber;
            }
            set
            {
                // Null, empty or whitespace input is ignored, so the previous serial, hash and log
                // file name all stay as they were.
                if (string.IsNullOrWhiteSpace(value))
                {
                    return;
                }
                // The log file is renamed when no serial is set yet or the new value differs.
                // Re-assigning the same serial leaves the log file alone but still recomputes the
                // hash below.
                if (null == _serialNumber || "" == _serialNumber.TrimEnd())
                {
                    Log4netHelper.ChangeLogFileName(value);
                }
                else
                {
                    if (_serialNumber != value)
                    {
                        Log4netHelper.ChangeLogFileName(value);
                    }
                }
                _serialNumber = value;
                // Recomputed on every accepted assignment, so the hash stays in step with the
                // serial set through this property.
                SerialNumberSha1 = Obdator.Genius.Winform.CommonMethod.SDKSecurity.SHA1(_serialNumber);
            }
        }
        public static string SerialNumberSha1 { get; set; }
        public static bool ProductionMode
        {
            get
            {
                return _productionMode;
            }
            set
            {
                _productionMode = value;
                // SFTP settings are switched first, then the serial. Turning production on while
                // ActualSerialNumber is still null leaves the old serial, such as the test number,
                // in place.
                ProductionSFTP = value;
                if (value)
                {
                    SerialNumber = ActualSerialNumber;//the actual serial number information from Device which need call api to get.
                }
                else
                {
                    SerialNumber = TestSerialNumber;
                }
            }
        }
        public static string Port = "8080";
        public static string HttpsPort = "8443";
        public static string LORBETIX_OTA_SERVERURL = "https://tms.ota-service.example:63357/HSMKeyWebService.svc/";
        public static string LORBETIX_OTA_VendorID = "<OTA_VENDOR_ID>";
        public static string LORBETIX_OTA_APPID = "<OTA_APP_ID>";
        public static string LORBETIX_OTA_VendorSecret = "<OTA_VENDOR_SECRET>";
        public static string LORBETIX_OTA_AppSecret = "<OTA_APP_SECRET>";
        public static bool ProductionSFTP
        {
            get
            {
                return _productionSftp;
            }

            // Every assignment overwrites all five SFTP fields. The non-production server and
            // account come from the user config file.
            set
            {
                _productionSftp = value;
                if (_productionSftp)
                {
                    SFTPIp = "s01.log-upload.example";
                    SFTPPort = "7622";
                    SFTPUserName = "log_uploader";
                    SFTPPassword = "<PRODUCTION_SFTP_PASSWORD>";
                    SFTPRemotePath = @"lorbetix_Logs/OBDATORGeniusLog_windows/";
                }
                else
                {
                    // These values are re-read from the user config file on each assignment of
                    // false, while the remote path below is fixed in code and not read from the
                    // file.
                    SFTPIp = ConfigHelperUser.GetNodeValue("SFTPIp");
                    SFTPPort = ConfigHelperUser.GetNodeValue("SFTPPort");

                    SFTPUserName = ConfigHelperUser.GetNodeValue("SFTPUserName");
                    SFTPPassword = ConfigHelperUser.GetNodeValue("SFTPPassword");
                    SFTPRemotePath = @"writable/Genius by Obdator Log(Windows)/";
                }
            }
        }

        public static bool DeleteOldPFX { get;  set; }
    }
}
