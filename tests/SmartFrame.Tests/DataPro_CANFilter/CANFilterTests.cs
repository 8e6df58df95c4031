using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SmartFrame.App;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module;
using SmartFrame.App.Settings.Module.DataPro;
using SmartFrame.Basic;
using Xunit;

namespace SmartFrame.Tests.DataPro_CANFilter
{
    /// <summary>
    /// DataPro_CANFilter created from its settings as the module manager creates it; frames go in
    /// through its input pin and are counted per bus at its output pin.
    /// </summary>
    [Collection("App")]
    public class CANFilterTests : IDisposable
    {
        readonly TDataSource<SFDataItem> frames = new TDataSource<SFDataItem>();
        readonly List<DataEventArgs> output = new List<DataEventArgs>();
        Modules.DataPro.CANFilter.DataPro_CANFilter module;

        public CANFilterTests()
        {
            Program.IsHeadless = true;
            ErrorManager.IsHeadless = true;
        }

        public void Dispose()
        {
            module?.Dispose();
        }

        CANFilterSettings Start(ModuleSettings settings)
        {
            ModuleManager.Instance.LoadModuleAssemblies(Path.GetDirectoryName(typeof(Modules.DataPro.CANFilter.DataPro_CANFilter).Assembly.Location));
            module = (Modules.DataPro.CANFilter.DataPro_CANFilter)ModuleManager.Instance.CreateModule(settings);
            module.InitModulePrerequisite();
            module.InitModule();
            frames.NewDataEvent += ((DataSink)module.DataInterfaces[0]).OnNewDataEvent;
            // The module behind answers each frame as one that completed its frame, as the interpretation does.
            ((DataSource)module.DataInterfaces[1]).NewDataEvent += (s, e) => { output.Add(e); e.SyncAwnser = SyncAwnserType.NewFrame; };
            return (CANFilterSettings)module.Settings;
        }

        static CANFilterSettings Routes(params int[] fromTo)
        {
            CANFilterSettings settings = new CANFilterSettings { ApplyRouter = true };
            for (int i = 0; i < fromTo.Length; i += 2)
            {
                settings.RouteDefinitions.Add(new CANRouteDefinition { RouteFromCANNr = fromTo[i], RouteToCANNr = fromTo[i + 1] });
            }
            return settings;
        }

        /// <summary>
        /// Sends a frame as live data and returns the answer the filter gave.
        /// </summary>
        SyncAwnserType Send(int bus, uint ident, SFDataItem frame = null)
        {
            frame = frame ?? new CANData(1) { CAN = bus, Ident = ident, Data = new byte[] { (byte)ident } };
            DataEventArgs e = new DataEventArgs(frame, SyncType.NewData);
            frames.RaiseNewDataEvent(e);
            return e.SyncAwnser;
        }

        string[] Out() => output.Select(e => ((SFDataItem)e.NewData).CAN + ":" + ((SFDataItem)e.NewData).Ident.ToString("X")).ToArray();

        [Fact]
        public void AFilteredIDFromBusOneIsClonedOntoBusesTwoAndThree()
        {
            // The desktop goes through a file, as the program saves and loads it.
            CANFilterSettings saved = Routes(1, 2, 1, 3);
            saved.ApplyFilter = true;
            saved.FilterIDs = "256";
            string desktop = Path.GetTempFileName();
            SettingsManager.Instance.AppSettings.ModuleManagerSettings.ModuleSettingsList.Add(saved);
            Assert.True(SettingsManager.Instance.SaveDesktop(desktop));
            SettingsManager.Instance.AppSettings.ModuleManagerSettings.ModuleSettingsList.Remove(saved);
            Assert.True(SettingsManager.Instance.LoadDesktop(desktop));
            File.Delete(desktop);
            Start(SettingsManager.Instance.AppSettings.ModuleManagerSettings.ModuleSettingsList.Single(s => s.AssemblyName == saved.AssemblyName));
            SettingsManager.Instance.AppSettings.ModuleManagerSettings.ModuleSettingsList.RemoveAll(s => s.AssemblyName == saved.AssemblyName);

            CANData original = new CANData(1) { CAN = 1, Ident = 0x100 };
            Assert.Equal(SyncAwnserType.NewFrame, Send(1, 0, original));
            Assert.Equal(SyncAwnserType.NoAwnser, Send(1, 0x200));
            Assert.Equal(SyncAwnserType.NewFrame, Send(2, 0x100));
            Send(2, 0x300);

            // Routes are applied last to first; each copy is a CANData of its own.
            Assert.Equal(new[] { "3:100", "2:100", "2:100" }, Out());
            Assert.Equal(1, original.CAN);
            Assert.All(output.Take(2), e => Assert.NotSame(original, e.NewData));
            Assert.IsType<CANData>(output[0].NewData);
        }

