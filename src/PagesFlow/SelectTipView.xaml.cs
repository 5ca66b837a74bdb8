/*
 * Runs the tip step of a transaction: on navigation it builds percentage buttons from the
 * comma-separated tip setting, whose last entry is the cap for a custom tip. Each tip choice ends
 * in NextPage, which stores the tip and total on MainWindow and opens the payment summary. A
 * preset button turns its percent into an amount on the subtotal. A custom amount is read either
 * from a modal input dialog or from a popup text box that checks it against the cap. While the
 * view is shown it listens to the system keyboard event and shifts the grid so the keyboard does
 * not cover the other-amount button.
 */
using FirstFloor.ModernUI.App.KeyBoard;
using FirstFloor.ModernUI.App.Manager;
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Controls;
using FirstFloor.ModernUI.Windows.Navigation;
using System;
using System.Collections.Generic;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FirstFloor.ModernUI.App.Tools.Control;
using FirstFloor.ModernUI.App.Tools;
using FirstFloor.ModernUI.App.TransactionsWebService;
using log4net;

namespace FirstFloor.ModernUI.App.PagesFlow
{
    public partial class SelectTipView : UserControl,IContent
    {
        readonly UpdateSettingsResult _updateSettingsResult;
        /// <summary>
        /// Read when the view is constructed, so the application's main window must already be set
        /// by then; the instance is used for the screen calls, while amounts go through
        /// MainWindow's static members.
        /// </summary>
        MainWindow _mainWindow = (MainWindow)Application.Current.MainWindow;
        /// <summary>
        /// Cap for a custom tip, reset on every navigation: the last entry of the tip setting, or
        /// decimal.MaxValue when the setting is blank, which leaves custom tips unlimited.
        /// </summary>
        private decimal _maxTip;
        public SelectTipView()
        {
            InitializeComponent();
            Loaded += SelectTipView_Loaded;
        }

