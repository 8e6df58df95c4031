using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SmartFrame.App.Forms;
using SmartFrame.App.Module;
using SmartFrame.App.Module.HW;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module;
using SmartFrame.App.Settings.Module.App;

namespace SmartFrame.App.Manager
{
    /// <summary>
    /// Loads the module assemblies, creates the modules the desktop lists and joins their pins.
    /// Pins are known by the ID of their DataInterfaceInfo: InterfaceInfoList[i] of a module's
    /// settings describes DataInterfaces[i] of the module.
    /// </summary>
    public class ModuleManager : INotifyPropertyChanged
    {
        public enum AppState
        {
            Off,
            ModulesInitialized,
            Running,
            Stopped,
            Exiting,
            Quitting,
        }

        private static ModuleManager instance;

        private readonly List<Type> moduleTypes = new List<Type>();
        private readonly List<Tuple<DataSource, DataSink>> joinedPins = new List<Tuple<DataSource, DataSink>>();
        private AppState state = AppState.Off;
        private HWMonitor hwMonitor;

        public static ModuleManager Instance => instance ?? (instance = new ModuleManager());

        private ModuleManager()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public List<SmartFrameModule> Modules { get; } = new List<SmartFrameModule>();

        /// <summary>
        /// Output pins of the modules by pin ID.
        /// </summary>
        public Dictionary<int, DataSource> DataSources { get; } = new Dictionary<int, DataSource>();

        /// <summary>
        /// Input pins of the modules by pin ID.
        /// </summary>
        public Dictionary<int, DataSink> DataSinks { get; } = new Dictionary<int, DataSink>();

        /// <summary>
        /// True while the program works through files without a user.
        /// </summary>
        public bool IsBatchMode { get; set; }

        public AppState State
        {
            get { return state; }
            set
            {
                if (state != value)
                {
                    state = value;
                    NotifyPropertyChanged(nameof(State));
                }
            }
        }

        /// <summary>
        /// The window that shows the status of the hardware modules.
        /// </summary>
        public HWMonitor HWMonitor => hwMonitor ?? (hwMonitor = new HWMonitor { Settings = Desktop.HWMonitorSettings });

        /// <summary>
        /// The recent files lists of the players, read from the history file on first use and
        /// written back when the modules close.
        /// </summary>
        public AppHistorySettings FileHistory
        {
            get
            {
                if (fileHistory == null)
                {
                    AppHistorySettings.Load(ref fileHistory);
                }
                return fileHistory;
            }
        }
        private AppHistorySettings fileHistory;

        private ModuleManagerSettings Desktop => SettingsManager.Instance.AppSettings.ModuleManagerSettings;

        /// <summary>
        /// Loads every assembly in the folder that holds a module class. Files that are no .NET
        /// assemblies or hold no module are left alone.
        /// </summary>
        public void LoadModuleAssemblies(string folder)
        {
            foreach (string file in Directory.GetFiles(folder, "*.dll"))
            {
                try
                {
                    AssemblyName name = AssemblyName.GetAssemblyName(file);
                    if (name.Name == typeof(ModuleManager).Assembly.GetName().Name)
                    {
                        continue;
                    }
                    Type[] types;
                    try
                    {
                        types = Assembly.LoadFrom(file).GetTypes();
                    }
                    catch (ReflectionTypeLoadException exc)
                    {
                        types = exc.Types.Where(t => t != null).ToArray();
                    }
                    moduleTypes.AddRange(types.Where(t => IsCreatable(t, typeof(SmartFrameModule))));
                }
                catch (Exception exc)
                {
                    LogManager.Log("Not a module assembly: " + file + " (" + exc.Message + ")", SwitchLevel.Verbose);
                }
            }
        }

        /// <summary>
        /// True for a class of the given base type that can be created. A type that cannot be
        /// loaded here (e.g. one with WPF fields under Mono, which has no WPF) is none.
        /// </summary>
        internal static bool IsCreatable(Type type, Type baseType)
        {
            try
            {
                return type != null && type.IsClass && !type.IsAbstract && baseType.IsAssignableFrom(type);
            }
            catch (TypeLoadException)
            {
                return false;
            }
        }

