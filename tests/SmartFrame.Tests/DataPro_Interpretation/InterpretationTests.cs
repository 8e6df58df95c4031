/*
 * Runs the DataPro interpretation module from start to finish. Each test writes a CAN
 * specification into its own temporary folder with NORVOLINFile. Start then has the module manager
 * build the module from settings, joins a frame source to its input pin, and collects what its
 * three output pins and the log manager emit into lists. Frames go in through Push, which gives
 * every frame one fixed file time. Decoded sensor lists come back as InterpretedCANData, and under
 * the default Legacy trigger a cycle shows up as completed only once frames of the next cycle
 * arrive. Calibration tests turn on CalibrationModeOn and check the WorkParameterSets built from
 * paged messages on 0x700, and a few tests call helper classes directly without the module.
 */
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
using SmartFrame.Basic.CANSpec;
using static SmartFrame.Basic.CANSpec.SensorParameter;
using SmartFrame.Modules.DataPro.Interpretation;
using Xunit;

namespace SmartFrame.Tests.DataPro_Interpretation
{
    /// <summary>
    /// DataPro_Interpretation created from desktop settings as the module manager creates it, fed
    /// with frames through its input pin; the CAN specifications are written with NORVOLINFile.
    /// </summary>
    [Collection("App")]
    public class InterpretationTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own folder under the temp path, named by a new GUID, for its
        /// spec and log files; Dispose deletes it with everything in it.
        /// </summary>
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        /// <summary>
        /// Push raises its event; Start joins that event to the module's input pin. The tests
        /// assert right after pushing, with no waiting in between.
        /// </summary>
        readonly TDataSource<SFDataItem> frames = new TDataSource<SFDataItem>();
        /// <summary>
        /// Everything the module emits on output pin 1. InterpretedCANData is cloned as it arrives,
        /// so later frames cannot change entries already stored.
        /// </summary>
        readonly List<DataEventArgs> output = new List<DataEventArgs>();
        /// <summary>
        /// Commands from output pin 3, such as the SetCANSpecIDMapping announcement sent when the
        /// spec loads.
        /// </summary>
        readonly List<SFCommand> commands = new List<SFCommand>();
        /// <summary>
        /// Frames the module sends out on output pin 2, for example from SendWorkParameterSet.
        /// </summary>
        readonly List<SFDataItem> sent = new List<SFDataItem>();
        /// <summary>
        /// Filled by OnLog from the singleton log manager. Several tests match the message text of
        /// these entries exactly.
        /// </summary>
        readonly List<ILogEntry> log = new List<ILogEntry>();
        /// <summary>
        /// Set by Start and disposed in Dispose. A test that calls Start twice has to dispose the
        /// first module itself, because the field is overwritten.
        /// </summary>
        Modules.DataPro.Interpretation.DataPro_Interpretation module;

        /// <summary>
        /// The smallest template NORVOLINFile.Create is given here: only a file version and
        /// interface 0 set to CAN with any subtype.
        /// </summary>
        class Template : Basic.CANSpec.NORVOLINFile
        {
            public Template(int version)
            {
                // Written into the spec file; the version test uses 2050 and 2101 to check how the
                // module treats newer and out-of-range versions.
                Version = version;
                Interfaces[0] = new NORVOLINFileInterface { Type = InterfaceType.CAN, Subtype = CANSpecInterfaceSubType.ANY };
            }
        }

        /// <summary>
        /// Fixture setup runs once per test, because xUnit creates a new instance for each test;
        /// the "App" collection keeps these tests from running in parallel over this shared static
        /// state.
        /// </summary>
        public InterpretationTests()
        {
            // The headless flags are static and are set here on every run; Dispose does not reset
            // them.
            Program.IsHeadless = true;
            ErrorManager.IsHeadless = true;
            LogFileManager.IsHeadless = true;
            // The subscription is to a singleton, so Dispose must remove it; otherwise entries
            // from later tests would keep piling into this instance's list.
            LogManager.Instance.NewLogEntry += OnLog;
        }

        public void Dispose()
        {
            LogManager.Instance.NewLogEntry -= OnLog;
            // The version test switches ProgramType to Measurement; restoring SmartFrame here
            // means the next test starts as SmartFrame again.
            Program.ProgramType = Program.ProgramTypes.SmartFrame;
            module?.Dispose();
            // Recursive delete of the spec files and of any log file written into the folder.
            Directory.Delete(dir, true);
        }

        void OnLog(object sender, ILogEntry entry) => log.Add(entry);

        /// <summary>
        /// Builds a signal over whole bytes StartByte to EndByte with EndBit 7. The tests show how
        /// the scaling works: raw 1000 at resolution 0.01 gives 10, and raw 5 with offset 1 gives
        /// 4.
        /// </summary>
        static ReadSignalDefinition Signal(string name, DataType type, short startByte, short endByte, float resolution = 1f, float offset = 0f) =>
            new ReadSignalDefinition { SignalName = name, SignalAliasName = name, DataType = type, StartByte = startByte, EndByte = endByte, EndBit = 7, Resolution = resolution, Offset = offset, ListCounterUsage = ListCounterUsageType.DoNotUse };

        /// <summary>
        /// Builds a MODE_VAL signal over bytes 0 to 1 that carries LongConstant. In the ACCC test,
        /// the frame sent back starts with that constant in little-endian order: 11027 becomes 0x13
        /// 0x2B.
        /// </summary>
        static ReadSignalDefinition Mode(string name, long value) =>
            new ReadSignalDefinition { SignalName = name, SignalAliasName = name, DataType = DataType.SP_UINT16, SignalType = SignalType.MODE_VAL, StartByte = 0, EndByte = 1, EndBit = 7, LongConstant = value, Resolution = 1f, ListCounterUsage = ListCounterUsageType.DoNotUse };

