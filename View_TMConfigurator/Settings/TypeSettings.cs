/*
 * Holds per-sensor configuration objects for the configurator view: a generic list container that
 * serves one settings object per sensor ID, and element types for measurement lines, polygons and
 * relays. Each property is read and written through base-class GetValue/SetValue or @get/@set
 * helpers, each keyed by a string and given a default or factory. Every class supports
 * ISerializable: GetObjectData writes named entries, and the matching deserialization constructor
 * reads them back one by one only when the base flags isOldPersistence. Those readers use
 * info.MemberCount to tell older, shorter layouts from newer ones and fill in defaults for entries
 * those layouts lack.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.Serialization;
using System.Security;
using System.Xml.Serialization;
using SmartFrame.App.Settings;
using SmartFrame.Generics;
using SmartFrame.Modules.View.TargetDraw;
using SmartFrame.Modules.View.TMConfigurator.Settings;

namespace SmartFrame.Modules.View.TMConfigurator.Settings
{
    /// <summary>
    /// Generic container that keeps one T per sensor ID in SpecificSettingsList and grows the list
    /// on demand. A new slot gets a fresh T, and gets default values too when T implements
    /// ISpecificDefaultSettings.
    /// </summary>
    [Obsolete]
    [Serializable]
    [TypeConverter(typeof(ConfigureListSettingsConverter))]
    public class ConfigureListSettings<T> : ConfigureControlSettings
    {
        /// <summary>
        /// Storage and serialization key built from the full type name plus "List". For example, T
        /// = MeasLine gives "SmartFrame.Modules.View.TMConfigurator.Settings.MeasLineList".
        /// Renaming or moving T changes this key, so previously stored lists would no longer be
        /// found under it.
        /// </summary>
        private string listname = typeof(T) + "List";


        /// <summary>
        /// Getter falls back to a new empty list through the factory. Callers index into it by
        /// sensor ID only after CheckAndAddNewSettingsItem has grown it.
        /// </summary>
        [DisplayName("Settings List")]
        [Editor(typeof(StatisticsDisplaySettingsCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [Obsolete]
        public List<T> SpecificSettingsList
        {
            get => 
                @get<List<T>>(listname, () => new List<T>());
            set => 
                @set(listname, value);
        }

        public ConfigureListSettings()
        {
        }


        /// <summary>
        /// Reads the list from info only for old-format data. Any exception is swallowed, so a
        /// failed read leaves the list at its getter fallback.
        /// </summary>
        public ConfigureListSettings(SerializationInfo info, StreamingContext context) : base(info, context)
        { 
            try
            {
                if (isOldPersistence)
                {
                    SpecificSettingsList = (List<T>) info.GetValue(listname, typeof(List<T>));
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Disposes every list element that implements IDisposable before the base cleanup runs.
        /// Elements that do not implement it are skipped.
        /// </summary>
        public override void disposeSettings()
       {
            foreach(T elem in SpecificSettingsList)
            {
               IDisposable obj = elem as IDisposable;
               if (obj != null)
               {
                 obj.Dispose();  
               }
            } 
            base.disposeSettings();
        }
        /// <summary>
        /// Writes the list under the same listname key that the deserialization constructor reads.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(listname, SpecificSettingsList, typeof(List<T>));
        }
        /// <summary>
        /// Clamps SensorID and makes sure a slot exists before indexing, so the returned element is
        /// never out of range. For example, SensorID 40 is reset to 0 and element 0 is returned.
        /// </summary>
        internal T GetSensorSpecificSettings()
        {
            // Valid IDs are 0 through 32 inclusive, which allows up to 33 slots. Anything outside
            // that range falls back to sensor 0, and the reset is stored back into SensorID.
            if (SensorID < 0 || SensorID > 32)
            {
                SensorID = 0;
            }
            CheckAndAddNewSettingsItem(SensorID);
            return SpecificSettingsList[SensorID];
        }
        
        /// <summary>
        /// Applies the same 0 to 32 clamp to its own argument without changing SensorID, then
        /// appends elements until the index exists.
        /// </summary>
        internal void CheckAndAddNewSettingsItem(int sensorID)
        {
            if (sensorID < 0 || sensorID > 32)
            {
                sensorID =  0;
            }
            // Fills every missing index up to sensorID, not just the last one. With Count = 1 and
            // sensorID = 3, three new elements are added at indices 1, 2 and 3.
            while (sensorID >= SpecificSettingsList.Count)
            {
                SpecificSettingsList.Add(Activator.CreateInstance<T>());
                // Only the element just appended is checked and, when it implements
                // ISpecificDefaultSettings, given its defaults. Elements that already existed keep
                // their values.
                if(SpecificSettingsList[SpecificSettingsList.Count-1] as ISpecificDefaultSettings !=null) 
                {
                     ((ISpecificDefaultSettings)SpecificSettingsList[SpecificSettingsList.Count-1]).SetDefaultValues(); 
                }
            }
        }
        /// <summary>
        /// Stores the requested ID in SensorID before looking it up, so the clamped value stays
        /// selected for later calls to the parameterless overload.
        /// </summary>
        internal T GetSensorSpecificSettings(int sensorID)
        {
            SensorID = sensorID;
            return GetSensorSpecificSettings();
        }
        
        #region Event/Handling
      /// <summary>
      /// Raised by OnUpdateDrawingNeeded with empty event args when nothing else is subscribed as
      /// the sender.
      /// </summary>
      public event EventHandler UpdateDrawingNeeded;
        internal void OnUpdateDrawingNeeded()
        {
            if (UpdateDrawingNeeded != null)
            {
                UpdateDrawingNeeded(this, EventArgs.Empty);
            }
        }
        #endregion
    }

    /// <summary>
    /// Property-grid converter that makes the list settings expandable. Both overrides defer
    /// entirely to ExpandableObjectConverter.
    /// </summary>
    public class ConfigureListSettingsConverter: ExpandableObjectConverter
    {
      public override bool CanConvertTo(ITypeDescriptorContext context, System.Type destinationType)
      {
         return base.CanConvertTo(context, destinationType);
      }

      public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, System.Type destinationType)
     {
         return base.ConvertTo(context, culture, value, destinationType);
     }
    }

    /// <summary>
    /// Per-sensor measurement-line settings. It implements ISpecificDefaultSettings so that the
    /// list container can seed a new sensor slot with one default line.
    /// </summary>
    [Serializable]
    public class MeasLineSettingsPerSensor : BaseSettingsSerializable, ISpecificDefaultSettings
    {
         public bool GeneralXPosDistActive
        {
            get => 
                GetValue(true, "GeneralXPosDistActive");
            set => 
                SetValue(value, "GeneralXPosDistActive");
        }

        public float GeneralXPosDist
        {
            get => 
                GetValue(25f, "GeneralXPosDist");
            set => 
                SetValue(value, "GeneralXPosDist");
        }
        
        public float DefaultXPos
        {
            get => 
                GetValue(25f, "DefaultXPos");
            set => 
                SetValue(value, "DefaultXPos");
        }

        public int NoOfSpeedTriggerMeasLines
        {
            get => 
                GetValue(0, "NoOfSpeedTriggerMeasLines");
            set => 
                SetValue(value, "NoOfSpeedTriggerMeasLines");
        }
        
        [Browsable(false)]
        public List<MeasLine> MeasLineList
        {
            get =>
                @get<List<MeasLine>>("MeasLineList", () => new List<MeasLine>());
            set =>
                @set("MeasLineList", value);
        }

        /// <summary>
        /// Sets the scalar values to the same defaults their getters use. The line list is left
        /// empty here and is filled only by SetDefaultValues.
        /// </summary>
        public MeasLineSettingsPerSensor()
        {
            GeneralXPosDistActive = true;
            GeneralXPosDist = 25f;
            DefaultXPos = 25f;
            NoOfSpeedTriggerMeasLines = 0;
        }

        /// <summary>
        /// Legacy reader. Exceptions are swallowed, so fields read before a failure keep their read
        /// values and later ones keep their defaults.
        /// </summary>
        public MeasLineSettingsPerSensor(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            try
            {
                if (isOldPersistence)
                {
                    MeasLineList = @get(info, "MeasLineList", () => new List<MeasLine>());
                    GeneralXPosDistActive = info.GetBoolean("GeneralXPosDistActive");
                    GeneralXPosDist = info.GetSingle("GeneralXPosDist");
                    // DefaultXPos is read from the key "DefaultYPos", the same key GetObjectData
                    // writes it to. Changing either side alone would break round trips.
                    DefaultXPos = info.GetSingle("DefaultYPos");
                    // Layouts with more than four entries also carry the speed-trigger line count.
                    // Shorter ones keep the getter default of 0.
                    if (info.MemberCount > 4)
                    {
                        NoOfSpeedTriggerMeasLines = info.GetInt32("NoOfSpeedTriggerMeasLines");
                    }
                }
            }
            catch 
            {
            }
        }

        /// <summary>
        /// Each entry written here changes info.MemberCount, which the legacy reader compares
        /// against fixed thresholds.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("MeasLineList", MeasLineList, MeasLineList.GetType());
            info.AddValue("GeneralXPosDist", GeneralXPosDist);
            info.AddValue("GeneralXPosDistActive", GeneralXPosDistActive);
            info.AddValue("DefaultYPos", DefaultXPos);
            info.AddValue("NoOfSpeedTriggerMeasLines", NoOfSpeedTriggerMeasLines);
        }

        /// <summary>
        /// Replaces any existing lines with a single line at x-position 25, whose counting zone
        /// defaults to -10 to 10.
        /// </summary>
        public void SetDefaultValues()
        {
            MeasLineList.Clear();
            MeasLineList.Add(new MeasLine(25));
        }
    }
    
    /// <summary>
    /// One measurement line with position, width and counting zone. Each setter raises NeedsRedraw
    /// when the value actually changes.
    /// </summary>
    [Serializable]
    public class MeasLine : BaseSettingsSerializable
    {
        public float XPos
        {
            get => 
                GetValue(0.0f, "XPos");
            set
            {
                // The old value is read through the getter before SetValue stores the new one.
                // Swapping the two lines would make the comparison always see the new value, so
                // NeedsRedraw would never be raised.
                if (XPos != value) NeedsRedraw = true;
                SetValue(value, "XPos");
            }
        }
        public float YPos
        {
            get => 
                GetValue(0.0f, "YPos");
            set
            {
                if (YPos != value) NeedsRedraw = true;
                SetValue(value, "YPos");
            }
        }
        public float Width
        {
            get => 
                GetValue(0.0f, "Width");
            set
            {
                if (Width != value) NeedsRedraw = true;
                SetValue(value, "Width");
            }
        }
                public float CountingZoneStart
        {
            get => 
                GetValue(-10.0f, "CountingZoneStart");
            set
            {
                if (CountingZoneStart != value) NeedsRedraw = true;
                SetValue(value, "CountingZoneStart");
            }
        }
        public float CountingZoneEnd
        {
            get => 
                GetValue(10.0f, "CountingZoneEnd");
            set
            {
                if (CountingZoneEnd != value) NeedsRedraw = true;
                SetValue(value, "CountingZoneEnd");
            }
        }

        /// <summary>
        /// Starts true and is not written by GetObjectData. Setters only ever set it to true and
        /// never clear it.
        /// </summary>
        public bool NeedsRedraw { get; set; } = true;

        /// <summary>
        /// Explicitly stores the -10/10 counting zone, which matches the getter defaults.
        /// </summary>
        public MeasLine()
        {
            CountingZoneStart = -10.0f;
            CountingZoneEnd = 10.0f;
        }

        public MeasLine(float xPos)
            : this()
        {
            XPos = xPos;
        }

        public MeasLine(float xPos, float yPos, float width)
            : this(xPos)
        {
            YPos = yPos;
            Width = width;
        }

        /// <summary>
        /// Chains through (x, y, width), then (x), then the parameterless constructor, which sets
        /// the zone to -10/10. The zone is then overwritten with the other line's values, so a line
        /// with zone -5/15 copies as -5/15.
        /// </summary>
        public MeasLine(MeasLine other)
            : this(other.XPos, other.YPos, other.Width)
        {
            CountingZoneStart = other.CountingZoneStart;
            CountingZoneEnd = other.CountingZoneEnd;
        }


        /// <summary>
        /// Legacy reader. Swallowed exceptions leave unread fields at their getter defaults.
        /// </summary>
        public MeasLine(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            try
            {
                if (isOldPersistence)
                {
                    XPos = info.GetSingle("XPos");
                    YPos = info.GetSingle("YPos");
                    Width = info.GetSingle("Width");
                    // Older layouts with three or fewer entries have no counting zone and get
                    // -5/15. Those legacy fallbacks differ from the -10/10 used for newly created
                    // lines.
                    if (info.MemberCount > 3 )
                    {
                        CountingZoneStart = @get<float>(info, "CountingZoneStart", -5);
                        CountingZoneEnd = @get<float>(info, "CountingZoneEnd", 15);
                    }
                    else
                    {
                        CountingZoneStart = -5;
                        CountingZoneEnd = 15;
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Writes five named entries on top of those written by the base.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("XPos", XPos);
            info.AddValue("YPos", YPos);
            info.AddValue("Width", Width);
            info.AddValue("CountingZoneStart", CountingZoneStart);
            info.AddValue("CountingZoneEnd", CountingZoneEnd);
        }
    }
    
    /// <summary>
    /// Per-sensor polygon settings. It keeps the polygon list plus the track and target flags that
    /// apply when a target lies in no polygon.
    /// </summary>
    [Serializable]
    public class PolygonSettingsPerSensor : BaseSettingsSerializable, ISpecificDefaultSettings
    {
        /// <summary>
        /// Excluded from XML serialization, although it is still written by GetObjectData.
        /// </summary>
        [XmlIgnore]
        public bool GeneralXPosDistActive
        {
            get => 
                GetValue(true, "GeneralXPosDistActive");
            set => 
                SetValue(value, "GeneralXPosDistActive");
        }

        [XmlIgnore]
        public float GeneralXPosDist
        {
            get => 
                GetValue(25f, "GeneralXPosDist");
            set => 
                SetValue(value, "GeneralXPosDist");
        }

        [XmlIgnore]
        public float DefaultXPos
        {
            get => 
                GetValue(0.0f, "DefaultXPos");
            set => 
                SetValue(value, "DefaultXPos");
        }
        
        /// <summary>
        /// Not shown in the property grid. The getter falls back to a new empty list through the
        /// factory.
        /// </summary>
        [Browsable(false)]
        public List<Polygon> PolygonList
        {
            get => 
                GetValue(() => new List<Polygon>(), "PolygonList");
            set => 
                SetValue(value, "PolygonList");
        }
        
        /// <summary>
        /// Tracks flags if the target is not within any polygon
        /// </summary>
        public uint GeneralTrackFlagsNoPolygon
        {
            get => 
                GetValue(0u, "GeneralTrackFlagsNoPolygon");
            set => 
                SetValue(value, "GeneralTrackFlagsNoPolygon");
        }
        
        /// <summary>
        /// Target flags if the target is not within any polygon
        /// </summary>
        public uint GeneralTargetFlagsNoPolygon
        {
            get =>
                GetValue(0u, "GeneralTargetFlagsNoPolygon");
            set =>
                SetValue(value, "GeneralTargetFlagsNoPolygon");
        }

        [XmlIgnore]
        /// <summary>
        /// Flags of valid polygons
        /// </summary>
        public uint ValidPolygons {
            get {
                // Builds a bitmask with bit i set when polygon i is valid. For example, polygons
                // that are valid, invalid and valid give 1 | 0 | 4 = 5.
                uint result = 0;
                for (int i = 0; i < PolygonList.Count; i++) {
                    result |=  (uint)(PolygonList[i].IsValid ? 1 : 0) << i;
                }
                return result;
            }
        }

        public PolygonSettingsPerSensor()
        {
        }

        /// <summary>
        /// Legacy reader. Unlike the other readers here, any failure resets the object through
        /// SetDefaultValues, including the polygon list.
        /// </summary>
        public PolygonSettingsPerSensor(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            try
            {
                if (isOldPersistence)
                {
                    // PolygonList.GetType() runs the getter only to obtain the List<Polygon> type
                    // for the lookup.
                    PolygonList = (List<Polygon>) info.GetValue("PolygonList", PolygonList.GetType());
                    GeneralXPosDistActive = info.GetBoolean("GeneralXPosDistActive");
                    GeneralXPosDist = info.GetSingle("GeneralXPosDist");
                    // DefaultXPos is read from the "DefaultYPos" key, matching what GetObjectData
                    // writes.
                    DefaultXPos = info.GetSingle("DefaultYPos");
                    if (info.MemberCount > 4) 
                    { 
                        // The track flags live under the key "GeneralFlagsNoPolygon", not under
                        // the property name. This matches GetObjectData.
                        GeneralTrackFlagsNoPolygon = info.GetUInt32("GeneralFlagsNoPolygon");
                    }
                    else
                    {
                        SetDefaultGeneralTrackFlagsNoPolygonValue();;

                    }
                    // The target flags exist only in layouts with more than five entries. Shorter
                    // layouts fall back to 0.
                    if (info.MemberCount > 5) 
                    { 
                        GeneralTargetFlagsNoPolygon = info.GetUInt32("GeneralTargetFlagsNoPolygon");
                    }
                    else
                    {
                        SetDefaultGeneralTargetFlagsNoPolygonValue();;

                    }
                }
            }
            catch
            {
                SetDefaultValues();
            }
        }

        /// <summary>
        /// Restores GeneralXPosDistActive, GeneralXPosDist, the track flags and the polygon list.
        /// DefaultXPos and GeneralTargetFlagsNoPolygon are left as they are.
        /// </summary>
        public void SetDefaultValues()
        {
            GeneralXPosDistActive = true;
            GeneralXPosDist = 25;
            SetDefaultGeneralTrackFlagsNoPolygonValue();
            PolygonList.Clear();
            // One default rectangle with x from 0 to 520 and y from -100 to 100. The Polygon
            // constructor gives it default flags, speeds and priority.
            PolygonList.Add(new Polygon(new PointF[]{ new PointF(0f,-100), new PointF(520f,-100), new PointF(520,100), new PointF(0,100) }));
        }

        private void SetDefaultGeneralTrackFlagsNoPolygonValue()
        {
            GeneralTrackFlagsNoPolygon = (uint)0;
        }

        private void SetDefaultGeneralTargetFlagsNoPolygonValue()
        {
            GeneralTargetFlagsNoPolygon = (uint)0;
        }

        /// <summary>
        /// The entry count written here is what the legacy reader's MemberCount thresholds of 4 and
        /// 5 are compared against.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("PolygonList", PolygonList, PolygonList.GetType());
            info.AddValue("GeneralXPosDist", GeneralXPosDist);
            info.AddValue("GeneralXPosDistActive", GeneralXPosDistActive);
            info.AddValue("DefaultYPos", DefaultXPos);
            info.AddValue("GeneralFlagsNoPolygon", GeneralTrackFlagsNoPolygon);
            info.AddValue("GeneralTargetFlagsNoPolygon", GeneralTargetFlagsNoPolygon);
        }
    }
    
    /// <summary>
    /// One polygon region with speed and heading ranges, a priority and track and target flags. Its
    /// defaults are drawn from the shared PolygonDefaultFlags table.
    /// </summary>
    [Serializable]
    public class Polygon : BaseSettingsSerializable
    {
        /// <summary>
        /// Default flag maps for default TrackFlag/TargetFlag values based on PSE type.
        /// They are stored in a dictionary with the pse type hypo/spline as key and an array of size 3 (uint[3]) where first element describes TrackFlag default If the target is in Polygon,
        /// second element describes TrackFlag default if the target is NOT in polygon but greater than Min (but still in Max).
        /// Third element describes TargetFlag that are used if target is not in polygon.
        /// These flags are packed uint32s.
        /// </summary>
        private const string hypoaxes = "hypoaxes";
        private const string splines = "splines";

            /// <summary>
            /// A public static and mutable table. Each property getter and each Set...Default
            /// helper indexes only the "hypoaxes" entry, so changing that entry at runtime changes
            /// the fallbacks every Polygon uses afterwards.
            /// </summary>
            public static Dictionary<string, uint[] > PolygonDefaultFlags =
            new Dictionary<string, uint[]>() 
                {{hypoaxes,new uint[] { 336u, 23u, 744u }}, 
                 {splines,new uint[] { 400u, 23u, 488u }    }};
            
        public List<PointF> PointList
        {
            get  =>
                GetValue(() => new List<PointF>(),"PointList");
            set =>
                SetValue(value, "PointList");
        }

        /// <summary>
        /// polygon visualization
        /// </summary>
        [XmlIgnore]
        public Color Color
        {
            get => 
                GetValue(Color.Red,"Color");
            set => 
                SetValue(value, "Color");
        }

        /// <summary>
        /// the higher the value the higher is the priority of the tracking flags
        /// example:
        /// polygon 1: priority = 1
        /// polygon 2: priority = 2
        /// tracking will be on, if target is within polygon 2.
        /// </summary>
        public uint Priority
        {
            get => 
                GetValue(1u,"Priority");
            set => 
                SetValue(value, "Priority");
        }

        public string Name
        {
            get => 
                GetValue(String.Empty,"Name");
            set => 
                SetValue(value, "Name");
        }
        
        /// <summary>
        /// minimal x-speed
        /// </summary>
        public float XSpeedMin
        {
            get => 
                GetValue(-83.33f, "XSpeedMin");
            set => 
                SetValue(value, "XSpeedMin");
        }

        /// <summary>
        /// maximal x-speed
        /// </summary>
        public float XSpeedMax
        {
            get => 
                GetValue(83.33f, "XSpeedMax");
            set => 
                SetValue(value, "XSpeedMax");
        }

        /// <summary>
        /// minimal y-speed
        /// </summary>
        public float YSpeedMin
        {
            get => 
                GetValue(-50f, "YSpeedMin");
            set => 
                SetValue(value, "YSpeedMin");
        }

        /// <summary>
        /// maximal y-speed
        /// </summary>
        public float YSpeedMax
        {
            get => 
                GetValue(50f, "YSpeedMax");
            set => 
                SetValue(value, "YSpeedMax");
        }

        /// <summary>
        /// minimal heading
        /// </summary>
        public float HeadingMin
        {
            get => 
                GetValue(-180f, "HeadingMin");
            set => 
                SetValue(value, "HeadingMin");
        }

        /// <summary>
        /// maximal heading
        /// </summary>
        public float HeadingMax
        {
            get => 
                GetValue(180f, "HeadingMax");
            set => 
                SetValue(value, "HeadingMax");
        }

        /// <summary>
        /// These three flag getters fall back to elements 0, 1 and 2 of the "hypoaxes" entry,
        /// matching the values the default helpers assign.
        /// </summary>
        public uint PolygonTrackFlagsInSpeedRange
        {
            get => 
                GetValue(PolygonDefaultFlags[hypoaxes][0], "PolygonTrackFlagsInSpeedRange");
            set => 
                SetValue(value, "PolygonTrackFlagsInSpeedRange");
        }
        
        public uint PolygonTrackFlagsOutOfSpeedRange
        {
            get => 
                GetValue(PolygonDefaultFlags[hypoaxes][1], "PolygonTrackFlagsOutOfSpeedRange");
            set => 
                SetValue(value, "PolygonTrackFlagsOutOfSpeedRange");
        }
        
        public uint PolygonTargetFlags
        {
            get => 
                GetValue(PolygonDefaultFlags[hypoaxes][2], "PolygonTargetFlags");
            set => 
                SetValue(value, "PolygonTargetFlags");
        }

        public bool IsValid
        {
            get => 
                GetValue(true, "IsValid");
            set => 
                SetValue(value, "IsValid");
        }
        
        /// <summary>
        /// Assigns every default through the setters, so each value is stored explicitly rather
        /// than left to getter fallbacks. PointList is not set here.
        /// </summary>
        public Polygon()
        {
            SetDefaultValues();
        }

        /// <summary>
        /// Applies the defaults first, then copies the array into a new list of points.
        /// </summary>
        public Polygon(PointF[] pointList) : this()
        {
            PointList = pointList.ToList();
        }

        /// <summary>
        /// Legacy reader that adds fields by layout size. The outer catch calls SetDefaultValues,
        /// which leaves PointList alone, so points read before a failure are kept.
        /// </summary>
        public Polygon(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            try
            {
                if (isOldPersistence)
                {
                    // PointList.GetType() only supplies the List<PointF> type. A missing point
                    // list throws to the outer catch.
                    PointList = (List<PointF>)info.GetValue("PointList", PointList.GetType());
                    try
                    {
                        Priority = info.GetUInt32("Priority");
                        Name = info.GetString("Name");
                    }
                    catch
                    {
                        // When Priority or Name is missing, Priority falls back to 0 rather than
                        // the usual default of 1.
                        Priority = 0;
                        Name = String.Empty;
                    }
                    // Layouts with more than three entries carry the six speed and heading limits.
                    // Shorter ones get -83.33/83.33 for x-speed, -50/50 for y-speed and -180/180
                    // for heading.
                    if (info.MemberCount > 3)
                    {
                        XSpeedMin = info.GetSingle("XSpeedMin");
                        XSpeedMax = info.GetSingle("XSpeedMax");
                        YSpeedMin = info.GetSingle("YSpeedMin");
                        YSpeedMax = info.GetSingle("YSpeedMax");
                        HeadingMin = info.GetSingle("HeadingMin");
                        HeadingMax = info.GetSingle("HeadingMax");
                    }
                    else
                    {
                        SetDefaultSpeedRanges();
                    }

                    // Track flags are read only from layouts with more than seven entries. If
                    // either read fails, both flags fall back to their defaults together.
                    if (info.MemberCount > 7)
                    {
                        try
                        {
                            PolygonTrackFlagsInSpeedRange = info.GetUInt32("PolygonTrackFlagsInSpeedRange");
                            PolygonTrackFlagsOutOfSpeedRange = info.GetUInt32("PolygonTrackFlagsOutOfSpeedRange");
                        }
                        catch
                        {
                            SetPolygonDefaultTrackFlagValue();
                        }
                        
                    }
                    else
                    {
                        SetPolygonDefaultTrackFlagValue();
                    }

                    // IsValid is read only from layouts with more than nine entries. Shorter
                    // layouts are treated as valid.
                    if (info.MemberCount > 9)
                    {
                        IsValid = info.GetBoolean("IsValid");
                    }
                    else
                    {
                        IsValid = true;
                    }
                    // More than ten members may mean PolygonTargetFlags is stored. When it is
                    // missing, the default for "hypoaxes" is used.
                    if (info.MemberCount > 10)
                    {
                        PolygonTargetFlags = @get<uint>(info, "PolygonTargetFlags", PolygonDefaultFlags[hypoaxes][2]);
                    }
                    else
                    {
                        SetPolygonDefaultTargetFlagValue();
                    }
                }
            }
            catch
            {
                // Resets Color, priority, name, validity, speed ranges and both kinds of flags.
                // Values already read before the failure are overwritten.
                SetDefaultValues();
            }
        }

        /// <summary>
        /// Writes thirteen named entries after the base entries. Color is not among them.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("PointList", PointList, PointList.GetType());
            info.AddValue("Priority", Priority);
            info.AddValue("Name", Name);
            info.AddValue("XSpeedMin", XSpeedMin);
            info.AddValue("XSpeedMax", XSpeedMax);
            info.AddValue("YSpeedMin", YSpeedMin);
            info.AddValue("YSpeedMax", YSpeedMax);
            info.AddValue("HeadingMin", HeadingMin);
            info.AddValue("HeadingMax", HeadingMax);
            info.AddValue("PolygonTrackFlagsInSpeedRange", PolygonTrackFlagsInSpeedRange);
            info.AddValue("PolygonTrackFlagsOutOfSpeedRange", PolygonTrackFlagsOutOfSpeedRange);
            info.AddValue("IsValid", IsValid);
            info.AddValue("PolygonTargetFlags", PolygonTargetFlags);
        }
        
        /// <summary>
        /// Restores every persisted value except PointList, plus Color.
        /// </summary>
        private void SetDefaultValues()
        {
            Color = Color.Red;
            Priority = 1;
            Name = String.Empty;
            IsValid = true;
            SetDefaultSpeedRanges();
            SetPolygonDefaultTrackFlagValue();
            SetPolygonDefaultTargetFlagValue();
        }

        private void SetDefaultSpeedRanges()
        {
            XSpeedMin = -83.33f;
            XSpeedMax = 83.33f;
            YSpeedMin = -50;
            YSpeedMax = 50;
            HeadingMin = -180;
            HeadingMax = 180;
        }
        
        private void SetPolygonDefaultTrackFlagValue()
        {
            PolygonTrackFlagsInSpeedRange = PolygonDefaultFlags[hypoaxes][0];
            PolygonTrackFlagsOutOfSpeedRange = PolygonDefaultFlags[hypoaxes][1];
        }
        
        private void SetPolygonDefaultTargetFlagValue()
        {
            PolygonTargetFlags = PolygonDefaultFlags[hypoaxes][2];
        }
    }

    /// <summary>
    /// Per-sensor relay settings: type, assignment and pulse shape.
    /// </summary>
    [Serializable]
    public class RelaySettingsPerSensor : BaseSettingsSerializable
    {
        [Browsable(false)]
        public int RelayType
        {
            get =>
                GetValue(0, "RelayType");
            set =>
                SetValue(value, "RelayType");
        }
        
        [Browsable(false)]
        public int RelayAssignment 
        {
            // Falls back to 65535 when unset. The legacy reader uses the same fallback.
            get  =>
                GetValue(65535, "RelayAssignment");
            set  =>
                SetValue(value, "RelayAssignment");
        }

        [Browsable(false)]
        public RelayPulseSettings RelayPulseSettings
        {
            get  =>
                GetValue(() => new RelayPulseSettings(), "RelayPulseSettings");
            set =>
                SetValue(value, "RelayPulseSettings");
        }


        /// <summary>
        /// Configures the pulse settings of a new relay: holding pulse, duration 1, period 2, and
        /// no pulse delay, delay or extension.
        /// </summary>
        public RelaySettingsPerSensor()
        {
            RelayPulseSettings.PulseCurveType = RelayPulseSettings.PulseCurveTypes.HoldingPulse;
            RelayPulseSettings.PulseDuration = 1;
            RelayPulseSettings.PulsePeriod = 2;
            RelayPulseSettings.PulseDelay = 0;
            RelayPulseSettings.Delay = 0;
            RelayPulseSettings.Extension = 0;
        }

        /// <summary>
        /// Legacy reader. RelayType has no fallback, so a missing RelayType throws into the
        /// swallowed catch before the other two entries are read.
        /// </summary>
        public RelaySettingsPerSensor(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            try
            {
                if (isOldPersistence)
                {
                    RelayType = info.GetInt32("RelayType");
                    // RelayAssignment and the pulse settings fall back to 65535 and a new
                    // RelayPulseSettings when their entries are absent.
                    RelayAssignment = @get(info, "RelayAssignment", 65535);
                    RelayPulseSettings = @get(info, "RelayPulseSettings", () => new RelayPulseSettings());
                }

            }
            catch 
            {
            }
        }

        /// <summary>
        /// Writes the three relay entries under the same keys the legacy reader looks up.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("RelayAssignment", RelayAssignment);
            info.AddValue("RelayType", RelayType);
            info.AddValue("RelayPulseSettings", RelayPulseSettings, RelayPulseSettings.GetType());
        }
    }
}
