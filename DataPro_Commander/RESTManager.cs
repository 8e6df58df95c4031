/*
 * Keeps an in-memory table of instruction definitions and converts between REST messages and port
 * 46 data protocol messages. The table is keyed by section, instruction key, interface and
 * firmware version, is saved to a binary cache file and is guarded by dbGate. Incoming REST
 * results, either a JSON body or a failing HTTP status, are matched by name or key against the
 * definitions for the channel's device and turned into instruction bodies inside a port 46
 * message, which is wrapped as a data item. Outgoing port 46 messages are split per section and
 * turned into REST messages with a JSON payload keyed by instruction name. The static conversion
 * methods all reach the table through Instance, so instance must be set before they run, and
 * loadCache must fill the table or every lookup returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using Newtonsoft.Json;

using SmartFrame.App.IO;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Module.IO.Protocol;
using static SmartFrame.App.Module.IO.RESTProtocolAdapter;
using SmartFrame.Basic;
using SmartFrame.Basic.HttpClient.Interfaces;
using static SmartFrame.Basic.SMSInterfaceUtils;
using SmartFrame.App.Manager;

namespace SmartFrame.Modules.DataPro.Commander
{   
    public class RESTManager
    {
        /// <summary>
        /// Backing field for Instance; it starts null and the static conversion methods dereference
        /// Instance without a null check.
        /// </summary>
        internal static RESTManager instance = null;
        /// <summary>
        /// Relative path that FileUtil.GetAbsolutePath resolves before each load and save of the
        /// binary table.
        /// </summary>
        private const string CacheName = @"Interfaces\RESTDB.dat";

        /// <summary>
        /// Values compared with InstructionValues.Format to choose a conversion in GetInstruction
        /// and getRESTValue; any other format string takes the default path in both.
        /// </summary>
        public const string REST_Format_IP = "IP";
        public const string REST_Format_UTC = "UTC";
        public const string REST_Format_HEX = "X";
        public const string REST_Format_FIRMWARE_VERSION = "FV";

        /// <summary>
        /// Sections keyed by section ID; getSection(string) searches the values by name instead.
        /// loadCache replaces the whole dictionary.
        /// </summary>
        private Dictionary<int, Section> SectionsDB = new Dictionary<int, Section>();
        /// <summary>
        /// Lock for SectionsDB and for the cache file. Monitor locks are reentrant, so the public
        /// bus overloads can lock and then call device overloads that lock again on the same
        /// thread.
        /// </summary>
        internal object dbGate = new object();
        /// <summary>
        /// Shared helper that GetSFData uses to read the host timestamp stored in each produced
        /// data item.
        /// </summary>
        private static RealTimeIO timingHelper = new RealTimeIO();

        /// <summary>
        /// One instruction definition for one interface and version, binary-serialized with the
        /// table, so changing its fields affects reading existing cache files.
        /// </summary>
        [Serializable]
        public class InstructionValues
        {
            /// <summary>
            /// Parameter name matched against JSON payload keys in getPortDataOK and used as the
            /// JSON key in getRESTMsg.
            /// </summary>
            public string Name;
            public int ID;
            /// <summary>
            /// Cast to DataTypes to set InstructionBody.Type, which decides how values are stored
            /// and how IP and HEX formats are handled.
            /// </summary>
            public byte DataType;
            public string Format;
            /// <summary>
            /// Only the keys are read here: a failing HTTP status code found among them maps to
            /// Err_Request, any other code to Err_ID.
            /// </summary>
            public Dictionary<int, List<List<int>>> ResponseMapping = new Dictionary<int, List<List<int>>>();
        }

        /// <summary>
        /// Stores one definition per major and minor version, remembering the patch level it was
        /// set with, and resolves a requested version to the nearest stored minor.
        /// </summary>
        [Serializable]
        internal class VersionedInstructionValues
        {
            /// <summary>
            /// Returns null when the major version is unknown. Otherwise the minor is resolved by
            /// lastValid and the stored definition for that minor is returned; the patch of the
            /// requested version plays no part in reading.
            /// </summary>
            internal InstructionValues Get(VERSION_STATUS_TAG version)
            {
                if (!versions.ContainsKey(version.Major)) return null;
                Dictionary<int, Tuple<int, InstructionValues>> vM = versions[version.Major];
                int validMinor = lastValid(version.Minor, vM.Keys);
                if (!vM.ContainsKey(validMinor)) return null;
                return vM[validMinor].Item2; 
            }

            /// <summary>
            /// The first Set for a major creates its map. For an existing minor the value is
            /// replaced only when the new patch is at least the stored one: with patch 3 stored, a
            /// Set with patch 2 is ignored and a Set with patch 3 or 4 replaces it.
            /// </summary>
            internal void Set(InstructionValues value, VERSION_STATUS_TAG version)
            {
                if (!versions.ContainsKey(version.Major))
                {
                    versions[version.Major] = new Dictionary<int, Tuple<int, InstructionValues>>()
                    {
                        {version.Minor, new Tuple<int, InstructionValues>(version.Patch, value)}
                    };
                    return;
                }
                Dictionary<int, Tuple<int, InstructionValues>> vM = versions[version.Major];
                if (!vM.ContainsKey(version.Minor) || (vM[version.Minor].Item1 <= version.Patch))
                {
                    vM[version.Minor] = new Tuple<int, InstructionValues>(version.Patch, value);
                }
            }

            /// <summary>
            /// Picks the minor to use: the requested one if present, else the nearest lower one,
            /// else the smallest stored one. With stored minors {2, 5}: a request for 4 gives 2, 7
            /// gives 5, 1 gives 2 (nothing at or below 1), and an empty set returns the request
            /// itself, which Get then fails to find.
            /// </summary>
            private int lastValid(int vM, ICollection<int> vList)
            {
                if (vList.Contains(vM)) return vM;
                // Counts down only to 0, so negative stored minors are never found by this loop
                // and are reached only through the smallest-key fallback.
                for (int i = vM - 1; i >= 0; i--) if (vList.Contains(i)) return i;
                int closestVersion = int.MaxValue;
                foreach (int v in vList)
                {
                    if (v < closestVersion) closestVersion = v;
                }
                if (int.MaxValue != closestVersion) return closestVersion;
                return vM;
            }

            internal int[] MajorVersions { get { return versions.Keys.ToArray(); } }

            /// <summary>
            /// Nested as major, then minor, then a tuple of patch and definition.
            /// </summary>
            private Dictionary<int, Dictionary<int, Tuple<int, InstructionValues>>> versions = new Dictionary<int, Dictionary<int, Tuple<int, InstructionValues>>>();
            // major  ,  minor  ,  patch ,  value
        }

        /// <summary>
        /// A named group of instructions with a numeric ID; instructions are stored per key and per
        /// interface, each with its own version history.
        /// </summary>
        [Serializable]
        internal class Section
        {
            public int ID { get; set; }
            public string Name { get; set; } = string.Empty;

            /// <summary>
            /// Outer key is the instruction key, inner key is the InterfaceID cast to int.
            /// </summary>
            private Dictionary<int, Dictionary<int, VersionedInstructionValues>> instrData = new Dictionary<int, Dictionary<int, VersionedInstructionValues>>();

            /// <summary>
            /// Returns the version history for one key and interface, or null if either level is
            /// missing.
            /// </summary>
            internal VersionedInstructionValues GetInstructionData(int key, InterfaceID ifc)
            {
                if (!instrData.ContainsKey(key)) return null;
                Dictionary<int, VersionedInstructionValues> instrV = instrData[key];
                if (!instrV.ContainsKey((int)ifc)) return null;
                return instrV[(int)ifc];                    
            }

            /// <summary>
            /// Linear scan over every key, resolving each one's definition for the interface and
            /// version and comparing Name exactly and case-sensitively; the first match in
            /// dictionary enumeration order is returned, and a blank name returns null at once.
            /// </summary>
            internal InstructionValues GetInstructionValues(string parName, InterfaceID ifc, VERSION_STATUS_TAG version)
            {
                if (string.IsNullOrWhiteSpace(parName)) return null;
                foreach (var kvpair in instrData)
                {
                    var iV = kvpair.Value.ContainsKey((int)ifc) ? kvpair.Value[(int)ifc].Get(version) : null;
                    if (iV != null && parName.Equals(iV.Name)) return iV;
                }
                return null;
            }

            internal InstructionValues GetInstructionValues(int key, InterfaceID ifc, VERSION_STATUS_TAG version)
            {
                // Null when the key or interface is missing or when no version resolves; the
                // trailing null-coalescing adds nothing to that result.
                return GetInstructionData(key, ifc)?.Get(version) ?? null;
            }

            /// <summary>
            /// Creates the per-key and per-interface maps on first use, then defers to
            /// VersionedInstructionValues.Set, so an older patch for an existing minor is silently
            /// dropped.
            /// </summary>
            internal void SetInstructionValues(InstructionValues instr, int key, InterfaceID ifc, VERSION_STATUS_TAG version)
            {
                Dictionary<int, VersionedInstructionValues> existingInstr = instrData.ContainsKey(key) ? instrData[key] : null;
                if (null == existingInstr)
                {
                    existingInstr = new Dictionary<int, VersionedInstructionValues>();
                    instrData[key] = existingInstr;
                }
                VersionedInstructionValues iVV = existingInstr.ContainsKey((int)ifc) ? existingInstr[(int)ifc] : null;
                if (null == iVV)
                {
                    iVV = new VersionedInstructionValues();
                    existingInstr[(int)ifc] = iVV;
                }
                iVV.Set(instr, version);
            }

            /// <summary>
            /// Lists the keys whose definition resolves for this interface and version, using the
            /// same minor fallback as Get.
            /// </summary>
            internal List<int> GetInstructionsKeys(InterfaceID ifc, VERSION_STATUS_TAG version)
            {
                List<int> keys = new List<int>();
                foreach (int key in instrData.Keys)
                {
                    if (null != GetInstructionValues(key, ifc, version)) keys.Add(key);
                }
                return keys;
            }

            /// <summary>
            /// Same filter as GetInstructionsKeys but returns the resolved definitions instead of
            /// their keys.
            /// </summary>
            internal List<InstructionValues> GetInstructions(InterfaceID ifc, VERSION_STATUS_TAG version)
            {
                List<InstructionValues> values = new List<InstructionValues>();
                foreach (int key in instrData.Keys)
                {
                    var iV = GetInstructionValues(key, ifc, version);
                    if (null != iV) values.Add(iV);
                }
                return values;
            }
        }

        /// <summary>
        /// Restricts which types loadCache may create from the cache file; any other type throws
        /// SerializationException, which loadCache catches and reports, leaving an empty table.
        /// </summary>
        private sealed class CacheBinder : System.Runtime.Serialization.SerializationBinder
        {
            private static readonly string[] allowedGenerics =
            {
                "System.Collections.Generic.Dictionary`2",
                "System.Collections.Generic.List`1",
                "System.Collections.Generic.KeyValuePair`2",
                "System.Collections.Generic.GenericEqualityComparer`1",
                "System.Collections.Generic.ObjectEqualityComparer`1",
                "System.Tuple`2"
            };

            /// <summary>
            /// Type.GetType returns null for a type it cannot resolve, and that case throws too
            /// rather than letting the formatter fall back to its own binding.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type t = Type.GetType(typeName + ", " + assemblyName);
                if (null == t || !isAllowed(t)) throw new System.Runtime.Serialization.SerializationException(typeName);
                return t;
            }

            /// <summary>
            /// Arrays are allowed when their element type is; primitives, string and types declared
            /// inside RESTManager are allowed directly.
            /// </summary>
            private static bool isAllowed(Type t)
            {
                if (t.IsArray) return isAllowed(t.GetElementType());
                if (t.IsPrimitive || typeof(string) == t) return true;
                if (typeof(RESTManager) == t.DeclaringType) return true;
                // Generic types are allowed only from the core library assembly, only for the
                // listed generic definitions and only when every type argument passes this same
                // check, recursively.
                if (!t.IsGenericType || typeof(object).Assembly != t.Assembly) return false;
                return allowedGenerics.Contains(t.GetGenericTypeDefinition().FullName) && t.GetGenericArguments().All(isAllowed);
            }
        }

        /// <summary>
        /// Internal, so instances can only be created inside this assembly.
        /// </summary>
        internal RESTManager() { }

        public static RESTManager Instance { get { return instance; } }

        /// <summary>
        /// Tries each interface of the device with the version the device reports for it and
        /// returns the first definition found, so the order of device.Interfaces decides which
        /// interface wins when several define the same key. A null device gives null.
        /// </summary>
        internal InstructionValues GetInstructionValues(InterfaceCommander.DeviceFacade device, int sectionKey, int key)
        {
            if (null == device) return null;
            lock (dbGate)
            {
                foreach (InterfaceID ifc in device.Interfaces)
                {
                    InstructionValues iV = GetInstructionValues(sectionKey, key, ifc, device.Version(ifc));
                    if (null != iV) return iV;
                }
                return null;
            }
        }

        internal InstructionValues GetInstructionValues(InterfaceCommander.DeviceFacade device, int sectionKey, string key)
        {
            if (null == device) return null;
            lock (dbGate)
            {
                foreach (InterfaceID ifc in device.Interfaces)
                {
                    InstructionValues iV = GetInstructionValues(sectionKey, key, ifc, device.Version(ifc));
                    if (null != iV) return iV;
                }
                return null;
            }
        }

        internal InstructionValues GetInstructionValues(InterfaceCommander.DeviceFacade device, string sectionKey, int key)
        {
            if (null == device) return null;
            lock (dbGate)
            {
                foreach (InterfaceID ifc in device.Interfaces) 
                {
                    InstructionValues iV = GetInstructionValues(sectionKey, key, ifc, device.Version(ifc));
                    if (null != iV) return iV;
                }
                return null;
            }
        }

        internal InstructionValues GetInstructionValues(InterfaceCommander.DeviceFacade device, string sectionKey, string key)
        {
            if (null == device) return null;
            lock (dbGate)
            {
                // Any exception raised while reading the device's interfaces or versions or during
                // the lookup is swallowed and the method returns null; the other three device
                // overloads let such exceptions propagate.
                try
                {
                    foreach (InterfaceID ifc in device.Interfaces)
                    {
                        InstructionValues iV = GetInstructionValues(sectionKey, key, ifc, device.Version(ifc));
                        if (null != iV) return iV;
                    }
                }
                catch { }
                return null;
            }
        }

        /// <summary>
        /// Resolves the device for the bus through InterfaceCommander and delegates to the device
        /// overload, which returns null when no device is found.
        /// </summary>
        public InstructionValues GetInstructionValues(int bus, int sectionKey, int key)
        {
            lock (dbGate)
            {
                return GetInstructionValues(InterfaceCommander.Instance.getDevice(bus), sectionKey, key);
            }
        }
        public InstructionValues GetInstructionValues(int bus, int sectionKey, string key)
        {
            lock (dbGate)
            {
                return GetInstructionValues(InterfaceCommander.Instance.getDevice(bus), sectionKey, key);
            }
        }

        public InstructionValues GetInstructionValues(int bus, string sectionKey, int key)
        {
            lock (dbGate)
            {
                return GetInstructionValues(InterfaceCommander.Instance.getDevice(bus), sectionKey, key);
            }
        }

        public InstructionValues GetInstructionValues(int bus, string sectionKey, string key)
        {
            lock (dbGate)
            {
                return GetInstructionValues(InterfaceCommander.Instance.getDevice(bus), sectionKey, key);
            }
        }

        /// <summary>
        /// Returns null when the section key is unknown or the instruction does not resolve for the
        /// interface and version.
        /// </summary>
        public InstructionValues GetInstructionValues(int sectionKey, int key, InterfaceID ifc, VERSION_STATUS_TAG version)
        {
            lock (dbGate)
            {
                return getSection(sectionKey)?.GetInstructionValues(key, ifc, version) ?? null;
            }
        }

        public InstructionValues GetInstructionValues(int sectionKey, string parName, InterfaceID ifc, VERSION_STATUS_TAG version)
        {
            lock (dbGate)
            {
                return getSection(sectionKey)?.GetInstructionValues(parName, ifc, version) ?? null;
            }
        }

        /// <summary>
        /// Finds the section by name using the exact or suffix match of getSection(string).
        /// </summary>
        public InstructionValues GetInstructionValues(string sectionName, int key, InterfaceID ifc, VERSION_STATUS_TAG version)
        {
            lock (dbGate)
            {
                return getSection(sectionName)?.GetInstructionValues(key, ifc, version) ?? null;
            }
        }

        public InstructionValues GetInstructionValues(string sectionName, string parName, InterfaceID ifc, VERSION_STATUS_TAG version)
        {
            lock (dbGate)
            {
                return getSection(sectionName)?.GetInstructionValues(parName, ifc, version) ?? null;
            }
        }

        /// <summary>
        /// Adds or updates one instruction and saves the whole table to disk. When sectionKey
        /// already exists, sectionName is not checked and the existing section keeps its name. A
        /// new section is created only if no other section already matches the name; otherwise
        /// false is returned and nothing changes. A blank name is always rejected.
        /// </summary>
        public bool SetInstructionValues(int sectionKey, string sectionName, int key, InstructionValues instrValues, InterfaceID ifc, VERSION_STATUS_TAG version)
        {
            if (string.IsNullOrWhiteSpace(sectionName)) return false;
            lock (dbGate)
            {
                Section existingS = getSection(sectionKey);
                if (null == existingS)
                {
                    existingS = getSection(sectionName);
                    if (null != existingS) return false;
                    existingS = new Section() { Name = sectionName, ID = sectionKey };
                    SectionsDB[sectionKey] = existingS;
                }
                setInstructionValues(existingS, key, instrValues, ifc, version);
                // Runs inside the lock, so the file write completes before another thread can
                // change the table; a failed save is only reported and the method still returns
                // true.
                saveCache();
            }
            return true;
        }

        private void setInstructionValues(Section s, int key, InstructionValues instrValues, InterfaceID ifc, VERSION_STATUS_TAG version)
        {
            s?.SetInstructionValues(instrValues, key, ifc, version);
        }

        private Section getSection(int sectionKey)
        {
            if(!SectionsDB.ContainsKey(sectionKey)) return null;
            return SectionsDB[sectionKey];
        }

        /// <summary>
        /// Returns the first section whose name equals the argument or is a suffix of it, so a
        /// requested name such as a path ending in a section's name matches that section; which
        /// section wins when several match depends on dictionary enumeration order.
        /// </summary>
        private Section getSection(string sectionName)
        {
            if (!string.IsNullOrWhiteSpace(sectionName))
            {
                foreach(Section s in SectionsDB.Values)
                {
                    if (s.Name.Equals(sectionName) || sectionName.EndsWith(s.Name)) return s;
                }
            }
            return null;
        }

        /// <summary>
        /// Replaces SectionsDB with the loaded dictionary, or with an empty one when the file is
        /// missing, unreadable or of another type, and returns whether the cache was used.
        /// </summary>
        internal bool loadCache()
        {
            var db = loadCache(CacheName);
            bool dbCached = null != db && db is Dictionary<int, Section>;
            SectionsDB = dbCached ? db as Dictionary<int, Section> : new Dictionary<int, Section>();
            return dbCached;
        }

        private object loadCache(string fileName)
        {
            string absolutePath = FileUtil.GetAbsolutePath(fileName);

            lock (dbGate)
            {
                try
                {
                    if (!File.Exists(absolutePath)) return null;
                    // FileShare.None makes the open fail if another process has the file open;
                    // that failure is caught below and null is returned.
                    using (FileStream aStreamRead = new FileStream(absolutePath, FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                        var bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                        // The binder limits deserialization to the types CacheBinder accepts.
                        bf.Binder = new CacheBinder();
                        return bf.Deserialize(aStreamRead);
                    }
                }
                catch (Exception e)
                {
                    ErrorManager.Exception(e, string.Format(SmartFrame.App.Properties.Resources.err_LoadingFile, absolutePath));
                }
            }
            return null;
        }

        internal bool saveCache()
        {
            return saveCache(CacheName, SectionsDB);
        }

        /// <summary>
        /// Deletes the old file first and writes a new one, creating the directory if needed. On
        /// any exception the partial file is deleted and the error reported, so a failed save
        /// leaves no cache file at all.
        /// </summary>
        private bool saveCache(string fileName, object db)
        {
            string absolutePath = FileUtil.GetAbsolutePath(fileName);
            try
            {
                if (File.Exists(absolutePath)) File.Delete(absolutePath);
                if (!Directory.Exists(Path.GetDirectoryName(absolutePath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(absolutePath));
                }
                using (FileStream aStreamReadWirte = new FileStream(absolutePath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    // Serializing under the lock keeps the dictionary from being changed while it
                    // is being written.
                    lock (dbGate)
                    {
                        var bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                        bf.Serialize(aStreamReadWirte, db);
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                if (File.Exists(absolutePath)) File.Delete(absolutePath);
                ErrorManager.Exception(e, string.Format(SmartFrame.App.Properties.Resources.err_SavingFile, absolutePath));
            }
            return false;
        }

        /// <summary>
        /// Maps instruction requests to HTTP request kinds: parameter get and status get become
        /// POST_ASYNC, parameter set and command become GET_ASYNC.
        /// </summary>
        public static RequestType Request2RESTType(RequestTypes rt)
        {
            switch(rt)
            {
                case RequestTypes.Param_Get_Parameter:
                case RequestTypes.Status_Get_Status:
                    return RequestType.POST_ASYNC;
                case RequestTypes.Param_Set_Parameter:
                case RequestTypes.Cmd: 
                    return RequestType.GET_ASYNC; 
            }
            // Any other request gives this value, which getRESTMsg tests for to drop the message.
            return (RequestType)127;
        }

        /// <summary>
        /// The reverse direction: GET_ASYNC becomes Param_Set_Parameter, POST_ASYNC becomes
        /// Param_Get_Parameter, and anything else becomes Invalid.
        /// </summary>
        public static RequestTypes Request2RESTType(RequestType rt)
        {
            switch (rt)
            {
                case RequestType.GET_ASYNC: return RequestTypes.Param_Set_Parameter;
                case RequestType.POST_ASYNC: return RequestTypes.Param_Get_Parameter; 
            }
            return RequestTypes.Invalid; 
        }

        /// <summary>
        /// Builds a Param_Set_Parameter instruction body carrying one converted value or one error
        /// response. A body is returned only when the response ends up other than Succes; a value
        /// that is neither string nor HttpStatusCode leaves the response at Succes and yields null,
        /// as does any exception, including UInt16 overflow of the section or instruction ID.
        /// </summary>
        internal static InstructionBody GetInstruction(Section s, InstructionValues iV, object value)
        {
            InstructionBody iB = null;
            try
            {
                iB = new InstructionBody();
                iB.Request = RequestTypes.Param_Set_Parameter;
                iB.Type = (DataTypes)iV.DataType;
                iB.Response = Responses.Succes;

                if (value is string)
                {
                    switch(iV.Format)
                    {
                        case REST_Format_UTC:
                            DateTime d;
                            if (DateTime.TryParse(value as string, out d)) 
                            {
                                // Stores the value as 100-ns ticks since DateTimeUtil.UTCStart,
                                // as an Int64.
                                var durationFromUTCStart = (d.ToUniversalTime() - DateTimeUtil.UTCStart);
                                var dValue = durationFromUTCStart.Ticks;
                                iB.Response = iB.SetValue(dValue, iB.Type); 
                            }
                            else { iB.Response = Responses.ValueOutOfRange; }
                            break;
                        case REST_Format_IP:
                            System.Net.IPAddress a;
                            if (System.Net.IPAddress.TryParse(value as string, out a))
                            {
                                byte[] ipb = a.GetAddressBytes().Reverse().ToArray();
                                switch (iB.Type)
                                {
                                    case DataTypes.INSTR_I32:
                                    case DataTypes.INSTR_I64: iB.Response = iB.SetValue(BitConverter.ToInt32(ipb, 0), iB.Type); break;
                                    case DataTypes.INSTR_U32:
                                    case DataTypes.INSTR_U64: iB.Response = iB.SetValue(BitConverter.ToUInt32(ipb, 0), iB.Type); break;
                                    default: iB.Response = Responses.Err_Type; break;
                                }
                            }
                            else
                            {
                                iB.Response = Responses.ValueOutOfRange;
                            }
                            break;
                        case REST_Format_HEX:
                            try
                            {
                                if(string.IsNullOrWhiteSpace(value as string))
                                {
                                    iB.Response = Responses.Err_Type;
                                    break;
                                }
                                // A blank string or any exception from the conversion or from
                                // SetValue gives Err_Type.
                                iB.Response = iB.SetValue(Util.HMIConverter.getValidUInt64(value as string), iB.Type);
                            }
                            catch
                            {
                                iB.Response = Responses.Err_Type;
                            }
                            break;
                        case REST_Format_FIRMWARE_VERSION:
                            try
                            {
                                if (string.IsNullOrWhiteSpace(value as string))
                                {
                                    iB.Response = Responses.Err_Type;
                                    break;
                                }

                                // Packs up to four dot-separated parts into one int, eight bits
                                // each, first part highest. "1.2.3" gives 1, then 258, then 66051,
                                // then 16909056 (0x01020300); missing or non-numeric parts count
                                // as 0 and parts after the fourth are ignored.
                                string[] cmp = (value as string).Split('.');
                                int v = 0;
                                for (int i = 0; i < 4; i++)
                                {
                                    string str = i < cmp.Length ? cmp[i] : "0";
                                    v <<= 8;
                                    int n;
                                    v += Int32.TryParse(str, out n) ? n : 0; 
                                } 
                                iB.Response = iB.SetValue(v, iB.Type);
                            }
                            catch
                            {
                                iB.Response = Responses.Err_Type;
                            }
                            break;
                        default:
                            // Strings with no recognised format are passed to SetValue unchanged,
                            // with the instruction's data type.
                            iB.Response = iB.SetValue(value, iB.Type);
                            break;
                    }
                }
                else if (value is System.Net.HttpStatusCode)
                {
                    // A status code listed in ResponseMapping becomes Err_Request; any other
                    // code becomes Err_ID.
                    int rescode = (int)(System.Net.HttpStatusCode)value;
                    if (!iV.ResponseMapping.ContainsKey(rescode))
                    {   
                        iB.Response = Responses.Err_ID;
                    }
                    else { iB.Response = Responses.Err_Request; }
                }

                if (Responses.Succes == iB.Response) return null;

                // Convert.ToUInt16 throws for IDs outside 0 to 65535; the catch below turns that
                // into a null result.
                iB.Section = Convert.ToUInt16(s.ID);
                iB.ID = Convert.ToUInt16(iV.ID);
                iB.idx0 = 0;
                iB.idx1 = 0;
                iB.Dim = InstructionBody.Dimension.Value;
                iB.Signature = 0;
                return iB;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Parses the JSON body as a flat name-to-value object and converts each entry whose name
        /// resolves in this section for the channel's device. Invalid JSON throws out of this
        /// method. Returns null for a null section, blank or empty JSON, or when no entry produces
        /// an instruction body.
        /// </summary>
        internal static PortDataProtocolMessage_046 getPortDataOK(Section s, int channel, string json)
        {
            if (null == s || string.IsNullOrWhiteSpace(json)) return null;
            Dictionary<string, object> payload = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
            if(null == payload || 0 == payload.Count) return null;
            InterfaceCommander.DeviceFacade device = InterfaceCommander.Instance.getDevice(channel);
            List<InstructionBody> lst = new List<InstructionBody>();
            foreach (string key in payload.Keys)
            {
                // Lookup by the section's name, so resolution goes through getSection(string) and
                // its suffix match.
                InstructionValues iV = Instance.GetInstructionValues(device, s.Name, key);
                if (null != iV)
                {
                    InstructionBody iB = GetInstruction(s, iV, payload[key]);
                    if (null != iB) lst.Add(iB);
                }
            }
            if (!lst.Any()) return null;

            // The same version and port values are set in getPortDataFailed; the two message
            // builders differ only in how the instruction list is filled.
            PortDataProtocolBody_046 pdpb_046 = PortDataProtocolBody_046.Create(2, false, lst);

            PortDataProtocolHeader pdph = PortDataProtocolHeader.Create(null);
            pdph.MajorVersion = 2;
            pdph.MinorVersion = 2;
            pdph.PortID = 46;
            pdph.TimeStamp = Convert.ToUInt64(RealTimeIO.HostTimeStamp);
            pdph.PortIdx = 0;
            pdph.BodyBigEndian = false;
            // Total size is the header's expected length plus the body's payload byte count.
            pdph.TotalSize = pdph.ExpectedHeaderLength + Convert.ToUInt32(pdpb_046.Payload.Count);
            return PortDataProtocolMessage_046.Create(pdph, pdpb_046);
        }

        /// <summary>
        /// Builds an error instruction for every instruction the channel reports as supported in
        /// this section, each carrying the failing HTTP status. Returns null when the channel has
        /// no device or nothing qualifies.
        /// </summary>
        internal static PortDataProtocolMessage_046 getPortDataFailed(HttpStatusCode err, Section s, int channel, string json)
        {
            InterfaceCommander.DeviceFacade device = InterfaceCommander.Instance.getDevice(channel);
            if(null == device) return null;
            // Every inner key is visited for every outer entry with no deduplication, so a key
            // listed under two entries yields two instruction bodies.
            var intfInstructions = InterfaceCommander.Instance.GetSupported(channel, s.ID);
            List<InstructionBody> lst = new List<InstructionBody>();
            foreach (var intf_instructions in intfInstructions.Values)
            {
                foreach (int key in intf_instructions.Keys)
                {
                    InstructionValues iV = Instance.GetInstructionValues(device, s.ID, key);
                    if (null != iV) 
                    {
                        InstructionBody iB = GetInstruction(s, iV, err);
                        if (null != iB) lst.Add(iB);
                    }
                }
            }
            if (!lst.Any()) return null;

            PortDataProtocolBody_046 pdpb_046 = PortDataProtocolBody_046.Create(2, false, lst);

            PortDataProtocolHeader pdph = PortDataProtocolHeader.Create(null);
            pdph.MajorVersion = 2;
            pdph.MinorVersion = 2;
            pdph.PortID = 46;
            pdph.TimeStamp = Convert.ToUInt64(RealTimeIO.HostTimeStamp);
            pdph.PortIdx = 0;
            pdph.BodyBigEndian = false;
            pdph.TotalSize = pdph.ExpectedHeaderLength + Convert.ToUInt32(pdpb_046.Payload.Count);
            return PortDataProtocolMessage_046.Create(pdph, pdpb_046);
        }

        /// <summary>
        /// Turns one REST response into at most one port 46 data item: an OK status converts the
        /// JSON body, any other status produces error instructions. The list is empty for a null
        /// message, an unknown section name or when no port message is built.
        /// </summary>
        public static List<SFDataItem> GetSFData(RESTProtocolMessage msg)
        {
            List<SFDataItem> data = new List<SFDataItem>();
            if(null == msg) return data;

            long hostTimeStamp = 0;
            // Captured before the conversion, so HostTime is the moment processing began while
            // CANTime is read again when the item is built.
            timingHelper.GetCurrentHostTimeStamp(ref hostTimeStamp);

            Section s = Instance.getSection(msg.Header.Section);
            if(null == s) return data;

            PortDataProtocolMessage_046 pdpm = null;

            pdpm = HttpClientManager.IsOK((HttpStatusCode)msg.Header.Result) ?
                                            getPortDataOK(s, msg.Header.Channel, (msg.Body as RESTProtocolBody)?.Content) :
                                            getPortDataFailed((HttpStatusCode)msg.Header.Result, s, msg.Header.Channel, (msg.Body as RESTProtocolBody)?.Content);
            if (null != pdpm) data.Add(new PortDataItem(Convert.ToInt32(pdpm.Header.TotalSize))
            {
                Data = pdpm.convertToByteListWithoutCRC().ToArray(),
                PortID = 46,
                PortIdx = 0,
                HostTime = hostTimeStamp,
                CANTime = Convert.ToUInt64(RealTimeIO.HostTimeStamp),
            });
            return data;
        }

        /// <summary>
        /// Converts a stored instruction value back into its REST form; a null or empty format
        /// returns the raw value.
        /// </summary>
        internal static object getRESTValue(InstructionBody instr, string format)
        {
            if (string.IsNullOrEmpty(format)) return instr.Value;
            switch (format)
            {
                case REST_Format_UTC:
                    // Integer division by 10,000,000 drops sub-second ticks, so 15,000,000 ticks
                    // become exactly one second after UTCStart; the result is shown in local time
                    // with its offset.
                    var uts = DateTimeUtil.UTCStart + TimeSpan.FromSeconds(Convert.ToInt64(instr.Value) / 10000000);
                    uts = uts.ToLocalTime();
                    return uts.ToString("yyyy-MM-ddTHH:mm:sszzz");
                case REST_Format_IP:
                    byte[] ipb = null;
                    if (instr.Value is Int32) ipb = BitConverter.GetBytes(Convert.ToInt32(instr.Value));
                    else if (instr.Value is UInt32) ipb = BitConverter.GetBytes(Convert.ToUInt32(instr.Value));
                    else ipb = new byte[] { 0, 0, 0, 0 };
                    return string.Format("{3}.{2}.{1}.{0}", ipb[0], ipb[1], ipb[2], ipb[3]);
                case REST_Format_HEX:
                    // Pads to two hex digits per byte of the integer type. For example, INSTR_U16 255
                    // gives "0x00FF" and INSTR_I32 255 gives "0x000000FF". Non-integer types return
                    // "0x00".
                    int l = 0;
                    switch (instr.Type)
                    {
                        case DataTypes.INSTR_I8:
                        case DataTypes.INSTR_U8: l = 2; break;

                        case DataTypes.INSTR_I16:
                        case DataTypes.INSTR_U16: l = 4; break;

                        case DataTypes.INSTR_I32:
                        case DataTypes.INSTR_U32: l = 8; break;

                        case DataTypes.INSTR_I64:
                        case DataTypes.INSTR_U64: l = 16; break;

                        default:
                            break;
                    }
                    // The inner Format builds the pattern, for example "0x{0:X04}" when l is 4,
                    // and the outer Format applies it to the value.
                    return l != 0 ? string.Format(string.Format("0x{{0:X0{0}}}", l), instr.Value) : "0x00";
                case REST_Format_FIRMWARE_VERSION:
                default:
                    return instr.getFormatValue(format);
            }
        }

        /// <summary>
        /// Builds a REST message for a port 46 message that holds one section; the section and
        /// request kind are taken from the first instruction, so Instructions must not be empty.
        /// </summary>
        public static RESTProtocolMessage getRESTMsg(PortDataProtocolMessage_046 pdpm, int channel)
        {
            int section = Convert.ToInt32(pdpm.Body.Instructions[0].Section);
            Section s = Instance.getSection(section);
            RequestType requestType = Request2RESTType(pdpm.Body.Instructions[0].Request);
            // Unknown section IDs and requests that Request2RESTType cannot map drop the message.
            if (null == s || (RequestType)127 == requestType) return null;

            RESTProtocolHeader rph = RESTProtocolHeader.Create(null);
            rph.Type = Request2RESTType(pdpm.Body.Instructions[0].Request);
            rph.Result = 200;
            rph.Section = s.Name;
            rph.Channel = channel;
            // Convert.ToByte throws if the expected header length plus the section name length
            // exceeds 255.
            rph.HeaderLength = Convert.ToByte(rph.ExpectedHeaderLength + rph.Section.Length);
            InterfaceCommander.DeviceFacade device = InterfaceCommander.Instance.getDevice(channel);

            // GET_ASYNC messages carry no payload, only the header with the section name.
            if (RequestType.GET_ASYNC == requestType)
            {
                rph.PayloadLength = 0;
                return RESTProtocolMessage.Create(rph, RESTProtocolBody.Create(null));
            }
            Dictionary<string, object> payload = new Dictionary<string, object>();
            foreach (var iB in pdpm.Body.Instructions)
            {
                InstructionValues iV = Instance.GetInstructionValues(device, section, (int)iB.ID);
                if (null != iV)
                {
                    // Keyed by instruction name, so two instructions resolving to the same name
                    // leave only the later value; instructions with no definition for this device
                    // are skipped.
                    payload[iV.Name] = getRESTValue(iB, iV.Format);
                }
            }
            RESTProtocolBody rpb = RESTProtocolBody.Create(JsonConvert.SerializeObject(payload));
            rph.PayloadLength = Convert.ToUInt16(rpb.Payload.Count);
            return RESTProtocolMessage.Create(rph, rpb);
        }

        /// <summary>
        /// Produces REST messages only when the channel's protocol is REST; otherwise the list
        /// stays empty.
        /// </summary>
        public static List<RESTProtocolMessage> GetRESTMessage(SFDataItem sfData)
        {
            List<RESTProtocolMessage> lstMsgs = new List<RESTProtocolMessage>(); 
            if (ApplicationProtocolType.RESTMsg != InterfaceCommander.Instance.GetProtocol(sfData.CAN)) return lstMsgs;
            // Items that are already REST data are wrapped directly without any table lookup.
            if(sfData is RESTDataItem) 
            {
                RESTProtocolMessage rpm = RESTProtocolMessage.Create(sfData as RESTDataItem);
                if (null != rpm) lstMsgs.Add(rpm);
                return lstMsgs;
            }
            PortDataProtocolMessage_046 pdpm = PortDataProtocolMessage_046.Create(sfData);
            if (0 == (pdpm?.Body?.Instructions?.Length ?? 0)) return lstMsgs;
            // The port 46 message is split by section and each part converted separately; parts
            // that getRESTMsg rejects are left out of the list.
            foreach (PortDataProtocolMessage_046 pdp in pdpm.GetSectionMessages())
            {
                RESTProtocolMessage msg = getRESTMsg(pdp, sfData.CAN);
                if(null != msg) lstMsgs.Add(msg);
            }
            return lstMsgs;
        }
    }
}
