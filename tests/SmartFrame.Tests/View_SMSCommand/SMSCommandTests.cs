using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SmartFrame.App;
using SmartFrame.App.Forms;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Modules.View.SMSCommand;
using Xunit;

namespace SmartFrame.Tests.View_SMSCommand
{
    /// <summary>
    /// View_SMSCommand made by the module manager from desktop settings and shown; its CAN output
    /// pin is read, SF commands come in through its command pin. Commands go to the virtual bus
    /// (555), which the hardware monitor always accepts; no other bus is known (earlier tests may leave
    /// theirs in the hardware monitor).
    /// </summary>
    [Collection("App")]
    public class SMSCommandTests : IDisposable
    {
        readonly SMSCommandSettings own = new SMSCommandSettings();
        readonly TDataSource<SFCommand> commands = new TDataSource<SFCommand>();
        readonly List<string> sent = new List<string>();
        readonly List<uint> buses = ModuleManager.Instance.HWMonitor.CANBusNumbers;
        Modules.View.SMSCommand.View_SMSCommand view;

        public SMSCommandTests()
        {
            Program.IsHeadless = true;
            ErrorManager.IsHeadless = true;
            LogFileManager.IsHeadless = true;
            ModuleManager.Instance.HWMonitor.CANBusNumbers = new List<uint>();
        }

        public void Dispose()
        {
            ModuleManager.Instance.HWMonitor.CANBusNumbers = buses;
            view?.Window.Close();
            view?.Dispose();
        }

        static SMSCommand Command(string name, string parNr, string action, string value, ReadWriteModes mode) =>
            new SMSCommand { CommandName = name, CANNumber = "virtual", DeviceNumber = "3", ParNumber = parNr, ParAction = action, ParValue = value, Format = DataTypes.Int, ParReadWrite = mode, ForSequence = true };

        static SMSCommand V4Read(string parameter) =>
            new SMSCommand { CommandName = "V4_" + parameter, CANNumber = "virtual", DeviceNumber = "3", ParAction = "300", ParNumber = parameter, ParValue = "0", Format = DataTypes.int32, SendAsUAT = true, UATFormatVersion = UATFormatVersions.UATv4, MessageType = MessageType.ParameterRead, ParReadWrite = ReadWriteModes.ReadOnly, ForSequence = true };

        SMSCommandControl AddControl(SMSCommand command)
        {
            own.PreDefinedCommands.Add(command);
            var control = new SMSCommandControl { PreDefinedCommand = command };
            control.SetPreDefinedValues();
            own.CommandControls.Add(control);
            return control;
        }

        void Start(ModuleSettings desktopSettings = null)
        {
            ModuleManager.Instance.LoadModuleAssemblies(Path.GetDirectoryName(typeof(Modules.View.SMSCommand.View_SMSCommand).Assembly.Location));
            view = (Modules.View.SMSCommand.View_SMSCommand)ModuleManager.Instance.CreateModule(desktopSettings ?? new ModuleSettings { SettingsList = own.SettingsList });
            ((DataSource)view.DataInterfaces[0]).NewDataEvent += (s, e) =>
            {
                if (e.NewData is CANData frame)
                    sent.Add($"CAN{frame.CAN} 0x{frame.Ident:X} " + BitConverter.ToString(frame.Data.Take(frame.DataLength).ToArray()));
            };
            commands.NewDataEvent += ((DataSink)view.DataInterfaces[1]).OnNewDataEvent;
            view.InitModulePrerequisite();
            view.InitModule();
            view.Window.Show();
        }

        static Button Button(Control control, string text) =>
            control.Controls.OfType<Control>().SelectMany(c => new[] { c }.Concat(c.Controls.OfType<Control>())).OfType<Button>().First(b => b.Text == text);

        /// <summary>
        /// A read of parameter 5 from its control; then the marked commands as a sequence: the two
        /// UATv4 reads in one batch (header and two frames each on ident 1019), then the classic
        /// read and write (ident 1010: device, parameter, type, action, value).
        /// </summary>
        [Fact]
        public void AParameterReadAndTheMarkedCommandsAsASequenceGoOutAsFrames()
        {
            var read = AddControl(Command("ReadPar5", "5", "0", "0", ReadWriteModes.ReadOnly));
            AddControl(Command("WritePar7", "7", "2", "1234", ReadWriteModes.Write));
            AddControl(V4Read("7"));
            AddControl(V4Read("8"));
            Start();

            Button(read, "Send").PerformClick();
            Assert.Equal(new[] { "CAN555 0x3F2 03-05-02-00-00-00-00-00" }, sent);

            sent.Clear();
            Button(view.Window, "Send Sequ").PerformClick();
            Assert.Equal(5, sent.Count(f => f.StartsWith("CAN555 0x3FB ")));
            Assert.StartsWith("CAN555 0x3FB 2C-01-00-04-03-02", sent[0]);
            Assert.Equal(new[] { "CAN555 0x3F2 03-05-02-00-00-00-00-00", "CAN555 0x3F2 03-07-00-02-D2-04-00-00" }, sent.Skip(5));
        }

