/*
 * Main window of a card-payment desktop app. After the window first renders, it creates the
 * card-reader controller with a listener bound to this window and shows a busy overlay. A
 * background task then starts an HTTPS listener on port 8443 and an HTTP listener on port 8080,
 * both feeding OnRequest, and finally loads settings and the last device. The many public fields
 * hold the current transaction's state and the client context of each incoming request kind, for
 * use by code elsewhere in the class. Closing is gated by the close button's enabled state, and a
 * connected reader is stopped or disconnected first.
 */
namespace FirstFloor.ModernUI.App
{
    using BusyIndicatorCtrl;
    using Bbpos.BBDevice.ClassicDesktop;
    using Status = Obdator.Genius.Winform.Models.Status;
    using FirstFloor.ModernUI.App.Tools;
    using FirstFloor.ModernUI.Windows;
    using FirstFloor.ModernUI.Windows.Controls;
    using HttpServer;
    using System;
    using System.ComponentModel;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using WinInterop = System.Windows.Interop;
    using System.Reflection;
    using System.Diagnostics;
    using System.Collections.Generic;



    /**
     * Our main window class. Derives from the ModernWindow class from ModernUI
     */
    public partial class MainWindow : ModernWindow, IContent
    {

        /// <summary>
        /// Created with the window, so it starts out non-null.
        /// </summary>
        public Status.AdditionalParameters AdditionalParameters = new Status.AdditionalParameters();

        /// <summary>
        /// Win32 window-placement import. hWndInsertAfter is declared as int so callers can pass
        /// the special z-order values such as -1 for topmost directly.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll ", EntryPoint = "SetWindowPos", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern bool SetWindowPos(IntPtr hWnd, int hWndInsertAfter, int X, int Y, int cx, int cy, int uFlags);

        /// <summary>
        /// Win32 import that brings a window to the foreground; fAltTab true makes it behave as if
        /// chosen with Alt+Tab.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SwitchToThisWindow")]
        public static extern void SwitchToThisWindow(IntPtr hWnd, bool fAltTab);

        #region Private Members
        /// <summary>
        /// 外部请求写入流的字符串对象
        /// </summary>
        public HttpClientContext FlowResponse;
        /// <summary>
        /// One client context per request kind, matching the *RequestParameter properties below.
        /// </summary>
        public HttpClientContext CancelResponse;
        public HttpClientContext StatusResponse;
        public HttpClientContext InitiateKeyedEntryResponse;
        public HttpClientContext GetSignatureResponse;
        public HttpClientContext GetAgreementResponse;

        private ModernWindowDialog _modernDialogGetAgreement;

        /// <summary>
        /// Found by name in OnContentRendered, so it is null until the window has first rendered.
        /// </summary>
        public BusyIndicator busyIndicator { get; private set; }

        /// <summary>
        /// Found by name in OnContentRendered. MainWindow_Closing uses its IsEnabled flag as the
        /// gate that cancels repeated close requests.
        /// </summary>
        public Button closeButton { get; private set; }

        public static event CheckedCardDelegate CheckedCardEvent;

        /// <summary>
        /// Static hooks that other code assigns and invokes. They stay null until assigned, so
        /// callers should invoke them null-conditionally, as MainWindow_Closing does with
        /// ActionShowHomeIndicator.
        /// </summary>
        internal static Action<string> ActionInfoOrSettings { get; set; }

        internal static Action<string> ActionDeviceState { get; set; }

        internal static Action<string, bool> ActionDeviceRequestDisplayText { get; set; }

        internal static Action<bool> ActionPaymentVisibleProgressBar { get; set; }

        public static event PaymentVisibleProgressBarDelegate PaymentVisibleProgressBarEvent;

        internal static Action ActionPaymentVisibleKeyedEntry { get; set; }

        internal static Action<bool> ActionPaymentVisibleBack { get; set; }


        /// <summary>
        /// Called by MainWindow_Closing with the text "Closing,please wait..." to show a message on
        /// the home view.
        /// </summary>
        internal Action<string> ActionShowHomeIndicator { get; set; }

        internal Action ActionHideHomeIndicator { get; set; }


        public event EventHandler OnReturnDeviceInfoEvent;
        public Action ActionReturnDeviceInfo;

