/*
 * Keeps one shared in-memory database of interface instruction definitions and per-bus device
 * registrations, and stores that database as JSON next to the interface copies. When the type is
 * first used, it loads the REST and section caches. If loading fails, it rebuilds the section data
 * from every interface folder already copied under Interfaces and saves it again. Registering an
 * interface copies its files into a folder named after its ID and version, then parses the content
 * files by extension into Sections keyed by section key, instruction key, interface ID and
 * version, with one dimension record per section. Lookups by bus use the interface IDs and
 * versions registered for that bus. Most accessors serialize through dbGate, and the public Set
 * methods rewrite both cache files on each call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using SmartFrame.App.Manager;
using SmartFrame.App.Module.IO;
using SmartFrame.Basic;
using static SmartFrame.Basic.SMSInterfaceUtils;
using SmartFrame.Modules.View.SMSCommand;

using Resources = SmartFrame.Modules.DataPro.Commander.Properties.Resources;

namespace SmartFrame.Modules.DataPro.Commander
{
    public class InterfaceCommander
    {
        /// <summary>
        /// Relative root for the copied interface folders (one subfolder per interface) and for the
        /// cache file; the static constructor scans only subdirectories here, so the cache file
        /// itself is never loaded as an interface.
        /// </summary>
        internal const string ifcSourceDataDir = "Interfaces";
        private const string CacheName = ifcSourceDataDir + "\\SectionDB.dat";
        /// <summary>
        /// Name given to a top-level interface file when it is copied; loadInterface only accepts a
        /// folder that contains a file with this name.
        /// </summary>
        private const string ifcRefName = "Main.interface";

        /// <summary>
        /// With IgnoreSerializableAttribute false, Json.NET serializes [Serializable] types by
        /// their fields, private ones included, so the private dictionaries nested in Section,
        /// SectionDim and VersionedValue reach the cache file; TypeNameHandling.None writes no type
        /// names.
        /// </summary>
        private static readonly JsonSerializerSettings cacheSettings = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { IgnoreSerializableAttribute = false },
            TypeNameHandling = TypeNameHandling.None
        };

        public static InterfaceCommander Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Builds a new tag on each read, with Major 1 and InitializedFields 7 set through the
        /// BASIS_STATUS_TAG view; lookups made with it only match entries stored under major
        /// version 1.
        /// </summary>
        private static VERSION_STATUS_TAG DefaultVersion
        {
            get
            {
                VERSION_STATUS_TAG version = new VERSION_STATUS_TAG() { Major = 1 };
                ((BASIS_STATUS_TAG)version).InitializedFields = 7;
                return version;
            }
        }

        /// <summary>
        /// Static field initializers run before the static constructor body, so this instance
        /// exists when the constructor locks its dbGate.
        /// </summary>
        private static InterfaceCommander instance = new();

        static InterfaceCommander()
        {
            // Assigned before loadCache and saveCache, which both call into RESTManager.Instance.
            RESTManager.instance = new RESTManager();
            lock (instance.dbGate)
            {
                // A false result means the REST cache or SectionDB.dat could not be loaded; the
                // section data is then rebuilt from each Interfaces subfolder holding a
                // Main.interface and written back, so the next start can use the cache.
                if (!instance.loadCache())
                {
                    // An exception stops the folder scan early, but whatever was loaded up to that
                    // point is still saved below.
                    try
                    {
                        string ifcSourceDir = FileUtil.GetAbsolutePath(ifcSourceDataDir);
                        if (Directory.Exists(ifcSourceDir))
                        {
                            foreach (string d in Directory.GetDirectories(ifcSourceDir))
                                instance.loadInterface(d);
                        }
                    }
                    catch
                    {
                        // Do nothing.
                    }
                    instance.saveCache();
                }
            }
            // Hands the batch command layer its signature lookup; GetCommandSignatueAndType is
            // reached only through this delegate.
            UATBatchCommand.SignatureProvider = instance.GetCommandSignatueAndType;

        }

        private InterfaceCommander() { }

        /// <summary>
        /// Section key to Section; this is the only dictionary written to SectionDB.dat, while
        /// HWStatus and HWProtocol exist only at runtime and are keyed by bus number.
        /// </summary>
        private Dictionary<int, Section> SectionsDB = new Dictionary<int, Section>();
        private Dictionary<int, DeviceFacade> HWStatus = new Dictionary<int, DeviceFacade>();
        private Dictionary<int, ApplicationProtocolType> HWProtocol = new Dictionary<int, ApplicationProtocolType>();

        /// <summary>
        /// Monitor locks are reentrant, so methods that take dbGate and then call other locking
        /// methods (GetSupported calling GetInstructionValues) do not block themselves.
        /// </summary>
        internal object dbGate = new object();

        /// <summary>
        /// Returns false for an empty name, for a folder without top-level *.interface files, or at
        /// the first file that fails; files registered before that failure stay in memory, but the
        /// cache is only saved when all files succeed.
        /// </summary>
        public bool RegisterInterfaces(string dirName)
        {
            lock (dbGate)
            {
                if (string.IsNullOrEmpty(dirName))
                    return false;
                dirName = FileUtil.GetAbsolutePath(dirName);
                string[] files = Directory.GetFiles(dirName, "*.interface", SearchOption.TopDirectoryOnly);
                if (files.Length == 0)
                    return false;
                foreach (string path in files)
                {
                    if (!registerInterface(path))
                        return false;
                }
                saveCache();
                return true;
            }
        }

        /// <summary>
        /// Decides from the dimension entries, not the instruction entries; for example, with
        /// minMajor 2 and maxMajor 3, stored majors {1, 4} give false and {1, 3} give true.
        /// </summary>
        public bool IsRegistered(InterfaceID ifcID, int minMajor = 0, int maxMajor = Int32.MaxValue)
        {
            if (!(SectionsDB?.Any() ?? false))
                return false;

            foreach (Section s in SectionsDB.Values)
            {
                Dictionary<InterfaceID, int[]> vs = s.GetSupportedVersions();
                if (vs.ContainsKey(ifcID) && vs[ifcID] != null)
                {
                    foreach (int v in vs[ifcID])
                    {
                        if ((v >= minMajor) && (v <= maxMajor))
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Null when the section is unknown, the instruction has no entry for this interface, or
        /// the version has no matching major and minor; see VersionedValue.Get for the minor
        /// fallback.
        /// </summary>
        public InstructionValues? GetInstructionValues(int sectionKey, int key, InterfaceID ifc,
            VERSION_STATUS_TAG version)
        {
            InstructionValues? instrValues;
            lock (dbGate)
            {
                Section s = getSection(sectionKey);
                instrValues = s?.GetInstructionValues(key, ifc, version);
            }
            return instrValues;
        }

        /// <summary>
        /// Each call rewrites both the REST and the section cache files.
        /// </summary>
        public void SetInstructionValues(InstructionValues instrValues, int sectionKey, int key,
            InterfaceID ifc, VERSION_STATUS_TAG version)
        {
            lock (dbGate)
            {
                setInstructionValues(instrValues, sectionKey, key, ifc, version);
                saveCache();
            }
        }

        public Dimension? GetDimension(int sectionKey, InterfaceID ifc, VERSION_STATUS_TAG version)
        {
            Dimension? dim;
            lock (dbGate)
            {
                SectionDim sd = getSectionDim(sectionKey);
                dim = sd?.GetDimension(ifc, version);
            }
            return dim;
        }

        /// <summary>
        /// Like SetInstructionValues, each call rewrites both cache files.
        /// </summary>
        public void SetDimension(Dimension dim, int sectionKey, InterfaceID ifc, VERSION_STATUS_TAG version)
        {
            lock (dbGate)
            {
                setDimension(dim, sectionKey, ifc, version);
                saveCache();
            }
        }

        /// <summary>
        /// Removing a bus that was never registered changes nothing.
        /// </summary>
        public void UnregisterDevice(int bus)
        {
            lock (dbGate)
            {
                HWStatus.Remove(bus);
                HWProtocol.Remove(bus);
            }
        }

        /// <summary>
        /// The first call for a bus creates a DeviceFacade that already holds ifcUndefined with
        /// DefaultVersion; later calls for the same interface replace its version.
        /// </summary>
        public void RegisterDevice(int bus, InterfaceID ifcID, VERSION_STATUS_TAG version)
        {
            lock (dbGate)
            {
                if (!HWStatus.ContainsKey(bus))
                    HWStatus[bus] = new InterfaceCommander.DeviceFacade();
                HWStatus[bus].Set(ifcID, version);
            }
        }

        /// <summary>
        /// Builds interface ID to (instruction key to values) for one section; a bus without a
        /// DeviceFacade is queried as ifcUndefined with DefaultVersion, and interfaces that produce
        /// no values are left out of the result.
        /// </summary>
        public Dictionary<InterfaceID, Dictionary<int, InstructionValues>> GetSupported(int bus, int sectionKey)
        {
            var signatures = new Dictionary<InterfaceID, Dictionary<int, InstructionValues>>();

            lock (dbGate)
            {
                int[] keys = getSection(sectionKey)?.GetSupportedKeys();
                // An unknown section, or a section with no instructions, returns an empty
                // dictionary.
                if (keys == null || !keys.Any())
                    return signatures;
                DeviceFacade df = getDevice(bus);
                // The interface keys are copied into a new list, so the loop runs over a snapshot
                // of the facade's keys.
                List<InterfaceID> iFrom = df == null ? new() { InterfaceID.ifcUndefined } : new(df.Interfaces);
                foreach (InterfaceID ifc in iFrom)
                {
                    VERSION_STATUS_TAG version = df?.Version(ifc) ?? DefaultVersion;
                    foreach (int k in keys)
                    {
                        InstructionValues? instrSignature = GetInstructionValues(sectionKey, k, ifc, version);
                        if (instrSignature != null && instrSignature.HasValue)
                        {
                            if (!signatures.ContainsKey(ifc))
                                signatures[ifc] = new Dictionary<int, InstructionValues> { { k, instrSignature.Value } };
                            else
                                signatures[ifc][k] = instrSignature.Value;
                        }
                    }
                }
            }
            return signatures;
        }

        /// <summary>
        /// Returns the first hit while enumerating the device's interfaces; since every
        /// DeviceFacade holds ifcUndefined, entries stored under that ID are candidates for
        /// registered devices too.
        /// </summary>
        public InstructionValues? GetSignature(int bus, int sectionKey, int key)
        {
            lock (dbGate)
            {
                DeviceFacade df = getDevice(bus);
                if (df == null)
                    return GetInstructionValues(sectionKey, key, InterfaceID.ifcUndefined, InterfaceCommander.DefaultVersion);

                foreach (InterfaceID ifcID in df.Interfaces)
                {
                    InstructionValues? instrSignature = GetInstructionValues(sectionKey, key, ifcID, df.Version(ifcID));
                    if (instrSignature != null && instrSignature.HasValue)
                        return instrSignature;
                }
            }
            return null;
        }

        /// <summary>
        /// Needs both a signature and a dimension, otherwise returns null; the tuple holds
        /// Signature, DataType, Dim, Max0 and Max1 in that order.
        /// </summary>
        private Tuple<UInt32, byte, byte, ushort, ushort> GetCommandSignatueAndType(int bus, int sectionKey, int key)
        {
            InstructionValues? instrValues = GetSignature(bus, sectionKey, key);
            if (!instrValues.HasValue)
                return null;

            // Two int arguments select the bus/sectionKey overload below, not the
            // interface/version one.
            Dimension? dim = GetDimension(bus, sectionKey);
            if (!dim.HasValue)
                return null;

            return new(instrValues.Value.Signature, instrValues.Value.DataType, dim.Value.Dim, dim.Value.Max0, dim.Value.Max1);
        }

        /// <summary>
        /// Uses the same fallback as GetSignature: without a facade it queries ifcUndefined with
        /// DefaultVersion, otherwise it returns the first interface whose dimension is found.
        /// </summary>
        public Dimension? GetDimension(int bus, int sectionKey)
        {
            lock (dbGate)
            {
                DeviceFacade df = getDevice(bus);
                if (df == null)
                    return GetDimension(sectionKey, InterfaceID.ifcUndefined, InterfaceCommander.DefaultVersion);

                foreach (InterfaceID ifcID in df.Interfaces)
                {
                    Dimension? dim = GetDimension(sectionKey, ifcID, df.Version(ifcID));
                    if (dim != null && dim.HasValue)
                        return dim;
                }
            }
            return null;
        }

        internal DeviceFacade getDevice(int bus)
        {
            lock (dbGate)
            {
                // Null when the bus was never registered or has been unregistered.
                return HWStatus.ContainsKey(bus) ? HWStatus[bus] : null;
            }
        }

        public bool RegisterDevice(int bus, ApplicationProtocolType appProtocol)
        {
            lock (dbGate)
            {
                // Only these three protocols are stored; any other value leaves an existing entry
                // unchanged and returns false.
                switch (appProtocol)
                {
                    case ApplicationProtocolType.SMSR994S:
                    case ApplicationProtocolType.SMSR994H:
                    case ApplicationProtocolType.RESTMsg:
                        HWProtocol[bus] = appProtocol;
                        return true;
                }
                return false;
            }
        }

        public ApplicationProtocolType GetProtocol(int bus)
        {
            lock (dbGate)
            {
                // Undefined for a bus without a stored protocol.
                return HWProtocol.ContainsKey(bus) ? HWProtocol[bus] : ApplicationProtocolType.Undefined;
            }
        }

        private bool registerInterface(string path)
        {
            // Copies the interface into its versioned folder, then loads from that copy; a null
            // folder from a failed copy makes loadInterface return false.
            return loadInterface(takeOverInterface(path));
        }

        private string takeOverInterface(string path, string targetDirectory = null)
        {
            // Parses and checks the header before copying anything, so an unreadable file or an
            // unsupported format major copies nothing and returns null.
            InterfaceDefinition Ifc = InterfaceParse(GetDefinitions(path));
            if (Ifc == null)
            {
                ErrorManager.Error(Resources.err_InvalidInterfaceFormat + ": " + path);
                return null;
            }
            if ((Ifc.FormatVersion.Major < VersionUtil.MajorVersion(InterfaceDefinition.MinSupportedFormatVersion)) ||
                (Ifc.FormatVersion.Major > VersionUtil.MajorVersion(InterfaceDefinition.MaxSupportedFormatVersion)))
            {
                ErrorManager.Error($"{Resources.err_InvalidInterfaceFormat}: {string.Format(Resources.err_NotSupportedInterfaceFormat, Ifc.FormatVersion.Major, Ifc.FormatVersion.Minor)}");
                return null;
            }

            string targetName = ifcRefName;
            // For example, ID 5 with version 2.1.0 yields Interfaces\T5_V2.1.0 with the file
            // renamed to Main.interface; nested calls pass the folder in and keep the original
            // file name.
            if (string.IsNullOrEmpty(targetDirectory))
                targetDirectory = FileUtil.GetAbsolutePath(Path.Combine(ifcSourceDataDir, string.Format("T{0}_V{1}.{2}.{3}", ((Int32)Ifc.ID).ToString(), Ifc.Version.Major, Ifc.Version.Minor, Ifc.Version.Patch)));
            else
                targetName = Path.GetFileName(path);
            targetName = Path.Combine(targetDirectory, targetName);

            string ifcSourceDir = Path.GetDirectoryName(path);

            if (!Directory.Exists(targetDirectory))
                Directory.CreateDirectory(targetDirectory);

            // Existing files are never overwritten, so registering the same ID and version again
            // keeps the earlier copies, and loadInterface reads those.
            if (!File.Exists(targetName))
                File.Copy(path, targetName);

            // For each content pattern, only the first file found under the source folder is
            // copied, flattened into the target folder by file name; a nested .interface is taken
            // over into the same folder, and an exception skips only that pattern.
            foreach (string pattern in Ifc.Content)
            {
                try
                {
                    string[] files = Directory.GetFiles(ifcSourceDir, pattern, SearchOption.AllDirectories);
                    if (files.Any())
                    {
                        targetName = Path.Combine(targetDirectory, Path.GetFileName(files[0]));
                        if (!File.Exists(targetName))
                            File.Copy(files[0], targetName);
                        if (".interface".Equals(Path.GetExtension(targetName)))
                            takeOverInterface(files[0], targetDirectory);
                    }
                }
                catch
                {
                    // lets try all configured sub-files
                }
            }
            return targetDirectory;
        }

        /// <summary>
        /// Parses all interface-function definitions in a given folder
        /// </summary>
        /// <param name="dirName">target folder</param>
        /// <returns></returns>
        private bool loadInterface(string dirName)
        {
            // Returns false for a missing folder or a missing Main.interface; once the header is
            // valid it returns true even when no content file matched.
            if (string.IsNullOrEmpty(dirName) || !Directory.Exists(dirName))
                return false;
            string path = Path.Combine(dirName, ifcRefName);
            if (!File.Exists(path))
                return false;

            InterfaceDefinition Ifc = InterfaceParse(GetDefinitions(path));
            if (Ifc == null)
            {
                ErrorManager.Error(Resources.err_InvalidInterfaceFormat + ": " + path);
                return false;
            }
            // Only the major part of the format version is compared against the supported range.
            if ((Ifc.FormatVersion.Major < VersionUtil.MajorVersion(InterfaceDefinition.MinSupportedFormatVersion)) ||
                (Ifc.FormatVersion.Major > VersionUtil.MajorVersion(InterfaceDefinition.MaxSupportedFormatVersion)))
            {
                ErrorManager.Error($"{Resources.err_InvalidInterfaceFormat}: {string.Format(Resources.err_NotSupportedInterfaceFormat, Ifc.FormatVersion.Major, Ifc.FormatVersion.Minor)}");
                return false;
            }

            string ifcSourceDir = Path.GetDirectoryName(path);
            // Content patterns are searched recursively from the folder of Main.interface, and
            // only the first match for each pattern is loaded.
            foreach (string pattern in Ifc.Content)
            {
                try
                {
                    string[] files = Directory.GetFiles(ifcSourceDir, pattern, SearchOption.AllDirectories);
                    if (files.Any())
                        updateIfcDBs(files[0], Ifc);
                }
                catch
                {
                    // can't do anything in these cases as no further action is possible
                }
            }
            return true;
        }

        /// <summary>
        /// parses interface-function definitions of a given interface specification
        /// </summary>
        /// <param name="path">path of a file that contains the interface-function definitions</param>
        /// <param name="Ifc">The interface definition</param>
        private void updateIfcDBs(string path, InterfaceDefinition Ifc)
        {
            // Any exception here is only written to the debug output; entries stored before it
            // remain in the database.
            try
            {
                // only a section must appear in the file
                Dictionary<string, object> cfg = GetDefinitions(path);
                if ((cfg == null) || !cfg.Any())
                    return;

                IList<BaseInstructionDefinition> definitions = null;

                // Unknown extensions reach the code below with no definitions and store nothing.
                switch (Path.GetExtension(path).ToLowerInvariant())
                {
                    case ".param":
                        // The string names the key in the parsed file whose list holds the
                        // definitions.
                        definitions = Parse<ParamDefinition>(Ifc, paramParse, "parameters", cfg);
                        break;
                    case ".status":
                        definitions = Parse<StatusDefinition>(Ifc, statusParse, "status", cfg);
                        break;
                    case ".command":
                        definitions = Parse<CommandDefinition>(Ifc, commandParse, "commands", cfg);
                        break;
                    case ".port":
                        // Compares major and minor with the lowest format version that allows port
                        // files; a port file that passes still stores nothing, because definitions
                        // stays null.
                        if (VersionUtil.VersionMM(Ifc.FormatVersion) < InterfaceDefinition.MinSupportedFormatVersion_Port)
                        {
                            ErrorManager.Warning($"{Resources.err_InvalidInterfaceFormat}: {string.Format(Resources.err_NotSupportedInterfaceFormat, Ifc.FormatVersion.Major, Ifc.FormatVersion.Minor)} {Resources.err_NotSupportedPortContent}");
                            return;
                        }
                        break;
                    case ".interface":
                        // A nested interface is checked like the top one, but its content files
                        // are recorded under the outer Ifc's ID and version, not the nested one's.
                        InterfaceDefinition summaryDef = InterfaceParse(cfg);
                        if (summaryDef == null)
                        {
                            ErrorManager.Error(Resources.err_InvalidInterfaceFormat + ": " + path);
                            return;
                        }
                        if ((summaryDef.FormatVersion.Major < VersionUtil.MajorVersion(InterfaceDefinition.MinSupportedFormatVersion)) ||
                            (summaryDef.FormatVersion.Major > VersionUtil.MajorVersion(InterfaceDefinition.MaxSupportedFormatVersion)))
                        {
                            ErrorManager.Error($"{Resources.err_InvalidInterfaceFormat}: {string.Format(Resources.err_NotSupportedInterfaceFormat, summaryDef.FormatVersion.Major, summaryDef.FormatVersion.Minor)}");
                            return;
                        }
                        if (summaryDef != null)
                        {
                            string ifcSourceDir = Path.GetDirectoryName(path);
                            foreach (string pattern in summaryDef.Content)
                            {
                                try
                                {
                                    string[] files = Directory.GetFiles(ifcSourceDir, pattern, SearchOption.AllDirectories);
                                    if (files.Any())
                                        updateIfcDBs(files[0], Ifc);
                                }
                                catch
                                {
                                    // can't do anything in these cases as no further action is possible
                                }
                            }
                        }
                        return;
                        // additional interface-function detail types should be included here
                }

                // collects available instructions
                bool dimDone = false;
                // The dimension is set once per file, from the section of the first definition
                // only.
                if (definitions != null)
                {
                    foreach (var dec in definitions)
                    {
                        if (!dimDone)
                        {
                            // set dimensions from the interfaces values
                            int dim = dec.Section.Dimensions?.Count ?? 0;
                            // Clamped to 0 through 2: three dimensions give Dim 2 with Max0 and
                            // Max1 from the first two, and a null or empty list gives Dim 0 with
                            // both maxima 0.
                            dim = Math.Min(2, Math.Max(0, dim));
                            var dimension = new InterfaceCommander.Dimension() { Dim = (byte)dim };
                            dimension.Max0 = dim > 0 ? dec.Section.Dimensions[0].Elements : (ushort)0;
                            dimension.Max1 = dim > 1 ? dec.Section.Dimensions[1].Elements : (ushort)0;
                            setDimension(dimension, dec.Section.Key, Ifc.ID, Ifc.Version);
                            dimDone = true;
                        }
                        // Only ValuedParamDefinition carries a Type; other definitions parse an
                        // empty string for DataType.
                        var instrValues = new InterfaceCommander.InstructionValues() { Signature = dec.GetSignature(), DataType = (byte)ParseDataType((dec as ValuedParamDefinition)?.Type ?? String.Empty) };
                        setInstructionValues(instrValues, dec.Section.Key, dec.ID, Ifc.ID, Ifc.Version);
                        // REST instructions are also stored in RESTManager, whose cache is saved
                        // together with this one.
                        if (dec.IsREST)
                        {
                            var restInstrValues = new RESTManager.InstructionValues() { Name = dec.Name, ID = dec.ID, Format = dec.RESTFormat, ResponseMapping = dec.RESTStatusCodeMapping, DataType = (byte)ParseDataType((dec as ValuedParamDefinition)?.Type ?? String.Empty) };
                            RESTManager.Instance.SetInstructionValues(dec.Section.Key, dec.Section.Name, dec.ID, restInstrValues, Ifc.ID, Ifc.Version);
                        }
                    }
                }

                // additional interface-function detail types should be included here to update InterfaceCommander.Instance DBs
            } catch (Exception ex)
            {
                Debug.WriteLine($"Error in Commander.updateIfcDBs: {ex.Message}");
            }
        }

        /// <summary>
        /// Sets instruction values for a role in the database
        /// </summary>
        /// <param name="instrValues">instructions stored to the database</param>
        /// <param name="sectionKey">section identifier of the role</param>
        /// <param name="key">instruction identifier</param>
        /// <param name="ifc">interface identifier</param>
        /// <param name="version">interface version</param>
        private void setInstructionValues(InstructionValues instrValues, int sectionKey, int key, InterfaceID ifc, VERSION_STATUS_TAG version)
        {
            // Creates the Section on first use; this method takes no lock itself, and its callers
            // hold dbGate.
            Section s = getSection(sectionKey);
            if (s == null)
            {
                s = new Section();
                SectionsDB[sectionKey] = s;
            }
            s.SetInstructionValues(instrValues, key, ifc, version);
        }

        /// <summary>
        /// Returns database instructions for a role
        /// </summary>
        /// <param name="sectionKey">section identifier of the role</param>
        /// <returns></returns>
        private Section getSection(int sectionKey)
        {
            if (!SectionsDB.ContainsKey(sectionKey))
                return null;
            return SectionsDB[sectionKey];
        }

        /// <summary>
        /// Stores dimensions data of a role
        /// </summary>
        /// <param name="dim">dimension data that shall be stored in the DB</param>
        /// <param name="sectionKey">section identifier of the role</param>
        /// <param name="ifc">interface identifier</param>
        /// <param name="version">interface version</param>
        private void setDimension(InterfaceCommander.Dimension dim, int sectionKey, InterfaceID ifc, VERSION_STATUS_TAG version)
        {
            // Like setInstructionValues, it creates the Section on demand and relies on the caller
            // holding dbGate.
            Section s = getSection(sectionKey);
            if (s == null)
            {
                s = new Section();
                SectionsDB[sectionKey] = s;
            }
            s.dimensions.SetDimension(dim, ifc, version);
        }

        /// <summary>
        /// Returns dimension data of a role
        /// </summary>
        /// <param name="sectionKey">section identifier of the role</param>
        /// <returns></returns>
        private SectionDim getSectionDim(int sectionKey)
        {
            Section s = getSection(sectionKey);
            return s?.dimensions;
        }

        /// <summary>
        /// Loads DB-cache.
        /// </summary>
        /// <returns></returns>
        private bool loadCache()
        {
            // A failed REST cache load returns false before SectionsDB is touched, which makes the
            // static constructor rebuild from the interface folders.
            if (!RESTManager.Instance.loadCache())
                return false;

            object Cached = loadCache(CacheName);
            // A missing, unreadable or non-deserializable file leaves an empty database and
            // returns false.
            bool valid = Cached is Dictionary<int, Section>;
            SectionsDB = valid ? Cached as Dictionary<int, Section> : new();

            writeCacheToLog();
            return valid;
        }

        /// <summary>
        /// Loads file with DB-cache from disk.
        /// </summary>
        /// <param name="fileName">File containing the data</param>
        /// <returns></returns>
        private object loadCache(string fileName)
        {
            string path = FileUtil.GetAbsolutePath(fileName);
            lock (dbGate)
            {
                try
                {
                    if (!File.Exists(path))
                        return null;
                    // Opened with FileShare.None and closed in the finally block, even when
                    // deserialization throws.
                    FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None);
                    try
                    {
                        using (StreamReader reader = new StreamReader(fileStream))
                            return JsonConvert.DeserializeObject<Dictionary<int, Section>>(reader.ReadToEnd(), cacheSettings);
                    }
                    finally
                    {
                        fileStream.Close();
                    }
                }
                catch (Exception ex)
                {
                    // Errors are reported through ErrorManager and turn into a null result, which
                    // the caller treats as no cache.
                    ErrorManager.Exception(ex, string.Format(SmartFrame.App.Properties.Resources.err_LoadingFile, path), SwitchLevel.Error);
                }
            }
            return null;
        }

        /// <summary>
        /// Merges the version strings of every section per interface ID, taken from the instruction
        /// entries, and logs one line per ID, for example "name - V.1.0.3, V.1.2.0".
        /// </summary>
        private void writeCacheToLog()
        {
            if (!(SectionsDB?.Any() ?? false))
                return;

            var interfaceVersions = new Dictionary<int, List<String>>();
            try
            {
                foreach (Section se in SectionsDB.Values)
                {
                    Dictionary<int, List<String>> vs = se.GetAllIncludedVersions();

                    foreach (int k in vs.Keys.ToList())
                    {
                        if (interfaceVersions.ContainsKey(k))
                            interfaceVersions[k] = interfaceVersions[k].Union(vs[k]).ToList();
                        else
                            interfaceVersions[k] = vs[k];
                    }
                }

                String message = Resources.disp_RegisteredInterfaces;
                foreach (int k in interfaceVersions.Keys.ToList())
                {
                    message += "\n" + ((InterfaceID)k).ToString() + " - " + String.Join(", ", interfaceVersions[k].ToArray());
                }

                LogFileManager.Log(message);
            } catch (Exception ex)
            {
                Debug.WriteLine($"Commander.writeCacheToLog: {ex.Message}");
            }
        }

        /// <summary>
        /// Saves DB-cache.
        /// 
        /// Automatically called whenever DB-contents is changed.
        /// </summary>
        /// <returns></returns>
        private bool saveCache()
        {
            // The REST cache is written first; if that fails, && skips writing SectionDB.dat and
            // false is returned.
            return RESTManager.Instance.saveCache() && saveCache(CacheName, SectionsDB);
        }

        /// <summary>
        /// Saves file containing DB-cache.
        /// </summary>
        /// <param name="fileName">File name</param>
        /// <param name="db">data to store.</param>
        /// <returns></returns>
        private bool saveCache(string fileName, object db)
        {
            string path = FileUtil.GetAbsolutePath(fileName);
            try
            {
                // The old file is deleted before writing, so a failed write never leaves a stale
                // cache behind.
                if (File.Exists(path))
                    File.Delete(path);
                if (!Directory.Exists(Path.GetDirectoryName(path)))
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    lock (dbGate)
                    {
                        using (StreamWriter writer = new StreamWriter(fileStream))
                            writer.Write(JsonConvert.SerializeObject(db, cacheSettings));
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // A partly written file is removed, so the next load finds no cache and rebuilds
                // from the interface folders.
                if (File.Exists(path))
                    File.Delete(path);
                ErrorManager.Exception(ex, string.Format(SmartFrame.App.Properties.Resources.err_SavingFile, path), SwitchLevel.Error);
            }
            return false;
        }

        /// <summary>
        /// Stores values versioned, so that a certain version range is uniquely mapped to a value
        /// </summary>
        [Serializable]
        internal class VersionedValue<T> where T : struct
        {
            /// <summary>
            /// Provides the value of the certain version or the one most appropriate
            /// - the highest defined value that is the latest version that is earlier than or equal to the selected value
            /// </summary>
            /// <param name="version">version selector</param>
            internal T? Get(VERSION_STATUS_TAG version)
            {
                // Needs an exact major match, then falls back to the closest stored minor at or
                // below the requested one; with minors 0 and 3 stored under major 1, a request for
                // 1.2 gets minor 0, 1.7 gets minor 3, and 2.0 gets null.
                if (!versions.ContainsKey(version.Major))
                    return null;

                var vM = versions[version.Major];
                int patchV = lastValid(version.Minor, vM.Keys);
                if (vM.ContainsKey(patchV))
                    return vM[patchV].Item2;

                return null;
            }

            /// <summary>
            /// Sets a value for a version and all following that have no defined value
            /// </summary>
            /// <param name="value">Value that applies to the version make-up.</param>
            /// <param name="version">version selector</param>
            internal void Set(T value, VERSION_STATUS_TAG version)
            {
                // A minor entry is only replaced by an equal or higher patch; with 1.3 stored at
                // patch 4, setting 1.3.2 is ignored, while 1.3.4 and 1.3.9 replace it.
                if (!versions.ContainsKey(version.Major))
                    versions[version.Major] = new() { { version.Minor, new(version.Patch, value) } };
                else
                {
                    var vM = versions[version.Major];
                    if (!vM.ContainsKey(version.Minor) || (vM[version.Minor].Item1 <= version.Patch)) // fix for broken versions
                        vM[version.Minor] = new(version.Patch, value);
                }
            }

            /// <summary>
            /// Returns the requested minor if stored, otherwise the highest stored minor below it
            /// down to 0, otherwise Int32.MinValue; a negative request can only match exactly.
            /// </summary>
            private int lastValid(int vM, ICollection<int> vList)
            {
                if (vList.Contains(vM))
                    return vM;
                for (int v = vM - 1; v >= 0; v--)
                    if (vList.Contains(v))
                        return v;
                return Int32.MinValue;
            }

            /// <summary>
            /// Majors that have at least one stored entry, in dictionary enumeration order.
            /// </summary>
            internal int[] MajorVersions => versions.Keys.ToArray();

            /// <summary>
            /// Provides a list of the version entries in this DB
            /// </summary>
            /// <returns></returns>
            public List<string> getVersions()
            {
                // Each string holds major, minor and the stored patch, for example "V.1.2.5".
                List<String> vL = new List<String>();

                foreach (int vM in versions.Keys.ToList())
                {
                    var vS = versions[vM];
                    foreach (int vm in versions[vM].Keys.ToList())
                    {
                        var val = vS[vm];
                        vL.Add($"V.{vM}.{vm}.{val.Item1}");
                    }
                }
                return vL;
            }

            /// <summary>
            /// Major to minor to (stored patch, value); serialized to the cache through
            /// cacheSettings.
            /// </summary>
            private Dictionary<int, Dictionary<int, Tuple<int,T>>> versions = new();

        }

        [Serializable]
        internal class VersionedInstructionValues: VersionedValue<InstructionValues> { }
        [Serializable]
        internal class VersionedDimension: VersionedValue<Dimension> { }

        /// <summary>
        /// Contains dimension specification of a DB-section versioned per interface ID and version
        /// </summary>
        [Serializable]
        internal class SectionDim
        {
            /// <summary>
            /// Provides dimension of a section for a certain interface ID
            /// </summary>
            /// <param name="ifc"></param>
            /// <returns></returns>
            internal VersionedDimension GetDimension(InterfaceID ifc)
            {
                if (!dimensions.ContainsKey((int)ifc))
                    return null;
                return dimensions[(int)ifc];
            }

            /// <summary>
            /// Provides dimension for a section, interface ID and version
            /// </summary>
            /// <param name="ifc">Interface ID</param>
            /// <param name="version">version selector</param>
            /// <returns></returns>
            internal Dimension? GetDimension(InterfaceID ifc, VERSION_STATUS_TAG version)
            {
                Dimension? dim = GetDimension(ifc)?.Get(version);
                return dim;
            }

            /// <summary>
            /// Stores dimension of a certain interface ID and version
            /// </summary>
            /// <param name="dim">dimension to store</param>
            /// <param name="ifc">Interface ID</param>
            /// <param name="version">version selector</param>
            internal void SetDimension(Dimension dim, InterfaceID ifc, VERSION_STATUS_TAG version)
            {
                // Creates the per-interface versioned entry on first use, then applies the patch
                // rule of VersionedValue.Set.
                VersionedDimension vd = dimensions.ContainsKey((int)ifc) ? dimensions[(int)ifc] : null;
                if (vd == null)
                {
                    vd = new VersionedDimension();
                    dimensions[(int)ifc] = vd;
                }
                vd.Set(dim, version);
            }

            internal List<InterfaceID> GetSupportedInterfaces()
            {
                List<InterfaceID> i = new List<InterfaceID>();
                foreach (int k in dimensions.Keys)
                    i.Add((InterfaceID)k);
                return i;
            }

            /// <summary>
            /// Interface ID to its stored major versions; IsRegistered reads this.
            /// </summary>
            internal Dictionary<InterfaceID, int[]> GetSupportedVersions()
            {
                Dictionary<InterfaceID, int[]> i = new Dictionary<InterfaceID, int[]>();
                foreach (int k in dimensions.Keys)
                    i[(InterfaceID)k] = dimensions[k].MajorVersions;
                return i;
            }

            /// <summary>
            /// Keyed by the int value of InterfaceID.
            /// </summary>
            private Dictionary<int, VersionedDimension> dimensions = new Dictionary<int, VersionedDimension>();
        }

        /// <summary>
        /// Represents a section of the DB - either a DUT or additional sections for interface-internal use.
        /// </summary>
        [Serializable]
        internal class Section
        {
            /// <summary>
            /// Provides instruction values for an instruction
            /// </summary>
            /// <param name="key">instruction key</param>
            /// <param name="ifc">Interface ID</param>
            internal VersionedInstructionValues GetInstructionData(int key, InterfaceID ifc)
            {
                // Null when the instruction key or the interface has no entry.
                if (!instrData.ContainsKey(key))
                    return null;
                var dS = instrData[key];
                if (!dS.ContainsKey((int)ifc))
                    return null;
                return dS[(int)ifc];
            }

            /// <summary>
            /// Provides instruction values of a certain instruction, interface ID and version
            /// </summary>
            /// <param name="key">instruction key</param>
            /// <param name="ifc">Interface ID</param>
            /// <param name="version">version selector</param>
            internal InstructionValues? GetInstructionValues(int key, InterfaceID ifc, VERSION_STATUS_TAG version)
            {
                InstructionValues? instrData = GetInstructionData(key, ifc)?.Get(version);
                return instrData;
            }

            /// <summary>
            /// Stores instruction values of a certain instruction, interface ID and version
            /// </summary>
            /// <param name="instr">instruction values to store</param>
            /// <param name="key">command key</param>
            /// <param name="ifc">Interface ID</param>
            /// <param name="version">version selector</param>
            internal void SetInstructionValues(InstructionValues instr, int key, InterfaceID ifc, VERSION_STATUS_TAG version)
            {
                // Creates the per-key and per-interface containers on first use before storing the
                // value.
                Dictionary<int, VersionedInstructionValues> dS = instrData.ContainsKey(key) ? instrData[key] : null;
                if (dS == null)
                {
                    dS = new();
                    instrData[key] = dS;
                }

                VersionedInstructionValues vd = dS.ContainsKey((int)ifc) ? dS[(int)ifc] : null;
                if (vd == null)
                {
                    vd = new VersionedInstructionValues();
                    dS[(int)ifc] = vd;
                }
                vd.Set(instr, version);
            }

            internal List<InterfaceID> GetSupportedInterfaces()
            {
                return dimensions.GetSupportedInterfaces();
            }

            internal Dictionary<InterfaceID, int[]> GetSupportedVersions()
            {
                return dimensions.GetSupportedVersions();
            }

            internal int[] GetSupportedKeys()
            {
                // Keys of every instruction stored in this section, whichever interface they
                // belong to.
                return instrData.Keys.ToArray();
            }

            /// <summary>
            /// Internal field so the outer class can write dimensions directly; it is serialized
            /// with the section.
            /// </summary>
            internal SectionDim dimensions = new SectionDim();

            /// <summary>
            /// Provides a list of the interface-function definittions in the section
            /// </summary>
            /// <returns></returns>
            public Dictionary<int, List<string>> GetAllIncludedVersions()
            {
                // Interface ID as int to the merged version strings of all instructions in this
                // section.
                Dictionary<int, List<string>> interfaceVersions = new();

                foreach (Dictionary<int, VersionedInstructionValues> d in instrData.Values)
                {
                    foreach (int k in d.Keys.ToList())
                    {
                        List<String> vIfc = d[k].getVersions();
                        if (interfaceVersions.ContainsKey(k))
                            interfaceVersions[k] = interfaceVersions[k].Union(vIfc).ToList();
                        else
                            interfaceVersions[k] = vIfc;
                    }
                }
                return interfaceVersions;
            }

            /// <summary>
            /// Instruction key to interface ID as int to the versioned values.
            /// </summary>
            private Dictionary<int, Dictionary<int, VersionedInstructionValues>> instrData = new();

        }

        /// <summary>
        /// Runtime-only record of the interfaces and versions found on one bus; the constructor
        /// runs Clean, so each facade starts with ifcUndefined at DefaultVersion.
        /// </summary>
        internal class DeviceFacade
        {
            public DeviceFacade()
            {
                Clean();
            }

            public bool Supports(InterfaceID ifcID)
            {
                return interfaces.ContainsKey(ifcID);
            }

            public ICollection<InterfaceID> Interfaces
            {
                get
                {
                    return interfaces.Keys;
                }
            }

            public VERSION_STATUS_TAG Version(InterfaceID ifcID)
            {
                // An interface that is not listed gets a new, empty tag instead of null.
                if (!Supports(ifcID))
                    return new();
                return interfaces[ifcID];
            }

            /// <summary>
            /// Clearing also re-adds ifcUndefined with DefaultVersion, so that entry can't be
            /// removed.
            /// </summary>
            public void Clean()
            {
                interfaces.Clear();
                Set(InterfaceID.ifcUndefined, DefaultVersion);
            }

            public void Set(InterfaceID ifcID, VERSION_STATUS_TAG version)
            {
                interfaces[ifcID] = version;
            }

            private Dictionary<InterfaceID, VERSION_STATUS_TAG> interfaces = new();
        }

        /// <summary>
        /// Dim is the number of dimensions in use (0 to 2 when built from interface files), and
        /// Max0 and Max1 hold the element counts of the first two.
        /// </summary>
        [Serializable]
        public struct Dimension
        {
            public ushort Max0;
            public ushort Max1;
            public byte Dim;
        }

        /// <summary>
        /// Signature comes from the definition's GetSignature and DataType from ParseDataType of
        /// its Type.
        /// </summary>
        [Serializable]
        public struct InstructionValues
        {
            public uint Signature;
            public byte DataType;
        }
    }
}
