/*
 * Runs the payment screen of a card-reader checkout. The constructor hands MainWindow callbacks so
 * the device and payment flow can post messages, toggle the busy indicator and show or hide the
 * Back controls. OnNavigatedTo takes one of two paths. If a payment is already under way, it
 * resumes it on a background thread. Otherwise it resets the keyed-entry form, builds the
 * payment-type buttons from settings and shows the card prompt for the current check-card mode.
 * The keyed-entry text boxes filter keys, insert the expiry slash, show validation hints and
 * enable Confirm. Confirm stores a closure in MainWindow.ContinuePayByCardAction that reads the
 * fields on the UI thread and calls KeyedEntry on a background thread. A static DispatcherTimer
 * and Stopwatch, shared by all instances, implement the screen timeout.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using FirstFloor.ModernUI.App.KeyBoard;
using FirstFloor.ModernUI.App.Log;
using FirstFloor.ModernUI.App.Tools;
using FirstFloor.ModernUI.App.Tools.CardManager;
using FirstFloor.ModernUI.App.Tools.Control;
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Controls;
using FirstFloor.ModernUI.Windows.Navigation;

namespace FirstFloor.ModernUI.App.PagesFlow
{
    /// <summary>
    /// Interaction logic for Payment.xaml
    /// </summary>
    public partial class Payment : UserControl, IContent
    {
        /// <summary>
        /// The running window, as Manager.UI holds it.
        /// </summary>
        private static MainWindow MainWindow => Manager.UI.MainWindow;

        /// <summary>
        /// Measures the screen-timeout time. The timer only wakes the Tick handler once a second,
        /// and the elapsed time read here decides when the timeout fires. Restart zeroes it, Stop
        /// pauses it and Start resumes it.
        /// </summary>
        private static Stopwatch _screenTimeoutStopwatch = new Stopwatch();

        /// <summary>
        /// Tracks the busy indicator: it takes the isShow value of the progress-bar event and is
        /// cleared on each navigation to the page.
        /// </summary>
        private bool _isLoaded;

        /// <summary>
        /// Created on the first OnNavigatedTo and kept for the life of the process. Until then it
        /// is null, and the Start, Stop and Continue screen-timeout methods return without doing
        /// anything.
        /// </summary>
        public static DispatcherTimer DispatcherTimerScreenTimeOut { get; set; }

        /// <summary>
        /// MainWindow's Action properties are replaced on each construction, but its events and
        /// DisplaySettingsChanged gain one more subscription per instance.
        /// </summary>
        public Payment()
        {
            InitializeComponent();
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
            // Attaches the touch, key-filter and validation handlers to every TextBox reachable
            // through nested StackPanels of the keyed-entry panel.
            TraverseStackPanel(KeyedEntryStackPanel);
            // The device may call this from a non-UI thread, so the body runs through
            // Dispatcher.Invoke before it touches any control.
            MainWindow.ActionDeviceRequestDisplayText = (msg, isBlackColor) =>
            {
                Console.WriteLine("ActionDeviceRequestDisplayText=====" + msg);
                Dispatcher.Invoke(
                    new Action(
                        () =>
                        {
                            // Messages are dropped while the busy indicator is shown, so they
                            // never overwrite the busy state.
                            if (BusyIndicator.IsBusy)
                            {
                                return;
                            }
                            TextBlockResult.Visibility = Visibility.Visible;
                            TextBlockResult.Text = msg;
                            // A non-black message is shown in red and also brings back the Back
                            // button.
                            if (isBlackColor)
                            {
                                TextBlockResult.Foreground = Brushes.Black;
                            }
                            else
                            {
                                TextBlockResult.Foreground = Brushes.Red;
                                BackButton.Visibility = Visibility.Visible;
                            }
                            // Replaces the 20-unit top margin set in OnNavigatedTo, which moves
                            // the keyed-entry panel up while a message is shown.
                            if (BorderKeyedEntry.Visibility == Visibility.Visible)
                            {
                                BorderKeyedEntry.Margin = new Thickness(0, 0, 0, 30);
                            }
                        }));
            };
            MainWindow.PaymentVisibleProgressBarEvent += MainWindow_PaymentVisibleProgressBarEvent;
            // The two branches are not symmetric: hiding also hides ButtonChangePaymentType, but
            // showing leaves it as it was.
            MainWindow.ActionPaymentVisibleBack = isShow =>
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (isShow)
                    {
                        StackPanelPayment.Visibility = TextBlockMethod.Visibility = BackButton.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        ButtonChangePaymentType.Visibility = StackPanelPayment.Visibility = TextBlockMethod.Visibility = BackButton.Visibility = Visibility.Hidden;
                    }
                }));
            };
            MainWindow.CheckedCardEvent += MainWindow_CheckedCardEvent;

            this.Loaded += Payment_Loaded;

        }

        /// <summary>
        /// A null content shows "Processing". The busy state also gates the device-message callback
        /// set in the constructor.
        /// </summary>
        private void MainWindow_PaymentVisibleProgressBarEvent(bool isShow, string content)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                BusyIndicator.IsBusy = isShow;
                BusyIndicator.Text = content ?? "Processing";
                _isLoaded = isShow;
            }));
        }

        private void MainWindow_CheckedCardEvent()
        {
        }

        private void Payment_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Only a switch to portrait (height greater than width) is handled. The scroll viewer
        /// slides from a -300 top margin to 0 over 0.2 seconds and the total amount is shown. A
        /// switch to landscape changes nothing.
        /// </summary>
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            if (SystemParameters.PrimaryScreenHeight > SystemParameters.PrimaryScreenWidth)
            {
                Animation.MarginAnimation(MainScrollViewer, new Thickness(0, -300, 0, 0), new Thickness(0, 0, 0, 0), 0.2);
                TotalAmountTextBlock.Visibility = Visibility.Visible;
            }

        }

        /// <summary>
        /// Recurses only into StackPanel children. A TextBox placed inside any other container type
        /// gets none of the handlers.
        /// </summary>
        private void TraverseStackPanel(StackPanel stackPanel)
        {
            foreach (var nextChild in stackPanel.Children)
            {
                if (nextChild is TextBox)
                {
                    (nextChild as TextBox).TouchDown += TextBox_TouchDown;
                    (nextChild as TextBox).PreviewKeyDown += TextBox_PreviewKeyDown;
                    (nextChild as TextBox).TextChanged += TextBox_TextChanged;
                }
                if (nextChild is StackPanel)
                {
                    TraverseStackPanel(nextChild as StackPanel);
                }
            }

        }

        /// <summary>
        /// Confirm is enabled only when all fields pass at once. The card number must be non-empty
        /// and accepted by CreditCard.IsCardNumberValid. The expiry must be exactly 5 characters,
        /// the slash included. The CVV must be 3 or 4 characters and the zip code 5. The 14 to 19
        /// card-length rule is not applied here.
        /// </summary>
        private void IsEnableButtonConfirm()
        {
            if (CreditCard.IsCardNumberValid(TextBoxCardNumber.Text) && TextBoxCardNumber.Text.Length != 0 &&
                TextBoxMMYY.Text.Length == 5)
            {
                if (TextBoxCVV.Text.Length == 3 || TextBoxCVV.Text.Length == 4)
                {
                    if (TextBoxZipCode.Text.Length == 5)
                    {
                        ButtonConfirm.IsEnabled = true;
                        return;
                    }
                }
            }
            ButtonConfirm.IsEnabled = false;
        }

        private bool IsCorrectCardNumber()
        {
            // An empty field counts as correct, so untouched fields show no error. Each IsCorrect*
            // check shows its own hint before it returns false.
            if (TextBoxCardNumber.Text.Length == 0)
            {
                return true;
            }
            else if (TextBoxCardNumber.Text.Length < 14 || TextBoxCardNumber.Text.Length > 19)
            {
                Animation.HintTextBlockAnimation(StatusTextBlock, @"Card Number length must be greater than or equal to 14 and less than or equal to 19", false, false);
                return false;
            }
            else if (!CreditCard.IsCardNumberValid(TextBoxCardNumber.Text))
            {
                // This line is reached only for lengths 14 to 19, so the CreditCard check sees
                // only that range.
                Animation.HintTextBlockAnimation(StatusTextBlock, @"Card number is not correct", false, false);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only the length is checked. The month value and the position of the slash are not
        /// examined.
        /// </summary>
        private bool IsCorrectMMYY()
        {
            if (TextBoxMMYY.Text.Length == 0)
            {
                return true;
            }
            else if (TextBoxMMYY.Text.Length != 5)
            {
                Animation.HintTextBlockAnimation(StatusTextBlock, @"Expiry Date is not correct", false, false);
                return false;
            }
            return true;
        }

        private bool IsCorrectCVV()
        {
            if (TextBoxCVV.Text.Length == 0)
            {
                return true;
            }
            else if (TextBoxCVV.Text.Length < 3 || TextBoxCVV.Text.Length > 4)
            {
                Animation.HintTextBlockAnimation(StatusTextBlock, @"CVV length must be 3 characters or 4 characters", false, false);
                return false;
            }
            return true;
        }

        private bool IsCorrectZipCode()
        {
            if (TextBoxZipCode.Text.Length == 0)
            {
                return true;
            }
            else if (TextBoxZipCode.Text.Length != 5)
            {
                Animation.HintTextBlockAnimation(StatusTextBlock, @"Zip Code length must be 5 characters", false, false);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 开始屏保倒计时
        /// </summary>
        public static void StartScreenTimeout()
        {
            if (DispatcherTimerScreenTimeOut == null || _screenTimeoutStopwatch == null)
            {
                return;
            }
            // Stopping and then starting resets the timer's interval, so the next tick comes a
            // full second after this call.
            DispatcherTimerScreenTimeOut.Stop();
            DispatcherTimerScreenTimeOut.Start();
            // Zeroes the elapsed time, so the whole timeout is counted again from this call.
            _screenTimeoutStopwatch.Restart();
        }

        /// <summary>
        /// 停止屏保倒计时
        /// </summary>
        public static void StopScreenTimeout()
        {
            if (DispatcherTimerScreenTimeOut == null || _screenTimeoutStopwatch == null)
            {
                return;
            }
            DispatcherTimerScreenTimeOut.Stop();
            // The elapsed time is kept, so ContinueScreenTimeout resumes from where it paused.
            _screenTimeoutStopwatch.Stop();
        }

        /// <summary>
        /// 继续屏保倒计时
        /// </summary>
        public static void ContinueScreenTimeout()
        {
            if (DispatcherTimerScreenTimeOut == null || _screenTimeoutStopwatch == null)
            {
                return;
            }
            DispatcherTimerScreenTimeOut.Stop();
            DispatcherTimerScreenTimeOut.Start();
            // Resumes without zeroing. For example, with a 60-second setting, pausing at 20
            // seconds and continuing fires the timeout about 40 seconds later.
            _screenTimeoutStopwatch.Start();
        }

        protected override void OnTouchDown(TouchEventArgs e)
        {
            base.OnTouchDown(e);
            // Any touch whose source is not WPF's TextBoxView, the element that draws a TextBox's
            // text, hides the on-screen keyboard.
            if (e.OriginalSource.GetType().Name != "TextBoxView")
            {
                SystemKeyBoardManager.HideSystemKeyBoard();
            }
        }

        /// <summary>
        /// The empty override does not call the base method, so the base preview-key handling for
        /// the page itself does not run. The text boxes still get their own PreviewKeyDown
        /// handlers.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
        }

        public void OnFragmentNavigation(FragmentNavigationEventArgs e)
        {
        }


        /// <summary>
        /// Undoes what OnNavigatedTo sets up: the keyed-entry action, the in-page flag and the
        /// keyboard subscription. The removal keeps one keyboard subscription per visit. The screen
        /// timeout is not stopped here.
        /// </summary>
        public void OnNavigatedFrom(NavigationEventArgs e)
        {
            SystemKeyBoardManager.IsStopListenerKeyBoard = true;
            MainWindow.ActionPaymentVisibleKeyedEntry = null;
            MainWindow.IsInPaymentPage = false;
            SystemKeyBoardManager.IsShowSystemKeyBoardEvent -= SystemKeyBoardManager_IsShowSystemKeyBoardEvent;
        }

        public void OnNavigatedTo(NavigationEventArgs e)
        {

            // The Tick handler reads this value to choose between the signature and plain timeout
            // routines.
            ObdatorStatus.RunCurrentScreenEnum = CurrentScreenEnum.MainPaymentCollection;

            // This value is used only for the log line below. The Tick handler re-reads the
            // setting on every tick.
            double screenTimeOut = Convert.ToDouble(MainWindow.UpdateSettingsResult.screenTimeOut);
            if (DispatcherTimerScreenTimeOut == null)
            {
                DispatcherTimerScreenTimeOut = new DispatcherTimer();
                // The Tick handler is attached only once, when the static timer is first created.
                // It reads the screenTimeOut setting on every tick, so a changed setting applies.
                DispatcherTimerScreenTimeOut.Tick += (timerSender, timerArgs) =>
                {
                    // The elapsed time is truncated to whole seconds. With a setting of "60", a
                    // tick at 60.4 seconds gives 60 and fires. StopScreenTimeout runs first, so
                    // the timeout fires only once.
                    int time = (int)_screenTimeoutStopwatch.Elapsed.TotalSeconds;
                    Console.WriteLine("tick seconds:" + time);
                    if (time >= Convert.ToDouble(MainWindow.UpdateSettingsResult.screenTimeOut))
                    {
                        StopScreenTimeout();
                        if (ObdatorStatus.RunCurrentScreenEnum == CurrentScreenEnum.WaitingForSignature)
                        {
                            MainWindow.ScreenTimeoutWhenNoSignature();
                        }
                        else
                        {
                            MainWindow.ScreenTimeout();
                        }
                    }
                };
            }
            // Starts the countdown only for a fresh visit. On the resume path below, the countdown
            // is stopped instead.
            if (!MainWindow.Paymenting)
            {
                DispatcherTimerScreenTimeOut.Interval = TimeSpan.FromSeconds(1);
                StartScreenTimeout();
                if (!UserConfig.ProductionMode)
                {
                    Log4netHelper.WriteLog(string.Format("start screen timeout({0}s)", screenTimeOut));
                }
            }
            _isLoaded = false;
            TextBlockAmount.Text = MainWindow.TotalAmount.ToString();
            // Switches the page to PAN entry. It clears the result text, hides the payment-type
            // selector and floats in the keyed-entry panel. OnNavigatedFrom sets it back to null.
            MainWindow.ActionPaymentVisibleKeyedEntry = () =>
            {
                ObdatorStatus.RunCurrentScreenEnum = CurrentScreenEnum.PANEntryScreen;
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    TextBlockResult.Text = "";
                    TextBlockResult.Visibility = Visibility.Collapsed;
                    StackPanelPayment.Visibility = Visibility.Hidden;
                    ButtonChangePaymentType.Visibility = Visibility.Hidden;
                    Animation.FloatElement(BorderKeyedEntry, 1, Visibility.Collapsed);
                    StatusTextBlock.Visibility = Visibility.Collapsed;
                }));
            };

            SystemKeyBoardManager.IsShowSystemKeyBoardEvent += SystemKeyBoardManager_IsShowSystemKeyBoardEvent;
            // Paymenting is set true on the first visit below. A later visit therefore takes this
            // branch: it locks the close button, shows PROCESSING and invokes whatever
            // ContinuePayByCardAction holds, such as the closure ButtonConfirm stores.
            if (MainWindow.Paymenting)
            {
                StopScreenTimeout();
                MainWindow.SetCloseButtonIsEnabled(false);
                ButtonChangePaymentType.Visibility = Visibility.Hidden;
                StackPanelPayment.Visibility = Visibility.Hidden;
                ButtonChangePaymentType.Visibility = Visibility.Hidden;
                BorderKeyedEntry.Visibility = Visibility.Collapsed;
                BackButton.Visibility = Visibility.Hidden;
                TextBlockResult.Foreground = Brushes.Black;
                TextBlockResult.Text = "PROCESSING";
                // Runs on a background thread so the payment call does not block the UI. A null
                // ContinuePayByCardAction does nothing.
                Thread continueThread = new Thread(() =>
                {
                    MainWindow.ContinuePayByCardAction?.Invoke();
                })
                {
                    IsBackground = true
                };
                continueThread.Start();
                return;
            }
            else
            {
                MainWindow.curPaymentMethod = PaymentMethod.PaymentMethodCredit;
                TextBlockMethod.Visibility = Visibility.Visible;
                if (MainWindow.curTransactionType=="REFUND")
                {
                    TextBlockMethod.Text = "Refund methods";
                }
                else
                {
                    TextBlockMethod.Text = "or select payment method";
                }
                
                // Set before the buttons are built, so the next navigation to this page takes the
                // resume branch above.
                MainWindow.Paymenting = true;
                BorderKeyedEntry.Visibility = Visibility.Collapsed;
                BorderKeyedEntry.Margin = new Thickness(0, 20, 0, 30);
                ButtonConfirm.IsEnabled = false;
                TextBoxMMYY.Text = "";
                TextBoxCardNumber.Text = "";
                TextBoxCVV.Text = "";
                TextBoxZipCode.Text = "";
                MainWindow.IsInPaymentPage = true;
                IsEnabled = true;
                BusyIndicator.IsBusy = false;
                StackPanelPayment.Visibility = Visibility.Visible;
                BackButton.Visibility = Visibility.Visible;
                ButtonChangePaymentType.Visibility = Visibility.Hidden;
                BusyIndicator.IsBusy = false;
                TextBlockResult.Foreground = Brushes.Black;
                //判断显示什么交易方式
                Dictionary<string, string> paymentTypeSettings = new Dictionary<string, string>();
                paymentTypeSettings.Add("ApplePay", MainWindow.UpdateSettingsResult.ShowApplePay);
                paymentTypeSettings.Add("Credit", MainWindow.UpdateSettingsResult.ShowCredit);
                paymentTypeSettings.Add("Debit", MainWindow.UpdateSettingsResult.ShowDebit);
                paymentTypeSettings.Add("Gift", MainWindow.UpdateSettingsResult.ShowGift);
                paymentTypeSettings.Add("Isis", MainWindow.UpdateSettingsResult.ShowIsis);

                // Debit is always removed, so no debit button is ever built, whatever the setting.
                paymentTypeSettings.Remove("Debit");
                // Without device info the device is disconnected and the method returns. The form
                // has been reset, but no buttons or card prompt are set up.
                if (MainWindow.DeviceInfo == null)
                {
                    MainWindow.DisconnectDevice();
                    return;
                }
                // The NFC wallets (ApplePay and Isis) are dropped when the hardware setting is 0
                // or the device reports NFC support as the string "False".
                if (MainWindow.UpdateSettingsResult.HwNFC == 0 || MainWindow.DeviceInfo.isSupportedNfc == "False")
                {
                    paymentTypeSettings.Remove("ApplePay");
                    paymentTypeSettings.Remove("Isis");
                }

                // Buttons appear in ascending order of their setting string. Because these are
                // strings, "10" sorts before "2".
                IOrderedEnumerable<KeyValuePair<string, string>> sortedPaymentTypes = paymentTypeSettings.OrderBy(setting => setting.Value);



                //显示可用支付按钮
                bool hasFirstButton = false;
                // Cleared first so that repeated visits do not stack duplicate buttons.
                StackPanelPaymentType.Children.Clear();
                foreach (KeyValuePair<string, string> paymentType in sortedPaymentTypes)
                {
                    // Convert.ToInt32 turns a null setting into 0, which hides the button. A
                    // non-numeric string throws here.
                    if (Convert.ToInt32(paymentType.Value) >= 1)
                    {
                        string buttonContentPaymentType = "";
                        string buttonImagePath = "";
                        if (paymentType.Key == "Isis")
                        {
                            buttonContentPaymentType = "Google Pay".ToUpper();
                            buttonImagePath = "/Assets/images/img/payment_type/badge_googlepay_keep_ratio@3x.png";
                        }
                        else
                        {
                            if (paymentType.Key == "ApplePay")
                            {
                                buttonImagePath = "/Assets/images/img/payment_type/badge_applepay@3x.png";
                            }
                            else if (paymentType.Key == "Credit")
                            {
                                buttonImagePath = "/Assets/images/img/payment_type/badge_creditcard@3x.png";
                            }
                            else if (paymentType.Key == "Debit")
                            {
                                buttonImagePath = "/Assets/images/img/payment_type/badge_debitcard@3x.png";
                            }
                            else if (paymentType.Key == "Gift")
                            {
                                buttonImagePath = "/Assets/images/img/payment_type/badge_gift@3x.png";
                            }
                            // None of the keys contains "show", so the label is just the key in
                            // upper case: "Credit" becomes "CREDIT" and "ApplePay" becomes
                            // "APPLEPAY".
                            buttonContentPaymentType = paymentType.Key.Replace("show", "").ToUpper();
                        }
                        PaymentTypeButton paymentTypeButton = new PaymentTypeButton(buttonContentPaymentType, buttonImagePath);
                        // ButtonPayment_Click is empty. The lambda below does the work.
                        paymentTypeButton.ButtonPaymentType.Click += ButtonPayment_Click;
                        paymentTypeButton.ButtonPaymentType.Click += ((clickSender, clickArgs) =>
                        {
                            ObdatorStatus.IsDefaultPaymentType = false;
                            StartScreenTimeout();
                            BorderKeyedEntry.Visibility = Visibility.Collapsed;
                            StackPanelPayment.Visibility = Visibility.Hidden;
                            ButtonChangePaymentType.Visibility = Visibility.Visible;
                            // Dispatches on the button's upper-cased label, matching CREDIT,
                            // APPLEPAY, GIFT or GOOGLE PAY. Any other text starts no payment, but
                            // the page has already hidden the selector.
                            string content = paymentTypeButton.TextBlockPaymentType.Text.ToUpper();
                            if (content == "Credit".ToUpper())
                            {
                                MainWindow.CreditPay();
                            }
                            else if (content == "ApplePay".ToUpper())
                            {
                                MainWindow.applePay();
                            }
                            else if (content == "Gift".ToUpper())
                            {
                                MainWindow.useGift();
                            }
                            else if (content == "Google Pay".ToUpper())
                            {
                                MainWindow.androidPay();
                            }
                        });

                        // The first button gets no left margin and each later one gets 20, so
                        // spacing appears only between buttons.
                        if (!hasFirstButton)
                        {
                            hasFirstButton = true;
                            paymentTypeButton.Margin = new Thickness(0, 20, 0, 0);
                        }
                        else
                        {
                            paymentTypeButton.Margin = new Thickness(20, 20, 0, 0);
                        }
                        StackPanelPaymentType.Children.Add(paymentTypeButton);
                    }

                }
                TextBlockResult.Visibility = Visibility.Visible;
                // Picks the prompt that matches the reader's check-card mode. Any mode not listed
                // falls back to "Please Swipe Card".
                if (MainWindow.checkCardMode == Bbpos.BBDevice.ClassicDesktop.CheckCardMode.INSERT_OR_SWIPE)
                {
                    TextBlockResult.Text = "Please Insert or Swipe Card";
                }
                else if (MainWindow.checkCardMode == Bbpos.BBDevice.ClassicDesktop.CheckCardMode.FORCE_SWIPE)
                {
                    TextBlockResult.Text = @"Please Swipe Card";
                }
                else if (MainWindow.checkCardMode == Bbpos.BBDevice.ClassicDesktop.CheckCardMode.FORCE_ICC)
                {
                    TextBlockResult.Text = @"Please Insert Card";
                }
                else if (MainWindow.checkCardMode == Bbpos.BBDevice.ClassicDesktop.CheckCardMode.TAP_INSERT_OR_SWIPE)
                {
                    TextBlockResult.Text = @"Please Tap、Insert or Swipe Card";
                }
                else if (MainWindow.checkCardMode == Bbpos.BBDevice.ClassicDesktop.CheckCardMode.TAP_OR_SWIPE)
                {
                    TextBlockResult.Text = @"Please Tap or Swipe Card";
                }
                else if (MainWindow.checkCardMode == Bbpos.BBDevice.ClassicDesktop.CheckCardMode.TAP_OR_INSERT)
                {
                    TextBlockResult.Text = @"Please Tap or Insert Card";
                }
                else if (MainWindow.checkCardMode == Bbpos.BBDevice.ClassicDesktop.CheckCardMode.TAP_ONLY)
                {
                    TextBlockResult.Text = @"Please Tap";
                }
                else
                {
                    TextBlockResult.Text = "Please Swipe Card";
                }
            }
        }

        public void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }

        /// <summary>
        /// Moves MainGrid up when the on-screen keyboard appears, so Confirm stays visible, and
        /// moves it back when the keyboard hides. Portrait mode skips this. The move down repeats
        /// the same offset test with the stored values, so it reverses the move up only if those
        /// values have not changed in between. Any exception is swallowed.
        /// </summary>
        private void SystemKeyBoardManager_IsShowSystemKeyBoardEvent(bool isShowSystemKeyBoard)
        {
            try
            {
                if (Manager.UI.IsPortrait)
                {
                    return;
                }
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                        if (isShowSystemKeyBoard)
                        {
                            // Must run before the offsets are read, because the test below
                            // compares ElementOffsetHeight with OffsetHeight.
                            SystemKeyBoardManager.GetElementToScreenBottomHeight(ButtonConfirm, MainGrid);
                            if ((SystemKeyBoardManager.ElementOffsetHeight - SystemKeyBoardManager.OffsetHeight) > 0)
                            {
                                Animation.MoveUpAnimation(MainGrid, SystemKeyBoardManager.ElementOffsetHeight);
                                TotalAmountTextBlock.Visibility = Visibility.Hidden;
                            }
                        }
                        else
                        {
                            if ((SystemKeyBoardManager.ElementOffsetHeight - SystemKeyBoardManager.OffsetHeight) > 0)
                            {
                                Animation.MoveDownAnimation(MainGrid, SystemKeyBoardManager.ElementOffsetHeight);
                                TotalAmountTextBlock.Visibility = Visibility.Visible;
                            }
                        }
                }));
            }
            catch (Exception)
            {
            }
        }

        private void ButtonPayment_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Returns to the payment-type selector and marks the default type as chosen again. It
        /// restarts the countdown, then calls ChangePaymentMethod before CheckCard.
        /// </summary>
        private void ButtonChangePaymentType_OnClick(object sender, RoutedEventArgs e)
        {
            ObdatorStatus.IsDefaultPaymentType = true;

            StartScreenTimeout();
            StackPanelPayment.Visibility = Visibility.Visible;
            ButtonChangePaymentType.Visibility = Visibility.Hidden;
            BorderKeyedEntry.Visibility = Visibility.Collapsed;
            MainWindow.ChangePaymentMethod();
            MainWindow.CheckCard();
        }

        /// <summary>
        /// Confirm does not pay directly. It stores the keyed-entry work in
        /// ContinuePayByCardAction, which OnNavigatedTo's resume branch invokes, and then calls
        /// ShowTip.
        /// </summary>
        private void ButtonConfirm_OnClick(object sender, RoutedEventArgs e)
        {

            SystemKeyBoardManager.IsStopListenerKeyBoard = true;

            MainWindow.ContinuePayByCardAction = new Action(() =>
            {
                Dictionary<string, string> cardFields=null;
                // The fields are read on the UI thread. Invoke blocks until it is done, so cardFields is
                // filled before the thread below starts. DoEvents lets "PLEASE WAIT" paint first.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    TextBlockResult.Visibility = Visibility.Visible;
                    TextBlockResult.Text = "PLEASE WAIT";
                    WpfApplication.DoEvents();
                     cardFields = new Dictionary<string, string>()
                    {
                        {"accountNumber", TextBoxCardNumber.Text},
                        {"expDate", TextBoxMMYY.Text},
                        {"cvv", TextBoxCVV.Text},
                        {"zipCode", TextBoxZipCode.Text}
                    };
                   
                }));
                
                // Flags the payment data as captured before KeyedEntry runs.
                MainWindow.AdditionalParameters.PaymentDataCaptured = "true";
                Thread keyedEntryThread = new Thread(() =>
                {
                    try
                    {
                        // Exceptions are handed to ExceptionTransaction so they do not escape the
                        // background thread, where they would end the process.
                        MainWindow.KeyedEntry(cardFields);
                    }
                    catch (Exception exception)
                    {
                        MainWindow.ExceptionTransaction(exception, true, true);
                    }
                })
                {
                    IsBackground = true
                };
                keyedEntryThread.Start();
            });
            MainWindow.ShowTip();
        }

        private void ButtonBack_Click(object sender, RoutedEventArgs e)
        {
            // The transaction is cancelled only on Yes. Cancel or closing the dialog leaves it
            // running.
            if (ModernDialog.ShowConfirmMessage("Discard transaction?",
                "Cancel Transaction", MessageBoxButton.YesNo, "Discard", "Cancel") == MessageBoxResult.Yes)
            {
                MainWindow.CancelTransaction();
            }
        }

        /// <summary>
        /// Allows only the top-row digits D0 to D9 plus Delete, Backspace, Tab, Enter and the arrow
        /// keys. Numpad digits are not in that range and are blocked. Any key pressed with Shift is
        /// blocked first.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
            {
                //扫码头键盘钥匙模式下必须屏蔽
                e.Handled = true;
                return;
            }
            if (e.Key >= Key.D0 && e.Key <= Key.D9)
            {
            }
            else
            {
                if (e.Key == Key.Delete
                     || e.Key == Key.Back
                     || e.Key == Key.Tab
                     || e.Key == Key.Enter
                     || e.Key == Key.Left
                     || e.Key == Key.Right
                     || e.Key == Key.Up
                     || e.Key == Key.Down)
                {
                    return;
                }
                Console.WriteLine(@"不可输入 " + e.Key);
                e.Handled = true;
            }
        }

        private void TextBox_TouchDown(object sender, TouchEventArgs e)
        {
            SystemKeyBoardManager.ShowSystemKeyBoard(sender);
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            SystemKeyBoardManager.ShowSystemKeyBoard(sender);
        }

        /// <summary>
        /// Enables or disables Confirm first, then runs the checks, starting with the field that
        /// changed. The &amp;&amp; short-circuits, so only the first failing field's hint is shown.
        /// For example, a 2-character CVV shows the CVV hint and skips the other checks.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            IsEnableButtonConfirm();
            if (sender == TextBoxCardNumber && IsCorrectCardNumber() && IsCorrectMMYY() && IsCorrectCVV())
            {
                IsCorrectZipCode();
            }

            if (sender == TextBoxCVV && IsCorrectCVV() && IsCorrectCardNumber() && IsCorrectMMYY())
            {
                IsCorrectZipCode();
            }

            if (sender == TextBoxMMYY && IsCorrectMMYY() && IsCorrectCardNumber() && IsCorrectCVV())
            {
                IsCorrectZipCode();
            }

            if (sender == TextBoxZipCode && IsCorrectZipCode() && IsCorrectCardNumber() && IsCorrectMMYY())
            {
                IsCorrectCVV();
            }
        }

        /// <summary>
        /// Unlike IsCorrectCardNumber, an empty field is not exempt here: a length of 0 shows the
        /// length hint.
        /// </summary>
        private void TextBoxCardNumber_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (TextBoxCardNumber.Text.Length < 14 || TextBoxCardNumber.Text.Length > 19)
            {
                Animation.HintTextBlockAnimation(StatusTextBlock, @"Card Number length must be greater than or equal to 14 and less than or equal to 19", false, false);
                return;
            }
            if (!CreditCard.IsCardNumberValid(TextBoxCardNumber.Text))
            {
                Animation.HintTextBlockAnimation(StatusTextBlock, @"Card number is not correct", false, false);
                return;
            }
            StatusTextBlock.Visibility = Visibility.Collapsed;
        }

        private void TextBoxMMYY_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // After two characters a slash is appended and the caret moves to the end. Setting
            // Text raises this handler again at length 3, which then reaches the collapse below.
            // For example, typing "1" and "2" gives "12/".
            if (TextBoxMMYY.Text.Length == 2)
            {
                TextBoxMMYY.Text += @"/";
                TextBoxMMYY.Select(TextBoxMMYY.Text.Length, 0);
                TextBoxMMYY.ScrollToEnd();
                return;
            }
            // Only lengths over 5 show a hint. A length of 5 or less passes, apart from the
            // auto-slash step.
            if (TextBoxMMYY.Text.Length > 5)
            {
                Animation.HintTextBlockAnimation(StatusTextBlock, @"Expiry Date is not correct", false, false);
                return;
            }
            StatusTextBlock.Visibility = Visibility.Collapsed;
        }

        private void TextBoxCVV_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (TextBoxCVV.Text.Length < 3 || TextBoxCVV.Text.Length > 4)
            {
                Animation.HintTextBlockAnimation(StatusTextBlock, @"CVV length must be 3 characters or 4 characters", false, false);
                return;
            }
            StatusTextBlock.Visibility = Visibility.Collapsed;
        }

        private void TextBoxZipCode_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (TextBoxZipCode.Text.Length != 5)
            {
                Animation.HintTextBlockAnimation(StatusTextBlock, @"Zip Code length must be 5 characters", false, false);
                return;
            }
            StatusTextBlock.Visibility = Visibility.Collapsed;
        }

        private void TextBoxMMYY_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // A Backspace while the text ends in "/" removes the slash and the digit before it, so
            // "12/" becomes "1". Deleting only the slash would leave length 2, and the slash would
            // be appended again.
            if (e.Key == Key.Back && TextBoxMMYY.Text.EndsWith("/"))
            {
                TextBoxMMYY.Text = TextBoxMMYY.Text.Substring(0, 1);
                TextBoxMMYY.Select(TextBoxMMYY.Text.Length, 0);
                TextBoxMMYY.ScrollToEnd();
                e.Handled = true;
            }
        }


        private void StackPanelPayment_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Hiding the keyed-entry panel stops the keyboard listener. Showing the panel again does
        /// not restart it.
        /// </summary>
        private void BorderKeyedEntry_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool isVisible = Convert.ToBoolean(e.NewValue);
            if (!isVisible)
            {
                SystemKeyBoardManager.IsStopListenerKeyBoard = true;
            }
        }
    }
}
