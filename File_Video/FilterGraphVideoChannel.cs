/*
 * Builds and tears down one video channel of a DirectShow capture graph: the main stream (refNr
 * equal to MAINSTREAM) or one auxiliary channel taken from the video settings. CreatePreview adds
 * the capture source, a decoder and, when one exists, a crossbar; ConnectPreview then splits the
 * source into a preview path to renderer input Nr and a capture path to sink input Nr;
 * ConnectCapture wires bridge output Nr, with an optional compressor, into a multiplexer and
 * switches capture on. The COM filters and interfaces found along the way live in fields shared by
 * these stages and are released by DisposePreview and DisposeCapture. The three stages catch
 * exceptions, report them as camera status and return false, while InitDevice throws to its
 * caller.
 */
using DirectShowLib;
using DirectShowLib.GDCL;
using SmartFrame.App.Manager;
using SmartFrame.App.Settings.Module.File;
using SmartFrame.Generics.Manager;
using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.Remoting.Messaging;
using System.Windows.Interop;
using SmartFrame.Modules.File.Video.Properties;
using SmartFrame.Basic;
using GroupBox = System.Windows.Controls.GroupBox;
using System.IO;
using System.Windows.Controls;

namespace SmartFrame.Modules.File.Video
{
    /// <summary>
    /// Per-channel holder of the DirectShow filters of one capture source; Create sets the
    /// settings, refNr and subscriber that every later stage reads.
    /// </summary>
    public class FilterGraphVideoChannel
    {
        /// <summary>
        /// Passing long.MaxValue as the StartAt time keeps the capture stream from starting; ON
        /// passes zero.
        /// </summary>
        readonly DsLong OFF = new DsLong((long)(ulong)0x7FFFFFFFFFFFFFFFL); // Filter off with long code
        readonly DsLong ON = new DsLong(0);

        /// <summary>
        /// refNr value that marks the main stream; auxiliary channels use 0-based indexes into
        /// Settings.auxVideoChannels.
        /// </summary>
        internal static readonly int MAINSTREAM = -1;

        /// <summary>
        /// COM objects held by this channel; DisposePreview and DisposeCapture release them and
        /// reset each field to null.
        /// </summary>
        IAMCrossbar crossBar = null;
        IBaseFilter device = null;
        IBaseFilter smartTee = null;
        IBaseFilter infTee = null;
        IBaseFilter compressor = null;
        IBaseFilter decoder = null;
        /// <summary>
        /// Stream control of the pin feeding the capture path: the device's own output pin, or the
        /// InfTee's second output when ConnectPreview inserted a tee; while null, activateCapture
        /// does nothing.
        /// </summary>
        IAMStreamControl capturePin = null;
        IAMDroppedFrames notDroppedFrames = null;
        /// <summary>
        /// When set, ConnectPreview takes its output pins from the grabber instead of from the
        /// device.
        /// </summary>
        ISampleGrabber grabber;
        /// <summary>
        /// Gates counting in cb_NewSample; while false, SampleCount stays unchanged.
        /// </summary>
        public bool IsRecording { get; set; }

        /// <summary>
        /// Returns null when Settings is null or refNr lies outside -1 to auxVideoChannels.Count-1;
        /// MAINSTREAM passes even with an empty channel list. Example: with two channels, refNr -1,
        /// 0 and 1 succeed and 2 returns null. No graph work happens here, so isValid stays false
        /// until InitDevice runs.
        /// </summary>
        internal static FilterGraphVideoChannel Create(ICamSubscriber master, VideoSettings Settings, int refNr)
        {
            if (Settings == null||
                MAINSTREAM>refNr||
                Settings.auxVideoChannels.Count<=refNr) return null;

            FilterGraphVideoChannel filterChannel = new FilterGraphVideoChannel();
            filterChannel.Settings = Settings;
            filterChannel.refNr = refNr;
            filterChannel.camSubscriber = master;

            return filterChannel;
        }

        /// <summary>
        /// True from the moment InitDevice adds the capture filter until DisposePreview releases
        /// it; most Init steps and ConnectPreview check it first.
        /// </summary>
        internal bool isValid
        {
            get
            {
                return device != null;
            }
        }
        int refNr { get; set; }

        /// <summary>
        /// Shifts pin indexes by one for any device not named Multichannel.
        /// </summary>
        int NrOffset
        {
            get
            {
                return (Settings.DeviceName=="Multichannel"?0:1);
            }
        }

        /// <summary>
        /// Input pin index this channel uses on the renderer, the sink and the bridge source.
        /// Example: on a device not named Multichannel the main stream (refNr -1) gets 0 and aux
        /// channel 0 gets 1; on Multichannel, aux channel 0 gets 0.
        /// </summary>
        int Nr
        {
            get
            {
                return refNr+NrOffset;
            }
        }

