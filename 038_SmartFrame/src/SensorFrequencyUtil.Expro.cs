namespace SmartFrame
{
    public static partial class SensorFrequencyUtil
    {
        /// <summary>
        /// EXPRO codes of the sensor products by the names other versions use (ET21: NTC_4, ET22:
        /// NTC_4L, ET23.3: P1_C, ET24: NTC_5, NTC40H), by their product generation.
        /// </summary>
        public const Unit.EXPROCode ExproCode_NTC_4 = Unit.EXPROCode.UMRR_11;
        public const Unit.EXPROCode ExproCode_NTC_4L = Unit.EXPROCode.UMRR_12;
        public const Unit.EXPROCode ExproCode_P1_C = Unit.EXPROCode.UMRR_A1;
        public const Unit.EXPROCode ExproCode_NTC_5 = Unit.EXPROCode.UMRR_A4;
        public const Unit.EXPROCode ExproCode_NTC_40H = Unit.EXPROCode.UMRR_A7;
    }
}
