/*
 * Reports primary-screen, working-area and task bar sizes in WPF device-independent units,
 * converting pixel values with the main window's device-to-WPF scale. Each property recomputes on
 * every read. The ratio properties need the main window to be attached to a presentation source.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Forms;

namespace FirstFloor.ModernUI.App.Tools.Control
{
  public class PointSize
  {

    public static double WidthRatio
    {
      get
      {
        // M11 is the horizontal device-to-WPF scale. At 150% scaling it is about 0.667, so 1920
        // pixels become 1280 units.
        return PresentationSource.FromVisual(System.Windows.Application.Current.MainWindow).CompositionTarget.TransformFromDevice.M11;
      }
    }

    public static double HeightRatio
    {
      get
      {
        return PresentationSource.FromVisual(System.Windows.Application.Current.MainWindow).CompositionTarget.TransformFromDevice.M22;
      }
    }

    private static Size CalculateScreenSize()
    {
      // SystemParameters already gives WPF units, so no ratio applies.
      double width = SystemParameters.PrimaryScreenWidth;
      double height = SystemParameters.PrimaryScreenHeight;
      return new Size(width, height);
    }

    private static Size CalculateOutTaskBarSize()
    {
      // WorkingArea is in pixels and excludes the task bar, so both sides are scaled by the
      // ratios.
      double width = SystemInformation.WorkingArea.Width * WidthRatio;
      double height = SystemInformation.WorkingArea.Height * HeightRatio;
      return new Size(width, height);
    }

    public static Size OutTaskBarSize
    {
      get
      {
        return CalculateOutTaskBarSize();
      }
    }

    public static Size ScreenSize
    {
      get
      {
        return CalculateScreenSize();
      }
    }

    public static Size TaskBarSize
    {
      get
      {
        // The width term reduces to the working-area width. The height is the screen height minus
        // the working-area height, e.g. 1080 - 1040 = 40.
        return new Size(ScreenSize.Width - (ScreenSize.Width - OutTaskBarSize.Width), ScreenSize.Height - OutTaskBarSize.Height);
      }
    }
  }
}