        /// <summary>
        /// One more than Nr; used as the suffix of the filter names added to the graph and passed
        /// to DxPlay.AddDecoder, so the main stream of a non-Multichannel device adds names such as
        /// Decoder.1.
        /// </summary>
        int HMINr
        {
            get
            {
                return Nr+1;
            }
        }

        VideoSettings Settings { get; set; }

        /// <summary>
        /// Null for the main stream, whose refNr is negative, so status updates for it carry null
        /// channel settings.
        /// </summary>
        VideoChannelSettings ChannelSettings
        {
            get
            {
                if (refNr<0 || refNr>=Settings.auxVideoChannels.Count) return null;

                return Settings.auxVideoChannels[refNr];
            }
        }

        /// <summary>
        /// Aux channels fall back to the shared setting when their entry, or its pin, is null; the
        /// main stream always uses the shared setting.
        /// </summary>
        internal Generics.Manager.VideoInputPins VideoInputPin
        {
            get
            {
                if (FilterGraphVideoChannel.MAINSTREAM != refNr)
                {
                    return VideoSettings.ToGlobalVideoInputPin(this.ChannelSettings?.VideoInputPin ?? Settings.VideoInputPin);
                }
                else
                {
                    return VideoSettings.ToGlobalVideoInputPin(Settings.VideoInputPin);
                }
            }
        }

        /// <summary>
        /// Same fallback rule as VideoInputPin, for the requested frame size that InitCapturePin
        /// scores stream formats against.
        /// </summary>
        internal Generics.Manager.VideoSizeDefinition VideoInputSize
        {
            get
            {
                if (FilterGraphVideoChannel.MAINSTREAM != refNr)
                {
                    return VideoSettings.ToGlobalVideoSizeDefinition(this.ChannelSettings?.VideoInputSize ?? Settings.VideoInputSize);
                }
                else
                {
                    return VideoSettings.ToGlobalVideoSizeDefinition(Settings.VideoInputSize);
                }
            }
        }

        internal IBaseFilter Device
        {
            get
            {
                return device;
            }
        }

        /// <summary>
        /// An aux channel without its own device name inherits the shared one.
        /// </summary>
        internal string DeviceName
        {
            get
            {
                string DeviceName;

                if (FilterGraphVideoChannel.MAINSTREAM != refNr)
                {
                    DeviceName = this.ChannelSettings?.DeviceName;
                    if (DeviceName == null)
                            DeviceName = Settings.DeviceName;

                    return DeviceName;
                }
                else
                {
                    return Settings.DeviceName;
                }
            }
        }

        ICamSubscriber camSubscriber { get; set; }

        internal object CustomDeviceSettings
        {
            get
            {
                // The main stream has no channel entry; its connection is the one of the video
                // settings.
                return FilterGraphVideoChannel.MAINSTREAM == refNr ? Settings.MJPEGCamConnectionSettings : Settings.auxVideoChannels[refNr].CustomDeviceSettings;
            }
            // Writes are dropped for the main stream, so its connection settings change only
            // through Settings.
            set
            {
                if (FilterGraphVideoChannel.MAINSTREAM != refNr)
                    Settings.auxVideoChannels[refNr].CustomDeviceSettings = value;
            }
        }

        /// <summary>
        /// Shared by all channels; it picks both the preferred capture subtype in InitCapturePin
        /// and the compressor in CreateCompressor.
        /// </summary>
        internal string Compression
        {
            get
            {
                return Settings.Compression;
            }
        }