        /// <summary>
        /// Builds an SP_MODE page signal over bytes 0 to 1 whose constant tells apart the messages
        /// that share one identifier. For example, a frame starting 0x49 0x75 reads as 0x7549,
        /// which is 30025.
        /// </summary>
        static ReadSignalDefinition Page(long value) =>
            new ReadSignalDefinition { SignalName = "Modsig_u16_udt_index", SignalAliasName = "", DataType = DataType.SP_MODE, StartByte = 0, EndByte = 1, EndBit = 7, LongConstant = value, Resolution = 1f, ListCounterUsage = ListCounterUsageType.DoNotUse };

        /// <summary>
        /// Each message accepts exactly one identifier, and ObjectType is stored as a short.
        /// </summary>
        static ReadMessageDefinition Message(string name, uint ident, ObjectType type, params ReadSignalDefinition[] signals) =>
            new ReadMessageDefinition { MessageName = name, MessageAliasName = name, PossibleIDs = new List<uint> { ident }, ObjectType = (short)type, SignalList = signals.ToList() };

        /// <summary>
        /// Overload that keeps the Legacy trigger mode, which cycle-based tests rely on to complete
        /// a cycle only when the next one starts.
        /// </summary>
        static ReadSensorDefinition Sensor(string name, int number, int bus, CANSpecCopyModes copyMode, params string[] flow) =>
            Sensor(name, number, bus, copyMode, ChannelTriggerMode.Legacy, flow);

        /// <summary>
        /// Each name in flow becomes its own list holding one MessageFlowElement, so the messages
        /// follow one another in the order given.
        /// </summary>
        static ReadSensorDefinition Sensor(string name, int number, int bus, CANSpecCopyModes copyMode, ChannelTriggerMode trigger, params string[] flow) =>
            new ReadSensorDefinition
            {
                SensorName = name, SensorAliasName = name, SensorNo = number, BusNo = bus, InterfaceID = 0, CopyMode = copyMode, TriggerMode = trigger, FeatureSetIDs = new List<short>(),
                FlowControlList = flow.Select(m => new List<MessageFlowElement> { new MessageFlowElement { MessageName = m } }).ToList(),
            };

        /// <summary>
        /// Builds the spec from the template, sensors and messages, writes it as NORVOLIN2 bytes
        /// and returns the full path for Start.
        /// </summary>
        string WriteSpec(string fileName, int version, IEnumerable<ReadSensorDefinition> sensors, params ReadMessageDefinition[] messages)
        {
            string path = Path.Combine(dir, fileName);
            // NORVOLINFile.Create is given the template, and its channels are then looked up by
            // sensor name in the loop below.
            var file = Basic.CANSpec.NORVOLINFile.Create(new Template(version), sensors.ToList(), messages.ToList());
            foreach (var sensor in sensors)
            {
                // Create leaves the copy mode out; the channel keeps it as the file stores it
                file.Channels[sensor.SensorName].IDOffset = new NORVOLINFileChannelIDOffset((int)sensor.IDOffset, (short)sensor.CopyMode);
            }
            // Overwrites any file of the same name in the test folder, so tests that write a spec
            // twice under the same name each get the newest contents.
            File.WriteAllBytes(path, file.WriteNORVOLIN2Byte());
            return path;
        }

        /// <summary>
        /// Sensor "Radar": header 0x500 (number of targets, cycle) and one message per target on
        /// 0x510 (object number, range in 0.01 m, speed in 0.1 m/s).
        /// </summary>
        string RadarSpec(int version = Basic.CANSpec.NORVOLINFile.CUR_SUPPORTED_VERSION, int bus = 1, CANSpecCopyModes copyMode = CANSpecCopyModes.NoCopy, ChannelTriggerMode trigger = ChannelTriggerMode.Legacy) =>
            WriteSpec("radar.norvolin", version, new[] { Sensor("Radar", 0, bus, copyMode, trigger, "Header", "Target") },
                Message("Header", 0x500, ObjectType.CONTROL, Signal("Object_Number_Of_Objects", DataType.SP_UINT8, 0, 0), Signal("Cycle", DataType.SP_UINT16, 1, 2)),
                Message("Target", 0x510, ObjectType.TARGET, Signal("Object_Number", DataType.SP_UINT8, 0, 0), Signal("Range", DataType.SP_UINT16, 1, 2, 0.01f), Signal("Speed", DataType.SP_INT16, 3, 4, 0.1f)));

