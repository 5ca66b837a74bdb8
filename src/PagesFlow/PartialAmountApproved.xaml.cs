/*
 * Shows the sale amount, the partially approved amount and the balance due after a partial card
 * approval. When no signature is needed, it sends the transaction result to the POS client
 * immediately and returns home after five seconds. Otherwise it waits for the confirm button,
 * which opens the signature screen.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Navigation;
namespace FirstFloor.ModernUI.App.PagesFlow
{
    public partial class PartialAmountApproved : UserControl, IContent
    {
        /// <summary>
        /// Static flag, set each time this page is shown and readable from other pages.
        /// </summary>
        public static bool IsPayResultPage = false;
        private DispatcherTimer autoClosePageDispatcherTimer;

        MainWindow _mainWindow = (MainWindow)Application.Current.MainWindow;

        public PartialAmountApproved()
        {
            InitializeComponent();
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
            // A new timer is built on every navigation; it fires once, because its first tick
            // stops it after going home.
            autoClosePageDispatcherTimer = new DispatcherTimer();
            autoClosePageDispatcherTimer.Tick += (timerSender, timerArgs) =>
            {
                _mainWindow.ShowHome();
                autoClosePageDispatcherTimer.Stop();
            };
            autoClosePageDispatcherTimer.Interval = TimeSpan.FromSeconds(5);  

            IsPayResultPage = true;

            ButtonConfirm.Visibility = Visibility.Visible;
            TextBlockResult.Visibility = Visibility.Hidden;

            // The signature-free path sends the result right away, so the POS client is answered
            // without waiting for the timer.
            if (_mainWindow.isPartialAmountApprovedNeedSignature == false)
            {
                ButtonConfirm.Visibility = Visibility.Collapsed;
                TextBlockResult.Visibility = Visibility.Visible;
                autoClosePageDispatcherTimer.Start();
                _mainWindow.ResponseWriteJSONOrXMLToPos(_mainWindow.CurTransactionResultToPos, _mainWindow.FlowResponse, null);
            }

            ParagraphSaleAmount.Inlines.Clear();
            ParagraphAmountDue.Inlines.Clear();
            ParagraphAmountDue.Inlines.Clear();
            SetParagraphText(ParagraphSaleAmount, "$ " + MainWindow.TotalAmount.ToString());
            // AmountApproved is converted to decimal for display and for the balance: a 50.00 sale
            // with "30" approved shows "$ 30.00" approved and "$ 20.00" due.
            SetParagraphText(ParagraphApprovedAmount, "$ " + Convert.ToDecimal(_mainWindow.CurTransactionResultToPos.AmountApproved).ToString("#0.00"));
            SetParagraphText(ParagraphAmountDue, "$ " + (MainWindow.TotalAmount - Convert.ToDecimal(_mainWindow.CurTransactionResultToPos.AmountApproved)).ToString("#0.00"));
        }

        public void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }

        public void SetParagraphText(Paragraph paragraph, string text)
        {
            paragraph.Inlines.Clear();
            paragraph.Inlines.Add(new Run(text));
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Clearing the flag first means a later return to this page takes the auto-close path
        /// instead of asking for confirmation again.
        /// </summary>
        private void ButtonConfirm_OnClick(object sender, RoutedEventArgs e)
        {
            _mainWindow.isPartialAmountApprovedNeedSignature = false;
            Dispatcher.Invoke(() => _mainWindow.ShowSignature());
        }
    }
}
