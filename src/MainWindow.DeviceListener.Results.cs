using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace FirstFloor.ModernUI.App {
    
    
    /// <summary>
    /// MainWindow
    /// </summary>
    public partial class MainWindow : FirstFloor.ModernUI.Windows.Controls.ModernWindow, FirstFloor.ModernUI.Windows.IContent, System.Windows.Markup.IComponentConnector {
        
        #region MyBBDeviceControllerListener
        private partial class MyBBDeviceControllerListener : Bbpos.BBDevice.ClassicDesktop.BBDeviceControllerListener
        {
            #region Callback of @deviceController.getDeviceInfo

            /// <summary>
            /// Called by the device SDK with the reader's info. Clears the busy indicator, records
            /// and persists the connecting port as the last connected one, updates the serial
            /// numbers and update settings, raises OnReturnDeviceInfoEvent, lists the non-empty
            /// fields and selects a format ID index.
            /// </summary>
            void Bbpos.BBDevice.ClassicDesktop.BBDeviceControllerListener.onReturnDeviceInfo(Dictionary<string, string> deviceInfoData)
            {
                try
                {
                    // Dispatcher.Invoke runs the change on the UI thread and blocks until it is
                    // done, so the busy indicator is cleared before any of the work below.
                    if (mainForm.busyIndicator != null)
                    {
                        mainForm.Dispatcher.Invoke(
                            new Action(
                                () =>
                                {
                                    mainForm.busyIndicator.IsBusy = false;
                                }
                            ));
                    }
                    // The port is saved and persisted before the device info is parsed. If
                    // DictionaryToObject throws, the new port is already on disk, but DeviceInfo,
                    // the serial numbers and the format ID keep their old values.
                    UserConfig.LastConnectedDevice.PortInfo = mainForm.ConnectingPortInfo;
                    mainForm.ConnectedPortInfo = mainForm.ConnectingPortInfo;
                    Obdator.Genius.Winform.CommonMethod.DataPersistence dataPersistence = new Obdator.Genius.Winform.CommonMethod.DataPersistence();
                    dataPersistence.SaveSerializeObject("LastConnectedDevice.dat", UserConfig.LastConnectedDevice);
                    mainForm.DeviceInfo = FirstFloor.ModernUI.App.Tools.TypeConvert.DictionaryToObject<Models.DeviceInfo>(deviceInfoData);
                    UserConfig.ActualSerialNumber = mainForm.DeviceInfo.serialNumber;
                    // ActualSerialNumber always holds the device's own serial. SerialNumber, which
                    // the settings lookup below compares against, uses the device serial only in
                    // production mode; otherwise it uses the configured test serial.
                    if (UserConfig.ProductionMode)
                        UserConfig.SerialNumber = mainForm.DeviceInfo.serialNumber;
                    else
                        UserConfig.SerialNumber = UserConfig.TestSerialNumber;


                    // The update settings are fetched when none exist yet or when they belong to a
                    // different serial. This must come after SerialNumber is assigned, or the
                    // comparison would use the previous device's value.
                    if (mainForm.UpdateSettingsResult == null)
                    {
                        mainForm.GetUpdateSettingsResult();
                    }
                    else if (mainForm.UpdateSettingsResult.SerialNumber != UserConfig.SerialNumber)
                    {
                        mainForm.GetUpdateSettingsResult();
                    }
                    // Subscribers run after DeviceInfo and the serial numbers are set, so they see
                    // the new device's values.
                    if (mainForm.OnReturnDeviceInfoEvent != null)
                    {
                        mainForm.OnReturnDeviceInfoEvent(this, null);
                    }
                    setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onReturnDeviceInfo]");

                    mainForm.uid = deviceInfoData.get("uid");
                    dismissDialog();

                    string isSupportedTrack1 = deviceInfoData.get("isSupportedTrack1");
                    string isSupportedTrack2 = deviceInfoData.get("isSupportedTrack2");
                    string isSupportedTrack3 = deviceInfoData.get("isSupportedTrack3");
                    string bootloaderVersion = deviceInfoData.get("bootloaderVersion");
                    string firmwareVersion = deviceInfoData.get("firmwareVersion");
                    string mainProcessorVersion = deviceInfoData.get("mainProcessorVersion");
                    string coprocessorVersion = deviceInfoData.get("coprocessorVersion");
                    string coprocessorBootloaderVersion = deviceInfoData.get("coprocessorBootloaderVersion");
                    string isUsbConnected = deviceInfoData.get("isUsbConnected");
                    string isCharging = deviceInfoData.get("isCharging");
                    string batteryLevel = deviceInfoData.get("batteryLevel");
                    string batteryPercentage = deviceInfoData.get("batteryPercentage");
                    string hardwareVersion = deviceInfoData.get("hardwareVersion");
                    string productId = deviceInfoData.get("productId");
                    string pinKsn = deviceInfoData.get("pinKsn");
                    string emvKsn = deviceInfoData.get("emvKsn");
                    string trackKsn = deviceInfoData.get("trackKsn");
                    string terminalSettingVersion = deviceInfoData.get("terminalSettingVersion");
                    string deviceSettingVersion = deviceInfoData.get("deviceSettingVersion");
                    // The null-coalesce ensures the Equals calls in the format ID chain never run
                    // on null. A missing "formatID" key therefore selects the default index
                    // instead of throwing.
                    string formatId = deviceInfoData.get("formatID") ?? "";
                    string vendorId = deviceInfoData.get("vendorID");
                    string csn = deviceInfoData.get("csn");
                    string uid = deviceInfoData.get("uid");
                    string serialNumber = deviceInfoData.get("serialNumber");
                    string modelName = deviceInfoData.get("modelName");
                    string macKsn = deviceInfoData.get("macKsn");
                    string nfcKsn = deviceInfoData.get("nfcKsn");
                    string messageKsn = deviceInfoData.get("messageKsn");
                    string bId = deviceInfoData.get("bID");
                    string publicKeyVersion = deviceInfoData.get("publicKeyVersion");

                    string vendorIdAscii = "";
                    // The ASCII form is built only when the vendor ID is non-empty and does not
                    // start with "00". IDs beginning with "00" show only their hex form.
                    if (vendorId != null && !vendorId.Equals("", StringComparison.OrdinalIgnoreCase) && !vendorId.JavaSubString(0, 2).Equals("00", StringComparison.OrdinalIgnoreCase))
                    {
                        vendorIdAscii = UtilsData.hexString2AsciiString(vendorId);
                    }

                    // Only non-empty fields are listed, in the fixed order below; a device
                    // reporting none of them produces an empty status line.
                    string result = "";

                    if (formatId != null && !formatId.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Format ID: " + formatId + System.Environment.NewLine;
                    }
                    if (vendorId != null && !vendorId.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Vender ID: " + vendorId + System.Environment.NewLine;
                    }
                    if (vendorIdAscii != null && !vendorIdAscii.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Vender ID (ASCII): " + vendorIdAscii + System.Environment.NewLine;
                    }
                    if (bootloaderVersion != null && !bootloaderVersion.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Bootloader Version: " + bootloaderVersion + System.Environment.NewLine;
                    }
                    if (firmwareVersion != null && !firmwareVersion.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Firmware Version: " + firmwareVersion + System.Environment.NewLine;
                    }
                    if (mainProcessorVersion != null && !mainProcessorVersion.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Main Processor Version: " + mainProcessorVersion + System.Environment.NewLine;
                    }
                    if (coprocessorVersion != null && !coprocessorVersion.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Coprocessor Version: " + coprocessorVersion + System.Environment.NewLine;
                    }
                    if (coprocessorBootloaderVersion != null && !coprocessorBootloaderVersion.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Coprocessor Bootloader Version: " + coprocessorBootloaderVersion + System.Environment.NewLine;
                    }
                    if (isUsbConnected != null && !isUsbConnected.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "USB Connected: " + isUsbConnected + System.Environment.NewLine;
                    }
                    if (isCharging != null && !isCharging.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Charging: " + isCharging + System.Environment.NewLine;
                    }
                    if (batteryLevel != null && !batteryLevel.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Battery Level: " + batteryLevel + System.Environment.NewLine;
                    }
                    if (batteryPercentage != null && !batteryPercentage.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Battery Percentage: " + batteryPercentage + System.Environment.NewLine;
                    }
                    if (hardwareVersion != null && !hardwareVersion.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Hardware Version: " + hardwareVersion + System.Environment.NewLine;
                    }
                    if (isSupportedTrack1 != null && !isSupportedTrack1.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Track 1 Supported: " + isSupportedTrack1 + System.Environment.NewLine;
                    }
                    if (isSupportedTrack2 != null && !isSupportedTrack2.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Track 2 Supported: " + isSupportedTrack2 + System.Environment.NewLine;
                    }
                    if (isSupportedTrack3 != null && !isSupportedTrack3.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Track 3 Supported: " + isSupportedTrack3 + System.Environment.NewLine;
                    }
                    if (productId != null && !productId.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Product ID: " + productId + System.Environment.NewLine;
                    }
                    if (pinKsn != null && !pinKsn.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "PIN KSN: " + pinKsn + System.Environment.NewLine;
                    }
                    if (emvKsn != null && !emvKsn.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "EMV KSN: " + emvKsn + System.Environment.NewLine;
                    }
                    if (trackKsn != null && !trackKsn.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Track KSN: " + trackKsn + System.Environment.NewLine;
                    }
                    if (terminalSettingVersion != null && !terminalSettingVersion.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Terminal Setting Version: " + terminalSettingVersion + System.Environment.NewLine;
                    }
                    if (deviceSettingVersion != null && !deviceSettingVersion.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Device Setting Version: " + deviceSettingVersion + System.Environment.NewLine;
                    }
                    if (csn != null && !csn.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "CSN: " + csn + System.Environment.NewLine;
                    }
                    if (uid != null && !uid.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "UID: " + uid + System.Environment.NewLine;
                    }
                    if (serialNumber != null && !serialNumber.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Serial Number: " + serialNumber + System.Environment.NewLine;
                    }
                    if (modelName != null && !modelName.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Model Name: " + modelName + System.Environment.NewLine;
                    }
                    if (macKsn != null && !macKsn.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "MAC KSN: " + macKsn + System.Environment.NewLine;
                    }
                    if (nfcKsn != null && !nfcKsn.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "NFC KSN: " + nfcKsn + System.Environment.NewLine;
                    }
                    if (messageKsn != null && !messageKsn.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Message KSN: " + messageKsn + System.Environment.NewLine;
                    }
                    if (bId != null && !bId.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "B ID: " + bId + System.Environment.NewLine;
                    }
                    if (publicKeyVersion != null && !publicKeyVersion.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Public Key Version: " + publicKeyVersion + System.Environment.NewLine;
                    }

                    setStatus(result);

                    // This maps the reported format ID to the index passed to setFormatID. Any
                    // other value, including an empty one from a missing key, falls to the else
                    // branch and gets index 5, the same as "60".
                    if (formatId.Equals("22"))
                    {
                        mainForm.setFormatID(0);
                    }
                    else if (formatId.Equals("36"))
                    {
                        mainForm.setFormatID(1);
                    }
                    else if (formatId.Equals("46"))
                    {
                        mainForm.setFormatID(2);
                    }
                    else if (formatId.Equals("54"))
                    {
                        mainForm.setFormatID(3);
                    }
                    else if (formatId.Equals("55"))
                    {
                        mainForm.setFormatID(4);
                    }
                    else if (formatId.Equals("60"))
                    {
                        mainForm.setFormatID(5);
                    }
                    else if (formatId.Equals("61"))
                    {
                        mainForm.setFormatID(6);
                    }
                    else if (formatId.Equals("64"))
                    {
                        mainForm.setFormatID(7);
                    }
                    else if (formatId.Equals("65"))
                    {
                        mainForm.setFormatID(8);
                    }
                    else
                    {
                        mainForm.setFormatID(5);
                    }

                }
                catch (Exception exception)
                {
                    // Any exception is logged and swallowed. Every step after the failing line is
                    // skipped, including the status text and setFormatID.
                    FirstFloor.ModernUI.App.Log.Log4netHelper.WriteLog("Exception", "" ,exception);
                }

            }
            #endregion

            #region Callback of @deviceController.sendCAPKList
            void Bbpos.BBDevice.ClassicDesktop.BBDeviceControllerListener.onReturnCAPKList(List<Bbpos.BBDevice.ClassicDesktop.CAPK> capkList)
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onReturnCAPKList]");
                string result = "CAPK";
                // An empty list prints just "CAPK". Entries are numbered from 0 in list order. A
                // null list throws, because this method has no try block.
                for (int i = 0; i < capkList.Count; i++)
                {
                    result += System.Environment.NewLine;
                    result = result + i + ": ";
                    result = result + System.Environment.NewLine + "Location: " + capkList[i].location;
                    result = result + System.Environment.NewLine + "RID: " + capkList[i].rid;
                    result = result + System.Environment.NewLine + "Index: " + capkList[i].index;
                    result += System.Environment.NewLine;
                }
                setStatus(result);

            }
            #endregion
            #region Callback of @deviceController.getCAPKDetail
            void Bbpos.BBDevice.ClassicDesktop.BBDeviceControllerListener.onReturnCAPKDetail(Bbpos.BBDevice.ClassicDesktop.CAPK capk)
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onReturnCAPKDetail]");

                string result = "CAPK";
                // A null CAPK is reported as the text "null" instead of failing.
                if (capk != null)
                {
                    result = result + System.Environment.NewLine + "Location: " + capk.location;
                    result = result + System.Environment.NewLine + "RID: " + capk.rid;
                    result = result + System.Environment.NewLine + "Index: " + capk.index;
                    result = result + System.Environment.NewLine + "Exponent: " + capk.exponent;
                    result = result + System.Environment.NewLine + "Modulus: " + capk.modulus;
                    result = result + System.Environment.NewLine + "Checksum: " + capk.checksum;
                    result = result + System.Environment.NewLine + "Size: " + capk.size;
                    result += System.Environment.NewLine;
                }
                else
                {
                    result = result + System.Environment.NewLine + "null";
                    result += System.Environment.NewLine;
                }
                setStatus(result);
            }
            #endregion
            #region Callback of @deviceController.getCAPKLocation
            void Bbpos.BBDevice.ClassicDesktop.BBDeviceControllerListener.onReturnCAPKLocation(String location)
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onReturnCAPKLocation]");
                setStatus("Location: " + location);
            }
            #endregion
            #region Callback of @deviceController.updateCAPK
            void Bbpos.BBDevice.ClassicDesktop.BBDeviceControllerListener.onReturnUpdateCAPKResult(bool isSuccess)
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onReturnUpdateCAPKResult]");
                if (isSuccess == true)
                {
                    setStatus("Update CAPK success");
                }
                else
                {
                    setStatus("Update CAPK fail");
                }
            }
            #endregion


            #region Callback of DeviceController.encryptPin
            void Bbpos.BBDevice.ClassicDesktop.BBDeviceControllerListener.onReturnEncryptPinResult(bool isSuccess, Dictionary<string, string> data)
            {
                setStatus("[onReturnEncryptPinResult]");
                string ksn = data.get("ksn");
                string encryptedPinBlock = data.get("epb");
                string randomNumber = data.get("randomNumber");
                string encryptWorkingKey = data.get("encWorkingKey");
                string errorMessage = data.get("errorMessage");

                String tempResult = "";
                if (isSuccess == true)
                {
                    tempResult = tempResult + "Encrypt PIN success. " + ksn + System.Environment.NewLine;
                }
                else
                {
                    tempResult = tempResult + "Encrypt PIN fail. " + ksn + System.Environment.NewLine;
                }
                // These lines are written whether or not encryption succeeded, so a failure still
                // shows whatever KSN and block values were returned.
                tempResult = tempResult + "KSN: " + ksn + System.Environment.NewLine;
                tempResult = tempResult + "EPB: " + encryptedPinBlock + System.Environment.NewLine;
                tempResult = tempResult + "Random number: " + randomNumber + System.Environment.NewLine;
                tempResult = tempResult + "Encrypted working key: " + encryptWorkingKey + System.Environment.NewLine;
                tempResult = tempResult + "Error message: " + errorMessage;
                setStatus(tempResult);
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onReturnEncryptPinResult]");
                setStatus(String.Format("isSuccess:{0}\r\ndata:{1}", isSuccess, tempResult));
            }
            #endregion

            #region Callback of DeviceController.encryptData
            void Bbpos.BBDevice.ClassicDesktop.BBDeviceControllerListener.onReturnEncryptDataResult(bool isSuccess, Dictionary<string, string> data)
            {
                setStatus("[onReturnEncryptDataResult]");
                String tempResult = "";
                if (isSuccess == true)
                {
                    // Only keys that are present are listed. A successful result with none of them
                    // shows an empty status.
                    if (data.ContainsKey("ksn"))
                    {
                        tempResult = tempResult + "KSN : " + data.get("ksn") + "\n";
                    }
                    if (data.ContainsKey("randomNumber"))
                    {
                        tempResult = tempResult + "Random Number : " + data.get("randomNumber") + "\n";
                    }
                    if (data.ContainsKey("encData"))
                    {
                        tempResult = tempResult + "Encrypted Data : " + data.get("encData") + "\n";
                    }
                    if (data.ContainsKey("mac"))
                    {
                        tempResult = tempResult + "MAC : " + data.get("mac") + "\n";
                    }
                    setStatus(tempResult);
                }
                else
                {
                    tempResult = "Encrypt Data Failed";
                    // Without an "errorMessage" key only "Encrypt Data Failed" is shown. The
                    // message is appended with no separator.
                    if (data.ContainsKey("errorMessage"))
                    {
                        tempResult = tempResult + "Error message: " + data.get("errorMessage");
                    }
                    setStatus(tempResult);
                }
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onReturnEncryptPinResult]");
                setStatus(String.Format("isSuccess:{0}\r\ndata:{1}", isSuccess, tempResult));
            }
            #endregion

            #region Callback of DeviceController.injectSessionKey
            void Bbpos.BBDevice.ClassicDesktop.BBDeviceControllerListener.onReturnInjectSessionKeyResult(bool isSuccess, Dictionary<string, string> data)
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onReturnInjectSessionKeyResult]");
                String tempResult = "";
                if (isSuccess == true)
                {
                    tempResult = "Inject Session Key success";
                    setStatus(tempResult);
                    // An empty data dictionary on success triggers injection of the next session
                    // key and ends here. Non-empty data on success only shows the status, and a
                    // failure stops the chain.
                    if (data.Count == 0)
                    {
                        mainForm.injectNextSessionKeyByAPI();
                        return;
                    }
                }
                else
                {
                    tempResult = "Inject Session Key failed";
                    // The error message is appended even if the key is absent, so its text depends
                    // on what data.get returns for a missing key.
                    tempResult = tempResult + System.Environment.NewLine + "Error message: " + data.get("errorMessage");
                    setStatus(tempResult);
                }
            }
            #endregion

            #region Callback of DeviceController.sendEmvReportListCommand
            void Bbpos.BBDevice.ClassicDesktop.BBDeviceControllerListener.onReturnEmvReportList(Dictionary<string, string> data)
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onReturnEmvReportList]");
                string result = "EMV report list" + System.Environment.NewLine;

                // Keys are sorted with the default string comparer, which is culture-sensitive,
                // not ordinal.
                List<string> tlvList = new List<string>(data.Keys).ToList();
                tlvList.Sort();

                foreach (string tag in tlvList)
                {
                    String value = data.get(tag);

                    result = result + tag + ": " + value + System.Environment.NewLine;
                }

                setStatus(result);
            }
            #endregion
            #region Callback of DeviceController.sendEmvReportCommand
            /// <summary>
            /// Decodes the TLV report and lists its tags in sorted order, expanding the EMV report
            /// template one level.
            /// </summary>
            void Bbpos.BBDevice.ClassicDesktop.BBDeviceControllerListener.onReturnEmvReport(String tlv)
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onReturnEmvReport]");
                string result = "Emv report" + System.Environment.NewLine;

                Dictionary<string, string> tags = Bbpos.BBDevice.ClassicDesktop.BBDeviceController.decodeTlv(tlv);

                List<string> tlvList = new List<string>(tags.Keys).ToList();
                tlvList.Sort();
                foreach (string tag in tlvList)
                {
                    // A tag is kept if it has no lowercase letter, or if its uppercase form is not
                    // also a key. When decodeTlv returns the same tag in both cases, only the
                    // uppercase entry is listed. For example, with "5f20" and "5F20" both present,
                    // only "5F20" is printed; a lone "9f26" is still printed.
                    if (!Regex.Match(tag, ".*[a-z].*").Success || !tags.ContainsKey(tag.ToUpper()))
                    {
                        String value = tags.get(tag);

                        result = result + tag + ": " + value + "\n";

                        // Only this template is opened, and only one level deep. Its inner tags
                        // use the same lowercase filter and are appended after the template's own
                        // value line.
                        if (tag.ToUpper().Equals(TagList.EMV_REPORT_TEMPLATE, StringComparison.OrdinalIgnoreCase))
                        {
                            Dictionary<string, string> templateTags = Bbpos.BBDevice.ClassicDesktop.BBDeviceController.decodeTlv(value);

                            List<string> templateTagList = new List<string>(templateTags.Keys).ToList();
                            templateTagList.Sort();
                            foreach (String templateTag in templateTagList)
                            {
                                // Same rule as for the outer tags: a lowercase key is dropped when
                                // its uppercase twin exists in the template.
                                if (!Regex.Match(templateTag, ".*[a-z].*").Success || !templateTags.ContainsKey(templateTag.ToUpper()))
                                {
                                    String templateValue = templateTags.get(templateTag);

                                    result = result + System.Environment.NewLine + templateTag + ": " + templateValue;
                                }
                            }
                        }
                    }
                }
                setStatus(result);
            }
            #endregion

            #region Callback of @deviceController.startEmv
            /// <summary>
            /// Called by the SDK when an EMV transaction ends. Records the result and flow state,
            /// fills CurTransactionResultToPos for the POS, and completes the transaction once the
            /// shared counter reaches 2. Exceptions in the main part go to ExceptionTransaction.
            /// </summary>
            void Bbpos.BBDevice.ClassicDesktop.BBDeviceControllerListener.onReturnTransactionResult(Bbpos.BBDevice.ClassicDesktop.TransactionResult transResult)
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onReturnTransactionResult]");

                setStatus(transResult+"");
                // Elapsed milliseconds since MainWindow.startTime; this is only meaningful if
                // startTime was set when the transaction began.
                setStatus("Time used: " + (UtilsData.CurrentTimeMillis() - MainWindow.startTime) + "ms");

                // This is stored before the try block, so the card-removed check below reads the
                // result even if a later step throws.
                _currentTransactionResult = transResult;

                // Both status fields are updated before any early return below, so they reflect
                // the returned result on every path.
                ObdatorStatus.CurrenTransactionFlowState = TransactionFlowState.OnReturnTransactionResult;
                ObdatorStatus.CurrentBbDeviceControllerListenerStatus = BBDeviceControllerListenerStatus.OnReturnTransactionResult;
                

                try
                {
                    if (mainForm.curPaymentMethod == PaymentMethod.PaymentMethodApplePaySale || mainForm.curPaymentMethod == PaymentMethod.PaymentMethodAndroidPay)
                    {
                        if (mainForm.curPaymentMethod == PaymentMethod.PaymentMethodApplePaySale || mainForm.curPaymentMethod == PaymentMethod.PaymentMethodAndroidPay)
                        {
                            // On the Apple Pay / Android Pay path, the result is forced to
                            // "Terminated" only when isApplePayStartEMV is false; otherwise
                            // nothing is done. This path never touches the completion counter.
                            if (mainForm.isApplePayStartEMV == false)
                            {
                                mainForm.CurTransactionResultToPos.Status = "Terminated";
                                mainForm.CurTransactionResultToPos.ErrorMessage = "transaction terminated";

                                // Without TransactionDetails the method returns after marking the
                                // result terminated, but before setting ValidationKey and before
                                // CompleteTransaction.
                                if (mainForm.TransactionDetails == null)
                                    return;
                                mainForm.CurTransactionResultToPos.ValidationKey = mainForm.TransactionDetails.ValidationKey;
                                mainForm.CompleteTransaction();
                            }
                        }
                    }
                    else if (mainForm.emvRefund)
                    {
                        // A refund flagged by emvRefund returns here. It leaves
                        // CurTransactionResultToPos unchanged and skips the completion counter.
                        return;

                    }
                    else
                    {
                        // The status starts as the enum name. The CARD_REMOVED branch overwrites
                        // it with "DECLINED".
                        mainForm.CurTransactionResultToPos.Status = transResult.ToString();
                        if (transResult == Bbpos.BBDevice.ClassicDesktop.TransactionResult.APPROVED)
                        {
                            if (mainForm.CurTransactionResultToPos.AdditionalParameters == null)
                            {
                                mainForm.CurTransactionResultToPos.AdditionalParameters = new Obdator.Genius.Winform.Models.AdditionalParameters();
                            }
                            if (mainForm.CurTransactionResultToPos.AdditionalParameters.EMV == null)
                            {
                                mainForm.CurTransactionResultToPos.AdditionalParameters.EMV = new Obdator.Genius.Winform.Models.EMV();
                            }
                            if (mainForm.CurTransactionResultToPos.AdditionalParameters.EMV.ApplicationCryptogram == null)
                            {
                                mainForm.CurTransactionResultToPos.AdditionalParameters.EMV.ApplicationCryptogram = new Obdator.Genius.Winform.Models.ApplicationCryptogram();
                            }
                            mainForm.CurTransactionResultToPos.AdditionalParameters.EMV.ApplicationCryptogram.CryptogramType = "TC";

                            // AmountDetails is replaced rather than reused, so earlier values are
                            // discarded. Only an approved result carries the tip; every other
                            // result reports 0.00. The "{0:0.00}" format uses the current culture,
                            // so a TipAmount of 1.5 becomes "1.50", or "1,50" under a
                            // comma-decimal culture.
                            mainForm.CurTransactionResultToPos.AdditionalParameters.AmountDetails = new Obdator.Genius.Winform.Models.AmountDetails();
                            mainForm.CurTransactionResultToPos.AdditionalParameters.AmountDetails.UserTip = string.Format("{0:0.00}", MainWindow.TipAmount);
                            mainForm.CurTransactionResultToPos.AdditionalParameters.AmountDetails.Cashback = string.Format("{0:0.00}", 0.00);
                            mainForm.CurTransactionResultToPos.AdditionalParameters.AmountDetails.Donation = string.Format("{0:0.00}", 0.00);
                            mainForm.CurTransactionResultToPos.AdditionalParameters.AmountDetails.Surcharge = string.Format("{0:0.00}", 0.00);
                            mainForm.CurTransactionResultToPos.AdditionalParameters.AmountDetails.RemainingCardBalance = "0.00";

                            mainForm.CurTransactionResultToPos.AdditionalParameters.AmountDetails.Discount = new Obdator.Genius.Winform.Models.Discount();
                            mainForm.CurTransactionResultToPos.AdditionalParameters.AmountDetails.Discount.Total = string.Format("{0:0.00}", 0.00);

                        }
                        else if (transResult == Bbpos.BBDevice.ClassicDesktop.TransactionResult.DECLINED)
                        {

                            if (mainForm.CurTransactionResultToPos.AdditionalParameters == null)
                            {
                                mainForm.CurTransactionResultToPos.AdditionalParameters = new Obdator.Genius.Winform.Models.AdditionalParameters();
                            }
                            if (mainForm.CurTransactionResultToPos.AdditionalParameters.EMV == null)
                            {
                                mainForm.CurTransactionResultToPos.AdditionalParameters.EMV = new Obdator.Genius.Winform.Models.EMV();
                            }
                            if (mainForm.CurTransactionResultToPos.AdditionalParameters.EMV.ApplicationCryptogram == null)
                            {
                                mainForm.CurTransactionResultToPos.AdditionalParameters.EMV.ApplicationCryptogram = new Obdator.Genius.Winform.Models.ApplicationCryptogram();
                            }
                            mainForm.CurTransactionResultToPos.AdditionalParameters.EMV.ApplicationCryptogram.CryptogramType = "ACC";

                            mainForm.CurTransactionResultToPos.AdditionalParameters.AmountDetails = new Obdator.Genius.Winform.Models.AmountDetails();
                            mainForm.CurTransactionResultToPos.AdditionalParameters.AmountDetails.UserTip = string.Format("{0:0.00}", 0.00);
                            mainForm.CurTransactionResultToPos.AdditionalParameters.AmountDetails.Cashback = string.Format("{0:0.00}", 0.00);
                            mainForm.CurTransactionResultToPos.AdditionalParameters.AmountDetails.Donation = string.Format("{0:0.00}", 0.00);
                            mainForm.CurTransactionResultToPos.AdditionalParameters.AmountDetails.Surcharge = string.Format("{0:0.00}", 0.00);
                            mainForm.CurTransactionResultToPos.AdditionalParameters.AmountDetails.RemainingCardBalance = "0.00";

                            mainForm.CurTransactionResultToPos.AdditionalParameters.AmountDetails.Discount = new Obdator.Genius.Winform.Models.Discount();
                            mainForm.CurTransactionResultToPos.AdditionalParameters.AmountDetails.Discount.Total = string.Format("{0:0.00}", 0.00);
                        }
                        else if (transResult == Bbpos.BBDevice.ClassicDesktop.TransactionResult.CARD_REMOVED)
                        {
                            // This flag is set on the window's AdditionalParameters property, not
                            // on the AdditionalParameters inside CurTransactionResultToPos that is
                            // prepared below.
                            mainForm.AdditionalParameters.RemoveEMVCard = "true";

                            if (mainForm.CurTransactionResultToPos.AdditionalParameters == null)
                            {
                                mainForm.CurTransactionResultToPos.AdditionalParameters = new Obdator.Genius.Winform.Models.AdditionalParameters();
                            }

                            mainForm.CurTransactionResultToPos.Status = "DECLINED";

                            mainForm.CurTransactionResultToPos.AdditionalParameters.AmountDetails = new Obdator.Genius.Winform.Models.AmountDetails();
                            mainForm.CurTransactionResultToPos.AdditionalParameters.AmountDetails.UserTip = string.Format("{0:0.00}", 0.00);
                            mainForm.CurTransactionResultToPos.AdditionalParameters.AmountDetails.Cashback = string.Format("{0:0.00}", 0.00);
                            mainForm.CurTransactionResultToPos.AdditionalParameters.AmountDetails.Donation = string.Format("{0:0.00}", 0.00);
                            mainForm.CurTransactionResultToPos.AdditionalParameters.AmountDetails.Surcharge = string.Format("{0:0.00}", 0.00);
                            mainForm.CurTransactionResultToPos.AdditionalParameters.AmountDetails.RemainingCardBalance = "0.00";

                            mainForm.CurTransactionResultToPos.AdditionalParameters.AmountDetails.Discount = new Obdator.Genius.Winform.Models.Discount();
                            mainForm.CurTransactionResultToPos.AdditionalParameters.AmountDetails.Discount.Total = string.Format("{0:0.00}", 0.00);
                        }
                        else
                        {
                            // Results other than approved, declined or card removed get zeroed
                            // amounts but no EMV block or cryptogram type.
                            if (mainForm.CurTransactionResultToPos.AdditionalParameters == null)
                            {
                                mainForm.CurTransactionResultToPos.AdditionalParameters = new Obdator.Genius.Winform.Models.AdditionalParameters();
                            }

                            mainForm.CurTransactionResultToPos.AdditionalParameters.AmountDetails = new Obdator.Genius.Winform.Models.AmountDetails();
                            mainForm.CurTransactionResultToPos.AdditionalParameters.AmountDetails.UserTip = string.Format("{0:0.00}", 0.00);
                            mainForm.CurTransactionResultToPos.AdditionalParameters.AmountDetails.Cashback = string.Format("{0:0.00}", 0.00);
                            mainForm.CurTransactionResultToPos.AdditionalParameters.AmountDetails.Donation = string.Format("{0:0.00}", 0.00);
                            mainForm.CurTransactionResultToPos.AdditionalParameters.AmountDetails.Surcharge = string.Format("{0:0.00}", 0.00);
                            mainForm.CurTransactionResultToPos.AdditionalParameters.AmountDetails.RemainingCardBalance = "0.00";

                            mainForm.CurTransactionResultToPos.AdditionalParameters.AmountDetails.Discount = new Obdator.Genius.Winform.Models.Discount();
                            mainForm.CurTransactionResultToPos.AdditionalParameters.AmountDetails.Discount.Total = string.Format("{0:0.00}", 0.00);
                        }

                        // The transaction type is filled in only when it is still empty, so a
                        // value already set elsewhere is kept. FORCESALE is reported as "FORCE"
                        // and LEVEL2SALE as "SALE"; other types pass through unchanged.
                        if (mainForm.CurTransactionResultToPos.TransactionType == null || mainForm.CurTransactionResultToPos.TransactionType == "")
                        {
                            if (mainForm.curTransactionType == "REFUND")
                            {
                                mainForm.CurTransactionResultToPos.TransactionType = "REFUND";
                                // AdditionalParameters is never null here, because every branch
                                // above ensures it exists. Clearing EMV on a refund also drops any
                                // cryptogram type set above.
                                mainForm.CurTransactionResultToPos.AdditionalParameters.EMV = null;
                            }
                            else if (mainForm.curTransactionType == "AUTHORIZATION")
                            {
                                mainForm.CurTransactionResultToPos.TransactionType = "AUTHORIZATION";
                            }
                            else if (mainForm.curTransactionType == "FORCESALE")
                            {
                                mainForm.CurTransactionResultToPos.TransactionType = "FORCE";
                            }
                            else if (mainForm.curTransactionType == "LEVEL2SALE")
                            {
                                mainForm.CurTransactionResultToPos.TransactionType = "SALE";
                            }
                            else
                            {
                                mainForm.CurTransactionResultToPos.TransactionType = mainForm.curTransactionType;
                            }
                        }

                        // This runs before the counter step below. IccCardRemove calls
                        // CompleteTransaction itself, so on this path completion does not wait for
                        // the counter. The check reads the field stored at the top of the method,
                        // which holds the same value as transResult.
                        if (_currentTransactionResult == Bbpos.BBDevice.ClassicDesktop.TransactionResult.CARD_REMOVED && _decryptedReversalTlv != null)
                        {

                            IccCardRemove();

                        }
                        lock (MainWindow.completeTransactionLock)
                        {
                            mainForm.CompleteTransactionCount++;
                            // CompleteTransaction runs only when this counter reaches 2, so this
                            // callback alone never finishes the transaction. A second increment of
                            // the same counter is also needed, and the two may arrive in either
                            // order. The lock keeps two threads from both seeing 1 or both seeing
                            // 2. Resetting to 0 before the call lets the next transaction start
                            // counting from zero.
                            if (mainForm.CompleteTransactionCount == 2)
                            {
                                mainForm.CompleteTransactionCount = 0;
                                mainForm.CompleteTransaction();
                            }
                        }

                    }                    
                }
                catch (Exception ex)
                {
                    mainForm.ExceptionTransaction(ex, true, true);
                }

            }
            #endregion

            /// <summary>
            /// Sends EMV completion for a removed card and then completes the transaction directly,
            /// without the counter. The close button is disabled only for the duration of
            /// EMVComplete. If EMVComplete throws, the button stays disabled and the progress bar
            /// stays visible; the exception reaches the caller's catch, which passes it to
            /// ExceptionTransaction.
            /// </summary>
            private void IccCardRemove()
            {
                // Invoke is synchronous, so the button is already disabled when EMVComplete
                // starts.
                mainForm.Dispatcher.Invoke(
                    new Action(
                        () =>
                        {
                            mainForm.closeButton.IsEnabled = false;
                        }
                    ));
                MainWindow.PaymentVisibleProgressBarEvent?.Invoke(true, (UserConfig.ProductionMode) ? "Processing..." : "Sending Emv complete to server");
                mainForm.EMVComplete(mainForm.TransportKey, _decryptedReversalTlv, UserConfig.SerialNumberSha1);
                mainForm.Dispatcher.Invoke(
                    new Action(
                        () =>
                        {
                            mainForm.closeButton.IsEnabled = true;
                        }
                    ));
                MainWindow.PaymentVisibleProgressBarEvent?.Invoke(false, null);
                mainForm.CompleteTransaction();
            }
        }//end Event Listener
        #endregion
    }
}