        /// <summary>
        /// Desktop settings of the module (stored as plain ModuleSettings) are turned into the
        /// module by the module manager, its pins joined to a frame source and the outputs, and
        /// the module started.
        /// </summary>
        Modules.DataPro.Interpretation.DataPro_Interpretation Start(string specFile, Action<InterpretationSettings> configure = null)
        {
            // The spec path is stored under the "CANSpecificationFile" key. The configure callback
            // then changes the same settings object before its list is handed on.
            var own = new InterpretationSettings();
            own.SettingsList["CANSpecificationFile"] = specFile;
            configure?.Invoke(own);
            // Only SettingsList reaches the module manager. Whatever configure sets therefore
            // reaches the module only through this list, and the manager has to rebuild the
            // module's own settings type from it.
            var desktopSettings = new ModuleSettings { SettingsList = own.SettingsList };

            // Loads the module assemblies from the folder that holds the interpretation module, so
            // CreateModule can find the module type for these settings.
            ModuleManager.Instance.LoadModuleAssemblies(Path.GetDirectoryName(typeof(Modules.DataPro.Interpretation.DataPro_Interpretation).Assembly.Location));
            module = (Modules.DataPro.Interpretation.DataPro_Interpretation)ModuleManager.Instance.CreateModule(desktopSettings);
            // Pin 0 is the input; pins 1 to 3 are the data, sent-frame and command outputs handled
            // below.
            frames.NewDataEvent += ((DataSink)module.DataInterfaces[0]).OnNewDataEvent;
            // the module reuses its data objects for the next frames, so they are kept as they come
            ((DataSource)module.DataInterfaces[1]).NewDataEvent += (s, e) => output.Add(new DataEventArgs((e.NewData as InterpretedCANData)?.Clone() ?? e.NewData, e.SyncType));
            ((DataSource)module.DataInterfaces[2]).NewDataEvent += (s, e) => sent.Add((SFDataItem)e.NewData);
            ((DataSource)module.DataInterfaces[3]).NewDataEvent += (s, e) => commands.Add((SFCommand)e.NewData);
            // The prerequisite step runs before InitModule. The load test sees the spec command,
            // the NewCANSpecLoaded output and the updated settings as soon as Start returns.
            module.InitModulePrerequisite();
            module.InitModule();
            return module;
        }

        /// <summary>
        /// Every frame carries FileTime 3723004 ms, which is 1 h 2 min 3 s 4 ms; the log test looks
        /// for it as 01:02:03:004. DataLength is taken from the byte count given.
        /// </summary>
        void Push(int bus, uint ident, params byte[] data) =>
            frames.RaiseNewDataEvent(new DataEventArgs(new SFDataItem { CAN = bus, Ident = ident, DataLength = data.Length, Data = data, FileTime = 3723004 }, SyncType.NewData));

        /// <summary>
        /// One radar cycle: header with two targets, then target 0 (10 m, 1 m/s) and target 1
        /// (20 m, -1 m/s).
        /// </summary>
        void PushCycle(int bus, byte cycle, uint offset = 0, int targets = 2)
        {
            // Header frame: 2 targets, then Cycle as a little-endian UINT16 over bytes 1 to 2. The
            // cycle byte is the low byte, so cycle 7 reads as 7.
            Push(bus, 0x500 + offset, 2, cycle, 0);
            // Target 0: range 0x03E8 is 1000, which at 0.01 gives 10 m; speed 0x000A is 10, which
            // at 0.1 gives 1 m/s.
            Push(bus, 0x510 + offset, 0, 0xE8, 0x03, 0x0A, 0x00);
            // Target 1: range 0x07D0 is 2000, giving 20 m; speed 0xFFF6 as INT16 is -10, giving -1
            // m/s. With targets set to 1 this frame is left out, while the header still claims two
            // targets.
            if (targets > 1)
                Push(bus, 0x510 + offset, 1, 0xD0, 0x07, 0xF6, 0xFF);
        }

        /// <summary>
        /// Keeps only the sensor lists marked as completed, leaving out spec announcements and any
        /// other output.
        /// </summary>
        List<InterpretedCANData> Completed() =>
            output.Where(e => e.NewData is InterpretedCANData d && d.IsCompletedSensorList).Select(e => (InterpretedCANData)e.NewData).ToList();

        /// <summary>
        /// Formats the targets as "name=value" pairs, with " ; " between targets, so a whole target
        /// list can be compared in one string.
        /// </summary>
        static string Targets(Basic.CANSpec.Sensor sensor) =>
            string.Join(" ; ", sensor.TargetSignals.Select(t => string.Join(" ", t.Select(s => s.Name + "=" + s.Value))));

        /// <summary>
        /// Loading at start announces the spec through a command and an output, and writes the
        /// result back into the settings.
        /// </summary>
        [Fact]
        public void LoadsTheSpecAtStartAndAnnouncesIt()
        {
            string path = RadarSpec();
            var settings = (InterpretationSettings)Start(path).Settings;

            // The command carries, in order, the decoded spec, its identifier mapping and the
            // interpreter.
            var command = Assert.Single(commands, c => c.Command == SFCommandSwitch.SetCANSpecIDMapping);
            Assert.Equal("Radar", Assert.Single(command.GetParameter<InterpretedCANData>(0).SensorList).SensorName);
            Assert.IsType<NORVOLINFileMapping>(command.Parameters[1]);
            Assert.IsAssignableFrom<IDataInterpreter>(command.Parameters[2]);
            Assert.Contains(output, e => e.SyncType == SyncType.NewCANSpecLoaded && e.NewData is InterpretedCANData);
            // The settings get back the path that was found valid and the names of the loaded
            // sensors.
            Assert.Equal(path, settings.ValidCANSpecificationFile);
            Assert.Equal(new[] { "Radar" }, settings.SensorList);
        }

        [Fact]
        public void DecodesFramesOfTheSensorIntoControlAndTargetSignals()
        {
            Start(RadarSpec());
            PushCycle(1, 1);
            PushCycle(1, 2);
            PushCycle(1, 3);

            // The first completed list is cycle 1, completed only once the header of cycle 2
            // arrived.
            var cycle1 = Completed().First().SensorList[0];
            // With resolution 1 and no offset, the values keep their raw types: byte 2 for the
            // UINT8 count and ushort 1 for the UINT16 cycle.
            Assert.Equal(new object[] { (byte)2, (ushort)1 }, cycle1.ControlSignals.Select(s => s.Value));
            Assert.Equal("Object_Number=0 Range=10 Speed=1 ; Object_Number=1 Range=20 Speed=-1", Targets(cycle1));
            // After three cycles the last completed list holds cycle 2; cycle 3 stays open because
            // no further header follows.
            Assert.Equal(2, Convert.ToInt32(Completed().Last().SensorList[0].GetValue("Cycle")));
            // The file time of the frames is carried through into the completed data.
            Assert.Equal(3723004, Completed().Last().FileTime);

            // frames of other identifiers or of a bus the sensor is not on are not interpreted
            int before = output.Count;
            // 0x501 is not in the spec, and below, bus 2 is not the sensor's bus 1; neither frame
            // adds any output.
            Push(1, 0x501, 1, 2, 3);
            Push(2, 0x500, 2, 3, 0);
            Assert.Equal(before, output.Count);
        }

