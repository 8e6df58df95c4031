/*
 * Describes one target object class for editing in a property grid: its number, full and short
 * names, detection level and drawing definition. The fallbacks passed to GetValue come from static
 * helpers keyed on Number. Names come from the module's resources with a "Class n" fallback, the
 * detection level from a fixed table, and the colour and mesh symbol from a second table. The
 * Number and Name setters also write ClassID and ClassName into DrawingParameter, which keeps the
 * drawing definition matched to the class. Equality and hashing use Number alone.
 */
using System;
using System.Globalization;
using System.Text;
using SmartFrame.App.Settings;
using System.ComponentModel;
using SmartFrame.Generic.TypeConverters;
using Microsoft.DirectX;
using System.Drawing;
using System.Drawing.Design;
using SmartFrame.Basic;
using SmartFrame.App;
using static SmartFrame.Modules.View.TargetDraw.TargetToDraw;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using MConfig = SmartFrame.Modules.View.TargetDraw.Properties.Resources;
using SmartFrame.Modules.View.TargetDraw.BeamVis;


namespace SmartFrame.App.Settings.Module.View
{
    [Serializable]
    public class TargetObjectClassSettings : BaseSettingsSerializable
    {
        /// <summary>
        /// Settable only from the constructors and AdjustNumber.
        /// </summary>
        [Category("References")]
        public int Number
        {
            get
            {
                return GetValue(() => 0, "Number");
            }
            private set
            {
                // Stored before DrawingParameter is read, so if DrawingParameter falls back to
                // getDefClassDrawing on this read, it is built with the new number.
                SetValue(value, "Number");
                DrawingParameter.ClassID = value;
            }
        }


        [Category("References")]
        public string Name
        {
            get
            {
                // The fallback follows the current Number, so without a stored name it changes
                // after AdjustNumber.
                return GetValue(() => getDefClassName(Number), "Name");
            }
            set
            {
                SetValue(value, "Name");
                DrawingParameter.ClassName = value;
            }
        }

        [Category("References")]
        public string ShortName
        {
            get
            {
                return GetValue(() => getDefClassNameShort(Number), "ShortName");
            }
            set
            {
                // Unlike Name, the short name is not copied into DrawingParameter.
                SetValue(value, "ShortName");
            }
        }

        [Category("Parameter")]
        [TypeConverter(typeof(FloatTypeConverter0))]
        public double DetectionLevel
        {
            get
            {
                // The fallback comes from getDefClassDetectionLevel, e.g. 27 for class 2.
                return GetValue(() => getDefClassDetectionLevel(this), "DetectionLevel");
            }
            set
            {
                SetValue(value, "DetectionLevel");
            }
        }

        [Category("Parameter")]
        [Editor(typeof(DrawingParEditor), typeof(UITypeEditor))]
        [DisplayName("Drawing Definitions")]
        public ObjectClassDrawing DrawingParameter
        {
            get
            {
                // The fallback is a drawing definition built from this object's Name and Number.
                return GetValue(() => getDefClassDrawing(this), "DrawingParameter");
            }
            set
            {
                SetValue(value, "DrawingParameter");
            }
        }

        public TargetObjectClassSettings()
            : base()
        {

        }


        public TargetObjectClassSettings(int number)
           : this()
        {
            // Name is left unstored here, so it keeps following the default name for the number.
            Number = number;
        }

        public TargetObjectClassSettings(int number, string name)
          : this()
        {
            Number = number;
            // A null, empty or whitespace name is replaced by the default name. Unlike in the
            // constructor above, that name is then stored rather than worked out on each read.
            if (string.IsNullOrWhiteSpace(name))
            {
                Name = getDefClassName(Number);
            }
            else
            {
                Name = name;
            }
        }


        /// <summary>
        /// Looks up "strObjectClass_n" in the module resources, using the given culture or else the
        /// application's resource culture. With no entry it returns "Class n", e.g. "Class 42" for
        /// 42.
        /// </summary>
        public static string getDefClassName(int classNb, System.Globalization.CultureInfo culture = null)
        {

            return MConfig.ResourceManager.GetString(string.Format("strObjectClass_{0}", classNb), culture ?? SmartFrame.App.Properties.Resources.Culture) ?? string.Format("Class {0}", classNb);
        }

        public static string getDefClassNameShort(int classNb, System.Globalization.CultureInfo culture = null)
        {
            // Falls back to the full default name when no "strObjectClassShort_n" entry exists,
            // and so to "Class n" when neither entry exists.
            return MConfig.ResourceManager.GetString(string.Format("strObjectClassShort_{0}", classNb), culture ?? SmartFrame.App.Properties.Resources.Culture) ?? getDefClassName(classNb, culture);
        }

