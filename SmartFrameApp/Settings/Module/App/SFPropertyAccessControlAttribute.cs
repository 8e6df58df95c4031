using System;
using System.ComponentModel;
using SmartFrame.App.Manager;
using SmartFrame.Basic;

namespace SmartFrame.App.Settings.Module.App
{
    /// <summary>
    /// Hides a module, menu item or property from the listed user levels and app types. In a
    /// property grid it works through HMIPropertyDescriptor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class SFPropertyAccessControlAttribute : Attribute, IMetadatAttribute
    {
        public SFUserLevel[] NotAllowedUserLevels { get; set; }

        public SFAppType[] NotAllowedAppTypes { get; set; }

        /// <summary>
        /// False when the run-time user level or app type is one of the not allowed ones.
        /// </summary>
        public bool Browsable
        {
            get
            {
                ModuleManagerSettings settings = SettingsManager.Instance.AppSettings.ModuleManagerSettings;
                return !settings.UserLevelRunTime.EqualsAny(NotAllowedUserLevels)
                    && !settings.AppLevel.EqualsAny(NotAllowedAppTypes);
            }
        }

        public Attribute[] Process()
        {
            return Browsable ? new Attribute[0] : new Attribute[] { new BrowsableAttribute(false) };
        }
    }
}