        [Fact]
        public void MissingTargetsOfACycleAreReportedWhenCheckingIsOn()
        {
            // WriteToLogFile turns on the completeness check that logs missing targets.
            Start(RadarSpec(), s => s.WriteToLogFile = true);
            // The header claims two targets but only target 0 follows, so the check logs one
            // missing target. The full cycle 2 adds no second message.
            PushCycle(1, 1, targets: 1);
            PushCycle(1, 2);

            Assert.Contains(log, l => l.Message == "Incomplete TargetList (1 target(s) missing ), Sensor Radar FileTime: 3723004");
            Assert.Single(log, l => l.Message.StartsWith("Incomplete TargetList"));
        }

        [Fact]
        public void TargetsAfterTwoGapsInTheObjectNumbersKeepTheirOwnEntries()
        {
            Start(RadarSpec());
            // The header claims three targets, and the object numbers 1, 3 and 4 skip 0 and 2.
            Push(1, 0x500, 3, 1, 0);
            Push(1, 0x510, 1, 0xE8, 0x03, 0x0A, 0x00);
            Push(1, 0x510, 3, 0xD0, 0x07, 0xF6, 0xFF);
            // Range 0x0BB8 is 3000, which at 0.01 gives 30 m; speed 0 gives 0.
            Push(1, 0x510, 4, 0xB8, 0x0B, 0x00, 0x00);
            PushCycle(1, 2);

            Assert.Equal("Object_Number=1 Range=10 Speed=1 ; Object_Number=3 Range=20 Speed=-1 ; Object_Number=4 Range=30 Speed=0", Targets(Completed().First().SensorList[0]));
        }

        [Fact]
        public void TheOffsetOfASignalIsTakenOffItsRawValue()
        {
            // Same radar spec, except that Cycle has offset 1 and the target message has only its
            // object number.
            Start(WriteSpec("offset.norvolin", Basic.CANSpec.NORVOLINFile.CUR_SUPPORTED_VERSION, new[] { Sensor("Radar", 0, 1, CANSpecCopyModes.NoCopy, "Header", "Target") },
                Message("Header", 0x500, ObjectType.CONTROL, Signal("Object_Number_Of_Objects", DataType.SP_UINT8, 0, 0), Signal("Cycle", DataType.SP_UINT16, 1, 2, offset: 1f)),
                Message("Target", 0x510, ObjectType.TARGET, Signal("Object_Number", DataType.SP_UINT8, 0, 0))));
            // The raw cycle 5 comes out as 5 - 1 = 4 once cycle 6 completes it.
            PushCycle(1, 5);
            PushCycle(1, 6);

            Assert.Equal(4.0, Convert.ToDouble(Completed().First().SensorList[0].GetValue("Cycle")));
        }

        [Fact]
        public void ATriggerDelayHoldsTheCyclesBack()
        {
            // With TriggerDelay 2, the first completed list appears after cycle 3 instead of after
            // cycle 2, and from then on one list completes per cycle.
            Start(RadarSpec(), s => s.TriggerDelay = 2);
            var counts = new List<int>();
            for (byte cycle = 1; cycle <= 4; cycle++)
            {
                PushCycle(1, cycle);
                counts.Add(Completed().Count);
            }
            Assert.Equal(new[] { 0, 0, 1, 2 }, counts);
            // Lists are not emitted as NewData before they are complete.
            Assert.DoesNotContain(output, e => e.SyncType == SyncType.NewData && e.NewData is InterpretedCANData d && !d.IsCompletedSensorList);
        }

        [Fact]
        public void SensorsOfBusZeroAreCopiedForEachBusTheirFramesComeFrom()
        {
            // A sensor on bus 0 with the ChannelComplete trigger.
            Start(RadarSpec(bus: 0, trigger: ChannelTriggerMode.ChannelComplete));
            // Frames arriving on bus 2 and then bus 3 create copies named Radar_2 and Radar_3,
            // placed after the original Radar.
            PushCycle(2, 1);
            PushCycle(2, 2);
            PushCycle(3, 7);

            var last = Completed().Last();
            Assert.Equal(new[] { "Radar", "Radar_2", "Radar_3" }, last.SensorList.Select(s => s.SensorName));
            // Under ChannelComplete, the single cycle 7 on bus 3 is reported as completed without
            // a following header.
            Assert.Equal(7, Convert.ToInt32(last.SensorList[2].GetValue("Cycle")));
            // Lists triggered by sensor 1, which is Radar_2, hold its last cycle, 2.
            Assert.Equal(2, Convert.ToInt32(Completed().Last(d => d.TriggeredSensorID == 1).SensorList[1].GetValue("Cycle")));
        }

