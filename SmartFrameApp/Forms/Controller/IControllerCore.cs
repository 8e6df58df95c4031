/*
 * Declares the controller contract the application drives: editing settings, preparing modules as
 * file players or recorders, timers, section selection, and the monitoring, replay and recording
 * lifecycles. Replay stepping and jumping take the list of active players from the caller.
 */
using System.Collections.Generic;
using SmartFrame.App.Module;
using SmartFrame.App.Settings;

namespace SmartFrame.App.Forms.Controller
{
    public interface IControllerCore
    {
        void Shutdown();

        ControllerSettingsNew Settings { get; set; }
        bool IsEditSettingsEneabled { get; }
        void EditAllSettings();
        void EditRecordSettings();
        void EditReplaySettings();

        /// <summary>
        /// Both prepare methods return a bool, so a caller can check for success before using the
        /// module in that role.
        /// </summary>
        bool PrepareModuleAsFilePlayer(SmartFrameModule module, IFilePlayer filePlayer);
        bool PrepareModuleAsFileRecorder(SmartFrameModule module, IFileRecorder fileRecorder);

        void StartTimer();
        void StopTimer();
        bool SkipTimerActivity { get; set; }
        void SetStandByTimer();
        void StartDebugTimer();
        void ActivateViewUpdateTimer();

        bool SelectSection(int sectionIdx);
        int SelectedSection { get; }

        bool Pausing { get; set; }
        bool Replaying { get; set; }
        bool Recording { get; set; }
        bool MonitoringChangeTo { get; }
        bool Monitoring { get; set; }
        void StartMonitoring();
        void StopMonitoring();
        void StartReplay();
        void PauseReplay();
        void StopReplay();
        void RunToEnd();
        void RunToGivenTime();
        /// <summary>
        /// forward picks the direction of the step.
        /// </summary>
        void ReplayStepTo(IList<IFilePlayer> activePlayers, bool forward);
        /// <summary>
        /// percentageOfFile gives the target position as a percentage of the file.
        /// </summary>
        void ReplayJumpTo(IList<IFilePlayer> activePlayers, int percentageOfFile);
        bool IsStepMode { get; }
        float ReplaySpeedRate { get; }
        void ReplaySpeedUp();
        void ReplaySpeedDown();
        string ReplaySpeedInfo(bool up);

        /// <summary>
        /// One overload takes only a file name and returns a bool. The other takes the player list
        /// and the player whose file name was set, and returns nothing.
        /// </summary>
        bool OnFilePlayerFileNameSet(string fileName);
        void OnFilePlayerFileNameSet(IList<IFilePlayer> filePlayers, IFilePlayer filePlayer);
        /// <summary>
        /// value is passed by ref so the found parameter can be written back to the caller.
        /// activeOnly is true when omitted.
        /// </summary>
        bool FilePlayerGetParam(string key, ref object value, bool activeOnly = true);
        /// <summary>
        /// settingsDeviceKey is -1 when the caller passes none.
        /// </summary>
        void SyncRTC(int settingsDeviceKey = -1);

        void StartRecording();
        void StopRecording();
        System.DateTime RecordingStartAt { get; set; }
    }
}
