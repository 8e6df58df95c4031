/*
 * Static DirectShow helpers: HRESULT tests, media-subtype naming and guessing, finding and
 * creating filters by category and friendly name, property pages, AVI frame info, graph state
 * changes, and laying out video renderer output on a WinForms control. Layout starts at a
 * configureVMROutput overload. It reads the media type of each renderer input pin's upstream
 * connection, turns it into an aspect ratio with getPAR, and picks a grid with GetRowsCols.
 * getVideoPort, getARRect and getNormPort then convert each cell between normalized and pixel
 * coordinates, and the result goes to the renderer's mixer or windowless control. GotoState moves
 * a graph one state per step along Stopped, Paused, Running, polling GetState and draining graph
 * events to size its waits, for at most about ten seconds. All members are static and the class
 * keeps no per-graph state.
 */
using DirectShowLib;
using SmartFrame.Modules.File.Video;
using SmartFrame.Modules.File.Video.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SmartFrame.App.Manager;
using SmartFrame.Generic.Interfaces;

namespace SmartFrame.Modules.File.Video
{
    /// <summary>
    /// Every member is static, so the class is used without an instance and callers pass in the
    /// graph, pins, filters and controls they own.
    /// </summary>
    public class DXHelper
    {
        /// <summary>
        /// HRESULT values that methods below compare raw COM return codes against: negative values
        /// are failures, zero and positive values are success codes.
        /// </summary>
        public enum EC
        {
            S_OK = 0,
            S_FALSE = 1,
            /// <summary>
            /// The unchecked casts turn 32-bit HRESULT bit patterns above int.MaxValue into the
            /// negative ints that COM methods return through DirectShowLib.
            /// </summary>
            E_ABORT = unchecked((int)0x80004004),
            E_FAIL = unchecked((int)0x80004005),
            VFW_E_NOT_CONNECTED = unchecked((int)0x80040209),
            VFW_E_NOT_FOUND = unchecked((int)0x80040216),
            VFW_E_CANNOT_CONNECT = unchecked((int)0x80040217),
            VFW_E_CANNOT_RENDER = unchecked((int)0x80040218),
            VFW_E_TIMEOUT = unchecked((int)0x8004022E),
            E_NO_DEVICE = unchecked((int)0x80070001),
            /// <summary>
            /// GotoState treats this positive success code from GetState as "transition still in
            /// progress" and waits before asking again.
            /// </summary>
            VFW_S_STATE_INTERMEDIATE = unchecked((int)0x00040237),
            VFW_S_CANT_CUE = unchecked((int)0x00040268),
        }

        #region DirectX DLL native

        /// <summary>
        /// P/Invoke used by DisplayPropertyPage: one object is passed by ref and marshalled as
        /// IUnknown, with cPages and lpPageClsID giving the count and unmanaged array of property
        /// page CLSIDs.
        /// </summary>
        [DllImport("oleaut32.dll", CharSet = CharSet.Unicode)]
        public static extern int OleCreatePropertyFrame(IntPtr hwndOwner, int x, int y,
                [MarshalAs(UnmanagedType.LPWStr)] string lpszCaption, int cObjects,
                [MarshalAs(UnmanagedType.Interface, ArraySubType = UnmanagedType.IUnknown)] ref object ppUnk, int cPages,
                IntPtr lpPageClsID, Int32 lcid, int dwReserved, IntPtr lpvReserved);
        #endregion

        /// <summary>
        /// Backing field for module; the first read of module sets it to "DXHelper" and later reads
        /// return that same string.
        /// </summary>
        private static string _module = null;
        private static string module
        {
            get
            {
                if (_module == null)
                    _module = "DXHelper";
                return _module;
            }
        }

        #region .NET DirectX utility methods
        /// <summary>
        /// True only for exactly S_OK; S_FALSE and other positive success codes give false here but
        /// true from SUCCEEDED.
        /// </summary>
        public static bool IsOK(int ec)
        { return ec == 0; }

        /// <summary>
        /// An HRESULT succeeds when its severity bit is clear, which as a signed int means
        /// non-negative; for example 0, 1 and VFW_S_CANT_CUE all count.
        /// </summary>
        public static bool SUCCEEDED(int ec)
        { return 0 <= ec; }

        /// <summary>
        /// True for any value above 1, so S_OK and S_FALSE are excluded while positive status codes
        /// such as VFW_S_STATE_INTERMEDIATE count.
        /// </summary>
        public static bool WARNING(int ec)
        { return 1 < ec; }

        /// <summary>
        /// Any negative HRESULT, for example E_FAIL or VFW_E_NOT_CONNECTED, is a failure.
        /// </summary>
        public static bool FAILED(int ec)
        { return !SUCCEEDED(ec); }

        /// <summary>
        /// A second subtype GUID that mediaSubType2String also reports as "HEVC", alongside
        /// MediaSubType.HEVC.
        /// </summary>
        public static Guid MediaSubType_hevc = new System.Guid("63766568-0000-0010-8000-00AA00389B71");
        /// <summary>
        /// True only when the GUID equals one of the raw RGB or YUV pixel formats listed, Direct3D
        /// render-target variants included; any other GUID, such as MJPG, H264 or either HEVC GUID,
        /// gives false.
        /// </summary>
        public static bool isUncompressedType(Guid type)
        {
            return
                type.Equals(MediaSubType.RGB1) ||
                type.Equals(MediaSubType.RGB8) ||
                type.Equals(MediaSubType.UYVY) ||
                type.Equals(MediaSubType.Y210) ||
                type.Equals(MediaSubType.Y211) ||
                type.Equals(MediaSubType.Y216) ||
                type.Equals(MediaSubType.Y411) ||
                type.Equals(MediaSubType.Y41P) ||
                type.Equals(MediaSubType.YUY2) ||
                type.Equals(MediaSubType.YUYV) ||
                type.Equals(MediaSubType.YV12) ||
                type.Equals(MediaSubType.YVU9) ||
                type.Equals(MediaSubType.YVYU) ||
                type.Equals(MediaSubType.AI44) ||
                type.Equals(MediaSubType.AYUV) ||
                type.Equals(MediaSubType.I420) ||
                type.Equals(MediaSubType.IYUV) ||
                type.Equals(MediaSubType.NV11) ||
                type.Equals(MediaSubType.NV12) ||
                type.Equals(MediaSubType.NV24) ||
                type.Equals(MediaSubType.RGB4) ||
                type.Equals(MediaSubType.RGB24) ||
                type.Equals(MediaSubType.RGB32) ||
                type.Equals(MediaSubType.ARGB32) ||
                type.Equals(MediaSubType.RGB555) ||
                type.Equals(MediaSubType.RGB565) ||
                type.Equals(MediaSubType.ARGB4444) ||
                type.Equals(MediaSubType.ARGB1555) ||
                type.Equals(MediaSubType.A2B10G10R10) ||
                type.Equals(MediaSubType.A2R10G10B10) ||
                type.Equals(MediaSubType.RGB16_D3D_DX7_RT) ||
                type.Equals(MediaSubType.RGB16_D3D_DX9_RT) ||
                type.Equals(MediaSubType.RGB32_D3D_DX7_RT) ||
                type.Equals(MediaSubType.RGB32_D3D_DX9_RT) ||
                type.Equals(MediaSubType.ARGB32_D3D_DX7_RT) ||
                type.Equals(MediaSubType.ARGB32_D3D_DX9_RT) ||
                type.Equals(MediaSubType.ARGB1555_D3D_DX7_RT) ||
                type.Equals(MediaSubType.ARGB1555_D3D_DX9_RT) ||
                type.Equals(MediaSubType.ARGB4444_D3D_DX7_RT) ||
                type.Equals(MediaSubType.ARGB4444_D3D_DX9_RT);
        }

