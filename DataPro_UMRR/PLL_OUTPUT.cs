using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    /// <summary>
    /// PLL measurement result (PLLData area), published in mode 6. Nothing reads a field of it
    /// by name; it is passed to the library and on to the views as a whole.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PLL_OUTPUT
    {
    }
}
