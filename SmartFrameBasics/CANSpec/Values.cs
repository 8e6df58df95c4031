/*
 * Shared constants: zero query and off values, 1 for on, a fixed spline-point float, and a helper.
 */
using SmartFrame.Basic.CANSpecUtils;

namespace SmartFrame.Basic.CANSpec
{
    public static class Values
    {
        public const int i32NotApp = 0;
        public const int i32Query = 0;
        public const float fQuery = 0f;
        public const uint u32Query = 0;
        public const double f64Query = 0;
        public const int i32Off = 0, i32On = 1;

        public const float fInvalidSplinePoint = 2047.0f;
        /// <summary>
        /// Returns 128 + 8192 = 8320 for true and 128 + 4096 = 4224 for false.
        /// </summary>
        public static int WPSValue(bool isTrackingGen2)
        {
            return 128 + (isTrackingGen2 ? 8192 : 4096);
        }
    }
}