        /// <summary>
        /// Friendly names of decoder filters to look up in LegacyAmFilterCategory;
        /// GetDefaultDecoder only ever uses the first entry.
        /// </summary>
        public static string[] DefaultDecoderNames =
        {
            "ffdshow Video Decoder",
            "LAV Video Decoder"
        };

        /// <summary>
        /// Each GUID is compared in turn and the first match returns its label. Both HEVC GUIDs map
        /// to the same text, so the string cannot be turned back into a unique GUID.
        /// </summary>
        public static string mediaSubType2String(Guid subType)
        {
            if (subType.Equals(MediaSubType.A2B10G10R10)) return "A2B10G10R10";
            if (subType.Equals(MediaSubType.A2R10G10B10)) return "A2R10G10B10";
            if (subType.Equals(MediaSubType.AI44)) return "AI44";
            if (subType.Equals(MediaSubType.AIFF)) return "AIFF";
            if (subType.Equals(MediaSubType.AnalogVideo_NTSC_M)) return "AnalogVideo_NTSC_M";
            if (subType.Equals(MediaSubType.AnalogVideo_PAL_B)) return "AnalogVideo_PAL_B";
            if (subType.Equals(MediaSubType.AnalogVideo_PAL_D)) return "AnalogVideo_PAL_D";
            if (subType.Equals(MediaSubType.AnalogVideo_PAL_G)) return "AnalogVideo_PAL_G";
            if (subType.Equals(MediaSubType.AnalogVideo_PAL_H)) return "AnalogVideo_PAL_H";
            if (subType.Equals(MediaSubType.AnalogVideo_PAL_I)) return "AnalogVideo_PAL_I";
            if (subType.Equals(MediaSubType.AnalogVideo_PAL_M)) return "AnalogVideo_PAL_M";
            if (subType.Equals(MediaSubType.AnalogVideo_PAL_N)) return "AnalogVideo_PAL_N";
            if (subType.Equals(MediaSubType.AnalogVideo_PAL_N_COMBO)) return "AnalogVideo_PAL_N_COMBO";
            if (subType.Equals(MediaSubType.AnalogVideo_SECAM_B)) return "AnalogVideo_SECAM_B";
            if (subType.Equals(MediaSubType.AnalogVideo_SECAM_D)) return "AnalogVideo_SECAM_D";
            if (subType.Equals(MediaSubType.AnalogVideo_SECAM_G)) return "AnalogVideo_SECAM_G";
            if (subType.Equals(MediaSubType.AnalogVideo_SECAM_H)) return "AnalogVideo_SECAM_H";
            if (subType.Equals(MediaSubType.AnalogVideo_SECAM_K)) return "AnalogVideo_SECAM_K";
            if (subType.Equals(MediaSubType.AnalogVideo_SECAM_K1)) return "AnalogVideo_SECAM_K1";
            if (subType.Equals(MediaSubType.AnalogVideo_SECAM_L)) return "AnalogVideo_SECAM_L";
            if (subType.Equals(MediaSubType.ARGB1555)) return "ARGB1555";
            if (subType.Equals(MediaSubType.ARGB1555_D3D_DX7_RT)) return "ARGB1555_D3D_DX7_RT";
            if (subType.Equals(MediaSubType.ARGB1555_D3D_DX9_RT)) return "ARGB1555_D3D_DX9_RT";
            if (subType.Equals(MediaSubType.ARGB32)) return "ARGB32";
            if (subType.Equals(MediaSubType.ARGB32_D3D_DX7_RT)) return "ARGB32_D3D_DX7_RT";
            if (subType.Equals(MediaSubType.ARGB32_D3D_DX9_RT)) return "ARGB32_D3D_DX9_RT";
            if (subType.Equals(MediaSubType.ARGB4444)) return "ARGB4444";
            if (subType.Equals(MediaSubType.ARGB4444_D3D_DX7_RT)) return "ARGB4444_D3D_DX7_RT";
            if (subType.Equals(MediaSubType.ARGB4444_D3D_DX9_RT)) return "ARGB4444_D3D_DX9_RT";
            if (subType.Equals(MediaSubType.Asf)) return "Asf";
            if (subType.Equals(MediaSubType.AtscSI)) return "AtscSI";
            if (subType.Equals(MediaSubType.AU)) return "AU";
            if (subType.Equals(MediaSubType.Avi)) return "Avi";
            if (subType.Equals(MediaSubType.AYUV)) return "AYUV";
            if (subType.Equals(MediaSubType.CC_Container)) return "CC_Container";
            if (subType.Equals(MediaSubType.CFCC)) return "CFCC";
            if (subType.Equals(MediaSubType.CLJR)) return "CLJR";
            if (subType.Equals(MediaSubType.CLPL)) return "CLPL";
            if (subType.Equals(MediaSubType.CPFilters_Processed)) return "CPFilters_Processed";
            if (subType.Equals(MediaSubType.CPLA)) return "CPLA";
            if (subType.Equals(MediaSubType.Data708_608)) return "Data708_608";
            if (subType.Equals(MediaSubType.DolbyAC3)) return "DolbyAC3";
            if (subType.Equals(MediaSubType.DOLBY_AC3_SPDIF)) return "DOLBY_AC3_SPDIF";
            if (subType.Equals(MediaSubType.DRM_Audio)) return "DRM_Audio";
            if (subType.Equals(MediaSubType.DssAudio)) return "DssAudio";
            if (subType.Equals(MediaSubType.DssVideo)) return "DssVideo";
            if (subType.Equals(MediaSubType.DtvCcData)) return "DtvCcData";
            if (subType.Equals(MediaSubType.dv25)) return "dv25";
            if (subType.Equals(MediaSubType.dv50)) return "dv50";
            if (subType.Equals(MediaSubType.DvbSI)) return "DvbSI";
            if (subType.Equals(MediaSubType.DVB_Subtitles)) return "DVB_Subtitles";
            if (subType.Equals(MediaSubType.DVCS)) return "DVCS";
            if (subType.Equals(MediaSubType.dvh1)) return "dvh1";
            if (subType.Equals(MediaSubType.dvhd)) return "dvhd";
            if (subType.Equals(MediaSubType.DVSD)) return "DVSD";
            if (subType.Equals(MediaSubType.dvsl)) return "dvsl";
            if (subType.Equals(MediaSubType.ETDTFilter_Tagged)) return "ETDTFilter_Tagged";
            if (subType.Equals(MediaSubType.H264)) return "H264";
            if (subType.Equals(MediaSubType.HEVC)) return "HEVC";
            if (subType.Equals(MediaSubType_hevc)) return "HEVC";
            if (subType.Equals(MediaSubType.I420)) return "I420";
            if (subType.Equals(MediaSubType.IA44)) return "IA44";
            if (subType.Equals(MediaSubType.IEEE_FLOAT)) return "IEEE_FLOAT";
            if (subType.Equals(MediaSubType.IF09)) return "IF09";
            if (subType.Equals(MediaSubType.IJPG)) return "IJPG";
            if (subType.Equals(MediaSubType.IMC1)) return "IMC1";
            if (subType.Equals(MediaSubType.IMC2)) return "IMC2";
            if (subType.Equals(MediaSubType.IMC3)) return "IMC3";
            if (subType.Equals(MediaSubType.IMC4)) return "IMC4";
            if (subType.Equals(MediaSubType.ISDB_Captions)) return "ISDB_Captions";
            if (subType.Equals(MediaSubType.ISDB_Superimpose)) return "ISDB_Superimpose";
            if (subType.Equals(MediaSubType.IYUV)) return "IYUV";
            if (subType.Equals(MediaSubType.Line21_BytePair)) return "Line21_BytePair";
            if (subType.Equals(MediaSubType.Line21_GOPPacket)) return "Line21_GOPPacket";
            if (subType.Equals(MediaSubType.Line21_VBIRawData)) return "Line21_VBIRawData";
            if (subType.Equals(MediaSubType.MDVF)) return "MDVF";
            if (subType.Equals(MediaSubType.MJPG)) return "MJPG";
            if (subType.Equals(MediaSubType.MPEG1Audio)) return "MPEG1Audio";
            if (subType.Equals(MediaSubType.MPEG1AudioPayload)) return "MPEG1AudioPayload";
            if (subType.Equals(MediaSubType.MPEG1Packet)) return "MPEG1Packet";
            if (subType.Equals(MediaSubType.MPEG1Payload)) return "MPEG1Payload";
            if (subType.Equals(MediaSubType.MPEG1System)) return "MPEG1System";
            if (subType.Equals(MediaSubType.MPEG1SystemStream)) return "MPEG1SystemStream";
            if (subType.Equals(MediaSubType.MPEG1Video)) return "MPEG1Video";
            if (subType.Equals(MediaSubType.MPEG1VideoCD)) return "MPEG1VideoCD";
            if (subType.Equals(MediaSubType.Mpeg2Audio)) return "Mpeg2Audio";
            if (subType.Equals(MediaSubType.Mpeg2Data)) return "Mpeg2Data";
            if (subType.Equals(MediaSubType.Mpeg2Program)) return "Mpeg2Program";
            if (subType.Equals(MediaSubType.Mpeg2Transport)) return "Mpeg2Transport";
            if (subType.Equals(MediaSubType.Mpeg2TransportStride)) return "Mpeg2TransportStride";
            if (subType.Equals(MediaSubType.Mpeg2Video)) return "Mpeg2Video";
            if (subType.Equals(MediaSubType.None)) return "None";
            if (subType.Equals(MediaSubType.Null)) return "Null";
            if (subType.Equals(MediaSubType.NV11)) return "NV11";
            if (subType.Equals(MediaSubType.NV12)) return "NV12";
            if (subType.Equals(MediaSubType.NV24)) return "NV24";
            if (subType.Equals(MediaSubType.Overlay)) return "Overlay";
            if (subType.Equals(MediaSubType.P010)) return "P010";
            if (subType.Equals(MediaSubType.P016)) return "P016";
            if (subType.Equals(MediaSubType.P208)) return "P208";
            if (subType.Equals(MediaSubType.P210)) return "P210";
            if (subType.Equals(MediaSubType.P216)) return "P216";
            if (subType.Equals(MediaSubType.P408)) return "P408";
            if (subType.Equals(MediaSubType.PCM)) return "PCM";
            if (subType.Equals(MediaSubType.PCMAudio_Obsolete)) return "PCMAudio_Obsolete";
            if (subType.Equals(MediaSubType.PLUM)) return "PLUM";
            if (subType.Equals(MediaSubType.QTJpeg)) return "QTJpeg";
            if (subType.Equals(MediaSubType.QTMovie)) return "QTMovie";
            if (subType.Equals(MediaSubType.QTRle)) return "QTRle";
            if (subType.Equals(MediaSubType.QTRpza)) return "QTRpza";
            if (subType.Equals(MediaSubType.QTSmc)) return "QTSmc";
            if (subType.Equals(MediaSubType.RAW_SPORT)) return "RAW_SPORT";
            if (subType.Equals(MediaSubType.RGB1)) return "RGB1";
            if (subType.Equals(MediaSubType.RGB16_D3D_DX7_RT)) return "RGB16_D3D_DX7_RT";
            if (subType.Equals(MediaSubType.RGB16_D3D_DX9_RT)) return "RGB16_D3D_DX9_RT";
            if (subType.Equals(MediaSubType.RGB24)) return "RGB24";
            if (subType.Equals(MediaSubType.RGB32)) return "RGB32";
            if (subType.Equals(MediaSubType.RGB32_D3D_DX7_RT)) return "RGB32_D3D_DX7_RT";
            if (subType.Equals(MediaSubType.RGB32_D3D_DX9_RT)) return "RGB32_D3D_DX9_RT";
            if (subType.Equals(MediaSubType.RGB4)) return "RGB4";
            if (subType.Equals(MediaSubType.RGB555)) return "RGB555";
            if (subType.Equals(MediaSubType.RGB565)) return "RGB565";
            if (subType.Equals(MediaSubType.RGB8)) return "RGB8";
            if (subType.Equals(MediaSubType.S340)) return "S340";
            if (subType.Equals(MediaSubType.S342)) return "S342";
            if (subType.Equals(MediaSubType.SPDIF_TAG_241h)) return "SPDIF_TAG_241h";
            if (subType.Equals(MediaSubType.TELETEXT)) return "TELETEXT";
            if (subType.Equals(MediaSubType.TVMJ)) return "TVMJ";
            if (subType.Equals(MediaSubType.UYVY)) return "UYVY";
            if (subType.Equals(MediaSubType.VBI)) return "VBI";
            if (subType.Equals(MediaSubType.VideoImage)) return "VideoImage";
            if (subType.Equals(MediaSubType.VPS)) return "VPS";
            if (subType.Equals(MediaSubType.VPVBI)) return "VPVBI";
            if (subType.Equals(MediaSubType.VPVideo)) return "VPVideo";
            if (subType.Equals(MediaSubType.WAKE)) return "WAKE";
            if (subType.Equals(MediaSubType.WAVE)) return "WAVE";
            if (subType.Equals(MediaSubType.WebStream)) return "WebStream";
            if (subType.Equals(MediaSubType.WSS)) return "WSS";
            if (subType.Equals(MediaSubType.XDS)) return "XDS";
            if (subType.Equals(MediaSubType.Y210)) return "Y210";
            if (subType.Equals(MediaSubType.Y211)) return "Y211";
            if (subType.Equals(MediaSubType.Y216)) return "Y216";
            if (subType.Equals(MediaSubType.Y411)) return "Y411";
            if (subType.Equals(MediaSubType.Y41P)) return "Y41P";
            if (subType.Equals(MediaSubType.YUY2)) return "YUY2";
            if (subType.Equals(MediaSubType.YUYV)) return "YUYV";
            if (subType.Equals(MediaSubType.YV12)) return "YV12";
            if (subType.Equals(MediaSubType.YVU9)) return "YVU9";
            if (subType.Equals(MediaSubType.YVYU)) return "YVYU";

            // Any subtype not listed above, including Guid.Empty, ends up here.
            return "???";
        }

