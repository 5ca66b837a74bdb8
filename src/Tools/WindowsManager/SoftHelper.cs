using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace FirstFloor.ModernUI.App.Tools.WindowsManager
{
    public static class SoftHelper
    {
        [DllImport("User32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);
        [DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("User32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);
        private const int SW_RESTORE = 9;

        /// <summary>
        /// Brings this program's main window to the front, restoring it first when it is
        /// minimised. A POS request calls it so that the terminal screen shows.
        /// </summary>
        public static void HandleRunningInstance()
        {
            IntPtr handle = Process.GetCurrentProcess().MainWindowHandle;
            if (IsIconic(handle))
            {
                ShowWindowAsync(handle, SW_RESTORE);
            }
            SetForegroundWindow(handle);
        }
    }
}
