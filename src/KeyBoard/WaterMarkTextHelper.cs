using System.Windows;
using System.Windows.Controls;

namespace Watermark_Demo
{
    /// <summary>
    /// The watermark text of a TextBox. The box's template shows it while the box is empty
    /// (MathKeyBoard's input shows it in TextBlockInputPlaceholder).
    /// </summary>
    public static class WaterMarkTextHelper
    {
        public static readonly DependencyProperty WatermarkTextProperty = DependencyProperty.RegisterAttached(
            "WatermarkText", typeof(string), typeof(WaterMarkTextHelper), new PropertyMetadata(string.Empty));

        public static string GetWatermarkText(TextBox textBox)
        {
            return (string)textBox.GetValue(WatermarkTextProperty);
        }

        public static void SetWatermarkText(TextBox textBox, string value)
        {
            textBox.SetValue(WatermarkTextProperty, value);
        }
    }
}