        [Fact]
        public void GenericSensorSettingsCopyTheSensorWithShiftedIdentifiers()
        {
            // PerSensor reaches the spec file through the channel's IDOffset record that WriteSpec
            // sets.
            string path = RadarSpec(copyMode: CANSpecCopyModes.PerSensor);
            var settings = (InterpretationSettings)Start(path, s =>
            {
                s.EnableGenericSensorSettingsList = true;
                // One copy of sensor 0 with its identifiers shifted by 0x20. The sensor names then
                // get the suffixes _ID0 and _ID1.
                s.GenericSensorSettingsList.Add(new GenericSensorSettings { ReferenceSensor = 0, NrOfCopies = 1, IDOffset = 0x20 });
            }).Settings;

            Assert.Equal(new[] { "Radar_ID0", "Radar_ID1" }, settings.SensorList);
            // Frames on 0x520 and 0x530 are decoded into the copy at index 1, with the same values
            // as the original.
            PushCycle(1, 5, offset: 0x20);
            PushCycle(1, 6, offset: 0x20);
            var copy = Completed().Last().SensorList[1];
            Assert.Equal(5, Convert.ToInt32(copy.GetValue("Cycle")));
            Assert.Equal("Object_Number=0 Range=10 Speed=1 ; Object_Number=1 Range=20 Speed=-1", Targets(copy));
        }

        /// <summary>
        /// The search beside the program (its folder, its CANSpecs folder, DesktopFiles) needs the
        /// program's exe, which a test host does not have; the run of the program shows it.
        /// </summary>
        [Fact]
        public void AnExistingPathIsTakenAndNoOtherWhenOnlyTheDefinedPathCounts()
        {
            // An interpreter built without the module, with default settings, which returns an
            // existing path unchanged.
            string path = RadarSpec();
            var interpreter = new CANDataInterpretation(null) { Settings = new InterpretationSettings() };
            Assert.Equal(path, interpreter.getValidCANSpecFileName(path));

            // With useDefinedCSDPathOnly, and likewise with isCalibrationApp, a path that does not
            // exist gives null.
            interpreter.Settings.useDefinedCSDPathOnly = true;
            Assert.Null(interpreter.getValidCANSpecFileName(path + ".old"));
            interpreter.Settings.useDefinedCSDPathOnly = false;
            interpreter.Settings.isCalibrationApp = true;
            Assert.Null(interpreter.getValidCANSpecFileName(path + ".old"));
        }

        [Fact]
        public void NewerSpecsLoadWithAWarningAndOutOfRangeOnesAreRejected()
        {
            // Version 2050 still loads, with a warning in the log.
            var settings = (InterpretationSettings)Start(RadarSpec(2050)).Settings;
            Assert.Equal(new[] { "Radar" }, settings.SensorList);
            Assert.Contains(log, l => l.Level == SwitchLevel.Warning && l.Message.Contains("\"2050\" is a future version"));

            log.Clear();
            // The first module is disposed before Start replaces the field.
            module.Dispose();
            // Version 2101 is rejected: SensorList stays null, ValidCANSpecificationFile is the
            // empty string, and an error is logged.
            settings = (InterpretationSettings)Start(RadarSpec(2101)).Settings;
            Assert.Null(settings.SensorList);
            Assert.Equal("", settings.ValidCANSpecificationFile);
            Assert.Contains(log, l => l.Level == SwitchLevel.Error && l.Message.Contains("\"2101\" is not supported"));

            module.Dispose();
            // As a Measurement program, the same 2050 spec that loaded as SmartFrame is not
            // loaded.
            Program.ProgramType = Program.ProgramTypes.Measurement;
            settings = (InterpretationSettings)Start(RadarSpec(2050)).Settings;
            Assert.Null(settings.SensorList);
        }

        /// <summary>
        /// Calibration messages on 0x700: the task status of the processor comes as a head
        /// (30025, number of tasks) and two messages per task (30026, 30027).
        /// </summary>
        [Fact]
        public void CalibrationModeRebuildsTheTaskStatusSetFromItsMessages()
        {
            // All three messages share 0x700 and are told apart only by their page constants.
            string path = WriteSpec("cal.norvolin", 2018, new[] { Sensor("Cal", 0, 1, CANSpecCopyModes.NoCopy, "Head", "Low", "High") },
                Message("Head", 0x700, ObjectType.CONTROL, Page(30025), Signal("Number_of_Tasks", DataType.SP_UINT8, 2, 2), Signal("Output_Version", DataType.SP_UINT8, 3, 3)),
                Message("Low", 0x700, ObjectType.CONTROL, Page(30026), Signal("Object_Number", DataType.SP_UINT8, 2, 2), Signal("Nof_Data_Queue_Low", DataType.SP_UINT8, 3, 3), Signal("Error_Flag_0", DataType.SP_UINT8, 4, 4)),
                Message("High", 0x700, ObjectType.CONTROL, Page(30027), Signal("Object_Number", DataType.SP_UINT8, 2, 2), Signal("Nof_Data_Queue_High", DataType.SP_UINT8, 3, 3), Signal("Error_Flag_1", DataType.SP_UINT8, 4, 4)));
            // CalibrationModeOn makes the module build WorkParameterSets from the paged messages.
            Start(path, s => s.CalibrationModeOn = true);

            Push(1, 0x700, 0x49, 0x75, 2, 1);          // 30025: two tasks
            // 0x754A is page 30026: task 0 with low queue 5 and error flag 0 clear.
            Push(1, 0x700, 0x4A, 0x75, 0, 5, 0);       // task 0
            // 0x754B is page 30027: task 0 with high queue 6.
            Push(1, 0x700, 0x4B, 0x75, 0, 6, 0);
            Push(1, 0x700, 0x4A, 0x75, 1, 7, 1);       // task 1, error flag 0
            Push(1, 0x700, 0x4B, 0x75, 1, 8, 0);
            // A set still being gathered is not sent.
            Assert.DoesNotContain(output, e => e.SyncType == SyncType.NewWPSData);
            Push(1, 0x700, 0x49, 0x75, 2, 1);          // the next head closes the set

            // Exactly one set is sent, when the second head arrives.
            var wps = (WorkParameterSets)Assert.Single(output, e => e.SyncType == SyncType.NewWPSData).NewData;
            var tasks = wps.MeasData.GeneralStellarisTaskStatus;
            Assert.Equal(2u, tasks.u32NofTasks);
            // The low and high queue values land in task order: 5 and 7, then 6 and 8.
            Assert.Equal(new uint[] { 5, 7 }, tasks.Messages.Values.Select(m => m.u32Nof_data_Queue_low));
            Assert.Equal(new uint[] { 6, 8 }, tasks.Messages.Values.Select(m => m.u32Nof_data_Queue_high));
            Assert.Equal(1u, tasks.Messages[1].u32Errorflag_0);

            // messages of another identifier are not part of a set
            output.Clear();
            var settings = (InterpretationSettings)module.Settings;
            // The identifier is changed on the running module's settings. The heads still arrive
            // on 0x700, and no set comes out.
            settings.WorkparsetIdentifier = "0x701";
            Push(1, 0x700, 0x49, 0x75, 2, 1);
            Push(1, 0x700, 0x49, 0x75, 2, 1);
            Assert.DoesNotContain(output, e => e.SyncType == SyncType.NewWPSData);
        }