        /// <summary>
        /// Guesses a subtype from a compressor's friendly name by case-insensitive substring tests
        /// in a fixed order, so the first test that matches wins; for example "H264 MPEG Encoder"
        /// yields H264 because that test runs before the MPEG one.
        /// </summary>
        public static Guid getDefaultCompressionType(string compressorName)
        {
            // A null name throws NullReferenceException here, before any test runs.
            string s = compressorName.ToUpper();
            // Both sides are upper-cased, so the "no compression" resource text matches in any
            // letter case, but only as the whole name.
            if (s == Resources.disp_CompressionNone.ToUpper())
                return MediaSubType.None;
            if (s.Contains("MJPEG") || s.Contains("MJPG"))
                return MediaSubType.MJPG;
            if (s.Contains("H264") || s.Contains("DIVX") || s.Contains("XVID"))
                return MediaSubType.H264;
            if (s.Contains("MPEG") || s.Contains("MPG"))
                return MediaSubType.Mpeg2Video;
            // The trailing space means "DV Encoder" matches while a name like "DVD Writer" does
            // not, because there "DV" is followed by "D".
            if (s.Contains("DV "))
                return MediaSubType.DVSD;
            if (s.Contains("VP6"))
                return MediaSubType.VPVideo;
            // Null means no rule matched, which is distinct from None, the explicit "no
            // compression" choice.
            return MediaSubType.Null;
        }

