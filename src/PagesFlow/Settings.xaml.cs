/*
 * Shows the terminal settings cached on the main window as a table of paragraphs and lets the user
 * edit them. When the page loads outside production mode, it clears every value cell and shows the
 * serial number. It then either fetches fresh settings through the main window or, for the test
 * serial number, shows the cached ones directly. UpdateSettingsUI copies each field of the result
 * into its paragraph through SetParagraphText. Clicking a value opens an input dialog, and the new
 * text is written back into the main window's result by reflection, matching the paragraph name to
 * a property.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using FirstFloor.ModernUI.App.Models;
using FirstFloor.ModernUI.App.TransactionsWebService;
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Controls;
using FirstFloor.ModernUI.Windows.Navigation;

namespace FirstFloor.ModernUI.App.PagesFlow
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : UserControl, IContent
    {
        /// <summary>
        /// Read when the page is constructed, so the application's main window must already be a
        /// MainWindow by then, or the cast throws.
        /// </summary>
        MainWindow _mainWindow = (MainWindow)Application.Current.MainWindow;
        /// <summary>
        /// Refreshed from the main window on each load and after a successful update.
        /// UpdateSettingsUI reads it and expects it to be non-null.
        /// </summary>
        private UpdateSettingsResult UpdateSettingsResult;
        private DeviceInfo _deviceInfo;
        /// <summary>
        /// Keeps OnLoaded from refetching when Loaded fires again. OnNavigatedTo resets it, so each
        /// navigation to the page loads once more.
        /// </summary>
        private bool _loaded;

        public Settings()
        {
            InitializeComponent();

            _deviceInfo = _mainWindow.DeviceInfo;
            
            Loaded += OnLoaded;
        }

        public void OnFragmentNavigation(FragmentNavigationEventArgs e)
        {
        }

        public void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        public void OnNavigatedTo(NavigationEventArgs e)
        {
            UserStatus.CurrentModuleEnum = ModuleEnum.Settings;
            ObdatorStatus.RunCurrentScreenEnum = CurrentScreenEnum.IdleSreen;

            _loaded = false;
        }

        /// <summary>
        /// Needs UpdateSettingsResult to be set, and OnLoaded calls it only after its null check.
        /// The serial number cell is filled separately in OnLoaded.
        /// </summary>
        private void UpdateSettingsUI()
        {
            SetParagraphText(ParagraphHwEMV, UpdateSettingsResult.HwEMV.ToString());
            SetParagraphText(ParagraphHwMagstripe, UpdateSettingsResult.HwMagstripe.ToString());
            SetParagraphText(ParagraphHwNFC, UpdateSettingsResult.HwNFC.ToString());
            SetParagraphText(ParagraphScreenTimeOut, UpdateSettingsResult.screenTimeOut.ToString());
            SetParagraphText(ParagraphHostResponseTimeOut, UpdateSettingsResult.hostResponseTimeOut.ToString());

            // The signature limit comes from the optional key-value list under the key
            // signature_limit. It is skipped when that list is empty, leaving the cell as it was.
            if (UpdateSettingsResult.OptionalSettings.Count() != 0)
            {
                SetParagraphText(ParagraphSignatureLimit,
                    UpdateSettingsResult.OptionalSettings.ToList().Find(p => p.Key == "signature_limit").Value);
            }

            SetParagraphText(ParagraphHwPinPad, UpdateSettingsResult.HwPinpad.ToString());
            SetParagraphText(ParagraphHwQR, UpdateSettingsResult.HwQR.ToString());
            SetParagraphText(ParagraphSkuFlag, UpdateSettingsResult.SkuFlag.ToString());
            SetParagraphText(ParagraphLogLevel, UpdateSettingsResult.LogLevel.ToString());
            SetParagraphText(ParagraphConnectRetry, UpdateSettingsResult.connectRetry.ToString());
            SetParagraphText(ParagraphHbInterval, UpdateSettingsResult.hbInterval.ToString());
            SetParagraphText(ParagraphLogEnableFlag, UpdateSettingsResult.LogEnableFlag.ToString());
            SetParagraphText(ParagraphCashBack, UpdateSettingsResult.CashBack.ToString());
            SetParagraphText(ParagraphTip, UpdateSettingsResult.Tip.ToString());
            SetParagraphText(ParagraphHostResponseTimeOut, UpdateSettingsResult.hostResponseTimeOut.ToString());
            SetParagraphText(ParagraphAmountDetailFlag, UpdateSettingsResult.AmountDetailFlag.ToString());
            SetParagraphText(ParagraphDemoFlag, UpdateSettingsResult.DemoFlag.ToString());
            SetParagraphText(ParagraphShowCredit, UpdateSettingsResult.ShowCredit.ToString());
            SetParagraphText(ParagraphShowIsis, UpdateSettingsResult.ShowIsis.ToString());
            SetParagraphText(ParagraphShowDebit, UpdateSettingsResult.ShowDebit.ToString());
            SetParagraphText(ParagraphShowGift, UpdateSettingsResult.ShowGift.ToString());
            SetParagraphText(ParagraphShowApplePay, UpdateSettingsResult.ShowApplePay.ToString());
            SetParagraphText(ParagraphShowLevelUp, UpdateSettingsResult.ShowLevelUp.ToString());
            SetParagraphText(ParagraphShowEBT, UpdateSettingsResult.ShowEBT.ToString());
            SetParagraphText(ParagraphShowGWallet, UpdateSettingsResult.ShowGWallet.ToString());
        }

        public void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }

        /// <summary>
        /// Replaces all inlines with a single Run, which ParagraphValue_OnMouseDown later reads and
        /// edits as the first inline.
        /// </summary>
        public void SetParagraphText(Paragraph paragraph, string text)
        {
            paragraph.Inlines.Clear();
            paragraph.Inlines.Add(new System.Windows.Documents.Run(text));
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once, for example when the control is re-added to the
            // visual tree. The flag keeps the fetch to one per navigation.
            if (_loaded)
                return;

            _loaded = true;

            // In production mode the page shows only what its markup holds, and nothing is cleared
            // or fetched.
            if (UserConfig.ProductionMode)
                return;

            #region Clear paragraph

            // Clearing first means a missing result or a failed fetch leaves blank cells rather
            // than stale values.
            ParagraphSerialNumber.Inlines.Clear();

            ParagraphHwEMV.Inlines.Clear();
            ParagraphHwMagstripe.Inlines.Clear();
            ParagraphHwNFC.Inlines.Clear();
            ParagraphHostResponseTimeOut.Inlines.Clear();
            ParagraphSignatureLimit.Inlines.Clear();
            ParagraphHwPinPad.Inlines.Clear();
            ParagraphHwQR.Inlines.Clear();
            ParagraphSkuFlag.Inlines.Clear();
            ParagraphLogLevel.Inlines.Clear();
            ParagraphConnectRetry.Inlines.Clear();
            ParagraphHbInterval.Inlines.Clear();
            ParagraphLogEnableFlag.Inlines.Clear();
            ParagraphCashBack.Inlines.Clear();
            ParagraphTip.Inlines.Clear();
            ParagraphHostResponseTimeOut.Inlines.Clear();
            ParagraphAmountDetailFlag.Inlines.Clear();
            ParagraphDemoFlag.Inlines.Clear();
            ParagraphShowCredit.Inlines.Clear();
            ParagraphShowIsis.Inlines.Clear();
            ParagraphShowDebit.Inlines.Clear();
            ParagraphShowGift.Inlines.Clear();
            ParagraphShowApplePay.Inlines.Clear();
            ParagraphShowLevelUp.Inlines.Clear();
            ParagraphShowEBT.Inlines.Clear();
            ParagraphShowGWallet.Inlines.Clear();

            #endregion

            SetParagraphText(ParagraphSerialNumber, UserConfig.SerialNumber);

            // Get update when get in the settings
            UpdateSettingsResult = _mainWindow.UpdateSettingsResult;
            // With no cached result there is nothing to show or compare, so only the serial number
            // appears.
            if (UpdateSettingsResult == null)
            {
                return;
            }

            // The test serial number skips the server round trip and shows the cached result. Any
            // other serial asks the main window to fetch fresh settings, with one callback for
            // success and one for failure.
            if (UpdateSettingsResult.SerialNumber != UserConfig.TestSerialNumber)
            {
                BusyIndicator.IsBusy = true;
                BusyIndicator.Text = "Checking for update";

                _mainWindow.UpdateSettings(() =>
                {
                    // Reads the main window's result again after the update, so the page shows
                    // whatever object the main window now holds.
                    UpdateSettingsResult = _mainWindow.UpdateSettingsResult;

                    // Invoke runs the UI work on the page's dispatcher thread, since the callback
                    // may arrive on another thread.
                    Dispatcher.Invoke(() =>
                    {
                        BusyIndicator.IsBusy = false;

                        // UI
                        UpdateSettingsUI();

                        ModernDialog.ShowMessage("Get update successful", "", MessageBoxButton.OK);
                    });
                }, () =>
                {
                    // On failure the value cells stay cleared from above, and only the serial
                    // number is shown.
                    Dispatcher.Invoke(() =>
                    {
                        BusyIndicator.IsBusy = false;
                        ModernDialog.ShowMessage("Get update failed", "", MessageBoxButton.OK);
                    });
                });
            }
            else
            {
                // UI
                UpdateSettingsUI();
            }
        }

        private void Refresh()
        {
        }

        private void ButtonRefresh_OnClick(object sender, RoutedEventArgs e)
        {
        }

        private void FlowDocumentScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Copies the wheel event and raises it as a MouseWheel event on the outer
            // ScrollViewer, so turning the wheel over the document viewer scrolls the whole page.
            System.Windows.Input.MouseWheelEventArgs eventArg =
                new System.Windows.Input.MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);

            // RaiseEvent throws if RoutedEvent is null, so the copy must name the event it routes.
            eventArg.RoutedEvent = UIElement.MouseWheelEvent;

            eventArg.Source = sender;

            // The original event is not marked handled, so it also continues along its own route.
            ScrollViewer.RaiseEvent(eventArg);
        }

        private void ParagraphSerialNumber_OnTouchDown(object sender, TouchEventArgs e)
        {
        }

        private void Run_TouchDown(object sender, TouchEventArgs e)
        {
        }

        private void TableRow_TouchDown(object sender, TouchEventArgs e)
        {
        }

        private void TableCell_TouchDown(object sender, TouchEventArgs e)
        {
        }

        private void TableCell_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void ParagraphValue_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            Paragraph paragraph = sender as Paragraph;

            // The property name comes from the control name. For example, ParagraphScreenTimeOut
            // gives ScreenTimeOut, which matches the screenTimeOut property below because the
            // comparison ignores case.
            string title = paragraph.Name.Replace("Paragraph", "");
            // A cell left empty has no Run to edit, and with no cached result there is nothing to
            // store an edit in.
            if (paragraph.Inlines.FirstInline == null || _mainWindow.UpdateSettingsResult == null) return;
            // The dialog starts with the current cell text, and input holds the edited text when
            // OK is pressed.
            string messageBoxText = ((Run)paragraph.Inlines.FirstInline).Text;
            string input = messageBoxText;

            if (ModernDialog.ShowMessageInput(title, messageBoxText, MessageBoxButton.OKCancel, ref input) ==
                MessageBoxResult.OK)
            {
                // Unchanged text is not written back, so pressing OK without edits touches neither
                // the object nor the cell.
                if (messageBoxText != input)
                {
                    try
                    {
                        // If no property name matches, the input is dropped and the cell keeps its
                        // old text. Exceptions other than the two caught below are not handled
                        // here.
                        foreach (var property in typeof (UpdateSettingsResult).GetProperties())
                        {
                            if (property.Name.ToLower().Equals(title.ToLower()))
                            {
                                // Numeric and date values are parsed from the text with the
                                // current culture's formats. A type not listed here is given the
                                // raw string.
                                if (property.PropertyType == typeof (string))
                                {
                                    property.SetValue(_mainWindow.UpdateSettingsResult, input);
                                }
                                else if (property.PropertyType == typeof (int) || property.PropertyType == typeof (int?))
                                {
                                    // Parse throws on non-numeric input before the value or the cell
                                    // changes, and the catch below shows it. The int result also
                                    // fits an int? property.
                                    property.SetValue(_mainWindow.UpdateSettingsResult, Int32.Parse(input));
                                }
                                else if (property.PropertyType == typeof(DateTime?) || property.PropertyType == typeof(DateTime))
                                {
                                    property.SetValue(_mainWindow.UpdateSettingsResult, DateTime.Parse(input));
                                }
                                else if (property.PropertyType == typeof (float))
                                {
                                    property.SetValue(_mainWindow.UpdateSettingsResult, Single.Parse(input));
                                }
                                else if (property.PropertyType == typeof (double))
                                {
                                    property.SetValue(_mainWindow.UpdateSettingsResult, Double.Parse(input));
                                }
                                else
                                {
                                    property.SetValue(_mainWindow.UpdateSettingsResult, input);
                                }

                                ((Run) paragraph.Inlines.FirstInline).Text = input;

                                // Stops at the first property whose name matches.
                                break;
                            }
                        }
                    }
                    catch (Exception ex) when (ex is FormatException || ex is OverflowException)
                    {
                        // A value that doesn't parse is neither stored nor shown.
                        ModernDialog.ShowMessage(title + " is not correct", "", MessageBoxButton.OK);
                    }
                }
            }
        }

        private void ContentElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void TableRow_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
