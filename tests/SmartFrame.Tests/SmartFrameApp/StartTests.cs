using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SmartFrame.App;
using SmartFrame.App.Forms;
using SmartFrame.App.Manager;
using SmartFrame.App.Settings.Module.HW;
using Xunit;

namespace SmartFrame.Tests.SmartFrameApp
{
    /// <summary>
    /// The program as it is started (Program.Main) with an empty desktop (or one with a gateway
    /// module), in an application domain of its own so that its main window and managers are not
    /// those of the other tests. Once the main window idles an error is raised, on a worker or on
    /// the main window's thread (after a dialog opened and closed, with the gateway), and
    /// File → Exit is clicked.
    /// </summary>
    [Collection("App")]
    public class StartTests
    {
        /// <summary>
        /// The names of the threads the error boxes opened on, or null when the program did not
        /// end on the first Exit.
        /// </summary>
        static string[] Run(bool errorOnWorker, bool gateway, params string[] switches)
        {
            string desktop = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dtsf");
            AppDomain domain = AppDomain.CreateDomain("SmartFrame", null, AppDomain.CurrentDomain.SetupInformation);
            domain.SetData("args", new[] { desktop }.Concat(switches).ToArray());
            domain.SetData("errorOnWorker", errorOnWorker);
            domain.SetData("gateway", gateway);
            Thread main = new Thread(() => domain.DoCallBack(StartRaiseErrorAndExit)) { IsBackground = true };
            main.SetApartmentState(ApartmentState.STA);
            main.Start();
            bool ended = main.Join(60000);
            // The domain is not unloaded: under Mono the test host then crashes in a later test
            // that makes windows.
            string[] boxes = (string[])domain.GetData("boxes");
            File.Delete(desktop);
            return ended ? boxes : null;
        }

        static void StartRaiseErrorAndExit()
        {
            List<string> boxes = new List<string>();
            AppDomain.CurrentDomain.SetData("boxes", boxes.ToArray());
            Thread.CurrentThread.Name = "main window";
            string[] args = (string[])AppDomain.CurrentDomain.GetData("args");
            bool gateway = (bool)AppDomain.CurrentDomain.GetData("gateway");
            if (gateway)
            {
                SettingsManager.Instance.AppSettings.ModuleManagerSettings.ModuleSettingsList.Add(new MoxaOnCellSettings { IPAddress = "127.0.0.1", Port = 0 });
                SettingsManager.Instance.SaveDesktop(args[0]);
            }
            bool done = false;
            Application.Idle += (s, e) =>
            {
                if (done)
                {
                    return;
                }
                done = true;
                if (gateway)
                {
                    using (Form dialog = new Form())
                    {
                        dialog.Shown += (s2, e2) => dialog.Close();
                        dialog.ShowDialog();
                    }
                }
                ErrorManager.Instance.MessageBoxOutput = (text, caption, buttons, icon) =>
                {
                    boxes.Add(Thread.CurrentThread.Name);
                    AppDomain.CurrentDomain.SetData("boxes", boxes.ToArray());
                    return DialogResult.OK;
                };
                if ((bool)AppDomain.CurrentDomain.GetData("errorOnWorker"))
                {
                    Thread worker = new Thread(() => ErrorManager.Error("a worker's error")) { Name = "worker" };
                    worker.Start();
                    worker.Join();
                    // A box handed to the main window opens.
                    Application.DoEvents();
                }
                else
                {
                    ErrorManager.Error("an error");
                }
                ToolStripMenuItem file = MainForm.Instance.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "File");
                file.DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == "Exit").PerformClick();
            };
            Program.Main(args);
        }

        [Fact]
        public void AHeadlessRunShowsNoErrorBoxAndEndsOnTheFirstExit()
        {
            Assert.Equal(new string[0], Run(false, false, "-headless"));
        }

        [Fact]
        public void AHeadlessRunWithAGatewayModuleEndsOnTheFirstExitAfterADialogClosed()
        {
            Assert.Equal(new string[0], Run(false, true, "-headless"));
        }

        [Fact]
        public void AWorkersErrorShowsItsBoxOnTheMainWindowsThread()
        {
            Assert.Equal(new[] { "main window" }, Run(true, false));
        }
    }
}
