/*
 * Runs a DirectShow preview graph and a separately built recording graph for several video
 * channels, joined through a GMF bridge. Init checks each auxiliary channel on its own task and
 * collects the channels that pass, then CreateFilterGraph builds the source graph: one VMR9 with
 * an input per channel, each channel's preview branch, and a bridge sink filter. StartPreview
 * connects the channels to the renderer and runs the source graph. StartRecording builds a capture
 * graph behind a bridge source filter that writes an AVI file, then bridges the two graphs, and
 * StopRecording unbridges and stops it. Preview and recording both depend on the bridge and sink
 * filter made by CreateFilterGraph.
 */
using SmartFrame.Modules.View.TargetDraw;
using DirectShowLib;
using DirectShowLib.GDCL;
using System.Diagnostics;
using System;
using System.Drawing;
using System.Windows.Forms;
using SmartFrame.Generics.Manager;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Basic;
using SmartFrame.App.Settings.Module.File;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using SmartFrame.Modules.File.Video.Properties;
using SmartFrame.App.Manager;

namespace SmartFrame.Modules.File.Video
{
    public class MultichannelFilterGraphHandler : VideoCaptureHandler
    {
        /// <summary>
        /// COM class-not-registered HRESULT; CreateBridge compares the COMException error code
        /// against it to decide whether to register the bridge DLL and retry.
        /// </summary>
        private const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);

        /// <summary>
        /// Set by StartRecording from NeedRestartSource; when true, the source graph is stopped,
        /// paused and rerun around starting the capture graph, and frameCountOffset stays 0.
        /// </summary>
        protected bool restartSourceGraphForRecording = false;

        /// <summary>
        /// Bridge sink inside the source graph, made by CreateFilterGraph; StartRecording pairs it
        /// with captureGraphSourceFilter through InsertSourceFilter and BridgeGraphs.
        /// </summary>
        private IBaseFilter sourceGraphSinkFilter;
        /// <summary>
        /// Made anew for each recording by bridge.InsertSourceFilter inside captureGraph and
        /// released by ReleaseRecordingMembers.
        /// </summary>
        private IBaseFilter captureGraphSourceFilter;
        /// <summary>
        /// Mixing renderer with NbOfStreams inputs; it is released through VideoOverlay.DisposeVMR
        /// rather than ReleaseComObject.
        /// </summary>
        protected IBaseFilter vmr9 = null;
        private ICaptureGraphBuilder2 previewGraphBuilder = null;
        private IGraphBuilder sourceGraph = null;
        private IGraphBuilder captureGraph = null;
        /// <summary>
        /// Made once per CreateFilterGraph and shared by both graphs; StopRecording returns at once
        /// while it is null.
        /// </summary>
        private IGMFBridgeController bridge = null;
        /// <summary>
        /// Running Object Table entries for the source and capture graphs, disposed together with
        /// their graphs.
        /// </summary>
        private DsROTEntry rotPreview = null;
        private DsROTEntry rotCapture = null;

        /// <summary>
        /// List of all Channels
        /// </summary>
        private List<FilterGraphVideoChannel> channels = new List<FilterGraphVideoChannel>();
        /// <summary>
        /// Current client rectangle
        /// </summary>
        private Rectangle clientRect = new Rectangle(0, 0, 0, 0);
        /// <summary>
        /// list of all checker task
        /// </summary>
        internal List<Task> CheckerList = new List<Task>();

        /// <summary>
        /// Guards channels and CheckerListDone while the validation tasks run at the same time.
        /// </summary>
        private object CheckerLock = new object();
        /// <summary>
        /// Task.Factory.StartNew passes one object as state, so the handler and the aux channel
        /// index travel as a KeyValuePair and are unpacked here; the handler comes from the state,
        /// not from the instance holding the delegate.
        /// </summary>
        private Action<object> TryValidateDevice = obj =>
        {
            var pairObj = (KeyValuePair<MultichannelFilterGraphHandler, int>)obj;
            pairObj.Key.TryValidateDeviceWorker(pairObj.Value);
        };

        /// <summary>
        /// Counts finished validation tasks, whether they added a channel or not; Init waits for it
        /// to reach CheckerList.Count.
        /// </summary>
        private int CheckerListDone = 0;

        /// <summary>
        /// The main stream counts as a mixer input unless the device is "Multichannel". It
        /// is added to channels in Init, so channels already holds every input. For example, 3 aux channels
        /// plus the main stream give 4 channels, and NbOfStreams is then 4.
        /// </summary>
        private int NbOfStreams => this.channels.Count;