        private void SelectTipView_Loaded(object sender, RoutedEventArgs e)
        {
        }
        private void MainWindow_LocationChanged(object sender, EventArgs e)
        {
            // Calls the Popup's non-public UpdatePosition through reflection so the open
            // other-amount popup is placed again relative to the moved window.
            var methodInfo = typeof(Popup).GetMethod("UpdatePosition", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            methodInfo.Invoke(PopupOtherAmount, null);
        }
        public void OnFragmentNavigation(FragmentNavigationEventArgs e)
        {

        }

        public void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Snaps the grid margin back to zero with no animation time, undoing any upward shift
            // left by the keyboard handler, then unsubscribes so the handler no longer runs once
            // another screen is shown.
            Animation.MarginAnimation(MainGrid, new Thickness(0, -SystemKeyBoardManager.ElementOffsetHeight, 0, 0), new Thickness(0, 0, 0, 0), 0);
            SystemKeyBoardManager.IsShowSystemKeyBoardEvent -= SystemKeyBoardManager_IsShowSystemKeyBoardEvent;
        }
        public void OnNavigatedTo(NavigationEventArgs e)
        {
            global::ObdatorStatus.RunCurrentScreenEnum = global::CurrentScreenEnum.TipSelectionScreen;
            StatusTextBlock.Visibility = Visibility.Hidden;
            SystemKeyBoardManager.IsShowSystemKeyBoardEvent += SystemKeyBoardManager_IsShowSystemKeyBoardEvent;
            TextBoxOtherAmount.Text = "";
            // Resets the total to the subtotal, so a tip chosen on an earlier visit is not carried
            // into this one.
            MainWindow.TotalAmount = MainWindow.SubAmount;
            TextBlockAmount.Text = MainWindow.SubAmount.ToString();
            WrapPanelTips.Children.Clear();
            _maxTip = decimal.MaxValue;
            // Example: "10,15,20,50" gives buttons for 10%, 15% and 20% and a cap of 50; a single
            // entry such as "50" only sets the cap and builds no buttons. Every entry must convert
            // to a decimal.
            if (!string.IsNullOrWhiteSpace(_mainWindow.UpdateSettingsResult.Tip))
            {
                var tips = _mainWindow.UpdateSettingsResult.Tip.Split(',');
                if (tips.Length > 0)
                {
                    _maxTip = Convert.ToDecimal(tips[tips.Length - 1]);
                }
                if (tips.Length >= 2)
                {
                    for (var i = 0; i < tips.Length - 1; i++)
                    {
                        var btnTip = new Button();
                        btnTip.Width = 100;
                        btnTip.Height = 100;
                        btnTip.Background = Brushes.White;
                        // The label uses "0.##", so "15.50" shows as "15.5%"; BtnTip_Click parses
                        // this text back, so the label is the only place the button keeps its
                        // percent.
                        var tipLabel = new TextBlock
                        {
                            FontSize = 34,
                            FontWeight = FontWeights.Bold,
                            FontFamily = new FontFamily("Segoe UI Semibold"),
                            Foreground = new SolidColorBrush(Colors.Black),
                            Opacity = 0.66,
                            Text = Convert.ToDecimal(tips[i]).ToString("0.##") + "%"
                        };
                        btnTip.Content = tipLabel;
                        btnTip.Click += BtnTip_Click;
                        btnTip.MouseEnter += BtnTip_MouseEnter;
                        btnTip.MouseLeave += BtnTip_MouseLeave;
                        // The first button gets no left margin so the row starts flush, and later
                        // buttons are spaced 20 apart.
                        if (i == 0)
                        {
                            btnTip.Margin = new Thickness(0, 20, 0, 0);
                        }
                        else
                        {
                            btnTip.Margin = new Thickness(20, 20, 0, 0);
                        }
                        WrapPanelTips.Children.Add(btnTip);
                    }
                }
            }

            this.Focus();
        }
        public void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {

        }
        #region 在指定位置处设置UI元素
        /// <summary>
        /// Only acts in landscape. The work runs through the application dispatcher, so it executes
        /// on the UI thread whatever thread raises the event.
        /// </summary>
        private void SystemKeyBoardManager_IsShowSystemKeyBoardEvent(bool isShowSystemKeyBoard)
        {
            if (!UI.IsPortrait)
            {
                Application.Current.Dispatcher.Invoke(
                    new Action(() =>
                    {
                        if (isShowSystemKeyBoard)
                        {
                            // The measurement sets ElementOffsetHeight; when it exceeds
                            // OffsetHeight the grid moves up by that amount and the popup's
                            // vertical offset drops by the same, keeping it placed against the
                            // moved content.
                            SystemKeyBoardManager.GetElementToScreenBottomHeight(ButtonOtherAmount, MainGrid);
                            if (SystemKeyBoardManager.ElementOffsetHeight - SystemKeyBoardManager.OffsetHeight > 0) //如果按钮处于被遮挡的位置则移动整个主界面
                            {
                                Animation.MoveUpAnimation(MainGrid, SystemKeyBoardManager.ElementOffsetHeight);
                                PopupOtherAmount.VerticalOffset -= SystemKeyBoardManager.ElementOffsetHeight;
                            }
                        }
                        else
                        {
                            // On hide, the comparison reuses the heights from the last show, so
                            // the grid moves down by the same amount it went up, and the popup is
                            // closed first.
                            if (SystemKeyBoardManager.ElementOffsetHeight - SystemKeyBoardManager.OffsetHeight > 0) //如果按钮处于被遮挡的位置则移动整个主界面
                            {
                                PopupOtherAmount.IsOpen = false;
                                Animation.MoveDownAnimation(MainGrid, SystemKeyBoardManager.ElementOffsetHeight);
                            }
                        }
                    })
                    );
            }
        }
        #endregion
        /// <summary>
        /// The tip is kept to two decimals before the total is built, so the total is the subtotal
        /// plus the tip as stored rather than the unrounded value; the total is then kept to two
        /// decimals as well.
        /// </summary>
        private void NextPage(decimal tipAmount)
        {
            MainWindow.TipAmount = tipAmount;
            MainWindow.TipAmount = TypeConvert.MoneyKeepTwoDecimalsToDecimal(MainWindow.TipAmount);
            MainWindow.TotalAmount = MainWindow.SubAmount + MainWindow.TipAmount;
            MainWindow.TotalAmount = TypeConvert.MoneyKeepTwoDecimalsToDecimal(MainWindow.TotalAmount);
            _mainWindow.ShowPaymentSummary();
        }
        #region 按钮操作

        private void BtnTip_MouseLeave(object sender, MouseEventArgs e)
        {
            ((TextBlock)((Button)sender).Content).Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#000000"));
        }

        /// <summary>
        /// Hover colours the label; BtnTip_MouseLeave sets it back to black.
        /// </summary>
        private void BtnTip_MouseEnter(object sender, MouseEventArgs e)
        {
            ((TextBlock)((Button)sender).Content).Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1BAEC5"));
        }
        private void BtnTip_Click(object sender, RoutedEventArgs e)
        {
            var tipLabel = (TextBlock)((Button)sender).Content;
            // Example: label "15.5%" with a subtotal of 40 gives 40 × 15.5 / 100 = 6.2.
            var tipAmount = MainWindow.SubAmount * Convert.ToDecimal(tipLabel.Text.Replace("%", "")) / 100m;
            NextPage(tipAmount);
        }

