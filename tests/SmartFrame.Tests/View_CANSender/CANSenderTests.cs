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
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.View.SequenceCommander;
using SmartFrame.Modules.View.SMSCommand;
using Xunit;

namespace SmartFrame.Tests.View_CANSender
{
    /// <summary>
    /// The CAN sender's commander side below its WPF screen (which Mono cannot show): the view base
    /// View_SequenceCommander with the CAN sender's settings and a plain form, its command pins
    /// joined to DataPro_Commander made by the module manager; frames are read on the commander's
    /// CAN output.
    /// </summary>
    [Collection("App")]
    public class CANSenderTests : IDisposable
    {
        internal class PlainForm : SequenceCommanderBaseForm
        {
            public readonly List<Tuple<object, string>> Notes = new List<Tuple<object, string>>();
            public override object Settings { get; set; }
            public override void NotifyPropertyChanged(object sender, string info) => Notes.Add(Tuple.Create(sender, info));
        }

        /// <summary>
        /// The CAN sender's view base; sends are built as View_CANSender.sendNamedCommand builds
        /// them (command, target, the caller's mode).
        /// </summary>
        internal class Sender : View_SequenceCommander<CANSenderSettings, PlainForm>
        {
            public Sender() : base(new PlainForm()) { }
            public PlainForm Form => form;
            public override bool sendNamedCommand(object o, SMSCommandTarget target, SMSRWModeForCommander rwMode, object ParValue, int? newTO = null) =>
                SendQuery(SMSCommandSequenceOp.SendNamedCommand, new List<object> { o, target, rwMode }).Item1;
            public override IList<string> getSequenceList() => throw new NotImplementedException();
            public override SMSCommandSequence getNamedSequence(string name) => throw new NotImplementedException();
            public override bool updateNamedSequence(SMSCommandSequence seq, bool isNew) => throw new NotImplementedException();
            public override bool removeNamedSequence(string name) => throw new NotImplementedException();
            public override bool sendNamedSequence(object o, SMSCommandTarget target, SMSRWModeForCommander rwMode, List<object> ParValues, int? newTO = null) => throw new NotImplementedException();
        }

        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        readonly List<IDisposable> modules = new List<IDisposable>();
        internal readonly BlockingCollection<CANData> Frames = new BlockingCollection<CANData>();

        public CANSenderTests()
        {
            Program.IsHeadless = true;
            ErrorManager.IsHeadless = true;
            LogFileManager.IsHeadless = true;
        }

        public void Dispose()
        {
            modules.ForEach(m => m.Dispose());
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// A fresh commander and a sender view joined to it: view output to commander command
        /// input, commander command output to view input.
        /// </summary>
        internal Sender Start()
        {
            ModuleManager.Instance.LoadModuleAssemblies(Path.GetDirectoryName(typeof(Modules.DataPro.Commander.DataPro_Commander).Assembly.Location));
            var commander = (Modules.DataPro.Commander.DataPro_Commander)ModuleManager.Instance.CreateModule(new ModuleSettings { SettingsList = new CommanderSettings().SettingsList });
            modules.Add(commander);
            commander.InitModulePrerequisite();
            commander.InitModule();
            ((DataSource)commander.DataInterfaces[1]).NewDataEvent += (s, e) => { if (e.NewData is CANData frame) Frames.Add(frame); };
            // the loaded CAN specification names device 3 on the virtual bus 555
            var spec = new SFCommand(SFCommandSwitch.SendCANSpec);
            spec.Parameters.AddRange(new object[] { true, null, null, new List<Tuple<int, int, int>> { Tuple.Create(0, 555, 3) } });
            ((DataSink)commander.DataInterfaces[2]).OnNewDataEvent(this, new DataEventArgs(spec, SyncType.SFCommand));

            var view = new Sender { Settings = new CANSenderSettings(new ModuleSettings()) };
            modules.Add(view);
            ((DataSource)view.DataInterfaces[1]).NewDataEvent += ((DataSink)commander.DataInterfaces[2]).OnNewDataEvent;
            return view;
        }

        /// <summary>
        /// A new entry as the CAN sender makes it (free message, placeholder target), with ident
        /// and data bytes.
        /// </summary>
        internal static SMSCommand FreeMessage(string name, string ident, params byte[] data)
        {
            var cmd = new SMSCommand { CommandName = name, CmdType = -2, CANNumber = "$CAN", DeviceNumber = "$SENSORID", ParValue = ident, Length = data.Length };
            Buffer.BlockCopy(data, 0, cmd.FDData, 0, data.Length);
            return cmd;
        }

        /// <summary>
        /// SMSCommand.Ident reads hex idents with SmartFrameGenerics' HexTypeConverter, a WPF value
        /// converter that Mono cannot load: there the commander reports the send as failed.
        /// </summary>
        static readonly bool wpf = Type.GetType("Mono.Runtime") == null;

        [Fact]
        public void AFreeMessageEntryIsKeptSentAsItsFrameAndExportedAndImported()
        {
            var view = Start();
            Assert.True(view.updateNamedCommand(FreeMessage("Wake", "1008", 1, 2, 3, 4), true));
            Assert.False(view.updateNamedCommand(FreeMessage("Wake", "1009"), true));
            Assert.Contains("Wake", view.getCommandList());
            Assert.Equal(-2, view.getNamedCommand("Wake").CmdType);

            bool sent = view.sendNamedCommand(view.getNamedCommand("Wake"), new SMSCommandTarget("$CAN", "3"), new SMSRWModeForCommander(true, ReadWriteModes.ReadOnly), null);
            if (wpf)
            {
                Assert.True(sent);
                Assert.True(Frames.TryTake(out CANData frame, 3000));
                Assert.Equal(new[] { 555, 1008 }, new[] { frame.CAN, (int)frame.Ident });
                Assert.Equal("01-02-03-04", BitConverter.ToString(frame.Data, 0, frame.DataLength));
            }
            else
            {
                Assert.False(sent);
                Assert.Empty(Frames);
            }

            string file = Path.Combine(dir, "messages" + Modules.DataPro.Commander.DataPro_Commander.scfExt);
            Assert.False(view.exportCommandsToFile(file, new List<string>()));
            Assert.Contains(view.Form.Notes, n => n.Item2 == "SendQueryError");
            Assert.True(view.exportCommandsToFile(file, new List<string> { "Wake" }));
            var fresh = Start();
            Assert.True(fresh.importFromFile(file));
            var imported = fresh.getNamedCommand("Wake");
            Assert.Equal(new object[] { -2, "1008", 4 }, new object[] { imported.CmdType, imported.ParValue, imported.Length });
        }
    }
}
