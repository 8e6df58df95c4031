/*
 * Holds the view settings for a two-dimensional false-colour display and keeps every value in the
 * inherited string-keyed settingsList. Each entry gets a default the first time it is read or
 * written. Most properties follow one pattern: make sure the key exists through CheckSettings,
 * then cast or overwrite the stored object, with NotifyPropertyChanged raised by some of the
 * setters. The legend settings are a nested object: the parameterless constructor fills in its
 * defaults, and both constructors forward its PropertyValueChanged as a "LegendSettings" change.
 * The target symbol dictionary is brought into line with defaults derived from getActiveTypes on
 * every read.
 */
using SmartFrame.App.Settings;
using SmartFrame.App.Manager;
using SmartFrame.Modules.DataPro.UMRR.Helper;
using System.ComponentModel;
using System.Drawing;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Windows.Forms;
using Evvaro.Design;
using Target = SmartFrame.Modules.DataPro.UMRR.Helper.Target;

namespace SmartFrame.App.Settings.Module.View
{
    public class MDX2DFalseColoursFormSettings : ViewSettings
    {
        /// <summary>
        /// Supplies the target types that TargetsSymbolSettings builds its defaults from, and the
        /// stored symbol dictionary's keys follow those defaults on each read. This base version
        /// yields an empty list.
        /// </summary>
        public virtual List<Target.Types> getActiveTypes()
        {
            return new List<Target.Types>();
        }


        [Browsable(true)]
        public ValueLegendSettings LegendSettings
        {
            get
            {
                if (!CheckSettings("LegendSettings"))
                {
                    settingsList.Add("LegendSettings", new ValueLegendSettings());
                }
                // Probelm with binary serialization - need to re instantiate	
                try
                {
                    // The cast only tests the stored object's type. If it fails, the catch
                    // replaces the entry with a new default ValueLegendSettings, and whatever was
                    // stored under the key is discarded.
                    var test = (SmartFrame.App.Settings.Module.View.ValueLegendSettings)settingsList["LegendSettings"];
                }
                catch
                {
                    settingsList["LegendSettings"] = new SmartFrame.App.Settings.Module.View.ValueLegendSettings();
                }
                return (ValueLegendSettings)settingsList["LegendSettings"];
            }

            set
            {
                // Making sure the key exists first means the assignment below always targets an
                // existing entry. The default created here is overwritten at once.
                if (!CheckSettings("LegendSettings"))
                {
                    settingsList.Add("LegendSettings", new ValueLegendSettings());
                }
                settingsList["LegendSettings"] = value;
                NotifyPropertyChanged("LegendSettings");
            }
        }

        [Category("Targets")]
        [Editor(typeof(GenericDictionaryEditorNoAdd<Target.Types, TargetSymbol.Settings>), typeof(UITypeEditor))]
        [GenericDictionaryEditor(
            ValueConverterType = typeof (ExpandableObjectConverter),
            Title = "Target Symbol Settings",
            KeyDisplayName = " Target Type",
            ValueDisplayName = "Symbol Settings")]
        [Description("A Dictionary<Target.Types, TargetSymbol.Settings> defines symbols for target display")]
        [Browsable(true)]
        public Dictionary<Target.Types, TargetSymbol.Settings> TargetsSymbolSettings
        {
            get 
            {
                // The stored dictionary is made to carry exactly the keys of these defaults.
                // Missing types get the default symbol, stored values for types still present are
                // kept, and types absent from the defaults are removed. Example: defaults {A, B}
                // and stored {B, C} give {A, B}, with B keeping its stored settings.
                var defaultSettings = TargetSymbol.getDefaultSymbolSettings(getActiveTypes());
                CheckSettings("TargetsSymbolSettings", defaultSettings);
                var currentSettings = (Dictionary<Target.Types, TargetSymbol.Settings>) settingsList["TargetsSymbolSettings"];
                foreach (var t in defaultSettings.Keys)
                {
                    if (!currentSettings.ContainsKey(t))
                    {
                        currentSettings[t] = defaultSettings[t];
                    }
                }
                // Iterates a copy of the keys because removing from a Dictionary while enumerating
                // its own Keys throws InvalidOperationException.
                foreach (var t in new List<Target.Types>(currentSettings.Keys))
                {
                    if(!defaultSettings.ContainsKey(t))
                    {
                        currentSettings.Remove(t);
                    }
                }
                // The returned object is the stored dictionary itself, so edits made through it
                // persist without calling the setter.
                return currentSettings;
            }
            set { settingsList["TargetsSymbolSettings"] = value; NotifyPropertyChanged("TargetsSymbolSettings"); } 
        }

        [Browsable(false)]
        public Dictionary<string, List<string>> TargetInfoFieldLists
        {
            get {
                CheckSettings("TargetInfoFieldLists", new Dictionary<string, List<string>>());
                return  (Dictionary<string, List<string>>)settingsList["TargetInfoFieldLists"];
            }
            set {
                CheckSettings("TargetInfoFieldLists", new Dictionary<string, List<string>>());
                settingsList["TargetInfoFieldLists"] = value;
                NotifyPropertyChanged("TargetsSymbolSettings");
            }
        }

