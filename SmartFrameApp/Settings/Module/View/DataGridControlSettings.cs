using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace SmartFrame.App.Settings.Module.View
{
    /// <summary>
    /// Settings of a data grid view: number of rows (-1: as many as there are items), the columns
    /// the user arranged (null until then), the table style and what each tracked cell shows.
    /// </summary>
    [Serializable]
    public class DataGridControlSettings : BaseSettingsSerializable
    {
        public int RowCount
        {
            get { return GetValue(-1); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public List<DataGridColumn> ColumnSettingsList
        {
            get { return GetValue((List<DataGridColumn>)null); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public Dictionary<CellID, ShowTypes> ShowTypesList
        {
            get { return GetValue(() => { return new Dictionary<CellID, ShowTypes>(); }); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public SFDataGridTableStyle TableStyle
        {
            get { return GetValue(() => { return new SFDataGridTableStyle(); }); }
            set { SetValue(value); }
        }

        /// <summary>
        /// The views give the table their standard font and colours each time they get the settings.
        /// </summary>
        public bool SetTableStyleToStandard
        {
            get { return GetValue(true); }
            set { SetValue(value); }
        }

        /// <summary>
        /// The views hide their type and unit columns and the grid lines.
        /// </summary>
        public bool DoManipulateToStandard
        {
            get { return GetValue(true); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public CellStyleSettings CellStyle
        {
            get { return GetValue(() => { return new CellStyleSettings(); }); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Colours and font of the grid's cells.
        /// </summary>
        [Serializable]
        public class CellStyleSettings
        {
            public System.Drawing.Color BackColor { get; set; }

            public System.Drawing.Color ForeColor { get; set; }

            public System.Drawing.Font Font { get; set; }
        }

        public DataGridControlSettings() : base()
        {
        }

        public DataGridControlSettings(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
