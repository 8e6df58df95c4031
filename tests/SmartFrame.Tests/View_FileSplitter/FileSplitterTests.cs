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
            ModuleSettings loaded = DesktopRoundTrip.SaveAndLoad(own);
            Assert.Equal("View_FileSplitter.dll", Path.GetFileName(loaded.AssemblyName.Replace('\\', '/')));
            Assert.Equal("${ModuleName}", new FileSplitterSettings(loaded).SettingsList["Name"]);
        }
    }
}
