/*
 * Holds the per-class drawing settings for a target view: a working list of class drawings plus
 * legend, location and mode flags, each of which raises a property-changed notification when set.
 * Each construction builds two default lists: sixteen generic ring classes, and one entry for each
 * UMRROutputDebugObjectClasses value. A fresh instance starts with clones of the sixteen generic
 * entries. Custom serialization writes nine named values and reads them back tolerantly, with
 * member-count checks so shorter streams still load. A static editor event is subscribed during
 * construction and is released only by Dispose, which also empties and drops all three lists.
 */
using SmartFrame.Basic;
using SmartFrame.Generic.TypeConverters;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;
using SmartFrame.App;
using SmartFrame.Modules.View.TargetDraw;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Editor;
using SmartFrame.App.Settings.Module.App;

namespace SmartFrame.App.Settings.Module.View
{
    [TypeConverter(typeof(ObjectClassDrawingSettingsConverter))]
    [System.ComponentModel.Browsable(true)]
    [LocalizableDescription("ObjectClassDrawingSettings", typeof(ObjectClassDrawingSettings))]
    [SFPropertyAccessControl(NotAllowedUserLevels = new SFUserLevel[] { SFUserLevel.Maintenance, SFUserLevel.Developer })]
    [Serializable]
    [System.ComponentModel.TypeDescriptionProvider(typeof(HMITypeDescriptionProvider))]
    public class ObjectClassDrawingSettings : PropertyChangedNotifierSettings, ISerializable, IDisposable
    {
        private const string LegendCategory = "Legend";
        private const string ObjectDrawingCategory = "ObjectDrawing";
        // Builds the defaults first, then fills the working list with clones, so later edits in
        // the grid change the copies and leave the defaults intact for a reset.
        public ObjectClassDrawingSettings()
        {
            FillDefaultSettingsList();
            objectClassDrawings.Clear();
            foreach (ObjectClassDrawing objectDrawing in defaultObjectClassDrawings)
            {
                objectClassDrawings.Add((ObjectClassDrawing)objectDrawing.Clone());
            }
        }
        // Rebuilds both default lists from scratch; clearing first makes a repeat call replace
        // entries rather than append them. Each generic class gets an ID from 0 to 15 equal to its
        // list index, which getDefaultClassDrawing relies on when it indexes by class ID.
        private void FillDefaultSettingsList()
        {
            defaultObjectClassDrawings.Clear();
            for (int i = 0; i < 16; i++)
            {
                defaultObjectClassDrawings.Add(new ObjectClassDrawing());
                defaultObjectClassDrawings[i].ClassID = i;
                defaultObjectClassDrawings[i].Symbol = TargetToDraw.MeshShapes.Ring;
                defaultObjectClassDrawings[i].UseColorGivenBySensor = false;
                defaultObjectClassDrawings[i].UseTransmittedSize = true;
                // Each generic class ID gets its own fixed colour; for example, ID 4 is Yellow and
                // ID 10 is Red.
                switch (i)
                {
                    case 0: defaultObjectClassDrawings[i].Color = Color.White; break;
                    case 1: defaultObjectClassDrawings[i].Color = Color.Silver; break;
                    case 2: defaultObjectClassDrawings[i].Color = Color.MediumTurquoise; break;
                    case 3: defaultObjectClassDrawings[i].Color = Color.DarkBlue; break;
                    case 4: defaultObjectClassDrawings[i].Color = Color.Yellow; break;
                    case 5: defaultObjectClassDrawings[i].Color = Color.Khaki; break;
                    case 6: defaultObjectClassDrawings[i].Color = Color.Magenta; break;
                    case 7: defaultObjectClassDrawings[i].Color = Color.Purple; break;
                    case 8: defaultObjectClassDrawings[i].Color = Color.Lime; break;
                    case 9: defaultObjectClassDrawings[i].Color = Color.DarkGreen; break;
                    case 10: defaultObjectClassDrawings[i].Color = Color.Red; break;
                    case 11: defaultObjectClassDrawings[i].Color = Color.DarkRed; break;
                    case 12: defaultObjectClassDrawings[i].Color = Color.MediumSlateBlue; break;
                    case 13: defaultObjectClassDrawings[i].Color = Color.RoyalBlue; break;
                    case 14: defaultObjectClassDrawings[i].Color = Color.SandyBrown; break;
                    case 15: defaultObjectClassDrawings[i].Color = Color.SaddleBrown; break;
                    default: defaultObjectClassDrawings[i].Color = Color.White; break;
                }
            }
            defaultUMRROutputObjectClassDrawings.Clear();
            // Enum.GetValues returns members sorted by their underlying values, so each entry's
            // list position follows that order rather than its ClassID;
            // getDefaultTargetClassDrawing indexes by that position.
            foreach (UMRROutputDebugObjectClasses UMRRDebugOutputObjectClass in Enum.GetValues(typeof(UMRROutputDebugObjectClasses)))
            {
                ObjectClassDrawing ocd = new ObjectClassDrawing();
                ocd.ClassID = (int)UMRRDebugOutputObjectClass;
                // The display name joins the member name and its number in brackets; if TObj_Car
                // had the value 7, its entry would read "TObj_Car[7]".
                ocd.ClassName = Enum.GetName(typeof(UMRROutputDebugObjectClasses), UMRRDebugOutputObjectClass) + "[" + ocd.ClassID.ToString() + "]";
                ocd.UseColorGivenBySensor = false;
                ocd.UseTransmittedSize = false;
                // Classes with a value below 55 first get a 1.2 sphere. The switch below can then
                // replace the symbol, colour and size; for example, TObjects_conf ends up as a red
                // box of size 1.3.
                if ((int)UMRRDebugOutputObjectClass < 55)
                {
                    ocd.Symbol = TargetToDraw.MeshShapes.Sphere;
                    ocd.SizeX = 1.2f;
                    ocd.SizeY = 1.2f;
                    ocd.SizeZ = 1.2f;
                }
                // Only the car and truck cases turn UseTransmittedSize back on; every other UMRR
                // entry keeps it false.
                switch (UMRRDebugOutputObjectClass)
                {
                    case UMRROutputDebugObjectClasses.TTargets: ocd.Color = Color.Aquamarine; ocd.Symbol = TargetToDraw.MeshShapes.Triangle; break;
                    case UMRROutputDebugObjectClasses.TObjects_conf: ocd.Color = Color.Red; ocd.SizeX = 1.3f; ocd.SizeY = 1.3f; ocd.SizeZ = 1.3f; ocd.Symbol = TargetToDraw.MeshShapes.Box; break;
                    case UMRROutputDebugObjectClasses.TObjects_susp: ocd.Color = Color.Violet; ocd.Symbol = TargetToDraw.MeshShapes.Box; break;
                    case UMRROutputDebugObjectClasses.TObjects_tent: ocd.Color = Color.Black; ocd.Symbol = TargetToDraw.MeshShapes.Box; break;

                    case UMRROutputDebugObjectClasses.DetExt: ocd.Color = Color.Tomato; ocd.Symbol = TargetToDraw.MeshShapes.Diamond; break;

                    case UMRROutputDebugObjectClasses.TObj_Undef: ocd.Color = Color.Red; ocd.Symbol = TargetToDraw.MeshShapes.Box; break;
                    case UMRROutputDebugObjectClasses.TObj_Ped: ocd.Color = Color.Orange; ocd.Symbol = TargetToDraw.MeshShapes.Box; break;
                    case UMRROutputDebugObjectClasses.TObj_Bike: ocd.Color = Color.SpringGreen; ocd.Symbol = TargetToDraw.MeshShapes.Box; break;
                    case UMRROutputDebugObjectClasses.TObj_Car: ocd.Color = Color.Violet; ocd.UseTransmittedSize = true;   ocd.Symbol = TargetToDraw.MeshShapes.Box; break;
                    case UMRROutputDebugObjectClasses.TObj_Truck: ocd.Color = Color.Black; ocd.UseTransmittedSize = true; ocd.Symbol = TargetToDraw.MeshShapes.Box; break;
                }
                defaultUMRROutputObjectClassDrawings.Add(ocd);
            }
            // Because the event is static, this handler keeps the instance reachable and receiving
            // editor changes until Dispose detaches it. Each call of this method adds one more
            // subscription, and each constructor calls it once.
            ObjectClassDrawingCollectionEditor.MyPropertyValueChanged += new ObjectClassDrawingCollectionEditor.MyPropertyValueChangedEventHandler(ObjectClassDrawingCollectionEditor_MyPropertyValueChanged);
        }
        // The static event fires for edits in any collection editor. Matching the edited item's
        // component type name passes on only changes to an ObjectClassDrawing property, reported
        // under the name "ObjectClassDrawingCollection", the same name the reset property uses.
        void ObjectClassDrawingCollectionEditor_MyPropertyValueChanged(object sender, System.Windows.Forms.PropertyValueChangedEventArgs e)
        {
            if (e.ChangedItem.PropertyDescriptor.ComponentType.Name == typeof(ObjectClassDrawing).Name)
            {
                NotifyPropertyChanged("ObjectClassDrawingCollection");
            }
        }
        // Field initializers run before this body, so any value not read keeps its default: legend
        // shown, width 70, location (2000, 0) and generic settings on. If any of the first five
        // reads fails, the outer catch swallows it and skips the remaining reads. The default
        // lists are rebuilt at the end in every case, since they are never serialized.
        public ObjectClassDrawingSettings(SerializationInfo info, StreamingContext context)
        {
            try
            {
                showLegend = info.GetBoolean("ShowLegend");
                // The field initializer has already created the list, so GetType here yields
                // List<ObjectClassDrawing>.
                objectClassDrawings = (List<ObjectClassDrawing>)info.GetValue("ObjectClassDrawings", objectClassDrawings.GetType());
                objectClassDrawingEnabled = info.GetBoolean("ObjectClassDrawingEnabled");
                legendWidth = info.GetInt32("LegendWidth");
                useDisplayType = info.GetBoolean("UseDisplayType");
                // GetObjectData writes nine values. Streams with more than six members carry the
                // location pair, and those with more than eight also carry
                // UseGenericClassDrawingSettings; shorter streams skip these reads.
                if (info.MemberCount > 6)
                {
                    try
                    {
                        // Each coordinate falls back on its own; for example, a stream with
                        // LocationY but no LocationX loads as (2000, y).
                        int x = 2000;
                        int y = 0;
                        try
                        {
                             x = info.GetInt32("LocationX");
                        }
                        catch
                        { }
                        try
                        {
                            y = info.GetInt32("LocationY");
                        }
                        catch
                        { }
                        location = new Point(x, y);
                        if (info.MemberCount > 8)
                        {
                            try
                            {
                                // This goes through the property setter, so a stored false also
                                // raises a change notification; if the read fails, the value is
                                // set back to true.
                                UseGenericClassDrawingSettings = info.GetBoolean("UseGenericClassDrawingSettings");
                            }
                            catch
                            {
                                UseGenericClassDrawingSettings = true;
                            }
                        }
                    }
                    catch
                    { }
                }
            }
            catch
            { }
            FillDefaultSettingsList();
        }
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ShowLegend", showLegend);
            // The list is written with its runtime type, so the reading constructor can request
            // the same type.
            info.AddValue("ObjectClassDrawings", objectClassDrawings, objectClassDrawings.GetType());
            info.AddValue("ObjectClassDrawingEnabled", objectClassDrawingEnabled);
            info.AddValue("LegendWidth", legendWidth);
            info.AddValue("UseDisplayType", useDisplayType);
            // Location is also written as a single Point, but the reading side rebuilds it only
            // from LocationX and LocationY.
            info.AddValue("Location", location);
            info.AddValue("LocationX", location.X);
            info.AddValue("LocationY", location.Y);
            info.AddValue("UseGenericClassDrawingSettings", UseGenericClassDrawingSettings);
        }

