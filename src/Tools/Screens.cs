using System.Windows.Forms;

namespace FirstFloor.ModernUI.App.Tools
{
    public static class Screens
    {
        /// <summary>
        /// Every display, with WorkingArea, Bounds and DeviceName (in device pixels).
        /// </summary>
        public static Screen[] GetAllScreens()
        {
            return Screen.AllScreens;
        }
    }
}