        [Fact]
        public void ShowOnlyAndDoNotShowApplyToChannelsIDsAndPortsAndFollowChangedSettings()
        {
            CANFilterSettings settings = Start(new CANFilterSettings { ApplyFilter = true, FilterIDs = "[256-258];513" });
            foreach (uint ident in new uint[] { 0x100, 0x102, 0x103, 0x201 })
            {
                Send(1, ident);
            }
            Assert.Equal(new[] { "1:100", "1:102", "1:201" }, Out());

            output.Clear();
            settings.FilterMode = FilterModes.DoNotShow;
            foreach (uint ident in new uint[] { 0x100, 0x103, 0x201 })
            {
                Send(1, ident);
            }
            Assert.Equal(new[] { "1:103" }, Out());

            // Channel list (IDs no longer filtered): bus 2 is hidden.
            output.Clear();
            settings.FilterIDs = "-1";
            settings.FilterChannelList = "2";
            Send(1, 0x10);
            Send(2, 0x11);
            Send(3, 0x12);
            Assert.Equal(new[] { "1:10", "3:12" }, Out());

            // Ports: only port 12 with index 3 is shown; another index or port is not.
            output.Clear();
            settings.FilterChannelList = "-1";
            settings.FilterMode = FilterModes.ShowOnly;
            settings.FilterPorts = "{12:3}";
            Send(1, 0, new PortDataItem { CAN = 1, PortID = 12, PortIdx = 3 });
            Send(1, 0, new PortDataItem { CAN = 1, PortID = 12, PortIdx = 4 });
            Send(1, 0, new PortDataItem { CAN = 1, PortID = 13, PortIdx = 3 });
            Assert.Equal(new[] { "1:C" }, Out());

            // Filter switched off: everything passes.
            output.Clear();
            settings.ApplyFilter = false;
            Send(1, 0, new PortDataItem { CAN = 1, PortID = 13, PortIdx = 3 });
            Assert.Equal(new[] { "1:D" }, Out());
        }

        [Fact]
        public void AnEmptyIDListHidesNoFrame()
        {
            Start(new CANFilterSettings { ApplyFilter = true, FilterIDs = "" });
            Send(1, 0x10);
            Assert.Equal(new[] { "1:10" }, Out());
        }

        [Fact]
        public void UnroutedBusesPassUnchangedAndEventsThatAreNoDataGoThroughUntouched()
        {
            Start(Routes(1, 4));
            Send(1, 0x1);
            Send(2, 0x2);
            Assert.Equal(new[] { "4:1", "2:2" }, Out());

            // Neither filter nor router: the frame itself goes out.
            output.Clear();
            CANFilterSettings plain = (CANFilterSettings)module.Settings;
            plain.ApplyRouter = false;
            CANData frame = new CANData(1) { CAN = 1, Ident = 5 };
            Assert.Equal(SyncAwnserType.NewFrame, Send(1, 0, frame));
            Assert.Same(frame, output.Single().NewData);

            // A monitoring start is passed on as the same event, even with a filter that would drop it.
            output.Clear();
            plain.ApplyFilter = true;
            plain.FilterIDs = "1";
            DataEventArgs restart = new DataEventArgs(frame, SyncType.StartMonitoring);
            frames.RaiseNewDataEvent(restart);
            Assert.Same(restart, output.Single());
        }
    }
}
