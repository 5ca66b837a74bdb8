// Stand-in for ModernUI for WPF: FirstFloor.ModernUI.Presentation.AppearanceManager and FontSize.
using System;
using System.Windows;
using System.Windows.Media;

namespace FirstFloor.ModernUI.Presentation
{
    public enum FontSize
    {
        Large,
        Small
    }

    /// <summary>
    /// Sets the application-wide look: the theme dictionary, the font size and the accent
    /// colour, as resources the styles in Assets/ read.
    /// </summary>
    public class AppearanceManager
    {
        private static readonly AppearanceManager current = new AppearanceManager();
        private ResourceDictionary _theme;
        private Uri _themeSource;
        private FontSize _fontSize;
        private Color _accentColor;

        public static AppearanceManager Current
        {
            get { return current; }
        }

        /// <summary>
        /// The theme dictionary; setting it replaces the one set before.
        /// </summary>
        public Uri ThemeSource
        {
            get { return _themeSource; }
            set
            {
                var dictionaries = Application.Current.Resources.MergedDictionaries;
                if (_theme != null) dictionaries.Remove(_theme);
                _theme = new ResourceDictionary { Source = value };
                dictionaries.Add(_theme);
                _themeSource = value;
            }
        }

        public FontSize FontSize
        {
            get { return _fontSize; }
            set
            {
                _fontSize = value;
                Application.Current.Resources["DefaultFontSize"] = value == FontSize.Large ? 13D : 11D;
            }
        }

        public Color AccentColor
        {
            get { return _accentColor; }
            set
            {
                _accentColor = value;
                Application.Current.Resources["AccentColor"] = value;
                Application.Current.Resources["Accent"] = new SolidColorBrush(value);
            }
        }
    }
}
