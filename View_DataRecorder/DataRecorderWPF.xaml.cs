/*
 * A WPF control that turns data recorder actions and filter edits into commands raised through
 * CommandEvent, so nothing reaches a device unless a handler is attached. Per-device actions and
 * filter resends both pass through OnDataRecorderCommand, which picks a method by event type;
 * edits to any FilterSettings in FiltersPerUnit are routed there for every device by
 * raiseDataRecorderCommandForAllDevices. Device data and the IsCustomFilterEnabled flag live on
 * DeviceItemControl, which this control forwards to and reads. CheckStatisticFilter fills the
 * shared IDList, which setFilter reads right after the call, so the two must run back to back.
 */
namespace SmartFrame.Modules.View.DataRecorder
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using SmartFrame.App.Forms.Controller;
    using SmartFrame.App.Manager;
    using SmartFrame.App.Settings;
    using SmartFrame.App.Settings.Module.View;
    using SmartFrame.Basic;
    using SmartFrame.Modules.DataPro.Commander;
    using SmartFrame.Modules.View.RALBETOCommand;

    /// <summary>
    /// Interaction logic for DataRecorderWPF.xaml
    /// </summary>
    public partial class DataRecorderWPF : UserControl, IDisposable
    {
        /// <summary>
        /// Defaults to true; the change callback shows or collapses both buttons and the hint text
        /// together.
        /// </summary>
        public static readonly DependencyProperty AreButtonsVisibleProperty =
            DependencyProperty.Register("AreButtonsVisible", typeof(bool), typeof(DataRecorderWPF), new PropertyMetadata(true, OnAreButtonsVisiblePropertyChanged));

        /// <summary>
        /// Keyed by unit type; the property setter keeps each value's PropertyChanged subscription
        /// in step with the dictionary that is currently assigned.
        /// </summary>
        private Dictionary<UnitType, FilterSettings> filtersPerUnit;

        /// <summary>
        /// Defaults to true and has no change callback, so a new value only reaches the UI through
        /// the property wrapper and any bindings.
        /// </summary>
        public static readonly DependencyProperty IsDeviceSettingsEnabledProperty =
            DependencyProperty.Register("IsDeviceSettingsEnabled", typeof(bool), typeof(DataRecorderWPF), new PropertyMetadata(true));

        /// <summary>
        /// Scratch list of message IDs shared by all devices, not kept per device; each
        /// CheckStatisticFilter call clears and rebuilds it, and setFilter reads it afterwards to
        /// split a range with one gap.
        /// </summary>
        private List<uint> IDList = new List<uint>();

        public DataRecorderWPF()
        {
            this.InitializeComponent();
            // Using the control itself as the DataContext lets the XAML bind directly to
            // properties such as AreButtonsVisible.
            this.DataContext = this;
        }

        /// <summary>
        /// Write-only: the value goes straight to DeviceItemControl and is dropped when that
        /// control is null, as it is after Dispose.
        /// </summary>
        public ObservableDictionary<int, DataRecorderDevice> Devices
        {
            set
            {
                if (this.DeviceItemControl != null)
                {
                    this.DeviceItemControl.Devices = value;
                }
            }
        }

        public int OutputQueueCount
        {
            get
            {
                // Reports 0 once the inner control has been released.
                return this.DeviceItemControl == null ? 0 : this.DeviceItemControl.OutputQueueCount;
            }
            set
            {
                if (this.DeviceItemControl != null)
                {
                    this.DeviceItemControl.OutputQueueCount = value;
                }
            }
        }

        public Dictionary<UnitType, FilterSettings> FiltersPerUnit
        {
            get
            {
                return this.filtersPerUnit;
            }
            set
            {
                // Handlers are detached from the old filters first; otherwise edits to a replaced
                // dictionary would keep resending filters and keep this control referenced.
                if (this.filtersPerUnit != null)
                {
                    foreach (FilterSettings filter in this.filtersPerUnit.Values)
                    {
                        filter.PropertyChanged -= this.OnFilterSettingsPropertyChanged;
                    }
                }
                // Assigning null, as Dispose does, leaves no filter subscriptions at all.
                this.filtersPerUnit = value;
                if (this.filtersPerUnit != null)
                {
                    foreach (FilterSettings filter in this.filtersPerUnit.Values)
                    {
                        filter.PropertyChanged += this.OnFilterSettingsPropertyChanged;
                    }
                }
            }
        }

        public bool AreButtonsVisible
        {
            get
            {
                return (bool)this.GetValue(AreButtonsVisibleProperty);
            }
            set
            {
                this.SetValue(AreButtonsVisibleProperty, value);
            }
        }

        public bool IsDeviceSettingsEnabled
        {
            get
            {
                return (bool)this.GetValue(IsDeviceSettingsEnabledProperty);
            }
            set
            {
                this.SetValue(IsDeviceSettingsEnabledProperty, value);
            }
        }

        public void Dispose()
        {
            // Teardown order: detach filter handlers, clear the device collection, then dispose
            // and drop the inner control. After this, Devices and OutputQueueCount do nothing.
            this.FiltersPerUnit = null;
            this.Devices = null;
            if (this.DeviceItemControl != null)
            {
                this.DeviceItemControl.Dispose();
            }
            this.DeviceItemControl = null;
        }

        private void OnbtnActivateMesageClicked(object sender, RoutedEventArgs e)
        {
            // Distinct ensures each bus gets the command once even if the monitor lists it several
            // times; the virtual channel is skipped below. Each command goes to coprocessor 255
            // with 260/37 and value 4127.
            IEnumerable<uint> List = ModuleManager.Instance.HWMonitor.CANBusNumbers.Distinct();
            if (List == null)
            {
                return;
            }

            foreach (uint item in List)
            {
                if (item != CommunicationUtils.VirtualChannel)
                {
                    raiseCommandEvent(new SingleUATCommandEventArgs(255, (int)item, 260, 37, 4127));
                }
            }
        }

        private void OnbtnDeactivateMessageClicked(object sender, RoutedEventArgs e)
        {
            // Same loop as the activate handler, but it writes 0 where that handler writes 4127.
            IEnumerable<uint> List = ModuleManager.Instance.HWMonitor.CANBusNumbers.Distinct();
            if (List == null)
            {
                return;
            }

            foreach (uint item in List)
            {
                if (item != CommunicationUtils.VirtualChannel)
                {
                    raiseCommandEvent(new SingleUATCommandEventArgs(255, (int)item, 260, 37, 0));
                }
            }
        }

        /// <summary>
        /// Static because it is the metadata callback; source is the control whose property
        /// changed. Collapsed is used rather than Hidden, so the hidden elements also give up their
        /// layout space.
        /// </summary>
        private static void OnAreButtonsVisiblePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DataRecorderWPF ctrl = (DataRecorderWPF)source;
            Visibility newValue = (bool)args.NewValue ? Visibility.Visible : Visibility.Collapsed;
            ctrl.btnActivate.Visibility = newValue;
            ctrl.btnDeactivate.Visibility = newValue;
            ctrl.tbPleaseActivate.Visibility = newValue;
        }

        /// <summary>
        /// Maps the changed property name to the filter group that must be resent. Statistics,
        /// event trigger and per-vehicle names resend the statistics slot; Control*, Object* and
        /// Custom* names resend their own slots; any other name is ignored. A change to any unit's
        /// FilterSettings resends to every device, whatever its unit type.
        /// </summary>
        private void OnFilterSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "StatEventStartID" ||
                e.PropertyName == "StatEventIDContinue" ||
                e.PropertyName == "StatEventFilterContinue" ||
                e.PropertyName == "EventTriggerStartID" ||
                e.PropertyName == "StatEventFilterContinue" ||
                e.PropertyName == "PerVehicleStartID" ||
                e.PropertyName == "PerVehicleIDContinue" ||
                e.PropertyName == "StatEventFilterContinue")
            {
                this.raiseDataRecorderCommandForAllDevices(DataRecorderCommandEventArgs.EventType.FILTER_STATEVENT);
            }
            else if (e.PropertyName == "ControlStartID" ||
                     e.PropertyName == "ControlIDContinue" ||
                     e.PropertyName == "ControlFilterContinue")
            {
                this.raiseDataRecorderCommandForAllDevices(DataRecorderCommandEventArgs.EventType.FILTER_CONTROL);
            }
            else if (e.PropertyName == "ObjectStartID" ||
                     e.PropertyName == "ObjectIDContinue" ||
                     e.PropertyName == "ObjectFilterContinue")
            {
                this.raiseDataRecorderCommandForAllDevices(DataRecorderCommandEventArgs.EventType.FILTER_OBJECT);
            }
            else if (e.PropertyName == "CustomFilterIDStart" ||
                     e.PropertyName == "CustomFilterIDContinue" ||
                     e.PropertyName == "CustomFilterContinue")
            {
                this.raiseDataRecorderCommandForAllDevices(DataRecorderCommandEventArgs.EventType.FILTER_CUSTOM);
            }
        }

        /// <summary>
        /// Raised once per hardware command; with no subscriber, raiseCommandEvent drops the
        /// command silently.
        /// </summary>
        public event CommandEventHandler CommandEvent;

        private void raiseCommandEvent(CommandEventArgs args)
        {
            if (this.CommandEvent != null)
            {
                this.CommandEvent(this, args);
            }
        }

        /// <summary>
        /// Builds fresh arguments for each device and passes them through the normal dispatcher
        /// with a null source, so filter resends go through the same Key and device checks as
        /// button commands.
        /// </summary>
        internal void raiseDataRecorderCommandForAllDevices(DataRecorderCommandEventArgs.EventType type) {
            foreach (DataRecorderDevice item in this.DeviceItemControl.Devices.Values) {
                DataRecorderCommandEventArgs args = new DataRecorderCommandEventArgs();
                args.Device = item;
                args.Type = type;
                this.OnDataRecorderCommand(null, args);
            }
        }

        private void OnDataRecorderCommand(object source, DataRecorderCommandEventArgs e)
        {
            // Commands without a device, or for a device whose Key is -1, are dropped before
            // dispatch.
            if (e.Device == null)
            {
                return;
            }
            DataRecorderDevice item = e.Device;
            if (item.Key == -1)
            {
                return;
            }
            switch (e.Type)
            {
                case DataRecorderCommandEventArgs.EventType.RECORD:
                    this.record(item);
                    break;
                case DataRecorderCommandEventArgs.EventType.PLAY:
                    this.play(item);
                    break;
                case DataRecorderCommandEventArgs.EventType.STOP:
                    this.stop(item);
                    break;
                case DataRecorderCommandEventArgs.EventType.DELETE:
                    this.delete(item);
                    break;
                case DataRecorderCommandEventArgs.EventType.FILTER_STATEVENT:
                    this.setFilter(item, e.Type);
                    break;
                case DataRecorderCommandEventArgs.EventType.RECORDTIMESTAMP:
                    this.setRecordTimestamp(item);
                    break;
                case DataRecorderCommandEventArgs.EventType.ENDLESSLOOP:
                    this.setEndlessLoop(item);
                    break;
                case DataRecorderCommandEventArgs.EventType.AUTOSTART:
                    this.setAutostart(item);
                    break;
                case DataRecorderCommandEventArgs.EventType.FILTER_CONTROL:
                    this.setFilter(item, e.Type);
                    break;
                case DataRecorderCommandEventArgs.EventType.FILTER_OBJECT:
                    this.setFilter(item, e.Type);
                    break;
                case DataRecorderCommandEventArgs.EventType.FILTER_CUSTOM:
                    // The custom slot is only written while IsCustomFilterEnabled is set;
                    // CheckStatisticFilter clears that flag when it needs slot 3 for the upper
                    // part of a split statistics range.
                    if (this.DeviceItemControl.IsCustomFilterEnabled)
                    {
                        this.setFilter(item, e.Type);
                    }
                    break;
            }
        }

        /// <summary>
        /// Starts recording. Devices without a coprocessor or on the virtual channel are ignored
        /// silently, while DeviceID -1 is reported as an error. The clock is synced with the device
        /// Key before any command is sent. All filter slots are then written, and the start command
        /// 265/60 is raised last.
        /// </summary>
        private void record(DataRecorderDevice item)
        {
            if (item == null || item.CoProcessorID == -1 || item.BusNr == CommunicationUtils.VirtualChannel)
            {
                return;
            }
            if (item.DeviceID == -1)
            {
                ErrorManager.Instance.HandleError(Properties.Resources.str_CannotStartRecording, SwitchLevel.Error);
                return;
            }

            ControllerCore.Instance.SyncRTC(item.Key);

            // Recording and playing are kept mutually exclusive through the pending flags, which
            // the device presumably shows until the hardware confirms.
            item.IsPlayingPending = false;
            item.IsRecordingPending = true;
            // The statistics slot must go first: its check sets IsCustomFilterEnabled, which the
            // test below reads to decide whether slot 3 is written again.
            this.setFilter(item, DataRecorderCommandEventArgs.EventType.FILTER_STATEVENT);
            this.setFilter(item, DataRecorderCommandEventArgs.EventType.FILTER_CONTROL);
            this.setFilter(item, DataRecorderCommandEventArgs.EventType.FILTER_OBJECT);
            if (this.DeviceItemControl.IsCustomFilterEnabled)
            {
                this.setFilter(item, DataRecorderCommandEventArgs.EventType.FILTER_CUSTOM);
            }
            this.raiseCommandEvent(new SingleUATCommandEventArgs(item.CoProcessorID, item.BusNr,
                                                                 265,
                                                                 60, 0));
        }

        /// <summary>
        /// Starts playback after five parameter writes to 262/4 to 262/8, ending with 265/61.
        /// Without limits, timestamps go out as 0 to -1 and IDs as 0 to 2048. For example,
        /// UseIDRangeLimit false sends idFrom 0 and idTo 2048 whatever IDRangeStart holds.
        /// </summary>
        private void play(DataRecorderDevice item)
        {
            if (item == null || item.CoProcessorID == -1 || item.BusNr == CommunicationUtils.VirtualChannel)
            {
                return;
            }
            item.IsPlayingPending = true;
            item.IsRecordingPending = false;
            int fromTimestamp = item.UseTimestampLimits ? item.StartDateAsTimestamp : 0;
            int toTimestamp = item.UseTimestampLimits ? item.EndDateAsTimeStamp : -1;
            uint idFrom = item.UseIDRangeLimit ? item.IDRangeStart : 0;
            uint idTo = item.UseIDRangeLimit ? item.IDRangeEnd : 2048;
            this.raiseCommandEvent(new SingleUATCommandEventArgs(item.CoProcessorID, item.BusNr, 262, 4, fromTimestamp));
            this.raiseCommandEvent(new SingleUATCommandEventArgs(item.CoProcessorID, item.BusNr, 262, 5, toTimestamp));
            this.raiseCommandEvent(new SingleUATCommandEventArgs(item.CoProcessorID, item.BusNr, 262, 6, (int)idFrom));
            this.raiseCommandEvent(new SingleUATCommandEventArgs(item.CoProcessorID, item.BusNr, 262, 7, (int)idTo));
            this.raiseCommandEvent(new SingleUATCommandEventArgs(item.CoProcessorID, item.BusNr, 262, 8, item.MaxNrMessages));
            this.raiseCommandEvent(new SingleUATCommandEventArgs(item.CoProcessorID, item.BusNr, 265, 61, 0));
        }

        /// <summary>
        /// Clears both pending flags before sending 265/62, so the UI leaves either pending state.
        /// </summary>
        private void stop(DataRecorderDevice item)
        {
            if (item == null || item.CoProcessorID == -1 || item.BusNr == CommunicationUtils.VirtualChannel)
            {
                return;
            }
            item.IsPlayingPending = false;
            item.IsRecordingPending = false;
            this.raiseCommandEvent(new SingleUATCommandEventArgs(item.CoProcessorID, item.BusNr, 265, 62, 0));
        }

        /// <summary>
        /// Sends 265/63 and leaves the pending flags unchanged.
        /// </summary>
        private void delete(DataRecorderDevice item)
        {
            if (item == null || item.CoProcessorID == -1 || item.BusNr == CommunicationUtils.VirtualChannel)
            {
                return;
            }
            this.raiseCommandEvent(new SingleUATCommandEventArgs(item.CoProcessorID, item.BusNr, 265, 63, 0));
        }

        /// <summary>
        /// Uses the unit's configured filter, or a freshly created default when the unit has no
        /// entry, and discards the gap index.
        /// </summary>
        private int CheckStatisticFilter(DataRecorderDevice item)
        {
            FilterSettings filter = this.FiltersPerUnit.ContainsKey(item.UnitType) ? this.FiltersPerUnit[item.UnitType] : FilterSettings.Create(item.UnitType);
            uint bValue = 0;
            return this.CheckStatisticFilter(item, filter, ref bValue);
        }

        /// <summary>
        /// Collects the IDs of every enabled statistics group into a sorted, distinct IDList and
        /// counts the gaps. It returns -1 for a null filter, for no IDs, or for two or more gaps; 1
        /// for one contiguous run; and 2 for exactly one gap, with bValue set to the index just
        /// before the gap. For example, Stat 256 continue 3, trigger 260 and per-vehicle 512
        /// continue 1 give 256..260,512,513: one gap at index 4, so the method returns 2 with
        /// record range 512..513.
        /// </summary>
        private int CheckStatisticFilter(DataRecorderDevice item, FilterSettings filter, ref uint bValue)
        {
            this.IDList.Clear();

            if (filter == null)
            {
                return -1;
            }
            if (item.FilterStatistics)
            {
                // The continue count is inclusive: start 10 with continue 3 adds 10, 11, 12 and
                // 13.
                for (uint i = filter.StatEventStartID; i <= (filter.StatEventStartID + filter.StatEventIDContinue); i++)
                {
                    if (!this.IDList.Contains(i))
                    {
                        this.IDList.Add(i);
                    }
                }
            }
            if (item.FilterEventTrigger)
            {
                if (!this.IDList.Contains(filter.EventTriggerStartID))
                {
                    this.IDList.Add(filter.EventTriggerStartID);
                }
            }
            if (item.FilterPerVehicleData)
            {
                for (uint i = filter.PerVehicleStartID; i <= (filter.PerVehicleStartID + filter.PerVehicleIDContinue); i++)
                {
                    if (!this.IDList.Contains(i))
                    {
                        this.IDList.Add(i);
                    }
                }
            }
            // With no statistics IDs, slot 3 is free, so the custom filter is offered again.
            if (this.IDList.Count == 0)
            {
                // No Statistic filter used
                this.DeviceItemControl.IsCustomFilterEnabled = true;
                return -1;
            }

            // Groups are added in flag order, not ID order, so sorting is needed before neighbours
            // can be compared for gaps.
            this.IDList.Sort();

            // 0 = No Error, 1 = One filter, 2 = two filters
            int error = 0;
            if (this.IDList.Count > 0)
            {
                for (int i = 0; i < this.IDList.Count - 1; i++)
                {
                    // Neighbours in a sorted distinct list differ by at least 1, so a difference
                    // above 1 marks a gap; bValue keeps the last gap found, which only matters
                    // when there is exactly one.
                    if ((this.IDList[i + 1] - this.IDList[i]) > 1)
                    {
                        bValue = (uint)i;
                        error++;
                    }
                }
                // With one gap, the upper run overwrites the device's IDRangeRecStart and
                // IDRangeRecEnd, and the custom filter is switched off because slot 3 now carries
                // that run.
                if (error > 0 && error < 2)
                {
                    this.DeviceItemControl.IsCustomFilterEnabled = false;
                    item.IDRangeRecStart = this.IDList[(int)bValue + 1];
                    item.IDRangeRecEnd = this.IDList.Last();
                    return 2;
                }
                if (error == 0)
                {
                    // Coming back from a split range, the record range still holds the statistics
                    // run, so FilterCustomMessage is cleared to keep it from being sent as a user
                    // custom filter.
                    if (!this.DeviceItemControl.IsCustomFilterEnabled)
                    {
                        item.FilterCustomMessage = false;
                    }
                    this.DeviceItemControl.IsCustomFilterEnabled = true;
                    return 1;
                }
                // Two or more gaps cannot fit in the two slots used here, so -1 is returned and
                // IsCustomFilterEnabled keeps its current value.
                return -1;
            }
            return -1;
        }

        /// <summary>
        /// Writes one hardware filter slot: 0 for statistics, 1 for control, 2 for object and 3 for
        /// custom. The statistics branch may also write slot 3 and returns by itself; the other
        /// branches only choose values for the shared send at the end. A unit with no filter entry
        /// gets FilterSettings.Create defaults.
        /// </summary>
        private void setFilter(DataRecorderDevice item, DataRecorderCommandEventArgs.EventType type)
        {
            if (item == null || item.DeviceID == -1 || item.CoProcessorID == -1 || item.BusNr == CommunicationUtils.VirtualChannel)
            {
                return;
            }
            FilterSettings filter = this.FiltersPerUnit.ContainsKey(item.UnitType) ? this.FiltersPerUnit[item.UnitType] : FilterSettings.Create(item.UnitType);
            if (filter == null)
            {
                return;
            }
            ushort filterIndex = 0;
            uint idStart = 0;
            uint idContinue = 0;
            int setFilter = 0;
            uint filterContinue = 0;
            BatchCommandEventArgs batchArgs = new BatchCommandEventArgs();
            if (type == DataRecorderCommandEventArgs.EventType.FILTER_STATEVENT)
            {
                uint bValue = 0;
                int status = this.CheckStatisticFilter(item, filter, ref bValue);
                filterIndex = 0;

                // One contiguous run: later flag checks override earlier ones when picking the
                // start. With both trigger and per-vehicle set, trigger 260 and per-vehicle 261
                // continue 2 give start 260 and continue 3, which covers 260..263.
                if (status == 1)
                {
                    idStart = filter.StatEventStartID;
                    idContinue = filter.StatEventIDContinue;
                    if (item.FilterEventTrigger)
                    {
                        idStart = filter.EventTriggerStartID;
                        idContinue = 0;
                    }
                    if (item.FilterPerVehicleData)
                    {
                        idStart = filter.PerVehicleStartID;
                        idContinue = filter.PerVehicleIDContinue;
                    }
                    if (item.FilterEventTrigger && item.FilterPerVehicleData)
                    {
                        idStart = filter.EventTriggerStartID;
                        idContinue = (filter.PerVehicleIDContinue + 1);
                    }
                    // The enable value is 1 when any statistics group flag is set.
                    setFilter = !item.FilterStatistics && !item.FilterEventTrigger && !item.FilterPerVehicleData ? 0 : 1;
                    filterContinue = filter.StatEventFilterContinue;
                }
                else if (status == 2)
                {
                    // Lower run of a split range: from the first ID to the one before the gap. For
                    // example, 256..260 gives start 256 and continue 4.
                    idStart = this.IDList[0];
                    idContinue = this.IDList[(int)bValue] - this.IDList[0];
                    setFilter = !item.FilterStatistics && !item.FilterEventTrigger && !item.FilterPerVehicleData ? 0 : 1;
                    filterContinue = filter.StatEventFilterContinue;
                }
                else
                {
                    // Nothing to do that id reached by CustomFilter.
                }
                // Still sent when the status is -1; all four values are then 0, which writes slot
                // 0 as disabled.
                this.SendFilterCommand(item, filterIndex, idStart, idContinue, setFilter, filterContinue);
                if (status == 2)
                {
                    // The upper run stored by CheckStatisticFilter goes into slot 3 and is always
                    // enabled, regardless of FilterCustomMessage.
                    filterIndex = 3;
                    idStart = item.IDRangeRecStart < item.IDRangeRecEnd ? item.IDRangeRecStart : item.IDRangeRecEnd;
                    idContinue = (uint)Math.Abs((int)(item.IDRangeRecEnd - item.IDRangeRecStart));
                    setFilter = 1;
                    filterContinue = filter.CustomFilterContinue;
                    this.SendFilterCommand(item, filterIndex, idStart, idContinue, setFilter, filterContinue);
                }
                return;
            }
            else if (type == DataRecorderCommandEventArgs.EventType.FILTER_CONTROL)
            {
                filterIndex = 1;
                idStart = filter.ControlStartID;
                idContinue = filter.ControlIDContinue;
                setFilter = item.FilterSensorControl ? 1 : 0;
                filterContinue = filter.ControlFilterContinue;
            }
            else if (type == DataRecorderCommandEventArgs.EventType.FILTER_OBJECT)
            {
                filterIndex = 2;
                idStart = filter.ObjectStartID;
                idContinue = filter.ObjectIDContinue;
                setFilter = item.FilterObjectData ? 1 : 0;
                filterContinue = filter.ObjectFilterContinue;
            }
            else if (type == DataRecorderCommandEventArgs.EventType.FILTER_CUSTOM)
            {
                filterIndex = 3;
                // The smaller bound is used as the start, and the span is the same in either
                // order. For example, start 300 and end 290 give idStart 290; the uint difference
                // wraps, the int cast makes it -10, and Abs makes the continue 10.
                idStart = (item.IDRangeRecStart < item.IDRangeRecEnd ? item.IDRangeRecStart : item.IDRangeRecEnd);
                idContinue = (uint)Math.Abs((int)(item.IDRangeRecEnd - item.IDRangeRecStart));
                setFilter = item.FilterCustomMessage ? 1 : 0;
                filterContinue = filter.CustomFilterContinue;
            }
            else
            {
                return;
            }
            this.SendFilterCommand(item, filterIndex, idStart, idContinue, setFilter, filterContinue);
        }

        /// <summary>
        /// Writes the filter-active flag 260/50, then the five fields of the chosen slot through
        /// 268 with sub-indices 0 to 4 (start, continue, enable mask, continue flag, 0), and
        /// finally saves the coprocessor settings to EEPROM so the writes persist. Devices that are
        /// neither sensor nor TMIB get nothing.
        /// </summary>
        private void SendFilterCommand(DataRecorderDevice item, ushort filterIndex, uint idStart, uint idContinue, int setFilter, uint filterContinue) {
            if (item == null || item.DeviceID == -1 || item.CoProcessorID == -1 || item.BusNr == CommunicationUtils.VirtualChannel) {
                return;
            }
            SmartFrame.Modules.View.SMSCommand.ReadWriteModes rwMode = SmartFrame.Modules.View.SMSCommand.ReadWriteModes.Write;
            bool sendImmediately = true;
            if (item.IsDeviceSensor) {
                // Sensor devices get a per-device bit: enable 1 with DeviceID 2 becomes 4, and
                // enable 0 stays 0.
                setFilter <<= item.DeviceID;
            } else if (item.IsDeviceTMIB) {
                // TMIB devices always get mask 0xF, even when the chosen enable value was 0.
                setFilter = 0xF;
            } else {
                return;
            }
            this.raiseCommandEvent(new SingleUATCommandEventArgs(item.CoProcessorID, item.BusNr, 260, 50, item.FilterActive ? 1 : 0, rwMode, sendImmediately));
            this.raiseCommandEvent(new SingleUATCommandEventArgs(item.CoProcessorID, item.BusNr, 268, 0, (int)idStart, rwMode, sendImmediately, filterIndex, 0, 0, 0));
            this.raiseCommandEvent(new SingleUATCommandEventArgs(item.CoProcessorID, item.BusNr, 268, 0, (int)idContinue, rwMode, sendImmediately, filterIndex, 1, 0, 0));
            this.raiseCommandEvent(new SingleUATCommandEventArgs(item.CoProcessorID, item.BusNr, 268, 0, setFilter, rwMode, sendImmediately, filterIndex, 2, 0, 0));
            this.raiseCommandEvent(new SingleUATCommandEventArgs(item.CoProcessorID, item.BusNr, 268, 0, (int)filterContinue, rwMode, sendImmediately, filterIndex, 3, 0, 0));
            this.raiseCommandEvent(new SingleUATCommandEventArgs(item.CoProcessorID, item.BusNr, 268, 0, 0, rwMode, sendImmediately, filterIndex, 4, 0, 0));
            this.raiseCommandEvent(new SingleUATCommandEventArgs(item.CoProcessorID, item.BusNr, CommandEventArgs.CommandType.UAT_SAVE_TO_EEPROM_COPROCESSOR));
        }

        private void setRecordTimestamp(DataRecorderDevice item)
        {
            if (item == null || item.CoProcessorID == -1 || item.BusNr == CommunicationUtils.VirtualChannel)
            {
                return;
            }
            // Writes the timestamp flag as 1 or 0 and then saves it to EEPROM.
            this.raiseCommandEvent(new SingleUATCommandEventArgs(item.CoProcessorID, item.BusNr, 262, 0, item.RecordTimestamp ? 1 : 0));
            this.raiseCommandEvent(new SingleUATCommandEventArgs(item.CoProcessorID, item.BusNr, CommandEventArgs.CommandType.UAT_SAVE_TO_EEPROM_COPROCESSOR));
        }

        private void setEndlessLoop(DataRecorderDevice item)
        {
            if (item == null || item.CoProcessorID == -1 || item.BusNr == CommunicationUtils.VirtualChannel)
            {
                return;
            }
            // The value is inverted: EndlessLoop true sends 0 and false sends 1. The setting is
            // then saved to EEPROM.
            this.raiseCommandEvent(new SingleUATCommandEventArgs(item.CoProcessorID, item.BusNr, 262, 2, item.EndlessLoop ? 0 : 1));
            this.raiseCommandEvent(new SingleUATCommandEventArgs(item.CoProcessorID, item.BusNr, CommandEventArgs.CommandType.UAT_SAVE_TO_EEPROM_COPROCESSOR));
        }

        private void setAutostart(DataRecorderDevice item)
        {
            if (item == null || item.CoProcessorID == -1 || item.BusNr == CommunicationUtils.VirtualChannel)
            {
                return;
            }
            // Writes the autostart flag as 1 or 0 and then saves it to EEPROM so it persists.
            this.raiseCommandEvent(new SingleUATCommandEventArgs(item.CoProcessorID, item.BusNr, 262, 3, item.Autostart ? 1 : 0));
            this.raiseCommandEvent(new SingleUATCommandEventArgs(item.CoProcessorID, item.BusNr, CommandEventArgs.CommandType.UAT_SAVE_TO_EEPROM_COPROCESSOR));
        }
    }
}
