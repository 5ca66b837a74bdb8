/*
 * Sets up the WPF application so that only one copy runs per machine session, and applies the UI
 * theme, font size and accent colour. A named EventWaitHandle decides which process is first; any
 * later process brings the first one's window forward and exits. The first process registers
 * exception handlers for the UI dispatcher and the AppDomain, then starts the network adapter
 * listener. Static helpers grant file and folder ACL rights and bring windows to the foreground
 * through User32 calls.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using FirstFloor.ModernUI.App.Tools.WindowsManager;
using FirstFloor.ModernUI.Presentation;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.Text;
using System.Reflection;
using FirstFloor.ModernUI.App.Log;
using System.Net;
namespace FirstFloor.ModernUI.App
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        [DllImport("User32.dll")]
        public static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);
        [DllImport("User32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll", SetLastError = true)] private static extern bool IsIconic(IntPtr hWnd);
        /// <summary>
        /// Window handle used by ActivateApp; the code here only reads it.
        /// </summary>
        public static IntPtr AppHwnd;
        private const int SW_SHOWNORMAL = 1;
        const int SW_RESTORE = 9;

        /// <summary>
        /// Held as a property so the named handle stays open for the life of the process, which
        /// keeps the name in use for later instances.
        /// </summary>
        public EventWaitHandle ProgramStarted { get; set; }

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern void SwitchToThisWindow(IntPtr hWnd, bool fAltTab);

        protected override void OnStartup(StartupEventArgs e)
        {
            // Makes ServicePointManager connections use TLS 1.2 only, set before any network code
            // below runs.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            #region 第一个实例才支持以下代码

            // onlyInstance comes back true only when this call creates the named handle, so a
            // second process sees false.
            bool onlyInstance = false; ProgramStarted = new EventWaitHandle(false, EventResetMode.AutoReset, "MyTctiApp", out onlyInstance);

            if (!onlyInstance)
            {
                // ActivateWindow ends the process, so the return after it is never reached in
                // practice.
                ActivateWindow();
                return;
            }
            else
            {
                // Handlers are registered before base.OnStartup, so exceptions raised during
                // window creation already reach them.
                Application.Current.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(App_OnDispatcherUnhandledException);
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

                #region 启动Monitor服务监听线程

                NetworkAdapter.ListenNetworkAdapter();

                #endregion
                base.OnStartup(e);
                // Runs after base.OnStartup and before any menu or popup is shown, so popups take
                // the corrected alignment.
                FixPopupBug();

                // set current theme
                var settings = new SettingsAppearanceViewModel();
                // Picks the sixth entry of Themes, so the list must hold at least six items or
                // this throws.
                settings.SelectedTheme = settings.Themes[5];

                // set current font size
                // A1554: disallow change font size.
                AppearanceManager.Current.FontSize = FirstFloor.ModernUI.Presentation.FontSize.Large;
                AppearanceManager.Current.AccentColor = (Color)ColorConverter.ConvertFromString("#1BAEC5");//change it to your favor  
            }

            #endregion
        }

        /// <summary>
        /// Adds an allow rule granting the account full control of one file, and keeps the file's
        /// existing rules.
        /// </summary>
        public static void SetAccount(string filePath, string username)
        {
            FileInfo fInfo = new FileInfo(filePath);
            FileSecurity fSecurity = fInfo.GetAccessControl();
            fSecurity.AddAccessRule(new FileSystemAccessRule(username, FileSystemRights.FullControl, AccessControlType.Allow));
            fInfo.SetAccessControl(fSecurity);
        }

        /// <summary>
        /// Defaults to ContainerInherit and ObjectInherit with no propagation flags, so the rule
        /// also reaches subfolders and files.
        /// </summary>
        public static bool SetFolderACL(string FolderPath, string UserName, System.Security.AccessControl.FileSystemRights Rights, System.Security.AccessControl.AccessControlType AllowOrDeny)
        {
            InheritanceFlags inherits = InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit;
            return SetFolderACL(FolderPath, UserName, Rights, AllowOrDeny, inherits, System.Security.AccessControl.PropagationFlags.None, System.Security.AccessControl.AccessControlModification.Add);
        }
        public static bool SetFolderACL(string FolderPath, string UserName, System.Security.AccessControl.FileSystemRights Rights, System.Security.AccessControl.AccessControlType AllowOrDeny,
            InheritanceFlags Inherits, System.Security.AccessControl.PropagationFlags PropagateToChildren, System.Security.AccessControl.AccessControlModification AddResetOrRemove)
        {
            DirectoryInfo dInfo = new DirectoryInfo(FolderPath);


            bool isModified = false;
            DirectorySecurity dSecurity = dInfo.GetAccessControl(System.Security.AccessControl.AccessControlSections.Access);
            FileSystemAccessRule accessRule = new FileSystemAccessRule(UserName, Rights, Inherits, PropagateToChildren, AllowOrDeny);

            // isModified reports whether the rule list changed, but the security is written back
            // to the folder either way.
            dSecurity.ModifyAccessRule(AddResetOrRemove, accessRule, out isModified);
            dInfo.SetAccessControl(dSecurity);
            return isModified;
        }

        /// <summary>
        /// When Windows uses right-handed menu alignment, WPF popups open on the left; forcing the
        /// cached flag to false makes them open left-aligned.
        /// </summary>
        public static void FixPopupBug()
        {
            if (SystemParameters.MenuDropAlignment)
            {
                // Relies on the private static field of SystemParameters, which holds the cached
                // value the property reads.
                var field = typeof(SystemParameters).GetField("_menuDropAlignment", BindingFlags.NonPublic | BindingFlags.Static);
                field.SetValue(null, false);
            }
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
        }

        /// <summary>
        /// In the payment page the exception goes to the window's transaction handling; anywhere
        /// else it is only logged through log4net.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            var mainWindow = this.MainWindow as MainWindow;
            if (mainWindow.IsInPaymentPage == true)
            {
                mainWindow.ExceptionTransaction(e.Exception, true, true);
            }
            else
            {
                Log4netHelper.WriteLog("Exception", "", e.Exception);
            }
            // 让程序保持运行，避免崩溃
            e.Handled = true;
        }

        void App_OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                e.Handled = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unrecoverable UI thread global exception");
            }
        }

        /// <summary>
        /// Takes the first other process with the same name, maximizes its main window (show
        /// command 3) and brings it forward, then exits this process with code 1.
        /// </summary>
        public static void ActivateWindow()
        {
            Process current = Process.GetCurrentProcess();
            foreach (Process process in Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName))
            {
                if (current.Id != process.Id)
                {
                    IntPtr handle = process.MainWindowHandle;
                    ShowWindowAsync(handle, 3);
                    SetForegroundWindow(handle);
                    break;
                }
            }
            // The one-second pause gives the asynchronous show request time to run before the
            // process ends.
            Thread.Sleep(1000);
            Environment.Exit(1);
        }

        public static void ActivateApp()
        {
            ShowWindowAsync(AppHwnd, 3);
            SetForegroundWindow(AppHwnd);
        }

        /// <summary>
        /// The runtime gives no way to mark an AppDomain exception as handled, so this handler can
        /// only log it.
        /// </summary>
        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                Exception ex = e.ExceptionObject as Exception;

                string    errorMsg = "Non-WPF form thread is abnormal : \n\n";


                // Start is called before every write, so logging works even if nothing else has
                // started the logger yet.
                LogHelper.LogHelper.Instance.Start();
                LogHelper.LogHelper.Instance.WriteLog(errorMsg+ex.Message + Environment.NewLine + ex.StackTrace,LogHelper.LogType.Notice);


            }
            catch
            {
                // Shown only when building or writing the log entry throws.
                MessageBox.Show("Unrecoverable WPF form thread exception, The application will quit!");
            }
        }

        /// <summary>
        /// Builds one log entry from the exception message, the inner exception's message when
        /// there is one, and the stack trace.
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("The application encountered an uncaught exception应用程序出现了未捕获的异常，{0}\n", e.Exception.Message);
            if (e.Exception.InnerException != null)
            {
                sb.AppendFormat("\n {0}", e.Exception.InnerException.Message);
            }
            sb.AppendFormat("\n {0}", e.Exception.StackTrace);

        

            LogHelper.LogHelper.Instance.Start();
            LogHelper.LogHelper.Instance.WriteLog(sb.ToString(),LogHelper.LogType.Notice);

            // 让程序保持运行，避免崩溃
            e.Handled = true;
        }
    }
}
