// Stand-in for ModernUI for WPF: FirstFloor.ModernUI.Presentation.Link and LinkCollection, the
// named URIs a theme list is made of.
using System;
using System.Collections.ObjectModel;

namespace FirstFloor.ModernUI.Presentation
{
    public class Link
    {
        public string DisplayName { get; set; }

        public Uri Source { get; set; }
    }

    public class LinkCollection : ObservableCollection<Link>
    {
    }
}
