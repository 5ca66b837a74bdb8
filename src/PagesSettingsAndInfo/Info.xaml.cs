/*
 * Shows the details of the reader held in MainWindow.DeviceInfo (serial number, firmware and
 * hardware versions, battery and NFC support) and opens the firmware update in a modal dialog.
 * OnNavigatedTo and the dialog's close both set UserStatus.CurrentModuleEnum to Info and refresh
 * the text.
 */
using FirstFloor.ModernUI.App.Models;
using FirstFloor.ModernUI.App.PagesFlow;
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Navigation;
using System.Windows;
using System.Windows.Controls;

namespace FirstFloor.ModernUI.App.PagesSettingsAndInfo
{
    /// <summary>
    /// The connected reader's details, and the way to the firmware update dialog.
    /// </summary>
    public partial class Info : UserControl, IContent
    {
        /// <summary>
        /// Taken when the page is built, and the cast throws if the application's main window is
        /// not a MainWindow.
        /// </summary>
        private MainWindow _mainwin = (MainWindow)App.Current.MainWindow;

        public Info()
        {
            InitializeComponent();
        }

        private void ShowDeviceInfo()
        {
            DeviceInfo deviceInfo = _mainwin.DeviceInfo;
            // A null DeviceInfo means no reader has been selected, so a prompt is shown instead of
            // the fields.
            if (deviceInfo == null)
            {
                TextBlockDeviceInfo.Text = "No Device.Please select device";
                return;
            }
            // Each value is written as the object prints it; a batteryPercentage of 80 shows as
            // "Battery: 80%".
            TextBlockDeviceInfo.Text = "Serial number: " + deviceInfo.serialNumber
                + "\nFirmware version: " + deviceInfo.firmwareVersion
                + "\nHardware version: " + deviceInfo.hardwareVersion
                + "\nBattery: " + deviceInfo.batteryPercentage + "%"
                + "\nNFC supported: " + deviceInfo.isSupportedNfc;
        }

        private void ButtonFirmWareUpdate_OnClick(object sender, RoutedEventArgs e)
        {
            ModernWindowDialog modernWindowDialog = new ModernWindowDialog { Title = "Firmware update" };
            // Cancel is the only button, so the dialog is closed either with it or by
            // FirmWareUpdate, which is handed the dialog.
            modernWindowDialog.Buttons = new[] { modernWindowDialog.CancelButton };
            modernWindowDialog.Content = new FirmWareUpdate(modernWindowDialog);
            // FirmWareUpdate sets its own module; once the dialog closes this page owns the screen
            // again, and the reader may report a new firmware version.
            modernWindowDialog.ShowDialog();

            UserStatus.CurrentModuleEnum = ModuleEnum.Info;
            ShowDeviceInfo();
        }

        public void OnFragmentNavigation(FragmentNavigationEventArgs e)
        {
        }

        public void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        public void OnNavigatedTo(NavigationEventArgs e)
        {
            UserStatus.CurrentModuleEnum = ModuleEnum.Info;
            // Entering this page also puts the screen state back to idle.
            ObdatorStatus.RunCurrentScreenEnum = CurrentScreenEnum.IdleSreen;
            ShowDeviceInfo();
        }

        public void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }
    }
}
