using System;
using System.Windows;
using System.Windows.Controls;

namespace WPFKeyBoard
{
    /// <summary>
    /// On-screen numeric keypad. The digit and decimal-point keys type into input at the caret;
    /// OK and Cancel call ActionConfirm and ActionCancel.
    /// </summary>
    public partial class MathKeyBoard : UserControl
    {
        public Action ActionConfirm;
        public Action ActionCancel;

        /// <summary>
        /// The keys stop typing once input holds this many characters. 0 means no limit.
        /// </summary>
        public int TextMaxLenth { get; set; }

        public MathKeyBoard()
        {
            InitializeComponent();
        }

        private void KeyNumber_Click(object sender, RoutedEventArgs e)
        {
            if (TextMaxLenth > 0 && input.Text.Length >= TextMaxLenth)
            {
                return;
            }
            int caret = input.SelectionStart;
            input.Text = input.Text.Insert(caret, (string)((Button)sender).Content);
            input.SelectionStart = caret + 1;
        }

        private void KeyBackspace_Click(object sender, RoutedEventArgs e)
        {
            int caret = input.SelectionStart;
            if (caret > 0)
            {
                input.Text = input.Text.Remove(caret - 1, 1);
                input.SelectionStart = caret - 1;
            }
        }

        private void KeyOk_Click(object sender, RoutedEventArgs e)
        {
            ActionConfirm?.Invoke();
        }

        private void KeyCancel_Click(object sender, RoutedEventArgs e)
        {
            ActionCancel?.Invoke();
        }
    }
}
