// Stand-in for ModernUI for WPF: the event arguments of FirstFloor.ModernUI.Windows.IContent.
// No caller reads a member of them, so they carry nothing.
using System;

namespace FirstFloor.ModernUI.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
    }

    public class NavigatingCancelEventArgs : EventArgs
    {
    }

    public class FragmentNavigationEventArgs : EventArgs
    {
    }
}
