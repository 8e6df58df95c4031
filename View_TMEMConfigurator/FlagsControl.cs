/*
 * Shows status flags for sensors and for TMIB units and rolls them up into two overall indicators.
 * Setting Master wires the control to a configurator's settings and SensorStatusProxy events,
 * restores the expander states and fills the lists through setSensorsAndTMIBs. Proxy property
 * events then drive UpdateAllStates, which uses calcCombinedSensorStatus to fold sensor flags into
 * one state, both for sensors listed directly and for those held by each TMIB wrapper. Settings
 * changes re-run updateVisibility or copy HMI names onto wrappers, and writes that reach the UI
 * are posted to a Dispatcher. Dispose clears the lists and sets Master to null, which detaches the
 * handlers.
 */
namespace SmartFrame.Modules.View.TMEMConfigurator
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.ComponentModel;
    using SmartFrame.Basic;
    using SmartFrame.App.Settings;

    using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
    using SmartFrame.WPF.Controls;

    public partial class FlagsControl : UserControl, IDisposable
    {
        /// <summary>
        /// Backing field; assign through Master so the event handlers move with it.
        /// </summary>
        View_TMEMConfigurator master;
        internal View_TMEMConfigurator Master
        {
            get
            {
                return master;
            }
            set
            {
                // Detaches from the previous master first, so its events stop reaching this
                // control after the swap; assigning null performs only this step.
                if (master != null)
                {
                    if (master.settings != null)
                    {
                        master.settings.PropertyChanged -= setting_OnPropertyChanged;
                    }
                    if (master.SensorStatusProxy != null)
                    {
                        Master.SensorStatusProxy.Execute -= SensorStatusProxy_Execute;
                    }
                }

                master = value;

                if (master != null)
                {
                    if (master.settings != null)
                    {
                        master.settings.PropertyChanged += setting_OnPropertyChanged;
                    }
                    // Restores both expanders from the saved settings.
                    expSensorFlags.IsExpanded    = Master.settings.ShowSensorFlagsExpanded;
                    expTMIBFlags.IsExpanded      = Master.settings.ShowTMIBFlagsExpanded;

                    if (master.SensorStatusProxy != null)
                    {
                        foreach (TMIBStatusWrapper tsw in Master.SensorStatusProxy.TMIBStates.Values)
                        {
                            // Each TMIB wrapper takes its ShowSensorFlagsExpanded value from the
                            // ShowTMIBFlagsExpanded setting.
                            tsw.ShowSensorFlagsExpanded      = Master.settings.ShowTMIBFlagsExpanded;
                        }
                    }

                    // Rebuilds the flag lists from the new master's TISF settings.
                    setSensorsAndTMIBs(Master.settings.TISF);

                    if (master.SensorStatusProxy != null)
                    {
                        Master.SensorStatusProxy.Execute += SensorStatusProxy_Execute;
                    }
                    updateVisibility();
                }
            }
        }

        /// <summary>
        /// Sensors shown in the top-level list, keyed by sensor key; sensors that belong to a
        /// non-Moxa TMIB are kept out of it.
        /// </summary>
        ObservableDictionary<int, SensorStatusWrapper> SensorStates = new ObservableDictionary<int, SensorStatusWrapper>();
        /// <summary>
        /// Tick count of the last full refresh, written by UpdateAllStates and passed by reference
        /// to the 5-second throttle check in SensorStatusProxy_Execute.
        /// </summary>
        long LastStateUpdate = int.MinValue;

        #region UserControl

        public FlagsControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Clearing and then nulling the list and the ItemsSource bindings drops the UI's
        /// references; assigning null to Master runs the setter's unsubscribe path.
        /// </summary>
        public void Dispose()
        {
            if (SensorStates != null)
            {
                SensorStates.Clear();
            }
            SensorStates = null;
            icSensorFlags.ItemsSource = null;
            icTMIBFlags.ItemsSource = null;
            this.Master = null;
        }

        #endregion

        public void setSensorsAndTMIBs(SmartFrame.Modules.View.TMEMConfigurator.TISF.TISFSettings tisf)
        {
            // Does nothing until a TISF object, a master and its proxy all exist.
            if (tisf == null || Master == null || Master.SensorStatusProxy == null)
            {
                return;
            }

            // Resets the proxy's device states before this list is refilled.
            Master.SensorStatusProxy.reinitDeviceStates();

            SensorStates.Clear();

            foreach (TISF.SensorSettings ss in tisf.Sensors.Values)
            {
                TISF.TMIBSettings tmib = null;
                tisf.TMIBs.TryGetValue(ss.TMIB, out tmib);

                // A sensor goes into the top-level list when its TMIB key has no entry in
                // TISF.TMIBs or that entry is a Moxa unit; other sensors are reached through their
                // TMIB wrapper's SensorStates instead.
                if (tmib == null || tmib.IsMoxa)
                {
                    SensorStatusWrapper ssw = Master.SensorStatusProxy.getSensorStatus(ss.Key);
                    // Sensors for which the proxy has no status wrapper are skipped.
                    if (ssw != null)
                    {
                        SensorStates.Add(ss.Key, ssw);
                    }
                }
            }

            // The bindings are set on the UI thread; the null-conditional reads cover Dispose
            // nulling SensorStates or Master before the queued action runs.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                icSensorFlags.ItemsSource = SensorStates?.GetValuesAsObservableList();
                icTMIBFlags.ItemsSource = Master?.SensorStatusProxy.TMIBStates?.GetValuesAsObservableList();
                updateVisibility();
            }));
        }

        private void SensorStatusProxy_Execute(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // The proxy carries its data in mouse event args; args of any other type are ignored.
            SensorStatusProxy.Data data = e as SensorStatusProxy.Data;

            if (data == null)
            {
                return;
            }

            // Only Property actions are handled, and property names missing from both lists below
            // are ignored.
            if (data.action == SensorStatusProxy.Action.Property)
            {
                if (CalcUtil.EqualsAny(data.propertyName, "LastTick", "IsAlive", "DataFlowState", "LastSerialTick", "LastTrackedObjectsTick"))
                {    
                    if (ThreadUtils.TimeoutOccured(ref LastStateUpdate, 5000))    // only update every 5 seconds (not neccessary every second)
                    {
                        UpdateAllStates();
                    }                    
                }
                else if (CalcUtil.EqualsAny(data.propertyName, "Error", "Interference", "Blind", "Rain", "TrackedObjects", "SensorStates"))
                {
                    // Flag changes refresh at once, and this refresh also restarts the throttle
                    // window through LastStateUpdate.
                    UpdateAllStates();
                }                
            }
        }

        private void UpdateAllStates()
        {
            LastStateUpdate = Environment.TickCount;
            // The sensor fold runs inside the queued action on the indicator's dispatcher thread
            // and reads SensorStates at that moment.
            fsrOverallSensorState.Dispatcher.BeginInvoke(new Action(() => { fsrOverallSensorState.State = calcCombinedSensorStatus(SensorStates); }));
            // The TMIB fold runs here on the calling thread; only its result is posted.
            updateCombinedTMIBStates();
        }

        private FlagStateControl.FlagStates calcCombinedSensorStatus(IDictionary<int, SensorStatusWrapper> sensorWrapper)
        {
            // Null gives IDLE, while an empty dictionary skips the loop and gives OK.
            if (sensorWrapper == null)
            {
                return FlagStateControl.FlagStates.IDLE;
            }
            
            // state leaves OK once any sensor reaches the last branch, and onlineStates then
            // supplies the answer.
            FlagStateControl.FlagStates state = FlagStateControl.FlagStates.OK;
            FlagStateControl.FlagStates onlineStates = FlagStateControl.FlagStates.DOWN;

            foreach (SensorStatusWrapper sw in sensorWrapper.Values)
            {
                FlagStateControl.FlagStates error = sw.Error, interference = sw.Interference, blind = sw.Blind, rain = sw.Rain, Object = sw.TrackedObjects;

                // A sensor with every flag at its not-set, not-received or off value counts as
                // idle: it lifts onlineStates from DOWN to STANDBY and is otherwise skipped.
                if (error == FlagStateControl.FlagStates.ERROR_FLAG_NOT_SET && interference == FlagStateControl.FlagStates.INTERFERENCE_FLAG_NOT_RECEIVED && blind == FlagStateControl.FlagStates.BLIND_FLAG_NOT_SET && rain == FlagStateControl.FlagStates.RAIN_FLAG_NOT_RECEIVED &&
                    Object == FlagStateControl.FlagStates.OBJECTS_OFF)
                {
                    if (FlagStateControl.FlagStates.DOWN == onlineStates)
                    {
                        onlineStates = FlagStateControl.FlagStates.STANDBY;
                    }

                    continue;
                }
                else if (error == FlagStateControl.FlagStates.ERROR_FLAG_SET || interference == FlagStateControl.FlagStates.INTERFERENCE_FLAG_SET || blind == FlagStateControl.FlagStates.BLIND_FLAG_SET)
                {
                    // Any set error, interference or blind flag ends the fold at once with
                    // ATTENTION, whatever the remaining sensors report.
                    return FlagStateControl.FlagStates.ATTENTION;
                }
                else
                {
                    state = FlagStateControl.FlagStates.STANDBY;

                    if (Object == FlagStateControl.FlagStates.OBJECTS_NOT_AVAILABLE || rain == FlagStateControl.FlagStates.RAIN_YELLOW)
                    {
                        // NOT_AVAILABLE sticks, because only a DOWN value is ever lifted to
                        // STANDBY above.
                        onlineStates = FlagStateControl.FlagStates.NOT_AVAILABLE;
                    }
                }
            }

            // Example: an idle sensor followed by one with RAIN_YELLOW gives STANDBY, then
            // NOT_AVAILABLE, so NOT_AVAILABLE is returned. A single sensor that is neither idle
            // nor flagged, with no RAIN_YELLOW or OBJECTS_NOT_AVAILABLE, leaves onlineStates at
            // DOWN and returns DOWN. Only idle sensors give OK.
            return state == FlagStateControl.FlagStates.OK ? state : onlineStates; ;
        }

        private void updateCombinedTMIBStates()
        {
            // Stays OK only when no RealTMIBs entry has a status wrapper in the proxy.
            FlagStateControl.FlagStates TMIBState = FlagStateControl.FlagStates.OK;

            foreach (TISF.TMIBSettings tmib in Master.settings.TISF.RealTMIBs)
            {
                TMIBStatusWrapper tsw = Master.SensorStatusProxy.getTMIBStatus(tmib.Key);
                if (tsw != null)
                {
                    // Stores each unit's folded sensor state on its wrapper.
                    tsw.CombinedSensorStatus = calcCombinedSensorStatus(tsw.SensorStates);
                    // Each known unit turns the overall state into STANDBY, or ATTENTION when its
                    // combined status is ATTENTION; ATTENTION is kept once set.
                    TMIBState = (TMIBState == FlagStateControl.FlagStates.ATTENTION || tsw.CombinedSensorStatus == FlagStateControl.FlagStates.ATTENTION ? FlagStateControl.FlagStates.ATTENTION : FlagStateControl.FlagStates.STANDBY);
                }
            }
            // The local value is captured and applied on the indicator's dispatcher thread.
            fsrTMIBOverallState.Dispatcher.BeginInvoke(new Action(() => { fsrTMIBOverallState.State = TMIBState; }));
        }

        private void setting_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The display switches only change visibility, which is posted to the UI thread.
            if (e.IsProperty("ShowSensorFlags","ShowTMIBFlags", "ShowFlags"))
            {
                Dispatcher.BeginInvoke(new Action(() => { updateVisibility(); }));
            }

            // HMI name edits are copied onto the matching wrapper so that displayed names follow
            // the settings.
            if(e.PropertyName.Equals("HMIName"))
            {
                if(sender is TISF.SensorSettings)
                {
                    TISF.SensorSettings senset = sender as TISF.SensorSettings;
                    // A sensor in the top-level list is updated there; otherwise it is looked up
                    // under its TMIB wrapper, and a TMIB key of -1 skips that lookup.
                    if (SensorStates.ContainsKey(senset.Key))
                    {
                        SensorStates[senset.Key].HMIName =  senset.HMIName;
                    }
                    else if((-1 != senset.TMIB) && Master.SensorStatusProxy.TMIBStates.ContainsKey(senset.TMIB) && Master.SensorStatusProxy.TMIBStates[senset.TMIB].SensorStates.ContainsKey(senset.Key))
                    {
                        Master.SensorStatusProxy.TMIBStates[senset.TMIB].SensorStates[senset.Key].HMIName = senset.HMIName;
                    }
                    
                }
                else if(sender is TISF.TMIBSettings && Master.SensorStatusProxy.TMIBStates.ContainsKey((sender as TISF.TMIBSettings).Key))
                {
                    // A TMIB name goes straight onto the TMIB wrapper with the same key.
                    Master.SensorStatusProxy.TMIBStates[(sender as TISF.TMIBSettings).Key].HMIName = (sender as TISF.TMIBSettings).HMIName;
                }
            }
        }

        private void updateVisibility()
        {
            // Returns until the settings, TISF and the proxy's TMIB states are all available.
            if (Master?.settings?.TISF == null || Master?.SensorStatusProxy?.TMIBStates == null)
            {
                return;
            }

            // The TMIB expander needs both display switches on and at least one real TMIB.
            expTMIBFlags.Visibility = Master.settings.ShowTMIBFlags && Master.settings.ShowFlags && Master.settings.TISF.RealTMIBs.Count() != 0 ? Visibility.Visible : Visibility.Collapsed;

            Visibility visibility = Master.settings.ShowSensorFlags && Master.settings.ShowFlags && Master.settings.TISF.Sensors.Count != 0 ? Visibility.Visible : Visibility.Collapsed;

            if (visibility == Visibility.Visible)
            {
                // Counts sensors by where they are shown: sensorsWithoutTMIBs counts those in the
                // top-level list (no TMIB entry, or a Moxa one), and count holds per-TMIB totals
                // for keys 48 to 51 in slots 0 to 3.
                int sensorsWithoutTMIBs = 0;
                int[] count = new int[4];

                foreach(TISF.SensorSettings sensset in Master.settings.TISF.Sensors.Values)
                {
                    if (Master.settings.TISF.TMIBs.ContainsKey(sensset.TMIB))
                    {
                        if(Master.settings.TISF.TMIBs[sensset.TMIB].IsMoxa)
                        {
                            sensorsWithoutTMIBs++;
                        }
                        else
                        {
                            // Example: a sensor on TMIB key 50 increments count[2].
                            count[sensset.TMIB - 48]++;
                        }
                    }
                    else
                    {
                        sensorsWithoutTMIBs++;
                    }
                }

                for (int i = 0; i < 4; ++i)
                {
                    int key = i + 48;

                    if (Master.SensorStatusProxy.TMIBStates.ContainsKey(key))
                    {
                        // Each TMIB wrapper's nested sensor expander is shown only when at least
                        // one sensor belongs to it.
                        Master.SensorStatusProxy.TMIBStates[key].SensorExpVisibility = (count[i] == 0 ? Visibility.Collapsed : Visibility.Visible);
                    }
                }

                // When every sensor sits under a non-Moxa TMIB, the top-level list is empty and
                // its expander is hidden. Example: sensors only on keys 48 and 50 show the nested
                // expanders of 48 and 50, hide those of 49 and 51, and collapse the top-level one.
                if (sensorsWithoutTMIBs == 0)
                {
                    visibility = Visibility.Collapsed;
                }
            }
            else
            {
                // With sensor flags switched off, every nested sensor expander is hidden as well.
                foreach(TMIBStatusWrapper tsw in Master.SensorStatusProxy.TMIBStates.Values)
                {
                    tsw.SensorExpVisibility = Visibility.Collapsed;
                }
            }

            expSensorFlags.Visibility = visibility;
        }

        #region UIEvents

        private void OnTMIBFlagsExpandedChanged(object sender, RoutedEventArgs e)
        {
            if (Master != null)
            {
                // Persists the expander state so the Master setter can restore it.
                Master.settings.ShowTMIBFlagsExpanded = expTMIBFlags.IsExpanded;
            }
        }

        private void OnSensorFlagsExpandedChanged(object sender, RoutedEventArgs e)
        {
            if (Master != null)
            {
                // Persists the expander state so the Master setter can restore it.
                Master.settings.ShowSensorFlagsExpanded = expSensorFlags.IsExpanded;
            }
        }

        private void OnTMIBMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Reacts only to double-clicks on a TextBlock whose Tag holds a TMIB key as an int;
            // keys not in TISF.TMIBs are ignored.
            if (e.ClickCount == 2)
            {
                if ((sender as TextBlock)?.Tag is int)
                {
                    int tmibKey = (int)(sender as TextBlock).Tag;

                    if (!Master.settings.TISF.TMIBs.ContainsKey(tmibKey))
                        return;

                    TISF.TMIBSettings tmib = Master.settings.TISF.TMIBs[tmibKey];

                    // Maps the TMIB's world position to control coordinates, then to screen
                    // coordinates, and hands that point to SwapPopup.
                    Point posScreen = Master.form.MDXControl.WorldToScreen(tmib.Position);
                    System.Drawing.Point screenDrawing = Master.form.MDXControl.PointToScreen(SmartFrame.Generic.PointCalc.getDrawingPoint(posScreen));

                    Master.form.MDXControl.tmibRenderer.SwapPopup(tmib, SmartFrame.Generic.PointCalc.getPoint(screenDrawing));
                }
            }
        }
        #endregion
    }
}
