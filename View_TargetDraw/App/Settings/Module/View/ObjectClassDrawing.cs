/*
 * Holds the drawing options for one object class (shape, colour, fixed or sensor-supplied size,
 * persistence, name and display type) and a collection editor that numbers new entries.
 * ObjectClassDrawing is saved under explicit keys in GetObjectData and read back in a fixed order
 * by its deserialization constructor, and Clone yields an independent copy. The editor's counter
 * is seeded from the item count on the first GetItems call. Each CreateInstance hands out the
 * counter's current value as ClassID and then advances it, and DestroyInstance steps it back only
 * when the entry with the top ID is destroyed. GetDisplayText labels each list entry by its
 * ClassName.
 */
using SmartFrame.Basic;
using SmartFrame.Generic.TypeConverters;
using SmartFrame.Modules.View.TargetDraw;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using SmartFrame.Modules.View.TargetDraw.Properties;
using System.Windows.Forms;
using SmartFrame.App.Settings.Editor;
using SmartFrame.App.Forms;
using ModuleApp = SmartFrame.App.Settings.Module.App;

namespace SmartFrame.App.Settings.Module.View
{
    /// <summary>
    /// Drawing options for one object class. Serialized by explicit keys and copied shallowly by
    /// Clone.
    /// </summary>
    [TypeConverter(typeof(PropertySorter))]
    [TypeDescriptionProvider(typeof(HMITypeDescriptionProvider))]
    [Serializable]
    public class ObjectClassDrawing : ISerializable, ICloneable
    {
        /// <summary>
        /// Zero unless set or loaded; the class itself gives the value no meaning.
        /// </summary>
        private int displayType;
        /// <summary>
        /// Empty is the marker for a name that has not been generated yet, so the getter and the
        /// serializer both treat an empty name as unset.
        /// </summary>
        string className = string.Empty;
        [HMIProperty(BrowsableMode.IfSignalProcessingModuleIsSelected, typeof(ObjectClassDrawing), "ClassID", "ClassName", "ClassName", Order = 2)]
        public string ClassName
        {
            get {
                // An empty name is replaced on first read with the localized prefix plus the ID,
                // then cached. A later ClassID change does not update it.
                if (className == string.Empty)
                {
                    className = Resources.disp_ClassID + classID.ToString();
                }
                return className; 
            }
            set { className = value; }
        }
        [HMIProperty(BrowsableMode.IfSignalProcessingModuleIsSelected, typeof(ObjectClassDrawing), "ClassID", "DisplayType", "DisplayType", Order = 10,
            NotAllowedUserLevels = new[] { ModuleApp.SFUserLevel.Supervisor },
            NotAllowedAppTypes = new[] { ModuleApp.SFAppType.DM, ModuleApp.SFAppType.ODS_4, ModuleApp.SFAppType.ODS_4_WithoutDrivingSimulator, ModuleApp.SFAppType.ODS_6 })]
        public int DisplayType
        {
            get { return displayType; }
            set { displayType = value; }
        }
       


        const string CatDisplaySize = "DisplaySize";
       


        /// <summary>
        /// Defaults to 0. Instances built by the editor and the default lists always overwrite it.
        /// </summary>
        private int classID;
        [HMIProperty(BrowsableMode.IfSignalProcessingModuleIsSelected, typeof(ObjectClassDrawing), "ClassID", "ClassID", "ClassID", Order = 1,
            NotAllowedUserLevels = new[] { ModuleApp.SFUserLevel.Supervisor })]
        public int ClassID
        {
            get
            {
                return classID;
            }
            set
            {
                classID = value;
            }
        }

        /// <summary>
        /// The default is -1; the values used for persistence are defined by the consumer.
        /// </summary>
        private float persistenceDuration = -1.0f;
        [HMIProperty(BrowsableMode.IfSignalProcessingModuleIsSelected, typeof(ObjectClassDrawing), "PersistenceDuration", "PersistenceDuration", "PersistenceDuration", Order = 14,
            TypeConverter = typeof(FloatTypeConverter1), NotAllowedUserLevels = new[] { ModuleApp.SFUserLevel.DemoVehicle }, NotAllowedAppTypes = new [] { ModuleApp.SFAppType.DDT })]
        public float PersistenceDuration
        {
            get
            {
                return persistenceDuration;
            }
            set
            {
                persistenceDuration = value;
            }
        }

        /// <summary>
        /// The three sizes default to 1.0, so a fixed-size entry draws at unit scale until it is
        /// edited.
        /// </summary>
        private float sizeX = 1.0f;
        [HMIProperty(BrowsableMode.IfSignalProcessingModuleIsSelected, typeof(ObjectClassDrawing), CatDisplaySize, "SizeX", "SizeX", Order = 21, TypeConverter = typeof(FloatTypeConverter2), 
            NotAllowedUserLevels = new[] { ModuleApp.SFUserLevel.Supervisor })]
        public float SizeX
        {
            get
            {
                return sizeX;
            }
            set
            {
                sizeX = value;
            }
        }

