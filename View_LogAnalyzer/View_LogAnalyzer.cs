/*
 * Shows log entries in a WPF list, either imported from a comma-separated file or collected live
 * from the LogManager. Live entries raised by NewLogEntry are queued in a concurrent queue. A 100
 * ms dispatcher timer drains that queue: it wraps and colors each entry, trims the list to
 * MaxNrEntries, recomputes timeline positions and notifies the WPF control. Assigning Settings
 * converts other settings types, rebinds them to the form and subscribes to PropertyChanged, which
 * drives re-import, recoloring, re-sorting and trimming. Brushes are cached per level, and level
 * keywords for file parsing are built once for all instances.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Resources;
using System.Windows.Media;

using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Module.View;
using SmartFrame.App.Properties;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.App.View;
using SmartFrame.Basic;
using SmartFrame.Generic.TypeConverters;
using SmartFrame.Modules.View.LogAnalyzer.Controls;

using static SmartFrame.App.Manager.LogManager;

using Timer = System.Windows.Threading.DispatcherTimer;

namespace SmartFrame.Modules.View.LogAnalyzer
{
    public class View_LogAnalyzer : ViewModule, ILogView
    {
        private LogAnalyzerSettings settings;
        /// <summary>
        /// ContextIdle priority makes ticks run on the UI thread only after higher-priority
        /// dispatcher work is done.
        /// </summary>
        private Timer timer;

        public override object Settings
        {
            get => settings;
            set
            {
                // Values that are neither LogAnalyzerSettings nor ViewSettings pass through
                // unchanged, so the cast below yields null.
                if (value is not LogAnalyzerSettings)
                {
                    if (value is LogFileViewSettings)
                    {
                        value = ConvertSettings(value as LogFileViewSettings);
                    }
                    else if (value is ViewSettings)
                    {
                        value = ConvertSettings(value as ViewSettings);
                    }
                }

                // The old instance is unhooked first so it no longer drives this view or the
                // form's bindings.
                if (settings is not null)
                {
                    settings.PropertyChanged -= OnPropertyChanged;
                    settings.ResetDataBindings(LogForm);
                }

                settings = value as LogAnalyzerSettings;
                WPF.Settings = settings;

                if (settings is not null)
                {
                    LogForm.Text = Brand.Translate(settings.Name);
                    LogForm.FormIdentifierString = settings.FormIdentifierString;

                    settings.SetDataBindings(LogForm);
                    // Must run before any UpdateEntryColor call, since that method indexes the
                    // Verbose brush without checking for it.
                    SetupBufferedColors();

                    settings.PropertyChanged += OnPropertyChanged;
                }
            }
        }


        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.IsProperty(nameof(LogAnalyzerSettings.Filename)))
            {
                ImportLogfile(settings.Filename);
            }

            // Turning live watch on while a file is loaded drops the file entries. If setting
            // Filename raises PropertyChanged again, ImportLogfile returns early on the empty
            // name.
            if (e.IsProperty(nameof(LogAnalyzerSettings.IsLiveWatchActive)) &&
                settings.IsLiveWatchActive &&
                settings.Filename != string.Empty)
            {
                LogEntries.Clear();
                settings.Filename = string.Empty;
            }


            if (e.IsProperty(nameof(LogAnalyzerSettings.InfoColor), nameof(LogAnalyzerSettings.WarningColor), nameof(LogAnalyzerSettings.ErrorColor), nameof(LogAnalyzerSettings.StopErrorColor), nameof(LogAnalyzerSettings.DefaultColor)))
            {
                SetupBufferedColors();
                UpdateEntryColor();
            }

            if (e.IsProperty(nameof(LogAnalyzerSettings.EntrySortDirection)))
            {
                WPF.UdateSorting();
            }


            if (e.IsProperty(nameof(LogAnalyzerSettings.MaxNrEntries)))
            {
                RemoveExcessEntries();
            }
        }

        public LogAnalyzerSettings ConvertSettings(LogFileViewSettings sourceSettings)
        {
            return ConvertSettings(sourceSettings as ViewSettings);
        }
        /// <summary>
        /// An existing LogAnalyzerSettings is returned as the same instance. Otherwise the entries
        /// of SettingsList are copied into a new dictionary. A source without an IsOptionsVisible
        /// key hides all panels and takes sorting, row limit and name from the global log manager
        /// settings. A negative RowCount such as -5 becomes 0, which both OnTimerTick and
        /// RemoveExcessEntries treat as no limit.
        /// </summary>
        public LogAnalyzerSettings ConvertSettings(ViewSettings sourceSettings)
        {
            if (sourceSettings is LogAnalyzerSettings)
            {
                return sourceSettings as LogAnalyzerSettings;
            }

            LogAnalyzerSettings ls = new LogAnalyzerSettings();

            ls.SettingsList = new Dictionary<string, object>(sourceSettings.SettingsList);

            if (!sourceSettings.SettingsList.ContainsKey(nameof(LogAnalyzerSettings.IsOptionsVisible)))
            {
                ls.IsOptionsVisible = false;
                ls.IsTimelineVisible = false;
                ls.IsDetailsVisible = false;
                ls.IsFilterVisible = false;
                ls.IsDeltaTimeVisible = false;

                LogFileViewSettings lfs = SettingsManager.Instance.AppSettings.ModuleManagerSettings.LogManagerSettings;
                ls.EntrySortDirection = lfs.LogFileMonitorNewestOnTop ? ListSortDirection.Descending : ListSortDirection.Ascending;
                ls.MaxNrEntries = (uint)Math.Max(0, lfs.DataGridControlSettings.RowCount);
                ls.Name = lfs.Name;
            }

            return ls;
        }

        /// <summary>
        /// Null when Window is not a LogAnalyzerForm.
        /// </summary>
        private LogAnalyzerForm LogForm { get => (Window as LogAnalyzerForm); set => Window = value; }
        private LogAnalyzerWPF WPF { get => LogForm.LogAnalyzer; }

        /// <summary>
        /// Shared by all instances and filled once by the static constructor below.
        /// </summary>
        private static Dictionary<SwitchLevel, List<string>> KeywordLookup { get; set; } = new Dictionary<SwitchLevel, List<string>>();
        static View_LogAnalyzer()
        {
            InitKeywordLookup();
        }

        private ObservableList<ViewerLogEntry> LogEntries { get; set; } = new ObservableList<ViewerLogEntry>();

        private Dictionary<SwitchLevel, Brush> BufferedColors { get; set; } = new Dictionary<SwitchLevel, Brush>();
        /// <summary>
        /// Lets OnNewLogEntry enqueue from whichever thread raises the event while OnTimerTick
        /// drains on the dispatcher thread.
        /// </summary>
        private ConcurrentQueue<ILogEntry> EntryBuffer = new ConcurrentQueue<ILogEntry>();

        public View_LogAnalyzer() : base(new LogAnalyzerForm())
        {
            // The control holds this same list instance, so later adds, removes and clears show up
            // in it.
            WPF.LogEntries = LogEntries;

            LogManager.Instance.NewLogEntry += OnNewLogEntry;

            timer = new Timer(System.Windows.Threading.DispatcherPriority.ContextIdle);
            timer.Interval = TimeSpan.FromMilliseconds(100);
            timer.Tick += OnTimerTick;
            timer.Start();
        }

        public override void Dispose()
        {
            // The timer is stopped before its handler is removed, so no tick runs against a list
            // that is being cleared.
            settings.ResetDataBindings(LogForm);

            timer.Stop();
            timer.Tick -= OnTimerTick;
            LogManager.Instance.NewLogEntry -= OnNewLogEntry;
            LogEntries.Clear();
            base.Dispose();
        }

        public override bool InitModule()
        {
            // Loads the file named in settings before the base initialization runs.
            ImportLogfile(settings.Filename);
            return base.InitModule();
        }

        /// <summary>
        /// Importing turns live watch off, so OnNewLogEntry drops new entries while file contents
        /// are shown. Parse reads settings.Filename, and both callers pass that same value.
        /// </summary>
        private void ImportLogfile(string filename)
        {
            if (string.IsNullOrEmpty(filename) || !File.Exists(filename))
                return;

            settings.IsLiveWatchActive = false;

            LogEntries.Clear();
            LogEntries.AddRange(Parse(settings.Filename));
            CalcEntryPositions();
            UpdateEntryColor();
        }

        /// <summary>
        /// Lines that fail ParseLine are appended as continuation lines to the previous entry's
        /// message, and lines before the first valid entry are dropped. Example: valid A, invalid
        /// B, valid C gives two entries with counters 0 and 1. A's message gains a newline plus B,
        /// and C's DeltaTime is C minus A.
        /// </summary>
        private ObservableList<ViewerLogEntry> Parse(string filename)
        {
            ObservableList<ViewerLogEntry> entries = new ObservableList<ViewerLogEntry>();
            if (string.IsNullOrEmpty(filename) || !File.Exists(filename))
                return entries;

            string[] lines = File.ReadAllLines(filename);
            ViewerLogEntry prevEntry = null;

            foreach (string line in lines)
            {
                ViewerLogEntry entry = ParseLine(line);

                if (entry is not null)
                {
                    if (prevEntry is not null)
                    {
                        entry.DeltaTime = entry.Timestamp - prevEntry.Timestamp;
                    }

                    entry.Counter = prevEntry is null ? 0 : prevEntry.Counter + 1;
                    entries.Add(entry);

                    prevEntry = entry;
                }
                else if (prevEntry is not null)
                {
                    prevEntry.Message += Environment.NewLine + line;
                }
            }

            return entries;
        }

        /// <summary>
        /// The first field is the level, the second the timestamp, and all remaining fields form
        /// the message. Because the split fields are rejoined with ", ", a message "a,b" becomes
        /// "a, b". A failing DateTime.Parse is caught and returns null, so Parse treats the line as
        /// a continuation.
        /// </summary>
        private ViewerLogEntry ParseLine(string line)
        {
            if (string.IsNullOrEmpty(line))
                return null;

            //Level, Timestamp, Message
            try
            {
                string[] parts = line.Split(',');

                if (parts.Length >= 3)
                {
                    SwitchLevel? level = null;
                    // Enum.TryParse accepts the exact member name and also numeric strings.
                    if (Enum.TryParse(parts[0], out SwitchLevel levelDef))
                    {
                        level = levelDef;
                    }
                    else
                    {
                        // Fallback for localized level names: the first key, in dictionary order,
                        // with a keyword contained anywhere in the field wins.
                        foreach (SwitchLevel l in KeywordLookup.Keys)
                        {
                            if (KeywordLookup[l].Any(keyword => parts[0].Contains(keyword)))
                            {
                                level = l;
                                break;
                            }
                        }
                    }

                    if (!level.HasValue)
                        return null;

                    string timestampStr = parts[1];
                    string[] msgParts = new string[parts.Length - 2];
                    Array.Copy(parts, 2, msgParts, 0, parts.Length - 2);


                    string message = string.Join(", ", msgParts).Trim();

                    DateTime timestamp = DateTime.Parse(timestampStr ?? string.Empty);

                    return new ViewerLogEntry(level.Value, timestamp, message);
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Collects every localization of "caption_&lt;Level&gt;" and of the level value itself.
        /// The raw key string is removed so it cannot act as a keyword, and duplicates are dropped.
        /// </summary>
        private static void InitKeywordLookup()
        {
            ResourceManager resMan = LocalizationUtil.GetResourceManager(typeof(SwitchLevel), "SmartFrame.Generic.Properties.Resources");

            foreach (SwitchLevel level in Enum.GetValues(typeof(SwitchLevel)))
            {
                string captionKeyword = "caption_" + level.ToString();
                List<string> keywords = LocalizationUtil.GetAllLocalizedStrings(captionKeyword, resMan);
                keywords.AddRange(LocalizationUtil.GetAllLocalizedStrings(level, resMan));
                keywords.Remove(captionKeyword);
                keywords = keywords.Distinct().ToList();

                KeywordLookup[level] = keywords;
            }
        }

        public void UpdateEntryColor()
        {
            foreach (ViewerLogEntry e in LogEntries)
            {
                UpdateEntryColor(e);
            }
        }
        /// <summary>
        /// The five buffered levels get their own brush, and any other level falls back to the
        /// Verbose brush built from DefaultColor.
        /// </summary>
        public void UpdateEntryColor(ViewerLogEntry entry)
        {
            if (entry == null)
                return;

            Brush color = null;
            if (BufferedColors.ContainsKey(entry.Level))
            {
                color = BufferedColors[entry.Level];
            }
            else
            {
                color = BufferedColors[SwitchLevel.Verbose];
            }

            entry.Brush = color;
        }

        /// <summary>
        /// X is the entry's time offset from the first entry, divided by the span from first to
        /// last in list order, not by minimum and maximum time. Example: first 10:00:00, last
        /// 10:00:10, entry 10:00:05 gives 0.5. Equal timestamps give 0, and with fewer than two
        /// entries X is left untouched.
        /// </summary>
        public void CalcEntryPositions()
        {
            if (LogEntries is not null && LogEntries.Count >=2)
            {
                ViewerLogEntry firstEntry = LogEntries[0];
                ViewerLogEntry lastEntry = LogEntries[LogEntries.Count - 1];
                long firstTimestamp = firstEntry.Timestamp.Ticks;
                long fullRange = (lastEntry.Timestamp - firstEntry.Timestamp).Ticks;

                foreach (ViewerLogEntry entry in LogEntries)
                {
                    long ts = entry.Timestamp.Ticks;
                    entry.X = fullRange != 0 ? (ts - firstTimestamp) / (double)fullRange : 0;
                }
            }
        }

        private void SetupBufferedColors()
        {
            BufferedColors[SwitchLevel.Info] = ColorToBrushConverter.ColorToMediaBrush(settings.InfoColor);
            BufferedColors[SwitchLevel.Warning] = ColorToBrushConverter.ColorToMediaBrush(settings.WarningColor);
            BufferedColors[SwitchLevel.Error] = ColorToBrushConverter.ColorToMediaBrush(settings.ErrorColor);
            BufferedColors[SwitchLevel.StopError] = ColorToBrushConverter.ColorToMediaBrush(settings.StopErrorColor);
            BufferedColors[SwitchLevel.Verbose] = ColorToBrushConverter.ColorToMediaBrush(settings.DefaultColor);
        }
        /// <summary>
        /// This view creates no data interfaces.
        /// </summary>
        public override void CreateDataInterfaces()
        {
            return;
        }
        /// <summary>
        /// A single entry under the View menu with no submenu.
        /// </summary>
        protected override void CreateMenuItemList()
        {
            tsmiList = new List<System.Windows.Forms.ToolStripMenuItem>
            {
                new System.Windows.Forms.ToolStripMenuItem{ Tag = new MenuItemHandling(MenuSwitch.View, MenuSwitch.NoSubMenu, 0) },
            };
        }

        protected override void UpdateUI(object sender, DataEventArgs e)
        {
        }

        /// <summary>
        /// Numbers live entries. Clearing LogEntries does not reset it, so numbering continues
        /// after a clear.
        /// </summary>
        private uint EntryCounter { get; set; }
        /// <summary>
        /// Entries below the filter level are discarded on arrival, so lowering the filter later
        /// does not bring them back.
        /// </summary>
        private void OnNewLogEntry(object sender, ILogEntry e)
        {
            if (!settings.IsLiveWatchActive)
            {
                return;
            }
            else if (e.Level >= CurrentLevel)
            {
                EntryBuffer.Enqueue(e);
            }
        }

        /// <summary>
        /// An entry is added only when at most MaxNrEntries items remain queued after its dequeue.
        /// Example: MaxNrEntries 2 with 5 queued skips the first two and adds three, and
        /// RemoveExcessEntries then trims the list to 2.
        /// </summary>
        private void OnTimerTick(object sender, EventArgs args)
        {
            ILogEntry entry = null;
            bool triggerUpdate = false;
            while (EntryBuffer.TryDequeue(out entry))
            {
                triggerUpdate = true;
                if (settings.MaxNrEntries == 0 || EntryBuffer.Count <= settings.MaxNrEntries)
                {
                    ViewerLogEntry viewerEntry = new ViewerLogEntry(entry);

                    ViewerLogEntry lastEntry = LogEntries.LastOrDefault();
                    // The delta is measured against the newest entry already in the list, whether
                    // it came from a file or live.
                    viewerEntry.DeltaTime = lastEntry is not null ? entry.Timestamp - lastEntry.Timestamp : new TimeSpan();
                    viewerEntry.Counter = EntryCounter++;
                    LogEntries.Add(viewerEntry);
                    UpdateEntryColor(viewerEntry);
                }
            }

            // Trimming runs before positions are computed, so X spans only the entries that are
            // kept.
            if (triggerUpdate)
            {
                RemoveExcessEntries();
                CalcEntryPositions();
                WPF.HandleNewEntries();
            }
        }

        /// <summary>
        /// Removes from index 0, the oldest entry by list position. A limit of 0 leaves the list
        /// untouched.
        /// </summary>
        private void RemoveExcessEntries()
        {
            while (settings.MaxNrEntries > 0 && LogEntries.Count > settings.MaxNrEntries && LogEntries.Count > 0)
            {
                LogEntries.RemoveAt(0);
            }
        }

        #region ILogView: Implementation
        public SmartFrameForm Form => LogForm;
        public bool IsVisible => Window.Visible;
        /// <summary>
        /// Reads and writes settings.FilterLevel, which OnNewLogEntry compares against on each
        /// arriving entry.
        /// </summary>
        public SwitchLevel CurrentLevel
        {
            get
            {
                return settings.FilterLevel;
            }

            set
            {
                settings.FilterLevel = value;
            }
        }
        public void Select()
        {
            Window.Select();
        }
        public void Hide()
        {
            Window.Hide();
        }

        public void Show()
        {
            Window.Show();
        }
        public void UpdateView()
        {
            // Forwards to the base overload, with this view as sender and event data carrying
            // null.
            UpdateView(this, new DataEventArgs(null));
        }
        public void UpdateSettings()
        {
            UpdateWindowSettings();
        }
        #endregion ILogView: Implementation
    }
}