        /// <summary>
        /// Adds the capture source named by DeviceName to the graph and, for sources that load from
        /// a name, opens that source. Throws on an unknown device or a failing HRESULT, so callers
        /// must catch; on success it returns isValid.
        /// </summary>
        private bool InitDevice(IGraphBuilder graphBuilder)
        {
            DsDevice deviceList = DXHelper.GetCaptureDevice(this.DeviceName);

            // The exception message carries the device name, or an empty string when the name is
            // blank.
            if (deviceList == null)
            {
                throw new Exception(string.Format(Resources.err_UnknownVideoDevice, string.IsNullOrWhiteSpace(this.DeviceName) ? string.Empty : this.DeviceName));
            }

            // The filter is stored in device before any load is tried, so a later failure still
            // leaves it in the graph for Deinit to remove.
            DsError.ThrowExceptionForHR(((IFilterGraph2)graphBuilder).AddSourceFilterForMoniker(deviceList.Mon, null, deviceList.Name, out device));

            if (device is IFileSourceFilter)
            {
                IFileSourceFilter isrc = device as IFileSourceFilter;
                string filename = string.Empty;

                // Stream devices take their address from the channel's custom settings; other file
                // sources reuse whatever file name the filter already holds.
                if (CamManagerUtil.IsSMSNet(this.DeviceName))
                {
                    // Replaces missing or foreign custom settings with default stream settings, so
                    // the cast below always yields a stream connection.
                    if (CustomDeviceSettings == null||
                        !(CustomDeviceSettings is IStreamingConnection))
                    {
                        CustomDeviceSettings = new StreamSettings();
                    }

                    IStreamingConnection setting = CustomDeviceSettings as IStreamingConnection;

                    // A null filename marks an unusable address, either invalid or equal to
                    // IPAddress.None; the load below is then skipped.
                    filename = setting.NetworkAddress.IsValid() && !IPAddress.None.Equals(setting.NetworkAddress.AsIPAddress)?setting.Connection:null;

                    string logMsg = string.Format(Resources.inf_ConnectingToStream, filename);

                    LogFileManager.Instance.WriteToLogFile(logMsg, SwitchLevel.Info);
                    CamManager.Instance.UpdateCameraStatus(camSubscriber, ChannelSettings, logMsg, SwitchLevel.Info);
                }
                else
                {
                    isrc.GetCurFile(out filename, null);
                }

                // Only reachable sources are loaded; a null or unreachable name yields
                // VFW_E_CANNOT_CONNECT without touching the filter.
                int hr = filename!=null && NetworkUtil.IsSourceAvailable(filename, 1000) ?   // Source is available so try to run the source
                        isrc.Load(filename, null)
                        // Source is not availanle
                        : unchecked((int)0x80040217);   // VFW_E_CANNOT_CONNECT

                // Known failures get a specific log message, a warning status and an exception;
                // success reports the stream as connected. Any other HRESULT reaches
                // ThrowExceptionForHR below, which throws for failure codes.
                switch ((DXHelper.EC)hr)
                {
                    case DXHelper.EC.VFW_E_TIMEOUT:
                        string logMsg = string.Format(Resources.err_StreamConnectionTimeOut, filename);

                        LogFileManager.Instance.WriteToLogFile(logMsg, SwitchLevel.Error);
                        CamManager.Instance.UpdateCameraStatus(camSubscriber, ChannelSettings, string.Empty, SwitchLevel.Warning);
                        throw new Exception(logMsg);

                    case DXHelper.EC.VFW_E_NOT_FOUND:
                        logMsg = string.Format(Resources.err_StreamNotFound, filename);
                        LogFileManager.Instance.WriteToLogFile(logMsg, SwitchLevel.Error);
                        CamManager.Instance.UpdateCameraStatus(camSubscriber, ChannelSettings, string.Empty, SwitchLevel.Warning);
                        throw new Exception(logMsg);

                    case DXHelper.EC.VFW_E_CANNOT_CONNECT:
                        logMsg = string.Format(Resources.err_ConnectionNotReachable, filename);
                        // The invalid-address detail is appended only when the stored address
                        // fails IsValid; a valid but unreachable address gets just the base
                        // message.
                        NetworkAddress networkAddress = (CustomDeviceSettings as IStreamingConnection).NetworkAddress;
                        if (!networkAddress.IsValid())
                        {
                            logMsg += "  "+string.Format(Resources.err_StreamAddressInvalid, networkAddress.ToString());
                        }

                        LogFileManager.Instance.WriteToLogFile(logMsg, SwitchLevel.Error);
                        CamManager.Instance.UpdateCameraStatus(camSubscriber, ChannelSettings, string.Empty, SwitchLevel.Warning);
                        throw new Exception(logMsg);

                    case 0:
                        logMsg=string.Format(Resources.inf_StreamConnected, filename);
                        CamManager.Instance.UpdateCameraStatus(camSubscriber, ChannelSettings, logMsg, SwitchLevel.Info);
                        break;
                }

                DsError.ThrowExceptionForHR(hr);
            }

            return isValid;
        }

        /// <summary>
        /// Returns false when the device is not valid or Compression is the none entry, which
        /// ConnectCapture reads as pass-through.
        /// </summary>
        private bool InitCompressor()
        {
            if (isValid)
            {
                compressor = CreateCompressor(Compression);
            }

            return compressor != null;
        }

        /// <summary>
        /// Adds the crossbar to the graph, feeds the device's analog video input from it and routes
        /// the configured input pin. Returns false without a valid device, without a crossbar
        /// filter, or when the filter has no IAMCrossbar interface.
        /// </summary>
        private bool InitCrossbar(ICaptureGraphBuilder2 graphBuilder)
        {
            if (!isValid)
            {
                return false;
            }
            IBaseFilter crossbarFilter = CreateCrossbar(graphBuilder);

            if (crossbarFilter == null)
            {
                return false;
            }

            IGraphBuilder sgbb;
            graphBuilder.GetFiltergraph(out sgbb);
            DsError.ThrowExceptionForHR(sgbb.AddFilter(crossbarFilter, "Crossbar." + HMINr));

            object cbout;
            graphBuilder.FindInterface(null, null, crossbarFilter, typeof(IAMCrossbar).GUID, out cbout);
            crossBar = cbout as IAMCrossbar;

            IPin xbPinOut;
            // The true arguments ask for unconnected pins only, so the crossbar's first free
            // output is joined to the device's free analog video input.
            graphBuilder.FindPin(crossbarFilter, PinDirection.Output, null, null, true, 0, out xbPinOut);

            IPin xbPinIn;
            graphBuilder.FindPin(device, PinDirection.Input, PinCategory.AnalogVideoIn, null, true, 0, out xbPinIn);

            DsError.ThrowExceptionForHR(sgbb.Connect(xbPinOut, xbPinIn));

            // Routing needs crossBar, so it follows the connect; without IAMCrossbar SetVideoPin
            // does nothing.
            SetVideoPin(VideoInputPin);

            return crossBar != null;
        }

