/*
 * Holds a traffic-sensor site configuration as a serializable object whose properties are stored
 * in the base class through GetValue and SetValue, each with a default for when nothing is stored.
 * Dictionaries of sensors, TMIBs, lanes, zones, triggers, statistics, polygons and cameras refer
 * to one another by integer keys, and the helpers return null or -1 when a key is missing. Load
 * first offers a leftover backup, then deserializes, checks support, converts old data and stamps
 * the latest version. Save and Backup write the object with BinaryFormatter, and other helpers
 * match device IDs and bus numbers to configured devices.
 */
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using SmartFrame.Basic;
using SmartFrame.Basic.Download;
using static SmartFrame.Basic.SerialisationUtil;
using SmartFrame.App.Forms;
using SmartFrame.App.Forms.Connection;
using SmartFrame.App.Manager;
using SmartFrame.App.Settings;
using SmartFrame.Generic;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using SmartFrame.WPF.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using DownloadDeviceType = SmartFrame.Basic.Download.DownloadDeviceType;

namespace SmartFrame.Modules.View.TMEMConfigurator.TISF
{
    [Serializable]
    public partial class TISFSettings : BaseSettingsSerializable, ICompareSettings<TISFSettings, CompareTISFResult>
    {
        // Constants, Save() is not called directly after BmpFailedKey is set and removed again
        public static bool IsRemoving;
        /// <summary>
        /// Static, so every instance and every Save call shares these two flags; the comment on the
        /// three-argument Save asks callers to set them for the save context.
        /// </summary>
        public static bool IsNew;

        /// <summary>
        /// Marker key that serialization leaves in the Map or Overlay SettingsList when an image
        /// could not be stored; Save removes it before and after writing and reports the affected
        /// image files.
        /// </summary>
        public const string BmpFailedKey = "BmpFailed";

        // SETTINGS VERSION Changelog:
        /*
        0,1 - TIME-M 1.1 -> 1.2                                                                             TETRA Info | TISF Res 
        2   - TIME-M 1.2 sitevisit car.localisation                                                          5588       | 43
        2.1 - Persisted Zone CalculatedNodes are loaded and reused                                           
        2.2 - Parameterfitting persisted Display Settings                                                    
        2.3 - Parameterfitting persisted Statistics Range Settings for HatTrick5                             
        2.4 - Own version for HatTrick5(+Parameter Fitting,+new IR autoplacement and +CoProcessor handling)  5670 
        3.0 - Supplementary commands added for LorviTix applications. 
              PTM License replaced by an extended TofApp License                                             v2 5846
        3.1 - TscCore, copy filters, database handling                                                     
        3.2 - InHouse only                                                                                   v3 5870 | 48
        */

        private const int LATEST_SETTINGS_VERSION = 3;
        private const string str_v2 = "2.4";

        private const string str_v3 = "3.2";
        
        #region TISFSettings specific

        [Browsable(false)]
        public int Version
        {
            // A file that holds no stored version reports LATEST_SETTINGS_VERSION; Load overwrites
            // the stored value with the same constant after conversion.
            get { return GetValue(LATEST_SETTINGS_VERSION, "Version"); }
            set { SetValue(value, "Version"); }
        }


        [Browsable(false)]
        [DefaultValue(false)]
        public bool WGSCoordinatesEnabled
        {
            // The lambda form supplies a default when no value is stored; here the default is
            // false.
            get { return GetValue(() => false, "WGSCoordinatesEnabled"); }
            set { SetValue(value, "WGSCoordinatesEnabled"); }
        }

        [Browsable(false)]
        [DefaultValue(true)]
        public bool EnableDNSLookup
        {
            get { return GetValue(() => true, "EnableDNSLookup"); }
            set { SetValue(value, "EnableDNSLookup"); }
        }
        #endregion // TISFSettings

        #region Sensors

        /// <summary>
        /// Upper limits for counts per site or per sensor.
        /// </summary>
        public const int MaxSensorNumber = 8;
        public const int MaxLanesNumberPerSensor = 8;
        public const int MaxSplinesNumberPerSensor = 22;
        public const int MaxMLinesNumberPerSensor = 4;
        public const int MaxZonesNumberPerSensor = 32;
        public const int MaxTMIBNumber = 4;
        /// <summary>
        /// Derived from the sensor limit: 2 * 8 gives 16 polygons per sensor.
        /// </summary>
        public const int MaxPolygonNumberPerSensor = 2 * MaxSensorNumber;                   //Values < MaxSensorNumber couse trouble with grass spikes in the preview picture
        public const int MaxDefinablePolygonsPerSensor = int.MaxValue;                      // unlimited

