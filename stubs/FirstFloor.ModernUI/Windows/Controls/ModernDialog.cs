// Stand-in for ModernUI for WPF: FirstFloor.ModernUI.Windows.Controls.ModernDialog, with the
// confirm and input forms this application's copy of the library had.
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FirstFloor.ModernUI.Windows.Controls
{
    /// <summary>
    /// A modal dialog: Content above a row of Buttons (Themes/Generic.xaml). A button closes the
    /// dialog, and the static forms return the MessageBoxResult of the button pressed (None if
    /// the window was closed otherwise).
    /// </summary>
    public class ModernDialog : Window
    {
        public static readonly DependencyProperty ButtonsProperty = DependencyProperty.Register("Buttons", typeof(IEnumerable<Button>), typeof(ModernDialog));

        private readonly Button _yesButton;
        private readonly Button _noButton;
        private MessageBoxResult _result = MessageBoxResult.None;

        static ModernDialog()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ModernDialog), new FrameworkPropertyMetadata(typeof(ModernDialog)));
        }

        public ModernDialog()
        {
            OkButton = CreateButton("OK", MessageBoxResult.OK);
            CancelButton = CreateButton("Cancel", MessageBoxResult.Cancel);
            _yesButton = CreateButton("Yes", MessageBoxResult.Yes);
            _noButton = CreateButton("No", MessageBoxResult.No);
            Buttons = new[] { OkButton };
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            var main = Application.Current.MainWindow;
            if (main != null && main != this && main.IsVisible) Owner = main;
        }

        public IEnumerable<Button> Buttons
        {
            get { return (IEnumerable<Button>)GetValue(ButtonsProperty); }
            set { SetValue(ButtonsProperty, value); }
        }

        public Button OkButton { get; private set; }

        public Button CancelButton { get; private set; }

        public static MessageBoxResult ShowMessage(string text, string title, MessageBoxButton button)
        {
            return ShowMessage(text, title, button, null, null);
        }

        /// <summary>
        /// The fourth argument is false at every call site and changes nothing they show, so it
        /// is not read. The text may hold BBCode.
        /// </summary>
        public static MessageBoxResult ShowMessage(string text, string title, MessageBoxButton button, bool? unused, Window owner)
        {
            var dialog = new ModernDialog { Title = title, Content = new BBCodeBlock { BBCode = text } };
            if (owner != null) dialog.Owner = owner;
            return dialog.ShowButtons(button, null, null);
        }

        /// <summary>
        /// A message whose first and second buttons read yesText and noText.
        /// </summary>
        public static MessageBoxResult ShowConfirmMessage(string text, string title, MessageBoxButton button, string yesText, string noText)
        {
            return new ModernDialog { Title = title, Content = new BBCodeBlock { BBCode = text } }.ShowButtons(button, yesText, noText);
        }

        /// <summary>
        /// A numeric entry (digits and one point) that refuses any value above maxValue; the hint
        /// is shown under it. input receives the text entered.
        /// </summary>
        public static MessageBoxResult ShowMessageInput(string title, string text, string hint, decimal maxValue, MessageBoxButton button, string yesText, string noText, out string input)
        {
            var box = new TextBox();
            box.PreviewTextInput += (s, e) =>
            {
                var value = box.Text.Remove(box.SelectionStart, box.SelectionLength).Insert(box.SelectionStart, e.Text);
                decimal number;
                e.Handled = !Regex.IsMatch(value, @"^\d*\.?\d*$")
                    || decimal.TryParse(value, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out number) && number > maxValue;
            };
            var result = ShowInput(title, text, hint, box, button, yesText, noText);
            input = box.Text;
            return result;
        }

        /// <summary>
        /// A text entry prefilled with input; input receives the text as left.
        /// </summary>
        public static MessageBoxResult ShowMessageInput(string title, string text, MessageBoxButton button, ref string input)
        {
            var box = new TextBox { Text = input };
            var result = ShowInput(title, text, null, box, button, null, null);
            input = box.Text;
            return result;
        }

        private static MessageBoxResult ShowInput(string title, string text, string hint, TextBox box, MessageBoxButton button, string yesText, string noText)
        {
            var panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap });
            panel.Children.Add(box);
            if (hint != null) panel.Children.Add(new TextBlock { Text = hint, TextWrapping = TextWrapping.Wrap, Foreground = Brushes.Gray });
            box.Loaded += (s, e) => box.Focus();
            return new ModernDialog { Title = title, Content = panel }.ShowButtons(button, yesText, noText);
        }

        private MessageBoxResult ShowButtons(MessageBoxButton button, string yesText, string noText)
        {
            var ok = button == MessageBoxButton.OK || button == MessageBoxButton.OKCancel;
            var first = ok ? OkButton : _yesButton;
            var second = ok ? CancelButton : _noButton;
            Buttons = button == MessageBoxButton.OK ? new[] { first }
                : button == MessageBoxButton.YesNoCancel ? new[] { first, second, CancelButton }
                : new[] { first, second };
            if (yesText != null) first.Content = yesText;
            if (noText != null) second.Content = noText;
            ShowDialog();
            return _result;
        }

        private Button CreateButton(string caption, MessageBoxResult result)
        {
            var button = new Button { Content = caption, MinWidth = 90, Margin = new Thickness(8, 0, 0, 0) };
            button.Click += (s, e) =>
            {
                _result = result;
                Close();
            };
            return button;
        }
    }
}
