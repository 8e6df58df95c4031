/*
 * Each test builds a View_CANFreeMessage from CANFreeMessageSettings, set up through AddControl or
 * taken from a loaded desktop. Interface 0 is its output: every event it raises is recorded, and
 * each CANData frame is copied into `sent` and answered with NewFrame. Interface 1 takes passing
 * frames and interface 2 takes commands. The hardware monitor's CAN bus list is set to bus 1 alone
 * for the test and put back in Dispose. Messages are given as text, as the form holds them, so the
 * tests also cover parsing, range checks and the error log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SmartFrame.App;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic;
using SmartFrame.Modules.View.CANFreeMessage;
using Xunit;

namespace SmartFrame.Tests.View_CANFreeMessage
{
    /// <summary>
    /// View_CANFreeMessage made by the module manager from desktop settings and shown; its output
    /// pin is read, frames and commands come in through its other pins; CAN1 is on the bus.
    /// </summary>
    [Collection("App")]
    public class CANFreeMessageTests : IDisposable
    {
        readonly CANFreeMessageSettings own = new CANFreeMessageSettings();
        readonly TDataSource<SFDataItem> frames = new TDataSource<SFDataItem>();
        readonly TDataSource<SFCommand> commands = new TDataSource<SFCommand>();
        readonly List<CANData> sent = new List<CANData>();
        readonly List<DataEventArgs> passed = new List<DataEventArgs>();
        readonly List<ILogEntry> log = new List<ILogEntry>();
        /// <summary>
        /// Field initialisers run before the constructor body, so this captures the bus list from
        /// before the constructor replaces it; Dispose restores it.
        /// </summary>
        readonly List<uint> buses = ModuleManager.Instance.HWMonitor.CANBusNumbers;
        Modules.View.CANFreeMessage.View_CANFreeMessage view;

        public CANFreeMessageTests()
        {
            Program.IsHeadless = true;
            ErrorManager.IsHeadless = true;
            LogManager.Instance.NewLogEntry += OnLog;
            // Only bus 1 exists, so a message for CAN7 has no channel to go out on.
            ModuleManager.Instance.HWMonitor.CANBusNumbers = new List<uint> { 1 };
        }

        public void Dispose()
        {
            LogManager.Instance.NewLogEntry -= OnLog;
            ModuleManager.Instance.HWMonitor.CANBusNumbers = buses;
            view?.Window.Close();
            view?.Dispose();
        }

        void OnLog(object sender, ILogEntry entry) => log.Add(entry);

        static CANFreeMessage Message(string can, string ident, string length, params string[] data)
        {
            var message = new CANFreeMessage { CANNumber = can, Identifier = ident, Length = length };
            // Data strings are copied from index 0 on, and the remaining DataBytes keep their
            // defaults.
            data.CopyTo(message.DataBytes, 0);
            return message;
        }

        CANFreeMessageControl AddControl(string name, CANFreeMessage message)
        {
            // Keyed by name, so two AddControl calls with the same name share one entry; the
            // second message replaces the first.
            own.PreDefinedFreeMessages[name] = message;
            var control = new CANFreeMessageControl { ChoosenFreeMessageName = name };
            own.FreeMessageControls.Add(control);
            return control;
        }

        void Start(ModuleSettings desktopSettings = null)
        {
            ModuleManager.Instance.LoadModuleAssemblies(Path.GetDirectoryName(typeof(Modules.View.CANFreeMessage.View_CANFreeMessage).Assembly.Location));
            // Without desktop settings, own's SettingsList is used; the desktop round-trip test
            // passes the loaded copy instead.
            view = (Modules.View.CANFreeMessage.View_CANFreeMessage)ModuleManager.Instance.CreateModule(desktopSettings ?? new ModuleSettings { SettingsList = own.SettingsList });
            ((DataSource)view.DataInterfaces[0]).NewDataEvent += (s, e) =>
            {
                passed.Add(e);
                if (e.NewData is CANData frame)
                {
                    // Answers as the commander does for a frame it sent.
                    sent.Add((CANData)frame.Clone());
                    e.SyncAwnser = SyncAwnserType.NewFrame;
                }
            };
            frames.NewDataEvent += ((DataSink)view.DataInterfaces[1]).OnNewDataEvent;
            commands.NewDataEvent += ((DataSink)view.DataInterfaces[2]).OnNewDataEvent;
            view.InitModulePrerequisite();
            view.InitModule();
            view.Window.Show();
        }

        void Command(CANFreeMessage message)
        {
            var command = new SFCommand(SFCommandSwitch.CAN_SEND_FREE_MESSAGE);
            command.Parameters.Add(message);
            commands.RaiseNewDataEvent(new DataEventArgs(command));
        }

        /// <summary>
        /// Prints only the first DataLength bytes, for example "CAN1 0x123 [3] 01-22-03".
        /// </summary>
        static string Frame(CANData frame) =>
            $"CAN{frame.CAN} 0x{frame.Ident:X} [{frame.DataLength}] " + BitConverter.ToString(frame.Data.Take(frame.DataLength).ToArray());

        /// <summary>
        /// Looks at the control's children and their children only, two levels deep.
        /// </summary>
        static Button Button(Control control, string text) =>
            control.Controls.OfType<Control>().SelectMany(c => new[] { c }.Concat(c.Controls.OfType<Control>())).OfType<Button>().Single(b => b.Text == text);

        [Fact]
        public void AFrameIsSentFromTheFormAndByCommand()
        {
            // Decimal "1" and "3" and hex "0x22" are all accepted, giving 01-22-03.
            AddControl("Ping", Message("CAN1", "0x123", "3", "1", "0x22", "3"));
            Start();
            Button(own.FreeMessageControls[0], "Send").PerformClick();
            // The assertion below expects the "virtual" channel to go out as CAN555.
            Command(Message("virtual", "0x7FF", "8", "0xFF", "0", "0", "0", "0", "0", "0", "0x80"));

            Assert.Equal(new[] { "CAN1 0x123 [3] 01-22-03", "CAN555 0x7FF [8] FF-00-00-00-00-00-00-80" }, sent.Select(Frame));
            Assert.All(sent, frame => Assert.True(frame.HostTime > 0));
        }

        [Fact]
        public void ALengthOver8OrAByteOver0xFFIsRefusedAndAnUnknownChannelSendsNothing()
        {
            Start();
            // Four commands send nothing. Across all four, exactly the two error lines below are
            // expected, compared on their first line only.
            Command(Message("CAN1", "0x124", "9"));
            Command(Message("CAN1", "0x125", "2", "1", "0x100"));
            Command(Message("CAN7", "0x126", "1"));
            var loop = Message("CAN1", "0x127", "9");
            loop.ForLoop = true;
            Command(loop);

            Assert.Empty(sent);
            Assert.Equal(new[] { "Valid values are 0 to 8. Value set to '8'!", "Following values are not valid: {0} Value set to '{1}'" },
                log.Where(l => l.Level == SwitchLevel.Error).Select(l => l.Message.Split('\n')[0].Trim()));
        }

        [Fact]
        public void PassingFramesOfTheChannelAndIdentifierAreRewritten()
        {
            // A manipulation message: passing frames on CAN1 with identifier 0x1A are replaced by
            // its two bytes AA-BB.
            var rewrite = Message("CAN1", "0x1A", "2", "0xAA", "0xBB");
            rewrite.ForManipulation = true;
            AddControl("Rewrite", rewrite);
            Start();
            foreach (var frame in new[] { (1, 0x1Au), (1, 0x1Bu), (2, 0x1Au) })
            {
                // CANData(3) gives a length of 3, so only 01-02-03 of the eight bytes count.
                CANData data = new CANData(3) { CAN = frame.Item1, Ident = frame.Item2, Data = new byte[] { 1, 2, 3, 0, 0, 0, 0, 0 } };
                frames.RaiseNewDataEvent(new DataEventArgs(data, SyncType.NewData));
            }
            // A frame that waits for an answer is rewritten too, and the NewFrame answer given at
            // the output reaches this incoming event.
            var answered = new DataEventArgs(new CANData(1) { CAN = 1, Ident = 0x1A }, SyncType.WITH_SEND_ANSWER);
            frames.RaiseNewDataEvent(answered);
            // other events pass on as they are
            frames.RaiseNewDataEvent(new DataEventArgs(null, SyncType.FileEnd));

            // Only CAN1/0x1A frames are rewritten; a frame differing in bus or identifier goes out
            // unchanged.
            Assert.Equal(new[] { "CAN1 0x1A [2] AA-BB", "CAN1 0x1B [3] 01-02-03", "CAN2 0x1A [3] 01-02-03", "CAN1 0x1A [2] AA-BB" }, sent.Select(Frame));
            Assert.Equal(SyncAwnserType.NewFrame, answered.SyncAwnser);
            Assert.Equal(SyncType.FileEnd, passed.Last().SyncType);
        }

        [Fact]
        public void NamedMessagesAreSavedToTheirControlsAndKeptInTheDesktop()
        {
            var first = AddControl("Ping", Message("CAN1", "0x123", "1", "5"));
            // Both controls show the entry named "Ping".
            var second = AddControl("Ping", Message("CAN1", "0x123", "1", "5"));
            Start();
            // The first text box is used as the identifier field, as the Identifier assertion
            // below shows.
            first.Controls.OfType<TextBox>().First().Text = "0x321";
            // Saving updates the named entry and every control that shows that name, so the second
            // control gets 0x321 as well.
            Button(first, "Save").PerformClick();
            Assert.Equal("0x321", own.PreDefinedFreeMessages["Ping"].Identifier);
            Assert.Equal("0x321", second.CurrentFreeMessage.Identifier);

            string desktop = Path.GetTempFileName();
            ModuleSettings loaded;
            // The module is added to the shared settings list so SaveDesktop writes it. The last
            // entry after loading is taken as its loaded copy, and the finally block removes both
            // so the singleton list is left as it was.
            SettingsManager.Instance.AppSettings.ModuleManagerSettings.ModuleSettingsList.Add(own);
            try
            {
                Assert.True(SettingsManager.Instance.SaveDesktop(desktop));
                Assert.True(SettingsManager.Instance.LoadDesktop(desktop));
            }
            finally
            {
                var list = SettingsManager.Instance.AppSettings.ModuleManagerSettings.ModuleSettingsList;
                loaded = list.Last();
                list.Remove(loaded);
                list.Remove(own);
                File.Delete(desktop);
            }
            // The first view is closed and disposed before Start makes a new one from the loaded
            // settings and hooks its pins again.
            view.Window.Close();
            view.Dispose();
            Start(loaded);

            var restored = ((CANFreeMessageSettings)view.Settings).FreeMessageControls;
            Assert.Equal(new[] { "Ping", "Ping" }, restored.Select(c => c.ChoosenFreeMessageName));
            // The second control sends the identifier saved from the first, so the name and the
            // saved message both survived the desktop round trip.
            Button(restored[1], "Send").PerformClick();
            Assert.Equal("CAN1 0x321 [1] 05", Frame(sent.Single()));
        }
    }
}
