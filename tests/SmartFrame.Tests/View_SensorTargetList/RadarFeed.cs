using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SmartFrame.App;
using SmartFrame.App.Controls.Grid;
using SmartFrame.App.Forms;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module;
using SmartFrame.App.Settings.Module.DataPro;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using static SmartFrame.Basic.CANSpec.SensorParameter;

namespace SmartFrame.Tests.View_SensorTargetList
{
    /// <summary>
    /// Interpreted data for the view tests: a CAN specification with the sensor "Radar" (status
    /// 0x500: number of targets, cycle, sub mode; health 0x501, never sent: error flags; targets
    /// 0x510: number, range in 0.01 m, speed in 0.1 m/s, probability; channel 0x400: supply voltage in 0.01 V,
    /// temperature), DataPro_Interpretation made by the module manager from desktop settings, and
    /// views joined to its output pin.
    /// </summary>
    public sealed class RadarFeed : IDisposable
    {
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        readonly TDataSource<SFDataItem> frames = new TDataSource<SFDataItem>();
        readonly List<SmartFrameModule> modules = new List<SmartFrameModule>();
        public readonly Modules.DataPro.Interpretation.DataPro_Interpretation Interpretation;

        class Template : NORVOLINFile
        {
            public Template()
            {
                Version = CUR_SUPPORTED_VERSION;
                Interfaces[0] = new NORVOLINFileInterface { Type = InterfaceType.CAN, Subtype = CANSpecInterfaceSubType.ANY };
            }
        }

        static ReadSignalDefinition Signal(string name, DataType type, short startByte, short endByte, float resolution = 1f) =>
            new ReadSignalDefinition { SignalName = name, SignalAliasName = name, DataType = type, StartByte = startByte, EndByte = endByte, EndBit = 7, Resolution = resolution, ListCounterUsage = ListCounterUsageType.DoNotUse };

        static ReadMessageDefinition Message(string name, uint ident, ObjectType type, params ReadSignalDefinition[] signals) =>
            new ReadMessageDefinition { MessageName = name, MessageAliasName = name, PossibleIDs = new List<uint> { ident }, ObjectType = (short)type, SignalList = signals.ToList() };

        public RadarFeed()
        {
            Program.IsHeadless = true;
            ErrorManager.IsHeadless = true;
            LogFileManager.IsHeadless = true;
            var sensor = new ReadSensorDefinition
            {
                SensorName = "Radar", SensorAliasName = "Radar", SensorNo = 0, BusNo = 1, InterfaceID = 0, CopyMode = CANSpecCopyModes.NoCopy, TriggerMode = ChannelTriggerMode.Legacy, FeatureSetIDs = new List<short>(),
                FlowControlList = new[] { "Status", "Health", "Target", "Channel" }.Select(m => new List<MessageFlowElement> { new MessageFlowElement { MessageName = m } }).ToList(),
            };
            NORVOLINFile file = NORVOLINFile.Create(new Template(), new List<ReadSensorDefinition> { sensor }, new List<ReadMessageDefinition>
            {
                Message("Status", 0x500, ObjectType.CONTROL, Signal("Object_Number_Of_Objects", DataType.SP_UINT8, 0, 0), Signal("Cycle", DataType.SP_UINT16, 1, 2), Signal("Sensor_SubMode", DataType.SP_UINT8, 3, 3)),
                Message("Health", 0x501, ObjectType.CONTROL, Signal("Error_Flags", DataType.SP_UINT8, 0, 0)),
                Message("Target", 0x510, ObjectType.TARGET, Signal("Object_Number", DataType.SP_UINT8, 0, 0), Signal("Range", DataType.SP_UINT16, 1, 2, 0.01f), Signal("Speed", DataType.SP_INT16, 3, 4, 0.1f), Signal("Probability", DataType.SP_UINT8, 5, 5)),
                Message("Channel", 0x400, ObjectType.CHANNEL, Signal("Supply_Voltage", DataType.SP_UINT16, 0, 1, 0.01f), Signal("Temperature", DataType.SP_UINT8, 2, 2)),
            });
            file.Channels["Radar"].IDOffset = new NORVOLINFileChannelIDOffset(0, (short)CANSpecCopyModes.NoCopy);
            string spec = Path.Combine(dir, "radar.norvolin");
            File.WriteAllBytes(spec, file.WriteNORVOLIN2Byte());

            var settings = new InterpretationSettings();
            settings.SettingsList["CANSpecificationFile"] = spec;
            Interpretation = (Modules.DataPro.Interpretation.DataPro_Interpretation)Create(settings);
            frames.NewDataEvent += ((DataSink)Interpretation.DataInterfaces[0]).OnNewDataEvent;
        }