        private bool useDisplayType = false;

        [HMIProperty(BrowsableMode.IfSignalProcessingModuleIsSelected, typeof(ObjectClassDrawingSettings), "Misc", "UseDisplayType", "UseDisplayType", TypeConverter = typeof(LocalizedBooleanYesNoConverter),
            NotAllowedUserLevels = new SFUserLevel[] { SFUserLevel.Maintenance, SFUserLevel.Developer, SFUserLevel.Supervisor }, NotAllowedAppTypes = new SFAppType[] { SFAppType.DM, SFAppType.ODS_4, SFAppType.ODS_4_WithoutDrivingSimulator, SFAppType.ODS_6 })]
        public bool UseDisplayType
        {
            get
            {
                return useDisplayType;
            }
            set
            {
                // Comparing first means that setting the same value again raises no notification.
                if (value != useDisplayType)
                {
                    useDisplayType = value;
                    NotifyPropertyChanged(nameof(UseDisplayType));
                }
            }
        }

        private bool useGenericClassDrawingSettings = true;

        [HMIProperty(BrowsableMode.IfSignalProcessingModuleIsSelected, typeof(ObjectClassDrawingSettings), "Misc", "UseGenericClassDrawingSettings", "UseGenericClassDrawingSettings", TypeConverter = typeof(LocalizedBooleanYesNoConverter))]
        public bool UseGenericClassDrawingSettings
        {
            get
            {
                return useGenericClassDrawingSettings;
            }
            set
            {
                if (value != useGenericClassDrawingSettings)
                {
                    useGenericClassDrawingSettings = value;
                    NotifyPropertyChanged(nameof(UseGenericClassDrawingSettings));
                }
            }
        }