        /// <summary>
        /// Creates the module that the settings belong to (found by the settings' AssemblyName)
        /// and gives it these settings, turned into its own settings class.
        /// </summary>
        public SmartFrameModule CreateModule(ModuleSettings settings)
        {
            string assemblyFile = Path.GetFileName(settings.AssemblyName.Replace('\\', '/'));
            List<Type> candidates = moduleTypes.Where(t => string.Equals(Path.GetFileName(t.Assembly.Location), assemblyFile, StringComparison.OrdinalIgnoreCase)).ToList();
            Type moduleType = candidates.FirstOrDefault(t => t.Name == Path.GetFileNameWithoutExtension(assemblyFile)) ?? candidates.FirstOrDefault();
            if (moduleType == null)
            {
                return null;
            }
            SmartFrameModule module = (SmartFrameModule)Activator.CreateInstance(moduleType);
            object ownSettings = module.CreateSettings();
            if (ownSettings != null && ownSettings.GetType() != settings.GetType())
            {
                ConstructorInfo fromModuleSettings = ownSettings.GetType().GetConstructor(new Type[] { typeof(ModuleSettings) });
                if (fromModuleSettings != null)
                {
                    ownSettings = fromModuleSettings.Invoke(new object[] { settings });
                }
                else if (ownSettings is BaseSettings)
                {
                    ((BaseSettings)ownSettings).SettingsList = settings.SettingsList;
                }
            }
            else
            {
                ownSettings = settings;
            }
            // Hardware builds its status lines first: some modules show their settings on them
            // as soon as they get them (HW_HiLBox).
            (module as IHWModule)?.InitHWStatus();
            module.Settings = ownSettings;
            return module;
        }

        /// <summary>
        /// Creates the modules the desktop lists, prepares them, joins their pins and starts them.
        /// Settings whose module assembly is missing stay in the desktop untouched.
        /// </summary>
        public void InitModules()
        {
            List<ModuleSettings> settingsList = Desktop.ModuleSettingsList;
            for (int i = 0; i < settingsList.Count; i++)
            {
                SmartFrameModule module = null;
                try
                {
                    module = CreateModule(settingsList[i]);
                }
                catch (Exception exc)
                {
                    ErrorManager.Instance.HandleException(exc, SwitchLevel.Error);
                }
                if (module == null)
                {
                    LogManager.Log("No module for " + settingsList[i].Name + " (" + settingsList[i].AssemblyName + ")", SwitchLevel.Warning);
                    continue;
                }
                if (module.Settings is ModuleSettings)
                {
                    settingsList[i] = (ModuleSettings)module.Settings;
                }
                Modules.Add(module);
            }
            StartModules(Modules);
        }

        /// <summary>
        /// InitModulePrerequisite for all, then the pins are joined, then InitModule. Hardware
        /// goes into the HW monitor and is opened; views are docked in the main window.
        /// </summary>
        public void StartModules(IEnumerable<SmartFrameModule> modules)
        {
            List<SmartFrameModule> list = modules.ToList();
            foreach (SmartFrameModule module in list)
            {
                module.InitModulePrerequisite();
            }
            SetConnections();
            // Hardware modules open only when the modules are initialized (HW_MoxaOnCell,
            // HW_SMSEthernet look at the state).
            State = AppState.ModulesInitialized;
            foreach (SmartFrameModule module in list)
            {
                module.InitModule();
                IHWModule hwModule = module as IHWModule;
                if (hwModule != null)
                {
                    HWMonitor.HWSatusList.Add(hwModule.HWStatus);
                    hwModule.OpenHW();
                }
                ViewModule viewModule = module as ViewModule;
                if (viewModule != null && viewModule.Window != null)
                {
                    ViewSettings viewSettings = viewModule.Settings as ViewSettings;
                    // A view closed by the user is only hidden: its menu item shows it again.
                    viewModule.Window.HideOnClose = true;
                    if (string.IsNullOrEmpty(viewModule.Window.Text))
                    {
                        viewModule.Window.SetTitle((viewModule.Settings as ModuleSettings)?.Name);
                    }
                    MainForm.Instance.AddViewDocked(viewModule.Window,
                        viewSettings?.Size ?? viewModule.Window.Size,
                        viewSettings?.Location ?? viewModule.Window.Location,
                        viewSettings?.Show ?? true);
                }
            }
            HWMonitor.AllModulesInitiated = true;
            UpdateMenus();
        }