        public static event RetrieveTransactionDetailsDelegate RetrieveTransactionDetailsEvent;

        public static Action ContinuePayByCardAction;

        public string InfoOrSettings;



        public HttpServer.IHttpInput FlowRequestParameter { get; set; }
        public HttpServer.IHttpInput CancelRequestParameter { get; set; }
        public HttpServer.IHttpInput StatusRequestParameter { get; set; }
        public HttpServer.IHttpInput InitiateKeyedEntryRequestParameter { get; set; }
        public HttpServer.IHttpInput GetSignatureRequestParameter { get; set; }

        public HttpServer.IHttpInput GetAgreementRequestParameter { get; set; }

        private Obdator.Genius.Winform.Models.TransactionResult curTransactionResultToPos;
        /// <summary>
        /// Lazily created on first read. Assigning null resets it, and the next read returns a new
        /// empty TransactionResult, so readers never get null from this property.
        /// </summary>
        public Obdator.Genius.Winform.Models.TransactionResult CurTransactionResultToPos
        {

            get
            {
                if (curTransactionResultToPos == null)
                {
                    curTransactionResultToPos = new Obdator.Genius.Winform.Models.TransactionResult();
                }
                return curTransactionResultToPos;
            }

            set
            {
                curTransactionResultToPos = value;
            }
        }

        public Action<bool> ActionConnected;
        public ConnectType BBDeviceConnectType;
        public FirstFloor.ModernUI.App.Models.DeviceInfo DeviceInfo;
        public bool Connected;
        public bool IsDisconnectBtBeforeCloseForm;
        public string TransportKey;
        public TransactionsWebService.UpdateSettingsResult UpdateSettingsResult;
        public TransactionsWebService.TransactionToken TransactionDetails;
        public static Dictionary<string, string> DecodeData;
        public bool IsInPaymentPage;
        public bool IsTrading;
        public static decimal TotalAmount;
        public static decimal SubAmount;
        public static decimal TipAmount;
        public bool fallback;

        /// <summary>
        /// Key-mode and block-mode names. The defaults below are keyMode = DATA_KEY and
        /// encryptionMode = CBC.
        /// </summary>
        internal const string DATA_KEY = "Data Key";
        internal const string DATA_KEY_VAR = "Data Key Var";
        internal const string PIN_KEY_VAR = "PIN Key Var";
        internal const string ECB = "ECB";
        internal const string CBC = "CBC";

        public List<PortInfo> portInfos = new List<PortInfo>();
        public PortInfo ConnectingPortInfo;
        public PortInfo ConnectedPortInfo;
        public Bbpos.BBDevice.ClassicDesktop.BBDeviceController bbDeviceController;
        private List<byte[]> receipts;
        internal static long startTime;
        internal string amount = "";
        internal string cashbackAmount = "";
        internal CurrencyCharacter[] currencyCharacter = new CurrencyCharacter[] { CurrencyCharacter.A, CurrencyCharacter.B, CurrencyCharacter.C };
        private string cardholderName;
        private string expiryDate;
        private string track2;
        private string pan;
        internal string uid;
        /// <summary>
        /// A field initializer, so the BDK is read from the user config before the constructor body
        /// runs.
        /// </summary>
        public string bdk = ConfigHelperUser.GetNodeValue("BDK");
        internal string ksn = "";
        internal bool isApduEncrypted = true;
        internal bool isPKCS7;
        internal string keyMode = DATA_KEY;
        internal string encryptionMode = CBC;
        internal State state;
        public CheckCardMode checkCardMode;
        private static string _serialNumber;

        public HttpServer.HttpListener GeniusHttpListener;
        public HttpServer.HttpListener GeniusHttpsListener;

        private ConnectType _bbDeviceConnectedType;
        /// <summary>
        /// Assigning this persists the type into UserConfig.LastConnectedDevice. The getter returns
        /// only the cached field and does not re-read the config, and LastConnectedDevice must be
        /// non-null when the setter runs.
        /// </summary>
        public ConnectType BBDeviceConnectedType
        {
            get
            {
                return _bbDeviceConnectedType;
            }
            set
            {
                _bbDeviceConnectedType = value;
                UserConfig.LastConnectedDevice.ConnectType = _bbDeviceConnectedType;
            }
        }