        public const int MAX_NR_OF_SPLINE_CTRL = 6;
        public const double DefaultMinSensorDistanceFromOrigin = 300d;
        public const double DefaultMinZoneDistanceFromOrigin = 1000d;
        /// <summary>
        /// Defaults give an elevation window of -12 to 9 degrees inside the hard limits of -90 to
        /// 90 degrees.
        /// </summary>
        public const int DefaultMinSenorElevationAngle = -12;
        public const int LimitMinSenorElevationAngle = -90;
        public const int DefaultMaxSenorElevationAngle = 9;
        public const int LimitMaxSenorElevationAngle = 90;

        [Browsable(false)]
        public ObservableDictionary<int, SensorSettings> Sensors
        {
            // Keyed by sensor key; trigger, statistics and TMIB entries refer to sensors through
            // these keys, and validSensorKey checks them.
            get { return GetValue(() => new ObservableDictionary<int, SensorSettings>(), "Sensors"); }
            set { SetValue(value, "Sensors"); }
        }

        public bool validSensorKey(int key) { return Sensors.ContainsKey(key); }

        [Browsable(false)]
        public SensorSettings[] ActiveSensors
        {
            // Builds a new array on every read, keeping only sensors whose IsActive is set.
            get { return Sensors.Values.Where(s => s.IsActive).ToArray(); }
        }


        /// <summary>
        /// In TMEM, TISF, Sensors may be deleted and new Sensors can be added.
        /// DB only works with sensors in fixed positions (SensorID = position + 1)
        /// Autoresponder communication does not send SensorIDs
        /// A workaround is implemented for Hatt and TiMe
        /// TMEM has a backdoor to set fixedSensorIDs to true, but visible in UI.
        /// It is needed only for special purposes for Autoresponder
        /// </summary>
        [Browsable(false)]
        public bool fixedSensorIDs
        {
            // Defaults to false when nothing is stored.
            get { return GetValue(false, "fixedSensorIDs"); }
            set { SetValue(value, "fixedSensorIDs"); }
        }

        #endregion // Sensors

        #region Triggers

        /// <summary>
        /// Builds a 64-bit mask of the relays already assigned by this sensor's triggers and
        /// returns the lowest unused relay number.
        /// </summary>
        public int getFirstFreeRelay(SensorSettings s)
        {
            UInt64 usedRelays = 0x00;
            foreach (int trg in s.Triggers)
            {
                 // Trigger keys listed on the sensor that are not in the Trigger dictionary are
                 // skipped, and a negative AssignedToRelay counts as no relay.
                 if (validTriggerKey(trg))
                {
                    TriggerPointSettings tps = Trigger[trg].TriggerPointSettings;
                    if (tps.AssignedToRelay >= 0)
                    {
                        usedRelays |= ((UInt64)1) <<  tps.AssignedToRelay;
                    }
                }
            }
            // Counts the trailing set bits: relays 0, 1 and 3 give mask 1011 binary, the loop
            // stops after two shifts and returns 2.
            int result = 0;
            // When all 64 bits are set the loop is skipped and 0 is returned.
            if (usedRelays < UInt64.MaxValue)
            {
                // find next free relay
                while ((usedRelays & 1)>0) 
                {
                    result++;
                    usedRelays >>= 1;
                }
            }

            return result;
        }

        #endregion

        #region TMIBs

        [Browsable(false)]
        public ObservableDictionary<int, TMIBSettings> TMIBs
        {
            // Keyed by TMIB key; a sensor's TMIB property holds one of these keys.
            get { return GetValue(() => new ObservableDictionary<int, TMIBSettings>(), "TMIBs"); }
            set { SetValue(value, "TMIBs"); }
        }

        public bool validTMIBKey(int key) { return TMIBs.ContainsKey(key); }


        /// <summary>
        /// Returns the given sensors followed by the com-hub TMIBs they are attached to, as one
        /// object array; null or empty input gives null.
        /// </summary>
        public object[] GetDevicesForSensors(SensorSettings[] forSensors)
        {
            if (forSensors == null || !forSensors.Any())
                return null;

            List<TMIBSettings> tmibs = new List<TMIBSettings>();
            foreach (SensorSettings s in forSensors)
            {
                // Sensors whose TMIB key is unknown or not a com hub add nothing; a com hub shared
                // by several sensors is added once per sensor.
                if (validTMIBKey(s.TMIB) && TMIBs[s.TMIB].IsComHub)
                    tmibs.Add(TMIBs[s.TMIB]);
            }
            // The array is sized for both parts: three sensors and two hubs give five slots, hubs
            // at indices 3 and 4.
            object[] devices = new object[forSensors.Length + tmibs.Count];
            for (int i = 0; i < forSensors.Length; i++)
                devices[i] = forSensors[i];
            for (int i = forSensors.Length; i < devices.Length; i++)
                devices[i] = tmibs[i - forSensors.Length];
            return devices;
        }