        private void ButtonNext_OnClick(object sender, RoutedEventArgs e)
        {
            // Goes on without NextPage, so TotalAmount stays equal to the subtotal that was set on
            // navigation, and TipAmount is left as it is.
            _mainWindow.ShowPayment();
        }
        private void ButtonOtherAmount_OnClick(object sender, RoutedEventArgs e)
        {
            // The screen state shows the custom-tip screen only while the dialog is open and is
            // set back afterwards, whether the dialog was confirmed, cancelled or failed.
            global::ObdatorStatus.RunCurrentScreenEnum = global::CurrentScreenEnum.TipCustomScreen;
            string enteredTip = null;

            // The cap is passed to the dialog along with its hint text; the typed value comes back
            // through enteredTip.
            var dialogResult = ModernDialog.ShowMessageInput("Enter custom tip amount", "", string.Format("Tips must be less than or equal to ${0}", _maxTip), _maxTip,MessageBoxButton.YesNo,"Confirm","Cancel",out enteredTip);
            if (dialogResult == MessageBoxResult.Yes)
            {
                try
                {
                    // The first conversion only checks that the text is a number. A trailing point
                    // is removed before the final conversion, so "12." becomes "12". Any exception
                    // is swallowed, and the screen then stays as it is.
                    var tipAmount = enteredTip;
                    //验证是不是数字
                    Convert.ToDecimal(tipAmount);
                    //删除最后一个点
                    if (tipAmount.EndsWith("."))
                    {
                        tipAmount = tipAmount.Remove(tipAmount.LastIndexOf("."));
                    }
                    NextPage(Convert.ToDecimal(tipAmount));
                }
                catch (Exception)
                {
                }
            }
            
            global::ObdatorStatus.RunCurrentScreenEnum = global::CurrentScreenEnum.TipSelectionScreen;
        }

        private void ButtonBack_Click(object sender, RoutedEventArgs e)
        {
           
            if (ModernDialog.ShowConfirmMessage("Discard transaction?", "Cancel Transaction", MessageBoxButton.YesNo,"Discard","Cancel") == MessageBoxResult.Yes)
            {
                // Only the Discard answer cancels the transaction; Cancel leaves the screen
                // untouched.
                _mainWindow.CancelTransaction();
            }
        }
        #endregion

        #region 键盘处理
        /// <summary>
        /// 响应鼠标触摸事件
        /// </summary>
        /// <param name="e"></param>
        protected override void OnTouchDown(TouchEventArgs e)
        {
            base.OnTouchDown(e);
            // A touch anywhere other than the text box's internal TextBoxView element hides the
            // keyboard; the check compares the runtime type name, so touches inside the box keep
            // it open.
            if (e.OriginalSource.GetType().Name != "TextBoxView")
            {
                SystemKeyBoardManager.HideSystemKeyBoard();
            }
        }
        //这里的触摸事件由于和鼠标绑定之后会重新触发，导致延时，因此将其分离开，改响应触摸事件
        private void TextBoxOtherAmount_OnTouchDown(object sender, TouchEventArgs e)
        {
            // Kept on the touch event only, so the keyboard opens once per touch without a second,
            // delayed mouse-promoted call.
            SystemKeyBoardManager.ShowSystemKeyBoard(sender);
        }
        #endregion