        public static double getDefClassDetectionLevel(TargetObjectClassSettings tocs)
        {
            // Classes 1 to 12 have fixed levels; 0, negative numbers and numbers above 12 all get
            // 20.
            switch (tocs.Number)
            {
                case 1: { return 33; }
                case 2: { return 27; }
                case 3: { return 20; }
                case 4: { return 10; }
                case 5: { return 25; }
                case 6: { return 15; }
                case 7: { return 15; }
                case 8: { return 10; }
                case 9: { return 7; }
                case 10: { return 5; }
                case 11: { return 5; }
                case 12: { return 10; }
                default: { return 20; }
            }
        }

        public static ObjectClassDrawing getDefClassDrawing(TargetObjectClassSettings tocs)
        {
            // ClassName and ClassID are copied from tocs, and sensor-given colour is turned off,
            // before the class-specific colour and symbol are set. Reading tocs.Name here may
            // itself use the default name.
            ObjectClassDrawing res = new ObjectClassDrawing() { ClassName = tocs.Name, ClassID = tocs.Number, UseColorGivenBySensor = false };
            // Classes 0 to 15 get a colour and a MeshShapes symbol; 0, 13, 14 and 15 share Box and
            // differ only by colour. Any other number keeps ObjectClassDrawing's own Color and
            // Symbol.
            switch (res.ClassID)
            {
                case 0:
                    {
                        res.Color = Color.White;
                        res.Symbol = MeshShapes.Box;
                        break;
                    }
                case 1:
                    {
                        res.Color = Color.Lime;
                        res.Symbol = MeshShapes.Pedestrian;
                        break;
                    }
                case 2:
                    {
                        res.Color = Color.Aqua;
                        res.Symbol = MeshShapes.Bike;
                        break;
                    }
                case 3:
                    {
                        res.Color = Color.Red;
                        res.Symbol = MeshShapes.Car;
                        break;
                    }
                case 4:
                    {
                        res.Color = Color.Blue;
                        res.Symbol = MeshShapes.Truck;
                        break;
                    }
                case 5:
                    {
                        res.Color = Color.LightSeaGreen;
                        res.Symbol = MeshShapes.Motorcycle;
                        break;
                    }
                case 6:
                    {
                        res.Color = Color.DarkRed;
                        res.Symbol = MeshShapes.CarTrailer;
                        break;
                    }
                case 7:
                    {
                        res.Color = Color.Brown;
                        res.Symbol = MeshShapes.Van;
                        break;
                    }
                case 8:
                    {
                        res.Color = Color.MediumBlue;
                        res.Symbol = MeshShapes.ShortTruck;
                        break;
                    }
                case 9:
                    {
                        res.Color = Color.DarkBlue;
                        res.Symbol = MeshShapes.LongTruck;
                        break;
                    }
                case 10:
                    {
                        res.Color = Color.CornflowerBlue;
                        res.Symbol = MeshShapes.TruckTrailer;
                        break;
                    }
                case 11:
                    {
                        res.Color = Color.MediumSlateBlue;
                        res.Symbol = MeshShapes.Artic;
                        break;
                    }
                case 12:
                    {
                        res.Color = Color.SkyBlue;
                        res.Symbol = MeshShapes.Bus;
                        break;
                    }
                case 13:
                    {
                        res.Color = Color.Orchid;
                        res.Symbol = MeshShapes.Box;
                        break;
                    }
                case 14:
                    {
                        res.Color = Color.MediumOrchid;
                        res.Symbol = MeshShapes.Box;
                        break;
                    }
                case 15:
                    {
                        res.Color = Color.DarkOrchid;
                        res.Symbol = MeshShapes.Box;
                        break;
                    }
                default:
                    {
                    }
                    break;
            }
            return res;
        }

        public TargetObjectClassSettings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }


        /// <summary>
        /// Two instances are equal when their numbers match, whatever their names or drawings, so
        /// collection lookups treat entries with the same number as duplicates. GetHashCode below
        /// uses the same key to stay consistent.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is TargetObjectClassSettings && (obj as TargetObjectClassSettings).Number == Number;
        }

        public override int GetHashCode()
        {
            return Number.GetHashCode();
        }

        /// <summary>
        /// Goes through the private Number setter, so DrawingParameter.ClassID follows the new id;
        /// a stored Name or ShortName is left as it was.
        /// </summary>
        public void AdjustNumber(int newId)
        {
            Number = newId;
        }
    }


    /// <summary>
    /// Edit style None shows no editor button, so this editor gives DrawingParameter no dialog or
    /// drop-down.
    /// </summary>
    public class DrawingParEditor : System.Drawing.Design.UITypeEditor
    {
        public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
        {
            return System.Drawing.Design.UITypeEditorEditStyle.None;
        }
    }

}
