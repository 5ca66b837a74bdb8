/*
 * Captures a signature drawn on an ink canvas, turns its points into one text string and hands it
 * with the request ID to the main window for writing back to the POS. On arrival the page notes
 * whether it was opened from the SKU display, then marks the shared status as the signature
 * screen. Leaving the page, or confirming, puts that origin back into the shared status. Confirm
 * is enabled only after a stroke is collected and disabled again by Clear, so a signature normally
 * has at least one stroke.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Navigation;

namespace FirstFloor.ModernUI.App.PagesFlow
{
    /// <summary>
    /// Interaction logic for GetSignature.xaml
    /// </summary>
    public partial class GetSignature : IContent
    {
        /// <summary>
        /// Kept as a field and set as the canvas default, so the colour set in the constructor
        /// applies to every stroke drawn.
        /// </summary>
        private readonly DrawingAttributes drawingAttributes;

        private readonly MainWindow _mainWindow =
            (MainWindow) Application.Current.MainWindow;

        /// <summary>
        /// Non-null only when the page was entered from the SKU display; it sets the shared current
        /// screen back to that value.
        /// </summary>
        private Action _backSkuDisplay;

        public GetSignature()
        {
            InitializeComponent();

            drawingAttributes = new DrawingAttributes();
            InkCanvasSignature.DefaultDrawingAttributes = drawingAttributes;
            drawingAttributes.Color = (Color) ColorConverter.ConvertFromString("#DF2F1E");
        }

        public void OnFragmentNavigation(FragmentNavigationEventArgs e)
        {
        }

        public void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        public void OnNavigatedTo(NavigationEventArgs e)
        {
            // This must run before the screen is set to AgreementSignatureScreen below, or the
            // SKUDisplay origin is lost. The page is reused, so an earlier origin is forgotten first.
            _backSkuDisplay = null;
            if (ObdatorStatus.RunCurrentScreenEnum == CurrentScreenEnum.SKUDisplay)
            {
                _backSkuDisplay = () =>
                {
                    ObdatorStatus.RunCurrentScreenEnum = CurrentScreenEnum.SKUDisplay;
                };
            }

            ObdatorStatus.RunTransactionStatus = TransactionStatus.TransactionStatusGetSignature;
            ButtonConfirm.IsEnabled = false;
            IsEnabled = true;

            ObdatorStatus.RunCurrentScreenEnum = CurrentScreenEnum.AgreementSignatureScreen;

            InkCanvasSignature.Strokes.Clear();
        }

        public void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            // Restores the SKU display screen status when leaving, so the status does not stay on
            // the signature screen.
            _backSkuDisplay?.Invoke();
        }

        private void ButtonClear_Click(object sender, RoutedEventArgs e)
        {
            InkCanvasSignature.Strokes.Clear();
            ButtonConfirm.IsEnabled = false;
        }

        private void ButtonConfirm_Click(object sender, RoutedEventArgs e)
        {
            var stringPoints = new StringBuilder();
            // With no strokes, SignatureData is an empty string with no closing "~".
            if (InkCanvasSignature.Strokes.Count > 0)
            {
                foreach (var stroke in InkCanvasSignature.Strokes)
                {
                    for (var i = 0; i < stroke.StylusPoints.Count; i++)
                    {
                        var point = stroke.StylusPoints[i];
                        // Points with a negative X or Y are dropped; the rest are truncated to
                        // integers, so (12.7, 40.2) becomes "12,40^".
                        if (point.X >= 0 && point.Y >= 0)
                        {
                            stringPoints.AppendFormat("{0}", (int) point.X);
                            stringPoints.AppendFormat(",");
                            stringPoints.AppendFormat("{0}", (int) point.Y);
                            stringPoints.AppendFormat("^");
                        }
                    }

                    // After each stroke's points, the literal pair "0,65535^" is appended.
                    stringPoints.AppendFormat($@"{0},{65535}^");
                }

                // A single "~" closes the whole point list after the last stroke.
                stringPoints.Append($@"~");
            }

            var response = new Obdator.Genius.Winform.Models.GetSignatureResult();
            response.Status = "Success";
            // Throws if the stored request parameters have no "RequestID" entry.
            response.RequestID = _mainWindow.GetSignatureRequestParameter["RequestID"].Value;
            response.SignatureData = stringPoints.ToString();

            _mainWindow.ResponseWriteJSONOrXMLToPos(response,
                _mainWindow.GetSignatureResponse, _mainWindow.GetSignatureRequestParameter);
            // The origin decides where to go next: back to the main screen if it was the SKU
            // display, otherwise to the result screen.
            if (_backSkuDisplay != null)
            {
                _backSkuDisplay();
                
                _mainWindow.ShowLIDMain();
            }
            else
            {
                _mainWindow.ShowResult();
            }
        }

        private void InkCanvasSignature_OnStrokeCollected(object sender, InkCanvasStrokeCollectedEventArgs e)
        {
            // Drawing any stroke allows confirmation; ButtonClear_Click is what disables it again.
            ButtonConfirm.IsEnabled = true;
        }
    }
}
