using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;
using System.Runtime.Serialization;

namespace SmartFrame.App.Settings.Module
{
    /// <summary>
    /// Settings of a module. In a desktop file every module's settings are written as plain
    /// ModuleSettings (its settingsList only); the module builds its own settings class from that
    /// through its constructor taking a ModuleSettings.
    /// </summary>
    [Serializable]
    public class ModuleSettings : BaseSettingsSerializable
    {
        /// <summary>
        /// "HW", "View", ... set by SetDLLInfo of the derived classes.
        /// </summary>
        protected string moduleType;

        /// <summary>
        /// Short description of the module, set by SetDLLInfo of the derived classes.
        /// </summary>
        protected string description;

        [Browsable(false)]
        public string ModuleType
        {
            get { return moduleType; }
            protected set { moduleType = value; }
        }

        /// <summary>
        /// Properties shown through their own System.ComponentModel attributes instead of an
        /// HMIPropertyAttribute.
        /// </summary>
        [Browsable(false)]
        public List<string> CustomAttributes { get; } = new List<string>();

        protected void SetAttributeCustom(string propertyName)
        {
            if (!CustomAttributes.Contains(propertyName))
            {
                CustomAttributes.Add(propertyName);
            }
        }

        /// <summary>
        /// The module's name. A "${Key}" name (the default of most modules) reads as the text of
        /// Key in the resources of the module's assembly, else as the module's type name; titles,
        /// dialogs, log lines and labels show it so. The settings list keeps the "${Key}" written.
        /// </summary>
        [Browsable(false)]
        public virtual string Name
        {
            get { return ResolveName(GetValue(string.Empty)); }
            set { SetValue(value); }
        }

        private static readonly Dictionary<string, string> resolvedNames = new Dictionary<string, string>();

        private string ResolveName(string name)
        {
            Match key = Regex.Match(name ?? string.Empty, @"^\$\{(\w+)\}$");
            if (!key.Success)
            {
                return name;
            }
            Assembly assembly = GetType().Assembly;
            string resolved;
            lock (resolvedNames)
            {
                // Each key of an assembly is looked up once.
                if (!resolvedNames.TryGetValue(assembly.FullName + name, out resolved))
                {
                    resolved = ReadResourceText(assembly, key.Groups[1].Value);
                    resolvedNames[assembly.FullName + name] = resolved;
                }
            }
            if (!string.IsNullOrEmpty(resolved))
            {
                return resolved;
            }
            // Module assemblies are named after their module class.
            return string.IsNullOrEmpty(AssemblyName) ? GetType().Name : Path.GetFileNameWithoutExtension(AssemblyName.Replace('\\', '/'));
        }

        /// <summary>
        /// The text of key in the assembly's Properties.Resources, else in the resources of its forms; null if none.
        /// </summary>
        private static string ReadResourceText(Assembly assembly, string key)
        {
            // Properties.Resources first, then the resources of the forms.
            List<string> resourceNames = new List<string>();
            foreach (string name in assembly.GetManifestResourceNames())
            {
                if (name.EndsWith(".Properties.Resources.resources"))
                {
                    resourceNames.Insert(0, name);
                }
                else if (name.EndsWith(".resources"))
                {
                    resourceNames.Add(name);
                }
            }
            foreach (string resources in resourceNames)
            {
                try
                {
                    string text = new ResourceManager(resources.Substring(0, resources.Length - ".resources".Length), assembly).GetString(key);
                    if (!string.IsNullOrEmpty(text))
                    {
                        return text;
                    }
                }
                catch (Exception)
                {
                    // Not a text under this key.
                }
            }
            return null;
        }

        /// <summary>
        /// Short description of the module.
        /// </summary>
        [Browsable(false)]
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        /// <summary>
        /// Colour of the module's box in the module manager; Color.Empty until SetDLLInfo sets one.
        /// </summary>
        [Browsable(false)]
        public System.Drawing.Color ModuleRectColor
        {
            get { return GetValue(System.Drawing.Color.Empty); }
            set { SetValue(value); }
        }

        /// <summary>
        /// File name of the module's assembly with a leading backslash, e.g. "\View_CSVExport.dll".
        /// </summary>
        [Browsable(false)]
        public string AssemblyName
        {
            get { return GetValue(string.Empty); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Properties hidden by the ModuleManager, by bare name or "Type.Property".
        /// </summary>
        [Browsable(false)]
        public List<string> MaskedAttributes { get; } = new List<string>();

        /// <summary>
        /// Hides a property from the property grid (see MaskedAttributes).
        /// </summary>
        public void MaskAttribute(string name)
        {
            if (!MaskedAttributes.Contains(name))
                MaskedAttributes.Add(name);
        }

        /// <summary>
        /// Shows a property masked before again.
        /// </summary>
        public void UnmaskAttribute(string name)
        {
            MaskedAttributes.Remove(name);
        }

        /// <summary>
        /// Properties of BrowsableMode.Always that this module does not show.
        /// </summary>
        [Browsable(false)]
        public List<string> NotBrowsableAttributes { get; } = new List<string>();

        /// <summary>
        /// Set once the module these settings belong to is gone.
        /// </summary>
        [Browsable(false)]
        public bool IsDisposed { get; protected set; }

        public ModuleSettings() : base()
        {
        }

        /// <summary>
        /// Called after settings were imported into this object; derived settings renew what the
        /// import replaced.
        /// </summary>
        public virtual void OnImportCompleted()
        {
        }

        /// <summary>
        /// Called before settings are imported into this object.
        /// </summary>
        public virtual void OnImportEntry()
        {
        }

        /// <summary>
        /// Called last, once the imported settings are in use (after OnImportCompleted).
        /// </summary>
        public virtual void OnImportFinalized()
        {
        }

        /// <summary>
        /// Receives the imported entries and returns the list to use; null, or this default (the
        /// imported list itself), lets the imported list replace the present one.
        /// </summary>
        public virtual Dictionary<string, object> OnImportMerge(Dictionary<string, object> importedList)
        {
            return importedList;
        }

        public ModuleSettings(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Set DLL infos (assembly name); Name gets its entry so derived classes can read it.
        /// </summary>
        protected virtual void SetDLLInfo()
        {
            CheckSettings("Name", string.Empty);
            CheckSettings("ModuleRectColor", System.Drawing.Color.Empty);
            AssemblyName = @"\" + Path.GetFileName(GetType().Assembly.Location);
        }

        /// <summary>
        /// Copies values the module keeps elsewhere into the settings list before the desktop is saved.
        /// </summary>
        public virtual void SettingsPersistance()
        {
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.SetType(typeof(ModuleSettings));
        }
    }
}
