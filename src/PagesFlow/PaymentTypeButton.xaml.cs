/*
 * Payment-type button content showing a label and an image, both fixed at construction.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace FirstFloor.ModernUI.App.PagesFlow
{
    /// <summary>
    /// PaymentTypeButton.xaml 的交互逻辑
    /// </summary>
    public partial class PaymentTypeButton : UserControl
    {
        public PaymentTypeButton(string text, string imageUri)
        {
            InitializeComponent();

            TextBlockPaymentType.Text = text;
            // imageUri must be a relative path; an absolute URI string makes this constructor
            // throw.
            BitmapImage image = new BitmapImage(new Uri(imageUri, UriKind.Relative));
            ImagePaymentType.Source = image;
        }
    }
}
