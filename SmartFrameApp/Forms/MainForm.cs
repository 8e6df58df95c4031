using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.HW;
using SmartFrame.App.Properties;
using SmartFrame.App.Settings.Module;
using SmartFrame.Forms.Docking;

namespace SmartFrame.App.Forms
{
    /// <summary>
    /// The main window. Its menus are built from the TSMIList of every module; the Controller,
    /// the HW monitor and the views are docked in it. Closing it shuts the modules down and saves
    /// the desktop.
    /// </summary>
    public class MainForm : Form
    {
        public delegate void ApplicationClosingEventHandler(ref bool cancel);

        private static MainForm instance;

        private readonly MenuStrip menuStrip = new MenuStrip();
        private readonly ToolStrip toolStrip = new ToolStrip();
        private readonly ToolStripMenuItem[] mainMenus;

        public static MainForm Instance => instance ?? (instance = new MainForm());

        /// <summary>
        /// Raised before the program exits; a handler can cancel the exit.
        /// </summary>
        public event ApplicationClosingEventHandler ApplicationClosing;

        /// <summary>
        /// Raised when the run-time user level changes; views refresh what depends on it.
        /// </summary>
        public event Action userLevelChanged;

        /// <summary>
        /// Asks the modules before a menu function (sender: its menu item) runs; a handler that
        /// throws vetoes it. The menu of this program has no function a module vetoes yet.
        /// </summary>
        public event EventHandler canExecuteFunctionEvent;

        private MainForm()
        {
            Text = Resources.title_MainForm;
            Icon = StaticResources.SF_Transparent_Icon;
            Size = new Size(1200, 850);
            IsMdiContainer = true;
            DockContent.DockHost = this;

            ToolStripMenuItem fileMenu = new ToolStripMenuItem("File");
            mainMenus = new ToolStripMenuItem[]
            {
                fileMenu,
                new ToolStripMenuItem("View"),
                new ToolStripMenuItem("Settings"),
                new ToolStripMenuItem("Tools"),
                new ToolStripMenuItem("Info"),
            };
            menuStrip.Items.AddRange(mainMenus);
            MainMenuStrip = menuStrip;
            Controls.Add(toolStrip);
            Controls.Add(menuStrip);
            BuildMenus();
            ModuleManager.Instance.PropertyChanged += ModuleManager_PropertyChanged;
        }

        /// <summary>
        /// Set once the program exits.
        /// </summary>
        public bool DoExit { get; private set; }

        private void ModuleManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Menus")
            {
                if (InvokeRequired)
                {
                    BeginInvoke(new MethodInvoker(BuildMenus));
                }
                else
                {
                    BuildMenus();
                }
            }
        }