        private float sizeY = 1.0f;
        [HMIProperty(BrowsableMode.IfSignalProcessingModuleIsSelected, typeof(ObjectClassDrawing), CatDisplaySize, "SizeY", "SizeY", Order = 22, TypeConverter = typeof(FloatTypeConverter2),
            NotAllowedUserLevels = new[] { ModuleApp.SFUserLevel.Supervisor })]
        public float SizeY
        {
            get
            {
                return sizeY;
            }
            set
            {
                sizeY = value;
            }
        }

        private float sizeZ = 1.0f;
        [HMIProperty(BrowsableMode.IfSignalProcessingModuleIsSelected, typeof(ObjectClassDrawing), CatDisplaySize, "SizeZ", "SizeZ", Order = 23, TypeConverter = typeof(FloatTypeConverter2),
            NotAllowedUserLevels = new[] { ModuleApp.SFUserLevel.Supervisor })]
        public float SizeZ
        {
            get
            {
                return sizeZ;
            }
            set
            {
                sizeZ = value;
            }
        }

        /// <summary>
        /// With the default of true, the sensor's size is used and the fixed SizeX/Y/Z values serve
        /// only when this is turned off.
        /// </summary>
        private bool useTransmittedSize = true;
        [HMIProperty(BrowsableMode.IfSignalProcessingModuleIsSelected, typeof(ObjectClassDrawing), CatDisplaySize, "UseTransmittedSize", "UseTransmittedSize", Order = 20, TypeConverter = typeof(LocalizedBooleanYesNoConverter),
            NotAllowedUserLevels = new[] { ModuleApp.SFUserLevel.Supervisor })]
        public bool UseTransmittedSize
        {
            get
            {
                return useTransmittedSize;
            }
            set
            {
                useTransmittedSize = value;
            }
        }
        const string CatObjectColor = "ObjectColor";


        /// <summary>
        /// Defaults to the enum's zero value when neither the constructor nor the loader sets it.
        /// </summary>
        private TargetToDraw.MeshShapes symbol;
        [HMIProperty(BrowsableMode.IfSignalProcessingModuleIsSelected, typeof(ObjectClassDrawing), "Symbol", "Symbol", "Symbol", Order = 11)]
        public TargetToDraw.MeshShapes Symbol
        {
            get
            {
                return symbol;
            }
            set
            {
                symbol = value;
            }
        }
        private bool useColorGivenBySensor = true;
        [HMIProperty(BrowsableMode.IfSignalProcessingModuleIsSelected, typeof(ObjectClassDrawing), CatObjectColor, "UseColorGivenBySensor", "UseColorGivenBySensor", Order = 13,
            NotAllowedUserLevels = new[] { ModuleApp.SFUserLevel.Supervisor })]
        public bool UseColorGivenBySensor
        {
            get
            {
                return useColorGivenBySensor;
            }
            set
            {
                useColorGivenBySensor = value;
            }
        }

        private Color color = Color.White;
        [HMIProperty(BrowsableMode.IfSignalProcessingModuleIsSelected, typeof(ObjectClassDrawing), CatObjectColor, "ObjectColor", "Color", Order = 12)]
        public Color Color
        {
            get
            {
                return color;
            }
            set
            {
                color = value;
            }
        }

        /// <summary>
        /// Leaves every field at its initializer value: ClassID 0, white, sensor colour and
        /// transmitted size on, persistence -1 and an empty name.
        /// </summary>
        public ObjectClassDrawing()
        {

        }


        /// <summary>
        /// Reads keys in a fixed order, and the first missing key ends reading. Later fields keep
        /// their defaults, so an absent ClassName stays empty and becomes the generated name on
        /// read.
        /// </summary>
        public ObjectClassDrawing(SerializationInfo info, StreamingContext context)
        {
            try
            {
                // The field's current value supplies the expected type. That works here because
                // the enum and Color fields are value types and never null.
                symbol = (TargetToDraw.MeshShapes)info.GetValue("Symbol", symbol.GetType());
                classID = info.GetInt32("ClassID");
                color = (Color)info.GetValue("Color", color.GetType());
                useColorGivenBySensor = info.GetBoolean("UseColorGivenBySensor");
                useTransmittedSize = info.GetBoolean("UseTransmittedSize");
                sizeX = info.GetSingle("SizeX");
                sizeY = info.GetSingle("SizeY");
                sizeZ = info.GetSingle("SizeZ");
                try
                {
                    persistenceDuration = info.GetSingle("PersistenceDuration");
                }
                catch
                {
                    // Falls back for streams that stored the duration as a byte.
                    persistenceDuration = info.GetByte("PersistenceDuration");
                }
                // An absent ClassName or DisplayType raises and ends reading here. Because
                // ClassName comes second to last, a stream without it keeps the loaded ClassID,
                // and the generated name then uses that ID.
                className = info.GetString("ClassName");
                displayType = info.GetInt32("DisplayType");
            }
            catch
            { }
        }
        public override string ToString()
        {
            // Strips "Color" from Color.ToString(), so "Color [Red]" shows as " [Red]".
            return string.Format("{0} {1}", Symbol.ToString(), Color.ToString().Replace("Color", ""));
        }

