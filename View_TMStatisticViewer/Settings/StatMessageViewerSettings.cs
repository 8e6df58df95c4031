/*
 * Adds the auto export settings to the grid column settings and serializes both as named entries
 * through ISerializable.
 */
using System;
using System.Runtime.Serialization;

namespace SmartFrame.Modules.View.TMStatisticViewer.Settings
{
    [Serializable]
    public class StatMessageViewerSettings : TMStatViewGridSettings, ISerializable
    {
        private AutoExportSettings autoExportSettings = new AutoExportSettings();
        public AutoExportSettings AutoExportSettings { get { return autoExportSettings; } set { autoExportSettings = value; } }

        public StatMessageViewerSettings() : base() { }
        public StatMessageViewerSettings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            try
            {
                // Stored data without this entry makes GetValue throw; the catch keeps the default
                // new AutoExportSettings, so such data still loads.
                autoExportSettings = (AutoExportSettings)info.GetValue("AutoExportSettings", typeof(AutoExportSettings));
            }
            catch { }
        }
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Writes the base column list first, then the export entry under the name the
            // constructor reads back.
            GetObjectData(info, context);
            info.AddValue("AutoExportSettings", autoExportSettings, typeof(AutoExportSettings));
        }
    }
}
