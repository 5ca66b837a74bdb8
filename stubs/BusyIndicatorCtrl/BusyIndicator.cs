// Stand-in for the BusyIndicatorCtrl assembly: BusyIndicator and BusyIndicatorFullTransparent.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BusyIndicatorCtrl
{
    /// <summary>
    /// An overlay over its whole area that shows its text in a box with a running bar while
    /// IsBusy, and is collapsed otherwise. Text and BusyContent are the same message.
    /// </summary>
    public class BusyIndicator : UserControl
    {
        protected readonly Border Box;
        private readonly ContentControl _message = new ContentControl { HorizontalAlignment = HorizontalAlignment.Center };
        private bool _isBusy;

        public BusyIndicator()
        {
            var panel = new StackPanel();
            panel.Children.Add(_message);
            panel.Children.Add(new ProgressBar { IsIndeterminate = true, Width = 160, Height = 6, Margin = new Thickness(0, 8, 0, 0) });
            Box = new Border
            {
                Background = Brushes.White,
                Padding = new Thickness(24, 16, 24, 16),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Child = panel
            };
            Content = Box;
            Background = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0));
            Visibility = Visibility.Collapsed;
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public string Text
        {
            get { return _message.Content as string; }
            set { _message.Content = value; }
        }

        public object BusyContent
        {
            get { return _message.Content; }
            set { _message.Content = value; }
        }
    }

    /// <summary>
    /// The same overlay without the box: the text and bar sit on a light see-through background,
    /// which callers may set to Transparent.
    /// </summary>
    public class BusyIndicatorFullTransparent : BusyIndicator
    {
        public BusyIndicatorFullTransparent()
        {
            Box.Background = null;
            Background = new SolidColorBrush(Color.FromArgb(0xCC, 0xFF, 0xFF, 0xFF));
        }
    }
}