        private bool showLegend = true;

        [HMIProperty(BrowsableMode.IfSignalProcessingModuleIsSelected, typeof(ObjectClassDrawingSettings), LegendCategory, "ShowLegend", "ShowLegend", TypeConverter = typeof(LocalizedBooleanYesNoConverter))]
        public bool ShowLegend
        {
            get
            {
                return showLegend;
            }
            set
            {
                if (value != showLegend)
                {
                    showLegend = value;
                    NotifyPropertyChanged(nameof(ShowLegend));
                }
            }
        }

        private int legendWidth = 70;

        [HMIProperty(BrowsableMode.IfSignalProcessingModuleIsSelected, typeof(ObjectClassDrawingSettings), LegendCategory, "LegendWidth", "LegendWidth")]
        public int LegendWidth
        {
            get
            {
                return legendWidth;
            }
            set
            {
                if (legendWidth != value)
                {
                    legendWidth = value;
                    NotifyPropertyChanged(nameof(ShowLegend));
                }
            }
        }

        // The same (2000, 0) is the fallback when deserialized data lacks the coordinates.
        private System.Drawing.Point location = new System.Drawing.Point(2000, 0);
        [HMIProperty(BrowsableMode.IfSignalProcessingModuleIsSelected, typeof(ObjectClassDrawingSettings), "Misc", "Location", "Location")]
        public System.Drawing.Point Location
        {
            get
            {
                return location;
            }
            set
            {
                if (value != location)
                {
                    location = value;
                    NotifyPropertyChanged(nameof(ShowLegend));
                }
            }
        }
        // This working list is edited through the collection editor and serialized; the two
        // default lists below are rebuilt on each construction and never serialized.
        private List<ObjectClassDrawing> objectClassDrawings = new List<ObjectClassDrawing>();
        private List<ObjectClassDrawing> defaultObjectClassDrawings = new List<ObjectClassDrawing>();
        private List<ObjectClassDrawing> defaultUMRROutputObjectClassDrawings = new List<ObjectClassDrawing>();