        /// <summary>
        /// Joins the pins as ModuleConnectionList says. With reconnectAll every pin is parted
        /// first; otherwise only connections not joined yet are added.
        /// </summary>
        public void SetConnections(bool reconnectAll = true)
        {
            lock (joinedPins)
            {
                if (reconnectAll)
                {
                    foreach (Tuple<DataSource, DataSink> pins in joinedPins)
                    {
                        pins.Item1.NewDataEvent -= pins.Item2.OnNewDataEvent;
                        pins.Item2.DataSourceObject = null;
                        pins.Item1.RaisePinConnection();
                        pins.Item2.RaisePinConnection();
                    }
                    joinedPins.Clear();
                }
                UpdatePinTables();
                foreach (ModuleConnection connection in Desktop.ModuleConnectionList)
                {
                    DataSource source;
                    DataSink sink;
                    if (connection.Type != ModuleConnection.ConnectionType.Data ||
                        !DataSources.TryGetValue(connection.DataSourceID, out source) ||
                        !DataSinks.TryGetValue(connection.DataSinkID, out sink) ||
                        joinedPins.Any(p => p.Item1 == source && p.Item2 == sink))
                    {
                        continue;
                    }
                    sink.DataSourceObject = source;
                    source.NewDataEvent += sink.OnNewDataEvent;
                    joinedPins.Add(Tuple.Create(source, sink));
                    source.RaisePinConnection();
                    sink.RaisePinConnection();
                }
            }
        }

        private void UpdatePinTables()
        {
            DataSources.Clear();
            DataSinks.Clear();
            foreach (SmartFrameModule module in Modules)
            {
                IIODataInterfaces ioModule = module as IIODataInterfaces;
                IOModuleSettings settings = module.Settings as IOModuleSettings;
                if (ioModule == null || settings == null)
                {
                    continue;
                }
                List<DataInterfaceInfo> infos = settings.InterfaceInfoList;
                for (int i = 0; i < infos.Count && i < ioModule.DataInterfaces.Count; i++)
                {
                    if (ioModule.DataInterfaces[i] is DataSource)
                    {
                        DataSources[infos[i].ID] = (DataSource)ioModule.DataInterfaces[i];
                    }
                    else if (ioModule.DataInterfaces[i] is DataSink)
                    {
                        DataSinks[infos[i].ID] = (DataSink)ioModule.DataInterfaces[i];
                    }
                }
            }
        }

        /// <summary>
        /// The first loaded module of the given type (class or interface), or null.
        /// </summary>
        public SmartFrameModule FindLoadedModule(Type moduleType)
        {
            return Modules.FirstOrDefault(m => moduleType.IsInstanceOfType(m));
        }

        /// <summary>
        /// Whether a loaded module serves RS485, CAN or Ethernet (Moxa, SMS Ethernet) devices.
        /// </summary>
        public bool isRS485ModuleAvailable() => Modules.Any(m => m is SmartFrame.App.Forms.Connection.IRS485Connection);

        public bool isCANModuleAvailable() => Modules.Any(m => m is SmartFrame.App.Forms.Connection.ICANConnection);

        public bool isEthernetModuleAvailable() => Modules.Any(m => m is SmartFrame.App.Forms.Connection.IMoxaOnCellConnection
            || m is SmartFrame.App.Forms.Connection.ISMSEthernetConnection);

        /// <summary>
        /// The desktop's connection from the source pin to the sink pin, or null.
        /// </summary>
        public ModuleConnection FindConnection(int dataSourceID, int dataSinkID)
        {
            return Desktop.ModuleConnectionList.FirstOrDefault(c => c.DataSourceID == dataSourceID && c.DataSinkID == dataSinkID);
        }

        /// <summary>
        /// The desktop settings (module settings and connections).
        /// </summary>
        public ModuleManagerSettings Settings => Desktop;

        /// <summary>
        /// Index in the desktop's connection list of the first connection from the source pin
        /// (any source for -1) to the sink pin (any sink for -1); -1 when there is none.
        /// </summary>
        public int FindConnectionIdx(int dataSourceID, int dataSinkID = -1)
        {
            return Desktop.ModuleConnectionList.FindIndex(c => (dataSourceID < 0 || c.DataSourceID == dataSourceID) && (dataSinkID < 0 || c.DataSinkID == dataSinkID));
        }

        /// <summary>
        /// Adds a data connection between the two pins, or returns the one that exists.
        /// </summary>
        public ModuleConnection Connect(int dataSourceID, int dataSinkID)
        {
            ModuleConnection connection = FindConnection(dataSourceID, dataSinkID);
            if (connection == null)
            {
                connection = new ModuleConnection(dataSourceID, dataSinkID, ModuleConnection.ConnectionType.Data);
                Desktop.ModuleConnectionList.Add(connection);
            }
            return connection;
        }

