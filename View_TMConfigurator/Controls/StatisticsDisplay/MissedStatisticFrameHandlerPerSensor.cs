/*
 * Tracks statistic frames that one device on one bus failed to deliver, so a caller can request
 * them again. Live frames set a running last-seen ID, and any jump larger than one records the
 * skipped IDs as Missing. Archived frames mark a recorded ID as received and drop it. A caller
 * polls CheckForFramesToAquire and GetFrameIDToAquire, which hands out Missing IDs first and then
 * the longest-waiting Aquired ones again. StartAquisitionOfFramesForInterval switches to walking
 * forward one ID per archived frame until a frame's time passes the interval end, and
 * CancelAquireFramesForInterval stops that walk.
 */
using SmartFrame.App.Manager;
using SmartFrame.Modules.View.TMConfigurator.Controls.SensorNetwork;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Properties = SmartFrameConfigurator.Properties;

namespace SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay
{
    public class MissedStatisticFrameHandlerPerSensor : IDisposable
    {
        #region MEMBERS

        private bool disposedValue;

        /// <summary>
        /// -2 means no live frame seen yet; archived frames arriving before that are still handled
        /// below.
        /// </summary>
        private int lastReceivedLiveFrameID = -2;
        /// <summary>
        /// Holds only IDs still pending; received ones are removed at once, so each entry is
        /// Missing or Aquired.
        /// </summary>
        private Dictionary<int, MissedFrameAquisitionState> missedFrameStates = new Dictionary<int, MissedFrameAquisitionState>();
        /// <summary>
        /// DateTime.MinValue means no interval acquisition is running; any later value is the end
        /// time of the running one.
        /// </summary>
        private DateTime intervalEnd = DateTime.MinValue;

        #endregion


        #region PROPERTIES

        public int DeviceID { get; set; }
        public int BusNr { get;set; } 

        #endregion


        #region INIT AND DISPOSE

        /// <summary>
        /// After disposal the dictionary is null, so later calls that use it throw, or in the two
        /// query methods return false or -1.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if(missedFrameStates != null)
                    {
                        missedFrameStates.Clear();
                        missedFrameStates = null;
                    }
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }

        #endregion

        #region METHODS

        public void HandleReceivedStatisticFrame(int dataID, bool isArchived, DateTime dateTime)
        {
            // The first live frame only sets the baseline; no gap can be measured yet.
            if(lastReceivedLiveFrameID == -2 && !isArchived)
            {
                lastReceivedLiveFrameID = dataID;
                return;
            }

            if (isArchived)
            {
                // Outside an interval, archived frames that were never recorded as missing are
                // ignored.
                if (!missedFrameStates.ContainsKey(dataID) && intervalEnd == DateTime.MinValue)
                {
                    return;
                }

                if (missedFrameStates.ContainsKey(dataID))
                {
                    missedFrameStates[dataID].MissedFrameState = MissedFrameState.Received;
                    WriteToLogFile(dataID, MissedFrameState.Received);

                    missedFrameStates.Remove(dataID);
                }
                else
                {
                    // During an interval an untracked archived frame is still logged as received.
                    WriteToLogFile(dataID, MissedFrameState.Received);
                }

                if (intervalEnd > DateTime.MinValue)
                {
                    // A frame newer than the interval end finishes the interval without requesting
                    // a further ID.
                    if (dateTime > intervalEnd)
                    {
                        //Interval complete
                        intervalEnd = DateTime.MinValue;
                        WriteToLogFile(dataID, MissedFrameState.IntervalComplete);
                        return;
                    }

                    // Requests the next ID so the archive is read forward one frame at a time; if
                    // that ID is already pending, nothing new is added.
                    AddMissingFrameID(dataID + 1);
                }
            }
            else
            {
                // A lower ID than the last one adds no gaps but still becomes the new baseline.
                // E.g. last 10 and new 14 records 11, 12 and 13; last 10 and new 11 records
                // nothing.
                if (lastReceivedLiveFrameID <= dataID)
                {
                    if (lastReceivedLiveFrameID + 1 < dataID)
                    {
                        AddMissingFrameIDs(lastReceivedLiveFrameID + 1, dataID - 1);
                    }
                }

                lastReceivedLiveFrameID = dataID;
            }
        }

        private void AddMissingFrameID(int frameID)
        {
            AddMissingFrameIDs(frameID, frameID);
        }

        /// <summary>
        /// The range is inclusive and IDs already pending are skipped. More than 100 IDs past
        /// startID, each new ID also gets a too-many log line but is still added: the range 5..200
        /// logs that for 106..200.
        /// </summary>
        private void AddMissingFrameIDs(int startID, int endID)
        {
            for(int i = startID; i <= endID; i++)
            {
                if (!missedFrameStates.ContainsKey(i))
                {
                    missedFrameStates.Add(i, new MissedFrameAquisitionState());
                    WriteToLogFile(i, MissedFrameState.Missing);

                    if(i - startID > 100)
                    {
                        WriteToLogFile(i, MissedFrameState.ToManyMissingFrames);
                    }

                }
            }
        }

