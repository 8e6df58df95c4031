using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SmartFrame.Modules.View.TMStatisticViewer.Settings
{
    /// <summary>
    /// Column layout of one statistic grid, stored as a single member so that derived settings
    /// can tell their own later members by the member count.
    /// </summary>
    [Serializable]
    public class TMStatViewGridSettings : ISerializable
    {
        /// <summary>
        /// One entry per grid column, indexed by the value of the grid's column enum.
        /// </summary>
        public List<ColumnSettings> ColumnSettingsList { get; set; }

        /// <summary>
        /// Set when the exported columns changed, so the auto export writes a new header line.
        /// </summary>
        [NonSerialized]
        private bool changeColumn;
        public bool ChangeColumn { get { return changeColumn; } set { changeColumn = value; } }

        public TMStatViewGridSettings() { }
        public TMStatViewGridSettings(SerializationInfo info, StreamingContext context)
        {
            try
            {
                ColumnSettingsList = (List<ColumnSettings>)info.GetValue("ColumnSettingsList", typeof(List<ColumnSettings>));
            }
            catch { }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ColumnSettingsList", ColumnSettingsList, typeof(List<ColumnSettings>));
        }
    }
}