        [Browsable(false)]
        public Dictionary<string, FilteredTargetSettings> TargetFilters
        {
            get { return GetValue(() => new Dictionary<string, FilteredTargetSettings>(), "TargetFilters"); }
            set { SetValue(value, "TargetFilters"); }
        }
        [Category("Axis")]
        [DisplayName("Center horizontal axis to zero")]
        [Description("If active, the horizontal axis of the display is centered at zero")]
        [Browsable(true)]
        public virtual bool CenterToZero
        {
            get {
                CheckSettings("CenterToZero", false);
                return (bool)settingsList["CenterToZero"]; 
            }
            set { 
                CheckSettings("CenterToZero", false);
                settingsList["CenterToZero"] = value; NotifyPropertyChanged("CenterToZero"); 
            }
        }
        [Category("Axis")]
        [DisplayName("Flip vertical axis")]
        [Description("If active, the vertical axis of the display is flipped (display is up/down flipped)")]
        [Browsable(true)]
        public virtual bool DisplayFlipY
        {
            get {
                CheckSettings("DisplayFlipY", false);
                return (bool)settingsList["DisplayFlipY"]; 
            }
            set { 
                CheckSettings("DisplayFlipY", false);
                settingsList["DisplayFlipY"] = value; NotifyPropertyChanged("DisplayFlipY"); 
            }
        }

        [Browsable(true)]
        public bool InterpolatePoints
        {
            get
            {
                CheckSettings("InterpolatePoints", false);
                return (bool) settingsList["InterpolatePoints"];
            }
            set { 
                CheckSettings("InterpolatePoints", false);
                settingsList["InterpolatePoints"] = value; NotifyPropertyChanged("InterpolatePoints"); 
            }
        }

        /// <summary>
        /// RangeStart through BinEnd store plain integers with defaults 0, 4, 0, 0 and 127. Their
        /// setters raise no change notification, whereas the Channel and Ramp setters do.
        /// </summary>
        [Browsable(false)]
        public int RangeStart
        {
            get { CheckSettings("RangeStart", 0); return (int)settingsList["RangeStart"]; }
            set { CheckSettings("RangeStart", 0); settingsList["RangeStart"] = value; }
        }

        [Browsable(false)]
        public int RangeEnd
        {
            get { CheckSettings("RangeEnd", 4); return (int)settingsList["RangeEnd"]; }
            set { CheckSettings("RangeEnd", 4); settingsList["RangeEnd"] = value; }
        }

        [Browsable(false)]
        public int Vffts
        {
            get { CheckSettings("Vffts", 0); return (int)settingsList["Vffts"]; }
            set { CheckSettings("Vffts", 0); settingsList["Vffts"] = value; }
        }

        [Browsable(false)]
        public int BinStart
        {
            get { CheckSettings("BinStart", 0); return (int)settingsList["BinStart"]; }
            set { CheckSettings("BinStart", 0); settingsList["BinStart"] = value; }
        }

        [Browsable(false)]
        public int BinEnd
        {
            get { CheckSettings("BinEnd", 127); return (int)settingsList["BinEnd"]; }
            set { CheckSettings("BinEnd", 127); settingsList["BinEnd"] = value; }
        }

        [Browsable(false)]
        public int Channel
        {
            get { CheckSettings("Channel", 0); return (int)settingsList["Channel"]; }
            set { CheckSettings("Channel", 0); settingsList["Channel"] = value; NotifyPropertyChanged("Channel"); }
        }

        [Browsable(false)]
        public int Ramp
        {
            get { CheckSettings("Ramp", 0); return (int)settingsList["Ramp"]; }
            set { CheckSettings("Ramp", 0); settingsList["Ramp"] = value; NotifyPropertyChanged("Ramp"); }
        }

        public MDX2DFalseColoursFormSettings()
        {
            // Location and Size are written straight into the list, overwriting any value already
            // there.
            settingsList["Location"] = new Point(5, 50);
            settingsList["Size"] = new Size(490, 300);

            // The first LegendSettings read creates and stores the legend object, and each later
            // read returns that same stored instance. So these assignments configure the stored
            // legend.
            LegendSettings.NrLegendSubDivs = 10;
            LegendSettings.HighLimit = 1000;
            LegendSettings.LowLimit = 0;
            LegendSettings.ColorMap = HelperMethods.ColorMaps.cmap_Hot;
            LegendSettings.AlphaValue = 255;
            LegendSettings.LogScale = false;
            LegendSettings.AutoScaleHighLimit = false;
            LegendSettings.AutoScaleLowLimit = false;

            // The handler is attached after the defaults are assigned, so the initial values above
            // produce no LegendSettings notifications through it.
            LegendSettings.PropertyValueChanged += LegendSettings_PropertyValueChanged;
        }

        void LegendSettings_PropertyValueChanged(object sender, PropertyChangedEventArgs e)
        {
            // Relays any change inside the nested legend as a change of the whole LegendSettings
            // property.
            NotifyPropertyChanged("LegendSettings");
        }

        public MDX2DFalseColoursFormSettings(ModuleSettings moduleSettings)
        {
            // Adopts the given module's settings list, so values already stored there are used as
            // they are. Only the colour map is forced to the hot map; location, size and the other
            // legend defaults of the parameterless constructor are not applied.
            SettingsList = moduleSettings.SettingsList;
            LegendSettings.ColorMap = HelperMethods.ColorMaps.cmap_Hot;
            // The handler goes onto whichever legend object the adopted list holds. If the key is
            // absent or holds another type, it goes onto the new one the getter creates.
            LegendSettings.PropertyValueChanged += LegendSettings_PropertyValueChanged;
        }

        public void SetDataBindings(Form owner, DataGridView grid)
        {
            base.SetDataBindings(owner);
        }
    }
}