        // in case if V2 and HMIBs have identical serial number !!! 
        [Browsable(false)]
        public IEnumerable<TMIBSettings> RealTMIBs
        {
            // Yields lazily, so each enumeration reads the current TMIBs and returns only entries
            // with IsComHub set.
            get
            {
                foreach (TMIBSettings tmib in TMIBs.Values)
                {
                    if (tmib.IsComHub)
                        yield return tmib;
                }
            }
        }

        [Browsable(false)]
        public TMIBServerSettings TMIBServer
        {
            get { return GetValue(() => new TMIBServerSettings(), "TMIBServer"); }
            set { SetValue(value, "TMIBServer"); }
        }

        #endregion

        #region Lanes

        [Browsable(false)]
        public ObservableDictionary<int, LaneSettings> Lanes
        {
            // Keyed by lane key; zones refer to their lane through ZoneSettings.Lane.
            get { return GetValue(() => new ObservableDictionary<int, LaneSettings>(), "Lanes"); }
            set { SetValue(value, "Lanes"); }
        }

        public bool validLaneKey(int key) { return Lanes.ContainsKey(key); }

        #endregion // Lanes

        #region Triggers

        [Browsable(false)]
        public ObservableDictionary<int, TriggerSettings> Trigger
        {
            // Keyed by trigger key; SensorSettings.Triggers lists keys into this dictionary.
            get { return GetValue(() => new ObservableDictionary<int, TriggerSettings>(), "Trigger"); }
            set { SetValue(value, "Trigger"); }
        }

        public bool validTriggerKey(int key) { return Trigger.ContainsKey(key); }

        public bool validSettings(TriggerSettings ts)
        {
            return ts != null && validSensorKey(ts.Sensor) && !validLaneKey(ts.Lane) && validZoneKey(ts.MeasLine);
        }

        /// <summary>
        /// Returns the zone named by the trigger's MeasLine, or null when validSettings rejects the
        /// trigger.
        /// </summary>
        public ZoneSettings getZone(TriggerSettings ts)
        {
            if (!validSettings(ts))
                return null;
            return Zones[ts.MeasLine];
        }

        /// <summary>
        /// Follows the chain trigger key to trigger, its MeasLine zone, then that zone's lane; a
        /// missing link at any step gives null.
        /// </summary>
        public LaneSettings getTriggerReferenceLane(int tKey)
        {
            if (!validTriggerKey(tKey))
                return null;
            return getReferenceLane(Trigger[tKey]);
        }

        public LaneSettings getReferenceLane(TriggerSettings ts)
        {
            if (!validSettings(ts))
                return null;

            return getReferenceLane(Zones[ts.MeasLine]);
        }

        #endregion // Triggers

        #region Polygons

        [Browsable(false)]
        public ObservableDictionary<int, PolygonSettings> Polygons
        {
            get { return GetValue(() => new ObservableDictionary<int, PolygonSettings>(), "Polygons"); }
            set { SetValue(value, "Polygons"); }
        }

        public bool validPolygonKey(int key) { return Polygons.ContainsKey(key); }

        #endregion

        #region Statistics

        [Browsable(false)]
        public ObservableDictionary<int, StatisticsSettings> Statistics
        {
            // Keyed by statistics key; the helpers below resolve entries exactly as the trigger
            // helpers do, through Sensor, Lane and MeasLine.
            get { return GetValue(() => new ObservableDictionary<int, StatisticsSettings>(), "Statistics"); }
            set { SetValue(value, "Statistics"); }
        }

        public bool validStatisticsKey(int key) { return Statistics.ContainsKey(key); }

        public bool validSettings(StatisticsSettings sts)
        {
            return sts != null && validSensorKey(sts.Sensor) && !validLaneKey(sts.Lane) && validZoneKey(sts.MeasLine);
        }

        public ZoneSettings getZone(StatisticsSettings sts)
        {
            if (!validSettings(sts))
                return null;
            return Zones[sts.MeasLine];
        }

        /// <summary>
        /// Resolves statistics key to entry, MeasLine zone and lane, returning null when the key or
        /// any link is missing.
        /// </summary>
        public LaneSettings getStatisticsReferenceLane(int sKey)
        {
            if (!validStatisticsKey(sKey))
                return null;
            return getReferenceLane(Statistics[sKey]);
        }

        public LaneSettings getReferenceLane(StatisticsSettings sts)
        {
            if (!validSettings(sts))
                return null;

            return getReferenceLane(Zones[sts.MeasLine]);
        }

        #endregion

        #region Location Settings

        [Browsable(false)]
        public LocationSettings Location
        {
            get { return GetValue(() => new LocationSettings(), "Location"); }
            set { SetValue(value, "Location"); }
        }

