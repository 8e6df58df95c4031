using System.Runtime.Serialization;

namespace SmartFrame.Basic.Download
{
    //json file structure:
    //{
    //    "SOFTWARE_VERSION_INFO" :
    //    {
    //        "software_info_version":"1",
    //        "image_idx": "2"
    //        "project_id": "27",
    //        "customer_id": "0",
    //        "applet_id": "0",
    //        "software_version_digits": "8",
    //        "software_version_1": "4",
    //        "software_version_2": "34",
    //        "software_version_3": "25",
    //        "software_version_4": "17",
    //        "software_version_5": "0",
    //        "software_version_6": "0",
    //        "software_version_7": "16",
    //        "software_version_8": "0",
    //        "software_version_9": "0",
    //        "software_build_stage": "0",
    //        "baseline_v_major" : "9",
    //        "baseline_v_minor" : "8",
    //        "baseline_v_patch" : "0",
    //        "baseline_build_stage" : "0",
    //        "base_interface_id" : "122",
    //        "base_interface_v_major" : "2",
    //        "base_interface_v_minor" : "12",
    //        "user_interface_id" : "123",
    //        "user_interface_v_major" : "1",
    //        "user_interface_v_minor" : "23"
    //    }   
    //}
    [DataContract(Name = "SOFTWARE_VERSION_INFO")]
    public class SoftwareVersionInfo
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
            // JSON key software_info_version; the sample structure above gives its values as
            // strings, not numbers.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the project ID.
        /// </summary>
        /// <value>
        /// The project ID.
        /// </value>
        [DataMember(Name = "project_id")]
        public int ProjectID
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the customer ID.
        /// </summary>
        /// <value>
        /// The customer ID.
        /// </value>
        [DataMember(Name = "customer_id")]
        public int CustomerID
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the applet ID.
        /// </summary>
        /// <value>
        /// The applet ID.
        /// </value>
        [DataMember(Name = "applet_id")]
        public int AppletID
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the software version digits.
        /// </summary>
        /// <value>
        /// The software version digits.
        /// </value>
        [DataMember(Name = "software_version_digits")]
        public int VersionDigits
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the software version 1.
        /// </summary>
        /// <value>
        /// The software version 1.
        /// </value>
        [DataMember(Name = "software_version_1")]
        public int Version1
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the software version 2.
        /// </summary>
        /// <value>
        /// The software version 2.
        /// </value>
        [DataMember(Name = "software_version_2")]
        public int Version2
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the software version 3.
        /// </summary>
        /// <value>
        /// The software version 3.
        /// </value>
        [DataMember(Name = "software_version_3")]
        public int Version3
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the software version 4.
        /// </summary>
        /// <value>
        /// The software version 4.
        /// </value>
        [DataMember(Name = "software_version_4")]
        public int Version4
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the software version 5.
        /// </summary>
        /// <value>
        /// The software version 5.
        /// </value>
        [DataMember(Name = "software_version_5")]
        public int Version5
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the software version 6.
        /// </summary>
        /// <value>
        /// The software version 6.
        /// </value>
        [DataMember(Name = "software_version_6")]
        public int Version6
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the software version 7.
        /// </summary>
        /// <value>
        /// The software version 7.
        /// </value>
        [DataMember(Name = "software_version_7")]
        public int Version7
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the software version 8.
        /// </summary>
        /// <value>
        /// The software version 8.
        /// </value>
        [DataMember(Name = "software_version_8")]
        public int Version8
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the software version 9.
        /// </summary>
        /// <value>
        /// The software version 9.
        /// </value>
        [DataMember(Name = "software_version_9")]
        public int Version9
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the software build stage.
        /// </summary>
        /// <value>
        /// The software build stage.
        /// </value>
        [DataMember(Name = "software_build_stage")]
        public int BuildStage
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the baseline version.
        /// </summary>
        /// <value>
        /// The baseline version.
        /// </value>
        public SemanticVersion BaselineVersion
        {
            // Built from the three private fields that are serialized; setting it overwrites all
            // three.
            get { return new SemanticVersion(BaselineMajor, BaselineMinor, BaselinePatch); }
            set
            {
                // A null value throws here, because Major is read from it.
                BaselineMajor = value.Major;
                BaselineMinor = value.Minor;
                BaselinePatch = value.Patch;
            }
        }
        /// <summary>
        /// Gets or sets the baseline major version.
        /// </summary>
        /// <value>
        /// The baseline major.
        /// </value>
        [DataMember(Name = "baseline_v_major")]
        private int BaselineMajor
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the baseline minor version.
        /// </summary>
        /// <value>
        /// The baseline minor.
        /// </value>
        [DataMember(Name = "baseline_v_minor")]
        private int BaselineMinor
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the baseline patch.
        /// </summary>
        /// <value>
        /// The baseline patch.
        /// </value>
        [DataMember(Name = "baseline_v_patch")]
        private int BaselinePatch
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the baseline build stage.
        /// </summary>
        /// <value>
        /// The baseline build stage.
        /// </value>
        [DataMember(Name = "baseline_build_stage")]
        public int BaselineStage
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the base interface identifier.
        /// </summary>
        /// <value>
        /// The base interface identifier.
        /// </value>
        [DataMember(Name = "base_interface_id")]
        public int BaseInterfaceID
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the base interface version.
        /// </summary>
        /// <value>
        /// The base interface version.
        /// </value>
        public SemanticVersion BaseInterfaceVersion
        {
            // The patch part is always 0, since only major and minor are stored.
            get { return new SemanticVersion(BaseInterfaceMajor, BaseInterfaceMinor, 0); }
            set
            {
                // The patch of the assigned version is ignored.
                BaseInterfaceMajor = value.Major;
                BaseInterfaceMinor = value.Minor;
            }
        }
        /// <summary>
        /// Gets or sets the base interface major version.
        /// </summary>
        /// <value>
        /// The base interface major.
        /// </value>
        [DataMember(Name = "base_interface_v_major")]
        private int BaseInterfaceMajor
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the base interface minor version.
        /// </summary>
        /// <value>
        /// The base interface minor.
        /// </value>
        [DataMember(Name = "base_interface_v_minor")]
        private int BaseInterfaceMinor
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the user interface identifier.
        /// </summary>
        /// <value>
        /// The user interface identifier.
        /// </value>
        [DataMember(Name = "user_interface_id")]
        public int UserInterfaceID
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the user interface version.
        /// </summary>
        /// <value>
        /// The user interface version.
        /// </value>
        public SemanticVersion UserInterfaceVersion
        {
            // The patch part is always 0 for the same reason.
            get { return new SemanticVersion(UserInterfaceMajor, UserInterfaceMinor, 0); }
            set
            {
                // As with the base interface, only major and minor are kept.
                UserInterfaceMajor = value.Major;
                UserInterfaceMinor = value.Minor;
            }
        }
        /// <summary>
        /// Gets or sets the user interface major version.
        /// </summary>
        /// <value>
        /// The user interface major.
        /// </value>
        [DataMember(Name = "user_interface_v_major")]
        private int UserInterfaceMajor
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the user interface minor version.
        /// </summary>
        /// <value>
        /// The user interface minor.
        /// </value>
        [DataMember(Name = "user_interface_v_minor")]
        private int UserInterfaceMinor
        {
            get;
            set;
        }
    }
}
