/*
 * Supplies property-grid attributes and type converters whose visible text (descriptions, display
 * names, categories, enum member names and boolean words) is read from a ResourceManager under a
 * key made of a fixed prefix plus a member name. Constructor overloads chain inward: the
 * CallerMemberName overloads take the name of the member the attribute is placed on, the
 * Type-plus-name overloads get a manager through LocalizationUtil, and the innermost constructor
 * stores the key and the manager. The attributes look their text up each time it is read, while
 * the enum converter builds its member-to-text table once, at construction, and uses it in both
 * directions. When there is no manager or no resource, the bare member name is shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;

namespace SmartFrame.Basic
{
    /// <summary>
    /// Uses a string with properties name for lookup and then uses the value of this property as Description for the property in the property grid.
    /// </summary>
    public class SFDescriptionAttribute : DescriptionAttribute
    {
        /// <summary>
        /// Builds the key from the prefix, so propName "Timeout" gives "desc_Timeout";
        /// resourceManager may be null, and Description then falls back to the name.
        /// </summary>
        public SFDescriptionAttribute(string propName, ResourceManager resourceManager)
        {
            this.descName = prefix + propName;
            this.resourceManager = resourceManager;
        }

        public SFDescriptionAttribute(string propName, Type propType, string rmName)
            : this(propName, LocalizationUtil.GetResourceManager(propType, rmName))
        {
        }

        /// <summary>
        /// When written as [SFDescription(typeof(X), "Res")] on a property, the compiler fills
        /// propName with that property's name through CallerMemberName, so the key matches the
        /// property without the name being repeated.
        /// </summary>
        public SFDescriptionAttribute(Type propType, string rmName, [System.Runtime.CompilerServices.CallerMemberName] string propName = "")
            : this(propName, propType, rmName)
        {
        }

        private ResourceManager resourceManager;

        /// <summary>
        /// Resolved on every read rather than cached, so ResourceManager.GetString uses the UI
        /// culture current at that moment.
        /// </summary>
        public override string Description
        {
            get
            {
                string description = null;

                try
                {
                    // GetString returns null for a missing key and can throw when no resource set
                    // is found; both cases end in the fallback below.
                    description = resourceManager?.GetString(this.descName);
                }
                catch
                {
                    // description might be left = null...
                }
                // Strips the prefix again, so "desc_Timeout" with no resource yields "Timeout".
                return description ?? this.descName.Substring(prefix.Length);
            }
        }

        private string descName;

        /// <summary>
        /// Public and mutable: keys are built with the prefix as it is at construction, but the
        /// fallback strips the current prefix's length, so its length must not change once
        /// attributes exist.
        /// </summary>
        public static string prefix = "desc_";
    }

    [SuppressMessage("Microsoft.Design", "CA1019:DefineAccesorsForAttributeArguments"), AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event)]
    public class SFDisplayNameAttribute : DisplayNameAttribute
    {
        /// <summary>
        /// Same scheme as the description attribute, with the "disp_" prefix: "Timeout" becomes
        /// "disp_Timeout".
        /// </summary>
        public SFDisplayNameAttribute(string propName, ResourceManager resourceManager)
        {
            this.dispName = prefix + propName;
            this.resourceManager = resourceManager;
        }

        public SFDisplayNameAttribute(string propName, Type propType, string rmName)
            : this(propName, LocalizationUtil.GetResourceManager(propType, rmName))
        {
        }

        /// <summary>
        /// propName is filled by CallerMemberName with the name of the member that carries the
        /// attribute.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
        public SFDisplayNameAttribute(Type propType, string rmName, [System.Runtime.CompilerServices.CallerMemberName] string propName = "")
            : this(propName, propType, rmName)
        {
        }

        private ResourceManager resourceManager;

        /// <summary>
        /// Overrides DisplayNameAttribute.DisplayName so the grid shows the resource text; a lookup
        /// that throws leaves displayName null, and the name without "disp_" is returned.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                string displayName = null;

                try
                {
                    displayName = resourceManager?.GetString(this.dispName);
                }
                catch
                {
                    // display niame might be left = null...
                }
                return displayName ?? this.dispName.Substring(prefix.Length);
            }
        }

        private string dispName;

        public static string prefix = "disp_";
    }

    /// <summary>
    /// Uses a string with properties name for lookup and then uses the value of this property as Category for the property in the property grid.
    /// </summary>
    public class SFCategoryAttribute : CategoryAttribute
    {
        /// <summary>
        /// Calls the parameterless CategoryAttribute constructor; the shown text comes only from
        /// the GetLocalizedString override below, keyed as "cat_" plus propName.
        /// </summary>
        public SFCategoryAttribute(string propName, ResourceManager resourceManager)
        {
            this.categoryName = prefix + propName;
            this.resourceManager = resourceManager;
        }

        public SFCategoryAttribute(string propName, Type propType, string rmName)
            : this(propName, LocalizationUtil.GetResourceManager(propType, rmName))
        {
        }

        ResourceManager resourceManager;

        /// <summary>
        /// On the normal path the incoming value is not used: the result is the resource under
        /// categoryName or, when that is null, the name with "cat_" removed, e.g. "cat_Network"
        /// gives "Network". Only if GetString throws does control reach the base implementation
        /// with value.
        /// </summary>
        protected override string GetLocalizedString(string value)
        {
            try
            {
                return resourceManager?.GetString(this.categoryName) ?? categoryName.Substring(prefix.Length);
            }
            catch
            {
                // A category may not be defined but GetLocalizedString can be called with null value only to see if there have been an overridden category name. 
                // If default value is used for value, we do not need to give an error if resource is not found.
            }
            return base.GetLocalizedString(value);
        }

        private string categoryName;

        public static string prefix = "cat_";
    }

    [SuppressMessage("Microsoft.Design", "CA1019:DefineAccessorsForAttributeArguments")]
    public class ResourceManagerNameAttribute : Attribute
    {
        /// <summary>
        /// Read from the enum type by the SFResourceEnumConverter(Type) constructor to choose which
        /// resource set holds the enum texts.
        /// </summary>
        public string ResourceName { get; set; }

        public ResourceManagerNameAttribute(string resourceName)
        {
            ResourceName = resourceName;
        }
    }

    /// <summary>
    /// Type converter of enums that does lookup towards a resource manager for localized resources.
    /// </summary>
    public class SFResourceEnumConverter : EnumConverter
    {
        /// <summary>
        /// Fills the table at once, so the texts reflect the resources and culture at construction
        /// time.
        /// </summary>
        public SFResourceEnumConverter(Type type, ResourceManager rm) : base(type)
        {
            InitLookupTable(type, rm);
        }

        public SFResourceEnumConverter(Type type, string rmName) : this(type, LocalizationUtil.GetResourceManager(type, rmName))
        {
        }

        /// <summary>
        /// Defaults to the base name of this library's Properties.Resources and switches to the
        /// name in a ResourceManagerNameAttribute on the enum type when one is present.
        /// </summary>
        public SFResourceEnumConverter(Type type) : base(type)
        {
            string resName = typeof(Properties.Resources).FullName;
            ResourceManagerNameAttribute resAttr = Attribute.GetCustomAttribute(type, typeof(ResourceManagerNameAttribute)) as ResourceManagerNameAttribute;
            if (resAttr != null)
            {
                resName = resAttr.ResourceName;
            }

            InitLookupTable(type, LocalizationUtil.GetResourceManager(type, resName));
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        private void InitLookupTable(Type type, ResourceManager rm)
        {
            var typeName = type.Name;

            foreach (object obj in Enum.GetValues(type))
            {
                var newName = string.Format("enum_{0}_{1}", typeName, obj.ToString());

                string value = rm?.GetString(newName);
                lookUpTable[obj] = value ?? obj.ToString();
            }
        }

        /// <summary>
        /// Reverses the table by a linear search for an exact, case-sensitive match of the display
        /// text; a string that matches no entry throws, and non-string input goes to EnumConverter.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                foreach (object obj in lookUpTable.Keys)
                {
                    if (((string)value).Equals(lookUpTable[obj]))
                        return obj;
                }
                throw new Exception("value is not one off our enum-values!");

            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // A value in the table is returned as its display text when a string is asked for.
            if (destinationType == typeof(string) && value != null && lookUpTable.ContainsKey(value))
            {
                return lookUpTable[value];
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        private Dictionary<object, string> lookUpTable = new Dictionary<object, string>();
    }

    /// <summary>
    /// Type converter of bool to Yes/No strings that does lookup towards a resource manager for localized resources.
    /// </summary>
    public class SFBooleanYesNoConverter : SFBooleanConverter
    {
        /// <summary>
        /// The base constructor runs first and sets the True/False texts; these assignments then
        /// replace them with the Yes/No resources, so every inherited conversion uses Yes/No.
        /// </summary>
        public SFBooleanYesNoConverter()
        {
            this.trueVal = SmartFrame.Basic.Properties.Resources.yesVal;
            this.falseVal = SmartFrame.Basic.Properties.Resources.noVal;
        }
    }

    /// <summary>
    /// Type converter of bool to True/False strings that does lookup towards a resource manager for localized resources.
    /// </summary>
    public class SFBooleanConverter : BooleanConverter
    {
        /// <summary>
        /// Reads the texts from this library's Properties.Resources at construction, so a later
        /// culture change does not affect an existing converter.
        /// </summary>
        public SFBooleanConverter()
        {
            this.trueVal = SmartFrame.Basic.Properties.Resources.trueVal;
            this.falseVal = SmartFrame.Basic.Properties.Resources.falseVal;
        }

        /// <summary>
        /// Offers exactly true and false as the drop-down choices when both texts exist; ConvertTo
        /// then supplies their display text.
        /// </summary>
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            if (trueVal != null && falseVal != null)
            {
                return new StandardValuesCollection(new bool[] { true, false });
            }
            else
            {
                return base.GetStandardValues(context);
            }
        }

        /// <summary>
        /// Accepts only the exact localized texts, compared ordinally; any other string is left to
        /// BooleanConverter's own parsing.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                if ((string)value == this.trueVal)
                    return true;
                else if ((string)value == this.falseVal)
                    return false;
            }
            return base.ConvertFrom(context, culture, value);
        }

        /// <summary>
        /// Returns the localized text for a bool; other values and target types use the base
        /// conversion.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value != null
                && value is bool)
            {
                if (!(bool)value)
                    return this.falseVal;
                else
                    return this.trueVal;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// Set by the constructors of this class and its subclasses and compared with ordinal
        /// string equality in ConvertFrom.
        /// </summary>
        protected string trueVal;

        protected string falseVal;
    }

    public class LocalizableDescriptionAttribute : SFDescriptionAttribute
    {
        /// <summary>
        /// Gets the manager from the settings type alone through LocalizationUtil, then uses the
        /// base class's desc_ key scheme.
        /// </summary>
        public LocalizableDescriptionAttribute(string settingName, Type settingsType)
            : base(settingName, LocalizationUtil.GetResourceManager(settingsType))
        {
        }

        public LocalizableDescriptionAttribute(Type settingsType, [System.Runtime.CompilerServices.CallerMemberName] string settingName = "")
            : this(settingName, settingsType)
        {
        }
    }

    [SuppressMessage("Microsoft.Design", "CA1019:DefineAccesorsForAttributeArguments"), AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event)]
    public class LocalizableDisplayNameAttribute : SFDisplayNameAttribute
    {
        public LocalizableDisplayNameAttribute(string settingName, Type settingsType)
            : base(settingName, LocalizationUtil.GetResourceManager(settingsType))
        {
    }

        /// <summary>
        /// settingName is filled by CallerMemberName with the name of the member that carries the
        /// attribute.
        /// </summary>
        public LocalizableDisplayNameAttribute(Type settingsType, [System.Runtime.CompilerServices.CallerMemberName] string settingName = "")
            : this(settingName, settingsType)
        {
        }
    }
    
    public class LocalizableCategoryAttribute : SFCategoryAttribute
    {
        public LocalizableCategoryAttribute(string settingName, Type settingsType)
            : base(settingName, LocalizationUtil.GetResourceManager(settingsType))
        {
        }
    }

    /// <summary>
    /// Type converter of enums that does lookup towards a resource manager for localized resources.
    /// </summary>
    public class ResourceEnumConverter : SFResourceEnumConverter
    {
        /// <summary>
        /// Resolves the manager from the enum type alone, not from a resource name or attribute.
        /// </summary>
        public ResourceEnumConverter(Type type) : base(type, LocalizationUtil.GetResourceManager(type))
        {
        }
    }

    public class LocalizedBooleanYesNoConverter : SFBooleanYesNoConverter
    {
        public LocalizedBooleanYesNoConverter()
        {
        }
    }

    public class LocalizedBooleanConverter : SFBooleanConverter
    {
        public LocalizedBooleanConverter()
        {            
        }
    }
}
