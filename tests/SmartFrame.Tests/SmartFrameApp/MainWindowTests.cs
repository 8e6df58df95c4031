/*
 * Checks the main window's View, Settings and Info menus, and the view windows that module start
 * creates from a desktop, all headless. Start loads the module assemblies, shows the main form,
 * replaces the desktop with the given settings and creates the modules, keeping the new ones for
 * Dispose. Dialog clicks a menu item that opens a modal dialog, reads a value from that dialog and
 * closes it, driven by a timer that ticks inside the dialog's own message loop. Dispose disposes
 * the kept modules, empties the desktop, rebuilds the menus, and then hides the main form and
 * destroys its handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using SmartFrame.App;
using SmartFrame.App.Forms;
using SmartFrame.App.Forms.ModuleForms;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Settings.Module;
using SmartFrame.App.Settings.Module.DataPro;
using SmartFrame.App.Settings.Module.File;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Tests.File_CANDataSink;
using SmartFrame.Tests.File_RawDataSink;
using Xunit;

namespace SmartFrame.Tests.SmartFrameApp
{
    /// <summary>
    /// The main window's menus and the views' windows as the start makes them from a desktop.
    /// </summary>
    [Collection("App")]
    public class MainWindowTests : IDisposable
    {
        /// <summary>
        /// Only the modules created through Start or added by a test; Dispose removes these from
        /// the manager's shared list.
        /// </summary>
        readonly List<SmartFrameModule> modules = new List<SmartFrameModule>();

        static SmartFrame.App.Settings.Module.App.ModuleManagerSettings Desktop => SettingsManager.Instance.AppSettings.ModuleManagerSettings;

        public void Dispose()
        {
            foreach (SmartFrameModule module in modules)
            {
                module.Dispose();
                ModuleManager.Instance.Modules.Remove(module);
            }
            Desktop.ModuleSettingsList.Clear();
            // Rebuilds the menus from the emptied desktop, so items for the removed modules do not
            // carry over into the next test.
            ModuleManager.Instance.UpdateMenus();
            // Workers start on the thread of the first open window when it has a handle
            // (HelperMethods.CheckForInvokationAndRunBGW); the tests run no message loop on it.
            MainForm.Instance.Hide();
            // DestroyHandle is protected and is invoked by reflection; the main form stays without
            // a handle until the next Start shows it.
            typeof(Control).GetMethod("DestroyHandle", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(MainForm.Instance, null);
        }

        /// <summary>
        /// The desktop's views created and docked as the start does.
        /// </summary>
        List<SmartFrameModule> Start(params ModuleSettings[] settings)
        {
            Program.IsHeadless = true;
            ErrorManager.IsHeadless = true;
            // Loads module assemblies from the test assembly's own folder.
            ModuleManager.Instance.LoadModuleAssemblies(Path.GetDirectoryName(typeof(MainWindowTests).Assembly.Location));
            MainForm.Instance.Show();
            // The desktop is replaced, not appended to, so only the given settings are created.
            Desktop.ModuleSettingsList.Clear();
            Desktop.ModuleSettingsList.AddRange(settings);
            int known = ModuleManager.Instance.Modules.Count;
            ModuleManager.Instance.InitModules();
            // New modules are the ones past the earlier count, in the order InitModules added
            // them; tests index them in the order of their settings.
            modules.AddRange(ModuleManager.Instance.Modules.Skip(known));
            return modules;
        }

        /// <summary>
        /// Single throws when no item, or more than one, has the text, so a missing or doubled menu
        /// entry fails the test.
        /// </summary>
        static ToolStripMenuItem Item(ToolStripItemCollection items, string text) =>
            items.OfType<ToolStripMenuItem>().Single(i => i.Text == text);

        /// <summary>
        /// Runs the click and reads the modal dialog it opens, then closes it. The test host has no
        /// entry assembly, so a dialog whose Load reads it fails there: it is read when it fails.
        /// </summary>
        static T Dialog<T>(Action click, Func<Form, T> read)
        {
            T value = default(T);
            Form seen = null;
            // Ticks every 50 ms. The first tick that finds a modal form only stores it; the next
            // tick reads the form and cancels it.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            // The dialog is closed a tick after it is seen, once its modal loop runs.
            timer.Tick += (s, e) =>
            {
                if (seen != null)
                {
                    timer.Stop();
                    value = read(seen);
                    // Setting DialogResult closes a modal form and ends its ShowDialog, so click()
                    // returns.
                    seen.DialogResult = DialogResult.Cancel;
                }
                seen = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
            };
            // If the dialog fails while loading, the value is read from the last open modal form
            // when the exception is raised.
            ThreadExceptionEventHandler failed = (s, e) => value = read(Application.OpenForms.Cast<Form>().Last(f => f.Modal));
            Application.ThreadException += failed;
            timer.Start();
            try
            {
                click();
            }
            finally
            {
                timer.Dispose();
                // The handler is removed even when click() throws, so later tests' exceptions are
                // not read. If no dialog was ever seen, value stays default.
                Application.ThreadException -= failed;
            }
            return value;
        }

        [Fact]
        public void AViewClosedByTheUserComesBackFromItsNamedItemInTheViewMenu()
        {
            ViewModule view = (ViewModule)Start(new BitStatesSettings()).Single();
            ToolStripMenuItem viewMenu = Item(MainForm.Instance.MainMenuStrip.Items, "View");
            ToolStripMenuItem item = Item(Item(viewMenu.DropDownItems, "Interpreted data").DropDownItems, "View_BitStates");

            // Closing hides the window rather than disposing it, and the menu item shows it again.
            view.Window.Close();
            Assert.False(view.Window.IsDisposed || view.Window.Visible);
            item.PerformClick();
            Assert.True(view.Window.Visible);
        }

        [Fact]
        public void TheSettingsMenuOpensEachModulesSettingsUnderItsKindWithItsUnplacedItems()
        {
            List<SmartFrameModule> started = Start(new CANFilterSettings(), new InterpretationSettings(), new BitStatesSettings());
            ToolStripMenuItem settingsMenu = Item(MainForm.Instance.MainMenuStrip.Items, "Settings");
            ToolStripMenuItem dataPro = Item(settingsMenu.DropDownItems, "Data processing");

            // Only available top items count, in menu order; others may exist but be hidden.
            Assert.Equal(new[] { "Application", "Data processing", "Views" }, settingsMenu.DropDownItems.Cast<ToolStripItem>().Where(i => i.Available).Select(i => i.Text));
            Assert.Equal(new[] { "CAN Filter", "Interpretation", "CAN Specification File..." }, dataPro.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));
            // The grid must show the view module's own settings object, not a copy.
            Assert.Same(started[2].Settings, Dialog(Item(Item(settingsMenu.DropDownItems, "Views").DropDownItems, "View_BitStates").PerformClick, d => d.Controls.OfType<PropertyGrid>().Single().SelectedObject));
            Assert.Same(SettingsManager.Instance.AppSettings, Dialog(Item(settingsMenu.DropDownItems, "Application").PerformClick, d => d.Controls.OfType<PropertyGrid>().Single().SelectedObject));
        }

        [Fact]
        public void TheHWMonitorAndTheLogViewClosedByTheUserComeBackFromTheViewMenuAndTheDesktopKeepsThem()
        {
            // The log view exists only when LogFileManager is not headless; the instance is
            // disposed so a fresh one is built with a view.
            LogFileManager.IsHeadless = false;
            LogFileManager.DisposeInstance();
            try
            {
                Start();
                MainForm.Instance.AddViewDocked(ModuleManager.Instance.HWMonitor, ModuleManager.Instance.HWMonitor.Size, ModuleManager.Instance.HWMonitor.Location, true);
                ILogView logView = LogFileManager.Instance.LogFileView;
                MainForm.Instance.AddViewDocked(logView.Form, logView.Form.Size, logView.Form.Location, true);
                // Rebuilds the menus after docking, so items for the two windows exist.
                ModuleManager.Instance.UpdateMenus();
                ToolStripMenuItem viewMenu = Item(MainForm.Instance.MainMenuStrip.Items, "View");

                foreach (Form view in new Form[] { ModuleManager.Instance.HWMonitor, logView.Form })
                {
                    view.Close();
                    Assert.False(view.IsDisposed || view.Visible);
                    // The item is found by the window's own title.
                    Item(viewMenu.DropDownItems, view.Text).PerformClick();
                    Assert.True(view.Visible);
                }
                // Saving the desktop must succeed with both windows on it.
                Assert.True(SettingsManager.Instance.SaveDesktop(Umrr2.TempFile("monitor.dtsf")));
            }
            finally
            {
                ModuleManager.Instance.HWMonitor.Hide();
                LogFileManager.DisposeInstance();
                // Restores the headless log manager even when an assert fails.
                LogFileManager.IsHeadless = true;
            }
        }

        [Fact]
        public void AnItemTaggedWithNoSubmenuOfItsMenuGoesStraightIntoTheMenu()
        {
            SmartFrameModule viewer = Start(new TMStatisticViewerSettings()).Single();
            ToolStripMenuItem viewMenu = Item(MainForm.Instance.MainMenuStrip.Items, "View");

            // The viewer's item must appear directly in the View menu, not in a submenu named
            // "Disabled".
            Assert.DoesNotContain(viewMenu.DropDownItems.Cast<ToolStripItem>(), i => i.Text == "Disabled");
            Assert.Contains(viewMenu.DropDownItems.Cast<ToolStripItem>(), i => i.Text == ((ModuleSettings)viewer.Settings).Name);
        }

        [Fact]
        public void TitlesAndLogLinesShowTheModuleNamesOfTheirResourcesOrTypes()
        {
            List<SmartFrameModule> views = Start(new CSVExportSettings(), new CANChannelListSettings());
            Assert.Equal(new[] { "Export to File", "View_CANChannelList" }, views.Select(v => ((ViewModule)v).Window.Text));

            List<string> log = new List<string>();
            // Collects each log message while the sink records one frame.
            EventHandler<ILogEntry> onLog = (s, e) => log.Add(e.Message);
            LogManager.Instance.NewLogEntry += onLog;
            var sink = Umrr2.Create<Modules.File.CANDataSink.File_CANDataSink>(new CANDataSinkSettings { NextRecordFileName = Umrr2.TempFile("names.dr2") });
            modules.Add(sink);
            CanFiles.Record(sink, new SmartFrame.Basic.SFDataItem[] { CanFiles.Frame<SmartFrame.App.Module.IO.CANData>(1, 0x123, 0, 1) });
            LogManager.Instance.NewLogEntry -= onLog;
            // The log line must begin with the sink's module name.
            Assert.Contains(log, l => l.StartsWith("File_CANDataSink: Start saving data to "));
        }

        [Fact]
        public void TheSettingsItemOfAViewsOwnMenuOpensItsSettings()
        {
            ViewModule view = (ViewModule)Start(new SensorStatusSettings()).Single();
            // The settings item is the last one in the grid's context menu.
            ToolStripItem settings = ((DataGridForm)view.Window).DataGridControl.GridContextMenu.Items.Cast<ToolStripItem>().Last();

            Assert.Same(view.Settings, Dialog(settings.PerformClick, d => d.Controls.OfType<PropertyGrid>().Single().SelectedObject));
        }

        [Fact]
        public void InfoAboutShowsTheAboutBoxUnregistered()
        {
            Start();
            ToolStripMenuItem about = Item(MainForm.Instance.MainMenuStrip.Items, "Info").DropDownItems.OfType<ToolStripMenuItem>().Single();

            string app = Dialog(about.PerformClick, d => ((TransparentLabel)((AboutBox)d).Controls.Find("lblApp", true).Single()).Text);
            // The About box's application label must end with the unregistered marker.
            Assert.EndsWith("| unregistered", app);
        }
    }
}
