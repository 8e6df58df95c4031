/*
 * Chooses the culture used to look up resource strings for each output channel. Channels marked
 * Native always use the invariant culture. App channels follow the application culture set through
 * Update. Until Update is called, every channel uses the invariant culture. GetString resolves a
 * format string and any (ResourceManager, key) tuple parameters in the channel's culture, then
 * formats them. It falls back to the format name when lookup or formatting fails.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Collections.Generic;

// ReSharper disable once CheckNamespace
namespace SmartFrame.App.Manager
{
    public static class OutputLanguageManager
    {
        private static Dictionary<OutputChannel, OutputTypes> channelSettings = new Dictionary<OutputChannel, OutputTypes>()
        {
            { OutputChannel.PopUpMessage, OutputTypes.App },
            { OutputChannel.LogFile, OutputTypes.App },
            { OutputChannel.LogView, OutputTypes.App },
            { OutputChannel.DebugInfo, OutputTypes.Native },
        };

        private static Dictionary<OutputChannel, CultureInfo> languageSettings = new Dictionary<OutputChannel, CultureInfo>()
        {
            { OutputChannel.PopUpMessage, CultureInfo.InvariantCulture },
            { OutputChannel.LogFile, CultureInfo.InvariantCulture },
            { OutputChannel.LogView, CultureInfo.InvariantCulture },
            { OutputChannel.DebugInfo, CultureInfo.InvariantCulture },
        };

        private static CultureInfo appCulture = CultureInfo.InvariantCulture;

        public static void Update(CultureInfo newAppCulture)
        {
            // Comparing culture names avoids recomputing when the same culture is set again.
            if (appCulture.Name.Equals(newAppCulture.Name))
                return;

            appCulture = newAppCulture;
            updateLanguageSettings();
        }

        /// <summary>
        /// Adds the channel if it is unknown, then recalculates only its culture from the new type.
        /// </summary>
        public static void Update(OutputChannel ch, OutputTypes type)
        {
            ensureChannel(ch);
            channelSettings[ch] = type;
            updateLanguageSettings(ch);
        }

        public static string GetString(OutputChannel ch, ResourceManager rm, string formatName, params object[] parameter)
        {
            string strFormat = getString(ch, rm, formatName);
            // A missing resource or failed lookup returns the key itself, so the log shows the
            // format name instead of nothing.
            if (strFormat == null)
                return formatName;

            if (parameter.Length == 0)
                return strFormat;

            for (int i = 0; i < parameter.Length; i++)
            {
                // Tuple parameters are replaced in the caller's array with their localized text.
                // For example, (rm, "Pump") becomes the "Pump" entry in that channel's culture, or
                // "Pump" if it is missing.
                var strDescriptor = (parameter[i] as Tuple<ResourceManager, string>);
                if (strDescriptor != null)
                {
                    parameter[i] = getString(ch, strDescriptor);
                }
            }

            try
            {
                return string.Format(strFormat, parameter);
            }
            catch
            { }

            // Reached when string.Format throws, such as when the format has more placeholders
            // than parameters.
            return formatName;
        }

        private static string getString(OutputChannel ch, ResourceManager rm, string formatName)
        {
            CultureInfo cultureInfo = (languageSettings.ContainsKey(ch)) ? languageSettings[ch] : CultureInfo.InvariantCulture;
            try
            {
                return rm.GetString(formatName, cultureInfo);
            }
            catch
            { }

            return null;
        }

        private static string getString(OutputChannel ch, Tuple<ResourceManager, string> stringDescription)
        {
            // An incomplete descriptor becomes an empty string, while a failed lookup keeps the
            // key.
            if (stringDescription == null || stringDescription.Item1 == null || stringDescription.Item2 == null)
                return string.Empty;

            return getString(ch, stringDescription.Item1, stringDescription.Item2) ?? stringDescription.Item2;
        }

        private static void updateLanguageSettings(OutputChannel ch)
        {
            ensureChannel(ch);
            languageSettings[ch] = (channelSettings[ch] == OutputTypes.Native)
                                 ? CultureInfo.InvariantCulture : appCulture;
        }

        private static void updateLanguageSettings()
        {
            foreach (var ch in languageSettings.Keys.ToArray())
            {
                updateLanguageSettings(ch);
            }
        }

        /// <summary>
        /// New channels default to App type and the current application culture, so the lookups by
        /// index that follow cannot fail.
        /// </summary>
        private static void ensureChannel(OutputChannel ch)
        {
            if (false == channelSettings.ContainsKey(ch))
            {
                channelSettings[ch] = OutputTypes.App;
            }
            if (false == languageSettings.ContainsKey(ch))
            {
                languageSettings[ch] = appCulture;
            }
        }
    }
}
