/*
 * Holds a version number and the list of minimum-length entries per object class, linked up to
 * TargetDrawSettings through Parent. Assigning ObjectLengths sorts the list in place by MinLength,
 * and the collection editor sorts again when it writes items back. The editor also sets each
 * entry's Parent to the configuration being edited, before editing and again when saving, so
 * entries can reach the class list for their labels.
 */
using System;
using System.Collections.Generic;

using SmartFrame.App.Settings;
using System.Collections;

using System.Drawing.Design;
using SmartFrame.Generic.TypeConverters;
using System.ComponentModel;

using SmartFrame.Modules.View.TargetDraw.BeamVis;

using System.Runtime.Serialization;


namespace SmartFrame.App.Settings.Module.View
{
    [Serializable()]
    public class TargetObjectsConfigurationSettings : BaseSettingsSerializable
    {
        [Category("Version")]
        public int Version
        {
            get
            {
                return GetValue(() => 0, "Version");
            }
            set
            {
                SetValue(value, "Version");
            }
        }

        [Category("ObjectLengths")]
        [Editor(typeof(TargetObjectLengthsCollectionEditor), typeof(UITypeEditor))]
        public List<TargetObjectLengthSettings> ObjectLengths
        {
            get
            {
                return GetValue(() => new List<TargetObjectLengthSettings>(), "ObjectLengths");
            }
            set
            {
                // Sorts the caller's list in place through TargetObjectLengthSettings.CompareTo,
                // ascending by MinLength; a null value throws before anything is stored. The
                // items' Parent is not set here.
                value.Sort();
                SetValue(value, "ObjectLengths");
            }
        }


        /// <summary>
        /// Entries reach the class list through Parent.Parent, so this must be set for their names
        /// to resolve.
        /// </summary>
        [Browsable(false)]
        public TargetDrawSettings Parent { get; set; }

        public TargetObjectsConfigurationSettings()
            : base()
        {

        }

        public TargetObjectsConfigurationSettings(int version, List<TargetObjectLengthSettings> objectLengths) :
        this()
        {
            Version = version;
            ObjectLengths = objectLengths;
        }

        public TargetObjectsConfigurationSettings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
    public class TargetObjectLengthsCollectionEditor : SmartFrame.App.Settings.Editor.CustomCollectionEditor
    {
        public TargetObjectLengthsCollectionEditor(System.Type type)
            : base(type)
        {
            // The dialog title comes from the module's resources.
            this.collectionFormText = SmartFrame.Modules.View.TargetDraw.Properties.Resources.colEditorTargetObjectLengthsText;
        }


        protected override string GetDisplayText(object value)
        {

            if (value is TargetObjectLengthSettings)
            {
                string objectClassString = null;
                TargetObjectLengthSettings tols = (TargetObjectLengthSettings)value;
                if (tols.Parent != null && tols.Parent.Parent != null)
                {
                    foreach (TargetObjectClassSettings tocs in tols.Parent.Parent.TargetObjectClasses)
                    {
                        if (tocs.Number == tols.Parent.Parent.VirtualObjectClass(tols.ObjectClass))
                        {
                            objectClassString = tocs.Name;
                            break;
                        }
                    }
                }
                // The label is MinLength, then the class name. It is e.g. "2.5 - 3" when the
                // Parent chain is missing or no class matches.
                return tols.MinLength.ToString() + " - " + (string.IsNullOrEmpty(objectClassString) ? tols.ObjectClass.ToString() : objectClassString);
            }
            else
            {
                return base.GetDisplayText(value);
            }
        }
        /// <summary>
        /// Gives every item, including ones added in the dialog, its Parent, then sorts the array
        /// by MinLength before the base stores it.
        /// </summary>
        protected override object SetItems(object editValue, object[] value)
        {
            foreach (object o in value)
            {
                ((TargetObjectLengthSettings)o).Parent = (TargetObjectsConfigurationSettings)this.Context.Instance;
            }
            Array.Sort(value);
            return base.SetItems(editValue, value);
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Sets Parent on the existing entries before the dialog opens so their labels and the
            // class converter can resolve names; value must enumerate TargetObjectLengthSettings.
            foreach (object o in (value as IEnumerable))
            {
                ((TargetObjectLengthSettings)o).Parent = (TargetObjectsConfigurationSettings)context.Instance;
            }
            return base.EditValue(context, provider, value);
        }
    }
}
