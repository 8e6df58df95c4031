using System;
using System.Runtime.Serialization;
using System.Globalization;

namespace SmartFrame.Basic.Download
{
    //json file structure:
    //{
    //    "SOFTWARE_VERSION_INFO" :
    //    {
    //        "software_info_version": 1,
    //        "software_id": "Generic_TOF_Camera",
    //        "version_major": 1,
    //        "version_minor": 1,
    //        "version_patch": 2,
    //        "version_variant": 0,
    //        "image_file_info" : 
    //        {
    //            "file_name" : "files/imgFile.bin",
    //            "crc64" : -5454441523664214687
    //        },
    //        "fs_file_info" : 
    //        {
    //            "file_name" : "files/fsFile.bin",
    //            "crc64" : -6363552634775325798
    //        }
    //    }
    //}
    [DataContract()]
    public class TRUGRDStreamMetaFile : UpdateMetaFile
    {
        public override bool IsValidType
        {
            // Only camera-marked metadata is valid for this class, unlike the base rule.
            get { return IsCameraUpdate; }
        }

        [DataMember(Name = "SOFTWARE_VERSION_INFO")]
        public CameraVersionInfo VersionInfo
        {
            get;
            set;
        }

        [DataContract(Name = "SOFTWARE_VERSION_INFO")]
        public class CameraVersionInfo
        {
            /// <summary>
            /// Gets or sets the software version.
            /// </summary>
            /// <value>
            /// The software version.
            /// </value>
            [DataMember(Name = "software_info_version")]
            public int SoftwareVersion
            {
                get;
                set;
            }
            /// <summary>
            /// Gets or sets the project ID.
            /// </summary>
            /// <value>
            /// The project ID.
            /// </value>
            [DataMember(Name = "software_id")]
            public string ProjectID
            {
                get;
                set;
            }
            /// <summary>
            /// Gets or sets the major version.
            /// </summary>
            /// <value>
            /// The major version.
            /// </value>
            [DataMember(Name = "version_major")]
            public int VersionMajor
            {
                get;
                set;
            }
            /// <summary>
            /// Gets or sets the minor version.
            /// </summary>
            /// <value>
            /// The minor version.
            /// </value>
            [DataMember(Name = "version_minor")]
            public int VersionMinor
            {
                get;
                set;
            }
            /// <summary>
            /// Gets or sets the patch version.
            /// </summary>
            /// <value>
            /// The patch version.
            /// </value>
            [DataMember(Name = "version_patch")]
            public int VersionPatch
            {
                get;
                set;
            }
            [DataMember(Name = "version_variant")]
            public int VersionVariant
            {
                get;
                set;
            }

            public VERSION_STATUS_TAG Version
            {
                // A negative variant becomes 0; a value above 255 makes Convert.ToByte throw
                // OverflowException.
                get { return new VERSION_STATUS_TAG {Major = VersionMajor, Minor = VersionMinor, Patch = VersionPatch, Variant = VersionVariant >= 0 ? Convert.ToByte(VersionVariant) : (byte)0, InitializedFields = 23ul }; }
            }
            /// <summary>
            /// Gets the file info of the release Image File.
            /// </summary>
            /// <value>
            /// The image file info.
            /// </value>
            [DataMember(Name = "image_file_info")]
            public FileInfo ImageFileInfo
            {
                get;
                set;
            }
            /// <summary>
            /// Gets the file info of the FS File.
            /// </summary>
            /// <value>
            /// The FS file info.
            /// </value>
            [DataMember(Name = "fs_file_info")]
            public FileInfo FSFileInfo
            {
                get;
                set;
            }
        }

        [DataContract(Name = "FILE_INFO")]
        public class FileInfo
        {

            [DataMember(Name = "file_name")]
            public string Name
            {
                get;
                set;
            }

            [DataMember(Name = "crc64")]
            public string CRC64String
            {
                get;
                set;
            }
            /// <summary>
            /// Gets the crc64 value of the referenced file
            /// </summary>
            /// <value>
            /// The crc64 value
            /// </value>
            public ulong CRC
            {
                get
                {
                    // Reads "0x"-prefixed values as hex and all others as signed decimal integers.
                    if (CRC64String.StartsWith("0x"))
                    {
                        return ulong.Parse(CRC64String.Substring(2), System.Globalization.NumberStyles.AllowHexSpecifier);
                    }
                    else
                    {
                        // Negative values like the -5454441523664214687 shown in the example are
                        // parsed as long and reinterpreted as the same 64 bits.
                        if (CRC64String.StartsWith("-"))
                        {
                            return unchecked((ulong)long.Parse(CRC64String, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture));
                        }
                        return ulong.Parse(CRC64String, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture);
                    }
                }
                // The setter always writes hex with a "0x" prefix, so the getter reads it back
                // through the hex branch.
                set { CRC64String = "0x" + value.ToString("X08"); }
            }

        }
    }
}
