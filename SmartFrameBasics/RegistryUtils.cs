using System.Globalization;

namespace SmartFrame.Basic
{
    public static class RegistryUtils
    {
        /// <summary>
        /// Culture for texts that must read the same on every machine locale ('.' decimal separator).
        /// </summary>
        public static readonly CultureInfo CULTURE_EN_US = CultureInfo.GetCultureInfo("en-US");
    }
}
