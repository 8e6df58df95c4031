/*
 * Reads JSON definition files into dictionaries and builds interface, section, parameter, status
 * and command definitions from them, then converts between data type enums and between response
 * and result codes. GetDefinitions loads a file's top-level object. Parse<T> takes that object,
 * builds the one SectionDefinition the file describes through ParseSection, and hands each entry
 * of the list under a given key to an item parser such as paramParse, statusParse or commandParse.
 * Those item parsers share ParseInstruction, ParseValuedParam and parseRESTDefiniton for common
 * fields. The parsing methods print caught exceptions to the console and return null, false or an
 * empty list in their place. The conversion and mapping methods are stateless switch tables.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using SmartFrame.Basic.Properties;

namespace SmartFrame.Basic
{
    public static partial class SMSInterfaceUtils
    {
        /// <summary>
        /// Default network endpoints for the host and the device variants, kept as plain string
        /// constants; nothing in this class parses or checks them.
        /// </summary>
        public const string DefPCHostIPstring = "192.168.11.1";
        public const string DefTMIBIPstring = "192.168.11.2";
        public const string DefTMIB49IPstring = "192.168.11.3"; // new base address for MPC5748G enb revison 11+
        public const string DefTMIB50IPstring = "192.168.11.4";
        public const string DefTMIB51IPstring = "192.168.11.5"; // new base address for MPC5748G enb Radar32 revison 11+
        public const string DefSensorIPstring = "192.168.11.11"; // Camera
        public const string DefUMRR12CamIPString = "192.168.17.168"; // UMRR12 by default (configurable on device)
        public const string DefComHubIPstring = "192.168.11.100";
        public const string DefSDLCIPstring = "192.168.11.101";
        public const string DefSMSCam_IPstring = "192.168.11.101";

        /// <summary>
        /// Port numbers that go with the default endpoints above.
        /// </summary>
        public const ushort DefHTTPPort = 80;
        public const ushort DefPCHostPort = 55555;

        #region file extensions

        /*
         * file extensions for interface definition files
         */

        /// <summary>
        /// file extension for interface parameter definitions
        /// </summary>
        public const string paramExt = ".param";
        /// <summary>
        /// file extension for interface status definitions
        /// </summary>
        public const string statusExt = ".status";
        /// <summary>
        /// file extension for interface command definitions
        /// </summary>
        public const string commandExt = ".command";
        /// <summary>
        /// file extension for interface port configuration
        /// </summary>
        public const string portExt = ".port";
        /// <summary>
        /// file extension for interface definitions
        /// </summary>
        public const string interfaceExt = ".interface";

        #endregion file extensions

        #region defintion keys

        /*
         * keys of the instruction definitions stored in files
         */

        public const string SectionGroup_Base = "base";
        /// <summary>
        /// These four group names are the only ones ParseSection keeps. Any other group value,
        /// including a differently cased one such as "Base", is replaced by
        /// SectionGroup_Development, which is also SectionDefinition.Group's default.
        /// </summary>
        public const string SectionGroup_Platform = "platform";
        public const string SectionGroup_Project = "project";
        public const string SectionGroup_Development = "development";

        /// <summary>
        /// Holds the numeric section key. It is read with Convert.ToUInt16, so a negative value or
        /// one above 65535 makes ParseSection fail and return null.
        /// </summary>
        const string sectionKey = "section";
        public const string nameKey = "name";
        public const string dimensionsKey = "dimensions";
        public const string statusKey = "status";
        public const string commandsKey = "commands";
        public const string parametersKey = "parameters";
        const string groupKey = "group";

        public const string idKey = "id";
        public const string typeKey = "type";
        /// <summary>
        /// Read as an int and cast to InterfaceID. InterfaceParse then accepts only the IDs listed
        /// in its switch.
        /// </summary>
        const string identifierKey = "identifier";
        /// <summary>
        /// The three version_* keys are mandatory in InterfaceParse, while the format_version_*
        /// keys below them are optional.
        /// </summary>
        const string verMajorKey = "version_major";
        const string verMinorKey = "version_minor";
        const string verPatchKey = "version_patch";
        const string verFormatMajorKey = "format_version_major";
        const string verFormatMinorKey = "format_version_minor";
        const string verFormatPatchKey = "format_version_patch";
        const string contentKey = "content";
        /// <summary>
        /// Commands read access and level as numbers, and level wins when both are given. Valued
        /// parameters store access as a string.
        /// </summary>
        public const string accessKey = "access";
        public const string levelKey = "level";
        const string argumentKey = "argument";
        const string minKey = "min";
        const string maxKey = "max";
        /// <summary>
        /// save sets ValuedParamDefinition.IsPersistent, and zero sets StatusDefinition.IsZero;
        /// both go through Convert.ToBoolean.
        /// </summary>
        const string saveKey = "save";
        const string zeroKey = "zero";
        const string formatKey = "format";
        /// <summary>
        /// Names the object inside a REST entry whose integer-string keys map to arrays of integer
        /// arrays. parseMapping turns it into RESTStatusCodeMapping.
        /// </summary>
        const string mappingKey = "code2response";
        /// <summary>
        /// key value for comment section
        /// </summary>
        public const string commentKey = "comment";
        /// <summary>
        /// Element count of one dimension, read as a ushort. Together with the name, it feeds
        /// SectionDefinition.GetDimensionSignature.
        /// </summary>
        public const string elementsKey = "elements";
        public const string publicKey = "public";
        public const string defaultKey = "default";

        /// <summary>
        /// Names a nested object carrying format and code2response. Its presence alone decides
        /// IsREST.
        /// </summary>
        public const string RESTKey = "REST";

        #endregion defintion keys

        #region Json file utils

        /// <summary>
        /// Returns the file's top-level JSON object. A missing file gives an empty dictionary, so
        /// callers can test with Any() instead of null. The parsers below expect nested objects as
        /// Dictionary&lt;string, object&gt; and arrays as ArrayList.
        /// </summary>
        public static Dictionary<string, object> GetDefinitions(string path)
        {
            Dictionary<string, object> definition = null;
            if (File.Exists(path))
            {
                string jsonString = File.ReadAllText(path);
                // The parsers read values through Convert rather than casts, so a numeric string
                // such as "5" is accepted wherever a number is expected.
                definition = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(jsonString);
            }

            // The null-coalescing fallback also covers a file whose JSON deserializes to null.
            return definition ?? new Dictionary<string, object>();
        }

        #endregion Json file utils

        #region parse files to instruction definition

        // this version is only used for autogenerating parsers to test compatibility
        public static SectionDefinition ParseSection(InterfaceDefinition ifc, Dictionary<string, object> Definitions)
        {
            // Builds the section that every item of one file shares, from the top-level name,
            // section, optional comment, group and dimensions. A missing name or section throws
            // here and is caught below, so the caller gets null.
            try
            {
                if (!Definitions.ContainsKey(nameKey))
                {
                    throw new Exception("ParseSection - missing mandatory entry 'name'");
                }
                if (!Definitions.ContainsKey(sectionKey))
                {
                    throw new Exception("ParseSection - missing mandatory entry 'section'");
                }

                // Key goes through Convert.ToUInt16, so a value like 70000 throws
                // OverflowException and the whole section is dropped. Description falls back to
                // "-" when there is no comment.
                SectionDefinition section = new SectionDefinition
                {
                    Ifc = ifc,
                    Name = Definitions[nameKey].ToString(),
                    Key = Convert.ToUInt16(Definitions[sectionKey]),
                    Description = Definitions.ContainsKey(commentKey) ? Definitions[commentKey].ToString() : "-",
                };
                if (Definitions.ContainsKey(groupKey))
                {
                    section.Group = Definitions[groupKey].ToString();
                }
                // Matching is exact and case-sensitive, so only the four constant spellings
                // survive. Everything else becomes development.
                switch (section.Group)
                {
                    case SectionGroup_Base:
                    case SectionGroup_Platform:
                    case SectionGroup_Project:
                    case SectionGroup_Development:
                        break;
                    default:
                        section.Group = SectionGroup_Development;
                        break;
                }

                if (Definitions.ContainsKey(dimensionsKey))
                {
                    // The cast needs a JSON array, and an object or scalar throws
                    // InvalidCastException, dropping the section. ParseDimensions returns null
                    // rather than an empty list when no entry is usable. Dimensions then stays
                    // null, and the signatures count zero dimensions.
                    section.Dimensions = ParseDimensions((ArrayList)Definitions[dimensionsKey]);
                }

                return section;
            }
            catch (Exception E)
            {
                Console.WriteLine(E.Message);
            }
            return null;
        }

        /// <summary>
        /// Returns the instructions listed under itemsKey, for example "parameters" together with
        /// paramParse. All items get the same SectionDefinition instance, so the section's
        /// signature feeds each item's signature.
        /// </summary>
        public static IList<BaseInstructionDefinition> Parse<T>(InterfaceDefinition ifc, Func<SectionDefinition, Dictionary<string, object>, T> instructionParser, string itemsKey, Dictionary<string, object> Definitions) where T : BaseInstructionDefinition
        {
            List<BaseInstructionDefinition> Parameters = new List<BaseInstructionDefinition>();
            // Null or empty input, a file without itemsKey, or a section that fails to parse each
            // give an empty list, never null.
            if (Definitions == null || !Definitions.Any())
            {
                return Parameters;
            }
            try
            {
                // check wether its the section definitions we are asked for
                if (!Definitions.ContainsKey(itemsKey))
                {
                    return Parameters;
                }

                // check if we can get a section defintion from this pair of data
                SectionDefinition section = ParseSection(ifc, Definitions);
                // ParseSection only runs after itemsKey was found, so a file that holds section
                // data but no items yields nothing.
                if (section == null)
                {
                    return Parameters;
                }

                // -> now go thru the items
                foreach (Dictionary<string, object> currentDefinition in (ArrayList)Definitions[itemsKey])
                {
                    // An item the parser rejects comes back as null and is skipped without
                    // affecting the other items.
                    T par = instructionParser(section, currentDefinition);
                    if (par != null)
                    {
                        Parameters.Add(par);
                    }
                }
            }
            catch (Exception E)
            {
                // Clearing means a structural failure yields no items at all, not a partial list.
                // Examples are itemsKey holding a non-array or an entry that is not an object,
                // which makes the foreach cast throw.
                Parameters.Clear();
                Console.WriteLine(E.Message);
            }
            return Parameters;
        }

        /// <summary>
        /// Fills a ParamDefinition from one item. It takes the common fields, type and access
        /// through ParseValuedParam, then optional min, max and REST settings. Min and Max stay 0
        /// when absent, and any failure gives null, which Parse&lt;T&gt; skips.
        /// </summary>
        public static ParamDefinition paramParse(SectionDefinition section, Dictionary<string, object> Definitions)
        {
            if (Definitions == null || !Definitions.Any())
            {
                return null;
            }
            try
            {
                var newPar = new ParamDefinition { Section = section };
                if (!ParseValuedParam(newPar, Definitions))
                {
                    return null;
                }
                if (Definitions.ContainsKey(minKey))
                {
                    // Convert.ToInt64 accepts numbers in long range and numeric strings. A
                    // fractional value is rounded to even, so 2.5 becomes 2.
                    newPar.Min = Convert.ToInt64(Definitions[minKey]);
                }
                if (Definitions.ContainsKey(maxKey))
                {
                    newPar.Max = Convert.ToInt64(Definitions[maxKey]);
                }

                if (Definitions.ContainsKey(RESTKey))
                {
                    // IsREST becomes true whenever the REST entry is an object, even an empty one.
                    // If the entry is not an object, the as-cast yields null and IsREST ends up
                    // false.
                    newPar.IsREST = parseRESTDefiniton(newPar, Definitions[RESTKey] as Dictionary<string, object>);
                }

                return newPar;
            }
            catch (Exception E)
            {
                Console.WriteLine(E.Message);
            }
            return null;
        }

        /// <summary>
        /// Follows the same steps as paramParse but reads no min or max. IsZero keeps its default
        /// of true unless a zero entry is given.
        /// </summary>
        public static StatusDefinition statusParse(SectionDefinition section, Dictionary<string, object> Definitions)
        {
            if (Definitions == null || !Definitions.Any())
            {
                return null;
            }

            try
            {
                var newPar = new StatusDefinition { Section = section };
                if (!ParseValuedParam(newPar, Definitions))
                {
                    return null;
                }
                if (Definitions.ContainsKey(zeroKey))
                {
                    // Accepts JSON true/false, the strings "true"/"false" and numbers, where any
                    // non-zero number is true. Any other string throws, and the item is dropped.
                    newPar.IsZero = Convert.ToBoolean(Definitions[zeroKey]);
                }

                if (Definitions.ContainsKey(RESTKey))
                {
                    newPar.IsREST = parseRESTDefiniton(newPar, Definitions[RESTKey] as Dictionary<string, object>);
                }

                return newPar;
            }
            catch (Exception E)
            {
                Console.WriteLine(E.Message);
            }
            return null;
        }

        /// <summary>
        /// Commands use ParseInstruction only, so they need no type entry, and they keep access as
        /// a capped number instead of a string.
        /// </summary>
        public static CommandDefinition commandParse(SectionDefinition section, Dictionary<string, object> Definitions)
        {
            if (Definitions == null || !Definitions.Any())
            {
                return null;
            }
            try
            {
                CommandDefinition newPar = new CommandDefinition { Section = section };
                if (!ParseInstruction(newPar, Definitions))
                {
                    return null;
                }
                // Access is 0 unless access or level is given. Level is read last and wins, so
                // access 3 with level 1 gives 1.
                newPar.Access = 0;
                if (Definitions.ContainsKey(accessKey))
                {
                    newPar.Access = Convert.ToUInt16(Definitions[accessKey]);
                }

                // see if we should use level instead of access
                if (Definitions.ContainsKey(levelKey))
                {
                    newPar.Access = Convert.ToUInt16(Definitions[levelKey]);
                }

                // Values above 5 are capped, so level 9 becomes 5. A negative value never gets
                // here, because Convert.ToUInt16 throws on it and the command is dropped.
                if (5 < newPar.Access)
                {
                    newPar.Access = 5;
                }
                if (Definitions.ContainsKey(argumentKey))
                {
                    // Argument is part of CommandDefinition.GetSignature, so changing it in a file
                    // changes the command's signature.
                    newPar.Argument = Definitions[argumentKey].ToString();
                }
                if (Definitions.ContainsKey(minKey))
                {
                    // Min and Max both stay 0 when absent.
                    newPar.Min = Convert.ToInt64(Definitions[minKey]);
                }
                if (Definitions.ContainsKey(maxKey))
                {
                    newPar.Max = Convert.ToInt64(Definitions[maxKey]);
                }
                
                if (Definitions.ContainsKey(RESTKey))
                {
                    newPar.IsREST = parseRESTDefiniton(newPar, Definitions[RESTKey] as Dictionary<string, object>);
                }

                return newPar;
            }
            catch (Exception E)
            {
                Console.WriteLine(E.Message);
            }
            return null;
        }

        /// <summary>
        /// Builds the InterfaceDefinition from a top-level object. Name, identifier, the three
        /// version keys and content are all required. A missing one returns null without printing
        /// anything, unlike the section parsers.
        /// </summary>
        public static InterfaceDefinition InterfaceParse(Dictionary<string, object> Definitions)
        {
            if (Definitions == null || !Definitions.Any())
            {
                return null;
            }
            try
            {
                if (!Definitions.ContainsKey(nameKey))
                {
                    return null;
                }
                if (!Definitions.ContainsKey(identifierKey))
                {
                    return null;
                }
                if (!Definitions.ContainsKey(verMajorKey))
                {
                    return null;
                }
                if (!Definitions.ContainsKey(verMinorKey))
                {
                    return null;
                }
                if (!Definitions.ContainsKey(verPatchKey))
                {
                    return null;
                }
                if (!Definitions.ContainsKey(contentKey))
                {
                    return null;
                }
                // The cast has no range check, so the switch below is what rejects values. For
                // example, 99 (ifcTM_A1) and 100 (Control) are enum members but return null here.
                InterfaceID ifcID = (InterfaceID)Convert.ToInt32(Definitions[identifierKey]);

                // Enum aliases share values, so an identifier of 1 passes as ifcTM (ifcTM_12 is
                // the same value), and 5 passes as ifcAutomotive (the same as ifcAutomotive_96).
                switch (ifcID)
                {
                    case InterfaceID.ifcBase:
                    case InterfaceID.ifcTM:
                    case InterfaceID.ifcEOL:
                    case InterfaceID.ifcBootLoader:
                    case InterfaceID.ifcAutomotive_11:
                    case InterfaceID.ifcAutomotive:
                    case InterfaceID.ifcAutomotive_11_mse:
                    case InterfaceID.ifcAutomotive_96_coll:
                    case InterfaceID.ifcTM_11:
                    case InterfaceID.ifcAutomotive_9d_coll:
                    case InterfaceID.ifcAutomotive_9f_coll:
                    case InterfaceID.ifcTM_A4:
                    case InterfaceID.ifcTM_A7:
                    case InterfaceID.ifcComHub:
                        break;
                    default:
                        return null;
                }

                var ifcDef = new InterfaceDefinition
                {
                    Name = Definitions[nameKey].ToString(),
                    ID = ifcID
                };
                ifcDef.Version.Major = Convert.ToInt32(Definitions[verMajorKey]);
                ifcDef.Version.Minor = Convert.ToInt32(Definitions[verMinorKey]);
                ifcDef.Version.Patch = Convert.ToInt32(Definitions[verPatchKey]);
                // InitializedFields is a bit mask of what was read: 1 for major, 2 for minor and 4
                // for patch, so 7 marks all three.
                ifcDef.Version.InitializedFields = 7ul;

                // Format minor and patch are only read when format major is present. Major and
                // patch without minor set bits 1 and 4, giving 5, and leave bit 2 as it was.
                if (Definitions.ContainsKey(verFormatMajorKey))
                {
                    ifcDef.FormatVersion.Major = Convert.ToInt32(Definitions[verFormatMajorKey]);
                    ifcDef.FormatVersion.InitializedFields |= 1ul;
                    if (Definitions.ContainsKey(verFormatMinorKey))
                    {
                        ifcDef.FormatVersion.Minor = Convert.ToInt32(Definitions[verFormatMinorKey]);
                        ifcDef.FormatVersion.InitializedFields |= 2ul;
                    }
                    if (Definitions.ContainsKey(verFormatPatchKey))
                    {
                        ifcDef.FormatVersion.Patch = Convert.ToInt32(Definitions[verFormatPatchKey]);
                        ifcDef.FormatVersion.InitializedFields |= 4ul;
                    }
                }
                else
                {
                    // Without a format major the format version counts as major 1 with all three
                    // bits set. Minor and patch are not assigned here.
                    ifcDef.FormatVersion.Major = 1;
                    ifcDef.FormatVersion.InitializedFields = 7ul;
                }

                // Each content entry is cast to string. A non-string entry, or content that is not
                // an array, throws, and the catch returns null for the whole interface.
                foreach (string content in (ArrayList)Definitions[contentKey])
                {
                    ifcDef.Content.Add(content);
                }

                return ifcDef;
            }
            catch (Exception E)
            {
                Console.WriteLine(E.Message);
            }
            return null;
        }

        /// <summary>
        /// Null input gives null. Entries that are not objects, or that lack name or elements, are
        /// skipped. If none remain, the result is null, not an empty list.
        /// </summary>
        static IList<DimensionDefinition> ParseDimensions(ArrayList Definitions)
        {
            if (Definitions == null)
            {
                return null;
            }

            List<DimensionDefinition> dimensions = new List<DimensionDefinition>();

            foreach (object def in Definitions)
            {
                var par = ParseDimension(def as Dictionary<string, object>);
                if (par != null)
                {
                    dimensions.Add(par);
                }
            }

            if (!dimensions.Any())
            {
                return null;
            }

            return dimensions;
        }

        /// <summary>
        /// Returns null for a missing object or a failed entry, so ParseDimensions can skip it
        /// without stopping the loop.
        /// </summary>
        static DimensionDefinition ParseDimension(Dictionary<string, object> Definitions)
        {
            try
            {
                // sanity check
                if (Definitions == null)
                {
                    return null;
                }
                if (!Definitions.ContainsKey(nameKey))
                {
                    throw new Exception("ParseDimension - missing mandatory entry 'name'");
                }
                if (!Definitions.ContainsKey(elementsKey))
                {
                    throw new Exception("ParseDimension - missing mandatory entry 'elements'");
                }

                // Elements goes through Convert.ToUInt16, so values outside 0 to 65535 throw and
                // only this dimension is skipped.
                DimensionDefinition def = new DimensionDefinition
                {
                    Name = Definitions[nameKey].ToString(),
                    Elements = Convert.ToUInt16(Definitions[elementsKey])
                };
                if (Definitions.ContainsKey(commentKey))
                {
                    def.Description = Definitions[commentKey].ToString();
                }
                else
                {
                    def.Description = "-";
                }
                return def;
            }
            catch (Exception E)
            {
                Console.WriteLine(E.Message);
            }
            return null;
        }

        /// <summary>
        /// Fills the fields every instruction shares: name and id are mandatory, comment defaults
        /// to "-" and public keeps false. Any failure returns false, and the typed parsers then
        /// return null.
        /// </summary>
        static bool ParseInstruction(BaseInstructionDefinition def, Dictionary<string, object> Definitions)
        {
            try
            {
                if (!Definitions.ContainsKey(nameKey))
                {
                    throw new Exception("ParseInstruction - missing mandatory entry 'name'");
                }
                if (!Definitions.ContainsKey(idKey))
                {
                    throw new Exception("ParseInstruction - missing mandatory entry 'id'");
                }
                
                def.Name = Definitions[nameKey].ToString();
                // ID is a ushort, so an id of -1 or 70000 throws OverflowException, which is
                // caught below.
                def.ID = Convert.ToUInt16(Definitions[idKey]);

                if (Definitions.ContainsKey(commentKey))
                {
                    def.Description = Definitions[commentKey].ToString();
                }
                else
                {
                    def.Description = "-";
                }
                // public flag
                if (Definitions.ContainsKey(publicKey))
                {
                    def.IsPublic = Convert.ToBoolean(Definitions[publicKey]);
                }
                return true;
            }
            catch (Exception E)
            {
                Console.WriteLine(E.Message);
            }
            return false;
        }

        /// <summary>
        /// Runs ParseInstruction first and stops if it fails, then requires type. Type and Access
        /// are kept as the raw strings from the file.
        /// </summary>
        static bool ParseValuedParam(ValuedParamDefinition def, Dictionary<string, object> Definitions)
        {
            if (!ParseInstruction(def, Definitions))
            {
                return false;
            }
            try
            {
                if (!Definitions.ContainsKey(typeKey))
                {
                    throw new Exception("ParseValuedParam - missing mandatory entry 'type'");
                }

                // Type is stored without validation and feeds ValuedParamDefinition.GetSignature.
                // ParseDataType can turn it into a DataTypes value, mapping unknown text to
                // INSTR_I32.
                def.Type = Definitions[typeKey].ToString();
                def.Access = Definitions[accessKey].ToString();

                // save flag
                if (Definitions.ContainsKey(saveKey))
                {
                    def.IsPersistent = Convert.ToBoolean(Definitions[saveKey]);
                }
                return true;
            }
            catch (Exception E)
            {
                Console.WriteLine(E.Message);
            }
            return false;
        }

        /// <summary>
        /// Turns the code2response object into a map from each integer key to a list of integer
        /// lists, e.g. {"5": [[400, 404], [500]]} gives 5 mapped to [[400, 404], [500]].
        /// Non-integer keys and non-array inner entries are skipped, and inner values that don't
        /// convert to int are dropped. A key whose value is not an array makes the foreach throw,
        /// which the calling item parser catches, dropping the item.
        /// </summary>
        static Dictionary<int, List<List<int>>> parseMapping(Dictionary<string, object> Definitions)
        {
            if (Definitions == null)
                return null;

            var mapping = new Dictionary<int, List<List<int>>>();
            foreach (string smartframeErr in Definitions.Keys)
            {
                if (int.TryParse(smartframeErr, out int smartframeErrVal))
                {
                    // Keys such as "5" and "05" parse to the same int, so the one enumerated later
                    // replaces the earlier list.
                    mapping[smartframeErrVal] = new List<List<int>>();
                    foreach (object httpErrArray_objs in Definitions[smartframeErr] as ArrayList)
                    {
                        var httpErrArray = httpErrArray_objs as ArrayList;
                        if (httpErrArray != null)
                        {
                            var dictReponses= new List<int>();
                            mapping[smartframeErrVal].Add(dictReponses);
                            foreach (object httpErrCode in httpErrArray)
                            {
                                try
                                {
                                    dictReponses.Add(Convert.ToInt32(httpErrCode));
                                }
                                catch
                                { }
                            }
                        }
                    }
                }
            }

            // An object without any integer key gives null, so RESTStatusCodeMapping is null
            // rather than empty.
            if (!mapping.Any())
                return null;

            return mapping;
        }

        /// <summary>
        /// Sets the REST format and status code mapping when present. Returns whether a REST object
        /// was given at all, and the item parsers store that as IsREST.
        /// </summary>
        static bool parseRESTDefiniton(BaseInstructionDefinition par, Dictionary<string, object> Definitions)
        {
            if (Definitions == null)
                return false;


            if (Definitions.ContainsKey(formatKey))
                par.RESTFormat = Definitions[formatKey].ToString();

            if (Definitions.ContainsKey(mappingKey))
                par.RESTStatusCodeMapping = parseMapping(Definitions[mappingKey] as Dictionary<string, object>);

            return true;
        }

        #endregion parse files to instruction definition

        #region type conversion

        /// <summary>
        /// Gives the short name that ParseDataType reads back, e.g. INSTR_U16 gives "u16". A value
        /// outside the enum gives an empty string.
        /// </summary>
        public static string GetTypeString(DataTypes type)
        {
            switch (type)
            {
                case DataTypes.INSTR_I8:
                    return "i8";

                case DataTypes.INSTR_U8:
                    return "u8";

                case DataTypes.INSTR_I16:
                    return "i16";

                case DataTypes.INSTR_U16:
                    return "u16";

                case DataTypes.INSTR_I32:
                    return "i32";

                case DataTypes.INSTR_U32:
                    return "u32";

                case DataTypes.INSTR_F32:
                    return "f32";
                case DataTypes.INSTR_F64:
                    return "f64";
                case DataTypes.INSTR_I64:
                    return "i64";

                case DataTypes.INSTR_U64:
                    return "u64";

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Matches by prefix after trimming leading whitespace and lowercasing, so "U16 value"
        /// gives INSTR_U16. Blank input gives INSTR_U32, while unrecognised text gives INSTR_I32.
        /// No two prefixes overlap, so the check order does not change results.
        /// </summary>
        public static DataTypes ParseDataType(string s)
        {
            if (string.IsNullOrWhiteSpace(s))
            {
                return DataTypes.INSTR_U32;
            }
            string st = s.TrimStart();
            string stl = st.ToLower();

            if (stl.StartsWith("i8"))
            {
                return DataTypes.INSTR_I8;
            }
            if (stl.StartsWith("u8"))
            {
                return DataTypes.INSTR_U8;
            }
            if (stl.StartsWith("i16"))
            {
                return DataTypes.INSTR_I16;
            }
            if (stl.StartsWith("u16"))
            {
                return DataTypes.INSTR_U16;
            }
            if (stl.StartsWith("i32"))
            {
                return DataTypes.INSTR_I32;
            }
            if (stl.StartsWith("u32"))
            {
                return DataTypes.INSTR_U32;
            }
            if (stl.StartsWith("f32"))
            {
                return DataTypes.INSTR_F32;
            }
            if (stl.StartsWith("f64"))
            {
                return DataTypes.INSTR_F64;
            }
            if (stl.StartsWith("i64"))
            {
                return DataTypes.INSTR_I64;
            }
            if (stl.StartsWith("u64"))
            {
                return DataTypes.INSTR_U64;
            }
            return DataTypes.INSTR_I32;
        }

        /// <summary>
        /// Uses the runtime type code of the value, so a boxed double gives INSTR_F64. Null, bool,
        /// decimal, string and other types give 0.
        /// </summary>
        public static DataTypes DataTypesOfObject(object o)
        {
            return TypeCode2DataTypes(Convert.GetTypeCode(o));
        }

        public static DataTypes TypeCode2DataTypes(TypeCode tc)
        {
            switch (tc)
            {
                case TypeCode.SByte:
                    return DataTypes.INSTR_I8;

                case TypeCode.Byte:
                    return DataTypes.INSTR_U8;

                case TypeCode.Int16:
                    return DataTypes.INSTR_I16;

                case TypeCode.UInt16:
                    return DataTypes.INSTR_U16;

                case TypeCode.Int32:
                    return DataTypes.INSTR_I32;

                case TypeCode.UInt32:
                    return DataTypes.INSTR_U32;

                case TypeCode.Single:
                    return DataTypes.INSTR_F32;

                case TypeCode.Int64:
                    return DataTypes.INSTR_I64;

                case TypeCode.UInt64:
                    return DataTypes.INSTR_U64;

                case TypeCode.Double:
                    return DataTypes.INSTR_F64;

                default:
                    // 0 is not a DataTypes member, since the members start at 1, so callers can
                    // tell it from every real type.
                    return 0;
            }
        }

        /// <summary>
        /// INSTR_F32 maps to IEEE754Float, which has the same value as f32, and INSTR_I32 maps to
        /// Int, which has the same value as int32. Anything outside the ten types gives invalid.
        /// </summary>
        public static UATDataTypes DataTypes2UATDataTypes(DataTypes dt)
        {
            switch (dt)
            {
                case DataTypes.INSTR_F32:
                    return UATDataTypes.IEEE754Float;
                case DataTypes.INSTR_I8:
                    return UATDataTypes.int8;
                case DataTypes.INSTR_U8:
                    return UATDataTypes.uint8;
                case DataTypes.INSTR_I16:
                    return UATDataTypes.int16;
                case DataTypes.INSTR_U16:
                    return UATDataTypes.uint16;
                case DataTypes.INSTR_U32:
                    return UATDataTypes.uint32;
                case DataTypes.INSTR_I32:
                    // should have become int32, but the UAT integration is hindering us
                    return UATDataTypes.Int;
                case DataTypes.INSTR_I64:
                    return UATDataTypes.int64;
                case DataTypes.INSTR_U64:
                    return UATDataTypes.uint64;
                case DataTypes.INSTR_F64:
                    return UATDataTypes.f64;
                default:
                    return UATDataTypes.invalid;
            }
        }

        /// <summary>
        /// Reverses DataTypes2UATDataTypes for the ten shared types. VirtualFloat, invalid and the
        /// types from DoubleAsFloat onward return 0.
        /// </summary>
        public static DataTypes UATDataTypes2DataTypes(UATDataTypes udt)
        {
            switch (udt)
            {
                case UATDataTypes.IEEE754Float:
                    return DataTypes.INSTR_F32;

                case UATDataTypes.int8:
                    return DataTypes.INSTR_I8;

                case UATDataTypes.uint8:
                    return DataTypes.INSTR_U8;

                case UATDataTypes.int16:
                    return DataTypes.INSTR_I16;

                case UATDataTypes.uint16:
                    return DataTypes.INSTR_U16;

                case UATDataTypes.uint32:
                    return DataTypes.INSTR_U32;

                case UATDataTypes.Int:
                    return DataTypes.INSTR_I32;

                case UATDataTypes.int64:
                    return DataTypes.INSTR_I64;

                case UATDataTypes.uint64:
                    return DataTypes.INSTR_U64;

                case UATDataTypes.f64:
                    return DataTypes.INSTR_F64;
                default:
                    return 0;
            }
        }

        #endregion type conversion

        #region response mapping

        /// <summary>
        /// Translates a device response into a UAT result. NoResponse, Err_Protection and
        /// Err_Signature are offset by 1000, so Err_Signature (13) gives 1013, which is
        /// InstrErr_Signature. Responses without a case, such as ValueOutOfRange, give Unknown.
        /// </summary>
        public static UATResultCode GetUATResult(Responses r)
        {
            switch (r)
            {
                case Responses.Succes: return UATResultCode.OK;
                case Responses.Err: return UATResultCode.Unknown;
                case Responses.Err_Request: return UATResultCode.TypeInvalid;
                case Responses.Err_Section: return UATResultCode.ActionInvalid;
                case Responses.Err_ID: return UATResultCode.ParameterInvalid;
                case Responses.Err_Min: return UATResultCode.ParameteterValueInvalid_TooSmall;
                case Responses.Err_Max: return UATResultCode.ParameteterValueInvalid_TooBig;
                case Responses.Err_NaN: return UATResultCode.ParameteterValueInvalid_NaN;
                case Responses.Err_Type: return UATResultCode.InvalidDataType;
                case Responses.Err_DIM: return UATResultCode.DimensionInvalid;
                case Responses.Err_Element: return UATResultCode.ParameteterValueInvalid_OutOfBounds;
                case Responses.Err_AccessLevel: return UATResultCode.AccessLevel;

                case Responses.NoResponse:
                case Responses.Err_Protection:
                case Responses.Err_Signature:
                    return (UATResultCode)(1000 + (int)r);
                default: return UATResultCode.Unknown;
            }
        }

        /// <summary>
        /// Reverses GetUATResult, so GetResponse(GetUATResult(r)) returns r for each response that
        /// has its own case there. All other result codes, such as Timeout or the Exception codes,
        /// give Err.
        /// </summary>
        public static Responses GetResponse(UATResultCode u)
        {
            switch (u)
            {
                case UATResultCode.OK: return Responses.Succes;
                case UATResultCode.Unknown: return Responses.Err;
                case UATResultCode.TypeInvalid: return Responses.Err_Request;
                case UATResultCode.ActionInvalid: return Responses.Err_Section;
                case UATResultCode.ParameterInvalid: return Responses.Err_ID;
                case UATResultCode.ParameteterValueInvalid_TooSmall: return Responses.Err_Min;
                case UATResultCode.ParameteterValueInvalid_TooBig: return Responses.Err_Max;
                case UATResultCode.ParameteterValueInvalid_NaN: return Responses.Err_NaN;
                case UATResultCode.InvalidDataType: return Responses.Err_Type;
                case UATResultCode.DimensionInvalid: return Responses.Err_DIM;
                case UATResultCode.ParameteterValueInvalid_OutOfBounds: return Responses.Err_Element;
                case UATResultCode.AccessLevel: return Responses.Err_AccessLevel;

                case UATResultCode.InstrErr_NoResponse: return Responses.NoResponse;
                case UATResultCode.InstrErr_Signature: return Responses.Err_Signature;
                case UATResultCode.InstrErr_Protection: return Responses.Err_Protection;
                default: return Responses.Err;
            }
        }

        /// <summary>
        /// Picks a message string from Resources. Read and write protection share the protection
        /// message with InstrErr_Protection, and unmapped codes get the unspecified error text.
        /// </summary>
        public static string GetResultInfo(UATResultCode u)
        {
            switch (u)
            {
                case UATResultCode.OK: return Resources.str_succeeded;
                case UATResultCode.Unknown: return Resources.err_Response_NotSpecifiedError;
                case UATResultCode.TypeInvalid: return Resources.err_Response_InvalidRequest;
                case UATResultCode.ActionInvalid: return Resources.err_Response_InvalidSection;
                case UATResultCode.ParameterInvalid: return Resources.err_Response_InvalidParNo;
                case UATResultCode.ParameteterValueInvalid_TooSmall: return Resources.err_Response_ValueBelowMin;
                case UATResultCode.ParameteterValueInvalid_TooBig: return Resources.err_Response_ValueAboveMax;
                case UATResultCode.ParameteterValueInvalid_NaN: return Resources.err_Response_ValueNaN;
                case UATResultCode.InvalidDataType: return Resources.err_Response_ValueType;
                case UATResultCode.DimensionInvalid: return Resources.err_Response_Dimension;
                case UATResultCode.ParameteterValueInvalid_OutOfBounds: return Resources.err_Response_DimOutOfBound;
                case UATResultCode.AccessLevel: return Resources.err_Response_AccessLevel;

                case UATResultCode.InstrErr_NoResponse: return Resources.err_Response_NoResponse;
                case UATResultCode.InstrErr_Signature: return Resources.err_Response_Signature;
                case UATResultCode.ParameterIsReadProtected:
                case UATResultCode.ParamterIsWriteProtected:
                case UATResultCode.InstrErr_Protection: return Resources.err_Response_InvalidParProtection;
                default: return Resources.err_Response_NotSpecifiedError;
            }
        }

        /// <summary>
        /// Goes through GetUATResult, so responses without their own case there end up with the
        /// unspecified error text.
        /// </summary>
        public static string GetResultInfo(Responses r)
        {
            return GetResultInfo(GetUATResult(r));
        }

        #endregion response mapping
    }
}
