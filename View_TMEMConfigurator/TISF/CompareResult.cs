/*
 * Collects the outcome of comparing two configurations: the Needs flags name the reloads a
 * difference calls for, and the HasEqual flags say which sections matched. Equality flags start
 * true and reload flags start false, so a fresh result means "identical, no reset". Merge folds
 * another result into this one, normally or in reverse depending on its type, and the derived
 * properties sum up the flags.
 */
namespace SmartFrame.Modules.View.TMEMConfigurator.TISF
{ 
    using System.Diagnostics;

    [DebuggerDisplay("Needs Reset: {AnyResetNeeded} - All Equal: {AreAllSettingsEqual}")]
    public class CompareTISFResult
    {
        /// <summary>
        /// Indicates a change that need an Reset of the Video (like Beam, Filter, Detection Map or Background Image)
        /// </summary>
        public bool NeedsBeamReinit { get; set; }

        /// <summary>
        /// Indicates a change that need an Reset of the CAN Configuration
        /// </summary>
        public bool NeedsCANSpecReload { get; set; }
        /// <summary>
        /// Indicates a change that need an Reset of an Oncell Hardware Module
        /// </summary>
        public bool NeedsHWDevicesReinit { get; set; }
        /// <summary>
        /// Indicates a change that need a Reload of the Map
        /// </summary>
        public bool NeedsMapReload { get; set; }
        /// <summary>
        /// ReInit needed for Video
        /// </summary>
        public bool NeedsVideoReinit { get; set; }

        /// <summary>
        /// NeedsVideoReinit is left out here, so a result with only that flag set reports no reset.
        /// </summary>
        public bool AnyResetNeeded
        {
            get
            {
                return NeedsBeamReinit ||
                        NeedsCANSpecReload ||
                        NeedsHWDevicesReinit ||
                        NeedsMapReload;
            }
        }

        /// <summary>
        /// Each equality flag starts true, so a section that is never compared counts as equal.
        /// </summary>
        public bool HasEqualLanes { get; set; } = true;
        public bool HasEqualLocations { get; set; } = true;
        public bool HasEqualMeasureZones { get; set; } = true;
        public bool HasEqualPolygones { get; set; } = true;
        public bool HasEqualRelays { get; set; } = true;
        public bool HasEqualSensors { get; set; } = true;
        public bool HasEqualServerSettings { get; set; } = true;
        public bool HasEqualStatistics { get; set; } = true;
        public bool HasEqualTMIBs { get; set; } = true;
        public bool HasEqualTopologies { get; set; } = true;
        public bool HasEqualTriggers { get; set; } = true;
        public bool HasEqualCameras { get; set; } = true;
        public bool HasEqualSensorFrequencySettings { get; set; } = true;
        public bool HasEqualSensorPolygonSettings { get; set; } = true;
        public bool HasEqualSensorStatisticsSettings { get; set; } = true;

        /// <summary>
        /// Groups the server settings flag with the sensor frequency, polygon and statistics flags.
        /// </summary>
        public bool AreAllSensorIndividualSettingsEqual
        {
            get { return HasEqualServerSettings && HasEqualSensorPolygonSettings && HasEqualSensorFrequencySettings && HasEqualSensorStatisticsSettings; }
        }

        /// <summary>
        /// HasEqualServerSettings and the three sensor flags enter only through
        /// AreAllSensorIndividualSettingsEqual; no Needs flag plays any part.
        /// </summary>
        public bool AreAllSettingsEqual
        {
            get
            {
                return HasEqualLanes
                    && HasEqualLocations
                    && HasEqualMeasureZones
                    && HasEqualPolygones
                    && HasEqualRelays
                    && HasEqualSensors
                    && HasEqualStatistics
                    && HasEqualTMIBs
                    && HasEqualTopologies
                    && HasEqualTriggers
                    && HasEqualCameras
                    && AreAllSensorIndividualSettingsEqual;
            }
        }

        /// <summary>
        /// A null other changes nothing. A normal merge gathers results: a reload flag becomes true
        /// if either result needs it, and an equality flag stays true only if both are equal.
        /// </summary>
        public void Merge(CompareTISFResult other)
        {
            if (other == null)
                return;

            // An InvertedCompareTISFResult is applied in reverse: each reload flag it sets is
            // cleared here, and each equality flag it reports false is set true here. E.g. with
            // HasEqualLanes false on both sides, the reverse merge makes it true, while the normal
            // merge keeps it false.
            if (other is InvertedCompareTISFResult)
            {
                NeedsBeamReinit &= !other.NeedsBeamReinit;
                NeedsCANSpecReload &= !other.NeedsCANSpecReload;
                NeedsHWDevicesReinit &= !other.NeedsHWDevicesReinit;
                NeedsMapReload &= !other.NeedsMapReload;
                NeedsVideoReinit &= !other.NeedsVideoReinit;

                HasEqualLanes |= !other.HasEqualLanes;
                HasEqualLocations |= !other.HasEqualLocations;
                HasEqualMeasureZones |= !other.HasEqualMeasureZones;
                HasEqualPolygones |= !other.HasEqualPolygones;
                HasEqualRelays |= !other.HasEqualRelays;
                HasEqualSensors |= !other.HasEqualSensors;
                HasEqualServerSettings |= !other.HasEqualServerSettings;
                HasEqualStatistics |= !other.HasEqualStatistics;
                HasEqualTMIBs |= !other.HasEqualTMIBs;
                HasEqualTopologies |= !other.HasEqualTopologies;
                HasEqualTriggers |= !other.HasEqualTriggers;
                HasEqualCameras |= !other.HasEqualCameras;
                HasEqualSensorFrequencySettings |= !other.HasEqualSensorFrequencySettings;
                HasEqualSensorPolygonSettings |= !other.HasEqualSensorPolygonSettings;
                HasEqualSensorStatisticsSettings |= !other.HasEqualSensorStatisticsSettings;
            }
            else
            {
                NeedsBeamReinit |= other.NeedsBeamReinit;
                NeedsCANSpecReload |= other.NeedsCANSpecReload;
                NeedsHWDevicesReinit |= other.NeedsHWDevicesReinit;
                NeedsMapReload |= other.NeedsMapReload;
                NeedsVideoReinit |= other.NeedsVideoReinit;

                HasEqualLanes &= other.HasEqualLanes;
                HasEqualLocations &= other.HasEqualLocations;
                HasEqualMeasureZones &= other.HasEqualMeasureZones;
                HasEqualPolygones &= other.HasEqualPolygones;
                HasEqualRelays &= other.HasEqualRelays;
                HasEqualSensors &= other.HasEqualSensors;
                HasEqualServerSettings &= other.HasEqualServerSettings;
                HasEqualStatistics &= other.HasEqualStatistics;
                HasEqualTMIBs &= other.HasEqualTMIBs;
                HasEqualTopologies &= other.HasEqualTopologies;
                HasEqualTriggers &= other.HasEqualTriggers;
                HasEqualCameras &= other.HasEqualCameras;
                HasEqualSensorFrequencySettings &= other.HasEqualSensorFrequencySettings;
                HasEqualSensorPolygonSettings &= other.HasEqualSensorPolygonSettings;
                HasEqualSensorStatisticsSettings &= other.HasEqualSensorStatisticsSettings;
            }
        }
    }

    /// <summary>
    /// Has no members of its own; its type alone selects the reverse branch of Merge.
    /// </summary>
    public class InvertedCompareTISFResult : CompareTISFResult
    {
    }
}
