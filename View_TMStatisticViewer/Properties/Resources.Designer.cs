namespace SmartFrame.Modules.View.TMStatisticViewer.Properties
{
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("SmartFrame.Modules.View.TMStatisticViewer.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static System.Drawing.Bitmap LedGreen {
            get {
                object obj = ResourceManager.GetObject("LedGreen", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap LedRed {
            get {
                object obj = ResourceManager.GetObject("LedRed", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Statistic Messages.
        /// </summary>
        internal static string tabStatisticMessages {
            get {
                return ResourceManager.GetString("tabStatisticMessages", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Counting Results.
        /// </summary>
        internal static string tabCountingResults {
            get {
                return ResourceManager.GetString("tabCountingResults", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Statistic Boxes.
        /// </summary>
        internal static string tabStatisticBoxes {
            get {
                return ResourceManager.GetString("tabStatisticBoxes", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to SQL Export.
        /// </summary>
        internal static string tabSQLExport {
            get {
                return ResourceManager.GetString("tabSQLExport", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Invalid class {0}.
        /// </summary>
        internal static string className_Invalid {
            get {
                return ResourceManager.GetString("className_Invalid", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Create CSV.
        /// </summary>
        internal static string str_CreateCSVManuell {
            get {
                return ResourceManager.GetString("str_CreateCSVManuell", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cancel CSV.
        /// </summary>
        internal static string str_CancelCSVManuell {
            get {
                return ResourceManager.GetString("str_CancelCSVManuell", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No export folder is set. Please set up the storing folder first..
        /// </summary>
        internal static string stringNoExportFolderSet {
            get {
                return ResourceManager.GetString("stringNoExportFolderSet", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to INSERT Status: 
        ///{0} Frames 
        ///{1} Messages.
        /// </summary>
        internal static string lblSQLExportStatusText {
            get {
                return ResourceManager.GetString("lblSQLExportStatusText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to All on one.
        /// </summary>
        internal static string tabAllOnOne {
            get {
                return ResourceManager.GetString("tabAllOnOne", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Lane {0}{1}.
        /// </summary>
        internal static string tabTabPerLane {
            get {
                return ResourceManager.GetString("tabTabPerLane", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sensor {0}.
        /// </summary>
        internal static string tabTabPerSensor {
            get {
                return ResourceManager.GetString("tabTabPerSensor", resourceCulture);
            }
        }
    }
}
