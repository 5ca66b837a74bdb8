using System.Diagnostics;
using System.Net.NetworkInformation;

using FirstFloor.ModernUI.App.Tools.CardManager;



namespace FirstFloor.ModernUI.App.Tools
{
  /// <summary>
  /// These are mutable statics rather than const, so code can change them at runtime, and readers
  /// see the current value.
  /// </summary>
  public class Defines
  {
    public enum LogTag
    {
      FakeGateway = 0,
      Gateway = 1,
      Flow = 2,
      CallBack = 3,
      TMS = 4,
      Activity = 5,
      InternalState = 6,
      Power = 7,
      Login = 8,
      Test = 9
    };

    /// <summary>
    /// Parallel to BT_DEVICE_SUFFIX: index i of one matches index i of the other, so both must stay
    /// in step.
    /// </summary>
    public static string[] BT_DEVICE_NAMES = {
      "WPC",
      "CHB1",
      "CHB2",
      "WPP"
    };

    /// <summary>
    /// "%s" is a printf-style marker, not a .NET format item, so String.Format leaves it untouched.
    /// </summary>
    public static string[] BT_DEVICE_SUFFIX = {
      "WisePad2 (%s)",
      "Chipper BT (%s)",
      "Chipper2X BT (%s)",
      "WisePad2+ (%s)"
    };

    /// <summary>
    /// A three-digit numeric currency code kept as a string, so leading zeros survive.
    /// </summary>
    public static string CURRENCY_CODE = "344";

    // Broadcast Event Name

    public static string BroadCastNewWebMessage = "WEBSERVER_MESSAGE_NEW";
    public static string BroadCastHeartbeatReceive = "HEARTBEAT_RECEIVE";
    public static string BroadCastNewSettingReceive = "NEW_SETTING_RECEIVE";
    public static string BroadCastNewDownloadReceive = "NEW_DOWNLOAD_RECEIVE";



    // Web POS Json Name
    public static string NewWebMessagePOSActionObject = "LineDisplayObject";



    public static bool KEEP_AWAKE_IN_TRANSACTION = false;

    public static bool USE_HARDCODE_TID = true;


    /// <summary>
    /// Static initialisers run in text order, so the REAL_ values must stay declared above the
    /// DEFAULT_ ones. Changing REAL_ later does not update DEFAULT_.
    /// </summary>
    public static string REAL_DEFAULT_GATEWAY = "https://203.0.113.10/gateway-service";
    public static string REAL_DEFAULT_GATEWAY_PORT = "443";

    public static string DEFAULT_GATEWAY = REAL_DEFAULT_GATEWAY;
    public static string DEFAULT_GATEWAY_PORT = REAL_DEFAULT_GATEWAY_PORT;

    /// <summary>
    /// The success code is compared as a string, leading zeros included.
    /// </summary>
    public static string HTTP_REQUEST_SUCCESS = "0000";
    public static EntryType DEFAULT_ENTRY_TYPE = EntryType.EntryTypeEMV;

    public static int STATE_MACHINE_TIMEOUT = 100;

    public static int LIDActionWaitTime = 3;
    public static int CreateTransactionWaitTime = 90;
    public static int GetSignatureWaitTime = 90;
    public static bool STRIP_TAG_91 = false;
    public static bool APPEND_TAG_71 = false;
    public static bool APPEND_TAG_72 = false;

    public static string GP_TID = "TERM0001";

    public static bool TEST_REVERSAL_1 = false;
    public static bool TEST_REVERSAL_2 = false;

    #region Not Good Tags

    public static string ReplyPosWithHTTPHeader = "POS_HTTP_HEADER:";

    #endregion

    #region Good Tags

    /// <summary>
    /// Tags are lowercase hex without spaces, two characters for one-byte tags and four for
    /// two-byte tags such as "5f20". Matching uppercase input needs a case-insensitive comparison.
    /// </summary>
    public static string TLV_MASKED_PAN = "c4";
    public static string TLV_FULL_PAN = "5a";
    public static string TLV_CARD_HOLDER_NAME = "5f20";

    public static string TLV_IFD_SERIAL_NUMBER = "9f1e";
    public static string TLV_APPLICATION_EXPIRYDATE = "5f24";
    public static string TLV_APPLICATION_EFFECTIVEDATE = "5f25";
    public static string TLV_APPLICATION_PAN_SEQ_NUMBER = "5f34";
    public static string TLV_APPLICATION_LABEL = "50";
    public static string TLV_TRANSACTION_TYPE = "9c";

    public static string TLV_TRANSACTION_CURRENCY_CODE = "5f2a";
    public static string TLV_TRANSACTION_STATUS_INFO = "9b";
    public static string TLV_ONLINE_DATA = "c2";
    public static string TLV_ONLINE_KSN = "c0";
    public static string TLV_TRX_TIME = "9f21";
    public static string TLV_TRX_DATE = "9a";
    public static string TLV_MERCHANT_ID = "9f16";
    public static string TLV_APP_ID = "4f";
    public static string TLV_TERMINAL_VERIFICATION_RESULT = "95";
    public static string TLV_PREFERRED_NAME = "9f12";
    public static string TLV_CVM_RESULT = "9f34";
    public static string TLV_TERMINAL_TYPE = "9f35";
    public static string TLV_INTERCHANGE_PROFILE = "82";
    public static string TLV_APPLICATION_VERSION_NUMBER = "9f09";
    public static string TLV_APPLICATION_TRANSACTION_COUNTER = "9f36";
    public static string TLV_UNPREDICTABLE_NUMBER = "9f37";
    public static string TLV_APPLICATION_USAGE_CONTROL = "9f07";
    public static string TLV_APPLICATION_CRYPTOGRAM = "9f26";