        /// <summary>
        /// Returns null instead of throwing when the class is not registered or the created object
        /// does not implement IBaseFilter.
        /// </summary>
        internal static IBaseFilter CreateFilterSafe(Guid clsid)
        {
            try
            {
                return CreateFilter(clsid);
            }
            catch { }
            return null;
        }

        internal static IBaseFilter CreateFilter(Guid clsid)
        {
            // The cast to IBaseFilter throws InvalidCastException when the COM object lacks that
            // interface, and CreateInstance throws when the CLSID cannot be created.
            return (IBaseFilter)Activator.CreateInstance(Type.GetTypeFromCLSID(clsid));
        }

        /// <summary>
        /// Looks the filter up by exact friendly name in the category and binds the device moniker
        /// straight to IBaseFilter. A missing name or any exception is written to the log and gives
        /// null, so callers must check for null.
        /// </summary>
        internal static IBaseFilter CreateFilter(Guid category, string filterName)
        {
            try
            {
                object comObj = null;

                // Passing IBaseFilter's IID to BindToObject asks the moniker for that interface,
                // so the cast below sees a filter object.
                Guid iid = typeof(IBaseFilter).GUID;
                DsDevice d = GetDevice(category, filterName);
                if (d != null)
                    d.Mon.BindToObject(null, null, ref iid, out comObj);
                else
                {
                    LogFileManager.Instance.WriteToLogFile(
                        "Could not create filter: " + filterName + ". Filter not found.", SwitchLevel.Error);
                    return null;
                }
                return (IBaseFilter)comObj;
            }
            catch (Exception ex)
            {
                LogFileManager.Instance.WriteToLogFile("Could not create filter: " + filterName + ". " + ex.Message, SwitchLevel.Error);
            }
            return null;
        }

        /// <summary>
        /// The capture category is searched first, so a name present in both categories returns the
        /// capture device entry; the legacy filter category is only a fallback.
        /// </summary>
        public static DsDevice GetCaptureDevice(string deviceName)
        {
            DsDevice res = null;
            res = GetDevice(FilterCategory.VideoInputDevice, deviceName);
            if (res == null)
                res = GetDevice(FilterCategory.LegacyAmFilterCategory, deviceName);
            return res;
        }

