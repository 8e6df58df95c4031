/*
 * Holds the configurator's working mode and capacity limits as named values in a serializable
 * settings store. Each writable property reads through GetValue with a default and writes through
 * SetValue under its own key. Read-only properties derive fixed values or totals from the
 * per-sensor limits and ignore assignment. The factories either copy another configuration or set
 * a mode and then apply Init. The working-mode getter folds two modes and any read failure into
 * EasyMode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module.View;
using System.Runtime.Serialization;

namespace SmartFrame.Modules.View.TMEMConfigurator.TISF
{
    [Serializable()]
    public class TISFConfiguration : BaseSettingsSerializable
    {
        #region factory methods

        /// <summary>
        /// A null source yields a fresh instance that relies only on the property defaults.
        /// </summary>
        public static TISFConfiguration create(TISFConfiguration other)
        {
            TISFConfiguration tisfc = new TISFConfiguration();
            other?.CopyTo(tisfc);
            return tisfc;
        }

        public static TISFConfiguration create(WorkingMode mode)
        {
            TISFConfiguration tisfc = new TISFConfiguration();
            // The mode must be stored before Init, because Init reads it.
            tisfc.workingMode = mode;
            tisfc.Init();
            return tisfc;
        }

        public void Init()
        {
            // Only SuperEasyMode writes values: one sensor and at most one TMIB. Other modes keep
            // stored values or defaults.
            if (workingMode == WorkingMode.SuperEasyMode)
            {
                MaxSensorNumber = 1;
                MinSensorNumber = 1;
                MaxTMIBNumber = 1;
                MinTMIBNumber = 0;
            }
        }


        #endregion

        #region supported aspects

        /// <summary>
        /// Both trigger and statistics support return true for every mode.
        /// </summary>
        public bool supportTrigger => supportTriggerInMode(workingMode);

        public static bool supportTriggerInMode(WorkingMode mode)
        {
            return true;
        }

        public bool supportStatistics => supportStatisticsInMode(workingMode);

        public static bool supportStatisticsInMode(WorkingMode mode)
        {
            return true;
        }
        #endregion

        #region properties

        /// <summary>
        /// workingMode
        /// </summary>
        [System.ComponentModel.Browsable(true),
        System.ComponentModel.DisplayName("Working Mode"),
        System.ComponentModel.Description("Define working mode to be used with this desktop (e.g. EM vs. SEM)")]
        public WorkingMode workingMode
        {
            get
            {
                try
                {
                    // A missing "WorkingMode" value reads as EasyMode.
                    var mode = GetValue<WorkingMode>(WorkingMode.EasyMode, "WorkingMode");
                    switch (mode)
                    {
                        // ArterialManagement and Enforcement can be stored but always read back as
                        // EasyMode.
                        case WorkingMode.ArterialManagement: 
                        case WorkingMode.Enforcement:
                            return WorkingMode.EasyMode;
                    }
                    return mode;
                }
                catch { }
                return WorkingMode.EasyMode;
            }
            set
            {
                // The enum is stored as its integer value, so the numbers assigned in WorkingMode
                // must stay stable for saved settings.
                SetValue(Convert.ToInt32(value), "WorkingMode");
            }
        }

        [System.ComponentModel.Browsable(true)]
        public int MaxSensorNumber { get => GetValue<int>(8, "MaxSensorNumber"); set => SetValue(value, "MaxSensorNumber"); }
        [System.ComponentModel.Browsable(true)]
        public int MinSensorNumber { get => GetValue<int>(0, "MinSensorNumber"); set => SetValue(value, "MinSensorNumber"); }

        [System.ComponentModel.Browsable(true)]
        public int MaxTMIBNumber { get => GetValue<int>(4, "MaxTMIBNumber"); set => SetValue(value, "MaxTMIBNumber"); }
        [System.ComponentModel.Browsable(true)]
        public int MinTMIBNumber { get => GetValue<int>(0, "MinTMIBNumber"); set => SetValue(value, "MinTMIBNumber"); }

        [System.ComponentModel.Browsable(false)]
        public bool PossibleTMIB { get => GetValue<bool>(true, "PossibleTMIB"); set => SetValue(value, "PossibleTMIB"); }

        [System.ComponentModel.Browsable(true)]
        public int MaxLanesNumberPerSensor { get => GetValue<int>(8, "MaxLanesNumberPerSensor"); set => SetValue(value, "MaxLanesNumberPerSensor"); }
        /// <summary>
        /// Fixed at 1; the setter discards the value, and the property grid shows it read-only.
        /// </summary>
        [System.ComponentModel.Browsable(true),
        System.ComponentModel.ReadOnly(true)]
        public int MinLanesNumberPerSensor { get => 1; set { } }

        [System.ComponentModel.Browsable(true)]
        public int MaxSplinesNumberPerSensor { get => GetValue<int>(22, "MaxSplinesNumberPerSensor"); set => SetValue(value, "MaxSplinesNumberPerSensor"); }
        [System.ComponentModel.Browsable(true),
        System.ComponentModel.ReadOnly(true)]
        public int MinSplinesNumberPerSensor { get => 1; set { } }

        /// <summary>
        /// With the defaults this is max(22, 8) × 8 = 176.
        /// </summary>
        [System.ComponentModel.Browsable(true),
        System.ComponentModel.ReadOnly(true)]
        public int MaxLanesNumber { get => Math.Max(MaxSplinesNumberPerSensor, MaxLanesNumberPerSensor) * MaxSensorNumber; set { } }
        /// <summary>
        /// The defaults give min(1, 1) × 0 = 0; after Init in SuperEasyMode it is 1 × 1 = 1.
        /// </summary>
        [System.ComponentModel.Browsable(true),
        System.ComponentModel.ReadOnly(true)]
        public int MinLanesNumber { get => Math.Min(MinSplinesNumberPerSensor, MinLanesNumberPerSensor) * MinSensorNumber; set { } }

        /// <summary>
        /// Allows four measure lines per sensor, so the default of 8 sensors gives 32.
        /// </summary>
        [System.ComponentModel.Browsable(true),
        System.ComponentModel.ReadOnly(true)]
        public int MaxMLinesNumber { get => 4 * MaxSensorNumber; set { } }
        [System.ComponentModel.Browsable(true),
        System.ComponentModel.ReadOnly(true)]
        public int MinMLinesNumber { get => 0; set { } }

        /// <summary>
        /// SensorCompleteData.Create uses the literals 32 and 128 rather than reading these
        /// properties.
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        public int MaxNumberOfZonesPerSensor { get => GetValue<int>(32, "MaxNumberOfZonesPerSensor"); set => SetValue(value, "MaxNumberOfZonesPerSensor"); }
        [System.ComponentModel.Browsable(true),
        System.ComponentModel.ReadOnly(true)]
        public int MaxNumberOfZones { get => (MaxNumberOfZonesPerSensor * MaxSensorNumber); set { } }

        [System.ComponentModel.Browsable(true)]
        public int MaxNumberOfZoneNodesPerSensor { get => GetValue<int>(128, "MaxNumberOfZoneNodesPerSensor"); set => SetValue(value, "MaxNumberOfZoneNodesPerSensor"); }
        [System.ComponentModel.Browsable(true)]
        public int MaxNumberOfZoneNodesPerZone { get => GetValue<int>(8, "MaxNumberOfZoneNodesPerZone"); set => SetValue(value, "MaxNumberOfZoneNodesPerZone"); }

        [System.ComponentModel.Browsable(true)]
        public float MaxZoneSpineDivergence { get => GetValue<float>(0.25f, "MaxZoneSpineDivergence"); set => SetValue(value, "MaxZoneSpineDivergence"); }

        [System.ComponentModel.Browsable(true)]
        public int MaxPolygonNumberPerSensor { get => GetValue<int>(16, "MaxPolygonNumberPerSensor"); set => SetValue(value, "MaxPolygonNumberPerSensor"); }
        [System.ComponentModel.Browsable(true),
        System.ComponentModel.ReadOnly(true)]
        public int MinPolygonNumberPerSensor { get => 0; set { } }

        [System.ComponentModel.Browsable(true),
        System.ComponentModel.ReadOnly(true)]
        public int MaxPolygonNumber { get => MaxPolygonNumberPerSensor * MaxSensorNumber; set { } }
        [System.ComponentModel.Browsable(true),
        System.ComponentModel.ReadOnly(true)]
        public int MinPolygonNumber { get => MinPolygonNumberPerSensor * MinSensorNumber; set { } }
        #endregion

        #region ctors
        public TISFConfiguration()
        {
        }

        /// <summary>
        /// Deserialization constructor; stored values are restored by the base class.
        /// </summary>
        public TISFConfiguration(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
        #endregion

        /// <summary>
        /// Stored as integers by the workingMode setter, so each member's number identifies it in
        /// saved settings.
        /// </summary>
        public enum WorkingMode
        {
            EasyMode = 0,
            SuperEasyMode = 1,
            ArterialManagement = 2,
            Enforcement = 3,
            // Modes the other pages of this configurator name.
            Configuration = 4,
            Production = 5,
            Railway = 6,
            Road = 7,
            Cross = 8,
            Maintenance = 9,
            RS422 = 10,
        }


        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Adds nothing beyond the base serialization.
            base.GetObjectData(info, context);
        }

    }
}