        /// <summary>
        /// A bias set: head 10000 (one message, parset 0x20) and 10001, then one bias message
        /// 10125 for chip 0, channel 1; the next head closes the set.
        /// </summary>
        [Fact]
        public void ABiasSetTakesItsValuesAtTheChipAndChannelOfItsIndexSignals()
        {
            string path = WriteSpec("bias.norvolin", 2018, new[] { Sensor("Cal", 0, 1, CANSpecCopyModes.NoCopy, "Head", "Head2", "Bias") },
                Message("Head", 0x700, ObjectType.CONTROL, Page(10000), Signal("Nof_Obj", DataType.SP_UINT8, 2, 2), Signal("Parsetnr", DataType.SP_UINT8, 3, 3)),
                Message("Head2", 0x700, ObjectType.CONTROL, Page(10001), Signal("Parset_Id", DataType.SP_UINT8, 2, 2)),
                Message("Bias", 0x700, ObjectType.CONTROL, Page(10125), Signal("Modsig_u4_chip", DataType.SP_UINT8, 2, 2), Signal("Modsig_u4_chan_index", DataType.SP_UINT8, 3, 3),
                    Signal("ai16_bias_chip0_chan1", DataType.SP_INT16, 4, 5), Signal("ai16_bias_rms_chip0_chan1", DataType.SP_INT16, 6, 7)));
            Start(path, s => s.CalibrationModeOn = true);

            // 0x2710 is page 10000: one message, parset 0x20.
            Push(1, 0x700, 0x10, 0x27, 1, 0x20);
            // 0x2711 is page 10001 with parset id 0x20.
            Push(1, 0x700, 0x11, 0x27, 0x20);
            // 0x278D is page 10125: chip 0, channel 1, bias 0x012C (300) and RMS 5, both
            // little-endian INT16.
            Push(1, 0x700, 0x8D, 0x27, 0, 1, 0x2C, 0x01, 5, 0);
            Push(1, 0x700, 0x10, 0x27, 1, 0x20);

            var wps = (WorkParameterSets)Assert.Single(output, e => e.SyncType == SyncType.NewWPSData).NewData;
            // The set is marked as a bias update, and the values sit at the chip and channel given
            // by the index signals.
            Assert.Equal(UpdateSwitchWPS.Bias, wps.UpdateSwitch);
            var channel = wps.MeasData.Chips[0].BiasChannelData[1];
            Assert.Equal(new[] { 300, 5 }, new[] { channel.Bias, channel.BiasRMS });
        }

        [Fact]
        public void ASearchedCalibrationValueIsFoundBesideRecordsOfOtherDimensions()
        {
            // The calibration data is built directly, without the module.
            var data = new CalMeasData32Bit();
            // version 3 dimensions: RxChannel 2; RxChannel 3 with TxAnt 1
            foreach (var (dimension, value) in new[] { (0x40, 7), (0x68, 9) })
            {
                // Each record uses layout version 3, and its object number is its position in the
                // list (0, then 1).
                var record = new CalMeasData32Bit.SingleDataInfoClass(3);
                record.FoundSignalsDictionary[CalMeasData32Bit.SingleDataInfoClass.ExpectedNamesV1Enum.Object_Number] = data.MeasValueList.Count;
                record.FoundSignalsDictionary[CalMeasData32Bit.SingleDataInfoClass.ExpectedNamesV1Enum.u8_DataType] = (int)CalMeasData32Bit.MeasInfoEnum.NoiseRxChan;
                record.FoundSignalsDictionary[CalMeasData32Bit.SingleDataInfoClass.ExpectedNamesV1Enum.u16_DimensionOrComponent] = dimension;
                record.FoundSignalsDictionary[CalMeasData32Bit.SingleDataInfoClass.ExpectedNamesV1Enum.i32Data] = value;
                data.MeasValueList.Add(record);
            }

            var found = new List<double>();
            string error = string.Empty;
            // Searching for RxChannel 2 has to pick the first record and skip the second, which
            // also has a TxAnt dimension.
            var searched = new Dictionary<CalMeasData32Bit.V1to2DimensionEnum, int> { { CalMeasData32Bit.V1to2DimensionEnum.RxChannel, 2 } };
            // On failure the error text filled in by reference becomes the assertion message.
            Assert.True(data.SearchMatchingData(found, searched, CalMeasData32Bit.MeasInfoEnum.NoiseRxChan, ref error), error);
            Assert.Equal(new[] { 7.0 }, found);
        }

