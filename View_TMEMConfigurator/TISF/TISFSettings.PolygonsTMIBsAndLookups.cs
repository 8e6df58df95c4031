/*
 * Converts polygon, background-image and TMIB data between the TISF settings model and the
 * TMConfigurator settings, in both directions, and adds lane/sensor lookups and lane comparison
 * helpers. Polygons are stored once in the Polygons dictionary and linked to sensors by key in
 * both directions, so the same polygon can belong to several sensors. TMIB conversion copies
 * per-box fields, while subnet, gateway and the Moxa target address are server-wide values held in
 * TMIBServer and Topology. Lane equality resolves each segment's node keys to positions and
 * compares them point by point within a tolerance, optionally allowing reversed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Xml.Serialization;
using System.Xml.Schema;
using SmartFrame.Basic;
using SmartFrame.App.Manager;
using SmartFrame.App.Settings.Module;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.App.Forms.Connection;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using SmartFrame.Util;

namespace SmartFrame.Modules.View.TMEMConfigurator.TISF
{
    public partial class TISFSettings : SmartFrame.App.Settings.BaseSettingsSerializable, ICompareSettings<TISFSettings, CompareTISFResult>
    {
        #region Nested types
        #endregion Nested types

        #region public TISF-Settings methods
        #region Polygons
        /// <summary>
        /// Builds a TISF polygon from a sensor-side Polygon: the points are converted with the
        /// sensor's settings, the speed limits and flags are copied, and Type/Direction are then
        /// derived from those values; returns null if either argument is null.
        /// </summary>
        private static PolygonSettings getPolygon(Polygon p, SensorSettings s)
        {
            if (p == null || s == null)
            {
                return null;
            }
            PolygonSettings i = new PolygonSettings();
            // Key -1 marks the polygon as not yet stored; addExtPolygon assigns a real key only if
            // no matching polygon already exists.
            i.Key = -1;
            // A new ObservableList is built from p's points before WorldPositionFromSensor works
            // on it with the sensor, so the conversion is applied to the result's list rather than
            // to p.PointList.
            i.PointList = new ObservableList<PointF>(p.PointList);
            WorldPositionFromSensor(s, i.PointList);
            // übernehme Geschwindigkeiten
            i.XSpeedMax = p.XSpeedMax;
            i.XSpeedMin = p.XSpeedMin;
            i.YSpeedMax = p.YSpeedMax;
            i.YSpeedMin = p.YSpeedMin;
            i.PolygonTrackFlagsInSpeedRange = p.PolygonTrackFlagsInSpeedRange;
            i.PolygonTrackFlagsOutOfSpeedRange = p.PolygonTrackFlagsOutOfSpeedRange;
            i.PolygonTargetFlags = p.PolygonTargetFlags;
            // Type is derived last because PolygonTypeOfData reads the flags and speeds copied
            // just above.
            PolygonTypeOfData(i);
            return i;
        }
        /// <summary>
        /// Derives Type and Direction from the flags and speed ranges; it is the counterpart of
        /// PolygonDataOfType. Bit 0 of PolygonTargetFlags wins over the speeds: flags 0x5 give
        /// DISABLE whatever the speeds are.
        /// </summary>
        internal static void PolygonTypeOfData(PolygonSettings newPolygon)
        {
            if (newPolygon == null)
            {
                return;
            }
            // A disabled polygon also has its speed and heading limits zeroed, so a DISABLE
            // polygon always carries all-zero ranges.
            if ((newPolygon.PolygonTargetFlags & 0x00000001) == 0x00000001)
            {
                newPolygon.Type = PolygonType.DISABLE;
                newPolygon.XSpeedMax = newPolygon.XSpeedMin = newPolygon.YSpeedMax = newPolygon.YSpeedMin = 0;
                newPolygon.HeadingMin = newPolygon.HeadingMax = 0;
            }
            else if ((newPolygon.XSpeedMin < (0.7F * PolygonSettings.DefaultSpeedXMin)) &&
                    (newPolygon.XSpeedMax < PolygonSettings.DefaultSpeedYMax) &&
                    (Math.Abs(newPolygon.YSpeedMin) <= (2.0F * PolygonSettings.DefaultSpeedYMax)) &&
                    (Math.Abs(newPolygon.YSpeedMax) <= (2.0F * PolygonSettings.DefaultSpeedYMax)))
            {
                // Reached only when bit 0 is clear, XSpeedMin lies below 0.7 times the default
                // minimum, XSpeedMax lies below the stated default, and both Y limits stay within
                // twice DefaultSpeedYMax in magnitude.
                newPolygon.Type = PolygonType.DIRECTION;
                newPolygon.Direction = PolygonDirection.APPROACHING;
            }
            else if ((newPolygon.XSpeedMin > PolygonSettings.DefaultSpeedYMin) &&
                    (newPolygon.XSpeedMax > (0.7F * PolygonSettings.DefaultSpeedXMax)) &&
                    (Math.Abs(newPolygon.YSpeedMin) <= (2.0F * PolygonSettings.DefaultSpeedYMax)) &&
                    (Math.Abs(newPolygon.YSpeedMax) <= (2.0F * PolygonSettings.DefaultSpeedYMax)))
            {
                // The mirrored test on the X limits gives RECEDING; Y limits must again stay
                // within twice DefaultSpeedYMax.
                newPolygon.Type = PolygonType.DIRECTION;
                newPolygon.Direction = PolygonDirection.RECEDING;
            }
            else
            {
                // Any polygon that fits neither direction pattern keeps its own speed range and is
                // treated as LIMIT.
                newPolygon.Type = PolygonType.LIMIT;
            }
        }
        /// <summary>
        /// Writes flags and speed/heading ranges from the chosen Type and Direction, the reverse of
        /// PolygonTypeOfData; null is ignored.
        /// </summary>
        internal static void PolygonDataOfType(PolygonSettings newPolygon)
        {
            if (newPolygon == null)
            {
                return;
            }
            switch (newPolygon.Type)
            {
                /// Polygon für Tracked targets deaktiviert
                case PolygonType.DISABLE:
                    // Setting bit 0 is what PolygonTypeOfData checks first, so a polygon written
                    // here reads back as DISABLE.
                    newPolygon.PolygonTargetFlags |= 0x00000001;
                    newPolygon.XSpeedMax = newPolygon.XSpeedMin = newPolygon.YSpeedMax = newPolygon.YSpeedMin = 0;
                    newPolygon.HeadingMin = newPolygon.HeadingMax = 0;
                    break;
                case PolygonType.DIRECTION:
                    //Aktiviert.
                    newPolygon.PolygonTargetFlags &= 0xfffffffe;
                    // Only APPROACHING and RECEDING set preset ranges; any other Direction leaves
                    // the speeds and headings as they were, with only bit 0 cleared.
                    switch (newPolygon.Direction)
                    {
                        /// Polygon wirkt gegen entgegenkommende Targets
                        case PolygonDirection.APPROACHING:
                            // APPROACHING uses the default minimum X speed up to 0, RECEDING uses
                            // 0 up to the default maximum; both use the same default Y and heading
                            // ranges.
                            newPolygon.XSpeedMin = PolygonSettings.DefaultSpeedXMin;
                            newPolygon.XSpeedMax = 0;
                            newPolygon.YSpeedMin = PolygonSettings.DefaultSpeedYMin;
                            newPolygon.YSpeedMax = PolygonSettings.DefaultSpeedYMax;
                            newPolygon.HeadingMin = PolygonSettings.DefaultHeadingMin;
                            newPolygon.HeadingMax = PolygonSettings.DefaultHeadingMax;
                            break;
                        /// Polygon wirkt für passierende Targets
                        case PolygonDirection.RECEDING:
                            newPolygon.XSpeedMin = 0;
                            newPolygon.XSpeedMax = PolygonSettings.DefaultSpeedXMax;
                            newPolygon.YSpeedMin = PolygonSettings.DefaultSpeedYMin;
                            newPolygon.YSpeedMax = PolygonSettings.DefaultSpeedYMax;
                            newPolygon.HeadingMin = PolygonSettings.DefaultHeadingMin;
                            newPolygon.HeadingMax = PolygonSettings.DefaultHeadingMax;
                            break;
                    }
                    break;
                /// Polygon gegen Geschwindigkeit (Range) einstellbar
                case PolygonType.LIMIT:
                    // LIMIT only clears bit 0 (flags 0x3 become 0x2) and keeps the user-set speed
                    // range unchanged.
                    newPolygon.PolygonTargetFlags &= 0xfffffffe;
                    break;
            }
        }
        /// <summary>
        /// Adds a polygon for a sensor or reuses the one findPolygon returns for it, then links
        /// polygon and sensor to each other by key. The whole lookup-insert-link sequence runs
        /// under a lock on Polygons. Returns the stored entry, which is a copy and not newPolygon
        /// itself, or null on null input or a failed insert.
        /// </summary>
        public PolygonSettings addExtPolygon(PolygonSettings newPolygon, SensorSettings s)
        {
            if (newPolygon == null || s == null)
            {
                return null;
            }
            lock (Polygons)
            {
                PolygonSettings i = findPolygon(newPolygon, s);
                if (i == null)
                {
                    // neues Polygon anlegen
                    newPolygon.Key = findNextKey(Polygons.Keys);
                    // addPolygon stores a copy under the new key; newPolygon's Key is set before
                    // the call because the copy is stored under that key.
                    addPolygon(newPolygon);
                    // addPolygon catches its own exceptions, so a failed insert shows up only as
                    // the key being absent from Polygons.
                    if (!validPolygonKey(newPolygon.Key))
                    {
                        return null;
                    }
                    i = Polygons[newPolygon.Key];
                }
                // Both link lists are guarded with Contains, so repeated calls for the same sensor
                // and polygon add no duplicate keys.
                if (!i.Sensors.Contains(s.Key))
                {
                    if (!s.Polygons.Contains(i.Key))
                    {
                        s.Polygons.Add(i.Key);
                    }
                    i.Sensors.Add(s.Key);
                }
                // Covers a polygon that already lists the sensor while the sensor does not yet
                // list the polygon key.
                if (!s.Polygons.Contains(i.Key))
                {
                    s.Polygons.Add(i.Key);
                }
                return i;
            }
        }
        /// <summary>
        /// Stores a copy of polygonData under its Key, replacing any entry already held under that
        /// key; an exception is caught and passed to ErrorManager.
        /// </summary>
        internal void addPolygon(PolygonSettings polygonData)
        {
            try
            {
                PolygonSettings newPolygon = new PolygonSettings();
                polygonData.CopyTo(newPolygon);
                Polygons[polygonData.Key] = newPolygon;
            }
            catch (Exception ex)
            {
                ErrorManager.Instance.HandleException("Creating new Polygon failed: ", ex, SwitchLevel.Error, true);
            }
        } // addPolygon()
        /// <summary>
        /// Copies TISF polygons into the TMConfigurator sensor settings; only sensors present in
        /// both models are touched, and their polygon lists are rebuilt from scratch.
        /// </summary>
        public static void SynchronizePolygons(TMConfiguratorSettings settings, TISFSettings tisf)
        {
            foreach (SpecificSensorSettings sss in settings.SensorSettings.Values)
            {
                if (tisf.Sensors.ContainsKey(sss.Key))
                {
                    sss.PolygonSettings.PolygonList.Clear();
                    SensorSettings s = tisf.Sensors[sss.Key];
                    sss.PolygonSettings.GeneralTargetFlagsNoPolygon = s.GeneralTargetFlag;
                    sss.PolygonSettings.GeneralTrackFlagsNoPolygon = s.GeneralTrackFlag;
                    // Priority counts down from the number of linked keys in list order, and only
                    // added polygons use a value. Keys [7,2,9] with key 2 invalid give 7 priority
                    // 3 and 9 priority 2.
                    uint priority = Convert.ToUInt32(s.Polygons.Count);
                    foreach (int polyKey in s.Polygons)
                    {
                        if (tisf.validPolygonKey(polyKey))
                        {
                            Polygon p = getPolygon(tisf.Polygons[polyKey], s);
                            // priority starts at the key count and drops at most once per key, so
                            // it is at least 1 before each add.
                            if (priority > 0)
                            {
                                p.Priority = priority;
                                priority--;
                            }
                            sss.PolygonSettings.PolygonList.Add(p);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Copies TMConfigurator polygons back into TISF. Existing TISF polygons and links are
        /// never removed here, only added or reused through addExtPolygon. Priority is not carried
        /// back, because getPolygon does not copy it.
        /// </summary>
        public static void SynchronizePolygons(TISFSettings tisf, TMConfiguratorSettings settings)
        {
            foreach (SpecificSensorSettings sss in settings.SensorSettings.Values)
            {
                if (tisf.Sensors.ContainsKey(sss.Key))
                {
                    SensorSettings s = tisf.Sensors[sss.Key];
                    s.GeneralTargetFlag = sss.PolygonSettings.GeneralTargetFlagsNoPolygon;
                    s.GeneralTrackFlag = sss.PolygonSettings.GeneralTrackFlagsNoPolygon;
                    foreach (Polygon p in sss.PolygonSettings.PolygonList)
                    {
                        // getPolygon converts the points with the sensor before addExtPolygon
                        // looks for an existing match, so a polygon shared by several sensors can
                        // resolve to one stored entry.
                        tisf.addExtPolygon(getPolygon(p, s), s);
                    }
                }
            }
        }
        #endregion Polygons
        #region BGI/LocationImage
        /// <summary>
        /// Fills the background image settings from the TISF location image. Position type,
        /// relative-path flag, online mode and visibility are always forced to the same values.
        /// </summary>
        public static void Synchronize(BackGroundImageSettings BGI, LocationImageSettings LocationImage)
        {
            BGI.PositionType = BackGroundImageSettings.BGIPositionsTypes.BottomRight;
            string absPath = FileUtil.GetAbsolutePath(LocationImage.ImageFile);
            BGI.RelativeImagePath = true;
            // Paths are compared in absolute form so that relative and absolute spellings of the
            // same file do not cause a rewrite.
            if (FileUtil.GetAbsolutePath(BGI.ImageFile) != absPath)
            {
                BGI.ImageFile = absPath;
            }
            // Angle and pixels-per-metre are compared with a 0.0001 tolerance: 90.00005 against 90
            // counts as equal and is not written.
            if (!CalcUtil.isEqual(BGI.RotationAngle, LocationImage.Orientation, 0.0001F))
            {
                BGI.RotationAngle = LocationImage.Orientation;
            }
            BGI.PositionX = LocationImage.Position.X;
            BGI.PositionY = LocationImage.Position.Y;
            if (!CalcUtil.isEqual(BGI.PixelPerMeter, (float)LocationImage.ppm, 0.0001F))
            {
                BGI.PixelPerMeter = (float)LocationImage.ppm;
            }
            BGI.OnlineMode = false;
            BGI.Opacity = LocationImage.Opacity;
            BGI.ShowImage = true;
        }
        /// <summary>
        /// Reverse direction: the location image keeps a relative path, while Position and Opacity
        /// are always overwritten.
        /// </summary>
        public static void Synchronize(LocationImageSettings LocationImage, BackGroundImageSettings BGI)
        {
            if (FileUtil.RelativePath(BGI.ImageFile) != LocationImage.ImageFile)
            {
                LocationImage.ImageFile = FileUtil.RelativePath(BGI.ImageFile);
            }
            if (!CalcUtil.isEqual(BGI.RotationAngle, LocationImage.Orientation, 0.0001F))
            {
                LocationImage.Orientation = BGI.RotationAngle;
            }
            LocationImage.Position = new PointF(BGI.PositionX, BGI.PositionY);
            if (!CalcUtil.isEqual(BGI.PixelPerMeter, (float)LocationImage.ppm, 0.0001F))
            {
                LocationImage.ppm = BGI.PixelPerMeter;
            }
            LocationImage.Opacity = BGI.Opacity;
        }
        #endregion BGI/LocationImage
        #region TMIBs
        /// <summary>
        /// Updates one TMIB entry in the TMConfigurator settings; nothing happens unless the key
        /// exists in both models.
        /// </summary>
        public static void SynchronizeTMIB(TMConfiguratorSettings settings, TISFSettings tisf, int key)
        {
            if (!settings.TMIBSensorSettings.ContainsKey(key) || !tisf.validTMIBKey(key))
            {
                return;
            }
            _synchronizeTMIB(settings, tisf, key);
        }
        /// <summary>
        /// Removes TMConfigurator TMIB entries that TISF no longer has and updates the rest; TISF
        /// boxes missing in settings are not added here.
        /// </summary>
        public static void SynchronizeTMIBs(TMConfiguratorSettings settings, TISFSettings tisf)
        {
            // ToList takes a snapshot because RemoveTMIB changes the dictionary being walked, and
            // changing a Dictionary while enumerating it throws.
            foreach (SpecificSensorSettings sss in settings.TMIBSensorSettings.Values.ToList())
            {
                if (!tisf.TMIBs.ContainsKey(sss.Key))
                {
                    settings.RemoveTMIB(sss.Key);
                }
                else
                {
                    SynchronizeTMIB(settings, tisf, sss.Key);
                }
            }
        }
        /// <summary>
        /// Sets identity fields on the existing entry, including BusNr from tisf.Bus, then copies
        /// the detailed TMIB values; the caller must have checked that the key exists in both
        /// dictionaries.
        /// </summary>
        private static void _synchronizeTMIB(TMConfiguratorSettings settings, TISFSettings tisf, int key)
        {
            SpecificSensorSettings sss = settings.TMIBSensorSettings[key];
            TMIBSettings tmib = tisf.TMIBs[key];
            sss.Key = key;
            sss.BusNr = tisf.Bus(tmib);
            sss.SensorID = (int) tmib.DeviceID;
            sss.isTMIBSensor = true;
            sss.Name = tmib.HMIName;
            sss.UnitType = tmib.UnitType;
            sss.CommunicationType = CommunicationType.RESERVED;
            _synchronizeTMIB(sss.TMIBSettings, tmib, tisf.TMIBServer, tisf);
        }
        /// <summary>
        /// Copies per-box values from tmib and server-wide values from the TMIB server and Moxa
        /// topology, so every box receives the same subnet, gateway and target address.
        /// tisf.Topology.MoxaConnectionSettings must be a MoxaOnCellConnectionSettings, or the
        /// casts throw InvalidCastException.
        /// </summary>
        private static void _synchronizeTMIB(SmartFrame.Modules.View.TMConfigurator.Settings.TMIBSettings tmibSettings, TMIBSettings tmib, TMIBServerSettings server, TISFSettings tisf)
        {
            // The cast to ushort means a count above 65535 wraps instead of failing.
            tmibSettings.NumberOfConnectedUMRRs = (ushort)tmib.Sensors.Count;
            tmibSettings.TmibServerMode = tmib.IsServer;
            tmibSettings.TmibIPAddress = tmib.NetworkAddress.Addr;
            tmibSettings.SubnetMask = server.SubnetMask.ToString();
            tmibSettings.GatewayIPAddress = server.Gateway.ToString();
            tmibSettings.TargetIPAddress = ((MoxaOnCellConnectionSettings)tisf.Topology.MoxaConnectionSettings).NetworkAddress.ToString();
            tmibSettings.TargetPort = ((MoxaOnCellConnectionSettings)tisf.Topology.MoxaConnectionSettings).Port;
            tmibSettings.TMIBDeviceID = tmib.DeviceID;
            tmibSettings.NemaTS1Active = tmib.NemaTS1Active;
            tmibSettings.NemaTS2Active = tmib.NemaTS2Active;
            tmibSettings.InvertGPIO = tmib.InvertGPIO;
            tmibSettings.BiuActivateStates = tmib.BiuActiveStates;
            tmibSettings.LEDDisplayPage = tmib.LEDDisplayPage;
            tmibSettings.RelayAssignmentGPIO = tmib.RelayAssignmentGPIO;
            tmibSettings.RelayAssignmentSDLC = tmib.RelayAssignmentSDLC;
            // The enum arrays become plain int arrays; getTMIB(SpecificSensorSettings) turns them
            // back element by element with Array.ConvertAll.
            tmibSettings.InterfaceConfigurations = tmib.InterfaceConfigurations.Cast<int>().ToArray();
            tmibSettings.ChannelBaudrates = tmib.ChannelBaudRates.Cast<int>().ToArray();
            tmibSettings.ChannelTransmitModes = tmib.ChannelTransmitModes.Cast<int>().ToArray();
        }
        /// <summary>
        /// Builds a new TMConfigurator entry from a TISF box, with the connected sensor keys sorted
        /// ascending; returns null for a null box.
        /// </summary>
        private static SpecificSensorSettings getTMIB(TMIBSettings tmib, TISFSettings tisf)
        {
            if (tmib == null)
            {
                return null;
            }
            SpecificSensorSettings sss = new SpecificSensorSettings()
            {
                Key = tmib.Key,
                BusNr = tisf.Bus(tmib),
                SensorID = (int) tmib.DeviceID,
                UnitType = tmib.UnitType,
                isTMIBSensor = true
            };
            sss.ConnectedSensors.AddRange(tmib.Sensors.OrderBy(a => a));
            _synchronizeTMIB(sss.TMIBSettings, tmib, tisf.TMIBServer, tisf);
            return sss;
        }
        /// <summary>
        /// Builds a TISF box from a TMConfigurator entry; returns null for null or for an entry not
        /// marked as a TMIB sensor.
        /// </summary>
        private static TMIBSettings getTMIB(SpecificSensorSettings sss)
        {
            if (sss == null || !sss.isTMIBSensor)
            {
                return null;
            }
            TMIBSettings tmib = new TMIBSettings();
            tmib.Key = sss.Key;
            SmartFrame.Modules.View.TMConfigurator.Settings.TMIBSettings tmibSettings = sss.TMIBSettings;
            tmib.DeviceID = tmibSettings.TMIBDeviceID;
            // Only device IDs 48 to 51 are kept; any other value is replaced by the key, so ID 0
            // with key 49 becomes 49, while ID 50 stays 50. Convert.ToUInt16 throws
            // OverflowException for a negative key or one above 65535.
            if (48 > tmib.DeviceID || 52 <= tmib.DeviceID)
            {
                tmib.DeviceID = Convert.ToUInt16(sss.Key);
            }
            // HMIConverter receives the current address as a second argument alongside the text
            // from TargetIPAddress.
            tmib.NetworkAddress = HMIConverter.getNetworkAddress(tmibSettings.TargetIPAddress, tmib.NetworkAddress);
            tmib.InterfaceConfigurations = Array.ConvertAll(tmibSettings.InterfaceConfigurations, a => (TMIBSettings.InterfaceConfiguration)a);
            tmib.ChannelBaudRates = Array.ConvertAll(tmibSettings.ChannelBaudrates, a => (TMIBSettings.BaudRates)a);
            tmib.ChannelTransmitModes = Array.ConvertAll(tmibSettings.ChannelTransmitModes, a => (TMIBSettings.DuplexMode)a);
            tmib.NemaTS1Active = tmibSettings.NemaTS1Active;
            tmib.NemaTS2Active = tmibSettings.NemaTS2Active;
            tmib.InvertGPIO = tmibSettings.InvertGPIO;
            tmib.BiuActiveStates = tmibSettings.BiuActivateStates;
            tmib.LEDDisplayPage = tmibSettings.LEDDisplayPage;
            tmib.RelayAssignmentGPIO = tmibSettings.RelayAssignmentGPIO;
            tmib.RelayAssignmentSDLC = tmibSettings.RelayAssignmentSDLC;
            tmib.Sensors.AddRange(sss.ConnectedSensors);
            return tmib;
        }

        /// <summary>
        /// Writes TMConfigurator TMIB entries into TISF by key, overwriting boxes with the same
        /// key; TISF boxes absent from settings are kept.
        /// </summary>
        public static void SynchronizeTMIBs(TISFSettings tisf, TMConfiguratorSettings settings)
        {
            tisf.TMIBServer.SaveValuesAfterSending = settings.SaveValuesAfterSending;
            bool tmibSettingsDone = false;
            foreach (SpecificSensorSettings sss in settings.TMIBSensorSettings.Values)
            {
                // At most 4 boxes are taken over; a box with a new key beyond that count reports an
                // error and the remaining boxes are skipped.
                if (tisf.TMIBs.Count >= 4 && !tisf.TMIBs.ContainsKey(sss.Key))
                {
                    ErrorManager.Instance.HandleError(string.Format(Properties.Resources.str_TISF_ConvertExceedMaxNrTMIBs, 4), SwitchLevel.Error);
                    return;
                }
                // Server-wide values are taken from the first entry whose server sync succeeds;
                // once that returns true, later boxes no longer change the server settings.
                if (!tmibSettingsDone)
                {
                    tmibSettingsDone = SynchronizeTMIBServer(tisf.TMIBServer, tisf, sss.TMIBSettings);
                }
                // Entries not flagged as TMIB sensors give null and are skipped, yet they can
                // still be the ones that supplied the server settings above.
                TMIBSettings tmib = getTMIB(sss);
                if (tmib != null)
                {
                    tisf.TMIBs[tmib.Key] = tmib;
                }
            }
        }

        /// <summary>
        /// Writes subnet, gateway and Moxa target address and port from one box's settings. Any
        /// exception makes it return false so the next box is tried; assignments made before the
        /// exception stay in place.
        /// </summary>
        private static bool SynchronizeTMIBServer(TMIBServerSettings server, TISFSettings tisf, SmartFrame.Modules.View.TMConfigurator.Settings.TMIBSettings tmibSettings)
        {
            try
            {
                server.SubnetMask = HMIConverter.getIPAddress(tmibSettings.SubnetMask, server.SubnetMask);
                server.Gateway = HMIConverter.getIPAddress(tmibSettings.GatewayIPAddress, server.Gateway);
                ((MoxaOnCellConnectionSettings)tisf.Topology.MoxaConnectionSettings).NetworkAddress =
                    HMIConverter.getNetworkAddress(tmibSettings.TargetIPAddress, ((MoxaOnCellConnectionSettings)tisf.Topology.MoxaConnectionSettings).NetworkAddress);
                ((MoxaOnCellConnectionSettings)tisf.Topology.MoxaConnectionSettings).Port = tmibSettings.TargetPort;
                return true;
            }
            catch
            {
            }
            return false;
        }
        #endregion TMIBs
        /// TMConfiguratorSettings übernehmen
        public static TMConfiguratorSettings CreateTMConfiguratorSettings(Dictionary<string, object> settingsList)
        {
            // Rebuilds a TMConfigurator settings object from a raw settings dictionary by running
            // the import steps in order: entry, merge, then completed and finalized. Returns null
            // for null input or when any step throws.
            if (settingsList == null)
            {
                return null;
            }
            TMConfiguratorSettings settings = new TMConfiguratorSettings();
            try
            {
                SmartFrame.App.Settings.BaseSettings baseSettings = settings;
                ModuleSettings moduleSettings = settings;
                moduleSettings.OnImportEntry();
                // An existing InterfaceInfoList entry in the caller's dictionary is replaced by
                // the new settings' own list before the merge; this changes the dictionary passed
                // in.
                if (settingsList.ContainsKey("InterfaceInfoList"))
                {
                    settingsList["InterfaceInfoList"] = ((IOModuleSettings)settings).InterfaceInfoList;
                }
                Dictionary<string, object> mergedSettings = moduleSettings.OnImportMerge(settingsList);
                // The merge result is used when it is not null; otherwise the raw dictionary
                // becomes the settings list.
                baseSettings.SettingsList = mergedSettings != null ? mergedSettings : settingsList;
                moduleSettings.OnImportCompleted();
                moduleSettings.OnImportFinalized();
            }
            catch
            {
                settings = null;
            }
            return settings;
        }
        /// <summary>
        /// Applies fixed display and mode values to TMConfigurator settings created for this
        /// module; the TMIB tab is shown only when TISF has at least one box.
        /// </summary>
        public static void ManipulateTMCSettings(TMConfiguratorSettings settings, TMEMConfiguratorSettings source)
        {
            TISFSettings tisf = source.TISF;
            ((TargetDrawSettings)settings).BackgroundColor = Color.DimGray;
            settings.EnableMultipleSensorSettings = true;
            settings.IsCoProcessorEnabled = false;
            settings.ShowTMIBTab = tisf.TMIBs.Count() > 0;
            settings.SupportedTrackingGeneration = TMConfiguratorSettings.SupportedTrackingGenerations.Gen1;
            settings.TMCMode = TMCModes.CREATE; ;
            ((TargetDrawSettings)settings).SensorDrawing = new List<SensorDrawingSettings>(((TargetDrawSettings)source).SensorDrawing);
            settings.UsePersistenceDurationPreset = source.UsePersistenceDurationPreset;
        }

        /// <summary>
        /// Reduces lane segments with 7 or 8 points to 6, removing the matching nodes from the
        /// lane, and raises one warning for each lane where a segment had more than 6 points. Every
        /// lane's Segments is replaced by the rebuilt list, even if nothing changed.
        /// </summary>
        private void SplinePointsCheckSetWarning()
        {
            foreach (LaneSettings lane in Lanes.Values)
            {
                ObservableList<LaneSegment> newSegments = new ObservableList<LaneSegment>();
                bool removed = false;
                foreach (LaneSegment segment in lane.Segments)
                {
                    // LaneSegment is a struct: newSegment is a copy, so removals from it leave
                    // segment and its indices unchanged.
                    LaneSegment newSegment = segment;
                    if (segment.Count > 6)
                    {
                        // For 8 points, original index 2 is removed first; original index 5 then
                        // sits at index 4 in newSegment, while segment keeps its indices, so the
                        // result keeps original points 0,1,3,4,6,7.
                        if (segment.Count == 8)
                        {
                            // 2nd and 5th Node have to be removed. take care of e.g. 0,1.2,3,4,5,6,7
                            Int32 node = lane.findNodeNo(segment[2]);
                            lane.Nodes.RemoveAt(node);
                            newSegment.RemoveAt(2);

                            node = lane.findNodeNo(segment[5]);
                            lane.Nodes.RemoveAt(node);
                            newSegment.RemoveAt(4);
                        }
                        // For 7 points, index 3 is removed from both the lane nodes and
                        // newSegment, leaving original points 0,1,2,4,5,6.
                        if (segment.Count == 7)
                        {
                            // 4th Node has to be removed. take care of e.g. 0,1.2,3,4,5,6
                            Int32 node = lane.findNodeNo(segment[3]);
                            lane.Nodes.RemoveAt(node);
                            newSegment.RemoveAt(3);
                        }
                        // The flag is set for any count above 6, while only counts 7 and 8 are
                        // reduced.
                        removed = true;
                    }
                    newSegments.Add(newSegment);
                }
                lane.Segments = newSegments;
                if (removed)
                {
                    // The application's error switch level is set to Warning for this one call and
                    // then restored to its previous value.
                    SwitchLevel i = SettingsManager.Instance.AppSettings.ErrorManagerSwitchLevel;
                    SettingsManager.Instance.AppSettings.ErrorManagerSwitchLevel = SwitchLevel.Warning;
                    ErrorManager.Instance.HandleError(string.Format(SmartFrame.App.Properties.Resources.warn_LoadingFileSplinePoints, System.Array.Empty<object>()), SwitchLevel.Warning);
                    SettingsManager.Instance.AppSettings.ErrorManagerSwitchLevel = i;
                }
            }
        }
        #endregion public TISF-Settings methods
        #region static help methods
        /// <summary>
        /// Comparison delegates for List.Sort; each orders by Key ascending, and the camera helper
        /// orders by VideoChannelID instead.
        /// </summary>
        internal static int CompareLanesByKey(LaneSettings o1, LaneSettings o2)
        {
            return o1.Key.CompareTo(o2.Key);
        }
        internal static int CompareSensorsByKey(SensorSettings o1, SensorSettings o2)
        {
            return o1.Key.CompareTo(o2.Key);
        }
        internal static int ComparePolygonsByKey(PolygonSettings o1, PolygonSettings o2)
        {
            return o1.Key.CompareTo(o2.Key);
        }
        internal static int CompareTriggersByKey(TriggerSettings o1, TriggerSettings o2)
        {
            return o1.Key.CompareTo(o2.Key);
        }
        internal static int CompareMLinesByKey(MeasureZoneSettings o1, MeasureZoneSettings o2)
        {
            return o1.Key.CompareTo(o2.Key);
        }
        internal static int CompareZonesByKey(ZoneSettings o1, ZoneSettings o2)
        {
            return o1.Key.CompareTo(o2.Key);
        }
        internal static int CompareCamerasByChannel(CameraSettings o1, CameraSettings o2)
        {
            return o1.VideoChannelID.CompareTo(o2.VideoChannelID);
        }
        #endregion static help methods
        #region member help methods
        /// <summary>
        /// Returns at most 8 lanes, the default cap for the overload below.
        /// </summary>
        public List<LaneSettings> LanesOfSensor(int Key)
        {
            return LanesOfSensor(Key, 8);
        }
        /// <summary>
        /// Collects lanes that a sensor reaches through triggers and statistics entries, removes
        /// duplicates, sorts them by key and keeps the first MaxNumber. MaxNumber must not be
        /// negative, or RemoveRange throws.
        /// </summary>
        public List<LaneSettings> LanesOfSensor(int Key, int MaxNumber)
        {
            List<LaneSettings> loSensor = new List<LaneSettings>();
            // E/R
            foreach (TriggerSettings ts in Trigger.Values)
            {
                // Only entries with no valid lane key of their own but a valid measuring zone
                // count; the lane is taken from that zone.
                if (ts.Sensor == Key && !validLaneKey(ts.Lane) && validZoneKey(ts.MeasLine))
                {
                    Int32 lane = Zones[ts.MeasLine].Lane;
                    if (validLaneKey(lane))
                    {
                        LaneSettings ls = Lanes[lane];
                        if (!loSensor.Contains(ls))
                        {
                            loSensor.Add(ls);
                        }
                    }
                }
            }
            foreach (StatisticsSettings ss in Statistics.Values)
            {
                if (ss.Sensor == Key && !validLaneKey(ss.Lane) && validZoneKey(ss.MeasLine))
                {
                    Int32 lane = Zones[ss.MeasLine].Lane;
                    if (validLaneKey(lane))
                    {
                        LaneSettings ls = Lanes[lane];
                        if (!loSensor.Contains(ls))
                        {
                            loSensor.Add(ls);
                        }
                    }
                }
            }
            loSensor.Sort(CompareLanesByKey);
            // With lanes keyed 1 to 10 and MaxNumber 8, keys 9 and 10 are dropped, because the cut
            // happens after sorting.
            if (loSensor.Count > MaxNumber)
            {
                loSensor.RemoveRange(MaxNumber, loSensor.Count - MaxNumber);
            }
            return loSensor;
        }
        /// <summary>
        /// Inverse of LanesOfSensor: finds the sensors of triggers and statistics whose measuring
        /// zone lies on the given lane, without duplicates, sorted by key and with no count limit.
        /// </summary>
        public List<SensorSettings> SensorsOfLane(int Key)
        {
            List<SensorSettings> srSensor = new List<SensorSettings>();
            // E/R
            foreach (TriggerSettings ts in Trigger.Values)
            {
                // The same rule applies as in LanesOfSensor: an entry's own Lane must be invalid
                // and its zone's lane must equal Key, and only valid sensor keys are kept.
                if (!validLaneKey(ts.Lane) && validZoneKey(ts.MeasLine)
                    && Zones[ts.MeasLine].Lane == Key && validSensorKey(ts.Sensor))
                {
                    SensorSettings ss = Sensors[ts.Sensor];
                    if (!srSensor.Contains(ss))
                    {
                        srSensor.Add(ss);
                    }
                }
            }
            foreach (StatisticsSettings ss in Statistics.Values)
            {
                if (!validLaneKey(ss.Lane) && validZoneKey(ss.MeasLine)
                    && Zones[ss.MeasLine].Lane == Key && validSensorKey(ss.Sensor))
                {
                    SensorSettings s = Sensors[ss.Sensor];
                    if (!srSensor.Contains(s))
                    {
                        srSensor.Add(s);
                    }
                }
            }
            srSensor.Sort(CompareSensorsByKey);
            return srSensor;
        }
        #endregion member help methods
        /// <summary>
        /// Compares only the DirectionNotDefined flags of the two lanes.
        /// </summary>
        internal static bool areEqualBothDirection(LaneSettings l1, LaneSettings l2)
        {
            return (l1.DirectionNotDefined == l2.DirectionNotDefined);
        }
        // Pr³fen ob alle übereinstimmten Punkte von der ersten zur letzten Liste mit vertauschter Reihenfolge sind
        internal static bool areEqualNodes(List<List<PointF>> ll1, List<List<PointF>> ll2, bool bothDir)
        {
            // Segment count and each segment's point count must match. A point matches when the
            // sum of its X and Y differences is at most 0.8; with bothDir it may instead match the
            // mirrored index in the same segment.
            if (ll1.Count != ll2.Count)
            {
                return false;
            }
            for (int i = 0; i < ll1.Count; i++)
            {
                if (ll1[i].Count != ll2[i].Count)
                {
                    return false;
                }
                for (int j = 0; j < ll1[i].Count; j++)
                {
                    if (Math.Abs(ll1[i][j].X - ll2[i][j].X) + Math.Abs(ll1[i][j].Y - ll2[i][j].Y) > 0.8)
                    {
                        if (!bothDir)
                        {
                            return false;
                        }
                        // Example: [(0,0),(10,0)] against [(10,0),(0,0)]: at j=0 the difference is
                        // 10, the mirrored index 1 holds (0,0), so the point matches. Each point
                        // is checked on its own, so mixed orders can also pass.
                        int invIndex = ll2[i].Count - 1 - j;
                        if (Math.Abs(ll1[i][j].X - ll2[i][invIndex].X) + Math.Abs(ll1[i][j].Y - ll2[i][invIndex].Y) > 0.8)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }
        // check if two LaneSettings are equals excluding the AssociatedKeys
        internal static bool areEqual(LaneSettings l1, LaneSettings l2)
        {
            // A null on either side always counts as unequal.
            if ((l1 == null) || (l2 == null))
            {
                return false;
            }
            /// don't check Key == l2.Key, as the Lane could be different as 
            /// long as both point to the same zone
            if ((l1.TrafficType != l2.TrafficType) ||
                ((Math.Abs(l1.Width - l2.Width) > 0.3F) && (l1.loadedSpline == l2.loadedSpline)) ||
                (l1.Nodes.Count != l2.Nodes.Count || l1.Segments.Count != l2.Segments.Count ||
                !areEqualBothDirection(l1, l2)))
            {
                return false;
            }
            // Points are compared in travel order; reversed order is accepted when either lane has
            // an undefined direction. The width check above counts only when both lanes have the
            // same loadedSpline value.
            List<List<PointF>> ll1 = getPointsOfDirection(l1);
            List<List<PointF>> ll2 = getPointsOfDirection(l2);
            return (areEqualNodes(ll1, ll2, l1.DirectionNotDefined || l2.DirectionNotDefined));
        }
        /// <summary>
        /// Returns one point list per segment in travel order, resolving each node key to its
        /// position with findNode.
        /// </summary>
        internal static List<List<PointF>> getPointsOfDirection(LaneSettings ls)
        {
            List<List<PointF>> l = new List<List<PointF>>();
            for (int i = 0; i < ls.Segments.Count; i++)
            {
                List<PointF> lp = new List<PointF>();
                l.Add(lp);
                // swapDir is true when DirectionReversed and Swapped are equal: both false gives a
                // reversed list, and either one true alone keeps stored order.
                bool swapDir = (!ls.DirectionReversed) ^ ls.Segments[i].Swapped;
                int j = 0;
                while (j < ls.Segments[i].Count)
                {
                    LanePoint np = ls.findNode(ls.Segments[i][j]);
                    // Stops at the first unresolved node, so a list can be shorter than its
                    // segment; areEqualNodes then sees the different length.
                    if (np.isEmpty)
                    {
                        break;
                    }
                    if (swapDir)
                    {
                        // Inserting at the front builds the list in reversed order.
                        lp.Insert(0, np.Position);
                    }
                    else 
                    {
                        lp.Add(np.Position);
                    }
                    j++;
                }
            }
            return l;
        }
    }
}
