using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SmartFrame.App;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.HW;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module;
using SmartFrame.App.Settings.Module.App;
using SmartFrame.App.Settings.Module.DataPro;
using SmartFrame.App.Settings.Module.File;
using SmartFrame.App.Settings.Module.HW;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic;
using Xunit;

namespace SmartFrame.Tests.SmartFrameApp
{
    /// <summary>
    /// The desktops a user starts from (Desktops/ in the repo, copied beside the exe by the build), composed here from
    /// the modules' own settings classes: default settings, pins joined, addresses at 127.0.0.1, file names and the CAN
    /// specification left to the user. A change of a module's settings or pins means the desktops are written again
    /// (SettingsManager.SaveDesktop, into Desktops/):
    ///   SMARTFRAME_WRITE_DESKTOPS=1 MONO_IOMAP=all xvfb-run -a dotnet test tests/SmartFrame.Tests --filter ShippedDesktops
    /// </summary>
    [Collection("App")]
    public class ShippedDesktops
    {
        /// <summary>
        /// Modules Mono cannot create (WPF screens and panels, DirectX controls); on Windows all are created.
        /// </summary>
        static readonly string[] windowsOnly =
        {
            "HW_UDPDebugData", "File_Video", "View_TargetDraw", "View_TMConfigurator", "View_TMEMConfigurator", "View_Beams3D",
            "View_SequenceCommander", "View_CANSender", "View_LogAnalyzer", "View_DebugRecorder", "View_DataRecorder",
            "View_Sensor3DPosition", "View_FileSplitter",
        };

        static readonly Dictionary<string, Func<ModuleManagerSettings>> desktops = new Dictionary<string, Func<ModuleManagerSettings>>
        {
            ["CANReplay"] = CANReplay,
            ["RawData"] = RawData,
            ["LANSensor"] = () => Sensor(LANSensor),
            ["Hardware"] = () => Compose(desk =>
            {
                desk.Add(new CANRS232Settings());
                desk.Add(new HiLBoxSettings { IPAddress = "127.0.0.1" });
                desk.Add(new UDPDebugDataSettings { ValidIPAddress = "127.0.0.1" });
            }),
            // Under Mono these run with -headless only (their status panels are WPF or hand their changes to WPF's
            // dispatcher). The command view is here: a commander (LANSensor) takes over its connections and removes it
            // from the desktop.
            ["HardwareHeadless"] = () => Compose(desk =>
            {
                var can = desk.Add(new CANSettings());
                desk.Add(new RS485Settings());
                desk.Add(new MoxaOnCellSettings { IPAddress = "127.0.0.1" });
                desk.Add(new RALBETOEthernetSettings { IPAddress = "127.0.0.1" });
                desk.Add(new RESTSettings { IPAddress = "127.0.0.1" });
                desk.Join(desk.Add(new SMSCommandSettings()), 0, can, 1);
            }),
            ["Traffic"] = () => Sensor(Traffic),
            ["Tools"] = () => Sensor(Tools),
        };

        static ModuleManagerSettings Compose(Action<ModuleManagerSettings> compose)
        {
            ModuleManagerSettings desk = new ModuleManagerSettings();
            compose(desk);
            return desk;
        }

