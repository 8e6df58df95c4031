using System;
using System.ComponentModel;

namespace SmartFrame.App.Settings.Module.View
{
    /// <summary>
    /// Show the target view's settings groups as expandable entries in the property grid.
    /// </summary>
    public class AlertLaneSettingsConverter : ExpandableObjectConverter
    {
    }

    public class SNRBeamSettingsConverter : ExpandableObjectConverter
    {
    }

    public class AutomotiveSettingsConverter : ExpandableObjectConverter
    {
    }

    public class BackGroundImageSettingsConverter : ExpandableObjectConverter
    {
    }

    public class HostVehicleSettingsConverter : ExpandableObjectConverter
    {
    }

    public class NumberDrawingSettingsConverter : ExpandableObjectConverter
    {
    }

    public class RangeLinesSettingsConverter : ExpandableObjectConverter
    {
    }

    public class TailDrawingSettingsConverter : ExpandableObjectConverter
    {
    }

    public class TrackingDataDrawingSettingsConverter : ExpandableObjectConverter
    {
    }

    public class ValueLegendSettingsConverter : ExpandableObjectConverter
    {
    }

    /// <summary>
    /// Converts values of the obsolete SensorBeamTypes enum still stored in settings.
    /// </summary>
    public class SensorBeamTypesMigrationConverter : EnumConverter
    {
        public SensorBeamTypesMigrationConverter(Type type) : base(type)
        {
        }
    }
}
