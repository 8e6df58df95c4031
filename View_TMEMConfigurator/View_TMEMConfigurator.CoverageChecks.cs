/*
 * Runs the mounting coverage checks and gathers each finding as a MountingIssuesItemSource.
 * CheckCoverage reads the test list for the current working mode from settings and calls each
 * named check by reflection. The wizard-level checks walk tisf.Sensors, filter them with
 * ShallCheckSensor, append findings to contextOfWizard.CoverageIssues and return whether they
 * added any. CheckSensorCoverage runs the trigger and statistics checks for one sensor into
 * contextIW.SensorCoverageIssues. CheckElevation skips sensors that already carry a crucial issue,
 * so the order of tests in the configuration changes its result.
 */
using SmartFrame.App.Manager;
using SmartFrame.Basic;
using SmartFrame.WPF.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    partial class View_TMEMConfigurator
    {
        /// <summary>
        /// Performs check of parameters that effect beam mounting coverage.
        /// </summary>
        public void CheckCoverage()
        {
            // Without a wizard context there is no list to fill, so no test runs and coverage is
            // not marked as checked.
            if (null == contextOfWizard)
                return;

            // Each run rebuilds the list from scratch, so findings from an earlier run never carry
            // over.
            contextOfWizard.CoverageIssues.Clear();

            // The tests come from the coverage configuration for the active working mode, so a
            // mode with a different test list runs different checks.
            foreach (SmartFrame.App.Settings.Module.View.CoverageTest coverageTest in settings.GetCoverageConfiguration(settings.TISFConfiguration.workingMode).CoverageTests)
            {
                // Each test has its own try block, so one failing test is logged and the remaining
                // tests still run.
                try
                {
                    // The parameter types are taken from the runtime types of the configured
                    // arguments, so the target overload must declare exactly those types. A null
                    // argument throws at GetType and is handled by the catch below.
                    object[] methodArguments = coverageTest.GetMethodParameters();
                    System.Type[] types = new System.Type[(null != methodArguments) ? methodArguments.Length : 0];
                    for (int argIndex = 0; argIndex < types.Length; argIndex++)
                        types[argIndex] = methodArguments[argIndex].GetType();
                    // Only private or internal instance methods are searched, which is how the
                    // non-public Check* methods in this class are found. A name whose argument
                    // types match no overload returns null and leads to the warning instead.
                    System.Reflection.MethodInfo methodInfo = this.GetType().GetMethod(coverageTest.GetMethodName(), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, types, null);
                    if (methodInfo != null)
                        methodInfo.Invoke(this, methodArguments);
                    else
                        ErrorManager.Warning("Not found coverage test method: " + coverageTest.GetMethodName());
                }
                catch (System.Exception exc)
                {
                    // An exception thrown inside the invoked check reaches this handler wrapped in
                    // a TargetInvocationException.
                    ErrorManager.Instance.HandleException(exc, SmartFrame.App.Manager.SwitchLevel.Error);
                }
            }

            // Coverage is marked as checked only when no test reported anything. Otherwise the
            // accept-all entry is inserted at index 0 so it heads the issue list.
            if (0 == contextOfWizard.CoverageIssues.Count)
            {
                tisf.MarkCoverageChecked();
            }else
                contextOfWizard.CoverageIssues.Insert(0, new MountingIssuesItemSource(Properties.Resources.coverage_AcceptAll));
        }

        /// <summary>
        /// Creates the per-sensor issue list on first use. An existing list is kept, so bindings to
        /// it stay valid.
        /// </summary>
        internal void ensureSensorCoverage(int Key)
        {
            if (null!=contextIW && !contextIW.SensorCoverageIssues.ContainsKey(Key))
                contextIW.SensorCoverageIssues[Key] = new ObservableList<MountingIssuesItemSource>();
        }

        /// <summary>
        /// Refreshes the issue list of a single sensor. Unknown keys and a missing context return
        /// without touching any list.
        /// </summary>
        internal void CheckSensorCoverage(int Key)
        {
            if (null == contextIW)
                return;
            if (!tisf.validSensorKey(Key))
                return;

            ensureSensorCoverage(Key);

            // Clearing instead of replacing keeps the same ObservableList instance, so anything
            // bound to it sees the update.
            contextIW.SensorCoverageIssues[Key].Clear();

            // Trigger findings are added first and statistics findings after them, into the same
            // list.
            CheckTriggerCoverage(tisf.Sensors[Key], contextIW.SensorCoverageIssues[Key]);
            CheckStatisticsCoverage(tisf.Sensors[Key], contextIW.SensorCoverageIssues[Key]);

            // The accept-all entry is added only when at least one issue was found, and always at
            // the front.
            if (0 < contextIW.SensorCoverageIssues[Key].Count)
                contextIW.SensorCoverageIssues[Key].Insert(0, new MountingIssuesItemSource(Properties.Resources.coverage_AcceptAll));
        }

        /// <summary>
        /// An invalid key yields false before the sensor dictionary is indexed, so this overload
        /// never throws for unknown keys.
        /// </summary>
        internal bool ShallCheckSensor(int sKey)
        {
            return tisf.validSensorKey(sKey) && ShallCheckSensor(tisf.Sensors[sKey]);
        }

        internal bool ShallCheckSensor(SmartFrame.Modules.View.TMEMConfigurator.TISF.SensorSettings sensor)
        {
            // Outside Configuration mode every sensor is checked. In Configuration mode only
            // active sensors are checked.
            return sensor.IsActive || TISF.TISFConfiguration.WorkingMode.Configuration != settings.TISFConfiguration.workingMode;
        }

        /// <summary>
        /// Checks every pair of eligible sensors for frequency-band interference, then checks how
        /// many 24 GHz band sensors use each bandwidth. The result reports only the crucial pair
        /// findings.
        /// </summary>
        bool CheckInterferences()
        {
            bool found = false;
            // Holds the keys of sensors already used as the outer sensor. Each unordered pair is
            // therefore tested once, with the earlier sensor in the role of helpT.
            System.Collections.Generic.HashSet<int> interferenceChecked = new System.Collections.Generic.HashSet<int>();

            foreach (SmartFrame.Modules.View.TMEMConfigurator.TISF.SensorSettings helpT in tisf.Sensors.Values)
            {
                // The key is added before the eligibility check, so the inner loop skips helpT
                // itself and every sensor handled as helpT earlier.
                interferenceChecked.Add(helpT.Key);
                if (!ShallCheckSensor(helpT))
                    continue;

                foreach (SmartFrame.Modules.View.TMEMConfigurator.TISF.SensorSettings helpR in tisf.Sensors.Values)
                {
                    try
                    {
                        //skip self interference
                        if (!ShallCheckSensor(helpR) || interferenceChecked.Contains(helpR.Key))//already checked
                            continue;

                        // A null angle means no interference geometry for this pair, so the pair
                        // yields no finding.
                        BaseAngle interfAngle = SmartFrame.Modules.View.TMEMConfigurator.TISF.SensorSettings.getInterferenceAngle(helpR, helpT);
                        if (null == interfAngle)
                            continue;

                        // Records whether the angle between the two sensors counts as facing. A
                        // facing pair is always reported as crucial.
                        bool isRXFrontalBlock = SensorFrequencyUtil.IsFacingAngle(interfAngle?.Deg);
                        
                        // The list starts with the transmitter's unit item. If adjustFBListForGood
                        // empties it, the pair is treated as frequency-band interference.
                        List<UnitItem> unitItems = new List<UnitItem>() { helpT.UnitItem };
                        SensorFrequencyUtil.adjustFBListForGood(unitItems, helpT.UnitItem, helpR.UnitItem, interfAngle?.Deg);
                        bool isFBInterference = unitItems.Count == 0;
                        // A same-setup conflict needs interference plus an equal unit type,
                        // frequency band and PRF set.
                        bool isSameSetup = isFBInterference && (helpR.UnitType == helpT.UnitType && helpR.FrequencyBand == helpT.FrequencyBand && helpR.PRFSetID == helpT.PRFSetID);

                        if (isFBInterference)
                        {
                            // Same setup or facing gives a reported, counted finding. Other
                            // interfering pairs get only a non-crucial nearby note.
                            if (isSameSetup || isRXFrontalBlock)
                            {
                                found = true;

                                string extraText = string.Empty;
                                // Same setup wins over facing when both hold, so the text names
                                // the shared PRF set.
                                if (isSameSetup)
                                    extraText = string.Format(Properties.Resources.coverage_FBInterferencesUMRR0C_Description_addPRF, helpR.PRFSetID);
                                else if (isRXFrontalBlock)
                                    extraText = Properties.Resources.coverage_FBInterferencesUMRR0C_Description_addFacing;

                                MountingIssuesItemSource issue = new MountingIssuesItemSource(string.Format(Properties.Resources.coverage_FBInterferences_Item, helpT.HMIName, helpR.HMIName), helpT, helpR);
                                // Only the facing case is crucial. A same-setup pair that is not
                                // facing gets a non-crucial issue, although it still sets found.
                                issue.Crucial = isRXFrontalBlock;
                                issue.Description = string.Format(Properties.Resources.coverage_FBInterferencesUMRR0C_Description,
                                    helpT.HMIName,
                                    helpR.HMIName,
                                    helpR.FrequencyBand,
                                    extraText
                                    );
                                contextOfWizard.CoverageIssues.Add(issue);
                            }
                            else
                            {
                                // This branch adds a note but leaves found unchanged, so the
                                // method can return false while the list grew.
                                string txtNearby = Properties.Resources.str_Nearby;
                                string txtTheBand = Properties.Resources.str_WaveForm + helpR.FrequencyBand.ToString();

                                MountingIssuesItemSource issue = new MountingIssuesItemSource(string.Format(Properties.Resources.coverage_FBInterferences_Item, helpT.HMIName, helpR.HMIName), helpT, helpR);
                                issue.Crucial = false;
                                issue.Description = string.Format(Properties.Resources.coverage_FBInterferences_Description,
                                    helpT.HMIName,
                                    helpR.HMIName,
                                    txtNearby,
                                    Properties.Resources.str_WaveForm + helpT.FrequencyBand.ToString(),
                                    txtTheBand
                                    );
                                contextOfWizard.CoverageIssues.Add(issue);
                            }
                        }
                        
                    }
                    catch { }
                }
            }
 
            // Selects every sensor in the 24 GHz band region, whether active or not, since
            // ShallCheckSensor is not applied here.
            List<TISF.SensorSettings> sub150 = tisf.Sensors.Values.Where(a => SensorFrequencyUtil.FrequencyBandRegion.Band24GHz == SensorFrequencyUtil.getFrequencyBandRegion(a.SensorType)).ToList();
            if (sub150.Any())
            {
                int count150 = sub150.Count(a => SmartFrame.Bandwidth._150MHz == a.Bandwidth);
                int count75 = sub150.Count(a => SmartFrame.Bandwidth._75MHz == a.Bandwidth);
                // Worked limits: three 150 MHz sensors exceed the limit of 2. Two 150 MHz plus one
                // 75 MHz sensor gives the mixed-setup message. Two 150 MHz with no 75 MHz sensor
                // passes this check.
                if (2 < count150)
                    contextOfWizard.CoverageIssues.Add(new MountingIssuesItemSource(
                        string.Format(Properties.Resources.coverage_FBInterferencesUMRR0C_SetupNotSupported, 2, SmartFrame.App.Properties.Resources.enum_Bandwidth__150MHz)) { Crucial = true });
                else if (2 == count150 && 0 < count75)
                    contextOfWizard.CoverageIssues.Add(new MountingIssuesItemSource(
                        Properties.Resources.coverage_FBInterferencesUMRR0C_SetupNotSupported150MHz) { Crucial = true });

                // The total limit is independent of the checks above. For example, three 75 MHz
                // plus two 150 MHz sensors make 5 and exceed 4.
                if (4 < (count75 + count150))
                    contextOfWizard.CoverageIssues.Add(new MountingIssuesItemSource(
                        string.Format(Properties.Resources.coverage_FBInterferencesUMRR0C_SetupNotSupported, 4, SmartFrame.App.Properties.Resources.enum_Bandwidth__75MHz)) { Crucial = true });
            }

            sub150 = tisf.Sensors.Values.Where(a => SensorFrequencyUtil.FrequencyBandRegion.Band24GHz == SensorFrequencyUtil.getFrequencyBandRegion(a.SensorType)).ToList();
            if (sub150.Any())
            {
                int count150 = sub150.Count(a => SmartFrame.Bandwidth._150MHz == a.Bandwidth);
                int count75 = sub150.Count(a => SmartFrame.Bandwidth._75MHz == a.Bandwidth);
                if (2 < count150)
                    contextOfWizard.CoverageIssues.Add(new MountingIssuesItemSource(
                        string.Format(Properties.Resources.coverage_FBInterferencesUMRR0C_SetupNotSupported, 2, SmartFrame.App.Properties.Resources.enum_Bandwidth__150MHz)) { Crucial = true });

                if (4 < (count75 + count150))
                    contextOfWizard.CoverageIssues.Add(new MountingIssuesItemSource(
                        string.Format(Properties.Resources.coverage_FBInterferencesUMRR0C_SetupNotSupported, 4, SmartFrame.App.Properties.Resources.enum_Bandwidth__75MHz)) { Crucial = true });
            }

            // Bandwidth findings are added as crucial issues but do not affect the returned value.
            return found;
        }


        /// <summary>
        /// Checks the lane count of each eligible sensor. Sensors whose data reports IsSMv2, or
        /// whose data is missing, are skipped because of the true default.
        /// </summary>
        bool CheckLanes(System.Collections.Generic.Dictionary<SensorBeamTypes, int> maxNumberRecommendedLanes)
        {
            bool found = false;
            foreach (SmartFrame.Modules.View.TMEMConfigurator.TISF.SensorSettings sensorSettings in tisf.Sensors.Values)
            {
                if (!ShallCheckSensor(sensorSettings))
                    continue;

                // The null-coalescing default makes a sensor without sensor data count as IsSMv2,
                // so it is not lane-checked.
                bool isBraneTor = getSensorData(sensorSettings.Key)?.IsSMv2 ?? true;

                if (!isBraneTor && CheckLanes(sensorSettings, maxNumberRecommendedLanes, contextOfWizard.CoverageIssues))
                    found = true;
            }

            return found;
        }

        /// <summary>
        /// Returns the recommended lane limit for the sensor's reference beam type, capped at the
        /// device limit of 8. For example, a configured 10 gives 8. A beam type absent from the
        /// dictionary gives 0, so any lane at all triggers the beam warning.
        /// </summary>
        int getMaxNumberRecommendedLanes(TISF.SensorSettings s, Dictionary<SensorBeamTypes, int> maxNumberRecommendedLanes)
        {
            SensorBeamTypes modelBeamType = SensorBeamUtil.ReferenceBeamType(s.SensorType);
            if (!maxNumberRecommendedLanes.ContainsKey(modelBeamType))
                return 0;
            return Math.Min(maxNumberRecommendedLanes[modelBeamType], 8);
        }


        /// <summary>
        /// Adds at most one lane issue for the sensor. More than 8 lanes is a crucial device issue.
        /// Otherwise, more lanes than recommended for the beam is a non-crucial beam issue. The
        /// issue also carries one area-of-interest entry per lane for display.
        /// </summary>
        bool CheckLanes(SmartFrame.Modules.View.TMEMConfigurator.TISF.SensorSettings s, System.Collections.Generic.Dictionary<SensorBeamTypes, int> maxNumberRecommendedLanes, ObservableList<MountingIssuesItemSource> coverageIssues)
        {
            try
            {
                MountingIssuesItemSource issueToAdd = null;

                System.Collections.Generic.List<TISF.LaneSettings> myLanes = tisf.LanesOfSensor(s.Key);

                // The device limit is checked first, so a sensor over 8 lanes never also gets the
                // beam message.
                if (8 < myLanes.Count)
                {
                    //problem for device
                    issueToAdd = new MountingIssuesItemSource(string.Format(Properties.Resources.coverage_TooManyLanesForSensor, s.HMIName, myLanes.Count.ToString()), s) { AOI = true, Crucial = true };
                    issueToAdd.Description = string.Format(Properties.Resources.coverage_TooManyLanesForSensor_Description, 8.ToString());
                }
                else if (getMaxNumberRecommendedLanes(s, maxNumberRecommendedLanes) < myLanes.Count)
                {
                    //problem for beam
                    issueToAdd = new MountingIssuesItemSource(string.Format(Properties.Resources.coverage_TooManyLanesForBeam, s.HMIName, myLanes.Count.ToString()), s) { AOI = true, Crucial = false, Description = Properties.Resources.coverage_TooManyLanesForBeam_Description };
                }

                // No limit exceeded means nothing to add, so the area-of-interest work below is
                // skipped.
                if (null == issueToAdd)
                    return false;

                // Keyed by lane and filled by AdjustMinMax from the sensor's triggers and
                // statistics that reference that lane. A lane with no such reference gets an empty
                // element list.
                System.Collections.Generic.Dictionary<TISF.LaneSettings, double> minLane = new System.Collections.Generic.Dictionary<TISF.LaneSettings, double>();
                System.Collections.Generic.Dictionary<TISF.LaneSettings, double> maxLane = new System.Collections.Generic.Dictionary<TISF.LaneSettings, double>();
                issueToAdd.AOIElementsList = new Dictionary<object, List<ControlProxies.AOIElement>>();
                foreach (TISF.LaneSettings lane in myLanes)
                {
                    issueToAdd.AOIElementsList.Add(lane, new List<ControlProxies.AOIElement>());
                    // Only triggers whose reference lane has the same key as the current lane
                    // widen that lane's range.
                    foreach (int tKey in s.Triggers)
                    {
                        TISF.LaneSettings triggerLane = tisf.getTriggerReferenceLane(tKey);
                        if (triggerLane != null && lane.Key == triggerLane.Key)
                            tisf.AdjustMinMax(tisf.Trigger[tKey], minLane, maxLane);
                    }
                    foreach (int statKey in s.Statistics)
                    {
                        TISF.LaneSettings statisticsLane = tisf.getStatisticsReferenceLane(statKey);
                        if (statisticsLane != null && lane.Key == statisticsLane.Key)
                            tisf.AdjustMinMax(tisf.Statistics[statKey], minLane, maxLane);
                    }

                    // The max dictionary is indexed without its own check, on the basis that
                    // AdjustMinMax filled min and max together for this lane.
                    if (minLane.ContainsKey(lane))
                    {
                        System.Collections.Generic.List<System.Windows.Point> AOIPoints = new System.Collections.Generic.List<System.Windows.Point>();
                        AddAOIPoints(lane, minLane[lane], maxLane[lane], AOIPoints);
                        // An element needs a start and an end, so fewer than two points produce
                        // none. Only the first and last points are used, and the element's
                        // critical flag follows the issue's.
                        if (1 < AOIPoints.Count)
                            issueToAdd.AOIElementsList[lane].Add(new ControlProxies.AOIElement(AOIPoints[0], AOIPoints[AOIPoints.Count - 1]) { isCritical = issueToAdd.Crucial, isBackground = true });
                    }
                }
                coverageIssues.Add(issueToAdd);
                return true;

            }
            catch { }

            return false;
        }

        /// <summary>
        /// Uses the configured limits for the sensor's reference beam type. When none are
        /// configured, it falls back to getRecommendedLimits.
        /// </summary>
        bool CheckMountingHeight(Dictionary<SensorBeamTypes, App.Settings.Module.View.MountingHighCoverageTest.MountingHeightLimits> limits)
        {
            bool found = false;
            foreach (SmartFrame.Modules.View.TMEMConfigurator.TISF.SensorSettings sensorSettings in tisf.Sensors.Values)
            {
                if (!ShallCheckSensor(sensorSettings))
                    continue;
                SensorBeamTypes modelBeamType = SensorBeamUtil.ReferenceBeamType(sensorSettings.SensorType);
                App.Settings.Module.View.MountingHighCoverageTest.MountingHeightLimits modelLimits = (limits.ContainsKey(modelBeamType) ? limits[modelBeamType] : this.getRecommendedLimits(modelBeamType, settings.TISFConfiguration.workingMode));
                if (CheckMountingHeight(sensorSettings, modelLimits, contextOfWizard.CoverageIssues))
                    found = true;
            }
            return found;
        }

        SmartFrame.App.Settings.Module.View.MountingHighCoverageTest.MountingHeightLimits getRecommendedLimits(SensorBeamTypes s, SmartFrame.Modules.View.TMEMConfigurator.TISF.TISFConfiguration.WorkingMode mode)
        {
            // Returns the same fixed limits for every beam type and working mode.
            return new App.Settings.Module.View.MountingHighCoverageTest.MountingHeightLimits(4.0, 5.0, 8.0, 9.0);
        }

        /// <summary>
        /// Heights inside [MinLimitWarning, MaxLimitWarning] pass. Heights outside [MinLimit,
        /// MaxLimit] give a crucial issue. Heights between the two ranges give a non-crucial
        /// warning. The returned value tells whether an issue was added.
        /// </summary>
        bool CheckMountingHeight(SmartFrame.Modules.View.TMEMConfigurator.TISF.SensorSettings s, App.Settings.Module.View.MountingHighCoverageTest.MountingHeightLimits heightLimits, ObservableList<MountingIssuesItemSource> coverageIssues)
        {
            try
            {
                if (heightLimits.MinLimitWarning <= s.Position.Z && s.Position.Z <= heightLimits.MaxLimitWarning)
                    return false;

                // Reaching this point means the height is outside the warning range, so one of the
                // two issues is always added.
                if ((s.Position.Z < heightLimits.MinLimit) ||
                    (s.Position.Z > heightLimits.MaxLimit))
                {
                    // The crucial text quotes the hard limits, converted to the display length
                    // unit.
                    coverageIssues.Add(new MountingIssuesItemSource(string.Format(Properties.Resources.coverage_MountingHight_Item, s.HMIName, Util.HMIUnitConverter.lengthHeightConverter.ConvertToString(s.Position.Z) + Util.HMIUnitConverter.lengthHeightConverter.UnitText), s) { Crucial = true, Description = string.Format(Properties.Resources.coverage_MountingHeightCrucial_Description, new SmartFrame.Modules.View.TMConfigurator.SensorHMIType() { beam = s.SensorType }.ToString(), Util.HMIUnitConverter.lengthHeightConverter.ConvertToString(heightLimits.MinLimit), Util.HMIUnitConverter.lengthHeightConverter.ConvertToString(heightLimits.MaxLimit), Util.HMIUnitConverter.lengthHeightConverter.UnitTextEmbraced) });
                }
                else
                {
                    // The warning text quotes the warning limits instead of the hard limits.
                    coverageIssues.Add(new MountingIssuesItemSource(string.Format(Properties.Resources.coverage_MountingHight_Item, s.HMIName, Util.HMIUnitConverter.lengthHeightConverter.ConvertToString(s.Position.Z) + Util.HMIUnitConverter.lengthHeightConverter.UnitText), s) { Crucial = false, Description = string.Format(Properties.Resources.coverage_MountingHeight_Description, new SmartFrame.Modules.View.TMConfigurator.SensorHMIType() { beam = s.SensorType }.ToString(), Util.HMIUnitConverter.lengthHeightConverter.ConvertToString(heightLimits.MinLimitWarning), Util.HMIUnitConverter.lengthHeightConverter.ConvertToString(heightLimits.MaxLimitWarning), Util.HMIUnitConverter.lengthHeightConverter.UnitTextEmbraced) });
                }

                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Checks the elevation of every eligible sensor against per-beam-type bounds. Missing
        /// bounds default to six degrees around the recommended elevation.
        /// </summary>
        bool CheckElevation(System.Collections.Generic.Dictionary<SensorBeamTypes, double> minElevations, System.Collections.Generic.Dictionary<SensorBeamTypes, double> maxElevations)
        {
            bool found = false;
            foreach (SmartFrame.Modules.View.TMEMConfigurator.TISF.SensorSettings sensorSettings in tisf.Sensors.Values)
            {
                if (ShallCheckSensor(sensorSettings) && CheckElevation(sensorSettings, minElevations, maxElevations, contextOfWizard.CoverageIssues))
                    found = true;
            }

            return found;
        }


        double getRecommendedElevation(TISF.SensorSettings s)
        {
            return SensorBeamUtil.getDefElevation(s.SensorType);
        }
        double getMinElevation(TISF.SensorSettings s, Dictionary<SensorBeamTypes, double> minElevations)
        {
            SensorBeamTypes modelBeamType = SensorBeamUtil.ReferenceBeamType(s.SensorType);
            if (minElevations.ContainsKey(modelBeamType))
                return minElevations[modelBeamType];
            // Worked example: a default elevation of 10 gives a lower bound of 4 and, in
            // getMaxElevation, an upper bound of 16.
            return getRecommendedElevation(s) - 6;
        }
        double getMaxElevation(TISF.SensorSettings s, Dictionary<SensorBeamTypes, double> maxElevations)
        {
            SensorBeamTypes modelBeamType = SensorBeamUtil.ReferenceBeamType(s.SensorType);
            if (maxElevations.ContainsKey(modelBeamType))
                return maxElevations[modelBeamType];
            return getRecommendedElevation(s) + 6;
        }

        /// <summary>
        /// Adds a non-crucial elevation issue when the sensor's elevation lies strictly outside its
        /// bounds. The bounds themselves count as inside.
        /// </summary>
        bool CheckElevation(TISF.SensorSettings s, System.Collections.Generic.Dictionary<SensorBeamTypes, double> minElevations, System.Collections.Generic.Dictionary<SensorBeamTypes, double> maxElevations, ObservableList<MountingIssuesItemSource> coverageIssues)
        {
            try
            {
                // A sensor that already has a crucial issue, such as a bad mounting height from an
                // earlier test, gets no elevation issue. This only works for tests that ran
                // earlier.
                foreach(MountingIssuesItemSource a in coverageIssues)
                {
                    if (true == a.Crucial && s.Key == a.SensorKey)
                        return false;
                }

                MountingIssuesItemSource issueToAdd = null;
                if (s.Elevation < getMinElevation(s, minElevations) || s.Elevation > getMaxElevation(s, maxElevations))
                {
                    // The elevation is shown with one decimal, and so are the bounds in the
                    // description.
                    issueToAdd = new MountingIssuesItemSource(string.Format(Properties.Resources.coverage_AngleToGround_Item, s.HMIName, s.Elevation.ToString("F1")), s){ Crucial = false };
                    issueToAdd.Description = string.Format(Properties.Resources.coverage_AngleToGround_Description, new SmartFrame.Modules.View.TMConfigurator.SensorHMIType() { beam = s.SensorType }.ToString(), getMinElevation(s, minElevations).ToString("F1"), getMaxElevation(s, maxElevations).ToString("F1"));
                }

                if (null == issueToAdd)
                    return false;

                coverageIssues.Add(issueToAdd);
                return true;
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Runs the corner-beam suitability check for every eligible sensor and reports whether any
        /// sensor received a finding.
        /// </summary>
        bool CheckSensorTypeCoverage()
        {
            bool found = false;
            foreach (SmartFrame.Modules.View.TMEMConfigurator.TISF.SensorSettings sensorSettings in tisf.Sensors.Values)
            {
                if (ShallCheckSensor(sensorSettings) && CheckSensorTypeCoverage(sensorSettings, contextOfWizard.CoverageIssues))
                    found = true;
            }
            return found;
        }

        /// <summary>
        /// Only corner reference beams are examined. The check finds the weakest point on the
        /// trigger corner borders and reports each trigger whose border segment contains it, unless
        /// the beam power there is below the detection level.
        /// </summary>
        bool CheckSensorTypeCoverage(SmartFrame.Modules.View.TMEMConfigurator.TISF.SensorSettings s, ObservableList<MountingIssuesItemSource> coverageIssues)
        {
            try
            {
                SensorBeamTypes currentBeamType = SensorBeamUtil.ReferenceBeamType(s.SensorType);
                if (SensorBeamTypes.Corner != currentBeamType)
                    return false;

                // AddSBCorners fills these collections. cornerPoints maps each trigger to the
                // index range, given by first and length, that its points occupy in cornerBorder.
                System.Collections.Generic.Dictionary<object, ObjectCornerDescriptor> cornerPoints = new System.Collections.Generic.Dictionary<object, ObjectCornerDescriptor>();
                System.Collections.Generic.List<Point> targetPoints = new System.Collections.Generic.List<Point>();
                System.Collections.Generic.List<Point> cornerBorder = new System.Collections.Generic.List<Point>();

                foreach (int tKey in s.Triggers)
                    if (tisf.validTriggerKey(tKey))
                        AddSBCorners(tisf.Trigger[tKey], cornerBorder, targetPoints, cornerPoints);

                // Without target points from valid triggers there is nothing to assess, so no
                // issue is added.
                if (0 == targetPoints.Count)
                    return false;

                // Both point lists are converted from world coordinates to the sensor's relative
                // frame before the power lookup.
                SmartFrame.Modules.View.TMEMConfigurator.TISF.TISFSettings.SensorRelPositionFromWorld(s, targetPoints);//Point model or beam coordinates
                SmartFrame.Modules.View.TMEMConfigurator.TISF.TISFSettings.SensorRelPositionFromWorld(s, cornerBorder);//Point model coordinates

                //iterate through all corner points and find the most dim one from origin
                System.Collections.Generic.List<double> pws = s.getPowerAtPlane(cornerBorder, 1f);
                // minI stays -1 if the power list is empty. No trigger range is expected to
                // contain that index.
                double minP = double.MaxValue;
                int minI = -1;

                for (int a = 0; a < pws.Count; a++)
                {
                    if (pws[a] < minP)
                    {
                        minP = pws[a];
                        // As soon as a new running minimum falls below StopBarDetectionLevel, the
                        // whole check ends without an issue. Lower values that are not new minima
                        // are never compared.
                        if (minP < StopBarDetectionLevel)
                            return false;
                        minI = a;
                    }
                }
                bool found = false;
                SmartFrame.Util.BeamTypeConverter typeConv = new Util.BeamTypeConverter();
                foreach (System.Collections.Generic.KeyValuePair<object, ObjectCornerDescriptor> c in cornerPoints)
                {
                    // The range test is inclusive at both ends. For first 4 and length 3, indexes
                    // 4 to 7 match, so a point shared by neighbouring ranges reports both
                    // triggers.
                    if (minI >= c.Value.first && minI <= c.Value.first + c.Value.length)
                    {
                        found = true;
                        string hintType = typeConv.ConvertToString(currentBeamType);
                        // The trigger itself is attached as the issue's subject through the as
                        // cast.
                        coverageIssues.Add(new MountingIssuesItemSource(string.Format(Properties.Resources.coverage_NotRecommendedSensorType, hintType), c.Key as SmartFrame.Modules.View.TMEMConfigurator.TISF.TriggerSettings)
                        {
                            Crucial = false,
                            Description =
                            string.Format(Properties.Resources.coverage_NotRecommendedSensorType_TooWide, string.Format(Properties.Resources.coverage_NotRecommendedSensorType_Description, hintType, typeConv.ConvertToString(SensorBeamTypes.Wide80)))
                        });
                    }
                }

                return found;
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Runs the trigger coverage check for every eligible sensor and reports whether any of
        /// them added an issue.
        /// </summary>
        bool CheckTriggerCoverage()
        {
            bool found = false;
            foreach (SmartFrame.Modules.View.TMEMConfigurator.TISF.SensorSettings sensorSettings in tisf.Sensors.Values)
            {
                if (ShallCheckSensor(sensorSettings))
                    if (CheckTriggerCoverage(sensorSettings, contextOfWizard.CoverageIssues))
                        found = true;
            }
            return found;
        }

        /// <summary>
        /// Runs the statistics coverage check for every eligible sensor, in the same way as the
        /// trigger variant.
        /// </summary>
        bool CheckStatisticsCoverage()
        {
            bool found = false;
            foreach (SmartFrame.Modules.View.TMEMConfigurator.TISF.SensorSettings sensorSettings in tisf.Sensors.Values)
            {
                if (ShallCheckSensor(sensorSettings))
                    if (CheckStatisticsCoverage(sensorSettings, contextOfWizard.CoverageIssues))
                        found = true;
            }
            return found;
        }

        /// <summary>
        /// Runs both checks per sensor, triggers first, so each sensor's findings stay together in
        /// the list.
        /// </summary>
        bool CheckTriggerStatisticsCoverage()
        {
            bool found = false;
            foreach (SmartFrame.Modules.View.TMEMConfigurator.TISF.SensorSettings sensorSettings in tisf.Sensors.Values)
            {
                if (ShallCheckSensor(sensorSettings))
                {
                    if (CheckTriggerCoverage(sensorSettings, contextOfWizard.CoverageIssues))
                        found = true;
                    // The statistics check runs even when the trigger check already found an
                    // issue, so both kinds are reported.
                    if (CheckStatisticsCoverage(sensorSettings, contextOfWizard.CoverageIssues))
                        found = true;
                }
            }
            return found;
        }
    }
}