        /// <summary>
        /// Keys are written in the same order the constructor reads them. A key that older streams
        /// lack must therefore come last when it is read, or its absence would cut off every read
        /// after it.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Symbol", symbol, symbol.GetType());
            info.AddValue("ClassID", classID);
            info.AddValue("Color", color, color.GetType());
            info.AddValue("UseColorGivenBySensor", useColorGivenBySensor);
            info.AddValue("UseTransmittedSize", useTransmittedSize);
            info.AddValue("SizeX", sizeX);
            info.AddValue("SizeY", sizeY);
            info.AddValue("SizeZ", sizeZ);
            // Always written as a float. The byte fallback in the constructor applies only to
            // streams that stored the value as a byte.
            info.AddValue("PersistenceDuration", persistenceDuration);
            // Writes the field, not the property, so an entry whose name was never read is saved
            // empty and regenerated from its ClassID after loading.
            info.AddValue("ClassName", className);
            info.AddValue("DisplayType", displayType);
        }

        /// <summary>
        /// A shallow copy is enough because every field is a value type or an immutable string.
        /// </summary>
        public object Clone()
        {
            // MemberwiseClone returns the runtime type of this object, so the cast cannot yield
            // null.
            return this.MemberwiseClone() as ObjectClassDrawing;
        }
    }
    /// <summary>
    /// Collection editor that numbers new entries, continuing from the count of entries that were
    /// present at load.
    /// </summary>
    public class ObjectClassDrawingCollectionEditor : CustomCollectionEditor
    {
        /// <summary>
        /// -1 means not yet initialised; GetItems sets it to the item count on its first call.
        /// </summary>
        int numberOfObjectClasses = -1;
        /// <summary>
        /// Passes the collection type through so the base editor can create the matching item type.
        /// </summary>
        public ObjectClassDrawingCollectionEditor(Type type)
            : base(type)
        { }

        protected override object CreateInstance(Type itemType)
        {
            // The base editor builds the instance; only ObjectClassDrawing instances get an ID
            // assigned below.
            object instance = base.CreateInstance(itemType);
            ObjectClassDrawing ocd = instance as ObjectClassDrawing;
            if (ocd != null)
            {
                // The new entry takes the current counter value as its ClassID. With 16 loaded
                // items, the next one gets ID 16.
                ocd.ClassID = numberOfObjectClasses;
                // Sets the same text the getter would generate from the new ID and fixes it at
                // creation time. A later ClassID edit does not rename the entry.
                ocd.ClassName = Resources.disp_ClassID + ocd.ClassID.ToString();
            }
            // Advances for every created instance, ObjectClassDrawing or not. If CreateInstance
            // runs before any GetItems call, the entry receives ClassID -1 and the counter moves
            // to 0.
            numberOfObjectClasses++;
            return instance;
        }

        protected override object[] GetItems(object editValue)
        {
            object[] res = base.GetItems(editValue);
            // Only the first call seeds the counter, so later refreshes of the item list do not
            // reset IDs already handed out in this editor.
            if (numberOfObjectClasses == -1)
            {
                numberOfObjectClasses = res.Length;
            }
            return res;
        }

        protected override void DestroyInstance(object instance)
        {
            // The counter drops only when the entry with the highest given ID is destroyed, so a
            // new entry never reuses an existing ID.
            ObjectClassDrawing ocd = instance as ObjectClassDrawing;
            if (ocd != null && ocd.ClassID == numberOfObjectClasses - 1)
            {
                // Example: the counter is 18 after adding IDs 16 and 17. Destroying ID 17 makes it
                // 17, while destroying ID 5 leaves it at 18.
                numberOfObjectClasses--;
            }
            base.DestroyInstance(instance);
        }

        protected override string GetDisplayText(object value)
        {
            // Reading ClassName here can generate and cache the default name for entries loaded
            // with an empty one.
            ObjectClassDrawing ocd = value as ObjectClassDrawing;
            if (ocd != null)
            {
                return ocd.ClassName;
            }
            return base.GetDisplayText(value);
        }

        protected override System.ComponentModel.Design.CollectionEditor.CollectionForm CreateCollectionForm()
        {
            System.ComponentModel.Design.CollectionEditor.CollectionForm res = base.CreateCollectionForm();
            // Larger than the base form so the drawing properties fit.
            res.Size = new Size(550, 500);
            return res;
        }

    }
}