        #endregion

        #region Zones

        [Browsable(false)]
        public ObservableDictionary<int, ZoneSettings> Zones
        {
            // Keyed by zone key; trigger and statistics entries point here through MeasLine.
            get { return GetValue(() => new ObservableDictionary<int, ZoneSettings>(), "Zones"); }
            set { SetValue(value, "Zones"); }
        }

        public bool validZoneKey(int key) { return Zones.ContainsKey(key); }


        /// <summary>
        /// Returns the lane named by the zone's Lane key, or null when that key is not in Lanes.
        /// </summary>
        public LaneSettings getReferenceLane(ZoneSettings zs)
        {
            if (!validLaneKey(zs.Lane))
                return null;
            return Lanes[zs.Lane];
        }

        /// <summary>
        /// Attaches a zone to a lane using the positions of its first and last nodes along the
        /// lane's cached calculated geometry.
        /// </summary>
        public static bool AttachZone(ZoneSettings zs, LaneSettings ls)
        {
            if (zs == null || ls == null)
            {
                return false;
            }

            // The calculated lane comes from the shared CalculatedLaneCache instance rather than
            // being computed here.
            CalculatedLane cl = CalculatedLaneCache.Instance.getCalculatedLane(ls);

            // Expects at least one node, because the first and last nodes are read directly.
            Point[] Nodes = zs.Nodes;
            var d0 = System.Convert.ToSingle(cl.OffsetPointOnLane(Nodes[0]));
            var d1 = System.Convert.ToSingle(cl.OffsetPointOnLane(Nodes[Nodes.Length - 1]));

            // The length passed depends on the lane direction: with d0 = 10 and d1 = 25, a
            // reversed lane gives 15 and a normal lane gives -15.
            return zs.AttachTo(ls, d0, ls.DirectionReversed ? d1 - d0 : d0 - d1);
        }

        #endregion // Zones

        #region Cameras

        [Browsable(false)]
        public int SingleModeCamera
        {
            // Defaults to 0 when nothing is stored.
            get { return GetValue(0, "SingleModeCamera"); }
            set { SetValue(value, "SingleModeCamera"); }
        }

        [Browsable(false)]
        public ObservableDictionary<int, CameraSettings> Cameras
        {
            get { return GetValue(() => new ObservableDictionary<int, CameraSettings>(), "Cameras"); }
            set { SetValue(value, "Cameras"); }
        }

        public bool validCameraKey(int key) { return Cameras.ContainsKey(key); }

        /// <summary>
        /// Finds the sensor whose serial number equals the camera's; a null camera or a zero serial
        /// returns null, and the first match in dictionary order wins.
        /// </summary>
        public SensorSettings getReferenceSensor(CameraSettings cs)
        {
            if (0 < cs?.SerialNumberAsUInt32)
                foreach (SensorSettings found in Sensors.Values)
                {
                    if (cs.SerialNumberAsUInt32 == found.SerialNumberAsUInt32)
                        return found;
                }
            return null;
        }

        #endregion // Cameras

        #region Topology
        [Browsable(false)]
        public TopologySettings Topology
        {
            get { return GetValue(() => new TopologySettings(), "Topology"); }
            set { SetValue(value, "Topology"); }
        }
        #endregion

        #region Startup commissioning

        [Browsable(false)]
        public bool CoverageChecked
        {
            // Commissioning progress flags; each defaults to false until set.
            get { return GetValue(false, "CoverageChecked"); }
            set { SetValue(value, "CoverageChecked"); }
        }

        [Browsable(false)]
        public bool SensorsValidated
        {
            get { return GetValue(false, "SensorsValidated"); }
            set { SetValue(value, "SensorsValidated"); }
        }

        [Browsable(false)]
        public bool SensorsTuned
        {
            get { return GetValue(false, "SensorsTuned"); }
            set { SetValue(value, "SensorsTuned"); }
        }

        [Browsable(false)]
        public int SelectedFBMapping
        {
            get { return GetValue(0, "SelectedFBMapping"); }
            set { SetValue(value, "SelectedFBMapping"); }
        }

        #endregion

        /// <summary>
        /// find next unused key value (GonLane= 1, FWLane=2 ...)
        /// </summary>
        /// <returns></returns>
        public static int findNextKey(ICollection<int> keys)
        {
            // Only 1 to Count needs checking, because Count keys cannot fill more than Count
            // slots; an empty collection gives 1.
            for (int i = 1; i <= keys.Count; i++)
            {
                if (!keys.Contains(i))
                    return i;
            }
            return keys.Count + 1;
        }


