/*
 * Stores a table column's width, visibility and header text, and saves only the width and
 * visibility when serialized. Deserialization reads the same two keys back, and HeaderText stays
 * null afterwards.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
 
namespace SmartFrame.Modules.View.TMStatisticViewer.Settings
{
    [Serializable]
    public class ColumnSettings : ISerializable
    {
        public int Width { get; set; }
        public bool Visible { get; set; }
        public string HeaderText { get; set; }

        public ColumnSettings(SerializationInfo info, StreamingContext context)
        {
            // If a key is missing, the exception is swallowed. Width stays 0 and Visible stays
            // false, and if reading Width fails, Visible is not read at all.
            try
            {
                this.Width = info.GetInt32("Width");
                this.Visible = info.GetBoolean("Visible");
            }
            catch { }
        }

        /// <summary>
        /// Defaults to a visible column 65 pixels wide.
        /// </summary>
        public ColumnSettings(string headerText) : this(65, true, headerText) { }

        public ColumnSettings(int width, bool visible, string headerText)
        {
            this.Width = width;
            this.Visible = visible;
            this.HeaderText = headerText;
        }
        
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Width", Width);
            info.AddValue("Visible", Visible);
        }
    }
}
