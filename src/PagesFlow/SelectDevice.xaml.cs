/*
 * Lets the user pick Bluetooth or USB as the device link, scan for Bluetooth ports, and connect or
 * disconnect through the main window's device controller, all inside a dialog window. Connection
 * state, the port list and the controller live on the main window; this control reads them to
 * label its connect button and writes back the chosen link type and connected port. Loading the
 * control opens the Bluetooth tab, which scans on a background thread and selects the first row
 * when done. The connect button starts or stops the link, and results come back as text messages
 * through MainWindow.ActionDeviceState or as a device-info event that closes the dialog.
 */
using BusyIndicatorCtrl;
using FirstFloor.ModernUI.App;
using FirstFloor.ModernUI.App.Log;
using FirstFloor.ModernUI.App.Tools;
using FirstFloor.ModernUI.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FirstFloor.ModernUI.App.PagesFlow
{
    [TemplatePart(Name = "PART_Background", Type = typeof(Button))]
    public partial class SelectDevice : UserControl
    {
        public Action<bool> ActionConnected;
        /// <summary>
        /// Read once at construction; every device field used here (portInfos, Connected,
        /// ConnectedPortInfo, bbDeviceController and the two connect-type properties) belongs to
        /// this main window instance.
        /// </summary>
        private MainWindow _mainWindow = (MainWindow)Application.Current.MainWindow;

        /// <summary>
        /// Template border that draws the USB button's underline; it stays null until Initialized
        /// or Loaded runs, and ButtonUSB_Click only restyles the underlines once it is set.
        /// </summary>
        private Border _borderButtonUsb;

        private readonly ModernWindowDialog _modernWindowDialog;

        private bool _completeScan = false;

        public SelectDevice(ModernWindowDialog dialog)
        {
            InitializeComponent();
            // Pairs with ModernWindowDialog_Closing, which detaches the device-info handler when
            // the dialog closes.
            dialog.Closing += ModernWindowDialog_Closing;
            UserStatus.CurrentModuleEnum = ModuleEnum.SelectDevice;

            DataGridBluetooth.DataContext = _mainWindow.portInfos;

            StackPanelUSB.Visibility = Visibility.Hidden;
            DataGridBluetooth.Visibility = Visibility.Visible;

            // MainWindow.ActionDeviceState is a single static delegate, so assigning it replaces
            // any handler set earlier. The body goes through Dispatcher.Invoke because it touches
            // controls, which WPF allows only on the UI thread.
            MainWindow.ActionDeviceState = (msg) =>
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // "Bluetooth disconnected" and "USB disconnected" do not contain these
                    // phrases, so disconnects fall to the else branch. On a connect the busy
                    // indicator is left on here; the device-info handler clears it and closes the
                    // dialog.
                    if (msg.Contains("Bluetooth connected") || msg.Contains("USB connected"))
                    {
                        if (DataGridBluetooth.SelectedIndex >= 0 && msg.Contains("Bluetooth connected"))
                        {
                            // The selected row becomes the connected port and is moved to the
                            // front. For example, ports [A, B, C] with C selected become [C, A,
                            // B], so selecting index 0 after a later scan lands on the connected
                            // device.
                            _mainWindow.ConnectedPortInfo = _mainWindow.portInfos[DataGridBluetooth.SelectedIndex];
                            _mainWindow.portInfos.Remove(_mainWindow.ConnectedPortInfo);
                            _mainWindow.portInfos.Insert(0, _mainWindow.ConnectedPortInfo);
                        }
                    }
                    else
                    {
                        // Every message other than a connect ends the disabled and busy state
                        // started by ButtonDone_Click.
                        this.IsEnabled = true;
                        ConnectBusyIndicatorFullTransparent.IsBusy = false;
                        if (msg.Contains("Bluetooth disconnected") || msg.Contains("USB disconnected"))
                        {
                            ConnectBusyIndicatorFullTransparent.IsBusy = false;
                            // With ConnectedPortInfo cleared, DataGridBluetooth_SelectionChanged
                            // shows CONNECT for any row until a new connection is reported.
                            UserConfig.SerialNumber = "";
                            _mainWindow.DeviceInfo = null;
                            _mainWindow.ConnectedPortInfo = null;
                            TextBlockConnect.Text = "CONNECT";
                        }
                        else if (msg.Contains("INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE"))
                        {
                            // The open link is closed in whichever mode the controller reports
                            // before the retry prompt. A Yes replays the connect button with null
                            // arguments, so ButtonDone_Click's checks run again.
                            if (_mainWindow.bbDeviceController.getConnectionMode() == Bbpos.BBDevice.ClassicDesktop.ConnectionMode.USB)
                            {
                                _mainWindow.bbDeviceController.stopUsb();
                            }
                            else if (_mainWindow.bbDeviceController.getConnectionMode() == Bbpos.BBDevice.ClassicDesktop.ConnectionMode.BLUETOOTH)
                            {
                                _mainWindow.bbDeviceController.disconnectBT();
                            }

                            if (ModernDialog.ShowMessage(msg + Environment.NewLine + "Do you want to try again?", "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            {
                                ButtonDone_Click(null, null);
                            }
                        }
                        else
                        {
                            ModernDialog.ShowMessage(msg, "", MessageBoxButton.OK);
                        }
                    }
                }));
            };

            _mainWindow.OnReturnDeviceInfoEvent += MainWindow_OnReturnDeviceInfoEvent;
            this.Initialized += SelectDevice_Initialized;
            this.Loaded += SelectDevice_Loaded;
        }


        private void ModernWindowDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Without this, the main window would keep calling into a control whose window has
            // closed.
            _mainWindow.OnReturnDeviceInfoEvent -= MainWindow_OnReturnDeviceInfoEvent;
        }

        /// <summary>
        /// Raised by the main window when device information comes back. It ends both busy states
        /// and closes the hosting window, so the control must be that window's direct content for
        /// the Window cast to hold.
        /// </summary>
        private void MainWindow_OnReturnDeviceInfoEvent(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.IsEnabled = true;
                BusyIndicatorFullTransparent.IsBusy = false;
                ConnectBusyIndicatorFullTransparent.IsBusy = false;
                ((Window)this.Parent).Close();
            }));
        }

        /// <summary>
        /// Gives the USB button's template border the active-tab underline (5 units thick,
        /// #DF2F1E).
        /// </summary>
        private void SelectDevice_Initialized(object sender, EventArgs e)
        {
            // 重設底線動畫效果
            _borderButtonUsb = FindControl.GetChildObject<Border>(ButtonUSB, "PART_Background");
            _borderButtonUsb.BorderThickness = new Thickness(0, 0, 0, 5);
            _borderButtonUsb.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DF2F1E"));
        }

        /// <summary>
        /// Repeats the USB underline styling and keeps the border for ButtonUSB_Click. It then
        /// calls ButtonBluetooth_Click with null arguments, so each load makes the Bluetooth tab
        /// active and starts a scan, which restyles both underlines.
        /// </summary>
        private void SelectDevice_Loaded(object sender, RoutedEventArgs e)
        {
            // 重設底線動畫效果
            _borderButtonUsb = FindControl.GetChildObject<Border>(ButtonUSB, "PART_Background");
            _borderButtonUsb.BorderThickness = new Thickness(0, 0, 0, 5);
            _borderButtonUsb.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DF2F1E"));
            _borderButtonUsb.Loaded += BorderButtonUsb_Loaded;
            ButtonBluetooth_Click(null, null);
        }

        private void BorderButtonUsb_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// When already connected and the label is not DISCONNECT (another tab or row is chosen),
        /// only reports the current connection. In Bluetooth mode with no row selected, it asks for
        /// one. Otherwise it starts or stops the link for the selected tab.
        /// </summary>
        private void ButtonDone_Click(object sender, RoutedEventArgs e)
        {
            if (_mainWindow.Connected && TextBlockConnect.Text != "DISCONNECT")
            {
                if (_mainWindow.BBDeviceConnectedType == MainWindow.ConnectType.Bluetooth)
                {
                    ModernDialog.ShowMessage(_mainWindow.ConnectedPortInfo.deviceName + " Bluetooth device is connected!", "", MessageBoxButton.OK);
                }
                else
                {
                    ModernDialog.ShowMessage("USB device is connected!", "", MessageBoxButton.OK);
                }
            }
            else if (DataGridBluetooth.SelectedIndex == -1 && _mainWindow.BBDeviceConnectType == MainWindow.ConnectType.Bluetooth)
            {
                ModernDialog.ShowMessage("Please select a bluetooth device!", "", MessageBoxButton.OK);
            }
            else
            {
                // The whole control stays disabled and the busy overlay stays shown until
                // ActionDeviceState or the device-info event clears them.
                this.IsEnabled = false;
                ConnectBusyIndicatorFullTransparent.IsBusy = true;
                // The busy text is the button label run through SentenceCapWords with "ing..."
                // appended.
                ConnectBusyIndicatorFullTransparent.Text = TextBlockConnect.Text.SentenceCapWords() + "ing...";
                WpfApplication.DoEvents();

                // The worker thread only logs and hands the controller calls back to the UI thread
                // with Dispatcher.Invoke. An exception thrown there is rethrown by Invoke into
                // this thread and written to the log. IsBackground lets the process exit without
                // waiting for the thread.
                System.Threading.Thread connectThread = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                {
                    try
                    {
                        System.Console.WriteLine("Connecting Bluetooth...");
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            // BBDeviceConnectType is the tab chosen in this control, set by the
                            // two tab handlers. The USB branch chooses start or stop from the
                            // button label.
                            if (_mainWindow.BBDeviceConnectType == MainWindow.ConnectType.USB)
                            {
                                if (TextBlockConnect.Text == "DISCONNECT")
                                {
                                    _mainWindow.bbDeviceController.stopUsb();
                                }
                                else
                                {
                                    _mainWindow.bbDeviceController.startUsb();
                                }
                            }

                            // 檢查藍芽有沒有選
                            if (_mainWindow.BBDeviceConnectType == MainWindow.ConnectType.Bluetooth)
                            {
                                _mainWindow.ConnectingPortInfo = _mainWindow.portInfos[DataGridBluetooth.SelectedIndex];
                                MainWindow.PortInfo currentPortInfo = (MainWindow.PortInfo)DataGridBluetooth.SelectedItem;
                                // With a live connection, picking the connected device's name
                                // disconnects it and picking any other name connects to that port.
                                // With no connection, the chosen port is connected.
                                if (_mainWindow.ConnectedPortInfo != null && _mainWindow.Connected)
                                {
                                    // 如果現在選的跟上次連線的是一樣的話，就執行斷線
                                    if (currentPortInfo.deviceName == _mainWindow.ConnectedPortInfo.deviceName)
                                    {
                                        _mainWindow.bbDeviceController.disconnectBT();
                                    }
                                    // 如果上次連線的藍芽跟這次選的不一樣，就執行連線動作
                                    else
                                    {
                                        _mainWindow.bbDeviceController.connectBT(_mainWindow.ConnectingPortInfo.portName);
                                    }
                                }
                                else
                                {
                                    _mainWindow.bbDeviceController.connectBT(_mainWindow.ConnectingPortInfo.portName);
                                }
                            }
                        }));
                    }
                    catch (Exception ex)
                    {
                        Log4netHelper.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().Name, "", ex);
                    }
                }));
                connectThread.SetApartmentState(System.Threading.ApartmentState.STA);
                connectThread.IsBackground = true;
                connectThread.Start();
            }
        }

        /// <summary>
        /// Handles the Bluetooth tab: preselects the connected port, sets the label, restyles both
        /// tabs, then scans on a background thread that re-enables the button when it finishes.
        /// </summary>
        private void ButtonBluetooth_Click(object sender, RoutedEventArgs e)
        {
            // 用來防fast double click
            ButtonBluetooth.IsEnabled = false;

            // Preselect the connected device, if any. UpdateConnectButton(false) then sets the
            // label for the Bluetooth tab.
            DataGridBluetooth.SelectedItem = _mainWindow.ConnectedPortInfo;
            // A null ConnectedPortInfo clears the selection, and SelectionChanged then returns
            // early, so the label comes from UpdateConnectButton.
            UpdateConnectButton(false);

            // 重設底線動畫效果
            Border borderButton = FindControl.GetChildObject<Border>(ButtonUSB, "PART_Background");
            // Each template lookup is null-checked, so the restyling is skipped when a border is
            // not found.
            if (borderButton != null)
            {
                borderButton.BorderThickness = new Thickness(0, 0, 0, 2);
                borderButton.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DDDDDD"));
            }

            borderButton = FindControl.GetChildObject<Border>(ButtonBluetooth, "PART_Background");

            if (borderButton != null)
            {
                borderButton.BorderThickness = new Thickness(0, 0, 0, 5);
                borderButton.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DF2F1E"));
            }

            // Recorded before the scan thread starts, because that thread reads it to decide
            // whether to search.
            _mainWindow.BBDeviceConnectType = MainWindow.ConnectType.Bluetooth;

            BusyIndicatorFullTransparent.IsBusy = true;
            BusyIndicatorFullTransparent.Text = "Searching...";
            ((Control)BusyIndicatorFullTransparent).Background = new SolidColorBrush(Colors.Transparent);

            StackPanelUSB.Visibility = Visibility.Hidden;
            DataGridBluetooth.Visibility = Visibility.Visible;

            // 選取的標線
            ((Border)ButtonBluetooth.Parent).Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
            TextBlockBluetooth.Foreground = new SolidColorBrush(Colors.Black);
            ImageBluetooth.Opacity = 1;

            // 配置USB按鈕為沒有選擇的狀態
            ((Border)ButtonUSB.Parent).BorderThickness = new Thickness(1, 0, 0, 0);
            ((Border)ButtonUSB.Parent).BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DDDDDD"));
            ((Border)ButtonUSB.Parent).Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EEEEEE"));
            ((Border)ButtonUSB.Parent).Background.Opacity = 0.24;
            Color colorForeground = Colors.Black;
            TextBlockUSB.Foreground = new SolidColorBrush(colorForeground);
            TextBlockUSB.Foreground.Opacity = 0.24;
            ImageUSB.Opacity = 0.24;
            _completeScan = false;

            System.Threading.Thread scanThread = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                // Scanning runs only while no device is connected; when connected, the existing
                // portInfos list is kept and shown as is.
                if (_mainWindow.BBDeviceConnectType == MainWindow.ConnectType.Bluetooth && !_mainWindow.Connected)
                {
                    _mainWindow.SearchBTDevice();
                }

                _completeScan = true;

                this.Dispatcher.Invoke(new Action(() =>
                {
                    BusyIndicatorFullTransparent.IsBusy = false;
                    ButtonBluetooth.IsEnabled = true;
                    this.IsEnabled = true;

                    // Rebinding and Refresh make the grid show the list as the scan left it.
                    // Selecting row 0 raises SelectionChanged, which resets the label for that
                    // row.
                    DataGridBluetooth.DataContext = _mainWindow.portInfos;
                    DataGridBluetooth.Items.Refresh();
                    if (DataGridBluetooth.Items.Count > 0)
                    {
                        DataGridBluetooth.SelectedIndex = 0;
                    }
                }));
            }));
            scanThread.SetApartmentState(System.Threading.ApartmentState.STA);
            scanThread.IsBackground = true;
            scanThread.Start();
        }

        /// <summary>
        /// Handles the USB tab: shows DISCONNECT if USB is the live link, updates the label when
        /// called from the button, restyles both tabs and records USB as the chosen type. Unlike
        /// the Bluetooth tab, it starts no scan.
        /// </summary>
        private void ButtonUSB_Click(object sender, RoutedEventArgs e)
        {
            BusyIndicatorFullTransparent.IsBusy = false;
            if (_mainWindow.Connected && _mainWindow.BBDeviceConnectedType == MainWindow.ConnectType.USB)
            {
                TextBlockConnect.Text = "DISCONNECT";
            }

            if (sender != null)
            {
                // A call with a null sender skips UpdateConnectButton and keeps the current label.
                UpdateConnectButton(true);
            }

            // 重設底線動畫效果
            if (_borderButtonUsb != null)
            {
                _borderButtonUsb = FindControl.GetChildObject<Border>(ButtonUSB, "PART_Background");
                _borderButtonUsb.BorderThickness = new Thickness(0, 0, 0, 5);
                _borderButtonUsb.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DF2F1E"));

                Border borderButtonBluetooth = FindControl.GetChildObject<Border>(ButtonBluetooth, "PART_Background");
                borderButtonBluetooth.BorderThickness = new Thickness(0, 0, 0, 2);
                borderButtonBluetooth.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DDDDDD"));
            }

            _mainWindow.BBDeviceConnectType = MainWindow.ConnectType.USB;


            StackPanelUSB.Visibility = Visibility.Visible;
            DataGridBluetooth.Visibility = Visibility.Hidden;

            // 選取的標線
            ((Border)ButtonUSB.Parent).Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
            TextBlockUSB.Foreground = new SolidColorBrush(Colors.Black);
            ImageUSB.Opacity = 1;

            // 配置藍芽按鈕為沒有選擇的狀態
            ((Border)ButtonBluetooth.Parent).BorderThickness = new Thickness(0, 0, 1, 0);
            ((Border)ButtonBluetooth.Parent).BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DDDDDD"));
            ((Border)ButtonBluetooth.Parent).Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EEEEEE"));
            ((Border)ButtonBluetooth.Parent).Background.Opacity = 0.24;
            Color colorForeground = Colors.Black;
            TextBlockBluetooth.Foreground = new SolidColorBrush(colorForeground);
            TextBlockBluetooth.Foreground.Opacity = 0.24;
            ImageBluetooth.Opacity = 0.24;
        }

        /// <summary>
        /// The label reads DISCONNECT only when connected and the chosen tab matches
        /// BBDeviceConnectedType; for example, when connected over USB the Bluetooth tab shows
        /// CONNECT. ButtonDone is enabled in every case except that mismatch, where its state is
        /// left unchanged.
        /// </summary>
        private void UpdateConnectButton(bool selectUSB)
        {
            if (_mainWindow.Connected)
            {
                if (selectUSB)
                {
                    if (_mainWindow.BBDeviceConnectedType == MainWindow.ConnectType.Bluetooth)
                    {
                        TextBlockConnect.Text = "CONNECT";
                    }
                    else
                    {
                        ButtonDone.IsEnabled = true;
                        TextBlockConnect.Text = "DISCONNECT";
                    }
                }
                else
                {
                    if (_mainWindow.BBDeviceConnectedType == MainWindow.ConnectType.USB)
                    {
                        TextBlockConnect.Text = "CONNECT";
                    }
                    else
                    {
                        TextBlockConnect.Text = "DISCONNECT";
                        ButtonDone.IsEnabled = true;
                    }
                }
            }
            else
            {
                TextBlockConnect.Text = "CONNECT";
                ButtonDone.IsEnabled = true;
            }
        }

        private void DataGridBluetooth_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Removal-only changes, such as a cleared selection, leave the label alone.
            if (e.AddedItems.Count == 0)
            {
                return;
            }

            MainWindow.PortInfo currentPortInfo = (MainWindow.PortInfo)DataGridBluetooth.SelectedItem;

            TextBlockConnect.Text = "CONNECT";
            if (_mainWindow.ConnectedPortInfo != null && _mainWindow.Connected)
            {
                // Rows are matched to the connected port by deviceName, not by object, so any row
                // with that name shows DISCONNECT.
                if (currentPortInfo.deviceName == _mainWindow.ConnectedPortInfo.deviceName)
                {
                    TextBlockConnect.Text = "DISCONNECT";
                }
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Border borderButton = GetTemplateChild("PART_Background") as Border;
        }



    }
}
