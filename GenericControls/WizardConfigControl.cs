#nullable enable
using System.Windows.Controls;

namespace SmartFrame.WPF.Controls;

/// <summary> Base class for config controls of wizards. Config controls represent one configuration mode and are displayed as tabs. </summary>
public abstract class WizardConfigControl : TabItem, IWizardConfigMode
{
    /// <summary> Implement the mode name. </summary>
    public abstract string ConfigName { get; }

    /// <summary> Implement the tab page icon. </summary>
    public abstract object Image { get; }
}
#nullable restore