        static ModuleManagerSettings CANReplay() => Compose(desk =>
        {
            var player = desk.Add(new CANDataSourceSettings());
            var ascPlayer = desk.Add(new ASCDataSourceSettings());
            var filter = desk.Add(new CANFilterSettings());
            var interpretation = desk.Add(new InterpretationSettings());
            var targets = desk.Add(new SensorTargetListSettings());
            var status = desk.Add(new SensorStatusSettings());
            var channels = desk.Add(new CANChannelListSettings());
            var singleValue = desk.Add(new CANSingleValueSettings());
            var bits = desk.Add(new BitStatesSettings());
            var csv = desk.Add(new CSVExportSettings { DataStreamingAddress = "127.0.0.1" });
            var osci = desk.Add(new ICANDataOsciSettings());
            var draw = desk.Add(new TargetDrawSettings());
            desk.Join(player, 0, filter, 0);
            desk.Join(ascPlayer, 0, filter, 0);
            desk.Join(filter, 1, interpretation, 0);
            desk.Join(filter, 1, singleValue, 0);
            foreach (ModuleSettings view in new ModuleSettings[] { targets, status, channels, osci, draw })
            {
                desk.Join(interpretation, 1, view, 0);
            }
            desk.Join(interpretation, 1, singleValue, 2);
            // Commands: the spec's devices and the data to the CSV export, the player's file to the export, single values
            // to the bit view, the grid's plot lists to the osci. No recorder: the Controller stops recording when a
            // replay starts.
            desk.Join(interpretation, 3, csv, 0);
            desk.Join(player, 1, csv, 0);
            desk.Join(singleValue, 1, bits, 0);
            desk.Join(targets, 1, osci, 1);
        });

        static ModuleManagerSettings RawData() => Compose(desk =>
        {
            // No DataSync: it drops every replayed block (it belongs after a live source, see LANSensor).
            var player = desk.Add(new RawDataSourceSettings());
            var umrr = desk.Add(new UMRRSettings());
            umrr.SettingsList["DataBlockDLL"] = "UMRRDataBlock.dll";
            var recorder = desk.Add(new RawDataSinkSettings());
            desk.Join(player, 0, umrr, 0);
            desk.Join(player, 0, recorder, 0);
        });

        /// <summary>
        /// A sensor on the LAN: HW_LAN to the interpretation, whose data and commands go to the commander (which joins
        /// them so itself), and the commander's CAN frames to HW_LAN.
        /// </summary>
        static ModuleManagerSettings Sensor(Action<ModuleManagerSettings, LANSettings, InterpretationSettings, CommanderSettings> compose) => Compose(desk =>
        {
            var lan = desk.Add(new LANSettings());
            var interpretation = desk.Add(new InterpretationSettings());
            var commander = desk.Add(new CommanderSettings());
            desk.Join(lan, 0, interpretation, 0);
            desk.Join(interpretation, 1, commander, 0);
            desk.Join(interpretation, 3, commander, 2);
            desk.Join(commander, 1, lan, 1);
            compose(desk, lan, interpretation, commander);
        });

        static void LANSensor(ModuleManagerSettings desk, LANSettings lan, InterpretationSettings interpretation, CommanderSettings commander)
        {
            var download = desk.Add(new SMSDownloadSettings());
            var freeMessage = desk.Add(new CANFreeMessageSettings());
            var recorder = desk.Add(new CANDataSinkSettings());
            var debugData = desk.Add(new UDPDebugDataSettings { ValidIPAddress = "127.0.0.1" });
            var sync = desk.Add(new DataSyncSettings());
            var rawRecorder = desk.Add(new RawDataSinkSettings());
            desk.Join(lan, 0, download, 0);
            desk.Join(download, 1, lan, 1);
            desk.Join(download, 3, commander, 2);
            desk.Join(interpretation, 1, download, 4);
            // The free-message view passes what comes in on to its output: only its output is joined (to HW_LAN).
            desk.Join(freeMessage, 0, lan, 1);
            desk.Join(lan, 0, recorder, 0);
            desk.Join(interpretation, 3, recorder, 2);
            desk.Join(recorder, 1, commander, 2);
            desk.Join(debugData, 0, sync, 0);
            desk.Join(sync, 1, rawRecorder, 0);
        }

        static void Traffic(ModuleManagerSettings desk, LANSettings lan, InterpretationSettings interpretation, CommanderSettings commander)
        {
            var statistics = desk.Add(new TMStatisticViewerSettings());
            var configurator = desk.Add(new TMConfiguratorSettings());
            var emConfigurator = desk.Add(AsWritten(new TMEMConfiguratorSettings()));
            var beams = desk.Add(AsWritten(new Beams3DSettings()));
            foreach (ModuleSettings view in new ModuleSettings[] { configurator, emConfigurator, beams })
            {
                desk.Join(interpretation, 1, view, 0);
            }
            desk.Join(configurator, 2, statistics, 0);
            desk.Join(emConfigurator, 2, statistics, 0);
        }

