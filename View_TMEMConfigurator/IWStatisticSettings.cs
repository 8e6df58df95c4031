/*
 * Edits one StatisticsSettings object: which statistics features are active and which object
 * classes count toward it. Assigning StatisticsSettings runs Init, which looks up the sensor in
 * the Master view's TISF settings. The Sensor setter then fetches or creates that sensor's class
 * mapping, derives the used-class bitmask and refreshes the feature checkboxes and class toggle
 * buttons. User clicks are written back into the settings as bitmasks and announced through the
 * UndoRedo event with a COMMIT command. The flags dontSet and enableObjectClassEventHandling make
 * handlers ignore the Checked events that the code's own IsChecked assignments raise, so refreshes
 * do not write back into the settings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic;
using SmartFrame.Modules.View.TMConfigurator;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.WPF.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
  /// <summary>
  /// Interaction logic for IWStatisticSettings.xaml
  /// </summary>
  public partial class IWStatisticSettings : UserControl, IDisposable
  {
    /// <summary>
    /// Supplies the settings (TISF, class manager, active classes) and the ExpandingWizardContent
    /// flag; the Sensor setter and Expander_Expanded dereference it directly.
    /// </summary>
    View_TMEMConfigurator Master;
    #region DependencyProperties
    #region StatisticsSettings
    /// <summary>
    /// The metadata default is a single StatisticsSettings instance, which WPF shares among all
    /// controls that never set the property; any change re-runs Init through the callback.
    /// </summary>
    public static readonly DependencyProperty StatisticsSettingsProperty =
      DependencyProperty.Register("StatisticsSettings", typeof(StatisticsSettings), typeof(IWStatisticSettings),
      new PropertyMetadata(new StatisticsSettings(),
      new PropertyChangedCallback(OnStatisticsSettingsPropertyChanged)));
    #endregion StatisticsSettings
    #region IsEditable
    /// <summary>
    /// Defaults to true; the callback enables or disables both the class grid and the feature grid
    /// together.
    /// </summary>
    public static readonly DependencyProperty IsEditableProperty =
      DependencyProperty.Register("IsEditable", typeof(bool), typeof(IWStatisticSettings),
      new PropertyMetadata(true,
      new PropertyChangedCallback(OnIsEditablePropertyChanged)));
    #endregion IsEditable
    #endregion DependencyProperties

    #region constructor
    /// <summary>
    /// Master is stored before InitializeComponent and Init because Init, the tisf property and the
    /// Sensor setter all read it.
    /// </summary>
    public IWStatisticSettings(View_TMEMConfigurator Master)
    {
      this.Master = Master;
      InitializeComponent();
      expClasses.Header = DialogLayoutHelpers.ExpanderHeader(Properties.Resources.IWTriggerPoint_ObjectClasses);
      expFeatures.Header = DialogLayoutHelpers.ExpanderHeader(SmartFrameConfigurator.Properties.Resources.grpStatisticFeaturesActivation);
      Init();
   }

    #region auxiliary methods
    /// <summary>
    /// Returns early without TISF settings or statistics settings; otherwise the sensor is resolved
    /// only when validSensorKey accepts the key, and a null sensor clears the class mapping and
    /// hides every class button.
    /// </summary>
    internal void Init()
    {
      if (tisf == null || StatisticsSettings == null) return;

      Sensor = tisf.validSensorKey(StatisticsSettings.Sensor) ? tisf.Sensors[StatisticsSettings.Sensor] : null;
      InitClassCtrlTTips();
    }
    #endregion auxiliary methods

    #region DependencyProperty callback handling
    /// <summary>
    /// Runs for each new StatisticsSettings value so the sensor, checkboxes and class buttons match
    /// the new object.
    /// </summary>
    static void OnStatisticsSettingsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
    {
      var iw = source as IWStatisticSettings;
      iw?.Init();
    }
    static void OnIsEditablePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
    {
      var iw = source as IWStatisticSettings;
      if (iw == null) return;
      bool val = (bool)args.NewValue;

      iw.gridObjectClasses.IsEnabled = val;
      iw.gridStatisticFeatures.IsEnabled = val;
    }
    #endregion DependencyProperty callback handling
    #region PROPERTIES
    /// <summary>
    /// Resets allowedFeatures to ALL_FEATURES, then gets the sensor's class mapping; if the manager
    /// has none, InitUsedClasses creates it and the lookup is repeated. With no sensor or mapping,
    /// UsedClasses becomes 0.
    /// </summary>
    public SensorSettings Sensor
    {
      get { return sensor; }
      set
      {
        sensor = value;
        allowedFeatures = StatisticsFeatures.ALL_FEATURES;
        if (sensor != null)
        {
          ClassMapping = Master.settings.ClassManager.getMapping(sensor.Key);
          if (ClassMapping == null)
          {
            Master.settings.InitUsedClasses(sensor.Key);
            ClassMapping = Master.settings.ClassManager.getMapping(sensor.Key);
          }
        }
        else
        {
          ClassMapping = null;
        }
        UsedClasses = ClassMapping?.UsedVirtualClasses ?? 0;
        updateCheckBoxes();
        // Called explicitly because the UsedClasses setter does nothing when the mask is
        // unchanged, and the new settings may still carry different class bits.
        setObjectClassesCheckedState();
      }
    }
    SensorObjectClassMapping ClassMapping { get; set; }
    public bool IsEditable
    {
      get { return (bool)GetValue(IsEditableProperty); }
      set { SetValue(IsEditableProperty, value); }
    }
    public StatisticsSettings StatisticsSettings
    {
      get { return (StatisticsSettings)GetValue(StatisticsSettingsProperty); }
      set { SetValue(StatisticsSettingsProperty, value); }
    }
    /// <summary>
    /// Null when Master or its settings are null, which makes Init return early.
    /// </summary>
    TISFSettings tisf => Master?.settings?.TISF;
    #endregion PROPERTIES

    #region DIALOG HANDLING
    #region methods for eventhandling
    /// <summary>
    /// Syncs the feature checkboxes from ActiveStatisticsFeatures. SetAll is checked only when
    /// every allowed feature bit is active; each feature box is checked when its bit is both active
    /// and allowed. Boxes for features outside allowedFeatures are collapsed. With no settings,
    /// every box is unchecked.
    /// </summary>
    private void updateCheckBoxes()
    {
      try
      {
        // Setting IsChecked raises Checked/Unchecked, so dontSet makes CheckBox_Checked return
        // early; finally clears it even if an assignment throws.
        dontSet = true;
        SetAll.IsChecked = (StatisticsSettings != null && ((int)StatisticsSettings.ActiveStatisticsFeatures & (int)allowedFeatures) == ((int)StatisticsFeatures.ALL_FEATURES & (int)allowedFeatures));
        Vol.IsChecked = (StatisticsSettings != null && ((int)StatisticsSettings.ActiveStatisticsFeatures & (int)StatisticsFeatures.VOLUME & (int)allowedFeatures) != 0);
        Occupancy.IsChecked = (StatisticsSettings != null && ((int)StatisticsSettings.ActiveStatisticsFeatures & (int)StatisticsFeatures.OCCUPANCY & (int)allowedFeatures) != 0);
        AvgSpeed.IsChecked = (StatisticsSettings != null && ((int)StatisticsSettings.ActiveStatisticsFeatures & (int)StatisticsFeatures.AVG_SPEED & (int)allowedFeatures) != 0);
        PercentilleSpeed.IsChecked = (StatisticsSettings != null && ((int)StatisticsSettings.ActiveStatisticsFeatures & (int)StatisticsFeatures.SPEED85PERCENTILE & (int)allowedFeatures) != 0);
        Headway.IsChecked = (StatisticsSettings != null && ((int)StatisticsSettings.ActiveStatisticsFeatures & (int)StatisticsFeatures.HEADWAY & (int)allowedFeatures) != 0);
        Gap.IsChecked = (StatisticsSettings != null && ((int)StatisticsSettings.ActiveStatisticsFeatures & (int)StatisticsFeatures.GAP & (int)allowedFeatures) != 0);

        Vol.Visibility = ((int)StatisticsFeatures.VOLUME & (int)allowedFeatures) == 0 ? Visibility.Collapsed : Visibility.Visible;
        Occupancy.Visibility = ((int)StatisticsFeatures.OCCUPANCY & (int)allowedFeatures) == 0 ? Visibility.Collapsed : Visibility.Visible;
        AvgSpeed.Visibility = ((int)StatisticsFeatures.AVG_SPEED & (int)allowedFeatures) == 0 ? Visibility.Collapsed : Visibility.Visible;
        PercentilleSpeed.Visibility = ((int)StatisticsFeatures.SPEED85PERCENTILE & (int)allowedFeatures) == 0 ? Visibility.Collapsed : Visibility.Visible;
        Headway.Visibility = ((int)StatisticsFeatures.HEADWAY & (int)allowedFeatures) == 0 ? Visibility.Collapsed : Visibility.Visible;
        Gap.Visibility = ((int)StatisticsFeatures.GAP & (int)allowedFeatures) == 0 ? Visibility.Collapsed : Visibility.Visible;
      }
      finally
      {
        dontSet = false;
      }
    }
    bool dontSet = false;
    #endregion methods for eventhandling

    /// <summary>
    /// Maps the sender to its feature flag; a sender matching no case keeps ALL_FEATURES. Checking
    /// ORs the flag into the settings, limited to allowedFeatures; unchecking clears it.
    /// updateCheckBoxes then resyncs the other boxes, e.g. checking SetAll ticks every visible
    /// feature box.
    /// </summary>
    private void CheckBox_Checked(object sender, RoutedEventArgs e)
    {
      if (dontSet || StatisticsSettings == null) return;
      StatisticsFeatures type = StatisticsFeatures.ALL_FEATURES;

      switch (sender)
      {
        case CheckBox st when st.Equals(SetAll):
          type = StatisticsFeatures.ALL_FEATURES;
          break;
        case CheckBox st when st.Equals(Vol):
          type = StatisticsFeatures.VOLUME;
          break;
        case CheckBox st when st.Equals(Occupancy):
          type = StatisticsFeatures.OCCUPANCY;
          break;
        case CheckBox st when st.Equals(AvgSpeed):
          type = StatisticsFeatures.AVG_SPEED;
          break;
        case CheckBox st when st.Equals(PercentilleSpeed):
          type = StatisticsFeatures.SPEED85PERCENTILE;
          break;
        case CheckBox st when st.Equals(Headway):
          type = StatisticsFeatures.HEADWAY;
          break;
        case CheckBox st when st.Equals(Gap):
          type = StatisticsFeatures.GAP;
          break;
      }

      if ((sender as CheckBox).IsChecked.Value)
      {
        StatisticsSettings.ActiveStatisticsFeatures |= type & allowedFeatures;
      }
      else
      {
        // Example: unchecking Vol clears only VOLUME, and the following updateCheckBoxes unchecks
        // SetAll because not every allowed bit is active; unchecking SetAll clears every feature
        // bit.
        StatisticsSettings.ActiveStatisticsFeatures &= ~(type) ;
      }
      updateCheckBoxes();
      if (StatisticsSettings != null)
        RaiseUndoRedoEvent(StatisticsSettings, UndoRedoEventArgs.UndoRedoCommands.COMMIT, SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + SmartFrameConfigurator.Properties.Resources.grpStatisticFeaturesActivation);
    }

    StatisticsFeatures allowedFeatures = StatisticsFeatures.ALL_FEATURES;
    private SensorSettings sensor;

    /// <summary>
    /// Makes the two expanders act as an accordion, opening one closes the other, except while
    /// Master is expanding wizard content.
    /// </summary>
    private void Expander_Expanded(object sender, RoutedEventArgs e)
    {
      if (Master.ExpandingWizardContent) return;
      if (sender == expFeatures && expClasses != null)
        expClasses.IsExpanded = false;
      if (sender == expClasses && expFeatures != null)
        expFeatures.IsExpanded = false;
    }

    /// <summary>
    /// For indexes 0 to 15, takes the class name from the active-class dictionary keyed by index;
    /// buttons with no entry or a blank name keep their existing tooltip.
    /// </summary>
    private void InitClassCtrlTTips()
    {
      var activeClasses = Master?.settings?.getActiveClasses();
      if (activeClasses == null)
        return;
      for (int nb = 0; nb < 16; nb++)
      {
        var ctrl = getclassControl(nb);
        var className = activeClasses.ContainsKey(nb) ? activeClasses[nb].ClassName : null;
        if (ctrl != null && !String.IsNullOrWhiteSpace(className))
          ctrl.ToolTip = className;
      }
    }

    /// <summary>
    /// Maps a virtual class bit index to its toggle button according to VirtualClassVersion.
    /// Version 1 covers indexes 0 to 13 with Truck at 4 and Car at 3; version 2 covers 0 to 12
    /// without Truck, with Motorcycle at 3 and Car at 4. Other indexes or versions return null, and
    /// every caller skips null.
    /// </summary>
    private ToggleButton getclassControl(int nb)
    {
      switch (SensorObjectClassMapping.VirtualClassVersion)
      {
        case 1:
          switch (nb)
          {
            case 0:
              return ObjectClassUndefined;
            case 1:
              return ObjectClassPedestrian;
            case 2:
              return ObjectClassBicycle;
            case 3:
              return ObjectClassCar;
            case 4:
              return ObjectClassTruck;
            case 5:
              return ObjectClassMotorcycle;
            case 6:
              return ObjectClassCarTrailer;
            case 7:
              return ObjectClassVan;
            case 8:
              return ObjectClassShortTruck;
            case 9:
              return ObjectClassLongTruck;
            case 10:
              return ObjectClassTruckTrailer;
            case 11:
              return ObjectClassArticTruck;
            case 12:
              return ObjectClassBus;
            case 13:
              return ObjectClassSUV;
          }
          break;
        case 2:
          switch (nb)
          {
            case 0:
              return ObjectClassUndefined;
            case 1:
              return ObjectClassPedestrian;
            case 2:
              return ObjectClassBicycle;
            case 3:
              return ObjectClassMotorcycle;
            case 4:
              return ObjectClassCar;
            case 5:
              return ObjectClassCarTrailer;
            case 6:
              return ObjectClassVan;
            case 7:
              return ObjectClassShortTruck;
            case 8:
              return ObjectClassLongTruck;
            case 9:
              return ObjectClassTruckTrailer;
            case 10:
              return ObjectClassArticTruck;
            case 11:
              return ObjectClassBus;
            case 12:
              return ObjectClassSUV;
          }
          break;
      }
      return null;
    }
    #region Handling UsedClasses
    /// <summary>
    /// Bit n set means the sensor uses virtual class n, so the button for index n is shown.
    /// </summary>
    ushort _usedClasses = 0;
    private ushort UsedClasses
    {
      get { return _usedClasses; }
      set
      {
        if (value == _usedClasses) return;
        _usedClasses = value;
        UpdateClassesVisibilityAndCheck();
      }
    }
    /// <summary>
    /// Collapses all fourteen buttons, then shows those whose bit is set and that have a control.
    /// Example: mask 0b1001 under version 1 shows Undefined (bit 0) and Car (bit 3). Checked states
    /// are then reloaded.
    /// </summary>
    private void UpdateClassesVisibilityAndCheck()
    {
      ObjectClassUndefined.Visibility = ObjectClassPedestrian.Visibility = ObjectClassBicycle.Visibility = ObjectClassCar.Visibility =
        ObjectClassTruck.Visibility = ObjectClassMotorcycle.Visibility = ObjectClassCarTrailer.Visibility = ObjectClassVan.Visibility =
        ObjectClassShortTruck.Visibility = ObjectClassLongTruck.Visibility = ObjectClassTruckTrailer.Visibility =
        ObjectClassArticTruck.Visibility = ObjectClassBus.Visibility = ObjectClassSUV.Visibility = Visibility.Collapsed;
      for (int nb = 0; nb < 16; ++nb)
      {
        if (CalcUtil.IsBitSet(_usedClasses, nb))
        {
          var ctrl = getclassControl(nb);
          if (ctrl != null)
            ctrl.Visibility = Visibility.Visible;
        }
      }
      setObjectClassesCheckedState();
    }
    #endregion Handling UsedClasses

    #region ObjectClassSettings

    /// <summary>
    /// Getter is true when every used index's button is checked; unused bits and indexes without a
    /// button count as checked, so an empty mask yields true. The setter checks every used index
    /// that has a button.
    /// </summary>
    bool AreAllObjectClassesChecked
    {
      get
      {
        bool result = true;
        for (int nb = 0; nb < 16; ++nb)
        {
          var ctrl = getclassControl(nb);
          result &= !CalcUtil.IsBitSet(_usedClasses, nb) || (ctrl?.IsChecked.Value ?? true);
        }
        return result;
      }
      set
      {
        for (int nb = 0; nb < 16; ++nb)
        {
          var ctrl = getclassControl(nb);
          if (ctrl != null && CalcUtil.IsBitSet(_usedClasses, nb))
            ctrl.IsChecked = true;
        }
      }
    }

    /// <summary>
    /// Cleared while handlers or refreshes change buttons, so the resulting Checked events are
    /// ignored.
    /// </summary>
    private bool enableObjectClassEventHandling = true;
    /// <summary>
    /// Ignores events before IsInitialized, such as those raised while XAML loads. The All button
    /// pushes its state to the used buttons; any other button recomputes All. Either way the new
    /// selection is then saved.
    /// </summary>
    private void OnObjectClassesChecked(object sender, RoutedEventArgs e)
    {
      if (!enableObjectClassEventHandling || !IsInitialized) return;
      try
      {
        enableObjectClassEventHandling = false;
        if (sender == ObjectClassesAll)
          AreAllObjectClassesChecked = (bool)ObjectClassesAll.IsChecked;
        else
          ObjectClassesAll.IsChecked = AreAllObjectClassesChecked;

        if (StatisticsSettings != null)
        {
          updateSelectedClasses();
        }
      }
      finally
      {
        enableObjectClassEventHandling = true;
      }

    }
    /// <summary>
    /// Builds a 16-bit mask from the buttons; indexes without a button count as set. Example under
    /// version 1: bits 14 and 15 are always set here. ExtendedVirtualMap then transforms the mask,
    /// and ANDing with UsedVirtualClasses drops unused classes; without a mapping the mask is ANDed
    /// with itself, so it is unchanged.
    /// </summary>
    private void updateSelectedClasses()
    {
      int objClass = 0;
      for (int nb = 0; nb <= 15; ++nb)
        CalcUtil.UpdateBit(ref objClass, nb, getclassControl(nb)?.IsChecked ?? true);
      objClass = ClassMapping?.ExtendedVirtualMap(objClass) ?? objClass;
      StatisticsSettings.VehicleClassesBits = objClass & (ClassMapping?.UsedVirtualClasses ?? objClass);
      RaiseUndoRedoEvent(StatisticsSettings, UndoRedoEventArgs.UndoRedoCommands.COMMIT, SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + Properties.Resources.IWTriggerPoint_ObjectClasses);
    }

    /// <summary>
    /// Loads VehicleClassesBits (0 without settings) through ExtendedVirtualMap into the buttons,
    /// then sets All from them, with event handling off so nothing is written back.
    /// </summary>
    public void setObjectClassesCheckedState()
    {
      var objClass = StatisticsSettings?.VehicleClassesBits ?? 0;
      try
      {
        enableObjectClassEventHandling = false;
        var classBits = ClassMapping?.ExtendedVirtualMap(objClass) ?? objClass;
        for (int nb = 0; nb < 16; ++nb)
        {
          var ctrl = getclassControl(nb);
          if (ctrl != null)
            ctrl.IsChecked = CalcUtil.IsBitSet(classBits, nb);
        }
        ObjectClassesAll.IsChecked = AreAllObjectClassesChecked;
      }
      finally
      {
        enableObjectClassEventHandling = true;
      }
    }
    #endregion ObjectClassSettings

    #endregion DIALOGTANDLING
    #region IDisposable Implementation
    public bool IsDisposed => disposedValue;
    bool disposedValue = false;
    /// <summary>
    /// Only records disposal; IsDisposed exposes the flag, and no resources are released.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (!disposedValue)
      {
        disposedValue = true;
      }
    }

    // Dieser Code wird hinzugefügt, um das Dispose-Muster richtig zu implementieren.
    public void Dispose()
    {
      Dispose(true);
    }
    #endregion IDisposable Implementation

    /// <summary>
    /// Raised with the StatisticsSettings object as sender after each feature or class change;
    /// nothing happens when there are no subscribers.
    /// </summary>
    public event UndoRedoEventHandler UndoRedo;
    private void RaiseUndoRedoEvent(object sender, UndoRedoEventArgs.UndoRedoCommands command, string description)
    {
      UndoRedo?.Invoke(sender, new UndoRedoEventArgs(command, description));
    }
    #endregion constructor
  }
}
