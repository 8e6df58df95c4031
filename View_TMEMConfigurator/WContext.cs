/*
 * Holds the wizard's shared state: a merged change result per sensor key, the coverage issue list,
 * the target file path and a serialized backup of the original settings. Every sensor starts with
 * an empty change result. CommitChange routes a change to the sensors an edited object relates to
 * and raises an undo/redo event on the owning wizard. CheckChanges compares the backup in
 * orgSettings with the current settings, and IWContext adds per-key coverage lists and two flags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SmartFrame.App;
using SmartFrame.App.Manager;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic;
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.WPF.Controls;
using LaneSettings = SmartFrame.Modules.View.TMEMConfigurator.TISF.LaneSettings;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    public class WContext
    {
        public View_TMEMConfigurator Master;
        public enum WorkModes { New, Select, Meas };
        /// <summary>
        /// Keyed by sensor key; each value accumulates every change committed for that sensor.
        /// </summary>
        public Dictionary<int, CompareTISFResult> Changes = new Dictionary<int, CompareTISFResult>();
        public ObservableList<MountingIssuesItemSource> CoverageIssues = new ObservableList<MountingIssuesItemSource>();
        private string _fileName;
        /// <summary>
        /// Serialized snapshot of the original settings; each read of orgSettings deserializes a
        /// new settings object from it.
        /// </summary>
        private MemoryStream _backup;

        public WContext(View_TMEMConfigurator Master, WorkModes defMode, string fileName)
        {
            this.Master = Master;
            SaveToFile = fileName;
            WorkMode = defMode;
            // Unsubscribed again in OnOwnerClose.
            ErrorManager.Instance.HandledError += OnHandledError;
            foreach (SensorSettings s in Master.settings.TISF.Sensors.Values)
                CommitChange(s, null);
        }

        /// <summary>
        /// Clears Topmost on the owner through its dispatcher, queued asynchronously onto the
        /// owner's UI thread; any exception while queueing is swallowed.
        /// </summary>
        private void OnHandledError(object sender, EventArgs e)
        {
            try {
                Owner?.Dispatcher.BeginInvoke( (Action<Wizard>)((Wizard o) =>
                {
                    if (o != null)
                        o.Topmost = false;
                }), Owner);
            } catch {}
        }

        /// <summary>
        /// Requires Owner to be set, since it is dereferenced without a null check.
        /// </summary>
        internal virtual void OnOwnerClose()
        {
            Owner.ConfigurationChanged -= ConfigurationChangedHandler;
            Owner.CheckChanges -= CheckChanges;
            ErrorManager.Instance.HandledError -= OnHandledError;
        }

        /// <summary>
        /// forSensor is the sensor's own result or a new empty one; forOther merges the results of
        /// every other sensor. E.g. with sensors 1, 2, 3 and Key 2, forOther is the merge of the
        /// results for 1 and 3.
        /// </summary>
        public void GetChanges(int Key, out CompareTISFResult forSensor, out CompareTISFResult forOther)
        {
            forSensor = Changes.ContainsKey(Key) ? Changes[Key] : new CompareTISFResult();
            forOther = new CompareTISFResult();
            foreach (SensorSettings s in Master.settings.TISF.Sensors.Values)
                if (s.Key != Key && Changes.ContainsKey(s.Key))
                    forOther.Merge(Changes[s.Key]);
        }

        public void CommitChange(SensorSettings s, CompareTISFResult change)
        {
            // A null change replaces any accumulated result with a new empty one, as the
            // constructor does for each sensor; otherwise a missing entry is created before
            // merging.
            if (change == null || !Changes.ContainsKey(s.Key))
                Changes[s.Key] = new CompareTISFResult();
            Changes[s.Key].Merge(change);
        }

        /// <summary>
        /// Passing this as UndoRedoInfo commits the change without raising an undo/redo event.
        /// </summary>
        public const string noUndoRedoEvent = "#noUndoRedoEvent";
        /// <summary>
        /// Builds a display name and the sensor keys touched by the edited object, where -1 means
        /// all sensors. Lanes and a null master affect every sensor. Zones affect the sensors of
        /// their valid triggers and statistics. Cameras and TMIB settings affect no sensor but
        /// still raise the event.
        /// </summary>
        public void CommitChange(object master, CompareTISFResult change, string UndoRedoInfo)
        {
            string masterName = string.Empty;
            List<int> sensorKeys = new List<int>();
            if (master is SensorSettings s)
            {
                masterName = s.HMIName;
                sensorKeys.Add(s.Key);
            }
            else if (master is LaneSettings ls)
            {
                masterName = ls.HMIName;
                sensorKeys.Add(-1);
            }
            else if (master is MeasureZoneSettings mzs)
            {
                // Finds the zone's lane by reference so its name can be appended in brackets.
                LaneSettings lsys = null;
                foreach (LaneSettings Lane in Master.settings.TISF.Lanes.Values)
                    foreach (MeasureZoneSettings Zys in Lane.MeasureZones.Values)
                        if (Zys == mzs)
                        {
                            lsys = Lane;
                            break;
                        }
                foreach (int key in mzs.Trigger)
                    if (Master.settings.TISF.validTriggerKey(key))
                        sensorKeys.Add(Master.settings.TISF.Trigger[key].Sensor);
                foreach (int key in mzs.Statistics)
                    if (Master.settings.TISF.validStatisticsKey(key))
                        sensorKeys.Add(Master.settings.TISF.Statistics[key].Sensor);
                masterName = mzs.HMIName + (lsys != null ? " [" + lsys + "]" : string.Empty);
            }
            else if (master is TriggerSettings ts)
            {
                SensorCompleteData ssd = Master.getSensorData(ts.Sensor);
                // Falls back to int.MinValue as the zone when no sensor data exists for the
                // sensor.
                int zys = ssd?.getSensorZone(ts.MeasLine) ?? int.MinValue;
                masterName = ts + " " + View_TMEMConfigurator.ConnectedObjects(Master.settings.TISF, ts.Sensor, ts.Lane, ts.MeasLine, zys);
                sensorKeys.Add(ts.Sensor);
            }
            else if (master is StatisticsSettings stts)
            {
                SensorCompleteData ssd = Master.getSensorData(stts.Sensor);
                int zys = ssd?.getSensorZone(stts.MeasLine) ?? int.MinValue;
                masterName = stts + " " + View_TMEMConfigurator.ConnectedObjects(Master.settings.TISF, stts.Sensor, stts.Lane, stts.MeasLine, zys);
                sensorKeys.Add(stts.Sensor);
            }
            else if (master is PolygonSettings ps)
            {
                masterName = ps.HMIName;
                sensorKeys.AddRange(ps.Sensors);
            }
            else if (master is CameraSettings cs)
            {
                masterName = cs.HMIName;
            }
            else if (master is TMIBSettings tmib)
            {
                masterName = tmib.HMIName;
            }
            else if (master == null)
            {
                sensorKeys.Add(-1);
            }

            // E.g. keys {3} commit only to sensor 3, while a list containing -1 commits to every
            // sensor; a key listed twice still commits once.
            foreach (SensorSettings sensor in Master.settings.TISF.Sensors.Values)
                if (sensorKeys.Contains(-1) || sensorKeys.Contains(sensor.Key))
                    CommitChange(sensor, change);
            
            // The undo/redo text is the display name and the info joined by a colon.
            if (!noUndoRedoEvent.Equals(UndoRedoInfo) && Owner != null)
                Owner.RaiseUndoRedoEvent(UndoRedoEventArgs.UndoRedoCommands.COMMIT, masterName + ": " + UndoRedoInfo);
        }

        /// <summary>
        /// Stored relative and returned absolute.
        /// </summary>
        public string SaveToFile {
            get { return FileUtil.GetAbsolutePath(_fileName); }
            set { _fileName = FileUtil.RelativePath(value); }
        }

        public TMEMConfiguratorSettings orgSettings {
            get {
                // A missing backup or a failed deserialization yields null.
                try {
                    if (_backup != null)
                        return new TMEMConfiguratorSettings() { 
                            SettingsList = (Dictionary<string, object>)SerialisationUtil.DeserializeFromStream(_backup) 
                        };
                } catch {}
                return null;
            }
            // Releases the previous stream before storing a new snapshot of the settings list, or
            // null.
            set {
                _backup?.Close();
                _backup?.Dispose();
                _backup = (value == null) ? null : SerialisationUtil.SerializeToStream(value.SettingsList);
            }
        }

        public Wizard Owner { get; set; }
        public WorkModes WorkMode { get; set; }
        public TISFConfiguration.WorkingMode EMWorkingMode { get; set; }

        public void ConfigurationChangedHandler(object sender, SelectionChangedEventArgs e)
        {
            // Reacts only to the owner's own event and sets the icon that matches its current
            // mode.
            if (!Equals(sender, Owner)) 
                return;
            if (Owner.ConfigMode is InstallationMode)
                Owner?.SetConfigIconInstallation();
            else
                Owner?.SetConfigIconMaintenance();
        }

        public bool CheckChanges()
            => CheckChanges(orgSettings);

        /// <summary>
        /// Returns false when there is no backup or no current settings; otherwise returns true if
        /// CompareSettings finds any difference.
        /// </summary>
        internal bool CheckChanges(TMEMConfiguratorSettings originalSettings)
        {
            if (originalSettings == null || Master.settings == null)
                return false;
            CompareTISFResult res = originalSettings.TISF.CompareSettings(Master.settings.TISF);
            return !res.AreAllSettingsEqual;
        }

    }

    class IWContext : WContext
    {
        public Dictionary<int, ObservableList<MountingIssuesItemSource>> SensorCoverageIssues = new Dictionary<int, ObservableList<MountingIssuesItemSource>>();

        public IWContext(View_TMEMConfigurator Master, WorkModes defMode, bool forDefMode, string fileName) : 
            base(Master, defMode, fileName)
        {
            this.forDefMode = forDefMode;
        }

        /// <summary>
        /// Set only in the constructor or by derived classes.
        /// </summary>
        public bool forDefMode { get; protected set; }
        public bool Started { get; set; }
    }
}