        /// <summary>
        /// Becomes true once any channel has connected its preview to the renderer, after which
        /// StartPreview skips connecting; Init resets it to false.
        /// </summary>
        private bool captureGraphConnectedForPreview = false;

        /// <summary>
        /// Yields one format string per channel that has a device, skipping channels whose Device
        /// is null, so the array can be shorter than channels. The reference returned by Device is
        /// released after its format is read.
        /// </summary>
        protected override string[] GetCurrentSourceFormats()
        {
            var multiSourceFormatList =new List<string>();
            foreach (var channel in channels)
            {
                var sourceFilter = channel.Device;
                if (sourceFilter == null)
                    continue;

                multiSourceFormatList.Add(GetCurrentSourceFormat(sourceFilter));

                System.Runtime.InteropServices.Marshal.ReleaseComObject(sourceFilter);
            }


            return multiSourceFormatList.ToArray();

        }

        /// <summary>
        /// Builds the handler through Activator and hands it back typed as the base handler.
        /// </summary>
        public static VideoCaptureHandler CreateInstance()
        {

            return Activator.CreateInstance(typeof(MultichannelFilterGraphHandler)) as VideoCaptureHandler;
        }

        /// <summary>
        /// The main stream is added synchronously first, except when the device name is
        /// "Multichannel"; aux channels are then appended by tasks as they finish, so their order
        /// after the main stream follows completion, not settings order. Example: main stream plus
        /// two aux channels, one an unreachable RTSP stream, leaves 2 channels and NbOfStreams 2.
        /// The graph is built only if some channel exists, and cookie receives InitCookie, which
        /// CreateFilterGraph raises in its finally block.
        /// </summary>
        public override void Init(ref int cookie)
        {
            if (this.Settings.DeviceName != "Multichannel")
            {
                channels.Add(FilterGraphVideoChannel.Create(master, this.Settings, FilterGraphVideoChannel.MAINSTREAM));
            }
            var log = Resources.inf_PrecheckDevices;
            // Clears the camera status with an empty message before posting the precheck message.
            CamManager.Instance.UpdateCameraStatus(master, null, string.Empty, SmartFrame.App.Manager.SwitchLevel.Info);
            LogFileManager.Log(log, SmartFrame.App.Manager.SwitchLevel.Verbose);
            CamManager.Instance.UpdateCameraStatus(master, null, log, SmartFrame.App.Manager.SwitchLevel.Verbose);

            CheckerListDone = 0;
            // One task per aux channel setting; the loop index is the settings index later passed
            // to FilterGraphVideoChannel.Create.
            for (int i = 0; i < this.Settings.auxVideoChannels.Count; i++)
            {
                CheckerList.Add(Task.Factory.StartNew(TryValidateDevice,    // The function pointer that is to execute as the task.  
                new KeyValuePair<MultichannelFilterGraphHandler, int>(this, i)
                ));
            }
            // Waits up to 20000 ms for every task to report done; on timeout Init goes on with the
            // channels added so far. CheckerList is cleared afterwards so the next Init starts
            // from an empty list.
            HMIUtil.FriendlyWaitFor(() => CheckerListDone >= CheckerList.Count, 20000);
            CheckerList.Clear();
            // The log keeps the precheck text and appends the done text, so the final status shows
            // both.
            log += Resources.inf_Done;
            LogFileManager.Log(log, SmartFrame.App.Manager.SwitchLevel.Verbose);
            CamManager.Instance.UpdateCameraStatus(master, null, log, SmartFrame.App.Manager.SwitchLevel.Verbose);

            if (channels.Any())
                CreateFilterGraph();

            captureGraphConnectedForPreview = false;

            cookie = InitCookie;
        }