        /// <summary>
        /// Looks for IAMDroppedFrames on the device's capture pin, trying interleaved, then video,
        /// then stream media types and keeping the first hit; a null result makes GetFramesCount
        /// fall back to SampleCount.
        /// </summary>
        private bool InitDroppedFrames(ICaptureGraphBuilder2 graphBuilder)
        {
            if (!isValid)
            {
                return false;
            }

            notDroppedFrames = this.GetDroppedFramesInterface(graphBuilder, MediaType.Interleaved);

            if (notDroppedFrames is null)
            {
                notDroppedFrames = this.GetDroppedFramesInterface(graphBuilder, MediaType.Video);
            }

            if (notDroppedFrames is null)
            {
                notDroppedFrames = this.GetDroppedFramesInterface(graphBuilder, MediaType.Stream);
            }

            return notDroppedFrames != null;
        }

        /// <summary>
        /// Finds the device output pin that feeds capture, switches its stream control off and sets
        /// the best stream format from the pin's capabilities. Format errors become camera status
        /// instead of exceptions. Returns whether a stream control was kept, which is false
        /// whenever an InfTee already exists.
        /// </summary>
        private bool InitCapturePin(ICaptureGraphBuilder2 graphBuilder)
        {
            if (!isValid)
            {
                return false;
            }

            IPin pPin = null;

            graphBuilder.FindPin(device, PinDirection.Output, PinCategory.Capture, MediaType.Video, false, 0, out pPin);
            if (pPin == null)
            {
                graphBuilder.FindPin(device, PinDirection.Output, null, null, false, 0, out pPin);
            }

            // With an InfTee in place the stream control stays null here; ConnectPreview later
            // takes it from the tee's second output.
            this.capturePin = infTee == null ? pPin as IAMStreamControl : null;

            // Capture starts switched off; ConnectCapture turns it on once the path to the mux is
            // connected.
            this.activateCapture(false);

            IAMStreamConfig videoStreamConfig = pPin as IAMStreamConfig;

            if (videoStreamConfig != null)
            {
                Guid compressionType = DXHelper.getDefaultCompressionType(Compression);

                int count, size;
                videoStreamConfig.GetNumberOfCapabilities(out count, out size);

                VideoStreamConfigCaps scc = new VideoStreamConfigCaps();
                // One caps buffer of the size reported by GetNumberOfCapabilities serves every
                // index and is freed in the outer finally.
                IntPtr ptrScc = Marshal.AllocHGlobal(size);

                AMMediaType mediaType = null;
                int selectedIndex = -1;
                Guid selectedMediaSubtype = MediaSubType.None;
                // Selection state: best index, its subtype and its size fit. A fit of exactly 1 is
                // perfect; otherwise the fit closer to 1 wins.
                float videoSizeRel = 0;

                try
                {
                    for (int i = 0; i < count; i++)
                    {
                        DsError.ThrowExceptionForHR(videoStreamConfig.GetStreamCaps(i, out mediaType, ptrScc));

                        // The finally frees each media type, also when continue skips a format.
                        try
                        {
                            BitmapInfoHeader bih = DXHelper.getBIH(mediaType);

                            Marshal.PtrToStructure(ptrScc, scc);

                            // skip video formats with a MinFrameInterval above 500000
                            if (scc.MinFrameInterval > 500000)
                                continue;

                            // The limit above is in 100-ns units, so 500000 is 50 ms and formats
                            // that cannot reach 20 frames per second are skipped. The fit compares
                            // the requested size with the format's largest output size.
                            float distSize = CamManagerUtil.VideoSizeFit(VideoInputSize, scc.MaxOutputSize);

                            // Tier one is the subtype the Compression setting asks for; it
                            // replaces any other subtype, and a perfect fit ends the search.
                            // Example with three such formats fitting 0.5, 0.9 and 1: index 0 is
                            // taken, then index 1 since 0.1 < 0.5, then index 2 ends the loop.
                            if (mediaType.subType.Equals(compressionType))
                            {
                                if (distSize == 1)
                                {
                                    selectedIndex = i;
                                    break;
                                }
                                else if (selectedIndex == -1
                                         || !selectedMediaSubtype.Equals(compressionType)
                                         || Math.Abs(distSize - 1) < Math.Abs(videoSizeRel - 1))
                                {
                                    selectedIndex = i;
                                    videoSizeRel = distSize;
                                    selectedMediaSubtype = mediaType.subType;
                                }
                            }
                            else if (mediaType.subType.Equals(selectedMediaSubtype) ||
                                     (DXHelper.isUncompressedType(mediaType.subType)
                                      && (DXHelper.isUncompressedType(selectedMediaSubtype)
                                          || selectedIndex == -1)))
                            {
                                // Tier two covers the subtype already chosen, or uncompressed
                                // formats while nothing or an uncompressed format is chosen; they
                                // replace the choice only with a fit closer to 1.
                                if (selectedIndex == -1 || Math.Abs(distSize - 1) < Math.Abs(videoSizeRel - 1))
                                {
                                    selectedIndex = i;
                                    videoSizeRel = distSize;
                                    selectedMediaSubtype = mediaType.subType;
                                }
                            }
                            else
                            {
                                // Tier three applies only when no compression is configured: an
                                // MJPG choice is kept, otherwise any MJPG, H264, HEVC or other
                                // compressed format replaces the choice whatever its fit.
                                if (compressionType.Equals(MediaSubType.None))
                                {
                                    if (selectedMediaSubtype.Equals(MediaSubType.MJPG))
                                    {
                                        // do nothing
                                    }
                                    else if (mediaType.subType.Equals(MediaSubType.MJPG)
                                             || mediaType.subType.Equals(MediaSubType.H264)
                                             || mediaType.subType.Equals(MediaSubType.HEVC)
                                             || !DXHelper.isUncompressedType(mediaType.subType))
                                    {
                                        selectedIndex = i;
                                        videoSizeRel = distSize;
                                        selectedMediaSubtype = mediaType.subType;
                                    }
                                }
                            }
                           
                        }
                        finally
                        {
                            DsUtils.FreeAMMediaType(mediaType);
                        }
                    }

                    // The chosen caps are fetched again because each media type from the loop was
                    // freed; with no match the pin keeps its current format.
                    if (selectedIndex != -1)
                    {
                        DsError.ThrowExceptionForHR(videoStreamConfig.GetStreamCaps(selectedIndex, out mediaType, ptrScc));
                        DsError.ThrowExceptionForHR(videoStreamConfig.SetFormat(mediaType));
                    }
                }
                catch (Exception ex)
                {
                    // Format failures only update the status, leaving the pin in whatever format
                    // it had.
                    CamManager.Instance.UpdateCameraStatus(camSubscriber, ChannelSettings, ex.Message, SwitchLevel.Error);
                }
                finally
                {
                    Marshal.FreeHGlobal(ptrScc);
                    DsUtils.FreeAMMediaType(mediaType);
                }
            }

            return capturePin != null;
        }

