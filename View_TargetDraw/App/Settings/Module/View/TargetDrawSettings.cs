/*
 * Stores the settings of a target drawing view module: visibility switches, background and grid,
 * object-class and sensor drawing, scaling, camera, heat map, beam colouring and 2D-FFT options.
 * Almost every property reads through the base class's GetValue with a default or a factory for
 * the default, and writes through SetValue. Sub-settings objects raise their own
 * PropertyValueChanged events, and SubscribePropertyChangedEvents re-raises these here through
 * NotifyPropertyChanged under names chosen in this class. It runs from the module-settings
 * constructor and again from OnImportCompleted. Class lookups go from a class ID through
 * getActiveClasses, which reads either ObjectClassDrawingSettings or TargetObjectClasses, and fall
 * back to the unclassified class when an ID has no entry.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Linq;
using Microsoft.DirectX;
using SmartFrame.App.Settings.Module.App;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.App.Settings.Editor;
using SmartFrame.App.Manager;
using static SmartFrame.Modules.DataPro.UMRR.Helper.Target;
using SmartFrame.Modules.View.TargetDraw;
using SmartFrame.Modules.DataPro.UMRR.Helper;
using SmartFrame.App.Settings;
using SmartFrame.Basic;
using Evvaro.Design;

namespace SmartFrame.App.Settings.Module.View
{
    // Summary:
    //     Settings for the TargetDraw view.
    [SFPropertyAccessControlAttribute(NotAllowedUserLevels = new SFUserLevel[] { SFUserLevel.PMStandAlone })]
    [Browsable(true)]
    [Serializable]
    public class TargetDrawSettings : MDX2DFalseColoursFormSettings
    {
        // Dictionary editor behind the HeightColorFilter property, with integer IDs as keys and
        // HeightDrawingFilter values; it supplies the property's default content and picks the ID
        // for each entry added in the editor.
        public class HeightFilterEditor : GenericDictionaryEditor<int, HeightDrawingFilter>
        {
            /// <summary>
            /// Default used by the HeightColorFilter getter: key 0 holds a filter whose
            /// HeightLimits come from CreateTransparent, and key 1 holds a filter with default
            /// limits. Each call builds new objects, so callers never share one default instance.
            /// </summary>
            public static Dictionary<int, HeightDrawingFilter> CreateDefault()
            {
                return new Dictionary<int, HeightDrawingFilter>()
                {
                    { 0, new HeightDrawingFilter(){HeightLimits = HeightDrawingFilter.CreateTransparent()}},
                    { 1, new HeightDrawingFilter()},
                };
            }
            public HeightFilterEditor(Type type)
                : base(type)
            { }

            /// <summary>
            /// Builds a new entry through the base editor, then swaps in the smallest free key of 1
            /// or more, so a newly added filter never takes key 0 or any key already in use.
            /// </summary>
            protected override object CreateInstance(Type itemType)
            {
                var entry = base.CreateInstance(itemType) as EditableKeyValuePair<int, HeightDrawingFilter>;
                // The edited object comes from the editor's context. When that object is not a
                // TargetDrawSettings, the entry from the base editor is returned unchanged with
                // its own key.
                var tds = Context.Instance as TargetDrawSettings;

                if (tds == null) { return entry; }

                // The loop tests keys 1 to Count and stops at the first free one. With keys {0,1}
                // Count is 2, key 1 is taken and key 2 is free, so the result is 2. With keys
                // {1,2,3} every key tested is taken and the loop ends at 4. Count keys cannot fill
                // all Count+1 values from 1 to Count+1, so the key produced is always free.
                int newKey = 1;
                for (; newKey <= tds.HeightColorFilter.Keys.Count; newKey++)
                {
                    if (!tds.HeightColorFilter.ContainsKey(newKey)) { break; }
                }
                // Only the key changes; the value and the editor attribute created by the base
                // editor are reused.
                return new EditableKeyValuePair<int, HeightDrawingFilter>(newKey, entry.Value, entry.EditorAttribute);
            }
        }


        // Summary:
        //     Defines how target is display in SmartFrame
        [TypeConverter(typeof(ResourceEnumConverter))]
        public enum TargetDisplayStyles
        {
            // Summary:
            //     Targets are drawn as simple shapes
            SimpleShapes = 0,
            //
            // Summary:
            //     Targets are drawn as objects, defined in object meshs (3D-Shape)
            FileMeshes = 1
        }

        // Category names passed to HMIPropertyAttribute. Scaling is also passed as the extra
        // SetValue argument by ScalingX, ScalingY and ScalingZ, so renaming it changes the name
        // those setters hand on.
        protected const string BackgroundDrawingCategory = "BackgroundDrawing";
        protected const string ObjectDrawingCategory = "Object Drawing";
        protected const string TrackingDataDrawingSettingsCategory = "TrackingDataDrawingSettings";
        protected const string ScalingCategory = "Scaling";
        protected const string SBIAdminCategory = "Sensor Beam Image Administration";
        protected const string BeamCalculationCategory = "3DBeamCalculation";
        protected const string FFT2DCategory = "2DFFT";


        //HMIProperty
        [HMIPropertyAttribute(BrowsableMode.Viewable,
            typeof(ModuleSettings),
            "ModuleInfo",
            "Name",
            "Name",
            NotAllowedUserLevels = new SFUserLevel[] { SFUserLevel.PMStandAlone, SFUserLevel.Service, SFUserLevel.Customer }
            )]
        public override string Name
        {
            get { return base.Name; }
            set { base.Name = value; }
        }

        // The parameterless constructor sets a default window position of (5,50) and size of
        // 600x600. It does not subscribe to sub-settings events; that happens later in
        // OnImportCompleted.
        public TargetDrawSettings()
        {
            SetDLLInfo();
            Location = new Point(5, 50);
            Size = new Size(600, 600);
        }

        // Detaches every forwarding handler. In C#, removing a handler that was never attached
        // does nothing, so this can run safely before any subscription exists.
        public void UnSubscribePropertyChangedEvents()
        {
            CustomCollectionEditor.MyPropertyValueChanged -= CustomCollectionEditor_MyPropertyValueChanged;
            BackGroundImageSettings.PropertyValueChanged -= BackGroundImageSettings_PropertyValueChanged;
            ObjectClassDrawingSettings.PropertyValueChanged -= ObjectClassDrawingSettings_PropertyValueChanged;
            AutomotiveSettings.PropertyValueChanged -= AutomotiveSettings_PropertyValueChanged;
            Beam3DCalcColouringSettings.PropertyValueChanged -= Beam3DCalcColouringSettings_PropertyValueChanged;
            HeatMapSettings.PropertyValueChanged -= HeatMapSettings_PropertyValueChanged;
            DBFFanSettings.PropertyValueChanged -= DBFFanSettings_PropertyValueChanged;
        }

        [Browsable(false)]
        public Dictionary<string, List<string>> TargetInfoFieldLists
        {
            // The default is a new empty dictionary. The setter passes "TargetsSymbolSettings" to
            // SetValue instead of this property's own name.
            get { return GetValue<Dictionary<string, List<string>>>(() => { return new Dictionary<string, List<string>>(); }); }
            set { SetValue(value, "TargetsSymbolSettings"); }
        }

        // The handlers attach to the sub-settings instances the getters return at the time of the
        // call. After one of those objects is replaced through its setter, this method has to run
        // again so that the new object's changes are forwarded.
        public void SubscribePropertyChangedEvents()
        {
            // Removing first keeps each handler attached exactly once, even though this runs from
            // the constructor and again from OnImportCompleted. Without it, every change would be
            // forwarded twice.
            UnSubscribePropertyChangedEvents();

            CustomCollectionEditor.MyPropertyValueChanged += CustomCollectionEditor_MyPropertyValueChanged;
            BackGroundImageSettings.PropertyValueChanged += BackGroundImageSettings_PropertyValueChanged;
            ObjectClassDrawingSettings.PropertyValueChanged += ObjectClassDrawingSettings_PropertyValueChanged;
            AutomotiveSettings.PropertyValueChanged += AutomotiveSettings_PropertyValueChanged;
            Beam3DCalcColouringSettings.PropertyValueChanged += Beam3DCalcColouringSettings_PropertyValueChanged;
            HeatMapSettings.PropertyValueChanged += HeatMapSettings_PropertyValueChanged;
            DBFFanSettings.PropertyValueChanged += DBFFanSettings_PropertyValueChanged;
        }

        private void DBFFanSettings_PropertyValueChanged(object sender, PropertyChangedEventArgs e)
        {
            // DBF fan changes are reported under "DBFFanLegend", not under "DBFFanSettings".
            NotifyPropertyChanged("DBFFanLegend");
        }

        private void Beam3DCalcColouringSettings_PropertyValueChanged(object sender, PropertyChangedEventArgs e)
        {
            // "Beam3DCalcColouring" is the same name that the SlicePlaneZOffset setter passes to
            // SetValue, so both kinds of change reach listeners under one name.
            NotifyPropertyChanged("Beam3DCalcColouring");
        }

        private void HeatMapSettings_PropertyValueChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged("HeatMapLegend");
        }

        private void AutomotiveSettings_PropertyValueChanged(object sender, PropertyChangedEventArgs e)
        {
            // The property name from AutomotiveSettings is passed on unchanged, so listeners see
            // the sub-property's own name, not "AutomotiveSettings".
            NotifyPropertyChanged(e.PropertyName);    // something related to lane definitions changed
        }

        private void ObjectClassDrawingSettings_PropertyValueChanged(object sender, PropertyChangedEventArgs e)
        {
            // Adds a prefix so the sub-property can be told apart from properties of this class
            // with the same name. A change of "UseDisplayType" arrives as
            // "ObjectClassDrawingSettings_UseDisplayType".
            NotifyPropertyChanged("ObjectClassDrawingSettings_" + e.PropertyName);
        }

        protected void BackGroundImageSettings_PropertyValueChanged(object sender, PropertyChangedEventArgs e)
        {
            // Like the automotive handler, it passes the background image's own property name on
            // without a prefix. It is protected, while the other handlers are private.
            NotifyPropertyChanged(e.PropertyName);
        }

        // Subscribes to sub-settings events by default.
        public TargetDrawSettings(ModuleSettings moduleSettings)
            : this(moduleSettings, true)
        { }

        // Shares SettingsList with the given module settings rather than starting empty. Callers
        // that pass false must call SubscribePropertyChangedEvents themselves if they need change
        // forwarding. Unlike the parameterless constructor, this one does not set Location or
        // Size.
        public TargetDrawSettings(ModuleSettings moduleSettings, bool subscribeEvents)
        {
            SetDLLInfo();
            SettingsList = moduleSettings.SettingsList;
            if (subscribeEvents)
            {
                SubscribePropertyChangedEvents();
            }
        }

        // The order of the Add calls fixes the interface IDs, so inserting or reordering entries
        // renumbers them.
        protected override void SetInterfaceInfoList()
        {
            InterfaceInfoList.Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Input));   // interface id 0
            InterfaceInfoList.Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Input));   // interface id 1
            InterfaceInfoList.Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Output));      // interface id 2
        }

        // Runs from both constructors. Name and ModuleRectColor are set only when empty, so values
        // already present in SettingsList are kept, but Description is overwritten on every call.
        protected override void SetDLLInfo()
        {
            base.SetDLLInfo();
            if (string.IsNullOrWhiteSpace(Name))
            {
                Name = "${ModuleName}";
            }
            if (ModuleRectColor == Color.Empty)
            {
                ModuleRectColor = Color.LightSteelBlue;
            }
            Description = "TargetDraw for SmartFrameViews";

            // Adds the names of four settings to the sharedSettings collection: background colour,
            // target display style, guide lines and automotive settings.
            sharedSettings.Add("BackgroundColor");
            sharedSettings.Add("TargetDisplayStyle");
            sharedSettings.Add("GuideLines");
            sharedSettings.Add("AutomotiveSettings");
            //ObjectClassSettings
            MaskAttribute("TargetObjectClasses.DrawingParameter.ClassName");
            MaskAttribute("TargetObjectClasses.DrawingParameter.ClassID");
        }

        // A single static list shared by all instances. getActiveTypes returns this same list
        // object, so a caller that changes it changes the result for every TargetDrawSettings.
        private static List<Types> activeTypes = new List<Types>()
        {
            Types.ObjectInBlindSpot,
            Types.ObjectFalseSide,
            Types.OncomingObject,
            Types.ObjectBehind,

            Types.Radar,
            Types.Optical,
            Types.ALGOObject,
            Types.Fusion,

            Types.ObjectSide,
            Types.Iron,
            Types.PrefusionObject,
            Types.Lidar
        };
        public override List<Types> getActiveTypes()
        {
            return activeTypes;
        }


        // Forwards edits made in the collection editors. It matches the edited item's component
        // type by its simple class name, so renaming GuideLine2D, SensorDrawingSettings or
        // SensorBeamType would stop the matching notification without a compile error.
        private void CustomCollectionEditor_MyPropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
        {
            if (e.ChangedItem.PropertyDescriptor.ComponentType.Name == "GuideLine2D")
            {
                NotifyPropertyChanged("GuideLines");
            }
            if (e.ChangedItem.PropertyDescriptor.ComponentType.Name == "SensorDrawingSettings")
            {
                // Edits to a sensor's own settings and to its beam type both raise
                // "SensorDrawing".
                NotifyPropertyChanged("SensorDrawing");
            }
            if (e.ChangedItem.PropertyDescriptor.ComponentType.Name == "SensorBeamType")
            {
                NotifyPropertyChanged("SensorDrawing");
            }
        }

        #region Color Settings

        [Browsable(false)]
        public bool ShowSensorBeams
        {
            get { return GetValue<bool>(true); }
            set { SetValue(value); }
        }
        [Browsable(false)]
        public bool ShowSensorBeamsSymbolic
        {
            get { return GetValue<bool>(true); }
            set { SetValue(value); }
        }
        [Browsable(false)]
        public virtual bool ShowSensorBeamsDiagram
        {
            // The stored value defaults to true, but the getter returns false whenever
            // ShowBeamOnPlane is true. With both defaults at true, the diagram reads as hidden
            // until ShowBeamOnPlane is switched off.
            get { return GetValue<bool>(true) && !ShowBeamOnPlane; }
            set { SetValue(value); }
        }
        [Browsable(false)]
        public bool ShowSensorBeamsLegend
        {
            get { return GetValue<bool>(true); }
            set { SetValue(value); }
        }

        //HMIProperty
        [HMIPropertyAttribute(BrowsableMode.Always,
            typeof(TargetDrawSettings),
            BackgroundDrawingCategory,
            "BeamsLegendLocation",
            "BeamsLegendLocation")]
        public Point BeamsLegendLocation
        {
            get { return GetValue<Point>(() => { return new Point(25, 102); }); }
            set { SetValue(value); }
        }

        //HMIProperty
        [HMIPropertyAttribute(BrowsableMode.Always,
            typeof(TargetDrawSettings),
            BackgroundDrawingCategory,
            "SensorBeamDrawingSettings",
            "SensorBeamDrawingSettings")]
        public BeamDrawingSettings SensorBeamDrawingSettings
        {
            get { return GetValue<BeamDrawingSettings>(() => { return new BeamDrawingSettings(); }); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public virtual bool ShowBeamOnPlane
        {
            get { return GetValue<bool>(true); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public bool ShowGuideLines
        {
            get { return GetValue<bool>(true); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public bool ShowCrashBarriers
        {
            get { return GetValue<bool>(true); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public bool ShowLanes
        {
            get { return GetValue<bool>(true); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public bool ShowSensors
        {
            get { return GetValue<bool>(true); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public bool ShowRangeLines
        {
            get { return GetValue<bool>(true); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public bool ShowAlarmZones
        {
            get { return GetValue<bool>(true); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public bool ShowCameraRanges
        {
            get { return GetValue<bool>(false); }
            set { SetValue(false); }
        }

        [Browsable(false)]
        public bool ShowRadarBarriers
        {
            get { return GetValue<bool>(true); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public bool ShowObjects
        {
            get { return GetValue<bool>(true); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public bool ShowConfirmedTracksOnly
        {
            get { return GetValue<bool>(true); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public bool SuppressDeletedTargets
        {
            get { return GetValue<bool>(false); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public bool ShowDebugLines
        {
            get { return GetValue<bool>(true); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public bool ShowPolygons
        {
            get { return GetValue<bool>(true); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public bool ShowHeatMap
        {
            get { return GetValue<bool>(true); }
            set { SetValue(value); }
        }
        [Browsable(false)]
        public bool ShowDBFFan
        {
            // Reads as true only when For2DFFT is on and the stored flag is also true; both
            // default to false.
            get { return For2DFFT && GetValue<bool>(false); }
            set { SetValue(value); }
        }
        [Browsable(true)]
        public bool ShowTail
        {
            get { return GetValue<bool>(true); }
            set { SetValue(value); }
        }

        [Browsable(true)]
        public virtual DisplayTypes DisplayType
        {
            get { return GetValue<DisplayTypes>(DisplayTypes.Stable); }
            set { SetValue(value); }
        }


        // Defaults to 0 and is not shown in the property grid.
        [Browsable(false)]
        public int SelectedPosID
        {
            get { return GetValue<int>(0); }
            set { SetValue(value); }
        }
        #endregion

        #region File Config
        //HMIProperty
        [HMIPropertyAttribute(BrowsableMode.DisabledViewable,
            typeof(TargetDrawSettings),
            BackgroundDrawingCategory,
            "TimeOutWebRequest",
            "TimeOutWebRequest")]
        public int TimeOutWebRequest
        {
            // Default is 100000; the value is stored as is, and no unit conversion takes place in
            // this class.
            get { return GetValue<int>(100000); }
            set { SetValue(value); }
        }
        #endregion

        #region Background Settings

        //HMIProperty
        [HMIPropertyAttribute(BrowsableMode.DisabledViewable,
            typeof(TargetDrawSettings),
            BackgroundDrawingCategory,
            "BackGroundImageSettings",
            "BackGroundImageSettings",
            NotAllowedAppTypes = new SFAppType[] { SFAppType.FalseColorsDraw })]
        public virtual BackGroundImageSettings BackGroundImageSettings
        {
            // BackGroundImageSettings is one of the objects whose PropertyValueChanged is
            // forwarded; replacing it needs a new SubscribePropertyChangedEvents call.
            get { return GetValue<BackGroundImageSettings>(() => { return new BackGroundImageSettings(); }); }
            set { SetValue(value); }
        }

        //HMIProperty
        [HMIPropertyAttribute(BrowsableMode.Always,
            typeof(TargetDrawSettings),
            BackgroundDrawingCategory,
            "BackgroundColor",
            "BackgroundColor")]
        public Color BackgroundColor
        {
            get { return GetValue<Color>(Color.Black); }
            set { SetValue(value); }
        }

        [HMIPropertyAttribute(BrowsableMode.DisabledViewable,
            typeof(TargetDrawSettings),
            BackgroundDrawingCategory,
            "GuideLines",
            "GuideLines",
            NotAllowedUserLevels = new SFUserLevel[] { SFUserLevel.PMStandAlone, SFUserLevel.Service, SFUserLevel.Customer },
            Editor = typeof(GuideLine2DCollectionEditor)
            )]
        public List<GuideLine2D> GuideLines
        {
            // Edited with GuideLine2DCollectionEditor. Changes to single guide lines reach
            // listeners as "GuideLines" through CustomCollectionEditor_MyPropertyValueChanged.
            get { return GetValue<List<GuideLine2D>>(() => { return new List<GuideLine2D>(); }); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public bool ShowGrid
        {
            get { return GetValue<bool>(false); }
            set { SetValue(value); }
        }

        [HMIPropertyAttribute(BrowsableMode.Always,
            typeof(TargetDrawSettings),
            BackgroundDrawingCategory,
            "GridCellWidth",
            "GridCellWidth")]
        public float GridCellWidth
        {
            get { return GetValue<float>(10F); }
            set { SetValue(value); }
        }
        [HMIPropertyAttribute(BrowsableMode.Always,
            typeof(TargetDrawSettings),
            BackgroundDrawingCategory,
            "GridColor",
            "GridColor")]
        public Color GridColor
        {
            get { return GetValue<Color>(Color.White); }
            set { SetValue(value); }
        }

        // Cartesian is 0, and RadialDots and RadialLines follow as 1 and 2.
        public enum GridTypes { Cartesian = 0, RadialDots, RadialLines };
        [HMIPropertyAttribute(BrowsableMode.Always,
            typeof(TargetDrawSettings),
            BackgroundDrawingCategory,
            "GridType",
            "GridType",
            NotAllowedUserLevels = new SFUserLevel[] { SFUserLevel.Guest }
            )]
        public GridTypes GridType
        {
            get { return GetValue<GridTypes>(GridTypes.Cartesian); }
            // Passes "GridCellWidth" to SetValue, not "GridType".
            set { SetValue(value, "GridCellWidth"); }
        }

        #endregion

        #region Object classes and target settings
        [HMIPropertyAttribute(BrowsableMode.Always,
            typeof(TargetDrawSettings),
            ObjectDrawingCategory,
            "HeightColorFilter",
            "HeightColorFilter",
            Editor = typeof(HeightFilterEditor)
            )]
        [GenericDictionaryEditorAttribute(
            KeyDisplayName = "ID",
            ValueDisplayName = "Filter",
            Title = "Height Filter Definitions",
            ValueConverterType = typeof(ExpandableObjectConverter),
            KeyAttributeProviderType = typeof(ReadOnlyAttributeProvider),
            DisplayTextFormat = GenericDictionaryEditorAttribute.DisplayTextFormats.ValueOnly)]

        public Dictionary<int, HeightDrawingFilter> HeightColorFilter
        {
            // When no value is stored, the default comes from HeightFilterEditor.CreateDefault,
            // the same editor class that assigns keys to entries added later.
            get { return GetValue<Dictionary<int, HeightDrawingFilter>>(() => { return HeightFilterEditor.CreateDefault(); }); }
            set { SetValue(value); }
        }

        [HMIPropertyAttribute(BrowsableMode.Always,
            typeof(TargetDrawSettings),
            ObjectDrawingCategory,
            "AutomotiveSettings",
            "AutomotiveSettings",
            NotAllowedAppTypes = new SFAppType[] { SFAppType.MapViewer, SFAppType.FusionMapView },
            NotAllowedUserLevels = new SFUserLevel[] { SFUserLevel.Guest }
            )]
        public AutomotiveSettings AutomotiveSettings
        {
            // AutomotiveSettings is listed in sharedSettings by SetDLLInfo, and its changes are
            // forwarded under their own names.
            get { return GetValue<AutomotiveSettings>(() => { return new AutomotiveSettings(); }); }
            set { SetValue(value); }
        }

        [HMIPropertyAttribute(BrowsableMode.Viewable,
            typeof(TargetDrawSettings),
            ObjectDrawingCategory,
            "UseAnchorFromSDS",
            "UseAnchorFromSDS")]
        public virtual bool UseAnchorFromSDS
        {
            get { return GetValue<bool>(() => { return true; }); }
            set { SetValue(value); }
        }

        [HMIPropertyAttribute(BrowsableMode.Viewable,
            typeof(TargetDrawSettings),
            ObjectDrawingCategory,
            "DefObjectAnchorCrosswise",
            "DefObjectAnchorCrosswise")]
        public ObjectAnchorCrosswiseModes DefObjectAnchorCrosswise
        {
            get { return GetValue<ObjectAnchorCrosswiseModes>(() => { return ObjectAnchorCrosswiseModes.CENTER; }); }
            set { SetValue(value); }
        }
        [HMIPropertyAttribute(BrowsableMode.Viewable,
           typeof(TargetDrawSettings),
           ObjectDrawingCategory,
           "DefObjectAnchorLengthwise",
           "DefObjectAnchorLengthwise")]
        public ObjectAnchorLengthwiseModes DefObjectAnchorLengthwise
        {
            get { return GetValue<ObjectAnchorLengthwiseModes>(() => { return ObjectAnchorLengthwiseModes.SENSORSIDE; }); }
            set { SetValue(value); }
        }

        // Returns the anchor for sensor number nr, taken from SensorDrawing, or the two default
        // anchor settings when anchors from SensorDrawing are turned off or nr is outside the
        // list.
        public virtual Tuple<ObjectAnchorLengthwiseModes, ObjectAnchorCrosswiseModes> GetObjectAnchor(int nr)
        {
            // Range check: with two SensorDrawing entries, nr = 2 or nr = -1 gets the defaults,
            // and nr = 0 or 1 reads that sensor's ObjectAnchor.
            if (!UseAnchorFromSDS || 0 > nr || SensorDrawing.Count <= nr)
            {
                return new Tuple<ObjectAnchorLengthwiseModes, ObjectAnchorCrosswiseModes>(DefObjectAnchorLengthwise, DefObjectAnchorCrosswise);
            }
            return SensorDrawing[nr].ObjectAnchor;
        }

        [HMIPropertyAttribute(BrowsableMode.Always,
            typeof(TargetDrawSettings),
            TrackingDataDrawingSettingsCategory,
            "TrackingDataDrawingSettings",
            "TrackingDataDrawingSettings",
            NotAllowedAppTypes = new SFAppType[] { SFAppType.MapViewer, SFAppType.FusionMapView, SFAppType.Slave })]
        public virtual TrackingDataDrawingSettings TrackingDataDrawingSettings
        {
            // TrackingDataDrawingSettings is not among the forwarded sub-settings, so its inner
            // changes are not re-raised here.
            get { return GetValue<TrackingDataDrawingSettings>(() => { return new TrackingDataDrawingSettings(); }); }
            set { SetValue(value); }
        }

        //HMIProperty
        [HMIPropertyAttribute(BrowsableMode.Always,
            typeof(TargetDrawSettings),
            ObjectDrawingCategory,
            "TargetDisplayStyle",
            "TargetDisplayStyle",
            NotAllowedAppTypes = new SFAppType[] { SFAppType.MapViewer, SFAppType.FusionMapView, SFAppType.Slave })]
        public TargetDisplayStyles TargetDisplayStyle
        {
            get { return GetValue<TargetDisplayStyles>(TargetDisplayStyles.SimpleShapes); }
            set { SetValue(value); }
        }

        [TypeConverter(typeof(ResourceEnumConverter))]
        public enum SpeedUnits
        {
            mph = 0,
            kmh = 1,
            ms = 2
        }

        // Summary:
        //     Display Speed units
        [Browsable(false)]
        public SpeedUnits SpeedUnit
        {
            get { return GetValue<SpeedUnits>(SpeedUnits.kmh); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public bool ShowSpeedAtObjects
        {
            get { return GetValue<bool>(false); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public bool ShowIDAtObjects
        {
            get { return GetValue<bool>(false); }
            set { SetValue(value); }
        }
        [Browsable(false)]
        public bool AddEgoSpeedToObjectSpeed
        {
            get { return GetValue<bool>(true); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public bool ProjectObjects
        {
            get { return GetValue<bool>(false); }
            set { SetValue(value); }
        }

        [HMIPropertyAttribute(BrowsableMode.Always,
            typeof(TargetDrawSettings),
            ObjectDrawingCategory,
            "ObjectClassDrawingSettings",
            "ObjectClassDrawingSettings")]
        public ObjectClassDrawingSettings ObjectClassDrawingSettings
        {
            get { return GetValue<ObjectClassDrawingSettings>(() => { return new ObjectClassDrawingSettings(); }); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public virtual bool UseGenericClassDrawingSettings
        {
            // Read-only and read on each call from ObjectClassDrawingSettings; it has no stored
            // value of its own.
            get { return ObjectClassDrawingSettings.UseGenericClassDrawingSettings; }
        }

        // Source of the class drawing parameters used by getClassDrawingSettings. With generic
        // settings it hands off to ObjectClassDrawingSettings. Otherwise it builds a new
        // dictionary from TargetObjectClasses on each call.
        public virtual Dictionary<int, ObjectClassDrawing> getActiveClasses()
        {
            if (UseGenericClassDrawingSettings)
            {
                return ObjectClassDrawingSettings.getActivClasses();
            }

            Dictionary<int, ObjectClassDrawing> temp = new Dictionary<int, ObjectClassDrawing>();
            foreach (TargetObjectClassSettings tocs in TargetObjectClasses)
            {
                // Keyed by the class Number through the indexer, so if two entries share a Number,
                // the later one in the list replaces the earlier one and no exception is thrown.
                temp[tocs.Number] = tocs.DrawingParameter;
            }
            return temp;
        }

        // Finds the drawing parameters for a class. If the class is missing, it calls itself once
        // for OBJCLASS.UNCLASSIFIED and returns null when that class is missing too. The recursion
        // stops after that second call because the ID is then UNCLASSIFIED.
        public virtual ObjectClassDrawing getClassDrawingSettings(int classID)
        {
            Dictionary<int, ObjectClassDrawing> actClasses = getActiveClasses();

            // In display-type mode, classID is compared with each entry's DisplayType rather than
            // with its key, and the first match in dictionary order wins.
            if (ObjectClassDrawingSettings.UseDisplayType)
            {
                foreach (ObjectClassDrawing tocs in actClasses.Values)
                {
                    if (tocs.DisplayType == classID)
                    {
                        return tocs;
                    }
                }
            }
            else if (actClasses.ContainsKey(classID))
            {
                return actClasses[classID];
            }

            // Without this check, a missing unclassified entry would make the method call itself
            // with UNCLASSIFIED forever.
            if (classID == OBJCLASS.UNCLASSIFIED)
            {
                return null;
            }
            return getClassDrawingSettings(OBJCLASS.UNCLASSIFIED);
        }
        [HMIPropertyAttribute(BrowsableMode.Always,
            typeof(TargetDrawSettings),
            ObjectDrawingCategory,
            "SensorDrawing",
            "SensorDrawing",
            Editor = typeof(SensorDrawingCollectionEditor)
            )]
        public List<SensorDrawingSettings> SensorDrawing
        {
            get { return GetValue<List<SensorDrawingSettings>>(() => { return new List<SensorDrawingSettings>(); }); }
            set { SetValue(value); }
        }

        [HMIPropertyAttribute(BrowsableMode.Viewable,
            typeof(TargetDrawSettings),
            ObjectDrawingCategory,
            "RotateObjectByVelocityVector",
            "RotateObjectByVelocityVector")]
        public virtual bool RotateObjectByVelocityVector
        {
            get { return GetValue<bool>(false); }
            set { SetValue(value); }
        }

        // Returns the configured class name, or an empty string when getClassSettings finds no
        // entry. Null or whitespace names are returned unchanged.
        public string getClassName(int classID)
        {
            TargetObjectClassSettings tocs = getClassSettings(classID);
            if (tocs == null) { return string.Empty; }
            string className = tocs.Name;
            if (!string.IsNullOrWhiteSpace(className))
            {
                for (int i = 0; i < 16; i++)
                {
                    // A name equal to the en-US default for this class is replaced by
                    // getDefClassName's result with a null culture argument. A name the user has
                    // changed from that default is returned as it is.
                    if (className.Equals(TargetObjectClassSettings.getDefClassName(classID, RegistryUtils.CULTURE_EN_US)))
                    {
                        className = TargetObjectClassSettings.getDefClassName(classID, null);
                        break;
                    }
                }
            }
            return className;
        }

        // Same as getClassName, but compares with and returns the short default name from
        // getDefClassNameShort.
        public string getClassNameShort(int classID)
        {
            TargetObjectClassSettings tocs = getClassSettings(classID);
            if (tocs == null) { return string.Empty; }
            string className = tocs.Name;
            if (!string.IsNullOrWhiteSpace(className))
            {
                for (int i = 0; i < 16; i++)
                {
                    if (className.Equals(TargetObjectClassSettings.getDefClassNameShort(classID, RegistryUtils.CULTURE_EN_US)))
                    {
                        className = TargetObjectClassSettings.getDefClassNameShort(classID, null);
                        break;
                    }
                }
            }
            return className;
        }
        // IDs that Unit.ValidClassID rejects are looked up as OBJCLASS.UNCLASSIFIED. It returns
        // the first entry whose Number matches. Failing that, it returns the last unclassified
        // entry seen, or null when the list has none.
        public TargetObjectClassSettings getClassSettings(int classID)
        {
            if (!Unit.ValidClassID(classID))
            {
                classID = OBJCLASS.UNCLASSIFIED;
            }

            TargetObjectClassSettings unclassi = null;

            foreach (TargetObjectClassSettings tocs in TargetObjectClasses)
            {
                // Returns on the first exact match, so when classID is UNCLASSIFIED the first
                // unclassified entry is the one returned.
                if (classID == tocs.Number) { return tocs; }
                if (OBJCLASS.UNCLASSIFIED == tocs.Number)
                {
                    // Overwritten on every unclassified entry, so the fallback is the last such
                    // entry in the list.
                    unclassi = tocs;
                }
            }
            return unclassi;
        }
        // Default class list: the unclassified class followed by numbers 1 to 15, 16 entries in
        // all.
        private List<TargetObjectClassSettings> CreateDefaultTargetObjectClasses()
        {
            return new List<TargetObjectClassSettings>()
            {
                new TargetObjectClassSettings(OBJCLASS.UNCLASSIFIED),
                new TargetObjectClassSettings(1),
                new TargetObjectClassSettings(2),
                new TargetObjectClassSettings(3),
                new TargetObjectClassSettings(4),
                new TargetObjectClassSettings(5),
                new TargetObjectClassSettings(6),
                new TargetObjectClassSettings(7),
                new TargetObjectClassSettings(8),
                new TargetObjectClassSettings(9),
                new TargetObjectClassSettings(10),
                new TargetObjectClassSettings(11),
                new TargetObjectClassSettings(12),
                new TargetObjectClassSettings(13),
                new TargetObjectClassSettings(14),
                new TargetObjectClassSettings(15)
            };
        }

        // Default configuration: a single set for the unclassified class holding seven length
        // entries from 0 to 8.5, some of which repeat a class number.
        private List<TargetObjectsConfigurationSettings> CreateDefaultTargetObjectsConfigurations()
        {
            return new List<TargetObjectsConfigurationSettings>()
            {
                new TargetObjectsConfigurationSettings(OBJCLASS.UNCLASSIFIED,
                        new List<TargetObjectLengthSettings>()
                        {
                            new TargetObjectLengthSettings(OBJCLASS.UNCLASSIFIED, 0f),
                            new TargetObjectLengthSettings(1, 1.0f),
                            new TargetObjectLengthSettings(2, 1.6f),
                            new TargetObjectLengthSettings(3, 3.0f),
                            new TargetObjectLengthSettings(OBJCLASS.UNCLASSIFIED, 3.1001f),
                            new TargetObjectLengthSettings(3, 3.3f),
                            new TargetObjectLengthSettings(4, 8.5f)
                        })
            };
        }

        [HMIPropertyAttribute(BrowsableMode.Viewable,
            typeof(TargetDrawSettings),
            ObjectDrawingCategory,
            "TargetObjectClasses",
            "TargetObjectClasses",
            Editor = typeof(TargetObjectClassCollectionEditor)
            )]
        public List<TargetObjectClassSettings> TargetObjectClasses
        {
            get
            {
                // AdjustTargetClasses runs on every read, including each read made by the lookup
                // loops in this class. An override should therefore leave an already adjusted list
                // unchanged when run on it again.
                var klasses = GetValue<List<TargetObjectClassSettings>>(() => { return CreateDefaultTargetObjectClasses(); });

                AdjustTargetClasses(klasses);
                return klasses;
            }
            set { SetValue(value); }
        }

        // Does nothing here. Subclasses override it to change the class list whenever it is read.
        protected virtual void AdjustTargetClasses(List<TargetObjectClassSettings> classSettings)
        { }

        // Identity mapping here; subclasses can override it to convert between class numbering
        // schemes. VirtualObjectClassOld below is the matching mapping in the other direction.
        public virtual int VirtualObjectClass(int virtualClassVer1)
        {
            return virtualClassVer1;
        }

        public virtual int VirtualObjectClassOld(int virtualClassCurrent)
        {
            return virtualClassCurrent;
        }

        // Builds one descriptor per entry in TargetObjectClasses, keyed by its Number. The long
        // and short names come from the entry, and the third field is left empty.
        public ItemSetDescription<int> GetTargetObjectClassDescription()
        {
            ItemSetDescription<int> isd = new ItemSetDescription<int>();

            // from TOC name
            foreach (TargetObjectClassSettings tocs in TargetObjectClasses)
            {
                isd[tocs.Number] = new ItemDescriptor(tocs.Name, tocs.ShortName, string.Empty);
            }

            return isd;
        }

        [Browsable(false)]
        public virtual bool CanRemoveTargetObjectClass
        {
            // Always true here; subclasses can override it.
            get { return true; }
        }

        [HMIPropertyAttribute(BrowsableMode.Viewable,
            typeof(TargetDrawSettings),
            ObjectDrawingCategory,
            "TargetObjectsConfigurations",
            "TargetObjectsConfigurations",
            Editor = typeof(TargetObjectsConfigurationCollectionEditor)
            )]
        public List<TargetObjectsConfigurationSettings> TargetObjectsConfigurations
        {
            get { return GetValue<List<TargetObjectsConfigurationSettings>>(() => { return CreateDefaultTargetObjectsConfigurations(); }); }
            set { SetValue(value); }
        }

        #endregion

        #region Scaling Settings

        [HMIPropertyAttribute(BrowsableMode.Always,
            typeof(TargetDrawSettings),
            ScalingCategory,
            "ScalingX",
            "ScalingX",
            NotAllowedAppTypes = new SFAppType[] { SFAppType.MapViewer, SFAppType.FusionMapView }
            )]
        public virtual float ScalingX
        {
            get { return GetValue<float>(1); }
            // All three scaling setters pass the same ScalingCategory name to SetValue.
            set { SetValue(value, ScalingCategory); }
        }

        [HMIPropertyAttribute(BrowsableMode.Always,
            typeof(TargetDrawSettings),
            ScalingCategory,
            "ScalingY",
            "ScalingY",
            NotAllowedAppTypes = new SFAppType[] { SFAppType.MapViewer, SFAppType.FusionMapView }
            )]
        public virtual float ScalingY
        {
            get { return GetValue<float>(1); }
            set { SetValue(value, ScalingCategory); }
        }

        [HMIPropertyAttribute(BrowsableMode.Always,
            typeof(TargetDrawSettings),
            ScalingCategory,
            "ScalingZ",
            "ScalingZ",
            NotAllowedAppTypes = new SFAppType[] { SFAppType.MapViewer, SFAppType.FusionMapView }
            )]
        public virtual float ScalingZ
        {
            get { return GetValue<float>(1); }
            set { SetValue(value, ScalingCategory); }
        }
        #endregion

        [Browsable(false)]
        public Vector3 CameraLocation
        {
            // The camera defaults to 100 units along Z with the X axis as its up vector; the
            // CameraDirection default below is the zero vector.
            get { return GetValue<Vector3>(() => { return new Vector3(0f, 0f, 100f); }); }
            set { SetValue<Vector3>(value); }
        }

        [Browsable(false)]
        public Vector3 CameraUpVector
        {
            get { return GetValue<Vector3>(() => { return new Vector3(1f, 0f, 0f); }); }
            set { SetValue<Vector3>(value); }
        }

        [Browsable(false)]
        public Vector3 CameraDirection
        {
            get { return GetValue<Vector3>(() => { return new Vector3(0f, 0f, 0f); }); }
            set { SetValue<Vector3>(value); }
        }

        [Browsable(false)]
        public VideoOverlayHelper VideoOverlayHelper
        {
            get { return GetValue<VideoOverlayHelper>(() => { return new VideoOverlayHelper(); }); }
            set { SetValue<VideoOverlayHelper>(value); }
        }

        #region HeatMapColouring
        //HMIProperty
        [HMIPropertyAttribute(BrowsableMode.Always,
            typeof(TargetDrawSettings),
            "HeatMap",
            "HeatMapSettings",
            "HeatMapSettings",
            NotAllowedAppTypes = new SFAppType[] { SFAppType.MapViewer, SFAppType.FusionMapView, SFAppType.Slave })]
        public ValueLegendSettings HeatMapSettings
        {
            // Passes the CreateHeatMapSettings method as the default factory rather than a lambda.
            get { return GetValue<ValueLegendSettings>(CreateHeatMapSettings); }
            set { SetValue(value); }
        }
        // The low-limit colour is read from BackgroundColor when this factory runs, so later
        // changes to BackgroundColor do not change a ValueLegendSettings object that already
        // exists.
        private ValueLegendSettings CreateHeatMapSettings()
        {
            return new ValueLegendSettings()
            {
                ColorMap = HelperMethods.ColorMaps.Map4,
                ColorLowLimit = BackgroundColor,
                ColorHighLimit = Color.Red,
                ColorMidValue = Color.Yellow,
                LowLimit = 0f,
                HighLimit = 1f,
                AlphaValue = 255
            };
        }

        #endregion

        #region Sensor Beam Image Administration

        //HMIProperty
        [HMIPropertyAttribute(BrowsableMode.Always,
            typeof(TargetDrawSettings),
            SBIAdminCategory,
            "SensorBeamImageSettings",
            "SensorBeamImageSettings",
            Editor = typeof(SensorBeamImageSettingCollectionEditor)
            )]
        public List<SensorBeamImageSettings> SensorBeamImageSettings
        {
            get { return GetValue<List<SensorBeamImageSettings>>(() => { return new List<SensorBeamImageSettings>(); }); }
            set { SetValue(value); }
        }
        #endregion

        #region 3D Beam Calc Colouring
        //HMIProperty
        [HMIPropertyAttribute(BrowsableMode.Viewable,
            typeof(TargetDrawSettings),
            SBIAdminCategory,
            "Beam3DCalcColouringSettings",
            "Beam3DCalcColouringSettings",
            NotAllowedAppTypes = new SFAppType[] { SFAppType.MapViewer, SFAppType.FusionMapView },
            NotAllowedUserLevels = new SFUserLevel[] { SFUserLevel.ServiceEngineer }
            )]
        public AlphaGradientValueLegendSettings Beam3DCalcColouringSettings
        {
            // Changes inside this object are forwarded as "Beam3DCalcColouring".
            get { return GetValue<AlphaGradientValueLegendSettings>(CreateBeam3DCalcColouringSettings); }
            set { SetValue(value); }
        }

        private AlphaGradientValueLegendSettings CreateBeam3DCalcColouringSettings()
        {
            // Default red colour map over the range 20 to 80, with alpha values set to 245, 120,
            // 40 and 15 from start to end.
            return new AlphaGradientValueLegendSettings()
            {
                ColorMap = HelperMethods.ColorMaps.Red,
                AlphaValue = 120,
                AlphaStartValue = 245,
                AlphaMidValue1 = 120,
                AlphaMidValue2 = 40,
                AlphaEndValue = 15,
                LowLimit = 20f,
                HighLimit = 80f
            };
        }

        [HMIPropertyAttribute(BrowsableMode.Always,
            typeof(TargetDrawSettings),
            BeamCalculationCategory,
            "SlicePlaneZOffset",
            "SlicePlaneZOffset",
            NotAllowedAppTypes = new SFAppType[] { SFAppType.MapViewer, SFAppType.FusionMapView },
            NotAllowedUserLevels = new SFUserLevel[] { SFUserLevel.ServiceEngineer }
            )]
        public virtual float SlicePlaneZOffset
        {
            get { return GetValue<float>(0.5f); }
            // Passes "Beam3DCalcColouring" to SetValue, the same name used when
            // Beam3DCalcColouringSettings changes, while SlicePlaneCellGridSize uses no extra
            // name.
            set { SetValue(value, "Beam3DCalcColouring"); }
        }

        [HMIPropertyAttribute(BrowsableMode.Always,
            typeof(TargetDrawSettings),
            BeamCalculationCategory,
            "SlicePlaneCellGridSize",
            "SlicePlaneCellGridSize",
            NotAllowedAppTypes = new SFAppType[] { SFAppType.MapViewer, SFAppType.FusionMapView },
            NotAllowedUserLevels = new SFUserLevel[] { SFUserLevel.ServiceEngineer }
            )]
        public virtual float SlicePlaneCellGridSize
        {
            get { return GetValue<float>(0.5f); }
            set { SetValue(value); }
        }

        #endregion

        #region 2D-FFT
        [HMIPropertyAttribute(BrowsableMode.Always,
           typeof(TargetDrawSettings),
           FFT2DCategory,
           "For2DFFT",
           "For2DFFT",
           NotAllowedAppTypes = new SFAppType[] { SFAppType.MapViewer, SFAppType.FusionMapView, SFAppType.Slave }
           )]
        public virtual bool For2DFFT
        {
            // When false, ShowDBFFan also reads as false, whatever its own stored value is.
            get { return GetValue<bool>(false); }
            set { SetValue(value); }
        }

        [HMIPropertyAttribute(BrowsableMode.Always,
            typeof(TargetDrawSettings),
            FFT2DCategory,
            "DBFFanSettings",
            "DBFFanSettings",
            NotAllowedAppTypes = new SFAppType[] { SFAppType.MapViewer, SFAppType.FusionMapView, SFAppType.Slave })]
        public virtual ValueLegendSettings DBFFanSettings
        {
            // Changes inside this object are forwarded as "DBFFanLegend".
            get { return GetValue<ValueLegendSettings>(CreateDBFFanSettings); }
            set { SetValue(value); }
        }
        
        [HMIPropertyAttribute(BrowsableMode.Always,
           typeof(TargetDrawSettings),
           FFT2DCategory,
           "AllSpeedBins",
           "AllSpeedBins",
           NotAllowedAppTypes = new SFAppType[] { SFAppType.MapViewer, SFAppType.FusionMapView, SFAppType.Slave })]
        public virtual bool AllSpeedBins
        {
            get { return GetValue<bool>(false); }
            set { SetValue(value); }
        }

        private ValueLegendSettings CreateDBFFanSettings()
        {
            // Same layout as the heat-map default but with the Red colour map. Its low-limit
            // colour is also taken from BackgroundColor when the factory runs.
            return new ValueLegendSettings()
            {
                ColorMap = HelperMethods.ColorMaps.Red,
                ColorLowLimit = BackgroundColor,
                ColorHighLimit = Color.Red,
                ColorMidValue = Color.Yellow,
                LowLimit = 0f,
                HighLimit = 1f,
                AlphaValue = 255
            };
        }

        [Browsable(false)]
        public int SelectedSpeedBin
        {
            // SelectedSpeedBin, SelectedTxBeam and SelectedSeq each default to 0 and are hidden
            // from the property grid.
            get { return GetValue<int>(0); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public int SelectedTxBeam
        {
            get { return GetValue<int>(0); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public int SelectedSeq
        {
            get { return GetValue<int>(0); }
            set { SetValue(value); }
        }
        #endregion

        // The three lane alert flags are plain auto-properties, not stored through GetValue and
        // SetValue, so each new instance starts with all three false. AlertLeftLane is internal,
        // while the other two are public.
        [Browsable(false)]
        internal bool AlertLeftLane
        {
            get;
            set;
        }

        [Browsable(false)]
        public bool AlertRigthLane
        {
            get;
            set;
        }

        [Browsable(false)]
        public bool AlertMiddleLane
        {
            get;
            set;
        }

        public override void OnImportCompleted()
        {
            base.OnImportCompleted();
            // Import may have replaced the sub-settings objects, so the handlers are attached
            // again to the current instances.
            SubscribePropertyChangedEvents();
            // ImageFile is set from ImagePath, and PositionX and PixelPerMeter are assigned their
            // own values, so that each of these setters runs once with the imported data.
            BackGroundImageSettings.ImageFile = BackGroundImageSettings.ImagePath;
            BackGroundImageSettings.PositionX = BackGroundImageSettings.PositionX;
            BackGroundImageSettings.PixelPerMeter = BackGroundImageSettings.PixelPerMeter;
            // Raised last, after subscribing and after the background image values have been
            // reassigned.
            NotifyPropertyChanged("SensorDrawing");
        }
    }
}
