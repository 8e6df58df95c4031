/*
 * Shared base for wizard pages that choose a map source for the world map, fetch or reuse a map
 * file, and show the site's geo location and north angle from the TISF settings. OnPageEnter
 * rebuilds cmbProvider as tuples of display text, availability flag and provider. Index 0 is the
 * own-file entry, index 1 the no-provider entry, and later indexes come from the virtual Providers
 * list. A background thread then probes each provider's referer URL on its own thread within an
 * 8-second budget. Back on the UI thread, it marks entries available or not and reselects the last
 * used provider. OnPageLeave and OnFlush save the selected entry's text as the last used provider
 * and convert each sensor's local position to latitude and longitude.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Win32;

using GMap.NET;
using GMap.NET.MapProviders;
using GMap.NET.WindowsPresentation;

using SmartFrame.Basic;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.WPF.Controls;
using SmartFrame.Util;
using System.Diagnostics;
using SmartFrame.App;
using SmartFrame.App.Manager;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    /// <summary>
    /// This page is for setting up the world map 
    /// </summary>
    public partial class IWConfiguration
    {
        /// <summary>
        /// Static, so it is shared by every page instance; InitGMap does its proxy setup only while
        /// this is false.
        /// </summary>
        static bool isGMapInitialized = false;
        #region Fields (private)
        /// <summary>
        /// Pointer to the master control
        /// </summary>
        protected View_TMEMConfigurator Master;
        protected string currentFile;
        /// <summary>
        /// Rebuilt in sensorPositionChange from the TISF location and map orientation; converts
        /// local world X/Y into geo coordinates.
        /// </summary>
        private GeoToLocalWorldTransform MapTrafo;

        #endregion

        #region Methods

        /// <summary>
        /// Creates a GMap file for the world map on the TISF page
        /// </summary>
        /// <param name="path">Destination path</param>
        /// <param name="tisfName">TISF name used for the filename</param>
        /// <param name="provider">Map provider</param>
        /// <param name="zoom">Number of downloaded zoom steps</param>
        /// <param name="area">GPS coordinates area for which a map is to be downloaded</param>
        protected string CreateGMapFile(string path, string tisfName, GMapProvider provider, int zoom, RectLatLng area)
        {
            // Check if file exist already
            try
            {
                // The expected file name is built from provider, path, TISF name, zoom and the
                // centre of the area; if a matching file already exists, it is returned without
                // downloading, and any exception here just falls through to the download path.
                string gmapFile = GMapFileLoader.fileName(provider, path, tisfName, zoom, area.LocationMiddle);
                string loadableMapFile = FileUtil.GetExistingFileName(FileUtil.GetAbsolutePath(gmapFile), tisfName);
                if (File.Exists(loadableMapFile))
                    return loadableMapFile;
            }
            catch
            {
                // no existing file, search to generate one
            }
            // Download path: the wait state is started through the Dispatcher so it is set on the
            // UI thread, and the finally block ends it on every exit after this point.
            try
            {
                Dispatcher.Invoke(new Action(AppHelpers.StartWait));
                InitGMap();

                // The provider is initialised before the loader is configured with it.
                provider.OnInitialized();

                GMapFileLoader loader = new GMapFileLoader(Root as Window);

                loader.Path = path;
                loader.TISFName = tisfName;

                loader.Provider = provider;
                loader.Zoom = zoom;
                loader.Area = area;
                // Success needs both a true result from Start and no Error; otherwise loader.Error
                // is thrown, and if Error is null the throw statement raises a
                // NullReferenceException instead.
                if (loader.Start() && loader.Error == null)
                    return loader.LoadedFile;
                throw loader.Error;
            }
            catch (Exception ex)  // catch Exception because up-call of Progress is visible in throw from loader.Start()
            {
                throw ex;
            }
            finally
            {
                Dispatcher.Invoke(new Action(AppHelpers.EndWait));
            }
        }

        /// <summary>
        /// Null whenever Master has been cleared (Dispose does this) or form or MDXControl is
        /// missing.
        /// </summary>
        protected MDXTMEMControl TMEMControl { get { return Master?.form?.MDXControl;  } }

        /// <summary>
        /// Null if any link of the chain is null; members that use it dereference it directly.
        /// </summary>
        protected TISFSettings tisf { get { return TMEMControl?.Settings?.TISF; } }

        protected virtual bool isToolWizard { get { return false; } }

        #region provider helper

        /// <summary>
        /// Null in this class; OnPageEnter and FindProviderByName iterate it with foreach, so a
        /// page that reaches them needs a non-null list.
        /// </summary>
        protected virtual List<GMapProvider> Providers { get { return null; } }

        /// <summary>
        /// Relies on the fixed combo layout built in OnPageEnter: 0 is the own-file entry, 1 the
        /// no-provider entry.
        /// </summary>
        protected bool isFileProvider { get { return 0 == cmbProvider.SelectedIndex; } }
        protected bool isNoProvider { get { return 1 == cmbProvider.SelectedIndex; } }

        protected GMapProvider loadProvider
        {
            get
            {
                // The file entry stores a null provider, so it is mapped to EmptyProvider here;
                // the no-provider entry already stores EmptyProvider.Instance, so both fixed
                // entries yield the same instance.
                if (isFileProvider)
                    return EmptyProvider.Instance;
                // Needs a selected tuple entry; with nothing selected the cast gives null and
                // Item3 throws.
                Tuple<string, bool, GMapProvider> provider = cmbProvider.SelectedItem as Tuple<string, bool, GMapProvider>;
                return provider.Item3;
            }
        }
        /// <summary>
        /// Compares by reference against the shared EmptyProvider instance.
        /// </summary>
        protected bool IsNullOrEmptyProvider(GMapProvider p) { return p == null || p == EmptyProvider.Instance; }

        #endregion

        #endregion

        #region Constructors

        public IWConfiguration(View_TMEMConfigurator Master)
        {
            this.Master = Master;
            this.InitializeComponent();
            // The angle input and its unit label are shown for every runtime user level except
            // Service.
            SmartFrame.App.Settings.Module.App.SFUserLevel userLevel = SmartFrame.App.Manager.SettingsManager.Instance.AppSettings.ModuleManagerSettings.UserLevelRunTime;
            if(userLevel != SmartFrame.App.Settings.Module.App.SFUserLevel.Service)
            {
                AngleInput.Visibility = Visibility.Visible;
                PosAngleUnit.Visibility = Visibility.Visible;
            }
            else
            {
                AngleInput.Visibility = Visibility.Collapsed;
                PosAngleUnit.Visibility = Visibility.Collapsed;
            }
            // Both the search button and LoadBtn go to the same virtual handler; Dispose detaches
            // both.
            searchControl.searchButton.Click += searchButton_Click;
            LoadBtn.Click += searchButton_Click;

            #region ToolWizard Angle unit
            // The unit label uses the degree converter's bracketed unit text.
            PosAngleUnit.Content = HMIUnitConverter.angleConverterDeg.UnitTextEmbraced;
            #endregion

            ShowHelp.ActionHook += ShowHelp_ActionHook;
            ShowHelp.ErrorHook += ShowHelp_ErrorHook;
        }
        #endregion

        #region WizardPage virtuals 

        public override void Dispose()
        {
            // Detaches exactly the handlers attached in the constructor.
            ShowHelp.ActionHook -= ShowHelp_ActionHook;
            ShowHelp.ErrorHook -= ShowHelp_ErrorHook;
            searchControl.searchButton.Click -= searchButton_Click;
            LoadBtn.Click -= searchButton_Click;

            // After this, TMEMControl and tisf return null.
            Master = null;
            base.Dispose();
        }

        public override object getMouseInfo(System.Drawing.Point at)
        {
            // Forwards the query to TMEMControl.
            return TMEMControl.getMouseInfo(at);
        } // getMouseInfo

        public override bool hasMouseInfo
        {
            get { return true; }
        } // hasMouseInfo

        // Called before the page is shown
        public override void OnPageEnter()
        {
            ResetInfo();
            
            // The orientation tool and the ViewOrientation and Reset menu items stay disabled
            // while this page is shown; OnPageLeave turns them back on.
            Master.tsmiOrientationTool.Enabled = false;

            TMEMControl.EnableMenuItem(MDXTMEMControl.menuItemID.ViewOrientation, false);
            TMEMControl.EnableMenuItem(MDXTMEMControl.menuItemID.Reset, false);

            // Move the camera to the bird's eyeview position
            TMEMControl.WorldOrientationTool.Reset(false);
            TMEMControl.SetToBirdView();

            InitGMap();

            // The handler is detached while the list is rebuilt and preselected, so clearing and
            // setting SelectedIndex do not run cmbProvider_SelectionChanged; it is reattached
            // below.
            cmbProvider.SelectionChanged -= cmbProvider_SelectionChanged;
            // The items are cleared first, so the list is rebuilt on each page entry.
            cmbProvider.Items.Clear();
            if (cmbProvider.Items.Count == 0)
            {
                // Tuple layout: Item1 is display text, Item2 is the availability flag and Item3 is
                // the provider. Both fixed entries start as available, and each listed provider
                // starts as unavailable until checked.
                cmbProvider.Items.Add(new Tuple<string, bool, GMapProvider>(Properties.Resources.IWConfigurationFileProvider, true, null));
                cmbProvider.Items.Add(new Tuple<string, bool, GMapProvider>(NoProviderText, true, EmptyProvider.Instance));
                foreach (GMapProvider provider in Providers)
                    cmbProvider.Items.Add(new Tuple<string, bool, GMapProvider>($"{provider}", false, provider));
            }
            // Starts on the no-provider entry; the background check may later select the last used
            // provider.
            cmbProvider.SelectedIndex = 1;

            cmbProvider.SelectionChanged += cmbProvider_SelectionChanged;

            // The reachability check runs off the UI thread with this page as argument, so
            // entering the page is not blocked by network timeouts.
            new System.Threading.Thread(new ParameterizedThreadStart(CheckSetMapProviders)).Start(this);

            // Help is shown only when the wizard settings allow it and the help content is valid.
            ShowHelp.Visibility = Master.settings.ShowWizardHelp && ShowHelp.ValidHelp ? Visibility.Visible : Visibility.Collapsed;
            (this.Root as Wizard).ContextHelp += OnContextHelp;

            // An invalid geo coordinate shows as 0/0; Coord.X holds latitude and Coord.Y
            // longitude.
            if (tisf.Location.IsGeoCoordinateValid)
            {
                Coord.Y = tisf.Location.Longitude; // Reversed because of X/Y vs N/E                 
                Coord.X = tisf.Location.Latitude;
            }
            else
                Coord.X = Coord.Y = 0.0;

            // The map north angle is shown with two decimals.
            AngleInput.Text = string.Format(Helper.EMCONSTS.FORMATSTRING_FLOAT_2DECIMALS, tisf.Location.Map.North);

            // Runs after the north angle is known, because WGS enabling depends on it.
            UpdateWGSEnable();

            base.OnPageEnter();
        } // OnPageEnter

        protected virtual string NoProviderText { get; }

        /// <summary>
        /// Used both as the per-URL network timeout and as the total join budget in
        /// CheckSetMapProviders.
        /// </summary>
        const int CheckURLTimeOut = 8000; // 8 Seconds

        static void CheckProviderURL(object provider)
        {
            if (!(provider is ProviderItemToCheck check))
                return;
            long startInternetConnection = Environment.TickCount;

            // An entry with a blank URL counts as available without any network access; the result
            // is written into the shared item and read after Join.
            check.available = string.IsNullOrWhiteSpace(check.url) || NetworkUtil.IsINetPresent(check.url, CheckURLTimeOut);
            LogManager.Log($"Check URL: {check.url}  state {check.available} - answer {Environment.TickCount - startInternetConnection} ms");
        }

        /// <summary>
        /// id is the index of the entry in cmbProvider.Items, so results can be written back to the
        /// right tuple; available is written by the worker thread.
        /// </summary>
        class ProviderItemToCheck
        {
            public int id { get; set; }
            public string url { get; set; }
            public bool available { get; set; }
        }

        /// <summary>
        /// Thread entry adapter; an argument that is not an IWConfiguration is ignored.
        /// </summary>
        static void CheckSetMapProviders(object o)
        {
            (o as IWConfiguration)?.CheckSetMapProviders();
        }
        
        List<ProviderItemToCheck> ProvidersToCheck()
        {
            List<ProviderItemToCheck> providers = new List<ProviderItemToCheck>();
            // Starts at 2 to skip the two fixed entries; only providers with a non-blank
            // RefererUrl are checked.
            for (int itemIndex = 2; itemIndex < cmbProvider.Items.Count; itemIndex++)
            {
                Tuple<string, bool, GMapProvider> item = cmbProvider.Items[itemIndex] as Tuple<string, bool, GMapProvider>;
                if (!String.IsNullOrWhiteSpace(item?.Item3?.RefererUrl))
                    providers.Add(new ProviderItemToCheck() { id = itemIndex, url = item?.Item3?.RefererUrl, available=false });
            }
            return providers;
        }

        void UpdateProviderList(List<ProviderItemToCheck> checkedProvider)
        {

            // Becomes true as soon as any checked URL answered.
            bool isOnline = false;
            foreach (ProviderItemToCheck p in checkedProvider)
            {
                isOnline |= p.available;
                Tuple<string, bool, GMapProvider> item = cmbProvider.Items[p.id] as Tuple<string, bool, GMapProvider>;
                // Tuples are immutable, so an entry whose flag changed is replaced in place.
                if (item.Item2 != p.available)
                    cmbProvider.Items[p.id] = new Tuple<string, bool, GMapProvider>(item.Item1, p.available, item.Item3);
            }
            // Providers without a referer URL cannot be checked themselves and take the overall
            // online state. For example, if one of two checked providers answers, they are all
            // marked available. If none answers, or nothing was checked at all, they are marked
            // unavailable and the internet status info is shown.
            for (int itemIndex = 2; itemIndex < cmbProvider.Items.Count; itemIndex++)
            {
                Tuple<string, bool, GMapProvider> item = cmbProvider.Items[itemIndex] as Tuple<string, bool, GMapProvider>;
                if (String.IsNullOrWhiteSpace(item?.Item3?.RefererUrl) && isOnline != item.Item2)
                    cmbProvider.Items[itemIndex] = new Tuple<string, bool, GMapProvider>(item.Item1, isOnline, item.Item3);
            }
            InternetStatusInfo.Visibility = isOnline ? Visibility.Collapsed : Visibility.Visible;
        }

        void CheckSetMapProviders()
        {
            // The list is built on the UI thread because it reads combo items.
            List<ProviderItemToCheck> CheckList = Dispatcher.Invoke(ProvidersToCheck);
            // Shared deadline for all joins: now plus 8000 ms.
            long maxTili = Environment.TickCount + CheckURLTimeOut;

            Dictionary<ProviderItemToCheck, Thread> threads = new Dictionary<ProviderItemToCheck,Thread>();


            // All threads are started before any is joined, so the checks run in parallel.
            foreach (ProviderItemToCheck item in CheckList)
            {
                Thread thread = new Thread(CheckProviderURL);
                threads[item] = thread;
                thread.Start(item);
            }

            long start = Environment.TickCount;

            foreach (ProviderItemToCheck item in threads.Keys)
            {
                Thread thread = threads[item];
                try
                {
                    // Waits for the time left until the shared deadline, clamped to 100..8000 ms.
                    // For example, if the first join used 7950 ms, each later thread gets max(100,
                    // 50) = 100 ms.
                    long maxTimeToWait = Math.Min(CheckURLTimeOut, Math.Max(100, maxTili - Environment.TickCount));
                    // A thread still running after its wait is logged and aborted; its item keeps
                    // available as false unless the worker already set it.
                    if (!thread.Join((int)maxTimeToWait))
                    {
                        ErrorManager.Warning($"Check for: {item.url} state {item.available} broken after {Environment.TickCount - start}");
                        thread.Abort();
                    }
                }
                catch
                {
                    // Any exception from Join or Abort leads to one more abort attempt, and its
                    // errors are swallowed.
                    try
                    {
                        thread.Abort();
                    }
                    catch { }
                }
            }

            // Results are applied on the UI thread with the selection handler detached;
            // UpdateMapProviderSelection calls the handler itself when it changes the selection.
            Dispatcher.Invoke(() =>
                {
                    try
                    {
                        cmbProvider.SelectionChanged -= cmbProvider_SelectionChanged;
                        UpdateProviderList(CheckList);
                        UpdateMapProviderSelection();
                    }
                    catch { }
                    // Outside the try, so the handler is reattached even if the update throws.
                    cmbProvider.SelectionChanged += cmbProvider_SelectionChanged;
                });
        }

        /// <summary>
        /// Gets a provider of an Image File name
        /// </summary>
        protected GMapProvider ProviderOfFile(LocationImageSettings lis)
        {
            // A file that names no recognisable provider yields null.
            string providerName = ProviderNameOfFile(lis);
            
            if (providerName == null)
                return null;
            return FindProviderByName(providerName);
        } 

        /// <summary>
        /// Gets a provider's name of an Image File name
        /// </summary>
        protected string ProviderNameOfFile(LocationImageSettings lis)
        {
            if (lis == null || !lis.isMapProviderFile)
                return null;
            // A file value equal to the EmptyProvider type name maps to the empty provider's name.
            if (lis.ImageFile == typeof(EmptyProvider).ToString())
                return EmptyProvider.Instance.Name;

            // The provider name is the fourth part from the end of the underscore-split file name.
            // For example, "a_x_Prov_1_2_3.png" gives "Prov", and names with fewer than five parts
            // give null.
            string[] parts = Path.GetFileName(lis.ImageFile).Split('_');
            if (parts.Length < 5)
                return null;
            return parts[parts.Length - 4];
        } // ProviderNameOfFile

        GMapProvider FindProviderByName(string providerName)
        {
            // EmptyProvider is matched by Name and other providers by their ToString text, which
            // is the same text shown in the combo; the first match wins and no match returns null.
            if (EmptyProvider.Instance.Name == providerName)
                return EmptyProvider.Instance;
            foreach (GMapProvider provider in Providers)
            {
                if ($"{provider}" == providerName)
                    return provider;
            }
            return null;
        }



        protected virtual LocationImageSettings ImageSettings { get; }



        protected void UpdateMapProviderSelection()
        {
            int providerNr = GetLastUsedProvider();
            // Index 0 forces a refresh even when already selected. The handler is called directly
            // because CheckSetMapProviders detaches it around this call.
            if (cmbProvider.SelectedIndex != providerNr || providerNr == 0)
            {
                cmbProvider.SelectedIndex = providerNr;
                cmbProvider_SelectionChanged(null, null);
            }
        }

        /// <summary>
        /// 1 is the no-provider entry.
        /// </summary>
        protected virtual int DefaultCmbProviderIndex { get { return 1; } }

        private int GetLastUsedProvider()
        {
            int providerNr = DefaultCmbProviderIndex;
            GMapProvider lastUsedProvider = null;
            // Map and overlay pages keep separate last-used names; any other page type keeps the
            // default index.
            if (this is IWMap)
                lastUsedProvider = FindProviderByName(tisf.Location.LastUsedMapProvider);
            else if (this is IWOverlay)
                lastUsedProvider = FindProviderByName(tisf.Location.LastUsedOverlayProvider);
            // A known last-used provider resets the result to 0 (own file) and then takes the
            // first entry that is available and holds that same instance. So a provider that is
            // known but offline selects the file entry, and EmptyProvider selects index 1.
            if (lastUsedProvider != null)
            {
                providerNr = 0;
                for (int index = 1; index < cmbProvider.Items.Count; index++)
                {
                    Tuple<string, bool, GMapProvider> item = cmbProvider.Items[index] as Tuple<string, bool, GMapProvider>;
                    if (item.Item2 && item.Item3 == lastUsedProvider) // Providerername must be listed and online
                    {
                        providerNr = index;
                        break;
                    }
                }
            }
            return providerNr;
        }

        private void sensorPositionChange() 
        {
            // The TISF location is the origin of the transform, rotated by the map orientation;
            // each sensor's local X/Y is converted and stored as its latitude and longitude.
            PointLatLng nullCoords = new PointLatLng(tisf.Location.Latitude, tisf.Location.Longitude);
            MapTrafo = new GeoToLocalWorldTransform(nullCoords, 
                tisf.Location.Map.Orientation);
            // Calculate coordinates of sensors sk and convert sk to GPS to display
            foreach (SensorSettings sensor in tisf.Sensors.Values)
            {
                
                double xpos = sensor.Position.X;
                double ypos = sensor.Position.Y;
                PointLatLng pos = MapTrafo.WorldToGeo(new System.Windows.Point(xpos, ypos));
                sensor.SensorLatitude = pos.Lat;
                sensor.SensorLongitude = pos.Lng;
            }

        }

        public override void OnPageLeave()
        {            
            // Stores the display text, which for listed providers is the same ToString text that
            // FindProviderByName compares against; this needs a selected entry.
            if (this is IWMap)
                tisf.Location.LastUsedMapProvider = (cmbProvider.SelectedItem as Tuple<string, bool, GMapProvider>).Item1;
            if (this is IWOverlay)
                tisf.Location.LastUsedOverlayProvider = (cmbProvider.SelectedItem as Tuple<string, bool, GMapProvider>).Item1;

            TMEMControl.SetToBirdView();
            Master.tsmiOrientationTool.Enabled = true;
            TMEMControl.EnableMenuItem(MDXTMEMControl.menuItemID.ViewOrientation, true);
            TMEMControl.EnableMenuItem(MDXTMEMControl.menuItemID.Reset, true);
            (Root as Wizard).ContextHelp -= OnContextHelp;

            // Sensor geo coordinates are recomputed on both leave and flush, so they follow any
            // location change made on this page.
            sensorPositionChange();
            Master.updateEnableUseBand76();

            base.OnPageLeave();
        } // OnPageLeave

        /// <summary>
        /// Called when the user clicks next/previous/finish/cancel
        /// </summary>
        /// <returns>false to restrict navigating to different page</returns>
        public override bool OnFlush()
        {
            // Same bookkeeping as OnPageLeave, because flush can end the wizard without a page
            // leave.
            if (this is IWMap)
                tisf.Location.LastUsedMapProvider = (cmbProvider.SelectedItem as Tuple<string, bool, GMapProvider>).Item1;
            if (this is IWOverlay)
                tisf.Location.LastUsedOverlayProvider = (cmbProvider.SelectedItem as Tuple<string, bool, GMapProvider>).Item1;
            sensorPositionChange();
            Master.updateEnableUseBand76();
            // The base result decides whether navigation may proceed.
            return base.OnFlush();
        } // OnFlush

        #endregion

        #region GUI events

        protected void UpdateWGSEnable()
        {
            // WGS coordinates can only be enabled when the map north is exactly 0; any other
            // angle, for example 12.5, disables the box and unchecks it.
            EnableWGS.IsEnabled = (0 == tisf.Location.Map.North);
            if (!EnableWGS.IsEnabled)
                EnableWGS.IsChecked = false;
        }

        protected virtual void cmbProvider_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ResetInfo();
            if (searchControl != null)
            {
                // The search prefix text is shown only for the own-file entry; the wizard buttons
                // are refreshed for the new selection.
                searchControl.Prefix.Content = isFileProvider ? Properties.Resources.IWConfigurationSearchFile : string.Empty;
                searchControl.InvalidateVisual();
                (Root as Wizard).updateButtons();
            }
            // Cache reset makes no sense for the file or no-provider entries, so it is hidden for
            // indexes 0 and 1.
            ResetCache.Visibility = (isFileProvider) || (isNoProvider)? Visibility.Hidden : Visibility.Visible;
        }

        protected virtual void ResetCache_Click(object sender, RoutedEventArgs e)
        {
            // Passing the current time removes tiles cached up to this moment; the memory cache is
            // cleared as well.
            GMap.NET.Singleton<GMaps>.Instance.PrimaryCache.DeleteOlderThan(DateTime.Now, null);
            GMap.NET.Singleton<GMaps>.Instance.MemoryCache.Clear();
        }

        /// <summary>
        /// Does nothing here; both the search button and LoadBtn are routed to it.
        /// </summary>
        protected virtual void searchButton_Click(object sender, RoutedEventArgs e)
        {
            
        }

        protected void ResetInfo()
        {
            // Each element is checked for null before it is hidden or cleared.
            if (txtError != null)
                txtError.Visibility = Visibility.Collapsed;
            if (LoadInfo != null)
            {
                LoadInfo.Text = string.Empty;
                LoadInfo.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Een checkbox is checked of unchecked.
        /// </summary>
        protected virtual void OnCheckBoxChanged(object sender, RoutedEventArgs e)
        {
            // Copies the checkbox state into the TISF settings.
            tisf.WGSCoordinatesEnabled = EnableWGS.IsChecked.Value;
        }

        public static string imageExt = "*.jpg;*.jpeg;*.png;*.gif;*.tif;...";
        /// <summary>
        /// Filter in "description|patterns" form for the open-file dialog.
        /// </summary>
        public static string imageFilter = Properties.Resources.str_Images_NameOfFiles + "|" + imageExt;

        protected string getFileName(string path)
        {
            ResetInfo();
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.FileName = path;
            dialog.Multiselect = false;
            dialog.Filter = imageFilter;
            // A cancelled dialog returns the given path unchanged.
            if (!dialog.ShowDialog().Value)
                return path;
            return dialog.FileName;
        }

        protected bool containsProviderName(string str)
        {
            // Substring match against the OwnFile marker used by createTempFile or any entry of
            // GMapProviders.List, not the page's Providers.
            if (str.Contains("OwnFile"))
                return true;
            foreach (GMapProvider p in GMapProviders.List)
                if (str.Contains($"{p}"))
                    return true;
            return false;
        }

        protected string createTempFile(string name)
        {
            string baseFile = Path.GetFileNameWithoutExtension(Master.settings.TISFFile);
            // A name that already contains the TISF base name and a provider or OwnFile marker is
            // treated as a prepared copy and returned as is.
            if (name.Contains(baseFile) && containsProviderName(name))
                return name;
            string absPath = name.Trim();
            try
            {
                // select random name in case of another TISF is loaded until kay is clicked somewhere
                name = FileUtil.GetAbsolutePath("Maps\\" + baseFile + "_OwnFile_" + DateTime.Now.ToFileTimeUtc().ToString("X8") + Path.GetFileName(absPath));
                File.Copy(absPath, name);
            }
            catch
            {
                // Any copy failure falls back to the trimmed original path.
                return absPath;
            }
            return name;
        }

        protected static string GMapErrorString(GeoCoderStatusCode code)
        {
            switch (code)
            {
                // Success maps to null, so callers can treat a null string as no error; codes not
                // listed fall back to the generic unknown text.
                case GeoCoderStatusCode.G_GEO_SUCCESS: return null;
                case GeoCoderStatusCode.G_GEO_BAD_REQUEST: return Properties.Resources.errStr_G_GEO_BAD_REQUEST;
                case GeoCoderStatusCode.G_GEO_SERVER_ERROR: return Properties.Resources.errStr_G_GEO_SERVER_ERROR;
                case GeoCoderStatusCode.G_GEO_MISSING_QUERY: return Properties.Resources.errStr_G_GEO_MISSING_QUERY;
                case GeoCoderStatusCode.G_GEO_TOO_MANY_QUERIES: return Properties.Resources.errStr_G_GEO_TOO_MANY_QUERIES;
                case GeoCoderStatusCode.G_GEO_UNAVAILABLE_ADDRESS: return Properties.Resources.errStr_G_GEO_UNAVAILABLE_ADDRESS;
                case GeoCoderStatusCode.G_GEO_UNKNOWN_ADDRESS: return Properties.Resources.errStr_G_GEO_UNKNOWN_ADDRESS;
                case GeoCoderStatusCode.G_GEO_UNKNOWN_DIRECTIONS: return Properties.Resources.errStr_G_GEO_UNKNOWN_DIRECTIONS;
                case GeoCoderStatusCode.ExceptionInCode: return Properties.Resources.errStr_G_GEO_EXCEPTION;
                case GeoCoderStatusCode.G_GEO_BAD_KEY: return Properties.Resources.errStr_G_GEO_BAD_KEY;
                default:
                    return Properties.Resources.errStr_G_GEO_UNKNOWN;
            }
        }

        private static void InitGMap()
        {
            if (!isGMapInitialized)
            {
                try
                {
                    // Uses the system proxy and falls back to the default proxy if reading it
                    // throws; then enables the image proxy.
                    GMapProvider.WebProxy = System.Net.WebRequest.GetSystemWebProxy();
                }
                catch
                {
                    GMapProvider.WebProxy = System.Net.WebRequest.DefaultWebProxy;
                }
                GMapImageProxy.Enable();
            }
        }
        #endregion
       
        #region help
        private void OnContextHelp(object sender, EventArgs e)
        {
            try
            {
                // Help errors are swallowed; this handler is attached on page entry and detached
                // on leave.
                ShowHelp.DoShowHelp();
            }
            catch { }
        }

        private void OnshNeverShowAgainChanged(object sender, RoutedEventArgs e)
        {
            // The stored flag is the inverse of NeverShowAgain and is read in OnPageEnter to
            // decide help visibility.
            Master.settings.ShowWizardHelp = !ShowHelp.NeverShowAgain;
        }

        private void ShowHelp_ActionHook(object sender, EventArgs e)
        {
            (Root as Wizard).Topmost = false;
        }

        private void ShowHelp_ErrorHook(object sender, System.IO.ErrorEventArgs e)
        {
            FileNotFoundException fnf = e.GetException() as FileNotFoundException;
            // A missing file gives a message naming that file; any other exception reports its own
            // message, at Error level.
            string msg = fnf != null ? string.Format(Properties.Resources.str_ShowHelp_VideoFileNotFound, fnf.FileName) : e.GetException().Message;
            App.Manager.ErrorManager.Instance.HandleError(msg, App.Manager.SwitchLevel.Error);
        }

        #endregion
    }
}
