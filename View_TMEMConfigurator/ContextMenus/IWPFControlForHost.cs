/*
 * Callbacks a hosted WPF control receives when WPFHostControl attaches or detaches it.
 */
using System.Windows.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator.ContextMenus
{
    public interface IWPFControlForHost
    {
        void OnAttached(WPFHostControl wrapper);
        void OnDetached(WPFHostControl wrapper);
    }
}
