/*
 * Keeps a serializable record of the last connected device, holding MainWindow's connect type and
 * port info, and a static UI class of shared brushes, a portrait flag and the main window cast
 * from Application.Current.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace FirstFloor.ModernUI.App.Manager
{
    /// <summary>
    /// Binary runtime serialization of this class also needs the two MainWindow types it holds to
    /// be serializable.
    /// </summary>
    [Serializable]
    public class LastConnectedDevice
    {
        public MainWindow.ConnectType ConnectType { get; set; }
        public MainWindow.PortInfo PortInfo { get; set; }
    }
    /// <summary>
    /// UI信息
    /// </summary>
    public class UI
    {
        /// <summary>
        /// 是否竖向
        /// </summary>
        public static bool IsPortrait = false;
        /// <summary>
        /// 主背景颜色
        /// </summary>
        public static SolidColorBrush MainBackground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EEEEEE"));
        /// <summary>
        /// 白色
        /// </summary>
        public static SolidColorBrush WhiteBackground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ffffff"));
        /// <summary>
        /// 透明背景色
        /// </summary>
        public static SolidColorBrush TransparentBackground = new SolidColorBrush(Colors.Transparent);
        /// <summary>
        /// 不可用灰色
        /// </summary>
        public static SolidColorBrush DisableBackground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#d1d1d1"));
        /// <summary>
        /// 主窗口
        /// </summary>
        public static MainWindow MainWindow = (MainWindow)Application.Current.MainWindow;
    }
}
