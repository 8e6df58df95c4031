/*
 * Runs the application core headless: desktop settings are saved and loaded, the module manager
 * creates modules from them, and the controller core switches monitoring. The module manager and
 * settings manager are shared singletons, so the constructor clears the desktop's module and
 * connection lists. Dispose stops monitoring, closes and disposes each module the test created,
 * removes it from the manager and clears the lists again. InitModules records which modules are
 * new, so Dispose touches only those. Further tests check that log entries of each level reach the
 * log file and the log view, and how record states are categorised.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SmartFrame.App;
using SmartFrame.App.Forms.Controller;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.HW;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module.DataPro;
using SmartFrame.App.Settings.Module.HW;
using SmartFrame.Basic;
using Xunit;
using CANFilter = SmartFrame.Modules.DataPro.CANFilter.DataPro_CANFilter;

namespace SmartFrame.Tests.SmartFrameApp
{
    /// <summary>
    /// The program's core as the start runs it: a desktop file, the modules it lists created and
    /// joined by the module manager, monitoring switched by the controller core.
    /// </summary>
    [Collection("App")]
    public class AppTests : IDisposable
    {
        /// <summary>
        /// Holds only the modules created by this test, as InitModules found them.
        /// </summary>
        readonly List<SmartFrameModule> modules = new List<SmartFrameModule>();

        public AppTests()
        {
            Program.IsHeadless = true;
            ErrorManager.IsHeadless = true;
            // Module types are loaded from the directory that holds the CAN filter assembly.
            ModuleManager.Instance.LoadModuleAssemblies(Path.GetDirectoryName(typeof(CANFilter).Assembly.Location));
            Desktop.ModuleSettingsList.Clear();
            Desktop.ModuleConnectionList.Clear();
        }

        static SmartFrame.App.Settings.Module.App.ModuleManagerSettings Desktop => SettingsManager.Instance.AppSettings.ModuleManagerSettings;

        public void Dispose()
        {
            // StopMonitoring runs only if a test left monitoring on.
            if (ControllerCore.Instance.Monitoring)
            {
                ControllerCore.Instance.StopMonitoring();
            }
            // Only hardware modules are closed before Dispose; every module is then removed from
            // the shared manager.
            foreach (SmartFrameModule module in modules)
            {
                (module as IHWModule)?.CloseHW();
                module.Dispose();
                ModuleManager.Instance.Modules.Remove(module);
            }
            Desktop.ModuleSettingsList.Clear();
            Desktop.ModuleConnectionList.Clear();
        }

        /// <summary>
        /// Creates the desktop's modules as the start does and keeps them for Dispose.
        /// </summary>
        void InitModules()
        {
            // Hardware workers run until CloseHW; under xunit's context the test would wait for them.
            SynchronizationContext.SetSynchronizationContext(null);
            // Modules the manager already holds from earlier tests in the collection are counted,
            // so only the ones InitModules adds are kept.
            int known = ModuleManager.Instance.Modules.Count;
            ModuleManager.Instance.InitModules();
            modules.AddRange(ModuleManager.Instance.Modules.Skip(known));
        }

        [Fact]
        public void ADesktopWithTwoJoinedModulesComesBackFromItsFileAndTheirPinsPassData()
        {
            // FilterIDs is decimal: 256 is 0x100.
            CANFilterSettings filter = new CANFilterSettings { ApplyFilter = true, FilterIDs = "256" };
            CANFilterSettings next = new CANFilterSettings();
            Desktop.ModuleSettingsList.Add(filter);
            Desktop.ModuleSettingsList.Add(next);
            // Connects interface 1 of the filter, the source used later, to interface 0 of the
            // second module, its sink.
            Desktop.ModuleConnectionList.Add(new ModuleConnection(filter.InterfaceInfoList[1].ID, next.InterfaceInfoList[0].ID, ModuleConnection.ConnectionType.Data));
            // A unique temp name with the desktop extension keeps test files from clashing.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + SMSFiles.EXT_DESKTOP);
            Assert.True(SettingsManager.Instance.SaveDesktop(file));
            // Clearing the lists before LoadDesktop proves that the two settings that come back
            // were read from the file.
            Desktop.ModuleSettingsList.Clear();
            Desktop.ModuleConnectionList.Clear();

            Assert.True(SettingsManager.Instance.LoadDesktop(file));
            File.Delete(file);
            Assert.Equal(2, Desktop.ModuleSettingsList.Count);
            InitModules();

            // After the round trip, the filter is told apart by its FilterIDs value.
            CANFilter first = modules.OfType<CANFilter>().Single(m => ((CANFilterSettings)m.Settings).FilterIDs == "256");
            CANFilter second = modules.OfType<CANFilter>().Single(m => m != first);
            List<uint> passed = new List<uint>();
            ((DataSource)second.DataInterfaces[1]).NewDataEvent += (s, e) => passed.Add(((SFDataItem)e.NewData).Ident);
            TDataSource<SFDataItem> frames = new TDataSource<SFDataItem>();
            frames.NewDataEvent += ((DataSink)first.DataInterfaces[0]).OnNewDataEvent;
            foreach (uint ident in new uint[] { 0x100, 0x200, 0x100 })
            {
                frames.RaiseNewDataEvent(new DataEventArgs(new CANData(1) { CAN = 1, Ident = ident, Data = new byte[] { 1 } }, SyncType.NewData));
            }

            // Traced: 0x100 passes the filter and the second module, while 0x200 is stopped, so
            // only the two 0x100 frames arrive, in order.
            Assert.Equal(new uint[] { 0x100, 0x100 }, passed);
        }

        [Fact]
        public void MonitoringStartsAndStopsOnTheHardwareModules()
        {
            // Starting and stopping a listener on port 0 yields a TCP port that was just free,
            // which the LAN module is then set to use.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            ushort port = (ushort)((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Desktop.ModuleSettingsList.Add(new LANSettings { Port = port });
            InitModules();
            var lan = Assert.Single(modules.OfType<SmartFrame.Modules.HW.LAN.HW_LAN>());
            // The handler runs on the module's thread, so the list is locked on both sides; CAN
            // frames are recorded as "frame", other items by their sync type.
            List<object> events = new List<object>();
            ((DataSource)lan.DataInterfaces[0]).NewDataEvent += (s, e) => { lock (events) events.Add(e.NewData is CANData ? (object)"frame" : e.SyncType); };
            byte[] frame = new byte[20];
            frame[2] = 1;
            frame[4] = 0x23;

            ControllerCore.Instance.StartMonitoring();
            Assert.True(ControllerCore.Instance.Monitoring);
            TcpClient sensor = new TcpClient();
            sensor.Connect(IPAddress.Loopback, port);
            // Waits up to 5 s until the accepted connection shows up as the module's one channel.
            Assert.True(SpinWait.SpinUntil(() => lan.NumberOfChannels == 1, 5000), "sensor not connected");
            // The module starts polling a new client a moment after accepting it.
            Thread.Sleep(300);

            sensor.GetStream().Write(frame, 0, 20);
            Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Contains("frame"); }, 5000), "no data while monitoring");
            // Starting monitoring must also have sent a StartMonitoring item through the source.
            Assert.Contains(SyncType.StartMonitoring, events.OfType<SyncType>());

            ControllerCore.Instance.StopMonitoring();
            Assert.False(ControllerCore.Instance.Monitoring);
            // The pause lets frames from before the stop reach the list before it is cleared, so
            // only what follows the stop is checked.
            Thread.Sleep(500);
            lock (events) events.Clear();
            sensor.GetStream().Write(frame, 0, 20);
            Thread.Sleep(500);
            sensor.Close();
            // Data sent after StopMonitoring must not come out as a frame.
            lock (events) Assert.DoesNotContain("frame", events);
        }

        [Fact]
        public void EachLogLevelIsWrittenAndShownUnderItsOwnName()
        {
            // The static log settings are saved here and restored in finally, so other tests see
            // them unchanged.
            string file = Path.GetTempFileName();
            string oldFile = LogFileOutput.LogFileName;
            SwitchLevel oldLevel = LogFileOutput.CurrentLevel;
            var view = new SmartFrame.App.Modules.View_LogFile { CurrentLevel = SwitchLevel.Verbose };
            try
            {
                LogFileOutput.LogFileName = file;
                LogFileOutput.CurrentLevel = SwitchLevel.Verbose;
                // Levels 0 to 4, cast to SwitchLevel, give the five levels named in the expected
                // lists.
                for (int level = 0; level <= 4; level++)
                {
                    LogManager.Instance.AddLogEntry("entry " + level, (SwitchLevel)level);
                }
                // Each shown line is cut after its first space before comparing, so only "Level:
                // text" is checked.
                string[] shown = view.Form.Controls.OfType<System.Windows.Forms.ListBox>().Single().Items.Cast<string>().ToArray();
                Assert.Equal(new[] { "Verbose: entry 0", "Info: entry 1", "Warning: entry 2", "Error: entry 3", "StopError: entry 4" },
                    shown.Select(line => line.Substring(line.IndexOf(' ') + 1)));
                // Only this test's lines are taken, each cut at its first comma to leave the level
                // name; the file writes "Stop Error" with a space where the view shows
                // "StopError".
                string[] written = File.ReadAllLines(file).Where(line => line.Contains(", entry ")).ToArray();
                Assert.Equal(new[] { "Verbose", "Info", "Warning", "Error", "Stop Error" }, written.Select(line => line.Substring(0, line.IndexOf(','))));
            }
            finally
            {
                view.Dispose();
                LogFileOutput.LogFileName = oldFile;
                LogFileOutput.CurrentLevel = oldLevel;
                File.Delete(file);
            }
        }

        [Fact]
        public void RecordStatesFallIntoTheirCategories()
        {
            // PreBuffering and even RecordFailed count as recording.
            Assert.True(RecordStateHelper.IsRecording(RecordStates.PreBuffering));
            Assert.True(RecordStateHelper.IsRecording(RecordStates.RecordFailed));
            Assert.True(RecordStateHelper.IsMonitoring(RecordStates.Monitoring));
            Assert.True(RecordStateHelper.IsStandby(RecordStates.Closed));
            // Stopped falls into no category.
            Assert.Equal(RecordStateCategory.None, RecordStateHelper.RecordState2Category(RecordStates.Stopped));
        }
    }
}