        static void Tools(ModuleManagerSettings desk, LANSettings lan, InterpretationSettings interpretation, CommanderSettings commander)
        {
            var sequences = desk.Add(new SequenceCommanderSettings());
            // The default constructor sizes the window by WPF's screen parameters.
            var sender = desk.Add(new CANSenderSettings(new ModuleSettings()));
            desk.Add(AsWritten(new LogAnalyzerSettings()));
            desk.Add(new DebugRecorderSettings());
            var dataRecorder = desk.Add(new DataRecorderSettings());
            var position = desk.Add(new Sensor3DPositionSettings());
            desk.Add(new FileSplitterSettings());
            desk.Add(new VideoSettings());
            foreach (ModuleSettings view in new ModuleSettings[] { sequences, sender })
            {
                desk.Join(view, 1, commander, 2);
                desk.Join(commander, 3, view, 0);
            }
            foreach (ModuleSettings view in new ModuleSettings[] { dataRecorder, position })
            {
                desk.Join(interpretation, 1, view, 0);
                desk.Join(view, 1, commander, 2);
            }
        }

        /// <summary>
        /// Mono cannot write these classes (members of theirs name WPF types); the file holds what the program writes
        /// of any module's settings: its settings list as ModuleSettings.
        /// </summary>
        static ModuleSettings AsWritten(ModuleSettings settings) => new ModuleSettings { SettingsList = settings.SettingsList };

        /// <summary>
        /// Module assemblies and names in order, then each connection as "assembly[pin] -> assembly[pin]".
        /// </summary>
        static List<string> Shape(ModuleManagerSettings desk)
        {
            Dictionary<int, string> pins = Pins(desk);
            return desk.ModuleSettingsList.Select(s => s.AssemblyName + " " + s.SettingsList["Name"])
                .Concat(desk.ModuleConnectionList.Select(c => pins[c.DataSourceID] + " -> " + pins[c.DataSinkID])).ToList();
        }

        static Dictionary<int, string> Pins(ModuleManagerSettings desk)
        {
            Dictionary<int, string> pins = new Dictionary<int, string>();
            foreach (ModuleSettings settings in desk.ModuleSettingsList)
            {
                List<DataInterfaceInfo> infos = settings.SettingsList.TryGetValue("InterfaceInfoList", out object list) ? (List<DataInterfaceInfo>)list : new List<DataInterfaceInfo>();
                for (int i = 0; i < infos.Count; i++)
                {
                    pins[infos[i].ID] = settings.AssemblyName + "[" + i + "]";
                }
            }
            return pins;
        }

        static string Module(string pin) => Path.GetFileNameWithoutExtension(pin.Substring(1, pin.IndexOf('[') - 1));