        /// <summary>
        /// Fills the menus and the tool bar with the program's own items and the modules' items.
        /// A module item goes where its MenuItemHandling tag says; items of hidden modules and
        /// items the user level may not see are left out.
        /// </summary>
        private void BuildMenus()
        {
            foreach (ToolStripMenuItem menu in mainMenus)
            {
                menu.DropDownItems.Clear();
            }
            toolStrip.Items.Clear();
            mainMenus[(int)MenuSwitch.File].DropDownItems.Add("Save desktop", null, (s, e) => SaveSettingsThreadSave(DesktopFileName));
            mainMenus[(int)MenuSwitch.File].DropDownItems.Add("Exit", null, (s, e) => Close());
            mainMenus[(int)MenuSwitch.View].DropDownItems.Add(Resources.title_Controller, null, (s, e) => ShowView(Controller.Controller.Instance));
            mainMenus[(int)MenuSwitch.View].DropDownItems.Add(Resources.title_HWMonitor, null, (s, e) => ShowView(ModuleManager.Instance.HWMonitor));
            if (!LogFileManager.IsHeadless)
            {
                mainMenus[(int)MenuSwitch.View].DropDownItems.Add(Resources.title_LogFileMonitor, null, (s, e) => LogFileManager.Instance.LogFileView?.Show());
            }
            string appSettings = SettingsSubMenus[(int)MenuSwitch.SettingsApp];
            mainMenus[(int)MenuSwitch.Settings].DropDownItems.Add(appSettings, null, (s, e) => ModuleManager.Instance.ShowPropertyGridDialog(SettingsManager.Instance.AppSettings, appSettings));
            List<ToolStripMenuItem> settingsMenus = new List<ToolStripMenuItem>();
            for (MenuSwitch kind = MenuSwitch.SettingsDataPro; kind <= MenuSwitch.SettingsHW; kind++)
            {
                settingsMenus.Add(SubMenu(mainMenus[(int)MenuSwitch.Settings], MenuSwitch.Settings, kind));
            }
            mainMenus[(int)MenuSwitch.Info].DropDownItems.Add(Resources.tsmiInfoMenuAbout, null, (s, e) =>
            {
                using (AboutBox aboutBox = new AboutBox())
                {
                    aboutBox.ShowDialog(this);
                }
            });

            foreach (SmartFrameModule module in ModuleManager.Instance.Modules)
            {
                if ((module.Settings as IOModuleSettings)?.Invisible == true)
                {
                    continue;
                }
                string name = (module.Settings as ModuleSettings)?.Name;
                name = string.IsNullOrEmpty(name) ? module.GetType().Name : name;
                // Each module's settings open from the Settings menu, under its kind; its items
                // that name no place go beside them.
                ToolStripMenuItem settingsMenu = SubMenu(mainMenus[(int)MenuSwitch.Settings], MenuSwitch.Settings, SettingsSubMenu(module));
                settingsMenu.DropDownItems.Add(name, null, (s, e) => ModuleManager.Instance.ShowPropertyGridDialog(module));
                if (module.TSMIList == null)
                {
                    continue;
                }
                foreach (ToolStripMenuItem tsmi in module.TSMIList)
                {
                    MenuItemHandling handling = tsmi.Tag as MenuItemHandling;
                    if (handling == null)
                    {
                        settingsMenu.DropDownItems.Add(tsmi);
                        continue;
                    }
                    if (handling.Menu == MenuSwitch.Controller || (int)handling.Menu >= mainMenus.Length)
                    {
                        continue;
                    }
                    if (string.IsNullOrEmpty(tsmi.Text))
                    {
                        // A module leaves its item's text and, for a view, its action to the program:
                        // the module's name, and the view's window shown (an item with a submenu opens that).
                        tsmi.Text = name;
                        ViewModule viewModule = module as ViewModule;
                        if (viewModule?.Window != null && !tsmi.HasDropDownItems)
                        {
                            tsmi.Click += (s, e) => ShowView(viewModule.Window);
                        }
                    }
                    tsmi.Visible = handling.AccessControlAttribute == null || handling.AccessControlAttribute.Browsable;
                    if (handling.Menu == MenuSwitch.Toolbar)
                    {
                        toolStrip.Items.Add(tsmi);
                        continue;
                    }
                    ToolStripMenuItem parent = mainMenus[(int)handling.Menu];
                    if (handling.SubMenu != MenuSwitch.NoSubMenu)
                    {
                        parent = SubMenu(parent, handling.Menu, handling.SubMenu);
                    }
                    int index = Math.Min(Math.Max(handling.Index, 0), parent.DropDownItems.Count);
                    parent.DropDownItems.Insert(index, tsmi);
                }
            }
            foreach (ToolStripMenuItem settingsMenu in settingsMenus)
            {
                settingsMenu.Visible = settingsMenu.HasDropDownItems;
            }
            toolStrip.Visible = toolStrip.Items.Count > 0;
        }

        private static readonly string[] ViewSubMenus = { "Raw data", "CAN data", "Interpreted data", "SaphirX" };
        private static readonly string[] SettingsSubMenus = { "Application", "Data processing", "Views", "Files", "Hardware" };

