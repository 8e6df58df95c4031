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
        }

        private readonly bool synchronizer;
        private bool breakSync;

        public RealTimeIO(bool synchronizer)
        {
            this.synchronizer = synchronizer;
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

        public bool Syncronize => synchronizer && !breakSync;

        public void GetCurrentHostTimeStamp(ref long timeStamp)
        {
            timeStamp = Stopwatch.GetTimestamp();
        }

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