        /// <summary>
        /// Display Settings for  found but unexpected Targets
        /// </summary>
        [Browsable(false)]
        public Dictionary<int, Dictionary<int, PreservedDisplaySettings>> PreservedTargetDisplaySettings = new Dictionary<int, Dictionary<int, PreservedDisplaySettings>>();

        #region BE:TISF
        public TISFSettings()
            : base()
        {
            // Both constructors subscribe the change handler, because the deserialization
            // constructor does not run the default one.
            PropertyChanged += new PropertyChangedEventHandler(TISFSettings_PropertyChanged);
        }

        /// <summary>
        /// Used by BinaryFormatter when Load deserializes a file; property values come back through
        /// the base constructor.
        /// </summary>
        public TISFSettings(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            PropertyChanged += new PropertyChangedEventHandler(TISFSettings_PropertyChanged);
        }

        public override void GetObjectData(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
        {
            // Adds nothing of its own; all stored values are written by the base class.
            base.GetObjectData(info, context);
        }


        #region Filehandling
        public static String backupFilename(String Name)
        {
            // The backup path is the settings path with the backup extension appended.
            return Name + SMSFiles.EXT_BACKUP;
        }

        /// <summary>
        /// Non-silent load: may ask about a backup and reports errors.
        /// </summary>
        public static bool Load(string fileName, ref TISFSettings toSettings, TISFConfiguration config)
        {
            return Load(fileName, ref toSettings, config, false);
        }

        /// <summary>
        /// Returns true only when toSettings has been replaced; on any failure toSettings keeps its
        /// previous value and false is returned.
        /// </summary>
        public static bool Load(string fileName, ref TISFSettings toSettings, TISFConfiguration config, bool silent)
        {
            try
            {
                if (!File.Exists(fileName))
                    return false;

                // A non-silent load first offers the backup; LoadBackup loads that file silently,
                // so this branch cannot start again for the backup.
                if (!silent)
                    if (LoadBackup(fileName, ref toSettings, config))
                        return true;

                // FileShare.None keeps other handles off the file while it is read.
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    // Construct a BinaryFormatter and use it to deserialize the data to the stream.
                    SFDeserializationBinder binder = new SFDeserializationBinder();
                    BinaryFormatter formatter = new BinaryFormatter();
                    // The custom binder decides which types the stored data is mapped onto.
                    formatter.Binder = binder;
                    TISFSettings settings = (TISFSettings)formatter.Deserialize(fs);

                    // check if correct file version, so many old models
                    if (!settings.IsSupported)
                    {
                        // Files that are not supported are rejected; silent mode skips the message
                        // naming the last version that can read them.
                        if (!silent)
                            ErrorManager.Error(string.Format(Resources.err_TISFnotSupported, fileName, settings.LastSupportingVersion));
                        return false;
                    }

                    toSettings = settings;

                    // Spline checks and old-version conversion run before Version is overwritten,
                    // so the conversion still sees the version read from the file.
                    toSettings.SplinePointsCheckSetWarning();

                    toSettings.CheckConvertOldVersion(config);

                    // after deserialization this this must be done, because the file holds version 1.1 stupid!
                    toSettings.Version = LATEST_SETTINGS_VERSION;

                    // contruction of new values
                    toSettings.OnDeserialization(toSettings);

                    return true;
                }
            }
            catch (Exception ex)
            {
                // Any read or cast failure ends here; silent mode returns false without a message.
                if (!silent)
                    ErrorManager.Error(string.Format(SmartFrame.App.Properties.Resources.err_LoadingFile, fileName) + " - " + Generic.Properties.Resources.str_SFResult_Exception + " " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Offers to load the backup written next to fileName; on success the backup replaces the
        /// main file.
        /// </summary>
        public static bool LoadBackup(string fileName, ref TISFSettings toSettings, TISFConfiguration config)
        {
            String BackupFile = backupFilename(fileName);

            if (!File.Exists(BackupFile))
                return false;

            try
            {
                // Button texts are formatted into the message, and a dialog result of 2 means the
                // load button was chosen.
                List<String> buttons = new List<string>();
                buttons.Add(WPF.Controls.Properties.Resources.str_IW_MbNoSave);
                buttons.Add(WPF.Controls.Properties.Resources.btnLoadText);

                String msg = String.Format(Resources.TISF_BackupFileOpenDlg_Message, buttons[1], buttons[0]);

                if (WPF.Controls.MessageBox.Show(MainForm.Instance, msg, Resources.TISF_BackupFileOpenDlg_Title, buttons, MessageBoxImage.Question, 2) == 2)
                {
                    // Silent load: errors from the backup are not shown, and the backup check is
                    // not repeated.
                    if (Load(BackupFile, ref toSettings, config, true))
                    {
                        // Overwrites the main file so the loaded backup becomes the saved state.
                        File.Copy(BackupFile, fileName, true);
                        return true;
                    }
                }
            }
            catch // error is ignored, because of a damage ones it have to be supported  
            {
            }
            finally
            {
                // Runs whether the backup was loaded, declined or failed to load, so the question
                // is asked only once.
                File.Delete(BackupFile); // to avoid recusion
            }

            return false;
        }


        public static bool Save(TISFSettings fromSettings, string toFile)
        {
            // Saves with no serialization context.
            return Save(fromSettings, toFile, null);
        }

        //please make sure to set IsRemoving and IsNew to their appropriate values consistent with the save context
        public static bool Save(TISFSettings fromSettings, string toFile, SerialisationContext context)
        {
            // Null settings or an empty path give false without touching the disk.
            if (fromSettings == null || String.IsNullOrEmpty(toFile))
                return false;

            try
            {
                // FileMode.Create truncates any existing file before writing.
                using (FileStream fs = new FileStream(toFile, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    try
                    {
                        // Clears old markers first, so any marker found after Serialize was set
                        // while writing this file.
                        fromSettings.Location.Map.SettingsList.Remove(BmpFailedKey);
                        fromSettings.Location.Overlay.SettingsList.Remove(BmpFailedKey);

                        BinaryFormatter formatter = new BinaryFormatter();
                        // The caller's context object travels inside the StreamingContext; Backup
                        // passes a new SerialisationContext and the two-argument Save passes null.
                        var mutableContext = new StreamingContext(StreamingContextStates.CrossAppDomain | StreamingContextStates.Clone, context);
                        formatter.Context = mutableContext;
                        formatter.Serialize(fs, fromSettings);

                        // A successful write makes the backup obsolete, so it is deleted.
                        FileUtil.SaveDelete(backupFilename(toFile));

                        return true;
                    }
                    finally
                    {
                        // Closes the stream before reporting, and runs on failure too, so skipped
                        // images are reported even when Save fails.
                        fs.Close();

                        // images that could not be stored in the file
                        string failedImages = string.Empty;
                        if (fromSettings.Location.Map.SettingsList.ContainsKey(BmpFailedKey))
                            failedImages = fromSettings.Location.Map.ImageFile;
                        if (fromSettings.Location.Overlay.SettingsList.ContainsKey(BmpFailedKey))
                            failedImages += (string.IsNullOrEmpty(failedImages) ? string.Empty : "  ") + fromSettings.Location.Overlay.ImageFile;

                        if (!string.IsNullOrEmpty(failedImages))
                            ErrorManager.Instance.HandleError(string.Format(Resources.msg_CannotSaveInTISF, failedImages));

                        // Markers are removed again so they do not stay in the in-memory settings.
                        fromSettings.Location.Map.SettingsList.Remove(BmpFailedKey);
                        fromSettings.Location.Overlay.SettingsList.Remove(BmpFailedKey);
                    }
                }
            }
            catch(Exception ex)
            {
                // Removes the partly written file so a later Load does not read it.
                if (File.Exists(toFile))
                    File.Delete(toFile);

                ErrorManager.Instance.HandleException(String.Format(SmartFrame.App.Properties.Resources.err_SavingFile, toFile), ex, SwitchLevel.Error);
                try
                {
                    // Check if assembly localtion has directory
                    var entryLoc = global::System.Reflection.Assembly.GetEntryAssembly().Location;
                    var dirName = Path.GetDirectoryName(entryLoc);
                    var path = "Save() - PathError!"  +
                        "\nFile: " + toFile +
                        "\nAssemblyLocation: " + entryLoc +
                        "\n...dir: " + dirName;
                    LogFileManager.Instance.WriteToLogFile(path);

                }
                catch (Exception ex1)
                {
                    LogFileManager.Instance.WriteToLogFile("PathError: inner exception " + ex1.Message);
                }

            }

            return false;
        }


        public bool Save(string fileName)
        {
            // Writes this instance to the given file.
            return Save(this, fileName);
        }

        public bool Backup(string fileName)
        {
            // Writes to the backup name with a fresh context; the next non-silent Load offers this
            // file.
            return Save(this, backupFilename(fileName), new SerialisationContext());
        }

        #endregion // filehandling

        #endregion // BE:TISF

        #region Convenience

        /// <summary>
        /// busNr for TMIB hardware
        /// </summary>
        public int Bus(TMIBSettings tmib) { return tmib == null ? 1 : Topology.getTMIBBus(tmib); }

        /// <summary>
        /// Bus lookup is delegated to Topology using the sensor key and the Sensors dictionary.
        /// </summary>
        public int Bus(SensorSettings s) { return Topology.getSensorBus(s.Key, Sensors); }


        public bool ForceDiscovery { get; set; }
        /// <summary>
        /// Discovery runs when ForceDiscovery is set or when the working mode counts as
        /// single-sensor mode.
        /// </summary>
        public bool IsDiscoveryMode => IsAnySingleSensorMode || ForceDiscovery;
        public bool IsAnySingleSensorMode
        {
            get
            {
                // SingleMode is defined here as a Simple Sensor with one RF Antenna and 
                // configured as a standalone Sensor, not as a part of a mast or connected
                // to a different TMIB

                // TM1 configurable Single, still supported - but TMEM probably layout different
                // TM2 configurable SingleMode not supported

                // TD5E is available as SingleMode Sensor, generally directly connected to Ethernet
                // (Binary modes not available)

                if (Configuration.workingMode == TISFConfiguration.WorkingMode.SuperEasyMode)
                    return true;

                return false;
            }
        }


        /// <summary>
        /// Returns bus numbers to communicate on, each listed once in first-seen order.
        /// </summary>
        public ICollection<int> getActiveBusList()
        {
            List<int> busNrs = new List<int>();

            // In forced discovery every registered channel is used, regardless of configured
            // devices.
            if (ForceDiscovery)
            {
                busNrs.AddRange(ConnectionManager.RegisteredChannels);
                return busNrs;
            }

            // Inactive sensors and TMIBs add no bus, and only com-hub TMIBs are considered.
            foreach (SensorSettings s in Sensors.Values)
            {
                if (busNrs.Contains(Bus(s)) || !s.IsActive) continue;
                busNrs.Add(Bus(s));
            }
            foreach (TMIBSettings tmib in RealTMIBs)
            {
                if (busNrs.Contains(Bus(tmib)) || !tmib.IsActive) continue;
                busNrs.Add(Bus(tmib));
            }
            return busNrs;
        }

        /// <summary>
        /// Returns the key of the first active sensor with this ID on this bus, or -1.
        /// </summary>
        public int SensorKey(int sensorID, int busNr)
        {
            foreach (SensorSettings s in Sensors.Values.Where(a => a.IsActive))
            {
                if (s.SensorID == sensorID && Bus(s) == busNr)
                    return s.Key;
            }
            return -1;
        }

        /// <summary>
        /// With allowCoProCheck a sensor also matches when its CoProcessorID equals the ID; only
        /// active sensors are searched.
        /// </summary>
        public SensorSettings Sensor(int sensorID, int busNr, bool allowCoProCheck = false)
        {
            foreach (SensorSettings s in Sensors.Values.Where(a => a.IsActive))
            {
                if (s.SensorID == sensorID || (allowCoProCheck && s.CoProcessorID == sensorID))
                {
                    if (Bus(s) == busNr)
                        return s;
                }
            }
            return null;
        }

        public int TMIBKey(int tmibID, int busNr)
        {
            TMIBSettings tmib = TMIB(tmibID, busNr);
            if (tmib == null)
                return -1;
            return tmib.Key;
        }

        /// <summary>
        /// Unlike Sensor, searches every TMIB, active or not, com hub or not.
        /// </summary>
        public TMIBSettings TMIB(int tmibID, int busNr)
        {
            foreach (TMIBSettings f in TMIBs.Values)
            {
                if (f.DeviceID == tmibID && Bus(f) == busNr)
                    return f;
            }
            return null;
        }

        /// <summary>
        /// Given a list of tuple (device ID of type uint16, busnr of type int32)
        /// return three lists:
        /// First list contains known sensors,
        /// Second list contains known tmibs,
        /// and third list contains unknow devices
        /// </summary>
        public Tuple<IEnumerable<SensorSettings>, IEnumerable<TMIBSettings>, IEnumerable<Tuple<int, int>>> FindDevices(IEnumerable<Tuple<int, int>> devices)
        {
            List<SensorSettings> sensors = new List<SensorSettings>();
            List<TMIBSettings> tmibs = new List<TMIBSettings>();
            List<Tuple<int, int>> unknownTMIBs = new List<Tuple<int, int>>();

            var retValue = new Tuple<IEnumerable<SensorSettings>, IEnumerable<TMIBSettings>, IEnumerable<Tuple<int, int>>>(sensors, tmibs, unknownTMIBs);

            if (devices == null)
                return retValue;

            // Each tuple's Item1 is used as the bus number and Item2 as the device ID.
            foreach (var tmib in devices)
            {
                // Entries whose device ID is 255 are skipped and appear in none of the three
                // lists.
                if (tmib.Item2 != 255)
                {
                    bool found = false;

                    // Sensors are tried first, including coprocessor IDs; a TMIB is searched only
                    // when no sensor matches.
                    SensorSettings s = this.Sensor(tmib.Item2, tmib.Item1, true);
                    if (s != null)
                    {
                        found = true;
                        sensors.Add(s);
                    }
                    else
                    {
                        TMIBSettings t = this.TMIB(tmib.Item2, tmib.Item1);

                        if (t != null)
                        {
                            found = true;
                            tmibs.Add(t);
                        }
                    }

                    if (!found)
                        unknownTMIBs.Add(tmib);
                }
            }

            // The tuple holds the same list instances that were filled, so null input returns
            // three empty lists.
            return retValue;
        }

        /// <summary>
        /// For a sensor on a com-hub TMIB returns its key minus one (key 3 gives 2); an unknown
        /// sensor, unknown TMIB or non-hub TMIB gives -1.
        /// </summary>
        public int SensorAtTMIBMapping(int sensorKey)
        {
            if (!this.Sensors.ContainsKey  (sensorKey))
                return -1;
            SensorSettings ss = this.Sensors[sensorKey];
            
            if (!TMIBs.ContainsKey(ss.TMIB))
                return -1;
 
            if (TMIBs[ss.TMIB].IsComHub) //masterfunction only xx Processor
                return ss.Key - 1;

            return -1;
        }

        /// <summary>
        /// Builds download targets: active Unix-family sensors as DSP servers, then streaming
        /// cameras belonging to a Unix-family sensor.
        /// </summary>
        internal List<EthernetDownloadServer> getActiveDownloadServers()
        {
            List<EthernetDownloadServer> Result = new List<EthernetDownloadServer>();

            // Each dictionary is locked while it is enumerated; the camera pass also reads Sensors
            // while holding only the Cameras lock.
            lock (Sensors)
            {
                foreach (SensorSettings s in Sensors.Values)
                {
                    if ( // Unit Type Family == eSensor Family == Unix 
                        s.IsActive &&
                        Unit.IsFamilyUnix(s.UnitType))
                    {
                        Result.Add(new EthernetDownloadServer(s.HMIName, DownloadDeviceType.DSP, s.Key, s.NetworkAddress));
                    }
                }
            }
            lock (Cameras)
            {
                // find camera server
                foreach (CameraSettings s in Cameras.Values)
                {
                    // Cameras with a zero serial are skipped, since serials link cameras to
                    // sensors.
                    if (s.IsStreamingDevice &&
                        s.SN != 0) // Verified to be of type statement streaming Device
                        {
                             foreach (SensorSettings ss in Sensors.Values)
                             {
                                var ethaddr = s.StreamingIfc.NetworkAddress;
                                // A camera is added once for each Unix-family sensor with the same
                                // serial, active or not, using its streaming interface address.
                                if (Unit.IsFamilyUnix(ss.UnitType) &&            // SMS/Sensor type
                                    s.SN == ss.SerialNumberAsUInt32)  // camera is part is it?
                                    {
                                        Result.Add(new EthernetDownloadServer(s.HMIName, DownloadDeviceType.Camera, s.Key, ethaddr));
                                    }
                            }
                    }
                }

            }

            return Result;
        }

        public bool AdjustCoordinateSystem(MDXTMEMControl Control, Point newOrigin, BaseAngle newOrientation = null)
        {
            // A null orientation means no rotation, and the angle is negated before it goes into
            // the transform.
            Trafo4Param trafo = new Trafo4Param(1, -(newOrientation != null ? newOrientation.Deg : 0), newOrigin.X, newOrigin.Y, false);
            bool Result = Location.AdjustForNewCoordinateSystem(Control, trafo);

            // The &= operator does not short-circuit, so every object is adjusted even after one
            // fails; the result is true only if all succeed.
            foreach (SensorSettings s in Sensors.Values)
                Result &= s.AdjustForNewCoordinateSystem(Control, trafo);

            foreach (LaneSettings l in Lanes.Values)
                Result &= l.AdjustForNewCoordinateSystem(Control, trafo);

            foreach (ZoneSettings z in Zones.Values)
                Result &= z.AdjustForNewCoordinateSystem(Control, trafo);

            foreach (PolygonSettings p in Polygons.Values)
                Result &= p.AdjustForNewCoordinateSystem(Control, trafo);

            foreach (TMIBSettings t in TMIBs.Values)
                Result &= t.AdjustForNewCoordinateSystem(Control, trafo);

            return Result;
        }

        /// <summary>
        /// Keys in the TMIB's Sensors list that are not in Sensors are ignored; an unknown TMIB key
        /// gives false.
        /// </summary>
        public bool HasTMIBanySensorOfTypeConnected(int tmibKey, UnitType sensorType)
        {
            if (!TMIBs.ContainsKey(tmibKey))
                return false;

            foreach (int key in TMIBs[tmibKey].Sensors)
                if (Sensors.ContainsKey(key) && Sensors[key].UnitType == sensorType)
                    return true;

            return false;
        }

        #endregion // Convenience

    }
}
