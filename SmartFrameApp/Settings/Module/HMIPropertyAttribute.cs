/*
 * Lets a settings property declare in one attribute how it appears in a property grid, and
 * HMIPropertyDescriptor expands that attribute into standard attributes each time they are read.
 * Init stores the current settings and a show-hidden flag in static state shared by every
 * attribute instance, and Reset clears it, so Init has to run before a grid reads the descriptors.
 * Process works out browsability from module masks, app level, user level and mode. It then adds
 * localized category, description and display name, plus editor, converter and order when they are
 * set. Attributes that are not IMetadatAttribute pass through the descriptor unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using System.Linq;
using System.Runtime.CompilerServices;
using SmartFrame.Generic.Interfaces;
using SmartFrame.App.Forms;
using SmartFrame.App.Settings.Module.App;
using SmartFrame.App.Manager;
using SmartFrame.Basic;

namespace SmartFrame.App.Settings.Module
{
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class HMIPropertyAttribute : Attribute, IMetadatAttribute
    {
        /// <summary>
        /// Static, so one Init call configures every attribute instance until Reset is called.
        /// </summary>
        private static Boolean ShowCustomNotBrowsable { get; set; }

        private static BaseSettings CurrentSettings { get; set; }
        private static ModuleSettings ModuleSettings { get; set; }

        public static void Init(BaseSettings settings, Boolean showCustom)
        {
            CurrentSettings = settings;
            // Null when the settings are not ModuleSettings, which turns off the masking and
            // not-browsable checks below.
            ModuleSettings = settings as ModuleSettings;
            ShowCustomNotBrowsable = showCustom;
        }

        public static void Reset()
        {
            CurrentSettings = null;
            ModuleSettings = null;
            ShowCustomNotBrowsable = false;
        }

        public BrowsableMode Mode { get; private set; }

        private bool IsBrowsable
        {
            get
            {
                // Property for all Modules masked by ModuleManager.
                if (ModuleSettings?.MaskedAttributes?.Any()==true)
                {
                    // If the current settings are a SettingsType (a null current setting counts as
                    // BaseSettings), masks are matched against the bare property name; otherwise
                    // against "TypeName.Property". Example: SettingsType Foo, PropertyName Bar,
                    // other settings active gives "Foo.Bar", so a mask "X.Foo.Bar" hides it.
                    Boolean isBaseSettingsType = SettingsType.IsAssignableFrom(
                        CurrentSettings?.GetType() ?? typeof(BaseSettings));
                    string propFullName = isBaseSettingsType
                        ? PropertyName
                        : SettingsType.Name + "." + PropertyName;

                    foreach (string maskedAttribute in ModuleSettings.MaskedAttributes)
                    {
                        // Matching is by suffix, so any mask ending in the computed name hides the
                        // property.
                        if (maskedAttribute.EndsWith(propFullName))
                        {
                            return false;
                        }
                    }
                }

                // Both levels are read from the global settings manager on every evaluation, and a
                // match in either not-allowed list hides the property before Mode is consulted.
                if (SettingsManager.Instance.AppSettings
                    .ModuleManagerSettings.AppLevel.EqualsAny(NotAllowedAppTypes))
                {
                    return false;
                }

                if (SettingsManager.Instance.AppSettings
                    .ModuleManagerSettings.UserLevelRunTime.EqualsAny(NotAllowedUserLevels))
                {
                    return false;
                }

                switch (Mode)
                {
                    case BrowsableMode.Never:
                        return false;
                    case BrowsableMode.Always:
                        // Always is still hidden when listed in the module's
                        // NotBrowsableAttributes, unless Init turned ShowCustomNotBrowsable on.
                        return ShowCustomNotBrowsable
                            || ModuleSettings?.NotBrowsableAttributes?.Contains(PropertyName) != true;
                    case BrowsableMode.OnlyInModuleManager:
                        return ShowCustomNotBrowsable;
                    default:
                        // Any other mode is shown.
                        return true;
                }
            }
        }

        public Type SettingsType { get; private set; }
        public Type CategorySettingsType { get; set; }
        public string CategoryName { get; private set; }
        public string PropertyName { get; private set; }
        public string ResourceName { get; private set; }
        private string DescriptionName { get; set; }

        public Type Editor { get; set; }

        public Type TypeConverter { get; set; }

        /// <summary>
        /// -1 means no explicit order, and Process adds PropertyOrderAttribute only for other
        /// values.
        /// </summary>
        public int Order { get; set; } = -1;

        public App.SFAppType[] NotAllowedAppTypes { get; set; }

        public App.SFUserLevel[] NotAllowedUserLevels { get; set; }

        /// <summary>
        /// When true, Process adds no localized description or display name.
        /// </summary>
        public Boolean UseTypeLocalization { get; set; }

        /// <summary>
        /// Both names default to the decorated property's name through CallerMemberName; pass
        /// group to use a different localization key.
        /// </summary>
        public HMIPropertyAttribute(BrowsableMode mode, Type settingsType,
            string categoryName, [CallerMemberName] string group = "",
            [CallerMemberName] string propertyName = "")
        {

            Mode = mode;
            SettingsType = settingsType;
            CategoryName = categoryName;
            PropertyName = propertyName;
            ResourceName = group;
        }

        /// <summary>
        /// Object kinds the traffic configurator names; each is shown like BrowsableMode.Always.
        /// </summary>
        public enum eObjType { NORMAL, REFERENCE, CATEGORIZED_MULTINODE }

        public HMIPropertyAttribute(eObjType objType, Type settingsType, string categoryName,
            [CallerMemberName] string group = "", [CallerMemberName] string propertyName = "")
            : this(BrowsableMode.Always, settingsType, categoryName, group, propertyName)
        {
        }

        /// <summary>
        /// Form with a display name key (HMIName) and a description key of its own.
        /// </summary>
        public HMIPropertyAttribute(Type ifcType, string HMIGroup, string HMIName, string HMIDescription,
            [CallerMemberName] string propertyName = "")
            : this(BrowsableMode.Always, ifcType, HMIGroup, HMIName, propertyName)
        {
            // Only this form sets DescriptionName; the other forms use ResourceName as the
            // description key.
            DescriptionName = HMIDescription;
        }

        public Attribute[] Process()
        {
            // Browsable is computed here, so it reflects the static state and global levels at the
            // moment the grid reads the attributes. The category key is resolved against
            // CategorySettingsType when set, otherwise against SettingsType.
            var result = new List<Attribute>
            {
                new BrowsableAttribute(IsBrowsable),
                new LocalizableCategoryAttribute(CategoryName, CategorySettingsType ?? SettingsType)
            };

            if (!UseTypeLocalization)
            {
                result.Add(new LocalizableDescriptionAttribute(DescriptionName ?? ResourceName, SettingsType));
                result.Add(new LocalizableDisplayNameAttribute(ResourceName, SettingsType));
            }

            if (this.Editor != null)
            {
                // The editor type is registered under the UITypeEditor base type.
                result.Add(new EditorAttribute(this.Editor, typeof(UITypeEditor)));
            }

            if (TypeConverter != null)
            {
                result.Add(new TypeConverterAttribute(TypeConverter));
            }

            if (Order != -1)
            {
                result.Add(new PropertyOrderAttribute(Order));
            }

            return result.ToArray();
        }
    }

    /// <summary>
    /// Wraps an existing descriptor, forwarding values and type information to it and changing only
    /// the attribute list.
    /// </summary>
    public class HMIPropertyDescriptor : PropertyDescriptor
    {
        private readonly PropertyDescriptor original;

        public HMIPropertyDescriptor(
            PropertyDescriptor originalProperty
            ) : base(originalProperty)
        {
            this.original = originalProperty;
        }

        public override AttributeCollection Attributes
        {
            get
            {
                // The list is rebuilt on every read, so changes made by Init or Reset show up
                // without recreating the descriptor.
                var oldAttributes = base.Attributes.Cast<Attribute>();
                var newAttributes = new List<Attribute>();

                foreach (var attrb in oldAttributes)
                {
                    if (attrb is IMetadatAttribute)
                    {
                        Attribute[] atrb = ((IMetadatAttribute)attrb).Process();
                        // A Process result of null drops the metadata attribute with nothing in
                        // its place.
                        if (atrb != null)
                        {
                            foreach (Attribute newatrb in atrb)
                            {
                                newAttributes.Add(newatrb);
                            }
                        }
                    }
                    else
                    {
                        newAttributes.Add(attrb);
                    }
                }

                return new AttributeCollection(newAttributes.ToArray());
            }
        }

        public override Type ComponentType => this.original.ComponentType;

        public override bool IsReadOnly => this.original.IsReadOnly;

        public override Type PropertyType => this.original.PropertyType;

        public override bool CanResetValue(object component)
        {
            return this.original.CanResetValue(component);
        }

        public override object GetValue(object component)
        {
            return this.original.GetValue(component);
        }

        public override void ResetValue(object component)
        {
            this.original.ResetValue(component);
        }

        public override void SetValue(object component, object value)
        {
            this.original.SetValue(component, value);
        }

        public override bool ShouldSerializeValue(object component)
        {
            return this.original.ShouldSerializeValue(component);
        }
    }
}
