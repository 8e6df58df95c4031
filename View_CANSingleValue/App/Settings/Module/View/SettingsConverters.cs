using System.ComponentModel;

namespace SmartFrame.App.Settings.Module.View
{
    /// <summary>
    /// Shows the signal choice of a single value window as expandable entry in the property grid.
    /// </summary>
    public class InterpretedCANDataChoiceSettingsConverter : ExpandableObjectConverter
    {
    }

    /// <summary>
    /// Shows the mini CAN specification of a single value window as expandable entry in the
    /// property grid.
    /// </summary>
    public class MiniCANSpecSettingsConverter : ExpandableObjectConverter
    {
    }
}
