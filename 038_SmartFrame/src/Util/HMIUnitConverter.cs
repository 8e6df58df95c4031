using System.ComponentModel;

namespace SmartFrame.Util
{
    /// <summary>
    /// Converters between values and the text the user reads and types.
    /// </summary>
    public static class HMIUnitConverter
    {
        /// <summary>
        /// Lengths and heights, in metres.
        /// </summary>
        public static readonly TypeConverter lengthHeightConverter = new DoubleConverter();
    }
}
