using SmartFrame.Basic;
using System.Linq;
using System.ComponentModel;

namespace SmartFrame
{
    /// <summary>
    /// The DataBaseMark Selection, as parsed from smartframe.exe.config
    /// Unknown = -1,
    /// LowPower = 0,
    /// HighPower = 1,
    /// </summary>
    [TypeConverter(typeof(SmartFrame.Basic.ResourceEnumConverter))]
    public enum DBMSelection
    {
        /// <summary>
        /// Unknown is -1 so that 0 and 1 keep matching the LowPower and HighPower values read from
        /// configuration.
        /// </summary>
        Unknown = -1,
        LowPower = 0,
        HighPower = 1
    }
}
