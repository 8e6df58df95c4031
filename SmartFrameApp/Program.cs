using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SmartFrame.App.Forms;
using SmartFrame.App.Forms.Controller;
using SmartFrame.App.Manager;

namespace SmartFrame.App
{
    /// <summary>
    /// The start: loads the desktop, the module assemblies beside the exe and the modules the
    /// desktop lists, then runs the main window. Leaving the main window saves the desktop.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// True when the program runs headless (command line "-headless"): modules show no status panels and pass data without the Controller.
        /// </summary>
        public static bool IsHeadless { get; set; }

        /// <summary>
        /// A measurement program loads only CAN specifications of the version it supports.
        /// </summary>
        public enum ProgramTypes
        {
            SmartFrame,
            Measurement,
        }

        public static ProgramTypes ProgramType { get; set; } = ProgramTypes.SmartFrame;

        /// <summary>
        /// The argument, if any, is the desktop file to load; else the default desktop beside the
        /// exe is used (a missing file means an empty desktop).
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // An exception from a UI event is logged and shown, and the program goes on.
            Application.ThreadException += (sender, e) => ErrorManager.Exception(e.Exception);

            // "-headless": the modules run without their status panels and pass data without the Controller.
            IsHeadless = Array.Exists(args, a => string.Equals(a, "-headless", StringComparison.OrdinalIgnoreCase));
            args = Array.FindAll(args, a => !string.Equals(a, "-headless", StringComparison.OrdinalIgnoreCase));
            string exeFolder = AppDomain.CurrentDomain.BaseDirectory;
            string desktopFile = args.Length > 0 ? Path.GetFullPath(args[0])
                : Path.Combine(exeFolder, Path.GetFileName(SettingsManager.DefaultDesktopFilename));
            SettingsManager.Instance.LoadDesktop(desktopFile);
            MainForm.DesktopFileName = desktopFile;
            LogFileManager.IsHeadless = ErrorManager.IsHeadless = IsHeadless;

            ControllerCore.Instance.Settings = SettingsManager.Instance.AppSettings.ModuleManagerSettings.ControllerSettings;
            ModuleManager.Instance.LoadModuleAssemblies(exeFolder);
            MainForm mainForm = MainForm.Instance;
            MainForm.Instance.AddViewDocked(Controller.Instance, Controller.Instance.Size, Controller.Instance.Settings.Location, true);
            HWMonitor hwMonitor = ModuleManager.Instance.HWMonitor;
            MainForm.Instance.AddViewDocked(hwMonitor, hwMonitor.Settings.Size, hwMonitor.Settings.Location, true);
            // The log first: a module that cannot be created is logged in the log view and the log file.
            LogFileManager.Instance.Initialize(SettingsManager.Instance.AppSettings.ModuleManagerSettings.LogManagerSettings);
            ILogView logView = LogFileManager.Instance.LogFileView;
            if (logView != null && logView.Form.MdiParent == null)
            {
                MainForm.Instance.AddViewDocked(logView.Form, logView.Form.Size, new Point(0, mainForm.ClientSize.Height - logView.Form.Height - 80), true);
            }
            ModuleManager.Instance.InitModules();
            ControllerCore.Instance.ConnectModules();
            Controller.Instance.UpdateForm();

            Application.Run(mainForm);
        }
    }
}
