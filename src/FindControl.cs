using System.Windows;
using System.Windows.Media;

// In the root namespace, so that the pages find the extension method without a using.
namespace FirstFloor.ModernUI.App
{
    public static class FindControl
    {
        /// <summary>
        /// Depth-first search of the visual tree below parent for the first T whose Name is name
        /// (an empty name matches the first T). Returns null when there is none, for example
        /// before the template is applied.
        /// </summary>
        public static T GetChildObject<T>(this DependencyObject parent, string name)
        where T : FrameworkElement
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject childItem = VisualTreeHelper.GetChild(parent, i);
                if (childItem is T && (((T)childItem).Name == name || string.IsNullOrEmpty(name)))
                {
                    return (T)childItem;
                }
                T tmp = GetChildObject<T>(childItem, name);
                if (tmp != null)
                {
                    return tmp;
                }
            }
            return null;
        }
    }
}