        /// <summary>
        /// The submenu of the Settings menu for the module's kind.
        /// </summary>
        private static MenuSwitch SettingsSubMenu(SmartFrameModule module)
        {
            if (module is IFileModule || module is IFileSource)
            {
                return MenuSwitch.SettingsFile;
            }
            if (module is IHWModule)
            {
                return MenuSwitch.SettingsHW;
            }
            return module is ViewModule ? MenuSwitch.SettingsView : MenuSwitch.SettingsDataPro;
        }

        /// <summary>
        /// The submenu of the View or Settings menu; a tag that is no submenu of the menu gives the menu itself.
        /// </summary>
        private static ToolStripMenuItem SubMenu(ToolStripMenuItem parent, MenuSwitch menu, MenuSwitch subMenu)
        {
            string[] names = menu == MenuSwitch.View ? ViewSubMenus : menu == MenuSwitch.Settings ? SettingsSubMenus : null;
            int i = (int)subMenu;
            if (names == null || i < 0 || i >= names.Length)
            {
                return parent;
            }
            string text = names[i];
            foreach (ToolStripItem item in parent.DropDownItems)
            {
                if (item is ToolStripMenuItem && item.Text == text && item.Tag == null)
                {
                    return (ToolStripMenuItem)item;
                }
            }
            ToolStripMenuItem newSubMenu = new ToolStripMenuItem(text);
            parent.DropDownItems.Add(newSubMenu);
            return newSubMenu;
        }

        private void ShowView(Form form)
        {
            form.Show();
            form.BringToFront();
        }

        /// <summary>
        /// Shows a window inside the main window at the given place.
        /// </summary>
        public void AddViewDocked(Form form, Size size, Point location, bool show)
        {
            form.StartPosition = FormStartPosition.Manual;
            if (form is DockContent)
            {
                ((DockContent)form).DockState = DockState.Document;
            }
            else
            {
                form.MdiParent = this;
            }
            form.Size = size;
            form.Location = location;
            if (show)
            {
                form.Show();
            }
        }

        public DialogResult ShowMessageBox(string text, string caption, MessageBoxButtons buttons, System.Windows.MessageBoxImage image)
        {
            // The WPF image values are those of MessageBoxIcon.
            return System.Windows.Forms.MessageBox.Show(this, text, caption, buttons, (MessageBoxIcon)(int)image);
        }

        /// <summary>
        /// The desktop file the program saves to: the one loaded, else the default one.
        /// </summary>
        public static string DesktopFileName { get; set; }

        /// <summary>
        /// Saves the desktop on the main window's thread.
        /// </summary>
        public void SaveSettingsThreadSave(string fileName)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<string>(SaveSettingsThreadSave), fileName);
                return;
            }
            SettingsManager.Instance.SaveDesktop(fileName);
        }

        /// <summary>
        /// Opens the help page with this file name from the Help folder beside the program; a
        /// missing page is logged.
        /// </summary>
        public void MainForm_HelpRequested_ByString(string helpPage)
        {
            string path = Path.Combine(Application.StartupPath, "Help", helpPage);
            if (!File.Exists(path))
            {
                LogFileManager.Log("Help page not found: " + path, SwitchLevel.Warning);
                return;
            }
            System.Diagnostics.Process.Start(path);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (e.Cancel || DoExit)
            {
                return;
            }
            bool cancel = false;
            ApplicationClosing?.Invoke(ref cancel);
            if (cancel)
            {
                e.Cancel = true;
                return;
            }
            DoExit = true;
            Controller.ControllerCore.Instance.Shutdown();
            SaveSettingsThreadSave(DesktopFileName);
            ModuleManager.Instance.PropertyChanged -= ModuleManager_PropertyChanged;
            ModuleManager.Instance.CloseModules();
            LogFileManager.DisposeInstance();
        }
    }
}