        /// <summary>
        /// At the hardware user level the reset button sends the last command again with 0xFF as
        /// its parameter type.
        /// </summary>
        [Fact]
        public void AParameterIsResetByResendingTheLastCommandWithType0xFF()
        {
            var settings = SettingsManager.Instance.AppSettings.ModuleManagerSettings;
            var level = settings.UserLevelRunTime;
            settings.UserLevelRunTime = App.Settings.Module.App.SFUserLevel.Hardware;
            try
            {
                var read = AddControl(Command("ReadPar5", "5", "0", "0", ReadWriteModes.ReadOnly));
                Start();
                Button(read, "Send").PerformClick();
                Button(view.Window, "Reset ").PerformClick();
            }
            finally
            {
                settings.UserLevelRunTime = level;
            }
            Assert.Equal(new[] { "CAN555 0x3F2 03-05-02-00-00-00-00-00", "CAN555 0x3F2 03-05-FF-00-00-00-00-00" }, sent);
        }

        /// <summary>
        /// An edited command saved under its name replaces the named command of the settings and
        /// every control showing that name takes it; the desktop keeps the commands and the
        /// controls, and a restored control sends the edited value. ("Save To" asks for the new
        /// name in a modal dialog, which tests do not open.)
        /// </summary>
        [Fact]
        public void EditedCommandsAreSavedByNameAndKeptInTheDesktop()
        {
            var control = AddControl(Command("WritePar7", "7", "2", "1234", ReadWriteModes.Write));
            var other = new SMSCommandControl { PreDefinedCommand = own.PreDefinedCommands[0] };
            other.SetPreDefinedValues();
            own.CommandControls.Add(other);
            Start();
            control.Controls.OfType<TextBox>().Single(t => t.Text == "1234").Text = "99";
            Button(control, "Save").PerformClick();
            Assert.Equal("99", own.PreDefinedCommands.Single().ParValue);
            Assert.Equal("99", other.CurrentCommand.ParValue);

            ModuleSettings loaded = DesktopRoundTrip.SaveAndLoad(own);
            view.Window.Close();
            view.Dispose();
            Start(loaded);

            var restored = (SMSCommandSettings)view.Settings;
            Assert.Equal(new[] { "WritePar7" }, restored.PreDefinedCommands.Select(c => c.CommandName));
            Assert.Equal(new[] { "WritePar7", "WritePar7" }, restored.CommandControls.Select(c => c.ChoosenCommandName));
            Button(restored.CommandControls[1], "Send").PerformClick();
            Assert.Equal(new[] { "CAN555 0x3F2 03-07-00-02-63-00-00-00" }, sent);
        }

        /// <summary>
        /// SetParameter sends the given command (a write-read as one frame on a bus without a
        /// second bumper); SendSequence builds the command from its parameters, "Both" sends it on
        /// CAN1 and then on the given bus. A bus the hardware monitor does not know sends nothing
        /// and answers false; other commands are ignored.
        /// </summary>
        [Fact]
        public void SetParameterAndSendSequenceCommandsAreServed()
        {
            Start();
            var set = new SFCommand(SFCommandSwitch.SetParameter);
            set.Parameters.Add(Command("x", "9", "1", "5", ReadWriteModes.WriteRead));
            commands.RaiseNewDataEvent(new DataEventArgs(set));
            Assert.Equal(new object[] { true }, set.Results);
            Assert.Equal(new[] { "CAN555 0x3F2 03-09-04-01-05-00-00-00" }, sent);

            sent.Clear();
            var sequence = new SFCommand(SFCommandSwitch.SendSequence);
            sequence.Parameters.AddRange(new object[] { "7", 4, 2, 0, "virtual", DataTypes.Int, ReadWriteModes.ReadOnly });
            commands.RaiseNewDataEvent(new DataEventArgs(sequence));
            Assert.Equal(new object[] { true }, sequence.Results);
            Assert.Equal(new[] { "CAN555 0x3F2 02-04-02-00-07-00-00-00" }, sent);

            sent.Clear();
            var both = new SFCommand(SFCommandSwitch.SendSequence);
            both.Parameters.AddRange(new object[] { "1", 4, 2, 0, "Both", DataTypes.Int, ReadWriteModes.Write });
            commands.RaiseNewDataEvent(new DataEventArgs(both));
            Assert.Equal(new object[] { false, false }, both.Results);
            Assert.Empty(sent);

            var other = new SFCommand(SFCommandSwitch.SendSMS);
            other.Parameters.Add(Command("x", "9", "1", "5", ReadWriteModes.Write));
            commands.RaiseNewDataEvent(new DataEventArgs(other));
            Assert.Empty(other.Results);
            Assert.Empty(sent);
        }
    }
}
