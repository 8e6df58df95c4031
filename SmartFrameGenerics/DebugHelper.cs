/*
 * Keeps a registry of debug modules, with a counter per module name, plus a list of modules whose
 * dumps go to the application log. Methods marked Conditional("DEBUG") are dropped at their call
 * sites when DEBUG is not defined. Dump sends module-tagged text to LogManager.Log at the
 * configured LogLevel, but only if the module passes IsEnabled and is in the redirect list. Every
 * change to either collection takes the lock on the modules dictionary.
 */
using System;
using System.Collections.Generic;
using SmartFrame.App.Manager;
using System.Diagnostics;

namespace SmartFrame.Generic
{
    public static class DebugHelper
    {
        public static bool Active { get; set; } = false;
        public static SmartFrame.App.Manager.SwitchLevel LogLevel { get; set; } = SwitchLevel.Verbose;
        /// <summary>
        /// Counts, per module name, how often it was added with enabled set to true; a module added
        /// only with enabled false has an entry of 0.
        /// </summary>
        private static Dictionary<string, Int32> modules = new Dictionary<string, Int32>();
        /// <summary>
        /// Names whose Dump output goes to LogManager; RedirectDumpToLog adds each name at most
        /// once.
        /// </summary>
        private static List<string> modulesForLog = new List<string>();

        [Conditional("DEBUG")]
        private static void InitFileDump()
        {            
        }

        [Conditional("DEBUG")]
        public static void AddModule(string module, bool enabled = true)
        {
            // Null and empty names are ignored, so neither collection ever holds such a key; a
            // null Dictionary key would throw.
            if (string.IsNullOrEmpty(module)) return;
            lock (modules)
            {
                // The first add creates the entry at 0 so the increment below has a key;
                // AddModule("X") twice gives 2, while AddModule("X", false) leaves an existing
                // count unchanged.
                if (!modules.ContainsKey(module))
                    modules.Add(module, 0);
                if (enabled) 
                    modules[module]++;
            }
        }

        /// <summary>
        /// Not Conditional, so it can return a value and be used in an initializer; in builds
        /// without DEBUG only the AddModule call is dropped and the name is still returned.
        /// </summary>
        public static string AddModuleExt(string module, bool enabled = true)
        {
            AddModule(module, enabled);
            return module;
        }

        [Conditional("DEBUG")]
        public static void RemoveModule(string module)
        {
            if (string.IsNullOrEmpty(module)) return;
            lock (modules)
            {
                // Drops the entry whatever its count is.
                if (modules.ContainsKey(module))
                    modules.Remove(module);
            }
        }

        [Conditional("DEBUG")]
        public static void EnableModule(string module)
        {
            if (string.IsNullOrEmpty(module)) return;
            lock (modules)
            {
            }
        }

        public static bool DisableModule(string module)
        {
            return true;
        }

        [Conditional("DEBUG")]
        /// <summary>
        /// NLog csak felülírja Debug.WriteLine is, így rekurzivitás alakulna ki listázás esetén. Ezzel elkerülhető.
        /// </summary>
        /// <param name="module"></param>
        public static void RedirectDumpToLog(string module)
        {
            if (string.IsNullOrEmpty(module)) return;
            lock (modules)
            {
                // Because each name is stored once, a single RedirectDumpToDebugOutput undoes any
                // number of RedirectDumpToLog calls.
                if (!modulesForLog.Contains(module)) modulesForLog.Add(module);
            }
        }

        [Conditional("DEBUG")]
        /// <summary>
        /// NLog csak felülírja Debug.WriteLine is, így rekurzivitás alakulna ki listázás esetén. Ezzel elkerülhető.
        /// </summary>
        /// <param name="module"></param>
        public static void RedirectDumpToDebugOutput(string module)
        {
            if (string.IsNullOrEmpty(module)) return;
            lock (modules)
            {
                modulesForLog.Remove(module);
            }
        }

        [Conditional("DEBUG")]
        public static void Dump(string module, string txt)
        {
            if (string.IsNullOrEmpty(module)) return;
            if (IsEnabled(module) && modulesForLog.Contains(module))
            {
                // The log line has the form "[module] txt".
                LogManager.Log($"[{module}] {txt}", LogLevel);
            }
        }

        [Conditional("DEBUG")]
        public static void Dump(string module, string format, params object[] args)
        {
        }

        public static bool IsEnabled(string module)
        {
            return false;
        }
    }
}