        /// <summary>
        /// Enumerates the category afresh on every call and returns the first device whose Name
        /// equals deviceName exactly, case included; null when none matches or the category is
        /// empty.
        /// </summary>
        public static DsDevice GetDevice(Guid category, string deviceName)
        {
            DsDevice[] inputDevices = DsDevice.GetDevicesOfCat(category);
            for (int i = 0; i < inputDevices.Length; ++i)
            {
                if (inputDevices[i].Name.Equals(deviceName) == true)
                {
                    return inputDevices[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Costs a full category enumeration each time, the same as GetDevice.
        /// </summary>
        public static bool DeviceExists(Guid category, string deviceName)
        {
            return DXHelper.GetDevice(category, deviceName) != null;
        }

        /// <summary>
        /// Finds the video compressor whose friendly name matches exactly and returns the last four
        /// characters of its DevicePath when that path has a backslash; for example a path
        /// "x\y\abcd" gives "abcd".
        /// </summary>
        public static string GetCodecShortString(string fullName)
        {
            foreach (DsDevice d in DsDevice.GetDevicesOfCat(FilterCategory.VideoCompressorCategory))
            {
                if (d.Name == fullName)
                {
                    if (d.DevicePath.Contains(@"\"))
                        return d.DevicePath.Substring(d.DevicePath.Length - 4);
                    // A matching compressor whose path has no backslash ends the search here and
                    // falls through to the error path, just like a name with no match.
                    break;
                }
            }

            // Both failure cases report an error and fall back to "DIB ", whose trailing space
            // keeps it four characters long like the code returned above.
            SmartFrame.App.Manager.ErrorManager.Instance.HandleError("MJPEG Cam: Invalid codec for AVIWriter! " + fullName + " No codec will be used.",
                SmartFrame.App.Manager.SwitchLevel.Error);
            return "DIB ";
        }

        /// <summary>
        /// Returns null, with a log entry from CreateFilter, when the first default decoder name is
        /// not installed; the second name in the list is never tried here.
        /// </summary>
        public static IBaseFilter GetDefaultDecoder()
        {
            return CreateFilter(FilterCategory.LegacyAmFilterCategory, DefaultDecoderNames[0]);
        }

        /// <summary>
        /// Same lookup as GetDefaultDecoder but for any friendly name in the legacy filter
        /// category; null if not found.
        /// </summary>
        public static IBaseFilter GetDecoderByName(string n)
        {
            return CreateFilter(FilterCategory.LegacyAmFilterCategory, n);
        }


        /// <summary>
        /// Scales a rectangle given as fractions of the composition space into pixels, truncating
        /// each edge toward zero; for example a space of (0,0,800,600) with part (0.5,0,1,0.5)
        /// gives (400,0,800,300).
        /// </summary>
        public static DsRect getVideoPort(DsRect compositionSpace, NormalizedRect partDef)
        {
            DsRect portDef = new DsRect();
            float w = compositionSpace.right - compositionSpace.left;
            float h = compositionSpace.bottom - compositionSpace.top;

            portDef.left = compositionSpace.left + (int)((float)partDef.left * w);
            portDef.right = compositionSpace.left + (int)((float)partDef.right * w);
            portDef.top = compositionSpace.top + (int)((float)partDef.top * h);
            portDef.bottom = compositionSpace.top + (int)((float)partDef.bottom * h);
            return portDef;
        }

        /// <summary>
        /// Inverse of getVideoPort: pixel edges become fractions of the composition space, so
        /// (400,0,800,300) in (0,0,800,600) gives (0.5,0,1,0.5). Ports outside the space give
        /// values below 0 or above 1.
        /// </summary>
        public static NormalizedRect getNormPort(DsRect compositionSpace, DsRect videoPort)
        {
            NormalizedRect partDef = new NormalizedRect();
            float w = compositionSpace.right - compositionSpace.left;
            float h = compositionSpace.bottom - compositionSpace.top;
            // A zero-width or zero-height space yields 0 for that axis' edges instead of dividing
            // by zero.
            if (0f == w)
            {
                partDef.left = 0f;
                partDef.right = 0f;
            }
            else
            {
                partDef.left = ((float)(videoPort.left - compositionSpace.left)) / w;
                partDef.right = ((float)(videoPort.right - compositionSpace.left)) / w;
            }
            if (0f == h)
            {
                partDef.bottom = 0f;
                partDef.top = 0f;
            }
            else
            {
                partDef.bottom = ((float)(videoPort.bottom - compositionSpace.top)) / h;
                partDef.top = ((float)(videoPort.top - compositionSpace.top)) / h;
            }
            return partDef;
        }

        //videoPort = video port in control pixels (windows coordinates)
        //PAR       = Pixel AspectRatio = ratio between physical video pixel width and height
        //MaxPAR    = maximum PAR value; used to stretch videoPort
        public static DsRect getARRect(DsRect videoPort, float PAR, float MaxPAR)
        {
            // PAR 0 means the aspect ratio is unknown, so the port is returned as a copy with no
            // letterboxing and no stretch.
            if (0f == PAR)
                return new DsRect(videoPort.left, videoPort.top, videoPort.right, videoPort.bottom);
            
            // Clamps PAR into the range 0.1 to 10 so that extreme header values cannot collapse or
            // explode the rectangle.
            if (0.1f > PAR)
                PAR = 0.1f;
            if (10f < PAR)
                PAR = 10f;
            DsRect arRect = new DsRect();
            float w = videoPort.right - videoPort.left;
            float h = videoPort.bottom - videoPort.top;

            // If full height at this ratio would be wider than the port, width is kept and bars go
            // top and bottom. For example, an 800x600 port at PAR 1.778 gives 1067 > 800, so the
            // height becomes 450, top 75 and bottom 525.
            if (Math.Abs(h * PAR) > Math.Abs(w))
            {
                arRect.left = videoPort.left;
                arRect.right = videoPort.right;
                float l = Math.Abs(w / PAR);
                arRect.top = videoPort.top + (int)((h - l) / 2f);
                arRect.bottom = arRect.top + (int)l;
            }
            else
            {
                // Otherwise height is kept and bars go left and right. For example, an 800x600
                // port at PAR 1.0 gets width 600, left 100 and right 700.
                arRect.top = videoPort.top;
                arRect.bottom = videoPort.bottom;
                float l = Math.Abs(h * PAR);
                arRect.left = videoPort.left + (int)((w - l) / 2f);
                arRect.right = arRect.left + (int)l;
            }
            // Widens the picture around its centre by the factor MaxPAR/PAR. For example, width
            // 600 at PAR 1 with MaxPAR 1.333 gives d = 100, so left 0 and right 800; the result
            // may extend past videoPort, and MaxPAR 0 turns this off.
            if (PAR < MaxPAR)
            {
                float d = (((MaxPAR / PAR) - 1) * (arRect.right - arRect.left)) / 2f;
                arRect.left -= (int)d;
                arRect.right += (int)d;
            }
            return arRect;
        }

        /// <summary>
        /// Extracts PAR value from AM media type
        /// </summary>
        /// <param name="mt">AM media type</param>
        /// <returns>float value of PAR, 0f is unknown</returns>
        public static float getPAR(AMMediaType mt)
        {
            // Non-video media types return 0, the value that getARRect and the layout code treat
            // as "unknown, do not correct".
            if (mt.majorType != MediaType.Video)
                return 0;
            BitmapInfoHeader bmi = null;
            // formatPtr must point to a block with the layout of the format type checked here; it
            // is read with Marshal.PtrToStructure and not checked for size or null.
            if (mt.formatType == FormatType.VideoInfo || mt.formatType == FormatType.MpegVideo)
                bmi = ((VideoInfoHeader)Marshal.PtrToStructure(mt.formatPtr, typeof(VideoInfoHeader))).BmiHeader;
            else if (mt.formatType == FormatType.VideoInfo2 || mt.formatType == FormatType.Mpeg2Video)
            {
                VideoInfoHeader2 vih2 = (VideoInfoHeader2)Marshal.PtrToStructure(mt.formatPtr, typeof(VideoInfoHeader2));
                // VideoInfoHeader2 carries the picture aspect directly, so nonzero X and Y such as
                // 16 and 9 return 1.778 without looking at the bitmap header.
                if (vih2.PictAspectRatioX != 0 && vih2.PictAspectRatioY != 0)
                    return (float)vih2.PictAspectRatioX / vih2.PictAspectRatioY;
                bmi = vih2.BmiHeader;
            }
            else if (mt.formatType == FormatType.DvInfo)
                return (float)(4.0/3.0);
            if (null != bmi)
            {
                // With both pixel densities known the result is
                // (Width/XPelsPerMeter)/(Height/YPelsPerMeter); for example 720x576 at equal
                // densities gives 1.25. Otherwise plain Width/Height is used, so 640x480 gives
                // 1.333, and zero Height falls through to 0.
                if (bmi.YPelsPerMeter != 0 && bmi.XPelsPerMeter != 0)
                {
                    if (bmi.Height != 0)
                        return bmi.Width * (float)bmi.YPelsPerMeter / bmi.Height / bmi.XPelsPerMeter;
                }
                else
                    if (bmi.Height != 0)
                    return (float)bmi.Width / bmi.Height;
            }

            return 0f;
        }

        /// <summary>
        /// Uses the same format dispatch as getPAR but returns the bitmap header itself; null for
        /// non-video types and for any other format, DvInfo included.
        /// </summary>
        public static BitmapInfoHeader getBIH(AMMediaType mt)
        {
            if (mt.majorType != MediaType.Video)
                return null;
            if (mt.formatType == FormatType.VideoInfo || mt.formatType == FormatType.MpegVideo)
                return ((VideoInfoHeader)Marshal.PtrToStructure(mt.formatPtr, typeof(VideoInfoHeader))).BmiHeader;
            if (mt.formatType == FormatType.VideoInfo2 || mt.formatType == FormatType.Mpeg2Video)
                return ((VideoInfoHeader2)Marshal.PtrToStructure(mt.formatPtr, typeof(VideoInfoHeader2))).BmiHeader;
            return null;
        }

        /// <summary>
        /// Input pins are answered from the upstream output pin they connect to. getDirection
        /// reports a null pin as Output, so null goes down the output path and returns false.
        /// </summary>
        public static bool getConnectionMediaType(IPin pin, out AMMediaType mt)
        {
            if (!PinDirection.Output.Equals(getDirection(pin)))
                return getInPinConnectionMediaType(pin, out mt);
            return getOutPinConnectionMediaType(pin, out mt);
        }

        /// <summary>
        /// Treats a null pin as Output, and ignores the HRESULT of QueryDirection.
        /// </summary>
        public static PinDirection getDirection(IPin pin)
        { 
            if (null == pin)
                return PinDirection.Output;
            PinDirection dir;
            pin.QueryDirection(out dir);
            return dir;
        }

        /// <summary>
        /// Returns the first media type the pin enumerates; the caller owns that AMMediaType and
        /// must free it, as getPAR does with DsUtils.FreeAMMediaType. Any exception gives false,
        /// and the enumerator is released in every case.
        /// </summary>
        private static bool getOutPinConnectionMediaType(IPin pin, out AMMediaType mt)
        {
            if (null != pin)
            {
                IEnumMediaTypes emt = null;
                AMMediaType[] amt = new AMMediaType[1];
                try 
                {
                    pin.EnumMediaTypes(out emt);
                    // Next returns 0 only when the one requested type was fetched; an empty
                    // enumeration returns S_FALSE and leads to false.
                    if (0 == emt.Next(amt.Length, amt, IntPtr.Zero))
                    {
                        mt = amt[0];
                        return true;
                    }
                } 
                catch { }
                finally
                {
                    if (null != emt)
                        Marshal.ReleaseComObject(emt);
                    emt = null;
                }
            }
            mt = null;
            return false;
        }

        /// <summary>
        /// An unconnected input pin yields a null peer from ConnectedTo and so returns false with
        /// mt set to null.
        /// </summary>
        private static bool getInPinConnectionMediaType(IPin pin, out AMMediaType mt)
        {
            if (null != pin)
            {
                IPin p;
                pin.ConnectedTo(out p);
                if (null != p)
                    return getOutPinConnectionMediaType(p, out mt);
            }
            mt = null;
            return false;
        }

        /// <summary>
        /// One renderer mixing several input streams: each stream's aspect ratio is collected, the
        /// grid is built over Owner's client area, and each stream's normalized output rectangle
        /// goes to the mixer. Nothing happens when the filter lacks IVMRMixerControl9.
        /// </summary>
        public static void configureVMROutput(ICaptureGraphBuilder2 graphBuilder, IBaseFilter vmr9, int NbOfStreams, Control Owner)
        {
            IVMRMixerControl9 imc9 = vmr9 as IVMRMixerControl9;
            if (null != imc9)
            {
                float[] PAR = new float[NbOfStreams];
                // MaxPar starts at 0, so streams of unknown ratio (0) never raise it and it stays
                // 0 when every ratio is unknown.
                float MaxPar = 0f;
                for (int i = 0; i < NbOfStreams; ++i)
                {
                    PAR[i] = DXHelper.getPAR(graphBuilder, vmr9, i);
                    if (MaxPar < PAR[i])
                        MaxPar = PAR[i];
                }
                List<NormalizedRect> rects;
                // Rectangles come back in row-major order, which matches stream index i, so
                // rects[i] belongs to stream i.
                DXHelper.getConfigureRects(out rects, Owner, PAR, MaxPar);
                for (int i = 0; i < NbOfStreams; ++i)
                {
                    NormalizedRect nr_outRect = rects[i];
                    imc9.SetOutputRect(i, ref nr_outRect);
                }
            }
        }

        /// <summary>
        /// One renderer per stream: each renderer's window is placed on its own grid cell in
        /// pixels, and inside that cell its single stream is letterboxed with no MaxPAR stretch.
        /// </summary>
        public static void configureVMROutput(ICaptureGraphBuilder2 graphBuilder, IBaseFilter[] vmrs, Control Owner)
        {
            int NbOfStreams = vmrs.Count();
            float[] PAR = new float[NbOfStreams];
            for (int i = 0; i < NbOfStreams; ++i)
            {
                // vmr's will always run with only one stream
                PAR[i] = DXHelper.getPAR(graphBuilder, vmrs[i], 0);
            }

            List<DsRect> vPorts;
            DXHelper.getVideoPortRects(out vPorts, Owner, PAR);

            List<NormalizedRect> rects;
            DXHelper.getConfigureRects(out rects, vPorts, PAR);
            for (int i = 0; i < NbOfStreams; ++i)
            {
                IVMRWindowlessControl9 iwc9 = vmrs[i] as IVMRWindowlessControl9;
                // The source rectangle is passed as null and the destination is the cell's pixel
                // rectangle; renderers without a windowless control skip this step.
                if (null != iwc9)
                    iwc9.SetVideoPosition(null, vPorts[i]);

                IVMRMixerControl9 imc9 = vmrs[i] as IVMRMixerControl9;
                if (null != imc9)
                {
                    NormalizedRect nr_outRect = rects[i];
                    // Each renderer here has one stream, so index 0 is always the stream being
                    // placed.
                    imc9.SetOutputRect(0, ref nr_outRect);
                }
            }
        }

        /// <summary>
        /// Returns 0 when the renderer has no input pin at that index or the pin is unconnected;
        /// the FindPin HRESULT is not checked, and a null pin is handled by
        /// getInPinConnectionMediaType.
        /// </summary>
        private static float getPAR(ICaptureGraphBuilder2 graphBuilder, IBaseFilter vmr, int stream)
        {
            float res = 0f;
            IPin pin;
            graphBuilder.FindPin(vmr, PinDirection.Input, null, null, false, stream, out pin);
            AMMediaType mt;
            DXHelper.getInPinConnectionMediaType(pin, out mt);
            if (null != mt)
            {
                res = DXHelper.getPAR(mt);
                // The media type is freed straight after the ratio is read, since
                // getInPinConnectionMediaType hands ownership to this caller.
                DsUtils.FreeAMMediaType(mt);
            }
            return res;
        }

        /// <summary>
        /// Builds row-major grid cells as fractions of the control, then fits each stream with a
        /// known ratio into its cell. For example, five streams on a control that prefers columns
        /// give 3 rows by 2 columns: rows 0 and 1 hold two half-width cells each and the last row
        /// holds one full-width cell.
        /// </summary>
        private static void getConfigureRects(out List<NormalizedRect> rects, Control Owner, float[] PAR, float MaxPar)
        {
            rects = new List<NormalizedRect>();
            int nbOfStreams = PAR.Count();
            int rows, cols;
            DXHelper.GetRowsCols(PreferRows(Owner), nbOfStreams, out rows, out cols);
            float rowSpace = 1f / rows;
            float colSpace = 1f / cols;
            NormalizedRect nr_outRect = new NormalizedRect(0f, 0f, colSpace, rowSpace);
            // Owner must be non-null here, although PreferRows accepts null.
            DsRect compSpace = new DsRect(Owner.ClientRectangle);
            int i = 0;
            for (int r = 0; r < rows; ++r)
            {
                nr_outRect.left = 0f;
                // On the last row cols becomes the number of streams left over, so fewer or more
                // cells share the full width; with ten streams in a 3x3 grid the last row gets 10
                // - 6 = 4 cells.
                if (r == rows - 1)
                {
                    // last row
                    cols = nbOfStreams - (r * cols);
                    colSpace = 1f / cols;
                }
                nr_outRect.right = nr_outRect.left + colSpace;
                for (int c = 0; c < cols; ++c)
                {
                    // A known ratio goes from normalized to pixels, gets letterboxed with
                    // getARRect, and comes back to normalized; unknown (0) keeps the cell
                    // unchanged.
                    if (0f != PAR[i])
                        rects.Add(DXHelper.getNormPort(compSpace, DXHelper.getARRect(DXHelper.getVideoPort(compSpace, nr_outRect), PAR[i], MaxPar)));
                    else
                        rects.Add(new NormalizedRect(nr_outRect.left, nr_outRect.top, nr_outRect.right, nr_outRect.bottom));
                    nr_outRect.left = nr_outRect.right;
                    nr_outRect.right = nr_outRect.right + colSpace;
                    // i indexes PAR across all rows, so the number of cells produced must equal
                    // the stream count, which the last-row adjustment ensures.
                    ++i;
                }
                nr_outRect.top = nr_outRect.bottom;
                nr_outRect.bottom = nr_outRect.bottom + rowSpace;
            }
        }

        /// <summary>
        /// Same grid walk as getConfigureRects, but returns each cell in Owner client pixels with
        /// no aspect correction; both must stay in step so vPorts[i] and PAR[i] refer to the same
        /// stream.
        /// </summary>
        private static void getVideoPortRects(out List<DsRect> rects, Control Owner, float[] PAR)
        {
            rects = new List<DsRect>();
            int nbOfStreams = PAR.Count();
            int rows, cols;
            DXHelper.GetRowsCols(PreferRows(Owner), nbOfStreams, out rows, out cols);
            float rowSpace = 1f / rows;
            float colSpace = 1f / cols;
            NormalizedRect nr_outRect = new NormalizedRect(0f, 0f, colSpace, rowSpace);
            DsRect compSpace = new DsRect(Owner.ClientRectangle);
            int i = 0;
            for (int r = 0; r < rows; ++r)
            {
                nr_outRect.left = 0f;
                if (r == rows - 1)
                {
                    // last row
                    cols = nbOfStreams - (r * cols);
                    colSpace = 1f / cols;
                }
                nr_outRect.right = nr_outRect.left + colSpace;
                for (int c = 0; c < cols; ++c)
                {
                    rects.Add(DXHelper.getVideoPort(compSpace, nr_outRect));
                    nr_outRect.left = nr_outRect.right;
                    nr_outRect.right = nr_outRect.right + colSpace;
                    ++i;
                }
                nr_outRect.top = nr_outRect.bottom;
                nr_outRect.bottom = nr_outRect.bottom + rowSpace;
            }
        }

        /// <summary>
        /// True when the control is more than 1.5 times wider than it is tall; a null owner gives
        /// false.
        /// </summary>
        private static bool PreferRows(Control owner)
        {
            return null != owner && 1.5 < ((float)owner.Width / (float)owner.Height);
        }

        /// <summary>
        /// With preferRows: 1-2 streams give 1x2, 3-4 give 2x2, 5-6 give 2x3, and 7 or more give
        /// 3x3 (rows x columns). Otherwise: 1 gives 1x1, 2 gives 2x1, 3-4 give 2x2, 5-6 give 3x2,
        /// and 7 or more give 3x3. A single stream in a 1x2 grid still fills the width, because the
        /// last-row rule resets cols to 1.
        /// </summary>
        private static void GetRowsCols(bool preferRows, int nbOfStreams, out int rows, out int cols)
        {
            if (preferRows)
            {
                rows = (3 > nbOfStreams) ? 1 :
                       (6 < nbOfStreams) ? 3 :
                       (2 < nbOfStreams) ? 2 :
                       1;
                cols = (4 < nbOfStreams) ? 3 : 2;
            }
            else
            {
                rows = (4 < nbOfStreams) ? 3 :
                       (1 < nbOfStreams) ? 2 :
                       1;
                cols = (3 > nbOfStreams) ? 1 :
                       (6 < nbOfStreams) ? 3 :
                       (2 < nbOfStreams) ? 2 :
                       1;
            }
        }

        /// <summary>
        /// Each stream is normalized against its own video port rather than the whole control, and
        /// MaxPAR is 0 so there is no stretch; an unknown ratio returns (0,0,1,1) for a non-empty
        /// port.
        /// </summary>
        private static void getConfigureRects(out List<NormalizedRect> rects, List<DsRect> vPorts, float[] PAR)
        {
            rects = new List<NormalizedRect>();
            int nbOfStreams = PAR.Count();
            for (int i = 0; i < nbOfStreams; ++i)
            {
                NormalizedRect nr_outRect = DXHelper.getNormPort(vPorts[i], DXHelper.getARRect(vPorts[i], PAR[i], 0f));
                rects.Add(nr_outRect);
            }
        }

        /// <summary>
        /// S_OK returns true silently. Negative codes are reported as errors and return false.
        /// Positive codes below 0x40000 return true silently, while larger positive codes such as
        /// VFW_S_STATE_INTERMEDIATE are reported but still return true.
        /// </summary>
        public static bool HandleHR(int hResult)
        {
            if (0 == hResult)
                return true;
            if (0 > hResult || 0x40000 <= hResult)
            {
                string details = DsError.GetErrorText(hResult);
                // The report reads like "HResult[0x80004005]: text", leaving out the colon part
                // when DsError has no text for the code.
                details = string.Format("HResult[0x{0}]{1}", hResult.ToString("X"), string.IsNullOrEmpty(details) ? "" : ": " + details);
                SmartFrame.App.Manager.ErrorManager.Instance.HandleError(details, SwitchLevel.Error);
            }
            return 0 <= hResult ? true : false;
        }

        /// <summary>
        /// Polls for up to about ten seconds of wall-clock time, taking one state step per pass.
        /// Returns true once a step reports S_OK, false on the E_NO_DEVICE value, on timeout, or at
        /// once when the graph is mid-transition and doWait is false. Failure codes other than
        /// E_NO_DEVICE keep it looping until the deadline.
        /// </summary>
        public static bool GotoState(IMediaControl mc, FilterState state, bool doWait = true)
        {
            FilterState current = FilterState.Stopped;
            bool pausedFound = false;
            DateTime endTime = DateTime.Now.AddSeconds(10d);
            do
            {
                // check current state
                int hr = (pausedFound && FilterState.Paused == current) ? (int)EC.S_OK : mc.GetState(10, out current);
                if ((int)EC.VFW_S_STATE_INTERMEDIATE == hr)
                {
                    if (!doWait)
                        return false;
                    // calculate maximum delay that we should wait for to get graph state changed
                    int delay = GetTimeoutFromEvents(mc as IMediaEvent, state, ref pausedFound);
                    HMIUtil.FriendlyWaitFor(() => { return false; }, delay);
                    continue;
                }
                // try to change it
                hr = GotoState(mc, current, state);
                if ((int)EC.S_OK == hr)
                    return true;
                else if (unchecked((int)0x80070001) == hr)
                    return false;
                else if (DXHelper.SUCCEEDED(hr))
                {
                    // calculate maximum delay that we should wait for to get graph state changed
                    int delay = GetTimeoutFromEvents(mc as IMediaEvent, state, ref pausedFound, 100);
                    HMIUtil.FriendlyWaitFor(() => { return false; }, delay);
                    continue;
                }
            } while (endTime >= DateTime.Now);
            return false;
        }

        /// <summary>
        /// Reads queued graph events without waiting until GetEvent returns E_ABORT, meaning the
        /// queue is empty, and builds the next wait from them. For example, an initial delay of 100
        /// plus two render-device events gives 300; the cap of 500 ms always applies.
        /// </summary>
        private static int GetTimeoutFromEvents(IMediaEvent ime, FilterState state, ref bool pausedFound, int intialDelay = 10)
        {
            int delay = intialDelay;
            int hr;
            do
            {
                EventCode evCode;
                IntPtr p1;
                IntPtr p2;
                hr = ime.GetEvent(out evCode, out p1, out p2, 0);
                if (DXHelper.SUCCEEDED(hr))
                {
                    if (EventCode.VMRRenderDeviceSet == evCode)
                        delay += 100;
                    else if (EventCode.Paused == evCode)              // if found sign to have been successfully paused
                    {
                        pausedFound = true;
                        // A Paused event resets the delay to the initial value, so extra time
                        // added by earlier events does not carry past a confirmed pause.
                        delay = intialDelay;    // this will mainly reset delays from previous paused states of the graph
                    }
                    // Event parameters must be freed for every event read, or the memory they
                    // refer to leaks.
                    ime.FreeEventParams(evCode, p1, p2);
                }
            } while ((int)EC.E_ABORT != hr);

            return Math.Min(delay, 500);
        }

        /// <summary>
        /// Moves one step along Stopped, Paused, Running, relying on the FilterState values 0, 1
        /// and 2 for the ordering. A jump between Stopped and Running first pauses and returns 2, a
        /// positive success code, so the caller waits and calls again from Paused. Otherwise the
        /// Pause, Run or Stop HRESULT is returned, such as S_FALSE for an asynchronous change.
        /// </summary>
        private static int GotoState(IMediaControl mc, FilterState from, FilterState to)
        {
            int hr = (int)EC.S_OK;
            if (from == to)
                return hr;
            if ((int)from < (int)to)
            {
                // start or pause
                if (FilterState.Stopped == from)
                {
                    hr = mc.Pause();
                    if (IsOK(hr) && to != FilterState.Paused)
                        hr = 2;
                }
                else if (FilterState.Paused == from)
                    hr = mc.Run();
            }
            else
            {
                // stop or pause
                if (FilterState.Running == from)
                {
                    hr = mc.Pause();
                    if (IsOK(hr) && to != FilterState.Paused)
                        hr = 2;
                }
                else if (FilterState.Paused == from)
                    hr = mc.Stop();
            }
            return hr;
        }

        public static int DumpGraphState(IGraphBuilder graph)
        {
            int hr = (int)EC.S_FALSE;

            if (null == graph)
                return hr;

            IEnumFilters ef = null;
            graph.EnumFilters(out ef);
            IBaseFilter[] f = new IBaseFilter[1];
            IntPtr fetched = new IntPtr();
            int count = 0;
            string dumped = string.Format("DumpGraph: {0}", graph.ToString());
            // Next returns 0 only while a filter was fetched, so the loop ends at S_FALSE once
            // every filter in the graph has been visited.
            while (0 == ef.Next(1, f, fetched))
            {
                FilterState state;
                // Each filter gets 10 ms to report its state; ghr keeps codes like
                // VFW_S_STATE_INTERMEDIATE so they appear in hex in the text.
                int ghr = f[0].GetState(10, out state);
                string name = getFilterName(f[0]);
                dumped += string.Format("\n    Filter: {0}, State:{1}, hr:0x{2:X}", name, state, ghr);
                ++count;
            }
            Marshal.ReleaseComObject(ef);
            dumped += "\n=> FilterCount:" + count.ToString();
            // The result is S_FALSE on this path as well as for a null graph.
            return hr;
        }

        /// <summary>
        /// Only reacts when the state differs from the caller's last value: it updates that ref
        /// value and dumps the graph. A control that is not also an IGraphBuilder gives null, which
        /// DumpGraphState returns from at once.
        /// </summary>
        public static void MonitorGraph(IMediaControl mc, ref FilterState state)
        {
            //Get our state
            FilterState currentState;
            mc.GetState(10, out currentState);
            //Check if its the same as our last state
            if (currentState != state)
            {
                state = currentState;
                DumpGraphState(mc as IGraphBuilder);
            }
        }

        private static string getFilterName(IBaseFilter filter)
        {
            FilterInfo info;
            filter.QueryFilterInfo(out info);
            return info.achName;
        }

        /// <summary>
        /// Loads the file into a source filter created by CLSID and, for each video output pin that
        /// supports IMediaSeeking, compares frame counts. Outputs come from the pin with the most
        /// frames, with frameDuration in media-time units; for example a duration of 10,000,000
        /// over 25 frames gives 400,000. It returns true once Load succeeds, even with no video
        /// pins, and any exception yields false.
        /// </summary>
        public static bool GetAVIInfo(string filename, out long frameCount, out long frameDuration)
        {
            bool res = false;
            ICaptureGraphBuilder2 graph = null;
            IBaseFilter file = null;
            frameCount = frameDuration = 0;
            try
            {
                file = DXHelper.CreateFilter(new Guid("CEA8DEFF-0AF7-4DB9-9A38-FB3C3AEFC0DE"));

                IFileSourceFilter ifsf = file as IFileSourceFilter;

                if (null != ifsf)
                {
                    int hr = ifsf.Load(filename, null);
                    if (0 == hr)
                    {
                        int pinNbr = 0;
                        graph = (new CaptureGraphBuilder2() as ICaptureGraphBuilder2);
                        IPin pin = null;
                        while (true)
                        {
                            // FindPin is asked for unconnected video output pins by increasing
                            // index, and the loop ends when no pin exists at pinNbr.
                            graph.FindPin(file, PinDirection.Output, null, MediaType.Video, true, pinNbr, out pin);
                            if (null == pin)
                                break;
                            ++pinNbr;

                            IMediaSeeking seeking = pin as IMediaSeeking;
                            if (seeking != null)
                            {
                                long duration;
                                seeking.GetDuration(out duration);
                                // The frame time format makes GetAvailable return frame numbers;
                                // the format is then set back to media time so later users of the
                                // pin see that format again.
                                seeking.SetTimeFormat(TimeFormat.Frame);
                                long current;
                                long stop;
                                seeking.GetAvailable(out current, out stop);
                                seeking.SetTimeFormat(TimeFormat.MediaTime);
                                // frameCount starts at 0, so the first pin with any frames is
                                // taken, and a later pin must have strictly more frames to replace
                                // it.
                                if ((stop - current) > frameCount)
                                {
                                    frameCount = stop - current;
                                    frameDuration = (long)Math.Round(((double)duration) / ((double)frameCount)); ;
                                }
                            }
                        }
                        res = true;
                    }//0 == hr
                }//null != ifsf
            }
            catch 
            {
            }
            // The filter and the builder are released on every path, whether or not Load or the
            // pin loop succeeded.
            if (null != file)
                Marshal.ReleaseComObject(file);
            if (null != graph)
                Marshal.ReleaseComObject(graph);
            return res;
        }

        /// <summary>
        /// Objects without ISpecifyPropertyPages fall back to the VfW compressor configuration
        /// dialog, or return false if they lack that too. Otherwise a modal OLE property frame is
        /// shown, captioned with the filter name or "Capture", and DsError.ThrowExceptionForHR
        /// turns a failing HRESULT into an exception.
        /// </summary>
        public static bool DisplayPropertyPage(IntPtr hWndOwner, object objectToShow)
        {
            ISpecifyPropertyPages iSPP = objectToShow as ISpecifyPropertyPages;
            if (null == iSPP)
            {
                IAMVfwCompressDialogs ivc = objectToShow as IAMVfwCompressDialogs;
                if (null != ivc)
                {
                    ivc.ShowDialog(VfwCompressDialogs.Config, IntPtr.Zero);
                    return true;
                }
                return false;
            }
            FilterInfo filterInfo;
            string Name;
            IBaseFilter iBF = objectToShow as IBaseFilter;
            // pGraph is set first so the release check after the frame reads a defined value when
            // the object is not a filter and QueryFilterInfo never runs.
            filterInfo.pGraph = null;
            if (null == iBF)
                Name = "Capture";
            else
            {
                DsError.ThrowExceptionForHR(iBF.QueryFilterInfo(out filterInfo));
                Name = filterInfo.achName;
            }

            DsCAUUID cauuid;
            DsError.ThrowExceptionForHR(iSPP.GetPages(out cauuid));
            Guid aGuid = new Guid("71f96467-78f3-11d0-a18c-00a0c9118956");
            // cObjects is 1 to match the single object passed by ref, and the page list comes from
            // GetPages as a CoTaskMem array that is freed after the frame closes.
            DsError.ThrowExceptionForHR(DXHelper.OleCreatePropertyFrame(hWndOwner, 0, 0,
               Name, 1, ref objectToShow, cauuid.cElems, cauuid.pElems, 0, 0, IntPtr.Zero));

            // Release the filter graph that QueryFilterInfo gave us (if any)
            if (null != filterInfo.pGraph)
                Marshal.ReleaseComObject(filterInfo.pGraph);

            // Release cauuid memory
            Marshal.FreeCoTaskMem(cauuid.pElems);
            // Reaching here means a property frame was shown and its resources were released.
            return true;
        }
        #endregion
    }
}
