using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;

namespace SmartFrame.Modules.View.TMStatisticViewer.Settings
{
    /// <summary>
    /// Periodic CSV export of one statistic tab: a new file is started every
    /// NewFileCreationInterval minutes in StoringFolder.
    /// </summary>
    [Serializable]
    public class AutoExportSettings
    {
        [Browsable(false)]
        public bool Active { get; set; }

        /// <summary>
        /// Per-vehicle export state kept with the statistic message settings; it seeds the
        /// per-vehicle tab's own settings when they are first created.
        /// </summary>
        [Browsable(false)]
        public bool ActivePerVehicle { get; set; }

        [Category("Export"), DisplayName("Storing Folder"), Description("Folder the exported .csv files are written to.")]
        [Editor(typeof(FolderNameEditor), typeof(UITypeEditor))]
        public string StoringFolder { get; set; } = string.Empty;

        [Category("Export"), DisplayName("New File Interval [min]"), Description("Minutes after which a new export file is started.")]
        public int NewFileCreationInterval { get; set; } = 60;
    }
}
