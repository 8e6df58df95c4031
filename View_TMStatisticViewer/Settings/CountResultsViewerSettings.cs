/*
 * Stores the count-results view settings: the inherited grid settings plus an auto-export block
 * and an interval-message flag. Serialization appends these two values after the inherited
 * entries, and reading falls back to defaults for data written before they existed.
 */
using SmartFrame.App;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module;
using System;
using System.ComponentModel.Design;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Drawing.Design;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace SmartFrame.Modules.View.TMStatisticViewer.Settings
{
    [Serializable]
    public class CountResultsViewerSettings : TMStatViewGridSettings, ISerializable
    {
        // ***** AutoExport *****
        private AutoExportSettings autoExportSettings = new AutoExportSettings();
        public AutoExportSettings AutoExportSettings { get { return autoExportSettings; } set { autoExportSettings = value; } } 
        
        // ***** Interval Message *****
        public bool activateIntervallMessages { get; set; }

        public CountResultsViewerSettings() : base() { }
        public CountResultsViewerSettings(System.Runtime.Serialization.SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Appending old Fields - do not remove
            try
            {
                // MemberCount includes inherited entries; at one or fewer a fresh
                // AutoExportSettings is used, and a failing read keeps the inline instance.
                autoExportSettings = (info.MemberCount > 1) ? (AutoExportSettings)info.GetValue("AutoExportSettings", autoExportSettings.GetType()) : new AutoExportSettings();
            }
            catch { }
            try
            {
                // At two entries or fewer, or on a failed read, the flag becomes true.
                activateIntervallMessages = (info.MemberCount > 2) ? (bool)info.GetValue("TMStatCountResults_activateIntervallMessages", this.activateIntervallMessages.GetType()) : true;
            }
            catch
            { activateIntervallMessages = true; }
        }
        void ISerializable.GetObjectData(System.Runtime.Serialization.SerializationInfo info, StreamingContext context)
        {
            // Writes the inherited entries first; the keys below must match the ones the
            // constructor reads.
            GetObjectData(info, context);
            info.AddValue("AutoExportSettings", autoExportSettings, autoExportSettings.GetType());
            info.AddValue("TMStatCountResults_activateIntervallMessages", this.activateIntervallMessages, this.activateIntervallMessages.GetType());
        }
    }
}