        /// <summary>
        /// Only the device filter is removed from the graph; the other preview filters are released
        /// but stay in it.
        /// </summary>
        private void Deinit(IGraphBuilder graphBuilder)
        {
            IFilterGraph fg = graphBuilder;

            if (device != null)
            {
                fg.RemoveFilter(device);
            }

            DisposePreview();
        }

        /// <summary>
        /// Routes crossbar input index videoInputPin to output 0; without a crossbar nothing
        /// happens.
        /// </summary>
        protected virtual void SetVideoInput(VideoSettings.VideoInputPins videoInputPin)
        {
            if (crossBar != null)
            {
                crossBar.Route(0, (int)videoInputPin);
            }
        }

        /// <summary>
        /// Starts or stops the capture stream through StartAt with ON or OFF; nothing happens when
        /// no stream control was found.
        /// </summary>
        internal void activateCapture(bool on)
        {
            if (this.capturePin != null)
                this.capturePin.StartAt(on ? ON : OFF, 0);
        }

        /// <summary>
        /// First stage: registers a bridge stream, then adds the capture source, a decoder and any
        /// crossbar to the graph. Returns false for a null builder; on an exception it reports it,
        /// removes the device, releases the preview objects and returns false.
        /// </summary>
        internal bool CreatePreview(ICaptureGraphBuilder2 graphBuilder, IGMFBridgeController bridge)
        {
            if (graphBuilder == null)
            {
                return false;
            }

            IGraphBuilder sgb = null;

            try
            {
                graphBuilder.GetFiltergraph(out sgb);

                // The bridge stream is registered before the source is added.
                DsError.ThrowExceptionForHR(bridge.AddStream(true, eFormatType.MuxInputs, true));

                InitDevice(sgb);

                IPin deviceOut;
                graphBuilder.FindPin(device, PinDirection.Output, null, null, false, 0, out deviceOut);

                // Add Default Decoder
                if (DxPlay.AddDecoder(graphBuilder, sgb, HMINr, ref deviceOut, out decoder))
                {
                    // After a true result the decoder's input is disconnected, leaving the decoder
                    // in the graph for ConnectPreview to place on the preview path; after a false
                    // result the decoder is added here under its channel name.
                    IPin pin;
                    graphBuilder.FindPin(decoder, PinDirection.Input, null, null, false, 0, out pin);
                    sgb.Disconnect(pin);
                }
                else
                {
                    DsError.ThrowExceptionForHR(sgb.AddFilter(decoder, "Decoder." + HMINr));
                }

                // The false result of InitCrossbar is ignored, so devices without a crossbar still
                // build a preview.
                InitCrossbar(graphBuilder);

                return true;
            }
            catch (Exception ex)
            {
                CamManager.Instance.UpdateCameraStatus(camSubscriber, ChannelSettings, ex.Message, SwitchLevel.Error);
                Deinit(sgb);
            }

            return false;
        }