        /// <summary>
        /// The module of the settings as the module manager makes it from a desktop, prepared.
        /// </summary>
        public SmartFrameModule Create(ModuleSettings settings)
        {
            ModuleManager.Instance.LoadModuleAssemblies(Path.GetDirectoryName(GetType().Assembly.Location));
            SmartFrameModule module = ModuleManager.Instance.CreateModule(new ModuleSettings { SettingsList = settings.SettingsList });
            module.InitModulePrerequisite();
            modules.Add(module);
            return module;
        }

        /// <summary>
        /// A view joined with its input pin to the interpreted output, started and shown in the
        /// main window.
        /// </summary>
        public T View<T>(ModuleSettings settings, int pin = 0) where T : ViewModule
        {
            T view = (T)Create(settings);
            Join(Interpretation, 1, view, pin);
            view.InitModule();
            MainForm.Instance.Show();
            MainForm.Instance.AddViewDocked(view.Window, ((ViewSettings)view.Settings).Size, ((ViewSettings)view.Settings).Location, true);
            return view;
        }

        public static void Join(IOModule source, int sourcePin, IOModule sink, int sinkPin) =>
            ((DataSource)source.DataInterfaces[sourcePin]).NewDataEvent += ((DataSink)sink.DataInterfaces[sinkPin]).OnNewDataEvent;

        /// <summary>
        /// Starts the interpretation: it loads the specification and announces it to the views.
        /// </summary>
        public void Start() => Interpretation.InitModule();

        public void Push(uint ident, params byte[] data) =>
            frames.RaiseNewDataEvent(new DataEventArgs(Frame(ident, data), SyncType.NewData));

        /// <summary>
        /// One radar cycle: status, target 0 (10 m, 1 m/s, 80 %), target 1 (20 m, -1 m/s, 90 %) if
        /// two targets, and the channel frame (12 V, 25 + cycle degrees).
        /// </summary>
        public void Cycle(byte cycle, int targets = 2, byte subMode = 3)
        {
            foreach (SFDataItem frame in CycleFrames(cycle, targets, subMode))
                Push(frame.Ident, frame.Data);
        }

        public static IEnumerable<SFDataItem> CycleFrames(byte cycle, int targets = 2, byte subMode = 3)
        {
            yield return Frame(0x500, (byte)targets, cycle, 0, subMode);
            yield return Frame(0x510, 0, 0xE8, 0x03, 0x0A, 0x00, 80);
            if (targets > 1)
                yield return Frame(0x510, 1, 0xD0, 0x07, 0xF6, 0xFF, 90);
            yield return Frame(0x400, 0xB0, 0x04, (byte)(25 + cycle));
        }

        static SFDataItem Frame(uint ident, params byte[] data) => new SFDataItem { CAN = 1, Ident = ident, DataLength = data.Length, Data = data };

        /// <summary>
        /// The rows of a grid: the first cells of each row after the hidden placeholder column.
        /// </summary>
        public static List<string> Rows(DataGridControl2 grid, int cells = int.MaxValue) =>
            ((DataTable)grid.DataSource).Rows.Cast<DataRow>().Select(r => string.Join(" ", r.ItemArray.Skip(1).Take(cells))).ToList();

        /// <summary>
        /// Opens the grid's context menu (its items are set up on opening) and returns the item of
        /// the text or name.
        /// </summary>
        public static ToolStripItem MenuItem(DataGridControl2 grid, string text)
        {
            grid.GridContextMenu.Show(grid, new Point(5, 5));
            grid.GridContextMenu.Close();
            return grid.GridContextMenu.Items.Cast<ToolStripItem>().Single(i => i.Text == text || i.Name == text);
        }

        public void Dispose()
        {
            foreach (SmartFrameModule module in modules)
            {
                (module as ViewModule)?.Window.CloseWindow();
                module.Dispose();
            }
            Directory.Delete(dir, true);
        }
    }
}
