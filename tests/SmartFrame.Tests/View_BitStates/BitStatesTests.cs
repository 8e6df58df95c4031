/*
 * Each test builds a View_BitStates through the module manager from its own BitStatesSettings,
 * sends SFCommands into its command pin, and reads the lamps of its window. The settings are
 * changed before Start, because Start passes their SettingsList to CreateModule and later changes
 * would not reach a view already made. Commands carry the value first and the window index second.
 * Error log entries are collected through the LogManager event. Dispose unhooks that handler and
 * closes and disposes the view, if one was made.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SmartFrame.App;
using SmartFrame.App.Manager;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Modules.View.BitStates.Controls;
using Xunit;

namespace SmartFrame.Tests.View_BitStates
{
    /// <summary>
    /// View_BitStates made by the module manager from desktop settings, shown, and given the bit
    /// commands through its command pin as View_CANSingleValue sends them.
    /// </summary>
    [Collection("App")]
    public class BitStatesTests : IDisposable
    {
        /// <summary>
        /// Stands in for View_CANSingleValue's command output; Start hooks it to the view's command
        /// sink.
        /// </summary>
        readonly TDataSource<SFCommand> commands = new TDataSource<SFCommand>();
        readonly List<ILogEntry> log = new List<ILogEntry>();
        /// <summary>
        /// Index 2 is the window these tests address; commands for index 3 show how another
        /// window's traffic is handled.
        /// </summary>
        readonly BitStatesSettings own = new BitStatesSettings { WindowIndex = 2 };
        /// <summary>
        /// Stays null until Start runs, so Dispose uses ?. for tests that never reach it.
        /// </summary>
        Modules.View.BitStates.View_BitStates view;

        public BitStatesTests()
        {
            // Set in the constructor so they already hold when Start creates the module.
            Program.IsHeadless = true;
            ErrorManager.IsHeadless = true;
            // LogManager is a singleton shared by all tests, so Dispose removes this handler
            // again; otherwise later tests would keep adding to this list.
            LogManager.Instance.NewLogEntry += OnLog;
        }

        public void Dispose()
        {
            LogManager.Instance.NewLogEntry -= OnLog;
            view?.Window.Close();
            view?.Dispose();
        }

        void OnLog(object sender, ILogEntry entry) => log.Add(entry);

        void Start()
        {
            // Loads the directory of the BitStates assembly, so that CreateModule can make the
            // view from the settings.
            ModuleManager.Instance.LoadModuleAssemblies(Path.GetDirectoryName(typeof(Modules.View.BitStates.View_BitStates).Assembly.Location));
            view = (Modules.View.BitStates.View_BitStates)ModuleManager.Instance.CreateModule(new ModuleSettings { SettingsList = own.SettingsList });
            // Interface 0 is the command sink; it takes the same OnNewDataEvent handler a wired
            // sender would raise.
            commands.NewDataEvent += ((DataSink)view.DataInterfaces[0]).OnNewDataEvent;
            view.InitModulePrerequisite();
            view.InitModule();
            view.Window.Show();
        }

        SFCommand Send(SFCommandSwitch command, params object[] parameters)
        {
            // The command is returned so a test can read the Results the view wrote into it.
            var sfCommand = new SFCommand(command);
            sfCommand.Parameters.AddRange(parameters);
            commands.RaiseNewDataEvent(new DataEventArgs(sfCommand));
            return sfCommand;
        }

        /// <summary>
        /// The lamps from left to right as "bit:state".
        /// </summary>
        List<string> Lamps() =>
            view.Window.Controls.OfType<StateControl>().OrderBy(c => c.Left)
                .Select(c => c.BitState.StateControlID + ":" + c.BitState.State + ":" + c.BitState.StateText).ToList();

        [Fact]
        public void ItsWindowClosedInTheMainWindowIsDisposedOnce()
        {
            Start();
            SmartFrame.App.Forms.MainForm.Instance.Show();
            SmartFrame.App.Forms.MainForm.Instance.AddViewDocked(view.Window, view.Window.Size, System.Drawing.Point.Empty, true);
            // An exception thrown on the UI thread while the window closes goes to
            // Application.ThreadException, not to the test, so it is collected here and checked
            // afterwards.
            var thrown = new List<Exception>();
            System.Threading.ThreadExceptionEventHandler onThrown = (s, e) => thrown.Add(e.Exception);
            System.Windows.Forms.Application.ThreadException += onThrown;
            // as the user closes it; a second Dispose would walk the lamps the first let go
            view.Window.CloseWindow();
            // Unhooked before the asserts so a failing assert leaves no handler on the
            // process-wide Application event.
            System.Windows.Forms.Application.ThreadException -= onThrown;
            Assert.True(view.Window.IsDisposed);
            Assert.Empty(thrown);
        }

        [Fact]
        public void AByteOfItsWindowIsShownAsEightLampsHighestBitFirst()
        {
            own.NrOfBits = BitStatesSettings.PossibleNrOfBits.Bits_8;
            Start();
            // 0xA5 is 1010 0101: bits 7, 5, 2 and 0 are on. With eight lamps and the highest bit
            // first, the lamps read On Off On Off Off On Off On from left to right.
            Send(SFCommandSwitch.BitStateOutput, (byte)0xA5, 2);

            Assert.Equal(new[] { "7:On:ON", "6:Off:OFF", "5:On:ON", "4:Off:OFF", "3:Off:OFF", "2:On:ON", "1:Off:OFF", "0:On:ON" }, Lamps());
            var lamp = view.Window.Controls.OfType<StateControl>().Single(c => c.BitState.StateControlID == 7);
            Assert.Equal(own.ColorOfStatesOn, lamp.BitState.StateColor);
            Assert.Equal("StateControl_7", lamp.Name);
        }

        [Fact]
        public void OtherWindowsAreIgnoredAndTheWindowQueryIsAnsweredTogether()
        {
            Start();
            // Window 2 gets the value 1 (bit 0 on). The value 2 for window 3 would turn bit 0 off,
            // so a last lamp that is still on shows window 3 was ignored.
            Send(SFCommandSwitch.BitStateOutput, (short)1, 2);
            Send(SFCommandSwitch.BitStateOutput, (short)2, 3);
            Assert.Equal("0:On:ON", Lamps().Last());

            // A query for index 3 gets false, since it is not this window. The next query arrives
            // already holding false, as another view's answer would leave it, and this view's own
            // index turns it into true.
            Assert.Equal(new object[] { false }, Send(SFCommandSwitch.D_GetBitStateFromWindowIndex, 3).Results);
            var query = new SFCommand(SFCommandSwitch.D_GetBitStateFromWindowIndex);
            query.Parameters.Add(2);
            query.Results.Add(false);
            commands.RaiseNewDataEvent(new DataEventArgs(query));
            Assert.Equal(new object[] { true }, query.Results);
        }

        [Fact]
        public void TheValueTypeSetsTheNumberOfLampsAndLsbPutsBitZeroFirst()
        {
            own.NrOfBits = BitStatesSettings.PossibleNrOfBits.Auto;
            own.BitOrder = BitStatesSettings.BitOrderAlignments.LSB;
            Start();
            // Auto takes the lamp count from the value type: ushort gives 16. 0x8001 sets bits 15
            // and 0, and LSB puts bit 0 leftmost.
            Send(SFCommandSwitch.BitStateOutput, (ushort)0x8001, 2);
            Assert.Equal(16, Lamps().Count);
            Assert.Equal(new[] { "0:On:ON", "1:Off:OFF" }, Lamps().Take(2));
            Assert.Equal("15:On:ON", Lamps().Last());

            // 64-bit values show their low 32 bits
            Send(SFCommandSwitch.BitStateOutput, 0x1_0000_0002L, 2);
            Assert.Equal(32, Lamps().Count);
            Assert.Equal(new[] { "0:Off:OFF", "1:On:ON" }, Lamps().Take(2));
        }

        [Fact]
        public void AValueThatIsNoNumberIsReportedAndTheLampsStay()
        {
            own.NrOfBits = BitStatesSettings.PossibleNrOfBits.Bits_8;
            Start();
            // 3 sets bits 0 and 1. The string that follows is logged as an error, and the last two
            // of the eight lamps stay on.
            Send(SFCommandSwitch.BitStateOutput, (byte)3, 2);
            Send(SFCommandSwitch.BitStateOutput, "on", 2);

            Assert.Contains(log, l => l.Level == SwitchLevel.Error);
            Assert.Equal(new[] { "1:On:ON", "0:On:ON" }, Lamps().Skip(6));
        }
    }
}
