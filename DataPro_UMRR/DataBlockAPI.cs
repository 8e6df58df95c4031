/*
 * Loads a native data-processing library at run time from a configured path and drives it through
 * delegates bound to the library's exports. LoadDll loads the library, using a renamed temporary
 * copy when a module of that name is already loaded. It then binds the exports and obtains an
 * object pointer that the export calls receive as their first argument. DoDataProcessing writes
 * descriptor and payload blocks into the library, triggers processing and checks output struct
 * sizes; CAN and other frame data go in and out through SendSFData and the GetSFData family. The
 * reader methods compute byte offsets into the library's output structs by reflection and
 * marshaling, cache them per key, and re-fetch mostly only when the library's cycle count changes.
 * dllLock serializes library calls, and Dispose releases the object, the library and the unmanaged
 * buffers.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using SmartFrame.App.Manager;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module.DataPro;
using SmartFrame.Basic;

namespace SmartFrame.Modules.DataPro.UMRR
{
    /// <summary>
    /// Instances are created internally; DLLPath must be set before loading, and Settings before
    /// processing, setup, CoreID or ProbeID, because those read it without a null check.
    /// </summary>
    public class DataBlockAPI : IDisposable
    {
        /// <summary>
        /// The number of ushort values needed for a DETECTION_INPUT structure
        /// </summary>
        private static int maxSizeData = ((Marshal.SizeOf(typeof(DETECTION_INPUT)) + 1) / 2);
        /// <summary>
        /// class for a datatype that is stored in structures of the dll
        /// </summary>
        private class FieldDataInfo
        {
            /// <summary>
            /// Byte offset of the value inside the library block selected by the data type, as
            /// passed to the GetData export.
            /// </summary>
            public int Offset;
            /// <summary>
            /// Size in bytes of one value of FieldType, or of one whole 8192-byte block for
            /// channel, spectrum and magnitude reads; it is also the key into
            /// allocatedUnmanagedMemory.
            /// </summary>
            public int Length;
            /// <summary>
            /// True when the named field is an array and FieldType is its element type;
            /// GetFieldData then adds Length times a positive index to Offset.
            /// </summary>
            public bool IsArrayElement;
            public Type FieldType;
            /// <summary>
            /// Library cycle count seen at the last successful fetch. A new info starts at 0, so
            /// while the library also reports 0 the initial Data is returned without a fetch.
            /// </summary>
            public int CycleCountOfLastUpdate;
            /// <summary>
            /// Last value copied out: a boxed struct for field reads, or the caller's own array for
            /// channel and spectrum reads.
            /// </summary>
            public Object Data;
        }

        // imports from kernel32

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPStr)] string dllToLoad);

        /// <summary>
        /// Declared with SetLastError so that GetProcAddressFromDLL can report
        /// Marshal.GetLastWin32Error when an export is missing.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

        /// <summary>
        /// DisposeDll calls this repeatedly until it fails, so every reference held on the module
        /// handle is released.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern bool FreeLibrary(IntPtr hModule);

        /// <summary>
        /// Returns the handle of a module already loaded in this process under the given name, or
        /// zero; LoadDll uses it to detect a name clash.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern IntPtr GetModuleHandle([MarshalAs(UnmanagedType.LPStr)] string dllToLoad);

        /// <summary>
        /// LoadDll points this at the library's folder so that dependent libraries placed next to
        /// it can be found.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern bool SetDllDirectory(string dllDir);

        // functions in the dll

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr pFnDllGetObject();

        /// <summary>
        /// Releases the object returned by DllGetObject; DisposeDll calls it before the library
        /// itself is freed.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void pFnDllDeleteObject(IntPtr pInterface);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void pFnInitTracking(IntPtr pInterface);

        /// <summary>
        /// Returns the library's processing cycle counter; the readers compare it with
        /// CycleCountOfLastUpdate to skip fetches.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int pFnGetCurrentCycleCount(IntPtr pInterface);

        /// <summary>
        /// operationMode receives settings.ProcessTriggerMode cast to int.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int pFnProcessData(IntPtr pInterface, int operationMode);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int pFnSetRawData(IntPtr pInterface, IntPtr rawData, int structSize);

        /// <summary>
        /// The processing-result getters are called with a null buffer and only the struct size; a
        /// result of -2 is treated as a size mismatch between these managed structs and the
        /// library's.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int pFnGetProcessedData(IntPtr pInterface, IntPtr pTimeFreqDomainData, int structSize);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int pFnGetProcessedDataPLL(IntPtr pInterface, IntPtr pPLLDataCycle, int structSize);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int pFnGetProcessedDataTracking(IntPtr pInterface, IntPtr pTrackingDataCycle, int structSize);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int pFnGetProcessedDataPlotLines(IntPtr pInterface, IntPtr pDebugPlotlineDataCycle, int structSize);

        /// <summary>
        /// Writes structSize bytes from pData into the library block of dataType, starting at the
        /// given byte offset; DoDataProcessing uses it for the descriptor at offset 0.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int pFnSetData(IntPtr pInterface,IntPtr pData, UMRROutputDataTypes dataType, int offset, int structSize);
        /// <summary>
        /// Same SetData export, bound with a ushort[] so the payload array is passed as a pointer
        /// to its first element.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int pFnSetDataUSArray(IntPtr pInterface, ushort[] pData, UMRROutputDataTypes dataType, int offset, int structSize);
        /// <summary>
        /// Copies structSize bytes from the block of dataType at offset into pData; its return
        /// value is used as the cycle count and is negative on failure.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int pFnGetData(IntPtr pInterface, IntPtr pData, UMRROutputDataTypes dataType, int offset, int structSize);
        /// <summary>
        /// Bindings of the same GetData export for short and ushort arrays, used by the channel,
        /// spectrum and magnitude readers.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int pFnGetDataArray(IntPtr pInterface, short[] pData, UMRROutputDataTypes dataType, int offset, int structSize);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int pFnGetDataUSArray(IntPtr pInterface, ushort[] pData, UMRROutputDataTypes dataType, int offset, int structSize);

        /// <summary>
        /// Indexed reads from the 2D-FFT output: indices selects the element, valuesCount gives the
        /// number of values and bytesCount the byte size of the target array.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int pFnGetDataExShort(IntPtr pInterface, short[] pData, UMRROutputDataTypes dataType, int structureID, int[] indices, int indicesCount, int valuesCount, int bytesCount);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int pFnGetDataExFloat(IntPtr pInterface, float[] pData, UMRROutputDataTypes dataType, int structureID, int[] indices, int indicesCount, int valuesCount, int bytesCount);

        /// <summary>
        /// Both CAN calls pass umrrCANData by reference, so the library reads from or fills that
        /// one shared struct.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int pFnSetCANData(IntPtr pInterface, ref UMRR_CAN_DATA canData);
        
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int pFnGetCANData(IntPtr pInterface, ref UMRR_CAN_DATA canData);

        /// <summary>
        /// type and subtype classify the frame and pPayload points to its data bytes; SendSFData
        /// passes 1 for CAN FD and 2 for other items.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int pFnSetSFData(IntPtr pInterface, ref UMRR_CAN_DATA canData, int type, int subtype, IntPtr pPayload);

        /// <summary>
        /// payloadSize tells the library the capacity of pPayload; GetSFData treats a -2 return as
        /// too small and retries once after growing the buffer to u16_len.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int pFnGetSFData(IntPtr pInterface, ref UMRR_CAN_DATA canData, ref int type, ref int subtype, IntPtr pPayload, int payloadSize);
        /// <summary>
        /// Receives the marshaled SETUP_PROCESSING struct and its size; a zero return means
        /// success.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int pFnSetupProcessing(IntPtr pInterface, IntPtr pSetupProcessingData, int structSize);

        /// <summary>
        /// Bound in LoadDll; an optional export that is missing leaves its delegate null.
        /// </summary>
        private pFnDllGetObject dllGetObject;
        private pFnDllDeleteObject dllDeleteObject;
        private pFnInitTracking dllInitTracking;
        private pFnProcessData dllProcessData;
        private pFnSetRawData dllSetRawData;
        private pFnGetProcessedData dllGetProcessedData;
        private pFnGetProcessedDataPLL dllGetProcessedDataPLL;
        private pFnGetProcessedDataTracking dllGetProcessedDataTracking;
        private pFnGetProcessedDataPlotLines dllGetProcessedDataPlotLines;
        private pFnSetCANData dllSetCANData;
        private pFnGetCANData dllGetCANData;
        /// <summary>
        /// The _debug variants share the signatures of the plain getters and are used only by
        /// GetSFData_debug.
        /// </summary>
        private pFnGetCANData dllGetCANData_debug;
        private pFnSetSFData dllSetSFData;
        private pFnGetSFData dllGetSFData;
        private pFnGetSFData dllGetSFData_debug;
        private pFnSetupProcessing dllSetupProcessing;
        private pFnSetData dllSetData;
        private pFnSetDataUSArray dllSetDataUSArray;
        private pFnGetData dllGetData;
        private pFnGetDataArray dllGetDataArray;
        private pFnGetDataUSArray dllGetDataUSArray;
        private pFnGetCurrentCycleCount dllGetCurrentCycleCount;
        /// <summary>
        /// GetDataEx is bound twice, once for short[] targets and once for float[] targets.
        /// </summary>
        private pFnGetDataExShort dllGetDataExShort;
        private pFnGetDataExFloat dllGetDataExFloat;

        /// <summary>
        /// Path actually loaded, which may be a temporary copy; DisposeDll deletes it after
        /// unloading when it contains the temp marker.
        /// </summary>
        private string dllFile;
        /// <summary>
        /// Marker in the file name of a renamed library copy; LoadDll cuts the name back at it, and
        /// DisposeDll deletes only files that contain it.
        /// </summary>
        private const string tempNameExtension = "_temp_";
        /// <summary>
        /// Timestamp of the last sensor block fed in; reset to 0 per file and by
        /// ResetLastTimeStamp.
        /// </summary>
        private long lastTimeStamp;
        private const string wrongSizeError = "\nSizes of structs are not equal!";

        /// <summary>
        /// Scratch struct reused for every CAN and frame transfer; its users fill or read it while
        /// holding dllLock.
        /// </summary>
        private UMRR_CAN_DATA umrrCANData = new UMRR_CAN_DATA();

        /// <summary>
        /// Managed setup struct, refilled from settings before each SetupProcessing call and copied
        /// into pSetupProcessingStruct.
        /// </summary>
        SETUP_PROCESSING setupProcessing = new SETUP_PROCESSING();
        /// <summary>
        /// Capacity in bytes of pSFPayload; 0 while no buffer exists.
        /// </summary>
        private int SFPayloadSize = 0;
        IntPtr pSFPayload = IntPtr.Zero;

        /// <summary>
        /// Unmanaged buffer for one _DATABLOCK_DESCRIPTOR, allocated in the constructor and reused
        /// for every input block.
        /// </summary>
        IntPtr pBD = IntPtr.Zero;
        IntPtr pRawDataCycle = IntPtr.Zero;
        /// <summary>
        /// Module handle from LoadLibrary; zero while no library is loaded.
        /// </summary>
        IntPtr pDll = IntPtr.Zero;
        string dllPath = "";
        /// <summary>
        /// Serializes library calls and the load and unload sequence; Monitor locks are reentrant,
        /// so methods holding it may still call LoadDll or SendCANData.
        /// </summary>
        object dllLock = new object();
        /// <summary>
        /// Object pointer from DllGetObject; zero means nothing is loaded, which makes most entry
        /// points call LoadDll first.
        /// </summary>
        IntPtr pInterface = IntPtr.Zero;
        IntPtr pSetupProcessingStruct = IntPtr.Zero;

        /// <summary>
        /// Struct sizes from Marshal.SizeOf, computed once in the constructor and passed to the
        /// library so that it can compare layouts.
        /// </summary>
        int inputSize;
        int inputSizeBD;
        int outputSize;
        int outputSizePLL;
        int outputSizeTracking;
        int outputSizeDebugPlotline;
        int setupProcessingSize = 0;

        /// <summary>
        /// synchronizes the access to the datablock
        /// </summary>
        internal Mutex dataBlockMutex;

        ushort[] strippedDataToSend = new ushort[maxSizeData];

        /// <summary>
        /// Supplies network ID, reset bits, heatmap type and trigger mode to SetupProcessing and
        /// the processing calls.
        /// </summary>
        SmartFrame.App.Settings.Module.DataPro.UMRRSettings settings;
        /// <summary>
        /// Set at the start of every load attempt and after a processing exception; it is cleared
        /// only when LoadDll completes.
        /// </summary>
        bool dllLoadFailed = false;

        /// <summary>
        /// -1 until the first log batch of a file sets it; logged times are measured from it.
        /// </summary>
        long hostTimeStampFirstMessage = -1;

        // Error output only once
        bool inputErrorOccured = false;
        /// <summary>
        /// These flags persist until NewReplayFileInit, so a size mismatch stops the affected calls
        /// for the rest of a file.
        /// </summary>
        bool outputTrackingErrorOccured = false;
        bool outputDebugDataErrorOccured = false;

        /// <summary>
        /// stores the refercens to the allocated (unmanaged) memory for copying the requested data later
        /// </summary>
        Dictionary<int, IntPtr> allocatedUnmanagedMemory = new Dictionary<int, IntPtr>();
        /// <summary>
        /// stores the infos which type of datablock and which fields were requested once and the needed infos for fast access
        /// </summary>
        Dictionary<UMRROutputDataTypes, Dictionary<string, FieldDataInfo>> fieldDataInfoList = new Dictionary<UMRROutputDataTypes, Dictionary<string, FieldDataInfo>>();
        /// <summary>
        /// Set first in Dispose; afterwards LoadDll returns false and NewReplayFileInit does
        /// nothing.
        /// </summary>
        bool Disposed = false;
        private string _module;

        /// <summary>
        /// May be relative; LoadDll resolves its folder with FileUtil.GetAbsolutePath, and an empty
        /// path makes loading fail.
        /// </summary>
        internal string DLLPath
        {
            get { return dllPath; }
            set { dllPath = value; }
        }

        public int CoreID
        {
            get { return settings.CoreID; }
        }

        public int ProbeID
        {
            get { return (int)settings.Probe; }
        }

        /// <summary>
        /// Raw timestamp of the last input block in the descriptor's own units, or the value passed
        /// to DoDataProcessingCANDataOnly.
        /// </summary>
        public long CurrentHostTimeStamp { get; set; }

        /// <summary>
        /// 100-nanosecond ticks of the last sensor block, timestamp_value / timestamp_frequency *
        /// 10,000,000; for example, value 2,500,000 at frequency 1,000,000 gives 25,000,000.
        /// </summary>
        public long CurrentHostTimeTicks { get; set; }

        internal SmartFrame.App.Settings.Module.DataPro.UMRRSettings Settings
        {
            get { return settings; }
            set { settings = value; }
        }

        internal bool DLLLoadFailed
        {
            get { return dllLoadFailed; }
            set { dllLoadFailed = value; }
        }

        /// <summary>
        /// Set by SetupProcessing when the heatmap-type-changed trigger arrives and the new type is
        /// not frozen.
        /// </summary>
        public bool DoClearHeatMapDrawing { get; set; }

        /// <summary>
        /// Computes the runtime type name on first use and caches it.
        /// </summary>
        private string module
        {
            get
            {
                if (_module == null)
                {
                    _module = GetType().Name;
                }
                return _module;
            }
        }

        /// <summary>
        /// Allocates the descriptor and setup buffers once for the object's lifetime and opens or
        /// creates a mutex named in the session-local namespace, so instances in other processes of
        /// the same session share it; the library is not loaded here.
        /// </summary>
        internal DataBlockAPI()
        {
            inputSize = Marshal.SizeOf(typeof(DETECTION_INPUT));
            inputSizeBD = Marshal.SizeOf(typeof(_DATABLOCK_DESCRIPTOR));
            pBD = Marshal.AllocHGlobal(inputSizeBD);
            outputSize = Marshal.SizeOf(typeof(DETECTION_OUTPUT));            
            outputSizePLL = Marshal.SizeOf(typeof(PLL_OUTPUT));
            outputSizeTracking = Marshal.SizeOf(typeof(TRACKING_OUTPUT));
            outputSizeDebugPlotline = Marshal.SizeOf(typeof(DEBUG_PLOTLINES_DATA2));

            setupProcessingSize = Marshal.SizeOf<SETUP_PROCESSING>(setupProcessing);
            pSetupProcessingStruct = Marshal.AllocHGlobal(setupProcessingSize);

            dataBlockMutex = new Mutex(false, "Local\\DataBlockAPIMutex");
        }

        /// <summary>
        /// Sets Disposed first so that a later LoadDll refuses to reload, then releases the mutex,
        /// the library object and library, and the unmanaged buffers; each handle is zeroed, so a
        /// second call skips them.
        /// </summary>
        public void Dispose()
        {
            Disposed = true;

            if (dataBlockMutex != null)
            {
                dataBlockMutex.Dispose();
                dataBlockMutex = null;
            }
            // DisposeDll takes dllLock, so Dispose waits for a running library call to finish
            // before unloading.
            DisposeDll();
            if (pBD != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(pBD);
                pBD = IntPtr.Zero;
            }

            if (pSetupProcessingStruct != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(pSetupProcessingStruct);
                pSetupProcessingStruct = IntPtr.Zero;
            }
            if (pSFPayload != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(pSFPayload);
                pSFPayload = IntPtr.Zero;
            }
            SFPayloadSize = 0;
        }

        /// <summary>
        /// Deletes the library object before unloading because DllDeleteObject lives in that
        /// library; this is also called at the start of each LoadDll and after unexpected load
        /// exceptions.
        /// </summary>
        public void DisposeDll()
        {
            lock (dllLock)
            {
                if (dllDeleteObject != null && IntPtr.Zero != pInterface)
                {
                    dllDeleteObject(pInterface);
                }
                pInterface = IntPtr.Zero;
                if (pDll != IntPtr.Zero)
                {
                    // FreeLibrary is repeated until it fails, which drops every reference to the
                    // handle, not just one.
                    bool bDone = true;
                    while (bDone)
                    {
                        // On Multiple Loads of the same module, handle doesn't change until Dll physically unloaded!
                        bDone = FreeLibrary(pDll);
                    }
                    pDll = IntPtr.Zero;

                    // try do delete
                    if (this.dllFile != null && this.dllFile.Contains(tempNameExtension))
                    {
                        try
                        {
                            // Deletion of the temporary copy is tried only after unloading, since
                            // Windows keeps a loaded image file locked; any failure is ignored and
                            // the file stays.
                            System.IO.File.Delete(this.dllFile);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps an existing buffer when it is large enough; otherwise frees it and allocates the
        /// size rounded up to a multiple of 8, with a 64-byte minimum: 10 becomes 64 and 70 becomes
        /// 72. Returns false, with SFPayloadSize 0, if the allocation throws.
        /// </summary>
        private bool ensureSFDataPayload(int size)
        {
            if (IntPtr.Zero != pSFPayload)
            {
                if (SFPayloadSize >= size) return true;
                Marshal.FreeHGlobal(pSFPayload);
                SFPayloadSize = 0;
                pSFPayload = IntPtr.Zero;
            }
            try
            {
                SFPayloadSize = ((size + 7) / 8) * 8;
                if (SFPayloadSize < 64) SFPayloadSize = 64;
                pSFPayload = Marshal.AllocHGlobal(SFPayloadSize);
                return true;
            }
            catch
            {
                SFPayloadSize = 0;
            }
            return false;
        }
        /// <summary>
        /// Unloads any earlier library, loads the file, binds the exports, creates the library
        /// object and resets per-file state. Returns false when disposed, when the path is empty or
        /// when any step fails. ErrorException failures are reported by message only, while other
        /// exceptions also unload the library.
        /// </summary>
        internal bool LoadDll()
        {
            try
            {
                lock (dllLock)
                {
                    // The pessimistic default stays on every early return and is cleared at the
                    // end only after a full load.
                    dllLoadFailed = true;
                    if (Disposed)
                    {
                        return false;
                    }
                    DisposeDll();

                    // Load the dll
                    if (DLLPath.Length == 0)
                        return false;
                    // Rebuilds an absolute file path from the resolved folder and the file name.
                    string sDir = FileUtil.GetAbsolutePath(Path.GetDirectoryName(dllPath), true);
                    dllFile = sDir + "\\" + Path.GetFileName(dllPath);

                    IntPtr pLoadedDLLWithProbableSameName = GetModuleHandle(dllFile);
                    if (pLoadedDLLWithProbableSameName != IntPtr.Zero && pLoadedDLLWithProbableSameName == pDll)
                    {
                        // same dll, no need for new loading, might be the unload from last session was not processed yet.
                        dllLoadFailed = false;
                        return true;
                    }

                    if (!File.Exists(dllFile))
                    {
                        throw new SmartFrame.App.Manager.ErrorException("Could not load " + dllFile + ". File doesn't exists!");
                    }

                    // Workaround: load a copy with a different name if a dll with this name is already loaded
                    if (pLoadedDLLWithProbableSameName != IntPtr.Zero && pLoadedDLLWithProbableSameName != pDll
                        && dllFile.EndsWith(".dll"))
                    {
                        // Example: if the clashing module's handle prints as 140000, C:\x\proc.dll
                        // becomes C:\x\proc_temp_140000.dll, and C:\x\proc_temp_99.dll is first
                        // cut back to C:\x\proc before the new suffix is added.
                        string sTargetFile;
                        // It was loaded previously, Windows does not load two DLLs with same name
                        // copy the file:

                        if (dllFile.Contains(tempNameExtension))
                        {
                            // it's already a temp, take the original name
                            sTargetFile = dllFile.Substring(0, dllFile.IndexOf(tempNameExtension));
                        }
                        else
                        {
                            sTargetFile = dllFile.Replace(".dll", "");
                        }

                        sTargetFile = sTargetFile + tempNameExtension + pLoadedDLLWithProbableSameName.ToString();
                        
                        // add .dll at the end
                        sTargetFile = sTargetFile + ".dll";

                        try
                        {
                            // Overwrites a copy left from an earlier load; copy errors are
                            // ignored, and LoadLibrary on the target name then decides the
                            // outcome.
                            System.IO.File.Copy(dllFile, sTargetFile, true);
                        }
                        catch
                        {
                        }
                        dllFile = sTargetFile;
                    }

                    pInterface = IntPtr.Zero;
                    if (pDll != IntPtr.Zero)
                    {
                        FreeLibrary(pDll);
                    }
                    // Lets the loader find the library's own dependencies in its folder.
                    SetDllDirectory(sDir);
                    pDll = LoadLibrary(dllFile);
                    if (pDll == IntPtr.Zero)
                    {
                        // Read right away, before any other call can replace the last Win32 error.
                        int errorCode = Marshal.GetLastWin32Error();
                        throw new SmartFrame.App.Manager.ErrorException("Could not load " + dllPath + ".\nWin32 Errorcode: " + errorCode);
                    }

                    IntPtr pFn = IntPtr.Zero;
                    // Exports passed without false are required, but a missing one only logs an
                    // error and leaves the delegate null. If DllGetObject is missing, invoking it
                    // below throws, and the generic catch unloads the library.
                    dllGetObject = GetProcAddressFromDLL(pDll, "DllGetObject", ref pFn) ? (pFnDllGetObject)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnDllGetObject)) : null;
                    dllDeleteObject = GetProcAddressFromDLL(pDll, "DllDeleteObject", ref pFn, false) ? (pFnDllDeleteObject)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnDllDeleteObject)) : null;
                    dllInitTracking = GetProcAddressFromDLL(pDll, "InitTracking", ref pFn, false) ? (pFnInitTracking)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnInitTracking)) : null;
                    dllSetRawData = GetProcAddressFromDLL(pDll, "SetRawData", ref pFn) ? (pFnSetRawData)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnSetRawData)) : null;
                    dllProcessData = GetProcAddressFromDLL(pDll, "ProcessData", ref pFn) ? (pFnProcessData)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnProcessData)) : null;
                    dllGetProcessedData = GetProcAddressFromDLL(pDll, "GetProcessedData", ref pFn) ? (pFnGetProcessedData)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnGetProcessedData)) : null;
                    // GetData, SetData and GetDataEx are each resolved into several delegates with
                    // different buffer types, all pointing at the same export.
                    dllGetDataArray = GetProcAddressFromDLL(pDll, "GetData", ref pFn, false) ? (pFnGetDataArray)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnGetDataArray)) : null;
                    dllGetDataUSArray = GetProcAddressFromDLL(pDll, "GetData", ref pFn, false) ? (pFnGetDataUSArray)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnGetDataUSArray)) : null;
                    dllGetProcessedDataPLL = GetProcAddressFromDLL(pDll, "GetProcessedDataPLL", ref pFn) ? (pFnGetProcessedDataPLL)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnGetProcessedDataPLL)) : null;
                    dllGetProcessedDataTracking = GetProcAddressFromDLL(pDll, "GetProcessedDataTracking", ref pFn, false) ? (pFnGetProcessedDataTracking)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnGetProcessedDataTracking)) : null;
                    dllGetProcessedDataPlotLines = GetProcAddressFromDLL(pDll, "GetProcessedDataPlotLines", ref pFn, false) ? (pFnGetProcessedDataPlotLines)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnGetProcessedDataPlotLines)) : null;

                    dllSetCANData = GetProcAddressFromDLL(pDll, "SetCANData", ref pFn) ? (pFnSetCANData)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnSetCANData)) : null;
                    dllGetCANData = GetProcAddressFromDLL(pDll, "GetCANData", ref pFn) ? (pFnGetCANData)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnGetCANData)) : null;
                    dllGetCANData_debug = GetProcAddressFromDLL(pDll, "GetCANData_debug", ref pFn) ? (pFnGetCANData)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnGetCANData)) : null;

                    dllGetData = GetProcAddressFromDLL(pDll, "GetData", ref pFn, false) ? (pFnGetData)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnGetData)) : null;
                    dllGetCurrentCycleCount = GetProcAddressFromDLL(pDll, "GetCurrentCycleCount", ref pFn, false) ? (pFnGetCurrentCycleCount)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnGetCurrentCycleCount)) : null;
                    dllSetData = GetProcAddressFromDLL(pDll, "SetData", ref pFn, false) ? (pFnSetData)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnSetData)) : null;
                    dllSetDataUSArray = GetProcAddressFromDLL(pDll, "SetData", ref pFn, false) ? (pFnSetDataUSArray)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnSetDataUSArray)) : null;

                    dllSetupProcessing = GetProcAddressFromDLL(pDll, "SetupProcessing", ref pFn, false) ? (pFnSetupProcessing)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnSetupProcessing)) : null;

                    dllGetDataExShort = GetProcAddressFromDLL(pDll, "GetDataEx", ref pFn, false) ? (pFnGetDataExShort)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnGetDataExShort)) : null;
                    dllGetDataExFloat = GetProcAddressFromDLL(pDll, "GetDataEx", ref pFn, false) ? (pFnGetDataExFloat)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnGetDataExFloat)) : null;

                    dllSetSFData = GetProcAddressFromDLL(pDll, "SetSFData", ref pFn, false) ? (pFnSetSFData)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnSetSFData)) : null;
                    dllGetSFData = GetProcAddressFromDLL(pDll, "GetSFData", ref pFn, false) ? (pFnGetSFData)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnGetSFData)) : null;
                    dllGetSFData_debug = GetProcAddressFromDLL(pDll, "GetSFData_debug", ref pFn, false) ? (pFnGetSFData)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnGetSFData)) : null;

                    // Creates the library's working object, which later export calls receive as
                    // their first argument.
                    pInterface = dllGetObject();
                    if (pInterface == IntPtr.Zero)
                    {
                        throw new SmartFrame.App.Manager.ErrorException("Could not get Address to DataBlock Object");
                    }
                }//END LOCK
            }
            catch (SmartFrame.App.Manager.ErrorException e)
            {
                ErrorManager.Error(e.Message);
                return false;
            }
            catch (Exception ex)
            {
                DisposeDll();
                ErrorManager.Exception(ex);
                return false;
            }
            // Runs outside the lock with setup disabled, so it only resets the error flags and the
            // timestamps.
            NewReplayFileInit(false);
            dllLoadFailed = false;
            return true;
        }

        /// <summary>
        /// Resets the report-once flags and timestamps so that errors and log timing start fresh
        /// for each file.
        /// </summary>
        public void NewReplayFileInit(bool setupProcessing)
        {
            if (Disposed)
                return;
            inputErrorOccured = false;
            outputTrackingErrorOccured = false;
            outputDebugDataErrorOccured = false;
            lastTimeStamp = 0;
            // only new file
            if (setupProcessing)
            {
                // InitTracking runs before SetupProcessing with the new-file trigger; each of them
                // loads the library if it is missing.
                InitTracking();
                SetupProcessing(SETUP_PROCESSING_TRIGGER.SETUP_PROCESSING_TRIGGER_NEW_FILE_EVENT);
            }
            // The next log batch then sets a new time base.
            hostTimeStampFirstMessage = -1;
        }

        /// <summary>
        /// Copies network ID, trigger, reset bits and heatmap type into the setup struct, marshals
        /// it into the preallocated buffer and passes it to the library. Returns true only when the
        /// export exists and returns 0; exceptions, such as unset Settings, give false.
        /// </summary>
        public bool SetupProcessing(SETUP_PROCESSING_TRIGGER trigger)
        {
            try
            {
                if (pInterface == IntPtr.Zero && !LoadDll())
                {
                    return false;
                }
                if (dllSetupProcessing == null)
                {
                    return false;
                }
                setupProcessing.i16_network_id = settings.NetworkID;
                setupProcessing.i16_calling_trigger = trigger;
                setupProcessing.ui32_reset_bits = settings.ResetCommand;
                setupProcessing.i16_heatmap_type = (short)settings.HeatmapType;
                if (                        
                    trigger == SETUP_PROCESSING_TRIGGER.SETUP_PROCESSING_TRIGGER_HEATMAPTYPE_CHANGED)
                { 
                    if  (settings.HeatmapType != E_HEATMAP_TYPE.HEATMAP_FROZEN)
                        DoClearHeatMapDrawing = true;
                }
                // With fDeleteOld true, references left by the previous copy in the buffer are
                // freed before it is overwritten.
                Marshal.StructureToPtr(setupProcessing, pSetupProcessingStruct, true);
                lock (dllLock)
                {
                    if (dllSetupProcessing(pInterface, pSetupProcessingStruct, setupProcessingSize) != 0)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Returns true only if the optional InitTracking export exists and was called; exceptions
        /// give false.
        /// </summary>
        internal bool InitTracking()
        {
            try
            {
                lock (dllLock)
                {
                    if (pInterface == IntPtr.Zero && !LoadDll())
                    {
                        return false;
                    }

                    if (dllInitTracking != null)
                    {
                        dllInitTracking(pInterface);
                        return true;
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        private bool GetProcAddressFromDLL(IntPtr pDll, string procName, ref IntPtr pFn)
        {
            return GetProcAddressFromDLL(pDll, procName, ref pFn, true);
        }

        /// <summary>
        /// Looks up one export and sets pFn to zero on failure; with raiseError it logs the export
        /// name and the Win32 error code.
        /// </summary>
        private bool GetProcAddressFromDLL(IntPtr pDll, string procName, ref IntPtr pFn, bool raiseError)
        {
            pFn = GetProcAddress(pDll, procName);
            if (pFn == IntPtr.Zero)
            {
                if (raiseError)
                {
                    int errorCode = Marshal.GetLastWin32Error();
                    ErrorManager.Error("Could not get ProcAddress for '" + procName + "'.\nWin32 Errorcode:" + errorCode);
                }
                return false;
            }
            return true;
        }
        /// <summary>
        /// Do all the interface stuff and call the DataProcessing DLL
        /// </summary>
        internal int DoDataProcessing(List<DETECTION_INPUT> detection_input_list, ref DETECTION_OUTPUT detection_output, ref PLL_OUTPUT pll_output, ref TRACKING_OUTPUT tracking_output, ref DEBUG_PLOTLINES_DATA2 debug_plotlines)
        {
            // The whole pass holds dllLock and then the named mutex; the finally block releases
            // the mutex on every return path inside try, including the early -1 returns.
            lock (dllLock)
            {
                if (pInterface == IntPtr.Zero && !LoadDll())
                {
                    return -1;
                }
                try
                {
                    dataBlockMutex?.WaitOne();

                    long timeFreq = 0;//need for writing Debug LogMessages
                    int dllReturn = 0;
                    // Blocks are fed in list order and the loop stops after the first nonzero
                    // return; an empty list goes straight to processing.
                    foreach (DETECTION_INPUT detection_input in detection_input_list)
                    {
                        if (dllReturn != 0)
                            break;
                        // Every block updates the raw timestamp and frequency, but only sensor
                        // blocks update lastTimeStamp and the tick value.
                        CurrentHostTimeStamp = detection_input.s_datablock_descriptor.timestamp_value;
                        timeFreq = detection_input.s_datablock_descriptor.timestamp_frequency;
                        if (BlockDescriptor.IsSensorBlock(detection_input.s_datablock_descriptor))
                        {
                            lastTimeStamp = detection_input.s_datablock_descriptor.timestamp_value;
                            CurrentHostTimeTicks = (long)((double)CurrentHostTimeStamp / timeFreq * 10000000);
                        }

                        // Once an input or size error has been seen in this file, every later call
                        // with input returns -1 until NewReplayFileInit clears the flag.
                        if (inputErrorOccured)
                        {
                            return -1;
                        }
                        // The descriptor is marshaled into pBD and written at offset 0; the ushort
                        // payload follows at offset inputSizeBD, with blocksize as its byte count.
                        Marshal.StructureToPtr(detection_input.s_datablock_descriptor, pBD, true);
                        if (!BlockDescriptor.IsSensorBlock(detection_input.s_datablock_descriptor))
                        {
                            // Non-sensor blocks go entirely to the laboratory data area.
                            dllReturn = dllSetData(pInterface, pBD, UMRROutputDataTypes.LaboratoryData, 0, inputSizeBD);
                            if (dllReturn == 0)
                            {
                                dllReturn = dllSetDataUSArray(pInterface, detection_input.u16_datablock, UMRROutputDataTypes.LaboratoryData, inputSizeBD, (int)detection_input.s_datablock_descriptor.blocksize);
                            }
                        }
                        else
                        {
                            dllReturn = dllSetData(pInterface, pBD, UMRROutputDataTypes.DetectionInputData, 0, inputSizeBD);
                            if (dllReturn == 0)
                            {
                                // For module port descriptors the payload goes to the software
                                // port area, while the descriptor itself still goes to the
                                // detection input area.
                                dllReturn = dllSetDataUSArray(pInterface, detection_input.u16_datablock, BlockDescriptor.IsModulePortDescriptor(detection_input.s_datablock_descriptor) ? UMRROutputDataTypes.SwPortData : UMRROutputDataTypes.DetectionInputData, inputSizeBD, (int)detection_input.s_datablock_descriptor.blocksize);
                            }
                        }
                    }
                    if (dllReturn != 0)
                    {
                        inputErrorOccured = true;
                        ErrorManager.Error("Error setting raw data in datablock [errCode = " + dllReturn + "]");
                        return -1;
                    }

                    // Start processing, even if no new input has been provided
                    dllReturn = dllProcessData(pInterface, (int)settings.ProcessTriggerMode);

                    // Detection output
                    dllReturn = dllGetProcessedData(pInterface, IntPtr.Zero, outputSize);
                    // The output getters serve only as size checks here: -2 marks a struct size
                    // mismatch and sets inputErrorOccured, and other results are ignored.
                    if (dllReturn == -2)
                    {
                        inputErrorOccured = true;
                        ErrorManager.Error("Error getting processed data!\n" + wrongSizeError);
                        return -1;
                    }
                    // Tracking output
                    dllReturn = dllGetProcessedDataTracking != null ? dllGetProcessedDataTracking(pInterface, IntPtr.Zero, outputSizeTracking) : -3;
                    // A missing optional export yields -3, which passes this check.
                    if (dllReturn == -2)
                    {
                        inputErrorOccured = true;
                        ErrorManager.Error("Error getting processed tracking data!\n" + wrongSizeError);
                        return -1;
                    }
                    // Plot line output
                    dllReturn = dllGetProcessedDataPlotLines != null ? dllGetProcessedDataPlotLines(pInterface, IntPtr.Zero, outputSizeDebugPlotline) : -3;
                    if (dllReturn == -2)
                    {
                        inputErrorOccured = true;
                        ErrorManager.Error("Error getting plot line data!\n" + wrongSizeError);
                        return -1;
                    }
                    // Copies the log messages that the library left in the plot line data to the
                    // log file.
                    WriteDebugLogMessagesToLogFile(CurrentHostTimeStamp, timeFreq);

                    return 0;
                }
                catch (Exception ex)
                {
                    // An exception marks the load as failed, which callers can see through
                    // DLLLoadFailed.
                    dllLoadFailed = true;
                    ErrorManager.Instance.HandleException(ex, SwitchLevel.Error);
                    return -1;
                }
                finally
                {
                    dataBlockMutex?.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Reusable holder for up to 127 log messages, filled field by field from the plot line
        /// data.
        /// </summary>
        DEBUG_BUFFER_PROCESSINGLOG procssingLogs;
        /// <summary>
        /// Skipped when the frequency is 0, which also avoids a division by zero. The first call of
        /// a file fixes the time base that later prefixes are measured from.
        /// </summary>
        private void WriteDebugLogMessagesToLogFile(long hostTimeStampMessage, long hostTimeFreq)
        {
            if (hostTimeFreq == 0)
                return;
            if (hostTimeStampFirstMessage == -1)
                hostTimeStampFirstMessage = hostTimeStampMessage;

            if (procssingLogs.as_logmsg == null)
                procssingLogs.as_logmsg = new SINGLE_LOGMSG[127];
            // The message count is read without the cycle check, so it is fetched fresh every
            // time.
            procssingLogs.u32_nof_logmsgs = (uint)GetFieldDataOfField(UMRROutputDataTypes.PlotLineData, "s_debug_buffer_logmsgs", -1, "u32_nof_logmsgs", false);
            string sHostTimePre = string.Empty;
            if (procssingLogs.u32_nof_logmsgs > 0)
            {
                // Milliseconds since the first message: first 1,000,000, current 3,500,000 and
                // frequency 1,000,000 give 2500 ms and the prefix "00:02.500, ". TimeSpan.Minutes
                // wraps at 60, so hours are not shown.
                int difference = (int)((hostTimeStampMessage - hostTimeStampFirstMessage) * 1000 / hostTimeFreq);
                var span = new TimeSpan(0, 0, 0, 0, difference);
                sHostTimePre = span.Minutes.ToString("D2") + ":" + span.Seconds.ToString("D2") + "." + span.Milliseconds.ToString("D3") + ", ";
            }
            // At most 127 messages are read, matching the size of the array.
            for (int iMsg = 0; iMsg < procssingLogs.u32_nof_logmsgs && iMsg < 127; ++iMsg)
            {
                // Each message is fetched on its own, by index, from as_logmsg inside
                // s_debug_buffer_logmsgs.
                procssingLogs.as_logmsg[iMsg] = (SINGLE_LOGMSG)GetFieldDataOfField(UMRROutputDataTypes.PlotLineData, "s_debug_buffer_logmsgs", -1, "as_logmsg", iMsg, false);
                string sMsg = new string(procssingLogs.as_logmsg[iMsg].ai8_text);
                // The fixed-size character array is cut at its first NUL character, and the
                // message's notice level becomes the log switch level.
                sMsg = sHostTimePre + sMsg.Remove(sMsg.IndexOf('\0'));
                LogFileManager.Instance.WriteToLogFile(sMsg, (SwitchLevel)procssingLogs.as_logmsg[iMsg].e_notice_level);
            }
        }

        /// <summary>
        /// Runs one processing step without feeding any blocks and returns false on load failure,
        /// size mismatch or exception. Its hostTimeStampFirstMessage parameter hides the field of
        /// that name and is passed to the log writer as the message time.
        /// </summary>
        internal bool DoDataProcessingCANDataOnly(long hostTimeStampFirstMessage, long hostTimeFreq, long currentHostTimeStamp)
        {
            lock (dllLock)
            {
                if (pInterface == IntPtr.Zero && !LoadDll())
                {
                    return false;
                }
                try
                {
                    CurrentHostTimeStamp = currentHostTimeStamp;
                    dllProcessData(pInterface, (int)settings.ProcessTriggerMode);

                    // Detection output
                    if (dllGetProcessedData(pInterface, IntPtr.Zero, outputSize) == -2)
                    {
                        inputErrorOccured = true;
                        ErrorManager.Error("Error getting processed data!\n" + wrongSizeError);
                        return false;
                    }
                    // Setting a flag when an export is missing skips the call that follows. A size
                    // mismatch sets the same flag, so that getter is not called again until
                    // NewReplayFileInit.
                    string sError = "Function {0} not supported in DataBlock !";
                    // Tracking output
                    if (dllGetProcessedDataTracking == null)
                    {
                        outputTrackingErrorOccured = true;
                        ErrorManager.Warning(string.Format(sError, "GetProcessedDataTracking"));
                    }
                    if (!outputTrackingErrorOccured &&
                        dllGetProcessedDataTracking(pInterface, IntPtr.Zero, outputSizeTracking) == -2)
                    {
                        outputTrackingErrorOccured = true;
                        ErrorManager.Error("Error getting Tracking data from datablock!\n" + wrongSizeError);
                        return false;
                    }
                    // Plot line output
                    if (dllGetProcessedDataPlotLines == null)
                    {
                        outputDebugDataErrorOccured = true;
                        ErrorManager.Warning(string.Format(sError, "GetProcessedDataPlotLines"));
                    }
                    if (!outputDebugDataErrorOccured)
                    {
                        if (dllGetProcessedDataPlotLines(pInterface, IntPtr.Zero, outputSizeDebugPlotline) == -2)
                        {
                            outputDebugDataErrorOccured = true;
                            ErrorManager.Error("Error getting DebugPlotLines from datablock!\n" + wrongSizeError);
                            return false;
                        }
                        WriteDebugLogMessagesToLogFile(hostTimeStampFirstMessage, hostTimeFreq);
                    }
                }
                catch (Exception ex)
                {
                    dllLoadFailed = true;
                    ErrorManager.Instance.HandleException(ex, SwitchLevel.Error);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Copy SFDataItem to UMRR_CAN_DATA
        /// </summary>
        /// <param name="sfDataItem"></param>
        /// <param name="umrrCANData"></param>
        private static void SFDataItem2UMRRCANData(SFDataItem sfDataItem, ref UMRR_CAN_DATA umrrCANData)
        {
            // Converts the 1-based CAN channel to 0-based, clears the status and packs up to eight
            // data bytes little-endian into two 32-bit words: Data {0x11, 0x22, 0x33} with length
            // 3 gives u32_datal 0x00332211 and u32_datah 0.
            umrrCANData.u16_can = (ushort)(sfDataItem.CAN - 1);
            umrrCANData.u16_identifier = (ushort)sfDataItem.Ident;
            umrrCANData.u16_len = (ushort)sfDataItem.DataLength;
            umrrCANData.u16_status = 0;
            umrrCANData.u32_datal = 0;
            umrrCANData.u32_datah = 0;

            for (int i = 0; i < 4; i++)
            {
                if (i < sfDataItem.DataLength)
                {
                    // Multiplication binds tighter than the shift, so byte i lands at bit position
                    // i * 8.
                    umrrCANData.u32_datal += ((uint)(sfDataItem.Data[i]) << i * 8);
                }
                if ((i + 4) < sfDataItem.DataLength)
                {
                    umrrCANData.u32_datah += ((uint)(sfDataItem.Data[i + 4]) << i * 8);
                }
            }

            umrrCANData.i64_host_time = sfDataItem.HostTime;
            umrrCANData.u64_can_time = sfDataItem.CANTime;
        }

        /// <summary>
        /// Returns -3 if the library cannot be loaded, -2 if the SetCANData export is missing, and
        /// otherwise the export's own result.
        /// </summary>
        internal int SendCANData(SmartFrame.App.Module.IO.CANData inputCANData)
        {
            lock (dllLock)
            {
                if (pInterface == IntPtr.Zero && !LoadDll())
                {
                    return -3;
                }

                if (dllSetCANData == null)
                {
                    return -2;
                }

                SFDataItem2UMRRCANData(inputCANData, ref umrrCANData);
                return dllSetCANData(pInterface, ref umrrCANData);
            }
        }

        /// <summary>
        /// Plain CAN frames that are not CAN FD go through SetCANData; every other item goes
        /// through SetSFData, with its bytes copied into pSFPayload. The nested call re-enters
        /// dllLock on the same thread.
        /// </summary>
        internal int SendSFData(SFDataItem inputSFData)
        {
            lock (dllLock)
            {
                if (pInterface == IntPtr.Zero && !LoadDll())
                {
                    return -3;
                }

                if (inputSFData is SmartFrame.App.Module.IO.CANData && (!(inputSFData is SmartFrame.App.Module.IO.CANFDData)))
                {
                    return SendCANData(inputSFData as SmartFrame.App.Module.IO.CANData);
                }
                else
                {
                    if (dllSetSFData == null) return -2;
                    if (!ensureSFDataPayload(inputSFData.DataLength)) return -2;
                    SFDataItem2UMRRCANData(inputSFData, ref umrrCANData);

                    // Set Type and subtype
                    int iType = (inputSFData is SmartFrame.App.Module.IO.CANFDData) ? 1 : 2;
                    // The type is 1 for CAN FD and 2 for any other item; the subtype is always 0.
                    int iSubType = 0;

                    // Message ready to send
                    Marshal.Copy(inputSFData.Data, 0, pSFPayload, inputSFData.DataLength);
                    // Header fields come from umrrCANData, while the data bytes are read from
                    // pSFPayload, which ensureSFDataPayload sized to at least DataLength bytes.
                    return dllSetSFData(pInterface, ref umrrCANData, iType, iSubType, pSFPayload);
                }
            }
        }

        /// <summary>
        /// Copy UMRR_CAN_DATA to SFDataItem
        /// </summary>
        /// <param name="umrrCANData"></param>
        /// <param name="sfDataItem"></param>
        private static void UMRRCANData2SFDataItem(ref UMRR_CAN_DATA umrrCANData, SFDataItem sfDataItem)
        {
            // Reverse of SFDataItem2UMRRCANData for the header only: the CAN channel goes back to
            // 1-based, and the callers unpack the data bytes.
            sfDataItem.CANTime = umrrCANData.u64_can_time;
            sfDataItem.CAN = umrrCANData.u16_can + 1;
            sfDataItem.Ident = umrrCANData.u16_identifier;
            sfDataItem.DataLength = umrrCANData.u16_len;
            sfDataItem.HostTime = umrrCANData.i64_host_time;
        }

        /// <summary>
        /// Returns -3 if loading fails, -2 if the given getter is null, the getter's nonzero result
        /// unchanged, and 0 after a frame was read; a new CANData replaces inputCANData only on
        /// success.
        /// </summary>
        private int GetCANData(pFnGetCANData fnGetCANData, ref CANData inputCANData)
        {
            lock (dllLock)
            {
                if (pInterface == IntPtr.Zero && !LoadDll())
                {
                    return -3;
                }

                if (fnGetCANData == null)
                {
                    return -2;
                }
                int dllReturn = -1;
                dllReturn = fnGetCANData(pInterface, ref umrrCANData);
                if (dllReturn != 0)
                    return dllReturn;
                
                inputCANData = new SmartFrame.App.Module.IO.CANData();
                UMRRCANData2SFDataItem(ref umrrCANData, inputCANData);

                inputCANData.ReadReturnValue = 1;
                // Unpacks byte i from bits i*8 of u32_datal and byte i+4 from u32_datah, up to
                // DataLength: u32_datal 0x00332211 with length 3 yields 0x11, 0x22 and 0x33.
                for (int i = 0; i < 4; i++)
                {
                    if (i < inputCANData.DataLength)
                    {
                        inputCANData.Data[i] = (Convert.ToByte(((umrrCANData.u32_datal >> (i * 8)) & 0xFF)));
                    }
                    if ((i + 4) < inputCANData.DataLength)
                    {
                        inputCANData.Data[i + 4] = (Convert.ToByte((umrrCANData.u32_datah >> (i * 8)) & 0xFF));
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns -3 when loading fails or the getter is missing, -2 when the payload buffer
        /// cannot grow, -1 if copying a CAN FD payload throws, -4 for SMS and unknown types, the
        /// getter's other nonzero codes unchanged, and 0 on success.
        /// </summary>
        private int GetSFData(pFnGetSFData fnGetSFData, ref SFDataItem inputSFData)
        {
            lock (dllLock)
            {
                if (pInterface == IntPtr.Zero && !LoadDll())
                {
                    return -3;
                }

                if (fnGetSFData == null)
                {
                    return -3;
                }
                int type = 0;
                int subType = 0;
                // The first attempt uses the current buffer, which may still be absent with
                // capacity 0.
                int dllReturn = fnGetSFData(pInterface, ref umrrCANData, ref type, ref subType, pSFPayload, SFPayloadSize);
                // -2 is read as buffer too small; the u16_len reported by the first call gives the
                // needed size, and the call is repeated once.
                if (-2 == dllReturn)
                {
                    if (!ensureSFDataPayload(umrrCANData.u16_len))
                        return -2;
                    dllReturn = fnGetSFData(pInterface, ref umrrCANData, ref type, ref subType, pSFPayload, SFPayloadSize);
                }
                if (dllReturn != 0) return dllReturn;
                switch ((UMRRSFDataTypes)type)
                {
                    // Classic CAN bytes arrive in the two header words and are unpacked the same
                    // way as in GetCANData.
                    case UMRRSFDataTypes.SFData_CanData:
                        {
                            var canData = new SmartFrame.App.Module.IO.CANData();
                            UMRRCANData2SFDataItem(ref umrrCANData, canData);
                            canData.ReadReturnValue = 1;
                            for (int i = 0; i < 4; i++)
                            {
                                if (i < canData.DataLength)
                                {
                                    canData.Data[i] = (Convert.ToByte(((umrrCANData.u32_datal >> (i * 8)) & 0xFF)));
                                }
                                if ((i + 4) < canData.DataLength)
                                {
                                    canData.Data[i + 4] = (Convert.ToByte((umrrCANData.u32_datah >> (i * 8)) & 0xFF));
                                }
                            }
                            inputSFData = canData;
                        }
                        return 0;

                    // CAN FD bytes are copied from the payload buffer into a temporary array,
                    // u16_len bytes long, and from there into the item's Data.
                    case UMRRSFDataTypes.SFData_CanFDData:
                        {
                            try
                            {
                                var canData = new SmartFrame.App.Module.IO.CANFDData();
                                byte[] cstr = new byte[umrrCANData.u16_len];
                                Marshal.Copy(pSFPayload, cstr, 0, umrrCANData.u16_len);
                                UMRRCANData2SFDataItem(ref umrrCANData, canData);
                                canData.ReadReturnValue = 1;
                                Buffer.BlockCopy(cstr, 0, canData.Data, 0, umrrCANData.u16_len);
                                inputSFData = canData;
                            }
                            catch
                            {
                                return -1;
                            }
                        }
                        break;

                    // SMS frames are not converted and share the -4 result with unknown types.
                    case UMRRSFDataTypes.SFData_SMSData:
                    default:
                        return -4;
                }
                return 0;
            }
        }

        /// <summary>
        /// Uses the GetSFData export when present; otherwise it falls back to GetCANData, so only
        /// classic CAN frames can be read. inputSFData changes only on a 0 result.
        /// </summary>
        internal int GetSFData(ref SFDataItem inputSFData)
        {
            lock (dllLock)
            {
                if (pInterface == IntPtr.Zero && !LoadDll())
                {
                    return -3;
                }

                if (dllGetSFData == null)
                {
                    // obsolete interfaces
                    SmartFrame.App.Module.IO.CANData outCanData = null;
                    int iRet = GetCANData(dllGetCANData, ref outCanData);
                    if (iRet == 0)
                        inputSFData = outCanData;
                    return iRet;
                }
                else
                {
                    return GetSFData(dllGetSFData, ref inputSFData);
                }
            }
        }

        /// <summary>
        /// Same selection as GetSFData, but with the _debug exports.
        /// </summary>
        internal int GetSFData_debug(ref SFDataItem inputSFData)
        {
            lock (dllLock)
            {
                if (pInterface == IntPtr.Zero && !LoadDll())
                {
                    return -3;
                }

                if (dllGetSFData_debug == null)
                {
                    // obsolete interfaces
                    SmartFrame.App.Module.IO.CANData outCanData = null;
                    int iRet = GetCANData(dllGetCANData_debug, ref outCanData);
                    if (iRet == 0)
                        inputSFData = outCanData;
                    return iRet;
                }
                else
                {
                    return GetSFData(dllGetSFData_debug, ref inputSFData);
                }
            }
        }
        /// <summary>
        /// Read the output data of the demo data processing. By
        /// parameter dataType the struct from which the data should be read is given, all other
        /// parameters are only necessary in case of field arrays (one or multi dimensional). By
        /// fieldname it is possible to load the complete struct or a single field by the name.
        /// </summary>
        /// <param name="dataType">type of the datablock where the field is located (LaborData, DetectionData, DetectionInputData)</param>
        /// <param name="fieldname">name of the field which should be the return value</param>
        /// <returns>if the field_index is incorrect an exception will be generetated or return value is null, otherwise the result will be the requested field value</returns>
        public object GetFieldData(UMRROutputDataTypes dataType, string fieldname)
        {
            // Index -1 reads one value at the field's offset, which is the first element for an
            // array field.
            return GetFieldData(dataType, fieldname, -1);
        }

        /// <summary>
        /// allocates for each channel and iOrQ a unique id for the dictionary. If the structure is already stored the given infos are updated and the data returned
        /// alternative with bool indicesChanged for saving a lot of casting in application (need to update all the time!)
        /// </summary>
        /// <param name="fieldname">fieldname to access the channelSourcedata</param>
        /// <param name="chip">specific chip</param>
        /// <param name="seq">specific sequence</param>
        /// <param name="freq">specific frequency</param>
        /// <param name="ant">specific antenna</param>
        /// <param name="iOrQ">either I (0) or Q (1) data</param>
        /// <param name="data">array for saving the values (stored one ramp), only passed if indices changed or cycleCount is changed or datatype created first time --> if null a new array is created</param>
        public bool GetChannelData(string fieldname, int chip, int seq, int freq, int ant, int iOrQ, ref short[] data)
        {
            // Forwards with indicesChanged false, so the cached array is returned while the cycle
            // count is unchanged.
            return GetChannelData(fieldname, chip, seq, freq, ant, iOrQ, ref data, false);
        }

        public bool GetChannelData(string fieldname, int chip, int seq, int freq, int ant, int iOrQ, ref short[] data, bool indicesChanged)
        {
            FieldDataInfo channelDataFDI;

            if (!GetFieldDataInfoForChannelValue(out channelDataFDI, fieldname, chip, seq, freq, ant, iOrQ))
            {
                return false;
            }
            //check CycleCount before calling API method
            int cycleCount = dllGetCurrentCycleCount(pInterface);
            // A new info has count 0 and no Data, so a first call while the library reports 0 sets
            // data to null.
            if (channelDataFDI.CycleCountOfLastUpdate == cycleCount && !indicesChanged)
            {
                // cycleCount is the same so old value is fine --> no re-allocation needed
                data = (short[])channelDataFDI.Data;
                return true;
            }

            if (data == null)
            {
                data = new short[4096];
            }

            //unmanaged data
            cycleCount = dllGetDataArray(pInterface, data, UMRROutputDataTypes.DetectionData, channelDataFDI.Offset, channelDataFDI.Length);

            // update structure, if the function call succeeded (cycleCount > 0)
            if (cycleCount >= 0 && channelDataFDI.CycleCountOfLastUpdate != cycleCount)
            {
                // A negative result keeps the stored count, so the next call fetches again; the
                // array is stored either way.
                channelDataFDI.CycleCountOfLastUpdate = cycleCount;
            }
            channelDataFDI.Data = data;

            return true;
        }

        /// <summary>
        /// checks if the stored values are correct and if not...
        /// </summary>
        /// <param name="fieldInfo"></param>
        /// <param name="fieldname">name of the field which is accessed</param>
        /// <param name="chip">specific chip</param>
        /// <param name="seq">specific sequence</param>
        /// <param name="freq">specific frequency</param>
        /// <param name="ant">specific antenna</param>
        /// <param name="iOrQ">either I (0) or Q (1) data</param>
        /// <returns></returns>
        private bool GetFieldDataInfoForChannelValue(out FieldDataInfo fieldInfo, string fieldname, int chip, int seq, int freq, int ant, int iOrQ)
        {
            // The info is built first, but it is cached and returned only if CheckIndices accepts
            // the indices; otherwise false is returned.
            var dataType = UMRROutputDataTypes.DetectionData;
            CheckDataType(dataType);
            fieldInfo = null;

            // The _dataOnly suffix keeps these keys apart from the plain keys of GetFieldDataInfo:
            // fieldname X with indices 0, 1, 2, 3, 1 gives X_0_1_2_3_1_dataOnly.
            string dictKey = fieldname + "_" + chip.ToString() + "_" + seq.ToString() + "_" + freq.ToString() + "_" + ant.ToString() + "_" + iOrQ.ToString() + "_dataOnly";
            if (!fieldDataInfoList[dataType].ContainsKey(dictKey))
            {
                FieldDataInfo newField = CreateFieldDataInfoForChannelValue(fieldname, chip, seq, freq, ant, iOrQ);
                if (CheckIndices(chip, seq, freq, ant, iOrQ))
                {
                    fieldDataInfoList[dataType].Add(dictKey, newField);
                    fieldInfo = fieldDataInfoList[dataType][dictKey];
                }
                else
                {
                    return false; //specific index not created correctly
                }
            }
            fieldInfo = fieldDataInfoList[dataType][dictKey];
            return true;
        }

        /// <summary>
        /// The byte offset of one block is the field's offset in DETECTION_OUTPUT, plus as_Seq's
        /// offset in the element type, plus chip times the element size and seq times the sequence
        /// element size, plus as_Freq's offset, plus the block index times 8192 bytes.
        /// </summary>
        private FieldDataInfo CreateFieldDataInfoForChannelValue(string fieldname, int chip, int seq, int freq, int ant, int iOrQ)
        {
            FieldDataInfo retVal = new FieldDataInfo();
            Type type = typeof(SmartFrame.Modules.DataPro.UMRR.DETECTION_OUTPUT);

            retVal.Offset = (int)Marshal.OffsetOf(type, fieldname);
            Type fiType = type.GetField(fieldname).FieldType;

            Type chipSeqType = fiType.GetElementType();

            Type frame = chipSeqType.GetField("as_Seq").FieldType.GetElementType();

            retVal.Offset += (int)Marshal.OffsetOf(chipSeqType, "as_Seq");
            retVal.FieldType = frame;
            retVal.IsArrayElement = true;
            retVal.Length = 8192;
            
            int offsetAs_freq = (int)Marshal.OffsetOf(retVal.FieldType, "as_Freq");

            retVal.Offset += (chip * Marshal.SizeOf(chipSeqType)) + (seq * Marshal.SizeOf(frame)) + offsetAs_freq + (freq * 12 * 2 + ant * 2 + iOrQ) * 2 * 4096;

            AllocateMemory(retVal.Length);

            return retVal;
        }

        // needed for replay to make sure the cycle count doesn't remain the same as last time a file was replayed
        internal void ResetLastTimeStamp()
        {
            lastTimeStamp = 0;
        }

        /// <summary>
        /// Forwards with indicesChanged false.
        /// </summary>
        public bool GetSpecData(string fieldname, int chip, int seq, int freq, int ant, ref short[] data)
        {
            return GetSpecData(fieldname, chip, seq, freq, ant, ref data, false);
        }

        /// <summary>
        /// Same caching and fill-in-place rules as GetChannelData, for one 4096-value spectrum
        /// block per chip, sequence, frequency and antenna, with no I/Q index.
        /// </summary>
        public bool GetSpecData(string fieldname, int chip, int seq, int freq, int ant, ref short[] data, bool indicesChanged)
        {
            FieldDataInfo channelDataFDI;

            if (!GetFieldDataInfoForSpecValue(out channelDataFDI, fieldname, chip, seq, freq, ant))
            {
                return false;
            }

            //check CycleCount BEFORE
            int cycleCount = dllGetCurrentCycleCount(pInterface);
            if (channelDataFDI.CycleCountOfLastUpdate == cycleCount && !indicesChanged)
            {
                // cycleCount is the same so old value is fine --> no re-allocation needed
                data = (short[])channelDataFDI.Data;
                return true;
            }

            if (data == null)
            {
                data = new short[4096];
            }

            //unmanaged data
            cycleCount = dllGetDataArray(pInterface, data, UMRROutputDataTypes.DetectionData, channelDataFDI.Offset, channelDataFDI.Length);

            // update structure, if the function call succeeded (cycleCount > 0)
            if (cycleCount >= 0 && channelDataFDI.CycleCountOfLastUpdate != cycleCount)
            {
                channelDataFDI.CycleCountOfLastUpdate = cycleCount;
            }
            channelDataFDI.Data = data;

            return true;
        }

        /// <summary>
        /// Same as the channel variant, but with iOrQ fixed at 0 for the range check and no I/Q
        /// part in the key.
        /// </summary>
        private bool GetFieldDataInfoForSpecValue(out FieldDataInfo fieldInfo, string fieldname, int chip, int seq, int freq, int ant)
        {
            var dataType = UMRROutputDataTypes.DetectionData;
            CheckDataType(dataType);
            fieldInfo = null;
            string dictKey = fieldname + "_" + chip.ToString() + "_" + seq.ToString() + "_" + freq.ToString() + "_" + ant.ToString() + "_dataOnly";
            if (!fieldDataInfoList[dataType].ContainsKey(dictKey))
            {
                FieldDataInfo newField = CreateFieldDataInfoForSpecValue(fieldname, chip, seq, freq, ant);
                if (CheckIndices(chip, seq, freq, ant, 0))
                {
                    fieldDataInfoList[dataType].Add(dictKey, newField);
                    fieldInfo = fieldDataInfoList[dataType][dictKey];
                }
                else
                {
                    return false; //specific index not created correctly
                }
            }
            fieldInfo = fieldDataInfoList[dataType][dictKey];
            return true;
        }

        private FieldDataInfo CreateFieldDataInfoForSpecValue(string fieldname, int chip, int seq, int freq, int ant)
        {
            FieldDataInfo retVal = new FieldDataInfo();
            Type type = typeof(SmartFrame.Modules.DataPro.UMRR.DETECTION_OUTPUT);

            retVal.Offset = (int)Marshal.OffsetOf(type, fieldname);
            Type fiType = type.GetField(fieldname).FieldType;

            Type chipSeqType = fiType.GetElementType();

            Type frame = chipSeqType.GetField("as_Seq").FieldType.GetElementType();

            retVal.Offset += (int)Marshal.OffsetOf(chipSeqType, "as_Seq");
            retVal.FieldType = frame;
            retVal.IsArrayElement = true;
            retVal.Length = 8192;
           
            int offsetAs_freq = (int)Marshal.OffsetOf(retVal.FieldType, "as_Freq");

            // Spectrum blocks run by frequency, then 12 antennas, 8192 bytes each: freq 2, ant 5
            // is block 29 and adds 237,568 bytes.
            retVal.Offset += (chip * Marshal.SizeOf(chipSeqType)) + (seq * Marshal.SizeOf(frame)) + offsetAs_freq + (freq * 12 + ant) * 2 * 4096;

            AllocateMemory(retVal.Length);

            return retVal;
        }

        public bool GetMagnitudeData(string fieldname, int chip, int seq, ref ushort[] data)
        {
            return GetMagnitudeData(fieldname, chip, seq, ref data, false);
        }

        /// <summary>
        /// Reads the au16_data block of a chip and sequence as 4096 ushorts. Unlike the channel and
        /// spectrum readers, each fetch allocates a new array, so an array returned earlier is not
        /// overwritten.
        /// </summary>
        public bool GetMagnitudeData(string fieldname, int chip, int seq, ref ushort[] data, bool indicesChanged)
        {
            FieldDataInfo channelDataFDI;

            if (!GetFieldDataInfoForMagnitudeValue(out channelDataFDI, fieldname, chip, seq))
            {
                return false;
            }
            //check CycleCount BEFORE
            int cycleCount = dllGetCurrentCycleCount(pInterface);
            if (channelDataFDI.CycleCountOfLastUpdate == cycleCount && !indicesChanged)
            {
                // cycleCount is the same so old value is fine --> no re-allocation needed
                data = (ushort[])channelDataFDI.Data;
                return true;
            }

            //unmanaged Marshaling
            data = new ushort[4096];
            cycleCount = dllGetDataUSArray(pInterface, data, UMRROutputDataTypes.DetectionData, channelDataFDI.Offset, channelDataFDI.Length);

            // update structure, if the function call succeeded (cycleCount > 0)
            if (cycleCount >= 0 && channelDataFDI.CycleCountOfLastUpdate != cycleCount)
            {
                channelDataFDI.CycleCountOfLastUpdate = cycleCount;
            }

            channelDataFDI.Data = data;

            return true;
        }

        /// <summary>
        /// The range check runs with frequency, antenna and I/Q fixed at 0.
        /// </summary>
        private bool GetFieldDataInfoForMagnitudeValue(out FieldDataInfo fieldInfo, string fieldname, int chip, int seq)
        {
            var dataType = UMRROutputDataTypes.DetectionData;
            CheckDataType(dataType);
            fieldInfo = null;

            string dictKey = fieldname + "_" + chip.ToString() + "_" + seq.ToString() + "_dataOnly";
            if (!fieldDataInfoList[dataType].ContainsKey(dictKey))
            {
                FieldDataInfo newField = CreateFieldDataInfoForMagnitudeValue(dataType, fieldname, chip, seq);
                if (CheckIndices(chip, seq, 0, 0, 0))
                {
                    fieldDataInfoList[dataType].Add(dictKey, newField);
                    fieldInfo = fieldDataInfoList[dataType][dictKey];
                }
                else
                {
                    return false; //specific index not created correctly
                }
            }
            fieldInfo = fieldDataInfoList[dataType][dictKey];
            return true;
        }

        private FieldDataInfo CreateFieldDataInfoForMagnitudeValue(UMRROutputDataTypes dataType, string fieldname, int chip, int seq)
        {
            FieldDataInfo retVal = new FieldDataInfo();
            Type type = typeof(SmartFrame.Modules.DataPro.UMRR.DETECTION_OUTPUT);

            retVal.Offset = (int)Marshal.OffsetOf(type, fieldname);
            Type fiType = type.GetField(fieldname).FieldType;

            Type chipSeqType = fiType.GetElementType();

            Type frame = chipSeqType.GetField("as_Seq").FieldType.GetElementType();

            retVal.Offset += (int)Marshal.OffsetOf(chipSeqType, "as_Seq");
            retVal.FieldType = frame;
            retVal.IsArrayElement = true;
            retVal.Length = 8192;

            int offsetau16_data = (int)Marshal.OffsetOf(retVal.FieldType, "au16_data");

            // No block index is added: the offset points at au16_data of the sequence element
            // chosen by chip and seq.
            retVal.Offset += (chip * Marshal.SizeOf(chipSeqType)) + (seq * Marshal.SizeOf(frame)) + offsetau16_data;

            AllocateMemory(retVal.Length);
            return retVal;
        }

        /// <summary>
        /// gets all extra 800 targets which were included in the datablock for this
        /// specific frame via chip, sequence, chirp (per seq), targetNr (per chirp)
        /// </summary>
        /// <param name="chip">chip index</param>
        /// <param name="seqID">sequence index</param>
        /// <param name="chirp">chirp index</param>
        /// <param name="targetNr">target index</param>
        /// <returns>the single target with given chip, seqID, chirp and TargetNr</returns>
        public SmartFrame.Modules.DataPro.UMRR.PC_DET_EXT_TARGET GetExtTarget(int chip, int seqID, int chirp, int targetNr)
        {
            // Returns a default target when the indices fail the range check. Otherwise it reads
            // again only when the cycle count has changed, copies the target out of the pool
            // buffer sized to one target, and keeps the previous value if the read fails.
            FieldDataInfo extTargetFDI;

            if (!GetFieldDataInfoForExtTarget(out extTargetFDI, chip, seqID, chirp, targetNr))
            {
                return new SmartFrame.Modules.DataPro.UMRR.PC_DET_EXT_TARGET();
            }
            //check CycleCount BEFORE
            int cycleCount = dllGetCurrentCycleCount(pInterface);
            if (extTargetFDI.CycleCountOfLastUpdate == cycleCount)
            {
                // cycleCount is the same so old value is fine --> no re-allocation needed
                return (SmartFrame.Modules.DataPro.UMRR.PC_DET_EXT_TARGET)extTargetFDI.Data;
            }
            //unmanaged data
            cycleCount = dllGetData(pInterface, allocatedUnmanagedMemory[extTargetFDI.Length], UMRROutputDataTypes.DetectionDataExtTargets, extTargetFDI.Offset, extTargetFDI.Length);
            // update structure, if the function call succeded (cycleCount > 0)
            if (cycleCount >= 0 && extTargetFDI.CycleCountOfLastUpdate != cycleCount)
            {
                extTargetFDI.CycleCountOfLastUpdate = cycleCount;
                extTargetFDI.Data = (SmartFrame.Modules.DataPro.UMRR.PC_DET_EXT_TARGET)Marshal.PtrToStructure(allocatedUnmanagedMemory[extTargetFDI.Length], extTargetFDI.FieldType);
            }
            return (SmartFrame.Modules.DataPro.UMRR.PC_DET_EXT_TARGET)extTargetFDI.Data;
        }

        /// <summary>
        /// loads and stores the informations about the specExtTargetAccess (indices) one time...
        /// </summary> 
        /// <param name="fdi">store of accesInfos (indices)</param>
        /// <param name="chip">Index chips</param>
        /// <param name="seq">Index sequences</param>
        /// <param name="chirp">Index chirps</param>
        /// <param name="targetNr">Index targets</param>
        /// <returns></returns>
        private bool GetFieldDataInfoForExtTarget(out FieldDataInfo fdi, int chip, int seq, int chirp, int targetNr)
        {
            var dataType = UMRROutputDataTypes.DetectionData;
            CheckDataType(dataType);
            fdi = null;
            const string fieldname = "as_ext_target_lists";
            string dictKey = fieldname + "_" + chip.ToString() + "_" + seq.ToString() + "_" + chirp.ToString() + "_" + targetNr.ToString();
            if (!fieldDataInfoList[dataType].ContainsKey(dictKey))
            {
                FieldDataInfo newField = CreateFieldDataInfoForExtTarget(chip, seq, chirp, targetNr);
                if (CheckIndicesExtTarget(chip, seq, chirp, targetNr))
                {
                    fieldDataInfoList[dataType].Add(dictKey, newField);
                    fdi = fieldDataInfoList[dataType][dictKey];
                }
                else
                {
                    return false; //specific index not created correctly
                }
            }
            fdi = fieldDataInfoList[dataType][dictKey];
            return true;
        }

        /// <summary>
        /// Offsets are relative to the DetectionDataExtTargets block, laid out as chips of 3
        /// sequences, 6 chirps per sequence and 800 targets per chirp: chip 0, seq 1, chirp 2,
        /// target 10 gives (4800 + 1600 + 10) * size, or 102,560 bytes for a 16-byte target.
        /// </summary>
        private FieldDataInfo CreateFieldDataInfoForExtTarget(int chip, int seq, int chirp, int targetNr)
        {
            FieldDataInfo retVal = new FieldDataInfo();
            Type fiType = typeof(SmartFrame.Modules.DataPro.UMRR.PC_DET_EXT_TARGET);

            retVal.FieldType = fiType;
            retVal.IsArrayElement = false;

            int extTargetSize = Marshal.SizeOf(fiType);

            int offChirpTarget = 800 * extTargetSize;

            int offSeqTarget = 6 * offChirpTarget;
            int offChipTarget = 3 * offSeqTarget;

            retVal.Length = extTargetSize;

            retVal.Offset = (chip * offChipTarget) + (seq * offSeqTarget) + (chirp * offChirpTarget) + (targetNr * extTargetSize);

            //allocate Data
            retVal.Data = Activator.CreateInstance(retVal.FieldType);

            // Uses the same size-keyed pool as AllocateMemory: one buffer per byte length, shared
            // by every field of that length.
            if (!allocatedUnmanagedMemory.ContainsKey(retVal.Length))
            {
                IntPtr tempMemory = Marshal.AllocHGlobal(retVal.Length);
                allocatedUnmanagedMemory.Add(retVal.Length, tempMemory);
            }
            return retVal;
        }

        /// <summary>
        /// Accepted ranges, both ends inclusive: chip 0 to 2, seq 0 to 3, chirp 0 to 6 and targetNr
        /// 0 to 800.
        /// </summary>
        private bool CheckIndicesExtTarget(int chip, int seq, int chirp, int targetNr)
        {
            //Check ranges
            if (chip < 0 || chip > 2)
            {
                return false;
            }
            if (seq < 0 || seq > 3)
            {
                return false;
            }
            if (chirp < 0 || chirp > 6)
            {
                return false;
            }
            if (targetNr < 0 || targetNr > 800)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// gets FieldInfo of parameter (if array at given index or whole array anyway parameter index is needed!!)
        /// </summary>
        /// <param name="dataType">type of info location</param>
        /// <param name="fieldnameHoldingField">field which holds the second field</param>
        /// <param name="index_0">first index to the (holding) array</param>
        /// <param name="fieldname">field to the holding field</param>
        /// <param name="index_1">file index if multiple field are stored in one array within holding field</param>
        /// <returns></returns>
        public object GetFieldDataOfField(UMRROutputDataTypes dataType, string fieldnameHoldingField, int index_0, string fieldname, int index_1, bool checkCycleCount)
        {
            // Forwards with no innermost field name.
            return GetFieldDataOfField(dataType, fieldnameHoldingField, index_0, fieldname, index_1, string.Empty, checkCycleCount);
        }

        /// <summary>
        /// default value of checkCycle is true
        /// </summary>
        public object GetFieldDataOfField(UMRROutputDataTypes dataType, string fieldnameHoldingField, int index_0, string fieldname, int index_1)
        {
            // Forwards with no innermost field name and the cycle check on.
            return GetFieldDataOfField(dataType, fieldnameHoldingField, index_0, fieldname, index_1, string.Empty, true);
        }

        /// <summary>
        /// the data is always fetched without checking the cycle count
        /// </summary>
        public object GetFieldDataOfField(UMRROutputDataTypes dataType, string fieldnameHoldingField, int index_0, string fieldname, bool checkCycleCount)
        {
            return GetFieldDataOfField(dataType, fieldnameHoldingField, index_0, fieldname, -1, string.Empty, false);
        }

        /// <summary>
        /// default value of checkCycle is true
        /// </summary>
        public object GetFieldDataOfField(UMRROutputDataTypes dataType, string fieldnameHoldingField, int index_0, string fieldname)
        {
            // Forwards with index_1 of -1, no innermost field and the cycle check on.
            return GetFieldDataOfField(dataType, fieldnameHoldingField, index_0, fieldname, -1, string.Empty, true);
        }

        public object GetFieldDataOfField(UMRROutputDataTypes dataType, string fieldnameHoldingField, int index_0, string fieldname, int index_1, string fieldnameOfField)
        {
            // Forwards with the cycle check on.
            return GetFieldDataOfField(dataType, fieldnameHoldingField, index_0, fieldname, index_1, fieldnameOfField, true);
        }

        /// <summary>
        /// gets FieldInfo of parameter (if array at given index or whole array anyway parameter index is needed!!)
        /// </summary>
        /// <param name="dataType">type of info location</param>
        /// <param name="fieldnameHoldingField">field which holds the second field</param>
        /// <param name="index_0">first index to the (holding) array</param>
        /// <param name="fieldname">field to the holding field</param>
        /// <param name="index_1">second index in array (element)</param>
        /// <param name="fieldnameOfField">field which holds infos we want</param>
        /// <returns></returns>
        public object GetFieldDataOfField(UMRROutputDataTypes dataType, string fieldnameHoldingField, int index_0, string fieldname, int index_1, string fieldnameOfField, bool checkCycleCount)
        {
            // Resolves a nested field path and reads it through GetData on every call. The key
            // joins all path parts, so each path and index combination gets its own cached offset.
            int cycleCount;
            string dictKey = fieldnameHoldingField + "_" + index_0.ToString() + "_" + fieldname + "_" + index_1.ToString() + "_" + fieldnameOfField;
            // This also registers the holding field under its own key and reserves a pool buffer
            // for its size.
            FieldDataInfo holdingFieldDataInfo = GetFieldDataInfo(dataType, fieldnameHoldingField, index_0);

            if (!fieldDataInfoList[dataType].ContainsKey(dictKey))
            {//not available yet?!

                // The inner offset is relative to the holding element type, so the holding field's
                // absolute offset is added to it.
                FieldDataInfo currentField = CreateFieldDataInfo(holdingFieldDataInfo.FieldType, fieldname);
                currentField.Offset += holdingFieldDataInfo.Offset;

                // index_0 selects an element of the holding array; 0 and negative indices leave
                // the first element.
                if (index_0 > 0)
                    currentField.Offset += (holdingFieldDataInfo.Length * index_0);

                if (index_1 >= 0 && fieldnameOfField != string.Empty)
                {
                    // Example: GetNrOfStepsFreqsAntsOfSeqChannel with chip 1 and seq 2 adds the
                    // holding element size once, the sequence element size twice, and the offset
                    // of u16_nof_steps inside the sequence element.
                    FieldDataInfo fieldnameOfFieldHolder = CreateFieldDataInfo(currentField.FieldType, fieldnameOfField);

                    fieldnameOfFieldHolder.Offset += currentField.Offset + currentField.Length * index_1;

                    fieldDataInfoList[dataType].Add(dictKey, fieldnameOfFieldHolder);
                }
                else
                {
                    if (index_1 > 0)
                    {
                        currentField.Offset += (currentField.Length * index_1);
                        fieldDataInfoList[dataType].Add(dictKey, currentField);
                    }
                    else
                    {
                        fieldDataInfoList[dataType].Add(dictKey, currentField);
                    }
                }
            }

            FieldDataInfo tempFieldInfo = fieldDataInfoList[dataType][dictKey];

            // Unlike GetFieldData, this does not check the cycle count first; the pool buffer for
            // this Length receives the bytes.
            cycleCount = dllGetData(pInterface, allocatedUnmanagedMemory[tempFieldInfo.Length], dataType, tempFieldInfo.Offset, tempFieldInfo.Length);

            // update structure, if the function call succeeded (cycleCount > 0)
            if (!checkCycleCount || cycleCount >= 0 && tempFieldInfo.CycleCountOfLastUpdate != cycleCount)
            {
                // && binds tighter than ||: without the cycle check the value is always
                // re-marshaled, even after a negative GetData result, and with it only a valid new
                // count refreshes Data.
                tempFieldInfo.CycleCountOfLastUpdate = cycleCount;
                // The value is copied out right away because the pool buffer is shared by every
                // field of the same size.
                tempFieldInfo.Data = Marshal.PtrToStructure(allocatedUnmanagedMemory[tempFieldInfo.Length], tempFieldInfo.FieldType);
            }
            return tempFieldInfo.Data;
        }

        /// <summary>
        /// Gets the data block information of a specific field in a struct with given parameter
        /// the data itself is fetched and the needed information is updated (like pointers to memory, address of the field, etc)
        /// </summary>
        /// <param name="dataType">to load the values which is holding the data block (like LaborData, Detection Data, etc.)</param>
        /// <param name="fieldname">the field which should be returned / loaded from the datablock</param>
        /// <param name="index_0">if the field is already an array you have to give an index (otherwise ignored) at which the value will be returned</param>
        /// <returns></returns>
        public object GetFieldData(UMRROutputDataTypes dataType, string fieldname, int index_0)
        {

            // Returns null if reading the cycle count throws, for example when that export is
            // missing. Returns the cached value while the count is unchanged, and otherwise
            // fetches one Length-sized value.
            int cycleCount;

            //get field info
            FieldDataInfo tempFieldInfo = GetFieldDataInfo(dataType, fieldname, index_0);

            //check CycleCount BEFORE

            try
            {
                cycleCount = dllGetCurrentCycleCount(pInterface);
            }
            catch
            {
                return null;
            }

            if (tempFieldInfo.CycleCountOfLastUpdate == cycleCount)
            {
                // cycleCount is the same so old value is fine --> no new loading needed
                return tempFieldInfo.Data;
            }
            //get unmanaged data
            if (tempFieldInfo.IsArrayElement && index_0 > 0)
            {//with index 0 data is it at the same offset
                // For array fields a positive index moves by whole elements: element size 2 and
                // index 5 read at Offset + 10.
                cycleCount = dllGetData(pInterface, allocatedUnmanagedMemory[tempFieldInfo.Length], dataType, tempFieldInfo.Offset + tempFieldInfo.Length * index_0, tempFieldInfo.Length);
            }
            else
            {
                cycleCount = dllGetData(pInterface, allocatedUnmanagedMemory[tempFieldInfo.Length], dataType, tempFieldInfo.Offset, tempFieldInfo.Length);
            }

            // update structure, if the function call suceeded (cycleCount > 0)
            if (cycleCount >= 0 && tempFieldInfo.CycleCountOfLastUpdate != cycleCount)
            {
                tempFieldInfo.CycleCountOfLastUpdate = cycleCount;
                tempFieldInfo.Data = Marshal.PtrToStructure(allocatedUnmanagedMemory[tempFieldInfo.Length], tempFieldInfo.FieldType);
            }
            return tempFieldInfo.Data;
        }

        /// <summary>
        /// checks if the fielInfo was already stored. If not create a new one, if possible and return it. If allready stored return the info as soon as the data is fetched
        /// </summary>
        /// <param name="dataType">to load the values which is holding the data block (like LaborData, Detection Data, etc.)</param> 
        /// <param name="fieldname">the field which should be returned / loaded from the datablock</param>
        /// <param name="index_0">if the field is already an array you have to give an index (otherwise ignored) at which the value will be returned</param>
        /// <returns></returns>
        private FieldDataInfo GetFieldDataInfo(UMRROutputDataTypes dataType, string fieldname, int index_0)
        {
            // Caches array fields under fieldname_index when the index is at least 0, and other
            // fields under the plain fieldname. A plain entry is then returned for any index
            // without an indexed entry, and offsets are stored without the index, which callers
            // add.
            CheckDataType(dataType);

            string dictKeyWithIndex = fieldname + "_" + index_0.ToString();

            if (!fieldDataInfoList[dataType].ContainsKey(fieldname) && !fieldDataInfoList[dataType].ContainsKey(dictKeyWithIndex))
            {
                FieldDataInfo newField = CreateFieldDataInfo(dataType, fieldname);
                if (newField.IsArrayElement && index_0 >= 0)
                {
                    fieldDataInfoList[dataType].Add(dictKeyWithIndex, newField);
                    return fieldDataInfoList[dataType][dictKeyWithIndex];
                }
                else
                {
                    fieldDataInfoList[dataType].Add(fieldname, newField);
                    return fieldDataInfoList[dataType][fieldname];
                }

            }
            else
            {

                if (fieldDataInfoList[dataType].ContainsKey(dictKeyWithIndex))
                {
                    return fieldDataInfoList[dataType][dictKeyWithIndex];
                }
                else
                {
                    return fieldDataInfoList[dataType][fieldname];
                }
            }
        }

        /// <summary>
        /// For an array field, FieldType and Length describe one element. On any exception, such as
        /// an unknown field or a null type, the error is reported and the partly filled info is
        /// returned, possibly with a null Data.
        /// </summary>
        private FieldDataInfo CreateFieldDataInfo(Type type, string fieldname)
        {
            FieldDataInfo retVal = new FieldDataInfo();
            try
            {
                retVal.Offset = (int)Marshal.OffsetOf(type, fieldname);
                Type fiType = type.GetField(fieldname).FieldType;

                if (fiType.IsArray)
                {
                    retVal.FieldType = fiType.GetElementType();

                    retVal.IsArrayElement = true;
                    retVal.Length = Marshal.SizeOf(retVal.FieldType);
                }
                else
                {
                    retVal.IsArrayElement = false;
                    retVal.FieldType = fiType;
                    retVal.Length = Marshal.SizeOf(retVal.FieldType);
                }

                // Reserves the pool buffer before the first read, because the readers index
                // allocatedUnmanagedMemory by Length.
                AllocateMemory(retVal.Length);

                // Default instance that is returned until a first fetch replaces it.
                retVal.Data = Activator.CreateInstance(retVal.FieldType);
            }
            catch (Exception e)
            {
                ErrorManager.Instance.HandleError("Could not create field info (" + "fieldname: " + fieldname + ")\nException: " + e.Message, SwitchLevel.Error);
            }


            return retVal;
        }

        /// <summary>
        /// do allocate new memory only for types we'll access at once
        /// </summary>
        /// <param name="length"></param>
        private void AllocateMemory(int length)
        {
            // Buffers are keyed only by byte count, so two field types of equal size share one
            // buffer.
            if (!allocatedUnmanagedMemory.ContainsKey(length))
            {//don't allocate more than once for the same type!
                IntPtr tempMemory = Marshal.AllocHGlobal(length);
                allocatedUnmanagedMemory.Add(length, tempMemory);
            }
        }

        /// <summary>
        /// Creates the field info of the requested field
        /// </summary>
        /// <param name="dataType">type of the requested struct in the dll</param>
        /// <param name="fieldname">type of the requested field in the struct</param>
        /// <returns>datablock field information of the given field</returns>
        private FieldDataInfo CreateFieldDataInfo(UMRROutputDataTypes dataType, string fieldname)
        {
            // Maps each output data type to its managed struct; input, laboratory, port and
            // extra-target types leave the type null, and the lookup then fails and is reported in
            // the Type overload.
            Type type = null;

            switch (dataType)
            {
                case UMRROutputDataTypes.PLLData:
                    type = typeof(SmartFrame.Modules.DataPro.UMRR.PLL_OUTPUT);
                    break;

                case UMRROutputDataTypes.DetectionData:
                    type = typeof(SmartFrame.Modules.DataPro.UMRR.DETECTION_OUTPUT);
                    break;

                case UMRROutputDataTypes.TrackingData:
                    type = typeof(SmartFrame.Modules.DataPro.UMRR.TRACKING_OUTPUT);
                    break;

                case UMRROutputDataTypes.PlotLineData:
                    type = typeof(SmartFrame.Modules.DataPro.UMRR.DEBUG_PLOTLINES_DATA2);
                    break;

                case UMRROutputDataTypes.DetectionData2DFFT:
                    type = typeof(SmartFrame.Modules.DataPro.UMRR.DETECTION_OUTPUT_2DFFT);
                    break;

                default:
                    break;
            }
            return CreateFieldDataInfo(type, fieldname);

        }

        //DLL Interface functions
        public bool GetAntennaInfoCountValue(UMRROutputDataTypes dataType, string fieldname, ref ushort countValue, int iVirtualSensor, int iTxBeam)
        {
            // Supports only 2D-FFT output; the element index in as_RxAntInfo is iVirtualSensor +
            // iTxBeam, so 1 and 2 give 3, and the unboxing cast requires the field to be a ushort.
            if (dataType == UMRROutputDataTypes.DetectionData2DFFT)
            {
                int index = iVirtualSensor + iTxBeam;
                countValue = (ushort)GetFieldDataOfField(dataType, "as_RxAntInfo", index, fieldname);
                return true;
            }
            return false;
        }

        public bool GetCountValue<T>(UMRROutputDataTypes dataType, string fieldname, ref T countValue, int iVirtualSensor)
        {
            // Forwards with beam, ramp and sequence 0.
            return this.GetCountValue(dataType, fieldname, ref countValue, iVirtualSensor, 0, 0, 0);
        }

        public bool GetCountValue<T>(UMRROutputDataTypes dataType, string fieldname, ref T countValue, int iVirtualSensor, int iTxBeam)
        {
            return this.GetCountValue(dataType, fieldname, ref countValue, iVirtualSensor, iTxBeam, 0, 0);
        }

        public bool GetCountValue<T>(UMRROutputDataTypes dataType, string fieldname, ref T countValue, int iVirtualSensor, int iTxBeam, int iSequence)
        {
            // Forwards with ramp 0.
            return this.GetCountValue(dataType, fieldname, ref countValue, iVirtualSensor, iTxBeam, 0, iSequence);
        }

        /// <summary>
        /// Returns false for any data type other than 2D-FFT output and when the read yields null.
        /// </summary>
        public bool GetCountValue<T>(UMRROutputDataTypes dataType, string fieldname, ref T countValue, int iVirtualSensor, int iTxBeam, int iRamp, int iSequence)
        {
            if (dataType == UMRROutputDataTypes.DetectionData2DFFT)
            {
                // Flat index iVirtualSensor*3 + iTxBeam*3 + iRamp*1024 + iSequence: sensor 1, beam
                // 0, ramp 0 and sequence 2 give 5, which GetFieldData turns into an element
                // offset.
                int index = iVirtualSensor * 3 + iTxBeam * 3 + iRamp * 1024 + iSequence;
                object valueObject = GetFieldData(dataType, fieldname, index);
                if (valueObject == null)
                {
                    return false;
                }
                // The unboxing cast requires the stored value to be exactly of type T.
                countValue = (T)valueObject;
                return true;
            }
            return false;
        }

        public bool GetCountValue(UMRROutputDataTypes dataType, string fieldname, ref ushort countValue, int iVirtualSensor)
        {
            return GetCountValue(dataType, fieldname, ref countValue, iVirtualSensor, 0, 0, 0);
        }

        public bool GetCountValue(UMRROutputDataTypes dataType, string fieldname, ref ushort countValue, int iVirtualSensor, int iTxBeam)
        {
            return GetCountValue(dataType, fieldname, ref countValue, iVirtualSensor, iTxBeam, 0, 0);
        }

        public bool GetCountValue(UMRROutputDataTypes dataType, string fieldname, ref ushort countValue, int iVirtualSensor, int iTxBeam, int iSequence)
        {
            return GetCountValue(dataType, fieldname, ref countValue, iVirtualSensor, iTxBeam, 0, iSequence);
        }

        /// <summary>
        /// Non-generic ushort version of the generic overload, with the same index rule.
        /// </summary>
        public bool GetCountValue(UMRROutputDataTypes dataType, string fieldname, ref ushort countValue, int iVirtualSensor, int iTxBeam, int iRamp, int iSequence)
        {
            if (dataType == UMRROutputDataTypes.DetectionData2DFFT)
            {
                int index = iVirtualSensor * 3 + iTxBeam * 3 + iRamp * 1024 + iSequence;
                object valueObject = GetFieldData(dataType, fieldname, index);
                if (valueObject == null)
                {
                    return false;
                }
                countValue = (ushort)valueObject;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Picks the GetDataEx binding and byte size from the structure ID: time domain as short (2
        /// bytes per value), magnitudes, thresholds, noise and clutter as float (4), complex
        /// spectra as two floats (8) and RFFTiq as four floats (16). For example, 256 complex
        /// values pass 2048 bytes.
        /// </summary>
        public bool GetDataValues2DFFT(object values, int valuesCount, DetectionOutput2DFFT_StructureIDs structID, params int[] indices)
        {
            int ret = 0; ;
            switch (structID)
            {
                case DetectionOutput2DFFT_StructureIDs.TimeDomain:
                    // In the short and real-float groups, a values array of another type skips the
                    // call, and ret stays 0.
                    if (values is short[])
                    {
                        ret = dllGetDataExShort(pInterface, (short[])values, UMRROutputDataTypes.DetectionData2DFFT, (int)structID, indices, indices.Length, valuesCount, valuesCount * 2);
                    }
                    break;
                case DetectionOutput2DFFT_StructureIDs.MagnitudeDBF:
                case DetectionOutput2DFFT_StructureIDs.ThresholdDBF:
                case DetectionOutput2DFFT_StructureIDs.NoiseDBF:
                case DetectionOutput2DFFT_StructureIDs.MagnitudeVFFT:
                case DetectionOutput2DFFT_StructureIDs.NoiseVFFT:
                case DetectionOutput2DFFT_StructureIDs.ThresholdVFFT:
                case DetectionOutput2DFFT_StructureIDs.MagnitudeDetSpecVFFT:
                case DetectionOutput2DFFT_StructureIDs.NoiseDetSpecVFFT:
                case DetectionOutput2DFFT_StructureIDs.ThresholdDetSpecVFFT:
                case DetectionOutput2DFFT_StructureIDs.StatClutterDBF:
                case DetectionOutput2DFFT_StructureIDs.StatClutterVFFT:
                case DetectionOutput2DFFT_StructureIDs.StatClutterDetSpecVFFT:
                case DetectionOutput2DFFT_StructureIDs.TranspThresholdDBF:
                case DetectionOutput2DFFT_StructureIDs.TranspThresholdVFFT:
                case DetectionOutput2DFFT_StructureIDs.TranspThresholdDetSpecVFFT:
                case DetectionOutput2DFFT_StructureIDs.TranspMagnitudeDBF:
                case DetectionOutput2DFFT_StructureIDs.TranspMagnitudeVFFT:
                case DetectionOutput2DFFT_StructureIDs.TranspMagnitudeDetSpecVFFT:
                case DetectionOutput2DFFT_StructureIDs.TranspStatClutterDBF:
                case DetectionOutput2DFFT_StructureIDs.TranspStatClutterVFFT:
                case DetectionOutput2DFFT_StructureIDs.TranspStatClutterDetSpecVFFT:
                case DetectionOutput2DFFT_StructureIDs.Noise2DBF:
                case DetectionOutput2DFFT_StructureIDs.Noise2VFFT:
                case DetectionOutput2DFFT_StructureIDs.Noise2DetSpecVFFT:
                    if (values is float[])
                    {
                        ret = dllGetDataExFloat(pInterface, (float[])values, UMRROutputDataTypes.DetectionData2DFFT, (int)structID, indices, indices.Length, valuesCount, valuesCount * sizeof(float));
                    }
                    break;
                case DetectionOutput2DFFT_StructureIDs.RFFT:
                case DetectionOutput2DFFT_StructureIDs.VFFT:
                case DetectionOutput2DFFT_StructureIDs.DBF:
                case DetectionOutput2DFFT_StructureIDs.RxAntCorrVFFT:
                case DetectionOutput2DFFT_StructureIDs.MSRFFT:
                case DetectionOutput2DFFT_StructureIDs.VFFTin:
                case DetectionOutput2DFFT_StructureIDs.TranspVFFT:
                case DetectionOutput2DFFT_StructureIDs.TranspDBF:
                case DetectionOutput2DFFT_StructureIDs.TranspRxAntCorrVFFT:
                    // These cases cast values directly, so another array type throws
                    // InvalidCastException.
                    ret = dllGetDataExFloat(pInterface, (float[])values, UMRROutputDataTypes.DetectionData2DFFT, (int)structID, indices, indices.Length, valuesCount, valuesCount * sizeof(float) * 2);
                    break;
                case DetectionOutput2DFFT_StructureIDs.RFFTiq:
                    ret = dllGetDataExFloat(pInterface, (float[])values, UMRROutputDataTypes.DetectionData2DFFT, (int)structID, indices, indices.Length, valuesCount, valuesCount * sizeof(float) * 4);
                    break;
                // Unknown IDs return false without calling the library.
                default:
                    return false;
            }
            return ret == 0;
        }

        /// <summary>
        /// Checks if the dictionary is already created for dataType otherwise create it first
        /// </summary>
        /// <param name="dataType">type wich is checked</param>
        private void CheckDataType(UMRROutputDataTypes dataType)
        {
            // Creates the per-type key table on first use; every lookup helper calls this before
            // indexing fieldDataInfoList.
            if (!fieldDataInfoList.ContainsKey(dataType))
            {
                fieldDataInfoList.Add(dataType, new Dictionary<string, FieldDataInfo>());
            }
        }

        /// <summary>
        /// Check if the assessed channel data indices are valid wrt required maximum
        /// </summary>
        /// <param name="chip">index of chip information (always 0)</param>
        /// <param name="seq">index of sequence</param>
        /// <param name="freq">index of frequency</param>
        /// <param name="ant">index of antenna</param>
        /// <param name="iOrQ">index 0-I ,1-Q</param>
        private bool CheckIndices(int chip, int seq, int freq, int ant, int iOrQ)
        {
            //Check ranges
            if (chip < 0 || chip > 2)
            {
                return false;
            }
            if (seq < 0 || seq > 3)
            {
                return false;
            }
            if (freq < 0 || freq > 5)
            {
                return false;
            }
            if (ant < 0 || ant > 12)
            {
                return false;
            }
            if (iOrQ < 0 || iOrQ > 1)
            {
                return false;
            }
            // Reached only for chip 0 to 2, seq 0 to 3, freq 0 to 5, ant 0 to 12 and iOrQ 0 or 1,
            // all inclusive.
            return true;
        }

        /// <summary>
        /// makes sure the channel data is instantiated
        /// </summary>
        public void CheckChannelData(ref PC_CHANNEL_DATA_STRUCT[] channelData)
        {
            // Guarantees a one-element array at every level down to as_Ant, so callers can index
            // [0] without null checks; existing arrays are kept even when larger.
            if (channelData == null)
            {
                channelData = new PC_CHANNEL_DATA_STRUCT[1];
            }
            if (channelData[0].as_Seq == null)
            {
                channelData[0].as_Seq = new PC_CHANNEL_SEQ[1];
            }
            if (channelData[0].as_Seq[0].as_Freq == null)
            {
                channelData[0].as_Seq[0].as_Freq = new PC_CHANNEL_FREQ[1];
            }
            if (channelData[0].as_Seq[0].as_Freq[0].as_Ant == null)
            {
                channelData[0].as_Seq[0].as_Freq[0].as_Ant = new PC_CHANNEL_DATA[1];
            }
        }

        public void CheckChannelData(ref PC_FREQ_SPECTRUM_DATA_STRUCT[] channelData)
        {
            // Same guarantee for spectrum data, down to as_Ant.
            if (channelData == null)
            {
                channelData = new PC_FREQ_SPECTRUM_DATA_STRUCT[1];
            }
            if (channelData[0].as_Seq == null)
            {
                channelData[0].as_Seq = new PC_FREQ_SPECTRUM_SEQ[1];
            }
            if (channelData[0].as_Seq[0].as_Freq == null)
            {
                channelData[0].as_Seq[0].as_Freq = new PC_FREQ_SPECTRUM_FREQ[1];
            }
            if (channelData[0].as_Seq[0].as_Freq[0].as_Ant == null)
            {
                channelData[0].as_Seq[0].as_Freq[0].as_Ant = new PC_FREQ_SPECTRUM_DATA[1];
            }
        }

        public void CheckChannelData(ref PC_DETECTION_MAGNITUDE[] channelData)
        {
            // Magnitude data needs only the chip and sequence levels.
            if (channelData == null)
            {
                channelData = new PC_DETECTION_MAGNITUDE[1];
            }
            if (channelData[0].as_Seq == null)
            {
                channelData[0].as_Seq = new PC_DETECTION_SEQ[1];
            }
        }

        /// <summary>
        /// Reads the three count fields of sequence seq of chip chip from the given
        /// detection-output field, each with its own GetData call; the casts require these fields
        /// to be ushort.
        /// </summary>
        public void GetNrOfStepsFreqsAntsOfSeqChannel(ref PC_CHANNEL_SEQ channelData, string fieldName, int chip, int seq)
        {
            channelData.u16_nof_steps = (ushort)GetFieldDataOfField(UMRROutputDataTypes.DetectionData, fieldName, chip, "as_Seq", seq, "u16_nof_steps");
            channelData.u16_nof_freq = (ushort)GetFieldDataOfField(UMRROutputDataTypes.DetectionData, fieldName, chip, "as_Seq", seq, "u16_nof_freq");
            channelData.u16_nof_ant = (ushort)GetFieldDataOfField(UMRROutputDataTypes.DetectionData, fieldName, chip, "as_Seq", seq, "u16_nof_ant");
        }

        /// <summary>
        /// Same three reads, into a spectrum sequence struct.
        /// </summary>
        public void GetNrOfStepsFreqsAntsOfSeqChannel(ref PC_FREQ_SPECTRUM_SEQ channelData, string fieldName, int chip, int seq)
        {
            channelData.u16_nof_steps = (ushort)GetFieldDataOfField(UMRROutputDataTypes.DetectionData, fieldName, chip, "as_Seq", seq, "u16_nof_steps");
            channelData.u16_nof_freq = (ushort)GetFieldDataOfField(UMRROutputDataTypes.DetectionData, fieldName, chip, "as_Seq", seq, "u16_nof_freq");
            channelData.u16_nof_ant = (ushort)GetFieldDataOfField(UMRROutputDataTypes.DetectionData, fieldName, chip, "as_Seq", seq, "u16_nof_ant");
        }
    }
}
