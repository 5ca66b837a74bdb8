/*
 * Shows an on-screen numeric keypad by wrapping a MathKeyBoard and setting up its input box, OK
 * key, decimal-point key and hint text from the constructor arguments. A TextChanged handler
 * checks every edit against length limits, an optional card-number check and a decimal min/max
 * range, and enables the OK key only when all of them pass. Pressing OK parses the text again and
 * rechecks the range before calling the public ActionConfirm callback, while Cancel calls
 * ActionCancel directly. The caller must assign both callbacks before either key is pressed.
 */
using System;
using FirstFloor.ModernUI.App.KeyBoard;
using FirstFloor.ModernUI.App.Tools.CardManager;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WPFKeyBoard;
using Watermark_Demo;

namespace FirstFloor.ModernUI.App.PagesFlow
{
    public partial class NumericKeyboard : UserControl
    {
        /// <summary>
        /// Invoked only after the inner confirm handler has parsed the text and found it within
        /// minValue..maxValue; if it is left unassigned, that call throws NullReferenceException.
        /// </summary>
        public Action ActionConfirm;
        public Action ActionCancel;

        /// <summary>
        /// A length of 0 means no exact length is required. The maxValue default equals
        /// decimal.MaxValue, so by default no upper limit applies.
        /// </summary>
        public NumericKeyboard(string text, bool isEnableKeyDecimalPoint, int length = 0, int textMaxLength = 0,decimal minValue = 0, decimal maxValue = decimal.MaxValue, 
            string hintInfo = "", bool isCardNumber = false,int textMinLength = 0)
        {
            InitializeComponent();

            WaterMarkTextHelper.SetWatermarkText(MathKeyBoard.input, hintInfo);

            // The disabled key also gets a gray background so that it looks inactive.
            MathKeyBoard.keyDecimalPoint.IsEnabled = isEnableKeyDecimalPoint;
            if (!isEnableKeyDecimalPoint)
            {
                MathKeyBoard.keyDecimalPoint.Background = new SolidColorBrush(Colors.Gray);
            }

            MathKeyBoard.TextMaxLenth = textMaxLength;
            MathKeyBoard.input.Text = text;
            MathKeyBoard.input.Focus();
            // Places the caret after any initial text, so typed digits are appended to it.
            MathKeyBoard.input.SelectionStart = MathKeyBoard.input.Text.Length;
            SystemKeyBoardManager.HideSystemKeyBoard();
            // The TextChanged handler is attached only after the initial text is set, so this
            // check alone decides whether OK starts enabled.
            if (MathKeyBoard.input.Text.Length < 1)
            {
                MathKeyBoard.keyOk.IsEnabled = false;
                MathKeyBoard.keyOk.Background = new SolidColorBrush(Colors.Gray);
            }

            MathKeyBoard.TextBlockHintInfo.Text = "";

            // Each SetWatermarkText call replaces the previous one, so an exact length overrides
            // hintInfo, and isCardNumber overrides both.
            if (length != 0)
            {
                WaterMarkTextHelper.SetWatermarkText(MathKeyBoard.input, $"The length must be {length} characters");
            }

            if (isCardNumber)
            {
                WaterMarkTextHelper.SetWatermarkText(MathKeyBoard.input, $"Must be at least {textMinLength} characters long");
            }

            MathKeyBoard.input.TextChanged += (inputSender, inputE) =>
            {
                // Whitespace-only text disables the OK key and returns early, so the hint keeps
                // its previous state.
                if (MathKeyBoard.input.Text.Trim().Length == 0)
                {
                    MathKeyBoard.keyOk.IsEnabled = false;
                    MathKeyBoard.keyOk.Background = new SolidColorBrush(Colors.Gray);
                    return;
                }
                try
                {
                    // The checks run in order and the first failure wins: minimum length, maximum
                    // length, exact length, card validity, then the numeric range. For example,
                    // with length 4 the text "123" shows "The length must be 4 characters".
                    if (MathKeyBoard.input.Text.Length < textMinLength)
                    {
                        MathKeyBoard.TextBlockHintInfo.Text = $"Must be at least {textMinLength} characters long";
                        MathKeyBoard.keyOk.IsEnabled = false;
                        MathKeyBoard.keyOk.Background = new SolidColorBrush(Colors.Gray);
                    }
                    else if (textMaxLength != 0 && MathKeyBoard.input.Text.Length > textMaxLength)
                    {
                        MathKeyBoard.TextBlockHintInfo.Text = $"Maximum length of {textMaxLength} characters";
                        MathKeyBoard.keyOk.IsEnabled = false;
                        MathKeyBoard.keyOk.Background = new SolidColorBrush(Colors.Gray);
                    }
                    else if (MathKeyBoard.input.Text.Length != length && length != 0)
                    {
                        MathKeyBoard.TextBlockHintInfo.Text = $"The length must be {length} characters";
                        MathKeyBoard.keyOk.IsEnabled = false;
                        MathKeyBoard.keyOk.Background = new SolidColorBrush(Colors.Gray);
                    }
                    else if (isCardNumber && !CreditCard.IsCardNumberValid(MathKeyBoard.input.Text))
                    {
                        MathKeyBoard.TextBlockHintInfo.Text = hintInfo;
                        MathKeyBoard.keyOk.IsEnabled = false;
                        MathKeyBoard.keyOk.Background = new SolidColorBrush(Colors.Gray);
                    }
                    else
                    {
                        // Text that is not numeric or is too large makes Convert.ToDecimal throw,
                        // and the catch below handles it. For example, "12.5" with maxValue 10
                        // fails the range test and disables OK.
                        var price = Convert.ToDecimal(MathKeyBoard.input.Text);
                        if (price < minValue || price > maxValue)
                        {
                            MathKeyBoard.TextBlockHintInfo.Text = hintInfo;
                            MathKeyBoard.keyOk.IsEnabled = false;
                            MathKeyBoard.keyOk.Background = new SolidColorBrush(Colors.Gray);
                        }
                        else
                        {
                            MathKeyBoard.TextBlockHintInfo.Text = "";
                            MathKeyBoard.keyOk.IsEnabled = true;
                            // Only this branch enables OK and clears the hint.
                            MathKeyBoard.keyOk.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFCE49"));
                        }
                    }
                }
                catch (Exception)
                {
                    // Text that doesn't parse shows the hint and disables the OK key.
                    MathKeyBoard.TextBlockHintInfo.Text = hintInfo;
                    MathKeyBoard.keyOk.IsEnabled = false;
                    MathKeyBoard.keyOk.Background = new SolidColorBrush(Colors.Gray);
                }
            };
            MathKeyBoard.ActionConfirm = () =>
            {
                // An amount that doesn't parse or lies outside min/max shows the hint and is not
                // confirmed.
                decimal price;
                // decimal.TryParse repeats the range check without throwing, so the confirm
                // callback never sees an out-of-range or unparsable amount.
                if (!decimal.TryParse(MathKeyBoard.input.Text, out price) || price < minValue || price > maxValue)
                {
                    MathKeyBoard.TextBlockHintInfo.Text = hintInfo;
                    return;
                }
                ActionConfirm();
            };
            MathKeyBoard.ActionCancel = () =>
            {
                ActionCancel();
            };
            Loaded += NumericKeyboard_Loaded;
        }