        /// <summary>
        /// Starts at NONE until a transaction records a fallback reason.
        /// </summary>
        private TransactionsWebService.EmvFallbackReason _transactionEmvFallbackReason = TransactionsWebService.EmvFallbackReason.NONE;
        public TransactionsWebService.EmvFallbackReason TransactionEmvFallbackReason
        {
            get
            {
                return _transactionEmvFallbackReason;
            }
            set
            {
                _transactionEmvFallbackReason = value;
            }
        }

        public int CompleteTransactionCount { get; set; }

        public TransportWebService.TransportResponse TransportResponse { get; set; }

        public string curTransactionType { get; set; }

        public bool isAutoKeyedEntry { get; set; }

        public bool isApplePayStartEMV { get; set; }

        public bool isEMVStart { get; set; }

        public bool emvRefund { get; set; }

        public string isOnLineApproved { get; set; }

        public bool isEMVTryAnotherCard { get; set; }

        public bool isPartialAmountApprovedNeedSignature { get; set; }

        public int checkCardCount { get; set; }

        public TransactionsWebService.CreditCardSaleResult CreditCardSaleResult { get; set; }

        public System.Windows.Threading.DispatcherTimer DispatcherTimerScreenTimeOut { get; set; }

        public bool IsCreditCardSale { get; set; }

        /// <summary>
        /// Credit is the payment method until something else sets it.
        /// </summary>
        public global::PaymentMethod curPaymentMethod = global::PaymentMethod.PaymentMethodCredit;

        public bool IsEmvAuthorized;
        public bool IsTapCard;
        #endregion


