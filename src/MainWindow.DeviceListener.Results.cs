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

            void Bbpos.BBDevice.ClassicDesktop.BBDeviceControllerListener.onReturnDeviceInfo(Dictionary<string, string> deviceInfoData)
            {
                try
                {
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
                    UserConfig.LastConnectedDevice.PortInfo = mainForm.ConnectingPortInfo;
                    mainForm.ConnectedPortInfo = mainForm.ConnectingPortInfo;
                    Obdator.Genius.Winform.CommonMethod.DataPersistence dp = new Obdator.Genius.Winform.CommonMethod.DataPersistence();
                    dp.SaveSerializeObject("LastConnectedDevice.dat", UserConfig.LastConnectedDevice);
                    mainForm.DeviceInfo = FirstFloor.ModernUI.App.Tools.TypeConvert.DictionaryToObject<Models.DeviceInfo>(deviceInfoData);
                    UserConfig.ActualSerialNumber = mainForm.DeviceInfo.serialNumber;
                    if (UserConfig.ProductionMode)
                        UserConfig.SerialNumber = mainForm.DeviceInfo.serialNumber;
                    else
                        UserConfig.SerialNumber = "WSC101608777777";


                    if (mainForm.UpdateSettingsResult == null)
                    {
                        mainForm.GetUpdateSettingsResult();
                    }
                    else if (mainForm.UpdateSettingsResult.SerialNumber != UserConfig.SerialNumber)
                    {
                        mainForm.GetUpdateSettingsResult();
                    }
                    if (mainForm.OnReturnDeviceInfoEvent != null)
                    {
                        mainForm.OnReturnDeviceInfoEvent(this, null);
                    }
                    setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onReturnDeviceInfo]");

                    mainForm.uid = deviceInfoData.get("uid");
                    dismissDialog();

                    string result1 = deviceInfoData.get("isSupportedTrack1");
                    string result2 = deviceInfoData.get("isSupportedTrack2");
                    string result3 = deviceInfoData.get("isSupportedTrack3");
                    string result4 = deviceInfoData.get("bootloaderVersion");
                    string result5 = deviceInfoData.get("firmwareVersion");
                    string result6 = deviceInfoData.get("mainProcessorVersion");
                    string result7 = deviceInfoData.get("coprocessorVersion");
                    string result8 = deviceInfoData.get("coprocessorBootloaderVersion");
                    string result9 = deviceInfoData.get("isUsbConnected");
                    string result10 = deviceInfoData.get("isCharging");
                    string result11 = deviceInfoData.get("batteryLevel");
                    string result12 = deviceInfoData.get("batteryPercentage");
                    string result13 = deviceInfoData.get("hardwareVersion");
                    string result14 = deviceInfoData.get("productId");
                    string result15 = deviceInfoData.get("pinKsn");
                    string result16 = deviceInfoData.get("emvKsn");
                    string result17 = deviceInfoData.get("trackKsn");
                    string result18 = deviceInfoData.get("terminalSettingVersion");
                    string result19 = deviceInfoData.get("deviceSettingVersion");
                    string result20 = deviceInfoData.get("formatID") ?? "";
                    string result21 = deviceInfoData.get("vendorID");
                    string result22 = deviceInfoData.get("csn");
                    string result23 = deviceInfoData.get("uid");
                    string result24 = deviceInfoData.get("serialNumber");
                    string result25 = deviceInfoData.get("modelName");
                    string result26 = deviceInfoData.get("macKsn");
                    string result27 = deviceInfoData.get("nfcKsn");
                    string result28 = deviceInfoData.get("messageKsn");
                    string result29 = deviceInfoData.get("bID");
                    string result30 = deviceInfoData.get("publicKeyVersion");

                    string vendorID2 = "";
                    if (result21 != null && !result21.Equals("", StringComparison.OrdinalIgnoreCase) && !result21.JavaSubString(0, 2).Equals("00", StringComparison.OrdinalIgnoreCase))
                    {
                        vendorID2 = UtilsData.hexString2AsciiString(result21);
                    }

                    string result = "";

                    if (result20 != null && !result20.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Format ID: " + result20 + System.Environment.NewLine;
                    }
                    if (result21 != null && !result21.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Vender ID: " + result21 + System.Environment.NewLine;
                    }
                    if (vendorID2 != null && !vendorID2.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Vender ID (ASCII): " + vendorID2 + System.Environment.NewLine;
                    }
                    if (result4 != null && !result4.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Bootloader Version: " + result4 + System.Environment.NewLine;
                    }
                    if (result5 != null && !result5.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Firmware Version: " + result5 + System.Environment.NewLine;
                    }
                    if (result6 != null && !result6.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Main Processor Version: " + result6 + System.Environment.NewLine;
                    }
                    if (result7 != null && !result7.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Coprocessor Version: " + result7 + System.Environment.NewLine;
                    }
                    if (result8 != null && !result8.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Coprocessor Bootloader Version: " + result8 + System.Environment.NewLine;
                    }
                    if (result9 != null && !result9.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "USB Connected: " + result9 + System.Environment.NewLine;
                    }
                    if (result10 != null && !result10.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Charging: " + result10 + System.Environment.NewLine;
                    }
                    if (result11 != null && !result11.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Battery Level: " + result11 + System.Environment.NewLine;
                    }
                    if (result12 != null && !result12.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Battery Percentage: " + result12 + System.Environment.NewLine;
                    }
                    if (result13 != null && !result13.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Hardware Version: " + result13 + System.Environment.NewLine;
                    }
                    if (result1 != null && !result1.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Track 1 Supported: " + result1 + System.Environment.NewLine;
                    }
                    if (result2 != null && !result2.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Track 2 Supported: " + result2 + System.Environment.NewLine;
                    }
                    if (result3 != null && !result3.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Track 3 Supported: " + result3 + System.Environment.NewLine;
                    }
                    if (result14 != null && !result14.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Product ID: " + result14 + System.Environment.NewLine;
                    }
                    if (result15 != null && !result15.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "PIN KSN: " + result15 + System.Environment.NewLine;
                    }
                    if (result16 != null && !result16.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "EMV KSN: " + result16 + System.Environment.NewLine;
                    }
                    if (result17 != null && !result17.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Track KSN: " + result17 + System.Environment.NewLine;
                    }
                    if (result18 != null && !result18.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Terminal Setting Version: " + result18 + System.Environment.NewLine;
                    }
                    if (result19 != null && !result19.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Device Setting Version: " + result19 + System.Environment.NewLine;
                    }
                    if (result22 != null && !result22.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "CSN: " + result22 + System.Environment.NewLine;
                    }
                    if (result23 != null && !result23.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "UID: " + result23 + System.Environment.NewLine;
                    }
                    if (result24 != null && !result24.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Serial Number: " + result24 + System.Environment.NewLine;
                    }
                    if (result25 != null && !result25.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Model Name: " + result25 + System.Environment.NewLine;
                    }
                    if (result26 != null && !result26.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "MAC KSN: " + result26 + System.Environment.NewLine;
                    }
                    if (result27 != null && !result27.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "NFC KSN: " + result27 + System.Environment.NewLine;
                    }
                    if (result28 != null && !result28.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Message KSN: " + result28 + System.Environment.NewLine;
                    }
                    if (result29 != null && !result29.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "B ID: " + result29 + System.Environment.NewLine;
                    }
                    if (result30 != null && !result30.Equals("", StringComparison.OrdinalIgnoreCase))
                    {
                        result = result + "Public Key Version: " + result30 + System.Environment.NewLine;
                    }

                    setStatus(result);

                    if (result20.Equals("22"))
                    {
                        mainForm.setFormatID(0);
                    }
                    else if (result20.Equals("36"))
                    {
                        mainForm.setFormatID(1);
                    }
                    else if (result20.Equals("46"))
                    {
                        mainForm.setFormatID(2);
                    }
                    else if (result20.Equals("54"))
                    {
                        mainForm.setFormatID(3);
                    }
                    else if (result20.Equals("55"))
                    {
                        mainForm.setFormatID(4);
                    }
                    else if (result20.Equals("60"))
                    {
                        mainForm.setFormatID(5);
                    }
                    else if (result20.Equals("61"))
                    {
                        mainForm.setFormatID(6);
                    }
                    else if (result20.Equals("64"))
                    {
                        mainForm.setFormatID(7);
                    }
                    else if (result20.Equals("65"))
                    {
                        mainForm.setFormatID(8);
                    }
                    else
                    {
                        mainForm.setFormatID(5);
                    }

                }
                catch (Exception exception1)
                {
                    FirstFloor.ModernUI.App.Log.Log4netHelper.WriteLog("Exception", "" ,exception1);
                }

            }
            #endregion

            #region Callback of @deviceController.sendCAPKList
            void Bbpos.BBDevice.ClassicDesktop.BBDeviceControllerListener.onReturnCAPKList(List<Bbpos.BBDevice.ClassicDesktop.CAPK> capkList)
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onReturnCAPKList]");
                string result = "CAPK";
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
                string encyptedPinBlock = data.get("epb");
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
                tempResult = tempResult + "KSN: " + ksn + System.Environment.NewLine;
                tempResult = tempResult + "EPB: " + encyptedPinBlock + System.Environment.NewLine;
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
                    if (data.Count == 0)
                    {
                        mainForm.injectNextSessionKeyByAPI();
                        return;
                    }
                }
                else
                {
                    tempResult = "Inject Session Key failed";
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
            void Bbpos.BBDevice.ClassicDesktop.BBDeviceControllerListener.onReturnEmvReport(String tlv)
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onReturnEmvReport]");
                string result = "Emv report" + System.Environment.NewLine;

                Dictionary<string, string> tags = Bbpos.BBDevice.ClassicDesktop.BBDeviceController.decodeTlv(tlv);

                List<string> tlvList = new List<string>(tags.Keys).ToList();
                tlvList.Sort();
                foreach (string tag in tlvList)
                {
                    if (!Regex.Match(tag, ".*[a-z].*").Success || !tags.ContainsKey(tag.ToUpper()))
                    {
                        String value = tags.get(tag);

                        result = result + tag + ": " + value + "\n";

                        if (tag.ToUpper().Equals(TagList.EMV_REPORT_TEMPLATE, StringComparison.OrdinalIgnoreCase))
                        {
                            Dictionary<string, string> tVtags = Bbpos.BBDevice.ClassicDesktop.BBDeviceController.decodeTlv(value);

                            List<string> tlvList2 = new List<string>(tVtags.Keys).ToList();
                            tlvList2.Sort();
                            foreach (String tVtag in tlvList2)
                            {
                                if (!Regex.Match(tVtag, ".*[a-z].*").Success || !tVtags.ContainsKey(tVtag.ToUpper()))
                                {
                                    String tVvalue = tVtags.get(tVtag);

                                    result = result + System.Environment.NewLine + tVtag + ": " + tVvalue;
                                }
                            }
                        }
                    }
                }
                setStatus(result);
            }
            #endregion

            #region Callback of @deviceController.startEmv
            void Bbpos.BBDevice.ClassicDesktop.BBDeviceControllerListener.onReturnTransactionResult(Bbpos.BBDevice.ClassicDesktop.TransactionResult transResult)
            {
                setStatus("SDK CALLBACK (" + getCurrentTime() + ") [onReturnTransactionResult]");

                setStatus(transResult+"");
                setStatus("Time used: " + (UtilsData.CurrentTimeMillis() - MainWindow.startTime) + "ms");

                _currentTransactionResult = transResult;

                ObdatorStatus.CurrenTransactionFlowState = TransactionFlowState.OnReturnTransactionResult;
                ObdatorStatus.CurrentBbDeviceControllerListenerStatus = BBDeviceControllerListenerStatus.OnReturnTransactionResult;
                

                try
                {
                    if (mainForm.curPaymentMethod == PaymentMethod.PaymentMethodApplePaySale || mainForm.curPaymentMethod == PaymentMethod.PaymentMethodAndroidPay)
                    {
                        if (mainForm.curPaymentMethod == PaymentMethod.PaymentMethodApplePaySale || mainForm.curPaymentMethod == PaymentMethod.PaymentMethodAndroidPay)
                        {
                            if (mainForm.isApplePayStartEMV == false)
                            {
                                mainForm.CurTransactionResultToPos.Status = "Terminated";
                                mainForm.CurTransactionResultToPos.ErrorMessage = "transaction terminated";

                                if (mainForm.TransactionDetails == null)
                                    return;
                                mainForm.CurTransactionResultToPos.ValidationKey = mainForm.TransactionDetails.ValidationKey;
                                mainForm.CompleteTransaction();
                            }
                        }
                    }
                    else if (mainForm.emvRefund)
                    {
                        return;

                    }
                    else
                    {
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

                        if (mainForm.CurTransactionResultToPos.TransactionType == null || mainForm.CurTransactionResultToPos.TransactionType == "")
                        {
                            if (mainForm.curTransactionType == "REFUND")
                            {
                                mainForm.CurTransactionResultToPos.TransactionType = "REFUND";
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

                        if (_currentTransactionResult == Bbpos.BBDevice.ClassicDesktop.TransactionResult.CARD_REMOVED && _deTlv != null)
                        {

                            IccCardRemove();

                        }
                        lock (MainWindow.signLock)
                        {
                            mainForm.CompleteTransactionCout++;
                            if (mainForm.CompleteTransactionCout == 2)
                            {
                                mainForm.CompleteTransactionCout = 0;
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

            private void IccCardRemove()
            {
                mainForm.Dispatcher.Invoke(
                    new Action(
                        () =>
                        {
                            mainForm.closeButton.IsEnabled = false;
                        }
                    ));
                MainWindow.PaymentVisibleProgressBarEvent?.Invoke(true, (UserConfig.ProductionMode) ? "Processing..." : "Sending Emv complete to server");
                mainForm.EMVComplete(mainForm.TransportKey, _deTlv, UserConfig.SerialNumberSha1);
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
