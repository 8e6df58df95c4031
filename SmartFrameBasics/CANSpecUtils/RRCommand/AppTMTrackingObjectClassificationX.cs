namespace SmartFrame.Basic.CANSpecUtils.RRCommand
{
    /// <summary>
    /// Constants defined in the xml description of
    /// PSection 2036 AppTMTrackingObjectClassificationX
    /// </summary>
    public static class AppTMTrackingObjectClassificationX
    {
        /// <summary>
        /// Section id 2036 for object classification settings; the indices below count from zero
        /// within this section only.
        /// </summary>
        public const int Section = 2036;      // 2036 main type or section id

        /// <summary>Configuration data (Bias class0)</summary>
        public const int BiasClass_0 = 0;    // 0

        /// <summary>Configuration data (Bias class1)</summary>
        public const int BiasClass_1 = 1;    // 1

        /// <summary>Configuration data (Bias class2)</summary>
        public const int BiasClass_2 = 2;    // 2

        /// <summary>Configuration data (Bias class3)</summary>
        public const int BiasClass_3 = 3;    // 3

        /// <summary>Configuration data (Bias class4)</summary>
        public const int BiasClass_4 = 4;    // 4

        /// <summary>Configuration data (Bias class5)</summary>
        public const int BiasClass_5 = 5;    // 5

        /// <summary>Configuration data (Bias class6)</summary>
        public const int BiasClass_6 = 6;    // 6

        /// <summary>Configuration data (Bias class7)</summary>
        public const int BiasClass_7 = 7;    // 7

        /// <summary>Configuration data (Bias class8)</summary>
        public const int BiasClass_8 = 8;    // 8

        /// <summary>Configuration data (Bias class9)</summary>
        public const int BiasClass_9 = 9;    // 9

        /// <summary>Configuration data (Switch to enable bicycle lane restricted class filtering)</summary>
        public const int ClassRestrictionBicycleLane = 10;    // 10

        /// <summary>Configuration data (Bitmap for enabling of length based classification rule. (LSB = Bus, MSB = Bicycle))</summary>
        public const int ClassBasedOnLength = 11;    // 11

        /// <summary>Configuration data (Low pass filter constant for length based classification)</summary>
        public const int ClassLowpassFilterConstant = 12;    // 12

        /// <summary>Configuration data (Enable/disable output delivery smoothing)</summary>
        public const int OutvoteDelivery = 13;    // 13

        /// <summary>Configuration data (Limit for pedestrian speed calculated by CBoL)</summary>
        public const int MaxPedestrianSpeedCbol = 14;    // 14

        /// <summary>Configuration data (Limit for bicycle speed calculated by CBoL)</summary>
        public const int MaxBicylceSpeedCbol = 15;    // 15
    }
}
