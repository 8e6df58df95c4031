/*
 * Describes the meta.json inside an update container and decides which typed meta file class to
 * deserialize it into. Create first reads the JSON as this base class to learn META_VERSION, TYPE
 * and DEVICE_TYPE, then deserializes the same JSON again as the chosen subclass. ReadJSON supplies
 * that JSON by running tar to print meta.json from the archive to standard output. The Is...
 * properties classify the update from Type and DeviceType, and subclasses override IsValidType to
 * narrow which updates they accept.
 */
using System;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.IO;
using SmartFrame.Basic.Properties;

namespace SmartFrame.Basic.Download
{
    [DataContract()]
    public class UpdateMetaFile : JSONObject
    {
        /// <summary>
        /// Timeout in milliseconds for the tar processes here and in the container reader: 20 *
        /// 1000 = 20 seconds.
        /// </summary>
        public const int UnpackTimeout = 20 * 1000;
        public const String MetaFilename = "meta.json";
        /// <summary>
        /// Gets the Metadata version string, Format MAJOR.MINOR
        /// </summary>
        /// <value>
        /// The meta version string.
        /// </value>
        [DataMember(Name = "META_VERSION", IsRequired = true), DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private String MetaVersionString
        {
            // Only major and minor are written, so the patch part of MetaVersion never appears in
            // the serialized META_VERSION.
            get { return String.Format("{0}.{1}", MetaVersion.Major, MetaVersion.Minor); }
            // Deserialization writes META_VERSION through this setter, replacing the 2.0.0
            // default.
            set { MetaVersion = SemanticVersion.Parse(value); }
        }
        /// <summary>
        /// Gets the Metadata version.
        /// </summary>
        /// <value>
        /// The meta version.
        /// </value>
        public SemanticVersion MetaVersion { get; set; } = new SemanticVersion(2, 0, 0);
        [DataMember(Name = "TYPE", IsRequired = true), DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private String TypeString
        {
            get { return Enum.GetName(typeof(UpdateTypes), Type); }
            // Enum.Parse is case-sensitive here and throws for names not in UpdateTypes, which
            // makes Create return null.
            set { Type = (UpdateTypes)Enum.Parse(typeof(UpdateTypes), value); }
        }
        /// <summary>
        /// Gets the type of the file.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public UpdateTypes Type { get; set; }
        /// <summary>
        /// True when either TYPE or DEVICE_TYPE marks a camera. When DEVICE_TYPE is absent,
        /// DeviceType keeps the enum's zero value.
        /// </summary>
        public bool IsCameraUpdate
        {
            get { return  Type.EqualsAny(UpdateTypes.CAMERA) || DeviceType.EqualsAny(DeviceTypes.CAMERA);}
        }
        public bool IsCOMHubUpdate
        {
            get { return  Type.EqualsAny(UpdateTypes.COMHUB) || DeviceType.EqualsAny(DeviceTypes.COM_HUB);}
        }
        public bool IsFullUpdate
        {
            get { return  Type.EqualsAny(UpdateTypes.FULL, UpdateTypes.FULL_SH);}
        }
        public bool IsDeltaUpdate
        {
            get { return  Type.EqualsAny(UpdateTypes.DELTA, UpdateTypes.DELTA_SH);}
        }
        public bool IsT006Update
        {
            get { return Type.EqualsAny(UpdateTypes.T006);}
        }
        public bool IsOMMEUpdate
        {
            get { return Type.EqualsAny(UpdateTypes.OMME);}
        }
        /// <summary>
        /// Pure downloads are T006, OMME and camera updates. The base IsValidType accepts these
        /// plus full and delta updates.
        /// </summary>
        public bool IsPureDownload
        {
            get { return IsT006Update || IsOMMEUpdate || IsCameraUpdate;}
        }
        public virtual bool IsValidType
        {
            get { return IsPureDownload || IsFullUpdate || IsDeltaUpdate;}
        }
        /// <summary>
        /// Gets or sets the SafeHarbour hash.
        /// </summary>
        /// <value>
        /// The SafeHarbour hash.
        /// </value>
        [DataMember(Name = "SH_HASH")]
        public String SafeHarbourHash {get; set;}
        /// <summary>
        /// Formats the hash for display as upper-case hex byte pairs separated by spaces.
        /// </summary>
        public String SafeHarbourHashString
        {
            get { return convertHexByteString(SafeHarbourHash); }
        }
        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        /// <value>
        /// The name of the file.
        /// </value>
        [DataMember(Name = "FILE_NAME")]
        public String Filename {get; set;}
        [DataMember(Name = "FW_HASH", IsRequired = false)]
        public String SafeHarbourHashFirmware {get; set;} = String.Empty;
        public String SafeHarbourHashFirmwareString
        {
            get { return convertHexByteString(SafeHarbourHashFirmware); }
        }
        /// <summary>
        /// Gets the type of the device.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        [DataMember(Name = "DEVICE_TYPE", IsRequired = false),DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private String DeviceTypeString
        {
            get { return Enum.GetName(typeof(DeviceTypes), DeviceType); }
            set { DeviceType = (DeviceTypes)Enum.Parse(typeof(DeviceTypes), value); }
        }
        /// <summary>
        /// Gets the type of the device.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public DeviceTypes DeviceType { get; set; }

        public static UpdateMetaFile Create(String json)
        {
            try
            {
                // The first pass parses only the fields common to all meta files, to decide the
                // concrete type.
                var generic = JSONUtil.Create<UpdateMetaFile>(json);

                Type ut = null;
                // From meta version 3.1.0 on, DEVICE_TYPE selects the class; older files use TYPE.
                // Example: META_VERSION 3.0 with TYPE FULL picks TDAXMetaFile, while 3.1 with
                // DEVICE_TYPE CAMERA picks TRUGRDStreamMetaFile.
                if (generic.MetaVersion.CompareTo(new SemanticVersion(3, 1, 0)) >= 0)
                {
                    ut = generic != null ? getMetaFileType(generic.DeviceType) : null;
                }
                else
                {
                    ut = generic != null ? getMetaFileType(generic.Type) : null;
                }
                
                if (null != ut)
                {
                    // The second pass over the same JSON yields the subclass with its extra
                    // members, such as SOFTWARE_VERSION_INFO. Any exception here also ends in
                    // null.
                    return JSONUtil.Create(json, ut) as UpdateMetaFile;
                }
            }
            catch
            {
            }
            return null;
        }

        public static String ReadJSON(String filename)
        {
            // Wraps the path in double quotes, adding each one only if it is missing, so a path
            // with spaces reaches tar as one argument.
            if (!filename.StartsWith("\""))
                filename = "\"" + filename;

            if (!filename.EndsWith("\""))
                filename = filename + "\"";

            using (var proc = new Process())
            {
                // -O writes the extracted meta.json to standard output instead of to disk, so no
                // temp directory is needed.
                proc.StartInfo = new ProcessStartInfo("tar", $"-xOf {filename} {UpdateMetaFile.MetaFilename}")
                {
                    CreateNoWindow = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false
                };

                proc.Start();
                // Both streams are read asynchronously before the wait, so tar cannot block on a
                // full output pipe while this waits for it to exit.
                var outputTask = proc.StandardOutput.ReadToEndAsync();
                var errorTask = proc.StandardError.ReadToEndAsync();
                proc.WaitForExit(UnpackTimeout);
                if (!proc.HasExited)
                {
                    proc.Kill();
                    throw new TimeoutException(String.Format(Resources.err_TimeOutReadingMetaFile, UnpackTimeout));
                }

                // Any stderr text counts as failure, even a warning, and aborts with an exception
                // that includes the output.
                string strErrorOutput = errorTask.Result;

                if (!String.IsNullOrEmpty(strErrorOutput))
                {
                    throw new InvalidOperationException(String.Format(Resources.err_ErrorReadingMetaFile, strErrorOutput));
                }

                return outputTask.Result;
            }
        }

        /// <summary>
        /// Inserts a space before every pair after the first, then upper-cases. Example: "a1b2c3"
        /// gives "A1 B2 C3". With an odd length the last lone character is dropped, so "a1b" gives
        /// "A1". Null, blank or one-character input is returned unchanged.
        /// </summary>
        public static string convertHexByteString(string s)
        {
            if (String.IsNullOrWhiteSpace(s) || s.Length < 2)
                return s;
            var sb = new StringBuilder();
            sb.Append(s[0]);
            sb.Append(s[1]);
            for (int i = 2; i < s.Length -1; i += 2)
            {
                sb.Append(" ");
                sb.Append(s[i]);
                sb.Append(s[i + 1]);
            }
            return sb.ToString().ToUpper();
        }

        /// <summary>
        /// Mapping for meta versions below 3.1.0. Camera and COM hub get their own classes, every
        /// other listed type maps to TDAXMetaFile, and unlisted values give null.
        /// </summary>
        private static Type getMetaFileType(UpdateTypes updateType)
        {
            switch (updateType)
            {
                case UpdateTypes.CAMERA:
                    return typeof(TRUGRDStreamMetaFile);
                case UpdateTypes.COMHUB:
                    return typeof(COMHubMetaFile);
                case UpdateTypes.T006:
                case UpdateTypes.FULL:
                case UpdateTypes.DELTA:
                case UpdateTypes.FULL_SH:
                case UpdateTypes.DELTA_SH:
                case UpdateTypes.OMME:
                    return typeof(TDAXMetaFile);
                default:
                    return null;
            }
        }        

        /// <summary>
        /// Mapping for meta version 3.1.0 and later. Device types not listed give null, so Create
        /// returns null.
        /// </summary>
        private static Type getMetaFileType(DeviceTypes deviceType)
        {
            switch (deviceType)
            {
                case DeviceTypes.SENSOR:
                    return typeof(TDAXMetaFile);
                case DeviceTypes.CAMERA:
                    return typeof(TRUGRDStreamMetaFile);
                case DeviceTypes.COM_HUB:
                    return typeof(COMHubMetaFile);
                default:
                    return null;
            }
        }        
    }
}
