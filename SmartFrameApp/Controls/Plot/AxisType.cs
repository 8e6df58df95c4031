/*
 * Enum values pick linear or logarithmic axis scaling; Linear (0) is the default value.
 */
namespace SmartFrame.App.Controls.Plot
{
    public enum AxisType
    {
        Linear = 0,
        Log = 1,
    }
}
