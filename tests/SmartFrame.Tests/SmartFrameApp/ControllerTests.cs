/*
 * Drives the Controller's player and recorder lines in a headless app, calling private members by
 * reflection where a user would click: the fields of FileBaseControl, the Controller's handlers,
 * and Control.OnClick. Each test puts module settings on the shared desktop list, lets
 * ModuleManager create the modules, keeps only those new modules, and refreshes the Controller
 * before it looks up any line or bar. Replay output is watched through NewDataEvent handlers on
 * the modules' data interfaces. Dispose undoes all of this so the next test in the "App"
 * collection starts from an empty desktop.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SmartFrame.App;
using SmartFrame.App.Forms.Controller;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module.DataPro;
using SmartFrame.App.Settings.Module.File;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Tests.File_CANDataSource;
using SmartFrame.Tests.View_SensorTargetList;
using Xunit;
using Source = SmartFrame.Modules.File.CANDataSource.File_CANDataSource;
using AscSource = SmartFrame.Modules.File.ASCDataSource.File_ASCDataSource;
using Timer = System.Windows.Forms.Timer;

namespace SmartFrame.Tests.SmartFrameApp
{
    /// <summary>
    /// The Controller's player and recorder lines for the file modules of a desktop, worked as a
    /// user clicks them.
    /// </summary>
    [Collection("App")]
    public class ControllerTests : IDisposable
    {
        /// <summary>
        /// Only the modules this test created; Dispose disposes these and removes them from the
        /// manager's shared list, leaving any others alone.
        /// </summary>
        readonly List<SmartFrameModule> modules = new List<SmartFrameModule>();
        /// <summary>
        /// A fresh folder under the temp path for each test instance, deleted with its contents in
        /// Dispose.
        /// </summary>
        readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        /// <summary>
        /// Read at construction so Dispose can put back the record folder that the recorder test
        /// changes.
        /// </summary>
        readonly string recordFolder = Controller.Instance.Settings.RecordFileFolder;

        public ControllerTests()
        {
            Program.IsHeadless = true;
            ErrorManager.IsHeadless = true;
            // Loads the module assemblies from the folder holding the CAN source's assembly, so
            // InitModules can create modules of every kind the tests use.
            ModuleManager.Instance.LoadModuleAssemblies(Path.GetDirectoryName(typeof(Source).Assembly.Location));
        }

        /// <summary>
        /// The app settings' module list, which InitModules turns into modules; tests add to it and
        /// Dispose clears it.
        /// </summary>
        static List<SmartFrame.App.Settings.Module.ModuleSettings> Desktop => SettingsManager.Instance.AppSettings.ModuleManagerSettings.ModuleSettingsList;

        public void Dispose()
        {
            // The replay is stopped first, while its modules still exist; only then are the
            // modules disposed.
            ControllerCore.Instance.StopReplay();
            modules.ForEach(m => { m.Dispose(); ModuleManager.Instance.Modules.Remove(m); });
            Desktop.Clear();
            // Refreshes the Controller from the emptied desktop, so the next test's lookups do not
            // find lines left from this one.
            Controller.Instance.UpdateForm();
            Controller.Instance.Settings.RecordFileFolder = recordFolder;
            Directory.Delete(folder, true);
        }

        void InitModules(params SmartFrame.App.Settings.Module.ModuleSettings[] settings)
        {
            // The replay workers run until the replay stops; under xunit's context the test would wait for them.
            SynchronizationContext.SetSynchronizationContext(null);
            Desktop.AddRange(settings);
            // The manager's list is shared across tests. Counting it first and skipping that many
            // afterwards keeps only this call's modules: with 4 modules already there and 2
            // settings added, Skip(4) yields the 2 new ones.
            int known = ModuleManager.Instance.Modules.Count;
            ModuleManager.Instance.InitModules();
            modules.AddRange(ModuleManager.Instance.Modules.Skip(known));
            Controller.Instance.UpdateForm();
        }

        /// <summary>
        /// Reads a private field of the line by name. GetField returns null for a wrong name, so
        /// the call then fails with a NullReferenceException; a wrong T fails the cast.
        /// </summary>
        static T Part<T>(FileBaseControl line, string name) => (T)typeof(FileBaseControl).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(line);

        /// <summary>
        /// Control.OnClick is protected; invoking it runs the control's Click handlers as a mouse
        /// click would.
        /// </summary>
        static void Click(Control control) => typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });

        /// <summary>
        /// Invokes a private instance method of the Controller singleton; args must match that
        /// method's parameters in number and type.
        /// </summary>
        static void Call(string method, params object[] args) => typeof(Controller).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Controller.Instance, args);

        [Fact]
        public void ThePlayerCheckedInTheControllerPlaysAndTheUncheckedOneDoesNot()
        {
            // Two players, each with its own file; only the first starts out activated.
            InitModules(new CANDataSourceSettings { Name = "first", FileName = CANDataSourceTests.WriteDr2(1000, 0, 0, 10, 20), PlayerActivated = true },
                new CANDataSourceSettings { Name = "second", FileName = CANDataSourceTests.WriteDr2(1000, 0, 0, 10, 20), PlayerActivated = false });
            List<string> played = new List<string>();
            foreach (Source source in modules.OfType<Source>())
            {
                ((DataSource)source.DataInterfaces[0]).NewDataEvent += (s, e) => { if (e.NewData is SFDataItem) lock (played) played.Add(((FileSourceSettings)source.Settings).Name); };
            }

            // The user unchecks the first player and checks the second, then presses play.
            foreach (FilePlayer player in Controller.Instance.Controls.Find("filePlayer", true))
            {
                // Each click flips its checkbox: the first player ends up unchecked and the second
                // checked.
                Click(Part<CheckBox>(player, "chkActivated"));
            }
            // The start handler receives null sender and args, as the Call helper passes them in
            // the later tests.
            typeof(Controller).GetMethod("btnStartReplay_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Controller.Instance, new object[] { null, null });

            Assert.True(SpinWait.SpinUntil(() => { lock (played) return played.Count >= 3; }, 5000), "the checked player did not play");
            // The extra wait gives the unchecked player time to send. The exact comparison then
            // fails on any entry from "first" and on any fourth entry.
            Thread.Sleep(300);
            lock (played) Assert.Equal(new[] { "second", "second", "second" }, played);
        }

        /// <summary>
        /// An .asc player with 60 s of frames (one each 100 ms), its replay started with Play.
        /// </summary>
        AscSource PlayingAscPlayer()
        {
            string file = Path.Combine(folder, "long.asc");
            // 600 frames stamped 0.5 + i / 10 seconds (0.5, 0.6, and so on up to 60.4) after a
            // header line. Invariant culture keeps the decimal point a dot on every machine
            // locale.
            File.WriteAllLines(file, new[] { "base hex  timestamps absolute" }.Concat(Enumerable.Range(0, 600)
                .Select(i => (0.5 + i / 10.0).ToString("F6", CultureInfo.InvariantCulture) + " 1  100             Rx   d 1 00")));
            InitModules(new ASCDataSourceSettings { FileName = file, PlayerActivated = true });
            AscSource source = modules.OfType<AscSource>().Single();
            // The module behind answers each frame as one that completed its frame, so a step is one frame.
            ((DataSource)source.DataInterfaces[0]).NewDataEvent += (s, e) => e.SyncAwnser = SyncAwnserType.NewFrame;
            Call("btnStartReplay_Click", null, null);
            // Returns only once the source plays forward, so callers start from a running replay.
            Assert.True(SpinWait.SpinUntil(() => source.ReplayState == ReplayStates.PlayForward, 5000), "no replay");
            return source;
        }

        /// <summary>
        /// Found by name anywhere under the Controller; index 0 is the first match.
        /// </summary>
        static HScrollBar Bar => (HScrollBar)Controller.Instance.Controls.Find("hScrollBar1", true)[0];

        [Fact]
        public void AClickInTheReplayBarsTrackMovesThePlayingReplayThereAndPlayGoesOnFromThere()
        {
            AscSource source = PlayingAscPlayer();

            // A click right of the thumb as Mono raises it (no old value): a page (10 %) on.
            Call("hScrollBar1_Scroll", Bar, new ScrollEventArgs(ScrollEventType.LargeIncrement, Bar.Value + Bar.LargeChange));
            Assert.True(SpinWait.SpinUntil(() => source.ReplayState == ReplayStates.Paused, 5000), "no jump");
            // Runs the Controller's refresh once and checks that it neither restarts nor moves the
            // paused replay.
            Call("DoUpdateControllerControls", null, EventArgs.Empty);
            Assert.Equal(ReplayStates.Paused, source.ReplayState);
            Assert.InRange(source.FileCurrentTime, 5000, 7000);

            // Play must go on from the jumped position: after 300 ms the time may only have grown
            // a little past 5000 to 7000, not fallen back to the file's start.
            Call("btnStartReplay_Click", null, null);
            Assert.Equal(ReplayStates.PlayForward, source.ReplayState);
            Thread.Sleep(300);
            Assert.InRange(source.FileCurrentTime, 5000, 8000);
        }

        [Fact]
        public void TheStepArrowsChangeNothingWhileTheReplayPlays()
        {
            AscSource source = PlayingAscPlayer();
            foreach (ScrollEventType arrow in new[] { ScrollEventType.SmallIncrement, ScrollEventType.SmallDecrement })
            {
                // The arrows arrive with an unchanged value, as a click on either arrow does.
                Call("hScrollBar1_Scroll", Bar, new ScrollEventArgs(arrow, Bar.Value));
            }
            Assert.Equal(ReplayStates.PlayForward, source.ReplayState);
            // Both the source and ControllerCore must still be in playing mode.
            Assert.True(ControllerCore.Instance.Replaying && !ControllerCore.Instance.Pausing, "the Controller left playing");
        }

        /// <summary>
        /// A .dr2 of the radar cycles 0 to count - 1, one each 50 ms.
        /// </summary>
        string RadarDr2(int count)
        {
            string file = Path.Combine(folder, "radar.dr2");
            using (BinaryWriter w = new BinaryWriter(File.Create(file)))
            {
                // Two header longs, then one fixed-size record per frame.
                w.Write(1000000L);
                w.Write(0L);
                for (int cycle = 0; cycle < count; cycle++)
                {
                    foreach (SFDataItem frame in RadarFeed.CycleFrames((byte)cycle))
                    {
                        w.Write(1);
                        w.Write(0u);
                        w.Write(frame.CAN);
                        w.Write(frame.Ident);
                        w.Write(frame.DataLength);
                        // Pads the data with zeros to eight bytes, or cuts longer data to its
                        // first eight.
                        w.Write(frame.Data.Concat(new byte[8]).Take(8).ToArray());
                        w.Write(0);
                        // Every frame of a cycle shares its stamp: cycle 3 is stamped 150000.
                        w.Write(cycle * 50000L);
                    }
                }
            }
            return file;
        }

        [Fact]
        public void WhilePausedEachStepArrowStepsTheInterpretedReplayOneCycleForwardOrBack()
        {
            using (RadarFeed feed = new RadarFeed())
            {
                // The Cycle value of the last completed sensor list from the interpretation's
                // second interface; -1 until one arrives.
                int shown = -1;
                ((DataSource)feed.Interpretation.DataInterfaces[1]).NewDataEvent += (s, e) =>
                {
                    if (e.NewData is InterpretedCANData data && data.IsCompletedSensorList)
                        shown = Convert.ToInt32(data.SensorList[0].GetValue("Cycle"));
                };
                feed.Start();
                // Player -> CAN filter -> interpretation, as the replay desktop joins them.
                InitModules(new CANDataSourceSettings { FileName = RadarDr2(200), PlayerActivated = true }, new CANFilterSettings());
                Source source = modules.OfType<Source>().Single();
                IOModule filter = modules.OfType<IOModule>().Single(m => m.Settings is CANFilterSettings);
                RadarFeed.Join(source, 0, filter, 0);
                RadarFeed.Join(filter, 1, feed.Interpretation, 0);

                Call("btnStartReplay_Click", null, null);
                Assert.True(SpinWait.SpinUntil(() => shown >= 3, 5000), "no replay");
                Call("btnPause_Click", null, null);
                Assert.True(SpinWait.SpinUntil(() => source.ReplayState == ReplayStates.Paused, 5000), "no pause");
                // Lets cycles already under way arrive before the paused cycle is read.
                Thread.Sleep(200);
                int paused = shown;
                // Each pair is an arrow and the expected distance from the paused cycle: paused at
                // 7, the steps must show 8, then 9, then 8 again.
                foreach (var step in new[] { (ScrollEventType.SmallIncrement, 1), (ScrollEventType.SmallIncrement, 2), (ScrollEventType.SmallDecrement, 1) })
                {
                    Call("hScrollBar1_Scroll", Bar, new ScrollEventArgs(step.Item1, Bar.Value));
                    Assert.True(SpinWait.SpinUntil(() => shown == paused + step.Item2, 5000), "cycle " + shown + " after " + step);
                }
            }
        }

        [Fact]
        public void TheRecordersFileButtonAsksForTheFileTheRecorderWritesTo()
        {
            InitModules(new CANDataSinkSettings { Name = "recorder" });
            // The recorder line is the single FileRecorder inside the flpRecorder panel.
            FileRecorder recorder = Controller.Instance.Controls.Find("flpRecorder", true).Single().Controls.OfType<FileRecorder>().Single();
            string chosen = Path.Combine(folder, "chosen.dr2");
            // The save dialog opens in the record folder; an empty one lets Mono's dialog close at once.
            Controller.Instance.Settings.RecordFileFolder = folder;
            // A Windows Forms timer ticks on the thread's message loop, so it still runs while the
            // modal dialog blocks the click below.
            using (Timer user = new Timer { Interval = 300 })
            {
                // The dialog is modal: its own message loop runs the timer, which types the name and presses Save.
                user.Tick += (s, e) =>
                {
                    // Until a form titled "Save As" is open, each tick does nothing.
                    Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Text == "Save As");
                    if (dialog == null)
                    {
                        return;
                    }
                    // Stopped before pressing Save, so no later tick can act on the dialog again.
                    user.Stop();
                    dialog.Controls.OfType<ComboBox>().Single(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = chosen;
                    dialog.Controls.OfType<Button>().Single(b => b.Text == "Save").PerformClick();
                };
                user.Start();
                // Blocks until the dialog closes.
                Click(Part<Button>(recorder, "btnFile"));
            }

            // The chosen name must reach both the recorder module and the line that shows it.
            Assert.Equal(chosen, ((FileModule)recorder.FileSinkModule).FileName);
            Assert.Equal(chosen, recorder.FileName);
        }
    }
}
