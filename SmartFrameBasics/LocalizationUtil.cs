/*
 * Finds the ResourceManager for an assembly by mapping the file name of its manifest module to a
 * resource base name, and caches one manager per module name. These managers then look up
 * localized text for enum values, and the library's own resources give the text for booleans. Enum
 * lookups fall back to the enum's own name, or to the key, when there is no manager or no string.
 * CreateBrandResourceManager, if set, is asked to build each manager before the standard
 * ResourceManager is used.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Globalization;
using System.IO;

namespace SmartFrame.Basic
{
    public static class LocalizationUtil
    {
        /// <summary>
        /// The sf basic resource manager name
        /// </summary>
        public const string SFBasicResourceManagerName = "SmartFrame.Basic.Properties.Resources";
        /// <summary>
        /// The sf generic resource manager name
        /// </summary>
        public const string SFGenericResourceManagerName = "SmartFrame.Generic.Properties.Resources";
        /// <summary>
        /// The key is the enum type name followed by the value name; for example, value Red of an
        /// enum Color gives enum_Color_Red.
        /// </summary>
        public const string SFEnumValueResourceFormat = "enum_{0}_{1}";
        /// <summary>
        /// The resource mapping
        /// </summary>
        public static readonly ReadOnlyDictionary<string, string> ResourceMapping = new ReadOnlyDictionary<string, string>(new Dictionary<string, string>
        {
            { string.Empty, "SmartFrame.App.Properties.Resources" },
            { "SmartFrameBasics", SFBasicResourceManagerName },
            { "SmartFrameGenerics", SFGenericResourceManagerName },
            { "SmartFrameGenericsDX3D", "SmartFrame.GenericDX3D.Properties.Resources" },
            { "SmartFrameConfigurator", "SmartFrameConfigurator.Properties.Resources" },
            { "DalraVio", "DalraVio.Properties.Resources" }
        });
        public static string GetResourceName(Type type)
        {
            return GetResourceName(Assembly.GetAssembly(type));
        }
        /// <summary>
        /// Only module names that contain ".dll" are mapped, and all others get the entry for the
        /// empty key. Names in the table map directly. Otherwise, a name of the form App_Module
        /// maps to a module resource path; for example, Foo_Bar.dll gives
        /// SmartFrame.Modules.Foo.Bar.Properties.Resources.
        /// </summary>
        public static string GetResourceName(Assembly assembly)
        {
            var dll = assembly.ManifestModule.Name;
            if (dll.Contains(".dll"))
            {
                dll = Path.GetFileNameWithoutExtension(dll);
                if (ResourceMapping.ContainsKey(dll)) return ResourceMapping[dll];
                var ai = dll.IndexOf('_');
                // With no underscore, or with fewer than two characters after the first one, the
                // default is used: Foo_B (ai 3, length 5 < 6) gets the default, while Foo_Ba
                // (length 6) is mapped.
                if (0 > ai || dll.Length < ai + 3) return ResourceMapping[string.Empty];
                var appName = dll.Substring(0, ai);
                var moduleName = dll.Substring(ai + 1);
                return $"SmartFrame.Modules.{appName}.{moduleName}.Properties.Resources";
            }
            return ResourceMapping[string.Empty];
        }
        /// <summary>
        /// The cache key is the module name, not the resource name, so the manager made on the
        /// first call for a module is returned on every later call, even if a different rmName is
        /// passed.
        /// </summary>
        static readonly Dictionary<string, ResourceManager> bufferedManagers = new Dictionary<string, ResourceManager>();
        public static ResourceManager GetResourceManager(Type type)
        {
            return GetResourceManager(Assembly.GetAssembly(type));
        }
        private static ResourceManager GetResourceManager(Assembly assembly)
        {
            return GetResourceManager(assembly, GetResourceName(assembly));
        }
        private static ResourceManager GetResourceManager(Assembly assembly, string resourceName)
        {
            if (!bufferedManagers.ContainsKey(assembly.ManifestModule.Name))
            {
                // The brand hook is tried first; if it is unset or returns null, a standard
                // ResourceManager for the resource name and the assembly is created.
                bufferedManagers[assembly.ManifestModule.Name] = CreateBrandResourceManager?.Invoke(resourceName, assembly) ?? new ResourceManager(resourceName, assembly);
            }
            return bufferedManagers[assembly.ManifestModule.Name];

        }
        /// <summary>
        /// If resolving the manager throws, this returns a new ResourceManager based on the
        /// SFResourceEnumConverter type instead.
        /// </summary>
        public static ResourceManager GetResourceManager(Type type, string rmName)
        {
            try
            {
                return GetResourceManager(Assembly.GetAssembly(type), rmName);
            }
            catch { }
            return new ResourceManager(typeof(SFResourceEnumConverter));
        }

        public static Func<string, Assembly, ResourceManager> CreateBrandResourceManager
        {
            get;
            set;
        }

        /// <summary>
        /// The cultures GetAllLocalizedStrings looks up, in this order.
        /// </summary>
        public static CultureInfo[] SFSupportedCultures = new CultureInfo[]
        {
            CultureInfo.CreateSpecificCulture("en-US"),
            CultureInfo.CreateSpecificCulture("de-DE"),
            CultureInfo.CreateSpecificCulture("pl-PL"),
            CultureInfo.CreateSpecificCulture("ru-RU"),
            CultureInfo.CreateSpecificCulture("zh-CN"),
            CultureInfo.CreateSpecificCulture("zh-TW"),
            CultureInfo.CreateSpecificCulture("ko-KR")
        };

        public static string GetLocalizedString(this Enum e)
        {
            var type = e.GetType();
            var rm = GetResourceManager(type, GetResourceName(type));
            return GetLocalizedString(e, rm);
        }
        private static string GetLocalizedString(this Enum e, ResourceManager rm)
        {
            var valueRM = string.Format(SFEnumValueResourceFormat, e.GetType().Name, e);
            // A null manager or a missing resource gives the enum's own name, for example Red.
            return rm?.GetString(valueRM) ?? e.ToString();
        }

        public static List<String> GetAllLocalizedStrings(this Enum e, ResourceManager rm)
        {
            return GetAllLocalizedStrings(string.Format(SFEnumValueResourceFormat, e.GetType().Name, e), rm);
        }

        /// <summary>
        /// Collects the text for key rk in each supported culture and skips duplicates, so cultures
        /// that give the same text add one entry. The key itself is used when rm is null or has no
        /// string. The list keeps the order of SFSupportedCultures.
        /// </summary>
        public static List<String> GetAllLocalizedStrings(string rk, ResourceManager rm)
        {
            List<String> retVal = new List<string>();
            foreach (var culture in SFSupportedCultures)
            {
                var val = rm?.GetString(rk, culture) ?? rk;
                if (!retVal.Contains(val))
                    retVal.Add(val);
            }
            return retVal;
        }

        public static string GetLocalizedString(this bool b)
        {
            // Reads the yesVal and noVal strings from this library's own resources, without the
            // manager cache.
            return b ? Properties.Resources.yesVal : Properties.Resources.noVal;
        }
    }
}
