using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Media;

namespace FirstFloor.ModernUI.App.KeyBoard
{
    /// <summary>
    /// Shows and hides the Windows touch keyboard (TabTip) and, while its listener runs, reports
    /// each time the keyboard appears or goes.
    /// </summary>
    public static class SystemKeyBoardManager
    {
        [DllImport("user32.dll")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);
        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, uint msg, int wParam, int lParam);

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left, Top, Right, Bottom;
        }

        private const string KeyBoardClassName = "IPTip_Main_Window";
        private const int GWL_STYLE = -16;
        private const int WS_VISIBLE = 0x10000000;
        private const int WS_DISABLED = 0x08000000;
        private const uint WM_SYSCOMMAND = 0x0112;
        private const int SC_CLOSE = 0xF060;

        private static readonly string TabTipPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), @"microsoft shared\ink\TabTip.exe");

        private static Thread _listenerThread;
        private static int _keyBoardPixelHeight;

        /// <summary>
        /// Raised from the listener thread with true when the keyboard appears and false when it
        /// goes.
        /// </summary>
        public static event Action<bool> IsShowSystemKeyBoardEvent;

        /// <summary>
        /// True stops the listener. ShowSystemKeyBoard starts it again.
        /// </summary>
        public static bool IsStopListenerKeyBoard { get; set; } = true;

        /// <summary>
        /// The keyboard's height, which is how far a page moves up so that a covered element
        /// shows above it. Set by GetElementToScreenBottomHeight and kept until its next call,
        /// so the move down undoes the move up.
        /// </summary>
        public static double ElementOffsetHeight { get; private set; }

        /// <summary>
        /// The space below the element, set by GetElementToScreenBottomHeight. The keyboard
        /// covers the element when ElementOffsetHeight - OffsetHeight > 0.
        /// </summary>
        public static double OffsetHeight { get; private set; }

        public static void ShowSystemKeyBoard(object sender)
        {
            (sender as UIElement)?.Focus();
            if (File.Exists(TabTipPath))
            {
                Process.Start(TabTipPath);
            }
            IsStopListenerKeyBoard = false;
            if (_listenerThread == null || !_listenerThread.IsAlive)
            {
                _listenerThread = new Thread(ListenKeyBoard) { IsBackground = true };
                _listenerThread.Start();
            }
        }

        public static void HideSystemKeyBoard()
        {
            IntPtr handle = FindWindow(KeyBoardClassName, null);
            if (handle != IntPtr.Zero)
            {
                PostMessage(handle, WM_SYSCOMMAND, SC_CLOSE, 0);
            }
        }

        /// <summary>
        /// Measures, on the UI thread, the space between the bottom of element and the bottom of
        /// container (OffsetHeight) and the keyboard's height in the same units
        /// (ElementOffsetHeight).
        /// </summary>
        public static void GetElementToScreenBottomHeight(FrameworkElement element, FrameworkElement container)
        {
            Point elementBottom = element.TranslatePoint(new Point(0, element.ActualHeight), container);
            OffsetHeight = container.ActualHeight - elementBottom.Y;
            Matrix fromDevice = PresentationSource.FromVisual(container).CompositionTarget.TransformFromDevice;
            ElementOffsetHeight = _keyBoardPixelHeight * fromDevice.M22;
        }

        private static void ListenKeyBoard()
        {
            bool isShow = false;
            while (!IsStopListenerKeyBoard)
            {
                bool isVisible = IsKeyBoardVisible();
                if (isVisible != isShow)
                {
                    isShow = isVisible;
                    IsShowSystemKeyBoardEvent?.Invoke(isShow);
                }
                Thread.Sleep(200);
            }
        }

        private static bool IsKeyBoardVisible()
        {
            IntPtr handle = FindWindow(KeyBoardClassName, null);
            if (handle == IntPtr.Zero)
            {
                return false;
            }
            int style = GetWindowLong(handle, GWL_STYLE);
            if ((style & WS_VISIBLE) == 0 || (style & WS_DISABLED) != 0)
            {
                return false;
            }
            RECT rect;
            GetWindowRect(handle, out rect);
            _keyBoardPixelHeight = rect.Bottom - rect.Top;
            return true;
        }
    }
}
