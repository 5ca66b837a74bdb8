/*
 * Starts over-the-air firmware or config updates for the card reader held by the main window. The
 * constructor gets an OTA controller and gives it a listener that wraps this page, the main
 * window's device controller and the server URL. It also hooks the dialog's Cancel button. Each
 * update button turns on the busy overlay and builds an options dictionary of vendor and app
 * credentials from UserConfig plus update flags. It then starts the remote update, and only a
 * synchronous exception from that start call is handled here.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Bbpos.BBDeviceOTA.ClassicDesktop;
using FirstFloor.ModernUI.App.BBDeviceOTA;
using FirstFloor.ModernUI.Windows.Controls;
using UserControl = System.Windows.Controls.UserControl;

namespace FirstFloor.ModernUI.App.PagesFlow
{
    /// <summary>
    /// Interaction logic for FirmWareUpdate.xaml
    /// </summary>
    public partial class FirmWareUpdate : UserControl
    {
        private readonly ModernWindowDialog _ModernWindowDialog;
        MainWindow _mainWindow = (MainWindow) Application.Current.MainWindow;
        private BBDeviceOTAController _otaController;

        public FirmWareUpdate(ModernWindowDialog dialog)
        {
            InitializeComponent();

            UserStatus.CurrentModuleEnum = ModuleEnum.FirmWareUpdate;

            // The listener is handed this page so the controller can call back into it. The two
            // setters below run here in the constructor, before any button can start an update.
            _otaController = BBDeviceOTAController.getInstance(new MyBBDeviceOTAControllerListener(this));

            _otaController.setBBDeviceController(_mainWindow.bbDeviceController);
            _otaController.setOTAServerURL(UserConfig.LORBETIX_OTA_SERVERURL);

            dialog.CancelButton.Click += CancelButton_Click;
        }

        /// <summary>
        /// Stops the controller only when it reports a state other than IDLE. Any exception from
        /// reading the state or from stopping is swallowed, so the click never fails.
        /// </summary>
        void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var state = _otaController.getBBDeviceOTAControllerState();

                if (state != BBDeviceOTAControllerState.IDLE)
                {
                    _otaController.stop();
                }
            }
            catch (Exception)
            {
            }
        }

        private void ButtonFirmUpdate_Click(object sender, RoutedEventArgs e)
        {
            // On success the busy overlay stays on, because this method turns it off only in the
            // catch below.
            BusyIndicatorFullTransparent.IsBusy = true;
            BusyIndicatorFullTransparent.Text = "Updating...";
            appendStatus("Remote updating firmware...");
            
            Dictionary<String, Object> options = new Dictionary<String, Object>();
            options.put("vendorID", UserConfig.LORBETIX_OTA_VendorID);
            options.put("appID", UserConfig.LORBETIX_OTA_APPID);
            options.put("vendorSecret", UserConfig.LORBETIX_OTA_VendorSecret);
            options.put("appSecret", UserConfig.LORBETIX_OTA_AppSecret);
            options.put("forceUpdate", false);

            // Selects the light firmware type for this request.
            options.put("firmwareType", FirmwareType.TYPE_LIGHT);
            
            try
            {
                _otaController.startRemoteFirmwareUpdate(options);
            }
            catch (System.Exception ex)
            {
                // A failed start is logged, the overlay is cleared so the page can be used again,
                // and the message is shown to the user.
                appendStatus(ex.Message);

                BusyIndicatorFullTransparent.IsBusy = false;

                ModernWindowDialog.ShowMessage(ex.Message, "", MessageBoxButton.OK);
            }
        }

        private void BtnConfigUpdate_OnClick(object sender, RoutedEventArgs e)
        {
            BusyIndicatorFullTransparent.IsBusy = true;
            BusyIndicatorFullTransparent.Text = "Updating...";
            appendStatus("Remote updating config...");

            Dictionary<String, Object> options = new Dictionary<String, Object>();
            options.put("vendorID", UserConfig.LORBETIX_OTA_VendorID);
            options.put("appID", UserConfig.LORBETIX_OTA_APPID);
            options.put("vendorSecret", UserConfig.LORBETIX_OTA_VendorSecret);
            options.put("appSecret", UserConfig.LORBETIX_OTA_AppSecret);
            options.put("forceUpdate", 0);

            options.put("configType", 0);
            try
            {
                _otaController.startRemoteConfigUpdate(options);
            }
            catch (System.Exception ex)
            {
                appendStatus(ex.Message);

                BusyIndicatorFullTransparent.IsBusy = false;
                
                ModernWindowDialog.ShowMessage(ex.Message, "", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Status text goes only to the console, not to any control on this page.
        /// </summary>
        public void appendStatus(string s)
        {
            System.Console.WriteLine(s);
        }
    }
}
