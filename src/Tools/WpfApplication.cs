using System.Windows.Threading;

namespace FirstFloor.ModernUI.App.Tools
{
    public static class WpfApplication
    {
        /// <summary>
        /// Runs the dispatcher until the work queued so far, rendering included, is done, so that
        /// a busy text set just before a long call on the UI thread paints.
        /// </summary>
        public static void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                new DispatcherOperationCallback(f =>
                {
                    ((DispatcherFrame)f).Continue = false;
                    return null;
                }), frame);
            Dispatcher.PushFrame(frame);
        }
    }
}