        [HMIProperty(BrowsableMode.IfSignalProcessingModuleIsSelected, typeof(ObjectClassDrawingSettings), ObjectDrawingCategory, "ObjectClassDrawings", "ObjectClassDrawings", Editor = typeof(ObjectClassDrawingCollectionEditor))]
        public List<ObjectClassDrawing> ObjectClassDrawings
        {
            get
            {
                return objectClassDrawings;
            }
            set
            {
                // Stores the given reference as it is, including null, and raises no notification.
                objectClassDrawings = value;
            }
        }
        // Maps each class ID to its drawing. When two entries share an ID the later one wins, and
        // an empty list gives an empty map. Each call builds a new dictionary.
        public virtual Dictionary<int, ObjectClassDrawing> getActivClasses()
        {
            Dictionary<int, ObjectClassDrawing> newActiveTable = new Dictionary<int, ObjectClassDrawing>();
            foreach (ObjectClassDrawing ocd in ObjectClassDrawings)
            {
                newActiveTable[ocd.ClassID] = ocd;
            }
            return newActiveTable;
        }

        private bool objectClassDrawingEnabled = false;
        [HMIProperty(BrowsableMode.IfSignalProcessingModuleIsSelected, typeof(ObjectClassDrawingSettings), ObjectDrawingCategory, "ObjectClassDrawingEnabled", "ObjectClassDrawingEnabled", TypeConverter = typeof(LocalizedBooleanYesNoConverter))]
        public bool ObjectClassDrawingEnabled
        {
            get
            {
                return objectClassDrawingEnabled;
            }
            // Unlike the other setters there is no equality check, so every assignment notifies.
            set
            {
                objectClassDrawingEnabled = value;
                NotifyPropertyChanged(nameof(ObjectClassDrawingEnabled));
            }
        }