        private void WriteToLogFile(int frameID, MissedFrameState missedFrameState)
        {
            // The prefix is formatted with device, bus and frame ID, then the state text is
            // appended at verbose level; an enum value not listed adds nothing.
            string logString = string.Format(Properties.Resources.string_MissedFrameState, DeviceID, BusNr, frameID);


            switch (missedFrameState)
            {
                case MissedFrameState.Received:
                    logString += Properties.Resources.string_MissedFrameState_Received;
                    break;
                case MissedFrameState.Aquired:
                    logString += Properties.Resources.string_MissedFrameState_Aquired;
                    break;
                case MissedFrameState.Missing:
                    logString += Properties.Resources.string_MissedFrameState_Missing;
                    break;
                case MissedFrameState.IntervalComplete:
                    logString += Properties.Resources.string_MissedFrameState_IntervalComplete;
                    break;
                case MissedFrameState.IntervalCancelled:
                    logString += Properties.Resources.string_MissedFrameState_IntervalCancelled;
                    break;
                case MissedFrameState.ToManyMissingFrames:
                    logString += Properties.Resources.string_MissedFrameState_ToManyMissingFrames;
                    break;
            }

            LogFileManager.Log(logString, SwitchLevel.Verbose);
        }

        public bool CheckForFramesToAquire()
        {
            try
            {
                // Any failure, including the dictionary being null after Dispose, yields false.
                return missedFrameStates.Any(a => a.Value.MissedFrameState == MissedFrameState.Missing || a.Value.MissedFrameState == MissedFrameState.Aquired);
            }
            catch { }

            return false;
        }

        public int GetFrameIDToAquire()
        {
            try
            {
                if (missedFrameStates.Count == 0)
                {
                    return -1;
                }

                // Missing entries take priority; FirstOrDefault on the pairs gives a null Value
                // when none exist. Which Missing entry comes first follows the dictionary's
                // enumeration order.
                MissedFrameAquisitionState missingFrameState = missedFrameStates.Where(a => a.Value.MissedFrameState == MissedFrameState.Missing).FirstOrDefault().Value;


                if (missingFrameState == null)
                {
                    var aquiredFrames = missedFrameStates.Where(a => a.Value.MissedFrameState == MissedFrameState.Aquired).Select(b => b.Value).ToList();

                    if(aquiredFrames.Count > 0)
                    {
                        // Otherwise the Aquired entry handed out longest ago by tick count is
                        // retried, e.g. frames 7 at tick 1000 and 9 at tick 500 returns 9.
                        int minTimeStamp = aquiredFrames.Min(a => a.LastAquisitionTimestamp);
                        missingFrameState = aquiredFrames.FirstOrDefault(a => a.MissedFrameState == MissedFrameState.Aquired && a.LastAquisitionTimestamp == minTimeStamp);
                    }      
                }

                if (missingFrameState == null)
                {
                    return -1;
                }


                // The key is found again by reference to the chosen state object.
                KeyValuePair<int, MissedFrameAquisitionState> keyValuePair = missedFrameStates.Where(a => a.Value == missingFrameState).FirstOrDefault();

                if(keyValuePair.Value != null)
                {
                    // Stamping the current tick moves this entry behind the other Aquired ones, so
                    // repeated calls cycle through pending frames.
                    missingFrameState.LastAquisitionTimestamp = Environment.TickCount;
                    missedFrameStates[keyValuePair.Key].MissedFrameState = MissedFrameState.Aquired;
                    return keyValuePair.Key;
                }
            }
            catch { }

            // -1 means there is nothing to request, and is also returned after any exception.
            return -1;
        }

        public bool DoGetFramesForGivenInterval()
        {
            return intervalEnd > DateTime.MinValue;
        }

        public void CancelAquireFramesForInterval()
        {
            //Do not create log entries for dataid out of aquisition
            missedFrameStates.Clear();

            // Pending IDs are cleared first, so none of them get their own log line; the cancel
            // entry carries the last live frame ID.
            WriteToLogFile(lastReceivedLiveFrameID, MissedFrameState.IntervalCancelled);
            intervalEnd = DateTime.MinValue;
        }

        public void StartAquisitionOfFramesForInterval(DateTime intervalEndDateTime)
        {

            // Starting discards every pending ID, including gaps found from live frames.
            missedFrameStates.Clear();
            intervalEnd = intervalEndDateTime;
        }

        #endregion

        internal class MissedFrameAquisitionState
        {
            public MissedFrameAquisitionState()
            {
                MissedFrameState = MissedFrameState.Missing;
                // -1 marks an entry never handed out; GetFrameIDToAquire replaces it with
                // Environment.TickCount.
                LastAquisitionTimestamp = -1;
            }


            public MissedFrameState MissedFrameState { get; set; }
            public int LastAquisitionTimestamp { get; set; }

        }



        /// <summary>
        /// In this class only Missing, Aquired and Received are stored on entries; the other values
        /// are used as kinds of log line.
        /// </summary>
        public enum MissedFrameState
        {
            Missing,
            Aquired,
            Received,
            IntervalComplete,
            IntervalCancelled,
            ToManyMissingFrames
        }
    }
}
