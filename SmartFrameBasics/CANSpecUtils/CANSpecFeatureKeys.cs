namespace SmartFrame.Basic.CANSpecUtils
{
    /// <summary>
    /// Provides keys for retriving sensor feature infos.
    /// </summary>
    public static class CANSpecFeatureKeys
    {
        /// <summary>
        /// Version of statistic module – representing various features such as volume, speed, 85 percentile...depending on its content.
        /// Note: this key is not necessarily available like the others below.
        /// </summary>
        public const string StatisticsModuleVersion = "StatisticsModuleVersion";

        /// <summary>
        /// The tracking version - based on CAN message "AppStatus"
        /// Remark: The <see cref="CANSpecFeatureKeys.AppIfcID"/> identifies the index of the feature features, which are reported by the sensor by additional info bytes at the end of the
        /// "Interface Info" (AppID = 3) CAN message, when <see cref="CANSpecFeatureKeys.AppIfcMajorVersion"/> and <see cref="CANSpecFeatureKeys.AppIfcMinorVersion"/> are > 0.
        /// /// </summary>
        public const string TrackingVersion = "TrackingVersion";

        /// <summary>
        /// The Spline Version - based on CAN message "AppStatus"
        /// <para>
        /// Remark: The <see cref="CANSpecFeatureKeys.AppIfcID"/> identifies the index of the feature features, which are reported by the sensor by additional info bytes at the end of the
        /// "Interface Info" (AppID = 3) CAN message, when <see cref="CANSpecFeatureKeys.AppIfcMajorVersion"/> and <see cref="CANSpecFeatureKeys.AppIfcMinorVersion"/> are > 0.
        /// </para>
        /// </summary>
        public const string SplineVersion = "SplineVersion";

        /// <summary>
        /// The Spline Version - based on CAN message "AppStatus"
        /// <para>
        /// Remark: The <see cref="CANSpecFeatureKeys.AppIfcID"/> identifies the index of the feature features, which are reported by the sensor by additional info bytes at the end of the
        /// "Interface Info" (AppID = 3) CAN message, when <see cref="CANSpecFeatureKeys.AppIfcMajorVersion"/> and <see cref="CANSpecFeatureKeys.AppIfcMinorVersion"/> are > 0.
        /// </para>
        /// </summary>
        public const string PolygonVersion = "PolygonVersion";

        /// <summary>
        /// Type of calibration used - based on CAN message "AppStatus"
        /// <para>
        /// Remark: The <see cref="CANSpecFeatureKeys.AppIfcID"/> identifies the index of the feature features, which are reported by the sensor by additional info bytes at the end of the
        /// "Interface Info" (AppID = 3) CAN message, when <see cref="CANSpecFeatureKeys.AppIfcMajorVersion"/> and <see cref="CANSpecFeatureKeys.AppIfcMinorVersion"/> are > 0.
        /// </para>
        /// </summary>
        public const string CalType = "CalType";

        /// <summary>
        /// App Interface ID - based on CAN message "AppStatus".
        /// <para>
        /// Note:
        /// When this value is provided by the sensor, all following settings in this structure are derived from the sensor message, definition can be considered to be authoratative.
        /// In these cases the balues in the configuration (Castfiles) messages are only used as fall back solution 
        /// </para>
        /// </summary>
        public const string AppIfcID = "AppInterfaceID";

        /// <summary>
        /// The App version consisting of a major and minor number MINOR_MAJOR. - based on CAN message "AppStatus"
        /// Note: This string combines the two values <see cref="AppIfcMajorVersion"/> an d<see cref="AppIfcMinorVersion"/>.
        /// </summary>
        public const string AppIfcVersion = "AppInterfaceVersion";

        /// <summary>
        /// Activate / Deactivate the application to use the port protocol - based on CAN message "AppStatus".
        /// </summary>
        public const string UsesPortProtocol = "UsesPortProtocol";

        /// <summary>
        /// The App Interface major version - based on CAN message "AppStatus".
        /// Thejs provides the App version IDs, with that the SensorArray can validate compatibility with the old castfile syntax for features having different defaults for specific versions,
        /// or other version validations. This value is decoded from the AppID = 3 "Appstatus"/"SW Info" CAN message <para>
        /// AppVersion as byte[2] (AppID =3), 3 byte, AppID; 4 byte App Major Version, 5 byte App Minor Version"
        /// </para>
        /// </summary>
        public const string AppIfcMajorVersion = "AppInterfaceMajor";

        /// <summary>
        /// The App Interface minoe version - based on CAN message "AppStatus".
        /// Thejs provides the App version IDs, with that the SensorArray can validate compatibility with the old castfile syntax for features having different defaults for specific versions,
        /// or other version validations. This value is decoded from the AppID = 3 "Appstatus"/"SW Info" CAN message <para>
        /// AppVersion as byte[2] (AppID =3), 3 byte, AppID; 4 byte App Major Version, 5 byte App Minor Version"
        /// </para>
        /// </summary>
        public const string AppIfcMinorVersion = "AppInterfaceMinor";

        /// <summary>
        /// The feature set - based on CAN message "AppStatus"
        /// Remark: The <see cref="CANSpecFeatureKeys.AppIfcID"/> identifies the index of the feature features, which are reported by the sensor by additional info bytes at the end of the
        /// "Interface Info" (AppID = 3) CAN message, when <see cref="CANSpecFeatureKeys.AppIfcMajorVersion"/> and <see cref="CANSpecFeatureKeys.AppIfcMinorVersion"/> are > 0.
        /// </summary>
        public const string FeatureSet = "FeatureSet";
    }
}
