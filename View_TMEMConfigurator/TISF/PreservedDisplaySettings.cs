/*
 * Takes a snapshot of three display settings from a SensorDrawingSettings and writes them back
 * later: Create copies the usage type, the target drawing flag and the tail settings into a new
 * instance, and Restore assigns them onto a given SensorDrawingSettings.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;

using SmartFrame.Basic;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module.View;

namespace SmartFrame.Modules.View.TMEMConfigurator.TISF
{
    [Serializable()]
    public class PreservedDisplaySettings : BaseSettingsSerializable, ICompareSettings<PreservedDisplaySettings, bool>
    {
        [Browsable(false)]
        public int Usage
        {
            // Usage defaults to 30 when no value is stored.
            get { return GetValue<int>(30); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public bool DrawTargets
        {
            get { return GetValue(default(bool)); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public TailDrawingSettings Tail
        {
            // A TailDrawingSettings is created through the factory when no value is stored.
            get { return GetValue<TailDrawingSettings>(() => { return new TailDrawingSettings(); }); }
            set { SetValue(value); }
        }

        public void Restore(SensorDrawingSettings sds)
        {
            sds.UsageType = Usage;
            sds.DrawTargets = DrawTargets;
            sds.TailSettings = Tail;
        }

        static public PreservedDisplaySettings Create(SensorDrawingSettings sds)
        {
            PreservedDisplaySettings pds = new PreservedDisplaySettings();
            // Any exception while reading from sds, including one from a null sds, makes Create
            // return null, so callers must check the result.
            try
            {
                pds.Usage = sds.UsageType;
                pds.DrawTargets = sds.DrawTargets;
                pds.Tail = sds.TailSettings;
            }
            catch
            {
                pds = null;
            }
            return pds;
        }

        #region Constructors

        public PreservedDisplaySettings() : base() { }
        public PreservedDisplaySettings(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion Constructors

        #region Compare Interface

        public bool CompareSettings(PreservedDisplaySettings other)
        {
            // Tail takes no part in the comparison; only DrawTargets and Usage decide equality.
            return (DrawTargets == other.DrawTargets) && (Usage == other.Usage);
        }

        #endregion Compare Interface
    }
}
