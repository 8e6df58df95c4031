/*
 * Chooses whether matching messages are shown only or suppressed. ShowOnly is the default.
 */
using SmartFrame.Basic;

namespace SmartFrame.App.Settings.Module.DataPro
{
    [System.ComponentModel.TypeConverter(typeof(ResourceEnumConverter))]
    public enum FilterModes
    {
        ShowOnly, DoNotShow
    }
}
