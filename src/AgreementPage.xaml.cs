/*
 * Records the user's answer to the agreement: the page makes its own AgreementPageViewModel its
 * data context, and each button sets that view model's AgreementResult to Accept or Decline.
 */
using System.Windows;
using System.Windows.Controls;
using FirstFloor.ModernUI.App.ViewModels;

namespace FirstFloor.ModernUI.App
{
    /// <summary>
    /// The agreement that the POS sends with GetAgreement, with its accept and decline buttons.
    /// </summary>
    public partial class AgreementPage : UserControl
    {
        public AgreementPage()
        {
            InitializeComponent();
            // The click handlers cast DataContext back to this type, so any other data context
            // makes them throw.
            DataContext = new AgreementPageViewModel();
        }

        private void ButtonAccept_Click(object sender, RoutedEventArgs e)
        {
            ((AgreementPageViewModel)DataContext).AgreementResult = AgreementPageViewModel.AgreementPageResult.Accept;
        }

        private void ButtonDecline_Click(object sender, RoutedEventArgs e)
        {
            ((AgreementPageViewModel)DataContext).AgreementResult = AgreementPageViewModel.AgreementPageResult.Decline;
        }
    }
}
