/*
 * Sorts recorder and player states into coarse groups and carries a recorder state in event
 * arguments. RecordState2Category maps each RecordStates value to a category, and IsRecording,
 * IsMonitoring and IsStandby each compare against that one mapping, so the switch alone decides
 * all three. ReplayStateHelper makes the same kind of call for player states by listing the ones
 * that no longer play.
 */
using System;

namespace SmartFrame.App.Module
{
    public static class RecordStateHelper
    {
        public static RecordStateCategory RecordState2Category(RecordStates s)
        {
            switch (s)
            {
                // A state not listed below falls to None, so IsRecording, IsMonitoring and
                // IsStandby all return false for it.
                default: return RecordStateCategory.None;
                // The pre-record and failed states count as recording, so IsRecording stays true
                // from PreBuffering through RecordStop.
                case RecordStates.PreBuffering:
                case RecordStates.PreRecordBegin:
                case RecordStates.PreRecordLoop:
                case RecordStates.PreRecordDone:
                case RecordStates.PreRecordFailed:
                case RecordStates.RecordBegin:
                case RecordStates.RecordLoop:
                case RecordStates.RecordFailed:
                case RecordStates.RecordStop:
                    return RecordStateCategory.Record;
                case RecordStates.Monitoring:
                    return RecordStateCategory.Monitoring;
                // Only Closed counts as standby; None is a separate category, so IsStandby is
                // false for an unlisted state.
                case RecordStates.Closed:
                    return RecordStateCategory.Standby;
            }
        }

        public static bool IsRecording(RecordStates s)
        {
            return RecordStateCategory.Record == RecordState2Category(s);
        }

        public static bool IsMonitoring(RecordStates s)
        {
            return RecordStateCategory.Monitoring == RecordState2Category(s);
        }

        public static bool IsStandby(RecordStates s)
        {
            return RecordStateCategory.Standby == RecordState2Category(s);
        }

    }

    /// <summary>
    /// Tells the replay states of a player apart: a player that ended (stopped, at its file end,
    /// failed, nothing loaded) no longer plays; an error ended it by failure.
    /// </summary>
    public static class ReplayStateHelper
    {
        public static bool IsPlaying(ReplayStates s)
        {
            switch (s)
            {
                case ReplayStates.NotYetLoaded:
                case ReplayStates.Stopped:
                case ReplayStates.PlayedToFileEnd:
                case ReplayStates.StoppedByError:
                case ReplayStates.ErrorChoosingFile:
                case ReplayStates.Exit:
                    return false;
                // Any state not listed above counts as playing.
                default:
                    return true;
            }
        }

        public static bool IsError(ReplayStates s)
        {
            // Both error states are also in the not-playing list, so IsError true implies
            // IsPlaying false.
            return s == ReplayStates.StoppedByError || s == ReplayStates.ErrorChoosingFile;
        }
    }

    public class RecordStateChangedEventArgs : EventArgs
    {
        public RecordStateChangedEventArgs(RecordStates recordState)
        {
            RecordState = recordState;
        }

        public virtual RecordStates RecordState
        {
            get;
            // Set only by the constructor, so the state in an event argument stays as it was
            // raised.
            private set;
        }

    }

}