        [Fact]
        public void EveryShippedDesktopBringsBackItsModulesAndTheirJoinedPins()
        {
            Program.IsHeadless = true;
            ErrorManager.IsHeadless = true;
            bool write = Environment.GetEnvironmentVariable("SMARTFRAME_WRITE_DESKTOPS") == "1";
            string exeFolder = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            string folder = write ? Path.GetFullPath(Path.Combine(exeFolder, "..", "..", "Desktops")) : Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            ModuleManager.Instance.LoadModuleAssemblies(exeFolder);
            bool mono = Type.GetType("Mono.Runtime") != null;
            Dictionary<string, List<string>> composed = new Dictionary<string, List<string>>();
            try
            {
                foreach (KeyValuePair<string, Func<ModuleManagerSettings>> desktop in desktops)
                {
                    SettingsManager.Instance.AppSettings.ModuleManagerSettings = desktop.Value();
                    composed[desktop.Key] = Shape(SettingsManager.Instance.AppSettings.ModuleManagerSettings);
                    Assert.True(SettingsManager.Instance.SaveDesktop(Path.Combine(folder, desktop.Key + SMSFiles.EXT_DESKTOP)), desktop.Key);
                }
                foreach (string name in desktops.Keys)
                {
                    string file = Path.Combine(write ? folder : exeFolder, name + SMSFiles.EXT_DESKTOP);
                    Assert.True(SettingsManager.Instance.LoadDesktop(file), file);
                    ModuleManagerSettings desk = SettingsManager.Instance.AppSettings.ModuleManagerSettings;
                    Assert.True(composed[name].SequenceEqual(Shape(desk)), name + ": the shipped desktop is not the one composed here; write the desktops again (see above)");
                    Dictionary<int, string> pins = Pins(desk);

                    // Hardware workers run until CloseHW; under xunit's context the test would wait for them.
                    SynchronizationContext.SetSynchronizationContext(null);
                    int known = ModuleManager.Instance.Modules.Count;
                    ModuleManager.Instance.InitModules();
                    List<SmartFrameModule> created = ModuleManager.Instance.Modules.Skip(known).ToList();
                    try
                    {
                        HashSet<string> createdNames = new HashSet<string>(created.Select(m => Path.GetFileNameWithoutExtension(((ModuleSettings)m.Settings).AssemblyName.Substring(1))));
                        foreach (ModuleSettings settings in desk.ModuleSettingsList)
                        {
                            string module = Path.GetFileNameWithoutExtension(settings.AssemblyName.Substring(1));
                            Assert.True(createdNames.Contains(module) || mono && windowsOnly.Contains(module), name + ": " + module + " not created");
                            Assert.False(string.IsNullOrEmpty(settings.Name), name + ": " + module + " has no name");
                        }
                        foreach (ModuleConnection connection in desk.ModuleConnectionList)
                        {
                            string joined = pins[connection.DataSourceID] + " -> " + pins[connection.DataSinkID];
                            if (createdNames.Contains(Module(pins[connection.DataSourceID])) && createdNames.Contains(Module(pins[connection.DataSinkID])))
                            {
                                Assert.True(ModuleManager.Instance.DataSources.TryGetValue(connection.DataSourceID, out var source), name + ": no source " + joined);
                                Assert.True(ModuleManager.Instance.DataSinks.TryGetValue(connection.DataSinkID, out var sink), name + ": no sink " + joined);
                                Assert.True(sink.DataType.IsAssignableFrom(source.DataType), name + ": " + source.DataType.Name + " into " + sink.DataType.Name + " at " + joined);
                            }
                        }
                    }
                    finally
                    {
                        foreach (SmartFrameModule module in created)
                        {
                            (module as IHWModule)?.CloseHW();
                            module.Dispose();
                            ModuleManager.Instance.Modules.Remove(module);
                        }
                    }
                }
            }
            finally
            {
                SettingsManager.Instance.AppSettings.ModuleManagerSettings.ModuleSettingsList.Clear();
                SettingsManager.Instance.AppSettings.ModuleManagerSettings.ModuleConnectionList.Clear();
                if (!write)
                {
                    Directory.Delete(folder, true);
                }
            }
        }
    }

    static class DesktopComposing
    {
        public static T Add<T>(this ModuleManagerSettings desk, T settings) where T : ModuleSettings
        {
            desk.ModuleSettingsList.Add(settings);
            return settings;
        }

        /// <summary>
        /// Joins the source pin of one module to the sink pin of another (pins by their index in the module's settings).
        /// </summary>
        public static void Join(this ModuleManagerSettings desk, ModuleSettings source, int sourcePin, ModuleSettings sink, int sinkPin)
        {
            desk.ModuleConnectionList.Add(new ModuleConnection(Info(source, sourcePin).ID, Info(sink, sinkPin).ID, ModuleConnection.ConnectionType.Data));
        }

        static DataInterfaceInfo Info(ModuleSettings settings, int pin) => ((List<DataInterfaceInfo>)settings.SettingsList["InterfaceInfoList"])[pin];
    }
}
