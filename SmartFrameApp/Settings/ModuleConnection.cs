/*
 * Describes one link between two modules, identified by integer IDs, with a kind (Data or Sync),
 * the corner points of its drawn path, and a line color and width. Serialization is hand-written:
 * GetObjectData writes six named entries, and the serialization constructor reads them back by the
 * same names. The reader tolerates streams that lack later entries. A missing ConnectionType falls
 * back to Data. Color and Width are read only when at least six entries are present; otherwise the
 * black, 1.0 field defaults stay.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;

namespace SmartFrame.App.Settings
{
    using SmartFrame.App.Manager;
    using SmartFrame.App.Settings;
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    [Serializable()]
    public class ModuleConnection : ISerializable
    {
        public enum ConnectionType 
        {
            Data, Sync
        }
        #region properties
        private int dataSourceID;
        public int DataSourceID 
        {
            get { return dataSourceID; }
            set { dataSourceID = value; }
        }
        private int dataSinkID;
        public int DataSinkID 
        {
            get { return dataSinkID; }
            set { dataSinkID = value; }
        }
        private ConnectionType type;
        public ConnectionType Type 
        {
            get { return type; }
            set { type = value; }
        }

        private List<Point> drawingCorners;
        public List<Point> DrawingCorners 
        {
            get { return drawingCorners; }
            set { drawingCorners = value; }
        }

        private Color color = Color.Black;
        public Color Color
        {
            get { return color; }
            set { color = value; }
        }
        private float width = 1.0f;
        public float Width
        {
            get { return width; }
            set { width = value; }
        }
        #endregion properties
        #region methods
        public ModuleConnection(int dataSourceID, int dataSinkID, ConnectionType type)
        {
            this.dataSourceID = dataSourceID;
            this.dataSinkID = dataSinkID;
            this.type = type;
            // Starts with an empty corner list, which GetObjectData relies on because it calls
            // GetType on it.
            this.drawingCorners = new List<Point>();
        }

        /// <summary>
        /// The two-ID form creates a Data connection.
        /// </summary>
        public ModuleConnection(int dataSourceID, int dataSinkID)
            : this(dataSourceID, dataSinkID, ConnectionType.Data)
        {
        }

        public ModuleConnection(SerializationInfo info, StreamingContext context)
        {
            this.dataSourceID = info.GetInt32("DataSourceID");
            this.dataSinkID = info.GetInt32("DataSinkID");
            this.drawingCorners = new List<Point>();
            // The empty list only supplies the type for GetValue and is then replaced by the
            // stored list.
            this.drawingCorners = (List<Point>)info.GetValue("DrawingCorners", this.drawingCorners.GetType());
            try
            {
                // type still holds its default here, which is enough to obtain the enum type; if
                // the entry is absent or unreadable, the catch sets Data.
                this.type = (ConnectionType)info.GetValue("ConnectionType", this.type.GetType());
            }
            catch
            {
                this.type = ConnectionType.Data;
            }
            // A stream with only the first four entries skips this block. If Color reads but Width
            // fails, the new color is kept and the width stays 1.0.
            if (info.MemberCount >= 6)
            {
                try
                {
                    this.color = (Color)info.GetValue("Color", this.color.GetType());
                    this.width = info.GetSingle("Width");
                }
                catch
                {
                }
            }
        }


        /// <summary>
        /// Entry names must stay identical to those read in the serialization constructor.
        /// DrawingCorners must not be null, because its GetType is called.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("DataSourceID", this.dataSourceID);
            info.AddValue("DataSinkID", this.dataSinkID);
            info.AddValue("DrawingCorners", this.drawingCorners, this.drawingCorners.GetType());
            info.AddValue("ConnectionType", this.type, this.type.GetType());
            info.AddValue("Color", this.color, this.color.GetType());
            info.AddValue("Width", this.width);
        }
        #endregion methods
    }
}
