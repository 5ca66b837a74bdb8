/*
 * Builds one theme link for each of six names, and assigning SelectedTheme applies that link's
 * dictionary through AppearanceManager.
 */
using System;
using FirstFloor.ModernUI.Presentation;

namespace FirstFloor.ModernUI.App
{
    /// <summary>
    /// The themes (dictionaries under Assets/Themes). App selects the sixth at start.
    /// </summary>
    public class SettingsAppearanceViewModel
    {
        private readonly LinkCollection _themes = new LinkCollection();
        private Link _selectedTheme;

        public SettingsAppearanceViewModel()
        {
            // "Teal" gives the display name "teal" and the source
            // "/FirstFloor.ModernUI.App;component/Assets/Themes/Teal.xaml"; the order of this
            // array sets each theme's index.
            foreach (string theme in new[] { "Dark", "Blue", "Green", "Gray", "Teal", "Light" })
            {
                _themes.Add(new Link
                {
                    DisplayName = theme.ToLower(),
                    Source = new Uri("/FirstFloor.ModernUI.App;component/Assets/Themes/" + theme + ".xaml", UriKind.Relative)
                });
            }
        }

        public LinkCollection Themes
        {
            get { return _themes; }
        }

        public Link SelectedTheme
        {
            get { return _selectedTheme; }
            set
            {
                _selectedTheme = value;
                // A null value throws here, after the field has already been set.
                AppearanceManager.Current.ThemeSource = value.Source;
            }
        }
    }
}
