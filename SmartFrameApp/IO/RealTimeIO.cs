using System;
using System.Diagnostics;

namespace SmartFrame.App.IO
{
    /// <summary>
    /// Host clock and replay timing of one player or recorder. Host time stamps are Stopwatch
    /// ticks (HostTiming.ClockFrequency per second). A player that synchronizes (created with
    /// true) stays in sync with the host clock until BreakSync is set; SetHostStartToNow restarts
    /// the host side of the sync.
    /// </summary>
    public class RealTimeIO : IDisposable
    {
        /// <summary>
        /// Properties of the host clock.
        /// </summary>
        public class Timing
        {
            public long ClockFrequency => Stopwatch.Frequency;

            /// <summary>
            /// Time stamp at which a recording begins (the oldest block it holds).
            /// </summary>
            public long BeginStampValue { get; set; }
        }

        /// <summary>
        /// Whether a player is the time source other players follow.
        /// </summary>
        public enum IsSynchronizerState
        {
            None = 0,
            Source = 1,
            // A player that follows others where it can (File_ASCDataSource).
            Soft = 2,
        }

        private bool breakSync;
        private double frequencyRelation = 1.0;

        public RealTimeIO()
            : this(false)
        {
        }

        public RealTimeIO(bool synchronizer)
        {
            IsSynchronizer = synchronizer ? IsSynchronizerState.Source : IsSynchronizerState.None;
            SetHostStartToNow();
        }

        public Timing HostTiming { get; } = new Timing();

        /// <summary>
        /// Host time stamp at which the current replay section started.
        /// </summary>
        public long HostStartTimeStamp { get; private set; }

        /// <summary>
        /// Source (file) time stamp at which the current replay section started.
        /// </summary>
        public long SourceTimingBeginStampValue { get; set; }

        /// <summary>
        /// Source time stamp of the data played last.
        /// </summary>
        public long LastTimeStamp { get; set; }

        public bool IsActivated { get; set; }
        public bool JumpEnd { get; set; }
        public bool StepEnd { get; set; }
        public bool RunToGivenTimeEnd { get; set; }

        /// <summary>
        /// File time in ms at which the last step ended, and at which the next one ends.
        /// </summary>
        public int StepEndTime { get; set; }
        public int NextStepEndTime { get; set; }

        /// <summary>
        /// Setting true breaks the sync with the host clock until SetHostStartToNow.
        /// </summary>
        public bool BreakSync
        {
            get { return breakSync; }
            set { breakSync = value; }
        }

        public IsSynchronizerState IsSynchronizer { get; set; }

        public bool Syncronize => IsSynchronizer != IsSynchronizerState.None && !breakSync;

        /// <summary>
        /// Clock frequency of the source (file) time stamps; CalcFrequencyRelation relates it to
        /// the host clock.
        /// </summary>
        public long SourceTimingClockFrequency { get; set; }

        /// <summary>
        /// Length of the loaded file in ms, and the source time stamp at which the last step ended.
        /// </summary>
        public int FileLengthTime { get; set; }
        public long StepEndTimeStamp { get; set; }

        /// <summary>
        /// Source time stamp at which the next step ends (the CAN players).
        /// </summary>
        public long NextStepEndTimeStamp { get; set; }

        /// <summary>
        /// Host ticks per source tick.
        /// </summary>
        public void CalcFrequencyRelation()
        {
            frequencyRelation = SourceTimingClockFrequency > 0 ? (double)HostTiming.ClockFrequency / SourceTimingClockFrequency : 1.0;
        }

        /// <summary>
        /// Real time replay: waits until as much host time has passed since HostStartTimeStamp as
        /// source time from SourceTimingBeginStampValue to sourceTimeStamp, divided by the replay
        /// speed rate. Returns false when the host was already later than that.
        /// </summary>
        public bool SyncHostWithSource(long sourceTimeStamp, float speedRate)
        {
            if (speedRate <= 0)
            {
                return false;
            }
            long due = HostStartTimeStamp + (long)((sourceTimeStamp - SourceTimingBeginStampValue) * frequencyRelation / speedRate);
            long wait = due - Stopwatch.GetTimestamp();
            if (wait <= 0)
            {
                return false;
            }
            System.Threading.Thread.Sleep((int)Math.Min(wait * 1000 / HostTiming.ClockFrequency, int.MaxValue));
            return true;
        }

        /// <summary>
        /// The host clock now (Stopwatch ticks).
        /// </summary>
        public static long HostTimeStamp => Stopwatch.GetTimestamp();

        public void GetCurrentHostTimeStamp(ref long timeStamp)
        {
            timeStamp = Stopwatch.GetTimestamp();
        }

        /// <summary>
        /// Set while a player plays without following the sync (File_Video then matches the host
        /// clock instead of the shared sync time).
        /// </summary>
        public bool IgnoreSync { get; set; }

        /// <summary>
        /// Shared sync time: ms of host time since HostStartTimeStamp, the start of the current
        /// replay section.
        /// </summary>
        public long CurrentSyncTime => (Stopwatch.GetTimestamp() - HostStartTimeStamp) * 1000 / HostTiming.ClockFrequency;

        public void SetHostStartToNow()
        {
            HostStartTimeStamp = Stopwatch.GetTimestamp();
            breakSync = false;
        }

        /// <summary>
        /// Restarts the sync at the end of a step and returns the source time stamp reached.
        /// </summary>
        public long SyncAfterStep()
        {
            SourceTimingBeginStampValue = LastTimeStamp;
            SetHostStartToNow();
            return LastTimeStamp;
        }

        public void Dispose()
        {
            IsActivated = false;
            breakSync = true;
        }
    }
}