        public int SampleCount { get; set; } = 0;
        /// <summary>
        /// Counts samples only while recording; GetFramesCount returns this count when no
        /// IAMDroppedFrames interface was found.
        /// </summary>
        private void cb_NewSample(object sender, EventArgs e)
        {
            if (IsRecording)
                SampleCount++;
        }

        /// <summary>
        /// Second stage, after CreatePreview: splits the source into a preview path to renderer
        /// input Nr, through the decoder when it connects, and a capture path to sink input Nr. A
        /// dedicated preview pin is used as is; otherwise an InfTee, or a SmartTee if the InfTee
        /// gives no output, does the split. Returns false without a device, without an output pin,
        /// or when a connect throws.
        /// </summary>
        internal bool ConnectPreview(ICaptureGraphBuilder2 graphBuilder, IBaseFilter vmr, IBaseFilter sink)
        {
            if (!isValid)
            {
                return false;
            }

            if (graphBuilder == null)
            {
                return false;
            }

            try
            {
                IGraphBuilder sgb;
                graphBuilder.GetFiltergraph(out sgb);

                IPin pLoopPinOut;
                IPin pBridgePinOut;
                IPin pPin;

                // A sample grabber, when present, stands in for the device as the source of both
                // paths.
                IBaseFilter outoff = (grabber!=null? (IBaseFilter)grabber : (IBaseFilter)device);

                graphBuilder.FindPin(outoff, PinDirection.Output, PinCategory.Preview, MediaType.Video, false, 0, out pBridgePinOut);
                graphBuilder.FindPin(outoff, PinDirection.Output, PinCategory.Capture, MediaType.Video, false, 0, out pLoopPinOut);
                if (pLoopPinOut == null)
                {
                    graphBuilder.FindPin(outoff, PinDirection.Output, null, null, false, 0, out pLoopPinOut);
                }

                if (pLoopPinOut == null)
                {
                    // Do not throw exeption. Device is there but there are not pins
                    return false;
                }

                // Without a preview pin the capture pin feeds an InfTee whose first output becomes
                // the preview path; pLoopPinOut is cleared because the tee's second output is
                // fetched only after the first is connected.
                if (pBridgePinOut == null)
                {
                    infTee = new InfTee() as IBaseFilter;
                    sgb.AddFilter(infTee, "InfTee." + HMINr);
                    ////into tee
                    sgb.Disconnect(pLoopPinOut);

                    IPin pTeeIn;
                    graphBuilder.FindPin(infTee, PinDirection.Input, null, null, false, 0, out pTeeIn);
                    DsError.ThrowExceptionForHR(sgb.Connect(pLoopPinOut, pTeeIn));

                    //bridge from tee
                    IPin pteeOut;
                    graphBuilder.FindPin(infTee, PinDirection.Output, null, null, false, 0, out pteeOut);
                    pBridgePinOut = pteeOut;
                    pLoopPinOut = null;
                }

                // Reached only when the InfTee yielded no output pin; a SmartTee then splits the
                // stream, output 1 feeding preview and output 0 the capture loop.
                if (pBridgePinOut == null)
                {
                    smartTee = new SmartTee() as IBaseFilter;
                    sgb.AddFilter(smartTee, "SmartTee." + HMINr);

                    //into tee
                    IPin pTeeIn;
                    graphBuilder.FindPin(smartTee, PinDirection.Input, null, null, false, 0, out pTeeIn);
                    DsError.ThrowExceptionForHR(sgb.Connect(pLoopPinOut, pTeeIn));

                    IPin pteeOut;
                    //capture from tee
                    graphBuilder.FindPin(smartTee, PinDirection.Output, null, null, false, 1, out pteeOut);
                    pBridgePinOut = pteeOut;

                    //bridge from tee
                    graphBuilder.FindPin(smartTee, PinDirection.Output, null, null, false, 0, out pPin);
                    pLoopPinOut = pPin;
                }

                // Runs after the tee decision because whether capturePin is kept depends on
                // infTee.
                InitCapturePin(graphBuilder);

                // When HandleHR reports the decoder connect as successful, the renderer is fed
                // from the decoder output; otherwise the preview pin goes straight to the
                // renderer.
                if (decoder != null)
                {
                    IPin pDecoderIn;
                    graphBuilder.FindPin(decoder, PinDirection.Input, null, null, false, 0, out pDecoderIn);

                    if (DXHelper.HandleHR(sgb.Connect(pBridgePinOut, pDecoderIn)))
                    {
                        IPin pDecoderOut;
                        graphBuilder.FindPin(decoder, PinDirection.Output, null, null, false, 0, out pDecoderOut);
                        pBridgePinOut = pDecoderOut;
                    }
                }

                IPin pVmrPinIn;
                // Each channel uses renderer and sink inputs at index Nr, so channels sharing
                // those filters use separate pins.
                graphBuilder.FindPin(vmr, PinDirection.Input, null, null, false, Nr, out pVmrPinIn);
                DsError.ThrowExceptionForHR(sgb.Connect(pBridgePinOut, pVmrPinIn));

                // InfTee case: the tee's second output exists now and becomes both the capture
                // loop and its stream control.
                if (pLoopPinOut == null)
                {
                    graphBuilder.FindPin(infTee, PinDirection.Output, null, null, false, 1, out pLoopPinOut);
                    capturePin = pLoopPinOut as IAMStreamControl;
                }

                IPin pLoopOut = pLoopPinOut;

                IPin pSinkPinIn;
                graphBuilder.FindPin(sink, PinDirection.Input, null, null, false, Nr, out pSinkPinIn);
                DsError.ThrowExceptionForHR(sgb.Connect(pLoopOut, pSinkPinIn));

                return true;
            }
            catch (Exception ex)
            {
                CamManager.Instance.UpdateCameraStatus(camSubscriber, ChannelSettings, ex.Message, SwitchLevel.Error);
            }

            return false;
        }

