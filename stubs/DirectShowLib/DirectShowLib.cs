// Stand-in for DirectShowLib (the .NET wrappers of Windows DirectShow) and its GDCL GMFBridge
// interop. DirectShow is not on this machine: it captures nothing and draws nothing.
// - Device enumeration (DsDevice.GetDevicesOfCat) finds no devices: no cameras, codecs or filters.
// - The COM classes (FilterGraph, CaptureGraphBuilder2, filters, GMFBridgeController) are not
//   registered here: creating one throws COMException REGDB_E_CLASSNOTREG, as DirectShowLib does
//   on a Windows machine that lacks the class.
// - Interfaces, structs, enums and GUID tables hold only the members the callers use. GUID values
//   are the Windows SDK ones (FOURCC subtypes computed from their four characters); the few
//   subtypes missing from the SDK headers at hand get name-derived GUIDs (N).
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Cryptography;
using System.Text;

namespace DirectShowLib
{
    public enum FilterState { Stopped, Paused, Running }

    public enum PinDirection { Input, Output }

    [Flags]
    public enum AMSeekingSeekingFlags { NoPositioning = 0, AbsolutePositioning = 1 }

    public enum EventCode { Complete = 0x01, UserAbort = 0x02, ErrorAbort = 0x03, Paused = 0x0E, VMRRenderDeviceSet = 0x53 }

    public enum VMR9Mode { Windowless = 0x2 }

    public enum VMR9AspectRatioMode { None = 0, LetterBox = 1 }

    [Flags]
    public enum VMR9AlphaBitmapFlags { EntireDDS = 0x4, SrcColorKey = 0x8 }

    public enum VfwCompressDialogs { Config = 0x01 }

    [Flags]
    public enum CDef { None = 0 }

    public static class DsResults
    {
        public const int E_NotConnected = unchecked((int)0x80040209);
    }

    public static class DsError
    {
        /// <summary>
        /// Throws whatever exception type Marshal maps the HRESULT to, for example
        /// OutOfMemoryException for E_OUTOFMEMORY. DirectShowLib instead looks up DirectShow's own
        /// error text first, and when it finds some, throws a COMException that carries that text
        /// and the HRESULT.
        /// </summary>
        public static void ThrowExceptionForHR(int hr)
        {
            if (hr < 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
        }

        /// <summary>
        /// The text comes from the .NET exception mapped to the HRESULT, or is the hex code where
        /// there is none, as for success codes. DirectShowLib asks quartz.dll's AMGetErrorText
        /// instead, so DirectShow-specific codes such as E_NotConnected get only generic wording
        /// here.
        /// </summary>
        public static string GetErrorText(int hr)
        {
            return Marshal.GetExceptionForHR(hr)?.Message ?? string.Format("HRESULT 0x{0:X8}", hr);
        }

        internal static Exception NotRegistered(string className)
        {
            return new COMException("DirectShow class " + className + " is not registered on this machine.", unchecked((int)0x80040154));
        }
    }

    public static class DsUtils
    {
        /// <summary>
        /// Frees only the format block. DirectShowLib's version also zeroes the format size and
        /// releases the media type's IUnknown pointer, and this stub's AMMediaType has neither
        /// field.
        /// </summary>
        public static int FreeAMMediaType(AMMediaType mediaType)
        {
            if (mediaType != null && mediaType.formatPtr != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(mediaType.formatPtr);
                mediaType.formatPtr = IntPtr.Zero;
            }
            return 0;
        }

        public static void FreePinInfo(PinInfo pinInfo)
        {
            if (pinInfo.filter != null && Marshal.IsComObject(pinInfo.filter))
            {
                Marshal.ReleaseComObject(pinInfo.filter);
            }
        }
    }

    /// <summary>A system device (capture device, codec, filter). None are found here.</summary>
    public class DsDevice
    {
        public IMoniker Mon { get; }
        public string Name { get; }
        public string DevicePath { get; }

        public static DsDevice[] GetDevicesOfCat(Guid filterCategory)
        {
            return new DsDevice[0];
        }
    }

