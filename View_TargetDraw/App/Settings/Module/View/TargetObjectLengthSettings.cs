/*
 * Pairs a target object class with a minimum length, and supplies the property-grid editor and
 * converter that show and pick the class by name. Both follow the Parent chain from a length entry
 * to its TargetObjectsConfigurationSettings and on to TargetDrawSettings to reach the list of
 * TargetObjectClassSettings. The stored class value passes through VirtualObjectClass before it is
 * compared with a class Number. A picked class's Number passes through VirtualObjectClassOld
 * before it is stored. Entries sort by MinLength through IComparable.
 */
using SmartFrame.Generic.TypeConverters;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

using SmartFrame.Modules.View.TargetDraw.BeamVis;

using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using SmartFrame.Basic;


namespace SmartFrame.App.Settings.Module.View
{
    [Serializable]
    public class TargetObjectLengthSettings : BaseSettingsSerializable, IComparable
    {

        [Category("ObjectClass")]
        [Editor(typeof(TargetObjectClassSelectionEditor), typeof(UITypeEditor))]
        [TypeConverter(typeof(TargetObjectClassConverter))]
        public int ObjectClass
        {
            get
            {
                return GetValue(() => 0, "ObjectClass");
            }
            set
            {
                SetValue(value, "ObjectClass");
            }
        }

        [Category("MinLength")]
        [TypeConverter(typeof(FloatTypeConverter1))]
        public float MinLength
        {
            get
            {
                return GetValue(() => 0f, "MinLength");
            }
            set
            {
                SetValue(value, "MinLength");
            }
        }


        /// <summary>
        /// Must be set by the owner before the editor or converter can resolve class names; the
        /// collection editor does this.
        /// </summary>
        [Browsable(false)]
        public TargetObjectsConfigurationSettings Parent { get; set; }

        public TargetObjectLengthSettings()
            : base()
        {

        }

        public TargetObjectLengthSettings(int objectClass, float minLength) :
            this()
        {
            ObjectClass = objectClass;
            MinLength = minLength;
        }

        public TargetObjectLengthSettings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Orders by MinLength only, so two entries with the same length compare equal whatever
        /// their class; null or any other type throws ArgumentException.
        /// </summary>
        public int CompareTo(object other)
        {
            if (!(other is TargetObjectLengthSettings))
            {
                throw new ArgumentException("Other object is not a TargetObjectLengthSettings");
            }

            return MinLength.CompareTo((other as TargetObjectLengthSettings).MinLength);
        }

    }


    public class TargetObjectClassSelectionEditor : UITypeEditor
    {

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            IWindowsFormsEditorService service = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;

            // Without the editor service no drop-down can be shown, and null is returned.
            if (service == null)
            {
                return null;
            }
            ListBox lb = new ListBox();
            lb.SelectionMode = SelectionMode.One;
            // Items are TargetObjectClassSettings, so the list shows their Name.
            lb.DisplayMember = "Name";

            TargetObjectLengthSettings tols = context.Instance as TargetObjectLengthSettings;

            // With no Parent chain the list stays empty and nothing can be selected, so the
            // original value is returned below.
            if (tols?.Parent?.Parent != null)
            {
                foreach (TargetObjectClassSettings tocs in tols.Parent.Parent.TargetObjectClasses)
                {
                    lb.Items.Add(tocs);
                    if (tocs.Number.Equals(tols.Parent.Parent.VirtualObjectClass((int)value)))
                    {
                        lb.SelectedItem = tocs;
                    }
                }
            }

            // Hooked up after the preselection above, so setting SelectedItem while filling the
            // list does not close the drop-down; the user's pick closes it.
            lb.SelectedIndexChanged += (s, e) =>
            {
                service.CloseDropDown();
            };

            // Blocks until the drop-down closes.
            service.DropDownControl(lb);

            if (lb.SelectedItem != null)
            {
                // Maps the chosen class Number back to the form that is stored in ObjectClass.
                return tols.Parent.Parent.VirtualObjectClassOld((lb.SelectedItem as TargetObjectClassSettings).Number);
            }
            else
            {
                return value;
            }
        }
    }


    public class TargetObjectClassConverter : TypeConverter
    {

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                return true;
            }
            return base.CanConvertTo(context, destinationType);
        }


        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            // Returns the name of the class whose Number matches the mapped value. With no Parent
            // chain or no match, the base converter turns the number into plain text.
            if (destinationType == typeof(string))
            {
                TargetObjectLengthSettings tols = context.Instance as TargetObjectLengthSettings;
                if (tols?.Parent?.Parent != null)
                {
                    foreach (TargetObjectClassSettings tocs in tols.Parent.Parent.TargetObjectClasses)
                    {
                        if (tocs.Number.Equals(tols.Parent.Parent.VirtualObjectClass((int)value)))
                        {
                            return tocs.Name;
                        }
                    }
                }
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

    }
}