        /// <summary>
        /// Third stage, on the graph fed by the bridge: takes bridge output Nr, inserts a
        /// compressor when the stream is uncompressed and one is configured, connects to the mux's
        /// first free input, turns capture on and looks up the dropped-frame counters. Returns
        /// false for a null builder or bridge source, or when a connect throws.
        /// </summary>
        internal bool ConnectCapture(ICaptureGraphBuilder2 graphBuilder, IBaseFilter bridgeSource, IBaseFilter Mux)
        {
            if (graphBuilder == null
                || bridgeSource == null)
            {
                return false;
            }

            try
            {
                IGraphBuilder sgb;
                graphBuilder.GetFiltergraph(out sgb);

                IPin bridgeOut;
                graphBuilder.FindPin(bridgeSource, PinDirection.Output, null, null, false, Nr, out bridgeOut);

                bool alreadyCompressed = false;

                AMMediaType mt;
                // If no media type can be read, alreadyCompressed stays false and a compressor may
                // be inserted.
                DXHelper.getConnectionMediaType(bridgeOut, out mt);
                if (mt != null)
                {
                    alreadyCompressed = !DXHelper.isUncompressedType(mt.subType);
                    DsUtils.FreeAMMediaType(mt);
                }

                IPin muxIn;
                if (!alreadyCompressed
                    && InitCompressor())
                {
                    sgb.AddFilter(compressor, "Compressor." + HMINr);

                    IPin compressIn;
                    graphBuilder.FindPin(compressor, PinDirection.Input, null, null, false, 0, out compressIn);
                    DsError.ThrowExceptionForHR(sgb.Connect(bridgeOut, compressIn));

                    IPin compressOut;
                    graphBuilder.FindPin(compressor, PinDirection.Output, null, null, false, 0, out compressOut);
                    bridgeOut = compressOut;
                }

                // The true argument picks the mux's first unconnected input, so each connected
                // channel takes the next free one.
                graphBuilder.FindPin(Mux, PinDirection.Input, null, null, true, 0, out muxIn);
                DsError.ThrowExceptionForHR(sgb.Connect(bridgeOut, muxIn));

                // Capture is switched on only once the path to the mux is complete.
                activateCapture(true);

                InitDroppedFrames(graphBuilder);

                return true;
            }
            catch (Exception ex)
            {
                CamManager.Instance.UpdateCameraStatus(camSubscriber, ChannelSettings, ex.Message, SwitchLevel.Error);
            }

            return false;
        }

        /// <summary>
        /// Frames seen by the capture pin, delivered plus dropped, e.g. 950 + 50 = 1000; without
        /// IAMDroppedFrames it returns SampleCount.
        /// </summary>
        internal int GetFramesCount()
        {
            if (notDroppedFrames is null)
                return SampleCount;

            int framesDropped = 0;
            int framesNotDropped = 0;

            this.notDroppedFrames.GetNumNotDropped(out framesNotDropped);
            this.notDroppedFrames.GetNumDropped(out framesDropped);

            return framesNotDropped + framesDropped;
        }