        [Fact]
        public void ATaskWithoutErrorEntriesIsIncompleteRatherThanAFailure()
        {
            // One task is expected and one is present, but that entry holds no error entries.
            var frequency = new StellarisErrorFrequencyClass { u32NofTasks = 1 };
            frequency.TasksDict.Add(0, new StellarisErrorFrequencyClass.SingleTaskClass());
            Assert.False(frequency.bTasksComplete);
        }

        /// <summary>
        /// The error frequencies come as a head (30080, number of tasks) and a round of sixteen
        /// messages (30081 to 30096) of one task and two errors each; further rounds follow until
        /// every task is in.
        /// </summary>
        [Fact]
        public void AnErrorFrequencySetIsNotSentBeforeItsLastRound()
        {
            // Sixteen messages on pages 30081 to 30096, each with a task number and two error
            // bytes.
            var rounds = Enumerable.Range(1, 16).Select(i => Message("Tasks" + i, 0x700, ObjectType.CONTROL, Page(30080 + i),
                Signal("Task_Number", DataType.SP_UINT8, 2, 2), Signal("Error_0", DataType.SP_UINT8, 3, 3), Signal("Error_1", DataType.SP_UINT8, 4, 4))).ToList();
            string path = WriteSpec("errors.norvolin", 2018, new[] { Sensor("Cal", 0, 1, CANSpecCopyModes.NoCopy, rounds.Select(m => m.MessageName).Prepend("Head").ToArray()) },
                rounds.Prepend(Message("Head", 0x700, ObjectType.CONTROL, Page(30080), Signal("Number_of_Tasks", DataType.SP_UINT8, 2, 2))).ToArray());
            Start(path, s => s.CalibrationModeOn = true);

            // 0x7580 is page 30080, and its head announces 17 tasks.
            Push(1, 0x700, 0x80, 0x75, 17);
            for (byte task = 0; task < 16; task++)
                Push(1, 0x700, (byte)(0x81 + task), 0x75, task, 1, 2);
            Assert.DoesNotContain(output, e => e.SyncType == SyncType.NewWPSData);
        }

        [Fact]
        public void AnEditedAngleCorrectionSetIsSentBackAsFrames()
        {
            // A single ACCC2 message on page 11027 carrying Nof_Obj and a UINT16 serial id.
            string path = WriteSpec("accc.norvolin", 2018, new[] { Sensor("Cal", 0, 1, CANSpecCopyModes.NoCopy, "ACCC2") },
                Message("ACCC2", 0x700, ObjectType.CONTROL, Page(11027), Mode("Modsig_u16_udt_index", 11027), Signal("Nof_Obj", DataType.SP_UINT8, 2, 2), Signal("u16_rf_serial_id_0", DataType.SP_UINT16, 3, 4)));
            Start(path, s => s.CalibrationModeOn = true);

            // The set is built in the test and handed to the module as an ACCC update.
            var wps = new WorkParameterSets { UpdateSwitch = UpdateSwitchWPS.ACCC };
            wps.MeasData.ACCC.Nof_Obj = 3;
            wps.MeasData.ACCC.u16_rf_serial_id_0 = 0x1234;
            // With MessageOffset 2 one frame is sent, built from the ACCC2 definition.
            wps.UpdatedUDTIndices = new UpdatedUDTIndices { MessageOffset = 2 };
            module.SendWorkParameterSet(wps);

            var frame = Assert.Single(sent);
            Assert.Equal(new[] { 1, 0x700 }, new[] { frame.CAN, (int)frame.Ident });
            // The sent frame holds the page 11027 (0x13 0x2B), Nof_Obj 3, the serial 0x1234 as
            // 0x34 0x12, and zero padding up to eight bytes.
            Assert.Equal(new byte[] { 0x13, 0x2B, 3, 0x34, 0x12, 0, 0, 0 }, frame.Data);

            // a set whose messages the spec does not define sends nothing
            wps.UpdatedUDTIndices = new UpdatedUDTIndices { MessageOffset = 1 };
            module.SendWorkParameterSet(wps);
            Assert.Single(sent);
        }

        [Fact]
        public void ParameterResponsesAreHandedToTheCallback()
        {
            // The response on 0x3FB reads bytes 4 to 7 twice: once as an integer and once as an
            // IEEE 754 float.
            string path = WriteSpec("par.norvolin", 2018, new[] { Sensor("Response", 0, 1, CANSpecCopyModes.NoCopy, "Par") },
                Message("Par", 0x3FB, ObjectType.CONTROL, Signal("DeviceID", DataType.SP_UINT8, 0, 0), Signal("ParAction", DataType.SP_UINT8, 1, 1), Signal("ParNo", DataType.SP_UINT8, 2, 2),
                    Signal("ParType", DataType.SP_UINT8, 3, 3), Signal("Par_Value_as_i32", DataType.SP_INTEGER, 4, 7), Signal("Par_Value_as_float", DataType.SP_IEEE754FLOAT, 4, 7)));
            Start(path);
            // The frame is pushed twice so that the first one completes; bytes 0xFE 0xFF 0xFF 0xFF
            // read as the integer -2.
            Push(1, 0x3FB, 3, 1, 17, 0, 0xFE, 0xFF, 0xFF, 0xFF);
            Push(1, 0x3FB, 3, 1, 17, 0, 0xFE, 0xFF, 0xFF, 0xFF);

            var got = new List<string>();
            // HandleResponse passes the decoded fields to the callback and returns true.
            Assert.True(GenericDataHandler.HandleResponse(Completed().Last(), (bus, dev, action, par, type, i, f, found) => got.Add($"{bus} {dev} {action} {par} {type} {i} {found}")));
            Assert.Equal(new[] { "1 3 1 17 0 -2 1" }, got);
            // A sensor without these signals makes HandleResponse return false, and the callback
            // is never called.
            Assert.False(GenericDataHandler.HandleResponse(new Basic.CANSpec.Sensor(), (bus, dev, action, par, type, i, f, found) => got.Add("no")));
        }

