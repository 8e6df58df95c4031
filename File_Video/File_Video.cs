/*
 * Shows live video from a capture device, records it through a file sink, replays recorded files
 * through a file source, and keeps a shared camera manager in step with its own list of video
 * channels. Calls from the camera manager (AddCamera, RemoveCamera, UpdateCamera, SetIndex) write
 * into settings.auxVideoChannels and settings.inactiveCameras. After a property edit is accepted,
 * adjustCameraManager pushes local changes back, and the inInitCall and inSubscriberCall flags
 * stop these two directions from echoing into each other. Preview and recording progress is kept
 * as CurrentStates bit flags; each change posts a repaint of the hardware status line to the UI
 * thread. ReInitHW stops the preview, builds a new capture handler for the selected device and
 * restarts the preview when monitoring is on.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Controls;
using System.Linq;
using System;
using SmartFrame.App.Module.View;
using SmartFrame.App.Module;
using SmartFrame.App.Settings.Module.File;
using System.IO;
using SmartFrame.App.Module.IO;
using System.Drawing;
using SmartFrame.App.Forms;
using SmartFrame.App.Forms.Controller;
using SmartFrame.App.Manager;
using SmartFrame.Modules.File.Video.Properties;
using SmartFrame.App.Settings.Module;
using System.Runtime.InteropServices;
using SmartFrame.Generics.Manager;
using SmartFrame.App.Module.HW;
using SmartFrame.WPF.Controls;
using SmartFrame.Modules.File.Video.Settings;
using System.Runtime.Serialization.Formatters.Binary;
using SmartFrame.Modules.View.TargetDraw;
using ContextMenu = System.Windows.Controls.ContextMenu;
using MenuItem = System.Windows.Controls.MenuItem;
using Panel = System.Windows.Forms.Panel;
using Control = System.Windows.Forms.Control;
using RoutedEventHandler = System.Windows.RoutedEventHandler;
using RoutedEventArgs = System.Windows.RoutedEventArgs;
using StreamDeviceSettings = SmartFrame.App.Settings.StreamDeviceSettings;

namespace SmartFrame.Modules.File.Video
{
    /// <summary>
    /// One instance owns the video window, one sink for recording, one source for replay and at
    /// most one capture handler at a time; the interfaces it implements all route into these four
    /// objects or into the settings object.
    /// </summary>
    public class File_Video : ViewModule, ICamSubscriber, IFileSink2, IFileSource, IHWModule, IUSBHWModule, IFileSinkEmbedded, IFileSourceEmbedded, IGetSetParam
    {
        /// <summary>
        /// Positive states use the low bits and failures use the same bit shifted by 8 (Preview
        /// 0x02 pairs with PreviewFailed 0x200), so a state counts as working only when its bit is
        /// set and its failure bit is clear, as PreviewOK and SavingDataOK check.
        /// </summary>
        [Flags]
        private enum CurrentStates
        {
            Default = 0,
            DeviceFound=0x01,
            Preview=0x02,
            SavingData=0x04,
            DeviceNotFound=0x100,
            PreviewFailed=0x200,
            SavingDataFailed=0x400,
        }

        #region Interface Implementation ICamSubscriber
        /////////////////////////////////////////////////////////////////////////////////////////////////////////
        // Interface Implementation ICamSubscriber

        /// <summary>
        /// Add new camera
        /// </summary>
        /// <param name="master">camera manager that adds this camera only</param>
        /// <param name="camData">the new camera</param>
        /// <returns>true if could be added</returns>
        bool inInitCall = false;
        /// <summary>
        /// inInitCall is true while InitCameraManager registers the channels, and inSubscriberCall
        /// while this module applies a change that came from the manager; RemoveCamera,
        /// UpdateCamera and SetIndex refuse calls during init, and UpdateCamera and SetIndex also
        /// refuse nested subscriber calls.
        /// </summary>
        bool inSubscriberCall = false;
        /// <summary>
        /// A camera is added only if no known camera has its key; the copy goes to auxVideoChannels
        /// when it reports itself active and to inactiveCameras otherwise. Any exception yields
        /// false. Unlike UpdateCamera, adding does not rebuild the capture hardware.
        /// </summary>
        public bool AddCamera(ICamSubscriber master, ICamItem camData)
        {
            // Calls that this module itself made to the manager come back with master equal to
            // this and are dropped, so local changes are not applied twice.
            if (Equals(master) || inInitCall)
                return false;
            if (master == null || !CamManagerUtil.IsValid(camData))
                return false;
            try
            {
                inSubscriberCall = true;
                ICamItem cam = settings.findCamera(camData.Key);
                if (cam != null)
                    return false;
                VideoChannelSettings vcsNew = new VideoChannelSettings();
                vcsNew.Key = camData.Key;
                // A StreamSettings object is attached only for cameras that have a streaming
                // interface, and it is attached before Update copies the camera data across.
                if (camData.StreamingIfc != null)
                    vcsNew.CustomDeviceSettings = new StreamSettings();
                vcsNew.Update(camData);
                if (vcsNew.IsActive)
                {
                    settings.auxVideoChannels.Add(vcsNew);
                }
                else
                {
                    settings.inactiveCameras.Add(vcsNew);
                }
                return true;
            }
            catch { }
            finally
            {
                inSubscriberCall = false;
            }
            return false;
        }
        /// <summary>
        /// Remove camera
        /// </summary>
        /// <param name="master">camera manager that removes this camera only</param>
        /// <param name="key">camera key</param>
        /// <returns>true if could be removed</returns>
        public bool RemoveCamera(ICamSubscriber master, int key)
        {
            // A null master is rejected as well as the module's own calls and calls made during
            // InitCameraManager.
            if(Equals(master) || master == null || inInitCall)
                return false;
            try
            {
                inSubscriberCall = true;
                ICamItem cam = settings.findCamera(key);
                if (cam == null)
                    return false;
                else if(cam is VideoSettings)
                {
                    settings.Key = 0;
                    return true;
                }
                else
                {
                    VideoChannelSettings vcs = cam as VideoChannelSettings;
                    if (vcs == null)
                        return false;
                    // The short-circuit means a channel found in auxVideoChannels is removed only
                    // from there; inactiveCameras is searched only when that first removal fails.
                    return settings.auxVideoChannels.Remove(vcs) || settings.inactiveCameras.Remove(vcs);
                }
            }
            catch { }
            finally
            {
                inSubscriberCall = false;
            }
            return false;
        }

        /// <summary>
        /// Update existing camera
        /// </summary>
        /// <param name="master">camera manager that updates this camera only</param>
        /// <param name="camData">updated camera</param>
        /// <param name="fields">fields updated</param>
        /// <returns>true if could be updated</returns>
        public bool UpdateCamera(ICamSubscriber master, ICamItem camData,params string[] fields)
        {
            // A "ReInitHW" entry in fields forces a hardware rebuild in the finally block, even
            // when the camera is unknown and false is returned.
            if (Equals(master) || master == null || inSubscriberCall || inInitCall)
                return false;
            bool doReinit = fields.Contains("ReInitHW");
            try
            {
                inSubscriberCall = true;
                // A null camData is looked up with key -1 instead of throwing here.
                ICamItem cam = settings?.findCamera(camData?.Key ?? -1); ;
                if (cam == null)
                    return false;
                VideoSettings vsSettings1 = cam as VideoSettings;
                if (vsSettings1 != null)
                    return vsSettings1.Update(camData,fields);
                VideoChannelSettings vcs = cam as VideoChannelSettings;
                if (vcs == null)
                    return false;
                // When an update flips IsActive, the channel is moved between the active and
                // inactive lists; the Contains checks keep it from appearing twice in the target
                // list, and the move itself forces a hardware rebuild.
                bool wasActive = vcs.IsActive;
                bool result = vcs.Update(camData,fields);
                if (result && wasActive != vcs.IsActive)
                {
                    if (vcs.IsActive)
                    {
                        settings.inactiveCameras.Remove(vcs);
                        if (!settings.auxVideoChannels.Contains(vcs))
                            settings.auxVideoChannels.Add(vcs);
                    }
                    else
                    {
                        settings.auxVideoChannels.Remove(vcs);
                        if(!settings.inactiveCameras.Contains(vcs))
                            settings.inactiveCameras.Add(vcs);
                    }
                    doReinit = true;
                }
                return result;
            }
            catch { }
            finally
            {
                inSubscriberCall = false;
                if (doReinit)
                    ReInitHW();

            }
            return false;
        }

        /// <summary>
        /// set order of aux video channels
        /// </summary>
        /// <param name="keyOrder">camera keys in the new order</param>
        public bool SetIndex(ICamSubscriber master, List<int> keyOrder,int singleMode)
        {
            // Reordering is refused unless keyOrder has exactly one key per channel across both
            // lists; settings.Key receives singleMode, and 0 there switches the device name to
            // "Multichannel".
            if (Equals(master) || master == null || inInitCall || inSubscriberCall)
                return false;
            bool ret = false;
            try
            {
                if (settings.auxVideoChannels.Count + settings.inactiveCameras.Count != keyOrder.Count)
                    return ret;
                inSubscriberCall = true;
                settings.Key = singleMode;
                // lookup maps each key to its position, so the comparison sorts by that position;
                // keyOrder [7,3,5] gives {7:0,3:1,5:2}, and an active list holding keys 5 and 7
                // becomes 7 then 5. A repeated key keeps its last position.
                Dictionary<int, int> lookup = new Dictionary<int, int>();
                for (int i = 0; i < keyOrder.Count; i++)
                    lookup[keyOrder[i]] = i;
                List<VideoChannelSettings> newOrder = settings.inactiveCameras.ToList();
                // A channel whose key is missing from keyOrder makes the comparer throw inside
                // Sort; the catch then returns false and the finally skips ReInitHW because ret is
                // still false.
                newOrder.Sort((a,b) => lookup[a.Key] - lookup[b.Key]);
                settings.inactiveCameras = newOrder.ToList();
                newOrder = settings.auxVideoChannels.ToList();
                newOrder.Sort((a, b) => lookup[a.Key] - lookup[b.Key]);
                settings.auxVideoChannels = newOrder;
                if(singleMode == 0)
                    settings.DeviceName = "Multichannel";
                ret = true;
                return ret;
            }
            catch { }
            finally
            {
                inSubscriberCall = false;
                if (ret)
                    ReInitHW();
            }
            return false;
        }


        /// <summary>
        /// Reconciles the channel lists after an accepted edit against oldCameras, the snapshot
        /// taken when editing began. Sustained channels (non-zero key) claim their old entries
        /// first, then new channels, then the single camera; old entries still unclaimed become
        /// inactive. Changed channels are sent to the manager, channels still at key 0 get fresh
        /// keys, and the combined key order is sent last.
        /// </summary>
        void adjustCameraManager(List<VideoChannelSettings> oldCameras)
        {
            List<VideoChannelSettings> modified = new List<VideoChannelSettings>();
            adjustSustainedCameras(settings.auxVideoChannels, oldCameras, modified);
            adjustNewCameras(settings.auxVideoChannels, oldCameras, modified);
            adjustSingleCamera(oldCameras, modified);
            adjustInactiveCameras(oldCameras, modified);
            foreach (VideoChannelSettings vcs in modified)
            {
                // These manager calls pass this as master, so the manager's echo back into
                // UpdateCamera is dropped by the Equals(master) check.
                CamManager.Instance.UpdateCamera(this, vcs);
            }
            addNewCameras();
            List<int> keyOrder = new List<int>();
            // The order sent to the manager is active channels first, then inactive ones, skipping
            // nulls, keys of 0 or less and repeated keys.
            for (int i = 0; i < settings.auxVideoChannels.Count; i++)
            {
                VideoChannelSettings vcs = settings.auxVideoChannels[i];
                if(vcs != null && vcs.Key > 0 && !keyOrder.Contains(vcs.Key))
                    keyOrder.Add(vcs.Key);
            }
            for (int i = 0; i < settings.inactiveCameras.Count; i++)
            {
                VideoChannelSettings vcs = settings.inactiveCameras[i];
                if (vcs != null && vcs.Key > 0 && !keyOrder.Contains(vcs.Key))
                    keyOrder.Add(vcs.Key);
            }
            CamManager.Instance.SetIndex(this, keyOrder, settings.Key);

        }
        /// <summary>
        /// The rebuilt inactive list holds exactly the snapshot entries that no current channel
        /// claimed, each forced inactive; any that were active before count as modified. Entries
        /// that exist only in the current inactive list are dropped.
        /// </summary>
        void adjustInactiveCameras(List<VideoChannelSettings> oldCams, List<VideoChannelSettings> modified)
        {
            settings.inactiveCameras.Clear();
            foreach (VideoChannelSettings vcsNew in oldCams)
            {
                if (vcsNew.IsActive)
                    modified.Add(vcsNew);
                vcsNew.IsActive = false;
                settings.inactiveCameras.Add(vcsNew);
            }
        }
        /// <summary>
        /// Matches the module's own single camera against the snapshot. settings.Key is zeroed
        /// before VideoChannelSettings.Create and stays 0 when nothing is created or matched. A
        /// match takes the old entry's key, and that entry is marked modified unless it is equal
        /// and kept its key.
        /// </summary>
        void adjustSingleCamera(List<VideoChannelSettings> oldCams, List<VideoChannelSettings> modified)
        {
            int oldKey = settings.Key;
            settings.Key = 0;
            VideoChannelSettings vcsNew = VideoChannelSettings.Create(settings);
            if (vcsNew == null)
                return;
            VideoChannelSettings vcsOld = findVideoChannel(vcsNew, oldCams);
            if (vcsOld == null)
                return;
            oldCams.Remove(vcsOld);
            if (!(vcsOld.IsEqual(vcsNew) && oldKey == vcsOld.Key) && !modified.Contains(vcsOld))
                modified.Add(vcsOld);
            settings.Key = vcsOld.Key;
        }
        /// <summary>
        /// True when both channels have a streaming interface or neither has one.
        /// </summary>
        static bool usingSameInterface(VideoChannelSettings vcs, VideoChannelSettings vcsRef)
        {
            return (  vcs.StreamingIfc != null) == (vcsRef.StreamingIfc != null);
        }

        /// <summary>
        /// Only channels that already carry a key are handled here; channels with key 0 are left
        /// for adjustNewCameras.
        /// </summary>
        static void adjustSustainedCameras(List<VideoChannelSettings> cams, List<VideoChannelSettings> oldCams, List<VideoChannelSettings> modified)
        {
            foreach (VideoChannelSettings vcs in cams)
                if (vcs.Key != 0)
                    adjustSustainedCamera(vcs, oldCams, modified);
        }
        static void adjustNewCameras(List<VideoChannelSettings> cams, List<VideoChannelSettings> oldCams, List<VideoChannelSettings> modified)
        {
            foreach (VideoChannelSettings cam in cams)
                if (cam.Key == 0)
                    adjustNewCamera(cam, oldCams, modified);
        }
        /// <summary>
        /// A keyed channel with no matching old entry has its key reset to 0. Because
        /// adjustNewCameras runs next over the same list and selects key 0, that channel gets a
        /// second match attempt and, failing that, a fresh key from addNewCameras. Each matched old
        /// entry is removed from oldCams so it cannot be claimed twice.
        /// </summary>
        static void adjustSustainedCamera(VideoChannelSettings cam, List<VideoChannelSettings> oldCams, List<VideoChannelSettings> modified)
        {
            if (cam.Key == 0)
                return;
            VideoChannelSettings vcs = findVideoChannel(cam, oldCams);
            if (vcs == null)
            {
                cam.Key = 0;
                return;
            }
            oldCams.Remove(vcs);
            // An unchanged channel that kept its key needs no manager update.
            if (vcs.IsEqual(cam) && cam.Key == vcs.Key)
                return;
            cam.Key = vcs.Key;
            // A camera position is copied from the old entry only when the edited channel has
            // none, so an edited position is never overwritten.
            if (vcs.CameraPosition != null)
            {
                if (cam.CameraPosition == null)
                {
                    cam.CameraPosition = new SmartFrame.App.Settings.CamPositionSettings();
                    cam.CameraPosition.Update(vcs.CameraPosition);
                }
            }
            if (!modified.Contains(cam))
                modified.Add(cam);
        }
        /// <summary>
        /// A new channel that matches an old entry takes over that entry's key and is always
        /// reported as modified, even when its content is equal; the position is copied only when
        /// the content differs.
        /// </summary>
        static void adjustNewCamera(VideoChannelSettings cam, List<VideoChannelSettings> oldCams, List<VideoChannelSettings> modified)
        {
            if (cam.Key != 0)
                return;
            VideoChannelSettings vcs = findVideoChannel(cam, oldCams);
            if (vcs == null)
                return;
            oldCams.Remove(vcs);
            cam.Key = vcs.Key;
            if (!modified.Contains(cam))
                modified.Add(cam);
            if (vcs.IsEqual(cam))
                return;
            if (vcs.CameraPosition != null)
            {
                if (cam.CameraPosition == null)
                {
                    cam.CameraPosition = new SmartFrame.App.Settings.CamPositionSettings();
                    cam.CameraPosition.Update(vcs.CameraPosition);
                }
            }
        }

        /// <summary>
        /// Linear search that returns the first channel with the key, or null.
        /// </summary>
        static VideoChannelSettings findVideoChannel(int key, List<VideoChannelSettings> cams)
        {
            foreach (VideoChannelSettings vcs in cams)
                if (vcs.Key == key)
                    return vcs;
            return null;
        }
        /// <summary>
        /// Tries three ways from strictest to loosest: the entry with the same key if IsSimilar
        /// with the strict flag accepts it, then any IsEqual entry, then any entry IsSimilar with
        /// the loose flag accepts. With an empty oldCams the result is always null.
        /// </summary>
        static VideoChannelSettings findVideoChannel(VideoChannelSettings cam, List<VideoChannelSettings> oldCams)
        {
            if (cam == null)
                return null;
            VideoChannelSettings ret = findVideoChannel(cam.Key, oldCams);
            if (cam.IsSimilar(ret,true))
                return ret;
            for (int i = 0; i < oldCams.Count; i++)
                if (cam.IsEqual(oldCams[i]))
                    return oldCams[i];
            for (int i = 0; i < oldCams.Count; i++)
                if (cam.IsSimilar(oldCams[i],false))
                    return oldCams[i];
            return null;
        }
        /// <summary>
        /// Gives every channel that is still at key 0 in either list a fresh key from the manager
        /// and registers it. For a device that is not multichannel, the module's own single camera
        /// is also registered when settings.Key is 0; settings.Key and the new channel then hold
        /// the same key.
        /// </summary>
        void addNewCameras()
        {
            addNewCameras(settings.auxVideoChannels);
            addNewCameras(settings.inactiveCameras);
            if(settings.Key == 0 && !CamManagerUtil.IsMultichannel(settings))
            {
                VideoChannelSettings vcsNew = VideoChannelSettings.Create(this.settings);
                if (vcsNew == null)
                    return;
                settings.Key = vcsNew.Key = CamManager.Instance.NextKey;
                CamManager.Instance.AddCamera(this, vcsNew);
            }

        }
        void addNewCameras(IList<VideoChannelSettings> vcsList)
        {
            for (int i = 0; i < vcsList.Count; i++)
            {
                VideoChannelSettings vcs = vcsList[i];
                if (vcs.Key == 0)
                {
                    vcs.Key = CamManager.Instance.NextKey;
                    CamManager.Instance.AddCamera(this, vcs);
                }
            }
        }
        #endregion

        /// <summary>
        /// videoForm is the same window passed to the base constructor; sink writes recordings and
        /// source plays them back.
        /// </summary>
        VideoForm videoForm = null;
        VideoFileSinkModule sink = null;
        VideoFileSourceModule source = null;
        ContextMenu VideoPanelContextMenu;
        MenuItem cmiSetupVideo;
        MenuItem cmiLocked;
        MenuItem cmiSetupOverlay;
        MenuItem cmiSetupSpeedDisplay;
        MenuItem cmiExportOverlaySetup;
        MenuItem cmiImportOverlaySetup;

        MenuItem cmiResetVidStart;
        MenuItem cmiSetVidStart;
        Slider cmiSetVidStartSlider;

        bool mouseIsDown;
        System.Drawing.Point locationMouseDown;
        /// <summary>
        /// LastStatus is the state seen by the last UpdateHWStatus call, used to detect that the
        /// status line needs a repaint.
        /// </summary>
        CurrentStates LastStatus = CurrentStates.Default;
        CurrentStates _CurrentStatus = CurrentStates.Default;
        VideoSettings settings;
        /// <summary>
        /// Binary snapshot of both channel lists taken when a property edit starts; null when no
        /// edit is pending, and discarded when a different settings object is assigned.
        /// </summary>
        MemoryStream orgEditCameras;

        #region support multiple cameras
        /// <summary>
        /// adjustStreamDevices compares these names case-insensitively as prefixes of stream device
        /// names to decide whether a default streaming entry has to be added.
        /// </summary>
        internal const string T48Camera = "branetor";
        internal const String TRUGRDCamera = "TRUGRD Streaming";
        #endregion

        /// <summary>
        /// Command input that accepts up to five sources; it carries recording file names,
        /// SFCommand objects and the overlay helper, dispatched by commandInput_GotNewDataEvent.
        /// </summary>
        TDataSink<SFCommand> commandInput = new TDataSink<SFCommand>();

        ReplayStates replayState = ReplayStates.NotYetLoaded;
        int fileCurrentTime = 0;
        /// <summary>
        /// The same overlay object is handed to the sink and to every capture handler, so recording
        /// and live view share one overlay.
        /// </summary>
        DxVideoOverlay videoOverlayCapture = new DxVideoOverlay();

        HWStatusLabel deviceStatusIcon;
        HWStatusStringComboBox deviceNames;
        /// <summary>
        /// Maps each localized device name shown in the combo box to the raw device name stored in
        /// settings.DeviceName.
        /// </summary>
        Dictionary<string, string> currentDevices = new Dictionary<string, string>();
        HWStatusLabel deviceInfo;
        const string deviceInfoDefaultText = "-";
        HWStatusButton propsButton;
        HWStatusCheckButton onButton;
        HWStatusButton reInitButton;
        HWStatus hwStatus = new HWStatus();
        /// <summary>
        /// Guards against nested runs of UpdateHWStatusAsync and ReInitHW respectively.
        /// </summary>
        bool insideUpdateHWStatusAsync = false;
        bool insideReInitHW = false;
        /// <summary>
        /// Passed by ref to the handler's Init and compared with the handler's InitCookie in
        /// UpdateHWStatus; a difference means a new handler is in place and the status line must be
        /// refreshed.
        /// </summary>
        int videoCaptureHandlerInitCookie = -1;
        VideoCaptureHandler _videoCaptureHandler;
        /// <summary>
        /// Set once UpdateUI throws; from then on UpdateUI does nothing for the life of this
        /// instance.
        /// </summary>
        bool noDirectXFound = false;
        VideoOverlayHelper videoOverlayHelper;
        /// <summary>
        /// Kept as a field so the same delegate instance can be subscribed to and unsubscribed from
        /// each overlay helper.
        /// </summary>
        VideoModuleConntectedCheckEventHandler videoModuleConntectedCheck;

        /// <summary>
        /// videoForm must be assigned before InitializeContextMenu, which reads the form's context
        /// menu strip; InitHWStatus must run before the first status line is moved into the
        /// settings panel at the end.
        /// </summary>
        public File_Video()
            :
            base(new VideoForm())
        {
            source = new VideoFileSourceModule(false);
            this.videoForm = ((VideoForm)window);
            videoForm.Load += new EventHandler(videoForm_Loaded);
            videoForm.FormClosing += new FormClosingEventHandler(videoForm_FormClosing);
            videoForm.SizeChanged+=new EventHandler(videoForm_SizeChanged);
            InitHWStatus();
            InitializeContextMenu(videoForm.PanelVideoOverlay);
            this.sink = new VideoFileSinkModule(videoOverlayCapture);
            this.sink.RecordStateChanged += new RecordStateChangedEventHandler(Sink_RecordStateChanged);
            videoModuleConntectedCheck = new VideoModuleConntectedCheckEventHandler(videoOverlayHelper_VideoModuleConntectedCheck);
            videoForm.PanelVideoOverlay.MouseDown += new MouseEventHandler(videoForm_MouseDown);
            videoForm.PanelVideoOverlay.MouseMove += new MouseEventHandler(videoForm_MouseMove);
            videoForm.PanelVideoOverlay.MouseUp += new MouseEventHandler(videoForm_MouseUp);
            videoForm.PanelVideoOverlay.MouseWheel += new MouseEventHandler(videoForm_MouseWheel);
            videoForm.PanelVideoOverlay.KeyDown += new KeyEventHandler(videoForm_KeyDown);
            SettingsManager.Instance.AppSettings.PropertyChanged += AppSettings_PropertyChanged;
            ModuleManager.Instance.PropertyChanged += AppSettings_PropertyChanged;

            var pnl = videoForm.PanelVideoSettings;
            if (pnl != null)
            {
                pnl.AutoSize = true;
                foreach (var ctrl in hwStatus.HWStatusLines[0])
                    pnl.Controls.Add(ctrl);
            }
        }
        #region event handling
        /// <summary>
        /// Shared handler for both the application settings and the module manager: a
        /// "CameraModels" change rebuilds the stream device names, and a "State" change to Running
        /// registers this module's cameras with the camera manager.
        /// </summary>
        private void AppSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "CameraModels":
                    ReInitStreamSettings();
                    break;
                case "State":
                    {
                        if (ModuleManager.Instance.State == ModuleManager.AppState.Running)
                            InitCameraManager();
                    }
                    break;
            }
        }

        /// <summary>
        /// Passes the sink's record state changes to this module's own listeners with this module
        /// as sender.
        /// </summary>
        private void Sink_RecordStateChanged(object sender, RecordStateChangedEventArgs e)
        {
            if (RecordStateChanged != null)
                RecordStateChanged(this, e);
        }
        #endregion
        public override void CreateDataInterfaces()
        {
            // The command input is registered as a data interface of the module before its limit
            // and handler are set.
            dataInterfaces.Add(commandInput);
            commandInput.MaxNrDataSources = 5;
            commandInput.GotNewDataEvent += new NewDataEventHandler(commandInput_GotNewDataEvent);
        }

        /// <summary>
        /// Releases the replay source, the sink, the overlay helper subscription, the capture
        /// handler, the status controls, the settings and then the form, before the base class.
        /// </summary>
        public override void Dispose()
        {
            if (source != null)
            {
                source.Dispose();
                source = null;
            }

            if (sink != null)
            {
                sink.Dispose();
                sink = null;
            }
            if (videoOverlayHelper != null)
            {
                videoOverlayHelper.VideoModuleConntectedCheck -= videoModuleConntectedCheck;
                videoOverlayHelper = null;
            }
            if (commandInput != null)
            {
                // A new delegate with the same target and method compares equal to the one added
                // in CreateDataInterfaces, so this removal detaches it.
                commandInput.GotNewDataEvent -= new NewDataEventHandler(commandInput_GotNewDataEvent);
            }
            // Assigning null goes through the property setter, which disposes the current capture
            // handler.
            videoCaptureHandler = null;
            deinitHWStatus();
            if (settings != null)
            {
                settings.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(settings_PropertyChanged);
                settings.Dispose();
                settings = null;
            }
            if (videoForm != null && !videoForm.IsDisposed)
            {
                videoForm.SizeChanged -= new EventHandler(videoForm_SizeChanged);
                videoModuleConntectedCheck = new VideoModuleConntectedCheckEventHandler(videoOverlayHelper_VideoModuleConntectedCheck);
                videoForm.PanelVideoOverlay.MouseDown -= new MouseEventHandler(videoForm_MouseDown);
                videoForm.PanelVideoOverlay.MouseMove -= new MouseEventHandler(videoForm_MouseMove);
                videoForm.PanelVideoOverlay.MouseUp -= new MouseEventHandler(videoForm_MouseUp);
                videoForm.PanelVideoOverlay.MouseWheel -= new MouseEventHandler(videoForm_MouseWheel);
                videoForm.PanelVideoOverlay.KeyDown -= new KeyEventHandler(videoForm_KeyDown);
                DeinitContextMenu();
                videoForm.Dispose();
                videoForm = null;
            }
            base.Dispose();
        }

        /// <summary>
        /// Builds a WPF context menu for the WinForms video panel; it is shown from the panel's
        /// MouseUp on a right click, and the panel is kept in Tag so DeinitContextMenu can unhook
        /// that handler.
        /// </summary>
        void InitializeContextMenu(Panel panel)
        {

            // Add contextmenu for videoform:
            RoutedEventHandler clickEventHandler = new RoutedEventHandler(m_Click);
            VideoPanelContextMenu = new ContextMenu();
            VideoPanelContextMenu.Opened += MainContextMenu_Opened;
            AddFormContextMenuEntries(videoForm.TabPageContextMenuStrip);

            cmiSetupOverlay = ContextMenuHelper.InitTextMenu(Resources.stringSetupOverlay, clickEventHandler);
            cmiSetupSpeedDisplay = ContextMenuHelper.InitTextMenu(Resources.stringSetupSpeedDisplayOverlay, clickEventHandler);
            cmiExportOverlaySetup = ContextMenuHelper.InitTextMenu(Resources.stringExportOverlaySettings, clickEventHandler);
            cmiImportOverlaySetup = ContextMenuHelper.InitTextMenu(Resources.stringImportOverlaySettings, clickEventHandler);
            VideoPanelContextMenu.Items.Add(cmiSetupOverlay);
            VideoPanelContextMenu.Items.Add(cmiSetupSpeedDisplay);
            VideoPanelContextMenu.Items.Add(cmiExportOverlaySetup);
            VideoPanelContextMenu.Items.Add(cmiImportOverlaySetup);
            VideoPanelContextMenu.Items.Add(new Separator());

            // create manual start
            cmiResetVidStart = ContextMenuHelper.InitTextMenu(Resources.cmResetVidStart, clickEventHandler);
            VideoPanelContextMenu.Items.Add(cmiResetVidStart);

            cmiSetVidStartSlider = new Slider();
            // The start-offset slider spans -5000 to 5000 and snaps to steps of 50, so every
            // offset it sets is a multiple of 50 ms.
            cmiSetVidStartSlider.Minimum = -5000;
            cmiSetVidStartSlider.Maximum = 5000;
            cmiSetVidStartSlider.IsSnapToTickEnabled = true;
            cmiSetVidStartSlider.TickFrequency = 50;
            cmiSetVidStartSlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(Slider_ValueChanged);
            // The menu item hosting the slider starts with an empty header; UpdateContentText
            // fills it whenever the menu opens or the slider moves.
            cmiSetVidStart = ContextMenuHelper.InitCheckBoxMenu("", new List<System.Windows.Controls.Control>() { cmiSetVidStartSlider }, true, clickEventHandler);
            VideoPanelContextMenu.Items.Add(cmiSetVidStart);

            // Add right-click-menu to panel
            VideoPanelContextMenu.Tag = panel;
            panel.MouseUp += VideoForm_MouseUp;
        }
        void DeinitContextMenu()
        {
            // The panel reference comes from the Tag set in InitializeContextMenu.
            Panel panel = VideoPanelContextMenu.Tag as Panel;
            if (panel != null)
                panel.MouseUp -= VideoForm_MouseUp;
            if(VideoPanelContextMenu != null)
                VideoPanelContextMenu.Opened -= MainContextMenu_Opened;
        }

        /// <summary>
        /// Mirrors the first two entries of the form's tab-page menu strip: entry 0 goes to the top
        /// followed by a separator, and entry 1 becomes a check item inserted at position 1,
        /// between them. Tag keeps the original ToolStripMenuItem so m_Click can forward clicks. It
        /// runs again each time the menu opens, since the strip may have had fewer entries earlier,
        /// and does nothing once both items exist.
        /// </summary>
        void AddFormContextMenuEntries(ContextMenuStrip cms)
        {
            if (cms == null)
                return;
            if (cmiSetupVideo != null && cmiLocked != null)
                return;
            RoutedEventHandler clickEventHandler = new RoutedEventHandler(m_Click);
            if (cmiSetupVideo == null && cms.Items.Count > 0)
            {
                cmiSetupVideo = ContextMenuHelper.InitTextMenu(cms.Items[0].Text, clickEventHandler);
                cmiSetupVideo.Tag = cms.Items[0];
                VideoPanelContextMenu.Items.Insert(0, cmiSetupVideo);
                VideoPanelContextMenu.Items.Insert(1, new Separator());
            }
            if (cmiLocked == null && cms.Items.Count > 1)
            {
                cmiLocked = ContextMenuHelper.InitCheckBoxMenu(cms.Items[1].Text, true, clickEventHandler);
                cmiLocked.Tag = cms.Items[1];
                VideoPanelContextMenu.Items.Insert(1, cmiLocked);
            }
        }
        #region right click menu handling
        /// <summary>
        /// When the main right-click-contextmenu (of the panel) opens, then the status of the videoForm/Multichannel must be set
        /// </summary>
        void MainContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // The locked item's check state and text are copied from the form's own menu entry
            // each time the menu opens.
            AddFormContextMenuEntries(videoForm.TabPageContextMenuStrip);
            if (this.cmiLocked.Tag is ToolStripMenuItem)
            {
                ToolStripMenuItem tsmi = (ToolStripMenuItem)cmiLocked.Tag;
                ContextMenuHelper.UpdateItemMenu(cmiLocked, tsmi.Text);
                cmiLocked.IsChecked = tsmi.Checked;
            }
            // Speed display, export and import entries are shown only when the application level
            // is replay or both; the speed display also needs an overlay helper, and overlay setup
            // needs a helper without HMI.
            var vis = SettingsManager.Instance.AppSettings.ModuleManagerSettings.AppLevel == SmartFrame.App.Settings.Module.App.SFAppType.replay
                || SettingsManager.Instance.AppSettings.ModuleManagerSettings.AppLevel == SmartFrame.App.Settings.Module.App.SFAppType.both
                ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            cmiSetupSpeedDisplay.Visibility = videoOverlayHelper != null ? vis : System.Windows.Visibility.Collapsed;
            cmiExportOverlaySetup.Visibility = vis;
            cmiImportOverlaySetup.Visibility = vis;
            cmiSetupOverlay.Visibility = videoOverlayHelper != null && !videoOverlayHelper.hasHMI ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

            // The slider shows the source's current offset and is disabled without a source;
            // setting its Value here also raises Slider_ValueChanged.
            var value = this.source != null ? this.source.GetVidOffset() : 0;
            cmiSetVidStartSlider.IsEnabled = this.source != null;
            cmiSetVidStartSlider.Value = value;

            UpdateContentText(value);
        }

        /// <summary>
        /// The "+#;-#;0" format gives signed output: 150 shows "+150ms", -50 shows "-50ms" and 0
        /// shows "0ms".
        /// </summary>
        void UpdateContentText(long value)
        {
            string newText = string.Format("{0} ({1:+#;-#;0}ms)", Resources.cmSetVideoStart, value);
            ContextMenuHelper.UpdateItemMenu(this.cmiSetVidStart, newText);
        }
        
        void Slider_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            
            var slider = sender as Slider;
            if (slider == null || this.source == null)
                return;
            // The slider moves the offset relative to its current value: old 100 with slider 50
            // gives 50. An unchanged value (set when the menu opens) moves nothing, because a
            // shift of 0 resets the offset. The text then shows the value the source actually
            // stored, which may differ from the requested one.
            long diff = (long)Math.Round(slider.Value);
            long old = this.source.GetVidOffset();
            if (diff != old)
                this.source.SetVidOffset(old - diff);
            diff = this.source.GetVidOffset();
            UpdateContentText(diff);
        }

        /// <summary>
        /// Only the right button is handled here; left-button release on the same panel is handled
        /// by the separately subscribed videoForm_MouseUp.
        /// </summary>
        void VideoForm_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Show right-click-contextmenu:
            if (e.Button == MouseButtons.Right)
            {
                VideoPanelContextMenu.IsOpen = true;
                return;
            }

        }
        /// <summary>
        /// Dispatches by comparing the sender with each stored menu item; items tagged with a form
        /// menu entry forward the click to that entry.
        /// </summary>
        void m_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (sender == cmiSetupOverlay)
            {
                VideoForm_Setup_Overlay_Click(null, null);
                return;
            }
            else if (sender == cmiSetupSpeedDisplay)
            {
                VideoForm_Setup_SpeedDisplay_Click(null, null);
                return;
            }
            else if (sender == cmiExportOverlaySetup)
            {
                VideoForm_Export_OverlaySetup_Click(null, null);
                return;
            }
            else if (sender == cmiImportOverlaySetup)
            {
                VideoForm_Import_OverlaySetup_Click(null, null);
                return;
            }
            else if (sender == cmiResetVidStart)
            {
                // Simulate Ctrl+Space keydown:
                videoForm_KeyDown(null, new System.Windows.Forms.KeyEventArgs(Keys.Space | Keys.Control | Keys.Back));
                return;
            }
            else if (sender == cmiSetVidStart)
            {
                // Do nothing, the Slider handles everything
                return;
            }
            else if (item.Tag is ToolStripMenuItem)
            {
                // Simulate click of Form's context menu
                ((ToolStripMenuItem)item.Tag).PerformClick();
            }
        }
        #endregion
        /// <summary>
        /// Supplies two menu entries, a titled one and an untitled one, both marked with the same
        /// MenuItemHandling values.
        /// </summary>
        protected override void CreateMenuItemList()
        {
            tsmiList = new List<ToolStripMenuItem>();

            ToolStripMenuItem tsmiSeparation = new ToolStripMenuItem();
            tsmiSeparation.Text = Resources.titleVideoForm;
            tsmiSeparation.Size = new Size(45, 25);
            tsmiSeparation.Tag = new MenuItemHandling(MenuSwitch.Unused, MenuSwitch.DontCare, 0);
            tsmiList.Add(tsmiSeparation);

            ToolStripMenuItem tsmiMenuSeparatable = new ToolStripMenuItem();
            tsmiMenuSeparatable.Tag = new MenuItemHandling(MenuSwitch.Unused, MenuSwitch.DontCare, 0);
            tsmiList.Add(tsmiMenuSeparatable);
        }

        /// <summary>
        /// Only "controller.mode" is handled, and its value must be an int because of the cast; the
        /// settings panel is shown only in record mode. Any other key returns false.
        /// </summary>
        public bool SetParam(string key, object value)
        {
            if (key == "controller.mode")
            {
                var ctrlrPanel = videoForm.PanelVideoSettings;
                if (ctrlrPanel == null)
                    return false;
                ctrlrPanel.Visible = GetSetParmUtil.IsControllerInRecordMode((int)value);
                // To update assigned device:
                UpdateDeviceSelection(settings?.DeviceName);
                return true;
            }
            return false;
        }
        /// <summary>
        /// "controller.mode" reports 1 when the settings panel is visible and 0 otherwise;
        /// "controller.canStartRecord" reports whether the live preview is running without failure.
        /// </summary>
        public bool GetParam(string key, ref object value)
        {
            switch (key)
            {
                case "controller.mode":
                    {
                        var ctrlrPanel = videoForm.PanelVideoSettings;
                        if (ctrlrPanel == null)
                            return false;
                        value = ctrlrPanel.Visible ? 1 : 0;
                        return true;
                    }
                case "controller.canStartRecord":
                    value = PreviewOK;
                    return true;
            }

            return false;
        }
        private void videoForm_Loaded(object sender, EventArgs e)
        {
            // Fills the device combo box once the form exists.
            onDeviceListUpdate();
        }

        /// <summary>
        /// Undoes the registrations made in the constructor and in InitCameraManager when the
        /// window closes.
        /// </summary>
        private void videoForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            CamManager.Instance.Unregister(this);
            SettingsManager.Instance.AppSettings.PropertyChanged -= AppSettings_PropertyChanged;
            ModuleManager.Instance.PropertyChanged -= AppSettings_PropertyChanged;
        }
        #region context menu event actions
        private void videoForm_MouseWheel(object sender, MouseEventArgs e)
        {
            if (videoOverlayHelper == null)
                return;
            // Wheel up zooms in, wheel down zooms out, and a delta of 0 does nothing.
            if (e.Delta > 0)
                videoOverlayHelper.SetZoom(true);
            else
          // wheel down
          if (e.Delta < 0)
                videoOverlayHelper.SetZoom(false);
        }

        private void videoForm_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;
            // Restores the normal cursor at the end of a left-button drag.
            System.Windows.Forms.CursorConverter cc = new System.Windows.Forms.CursorConverter();
            videoForm.Cursor = (Cursor)cc.ConvertFrom(SmartFrame.App.Properties.Resources.hns);
            mouseIsDown = false;
        }

        private void videoForm_MouseMove(object sender, MouseEventArgs e)
        {
            if (videoOverlayHelper == null)
                return;
            if (e.Button == MouseButtons.Left && mouseIsDown)
            {
                // The overlay is panned by the distance from the last reported position, which is
                // then updated, so each move sends only the new part of the drag; note the
                // y-then-x argument order.
                float x = e.Location.X - locationMouseDown.X;
                float y = e.Location.Y - locationMouseDown.Y;
                videoOverlayHelper.SetMouseMoveDelta(y, x);
                locationMouseDown.X = e.Location.X;
                locationMouseDown.Y = e.Location.Y;
            }
        }

        private void videoForm_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;
            // Focusing the panel on left press lets the Ctrl+arrow keys of videoForm_KeyDown reach
            // it.
            System.Windows.Forms.CursorConverter cc = new System.Windows.Forms.CursorConverter();
            (sender as Panel)?.Focus();
            videoForm.Cursor = (Cursor)cc.ConvertFrom(SmartFrame.App.Properties.Resources.hmove);
            locationMouseDown = e.Location;

            mouseIsDown = true;
        }
        private void videoForm_KeyDown(object sender, KeyEventArgs e)
        {
            // Without Ctrl nothing happens; Ctrl gives a 50 ms step and Ctrl+Shift a 250 ms step.
            // Left shifts by the positive step, Right by the negative one, Down sends 0 and Up is
            // ignored; Ctrl+Shift+Right, for example, calls SetVidOffset(-250).
            long viOffset = e.Control ? e.Shift ? 250 : 50 : 0;
            if (viOffset == 0)
                return;

            switch (e.KeyCode)
            {
                case Keys.Right:
                    viOffset = -viOffset;
                    goto case Keys.Left;
                case Keys.Down:
                    viOffset = 0;
                    goto case Keys.Left;
                case Keys.Left:
                    this.source?.SetVidOffset(viOffset);
                    break;
                case Keys.Up:
                    break;
                default:
                    return;
            }
        }

        private void VideoForm_Setup_Overlay_Click(object sender, EventArgs e)
        {
            if (videoOverlayHelper == null)
                return;
            // The overlay setup dialog is modeless and works directly on the current overlay
            // helper.
            var dlg = new SmartFrame.Modules.File.Video.Overlay.SetupOverlayDlg();
            dlg.VideoOverlayHelper = this.videoOverlayHelper;
            dlg.Show();
        }

        private void VideoForm_Setup_SpeedDisplay_Click(object sender, EventArgs e)
        {
            if (videoOverlayHelper == null)
                return;
            // The speed display settings are edited in place through a modal property editor.
            var dlg = new SmartFrame.App.Forms.PropertyEditor() { Text = Resources.SpeedDisplaSettingCaption };
            dlg.SetPropertyObject(videoOverlayHelper.SpeedDisplaySettings);
            dlg.ShowDialog();
        }

        private void VideoForm_Export_OverlaySetup_Click(object sender, EventArgs e)
        {
            // Any file name chosen in the save dialog is written as overlay XML.
            var saveFileDialog1 = new SaveFileDialog();
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                //Get the path of specified file
                String xmlPath = saveFileDialog1.FileName;
                SaveOverlaySettingsToXML(xmlPath);
            }
        }
        private void VideoForm_Import_OverlaySetup_Click(object sender, EventArgs e)
        {
            // The chosen file is read as overlay XML and applied to the current overlay helper.
            var openFileDialog = new OpenFileDialog();
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                //Get the path of specified file
                String xmlPath = openFileDialog.FileName;
                LoadOverlaySettingsFromXML(xmlPath);
            }
        }
        #endregion

        private void videoForm_SizeChanged(object sender, EventArgs e)
        {
            // A resize forces an immediate redraw of the replay or live view.
            UpdateUI(sender, null);
        }
        #region Interface IFileSink support
        public object FileSinkModule
        {
            get
            {
                return sink;
            }
        }

        public SmartFrameModule SmartFrameModule
        {
            get
            {
                // Both this and FileModule derive from the sink through as-casts and are null when
                // the sink is not of that type.
                return FileSinkModule as SmartFrameModule;
            }
        }

        public FileModule FileModule
        {
            get
            {
                return FileSinkModule as FileModule;
            }
        }
        public FileSourceModule FileSourceModule
        {
            get
            {
                return this.source;
            }
        }

        /// <summary>
        /// True only when every bit in s is set; for s = SavingData | SavingDataFailed, both bits
        /// must be present.
        /// </summary>
        private bool IsStateSet(CurrentStates s)
        {
            return s == (s & CurrentState);
        }
        /// <summary>
        /// True only when none of the bits in s are set.
        /// </summary>
        private bool IsStateNotSet(CurrentStates s)
        {
            return (s & CurrentState) == CurrentStates.Default;
        }
        private void StateClear(CurrentStates s)
        {
            // Goes through the CurrentState setter, so clearing bits that were set triggers a
            // status update.
            CurrentState &= ~s;
        }
        private bool PreviewOK
        {
            get
            {
                return IsStateSet(CurrentStates.Preview) && IsStateNotSet(CurrentStates.PreviewFailed);
            }
        }
        private bool SavingDataOK
        {
            get
            {
                return IsStateSet(CurrentStates.SavingData) && IsStateNotSet(CurrentStates.SavingDataFailed);
            }
        }

        /// <summary>
        /// Setting the same value does nothing; any real change calls UpdateHWStatus, which may be
        /// on a non-UI thread and therefore only posts the repaint.
        /// </summary>
        private CurrentStates CurrentState
        {
            get { return _CurrentStatus; }
            set
            {
                if (_CurrentStatus != value)
                {
                    _CurrentStatus = value;
                    UpdateHWStatus();
                }
            }
        }
        public override Object Settings
        {
            get
            {
                return settings;
            }
            set
            {
                // Assigning a different settings object discards any pending edit snapshot, while
                // re-assigning the same object keeps it.
                if (settings != value)
                    orgEditCameras = null;
                // Handlers are removed from the old object before new ones are added, so
                // re-assigning the same object (as "ImportFinalized" does) does not subscribe them
                // twice.
                if (settings != null)
                {
                    settings.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(settings_PropertyChanged);
                    settings.CameraModels.CollectionChanged -= CameraModels_CollectionChanged;
                }
                settings = (VideoSettings)value;
                if (settings != null)
                {
                    sink.Settings = settings.VideoSinkSettings;
                    source.Settings = settings.VideoSourceSettings;
                    videoForm.Settings = settings;
                    // Stream devices are merged before CollectionChanged is hooked, so the
                    // additions made during the merge do not trigger a commit of their own;
                    // adjustStreamDevices commits once at the end.
                    adjustStreamDevices(settings.CameraModels);
                    settings.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(settings_PropertyChanged);
                    settings.CameraModels.CollectionChanged += CameraModels_CollectionChanged;
                    source.Form = videoForm;
                    // for use in Property dialog:
                    PropertyDialog.Form = videoForm;
                    PropertyDialog.MJPEGCamConnectionSettings = settings.MJPEGCamConnectionSettings;
                    PropertyDialog.CompressionName = settings.Compression;
                    source.VideoOverlayEnabled = settings.VideoOverlayEnabled;
                    videoOverlayCapture.VideoOverlayEnabled = settings.VideoOverlayEnabled;
                    // The replay source settings take their playback options from the top-level
                    // settings each time settings are assigned.
                    settings.VideoSourceSettings.PlayNTSCasPAL = settings.PlayNTSCasPAL;
                    settings.VideoSourceSettings.FixLostFrames = settings.FixLostFrames;
                    settings.VideoSourceSettings.SyncWithStream = settings.SyncWithStream;
                }
            }
        }
        void settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A change raised with a StreamDeviceSettings as sender only commits the camera model
            // list to the application settings.
            if(sender is StreamDeviceSettings)
            {
                CommitCameraModels();
                return;
            }
            // Device name and connection changes always rebuild the hardware; a channel list
            // change does so only for a multichannel device.
            if (e.PropertyName == "DeviceName" 
                || e.PropertyName == "Connection" 
                || (e.PropertyName == "ChannelList" && CamManagerUtil.IsMultichannel(settings)))
            {
                UpdateDeviceSelection(settings?.DeviceName);
                ReInitHW();
            }
            else if (e.PropertyName == "Compression")
            {
            }
            else if (e.PropertyName == "ImportFinalized")
            {
                // Re-assigning the imported settings pushes its sub-settings to the sink, source
                // and form again before the hardware is rebuilt.
                Settings = settings;
                ReInitHW();
            }
            else if (e.PropertyName == "CameraModels")
            {
                ReInitStreamSettings();
            }
            else if (e.PropertyName == "VideoOverlayEnabled")
            {
                source.VideoOverlayEnabled = settings.VideoOverlayEnabled;
                videoOverlayCapture.VideoOverlayEnabled = settings.VideoOverlayEnabled;
            }
            else if( e.PropertyName == "OnStartEdit")
            {
                OnStartEditSettings();
            }
            else if (e.PropertyName == "OnAcceptEdit")
            {
                OnFinalizeEditSettings(true);
            }
            else if (e.PropertyName == "OnCancelEdit")
            {
                OnFinalizeEditSettings(false);
            }
        }
        /// <summary>
        /// Takes one snapshot per edit; a second start while one is pending keeps the first. Binary
        /// serialization makes a deep copy, so later edits to the live channel objects do not alter
        /// it. If serialization fails the snapshot is null and an accepted edit then treats every
        /// channel as new.
        /// </summary>
        void OnStartEditSettings()
        {
            if (orgEditCameras != null)
                return;
            try
            {
                orgEditCameras = new MemoryStream();
                BinaryFormatter fm = new BinaryFormatter();
                List<VideoChannelSettings> cameras = settings.auxVideoChannels.ToList();
                foreach (var x in settings.inactiveCameras)
                    cameras.Add(x);
                fm.Serialize(orgEditCameras, cameras);
                // The stream is rewound so OnFinalizeEditSettings can deserialize it from the
                // start.
                orgEditCameras.Position = 0;
            }
            catch
            {
                orgEditCameras = null;
            }
        }
        /// <summary>
        /// Only an accepted edit is reconciled with the camera manager; both accept and cancel drop
        /// the snapshot and rebuild the hardware. With no snapshot, the old list is empty, so every
        /// channel loses its key and addNewCameras gives each a fresh one.
        /// </summary>
        void OnFinalizeEditSettings(bool acceptChanges)
        {
            try
            {
                if (acceptChanges)
                {
                    var oldCameras = (orgEditCameras != null ? (new BinaryFormatter()).Deserialize(orgEditCameras) as List<VideoChannelSettings> : new List<VideoChannelSettings>());
                    adjustCameraManager(oldCameras);
                }
            }
            catch { }
            finally
            {
                orgEditCameras = null;
                ReInitHW();
            }
        }
        /// <summary>
        /// Refills the shared display-name list in place when it already exists and replaces the
        /// stream camera models with a copy of the application's current models.
        /// </summary>
        public void ReInitStreamSettings()
        {
            if(StreamDeviceNameConverter.DisplayNames == null)
                StreamDeviceNameConverter.DisplayNames = new List<String>();
            else
                StreamDeviceNameConverter.DisplayNames.Clear();

            StreamSettings.CamModels = SmartFrame.App.Manager.SettingsManager.Instance.AppSettings.CameraModels.ToList();
            foreach (var csItem in StreamSettings.CamModels)
                StreamDeviceNameConverter.DisplayNames.Add(csItem.Name);
        }
        void CameraModels_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            CommitCameraModels();
        }
        /// <summary>
        /// Merges camera models in three steps: application-wide models missing by exact name are
        /// added; entries in settings.CamModels with a model name not yet present are converted
        /// into stream devices; then settings.CamModels is cleared so this conversion happens only
        /// once. Finally a default streaming entry is added unless some device name starts with
        /// either known camera prefix.
        /// </summary>
        void adjustStreamDevices(Basic.ObservableList<StreamDeviceSettings> devices)
        {
            foreach(var s in SmartFrame.App.Manager.SettingsManager.Instance.AppSettings.CameraModels.ToList())
            {
                bool found = false;
                foreach(var x in devices)
                {
                    if(x.Name.Equals(s.Name))
                    {
                        found = true;
                        break;
                    }
                }
                if (found)
                    continue;
                devices.Add(s);
            }

            foreach (var device in settings.CamModels)
            {
                if (String.IsNullOrEmpty(device.CamModel))
                    continue;
                if (devices.Where(a=>a.Name.Equals(device.CamModel)).Any())
                    continue;
                StreamDeviceSettings newDevice = new StreamDeviceSettings();
                // The vendor is inferred from the model name, protocol, port and path of the
                // converted entry.
                newDevice.Make = CamManagerUtil.PossibleVendor(device.CamModel, MJPEGCamConnectionSettings.Streaming(device.Protocol), (int)device.Port, device.Path);
                newDevice.Name = device.CamModel;
                newDevice.Protocol = MJPEGCamConnectionSettings.Streaming(device.Protocol);
                newDevice.Port = (int)device.Port;
                newDevice.Path = device.Path;
                devices.Add(newDevice);
            }
            settings.CamModels.Clear();
            try
            {
                foreach (var s in devices)
                    if (s.Name.ToLower().StartsWith(T48Camera.ToLower()) || s.Name.ToLower().StartsWith(TRUGRDCamera.ToLower()))
                    {
                        return;
                    }
                devices.Add(new StreamDeviceSettings() { Name = TRUGRDCamera, Make = CamModels.T48, Protocol = Streaming.http });
                return;
            }
            catch { }
            finally
            {
                // Runs on both return paths and after an exception, so the merged list is always
                // committed.
                CommitCameraModels();
            }
        }
        void CommitCameraModels()
        {
            // Blank names are replaced with the make and list index; an unnamed third entry (i =
            // 2) with make X becomes "X_2".
            for(int i = 0; i < settings.CameraModels.Count; i++)
            {
                if(String.IsNullOrWhiteSpace(settings.CameraModels[i].Name))
                    settings.CameraModels[i].Name = String.Format("{0}_{1}",settings.CameraModels[i].Make,i);
            }
            
            // The application-wide list receives a copy, not the settings' own list.
            SettingsManager.Instance.AppSettings.CameraModels = settings.CameraModels.ToList();
        }

        public bool ChooseFileToSave()
        {
            return sink.ChooseFileToSave();
        }
        /// <summary>
        /// Starting recording needs an activated recorder and a working preview. SavingData is set
        /// before the sink is asked; on sink failure or an exception SavingDataFailed is added, so
        /// the result is false. Each bit change repaints the status line.
        /// </summary>
        public bool PreRecord()
        {
            if (!settings.FileSinkSettings.RecorderActivated || !PreviewOK)
                return false;
            StateClear(CurrentStates.SavingData | CurrentStates.SavingDataFailed);
            CurrentState |= CurrentStates.SavingData;
            try
            {
                if (sink.PreRecord())
                    return SavingDataOK;
            }
            catch (Exception ex)
            {
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Warning);
            }
            CurrentState |= CurrentStates.SavingDataFailed;
            return SavingDataOK;
        }
        
        public bool PreBufferStart()
        {
            return sink.PreBufferStart();
        }
        /// <summary>
        /// This method never sets SavingData itself, so it returns true only if PreRecord has set
        /// that bit earlier and no failure was recorded.
        /// </summary>
        public bool StartRecord()
        {
            if (!settings.FileSinkSettings.RecorderActivated || !PreviewOK)
                return false;
            try
            {
                if (((FileSinkModule)sink).StartRecord())
                    return SavingDataOK;
            }
            catch (Exception ex)
            {
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Warning);
            }
            CurrentState |= CurrentStates.SavingDataFailed;
            return SavingDataOK;
        }
        public void StopRecord()
        {
            try
            {
                // The calling thread waits one second after the sink stops; the saving bits are
                // cleared even if stopping threw.
                sink.StopRecordCustom();
                Thread.Sleep(1000);
            }
            catch (Exception ex)
            {
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Warning);
            }
            StateClear(CurrentStates.SavingData | CurrentStates.SavingDataFailed);
        }
        public void InitPreBuffer()
        {
        }
        public event RecordStateChangedEventHandler RecordStateChanged;

        public bool OverwriteExisting
        {
            get
            {
                return sink.OverwriteExisting;
            }
            set
            {
                sink.OverwriteExisting = value;
            }
        }
        #endregion
        #region Interface IFileSource support
        public ReplayStates ReplayState
        {
            get
            {
                // The getter returns the value last stored here, not the source's own state.
                return replayState;
            }
            set
            {
                if (source != null)
                    source.ReplayState = value;
                replayState = value;
            }
        }
        public RecordStates RecordState
        {
            get
            {
                return sink.RecordState;
            }
            set
            {
                sink.RecordState = value;
            }
        }
        public int FileCurrentTime
        {
            get
            {
                // Like ReplayState, the last assigned time is kept locally and returned, while the
                // source gets a copy.
                return fileCurrentTime;
            }
            set
            {
                if (source != null)
                    source.FileCurrentTime = value;
                fileCurrentTime = value;
            }
        }
        public int FileCurrentPercent
        {
            get
            {
                return source != null ? source.FileCurrentPercent : 0;
            }
        }
        public bool Syncronize
        {
            get
            {
                if (source == null)
                    return false;
                return source.Syncronize;
            }
        }
        public bool Pause()
        {
            // Without a source, Pause and Step report true.
            if (source == null)
                return true;
            return source.Pause();
        }
        public void JumpTo(int percentageOfFile)
        {
            if (source != null)
                source.JumpTo(percentageOfFile);
        }
        public bool Step(bool forward)
        {
            if (source == null)
                return true;
            return source.Step(forward);
        }

        public void StartReplay()
        {
            if (source != null)
            {
                // A running live preview is stopped for replay, and the flag lets StopReplay
                // restart it afterwards.
                if (PreviewOK)
                {
                    MonitoringStoppedByFilePlayback = true;
                    StopMonitoring();
                }
                source.StartReplay();
            }
        }
        public void RunToEnd()
        {
            if (source != null)
                source.RunToEnd();
        }


        public void RunToGivenTime(int timeInMS, uint preCalcTime_ms)
        {
            if (source != null)
                source.RunToGivenTime(timeInMS, preCalcTime_ms);
        }
        public void StopReplay()
        {
            if (source != null)
                source.StopReplay();
            // Preview is restarted only when replay stopped it and it is not already running
            // again; StartMonitoring clears the flag.
            if (MonitoringStoppedByFilePlayback && !PreviewOK)
                StartMonitoring();
        }
        public void CloseSource()
        {
            if (source != null)
                source.CloseSource();
        }
        public bool OpenChoosenFiles(string[] filenames)
        {
            if (source == null)
                return false;
            return source.OpenChoosenFiles(filenames);
        }
        public bool ChooseFileToReplay()
        {
            // Without a source this reports true, while OpenChoosenFiles reports false.
            if (source == null)
                return true;
            return source.ChooseFileToReplay();
        }
        public void SyncronizeWithSyncronizer(int percentageOfFile)
        {
            if (source != null)
                source.SyncronizeWithSyncronizer(percentageOfFile);
        }
        public void SyncronizeWithSyncronizer(bool forward)
        {
            if (source != null)
                source.SyncronizeWithSyncronizer(forward);
        }

        public string FileExtension
        {
            get
            {
                return "avi";
            }
        }
        #endregion
        #region Interface IHWModule support
        /// <summary>
        /// Builds a single status line of icon, device combo box, format label, properties, re-init
        /// and on/off toggle. The old controls are disposed first, so calling it again does not
        /// leak them. The constructor moves this line into the form's settings panel.
        /// </summary>
        public void InitHWStatus()
        {
            deinitHWStatus();
            hwStatus.Clear();
            List<Control> line = new List<Control>();
            deviceStatusIcon = new HWStatusLabel(System.Drawing.Color.Red);
            deviceStatusIcon.AutoSize = true;
            line.Add(deviceStatusIcon);
            deviceNames = new HWStatusStringComboBox(140, onDeviceChanged);
            line.Add(deviceNames);
            deviceInfo = new HWStatusLabel(30, deviceInfoDefaultText, System.Drawing.Color.Transparent);
            deviceInfo.AutoSize = true;
            deviceInfo.TextAlign = ContentAlignment.BottomCenter;
            line.Add(deviceInfo);
            propsButton = new HWStatusButton(40, SmartFrame.App.Properties.Resources.disp_Settings, propsButton_Click);
            propsButton.AutoSize = true;
            line.Add(propsButton);
            reInitButton = new HWStatusButton(30, SmartFrame.App.Properties.Resources.disp_Reinit, reInitButton_Click);
            reInitButton.AutoSize = true;
            line.Add(reInitButton);
            onButton = new HWStatusCheckButton(30, Resources.stringOn, ControllerCore.Instance.Monitoring, onButton_Clicked);
            onButton.AutoSize = true;
            onButton.TextAlign = ContentAlignment.MiddleCenter;
            line.Add(onButton);
            hwStatus.HWStatusLines.Add(line);

            // Padding is a struct, so only the format label gets the extra top margin; the re-init
            // button keeps its own.
            Padding margin = reInitButton.Margin;
            margin.Top += 3; // Move info display down
            deviceInfo.Margin = margin;
            deviceInfo.Height = reInitButton.Height;

            // Re-init starts enabled only when the toggle is both enabled and on.
            reInitButton.Enabled = onButton.Enabled && onButton.Checked;
        }

        public void deinitHWStatus()
        {
            reInitButton?.Dispose(reInitButton_Click);
            propsButton?.Dispose(propsButton_Click);
            onButton?.Dispose();
            deviceStatusIcon?.Dispose();
            deviceNames?.Dispose();
            deviceInfo?.Dispose();
        }

        /// <summary>
        /// Checks for new device names
        /// </summary>
        private void onDeviceListUpdate()
        {
            // The combo box is rebuilt only when the number of system device names differs from
            // its item count. Without a capture handler the name map stays empty and the combo box
            // is emptied.
            if (VideoCaptureHandler.DeviceNameList.Count != deviceNames.Items.Count)
            {
                currentDevices.Clear();
                if (this.videoCaptureHandler != null)
                {
                    foreach (var s in VideoCaptureHandler.DeviceNameList)
                    {
                        // Names are keyed by their localized form, so two devices sharing one
                        // localized name collapse into a single entry.
                        var sLocalized = this.videoCaptureHandler.LocalizedDeviceName(s);
                        currentDevices[sLocalized] = s;
                    }
                }
                this.deviceNames.UpdateDataSource(currentDevices.Keys.ToArray());
            }
            UpdateDeviceSelection(settings?.DeviceName);
        }

        /// <summary>
        /// Selects the combo entry whose raw device name equals selection, using the map's
        /// enumeration position as the combo index, which matches the order of Keys passed to
        /// UpdateDataSource. A blank or unknown name clears the selection.
        /// </summary>
        private void UpdateDeviceSelection(string selection)
        {
            if (!String.IsNullOrWhiteSpace(selection))
            {
                for (int i = 0; i < currentDevices.Count; i++)
                {
                    try
                    {
                        var kv = currentDevices.ElementAt(i);
                        if (selection == kv.Value)
                        {
                            deviceNames.SelectedIndex = i;
                            return;
                        }
                    }
                    catch { }
                }
            }
            deviceNames.SelectedIndex = -1;
        }
        /// <summary>
        /// Updates device info label
        /// </summary>
        private void UpdateDeviceInfo()
        {
            string info = null;
            string tooltip = null;
            // With no format or a single one, the label shows that format or "-"; with several it
            // shows a generic text, and the tooltip lists them one per line.
            string[] formatNames = CollectDuplicate(videoCaptureHandler?.CurrentSourceFormats);
            if (1 >= formatNames.Length)
            {
                info = formatNames.Any() ? formatNames[0] : deviceInfoDefaultText;
                tooltip = Resources.stringCaptureSourceFormat + ": " + info;
            }
            else
            {
                info = Properties.Resources.stringCaptureSourceFormatMultiple;
                tooltip = Resources.stringCaptureSourceFormat + ":\n" + string.Join("\n", formatNames);
            }

            // Compare with current value, avoid flickering (be aware of the .Tag property)
            if (false == info.Equals(deviceInfo.Tag))
            {
                deviceInfo.Tag = info;
                deviceInfo.Text = info;
                deviceInfo.ToolTipTextThreadSafe = tooltip;
            }
        }
        private string[] CollectDuplicate(string[] strArray) //if strArray contain duplicate based on this it returns them together with count, if no duplicate returns captured values
        {
            List<string> resArray = new List<string>();
            // Null or empty input gives an empty array. Input ["A","B","A"] gives "A (x 2)" and
            // "B".
            if (strArray == null || !strArray.Any())
                return resArray.ToArray();

            Dictionary<string, int> dict = new Dictionary<string, int>();
            foreach (var s_g in strArray)
            {
                if (dict.ContainsKey(s_g))
                    /*Since kvp contains this string value, change increase it's count by 1*/
                    dict[s_g]++;
                else
                    dict.Add(s_g, 1);
            }
            foreach (string s in dict.Keys)
            {
                resArray.Add(s + (dict[s] == 1 ? "" : " (x " + dict[s] + ")"));
            }
            return resArray.ToArray();
        }

        private void onDeviceChanged(object sender, EventArgs e)
        {
            if (deviceNames != sender)
                return;
            // The combo box shows localized names; the map turns the selection back into the raw
            // device name before it is stored.
            var resolvedDevice = deviceNames.SelectedValue as string;
            if (!string.IsNullOrWhiteSpace(resolvedDevice)
                && currentDevices.ContainsKey(resolvedDevice))
            {
                resolvedDevice = currentDevices[resolvedDevice];
                if (settings.DeviceName != resolvedDevice)
                {
                    // settings_PropertyChanged reacts to a "DeviceName" change by reselecting the
                    // device and calling ReInitHW.
                    settings.DeviceName = resolvedDevice;
                    // Multichannel and RTSP devices open the properties dialog right after
                    // selection.
                    if (DeviceNeedSetup(resolvedDevice))
                        propsButton_Click(null,null);
                }
            }
        }

        private bool DeviceNeedSetup(string deviceName)
        {
            return CamManagerUtil.IsMultichannel(deviceName) || CamManagerUtil.IsRTSP(deviceName);
        }
        /// <summary>
        /// Always null, and assignments are ignored; the status line is held in the private
        /// hwStatus field instead.
        /// </summary>
        public HWStatus HWStatus { get { return null; } set { ;} }

        /// <summary>
        /// Invisible changed from property dialog, migrate it into settings and hw monitor
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void settings_InvisiblePropertyChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Hiding the module also hides its recorder and player and refreshes the hardware
            // monitor and the main form before the base class handles the change.
            if (e.PropertyName == "Invisible")
            {
                VideoSettings vSettings = (VideoSettings)this.Settings;
                hwStatus.Invisible = vSettings.Invisible;
                hwStatus.RefreshHWMonitor = true;
                vSettings.FileSinkSettings.ShowRecorder = !vSettings.Invisible;
                vSettings.FileSourceSettings.ShowPlayer = !vSettings.Invisible;
                Controller.Instance.UpdateForm();
            }
            base.settings_InvisiblePropertyChanged(sender, e);
        }

        bool MonitoringStoppedByFilePlayback { get; set; }
        public void UpdateHWStatus()
        {
            // BeginInvoke needs a window handle, so nothing happens before the form has one.
            if(videoForm == null || !videoForm.IsHandleCreated)
                return;
            bool forceUpdate = false;
            // The repaint is posted only when the state changed, the toggle's enabled state no
            // longer matches the controller, or a new capture handler was initialized.
            if (LastStatus != CurrentState)
            {
                forceUpdate = true;
                LastStatus = CurrentState;
            }
            if (onButton.Enabled != ControllerCore.Instance.MonitoringChangeTo)
                forceUpdate = true;
            // Check for new videoCaptureHandler
            if (videoCaptureHandler != null
                && videoCaptureHandlerInitCookie != videoCaptureHandler.InitCookie)
            {
                videoCaptureHandlerInitCookie = videoCaptureHandler.InitCookie;
                forceUpdate = true;
            }
            if (forceUpdate)
                videoForm.BeginInvoke((MethodInvoker)UpdateHWStatusAsync);
        }

        private void UpdateHWStatusAsync()
        {
            // A repaint already in progress is not run again from within itself.
            if (this.insideUpdateHWStatusAsync)
                return; // reentrant
            try
            {
                this.insideUpdateHWStatusAsync = true;
                // The toggle is locked while saving; when enabled, its check mark follows whether
                // the preview works, and its text names the opposite action.
                onButton.Enabled = ControllerCore.Instance.MonitoringChangeTo && !SavingDataOK;
                if (onButton.Enabled)
                {
                    if (onButton.Checked != this.PreviewOK)
                        this.onButton.Checked = this.PreviewOK;
                }
                reInitButton.Enabled = onButton.Enabled && onButton.Checked && !ControllerCore.Instance.Recording;
                onButton.Text = onButton.Checked ? Resources.stringOff : Resources.stringOn;

                onDeviceListUpdate();
                UpdateDeviceInfo();

                // The icon shows the most important state first: saving failed, saving, preview
                // failed, preview, device not found, device found, then no device. With Preview |
                // PreviewFailed set, the preview-failed branch wins and shows red, or orange when
                // the toggle is disabled and off.
                if (IsStateSet(CurrentStates.SavingDataFailed))
                {
                    deviceStatusIcon.BackColorThreadSafe = Color.Orange;
                    deviceStatusIcon.ToolTipTextThreadSafe = Resources.stringSavingFailed;
                }
                else if (IsStateSet(CurrentStates.SavingData))
                {
                    deviceStatusIcon.BackColorThreadSafe = Color.YellowGreen;
                    deviceStatusIcon.ToolTipTextThreadSafe = Resources.stringSavingOK;
                }
                else if (IsStateSet(CurrentStates.PreviewFailed))
                {
                    deviceStatusIcon.BackColorThreadSafe = (!onButton.Enabled && !onButton.Checked) ? Color.Orange : Color.Red;
                    deviceStatusIcon.ToolTipTextThreadSafe = Resources.stringPreviewFailed;
                }
                else if (IsStateSet(CurrentStates.Preview))
                {
                    deviceStatusIcon.BackColorThreadSafe = Color.YellowGreen;
                    deviceStatusIcon.ToolTipTextThreadSafe = Resources.stringPreviewOK;
                }
                else if (IsStateSet(CurrentStates.DeviceNotFound))
                {
                    deviceStatusIcon.BackColorThreadSafe = Color.Red;
                    deviceStatusIcon.ToolTipTextThreadSafe = Resources.stringDeviceNotFound;
                }
                else if (IsStateSet(CurrentStates.DeviceFound))
                {
                    deviceStatusIcon.BackColorThreadSafe = Color.YellowGreen;
                    deviceStatusIcon.ToolTipTextThreadSafe = Resources.stringDeviceFound + ": " + settings.DeviceName;
                }
                else
                {
                    deviceStatusIcon.BackColorThreadSafe = Color.LightGray;
                    deviceStatusIcon.ToolTipTextThreadSafe = Resources.stringNoVideoDevice;
                }
            }
            catch { }
            finally
            {
                this.insideUpdateHWStatusAsync = false;
            }

        }
        /// <summary>
        /// Turning on starts the preview, or rebuilds the hardware when the last attempt failed;
        /// turning off stops a running preview.
        /// </summary>
        private void onButton_Clicked(object sender, EventArgs e)
        {
            if (onButton.Checked)
            {
                if (!PreviewOK)
                {
                    if (IsStateSet(CurrentStates.PreviewFailed))
                        ReInitHW(); // Set back failure state (on the next try) 
                    else
                        StartMonitoring();
                }
            }
            else
            {
                if (PreviewOK)
                    StopMonitoring();
            }
        }
        private void propsButton_Click(object sender, EventArgs e)
        {
            SmartFrame.App.Manager.ModuleManager.Instance.ShowPropertyGridDialog(this);
        }

        private void reInitButton_Click(object sender, EventArgs e)
        {
            // A re-init is done only while the toggle is on.
            if (onButton.Checked)
                ReInitHW();
        }
        public void OpenHW()
        {
            // Hardware is not opened while a module implementing IViewTMEMConfigurator is loaded;
            // otherwise ReInitHW is posted to the UI thread.
            if (null == SmartFrame.App.Manager.ModuleManager.Instance.FindLoadedModule(typeof(SmartFrame.App.Module.IViewTMEMConfigurator)))
            {
                videoForm.BeginInvoke((MethodInvoker)ReInitHW);
            }
        }

        public void StartMonitoring()
        {
            try
            {
                MonitoringStoppedByFilePlayback = false;
                // Device and preview bits are cleared first, so with "<None>" selected the method
                // returns with no device and no failure shown.
                StateClear(CurrentStates.DeviceFound | CurrentStates.Preview | CurrentStates.PreviewFailed);
                if (!IsAnyDeviceSelected)
                    return;
                // DeviceFound and Preview are set before the start is tried; a missing handler, a
                // false return or an exception adds PreviewFailed, which makes PreviewOK false.
                CurrentState |= CurrentStates.DeviceFound | CurrentStates.Preview;
                if (videoCaptureHandler != null
                    && videoCaptureHandler.StartPreview())
                    return;
            }
            catch (Exception ex)
            {
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Warning);
            }
            CurrentState |= CurrentStates.PreviewFailed;
        }

        /// <summary>
        /// Also true when there are no settings, since a null name differs from "&lt;None&gt;".
        /// </summary>
        private bool IsAnyDeviceSelected { get { return (settings?.DeviceName != "<None>"); } }
        public void StopMonitoring()
        {
            try
            {
                // The preview bits are cleared before stopping, so the state reads stopped even if
                // StopPreview throws.
                StateClear(CurrentStates.Preview | CurrentStates.PreviewFailed);
                if (videoCaptureHandler != null)
                    videoCaptureHandler.StopPreview();
            }
            catch (Exception ex)
            {
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Warning);
            }
        }
        public void CloseHW()
        {
            // Closing stops the live preview and closes any open replay file.
            StopMonitoring();
            if (this.source != null)
                this.source.CloseSource();
        }


        public void ReInitHW()
        {
            // A nested call, such as one caused by state changes during the rebuild, returns at
            // once.
            if (insideReInitHW)
                return;
            try
            {
                insideReInitHW = true;
                ReInitStreamSettings();
                ControllerCore.Instance.SkipTimerActivity = true;
                // While recording, only the stream settings are refreshed and the capture hardware
                // is left untouched; the finally block still re-enables timer activity.
                if (ControllerCore.Instance.Recording)
                    return;
                try
                {
                    if (ControllerCore.Instance.Monitoring)
                        StopMonitoring();
                }
                catch (Exception ex)
                {
                    ErrorManager.Instance.HandleException(ex, SwitchLevel.Warning);
                }
                CreateCaptureDeviceHandler();
                if (ControllerCore.Instance.Monitoring)
                    StartMonitoring();
            }
            finally
            {
                ControllerCore.Instance.SkipTimerActivity = false;
                insideReInitHW = false;
            }
        }

        /// <summary>
        /// Every assignment disposes the handler held before, so assigning null releases the
        /// current one.
        /// </summary>
        VideoCaptureHandler videoCaptureHandler
        {
            get { return _videoCaptureHandler; }
            set
            {
                _videoCaptureHandler?.Dispose();
                _videoCaptureHandler = value;
            }
        }
        private void CreateCaptureDeviceHandler()
        {
            // The handler type is chosen by the first matching device check in this order, with
            // the generic capture graph handler as the fallback.
            try
            {
                if (CamManagerUtil.IsWEBcamC920(settings))
                    videoCaptureHandler = LogitechHDc920Handler.CreateInstance();
                else if (CamManagerUtil.IsWEBcamADS(settings))
                    videoCaptureHandler = ADSDVDXpressDX2Handler.CreateInstance();
                else if (CamManagerUtil.IsMJPEGCam(settings))
                    videoCaptureHandler = MJPEGCamHandler.CreateInstance();
                else if (CamManagerUtil.IsMultichannel(settings))
                    videoCaptureHandler = MultichannelFilterGraphHandler.CreateInstance();
                else
                    videoCaptureHandler = CaptureFilterGraphHandler.CreateInstance();
                PropertyDialog.DeviceName = settings.DeviceName;
                sink.VideoRecordingHandler = videoCaptureHandler;
                videoCaptureHandler.master = this;
                videoCaptureHandler.Settings = settings;
                videoCaptureHandler.OwnerControl = videoForm.PanelVideoOverlay;
                videoCaptureHandler.VideoOverlay = videoOverlayCapture;
                // Init may change the cookie, which UpdateHWStatus compares to notice the new
                // handler.
                videoCaptureHandler.Init(ref videoCaptureHandlerInitCookie);
                // The state is replaced rather than combined, so earlier preview and saving bits
                // are dropped; on an exception only DeviceNotFound remains.
                CurrentState = CurrentStates.DeviceFound;
            }
            catch (Exception ex)
            {
                CurrentState = CurrentStates.DeviceNotFound;
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Warning, false);
            }
        }
        #endregion
        #region IUSBHWModule
        public void OnUSBDeviceChange(object sender, USBDeviceChangeDetectionEventArgs e)
        {
        }
        public string VID
        {
            get
            {
                return "06E1";
            }
        }
        public string PID
        {
            get
            {
                return "0709";
            }
        }
        #endregion

        protected override void UpdateUI(object sender, DataEventArgs e)
        {
            // After the first failure no further drawing is tried.
            if (noDirectXFound)
                return;
            try
            {
                // During replay the source's player draws with the overlay helper; during
                // monitoring the capture handler draws, and it may receive a null helper.
                if (ControllerCore.Instance.Replaying
                    && source != null
                    && source.dxPlay != null
                    && videoOverlayHelper != null)
                {
                    source.dxPlay.Update(videoOverlayHelper);
                }
                if (ControllerCore.Instance.Monitoring
                    && videoCaptureHandler != null)
                    videoCaptureHandler.Update(videoOverlayHelper);
            }
            catch
            {
                noDirectXFound = true;
            }
        }
        void commandInput_GotNewDataEvent(object sender, DataEventArgs e)
        {
            try
            {
                // A recording file name loads the overlay XML stored beside that recording when
                // such a file exists.
                if (e.SyncType == SyncType.recordingFileName)
                {
                    if (e.NewData is string) // is RecordingFileName
                    {
                        string fileOverlay = SmartFrame.Basic.DriveRecFiles.ReplaceExtensionDR((string)e.NewData, "_videoOverlay.xml");
                        if (fileOverlay != null && System.IO.File.Exists(fileOverlay))
                            LoadOverlaySettingsFromXML(fileOverlay);
                    }
                }
                else if (e.SyncType == SyncType.Other)
                {
                    if (e.NewData is SFCommand)
                    {
                        // A SaveRecordingFileRelatedData command writes the overlay settings
                        // beside the named recording, but only when there is a helper and the
                        // overlay is enabled.
                        if (videoOverlayHelper != null && settings.VideoOverlayEnabled)
                        {
                            SFCommand com = (SFCommand)e.NewData; 
                            // 1 is SFCommandSwitch.SaveRecordingFileRelatedData:
                            if (com.Command == SFCommandSwitch.SaveRecordingFileRelatedData && com.Parameters.Count > 0 && com.Parameters[0] is string)
                            {
                                string fileOverlay = SmartFrame.Basic.DriveRecFiles.ReplaceExtensionDR((string)com.Parameters[0], "_videoOverlay.xml");
                                if (fileOverlay != null)
                                {
                                    SaveOverlaySettingsToXML(fileOverlay);
                                }
                            }
                        }
                    }
                
                }
                else if (e.SyncType == SyncType.VideoOverlayHelper)
                {
                    SmartFrame.Modules.View.TargetDraw.VideoOverlayHelper voh = e.NewData as SmartFrame.Modules.View.TargetDraw.VideoOverlayHelper;
                    if (voh == null)
                        return;
                    // A different helper takes over the connected-check subscription, which is
                    // removed from the previous helper first.
                    if (!voh.Equals(videoOverlayHelper))
                    {
                        if (videoOverlayHelper != null)
                            videoOverlayHelper.VideoModuleConntectedCheck -= videoModuleConntectedCheck;
                        videoOverlayHelper = voh;
                        videoOverlayHelper.VideoModuleConntectedCheck += videoModuleConntectedCheck;
                    }
                }

            }
            catch (Exception ex)
            {
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Warning, false);
            }
        }
        void LoadOverlaySettingsFromXML(string xmlPath)
        {
            // The file is opened outside the try block, so open errors go to the caller;
            // commandInput_GotNewDataEvent catches them as warnings, while read and apply errors
            // are reported here as errors.
            using (var tw = new FileStream(xmlPath, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                try
                {
                    OverlaySettingsForXMLExport ToSer = new OverlaySettingsForXMLExport();
                    OverlaySettingsForXMLExport newSettings = (OverlaySettingsForXMLExport)ToSer.XMLSerializer.Deserialize(tw);
                    newSettings.ApplyLoadedXMLSettings(videoOverlayHelper);
                }
                catch (Exception ex)
                {
                    ErrorManager.Instance.HandleException(ex, SwitchLevel.Error, false);
                }
            }
        }
        void SaveOverlaySettingsToXML(string xmlPath)
        {
            try
            {
                // FileMode.Create replaces any existing file with the current overlay settings.
                FileStream tw = new FileStream(xmlPath, FileMode.Create, FileAccess.Write, FileShare.None);
                OverlaySettingsForXMLExport ToSer = new OverlaySettingsForXMLExport(videoOverlayHelper);
                ToSer.XMLSerializer.Serialize(tw, ToSer);
                tw.Close();

            }
            catch (Exception ex)
            {
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Error, false);
            }
        }

        private void videoOverlayHelper_VideoModuleConntectedCheck(object sender, ref bool videoModuleIsConnected)
        {
            // ORing keeps a true result set by other handlers; this module adds true only when the
            // overlay is enabled and the module is updating.
            videoModuleIsConnected |=  settings.VideoOverlayEnabled && DoUpdate;
        }

        public bool IsReplayingInRealTime
        {
            get
            {
                // Without a source, replay counts as real-time.
                if(source == null)
                    return true;
                return source.IsReplayingInRealTime;
            }
        }

        #region Multiple Cameras update
        void InitCameraManager()
        {
            // Runs under the manager lock with inInitCall set, so the manager's calls back into
            // this module are ignored while the camera list is rebuilt.
            CamManager.Lock();
            inInitCall = true;
            try
            {
                CamManager.Instance.Reset();
                CamManager.Instance.Register(this);
                if (settings == null)
                    return;
                // Keys are numbered from 1 and advance only when the manager accepts a camera.
                // With active [A,B] and inactive [C,D] where C is refused: A=1, B=2, C=3 and D=3,
                // and the key order sent is 1,2,3.
                int count = 1;
                foreach(VideoChannelSettings vcs in settings.auxVideoChannels)
                {
                    vcs.Key = count;
                    vcs.IsActive = true;
                    if(CamManager.Instance.AddCamera(this, vcs))
                        count++;
                }
                foreach (VideoChannelSettings vcs in settings.inactiveCameras)
                {
                    vcs.Key = count;
                    vcs.IsActive = false;
                    if (CamManager.Instance.AddCamera(this, vcs))
                        count++;
                }
                // For a device that is not multichannel, the single camera gets the next free key
                // if it has none and keeps 0 if the manager refuses it; a camera that already has
                // a key passes that key to settings.Key.
                settings.Key = 0;
                if (!settings.IsMultichannel)
                {
                    ICamItem vcs = settings.getCamera();
                    if (vcs != null)
                    {
                        if (vcs.Key == 0)
                        {
                            settings.Key = count;
                            if (CamManager.Instance.AddCamera(this, vcs))
                                count++;
                            else
                                settings.Key = 0;
                        }
                        else
                            settings.Key = vcs.Key;
                    }
                }
                // The order sent is simply 1 up to the last accepted key, with settings.Key as the
                // single-camera selection.
                List<int> keyOrder = new List<int>();
                for (int i = 1; i < count; i++)
                    keyOrder.Add(i);
                CamManager.Instance.SetIndex(this, keyOrder, settings.Key);
            }
            catch { }
            finally
            {
                inInitCall = false;
                CamManager.Unlock();
            }
        }
        #endregion
    }
}