        /// <summary>
        /// Runs once the control is loaded: it hides the system keyboard again and searches the
        /// input's visual tree for the placeholder TextBlock.
        /// </summary>
        private void NumericKeyboard_Loaded(object sender, RoutedEventArgs e)
        {
            SystemKeyBoardManager.HideSystemKeyBoard();
            GetChildObject<TextBlock>(MathKeyBoard.input, "TextBlockInputPlaceholder");
        }

        /// <summary>
        /// Returns true at once when isCardNumber is false. Otherwise it computes a Luhn check
        /// digit from all digits except the last one and compares it with that last digit. An empty
        /// string throws IndexOutOfRangeException.
        /// </summary>
        public bool CardNumberCheck(string cardNumber, bool isCardNumber)
        {
            if (!isCardNumber) return true;
            int checkDigit = cardNumber[cardNumber.Length - 1] - '0';
            var sum = 0;
            for (var i = 0; i < cardNumber.Length - 1; i++)
            {
                int digit = cardNumber[i] - '0';
                // Doubles every second digit, counting leftward from the one just before the check
                // digit. A doubled value above 9 has 9 subtracted, so 7 becomes 14 and then 5.
                if ((cardNumber.Length - 2 - i) % 2 == 0)
                {
                    digit *= 2;
                    if (digit > 9)
                    {
                        digit -= 9;
                    }
                }
                sum += digit;
            }
            // Multiplying by 9 and taking the result modulo 10 gives the expected check digit. For
            // "18", the 1 is doubled to 2, and 2·9=18 gives 8 mod 10, which matches the last
            // digit, so the method returns true.
            sum *= 9;
            sum %= 10;
            if (sum == checkDigit)
            {
                return true;
            }
            return false;

        }

        /// <summary>
        /// Recursively finds a Child of a given element whose name is 'name'.
        /// </summary>
        /// <param name="parent">The parent DependencyObject.</param>
        /// <param name="name">The Name of the child object.</param>
        /// <returns>The object corresponding with the name parameter or null if no object with the given name is found.</returns>
        public T GetChildObject<T>(DependencyObject parent, string name)
        where T : FrameworkElement
        {
            DependencyObject childItem = null;
            // Searches depth-first in pre-order and returns the first match found, so a match
            // higher in an earlier branch wins over a deeper one.
            for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(parent) - 1; i++)
            {
                childItem = VisualTreeHelper.GetChild(parent, i);
                T found = null;
                // A null or empty name matches any child of type T.
                if (childItem is T && (((T)childItem).Name == name | string.IsNullOrEmpty(name)))
                {
                    return (T)childItem;
                }
                else
                {
                    // A child that is not a match is searched recursively before the loop moves on
                    // to its next sibling.
                    found = GetChildObject<T>(childItem, name);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }
    }
}