        public bool isKeyedEntryGift { get; set; }
        public MainWindow()
        {
            // Must run first so that the XAML-defined elements exist before handlers are attached.
            InitializeComponent();

            #region@@@ Init Config Node@@@

            // Convert.ToBoolean on a string gives false for null, accepts "true"/"false" in any
            // case, and throws FormatException for any other text, which would abort window
            // construction.
            UserConfig.ProductionMode = Convert.ToBoolean(ConfigHelperUser.GetNodeValue(ConfigHelperUser.ProductionMode));

            UserConfig.ProductionSFTP = Convert.ToBoolean(ConfigHelperUser.GetNodeValue(ConfigHelperUser.ProductionSFTP));

            UserConfig.DeleteOldPFX = Convert.ToBoolean(ConfigHelperUser.GetNodeValue(ConfigHelperUser.DeleteOldPFX));

            #endregion

            this.Closing += MainWindow_Closing;
            this.Closed += MainWindow_Closed;

            // Subscribes to the system-wide display event and then calls the handler once, so
            // IsPortrait is correct before any resolution change happens.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += new EventHandler(displaySettingsChanged);
            displaySettingsChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Portrait only when the height is strictly greater than the width. For example, 1080x1920
        /// is portrait, 1920x1080 is landscape, and a square screen counts as landscape.
        /// </summary>
        void displaySettingsChanged(object sender, EventArgs e)// ScreenResolutionChanged
        {
            if (System.Windows.SystemParameters.PrimaryScreenHeight > System.Windows.SystemParameters.PrimaryScreenWidth)
            {
                Manager.UI.IsPortrait = true;
            }
            else
            {
                Manager.UI.IsPortrait = false;
            }
        }

        /// <summary>
        /// Returns the first IPv4 address ("InterNetwork" is the AddressFamily name for IPv4).
        /// Inside a web request it resolves the requesting client's address; otherwise, or if that
        /// yields no IPv4 address, it uses the local host name's addresses. It returns an empty
        /// string if neither has one.
        /// </summary>
        public static String GetIP()    //web服务器获取客户端IP地址
        {
            String realip = string.Empty;
            if (System.Web.HttpContext.Current != null)
            {
                foreach (System.Net.IPAddress ip in System.Net.Dns.GetHostAddresses(System.Web.HttpContext.Current.Request.UserHostAddress))
                {
                    if (ip.AddressFamily.ToString() == "InterNetwork")
                    {
                        realip = ip.ToString();
                        break;
                    }
                }
            }
            if (realip != string.Empty)
            {
                return realip;
            }

            foreach (System.Net.IPAddress ip in System.Net.Dns.GetHostAddresses(System.Net.Dns.GetHostName()))
            {
                if (ip.AddressFamily.ToString() == "InterNetwork")
                {
                    realip = ip.ToString();
                    break;
                }
            }
            return realip;
        }

        /// <summary>
        /// Shows the home content.
        /// </summary>
        private void MainWindow_Load(object sender, EventArgs e)
        {
            ShowHome();
        }

        //Http port :8080 for pos requests
        //Https port : 8443 for watch requests
        private void StartHttpServer()
        {
            // Stops any existing listeners first so that a restart, such as after an IP change,
            // can bind the ports again.
            if (GeniusHttpListener != null)
            {
                GeniusHttpListener.Stop();
            }

            if (GeniusHttpsListener != null)
            {
                GeniusHttpsListener.Stop();
            }

            System.Diagnostics.Stopwatch time = new System.Diagnostics.Stopwatch();
            try
            {
                time.Start();
                // The same password is used to write the PFX and to load it, so the two must
                // match.
                string keyStorePassword = "KEYSTORE_PASSWORD";
                Action addCertToKeyStore = () =>
                {
                    Tools.SecurityManager.GenerateCSR.AddCertToKeyStore(keyStorePassword.ToCharArray(), "CN=" + Tools.WindowsManager.NetworkAdapter.RealIPAddress, Tools.SecurityManager.GenerateCSR.BbbposObdatorPfx);
                };

                // The certificate is generated when the PFX file is missing, or when DeleteOldPFX
                // is set. In the second case the config node is written back to "false" first, so
                // a later start regenerates only if the flag is set again. The in-memory
                // UserConfig.DeleteOldPFX is not changed here.
                if (System.IO.File.Exists(Tools.SecurityManager.GenerateCSR.BbbposObdatorPfx))
                {
                    if (UserConfig.DeleteOldPFX)
                    {
                        ConfigHelperUser.SetNodeValue(ConfigHelperUser.DeleteOldPFX, "false");
                        addCertToKeyStore();
                    }
                }
                else
                {
                    addCertToKeyStore();
                }

                //this cert file need create once and use until device factory reset
                System.Security.Cryptography.X509Certificates.X509Certificate2 cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(Tools.SecurityManager.GenerateCSR.BbbposObdatorPfx, keyStorePassword);
                if (!cert.Subject.Split('=')[1].Equals(Tools.WindowsManager.NetworkAdapter.RealIPAddress))
                {
                    addCertToKeyStore();
                    cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(Tools.SecurityManager.GenerateCSR.BbbposObdatorPfx, keyStorePassword);
                }
                time.Stop();
                Console.WriteLine("X509Certificate2 Elapsed(TotalMilliseconds):" + time.Elapsed.TotalMilliseconds);

                // The HTTPS listener binds only to the adapter's IP with TLS 1.2, and Start(5)
                // passes a backlog of 5.
                GeniusHttpsListener = HttpServer.HttpListener.Create(System.Net.IPAddress.Parse(Tools.WindowsManager.NetworkAdapter.RealIPAddress), 8443, cert, null, System.Security.Authentication.SslProtocols.Tls12, false);
                GeniusHttpsListener.RequestReceived += OnRequest;
                GeniusHttpsListener.Start(5);
            }
            catch (System.Exception ex)
            {
                // Any failure in this block, including certificate creation or loading, is logged
                // and then reported as a port-8443 conflict. Dispatcher.Invoke is needed because
                // this method runs on a background task.
                Log.Log4netHelper.WriteLog(MethodInfo.GetCurrentMethod().Name, "", ex);
                base.Dispatcher.Invoke(new System.Action(() =>
                {
                    ModernDialog.ShowMessage("Port 8443 is occupied. Please contact the administrator", "", MessageBoxButton.OK);
                }));
            }

            // A separate try block, so the HTTP listener on 8080 still starts when the HTTPS setup
            // failed. It binds to all interfaces.
            try
            {
                GeniusHttpListener = HttpServer.HttpListener.Create(System.Net.IPAddress.Any, 8080);
                GeniusHttpListener.RequestReceived += OnRequest;
                GeniusHttpListener.Start(5);
            }
            catch (System.Exception)
            {
                base.Dispatcher.Invoke(new System.Action(() =>
                {
                    ModernDialog.ShowMessage("Port 8080 is occupied. Please contact the administrator", "", MessageBoxButton.OK);
                }));
            }
        }

        /// <summary>
        /// A blank address, such as when an adapter loses its IP, is ignored. Any other address
        /// restarts both listeners, which also regenerates the certificate if the IP no longer
        /// matches its subject.
        /// </summary>
        private void NetworkAdapter_NetworkAdapterChangedEvent(string ipAddress)
        {
            if (string.IsNullOrWhiteSpace(ipAddress))
            {
                return;
            }
            StartHttpServer();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            // The controller is obtained through getInstance with a listener that wraps this
            // window, and its debug logging is turned on.
            this.bbDeviceController = Bbpos.BBDevice.ClassicDesktop.BBDeviceController.getInstance(new MyBBDeviceControllerListener(this));
            Bbpos.BBDevice.ClassicDesktop.BBDeviceController.setDebugLogEnabled(true);

            // Looked up here rather than in the constructor because the named template children
            // exist only after rendering.
            closeButton = FindControl.GetChildObject<Button>(this, "ButtonClose");
            busyIndicator = FindControl.GetChildObject<BusyIndicator>(this, "BusyIndicator");
            busyIndicator.IsBusy = true;
            // Pumps the message loop so the busy overlay is painted before the long start-up work
            // begins.
            WpfApplication.DoEvents();

            WinInterop.WindowInteropHelper interopHelper = new WinInterop.WindowInteropHelper(this);
            // The native handle is valid now that the window has been shown, and it is stored for
            // use elsewhere in the app.
            App.AppHwnd = interopHelper.Handle;

            // Start-up work runs off the UI thread. Every UI change inside goes through
            // Dispatcher.Invoke, and LoadSettingsAndLastDevice runs on this background thread
            // after the overlay is hidden.
            Task.Run(() =>
            {
                base.Dispatcher.Invoke(() => busyIndicator.BusyContent = "Loading,please wait...");
                GetIP();
                StartHttpServer();

                // Writes each screen's working area and bounds to the debug output only.
                foreach (var screen in Screens.GetAllScreens())
                {
                    Debug.WriteLine("RW(width " + screen.WorkingArea.Width + ",height " + screen.WorkingArea.Height + "):B(" + screen.Bounds.Width + "," + screen.Bounds.Height + ") for " + screen.DeviceName);
                }
                base.Dispatcher.Invoke(() => busyIndicator.IsBusy = false);
                LoadSettingsAndLastDevice();
            });
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // The first close request disables the button, and any later request is canceled while
            // it stays disabled. If no reader is connected, the first request proceeds and the
            // window closes.
            if (this.closeButton.IsEnabled == false)
            {
                e.Cancel = true;
                return;
            }
            FindControl.GetChildObject<Button>(this, "ButtonClose").IsEnabled = false;
            if (bbDeviceController.getConnectionMode() != Bbpos.BBDevice.ClassicDesktop.ConnectionMode.NONE)
            {
                ShowHome();
                ActionShowHomeIndicator?.Invoke("Closing,please wait...");
                WpfApplication.DoEvents();
                // Marks that closing was deferred so the reader could be disconnected first, and
                // the close itself is canceled here.
                this.IsDisconnectBtBeforeCloseForm = true;
                e.Cancel = true;
                if (bbDeviceController.getConnectionMode() == Bbpos.BBDevice.ClassicDesktop.ConnectionMode.USB)
                {
                    bbDeviceController.stopUsb();
                }
                else if (bbDeviceController.getConnectionMode() == Bbpos.BBDevice.ClassicDesktop.ConnectionMode.BLUETOOTH)
                {
                    // The Bluetooth disconnect runs on its own thread so the UI thread stays
                    // responsive. IsBackground keeps that thread from holding the process open.
                    System.Threading.Thread disconnectThread = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                    {
                        bbDeviceController.disconnectBT();
                    }));
                    disconnectThread.IsBackground = true;
                    disconnectThread.Start();
                }
            }
        }
        /// <summary>
        /// Does nothing when the window has closed.
        /// </summary>
        private void MainWindow_Closed(object sender, EventArgs e)
        {
        }
    }
}