        /// <summary>
        /// The none display string yields no compressor; any other value is looked up by name in
        /// the video compressor category.
        /// </summary>
        protected virtual IBaseFilter CreateCompressor(string compression)
        {
            if (compression == Resources.disp_CompressionNone)
            {
                return null;
            }
            return DXHelper.CreateFilter(FilterCategory.VideoCompressorCategory, compression);
        }

        protected virtual IBaseFilter CreateDecoder()
        {
            return DXHelper.GetDefaultDecoder();
        }

        /// <summary>
        /// Returns the failing HRESULT from FindPin, else the result of reconnecting the decoder's
        /// first input pin so its media type is renegotiated.
        /// </summary>
        public int ReconnectDecoder(ICaptureGraphBuilder2 graphBuilder)
        {
            IGraphBuilder sgb;
            graphBuilder.GetFiltergraph(out sgb);

            IPin pin;
            int hr = graphBuilder.FindPin(decoder, PinDirection.Input, null, null, false, 0, out pin);
            if(hr != 0) return hr;

            hr = sgb.Reconnect(pin);
            return hr;
        }

        /// <summary>
        /// Creates the COM object of the given CLSID as ICreateDevEnum and takes only the first
        /// moniker of the crossbar category. Returns null when the category yields no enumerator,
        /// when no property bag binds, or when binding the filter throws.
        /// </summary>
        protected virtual IBaseFilter CreateCrossbar(ICaptureGraphBuilder2 graphBuilder)
        {
            ICreateDevEnum enumDev = (ICreateDevEnum)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("62BE5D10-60EB-11d0-BD3B-00A0C911CE86")));
            IEnumMoniker enumMon = null;

            enumDev.CreateClassEnumerator(FilterCategory.AMKSCrossbar, out enumMon, 0);
            if (enumMon == null)
            {
                return null;
            }

            IMoniker[] monikers = new IMoniker[1];
            enumMon.Next(1, monikers, IntPtr.Zero);

            object value;
            Guid propertyBagId = typeof(IPropertyBag).GUID;
            monikers[0].BindToStorage(null, null, ref propertyBagId, out value);
            IPropertyBag propBag = value as IPropertyBag;
            if (propBag == null)
            {
                return null;
            }

            try
            {
                Guid baseFilterId = typeof(IBaseFilter).GUID;
                object filter;
                monikers[0].BindToObject(null, null, ref baseFilterId, out filter);
                return filter as IBaseFilter;
            }
            catch
            {
            }

            return null;
        }

        protected virtual IAMDroppedFrames GetDroppedFramesInterface(ICaptureGraphBuilder2 graphBuilder, Guid guidMediaType)
        {
            object value;
            graphBuilder.FindInterface(PinCategory.Capture, guidMediaType, device, typeof(IAMDroppedFrames).GUID, out value);
            return value as IAMDroppedFrames;
        }

        protected virtual void SetVideoPin(Generics.Manager.VideoInputPins videoInputPin)
        {
            if (crossBar != null)
            {
                crossBar.Route(0, (int)videoInputPin);
            }
        }


        /// <summary>
        /// Capture objects are released first, then preview ones; a second call skips the fields
        /// already set to null.
        /// </summary>
        public virtual void Dispose()
        {
            DisposeCapture();
            DisposePreview();
        }
        /// <summary>
        /// Releases the preview-side COM references; device becomes null, so isValid turns false.
        /// The grabber's callback is cleared before the grabber is released.
        /// </summary>
        public virtual void DisposePreview()
        {
            if (capturePin != null)
            {
                Marshal.ReleaseComObject(capturePin);
                capturePin = null;
            }

            if (crossBar != null)
            {
                Marshal.ReleaseComObject(crossBar);
                crossBar = null;
            }
            if (decoder != null)
            {
                Marshal.ReleaseComObject(decoder);
                decoder = null;
            }
            if (infTee != null)
            {
                Marshal.ReleaseComObject(infTee);
                infTee = null;
            }
            if (smartTee != null)
            {
                Marshal.ReleaseComObject(smartTee);
                smartTee = null;
            }

            if (device != null)
            {
                Marshal.ReleaseComObject(device);
                device = null;
            }

            if (grabber != null)
            {
                grabber.SetCallback(null, 0);

                Marshal.ReleaseComObject(grabber);
                grabber = null;
            }
        }

        /// <summary>
        /// Releases only what ConnectCapture created, leaving the preview side in place so the
        /// capture path can be built again.
        /// </summary>
        public virtual void DisposeCapture()
        {
            if (notDroppedFrames != null)
            {
                Marshal.ReleaseComObject(notDroppedFrames);
                notDroppedFrames = null;
            }
            if (compressor != null)
            {
                Marshal.ReleaseComObject(compressor);
                compressor = null;
            }
        }
    }
}
