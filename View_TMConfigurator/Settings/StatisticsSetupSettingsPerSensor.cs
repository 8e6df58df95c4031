/*
 * Per-sensor statistics setup: a report interval, a word of active feature flags and a 4 by 8
 * offset table, held in the base class's GetValue/SetValue store. The legacy keys are read only
 * when isOldPersistence is set.
 */
using System;
using System.Runtime.Serialization;
using SmartFrame.App.Settings;
using System.ComponentModel;

namespace SmartFrame.Modules.View.TMConfigurator.Settings
{
	[Serializable]
	public class StatisticsSetupSettingsPerSensor: BaseSettingsSerializable
	{
        [Browsable(false)]
        public float ReportInterval
        {
            get { return GetValue(10f); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public uint ActiveStatisticFeatures
        {
            get { return GetValue((uint)255); }
            set { SetValue(value); }
        }

		[Browsable(false)]
		public float[,] StatisticsOffsets {
			// The default is a zero-filled 4 by 8 array. Neither the legacy constructor nor
			// GetObjectData handles this table.
			get { return GetValue(() => new float[4,8]); }
            set { SetValue(value); }
        }

        public StatisticsSetupSettingsPerSensor()
        {
        }

        public StatisticsSetupSettingsPerSensor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Read failures are swallowed, and anything not yet read keeps its default.
            try
            {
                if (isOldPersistence)
                {
                    ReportInterval = info.GetSingle("ReportInterval");
                    ActiveStatisticFeatures = info.GetUInt32("ActiveStatisticFeatures");
                }
            }
            catch
            {
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            // Only the interval and the feature flags are written, under the keys the constructor
            // reads.
            info.AddValue("ReportInterval", ReportInterval);
            info.AddValue("ActiveStatisticFeatures", ActiveStatisticFeatures);
        }
	}
}
