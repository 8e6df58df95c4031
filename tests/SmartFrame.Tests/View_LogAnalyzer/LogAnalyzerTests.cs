using System;
using System.IO;
using System.Reflection;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using Xunit;

namespace SmartFrame.Tests.View_LogAnalyzer
{
    /// <summary>
    /// The program's log file manager loads the analyzer by file and type name and creates it as
    /// its log view. Its entries, parsing and filters are WPF types (brushes, the WPF control),
    /// which Mono cannot load: they are followed through the code.
    /// </summary>
    public class LogAnalyzerTests
    {
        [Fact]
        public void TheLogFileManagerFindsTheAnalyzerByTheNamesItLoads()
        {
            // LogFileManager.InitLogAnalyzerView: "View_LogAnalyzer.dll" beside the program, this
            // type, used as ILogView (Mono cannot create it: the program then shows its own view).
            string folder = Path.GetDirectoryName(typeof(ILogView).Assembly.Location);
            Assembly asm = Assembly.LoadFrom(Path.Combine(folder, "View_LogAnalyzer.dll"));
            Type t = asm.GetType("SmartFrame.Modules.View.LogAnalyzer.View_LogAnalyzer");

            Assert.NotNull(t);
            Assert.Contains(typeof(ILogView), t.GetInterfaces());
            Assert.Equal(typeof(ViewModule), t.BaseType);
        }
    }
}
