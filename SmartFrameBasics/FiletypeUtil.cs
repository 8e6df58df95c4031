/*
 * Finds the shell open command registered for a file extension by following HKEY_CLASSES_ROOT from
 * the extension's default value to that type's shell\open\command entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SmartFrame.Basic
{
    public static class FiletypeUtil
    {
        public static string[] GetAssociatedApps(string ext)
        {
            var result = new List<string>();

            // ext is used as the key name as given, e.g. ".txt"; the array holds at most one entry
            // and is empty when either value is missing.
            string keyValue = Microsoft.Win32.Registry.GetValue(string.Format(@"HKEY_CLASSES_ROOT\{0}", ext), string.Empty, string.Empty) as String;
            if (!string.IsNullOrEmpty(keyValue))
            {

                string keypath = Microsoft.Win32.Registry.GetValue(string.Format(@"HKEY_CLASSES_ROOT\{0}\shell\open\command", keyValue), string.Empty, string.Empty) as String;
                if (!string.IsNullOrEmpty(keypath))
                    result.Add(keypath);
            }

            return result.ToArray();
        }
    }
}