        private void TextBoxOtherAmount_OnGotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void TextBoxOtherAmount_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                try
                {
                    // This parse is only a check. A failure disables OK and shows the hint; an
                    // amount above the cap is refused, as OK is disabled for it.
                    if (Convert.ToDecimal(TextBoxOtherAmount.Text) > _maxTip) return;
                    // Hides the keyboard before leaving the page, and closes the popup after
                    // NextPage has stored the amounts.
                    SystemKeyBoardManager.HideSystemKeyBoard();
                    NextPage(Convert.ToDecimal(TextBoxOtherAmount.Text));
                    PopupOtherAmount.IsOpen = false;
                }
                catch (Exception)
                {
                    // A parse failure leaves OK disabled until TextChanged accepts a new value.
                    ButtonPopupOKIsEnable(false);
                    Animation.HintTextBlockAnimation(StatusTextBlock, "Other Amount is not correct");
                }
            }
        }
        /// <summary>
        /// 允许在输入框输入的键
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBoxOtherAmount_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            //检测是否输入的是标点符号
            if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
            {
                // Any key pressed with Shift is blocked, which keeps out the symbols on the
                // top-row digit keys.
                e.Handled = true;
                return;
            }
            if (e.Key >= Key.D0 && e.Key <= Key.D9)
            {
                return;
            }
            // Besides the top-row digits, only editing, navigation and the two decimal-point keys
            // pass; every other key, including the numeric keypad digits, is marked handled and is
            // never typed.
            if (e.Key == Key.Delete || e.Key == Key.Back
                || e.Key == Key.Tab || e.Key == Key.Return
                || e.Key == Key.Decimal || e.Key == Key.OemPeriod
                || e.Key == Key.Left || e.Key == Key.Right
                || e.Key == Key.Up || e.Key == Key.Down)
            {
                return;
            }

            Console.WriteLine("不可输入 " + e.Key.ToString());
            e.Handled = true;
        }

        private void ButtonPopupOKIsEnable(bool isEnable)
        {
            // The popup border's background image changes with the OK state, so its disabled look
            // follows the button.
            ButtonPopupOK.IsEnabled = isEnable;
            var brush = new ImageBrush();
            if (isEnable)
            {
                brush.ImageSource = new BitmapImage(new Uri(@"Assets/images/popup/popup_background.png", UriKind.Relative));
            }
            else
            {
                brush.ImageSource = new BitmapImage(new Uri(@"Assets\images\popup\popup_disable_background.png", UriKind.Relative));
            }
            brush.Stretch = Stretch.Fill;

            BorderPopupOtherAmount.Background = brush;
        }

        private void TextBoxOtherAmount_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // OK is disabled first, so every early return leaves it off. Empty text returns
            // without a hint. With a cap of 50, "60" shows the cap hint, "abc" shows the format
            // hint and "25" hides the hint and enables OK.
            ButtonPopupOKIsEnable(false);
            if (TextBoxOtherAmount.Text.Length == 0)
            {
                return;
            }
            try
            {
                if (Convert.ToDecimal(TextBoxOtherAmount.Text) > _maxTip)
                {
                    Animation.HintTextBlockAnimation(StatusTextBlock, string.Format("Tips must be less than or equal to ${0}", _maxTip));
                    return;
                }
                StatusTextBlock.Visibility = Visibility.Collapsed;
            }
            catch (Exception)
            {
                Animation.HintTextBlockAnimation(StatusTextBlock, "Other Amount is not correct");
                return;
            }
            ButtonPopupOKIsEnable(true);
        }

        private void TextBoxOtherAmount_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
        }
        private void OnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.PopupOtherAmount.IsOpen = false;
            // Clearing the text raises TextChanged, which disables OK for the next opening.
            TextBoxOtherAmount.Text = "";
        }

        private void Dlg_BtnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Uses the same trailing-point handling as the dialog path. OK can only be pressed
                // after TextChanged has accepted the text, so the amount is at most the cap when
                // this runs.
                var tipAmount = TextBoxOtherAmount.Text;
                //验证是不是数字
                Convert.ToDecimal(tipAmount);
                //删除最后一个点
                if (tipAmount.EndsWith("."))
                {
                    tipAmount = tipAmount.Remove(tipAmount.LastIndexOf("."));
                }
                SystemKeyBoardManager.HideSystemKeyBoard();
                NextPage(Convert.ToDecimal(tipAmount));
                PopupOtherAmount.IsOpen = false;
            }
            catch (Exception)
            {
                ButtonPopupOKIsEnable(false);
                Animation.HintTextBlockAnimation(StatusTextBlock, "Other Amount is not correct");
            }

        }

        private void PopupOtherAmount_OnClosed(object sender, EventArgs e)
        {
            // Closing the popup sets the keyboard manager's stop-listening flag, restores the
            // tip-selection screen state and fades the tip buttons and hint back in.
            FirstFloor.ModernUI.App.KeyBoard.SystemKeyBoardManager.IsStopListenerKeyBoard = true;
            global::ObdatorStatus.RunCurrentScreenEnum = global::CurrentScreenEnum.TipSelectionScreen;
            Animation.FloatElement(this.WrapPanelTips, 1, Visibility.Visible);
            Animation.FloatElement(this.TextBlockTipHint, 1, Visibility.Visible);
        }

        private void PopupOtherAmount_OnOpened(object sender, EventArgs e)
        {
            global::ObdatorStatus.RunCurrentScreenEnum = global::CurrentScreenEnum.TipCustomScreen;
            // Resets the vertical offset to 10 on each opening, discarding any shift the keyboard
            // handler applied while it was last open; OK starts disabled until valid text is
            // entered.
            PopupOtherAmount.VerticalOffset = 10;
            ButtonPopupOKIsEnable(false);
        }
    }
}
