using System.IO;
using System.Linq;
using SmartFrame.App.Manager;
using SmartFrame.App.Settings.Module;
using Xunit;

namespace SmartFrame.Tests
{
    /// <summary>
    /// Puts one module's settings into the desktop, saves and loads it as the program does, and
    /// hands back the settings that came out of the file (the desktop is left as it was).
    /// </summary>
    static class DesktopRoundTrip
    {
        public static ModuleSettings SaveAndLoad(ModuleSettings own)
        {
            string desktop = Path.GetTempFileName();
            var list = SettingsManager.Instance.AppSettings.ModuleManagerSettings.ModuleSettingsList;
            list.Add(own);
            ModuleSettings loaded;
            try
            {
                Assert.True(SettingsManager.Instance.SaveDesktop(desktop));
                Assert.True(SettingsManager.Instance.LoadDesktop(desktop));
            }
            finally
            {
                list = SettingsManager.Instance.AppSettings.ModuleManagerSettings.ModuleSettingsList;
                loaded = list.Last();
                list.Remove(loaded);
                list.Remove(own);
                File.Delete(desktop);
            }
            return loaded;
        }
    }
}
