using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using SmartFrame.Basic;
using SmartFrame.WPF.Controls;

namespace SmartFrame.Modules.View.DataRecorder
{
    /// <summary>
    /// One data recorder (in a sensor's co-processor or in a TMIB): its address, the recording and
    /// playback options the user chose, and the state its status messages last reported. Kept in
    /// the view's settings, so it is serializable; every change is announced by PropertyChanged.
    /// </summary>
    [Serializable]
    public class DataRecorderDevice : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        [NonSerialized]
        private int lastTick = Environment.TickCount - 1000000;
        [NonSerialized]
        private int lastRecorderTick = Environment.TickCount - 1000000;

        private int busNr;
        private int coProcessorID = -1;
        private int deviceID = -1;
        private UnitType unitType = UnitType.UMRR_11;
        private bool isAlive, isRecorderAlive, isRecording, isPlaying, isRecordingPending, isPlayingPending;
        private bool isCoProcessorIDUnique = true;
        private int fillLevel, saveBlockIndex, saveBlockAddress, playBlockIndex, playBlockAddress;
        private RectangleStates currentState = RectangleStates.None;
        private DateTime currentTime = CONSTS.EPOCH;

        public DataRecorderDevice()
        {
        }

        public DataRecorderDevice(int key)
        {
            Key = key;
        }

        public int Key { get; set; } = -1;
        public string DeviceName { get; set; }

        public int BusNr { get { return busNr; } set { Set(ref busNr, value); } }
        public int CoProcessorID { get { return coProcessorID; } set { Set(ref coProcessorID, value); } }
        public int DeviceID { get { return deviceID; } set { Set(ref deviceID, value); } }
        public UnitType UnitType { get { return unitType; } set { Set(ref unitType, value); } }
        public bool IsCoProcessorIDUnique { get { return isCoProcessorIDUnique; } set { Set(ref isCoProcessorIDUnique, value); } }

        public bool IsDeviceTMIB { get { return GetPossibleUnitTypes(false).Contains(UnitType); } }
        public bool IsDeviceSensor { get { return GetPossibleUnitTypes(true).Contains(UnitType); } }

        #region state reported by the device
        /// <summary>
        /// Alive while any message of the device came within IsAliveTimeout.
        /// </summary>
        public bool IsAlive { get { return isAlive; } private set { Set(ref isAlive, value); } }
        /// <summary>
        /// Alive while a status message of its data recorder came within IsAliveTimeout.
        /// </summary>
        public bool IsRecorderAlive { get { return isRecorderAlive; } private set { Set(ref isRecorderAlive, value); } }
        /// <summary>
        /// Timeout in ms the device reported; -1 until it was read.
        /// </summary>
        public int IsAliveTimeout { get; set; } = -1;
        [field: NonSerialized]
        public bool TimeOutRequestActive { get; set; }

        public RectangleStates CurrentState { get { return currentState; } set { Set(ref currentState, value); } }
        public int FillLevel { get { return fillLevel; } set { Set(ref fillLevel, value); } }
        public bool IsRecording { get { return isRecording; } set { Set(ref isRecording, value); } }
        public bool IsPlaying { get { return isPlaying; } set { Set(ref isPlaying, value); } }
        public bool IsRecordingPending { get { return isRecordingPending; } set { Set(ref isRecordingPending, value); } }
        public bool IsPlayingPending { get { return isPlayingPending; } set { Set(ref isPlayingPending, value); } }
        public int SaveBlockIndex { get { return saveBlockIndex; } set { Set(ref saveBlockIndex, value); } }
        public int SaveBlockAddress { get { return saveBlockAddress; } set { Set(ref saveBlockAddress, value); } }
        public int PlayBlockIndex { get { return playBlockIndex; } set { Set(ref playBlockIndex, value); } }
        public int PlayBlockAddress { get { return playBlockAddress; } set { Set(ref playBlockAddress, value); } }
        public bool? IsAutostartSet { get; set; }
        public bool? IsEndlessLoopSet { get; set; }
        public bool? IsRecordTimestampSet { get; set; }

        public DateTime CurrentTime { get { return currentTime; } private set { Set(ref currentTime, value); } }
        /// <summary>
        /// The recorder's time in seconds since CONSTS.EPOCH.
        /// </summary>
        public int CurrentTimeAsTimestamp { set { CurrentTime = CONSTS.EPOCH.AddSeconds(value); } }
        #endregion

        #region recording options
        public bool Autostart { get; set; }
        public bool EndlessLoop { get; set; }
        public bool RecordTimestamp { get; set; }
        public bool FilterActive { get; set; } = true;
        public bool FilterStatistics { get; set; }
        public bool FilterEventTrigger { get; set; }
        public bool FilterPerVehicleData { get; set; }
        public bool FilterSensorControl { get; set; }
        public bool FilterObjectData { get; set; }
        public bool FilterCustomMessage { get; set; }
        public uint IDRangeRecStart { get; set; }
        public uint IDRangeRecEnd { get; set; } = 0x800;
        #endregion

        #region playback options
        public bool UseTimestampLimits { get; set; }
        public DateTime StartDate { get; set; } = CONSTS.EPOCH;
        public DateTime EndDate { get; set; } = CONSTS.EPOCH;
        public int StartDateAsTimestamp { get { return (int)(StartDate - CONSTS.EPOCH).TotalSeconds; } }
        public int EndDateAsTimeStamp { get { return (int)(EndDate - CONSTS.EPOCH).TotalSeconds; } }
        public bool UseIDRangeLimit { get; set; }
        public uint IDRangeStart { get; set; }
        public uint IDRangeEnd { get; set; } = 0x800;
        public int MaxNrMessages { get; set; }
        #endregion

        /// <summary>
        /// A message of the device came.
        /// </summary>
        public void updateTick()
        {
            lastTick = Environment.TickCount;
            IsAlive = true;
        }

        /// <summary>
        /// A status message of the device's data recorder came.
        /// </summary>
        public void updateRecorderTick()
        {
            lastRecorderTick = Environment.TickCount;
            IsRecorderAlive = true;
        }

        /// <summary>
        /// Called every second: a device that stayed silent longer than its timeout is no longer
        /// alive.
        /// </summary>
        public void forceUpdate()
        {
            int timeout = IsAliveTimeout == -1 ? CONSTS.DEFAULT_ALIVE_TIMEOUT : IsAliveTimeout;
            IsAlive = !ThreadUtils.TimeoutOccured(lastTick, timeout);
            IsRecorderAlive = !ThreadUtils.TimeoutOccured(lastRecorderTick, timeout);
        }

        /// <summary>
        /// Unit types a recorder can be set to: sensors (true), TMIBs (false) or both (null).
        /// </summary>
        public static List<UnitType> GetPossibleUnitTypes(bool? sensor = null)
        {
            return GetUnitTypesWithDataRecorder().Where(t => sensor == null || (t != UnitType.TMIB) == sensor).ToList();
        }

        /// <summary>
        /// Units whose co-processor or TMIB holds a data recorder.
        /// </summary>
        public static List<UnitType> GetUnitTypesWithDataRecorder()
        {
            return new List<UnitType> { UnitType.UMRR_0C, UnitType.UMRR_11, UnitType.UMRR_12, UnitType.CrossDomain, UnitType.TMIB };
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
