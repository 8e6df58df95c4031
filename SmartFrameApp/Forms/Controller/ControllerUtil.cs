/*
 * Picks modules out of the module list by the interfaces they implement: hardware modules, file
 * sinks, CAN-data file sinks and record-trigger sources. It also reads and writes file sink
 * settings and file names, including sinks embedded in another module. Most queries come as a
 * pair: a protected overload that uses ModuleManager.Instance.Modules and a public or protected
 * one that takes an explicit list. StartRecordingIntern and StopRecordingIntern are empty virtual
 * hooks for derived controllers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.HW;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module.File;

namespace SmartFrame.App.Forms.Controller
{
    public class ControllerUtil : IControllerUtil
    {
        public virtual void StartRecordingIntern(string fileName, List<IFileSink> activeModules) { }
        public virtual void StopRecordingIntern() { }
        protected List<IFileSink> GetActiveFileSinkModules(bool activeMonitoring = false)
        {
            return GetActiveFileSinkModules(ModuleManager.Instance.Modules, activeMonitoring);
        }
        /// <summary>
        /// Starts from all file sinks and removes each one whose settings are missing or have
        /// RecorderActivated off. In active monitoring it also removes any sink whose
        /// "controller.canStartRecord" parameter reads false. Example: sinks A, B and C, where A is
        /// deactivated and B reports false, give [C] with activeMonitoring and [B, C] without it.
        /// </summary>
        public List<IFileSink> GetActiveFileSinkModules(List<SmartFrameModule> modules, bool activeMonitoring)
        {
            List<IFileSink> fileSinkModules = GetFileSinkModules(modules);
            for (int i = fileSinkModules.Count - 1; i >= 0; i--)      //iterate backwards = make removing elements okay!
            {
                SmartFrameModule module = fileSinkModules[i] as SmartFrameModule;
                FileSinkSettings settings = GetFileSinkSettings(module);
                if (settings == null || !settings.RecorderActivated)    //remove if the settings state: deactivated the recording
                {
                    fileSinkModules.RemoveAt(i);
                }
                else if (activeMonitoring)      //check conditions if controller is in active monitoring mode
                {
                    if (module is IGetSetParam gsp)
                    {
                        // The value starts as true, so a module that does not supply the parameter
                        // (GetParam returns false) stays in the list.
                        object newState = true;
                        if (gsp.GetParam("controller.canStartRecord", ref newState))
                        {
                            if (!(bool)newState)
                            {
                                fileSinkModules.RemoveAt(i);
                            }
                        }
                    }
                }
            }
            return fileSinkModules;
        }

        protected List<IHWModule> GetHWModules()
        {
            return GetHWModules(ModuleManager.Instance.Modules);
        }
        public List<IHWModule> GetHWModules(List<SmartFrameModule> modules)
        {
            return modules.Where(m => m is IHWModule).Select(m => m as IHWModule).ToList();
        }

        protected List<IFileSink> GetFileSinkModules()
        {
            return GetFileSinkModules(ModuleManager.Instance.Modules);
        }

        public List<IFileSink> GetFileSinkModules(List<SmartFrameModule> modules)
        {
            return modules.Where(m => m is IFileSink).Select(s => s as IFileSink).ToList();
        }

        protected List<IFileSink> GetCANDataFileSinkModules()
        {
            return GetCANDataFileSinkModules(ModuleManager.Instance.Modules);
        }

        public List<IFileSink> GetCANDataFileSinkModules(List<SmartFrameModule> modules)
        {
            // Filters on IFileCANDataSink but returns the entries typed as IFileSink.
            return modules.Where(m => m is IFileCANDataSink).Select(s => s as IFileSink).ToList();
        }

        protected List<IIODataInterfaces> GetIRecordTriggerEventSourceModules()
        {
            return GetIRecordTriggerEventSourceModules(ModuleManager.Instance.Modules);
        }
        protected List<IIODataInterfaces> GetIRecordTriggerEventSourceModules(List<SmartFrameModule> modules)
        {
            // A module must implement both IRecordTriggerEventSource and IIODataInterfaces to be
            // returned.
            return modules.Where(m => m is IRecordTriggerEventSource && m is IIODataInterfaces).Select(s => s as IIODataInterfaces).ToList();
        }

        /// <summary>
        /// An embedded sink resolves to its host module's settings by calling this method again.
        /// The settings are either a FileSinkSettings or wrap one through IFileSinkSettings. Any
        /// other settings type gives null.
        /// </summary>
        protected FileSinkSettings GetFileSinkSettings(object module)
        {
            if (module is IFileSinkEmbedded)
            {
                return GetFileSinkSettings((module as IFileSinkEmbedded).SmartFrameModule);
            }
            else
            {
                object settings = (module as SmartFrameModule).Settings;
                if (settings is FileSinkSettings)
                {
                    return settings as FileSinkSettings;
                }
                else if (settings is IFileSinkSettings)
                {
                    return (settings as IFileSinkSettings).FileSinkSettings;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first file name that is not blank, in list order. An empty list, or one
        /// where every name is blank, gives "".
        /// </summary>
        protected string GetFileNameFromModules(List<IFileSink> sinkModules)
        {
            foreach (var sinkModule in sinkModules)
            {
                string fileName = GetFileNameFromModule(sinkModule);
                if (!String.IsNullOrWhiteSpace(fileName))
                {
                    return fileName;
                }
            }
            return "";
        }

        /// <summary>
        /// Reads the name either directly from an IFileModule or from the file sink module held by
        /// an embedded sink. Any other sink gives "".
        /// </summary>
        protected string GetFileNameFromModule(IFileSink sinkModule)
        {
            if (sinkModule is IFileModule)
            {
                return (sinkModule as IFileModule).FileName;
            }
            else if (sinkModule is IFileSinkEmbedded)
            {
                var sinkModule2 = (sinkModule as IFileSinkEmbedded).FileSinkModule as IFileSink;
                if (sinkModule2 is IFileModule)
                {
                    return (sinkModule2 as IFileModule).FileName;
                }

            }
            return "";
        }

        /// <summary>
        /// Writes the same file name to every module in the list.
        /// </summary>
        protected void SetFileNameToModules(string fileName, List<IFileSink> activeModules)
        {
            foreach (var sinkModule in activeModules)
            {
                SetFileNameToModule(fileName, sinkModule);
            }
        }

        private void SetFileNameToModule(string fileName, IFileSink sinkModule)
        {
            // Sinks that support it are marked to overwrite an existing file before their name is
            // set.
            if (sinkModule is IFileSink2)
            {
                (sinkModule as IFileSink2).OverwriteExisting = true;
            }
            if (sinkModule is IFileModule)
            {
                (sinkModule as IFileModule).FileName = fileName;
            }
            else if (sinkModule is IFileSinkEmbedded)
            {
                var sinkModule2 = (sinkModule as IFileSinkEmbedded).FileSinkModule as IFileSink;
                if (sinkModule2 is IFileModule)
                {
                    (sinkModule2 as IFileModule).FileName = fileName;
                }
            }
        }
    }
}
