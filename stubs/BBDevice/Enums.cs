// Stand-in for the card reader and its SDK (Bbpos.BBDevice.ClassicDesktop): the enums the program names.
namespace Bbpos.BBDevice.ClassicDesktop
{
    public enum ConnectionMode { NONE, USB, BLUETOOTH }

    /// <summary>
    /// The older names that Payment.xaml.cs tests are aliases of the modes MainWindow assigns, so the
    /// payment page's prompt follows the mode in use.
    /// </summary>
    public enum CheckCardMode
    {
        SWIPE,
        INSERT,
        TAP,
        SWIPE_OR_INSERT,
        INSERT_TAP_SWIPE,
        SWIPE_OR_SWIPE_MANUAL_ENTRY,
        TAP_OR_SWIPE,
        TAP_OR_INSERT,
        FORCE_SWIPE = SWIPE,
        FORCE_ICC = INSERT,
        TAP_ONLY = TAP,
        INSERT_OR_SWIPE = SWIPE_OR_INSERT,
        TAP_INSERT_OR_SWIPE = INSERT_TAP_SWIPE
    }

    public enum CheckCardResult { INSERTED_CARD, ICC, BAD_ICC, USE_ICC_CARD, MCR, NFC_DATA, NFC_DATA_CAPK_FAIL, NOT_ICC }

    public enum TransactionResult { APPROVED, DECLINED, CANCEL, TERMINATED, TRANSACTION_TERMINATED, CARD_REMOVED }

    public enum DisplayText
    {
        APPROVED, DECLINED, CARD_BLOCKED_PLEASE_REMOVE_CARD, DECLINED_PLEASE_REMOVE_CARD, NO_EMV_APPS, REMOVE_CARD,
        PROCESSING_ERROR, AUTHORIZING, PLEASE_WAIT, PLEASE_WAIT_PROCESSING, INSERT_OR_SWIPE_CARD
    }

    public enum PinEntryResult { ENTERED, BYPASSED, CANCEL, TIMEOUT, INCORRECT_LENGTH, INCORRECT_PIN }

    public enum PinEntrySource { KEYPAD }

    public enum PhoneEntryResult { ENTERED, TIMEOUT, CANCEL, INCORRECT_LENGTH, BYPASSED }

    public enum TerminalSettingStatus { SUCCESS }

    public enum BatteryStatus { LOW, CRITICALLY_LOW }

    public enum CurrencyCharacter { A, B, C, DOLLAR }

    public enum TransactionType { GOODS }

    public enum EmvOption { START }

    public enum PrintResult { SUCCESS }

    public enum Error { INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE }

    public enum SessionError { UNKNOWN }

    public enum EncryptionMethod { TDES }

    public enum EncryptionKeySource { MKSK }

    public enum EncryptionPaddingMethod { NONE }

    public enum EncryptionKeyUsage { GENERAL }

    /// <summary>A CA public key held by the reader.</summary>
    public class CAPK
    {
        public string location;
        public string rid;
        public string index;
        public string exponent;
        public string modulus;
        public string checksum;
        public string size;
    }
}
