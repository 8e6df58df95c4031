using SmartFrame.App.Module;
using SmartFrame.App.Module.HW;
using System.Collections.Generic;
using System.Linq;

namespace SmartFrame.App.Forms.Controller
{
    /// <summary>
    /// Interface for display modules to interact with the Controller.
    /// </summary>
    public interface IControllerUtil
    {
        /// <summary>
        /// Internal method to start recording (for multimodule recording).
        /// </summary>
        /// <param name="fileName">Name of the file. Must not include the extension.</param>
        void StartRecordingIntern(string fileName, List<IFileSink> activeModules);

        /// <summary>
        /// Internal method to stop recording (for multimodule recording).
        /// </summary>
        void StopRecordingIntern();

        /// <summary>
        /// Gets all file sink modules from a given list of modules. This excludes start and trigger modules (select the modules for actual recording yourself from this list).
        /// </summary>
        /// <param name="modules">All modules.</param>
        /// <returns>A list of file sink modules.</returns>
        List<IFileSink> GetFileSinkModules(List<SmartFrameModule> modules);

        /// <summary>
        /// Gets all file sink modules that are currently running (monitoring or recording) from a given list of modules. This excludes start and trigger modules (select the modules for actual recording yourself from this list).
        /// </summary>
        /// <param name="modules">All modules.</param>
        /// <param name="activeMonitoring">Take file sinks that are currently monitoring instead of recording.</param>
        /// <returns>A list of file sink modules.</returns>
        List<IFileSink> GetActiveFileSinkModules(List<SmartFrameModule> modules, bool activeMonitoring = false);

        /// <summary>
        /// Gets all file CAN data file sink modules regardless of whether they are running or not, from a given list of modules.
        /// </summary>
        /// <param name="modules">All modules.</param>
        /// <returns>A list of file sink modules.</returns>
        List<IFileSink> GetCANDataFileSinkModules(List<SmartFrameModule> modules);

        /// <summary>
        /// Gets all hardware modules from a given list of modules.
        /// </summary>
        /// <param name="modules">All modules.</param>
        /// <returns>A list of file hardware modules.</returns>
        List<IHWModule> GetHWModules(List<SmartFrameModule> modules);
    }
}
