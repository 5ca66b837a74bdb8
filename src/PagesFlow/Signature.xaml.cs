/*
 * Shows the signature-capture page of a payment flow. On arrival it resets the ink canvas and
 * disables Confirm until a stroke is collected. Unless the transaction is a refund, it also shows
 * the approved amount and the last four account digits. Confirm flattens all strokes into a point
 * string. A background thread then logs it and sends it with the transaction token through the
 * SOAP SignatureCapture call. That thread stores the points on the result sent to the POS and
 * switches back to the UI thread to show the partial-approval or pay-result screen.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using FirstFloor.ModernUI.App.Log;
using FirstFloor.ModernUI.App.Models;
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Controls;
using FirstFloor.ModernUI.Windows.Navigation;
using FirstFloor.ModernUI.App.TransactionsWebService;
using Obdator.Genius.Winform.HTTP;
namespace FirstFloor.ModernUI.App.PagesFlow
{
    /// <summary>
    /// Interaction logic for Signature.xaml
    /// </summary>
    public partial class Signature : UserControl, IContent
    {
        private System.Windows.Ink.DrawingAttributes drawingAttributes;

        private MainWindow _mainWindow =
            (MainWindow) Application.Current.MainWindow;

        public Signature()
        {
            InitializeComponent();
            drawingAttributes = new System.Windows.Ink.DrawingAttributes();

            // Associate the DrawingAttributes object with the InkCanvas.
            InkCanvasSignature.DefaultDrawingAttributes = drawingAttributes;
            // Setting Color after the assignment still takes effect, because the canvas holds this
            // same DrawingAttributes instance.
            drawingAttributes.Color = (Color) ColorConverter.ConvertFromString("#DF2F1E");
           
        }

        #region IContent Members
        /// <summary>
        /// Called when the fragment content has been navigated to.
        /// </summary>
        public void OnFragmentNavigation(FragmentNavigationEventArgs e)
        {
        }

        /// <summary>
        /// Called when the content has been navigated away from.
        /// </summary>
        public void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        /// <summary>
        /// Called when the content is navigated to.
        /// </summary>
        public void OnNavigatedTo(NavigationEventArgs e)
        {
	        Payment.ContinueScreenTimeout();
            if (!UserConfig.ProductionMode)
            {
                Log4netHelper.WriteLog($"continue screen timeout");
            }

			// Confirm stays off until InkCanvasSignature_OnStrokeCollected sees a stroke; the page
			// itself is re-enabled because Confirm disables it.
			ButtonConfirm.IsEnabled = false;
            this.IsEnabled = true;
            ObdatorStatus.RunCurrentScreenEnum = CurrentScreenEnum.WaitingForSignature;

            // Refunds hide both info text blocks, so no amount line is built.
            if (_mainWindow.curTransactionType == "REFUND")
            {
                TextBlockTipsInfo.Visibility = TextBlockInfo.Visibility = Visibility.Hidden;
            }
            else
            {
                TextBlockTipsInfo.Visibility = TextBlockInfo.Visibility = Visibility.Visible;
                // Only the last four characters of AccountNumber are shown, so a number ending in
                // 3333 shows "3333"; a null number leaves the previous text.
                if (_mainWindow.CurTransactionResultToPos.AccountNumber!=null)
                {
                    TextBlockInfo.Text =
                        $"Please sign here. US${_mainWindow.CurTransactionResultToPos.AmountApproved} ({_mainWindow.CurTransactionResultToPos.PaymentType} - {_mainWindow.CurTransactionResultToPos.AccountNumber.Substring(_mainWindow.CurTransactionResultToPos.AccountNumber.Length - 4, 4)}) ";
                }
            }
            BusyIndicator.IsBusy = false;

            InkCanvasSignature.Strokes.Clear();
        }

        /// <summary>
        /// Called when the content is being navigated away from.
        /// </summary>
        public void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }

        #endregion
        private void ButtonClear_Click(object sender, RoutedEventArgs e)
        {
            InkCanvasSignature.Strokes.Clear();
            // Clearing removes all strokes, so Confirm is off again until a new stroke arrives.
            ButtonConfirm.IsEnabled = false;
        }

        private void ButtonConfirm_Click(object sender, RoutedEventArgs e)
        {
            // Disabling the page blocks further input while the busy indicator runs; OnNavigatedTo
            // re-enables it on the next visit.
            this.IsEnabled = false;
            BusyIndicator.IsBusy = true;
	        BusyIndicator.Text = UserConfig.ProductionMode ? "Processing..." : "Uploading signature data";

            StringBuilder signaturePoints = new StringBuilder();
            // Each point becomes "x,y^" with its coordinates truncated to int, each stroke ends
            // with "0,65535^", and "~" closes the list. One stroke through (10.7, 20.2) and (11,
            // 21) gives "10,20^11,21^0,65535^~". With no strokes the string stays empty.
            if (InkCanvasSignature.Strokes.Count > 0)
            {
                foreach (System.Windows.Ink.Stroke stroke in InkCanvasSignature.Strokes)
                {
                    for (int j = 0; j < stroke.StylusPoints.Count; j++)
                    {
                        System.Windows.Input.StylusPoint point = stroke.StylusPoints[j];
                        // Points with a negative X or Y are left out.
                        if (point.X < 0 || point.Y < 0)
                        {
                            continue;
                        }
                        signaturePoints.AppendFormat("{0}", (int) point.X);
                        signaturePoints.AppendFormat(",");
                        signaturePoints.AppendFormat("{0}", (int) point.Y);
                        signaturePoints.AppendFormat("^");
                    }
                    signaturePoints.AppendFormat(string.Format("{0},{1}^", 0, 0xFFFF));

                }
                signaturePoints.Append("~");
                
            }
                AdditionalRequestParametersForSignCapt additionalRequestParameters =
                    new AdditionalRequestParametersForSignCapt();
                SignatureRequest signatureRequest = new SignatureRequest();
                signatureRequest.ImageData = signaturePoints.ToString();
                signatureRequest.TransactionToken = _mainWindow.CurTransactionResultToPos.Token;
                // The SOAP call and the POS reply run on a background thread, so the UI stays
                // responsive while the busy indicator shows.
                new System.Threading.Thread(() =>
                {
                    try
                    {
                        
                        ObdatorStatus.CurrenTransactionFlowState = TransactionFlowState.SignatureCaptureHttpRequest;
                        // The logged request shows SerialNumberSha1 and the point data, with the
                        // transport key written as ***; the real key is passed only to the call.
                        Log4netHelper.WriteLog(
                          "ObdatorWebService",
                          "SignatureCapture request:",
                          "SignatureCapture",
                          @"<SerialNumber>"+UserConfig.SerialNumberSha1+@"</SerialNumber>
      <TransportKey>***</TransportKey>
      <SignatureData>
        <TransactionToken>"+signatureRequest.TransactionToken+@"</TransactionToken>
        <ImageData>"+signatureRequest.ImageData+ @"</ImageData>
      </SignatureData>
      <AdditionalParameters />"
                      );

                        // The returned result is only logged here; passing typeof makes the logger
                        // serialize it as XML.
                        SignatureCaptureResult signatureCaptureResult = TransactionsService.MustangSoapClient.SignatureCapture(UserConfig.SerialNumberSha1,
                            _mainWindow.TransportKey, signatureRequest, additionalRequestParameters);

                        Log4netHelper.WriteLog
                        (
                            "ObdatorWebService",
                            "server response: ",
                            "SignatureCaptureResponse",
                            null,
                            typeof(SignatureCaptureResult),
                            signatureCaptureResult
                        );

                    }
                    catch (Exception exception)
                    {
                        // A failed upload is logged and the flow continues, so the POS still
                        // receives the result.
                        Log4netHelper.WriteLog("Exception","",exception);
                    }
                    
                    // The same point string goes to the POS on the transaction result, whatever
                    // the upload outcome.
                    _mainWindow.CurTransactionResultToPos.AdditionalParameters.SignatureData = signaturePoints.ToString();
                    _mainWindow.ResponseWriteJSONOrXMLToPos(_mainWindow.CurTransactionResultToPos,
                        _mainWindow.FlowResponse);



                    // Screen changes must run on the UI thread, so Invoke marshals back;
                    // PartialAmountApproved.IsPayResultPage picks the partial-approval screen over
                    // the pay result.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        if (PartialAmountApproved.IsPayResultPage)
                            _mainWindow.ShowPartialApproved();
                        else
                            _mainWindow.ShowPayResult();
                    }));

          
                })
                { IsBackground = true }.Start();
        }

        private void InkCanvasSignature_OnStrokeCollected(object sender, InkCanvasStrokeCollectedEventArgs e)
        {
            ButtonConfirm.IsEnabled = true;
        }
    }
}
