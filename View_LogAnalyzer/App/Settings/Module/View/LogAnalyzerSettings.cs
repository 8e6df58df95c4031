/*
 * Holds the persisted options of a log viewer module: which panes show, the colours per switch
 * level, display limits, highlight rules, the live-watch flag, file name and the last filter. Each
 * property getter hands GetValue a lambda yielding the value listed beside it, and each setter
 * passes the new value straight to SetValue, with no range or null checks here. Both constructors
 * call SetDLLInfo once the base constructor has run, so that naming, frame colour and custom
 * attribute setup are applied to every new instance.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows;

using SmartFrame.App.Manager;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module;
using SmartFrame.Basic;
using SmartFrame.Modules.View.LogAnalyzer;
using SmartFrame.WPF.Controls;


namespace SmartFrame.App.Settings.Module.View
{
    [Serializable]
    public class LogAnalyzerSettings : ViewSettings
    {
        /// <summary>
        /// Category keys used with the localizable category attributes below; the text is used as
        /// written.
        /// </summary>
        private const string VisCat = "Visbility";
        private const string ColorCat = "SwitchLevelColors";
        private const string DisplayCat = "DisplaySettings";
        private const string FilterCat = "Filter";


        //----------------------------- Visbility -----------------------------------------
        [Browsable(true)]
        [LocalizableCategory(VisCat, typeof(LogAnalyzerSettings))]
        [LocalizableDescription(typeof(LogAnalyzerSettings))]
        [LocalizableDisplayName(typeof(LogAnalyzerSettings))]
        public bool IsOptionsVisible
        {
            // The lambda yields true, and the four flags that follow also yield true.
            get => GetValue(() => true);
            set => SetValue(value);
        }

        [Browsable(true)]
        [LocalizableCategory(VisCat, typeof(LogAnalyzerSettings))]
        [LocalizableDescription(typeof(LogAnalyzerSettings))]
        [LocalizableDisplayName(typeof(LogAnalyzerSettings))]
        public bool IsTimelineVisible
        {
            get => GetValue(() => true);
            set => SetValue(value);
        }

        [Browsable(true)]
        [LocalizableCategory(VisCat, typeof(LogAnalyzerSettings))]
        [LocalizableDescription(typeof(LogAnalyzerSettings))]
        [LocalizableDisplayName(typeof(LogAnalyzerSettings))]
        public bool IsDetailsVisible
        {
            get => GetValue(() => true);
            set => SetValue(value);
        }

        [Browsable(true)]
        [LocalizableCategory(VisCat, typeof(LogAnalyzerSettings))]
        [LocalizableDescription(typeof(LogAnalyzerSettings))]
        [LocalizableDisplayName(typeof(LogAnalyzerSettings))]
        public bool IsFilterVisible
        {
            get => GetValue(() => true);
            set => SetValue(value);
        }

        [Browsable(true)]
        [LocalizableCategory(VisCat, typeof(LogAnalyzerSettings))]
        [LocalizableDescription(typeof(LogAnalyzerSettings))]
        [LocalizableDisplayName(typeof(LogAnalyzerSettings))]
        public bool IsDeltaTimeVisible
        {
            get => GetValue(() => true);
            set => SetValue(value);
        }


        //----------------------- SwitchLevelColors -------------------------------
        [Browsable(true)]
        [LocalizableCategory(ColorCat, typeof(LogAnalyzerSettings))]
        [LocalizableDescription(typeof(LogAnalyzerSettings))]
        [LocalizableDisplayName(typeof(LogAnalyzerSettings))]
        public Color InfoColor
        {
            // Per-level colours are System.Drawing colours, not WPF brushes.
            get => GetValue(() => Color.LightSkyBlue);
            set => SetValue(value);
        }

        [Browsable(true)]
        [LocalizableCategory(ColorCat, typeof(LogAnalyzerSettings))]
        [LocalizableDescription(typeof(LogAnalyzerSettings))]
        [LocalizableDisplayName(typeof(LogAnalyzerSettings))]
        public Color WarningColor
        {
            get => GetValue(() => Color.Yellow);
            set => SetValue(value);
        }

        [Browsable(true)]
        [LocalizableCategory(ColorCat, typeof(LogAnalyzerSettings))]
        [LocalizableDescription(typeof(LogAnalyzerSettings))]
        [LocalizableDisplayName(typeof(LogAnalyzerSettings))]
        public Color ErrorColor
        {
            get => GetValue(() => Color.Coral);
            set => SetValue(value);
        }

        [Browsable(true)]
        [LocalizableCategory(ColorCat, typeof(LogAnalyzerSettings))]
        [LocalizableDescription(typeof(LogAnalyzerSettings))]
        [LocalizableDisplayName(typeof(LogAnalyzerSettings))]
        public Color StopErrorColor
        {
            get => GetValue(() => Color.Red);
            set => SetValue(value);
        }

        [Browsable(true)]
        [LocalizableCategory(ColorCat, typeof(LogAnalyzerSettings))]
        [LocalizableDescription(typeof(LogAnalyzerSettings))]
        [LocalizableDisplayName(typeof(LogAnalyzerSettings))]
        public Color DefaultColor
        {
            get => GetValue(() => Color.WhiteSmoke);
            set => SetValue(value);
        }



        //----------------------- DisplaySettings -------------------------------
        [Browsable(true)]
        [LocalizableCategory(DisplayCat, typeof(LogAnalyzerSettings))]
        [LocalizableDescription(typeof(LogAnalyzerSettings))]
        [LocalizableDisplayName(typeof(LogAnalyzerSettings))]
        public ListSortDirection EntrySortDirection
        {
            // The lambda yields Descending.
            get => GetValue(() => ListSortDirection.Descending);
            set => SetValue(value);
        }

        [Browsable(true)]
        [LocalizableCategory(DisplayCat, typeof(LogAnalyzerSettings))]
        [LocalizableDescription(typeof(LogAnalyzerSettings))]
        [LocalizableDisplayName(typeof(LogAnalyzerSettings))]
        public uint MaxNrEntries
        {
            // Being uint, this limit cannot go below zero; the literal 100u makes GetValue work
            // with uint rather than int.
            get => GetValue(() => 100u);
            set => SetValue(value);
        }

        [Browsable(true)]
        [LocalizableCategory(DisplayCat, typeof(LogAnalyzerSettings))]
        [LocalizableDescription(typeof(LogAnalyzerSettings))]
        [LocalizableDisplayName(typeof(LogAnalyzerSettings))]
        public double FontSize
        {
            // The 11d literal keeps the value typed as double.
            get => GetValue(() => 11d);
            set => SetValue(value);
        }


        /// <summary>
        /// Browsable(false) hides this from property grids, so the rules have to be edited
        /// elsewhere.
        /// </summary>
        [Browsable(false)]
        [LocalizableCategory(DisplayCat, typeof(LogAnalyzerSettings))]
        [LocalizableDescription(typeof(LogAnalyzerSettings))]
        [LocalizableDisplayName(typeof(LogAnalyzerSettings))]
        public ObservableList<HighlightRule> Rules
        {
            // The lambda builds a new empty list each time it is invoked.
            get => GetValue(() => new ObservableList<HighlightRule>());
            set => SetValue(value);
        }



        //-----------------------
        [Browsable(false)]
        public bool IsLiveWatchActive
        {
            // From here on, every property is Browsable(false) and has no category attributes.
            get => GetValue(() => true);
            set => SetValue(value);
        }

        [Browsable(false)]
        public string Filename
        {
            get => GetValue(() => string.Empty);
            set => SetValue(value);
        }


        //---------------------------------- Filter -------------------------------------
        [Browsable(false)]
        public SwitchLevel FilterLevel
        {
            // The lambda yields Info, and the next property yields Minimum.
            get => GetValue(() => SwitchLevel.Info);
            set => SetValue(value);
        }

        [Browsable(false)]
        public FilterTypes FilterType
        {
            get => GetValue(() => FilterTypes.Minimum);
            set => SetValue(value);
        }

        [Browsable(false)]
        public DateTime? FilterStart
        {
            // A bare default has no type of its own, so the type argument is given explicitly; for
            // DateTime? the default is null.
            get => GetValue<DateTime?>(() => default);
            set => SetValue(value);
        }

        [Browsable(false)]
        public DateTime? FilterEnd
        {
            get => GetValue<DateTime?>(() => default);
            set => SetValue(value);
        }

        [Browsable(false)]
        public string FilterRegex
        {
            // The lambda yields an empty string, as does the one for Filename.
            get => GetValue(() => string.Empty);
            set => SetValue(value);
        }

        //----------------------------------------------
        [Browsable(false)]
        public TextWrapping MessageWrapping
        {
            get => GetValue(() => TextWrapping.Wrap);
            set => SetValue(value);
        }

        /// <summary>
        /// Runs SetDLLInfo after the base constructor has finished.
        /// </summary>
        public LogAnalyzerSettings() : base()
        {
            this.SetDLLInfo();
        }

        public LogAnalyzerSettings(ModuleSettings settings) : base(settings)
        {
            // The copy constructor also reapplies SetDLLInfo after the base has taken over the
            // given settings.
            this.SetDLLInfo();
        }


        #region protected Methods


        /// <summary>
        /// Adds nothing beyond the base implementation.
        /// </summary>
        protected override void SetInterfaceInfoList()
        {
            base.SetInterfaceInfoList();
        }

        protected override void SetDLLInfo()
        {
            // The base runs first; the checks below only fill gaps in what it left in
            // settingsList.
            base.SetDLLInfo();

            // A null, empty or whitespace-only name, or one that is not a string, is replaced by
            // the "${ModuleName}" placeholder text.
            if (string.IsNullOrWhiteSpace(settingsList["Name"] as string))
                settingsList["Name"] = "${ModuleName}";

            // Only Color.Empty is replaced, so any colour already chosen is kept; the entry is
            // cast directly to Color.
            if ((Color)settingsList[nameof(ModuleRectColor)] == Color.Empty)
                settingsList[nameof(ModuleRectColor)] = Color.Pink;

            // Calls SetAttributeCustom for the Rules list and the five visibility flags, one at a
            // time.
            SetAttributeCustom(nameof(Rules));
            SetAttributeCustom(nameof(IsOptionsVisible));
            SetAttributeCustom(nameof(IsTimelineVisible));
            SetAttributeCustom(nameof(IsDetailsVisible));
            SetAttributeCustom(nameof(IsFilterVisible));
            SetAttributeCustom(nameof(IsDeltaTimeVisible));
        }
        #endregion

    }
}
