using System.IO;
using System.Linq;
using SmartFrame.App.Manager;
using SmartFrame.App.Settings.Module;
using SmartFrame.App.Settings.Module.View;
using Xunit;

namespace SmartFrame.Tests.View_FileSplitter
{
    /// <summary>
    /// View_FileSplitter cuts recordings inside its WPF control (SplitFile), which Mono cannot
    /// load; what runs here is the view's place in a desktop.
    /// </summary>
    [Collection("App")]
    public class FileSplitterTests
    {
        public FileSplitterTests()
        {
            App.Program.IsHeadless = true;
            ErrorManager.IsHeadless = true;
            LogFileManager.IsHeadless = true;
        }

        [Fact]
        public void TheDesktopKeepsTheView()
        {
            var own = new FileSplitterSettings();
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
            Assert.Equal("View_FileSplitter.dll", Path.GetFileName(loaded.AssemblyName.Replace('\\', '/')));
            Assert.Equal("${ModuleName}", new FileSplitterSettings(loaded).Name);
        }
    }
}
