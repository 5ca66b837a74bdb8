using FirstFloor.ModernUI.Windows.Controls;

namespace FirstFloor.ModernUI.App
{
    /// <summary>
    /// The dialog that hosts SelectDevice and FirmWareUpdate. Every member they use is
    /// ModernDialog's.
    /// </summary>
    public class ModernWindowDialog : ModernDialog
    {
    }
}
