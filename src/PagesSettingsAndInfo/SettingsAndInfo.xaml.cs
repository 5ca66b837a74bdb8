using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Navigation;
using System;
using System.Windows;
using System.Windows.Controls;

namespace FirstFloor.ModernUI.App.PagesSettingsAndInfo
{
    /// <summary>
    /// ShowSettings lands here. The frame shows the page MainWindow.InfoOrSettings names (Info,
    /// the terminal Settings or the User guide); each of those sets its own module in
    /// OnNavigatedTo.
    /// </summary>
    public partial class SettingsAndInfo : UserControl, IContent
    {
        private MainWindow _mainwin = (MainWindow)App.Current.MainWindow;

        public SettingsAndInfo()
        {
            InitializeComponent();
        }

        private void ButtonPage_Click(object sender, RoutedEventArgs e)
        {
            _mainwin.InfoOrSettings = (string)((Button)sender).Tag;
            ModernFrame.Source = new Uri(_mainwin.InfoOrSettings, UriKind.Relative);
        }

        private void ButtonHome_Click(object sender, RoutedEventArgs e)
        {
            _mainwin.ShowHome();
        }

        public void OnFragmentNavigation(FragmentNavigationEventArgs e)
        {
        }

        public void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Emptied on leaving, so the page shown on return gets its OnNavigatedTo again even
            // when it is the same one.
            ModernFrame.Source = null;
        }

        public void OnNavigatedTo(NavigationEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(_mainwin.InfoOrSettings))
            {
                _mainwin.InfoOrSettings = "/PagesSettingsAndInfo/Info.xaml";
            }
            ModernFrame.Source = new Uri(_mainwin.InfoOrSettings, UriKind.Relative);
        }

        public void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }
    }
}
