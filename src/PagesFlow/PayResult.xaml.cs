/*
 * Shows the outcome of a finished transaction. On each arrival it marks the screen as the result
 * screen and starts a three-second timer that returns to the home page. It fills the status image,
 * status text and approved amount from the main window's current transaction result. The same
 * arrival also starts a background thread that uploads every file in the local Log folder over
 * SFTP, deleting each uploaded file in production mode. Both the Done button and the timer lead
 * home, and the button also stops the timer.
 */
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Navigation;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Log4netHelper = FirstFloor.ModernUI.App.Log.Log4netHelper;

namespace FirstFloor.ModernUI.App.PagesFlow
{
    /// <summary>
    /// PayResult.xaml 的交互逻辑
    /// </summary>
    public partial class PayResult : UserControl, IContent
    {
        private MainWindow _mainWindow = (MainWindow)App.Current.MainWindow;

        /// <summary>
        /// Created on the first OnNavigatedTo and reused on later visits, so its Tick handler is
        /// attached only once per page instance.
        /// </summary>
        private DispatcherTimer autoClosePageDispatcherTimer;

        public PayResult()
        {
            InitializeComponent();
        }

        private void ButtonDone_Click(object sender, RoutedEventArgs e)
        {
            // Stopping the timer here keeps its pending tick from calling ShowHome again after the
            // user has already left.
            autoClosePageDispatcherTimer.Stop();
            _mainWindow.ShowHome();
        }

        public void OnFragmentNavigation(FragmentNavigationEventArgs e)
        {
            
        }

        public void OnNavigatedFrom(NavigationEventArgs e)
        {
           
        }

        public void OnNavigatedTo(NavigationEventArgs e)
        {
            Payment.StopScreenTimeout();
            _mainWindow.SetCloseButtonIsEnabled(true);

            if (autoClosePageDispatcherTimer == null)
            {
                autoClosePageDispatcherTimer = new DispatcherTimer();
                autoClosePageDispatcherTimer.Tick += (timerSender, timerArgs) =>
                {
                    _mainWindow.ShowHome();
                    autoClosePageDispatcherTimer.Stop();
                };
                // Three seconds after Start, the tick sends the user home and stops the timer, so
                // it fires once per visit.
                autoClosePageDispatcherTimer.Interval = TimeSpan.FromSeconds(3);
            }
            // Restarted on every arrival, so each visit gets a fresh three-second countdown.
            autoClosePageDispatcherTimer.Start();
            ObdatorStatus.RunCurrentScreenEnum = CurrentScreenEnum.TransactionResult;
            
            // The SFTP transfer runs off the UI thread so the page stays responsive, and
            // IsBackground lets the process exit without waiting for an unfinished upload.
            var thread = new System.Threading.Thread(
                        () => {
                            try
                            {
                                System.IO.DirectoryInfo logFolder = new System.IO.DirectoryInfo("Log");
                                // The file list is captured before NewLogFileName runs, so any
                                // file that call begins is not part of this upload pass.
                                System.IO.FileInfo[] files = logFolder.GetFiles();
                                Log4netHelper.NewLogFileName(UserConfig.SerialNumber);
                                SFTPHelper.SFTPOperation sftp = new SFTPHelper.SFTPOperation(UserConfig.SFTPIp,UserConfig.SFTPPort,UserConfig.SFTPUserName,UserConfig.SFTPPassword);
                                if(sftp.Connect() == true)
                                {
                                    // Put below targets the remote path joined to the file name by
                                    // plain concatenation, e.g. "logs/" + "a.log" gives
                                    // "logs/a.log", so the configured path must carry its own
                                    // trailing separator.
                                    sftp.CreateDirectory(UserConfig.SFTPRemotePath);
                                    foreach(var logFile in files)
                                    { 
                                        if(sftp.Put(logFile.FullName,UserConfig.SFTPRemotePath + logFile.Name))
                                        {
                                            // A local file is deleted only after its upload
                                            // succeeds and only in production mode; otherwise it
                                            // stays and is sent again on a later visit.
                                            if(UserConfig.ProductionMode == true)
                                            {
                                                System.IO.File.Delete(logFile.FullName);
                                            }
                                        }
                                        else
                                        {
                                            Log4netHelper.WriteLog("Upload log","failed");
                                        }
                                    }
                                    
                                }
                                else
                                {
                                    Log4netHelper.WriteLog("Upload log", "connect sftp faile");
                                }
                            }
                            catch(Exception ex)
                            {
                                Log4netHelper.WriteLog("Upload log", "Exception\r\n", ex);
                            }
                        }) { IsBackground = true };
            thread.Start();

            string imageUri = "";
            string transactionStatus = "";
            Obdator.Genius.Winform.Models.TransactionResult transactionResult = _mainWindow.CurTransactionResultToPos;

            string transactionType = transactionResult.TransactionType;
            // Hidden first so an amount shown for an earlier approved result does not stay visible
            // when this page is reused for a result that is not approved.
            TextBlockAmount.Visibility = Visibility.Hidden;
            if (!string.IsNullOrWhiteSpace(transactionResult.Status))
            {
                // ToUpper makes the match case-insensitive, so "approved" or "Approved" both count
                // as approved.
                if (transactionResult.Status.ToUpper().Equals("APPROVED"))
                {

                    TextBlockAmount.Visibility = Visibility.Visible;
                    imageUri = "/Assets/images/img/status_success@2x.png";
                    transactionStatus = transactionType + " - Approved";
                }
                else if (transactionResult.Status.ToUpper().Equals("DECLINED"))
                {
                    imageUri = "/Assets/images/img/status_fail@2x.png";
                    transactionStatus = transactionType + " - Declined";
                }
                else
                {
                    imageUri = "/Assets/images/img/status_fail@2x.png";
                    transactionStatus = transactionType + " - " + transactionResult.Status;
                }
            }
            else
            {
                imageUri = "/Assets/images/img/status_fail@2x.png";
                transactionStatus = transactionType + " - " + transactionResult.Status;
            }

            BitmapImage resultImage = new BitmapImage(new Uri(imageUri, UriKind.Relative));
            ImageResult.Source = resultImage;
            TextBlockStatus.Text = transactionStatus;
            // The amount text is set in every case but is only visible when the status was
            // approved.
            TextBlockAmount.Text = "$" + _mainWindow.CurTransactionResultToPos.AmountApproved;

        }

        public void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            
        }
    }
}