        // Acts as a one-shot command in the property grid: the getter always reports false, and
        // only assigning true does anything.
        [HMIProperty(BrowsableMode.IfSignalProcessingModuleIsSelected, typeof(ObjectClassDrawingSettings),
            "Misc", "SetCustomDrawingToDefault", "SetCustomDrawingToDefault",
            NotAllowedUserLevels = new SFUserLevel[] { SFUserLevel.Supervisor })]
        public bool SetCustomDrawingToDefault
        {
            get
            {
                return false;
            }
            set
            {
                if (value)
                {
                    // Cancelling the first dialog leaves the list untouched. OK replaces it with
                    // clones of the sixteen generic defaults, and OK in the second dialog appends
                    // clones of the UMRR defaults after them.
                    if (System.Windows.Forms.MessageBox.Show("Overwrite current object class specific drawing settings?", "Overwrite settings?", MessageBoxButtons.OKCancel) == DialogResult.OK)
                    {
                        objectClassDrawings.Clear();
                        foreach (ObjectClassDrawing ocd in defaultObjectClassDrawings)
                        {
                            objectClassDrawings.Add((ObjectClassDrawing)ocd.Clone());
                        }
                        if (System.Windows.Forms.MessageBox.Show("Add object class specific drawing settings for UMRROutput objects?", "Add tracking settings?", MessageBoxButtons.OKCancel) == DialogResult.OK)
                        {
                            foreach (ObjectClassDrawing ocd in defaultUMRROutputObjectClassDrawings)
                            {
                                objectClassDrawings.Add((ObjectClassDrawing)ocd.Clone());
                            }
                        }
                        NotifyPropertyChanged("ObjectClassDrawingCollection");
                    }
                }
            }
        }

        // Indexes the generic default list directly, so the class ID is used as a list position;
        // IDs 0 to 15 match their positions.
        public virtual ObjectClassDrawing getDefaultClassDrawing(int classID)
        {
            if (!Unit.ValidClassID(classID))
            {
                classID = 0; // use class 0 when id is invalid or untrusted
            }
            return defaultObjectClassDrawings[classID];
        }
        public virtual ObjectClassDrawing getDefaultTargetClassDrawing(int ClassID)
        {
            // use class 0 when id is invalid or untrusted
            if (!Unit.ValidClassID(ClassID))
            {
                ClassID = 0;
            }
            // Indexes by list position, which follows enum value order as built in
            // FillDefaultSettingsList.
            return defaultUMRROutputObjectClassDrawings[ClassID];
        }

        #region IDisposable Support
        private bool disposedValue = false; // Dient zum Erkennen redundanter Aufrufe

        // The disposedValue guard makes repeated calls do nothing. After disposing, all three
        // lists are null, so ObjectClassDrawings returns null.
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // A new delegate over the same instance method compares equal to the one
                    // subscribed, so this removes the subscription made in
                    // FillDefaultSettingsList.
                    ObjectClassDrawingCollectionEditor.MyPropertyValueChanged -= new ObjectClassDrawingCollectionEditor.MyPropertyValueChangedEventHandler(ObjectClassDrawingCollectionEditor_MyPropertyValueChanged);
                    objectClassDrawings?.Clear();
                    objectClassDrawings = null;
                    defaultObjectClassDrawings?.Clear();
                    defaultObjectClassDrawings = null;
                    defaultUMRROutputObjectClassDrawings?.Clear();
                    defaultUMRROutputObjectClassDrawings = null;
                }

                disposedValue = true;
            }
        }
        // There is no finalizer, so the static event subscription is released only when Dispose is
        // called.
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
