/*
 * Drives the home page of a payment front end: it shows device connection state, shows a busy
 * overlay when the main window asks for one, and starts an order-retrieval-and-payment run when
 * the main window raises its transaction-details event. The constructor wires these callbacks onto
 * the single application main window, which is cached in a field. A retrieval run shows the busy
 * overlay and disables the page, then asks the main window for the transaction details. It then
 * either reports a failure to the POS and returns to idle, or hands off to the payment screen.
 * OnNavigatedTo also serves as the reset routine after each failed run.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Obdator.Genius.Winform.Models;
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Controls;
using FirstFloor.ModernUI.Windows.Navigation;
using FontFamily = System.Windows.Media.FontFamily;

namespace FirstFloor.ModernUI.App.PagesFlow
{
    /// <summary>
    /// Interaction logic for Home.xaml
    /// </summary>
    public partial class Home : UserControl, IContent
    {
        /// <summary>
        /// The cast of Application.Current.MainWindow runs when the field is initialised, so the
        /// main window must already exist and be a MainWindow before any Home is built, or
        /// construction throws.
        /// </summary>
        private readonly MainWindow _mainWindow = (MainWindow)Application.Current.MainWindow;
        /// <summary>
        /// Within this code it is only read and set in Home_Loaded.
        /// </summary>
        private bool _isReadSettings;

        public Home()
        {
            InitializeComponent();

            // This is a static event, so the handler is attached to the type rather than to the
            // cached window. Every Home built adds another subscription, and raising the event
            // runs one retrieval per subscriber.
            MainWindow.RetrieveTransactionDetailsEvent += MainWindow_RetrieveTransactionDetailsEvent;

            // Shows the busy overlay with the caller's text, shifted 100 units up by the negative
            // top margin.
            _mainWindow.ActionShowHomeIndicator += busyText =>
            {
                BusyIndicator.Margin = new Thickness(0, -100, 0, 0);
                BusyIndicator.IsBusy = true;
                BusyIndicator.Text = busyText;
            };
            _mainWindow.ActionHideHomeIndicator += () => { BusyIndicator.IsBusy = false; };
            // Assigned with = rather than +=, so the most recently built Home owns the connection
            // callback. Invoke runs the body on the UI thread and blocks the caller until it
            // finishes, so the callback can be raised from any thread.
            _mainWindow.ActionConnected = isConnected => Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (isConnected)
                {
                    _mainWindow.Connected = true;
                    TextBlockSelectDevice.FontFamily = new FontFamily("Segoe UI Semibold");
                    TextBlockSelectDevice.FontSize = 20;
                    bool changeColor = false;
                    // Bluetooth and USB are checked separately. For any other connect type the
                    // font changes, but the label and image keep their previous values.
                    if (_mainWindow.BBDeviceConnectedType == MainWindow.ConnectType.Bluetooth)
                    {
                        TextBlockSelectDevice.Text = "BT Device Connected";
                        if (changeColor) {
                            var image = new BitmapImage(new Uri("/Assets/images/icon/device/ic_chipperbt@2x.png", UriKind.Relative));
                            ImageSelectDevice.Source = image;
                        } else {
                            var image = new BitmapImage(new Uri("/Assets/images/icon_white/device/ic_chipperbt@2x.png", UriKind.Relative));
                            ImageSelectDevice.Source = image;
                        }
                    }
                    if (_mainWindow.BBDeviceConnectedType == MainWindow.ConnectType.USB)
                    {
                        TextBlockSelectDevice.Text = "USB Device Connected";
                        if (changeColor) {
                            var image = new BitmapImage(new Uri("/Assets/images/icon/device/ic_chipper2x@2x.png", UriKind.Relative));
                            ImageSelectDevice.Source = image;
                        } else {
                            var image = new BitmapImage(new Uri("/Assets/images/icon_white/device/ic_chipper2x@2x.png", UriKind.Relative));
                            ImageSelectDevice.Source = image;
                        }
                    }
                }
                else
                {
                    // In the disconnected branch, the stored device info is cleared and the
                    // add-device prompt is shown.
                    _mainWindow.DeviceInfo = null;
                    _mainWindow.Connected = false;
                    var image = new BitmapImage(new Uri("/Assets/images/icon_white/device/ic_add_device.png", UriKind.Relative));
                    ImageSelectDevice.Source = image;
                    TextBlockSelectDevice.Text = "No Device.Please select device";
                    // DisconnectDevice is skipped while an EMV authorization is in place, or while
                    // device selection or firmware update is the current module.
                    if (!_mainWindow.IsEmvAuthorized &&
                        UserStatus.CurrentModuleEnum != ModuleEnum.SelectDevice && UserStatus.CurrentModuleEnum != ModuleEnum.FirmWareUpdate)
                    {
                        _mainWindow.DisconnectDevice();
                    }
                }
            }));
            Loaded += Home_Loaded;
        }

        /// <summary>
        /// Passes nulls because RetrieveOrderAndPay has a click-handler signature but never reads
        /// its arguments.
        /// </summary>
        private void MainWindow_RetrieveTransactionDetailsEvent()
        {
            RetrieveOrderAndPay(null, null);
        }

        private void Home_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control re-enters the visual tree, and the flag
            // limits this block to the first load.
            if (!_isReadSettings)
            {
                _isReadSettings = true;
            }

        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);


        }
        /// <summary>
        /// Runs one retrieval. The first Invoke shows the overlay and disables the page before
        /// RetrieveTransactionDetails is called, which returns an error string. Routing UI work
        /// through Invoke lets this method be called from a non-UI thread.
        /// </summary>
        private void RetrieveOrderAndPay(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                BusyIndicator.IsBusy = true;
                BusyIndicator.Visibility = Visibility.Visible;
                // The overlay text depends on UserConfig.ProductionMode: a generic message in
                // production, a descriptive one otherwise.
                BusyIndicator.Text = UserConfig.ProductionMode ? "Processing..." : "Retrieve order detail";
                IsEnabled = false;
            }));


            // This call runs on the calling thread, outside the dispatcher, so the UI thread is
            // not held while details are retrieved when the caller is a background thread.
            string error = _mainWindow.RetrieveTransactionDetails();
            // Any non-blank string counts as failure. Null, empty or whitespace-only results
            // continue to the success path.
            if (!string.IsNullOrWhiteSpace(error))
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    IsEnabled = true;
                    BusyIndicator.IsBusy = false;
                    // The failure is written back to the POS before the dialog, because
                    // ShowMessage blocks until it is dismissed.
                    _mainWindow.ResponseWriteFailureJSONOrXMLToPos("FAILED", error, _mainWindow.FlowResponse, _mainWindow.FlowRequestParameter);
                    _mainWindow.IsTrading = false;
                    ModernDialog.ShowMessage(error, "", MessageBoxButton.OK);
                    // OnNavigatedTo(null) restores the idle screen state and reinitialises the
                    // transaction flow.
                    OnNavigatedTo(null);
                }));
                return;
            }

            Dispatcher.Invoke(new Action(() =>
            {
                IsEnabled = true;
                BusyIndicator.IsBusy = false;
                // Add-value and balance-inquiry types are refused with a "method not allow"
                // failure before the amount is examined.
                if (_mainWindow.TransactionDetails.TransactionType == "ADDVALUE" || _mainWindow.TransactionDetails.TransactionType == "BALANCEINQUIRY")
                {
                    _mainWindow.ResponseWriteFailureJSONOrXMLToPos("FAILED", "method not allow", _mainWindow.FlowResponse, null);
                    OnNavigatedTo(null);
                }
                else if (!MainWindow.TotalAmount.Equals(decimal.Zero))
                {
                    // For a non-zero total, per-transaction card state (result, check-card count,
                    // fallback and EMV flags) is cleared before the payment screen is shown.
                    _mainWindow.CurTransactionResultToPos = null;
                    _mainWindow.checkCardCount = 0;
                    _mainWindow.fallback = false;
                    _mainWindow.isEMVStart = false;
                    _mainWindow.isEMVTryAnotherCard = false;
                    _mainWindow.emvRefund = false;
                    MainWindow.Paymenting = false;

                    if (_mainWindow.UpdateSettingsResult.Tip != ""
                        && _mainWindow.curTransactionType != "REFUND")
                    {
                        _mainWindow.ShowPayment();
                    }
                    else
                    {
                        _mainWindow.ShowPayment();
                    }
                }
                else
                {
                    // A zero total builds a FAILED result and sends it through the normal result
                    // writer rather than the failure writer, then warns and resets. A total of
                    // 0.00 also lands here, since decimal Equals compares value and not scale.
                    _mainWindow.IsTrading = false;
                    _mainWindow.CurTransactionResultToPos = new TransactionResult();
                    _mainWindow.CurTransactionResultToPos.Status = "FAILED";
                    _mainWindow.CurTransactionResultToPos.ErrorMessage = "Total amount can't be zero";
                    _mainWindow.ResponseWriteJSONOrXMLToPos(_mainWindow.CurTransactionResultToPos,
                        _mainWindow.FlowResponse, null);
                    ModernDialog.ShowMessage("Total amount can't be zero", "", MessageBoxButton.OK);
                    OnNavigatedTo(null);
                }
            }));
        }

        private void ButtonSelectDevice_OnClick(object sender, RoutedEventArgs e)
        {
            // Shows SelectDevice modally with only a Cancel button. ShowDialog blocks until the
            // dialog closes.
            ModernWindowDialog modernWindowDialog = new ModernWindowDialog { Title = "Select device" };
            modernWindowDialog.Buttons = new[] { modernWindowDialog.CancelButton };
            SelectDevice selectDevice = new SelectDevice(modernWindowDialog);
            modernWindowDialog.Content = selectDevice;
            modernWindowDialog.Background = new SolidColorBrush(Colors.Red);
            modernWindowDialog.ShowDialog();

            // After the dialog closes, the current module returns to Home, which lets the
            // ActionConnected callback disconnect on a drop again. The device-state callback is
            // then cleared.
            UserStatus.CurrentModuleEnum = ModuleEnum.Home;
            MainWindow.ActionDeviceState = null;
        }

        private void BtnInfo_OnClick(object sender, RoutedEventArgs e)
        {
            // InfoOrSettings picks the page that ShowSettings opens; this button sets the Info
            // page.
            _mainWindow.InfoOrSettings = "/PagesSettingsAndInfo/Info.xaml";
            _mainWindow.ShowSettings();
        }

        private void BtnSettings_OnClick(object sender, RoutedEventArgs e)
        {
            // This button sets the user guide page path.
            _mainWindow.InfoOrSettings = "/PagesSettingsAndInfo/UserGuide.xaml";
            _mainWindow.ShowSettings();
        }

        public void OnFragmentNavigation(FragmentNavigationEventArgs e)
        {

        }

        public void OnNavigatedFrom(NavigationEventArgs e)
        {
        }
        /// <summary>
        /// Resets to idle: sets the screen and module markers, turns the overlay off, enables the
        /// page and reinitialises the transaction flow through the main window. It is called with
        /// null after failed runs, so it must not read e.
        /// </summary>
        public void OnNavigatedTo(NavigationEventArgs e)
        {
            ObdatorStatus.RunCurrentScreenEnum = CurrentScreenEnum.IdleSreen;
            UserStatus.CurrentModuleEnum = ModuleEnum.Home;
            BusyIndicator.IsBusy = false;
            IsEnabled = true;
            _mainWindow.InitTransactionFlowStatus();
        }

        public void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {

        }

        private void Button11_Click(object sender, RoutedEventArgs e)
        {
        }

    }
}
