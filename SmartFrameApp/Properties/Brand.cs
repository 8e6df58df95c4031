using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;

namespace SmartFrame.App.Properties
{
    /// <summary>
    /// Names and addresses the user interface shows for the brand the program runs under.
    /// </summary>
    public static class Brand
    {
        public const string RegisterMailAddress = "registration@example.com";

        public const string TMSupportGroup = "Support";

        public const string SupportMailAddress = "support@example.com";

        public const string SupportMailReceiver = "Support";

        public const string SupportMailSubject = "Support request";

        public static Color LogoBackground => Color.White;

        private static readonly System.Collections.Generic.Dictionary<System.Reflection.Assembly, string> hooks = new System.Collections.Generic.Dictionary<System.Reflection.Assembly, string>();

        /// <summary>
        /// Registers the resource set of a module for the brand's texts; this brand names
        /// nothing in them, so their texts stay as they are.
        /// </summary>
        public static void InitializeHook(string resourceBaseName, System.Reflection.Assembly assembly)
        {
            lock (hooks)
            {
                hooks[assembly] = resourceBaseName;
            }
        }

        /// <summary>
        /// An object the brand provides under the name (lists of supported types, texts); this
        /// brand provides none, so callers use their own.
        /// </summary>
        public static object ImportObject(string name)
        {
            return null;
        }

        /// <summary>
        /// The unit types the brand offers for a beam type, the preferred first; this brand names
        /// none, so every unit type that carries the beam, those with a frequency table for it first.
        /// </summary>
        public static List<UnitType> UnitTypesOfBeam(SensorBeamTypes beam)
        {
            return Enum.GetValues(typeof(UnitType)).Cast<UnitType>().Distinct()
                .Where(t => t != UnitType.Unknown && Unit.getUnit(t).validBeamType(beam))
                .OrderBy(t => SensorFrequencyUtil.BeamTypesOf(t) == null).ToList();
        }

        /// <summary>
        /// Replaces the "${Name}" placeholders of a text with the name they stand for.
        /// </summary>
        public static string Translate(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            return Regex.Replace(text, @"\$\{(\w+)\}", m => m.Groups[1].Value);
        }
    }
}
