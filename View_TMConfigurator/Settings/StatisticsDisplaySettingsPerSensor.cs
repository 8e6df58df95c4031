/*
 * Styling and layout settings for one sensor's statistics tables. The class also holds two grids
 * of StatisticsDisplayRectControl, which InitializeRectControlList fills up to 4 rows of 8
 * controls. StatisticsDisplayRectList lives in the settings store and is serialized.
 * TMStatViewerStatRectlist is a plain non-serialized field that is refilled after every load. Each
 * style setter (grid, colors, font) stores its value and calls UpdateRects, which raises
 * TableRectStyleChanged and pushes the style to every control of both grids. A type converter and
 * a collection editor supply a fixed label and per-index names for the property grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using SmartFrame.App.Forms;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Editor;
using SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay;
using System.Xml.Serialization;
using System.Drawing.Design;
using System.ComponentModel.Design;

namespace SmartFrame.Modules.View.TMConfigurator.Settings
{
    [Serializable]
    public class StatisticsDisplaySettingsPerSensor : BaseSettingsSerializable
    {
        /// <summary>
        /// Lets InitializeRectControlList re-invoke itself on the UI thread through
        /// MainForm.Instance.BeginInvoke.
        /// </summary>
        private delegate void InitializeRectControlListInvoked();

        [Browsable(false)]
		[XmlIgnore]
		public FrameAcquisitionMode FrameAcquisitionMode { get; set; }
        
        /// <summary>
        /// Set by StatisticsDisplaySettingsCollectionEditor to "Sensor" plus the item's index, and
        /// shown as the item's text there.
        /// </summary>
        [Browsable(false)]
        public string SettingsDisplayName { get; set; }

        [DisplayName("Show Help lines")]
        [Category("Help lines")]
        [Description("Determines whether guide lines from measpoint to table should be drawn")]
        public bool ShowLines
        {
            get { return GetValue(false); }
            set { SetValue(value); }
        }

        [Category("Table style")]
        public bool ShowGrid
        {
            get { return GetValue(false); }
            // The value is stored before UpdateRects runs. UpdateRects reads the properties back,
            // so the controls receive the new value.
            set { SetValue(value); UpdateRects(); }
        }

		[Category("Table style")]
        public Color ForeColor
        {
            get { return GetValue(Color.White); }
            set { SetValue(value); UpdateRects(); }
        }

		[Category("Table style")]
		public Color BackColor
		{
			get { return GetValue(Color.Black); }
			set { SetValue(value); UpdateRects(); }
		}

		[Browsable(false)]
		public Size CommonRectSize
		{
			// Size.Empty is the default here; the public constructor sets 360 by 170.
			get { return GetValue(Size.Empty); }
			set { SetValue(value); }
		}

        public event EventHandler TableRectStyleChanged;

        /// <summary>
        /// Runs after each style setter and after a legacy load. It notifies subscribers first,
        /// then restyles every control in both grids with the current colors, font and grid flag.
        /// </summary>
        public void UpdateRects()
        {
            if (TableRectStyleChanged != null)
                TableRectStyleChanged(this, EventArgs.Empty);

            UpdateRects(StatisticsDisplayRectList);
            UpdateRects(TMStatViewerStatRectlist);
        }

        private void UpdateRects(List<List<StatisticsDisplayRectControl>> displayRectList)
        {
            foreach (var X in displayRectList)
            {
                foreach (var Y in X)
                {
                    if (Y != null)
                    {
                        try
                        {
                            // Layout is resumed in finally, so it resumes even if UpdateStyle
                            // throws. Null cells are skipped.
                            Y.SuspendLayout();
                            Y.UpdateStyle(BackColor, ForeColor, Font, ShowGrid);
                        }
                        finally
                        {
                            Y.ResumeLayout(true);
                        }
                    }
                }
            }
        }

		[Category("Table style")]
        public Font Font
        {
            // The default Tahoma 8.25 regular font is created only when nothing was stored.
            get { return GetValue(() => new Font("Tahoma", 8.25f, FontStyle.Regular)); }
            set { SetValue(value); UpdateRects(); }
        }

        /// <summary>
        /// Not serialized, so a deserialized object starts from the initializer's empty list, which
        /// the constructor then fills.
        /// </summary>
        [NonSerialized] 
        private List<List<StatisticsDisplayRectControl>> tmStatViewerStatRectlist = new List<List<StatisticsDisplayRectControl>>();

        [Browsable(false)]
        public List<List<StatisticsDisplayRectControl>> TMStatViewerStatRectlist
        {
            get { return tmStatViewerStatRectlist; }
            set { tmStatViewerStatRectlist = value; }
        }

        [Browsable(false)]
        public List<List<StatisticsDisplayRectControl>> StatisticsDisplayRectList
        {
            // Unlike the other grid, this one is held in the settings store and written by
            // GetObjectData.
            get { return GetValue(() => new List<List<StatisticsDisplayRectControl>>()); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public List<StatisticItems> StatisticItemsToShow
        {
            get { return GetValue(() => new List<StatisticItems>()); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public List<VehicleClasses> VehicleClassesToShow
        {
            get { return GetValue(() => new List<VehicleClasses>()); }
            set { SetValue(value); }

        }

        /// <summary>
        /// If called off the UI thread, the filling is queued through BeginInvoke, so both grids
        /// can still be empty when the constructor returns. SetDefaultValues then selects every
        /// statistic item and vehicle class.
        /// </summary>
        public StatisticsDisplaySettingsPerSensor()
        {
            // The lists start empty; this call fills them with 4 rows of 8 controls.
            InitializeRectControlList();
            CommonRectSize = new Size(360, 170);
            SetDefaultValues();
        }

        public StatisticsDisplaySettingsPerSensor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Any exception is swallowed, leaving the values read before it in place. The finally
            // block still restyles legacy objects.
            try
            {
                if (isOldPersistence)
                {
                    try
                    {
                        // Each expected type comes from the property's current value, here the
                        // default empty nested list. If this entry cannot be read, both grids are
                        // filled to 4 by 8 instead. A grid that was read successfully is not
                        // padded here.
                        StatisticsDisplayRectList = (List<List<StatisticsDisplayRectControl>>)info.GetValue("StatisticsDisplayList", StatisticsDisplayRectList.GetType());
                    }
                    catch
                    {
                        //old persistent version so reinitialize
                        InitializeRectControlList();
                    }
                    // Each style setter calls UpdateRects, so loading restyles once per property
                    // and the finally block restyles once more.
                    ForeColor = (Color)info.GetValue("ForeColor", ForeColor.GetType());
                    BackColor = (Color)info.GetValue("BackColor", BackColor.GetType());
                    Font = (Font)info.GetValue("Font", Font.GetType());
                    StatisticItemsToShow = (List<StatisticItems>)info.GetValue("StatisticItemsToShow", StatisticItemsToShow.GetType());
                    VehicleClassesToShow = (List<VehicleClasses>)info.GetValue("VehicleClasses", VehicleClassesToShow.GetType());
                    ShowGrid = info.GetBoolean("ShowGrid");
                    ShowLines = info.GetBoolean("ShowLines");
                    CommonRectSize = (Size)info.GetValue("CommonRectSize", typeof(Size));
                }

                //Always reinitialize: old, current and new version
                InitializeRectControlList(TMStatViewerStatRectlist);
            }
            catch
            {
            }
            finally
            {
                // Only legacy loads are restyled here.
                if (isOldPersistence)
                {
                    UpdateRects();
                }
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            // Writes the persisted grid, colors, font, selections, flags and size under the keys
            // the constructor reads. TMStatViewerStatRectlist is not written.
            info.AddValue("StatisticsDisplayList", StatisticsDisplayRectList, StatisticsDisplayRectList.GetType());
            info.AddValue("ForeColor", ForeColor, ForeColor.GetType());
            info.AddValue("BackColor", BackColor, BackColor.GetType());
            info.AddValue("Font", Font, Font.GetType());
            info.AddValue("StatisticItemsToShow", StatisticItemsToShow, StatisticItemsToShow.GetType());
            info.AddValue("VehicleClasses", VehicleClassesToShow, VehicleClassesToShow.GetType());
            info.AddValue("ShowGrid", ShowGrid);
            info.AddValue("ShowLines", ShowLines);
            info.AddValue("CommonRectSize", CommonRectSize, typeof(Size));
        }

        private void SetDefaultValues()
        {
            // Appends every enum value without checking for duplicates, so by default all
            // statistic items and vehicle classes are shown. A second call would list each one
            // twice.
            foreach (StatisticItems item in Enum.GetValues(typeof(StatisticItems)))
            {
                StatisticItemsToShow.Add(item);
            }

            foreach (VehicleClasses item in Enum.GetValues(typeof(VehicleClasses)))
            {
                VehicleClassesToShow.Add(item);
            }
        }

        private void InitializeRectControlList()
        {
            // Off the UI thread, the method reschedules itself with BeginInvoke and returns at
            // once. Both grids are then filled later on the UI thread.
            if (MainForm.Instance.InvokeRequired)
            {
                MainForm.Instance.BeginInvoke(new InitializeRectControlListInvoked(InitializeRectControlList));
                return;
            }

            InitializeRectControlList(StatisticsDisplayRectList);
            InitializeRectControlList(TMStatViewerStatRectlist);
        }

        /// <summary>
        /// Pads the grid to 4 rows of 8 without touching existing entries. A grid with 2 full rows
        /// gets 2 new rows of 8, and a row holding 5 controls gets 3 more. Rows or cells beyond 4
        /// by 8 are kept, and new controls are made invisible.
        /// </summary>
        private void InitializeRectControlList(List<List<StatisticsDisplayRectControl>> displayRectList)
        {
            // Null lists are left as they are.
            if (displayRectList == null)
                return;

            for (int i = 0; i < 4; i++)
            {
                if (i >= displayRectList.Count)
                {
                    displayRectList.Add(new List<StatisticsDisplayRectControl>());
                }

                for (int j = 0; j < 8; j++)
                {
                    if (j >= displayRectList[i].Count)
                    {
                        var displayControl = StatisticsDisplayRectControl.Create();
                        if (displayControl.Visible)
                        {
                            displayControl.Visible = false;
                        }
                        displayRectList[i].Add(displayControl);
                    }
                }
            }
        }

        /// <summary>
        /// Hands every control of each non-null row to StatisticsDisplayRectControl.Reposit, then
        /// empties the outer list so the grid has no rows.
        /// </summary>
        public void ClearRectControlList(List<List<StatisticsDisplayRectControl>> displayRectList)
        {
            foreach (List<StatisticsDisplayRectControl> list in displayRectList)
            {
                if (list == null)
                    continue;

                foreach (StatisticsDisplayRectControl item in list)
                {
                    StatisticsDisplayRectControl.Reposit(item);
                }
            }

            displayRectList.Clear();
        }
        
        protected override void Dispose (bool disposing)
        {
            // Both grids are emptied only on an explicit dispose.
            if(disposing)
            {
                ClearRectControlList(StatisticsDisplayRectList);
                ClearRectControlList(TMStatViewerStatRectlist);
            }
        }
    }

	public class StatisticsDisplayControlSettingsConverter: ExpandableObjectConverter
	{
		/// <summary>
		/// Reports true when the target is the settings type itself, and otherwise defers to
		/// ExpandableObjectConverter.
		/// </summary>
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			if (destinationType == typeof(StatisticsDisplaySettingsPerSensor))
				return true;

			return base.CanConvertTo(context, destinationType);
		}

		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			// Every settings instance converted to text gets the same fixed label, whatever its
			// values.
			if (destinationType == typeof(string) && value is StatisticsDisplaySettingsPerSensor) {
				var settings = (StatisticsDisplaySettingsPerSensor)value;
				return "Statistic Rects Settings";
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}

    public class StatisticsDisplaySettingsCollectionEditor : CustomCollectionEditor
    {
        public StatisticsDisplaySettingsCollectionEditor(Type type)
            : base(type)
        {
        }

        /// <summary>
        /// Names are assigned each time the items are fetched, so they follow the current order;
        /// the third item becomes "Sensor2". Items of other types are left unnamed.
        /// </summary>
        protected override object[] GetItems(object editValue)
        {
            var items = base.GetItems(editValue);

            for (int i = 0; i < items.Length; i++)
            {
                var settings = items[i] as StatisticsDisplaySettingsPerSensor;
                if (settings != null)
                    settings.SettingsDisplayName = "Sensor" + i.ToString();
            }

            return items;
        }

        protected override string GetDisplayText(object value)
        {
            // Shows the name set in GetItems. Other values fall back to the base text.
            var settings = value as StatisticsDisplaySettingsPerSensor;
            if (settings != null)
            {
                return settings.SettingsDisplayName;
            }
            return base.GetDisplayText(value);
        }
    }
}
