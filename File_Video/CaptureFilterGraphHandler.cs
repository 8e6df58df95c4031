/*
 * Builds and runs a DirectShow preview graph for a video capture device and, on demand, a second
 * recording graph joined to it through a bridge controller. CreateFilterGraph fills the source
 * graph with a renderer, the device source, a decoder, the bridge sink filter and a crossbar.
 * StartPreview then wires the device pins, through a tee when needed, so one branch feeds the
 * renderer and the other feeds the bridge sink. StartRecording builds a fresh capture graph that
 * runs from the bridge source filter through an optional compressor into an AVI writer, then
 * bridges the two graphs, and StopRecording unbridges and stops it. The preview members and the
 * recording members are released separately, so recording can be rebuilt while preview keeps
 * running.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;

using DirectShowLib;
using GDCL = DirectShowLib.GDCL;

using SmartFrame.App.Manager;
using SmartFrame.App.Settings.Module.File;
using SmartFrame.Modules.File.Video.Properties;

namespace SmartFrame.Modules.File.Video
{
    /// <summary>
    /// Subclasses change behaviour through the virtual hooks ManipulatePins, CreateDecoder and
    /// CreateAndAddCompressionFilter, which CreateFilterGraph and StartRecording call at fixed
    /// points.
    /// </summary>
    public class CaptureFilterGraphHandler : VideoCaptureHandler
    {
        /// <summary>
        /// Creates the handler through reflection; subclasses hide this with their own static
        /// CreateInstance so that each one creates its own type.
        /// </summary>
        public static VideoCaptureHandler CreateInstance()
        {
            return System.Activator.CreateInstance(typeof(CaptureFilterGraphHandler)) as VideoCaptureHandler ;
        }

        /// <summary>
        /// Lets GetTotalFramesCount run itself again on the owner control's UI thread.
        /// </summary>
        private delegate int GetTotalFramesCountInvoked();

        /// <summary>
        /// Rebuilds the whole source graph after releasing any earlier one, and clears the wiring
        /// flag so the next StartPreview connects the pins again. The cookie handed back is
        /// InitCookie, which CreateFilterGraph has just incremented in its finally block.
        /// </summary>
        public override void Init(ref int cookie)
        {
            this.CreateFilterGraph(true, false);
            this.captureGraphConnectedForPreview = false;
            cookie = InitCookie;
        }

        /// <summary>
        /// Set by StartRecording when the bridged stream is compressed in a format other than MJPG;
        /// the source graph is then stopped before the graphs are bridged and run again afterwards.
        /// </summary>
        protected bool restartSourceGraphForRecording = false;
        protected IBaseFilter compressor = null; //Kompressionsfilter, Recording

        protected IAMCrossbar crossBar = null;
        protected IBaseFilter vmr9 = null;
        protected IBaseFilter decoder = null;

        /// <summary>
        /// Dropped-frame counter found on the device filter's capture pin when recording starts;
        /// GetTotalFramesCount reads it and ReleaseRecordingMembers frees it.
        /// </summary>
        private IAMDroppedFrames notDroppedFrames = null; //Recording

        /// <summary>
        /// Largest possible reference time, passed as the start time in StopRecording.
        /// </summary>
        protected const long NEVER = long.MaxValue;

        /// <summary>
        /// Running Object Table registrations: rotPreview lives as long as the source graph, and
        /// rot2 is created again for each recording.
        /// </summary>
        protected DsROTEntry rotPreview = null!;
        protected DsROTEntry rot2 = null!; //Recording

        protected IGraphBuilder sourceGraph = null!; //Preview
        protected IGraphBuilder captureGraph = null!; //Recording
        /// <summary>
        /// Inserts the sink filter into the source graph and the matching source filter into each
        /// capture graph; BridgeGraphs connects or disconnects the two at run time.
        /// </summary>
        protected GDCL.IGMFBridgeController bridge = null!;

        /// <summary>
        /// Output pin that feeds the bridge sink; it is kept so the recording calls can start and
        /// stop its stream when it supports IAMStreamControl.
        /// </summary>
        protected IPin? capturePin = null;

        protected IBaseFilter sourceGraphSinkFilter = null!; //Preview
        protected IBaseFilter captureGraphSourceFilter = null!; //Recording
        protected IBaseFilter deviceFilter = null!;
        /// <summary>
        /// Tee filters are added by StartPreview only when the device has no preview pin of its
        /// own.
        /// </summary>
        protected IBaseFilter? smartTee = null;
        protected IBaseFilter? infTee = null;

        protected ICaptureGraphBuilder2 previewGraphBuilder = null!;
        /// <summary>
        /// True once StartPreview has wired the device to the renderer and to the bridge sink;
        /// every rebuild of the graph resets it so the wiring is done again.
        /// </summary>
        protected bool captureGraphConnectedForPreview = false;

        internal bool isInputDeviceConnected => this.captureGraphConnectedForPreview;

        /// <summary>
        /// Frame count already reached before recording began; GetTotalFramesCount subtracts it.
        /// </summary>
        private int frameCountOffset;

        /// <summary>
        /// Called by CreateFilterGraph after the device source has been added and loaded, and
        /// before the decoder and the bridge sink go in; subclasses can set pin formats here.
        /// </summary>
        protected virtual void ManipulatePins()
        {
        }

        /// <summary>
        /// The pin property page is shown with the graph torn down: preview is stopped, the other
        /// filters are removed, and every preview member except the device filter, renderer,
        /// builder and graph is released. The finally block rebuilds the graph around the kept
        /// members and restarts preview if it was running, even when the page throws.
        /// </summary>
        public void ShowCaptureDevicePinPropertyPage()
        {
            bool monitoring = SmartFrame.App.Forms.Controller.ControllerCore.Instance.Monitoring;
            try
            {
                if (monitoring)
                {
                    this.StopPreview();
                }

                // The class ids of the device filter and the renderer form the exclusion list;
                // both objects stay in their fields and are reused by the rebuild.
                List<Guid> excludeList = [];
                excludeList.Add(this.GetClassId4Filter(this.deviceFilter));
                excludeList.Add(this.GetClassId4Filter(this.vmr9));
                ReleaseFilterFromGraph(this.sourceGraph as IFilterGraph2, excludeList);

                this.ReleasePreviewMembers(false);
                base.ShowPinPropertyPage(deviceFilter, "Capture");
            }
            finally
            {
                // No release first, so the kept source graph, device filter and renderer are
                // reused and only the members that are null are created again.
                this.CreateFilterGraph(false, false);
                this.captureGraphConnectedForPreview = false;
                if (monitoring)
                {
                    this.StartPreview();
                }
            }
        }

        /// <summary>
        /// Resolves the "Automatic" entry to the first device listed after it whose name is not in
        /// the exclusion list; any other name is returned unchanged. Example: with the list
        /// ["Automatic", "MJPEG Cam", "USB Camera"], the result is "USB Camera"; if every later
        /// entry is excluded, the result is the empty string.
        /// </summary>
        public string GetCaptureDeviceName(string settingsDeviceName)
        {
            int automaticIndex = DeviceNameList.IndexOf("Automatic");
            if (settingsDeviceName == DeviceNameList[automaticIndex])
            {
                List<string> excludeList = ["Multichannel", "SMS RTSP Source Filter", "SMS MJPEG-CAM Source Filter", "MJPEG Cam"];
                for (int i = automaticIndex + 1; i < DeviceNameList.Count; i++)
                {
                    string deviceName = DeviceNameList[i];
                    if (!excludeList.Contains(deviceName))
                    {
                        return deviceName;
                    }
                }

                //... otherwise return an empty string to clear the live image
                return string.Empty;
            }
            return settingsDeviceName;
        }

        /// <summary>
        /// When the base name is DEVICE_AUTO, the first DirectShow device name is used instead, so
        /// CreateFilterGraph always looks up a concrete device.
        /// </summary>
        public override string CurrentDeviceName
        {
            get
            {
                string deviceName = base.CurrentDeviceName;
                if (deviceName == DEVICE_AUTO)
                {
                    return FirstDirectShowDeviceName;
                }
                return deviceName;
            }
        }

        /// <summary>
        /// Reads the format from the device filter as the only source format.
        /// </summary>
        protected override string[] GetCurrentSourceFormats()
        {
            return [this.GetCurrentSourceFormat(this.deviceFilter)!];
        }

        /// <summary>
        /// With reinit set, all preview members are released first; otherwise the existing members
        /// are kept and only the null ones are created. breakAfterCaptureDevice returns once the
        /// device filter is in the graph, before the bridge stream, decoder, sink and crossbar are
        /// added. On an exception everything is released and the renderer is disposed before the
        /// exception is thrown again. The finally block also runs on the early returns, so the
        /// dialog always gets the current device filter and InitCookie always grows.
        /// </summary>
        protected virtual void CreateFilterGraph(bool reinit = true, bool breakAfterCaptureDevice = false)
        {
            int hr = 0;
            if (reinit)
            {
                this.ReleasePreviewMembers();
            }

            try
            {
                this.sourceGraph ??= new FilterGraph() as IGraphBuilder;

                // The ROT entry and the bridge are only created when they are missing, so a
                // rebuild without reinit keeps the ones that already exist.
                this.rotPreview ??= new DsROTEntry(this.sourceGraph);

                this.bridge ??= this.CreateBridge();

                if (this.previewGraphBuilder == null)
                {
                    // The capture graph builder is bound to the source graph; StartPreview and the
                    // crossbar lookup use it to find pins and interfaces.
                    this.previewGraphBuilder = new CaptureGraphBuilder2() as ICaptureGraphBuilder2;
                    hr = this.previewGraphBuilder.SetFiltergraph(this.sourceGraph);
                    DsError.ThrowExceptionForHR(hr);
                }

                if (this.vmr9 == null)
                {
                    VideoOverlay.CreateVideoMixingRenderer(out this.vmr9);
                    hr = (this.sourceGraph as IFilterGraph2)!.AddFilter(vmr9, "Video Mixing Renderer 9");
                }

                // A missing or unknown device name is logged and the method returns with no device
                // filter; StartPreview then reports an error and does not run.
                if (this.deviceFilter == null)
                {
                    string deviceName = CurrentDeviceName;
                    if (string.IsNullOrEmpty(deviceName))
                    {
                        LogFileManager.Instance.WriteToLogFile(
                            string.Format(Resources.err_UnknownDefVideoDevice, string.IsNullOrWhiteSpace(deviceName) ? string.Empty : deviceName), SwitchLevel.Error);
                        return;
                    }
                    else
                    {
                        DsDevice? device = DXHelper.GetCaptureDevice(deviceName);
                        if (device == null)
                        {
                            LogFileManager.Instance.WriteToLogFile(
                                string.Format(Resources.err_UnknownVideoDevice, string.IsNullOrWhiteSpace(deviceName) ? string.Empty : deviceName), SwitchLevel.Error);
                            return;
                        }

                        //https://stackoverflow.com/questions/34468265/currentstream-object-was-never-set
                        try
                        {
                            hr = (this.sourceGraph as IFilterGraph2)!.AddSourceFilterForMoniker(device.Mon, null, device.Name, out this.deviceFilter);
                        }
                        catch
                        {
                            // Any exception while adding the source becomes a failing HRESULT, so
                            // the ThrowExceptionForHR below raises it through the usual path.
                            hr = -2147024895;
                        }

                        DsError.ThrowExceptionForHR(hr);
                    }
                }

                // Used to get only the device filter into the graph, with nothing wired after it.
                if (breakAfterCaptureDevice)
                {
                    return;
                }

                // Registers the single stream the bridge carries; the sink filter is inserted only
                // later, after the decoder.
                hr = this.bridge.AddStream(true, GDCL.eFormatType.MuxInputs, true);
                DsError.ThrowExceptionForHR(hr);

                // Sources that expose IFileSourceFilter get their stream loaded here, before
                // ManipulatePins and the decoder. For the device names that CamManagerUtil
                // accepts, the connection string comes from the settings; otherwise the filter's
                // current file is used. Load is tried only when the source answers within 1000 ms;
                // otherwise, or when the name is null, the not-found code is used instead.
                IFileSourceFilter? fileSource = this.deviceFilter as IFileSourceFilter;
                if (fileSource != null)
                {
                    string curFileName = string.Empty;
                    if (Generics.Manager.CamManagerUtil.IsSMSNet(this.Settings.DeviceName))
                    {
                        curFileName = Settings.MJPEGCamConnectionSettings.Connection;
                        LogFileManager.Instance.WriteToLogFile(string.Format(Resources.inf_ConnectingToStream, curFileName), SwitchLevel.Info);
                    }
                    else
                    {
                        fileSource.GetCurFile(out curFileName, null);
                    }
                    hr = (curFileName != null) && Basic.NetworkUtil.IsSourceAvailable(curFileName, 1000) ? fileSource.Load(curFileName, null) : (int)DXHelper.EC.VFW_E_NOT_FOUND;
                    // The not-found, unreachable and time-out codes are each logged and thrown
                    // with their own message; any other failing HRESULT is thrown by DsError, and
                    // success falls through.
                    switch ((DXHelper.EC)hr)
                    {
                        case DXHelper.EC.VFW_E_NOT_FOUND:
                            string errMsg = string.Format(Resources.err_StreamNotFound, curFileName);
                            LogFileManager.Instance.WriteToLogFile(errMsg, SwitchLevel.Error);
                            throw new Exception(errMsg);
                        case DXHelper.EC.VFW_E_CANNOT_CONNECT:
                            errMsg = string.Format(Resources.err_ConnectionNotReachable, curFileName);
                            LogFileManager.Instance.WriteToLogFile(errMsg, SwitchLevel.Error);
                            throw new Exception(errMsg);
                        case DXHelper.EC.VFW_E_TIMEOUT:
                            errMsg = string.Format(Resources.err_StreamConnectionTimeOut, curFileName);
                            LogFileManager.Instance.WriteToLogFile(errMsg, SwitchLevel.Error);
                            throw new Exception(errMsg);
                        default:
                            DsError.ThrowExceptionForHR(hr);
                            break;
                    }
                }
                this.ManipulatePins();

                // A null decoder is simply not added.
                this.decoder = this.CreateDecoder();
                if (this.decoder != null)
                {
                    hr = (this.sourceGraph as IFilterGraph2)!.AddFilter(this.decoder, "Decoder");
                }

                // StartPreview connects the capture branch to this sink's input, and
                // StartRecording pairs it with a source filter in the capture graph.
                hr = this.bridge.InsertSinkFilter(this.sourceGraph, out this.sourceGraphSinkFilter);
                DsError.ThrowExceptionForHR(hr);

                // The crossbar is routed right away from the video input pin in the settings;
                // without a crossbar, SetVideoPin does nothing.
                this.CreateAndAddCrossbar();
                this.SetVideoPin(this.Settings.VideoInputPin);
            }
            catch
            {
                this.ReleasePreviewMembers();
                VideoOverlay.DisposeVMR();
                throw;
            }
            finally
            {
                this.CurrentSourceFormats = null;

                PropertyDialog.CaptureDeviceFilter = deviceFilter;
                PropertyDialog.CaptureFilterHandler = this;
                InitCookie++;
            }
        }

        /// <summary>
        /// If COM creation fails with the one error code checked here, or raises
        /// FileNotFoundException, the code falls back to RegisterGMFBridgeDLL and creates the
        /// controller again there. Any other error is thrown to the caller.
        /// </summary>
        private GDCL.IGMFBridgeController CreateBridge()
        {
            try
            {
                return new GDCL.GMFBridgeController() as GDCL.IGMFBridgeController;
            }
            catch (System.Runtime.InteropServices.COMException comEx)
            {
                if (comEx.ErrorCode != -2147221164)
                {
                    throw;
                }
            }
            catch (System.IO.FileNotFoundException)//xml GMFBridge file not found
            {
            }
            catch
            {
                throw;
            }
            return this.RegisterGMFBridgeDLL();
        }

        /// <summary>
        /// Runs the batch file next to the executing assembly without a window, waits up to 10
        /// seconds for it to exit, then pauses 2 seconds before creating the controller again. If
        /// that creation fails, the exception reaches the caller.
        /// </summary>
        protected GDCL.IGMFBridgeController RegisterGMFBridgeDLL()
        {
            string assemblyPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\registerGMFBridgeDLL.bat";

            System.Diagnostics.Process procRegisterGMFBridgeDLL = new System.Diagnostics.Process
            {
                StartInfo =
            {
                FileName = assemblyPath,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true
            }
            };
            procRegisterGMFBridgeDLL.Start();
            procRegisterGMFBridgeDLL.WaitForExit(10 * 1000);
            procRegisterGMFBridgeDLL.Close();
            System.Threading.Thread.Sleep(2000);

            return new GDCL.GMFBridgeController() as GDCL.IGMFBridgeController;
        }

        /// <summary>
        /// Ermittelt die Schnittstelle für den Frame-Zähler des Aufnahmegeräts.
        /// </summary>
        protected void GetDroppedFramesInterface(ICaptureGraphBuilder2 cgb2)
        {
            // Tries the media types interleaved, video and stream in that order; the first one
            // that finds the interface wins, and if none does, the field stays as it was.
            if (this.GetDroppedFramesInterface(cgb2, MediaType.Interleaved)) return;
            if (this.GetDroppedFramesInterface(cgb2, MediaType.Video)) return;
            if (this.GetDroppedFramesInterface(cgb2, MediaType.Stream)) return;
        }

        /// <summary>
        /// Returns true and stores the interface when FindInterface finds IAMDroppedFrames on the
        /// device filter's capture-category pin for the given major type.
        /// </summary>
        protected bool GetDroppedFramesInterface(ICaptureGraphBuilder2 cgb2, Guid guidMediaType)
        {
            cgb2.FindInterface(PinCategory.Capture, guidMediaType, this.deviceFilter, typeof(IAMDroppedFrames).GUID, out object o);
            if (o != null) { this.notDroppedFrames = (IAMDroppedFrames)o; return true; }
            return false;
        }

        /// <summary>
        /// Subclasses can supply a different decoder, or null for none.
        /// </summary>
        protected virtual IBaseFilter CreateDecoder()
        {
            return DXHelper.GetDefaultDecoder();
        }

        /// <summary>
        /// Adds the (first) crossbar to the graph, if there is one.
        /// </summary>
        protected void CreateAndAddCrossbar()
        {
            int hr;
            IEnumMoniker classEnum;

            IBaseFilter localFilter = null!;
            IAMCrossbar localCrossBar = null!;

            ICreateDevEnum FilterEnumerator = Activator.CreateInstance(Type.GetTypeFromCLSID(DirectShowLib.Clsid.SystemDeviceEnum)) as ICreateDevEnum;
            FilterEnumerator!.CreateClassEnumerator(FilterCategory.AMKSCrossbar, out classEnum, CDef.None);
            if (classEnum != null)
            {
                IMoniker[] moniker = new IMoniker[1];
                // Fetches at most one moniker, so only the first crossbar is used.
                classEnum!.Next(1, moniker, default(System.IntPtr));

                //Get the proper name of the crossbar
                Guid propertyBagId = typeof(IPropertyBag).GUID;
                moniker[0].BindToStorage(null, null, ref propertyBagId, out object bagObj);
                if (bagObj is IPropertyBag)
                {
                    hr = (bagObj as IPropertyBag)!.Read("FriendlyName", out object nameObj, null);

                    Guid baseFilterId = typeof(IBaseFilter).GUID;
                    try
                    {
                        moniker[0].BindToObject(null, null, ref baseFilterId, out object filterObj);
                        if (filterObj is IBaseFilter)
                        {
                            localFilter = filterObj as IBaseFilter;
                        }
                    }
                    catch { }
                    hr = this.sourceGraph.AddFilter(localFilter, "Crossbar");
                    hr = this.previewGraphBuilder.FindInterface(null, null, localFilter, typeof(IAMCrossbar).GUID, out object crossBarObj);
                    if (crossBarObj is IAMCrossbar)
                    {
                        localCrossBar = crossBarObj as IAMCrossbar;
                    }
                }
                this.crossBar = localCrossBar;
            }
        }

        /// <summary>
        /// Routes the crossbar's output pin 0 from the input pin whose index is the settings enum
        /// value; for example, a value of 1 routes input 1 to output 0.
        /// </summary>
        protected void SetVideoPin(VideoSettings.VideoInputPins videoInputPin)
        {
            if (this.crossBar == null)
            {
                return;
            }

            this.crossBar.Route(0, (int)videoInputPin);
        }

        /// <summary>
        /// The pins are wired only on the first call after a graph build; later calls only add the
        /// overlay handlers and run the graph again. Returns false when there is no device filter
        /// or no output pin at all, and otherwise returns the result of the state change.
        /// </summary>
        public override bool StartPreview()
        {
            if (this.deviceFilter == null)
            {
                ErrorManager.Instance.HandleError(Resources.errStr_NoVideoDevice, SwitchLevel.Error);
                return false;
            }

            if (!this.captureGraphConnectedForPreview)
            {
                VideoOverlay.SetVideoWindow(this.OwnerControl);

                IBaseFilter deviceFilter = this.deviceFilter;
                IGraphBuilder graphBuilder;
                this.previewGraphBuilder.GetFiltergraph(out graphBuilder);

                // Looks on the device for a dedicated preview pin and for a capture pin, both of
                // them video.
                var hrPreview = this.previewGraphBuilder.FindPin(deviceFilter, PinDirection.Output, PinCategory.Preview, MediaType.Video, false, 0, out IPin previewPin);
                var hrCapture = this.previewGraphBuilder.FindPin(deviceFilter, PinDirection.Output, PinCategory.Capture, MediaType.Video, false, 0, out IPin capturePin);

                // With no capture-category pin, the device's first output pin of any category is
                // used.
                if (capturePin == null)
                {
                    var hr = this.previewGraphBuilder.FindPin(deviceFilter, PinDirection.Output, null, null, false, 0, out capturePin); //find any output pin
                }

                if (capturePin == null)
                {
                    return false;
                }

                // With no preview pin, an infinite tee splits the capture pin: its first output
                // becomes the preview branch. capturePin is cleared so the bridge branch takes a
                // second tee output further down.
                if (previewPin == null)
                {
                    this.infTee = new DirectShowLib.InfTee() as IBaseFilter;

                    var hrInTee = graphBuilder!.AddFilter(infTee, "InfTee");

                    var hr = this.previewGraphBuilder.FindPin(this.infTee, PinDirection.Input, null, null, false, 0, out IPin infTeeInputPin0);
                    var hrConnect_Capture_InfTee = graphBuilder.Connect(capturePin, infTeeInputPin0);
                    DsError.ThrowExceptionForHR(hrConnect_Capture_InfTee);

                    var h3r = this.previewGraphBuilder.FindPin(this.infTee, PinDirection.Output, null, null, false, 0, out IPin i);
                    previewPin = i;
                    capturePin = null;
                }

                // The SmartTee path runs only when the infinite tee gave no output pin; there
                // output 1 feeds the preview and output 0 feeds the capture.
                if (previewPin == null)
                {
                    this.smartTee = new SmartTee() as IBaseFilter;

                    var hrSmartTee = graphBuilder!.AddFilter(smartTee, "SmartTee");

                    var h4r = this.previewGraphBuilder.FindPin(this.smartTee, PinDirection.Input, null, null, false, 0, out IPin i);
                    var hrConnect_Capture_SmartTee = graphBuilder.Connect(capturePin, i);
                    DsError.ThrowExceptionForHR(hrConnect_Capture_SmartTee);

                    var h5r = previewGraphBuilder.FindPin(smartTee, PinDirection.Output, null, null, false, 1, out previewPin); //1
                    var h6r = previewGraphBuilder.FindPin(smartTee, PinDirection.Output, null, null, false, 0, out capturePin); //0
                }

                // The preview branch goes into the renderer's first input pin.
                var h1r = this.previewGraphBuilder.FindPin(this.vmr9, PinDirection.Input, null, null, false, 0, out IPin vmrInputPin);
                var hrConnectPreview_vmr9 = graphBuilder.Connect(previewPin, vmrInputPin);
                DsError.ThrowExceptionForHR(hrConnectPreview_vmr9);

                // After the infinite tee path, the capture branch is the tee's second output,
                // which an infinite tee offers once its first output is connected.
                if (capturePin == null)
                {
                    var h2r = this.previewGraphBuilder.FindPin(this.infTee!, PinDirection.Output, null, null, false, 1, out capturePin);
                }

                // The capture branch feeds the bridge sink, so recordings receive the same stream
                // that the preview shows.
                var h7r = this.previewGraphBuilder.FindPin(this.sourceGraphSinkFilter, PinDirection.Input, null, null, false, 0, out IPin sourceGraphSinkInputPin);
                var hrConnectCapture_SourceGraphSink = graphBuilder.Connect(capturePin, sourceGraphSinkInputPin);
                DsError.ThrowExceptionForHR(hrConnectCapture_SourceGraphSink);

                // Kept for the stream control in StartRecording and StopRecording;
                // ReleasePreviewMembers frees it.
                this.capturePin = capturePin;

                this.captureGraphConnectedForPreview = true;
            }

            VideoOverlay.AddHandlers(this.OwnerControl);
            return DXHelper.GotoState(this.sourceGraph as IMediaControl, FilterState.Running);
        }

        /// <summary>
        /// Only removes the handlers and stops the source graph; the pin wiring and
        /// captureGraphConnectedForPreview stay, so the next StartPreview only runs the graph
        /// again.
        /// </summary>
        public override void StopPreview()
        {
            if (this.deviceFilter == null) return;
            VideoOverlay.RemoveHandlers();
            _ = DXHelper.GotoState(this.sourceGraph as IMediaControl, FilterState.Stopped);
        }

        /// <summary>
        /// Each call releases the previous recording objects and builds a new capture graph: bridge
        /// source filter, optional compressor, AVI writer. Any failure while building releases them
        /// again and throws a wrapped exception. The graph is then started in this order: set the
        /// frame offset, stop the source graph if needed, run the capture graph, start the capture
        /// pin stream, bridge the graphs, and run the source graph again if it was stopped.
        /// </summary>
        public override void StartRecording(bool withPreview)
        {
            if (this.deviceFilter == null) return;
            ICaptureGraphBuilder2? captureGraphBuilder = null;
            IBaseFilter? file = null;
            IFileSinkFilter? fileSink = null;

            this.ReleaseRecordingMembers();

            this.captureGraph = new FilterGraph() as IGraphBuilder;

            try
            {
                this.rot2 = new DsROTEntry(this.captureGraph);
                DsError.ThrowExceptionForHR(this.bridge.InsertSourceFilter(this.sourceGraphSinkFilter, this.captureGraph, out this.captureGraphSourceFilter));

                captureGraphBuilder = new CaptureGraphBuilder2() as ICaptureGraphBuilder2;

                int hr = captureGraphBuilder!.SetFiltergraph(this.captureGraph); DsError.ThrowExceptionForHR(hr);

                // Example: "clip.vid" becomes "clip.avi"; Replace changes every occurrence of
                // ".vid" in the path.
                String nexFileName = this.Settings.FileSinkSettings.NextRecordFileName.Replace(".vid", ".avi");
                hr = captureGraphBuilder.SetOutputFileName(MediaSubType.Avi, nexFileName, out file, out fileSink); DsError.ThrowExceptionForHR(hr);

                // A null compressor lets RenderStream connect the bridge source straight to the
                // file writer.
                this.compressor = this.CreateAndAddCompressionFilter();
                hr = captureGraphBuilder.RenderStream(null, null, this.captureGraphSourceFilter, this.compressor, file); DsError.ThrowExceptionForHR(hr);

                //Get frame info
                this.GetDroppedFramesInterface(captureGraphBuilder);
                // Only the first output pin of the bridge source filter is checked, since the
                // bridge carries one stream.
                this.restartSourceGraphForRecording = this.NeedRestartSource(captureGraphBuilder, this.captureGraphSourceFilter, 1);
            }
            catch (Exception ex)
            {
                this.ReleaseRecordingMembers();
                throw new Exception(Resources.err_CreateFilterGraphFailed + ex.Message);
            }
            finally
            {
                // The builder and the writer interfaces are released in every case; the capture
                // graph keeps its own references to the filters added to it.
                if (captureGraphBuilder != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(captureGraphBuilder);
                if (file != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(file);
                if (fileSink != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(fileSink);
            }

            if (this.notDroppedFrames != null)
            {
                //Die "NotDropped"-Frames sind schon während der Preview-Phase
                //übermittelt worden.
                this.notDroppedFrames.GetNumNotDropped(out this.frameCountOffset);
            }

            IMediaControl? mediaControl = this.sourceGraph as IMediaControl;
            // The source graph is stopped before the capture graph runs and is run again only
            // after bridging; the offset is then reset to zero.
            if (this.restartSourceGraphForRecording)
            {
                //should be in state Stopped
                var hr = mediaControl.StopWhenReady(); DsError.ThrowExceptionForHR(hr);
            }

            var capture_media_control = (this.captureGraph as IMediaControl);
            var hrRuncapture_media_control = capture_media_control.Run();
            DsError.ThrowExceptionForHR(hrRuncapture_media_control);

            // If the capture pin does not support IAMStreamControl, this step is skipped.
            if (this.capturePin is IAMStreamControl captureStreamControl)
            {
                // A null start time starts the capture stream again at once.
                _ = captureStreamControl.StartAt(null, 0);
            }

            // Connects the bridge sink to the bridge source, so samples from the source graph flow
            // into the capture graph, which is already running.
            var hrBridgePreview_Capture = this.bridge.BridgeGraphs(this.sourceGraphSinkFilter, this.captureGraphSourceFilter);
            DsError.ThrowExceptionForHR(hrBridgePreview_Capture);

            if (this.restartSourceGraphForRecording)
            {
                var hrRunsource_media_control = mediaControl.Run();
                DsError.ThrowExceptionForHR(hrRunsource_media_control);
                this.frameCountOffset = 0;
            }
        }

        /// <summary>
        /// Prüft, ob der Quellgraph für die Aufnahme neu gestartet werden muss (komprimiertes Format außer MJPG).
        /// </summary>
        private bool NeedRestartSource(ICaptureGraphBuilder2 cgb2, IBaseFilter cgsf, int noOfStreams)
        {
            var restart = false;
            for (var i = 0; !restart && (i < noOfStreams); i++)
            {
                var hr = cgb2.FindPin(cgsf,
                                      PinDirection.Output,
                                      null,
                                      null,
                                      false,
                                      i,
                                      out IPin pin);
                if (pin != null)
                {
                    if (DXHelper.getConnectionMediaType(pin, out AMMediaType mediaType))
                    {
                        restart |= !DXHelper.isUncompressedType(mediaType.subType)
                                   && !mediaType.subType.Equals(MediaSubType.MJPG);
                    }
                    _ = DsUtils.FreeAMMediaType(mediaType);
                }
            }
            return restart;
        }

        /// <summary>
        /// Abstraction for concrete operation.
        /// </summary>
        protected virtual IBaseFilter? CreateAndAddCompressionFilter()
        {
            if (Settings.Compression != Resources.disp_CompressionNone)
            {
                var comp = DXHelper.CreateFilter(FilterCategory.VideoCompressorCategory, Settings.Compression);
                var hr = this.captureGraph!.AddFilter(comp, Settings.Compression);
                return comp;
            }

            return null;
        }

        /// <summary>
        /// The bridge is disconnected first, so no more samples reach the capture graph, and then
        /// the capture graph is stopped. The source graph keeps running for preview. The capture
        /// graph stays allocated until the next StartRecording or Dispose releases it.
        /// </summary>
        public override void StopRecording()
        {
            if (this.deviceFilter == null) return;
            // This runs even when no capture graph exists.
            int hr = this.bridge.BridgeGraphs(null, null);
            DsError.ThrowExceptionForHR(hr);
            if (this.captureGraph == null)
            {
                return;
            }

            hr = (this.captureGraph as IMediaControl)!.Stop();
            DsError.ThrowExceptionForHR(hr);

            if (this.capturePin is IAMStreamControl)
            {
                // StartAt(NEVER) turns the capture stream off until StartRecording starts it
                // again.
                hr = (this.capturePin as IAMStreamControl)!.StartAt(NEVER, 0);
            }
        }

        /// <summary>
        /// Called from another thread, it runs itself on the owner control's thread. The result is
        /// not-dropped plus dropped frames minus the offset; for example, 500 + 3 - 120 gives 383.
        /// </summary>
        public override int GetTotalFramesCount()
        {
            if (this.OwnerControl.InvokeRequired)
            {
                return (int)this.OwnerControl.Invoke(new GetTotalFramesCountInvoked(this.GetTotalFramesCount));
            }
            int frameCount = 0;
            if (this.notDroppedFrames != null)
            {
                this.notDroppedFrames.GetNumNotDropped(out frameCount);
                int dropped = 0;
                this.notDroppedFrames.GetNumDropped(out dropped);
                frameCount += dropped;
            }
            return frameCount - this.frameCountOffset;
        }

        /// <summary>
        /// Disposes the renderer, then releases all preview members and all recording members.
        /// </summary>
        public override void Dispose()
        {
            VideoOverlay.DisposeVMR();
            this.ReleasePreviewMembers();
            this.ReleaseRecordingMembers();
        }

        /// <summary>
        /// With all set to false, the ROT entry, renderer, graph builder, device filter, source
        /// graph and dialog references are kept so the graph can be rebuilt around them. The
        /// bridge, sink, pin, crossbar, decoder and tees are released in either case. The source
        /// graph is stopped before anything is released, and each released field is set to null so
        /// a repeated call skips it.
        /// </summary>
        protected void ReleasePreviewMembers(bool all = true)
        {
            if (all)
            {
                PropertyDialog.CaptureDeviceFilter = null;
                PropertyDialog.CaptureFilterHandler = null;
            }

            if (this.sourceGraph != null)
            {
                (this.sourceGraph as IMediaControl)!.Stop();
            }
            if (all && this.rotPreview != null)
            {
                this.rotPreview.Dispose();
                this.rotPreview = null!;
            }
            if (this.bridge != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.bridge);
                this.bridge = null!;
            }
            if (this.sourceGraphSinkFilter != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.sourceGraphSinkFilter);
                this.sourceGraphSinkFilter = null!;
            }
            if (this.capturePin != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.capturePin);
                this.capturePin = null!;
            }
            if (this.crossBar != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.crossBar);
                this.crossBar = null!;
            }
            if (this.decoder != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.decoder);
                this.decoder = null;
            }
            if (all && this.vmr9 != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.vmr9);
                this.vmr9 = null;
            }
            if (this.infTee != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.infTee);
                this.infTee = null;
            }
            if (this.smartTee != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.smartTee);
                this.smartTee = null;
            }
            if (all && this.previewGraphBuilder != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.previewGraphBuilder);
                this.previewGraphBuilder = null!;
            }
            if (all && this.deviceFilter != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.deviceFilter);
                this.deviceFilter = null!;
            }
            if (all && this.sourceGraph != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.sourceGraph);
                this.sourceGraph = null!;
            }
            // Forces a garbage collection after the runtime wrappers have been released.
            System.GC.Collect();
        }

        /// <summary>
        /// Releases the ROT entry, compressor, frame counter and bridge source filter, then stops
        /// and releases the capture graph. Each field is set to null, so a second call does
        /// nothing.
        /// </summary>
        protected void ReleaseRecordingMembers()
        {
            if (this.rot2 != null)
            {
                this.rot2.Dispose();
                this.rot2 = null!;
            }
            if (this.compressor != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.compressor);
                this.compressor = null!;
            }
            if (this.notDroppedFrames != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.notDroppedFrames);
                this.notDroppedFrames = null!;
            }
            if (this.captureGraphSourceFilter != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.captureGraphSourceFilter);
                this.captureGraphSourceFilter = null!;
            }
            if (this.captureGraph != null)
            {
                (this.captureGraph as IMediaControl)!.Stop();
                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.captureGraph);
                this.captureGraph = null!;
            }
            System.GC.Collect();
        }
    }
}