        /// <summary>
        /// For RTSP channels the checks run in order: missing stream settings, an invalid address
        /// or IPAddress.None, then a connection not reachable within 1000 ms. The first failure is
        /// reported with the channel's display name and the channel is not added. Non-RTSP
        /// channels, and null settings, go straight to Create. Exceptions are swallowed, but the
        /// finally block still counts the task as done so Init's wait is not held until its
        /// timeout.
        /// </summary>
        private void TryValidateDeviceWorker(int i)
        {

            try
            {
                var videoChSetting = this.Settings.auxVideoChannels[i];
                if (videoChSetting != null && CamManagerUtil.IsRTSP(videoChSetting.DeviceName))
                {
                    var log = string.Empty;
                    var streamSetting = videoChSetting.CustomDeviceSettings as IStreamingConnection;
                    if (streamSetting == null)
                    {
                        log = Resources.err_StreamNotDefined;
                    }
                    else if (!streamSetting.NetworkAddress.IsValid() || System.Net.IPAddress.None.Equals(streamSetting.NetworkAddress.AsIPAddress))
                    {
                        log = string.Format(Resources.err_StreamAddressInvalid, streamSetting.NetworkAddress);
                    }
                    else if (!NetworkUtil.IsSourceAvailable(streamSetting.Connection, 1000))
                    {
                        log = string.Format(Resources.err_ConnectionNotReachable, streamSetting.Connection);
                    }
                    if (!string.IsNullOrEmpty(log))
                    {
                        log = videoChSetting.DeviceDisplayName + ": " + log;
                        SmartFrame.App.Manager.ErrorManager.Instance.HandleError(log, SmartFrame.App.Manager.SwitchLevel.Error);
                        CamManager.Instance.UpdateCameraStatus(master, videoChSetting, log, SmartFrame.App.Manager.SwitchLevel.Error);
                        return;
                    }
                }
                // Create runs outside the lock; only the list insert is serialized, since several
                // tasks add to channels at once.
                var channel = FilterGraphVideoChannel.Create(master, this.Settings, i);
                lock (CheckerLock)
                {
                    channels.Add(channel);
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                lock (CheckerLock)
                {
                    CheckerListDone++;
                }
            }
        }


        /// <summary>
        /// Fully releases any earlier preview state first, then builds in order: source graph and
        /// ROT entry, bridge, capture graph builder bound to the source graph, a VMR9 sized to
        /// NbOfStreams, each channel's preview branch, and last the bridge sink filter used later
        /// for recording. On failure it releases with keepMinSetup, which keeps the graph, builder
        /// and ROT entry, then rethrows. The finally block links the property dialog, clears cached
        /// formats and raises InitCookie even on failure.
        /// </summary>
        private void CreateFilterGraph()
        {
            ReleasePreviewMembers();
            try
            {
                // Create the Capture Graph Builder.
                sourceGraph = (IGraphBuilder)new FilterGraph();
                rotPreview = new DsROTEntry(sourceGraph);

                // Create a bridge.
                bridge = CreateBridge();

                // Get the ICaptureGraphBuilder2.
                previewGraphBuilder = (ICaptureGraphBuilder2)new CaptureGraphBuilder2();

                // Set the filter graph to the capture graph builder.
                DsError.ThrowExceptionForHR(previewGraphBuilder.SetFiltergraph(sourceGraph));

                // Create the VMR9 object and add them to the filter graph.
                VideoOverlay.CreateVideoMixingRenderer(out vmr9, NbOfStreams, null);
                sourceGraph.AddFilter(vmr9, "Video Mixing Renderer 9");
                bool sourceStreamIsFake = false;
                foreach (var channel in channels)
                {
                    sourceStreamIsFake |= channel.CreatePreview(previewGraphBuilder, bridge);
                }

                //Create the source filter that should be used by the capture graph.
                DsError.ThrowExceptionForHR(bridge.InsertSinkFilter(sourceGraph, out sourceGraphSinkFilter));



            }
            catch
            {
                ReleasePreviewMembers(true);
                throw;
            }
            finally
            {
                PropertyDialog.MultichannelHandler = this;
                CurrentSourceFormats = null;
                InitCookie++;
            }
        }

        /// <summary>
        /// After the base update, the renderer layout is rebuilt only when the owner control's size
        /// has changed.
        /// </summary>
        internal override void Update(VideoOverlayHelper videoOverlayHelper)
        {
            base.Update(videoOverlayHelper);
            UpdateChannelsUI(false);
        }

        /// <summary>
        /// Acts only with more than one stream. It stores the client rectangle so the next call
        /// compares against it. Example: with 2 streams and a resize from 640x480 to 800x600 the
        /// width differs, so the output is reconfigured and 800x600 is stored; forced skips the
        /// size comparison.
        /// </summary>
        private void UpdateChannelsUI(bool forced)
        {
            if (NbOfStreams > 1 &&
                (forced || ((OwnerControl.ClientRectangle.Width != clientRect.Width) ||
                (OwnerControl.ClientRectangle.Height != clientRect.Height))))
            {
                this.clientRect = OwnerControl.ClientRectangle;
                DXHelper.configureVMROutput(this.previewGraphBuilder, this.vmr9, NbOfStreams, OwnerControl);
            }
        }

        /// <summary>
        /// Looks the filter up by name in the preview builder's graph; if it is absent, it finds a
        /// capture device with that name and adds a source filter for its moniker. It returns null
        /// when there is no builder or no matching device.
        /// </summary>
        internal IBaseFilter getVideoDevice(string name)
        {
            if (null == previewGraphBuilder)
            {
                return null;
            }

            IGraphBuilder graph;
            previewGraphBuilder.GetFiltergraph(out graph);
            IBaseFilter filter;
            graph.FindFilterByName(name, out filter);
            if (null == filter)
            {
                var device = DXHelper.GetCaptureDevice(name);
                if (device != null)
                {
                    ((IFilterGraph2)graph).AddSourceFilterForMoniker(device.Mon, null, device.Name, out filter);
                }
            }
            return filter;
        }

        /// <summary>
        /// Needs a builder from CreateFilterGraph, otherwise it reports that no video device exists
        /// and returns false. Aspect mode is None for several streams and LetterBox for one. If no
        /// channel connects, E_NotConnected goes to HandleHR, which decides between returning false
        /// and going on. The layout is then forced, handlers attached and the source graph run.
        /// </summary>
        public override bool StartPreview()
        {
            // Make sure we have an active filter graph
            if (null == previewGraphBuilder)
            {
                SmartFrame.App.Manager.ErrorManager.Instance.HandleError(Resources.errStr_NoVideoDevice, SmartFrame.App.Manager.SwitchLevel.Error);
                CamManager.Instance.UpdateCameraStatus(master, null, Resources.errStr_NoVideoDevice, SmartFrame.App.Manager.SwitchLevel.Error);
                return false;
            }

            if (!captureGraphConnectedForPreview)
            {
                VideoOverlay.SetVideoWindow(OwnerControl, NbOfStreams > 1 ? VMR9AspectRatioMode.None : VMR9AspectRatioMode.LetterBox);
                foreach (var channel in channels)
                {
                    captureGraphConnectedForPreview |= channel.ConnectPreview(
                        previewGraphBuilder, vmr9, sourceGraphSinkFilter);
                }
                if (!captureGraphConnectedForPreview)
                {
                    if (!DXHelper.HandleHR(DsResults.E_NotConnected))
                        return false;
                }
            }
            UpdateChannelsUI(true);
            VideoOverlay.AddHandlers(OwnerControl);

            return DXHelper.GotoState(sourceGraph as IMediaControl, FilterState.Running, true);
        }

        /// <summary>
        /// Stops the source graph, then lets each channel restore its decoder connections while the
        /// graph is stopped.
        /// </summary>
        public override void StopPreview()
        {
            if (null == sourceGraph)
            {
                return;
            }
            VideoOverlay.RemoveHandlers();
            DXHelper.GotoState(sourceGraph as IMediaControl, FilterState.Stopped, true);

            foreach (FilterGraphVideoChannel channel in channels)
            {
                // Connect up the source filters to decoders (or to the renderer). 
                channel.ReconnectDecoder(previewGraphBuilder);
            }
        }

        /// <summary>
        /// Releases any earlier recording graph, then builds a capture graph behind the bridge
        /// source filter, an AVI mux and a file sink, and connects each channel to the mux. The
        /// local builder, mux and sink references are released in finally; captureGraph keeps its
        /// own. Any failure releases the recording members and is rethrown with the create-failed
        /// message prefixed.
        /// </summary>
        public override void StartRecording(bool withPreview)
        {
            //Recording members
            ICaptureGraphBuilder2 cgb2 = null;
            IBaseFilter mux = null;
            IFileSinkFilter sink = null;

            ReleaseRecordingMembers();
            try
            {
                //create capture graph
                this.captureGraph = (IGraphBuilder)new FilterGraph();
                this.rotCapture = new DsROTEntry(captureGraph);

                //insert source
                var cgsf = captureGraphSourceFilter;
                // The out parameter replaces the local copy, and the field is updated only after
                // the call succeeds.
                DsError.ThrowExceptionForHR(bridge.InsertSourceFilter(sourceGraphSinkFilter, captureGraph, out cgsf));
                this.captureGraphSourceFilter = cgsf;

                //create and set capture graph builder
                ICaptureGraphBuilder2 cgb2Cap = (ICaptureGraphBuilder2)new CaptureGraphBuilder2();
                cgb2 = cgb2Cap;
                DsError.ThrowExceptionForHR(cgb2Cap.SetFiltergraph(captureGraph));

                //create and set file mux
                var recordFilename = this.Settings.FileSinkSettings.NextRecordFileName.Replace(".vid", ".avi");
                DsError.ThrowExceptionForHR(cgb2Cap.SetOutputFileName(MediaSubType.Avi, recordFilename, out mux, out sink));

                // capture graph is ready to connect to source filter
                foreach (var channel in channels)
                {
                    channel.ConnectCapture(cgb2Cap, this.captureGraphSourceFilter, mux);
                }

                // This is set on every successful build from the bridge source pins, so the
                // source-restart steps below run only for compressed non-MJPG streams.
                restartSourceGraphForRecording = NeedRestartSource(cgb2Cap, this.captureGraphSourceFilter, NbOfStreams);

            }
            catch (Exception ex)
            {
                ReleaseRecordingMembers();
                throw new System.Exception(Resources.err_CreateFilterGraphFailed + ex.Message);
            }
            finally
            {
                if (cgb2 != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(cgb2); cgb2 = null;
                }
                if (mux != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(mux); mux = null;
                }
                if (sink != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(sink); sink = null;
                }

            }
            // Without a restart the offset becomes the current frame count, so GetTotalFramesCount
            // counts from the start of recording; with a restart it stays 0.
            frameCountOffset = 0;

            // On restart the source graph is stopped and paused so that the capture graph runs
            // before the source resumes.
            if (restartSourceGraphForRecording)
            {
                DXHelper.GotoState(sourceGraph as IMediaControl, FilterState.Stopped, true);
                DXHelper.GotoState(sourceGraph as IMediaControl, FilterState.Paused, true);
            }

            DXHelper.GotoState(captureGraph as IMediaControl, FilterState.Running, true);

            if (restartSourceGraphForRecording)
            {
                DXHelper.GotoState(sourceGraph as IMediaControl, FilterState.Running, true);
            }
            else
            {
                frameCountOffset = GetTotalFramesCount();
            }

            // The graphs are bridged only after both are running; each channel's sample count is
            // then reset and it is marked as recording.
            DsError.ThrowExceptionForHR(bridge.BridgeGraphs(this.sourceGraphSinkFilter, this.captureGraphSourceFilter));
            foreach (var channel in channels)
            {
                channel.SampleCount = 0;
                channel.IsRecording = true;
            }
        }

        /// <summary>
        /// The bridge is detached before the capture graph stops. The capture graph itself is not
        /// released here; ReleaseRecordingMembers does that on the next StartRecording or on
        /// Dispose.
        /// </summary>
        public override void StopRecording()
        {
            if (null == this.bridge)
            {
                return;
            }

            DsError.ThrowExceptionForHR(bridge.BridgeGraphs(null, null));

            if (null == this.captureGraph)
            {
                return;
            }
            DsError.ThrowExceptionForHR(((IMediaControl)this.captureGraph).Stop());

            foreach (var channel in channels)
            {
                channel.activateCapture(false);
                channel.IsRecording = false;
            }
        }

        delegate int GetTotalFramesCountInvoked();

        /// <summary>
        /// Calls itself again on the UI thread through Invoke when needed. The loop reads only the
        /// first channel and breaks. Example: offset 120 and count 250 give 130; a count of 100
        /// gives 0, as does an empty channel list.
        /// </summary>
        public override int GetTotalFramesCount()
        {
            if (this.OwnerControl.InvokeRequired)
            {
                return (int)this.OwnerControl.Invoke(new GetTotalFramesCountInvoked(GetTotalFramesCount));
            }

            int total = 0;
            foreach (var channel in this.channels)
            {
                int track_count = channel.GetFramesCount();
                if (track_count < this.frameCountOffset)
                {
                    break;
                }
                total = track_count - this.frameCountOffset;
                break;
            }
            return total;
        }

        private int frameCountOffset = 0;

        /// <summary>
        /// Recording members are released before preview members, because the capture graph's
        /// source filter is bridged to the preview graph's sink.
        /// </summary>
        public override void Dispose()
        {
            ReleaseRecordingMembers();
            ReleasePreviewMembers();
        }

        /// <summary>
        /// With keepMinSetup the ROT entry, builder and source graph survive, which
        /// CreateFilterGraph's failure path uses; the graph is asked to stop before its filters are
        /// released.
        /// </summary>
        private void ReleasePreviewMembers(bool keepMinSetup=false)
        {
            PropertyDialog.MultichannelHandler = null;
            if (sourceGraph != null)
            {
                ((IMediaControl)sourceGraph).StopWhenReady();
            }
            if (sourceGraphSinkFilter != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(sourceGraphSinkFilter); sourceGraphSinkFilter = null;
            }
            if (bridge != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(bridge); bridge = null;
            }
            if (vmr9 != null)
            {
                VideoOverlay.DisposeVMR(); vmr9 = null;
            }
            foreach (FilterGraphVideoChannel channel in channels)
            {
                channel.DisposePreview();
            }
            if (!keepMinSetup)
            {
                if (rotPreview != null)
                {
                    rotPreview.Dispose(); rotPreview = null;
                }
                if (previewGraphBuilder != null)
                {
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(previewGraphBuilder); previewGraphBuilder = null;
                }
                if (sourceGraph != null)
                {
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(sourceGraph); sourceGraph = null;
                }
            }
            GC.Collect();
        }

        /// <summary>
        /// The capture graph is stopped before its channels, source filter and graph are released.
        /// </summary>
        private void ReleaseRecordingMembers()
        {
            if (captureGraph != null)
            {
                ((IMediaControl)captureGraph).Stop();
            }
            if (rotCapture != null)
            {
                rotCapture.Dispose(); rotCapture = null;
            }
            foreach (FilterGraphVideoChannel channel in channels)
            {
                channel.DisposeCapture();
            }
            if (captureGraphSourceFilter != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(captureGraphSourceFilter); captureGraphSourceFilter = null;
            }
            if (captureGraph != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(captureGraph); captureGraph = null;
            }
            GC.Collect();

        }

        /// <summary>
        /// A class-not-registered COMException or a FileNotFoundException triggers DLL registration
        /// and one more try; other errors are rethrown.
        /// </summary>
        private IGMFBridgeController CreateBridge()
        {
            try
            {
                return (IGMFBridgeController)new GMFBridgeController();
            }
            catch (COMException ex)
            {
                if (ex.ErrorCode == REGDB_E_CLASSNOTREG)
                {
                    return RegisterGMFBridgeDLL();
                }
                else
                {
                    throw;
                }
            }
            catch (FileNotFoundException)
            {
                return RegisterGMFBridgeDLL();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Runs a batch file from the executing assembly's folder with no window, waits up to 10000
        /// ms, then 2000 ms more before creating the controller again; a second failure propagates.
        /// </summary>
        private IGMFBridgeController RegisterGMFBridgeDLL()
        {
            var filePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\registerGMFBridgeDLL.bat";

            var pParameters = new ProcessStartInfo() { FileName = filePath, UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true };
            var p = new Process() { StartInfo = pParameters };

            p.Start();
            p.WaitForExit(10000);
            p.Close();

            Thread.Sleep(2000);
            return (IGMFBridgeController)new GMFBridgeController();
        }

        /// <summary>
        /// Checks the bridge source filter's output pins by index up to noOfStreams and stops at
        /// the first pin whose connection media type is compressed and not MJPG. Example:
        /// uncompressed, MJPG, then H.264 gives true at index 2. Missing pins, or pins with no
        /// connection media type, do not count.
        /// </summary>
        private bool NeedRestartSource(ICaptureGraphBuilder2 cgb2, IBaseFilter cgsf, int noOfStreams)
        {
            bool restart = false;
            for (int i = 0; i < noOfStreams && (!restart); ++i)
            {
                IPin pin;
                cgb2.FindPin(cgsf, PinDirection.Output, null, null, false, i, out pin);
                if (null != pin)
                {
                    AMMediaType mediaType;
                    if (DXHelper.getConnectionMediaType(pin, out mediaType))
                    {
                        restart = restart || ((!DXHelper.isUncompressedType(mediaType.subType)) && (!mediaType.subType.Equals(MediaSubType.MJPG)));
                    }
                    DsUtils.FreeAMMediaType(mediaType);
                }
            }
            return restart;
        }

    }
}
