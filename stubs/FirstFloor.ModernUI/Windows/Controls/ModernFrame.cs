// Stand-in for ModernUI for WPF: FirstFloor.ModernUI.Windows.Controls.ModernFrame.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using FirstFloor.ModernUI.Windows.Navigation;

namespace FirstFloor.ModernUI.Windows.Controls
{
    /// <summary>
    /// Shows the XAML page at Source. Each URI (query string included) gets one page instance,
    /// kept for later visits; the page is told through IContent when it is left and reached.
    /// </summary>
    public class ModernFrame : ContentControl
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(Uri), typeof(ModernFrame),
            new PropertyMetadata(null, (o, e) => ((ModernFrame)o).Navigate((Uri)e.NewValue)));

        private readonly Dictionary<string, object> _pages = new Dictionary<string, object>();

        public Uri Source
        {
            get { return (Uri)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        private void Navigate(Uri source)
        {
            var from = Content as IContent;
            if (from != null) from.OnNavigatingFrom(new NavigatingCancelEventArgs());

            object page = null;
            if (source != null && !_pages.TryGetValue(source.OriginalString, out page))
            {
                // The query string only tells instances apart; the page is loaded from the path.
                page = Application.LoadComponent(new Uri(source.OriginalString.Split('?', '#')[0], UriKind.Relative));
                _pages[source.OriginalString] = page;
            }
            Content = page;

            if (from != null) from.OnNavigatedFrom(new NavigationEventArgs());
            var to = page as IContent;
            if (to != null) to.OnNavigatedTo(new NavigationEventArgs());
        }
    }
}
