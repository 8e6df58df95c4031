/*
 * DataPro_Commander modules are created through the module manager and driven by SFCommands raised
 * on a shared command source. The CANData each module emits is collected in a blocking queue. An
 * optional sensor callback sees every outgoing frame and can answer by pushing UATv4 response
 * frames into a DataPro_Interpretation module, whose interpreted output is wired into the
 * commander's data pin; the commander thus gets its answers back through the same path a real
 * sensor would use. One test instead puts HW_LAN between the commander and a loopback TCP socket
 * served by a background thread. Dispose disposes every module created, then the interpretation,
 * then deletes the temporary directory holding spec files and packages.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SmartFrame.App;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module;
using SmartFrame.App.Settings.Module.DataPro;
using System.Threading.Tasks;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.View.SMSCommand;
using Xunit;

namespace SmartFrame.Tests.DataPro_Commander
{
    /// <summary>
    /// DataPro_Commander created from desktop settings as the module manager creates it; commands
    /// go in through its command pin, frames it sends are read on its CAN output pin.
    /// </summary>
    [Collection("App")]
    public class CommanderTests : IDisposable
    {
        /// <summary>
        /// A directory unique to each test instance holds the written CAN spec, interface packages
        /// and exported files; Dispose deletes it recursively.
        /// </summary>
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        /// <summary>
        /// Every module Start creates is kept here so Dispose can dispose all of them, including
        /// the second module of the export/import test.
        /// </summary>
        readonly List<Modules.DataPro.Commander.DataPro_Commander> modules = new List<Modules.DataPro.Commander.DataPro_Commander>();
        /// <summary>
        /// Each Start subscribes its module to this source, so after a second Start every command
        /// raised reaches both modules.
        /// </summary>
        readonly TDataSource<SFCommand> commands = new TDataSource<SFCommand>();
        /// <summary>
        /// Thread-safe queue of emitted frames; Frame takes from it with a timeout, while some
        /// tests enumerate it without removing anything.
        /// </summary>
        readonly BlockingCollection<CANData> frames = new BlockingCollection<CANData>();

        /// <summary>
        /// The sensor on the bus: sees each frame the commander sends and may answer at once.
        /// </summary>
        Action<CANData> sensor;

        /// <summary>
        /// The headless flags are static and are set before any module is created in the test.
        /// </summary>
        public CommanderTests()
        {
            Program.IsHeadless = true;
            ErrorManager.IsHeadless = true;
            LogFileManager.IsHeadless = true;
        }

        public void Dispose()
        {
            // Modules go first, then the interpretation that feeds them, and only then the
            // directory whose files they may still use.
            modules.ForEach(m => m.Dispose());
            interpretation?.Dispose();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// A desktop entry (plain ModuleSettings holding the commander's settings list) made into
        /// the module; a fresh one unless settings of an earlier module are given.
        /// </summary>
        Modules.DataPro.Commander.DataPro_Commander Start(ModuleSettings desktopSettings = null)
        {
            // Without given settings a new default CommanderSettings list is wrapped in plain
            // ModuleSettings, as a desktop entry would hold it.
            desktopSettings = desktopSettings ?? new ModuleSettings { SettingsList = new CommanderSettings().SettingsList };
            // The assembly folder of the commander is loaded so CreateModule can resolve the
            // module type from the settings.
            ModuleManager.Instance.LoadModuleAssemblies(Path.GetDirectoryName(typeof(Modules.DataPro.Commander.DataPro_Commander).Assembly.Location));
            var module = (Modules.DataPro.Commander.DataPro_Commander)ModuleManager.Instance.CreateModule(desktopSettings);
            modules.Add(module);
            // InitModulePrerequisite runs before InitModule, and the pins are wired only after
            // both.
            module.InitModulePrerequisite();
            module.InitModule();
            // Pin 2 is the commander's command sink, pin 1 its CAN output and pin 0 its data
            // input.
            commands.NewDataEvent += ((DataSink)module.DataInterfaces[2]).OnNewDataEvent;
            ((DataSource)module.DataInterfaces[1]).NewDataEvent += (s, e) =>
            {
                // Only CANData is queued; any other data on the output pin is ignored.
                if (e.NewData is CANData frame)
                {
                    frames.Add(frame);
                    // The sensor callback runs inside the output event, after the frame is queued,
                    // so its answer enters the interpretation while the commander is still
                    // emitting.
                    sensor?.Invoke(frame);
                }
            };
            return module;
        }

        /// <summary>
        /// DataPro_Interpretation with a CAN spec holding the sensor's UATv4 answers on the virtual
        /// bus 555: header 0x3FC (device, number of objects, CRC) and one 0x3FD per object (object
        /// number, section, parameter, value); its interpreted data goes to the commander.
        /// </summary>
        Modules.DataPro.Interpretation.DataPro_Interpretation interpretation;
        /// <summary>
        /// Frames raised here enter the interpretation's input pin 0, as frames from a bus would.
        /// </summary>
        readonly TDataSource<SFDataItem> sensorFrames = new TDataSource<SFDataItem>();

        /// <summary>
        /// A minimal NORVOLIN file with only the current version and one CAN interface;
        /// NORVOLINFile.Create fills in the sensor and messages.
        /// </summary>
        class Template : NORVOLINFile
        {
            public Template()
            {
                Version = CUR_SUPPORTED_VERSION;
                Interfaces[0] = new NORVOLINFileInterface { Type = InterfaceType.CAN, Subtype = CANSpecInterfaceSubType.ANY };
            }
        }

        /// <summary>
        /// Each signal covers whole bytes from StartByte to EndByte with EndBit 7 and resolution 1,
        /// so the interpreted value is the raw integer.
        /// </summary>
        static ReadSignalDefinition Signal(string name, DataType type, short startByte, short endByte) =>
            new ReadSignalDefinition { SignalName = name, SignalAliasName = name, DataType = type, StartByte = startByte, EndByte = endByte, EndBit = 7, Resolution = 1f, ListCounterUsage = ListCounterUsageType.DoNotUse };

        /// <summary>
        /// Each message is matched on exactly one identifier.
        /// </summary>
        static ReadMessageDefinition Message(string name, uint ident, ObjectType type, params ReadSignalDefinition[] signals) =>
            new ReadMessageDefinition { MessageName = name, MessageAliasName = name, PossibleIDs = new List<uint> { ident }, ObjectType = (short)type, SignalList = signals.ToList() };

        /// <summary>
        /// set lets a test change the interpretation settings before the module is created; bus is
        /// the bus number given to the UAT sensor, 555 unless stated.
        /// </summary>
        void StartInterpretation(Modules.DataPro.Commander.DataPro_Commander commander, Action<InterpretationSettings> set = null, short bus = 555)
        {
            // The sensor is hard-coded as a UATv4 response and its flow control expects the header
            // message, then the object message.
            var sensor = new ReadSensorDefinition
            {
                SensorName = "UAT", SensorAliasName = "UAT", SensorNo = 0, BusNo = bus, InterfaceID = 0, CopyMode = CANSpecCopyModes.NoCopy, TriggerMode = ChannelTriggerMode.ChannelComplete, HardCoded = (int)InterpretationTypes.UAT_v4_Response, FeatureSetIDs = new List<short>(),
                FlowControlList = new[] { "UatHeader", "UatObject" }.Select(m => new List<MessageFlowElement> { new MessageFlowElement { MessageName = m } }).ToList(),
            };
            // Header 0x3FC: byte 0 device, byte 1 object count, bytes 2–3 CRC. Object 0x3FD: byte
            // 0 object number, bytes 1–2 section, byte 3 parameter, bytes 4–7 value, matching what
            // Answer builds.
            var file = NORVOLINFile.Create(new Template(), new List<ReadSensorDefinition> { sensor }, new List<ReadMessageDefinition>
            {
                Message("UatHeader", 0x3FC, ObjectType.CONTROL, Signal("SourceDeviceID", DataType.SP_UINT8, 0, 0), Signal("Object_Number_Of_Objects", DataType.SP_UINT8, 1, 1), Signal("CRC", DataType.SP_UINT16, 2, 3)),
                Message("UatObject", 0x3FD, ObjectType.TARGET, Signal("Object_Number", DataType.SP_UINT8, 0, 0), Signal("UATID", DataType.SP_UINT16, 1, 2), Signal("ParNo", DataType.SP_UINT8, 3, 3), Signal("uintVal", DataType.SP_UINT32, 4, 7)),
            });
            file.Channels["UAT"].IDOffset = new NORVOLINFileChannelIDOffset(0, (short)CANSpecCopyModes.NoCopy);
            string spec = Path.Combine(dir, "uat.norvolin");
            // The spec is written to disk because the interpretation loads it by the path set
            // below.
            File.WriteAllBytes(spec, file.WriteNORVOLIN2Byte());

            var own = new InterpretationSettings();
            own.SettingsList["CANSpecificationFile"] = spec;
            set?.Invoke(own);
            // The interpretation is created from plain ModuleSettings holding its settings list,
            // the same way the commander is created.
            interpretation = (Modules.DataPro.Interpretation.DataPro_Interpretation)ModuleManager.Instance.CreateModule(new ModuleSettings { SettingsList = own.SettingsList });
            sensorFrames.NewDataEvent += ((DataSink)interpretation.DataInterfaces[0]).OnNewDataEvent;
            ((DataSource)interpretation.DataInterfaces[1]).NewDataEvent += ((DataSink)commander.DataInterfaces[0]).OnNewDataEvent;
            // Initialisation follows the wiring, with the prerequisite step first.
            interpretation.InitModulePrerequisite();
            interpretation.InitModule();
        }

        /// <summary>
        /// The sensor's answer: header and one object per (section, parameter, value).
        /// </summary>
        void Answer(byte device, params Tuple<ushort, byte, uint>[] objects)
        {
            // The header carries the device and the number of objects; the CRC bytes are left at
            // zero.
            sensorFrames.RaiseNewDataEvent(new DataEventArgs(new SFDataItem { CAN = 555, Ident = 0x3FC, DataLength = 4, Data = new byte[] { device, (byte)objects.Length, 0, 0 } }, SyncType.NewData));
            for (int i = 0; i < objects.Length; i++)
            {
                // Example: Value(300, 7, 1234) as object 0 gives 00 2C 01 07 followed by the four
                // bytes of 1234 from BitConverter (D2 04 00 00 on a little-endian machine).
                var data = new byte[] { (byte)i, (byte)objects[i].Item1, (byte)(objects[i].Item1 >> 8), objects[i].Item2 }.Concat(BitConverter.GetBytes(objects[i].Item3)).ToArray();
                sensorFrames.RaiseNewDataEvent(new DataEventArgs(new SFDataItem { CAN = 555, Ident = 0x3FD, DataLength = 8, Data = data }, SyncType.NewData));
            }
        }

        static Tuple<ushort, byte, uint> Value(ushort section, byte parameter, uint value) => Tuple.Create(section, parameter, value);

        /// <summary>
        /// Frames are shown as dash-separated hex of their first DataLength bytes, e.g.
        /// 2C-01-00-04-00-01.
        /// </summary>
        static string Hex(CANData frame) => BitConverter.ToString(frame.Data, 0, frame.DataLength);

        /// <summary>
        /// The operation goes first in the parameters and its arguments follow. The tests read
        /// Results right after the event returns: [0] success, [1] message, [3] the nested reported
        /// values.
        /// </summary>
        List<object> Manage(SMSCommandSequenceOp op, params object[] parameters)
        {
            var command = new SFCommand(SFCommandSwitch.StartManagerSwitch);
            command.Parameters.Add(op);
            command.Parameters.AddRange(parameters);
            commands.RaiseNewDataEvent(new DataEventArgs(command, SyncType.SFCommand));
            return command.Results;
        }

        /// <summary>
        /// A section 300 read reported as int32, with $CAN and $SENSORID left for the commander to
        /// resolve to a bus and device.
        /// </summary>
        static SMSCommand V4Read(string name, string parameter) =>
            new SMSCommand { CommandName = name, CANNumber = "$CAN", DeviceNumber = "$SENSORID", ParAction = "300", ParNumber = parameter, ParValue = "0", Format = DataTypes.int32, SendAsUAT = true, UATFormatVersion = UATFormatVersions.UATv3, MessageType = MessageType.ParameterRead, ParReadWrite = ReadWriteModes.ReadOnly };

        /// <summary>
        /// The values reported for the instructions sent, in the order sent, from the nested
        /// (name, mode, result) lists the commander answers with.
        /// </summary>
        static List<object> Reported(object result)
        {
            // A (UATResponse, value) pair yields its value, a (name, mode, result) triple recurses
            // into the result, and any other non-string sequence recurses into each item. Anything
            // else adds nothing. Strings are excluded because a string is itself a sequence of
            // chars.
            var list = new List<object>();
            if (result is Tuple<ParameterBatchHelperUtils.UATResponse, object> answer)
                list.Add(answer.Item2);
            else if (result is Tuple<string, ReadWriteModes, object> named)
                list.AddRange(Reported(named.Item3));
            else if (result is System.Collections.IEnumerable items && !(result is string))
                foreach (var item in items)
                    list.AddRange(Reported(item));
            return list;
        }

        /// <summary>
        /// The module's batch helper, as other modules get it: the SMSDeviceManager the commander
        /// hands out on a parameter request.
        /// </summary>
        ParameterBatchHelper BatchHelper()
        {
            // The SetParameter Get request answers with Results[0] true and Results[1] the
            // SMSDeviceManager instance.
            var command = new SFCommand(SFCommandSwitch.SetParameter);
            command.Parameters.Add(SMSModuleParameterDef.Op.Get);
            command.Parameters.Add("SMSDeviceManager");
            commands.RaiseNewDataEvent(new DataEventArgs(command, SyncType.SFCommand));
            Assert.Equal(true, command.Results[0]);
            return ((SMSDeviceManager)command.Results[1]).StatusBatch.BatchHelper;
        }

        /// <summary>
        /// An interface definition package: interface 12 (TM_A4) version 1.2.3 with a parameter
        /// section (Gain read/write, with a REST format), a status section and a command section.
        /// </summary>
        string Package()
        {
            string pkg = Directory.CreateDirectory(Path.Combine(dir, "pkg")).FullName;
            // Identifier 12 and version 1.2.3 make the store folder name T12_V1.2.3 used by Store
            // below.
            File.WriteAllText(Path.Combine(pkg, "radar.interface"), "{\"name\":\"Radar\",\"identifier\":12,\"version_major\":1,\"version_minor\":2,\"version_patch\":3,\"content\":[\"radar.param\",\"radar.status\",\"radar.command\"]}");
            // Gain is parameter 7 of section 300, a u32 with default 5. Its REST entry formats
            // values with "X" and maps HTTP 404 to a failure, which the REST test relies on.
            File.WriteAllText(Path.Combine(pkg, "radar.param"), "{\"name\":\"radar\",\"section\":300,\"parameters\":[{\"name\":\"Gain\",\"id\":7,\"type\":\"u32\",\"access\":\"rw\",\"default\":5,\"REST\":{\"format\":\"X\",\"code2response\":{\"404\":[[5]]}}},{\"name\":\"Range\",\"id\":8,\"type\":\"f32\",\"access\":\"r\"}]}");
            File.WriteAllText(Path.Combine(pkg, "radar.status"), "{\"name\":\"state\",\"section\":301,\"status\":[{\"name\":\"Temperature\",\"id\":1,\"type\":\"i16\",\"access\":\"r\"}]}");
            File.WriteAllText(Path.Combine(pkg, "radar.command"), "{\"name\":\"control\",\"section\":302,\"commands\":[{\"name\":\"Reset\",\"id\":1}]}");
            return pkg;
        }

        /// <summary>
        /// The interface store lives in an Interfaces folder resolved by FileUtil; tests delete
        /// only their version folder afterwards.
        /// </summary>
        static string Store(string name) => FileUtil.GetAbsolutePath(Path.Combine("Interfaces", name));

        /// <summary>
        /// A UATv1 read with Int format; unlike V4Read it sets no MessageType.
        /// </summary>
        static SMSCommand ReadCommand(string name, string parameter) =>
            new SMSCommand { CommandName = name, CANNumber = "$CAN", DeviceNumber = "$SENSORID", ParAction = "300", ParNumber = parameter, ParValue = "0", Format = DataTypes.Int, ParReadWrite = ReadWriteModes.ReadOnly, SendAsUAT = true, UATFormatVersion = UATFormatVersions.UATv1 };

        CANData Frame()
        {
            CANData frame;
            // Waits up to 5 s for the next emitted frame and fails with a message when none comes.
            Assert.True(frames.TryTake(out frame, 5000), "no frame on the CAN output");
            return frame;
        }

        /// <summary>
        /// A read of parameter 7 of section 300, sent as one UATv4 batch (header and two frames per
        /// instruction on ident 1019), answered by the sensor with 1234.
        /// </summary>
        [Fact]
        public void AParameterReadGoesOutAsUATFramesAndTheAnsweredValueIsReported()
        {
            var commander = Start();
            StartInterpretation(commander);
            var read = new SMSCommand { CommandName = "Gain", CANNumber = "$CAN", DeviceNumber = "$SENSORID", ParAction = "300", ParNumber = "7", ParValue = "0", Format = DataTypes.int32, SendAsUAT = true, UATFormatVersion = UATFormatVersions.UATv3, MessageType = MessageType.ParameterRead, ParReadWrite = ReadWriteModes.ReadOnly };
            // Byte 2 of each batch frame is its index (header 00, then 01, 02 …). One instruction
            // means a header plus two frames, so the sensor answers when it sees index 2, the last
            // frame of the batch.
            sensor = f => { if (f.Ident == 1019 && f.Data[2] == 2) Answer(0, Value(300, 7, 1234)); };

            var results = Manage(SMSCommandSequenceOp.Send, read);

            // Three frames are one header and the instruction's two frames, all on the spec's bus
            // 555 and ident 1019.
            var request = new[] { Frame(), Frame(), Frame() };
            Assert.All(request, f => Assert.Equal(new[] { 555, 1019 }, new[] { f.CAN, (int)f.Ident }));
            // The header starts with section 300 little-endian (2C 01) and index 00; byte 4 is the
            // device (0) and byte 5 the instruction count (1).
            Assert.StartsWith("2C-01-00-04-00-01", Hex(request[0]));
            // Index 01 carries the message type at byte 3 (03 here, 02 for a write elsewhere) and
            // parameter 07 at byte 4.
            Assert.Equal("2C-01-01-03-07-00-00-00", Hex(request[1]));
            Assert.Equal(true, results[0]);
            // Results[3] nests one entry per command sent, each holding one entry per bus, each
            // holding the (UATResponse, value) pair.
            var sent = (List<Tuple<string, ReadWriteModes, object>>)results[3];
            var perBus = (List<Tuple<string, ReadWriteModes, object>>)Assert.Single(sent).Item3;
            var answer = (Tuple<ParameterBatchHelperUtils.UATResponse, object>)Assert.Single(perBus).Item3;
            Assert.Equal(1234, answer.Item2);
            Assert.Equal(new[] { 300, 7 }, new[] { answer.Item1.Action, answer.Item1.ParNr });
        }

        /// <summary>
        /// A 20-byte HW_LAN frame: four bytes with the data length at byte 2, four ident bytes,
        /// then the data padded with zeros to 12 bytes.
        /// </summary>
        static byte[] LanFrame(uint ident, params byte[] data) =>
            new byte[] { 0, 0, (byte)data.Length, 0 }.Concat(BitConverter.GetBytes(ident)).Concat(data).Concat(new byte[12 - data.Length]).ToArray();

        /// <summary>
        /// The sensor on the other end of HW_LAN's TCP link: hears the frames (data bytes as
        /// text) and answers each UATv4 instruction of section 300, after 150 ms, with its
        /// parameter 7 (1234 until written).
        /// </summary>
        static void Sensor(System.Net.Sockets.NetworkStream stream, List<string> heard)
        {
            var frame = new byte[20];
            uint gain = 1234;
            bool write = false;
            byte device = 0;
            try
            {
                // Each pass reads exactly one 20-byte frame; r starts at 1 so the inner loop runs.
                // A read of 0 bytes leaves n below 20 and ends the thread.
                for (int n = 0; ; n = 0)
                {
                    for (int r = 1; n < 20 && r > 0; n += r)
                        r = stream.Read(frame, n, 20 - n);
                    if (n < 20)
                        return;
                    // Bytes 8–15 are the first eight data bytes, recorded as hex for the
                    // assertions on the heard list.
                    lock (heard)
                        heard.Add(BitConverter.ToString(frame, 8, 8));
                    // frame[10] is data byte 2, the batch index; the header (index 0) carries the
                    // device in data byte 4, frame[12].
                    if (frame[10] == 0)
                        device = frame[12];
                    // The instruction frame (index 1) carries the message type in data byte 3;
                    // anything but 3, the read type, counts as a write.
                    if (frame[10] == 1)
                        write = frame[11] != 3;
                    if (frame[10] == 2)
                    {
                        // The value frame (index 2) holds the written value in data bytes 4–7. The
                        // reply is a header for one object from the remembered device, then object
                        // 0 of section 300 (2C 01), parameter 7, with the current gain.
                        gain = write ? BitConverter.ToUInt32(frame, 12) : gain;
                        var answer = LanFrame(0x3FC, device, 1, 0, 0).Concat(LanFrame(0x3FD, new byte[] { 0, 0x2C, 0x01, 7 }.Concat(BitConverter.GetBytes(gain)).ToArray())).ToArray();
                        System.Threading.Thread.Sleep(150);
                        stream.Write(answer, 0, answer.Length);
                    }
                }
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// The desktop under test: HW_LAN with a sensor connected from 127.0.0.1 (channel 1),
        /// the interpretation (its sensor list puts device 3 on bus 1) with its data and command
        /// pins on the commander, the commander's frames into HW_LAN.
        /// </summary>
        [Fact]
        public void AReadAndAWriteOverHWLANReachTheSpecsDeviceOnItsChannelAndTheReadGetsTheAnswer()
        {
            // With no synchronization context, continuations posted from this thread resume on the
            // thread pool.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            // Listening on port 0 lets the system pick a free port; the probe stops again so
            // HW_LAN can listen on that port.
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            var lanSettings = new App.Settings.Module.HW.LANSettings { Port = (ushort)((System.Net.IPEndPoint)probe.LocalEndpoint).Port };
            probe.Stop();
            var commander = Start();
            var lan = (Modules.HW.LAN.HW_LAN)ModuleManager.Instance.CreateModule(lanSettings);
            // The generic sensor list puts local sensor 3 on bus 1, and the spec sensor is also
            // placed on bus 1 instead of 555.
            StartInterpretation(commander, s =>
            {
                s.EnableGenericSensorSettingsList = false;
                s.GenericSensorSettingsList.Add(new Modules.DataPro.Interpretation.GenericSensorSettings { LocalSensorIDs = { 3 }, BusAssignmentList = { { 3, 1 } } });
            }, 1);
            ((DataSource)interpretation.DataInterfaces[3]).NewDataEvent += ((DataSink)commander.DataInterfaces[2]).OnNewDataEvent;
            ((DataSource)lan.DataInterfaces[0]).NewDataEvent += ((DataSink)interpretation.DataInterfaces[0]).OnNewDataEvent;
            ((DataSource)commander.DataInterfaces[1]).NewDataEvent += ((DataSink)lan.DataInterfaces[1]).OnNewDataEvent;
            // InitModule runs again here, after the extra pins above are wired.
            interpretation.InitModule();
            lan.InitModulePrerequisite();
            lan.InitModule();
            // HW_LAN's status is listed in the HW monitor so the monitor update below knows the
            // LAN channel; the finally block removes it.
            ModuleManager.Instance.HWMonitor.HWSatusList.Add(lan.HWStatus);
            var heard = new List<string>();
            using (var client = new System.Net.Sockets.TcpClient(new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 0)))
            {
                try
                {
                    // HW_LAN must be listening before the client connects.
                    lan.OpenHW();
                    client.Connect(System.Net.IPAddress.Loopback, lanSettings.Port);
                    new System.Threading.Thread(() => Sensor(client.GetStream(), heard)) { IsBackground = true }.Start();
                    // monitoring starts once the sensor's channel holds its socket, as the user
                    // starts it after the sensor has connected
                    for (int wait = 0; wait < 50 && lan.NumberOfChannels == 0; wait++)
                        System.Threading.Thread.Sleep(20);
                    System.Threading.Thread.Sleep(200);
                    lan.StartMonitoring();
                    System.Threading.Thread.Sleep(200);
                    // the controller's timer: HW status and monitor give the connected channels
                    lan.UpdateHWStatus();
                    ModuleManager.Instance.HWMonitor.UpdateView();

                    // The sensor starts with gain 1234, so the first read reports it.
                    Assert.Equal(new object[] { 1234 }, Reported(Manage(SMSCommandSequenceOp.Send, V4Read("Gain", "7"))[3]));
                    // The write copies the read command, with value 77, type SMS_SET_REPLY and
                    // write mode.
                    var write = new SMSCommand(V4Read("Gain", "7")) { ParValue = "77", MessageType = MessageType.SMS_SET_REPLY, ParReadWrite = ReadWriteModes.Write };
                    Assert.Equal(true, Manage(SMSCommandSequenceOp.Send, write)[0]);
                    Assert.Equal(new object[] { 77 }, Reported(Manage(SMSCommandSequenceOp.Send, V4Read("Gain", "7"))[3]));

                    lock (heard)
                    {
                        // Each batch is three frames, so the first read is heard[0..2], the write
                        // heard[3..5] and the second read heard[6..8]. heard[5] is the write's
                        // value frame with 77 = 0x4D, and both headers name device 3.
                        Assert.Equal(new[] { "2C-01-01-03-07-00-00-00", "2C-01-02-00-4D-00-00-00" }, new[] { heard[1], heard[5] });
                        Assert.All(new[] { heard[0], heard[3] }, h => Assert.StartsWith("2C-01-00-04-03-01", h));
                    }
                }
                finally
                {
                    ModuleManager.Instance.HWMonitor.HWSatusList.Remove(lan.HWStatus);
                    lan.CloseHW();
                    lan.Dispose();
                }
            }
        }

        [Fact]
        public void AnUnansweredReadIsSentAgainEachRetryIntervalUntilTheTimeOut()
        {
            // No interpretation or sensor is started, so the read is never answered. A query is
            // repeated every 300 ms and given up after 1200 ms.
            var settings = (CommanderSettings)Start().Settings;
            settings.SendQueryRetryInterval = 300;
            settings.SendQueryTimeOut = 1200;

            var results = Manage(SMSCommandSequenceOp.Send, ReadCommand("Gain", "7"));

            Assert.Equal(new object[] { false, "Time out" }, results.Take(2));
            // UATv1/v2 read: three frames per attempt (parameter type 2 = read int, parameter 7,
            // device 0, four indices), the same each time
            var sent = frames.Select(Hex).ToList();
            // At least nine frames means at least three attempts of three frames each.
            Assert.True(sent.Count >= 9, string.Join(" ", sent));
            Assert.Equal(new[] { "2C-01-00-02-C2-01-13-D2", "2C-01-01-00-00-00-00-00", "2C-01-02-00-00-00-00-00" }, sent.Distinct());
        }

        [Fact]
        public void AWriteIsSentAgainUntilTheReadBackValueMatches()
        {
            var commander = Start();
            StartInterpretation(commander);
            var helper = BatchHelper();
            // The helper's timer interval is set to 200 ms.
            helper.TimerInterval = 200;
            int answers = 0;
            // The first read-back gives 6, not the 5 written, so the write must be sent again; the
            // second read-back gives 5 and ends the batch.
            sensor = f => { if (f.Ident == 1019 && f.Data[2] == 2) Answer(0, Value(300, 9, ++answers == 1 ? 6u : 5u)); };

            // Bus 555, device 0, section 300, parameter 9, value 5, as a write; the last argument
            // is -1 cast unchecked to InterfaceID.
            helper.AddUATToBatch(555, 0, 300, 9, 5, MessageType.ParameterWrite, null, 0, unchecked((SMSInterfaceUtils.InterfaceID)(-1)));
            bool timedOut;
            // StartAndWaitForBatchWithTimeOut waits up to 5000 ms for the batch.
            Assert.True(helper.StartAndWaitForBatchWithTimeOut(5000, out timedOut));

            // Exactly two answers means one repeat of the write after the mismatch.
            Assert.Equal(2, answers);
            // instruction: action 300, message type write (2), parameter 9; value 5 as int32
            Assert.Equal("2C-01-01-02-09-00-00-00", Hex(frames.ElementAt(1)));
            Assert.Equal("2C-01-02-00-05-00-00-00", Hex(frames.ElementAt(2)));
        }

        [Fact]
        public void ReadBackFloatsAreComparedToTheConfiguredNumberOfDigits()
        {
            // DigitsToCheck in the desktop settings is expected to reach the batch helper, as
            // asserted next.
            var desktop = new CommanderSettings { DigitsToCheck = 1 };
            Start(new ModuleSettings { SettingsList = desktop.SettingsList });
            var helper = BatchHelper();
            Assert.Equal(1, helper.DigitsToCheck);
            // At one digit, 1.2345 and 1.2365 are both 1.2, so the written value counts as read
            // back.
            Assert.True(helper.CheckValue(MessageType.ParameterWrite, SMSInterfaceUtils.UATDataTypes.IEEE754Float, "1.2345", 1.2365f));

            helper.DigitsToCheck = 3;
            // At three digits, 1.2345 still matches 1.2349 but no longer 1.2365.
            Assert.True(helper.CheckValue(MessageType.ParameterWrite, SMSInterfaceUtils.UATDataTypes.IEEE754Float, "1.2345", 1.2349f));
            Assert.False(helper.CheckValue(MessageType.ParameterWrite, SMSInterfaceUtils.UATDataTypes.IEEE754Float, "1.2345", 1.2365f));
            // integers are compared in the width of their type; reads are not checked
            Assert.True(helper.CheckValue(MessageType.ParameterWrite, SMSInterfaceUtils.UATDataTypes.uint8, -1, 255));
            Assert.False(helper.CheckValue(MessageType.ParameterWrite, SMSInterfaceUtils.UATDataTypes.uint16, 0x10001, 2));
            Assert.True(helper.CheckValue(MessageType.ParameterRead, SMSInterfaceUtils.UATDataTypes.IEEE754Float, "1.2345", 9f));
        }

        /// <summary>
        /// A sequence sent to device 3 of the CAN spec: its commands take the sequence's target in
        /// place of $SENSORID and go out together in one UATv4 batch.
        /// </summary>
        [Fact]
        public void ANamedSequenceIsSentToTheTargetGivenAndItsValuesReported()
        {
            var commander = Start();
            StartInterpretation(commander);
            // Two named commands are added first, because the named sequence is built from their
            // names.
            Manage(SMSCommandSequenceOp.Add, V4Read("Gain", "7"));
            Manage(SMSCommandSequenceOp.Add, V4Read("Offset", "8"));
            Manage(SMSCommandSequenceOp.AddNamedSequence, "Both", "Gain", "Offset");
            var spec = new SFCommand(SFCommandSwitch.SendCANSpec);
            // The device list passed with SendCANSpec holds the tuple (0, 555, 3), bus 555 and
            // device 3, which the named sequence is sent to below.
            spec.Parameters.AddRange(new object[] { true, null, null, new List<Tuple<int, int, int>> { Tuple.Create(0, 555, 3) } });
            commands.RaiseNewDataEvent(new DataEventArgs(spec, SyncType.SFCommand));
            // Two instructions make a header plus four frames, so the sensor answers at index 4,
            // as device 3 with values 11 and 22.
            sensor = f => { if (f.Ident == 1019 && f.Data[2] == 4) Answer(3, Value(300, 7, 11), Value(300, 8, 22)); };

            // The target's device 3 takes the place of $SENSORID in both commands, while $CAN
            // stays to be resolved.
            var results = Manage(SMSCommandSequenceOp.SendNamedSequence, "Both", new SMSCommandTarget("$CAN", "3"));

            Assert.Equal(true, results[0]);
            Assert.Equal(new object[] { 11, 22 }, Reported(results[3]));
            // The single batch's header names device 3 at byte 4 and two instructions at byte 5.
            Assert.StartsWith("2C-01-00-04-03-02", Hex(frames.First()));
        }

        /// <summary>
        /// 2004/40 of the 5 layout, sent to a UMRR-A4 whose user interface 12 is at 5.1, takes
        /// its 5.1 place 2054/15.
        /// </summary>
        [Fact]
        public void AVersion5AddressIsMovedToItsPlaceForAVersion51Device()
        {
            Start();
            var command = new SFCommand(SFCommandSwitch.SetParameter);
            command.Parameters.Add(SMSModuleParameterDef.Op.Get);
            command.Parameters.Add("SMSDeviceManager");
            commands.RaiseNewDataEvent(new DataEventArgs(command, SyncType.SFCommand));
            var manager = (SMSDeviceManager)command.Results[1];
            // The key makes the manager create a device through Foster; finally removes it again
            // so the manager holds no test device afterwards.
            const int key = 55502;
            try
            {
                // Foster registered IVersionDeviceSupport as the device's SW info, so the cast
                // gives the object whose user interface status is set next.
                var sw = (IVersionDeviceSupport)manager.GetValidDeviceData(new Foster(), key).SWInfo();
                sw.UserIfcStatus = new Modules.DataPro.Interpretation.USERIFC_STATUS_TAG { IfcID = 12, IfcMajorVersion = 5, IfcMinorVersion = 1, InitializedFields = 7 };
                int section = 2004, parNo = 40;
                ushort index0 = 0, index1 = 0;

                // The section and parameter are passed by ref and rewritten in place to the
                // address for the device's interface version.
                Assert.True(CommandVersionUtils.AdjustParCallParameter(ref section, ref parNo, ref index0, ref index1, SMSInterfaceUtils.InterfaceID.ifcTM_A4, 500, sw));
                Assert.Equal(new[] { 2054, 15 }, new[] { section, parNo });
            }
            finally
            {
                manager.ResetDeviceData(new List<int> { key });
            }
        }

        /// <summary>
        /// With inactive buses ignored, a command for bus 1, known to the HW monitor but holding
        /// no device of the CAN spec, still goes out there.
        /// </summary>
        [Fact]
        public void ACommandForABusWithoutActiveDevicesIsSentWhenInactiveBusesAreIgnored()
        {
            var commander = Start();
            StartInterpretation(commander);
            var settings = (CommanderSettings)commander.Settings;
            // IgnoreInactiveBus is switched on, and queries time out after 300 ms so the
            // unanswered read ends quickly.
            settings.IgnoreInactiveBus = true;
            settings.SendQueryTimeOut = 300;
            var hw = new App.Module.HW.HWStatus();
            // Bus 1 becomes known to the HW monitor only through this status, which is removed
            // again in finally.
            hw.AddCANBus(1, "CAN1");
            ModuleManager.Instance.HWMonitor.HWSatusList.Add(hw);
            try
            {
                ModuleManager.Instance.HWMonitor.UpdateView();
                // $CAN(1) and device 3 address bus 1, where the CAN spec (on bus 555) holds no
                // device.
                Manage(SMSCommandSequenceOp.Send, new SMSCommand(ReadCommand("Gain", "7")) { CANNumber = "$CAN(1)", DeviceNumber = "3" });
            }
            finally
            {
                ModuleManager.Instance.HWMonitor.HWSatusList.Remove(hw);
                ModuleManager.Instance.HWMonitor.UpdateView();
            }

            Assert.Equal(1, Frame().CAN);
        }

        [Fact]
        public void ANumberSentAsAnotherTypeKeepsItsValue()
        {
            // The integer 5 converted for a float parameter comes back as 5.0.
            Assert.Equal(5.0, CommandVersionUtils.AdjustParameterType(5, DataTypes.Int, DataTypes.IEEE754Float));
        }

        [Fact]
        public void NamesAreUniqueAndCommandsInUseCannotBeRemoved()
        {
            var settings = (CommanderSettings)Start().Settings;
            Manage(SMSCommandSequenceOp.Add, ReadCommand("Gain", "7"));
            Manage(SMSCommandSequenceOp.AddNamedSequence, "Both", "Gain");

            // A second command under an existing name is refused and the first keeps its parameter
            // 7.
            Assert.Equal(false, Manage(SMSCommandSequenceOp.Add, ReadCommand("Gain", "9"))[0]);
            Assert.Equal("7", settings.NamedCommands["Gain"].ParNumber);
            // A command cannot take the name of a sequence either.
            Assert.Equal(false, Manage(SMSCommandSequenceOp.Add, ReadCommand("Both", "9"))[0]);
            // A sequence naming an unknown command is refused as a whole, so Other is not defined
            // at all.
            Assert.Equal(false, Manage(SMSCommandSequenceOp.AddNamedSequence, "Other", "Gain", "Missing")[0]);
            Assert.False(settings.NameDefined("Other"));
            Assert.Equal(new object[] { false, "Command Gain is used in a sequence" }, Manage(SMSCommandSequenceOp.Remove, "Gain"));

            // a command given to a sequence without a name is kept privately for it and goes with it
            Assert.Equal(true, Manage(SMSCommandSequenceOp.AddNamedSequence, "Private", new SMSCommand(ReadCommand(null, "5")) { CommandName = "" })[0]);
            Assert.Equal("5", settings.NamedCommands["##Private.0"].ParNumber);
            // The command list names only Gain: neither the sequence nor its private command is
            // listed.
            Assert.Equal(new[] { "Gain" }, (List<string>)Manage(SMSCommandSequenceOp.NamedCommand)[1]);
            // Removing the sequence also removes its private command.
            Assert.Equal(true, Manage(SMSCommandSequenceOp.RemoveNamedSequence, "Private")[0]);
            Assert.False(settings.NameDefined("##Private.0"));
        }

        [Fact]
        public void ASequenceCannotAddACommandUnderANameAlreadyUsed()
        {
            var settings = (CommanderSettings)Start().Settings;
            Manage(SMSCommandSequenceOp.Add, ReadCommand("Gain", "7"));

            // A command given inline to a sequence is refused when its name is taken, and the
            // existing Gain is left as it was.
            Assert.Equal(false, Manage(SMSCommandSequenceOp.AddNamedSequence, "Both", ReadCommand("Gain", "9"))[0]);
            Assert.Equal("7", settings.NamedCommands["Gain"].ParNumber);
        }

        [Fact]
        public void AFloatWriteReportsTheValueWritten()
        {
            var commander = Start();
            StartInterpretation(commander);
            ((CommanderSettings)commander.Settings).SendQueryTimeOut = 1000;
            // 0x3FC00000 is the IEEE 754 single-precision bit pattern of 1.5.
            sensor = f => { if (f.Ident == 1019 && f.Data[2] == 2) Answer(0, Value(300, 7, 0x3FC00000)); };
            var write = new SMSCommand(V4Read("Gain", "7")) { ParValue = "1.5", Format = DataTypes.IEEE754Float, MessageType = MessageType.SMS_SET_REPLY, ParReadWrite = ReadWriteModes.Write };

            // The reported value is the float 1.5, not the raw integer the sensor sent.
            Assert.Equal(new object[] { 1.5f }, Reported(Manage(SMSCommandSequenceOp.Send, write)[3]));
        }

        [Fact]
        public void InterfaceDefinitionsAreRegisteredIntoTheStoreAndTheirSignaturesLookedUpPerDevice()
        {
            string pkg = Package();
            try
            {
                // Registering copies the package into the store folder, with the interface file
                // kept as Main.interface, and adds section 300 and Gain to the section and REST
                // databases.
                Assert.True(InterfaceCommander.Instance.RegisterInterfaces(pkg));

                Assert.True(File.Exists(Path.Combine(Store("T12_V1.2.3"), "Main.interface")));
                Assert.True(File.Exists(Path.Combine(Store("T12_V1.2.3"), "radar.param")));
                Assert.Contains("\"300\"", File.ReadAllText(Store("SectionDB.dat")));
                Assert.Contains("Gain", File.ReadAllText(Store("RESTDB.dat")));

                var ifc = SMSInterfaceUtils.InterfaceParse(SMSInterfaceUtils.GetDefinitions(Path.Combine(pkg, "radar.interface")));
                // The parameter is parsed straight from the package to get the signature the store
                // lookup must match.
                var gain = (SMSInterfaceUtils.ParamDefinition)SMSInterfaceUtils.Parse<SMSInterfaceUtils.ParamDefinition>(ifc, SMSInterfaceUtils.paramParse, "parameters", SMSInterfaceUtils.GetDefinitions(Path.Combine(pkg, "radar.param")))[0];
                // Device 41 is registered with interface TM_A4 at exactly the package's version
                // 1.2.3.
                InterfaceCommander.Instance.RegisterDevice(41, SMSInterfaceUtils.InterfaceID.ifcTM_A4, new VERSION_STATUS_TAG { Major = 1, Minor = 2, Patch = 3 });
                var values = InterfaceCommander.Instance.GetSignature(41, 300, 7).Value;
                Assert.Equal(gain.GetSignature(), values.Signature);
                // The package's u32 type becomes INSTR_U32.
                Assert.Equal((byte)SMSInterfaceUtils.DataTypes.INSTR_U32, values.DataType);
                // another major version of the device knows nothing of it
                InterfaceCommander.Instance.RegisterDevice(42, SMSInterfaceUtils.InterfaceID.ifcTM_A4, new VERSION_STATUS_TAG { Major = 2 });
                Assert.Null(InterfaceCommander.Instance.GetSignature(42, 300, 7));
            }
            finally
            {
                Directory.Delete(Store("T12_V1.2.3"), true);
            }
        }

        [Fact]
        public void InterfaceDefinitionsAreImportedAsNamedCommands()
        {
            var settings = (CommanderSettings)Start().Settings;

            // Importing the .interface file succeeds with an empty message.
            Assert.Equal(new object[] { true, string.Empty }, Manage(SMSCommandSequenceOp.ImportSequencesFromFile, Path.Combine(Package(), "radar.interface")));

            // Parameters and status entries are named name|section|interface id; commands keep
            // their bare name.
            Assert.Equal(new[] { "Gain|300|12", "Range|300|12", "Reset", "Temperature|301|12" }, settings.NamedCommands.Keys.OrderBy(k => k));
            var gain = settings.NamedCommands["Gain|300|12"];
            // The parameter's default 5 becomes the command's value.
            Assert.Equal(new[] { "300", "7", "5" }, new[] { gain.ParAction, gain.ParNumber, gain.ParValue });
            Assert.Equal(UATFormatVersions.UATv3, gain.UATFormatVersion);
            // Access rw gives ParameterWriteRead and access r gives ParameterRead; a command
            // becomes SMS_SET with a fixed value.
            Assert.Equal(MessageType.ParameterWriteRead, gain.MessageType);
            Assert.Equal(DataTypes.uint32, gain.Format);
            Assert.Equal(MessageType.ParameterRead, settings.NamedCommands["Range|300|12"].MessageType);
            Assert.Equal(MessageType.SMS_SET, settings.NamedCommands["Reset"].MessageType);
            Assert.True(settings.NamedCommands["Reset"].ValueFixed);
            // A missing file makes the import fail.
            Assert.Equal(false, Manage(SMSCommandSequenceOp.ImportSequencesFromFile, Path.Combine(dir, "missing.scf"))[0]);
        }

        /// <summary>
        /// Bus 43 is a REST device of interface 12 version 1.2.3: a port-46 parameter request goes
        /// out as a REST message with the value in JSON; REST answers come back as port-46 data
        /// holding the instructions that failed.
        /// </summary>
        [Fact]
        public void PortMessagesAreMappedToRESTJsonAndRESTAnswersBack()
        {
            Start();
            Assert.True(InterfaceCommander.Instance.RegisterInterfaces(Package()));
            try
            {
                // The store folder is deleted in finally even when an assertion fails.
                SendsAndParses();
            }
            finally
            {
                Directory.Delete(Store("T12_V1.2.3"), true);
            }
        }

        void SendsAndParses()
        {
            // Channel 43 is registered for REST messages, and Results then holds just true.
            var register = new SFCommand(SFCommandSwitch.RegisterProtocol);
            register.Parameters.AddRange(new object[] { 43, (int)ApplicationProtocolType.RESTMsg });
            commands.RaiseNewDataEvent(new DataEventArgs(register, SyncType.SFCommand));
            Assert.Equal(new object[] { true }, register.Results);
            InterfaceCommander.Instance.RegisterDevice(43, SMSInterfaceUtils.InterfaceID.ifcTM_A4, new VERSION_STATUS_TAG { Major = 1, Minor = 2, Patch = 3 });

            var read = new App.Module.IO.Protocol.InstructionBody { Request = SMSInterfaceUtils.RequestTypes.Param_Get_Parameter, Section = 300, ID = 7 };
            // The request carries the value 5 as a u32 instruction.
            read.SetValue(5u, SMSInterfaceUtils.DataTypes.INSTR_U32);
            var header = App.Module.IO.Protocol.PortDataProtocolHeader.Create(null);
            header.MajorVersion = 2;
            header.PortID = 46;
            var body = App.Module.IO.Protocol.PortDataProtocolBody_046.Create(2, false, new List<App.Module.IO.Protocol.InstructionBody> { read });
            // TotalSize is the header length plus the body payload, which also sizes the
            // PortDataItem.
            header.TotalSize = header.ExpectedHeaderLength + (uint)body.Payload.Count;
            var port = new PortDataItem((int)header.TotalSize) { Data = new App.Module.IO.Protocol.ProtocolMessage(header, body).convertToByteList(false, false).ToArray(), PortID = 46, CAN = 43 };

            // One port message gives exactly one REST message: a POST to section radar, named
            // after the parameter file, on channel 43.
            var rest = Assert.Single(RESTManager.GetRESTMessage(port));
            Assert.Equal(new object[] { Basic.HttpClient.Interfaces.RequestType.POST_ASYNC, "radar", 43 }, new object[] { rest.Header.Type, rest.Header.Section, rest.Header.Channel });
            // The value is written in the REST format X as 0x00000005.
            Assert.Equal("{\"Gain\":\"0x00000005\"}", ((App.Module.IO.Protocol.RESTProtocolBody)rest.Body).Content);

            App.Module.IO.RESTProtocolAdapter.RESTProtocolMessage Answer(ushort status, string json)
            {
                var h = App.Module.IO.Protocol.RESTProtocolHeader.Create(null);
                h.Section = "radar";
                h.Channel = 43;
                h.Result = status;
                return App.Module.IO.RESTProtocolAdapter.RESTProtocolMessage.Create(h, App.Module.IO.Protocol.RESTProtocolBody.Create(json));
            }
            // The answer is turned back into port-46 data, and only instruction 7's responses are
            // collected, so an empty result means no failure.
            SMSInterfaceUtils.Responses[] Failed(App.Module.IO.RESTProtocolAdapter.RESTProtocolMessage answer) =>
                RESTManager.GetSFData(answer).SelectMany(d => App.Module.IO.Protocol.PortDataProtocolMessage_046.Create(d).Body.Instructions).Where(i => i.ID == 7).Select(i => i.Response).ToArray();

            // A parseable value under status 200 fails nothing, while a blank value fails as a
            // type error.
            Assert.Empty(Failed(Answer(200, "{\"Gain\":\"0x2A\"}")));
            Assert.Equal(new[] { SMSInterfaceUtils.Responses.Err_Type }, Failed(Answer(200, "{\"Gain\":\" \"}")));
            // HTTP codes the definition maps fail the instruction as a procedural error, others as not supported
            Assert.Equal(new[] { SMSInterfaceUtils.Responses.Err_Request }, Failed(Answer(404, null)));
            Assert.Equal(new[] { SMSInterfaceUtils.Responses.Err_ID }, Failed(Answer(500, null)));
        }

        /// <summary>
        /// A sensor position setup sent to device 3 on the virtual bus: three frames on ident
        /// 0x3A3, sub-ID in the top four bits, values in 1/100 (angles below zero taken + 360),
        /// values not given sent as all ones.
        /// </summary>
        [Fact]
        public void ASensorPositionSetupGoesOutAsThreeFramesWithThePackedValues()
        {
            Start();
            var command = new SFCommand(SFCommandSwitch.SendSMS);
            // The SMSCommand gives only a name, the bus name virtual and device 3; the values come
            // from the dictionary.
            command.Parameters.Add(new SMSCommand { CommandName = "Setup", CANNumber = "virtual", DeviceNumber = "3" });
            command.Parameters.Add(new Dictionary<CommandUtil.SensorPositionSetupValues, float>
            {
                { CommandUtil.SensorPositionSetupValues.RefPointDistX, 1.5f },
                { CommandUtil.SensorPositionSetupValues.COGY, -0.25f },
                { CommandUtil.SensorPositionSetupValues.HorAperture, -10f },
                { CommandUtil.SensorPositionSetupValues.RollAngle, 1.25f },
                { CommandUtil.SensorPositionSetupValues.Mount_Radar_Angel_INThorizonPlane, 90f },
            });
            commands.RaiseNewDataEvent(new DataEventArgs(command, SyncType.SFCommand));

            Assert.Equal(new object[] { true }, command.Results);
            // The last byte of each frame carries the sub-ID in its top four bits: 00, 10 and 20
            // for sub-IDs 0, 1 and 2.
            var sent = new[] { Frame(), Frame(), Frame() };
            // The bus name virtual is sent on bus 555.
            Assert.All(sent, f => Assert.Equal(new[] { 555, 0x3A3, 8 }, new[] { f.CAN, (int)f.Ident, f.DataLength }));
            // 0: RefPointDistX 150 << 8, COGY 25 << 32 with its sign bit 55
            Assert.Equal("00-96-00-00-19-00-80-00", Hex(sent[0]));
            // 1: MountingPointDistZ not given, HorAperture 350.00 << 24, VerAperture not given
            Assert.Equal("FF-FF-01-B8-88-FF-FF-10", Hex(sent[1]));
            // 2: RollAngle 125, COGX not given, mounting angle 90 << 40
            Assert.Equal("7D-00-FF-FF-01-5A-00-20", Hex(sent[2]));
        }

        /// <summary>
        /// The device the commander tracks: a UMRR-A4 on the virtual bus, prepared with its
        /// version support.
        /// </summary>
        class Foster : IDeviceFoster
        {
            /// <summary>
            /// The prepared device sits on bus 555 as device 0, a UMRR-A4. One
            /// IVersionDeviceSupport serves as both its SW info and its version interface, and the
            /// status is then set to UserIfcSet.
            /// </summary>
            public DeviceProxy Prepare(DeviceProxySetter device)
            {
                device.BusNr = 555;
                device.DeviceID = 0;
                device.UnitType = UnitType.UMRR_A4;
                var version = new IVersionDeviceSupport(device.Proxy);
                device.Proxy.AddIfc<IDeviceSWInfo>(version);
                device.Proxy.AddIfc<IVersionDevice>(version);
                device.Set(this, DeviceProxy.Status.UserIfcSet);
                return device.Proxy;
            }
            /// <summary>
            /// The remaining members leave the device, its list and its HW data unchanged and use
            /// the default request data type.
            /// </summary>
            public DeviceProxy Replanish(DeviceProxySetter device) => device.Proxy;
            public ICollection<int> AdjustDeviceList(IEnumerable<int> devices) => devices.ToList();
            public ICollection<int> UpdateHWData(Dictionary<int, DeviceProxy> proxies) => proxies.Keys;
            public Type GetRequestData(IDeviceSWInfo swInfo, InterpretationTypes type, ref int bit) => StatusBatchHelper.GetDefaultRequestDataType(type);
        }

        /// <summary>
        /// Status polling: the base interface info request goes out as UATv4 status queries of
        /// section 3042 (parameters 20 and 21, the ID counting as known), the sensor's answer
        /// becomes the device's base interface version.
        /// </summary>
        [Fact]
        public void ADeviceStatusRequestIsQueriedAndTheAnswerSetsTheDeviceVersion()
        {
            var commander = Start();
            StartInterpretation(commander);
            // The manager is fetched with the same SetParameter Get request that BatchHelper uses.
            var manager = (SMSDeviceManager)((Func<object>)(() =>
            {
                var command = new SFCommand(SFCommandSwitch.SetParameter);
                command.Parameters.Add(SMSModuleParameterDef.Op.Get);
                command.Parameters.Add("SMSDeviceManager");
                commands.RaiseNewDataEvent(new DataEventArgs(command, SyncType.SFCommand));
                return command.Results[1];
            }))();
            const int key = 55501;
            var foster = new Foster();
            try
            {
                var device = manager.GetValidDeviceData(foster, key);
                var sw = device.SWInfo();
                // A new device has no valid base interface yet.
                Assert.False(sw.ValidBaseDevice);
                var type = InterpretationTypes.BASE_INTERFACE_INFO;
                // Queries already initialized on the device are cleared from the default update
                // mask, so only missing ones are requested.
                var mask = CalcUtil.ResetMask(StatusBatchHelper.GetDefaultUpdateMask(type), device.GetMaskOfInitializedQueries(type));
                var request = new Modules.DataPro.Interpretation.StatusRequest(sw, type, typeof(Basic.CANSpecUtils.RRStatus.BaseInterfaceInfo), SMSInterfaceUtils.InterfaceID.I_INTF_NMT_INIT, 100, mask);
                // Two instructions make the sensor answer at index 4, with 2 and 5 for parameters
                // 20 and 21 of section 3042.
                sensor = f => { if (f.Ident == 1019 && f.Data[2] == 4) Answer(0, Value(3042, 20, 2), Value(3042, 21, 5)); };

                Assert.True(manager.StatusBatch.UpdateRequests(new[] { request }));
                // The answers are applied to the device stored under the key, which sets its base
                // interface version.
                SMSDeviceManager.UpdateRequestResults(new Dictionary<int, DeviceProxy> { { key, device } }, new Dictionary<Modules.DataPro.Interpretation.StatusRequest, int> { { request, key } });

                Assert.Equal(new[] { 2, 5 }, new[] { sw.BaseIfcMajorVersion.Value, sw.BaseIfcMinorVersion.Value });
                Assert.True(sw.ValidBaseDevice);
                // header: action 3042, device 0, two instructions; each: status (1), parameter, uint32 (14)
                var sent = frames.Take(5).Select(Hex).ToList();
                // Section 3042 is 0x0BE2, sent little-endian as E2-0B; byte 5 counts the two
                // instructions.
                Assert.StartsWith("E2-0B-00-04-00-02", sent[0]);
                Assert.Equal(new[] { "E2-0B-01-01-14-00-00-00", "E2-0B-02-0E-00-00-00-00", "E2-0B-03-01-15-00-00-00", "E2-0B-04-0E-00-00-00-00" }, sent.Skip(1));
            }
            finally
            {
                manager.ResetDeviceData(new List<int> { key });
            }
        }

        [Fact]
        public void NamedCommandsAndSequencesAreExportedToAnScfFileAndImportedIntoAFreshDesktop()
        {
            Start();
            Assert.Equal(new object[] { true, string.Empty }, Manage(SMSCommandSequenceOp.Add, ReadCommand("Gain", "7")));
            Assert.Equal(new object[] { true, string.Empty }, Manage(SMSCommandSequenceOp.Add, ReadCommand("Offset", "8")));
            Assert.Equal(new object[] { true, string.Empty }, Manage(SMSCommandSequenceOp.AddNamedSequence, "Both", "Gain", "Offset"));

            string file = Path.Combine(dir, "commands" + Modules.DataPro.Commander.DataPro_Commander.scfExt);
            // Only the sequence Both is exported; the commands it uses go into the file with it.
            Assert.Equal(new object[] { true, string.Empty }, Manage(SMSCommandSequenceOp.ExportSequencesToFile, file, new List<string> { "Both" }));

            // The second module also listens on the shared command source, so the import below
            // reaches both modules.
            var fresh = Start();
            Assert.Equal(new object[] { true, string.Empty }, Manage(SMSCommandSequenceOp.ImportSequencesFromFile, file));
            var settings = (CommanderSettings)fresh.Settings;
            // The fresh module's settings hold exactly the two imported commands, and the sequence
            // keeps their order.
            Assert.Equal(new[] { "Gain", "Offset" }, settings.NamedCommands.Keys.OrderBy(k => k));
            Assert.Equal("8", settings.NamedCommands["Offset"].ParNumber);
            Assert.Equal(new[] { "Gain", "Offset" }, settings.NamedSequences["Both"].Commands.Select(c => c.CommandName));
        }
    }
}
