/*
 * Schedules one recording with a one-shot timer. The first firing, after DelayTillStart
 * milliseconds, starts recording through the controller if exactly one sink module is found. If
 * RecordDuration is positive, the same timer is then re-armed for that long, and its second firing
 * stops the recording. InvokeCount tells the two firings apart. The status flags raise property
 * change notifications so observers can follow the start, the stop and any errors.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Timers;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Settings.Module.File;
using SmartFrame.Basic;

namespace SmartFrame.App.Forms.Controller
{
    public class TimedRecordClass : INotifyPropertyChangedImpl, IDisposable
    {
        #region privates
        /// <summary>
        /// One timer serves both phases: first the start delay, then the record duration.
        /// </summary>
        private System.Timers.Timer cDurationTimer = new System.Timers.Timer();

        private string FileName = String.Empty;
        private long DelayTillStart;
        private long RecordDuration;

        private bool _BErrorOccured;
        /// <summary>
        /// Set when the timer handler throws. Flags set before the failure keep their values.
        /// </summary>
        public bool BErrorOccured {
            get { return _BErrorOccured; }
            internal set { if (_BErrorOccured != value) { _BErrorOccured = value; NotifyPropertyChanged("BErrorOccured"); } }
        }
        private bool _BStartFunctionExecuted;
        public bool BStartFunctionExecuted {
            get { return _BStartFunctionExecuted; }
            internal set { if (_BStartFunctionExecuted != value) { _BStartFunctionExecuted = value; NotifyPropertyChanged("BStartFunctionExecuted"); } }
        }
        private bool _BStopFunctionExecuted;
        public bool BStopFunctionExecuted {
            get { return _BStopFunctionExecuted; }
            internal set { if (_BStopFunctionExecuted != value) { _BStopFunctionExecuted = value; NotifyPropertyChanged("BStopFunctionExecuted"); } }
        }
        //used to count the invokes of on the data update timer
        int InvokeCount;
        #endregion

        /// <summary>
        /// Example: a delay of 5000 and a duration of 60000 start recording about 5 s after Run and
        /// stop it about 60 s later. A delay of 0 or less becomes a 1 ms interval, because
        /// System.Timers.Timer rejects an interval of zero or below.
        /// </summary>
        public TimedRecordClass(string strFileName, long lDelayTillStart = 0, long lRecordDuration = -1, bool bAutoRun = true)
        {
            FileName = strFileName;
            DelayTillStart = lDelayTillStart;
            RecordDuration = lRecordDuration;
            //setup DataUpdateTimer: it shall run only one time
            cDurationTimer.AutoReset = false;
            cDurationTimer.Interval = lDelayTillStart > 0 ? lDelayTillStart : 1;    //can't be zero. will immediatly force the timer = inactive
            cDurationTimer.Elapsed += DataUpdateTimer_Elapsed;

            // With bAutoRun false, nothing happens until the caller calls Run.
            if (bAutoRun)
            {
                Run();
            }
        }
        public void Run()
        {
            cDurationTimer.Enabled = true;
        }

        /// <summary>
        /// Compares with ordinal, case-sensitive string equality.
        /// </summary>
        public bool CheckforSameFileName(string strFileName)
        {
            return FileName == strFileName;
        }

        /// <summary>
        /// Virtual so a subclass can narrow which sinks count.
        /// </summary>
        protected virtual List<IFileSink> SinkModules => (ControllerCore.Instance as IControllerUtil).GetFileSinkModules(ModuleManager.Instance.Modules);

        private void DataUpdateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (!(sender is System.Timers.Timer))
                    return;

                if (InvokeCount == 0)				//no Invoke happened yet: start the recording
                {
                    List<IFileSink> activeModules = this.SinkModules;
                    // If no sink or more than one is found, nothing starts, InvokeCount stays 0
                    // and the timer is not re-armed, so this instance never records.
                    if (activeModules.Count == 1)       //safety condition
                    {
                        (ControllerCore.Instance as IControllerUtil).StartRecordingIntern(FileName, activeModules);
                        BStartFunctionExecuted = true;
                        ++InvokeCount;
                        // A RecordDuration of 0 or less, such as the default -1, means this class
                        // never stops the recording.
                        if (RecordDuration > 0)
                        {
                            cDurationTimer.AutoReset = false;
                            cDurationTimer.Interval = RecordDuration;
                            cDurationTimer.Enabled = true;
                        }
                    }
                }
                else
                {									    //some Invokes happend yet: stop the recording
                    (ControllerCore.Instance as IControllerUtil).StopRecordingIntern();
                    // Set only after StopRecordingIntern returns without throwing.
                    BStopFunctionExecuted = true;
                }
            }
            catch (Exception ex) { Manager.ErrorManager.Instance.HandleException(ex, SwitchLevel.Warning); BErrorOccured = true; }
        }

        #region IDisposable Members
        /// <summary>
        /// Stops the timer and detaches the handler before disposing it, so no further firing
        /// reaches this object. Setting the field to null makes a second call do nothing.
        /// </summary>
        public void Dispose()
        {
            if (cDurationTimer != null)
            {
                cDurationTimer.Stop();
                cDurationTimer.Elapsed -= DataUpdateTimer_Elapsed;
                cDurationTimer.Dispose();
                cDurationTimer = null;
            }
        }
        #endregion
    }
}