    public static string TLV_CRYPTOGRAM_INFO_DATA = "9f27";
    public static string TLV_ISSUER_APPLICATION_DATA = "9f10";
    public static string TLV_ISSUER_ACTION_CODE_DEFAULT = "9f0d";
    public static string TLV_ISSUER_ACTION_CODE_DENIAL = "9f0e";
    public static string TLV_ISSUER_ACTION_CODE_ONLINE = "9f0f";
    public static string TLV_AMOUNT_AUTHORISED = "9f02";
    public static string TLV_AMOUNT_OTHER = "9f03";
    public static string TLV_POS_ENTRY_MODE = "9f39";
    public static string TLV_TERMINAL_COUNTRY_CODE = "9f1a";
    public static string TLV_TERMINAL_ID = "9f1c";

    // Track
    public static string TLV_TRACK_KSN = "c7";
    public static string TLV_TRACK_DATA = "c8";
    public static string TLV_PIN_DATA = "99";
    public static string TLV_KSN = "c1";


    // Debit Tags
    public static string TLV_BATCH_KSN = "c3";
    public static string TLV_BATCH_DATA = "c5";
    public static string TLV_REVERSAL_DATA = "c6";

    public static string TLV_AUTH_RESPONSE_CODE = "8a";
    public static string TLV_TRACK2_EQUIVALENT_DATA = "57";

    #endregion

    // Activity Result

    /**
     * @brief Request code for input signature
     */
    public static int REQUEST_CODE_SINGATURE = 1001;

    /**
     * @brief Request code for input tip
     */
    public static int REQUEST_CODE_TIP = 1002;

    /**
     * @brief Request code for input cash back
     */
    public static int REQUEST_CODE_CASHBACK = 1003;

    /**
     * @brief Request code for partial approved
     */
    public static int REQUEST_CODE_PARTIAL_APPROVED = 1004;

    /**
     * @brief Request code for over payment confirm
     */
    public static int REQUEST_CODE_OVERPAYMENT_CONFIRM = 1005;

    /**
     * @brief Request code for info activity
     */
    public static int REQUEST_CODE_INFO_ACTIVITY = 1006;

    /**
     * @brief Request code for manual pan activity
     */
    public static int REQUEST_CODE_MANUAL_PAN_ACTIVITY = 1007;

    /**
     * @brief Request code for cash tender activity
     */
    public static int REQUEST_CODE_CASH_TENDER_ACTIVITY = 1008;

    /**
     * @brief Request code for complete activity
     */
    public static int REQUEST_CODE_COMPLETE_ACTIVITY = 1009;

    /**
     * @brief Request code for failed activity
     */
    public static int REQUEST_CODE_FAILED_ACTIVITY = 1010;

    /**
     * @brief Request code for start payment activity
     */
    public static int REQUEST_CODE_START_PAYMENT_ACTIVITY = 1011;

    /**
     * @brief Request code for login activity
     */
    public static int REQUEST_CODE_LOGIN_ACTIVITY = 1012;

    /**
     * @brief Refund
     */
    public static int REQUEST_CODE_REFUND = 1013;

    /// <summary>
    /// RESULT_OK is -1 and canceled is 0, so test results by equality, not by sign.
    /// </summary>
    public static int RESULT_CANCELED = 0;
    public static int RESULT_OK = -1;
    public static int RESULT_UNKNOWN = -2;
    public static int RESULT_BUSY = -3;
    public static int RESULT_NET_ERR = -4;
    public static int RESULT_DEV_ERR = -5;
    public static int RESULT_AGAIN = -6;

    // If swipe fallback try count is over this value, then not support swiping.
    public static int SWIPE_FALLBACK_MAX_TRY = 3;



    public static string PRINTER_IP = "10.0.0.28";
    public static int PRINT_MSG_A = 0x55; /**<Normal print a message.*/
    public static int PRINT_MSG_B = 0x56; /**<No paper print message.*/

    public static bool LOG_TRACECALLBACK = true; //must be set to true to see callback info in log
    public static bool LOG_TRACECALLBACK_BACKTRACE = true; //must be set to true to see callback info in log
    public static bool LOG_ACTIVITY = true; //must be set to true to see activity info in log
    public static bool IS_FAKE_NFC = false;
    public static bool ASK_TIP_FIRST = true;

    #region TMS

    /// <summary>
    /// %%USERNAME%% is plain text in this string. String.Format does not substitute it.
    /// </summary>
    public static string TMS_URL = "http://203.0.113.11/tms/config/%%USERNAME%%/apm.cfg";

    #endregion
  }
}
