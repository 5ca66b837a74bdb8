// Stand-in for ModernUI for WPF: FirstFloor.ModernUI.Windows.Controls.ModernWindow.
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace FirstFloor.ModernUI.Windows.Controls
{
    /// <summary>
    /// A window whose ContentSource navigates. When loaded it binds ContentSource two-way to the
    /// first ModernFrame in its content, so setting either one shows the page in that frame.
    /// </summary>
    public class ModernWindow : Window
    {
        public static readonly DependencyProperty ContentSourceProperty = DependencyProperty.Register("ContentSource", typeof(Uri), typeof(ModernWindow));

        public ModernWindow()
        {
            Loaded += (s, e) =>
            {
                var frame = FindFrame(this);
                if (frame == null || BindingOperations.GetBinding(frame, ModernFrame.SourceProperty) != null) return;
                if (ContentSource == null) ContentSource = frame.Source;
                frame.SetBinding(ModernFrame.SourceProperty, new Binding("ContentSource") { Source = this, Mode = BindingMode.TwoWay });
            };
        }

        public Uri ContentSource
        {
            get { return (Uri)GetValue(ContentSourceProperty); }
            set { SetValue(ContentSourceProperty, value); }
        }

        private static ModernFrame FindFrame(DependencyObject parent)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var frame = child as ModernFrame ?? FindFrame(child);
                if (frame != null) return frame;
            }
            return null;
        }
    }
}
