/*
 * Persists whether SQL export is on and the database connection to use, with custom serialization
 * of exactly these two entries.
 */
using SmartFrame.App.Settings.Module;
using SmartFrame.Basic;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace SmartFrame.Modules.View.TMStatisticViewer.Settings
{
    [Serializable]
    public class SQLExportTabSettings : PropertyChangedNotifierSettings, ISerializable
    {
        /// <summary>
        /// Hidden from property grids but still serialized under its own key.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public bool SQLExportActive { get; set; }

        private DBConnectionSettings dbConnectionSettings = new DBConnectionSettings();
        public DBConnectionSettings DBConnectionSettings { get { return dbConnectionSettings; } set { dbConnectionSettings = value; } } 

        public SQLExportTabSettings() : base() { }
        /// <summary>
        /// No base serialization constructor is chained, so only these two entries are restored;
        /// both reads share one try, so if the connection read throws, SQLExportActive stays false
        /// and the inline connection instance is kept.
        /// </summary>
        public SQLExportTabSettings(SerializationInfo info, StreamingContext context)
        {
            try
            {
                dbConnectionSettings = (DBConnectionSettings)info.GetValue("DBConnectionSettings", dbConnectionSettings.GetType());
                SQLExportActive = info.GetBoolean("SQLExportActive");
            }
            catch { }
        }
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("DBConnectionSettings", dbConnectionSettings, dbConnectionSettings.GetType());
            info.AddValue("SQLExportActive", SQLExportActive);
        }
    }
}