        /// <summary>
        /// A software version tag (0x33 to 0x36) is under way when a software-config frame (61 to
        /// 77) of another place than the first comes in.
        /// </summary>
        [Fact]
        public void AStraySoftwareConfigFrameDuringAVersionTagIsSkipped()
        {
            var page = Page(0x33);
            // With this alias, the page signal's value 0x33 is also read into the tag's type.
            page.SignalAliasName = "u16_tag_type"; // the page number is read into the tag as well
            string path = WriteSpec("swcfg.norvolin", 2018, new[] { Sensor("Cal", 0, 1, CANSpecCopyModes.NoCopy, "Version", "Config") },
                Message("Version", 0x700, ObjectType.CONTROL, page, Signal("u16_start_pattern", DataType.SP_UINT16, 2, 3)),
                Message("Config", 0x700, ObjectType.CONTROL, Page(62)));
            Start(path, s => s.CalibrationModeOn = true);

            // A version tag frame with its start pattern, followed by a config frame on page 62
            // while the tag is still under way.
            Push(1, 0x700, 0x33, 0, 1, 2);
            Push(1, 0x700, 62, 0);
            // The assertion checks that the log holds no entry starting with "Index was out of
            // range".
            Assert.DoesNotContain(log, l => l.Message.StartsWith("Index was out of range"));
        }

        [Fact]
        public void AnInterfaceInfoWithoutPatchStageAndVariantKeepsThoseOfTheAppVersion()
        {
            // An interface info that sets only the major version.
            var info = new Basic.CANSpecUtils.RRStatus.TMInterfaceInfo();
            info.SetValue("TMModVerMajor", 3);
            var tag = new APPTM_VERSION_STATUS_TAG { Patch = 7, Stage = 'R', Variant = 2 };
            // An update from a TMInterfaceStatus result takes the major version from the info.
            tag.Update(new StatusResult<Basic.CANSpecUtils.RRStatus.IDeviceStatus>(null, InterpretationTypes.TMInterfaceStatus, null, SMSInterfaceUtils.InterfaceID.I_INTF_NONE, 0, info));

            // Patch, stage and variant keep the values the tag had before the update.
            Assert.Equal((3, 7, 'R', (byte)2), (tag.Major, tag.Patch, tag.Stage, tag.Variant));
        }

        [Fact]
        public void PolygonStatusFillsTheDeviceStatusRecord()
        {
            // Version, maximum number and a four-byte status word over bytes 2 to 5.
            string path = WriteSpec("poly.norvolin", 2018, new[] { Sensor("Polygons", 0, 1, CANSpecCopyModes.NoCopy, "Status") },
                Message("Status", 0x3F0, ObjectType.CONTROL, Signal("PolygonVersion", DataType.SP_UINT8, 0, 0), Signal("PolygonMaxNumber", DataType.SP_UINT8, 1, 1),
                    Signal("PolygonStatus_0_7", DataType.SP_UINTEGER, 2, 5)));
            Start(path);
            Push(1, 0x3F0, 2, 3, 0x0F, 0x02, 0, 0);
            // Pushed twice so that the first frame's list completes.
            Push(1, 0x3F0, 2, 3, 0x0F, 0x02, 0, 0);

            var status = new POLYGON_STATUS_TAG();
            // Update returns an empty string for this sensor and fills the status list, the valid
            // count and the V2 flag.
            Assert.Equal(string.Empty, status.Update(Completed().Last().SensorList[0]));
            Assert.Equal(new[] { PolygonStatusType.Active, PolygonStatusType.Inactive, PolygonStatusType.TempInactive }, status.Status.ToArray());
            Assert.Equal(2, status.NumberOfValid);
            Assert.True(status.SupportsPolygonsV2);
        }

        [Fact]
        public void TargetsOfTheChosenSensorAreWrittenToTheLogFile()
        {
            string logFile = Path.Combine(dir, "targets.log");
            // The log file is set before Start so the module writes its target lines into the test
            // folder.
            LogFileManager.Instance.LogFileName = logFile;
            // Only sensor 0, the radar, has its targets written.
            Start(RadarSpec(), s => { s.WriteTargetsToLogFile = true; s.WriteTargetsOfSensor = 0; });
            PushCycle(1, 1);
            PushCycle(1, 2);

            // The file time 3723004 ms appears as 01:02:03:004. Distinct drops repeated lines,
            // leaving one line per target.
            var lines = File.ReadAllLines(logFile).Where(l => l.Contains("FileTime: 01:02:03:004")).Distinct().ToList();
            Assert.Equal(2, lines.Count);
            // The second line is target 1, with its fields written as "name: value - ".
            Assert.EndsWith("Object_Number: 1 - Range: 20 - Speed: -1 - ", lines[1]);
        }
    }
}
