using System;

namespace SmartFrame.App.Module
{
    /// <summary>
    /// Used to identify the Hardware Module - just in case. Use "is" or "as" to check that class/interface implements this interface.
    /// </summary>
    public interface IViewTMEMConfigurator : IModuleIdentifier
    {
        void UpdateFromHWModule(System.String module);

        /// <summary>
        /// Returns whether the named hardware module is currently suspended.
        /// </summary>
        bool GetHWSuspensionStatus(string module);
    }
}
