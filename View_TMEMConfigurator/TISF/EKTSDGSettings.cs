/*
 * Serializable settings that hold an active flag, an approach flag and a speed filter stored in
 * meters per second, all read and written through the base class's GetValue/SetValue store.
 * HMISpeedFilter shows the filter in km/h or mph, chosen by HMIUnitConverter.isMetricSystem and
 * snapped to multiples of 5. CompareSettings checks the three stored values.
 */
using System;

using System.Runtime.Serialization;

using System.ComponentModel;
using SmartFrame.Basic;
using SmartFrame.Util;
using SmartFrame.App.Settings;

namespace SmartFrame.Modules.View.TMEMConfigurator.TISF
{
    [Serializable()]
    public class EKTSDGSettings : BaseSettingsSerializable, ICompareSettings<EKTSDGSettings, bool>
    {
        public const int SpeedGranularity = 5;
        /// <summary>
        /// Half the granularity, 2.5, is added before flooring so that the getter rounds to the
        /// nearest multiple.
        /// </summary>
        public const double SpeedGranularityRound = (double)SpeedGranularity / 2;

        [Browsable(false)]
        new public bool IsActive
        {
            get { return GetValue(default(bool)); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public UInt16 SpeedFilter
        {
            get { return GetValue(default(UInt16)); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        // Generic adaption through rounding to a round value depending on Km/h and mph
        public UInt16 HMISpeedFilter
        {
            get
            {
                double hmiSpeed = HMIUnitConverter.convertSpeedValue(SpeedFilter, HMIUnitConverter.SpeedUnits.MeterSecond, Unit);
                // Snaps to the nearest multiple of 5: a converted 43.2 gives floor(45.7)=45, then
                // 45/5=9 and 9*5=45, while 42.4 gives 44, then 8, then 40.
                hmiSpeed = SpeedGranularity * (Convert.ToUInt32(Math.Floor(hmiSpeed + SpeedGranularityRound)) / SpeedGranularity);
                return Convert.ToUInt16(hmiSpeed);
            }
            set
            {
                // The setter truncates instead, so 47 becomes 45 before it is converted back to
                // meters per second; Convert.ToUInt16 then rounds that result to the nearest whole
                // number.
                UInt16 hmiSpeed = (UInt16)(SpeedGranularity * (value / SpeedGranularity));
                SpeedFilter = Convert.ToUInt16(HMIUnitConverter.convertSpeedValue(hmiSpeed, Unit, HMIUnitConverter.SpeedUnits.MeterSecond));
            }
        }

        private HMIUnitConverter.SpeedUnits Unit => HMIUnitConverter.isMetricSystem ? HMIUnitConverter.SpeedUnits.KiloMeterHour : HMIUnitConverter.SpeedUnits.MilesPerHour;

        [Browsable(false)]
        public bool IsApproaching
        {
            // Defaults to true when no value is stored.
            get { return GetValue<bool>(true); }
            set { SetValue(value); }
        }

        #region Constructors

        public EKTSDGSettings() : base() { }

        public EKTSDGSettings(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion Constructors

        #region Compare Interface

        public bool CompareSettings(EKTSDGSettings other)
        {
            return (IsActive == other.IsActive) && (SpeedFilter == other.SpeedFilter) && (IsApproaching == other.IsApproaching);
        }

        #endregion Compare Interface
    }
}