    /// <summary>Running Object Table entry of a graph; there is no table to enter it in here.</summary>
    public class DsROTEntry : IDisposable
    {
        /// <summary>
        /// Registers nothing. DirectShowLib adds the graph to the Running Object Table so that
        /// graph tools can inspect the running graph, and removes it again in Dispose.
        /// </summary>
        public DsROTEntry(object graph)
        {
        }

        public void Dispose()
        {
        }
    }

    public class DsLong
    {
        private readonly long value;

        public DsLong(long value)
        {
            this.value = value;
        }

        public static implicit operator DsLong(long value)
        {
            return new DsLong(value);
        }

        public long ToInt64()
        {
            return value;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public class DsRect
    {
        public int left;
        public int top;
        public int right;
        public int bottom;

        public DsRect()
        {
        }

        public DsRect(int left, int top, int right, int bottom)
        {
            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
        }

        public DsRect(Rectangle rectangle) : this(rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Bottom)
        {
        }

        public static DsRect FromRectangle(Rectangle rectangle)
        {
            return new DsRect(rectangle);
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NormalizedRect
    {
        public float left;
        public float top;
        public float right;
        public float bottom;

        public NormalizedRect(float left, float top, float right, float bottom)
        {
            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DsCAUUID
    {
        public int cElems;
        public IntPtr pElems;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class AMMediaType
    {
        public Guid majorType;
        public Guid subType;
        public Guid formatType;
        public IntPtr formatPtr;
    }

    public struct PinInfo
    {
        public IBaseFilter filter;
        public PinDirection dir;
        public string name;
    }

    public struct FilterInfo
    {
        public string achName;
        public IFilterGraph pGraph;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class BitmapInfoHeader
    {
        public int Width;
        public int Height;
        public int XPelsPerMeter;
        public int YPelsPerMeter;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class VideoInfoHeader
    {
        public BitmapInfoHeader BmiHeader;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class VideoInfoHeader2
    {
        public int PictAspectRatioX;
        public int PictAspectRatioY;
        public BitmapInfoHeader BmiHeader;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class VideoStreamConfigCaps
    {
        public Size MaxOutputSize;
        public long MinFrameInterval;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct VMR9AlphaBitmap
    {
        public VMR9AlphaBitmapFlags dwFlags;
        public IntPtr pDDS;
        public NormalizedRect rDest;
        public float fAlpha;
        public int clrSrcKey;
    }

    public static class MediaType
    {
        public static readonly Guid Video = MediaSubType.F("vids"), Interleaved = MediaSubType.F("iavs"),
            Stream = MediaSubType.Q(0x83);
    }

    public static class FormatType
    {
        public static readonly Guid VideoInfo = new Guid("05589f80-c356-11ce-bf01-00aa0055595a"),
            MpegVideo = new Guid("05589f82-c356-11ce-bf01-00aa0055595a"),
            DvInfo = new Guid("05589f84-c356-11ce-bf01-00aa0055595a"),
            VideoInfo2 = new Guid("f72a76a0-eb0a-11d0-ace4-0000c0cc16ba"), Mpeg2Video = MediaSubType.M(0xE3);
    }

    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860bb310-5d01-11d0-bd3b-00a0c911ce86"),
            LegacyAmFilterCategory = new Guid("083863f1-70de-11d0-bd40-00a0c911ce86"),
            VideoCompressorCategory = new Guid("33d9a760-90c8-11d0-bd43-00a0c911ce86"),
            AMKSCrossbar = new Guid("a799a801-a46d-11d0-a18c-00a02401dcd4");
    }

    public static class PinCategory
    {
        public static readonly Guid Capture = new Guid("fb6c4281-0353-11d1-905f-0000c0cc16ba"),
            Preview = new Guid("fb6c4282-0353-11d1-905f-0000c0cc16ba"),
            AnalogVideoIn = new Guid("fb6c4283-0353-11d1-905f-0000c0cc16ba");
    }

    public static class TimeFormat
    {
        public static readonly Guid Frame = new Guid("7b785570-8c82-11cf-bc0c-00aa00ac74f6"),
            MediaTime = new Guid("7b785574-8c82-11cf-bc0c-00aa00ac74f6");
    }

    public static class Clsid
    {
        public static readonly Guid SystemDeviceEnum = new Guid("62be5d10-60eb-11d0-bd3b-00a0c911ce86");
    }

    public static class MediaSubType
    {
        public static readonly Guid
            A2B10G10R10 = new Guid("576f7893-bdf6-48c4-875f-ae7b81834567"),
            A2R10G10B10 = new Guid("2f8bb76d-b644-4550-acf3-d30caa65d5c5"), AI44 = F("AI44"), AIFF = Q(0x8D),
            ARGB1555 = new Guid("297c55af-e209-4cb3-b757-c76d6b9c88a8"), ARGB1555_D3D_DX7_RT = F("7A15"),
            ARGB1555_D3D_DX9_RT = F("9A15"), ARGB32 = new Guid("773c9ac0-3274-11d0-b724-00aa006c1a01"),
            ARGB32_D3D_DX7_RT = F("7A88"), ARGB32_D3D_DX9_RT = F("9A88"),
            ARGB4444 = new Guid("6e6415e6-5c24-425f-93cd-80102b3d1cca"), ARGB4444_D3D_DX7_RT = F("7A44"),
            ARGB4444_D3D_DX9_RT = F("9A44"), AU = Q(0x8C), AYUV = F("AYUV"), AnalogVideo_NTSC_M = A(0xE2),
            AnalogVideo_PAL_B = A(0xE5), AnalogVideo_PAL_D = A(0xE6), AnalogVideo_PAL_G = A(0xE7),
            AnalogVideo_PAL_H = A(0xE8), AnalogVideo_PAL_I = A(0xE9), AnalogVideo_PAL_M = A(0xEA),
            AnalogVideo_PAL_N = A(0xEB), AnalogVideo_PAL_N_COMBO = A(0xEC), AnalogVideo_SECAM_B = A(0xF0),
            AnalogVideo_SECAM_D = A(0xF1), AnalogVideo_SECAM_G = A(0xF2), AnalogVideo_SECAM_H = A(0xF3),
            AnalogVideo_SECAM_K = A(0xF4), AnalogVideo_SECAM_K1 = A(0xF5), AnalogVideo_SECAM_L = A(0xF6),
            Asf = new Guid("3db80f90-9412-11d1-aded-0000f8754b99"),
            AtscSI = new Guid("b3c7397c-d303-414d-b33c-4ed2c9d29733"), Avi = Q(0x88), CFCC = F("CFCC"),
            CLJR = F("CLJR"), CLPL = F("CLPL"), CPLA = F("CPLA"), DOLBY_AC3_SPDIF = F(0x92), DRM_Audio = F(0x9),
            DVCS = F("DVCS"), DVSD = F("DVSD"), DolbyAC3 = M(0x2C),
            DssAudio = new Guid("a0af4f82-e163-11d0-bad9-00609744111a"),
            DssVideo = new Guid("a0af4f81-e163-11d0-bad9-00609744111a"),
            DvbSI = new Guid("e9dd31a3-221d-4adb-8532-9af309c1a408"), H264 = F("H264"), HEVC = F("HEVC"),
            I420 = F("I420"), IA44 = F("IA44"), IEEE_FLOAT = F(0x3), IF09 = F("IF09"), IJPG = F("IJPG"),
            IMC1 = F("IMC1"), IMC2 = F("IMC2"), IMC3 = F("IMC3"), IMC4 = F("IMC4"), IYUV = F("IYUV"),
            Line21_BytePair = new Guid("6e8d4a22-310c-11d0-b79a-00aa003767a7"),
            Line21_GOPPacket = new Guid("6e8d4a23-310c-11d0-b79a-00aa003767a7"),
            Line21_VBIRawData = new Guid("6e8d4a24-310c-11d0-b79a-00aa003767a7"), MDVF = F("MDVF"), MJPG = F("MJPG"),
            MPEG1Audio = Q(0x87), MPEG1AudioPayload = F(0x50), MPEG1Packet = Q(0x80), MPEG1Payload = Q(0x81),
            MPEG1System = Q(0x84), MPEG1SystemStream = Q(0x82), MPEG1Video = Q(0x86), MPEG1VideoCD = Q(0x85),
            Mpeg2Audio = M(0x2B), Mpeg2Data = new Guid("c892e55b-252d-42b5-a316-d997e7a5d995"), Mpeg2Program = M(0x22),
            Mpeg2Transport = M(0x23), Mpeg2TransportStride = new Guid("138aa9a4-1ee2-4c5b-988e-19abfdbc8a11"),
            Mpeg2Video = M(0x26), NV11 = F("NV11"), NV12 = F("NV12"), NV24 = F("NV24"), None = Q(0x8E),
            Null = Guid.Empty, Overlay = Q(0x7F), P010 = F("P010"), P016 = F("P016"), P208 = F("P208"),
            P210 = F("P210"), P216 = F("P216"), P408 = F("P408"), PCM = F(0x1), PCMAudio_Obsolete = Q(0x8A),
            PLUM = F("Plum"), QTJpeg = F("jpeg"), QTMovie = Q(0x89), QTRle = F(0x20656C72), QTRpza = F("rpza"),
            QTSmc = F(0x20636D73), RAW_SPORT = F(0x240), RGB1 = Q(0x78), RGB16_D3D_DX7_RT = F("7R16"),
            RGB16_D3D_DX9_RT = F("9R16"), RGB24 = Q(0x7D), RGB32 = Q(0x7E), RGB32_D3D_DX7_RT = F("7R32"),
            RGB32_D3D_DX9_RT = F("9R32"), RGB4 = Q(0x79), RGB555 = Q(0x7C), RGB565 = Q(0x7B), RGB8 = Q(0x7A),
            S340 = F("S340"), S342 = F("S342"), SPDIF_TAG_241h = F(0x241),
            TELETEXT = new Guid("f72a76e3-eb0a-11d0-ace4-0000c0cc16ba"), TVMJ = F("TVMJ"), UYVY = F("UYVY"),
            VBI = N("VBI"),
            VPS = new Guid("a1b3f620-9792-4d8d-81a4-86af25772090"),
            VPVBI = new Guid("5a9b6a41-1a22-11d1-bad9-00609744111a"),
            VPVideo = new Guid("5a9b6a40-1a22-11d1-bad9-00609744111a"),
            VideoImage = new Guid("1d4a45f2-e5f6-4b44-8388-f0ae5c0e0c37"), WAKE = F("WAKE"), WAVE = Q(0x8B),
            WSS = new Guid("2791d576-8e7a-466f-9e90-5d3f3083738b"), Y210 = F("Y210"), Y211 = F("Y211"),
            Y216 = F("Y216"), Y411 = F("Y411"), Y41P = F("Y41P"), YUY2 = F("YUY2"), YUYV = F("YUYV"), YV12 = F("YV12"),
            YVU9 = F("YVU9"), YVYU = F("YVYU"), dv25 = F("dv25"), dv50 = F("dv50"), dvh1 = F("dvh1"), dvhd = F("dvhd"),
            dvsl = F("dvsl"), CC_Container = N("CC_Container"), CPFilters_Processed = N("CPFilters_Processed"),
            DVB_Subtitles = N("DVB_Subtitles"), Data708_608 = N("Data708_608"), DtvCcData = N("DtvCcData"),
            ETDTFilter_Tagged = N("ETDTFilter_Tagged"), ISDB_Captions = N("ISDB_Captions"),
            ISDB_Superimpose = N("ISDB_Superimpose"), WebStream = N("WebStream"), XDS = N("XDS");

        /// <summary>FOURCC or wave-format-tag subtype: {XXXXXXXX-0000-0010-8000-00AA00389B71}.</summary>
        internal static Guid F(string fourCC)
        {
            return F(fourCC[0] | fourCC[1] << 8 | fourCC[2] << 16 | fourCC[3] << 24);
        }

        internal static Guid F(int data1)
        {
            return new Guid(data1, 0x0000, 0x0010, 0x80, 0x00, 0x00, 0xaa, 0x00, 0x38, 0x9b, 0x71);
        }

        internal static Guid Q(int low)
        {
            return new Guid(unchecked((int)0xe436eb00) | low, 0x524f, 0x11ce, 0x9f, 0x53, 0x00, 0x20, 0xaf, 0x0b, 0xa7, 0x70);
        }

        private static Guid A(int low)
        {
            return new Guid(0x0482dd00 | low, 0x7817, 0x11cf, 0x8a, 0x03, 0x00, 0xaa, 0x00, 0x6e, 0xcb, 0x65);
        }

        internal static Guid M(int low)
        {
            return new Guid(unchecked((int)0xe06d8000) | low, unchecked((short)0xdb46), 0x11cf, 0xb4, 0xd1, 0x00, 0x80, 0x5f, 0x6c, 0xbb, 0xea);
        }

        private static Guid N(string name)
        {
            using (MD5 md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes("DirectShowLib.MediaSubType." + name)));
            }
        }
    }

    public interface IFilterGraph
    {
        int AddFilter(IBaseFilter filter, string name);
        int RemoveFilter(IBaseFilter filter);
        int EnumFilters(out IEnumFilters enumFilters);
        int FindFilterByName(string name, out IBaseFilter filter);
        int ConnectDirect(IPin pinOut, IPin pinIn, AMMediaType mediaType);
        int Reconnect(IPin pin);
        int Disconnect(IPin pin);
    }

    public interface IGraphBuilder : IFilterGraph
    {
        int Connect(IPin pinOut, IPin pinIn);
    }

    public interface IFilterGraph2 : IGraphBuilder
    {
        int AddSourceFilterForMoniker(IMoniker moniker, IBindCtx bindContext, string filterName, out IBaseFilter filter);
    }

    public interface ICaptureGraphBuilder2
    {
        int SetFiltergraph(IGraphBuilder graph);
        int GetFiltergraph(out IGraphBuilder graph);
        int SetOutputFileName(Guid type, string fileName, out IBaseFilter mux, out IFileSinkFilter sink);
        int FindInterface(Guid? category, Guid? type, IBaseFilter filter, Guid riid, out object found);
        int RenderStream(Guid? category, Guid? type, object source, IBaseFilter compressor, IBaseFilter renderer);
        int FindPin(object source, PinDirection direction, Guid? category, Guid? type, bool unconnected, int index, out IPin pin);
    }

    public interface IMediaControl
    {
        int Run();
        int Pause();
        int Stop();
        int GetState(int msTimeout, out FilterState state);
        int StopWhenReady();
    }

    public interface IMediaEvent
    {
        int GetEvent(out EventCode eventCode, out IntPtr param1, out IntPtr param2, int msTimeout);
        int FreeEventParams(EventCode eventCode, IntPtr param1, IntPtr param2);
    }

    public interface IMediaSeeking
    {
        int SetTimeFormat(Guid format);
        int GetDuration(out long duration);
        int GetCurrentPosition(out long current);
        int SetPositions(DsLong current, AMSeekingSeekingFlags currentFlags, DsLong stop, AMSeekingSeekingFlags stopFlags);
        int GetAvailable(out long earliest, out long latest);
        int SetRate(double rate);
        int GetRate(out double rate);
    }

    public interface IBaseFilter
    {
        int GetClassID(out Guid classID);
        int GetState(int msTimeout, out FilterState state);
        int EnumPins(out IEnumPins enumPins);
        int QueryFilterInfo(out FilterInfo info);
    }

    public interface IPin
    {
        int ConnectedTo(out IPin pin);
        int QueryPinInfo(out PinInfo info);
        int QueryDirection(out PinDirection direction);
        int EnumMediaTypes(out IEnumMediaTypes enumMediaTypes);
    }

    public interface IEnumPins
    {
        int Next(int count, IPin[] pins, IntPtr fetched);
    }

    public interface IEnumFilters
    {
        int Next(int count, IBaseFilter[] filters, IntPtr fetched);
        int Reset();
    }

    public interface IEnumMediaTypes
    {
        int Next(int count, AMMediaType[] mediaTypes, IntPtr fetched);
    }

    public interface IFileSourceFilter
    {
        int Load(string fileName, AMMediaType mediaType);
        int GetCurFile(out string fileName, AMMediaType mediaType);
    }

    public interface IFileSinkFilter
    {
        int SetFileName(string fileName, AMMediaType mediaType);
    }

    public interface ICreateDevEnum
    {
        int CreateClassEnumerator(Guid category, out IEnumMoniker enumMoniker, CDef flags);
    }

    public interface IPropertyBag
    {
        int Read(string propertyName, out object value, object errorLog);
    }

    public interface ISpecifyPropertyPages
    {
        int GetPages(out DsCAUUID pages);
    }

    public interface IAMStreamConfig
    {
        int SetFormat(AMMediaType mediaType);
        int GetNumberOfCapabilities(out int count, out int size);
        int GetStreamCaps(int index, out AMMediaType mediaType, IntPtr streamConfigCaps);
    }

    public interface IAMStreamControl
    {
        int StartAt(DsLong start, int cookie);
    }

    public interface IAMDroppedFrames
    {
        int GetNumDropped(out int dropped);
        int GetNumNotDropped(out int notDropped);
    }

    public interface IAMCrossbar
    {
        int Route(int outputPinIndex, int inputPinIndex);
    }

    public interface IAMVfwCompressDialogs
    {
        int ShowDialog(VfwCompressDialogs dialog, IntPtr hwnd);
    }

    public interface IVMRFilterConfig9
    {
        int SetNumberOfStreams(int maxStreams);
        int SetRenderingMode(VMR9Mode mode);
    }

    public interface IVMRWindowlessControl9
    {
        int GetNativeVideoSize(out int width, out int height, out int aspectRatioX, out int aspectRatioY);
        int SetVideoPosition(DsRect source, DsRect destination);
        int GetVideoPosition(DsRect source, DsRect destination);
        int SetAspectRatioMode(VMR9AspectRatioMode mode);
        int SetVideoClippingWindow(IntPtr hwnd);
        int RepaintVideo(IntPtr hwnd, IntPtr hdc);
        int DisplayModeChanged();
    }

    public interface IVMRMixerControl9
    {
        int SetOutputRect(int streamID, ref NormalizedRect rect);
        int GetOutputRect(int streamID, out NormalizedRect rect);
    }

    public interface IVMRMixerBitmap9
    {
        int SetAlphaBitmap(ref VMR9AlphaBitmap bitmap);
    }

    public interface IMediaSample
    {
    }

    public interface ISampleGrabberCB
    {
        int SampleCB(double sampleTime, IMediaSample sample);
        int BufferCB(double sampleTime, IntPtr buffer, int bufferLength);
    }

    public interface ISampleGrabber
    {
        int SetCallback(ISampleGrabberCB callback, int whichMethodToCallback);
    }

    // COM classes, none registered here.
    public class FilterGraph { public FilterGraph() { throw DsError.NotRegistered(nameof(FilterGraph)); } }

    public class CaptureGraphBuilder2 { public CaptureGraphBuilder2() { throw DsError.NotRegistered(nameof(CaptureGraphBuilder2)); } }

    public class SmartTee { public SmartTee() { throw DsError.NotRegistered(nameof(SmartTee)); } }

    public class InfTee { public InfTee() { throw DsError.NotRegistered(nameof(InfTee)); } }

    public class AVIDec { public AVIDec() { throw DsError.NotRegistered(nameof(AVIDec)); } }

    public class AviDest { public AviDest() { throw DsError.NotRegistered(nameof(AviDest)); } }

    public class FileWriter { public FileWriter() { throw DsError.NotRegistered(nameof(FileWriter)); } }

    public class VideoMixingRenderer9 { public VideoMixingRenderer9() { throw DsError.NotRegistered(nameof(VideoMixingRenderer9)); } }
}

namespace DirectShowLib.GDCL
{
    public enum eFormatType { MuxInputs }

    public interface IGMFBridgeController
    {
        int AddStream(bool isVideo, eFormatType format, bool discardUnconnected);
        int InsertSinkFilter(object graph, out IBaseFilter filter);
        int InsertSourceFilter(IBaseFilter sinkFilter, object graph, out IBaseFilter filter);
        int BridgeGraphs(IBaseFilter sinkFilter, IBaseFilter sourceFilter);
    }

    public class GMFBridgeController { public GMFBridgeController() { throw DsError.NotRegistered(nameof(GMFBridgeController)); } }
}
