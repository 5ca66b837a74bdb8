// Stand-in for the card reader and its SDK (Bbpos.BBDevice.ClassicDesktop): the callbacks the reader makes.
using System.Collections.Generic;

namespace Bbpos.BBDevice.ClassicDesktop
{
    public interface BBDeviceControllerListener
    {
        void onBTConnected();
        void onBTDisconnected();
        void onUsbConnected();
        void onUsbDisconnected();
        void onWaitingForCard(CheckCardMode checkCardMode);
        void onReturnCheckCardResult(CheckCardResult checkCardResult, Dictionary<string, string> decodeData);
        void onReturnCancelCheckCardResult(bool isSuccess);
        void onReturnDeviceInfo(Dictionary<string, string> deviceInfoData);
        void onReturnCAPKList(List<CAPK> capkList);
        void onReturnCAPKDetail(CAPK capk);
        void onReturnCAPKLocation(string location);
        void onReturnUpdateCAPKResult(bool isSuccess);
        void onReturnEncryptPinResult(bool isSuccess, Dictionary<string, string> data);
        void onReturnEncryptDataResult(bool isSuccess, Dictionary<string, string> data);
        void onReturnInjectSessionKeyResult(bool isSuccess, Dictionary<string, string> data);
        void onReturnEmvReportList(Dictionary<string, string> data);
        void onReturnEmvReport(string tlv);
        void onReturnTransactionResult(TransactionResult transactionResult);
        void onReturnBatchData(string tlv);
        void onReturnReversalData(string tlv);
        void onReturnAmountConfirmResult(bool isConfirmed);
        void onReturnPinEntryResult(PinEntryResult pinEntryResult, Dictionary<string, string> data);
        void onReturnPrintResult(PrintResult printResult);
        void onReturnAmount(Dictionary<string, string> data);
        void onReturnUpdateTerminalSettingResult(TerminalSettingStatus terminalSettingStatus);
        void onReturnReadTerminalSettingResult(TerminalSettingStatus terminalSettingStatus, string value);
        void onReturnEnableInputAmountResult(bool isSuccess);
        void onReturnDisableInputAmountResult(bool isSuccess);
        void onReturnPhoneNumber(PhoneEntryResult phoneEntryResult, string phoneNumber);
        void onReturnEmvCardDataResult(bool isSuccess, string tlv);
        void onReturnEmvCardNumber(bool isSuccess, string cardNumber);
        void onReturnPowerOnIccResult(bool isSuccess, string ksn, string atr, int atrLength);
        void onReturnPowerOffIccResult(bool isSuccess);
        void onReturnApduResult(bool isSuccess, Dictionary<string, object> data);
        void onRequestSelectApplication(List<string> appList);
        void onRequestSetAmount();
        void onRequestPinEntry(PinEntrySource pinEntrySource);
        void onRequestOnlineProcess(string tlv);
        void onRequestTerminalTime();
        void onRequestDisplayText(DisplayText displayText);
        void onRequestClearDisplay();
        void onRequestFinalConfirm();
        void onWaitingReprintOrPrintNext();
        void onRequestPrintData(int index, bool isReprint);
        void onPrintDataCancelled();
        void onPrintDataEnd();
        void onBatteryLow(BatteryStatus batteryStatus);
        void onError(Error error, string errorMessage);
        void onSessionInitialized();
        void onSessionError(SessionError sessionError, string errorMessage);
        void onReturnReadGprsSettingsResult(bool isSuccess, Dictionary<string, object> data);
    }
}