        /// <summary>
        /// Removes the connection at the index; join sets the connections again at once.
        /// </summary>
        public void RemoveConnection(int index, bool join)
        {
            Desktop.ModuleConnectionList.RemoveAt(index);
            if (join)
            {
                SetConnections();
            }
        }

        /// <summary>
        /// Removes a module, its settings and its connections from the desktop (sender: the module
        /// that asks); join sets the connections again at once.
        /// </summary>
        public void RemoveModule(SmartFrameModule module, object sender, bool join)
        {
            if (module == null || !Modules.Remove(module))
            {
                return;
            }
            Desktop.ModuleSettingsList.Remove(module.Settings as ModuleSettings);
            var pins = (module.Settings as IOModuleSettings)?.InterfaceInfoList?.Select(i => i.ID).ToList() ?? new List<int>();
            Desktop.ModuleConnectionList.RemoveAll(c => pins.Contains(c.DataSourceID) || pins.Contains(c.DataSinkID));
            module.Dispose();
            if (join)
            {
                SetConnections();
            }
        }

        /// <summary>
        /// Adds a connection from the source pin to the sink pin to the desktop; SetConnections
        /// joins it.
        /// </summary>
        public ModuleConnection Connect(DataInterfaceInfo dataSource, DataInterfaceInfo dataSink, ModuleConnection.ConnectionType type)
        {
            ModuleConnection connection = new ModuleConnection(dataSource.ID, dataSink.ID, type);
            Desktop.ModuleConnectionList.Add(connection);
            return connection;
        }

        /// <summary>
        /// Tells the main window to build its menus again from the modules' TSMIList.
        /// </summary>
        public void UpdateMenus()
        {
            NotifyPropertyChanged("Menus");
        }

        /// <summary>
        /// Tells the listeners that the modules or their connections changed.
        /// </summary>
        public void Update()
        {
            NotifyPropertyChanged(nameof(Modules));
        }

        /// <summary>
        /// Locks or unlocks every view except the sender's.
        /// </summary>
        public void LockAllViews(object sender, bool locked)
        {
            foreach (ViewModule viewModule in Modules.OfType<ViewModule>())
            {
                if (viewModule.Window != null && viewModule.Window != sender)
                {
                    viewModule.Window.Locked = locked;
                }
            }
        }

        /// <summary>
        /// Shows the settings of a module, or any other object, in a property grid.
        /// </summary>
        public void ShowPropertyGridDialog(object target)
        {
            ShowPropertyGridDialog(target, null);
        }

        /// <summary>
        /// Same dialog with the given title; null takes the module's name.
        /// </summary>
        public void ShowPropertyGridDialog(object target, string title)
        {
            SmartFrameModule module = target as SmartFrameModule;
            object shown = module != null ? module.Settings : target;
            // Settings show their HMIProperty attributes (category, editor, masks) through the HMI descriptor.
            HMITypeDescriptionProvider provider = new HMITypeDescriptionProvider();
            if (shown is BaseSettings)
            {
                TypeDescriptor.AddProvider(provider, shown);
                HMIPropertyAttribute.Init((BaseSettings)shown, false);
            }
            using (Form dialog = new Form())
            {
                dialog.Text = title ?? (shown as ModuleSettings)?.Name ?? Properties.Resources.str_settings;
                dialog.StartPosition = FormStartPosition.CenterParent;
                dialog.Size = new Size(400, 500);
                dialog.ShowInTaskbar = false;
                dialog.Controls.Add(new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = shown });
                dialog.ShowDialog();
            }
            if (shown is BaseSettings)
            {
                TypeDescriptor.RemoveProvider(provider, shown);
                HMIPropertyAttribute.Reset();
            }
        }

        /// <summary>
        /// Closes the hardware and disposes all modules; their settings stay in the desktop.
        /// </summary>
        public void CloseModules()
        {
            State = AppState.Exiting;
            foreach (SmartFrameModule module in Modules)
            {
                try
                {
                    (module as IHWModule)?.CloseHW();
                    (module as IFileSource)?.CloseSource();
                    module.Dispose();
                }
                catch (Exception exc)
                {
                    ErrorManager.Instance.HandleException(exc, SwitchLevel.Warning);
                }
            }
            Modules.Clear();
            fileHistory?.Save();
            State = AppState.Quitting;
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
