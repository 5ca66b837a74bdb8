/*
 * Confirmation screen that shows the subtotal, tip and total from MainWindow's static amounts each
 * time it is navigated to. From here, Accept goes to payment, Change goes to the tip screen, and
 * Back cancels the transaction after a confirmation dialog.
 */
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Controls;
using FirstFloor.ModernUI.Windows.Navigation;
using System.Windows;
using System.Windows.Controls;

namespace FirstFloor.ModernUI.App.PagesFlow
{
    /// <summary>
    /// PaymentSummary.xaml 的交互逻辑
    /// </summary>
    public partial class PaymentSummary : UserControl, IContent
    {
        private MainWindow _mainWindow = (MainWindow)App.Current.MainWindow;
      
        public PaymentSummary()
        {
            InitializeComponent();
            this.Loaded += PaymentSummary_Loaded;
        }

        /// <summary>
        /// Done on Loaded rather than in the constructor so the buttons' templates are applied and
        /// their "Chrome" borders exist; a zero radius gives square corners.
        /// </summary>
        void PaymentSummary_Loaded(object sender, RoutedEventArgs e)
        {
            ButtonAccept.GetChildObject<Border>("Chrome").CornerRadius = new CornerRadius(0);
            ButtonChange.GetChildObject<Border>("Chrome").CornerRadius = new CornerRadius(0);
        }

        private void ButtonBack_Click(object sender, RoutedEventArgs e)
        {
            // Only the Yes result, labelled "Discard", cancels the transaction; choosing Cancel
            // leaves the summary as it is.
            if (ModernDialog.ShowConfirmMessage("Discard transaction?", "Cancel Transaction", MessageBoxButton.YesNo, "Discard", "Cancel") == MessageBoxResult.Yes)
            {
                _mainWindow.CancelTransaction();
            }
        }

        private void ButtonConfirm_Click(object sender, RoutedEventArgs e)
        {
           
        }

        private void ButtonAccept_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow.ShowPayment();
        }

        private void ButtonChange_Click(object sender, RoutedEventArgs e)
        {
           _mainWindow.ShowTip();
        }

        public void OnFragmentNavigation(FragmentNavigationEventArgs e)
        {
            
        }

        public void OnNavigatedFrom(NavigationEventArgs e)
        {
            
        }

        public void OnNavigatedTo(NavigationEventArgs e)
        {
            // The amounts are read again on each arrival, so returning from the tip screen shows
            // the updated tip and total.
            ObdatorStatus.RunCurrentScreenEnum = CurrentScreenEnum.ConfirmationScreen;

            TextBlockSubtotal.Text = "$ " + MainWindow.SubAmount;
            TextBlockTip.Text = "$ " + MainWindow.TipAmount;
            TextBlockAmount.Text = "$ "+ MainWindow.TotalAmount;
        }

        public void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
           
        }
    }
}
