/*
 * Shows one TMIB unit with its connected sensors, a checklist of sensors that may connect to it,
 * login fields, and a drop target. The TMIB and Sensors properties each rebuild shared state.
 * SensorView filters Sensors to those whose unit key equals TMIB.Key. SelectableSensors holds one
 * item per sensor whose unit type can connect to the unit's type, checked when the unit's sensor
 * list already holds its key. Handlers on the unit and on the sensor list keep the checklist in
 * step and are detached when replaced or on unload, and checklist changes, drops and drag feedback
 * all go through Manager.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.Generic;
using SmartFrame.Basic;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using System.Linq;
using System.Windows.Input;
using SmartFrame.WPF.Controls;
using System.Windows.Data;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using SmartFrame.WPF;
using SmartFrame.App.Manager.Helper;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
  /// <summary>
  /// Interaction logic for TopologyTMIBControl.xaml
  /// </summary>
  public partial class TopologyTMIBControl : UserControl
  {
    #region Properties

    /// <summary>
    /// Changing it moves the PropertyChanged handler from the old unit to the new one and pushes
    /// the unit's alive state onto its sensors.
    /// </summary>
    public static readonly DependencyProperty TMIBProperty = DependencyProperty.Register(nameof(TMIB), typeof(TopologyTMIB), typeof(TopologyTMIBControl), new PropertyMetadata(OnTMIBPropertyChanged));
    public TopologyTMIB TMIB
    {
      get => (TopologyTMIB)GetValue(TMIBProperty);
      set => SetValue(TMIBProperty, value);
    }

    /// <summary>
    /// Changing it builds a new filtered view and checklist, and moves the PropertyChanged handler
    /// to the new list.
    /// </summary>
    public static readonly DependencyProperty SensorsProperty = DependencyProperty.Register(nameof(Sensors), typeof(ObservableList<TopologySensor>), typeof(TopologyTMIBControl), new PropertyMetadata(OnSensorPropertyChanged));
    public ObservableList<TopologySensor> Sensors
    {
      get => (ObservableList<TopologySensor>)GetValue(SensorsProperty);
      set => SetValue(SensorsProperty, value);
    }

    /// <summary>
    /// Rebuilt as a whole by SetSelectableSensors; individual item checks are also toggled by
    /// Sensors_PropertyChanged and OnDrop.
    /// </summary>
    public static readonly DependencyPropertyKey SelectableSensorsPropertyKey = DependencyProperty.RegisterReadOnly(nameof(SelectableSensors), typeof(IEnumerable<ISelectableItem>), typeof(TopologyTMIBControl), new PropertyMetadata());
    public static DependencyProperty SelectableSensorsProperty => SelectableSensorsPropertyKey.DependencyProperty;
    public IEnumerable<ISelectableItem> SelectableSensors
    {
      get => (IEnumerable<ISelectableItem>)GetValue(SelectableSensorsProperty);
      protected set => SetValue(SelectableSensorsPropertyKey, value);
    }

    public static readonly DependencyProperty ManagerProperty = DependencyProperty.Register(nameof(Manager), typeof(TopologyManager), typeof(TopologyTMIBControl), new PropertyMetadata());
    public TopologyManager Manager
    {
      get => (TopologyManager)GetValue(ManagerProperty);
      set => SetValue(ManagerProperty, value);
    }

    public static readonly DependencyPropertyKey SensorViewPropertyKey = DependencyProperty.RegisterReadOnly(nameof(SensorView), typeof(ICollectionView), typeof(TopologyTMIBControl), new PropertyMetadata());
    public static DependencyProperty SensorViewProperty => SensorViewPropertyKey.DependencyProperty;
    public ICollectionView SensorView
    {
      get => (ICollectionView)GetValue(SensorViewProperty);
      protected set => SetValue(SensorViewPropertyKey, value);
    }
    #endregion Properties

    #region Construction
    public TopologyTMIBControl()
    {
      this.InitializeComponent();

      // Unloading detaches the handlers, so the sensor list and the unit no longer reference this
      // control through their event subscriptions.
      this.Unloaded += OnUnloaded;
    }
    #endregion Construction

    #region Event handler

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
      ResetSources(this.SensorView, this.Sensors, this.TMIB);
    }

    /// <summary>
    /// Each argument is optional and a null argument is skipped, so callers pass only the parts
    /// they are replacing.
    /// </summary>
    private void ResetSources(ICollectionView view, ObservableList<TopologySensor> sensors, TopologyTMIB tmib)
    {
      if (view != null)
      {
        view.Filter -= FilterSensors;
        view.SortDescriptions.Clear();
      }
      if (sensors != null)
        sensors.PropertyChanged -= this.Sensors_PropertyChanged;
      if (tmib != null)
        tmib.PropertyChanged -= TMIB_PropertyChanged;
    }

    private static void OnTMIBPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
    {
      TopologyTMIBControl control = source as TopologyTMIBControl;
      if (control == null)
        return;

      // Only the old unit's handler is detached here; the view and the sensor list are left as
      // they are.
      control.ResetSources(null, null, (TopologyTMIB)args.OldValue);
      TopologyTMIB tmibSettings = args.NewValue as TopologyTMIB;
      if (tmibSettings == null)
        return;
      tmibSettings.PropertyChanged += control.TMIB_PropertyChanged;

      // Alive state is copied onto the unit's sensors before the checklist is rebuilt.
      control.updateDependencies(tmibSettings);

      // A control already showing a sensor list rebuilds its checklist and refilters its view for
      // the new unit.
      if (control.Sensors != null && tmibSettings.TMIB != null)
      {
        control.SetSelectableSensors();
        control.SensorView?.Refresh();
      }
    }

    /// <summary>
    /// Marks each sensor that is listed by the unit and known to TISF as alive when the unit itself
    /// is alive or is of type TMCR; for example, a non-alive TMCR unit with sensors 4 and 7 still
    /// sets both to alive. Returns early when the unit, TISF or the sensor list is missing or
    /// empty.
    /// </summary>
    private void updateDependencies(TopologyTMIB tmibSettings)
    {
      if (tmibSettings?.TMIB == null || tmibSettings.TISF == null || !tmibSettings.TMIB.Sensors.Any())
        return;

      foreach (int sensorKey in tmibSettings.TMIB.Sensors)
        if (tmibSettings.TISF.validSensorKey(sensorKey))
          tmibSettings.TISF.Sensors[sensorKey].IsAliveDevice = tmibSettings.TMIB.IsAliveDevice || UnitType.TMCR == tmibSettings.TMIB.UnitType;
    }
    private void TMIB_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // A unit type change alters which sensors may connect, so the whole checklist is rebuilt.
      if (EventHelper.IsProperty(e, nameof(TopologyTMIB.UnitType)))
        SetSelectableSensors();
    }

    private static void OnSensorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
    {
      TopologyTMIBControl control = source as TopologyTMIBControl;
      if (control == null)
        return;

      // Clears the filter and sort of the current view and detaches the old list before a new view
      // replaces it.
      control.ResetSources(control.SensorView, (ObservableList < TopologySensor >)args.OldValue, null);

      ObservableList<TopologySensor> sensors = args.NewValue as ObservableList<TopologySensor>;
      if (sensors == null)
        return;

      // Live filtering on IsConnected re-runs FilterSensors when a sensor's connection state
      // changes.
      CollectionViewSource defView = new CollectionViewSource() { Source = sensors, IsLiveFilteringRequested = true };
      defView.LiveFilteringProperties.Add(nameof(TopologySensor.IsConnected));
      control.SensorView = defView.View;
      control.SensorView.Filter += control.FilterSensors;
      control.SensorView.SortDescriptions.Add(new SortDescription(nameof(TopologySensor.Key), ListSortDirection.Ascending));

      control.SetSelectableSensors();
      sensors.PropertyChanged += control.Sensors_PropertyChanged;
    }

    private void SetSelectableSensors()
    {
      // Sensors are sorted by Key, kept only if their unit type can connect to this unit's type,
      // and pre-checked when this unit's sensor list contains their key.
      SelectableSensors = new ObservableList<ISelectableItem>(this.Sensors.OrderBy(a => a.Key).Where(b => UnitConnections.canConnectUnit2TMIB(TMIB.UnitType, b.UnitType)).Select(c => new SelectableItem(c, TMIB.TMIB.Sensors.Contains(c.Key))));
    }

    private void Sensors_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // The sender is treated as the sensor that changed. Its checklist item stays checked only
      // while the sensor is connected and its unit key equals this unit's key, so a sensor moved
      // to another unit is unchecked here.
      if (EventHelper.IsProperty(e, nameof(TopologySensor.IsConnected)))
      {
        ISelectableItem item = this.SelectableSensors.FirstOrDefault(a => a.Item == sender);
        TopologySensor sensor = sender as TopologySensor;
        if (item != null && sensor != null)
          item.IsSelected = sensor.IsConnected && sensor.Sensor.TMIB == TMIB.Key;
      }
    }
    #endregion Event handler

    #region Filter
    private bool FilterSensors(object source)
    {
      // A null item or sensor yields null, which compares unequal to a non-null TMIB.Key, so such
      // items are hidden.
      return (source as TopologySensor)?.Sensor?.TMIB == TMIB.Key;
    }
    #endregion Filter

    #region Authentication
    private void txtUserName_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
      ChangeUserName();
    }

    private void txtUserName_KeyUp(object sender, KeyEventArgs e)
    {
      if (e.Key != Key.Return)
        return;
      e.Handled = true;
      ChangeUserName();
    }

    /// <summary>
    /// Called on focus loss or on Return; a blank user name also clears the stored password and the
    /// password box.
    /// </summary>
    private void ChangeUserName()
    {
      if (this.TMIB?.TMIB == null)
        return;
      this.TMIB.TMIB.UserName = this.txtUserName.Text;
      if (string.IsNullOrWhiteSpace(this.TMIB.TMIB.UserName))
        this.TMIB.TMIB.Password = this.txtPassword.Text = string.Empty;
    }

    private void txtPassword_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
      ChangePassword();
    }

    private void txtPassword_KeyUp(object sender, KeyEventArgs e)
    {
      if (e.Key != Key.Return)
        return;
      e.Handled = true;
      ChangePassword();
    }

    private void ChangePassword()
    {
      if (this.TMIB?.TMIB == null)
        return;
      // The password box text is copied as is, with no check for blank values.
      this.TMIB.TMIB.Password = this.txtPassword.Text;
    }
    #endregion Authentication

    #region Drag 'N' Drop

    private void OnDragOver(object sender, DragEventArgs e)
    {
      e.Effects = DragDropEffects.None;
      e.Handled = true;

      SensorSettings sensor = e.Data.GetData(typeof(SensorSettings)) as SensorSettings;
      if (sensor == null)
        return;

      string adornerText = null;
      // Going by the texts chosen below, Item1 false means the unit has reached its connection
      // limit, which Item3 reports. Item1 true with Item2 false means the sensor type does not
      // match the unit.
      var result = this.Manager.CanConnect(sensor.Key, this.TMIB.Key);
      if (result.Item1 && result.Item2)
      {
        e.Effects = DragDropEffects.Move;
      }
      else if (!result.Item1)
      {
        adornerText = string.Format(Properties.Resources.TMIBConnection_ConnectionInvalid, string.Format(Properties.Resources.TMIBConnection_MaxNbOfConnections, TMIB.Name, result.Item3));
      }
      else if (result.Item2)
      {
        // Types match but the unit is full past the first branch; an empty text is passed to the
        // adorner rather than an error text.
        adornerText = string.Empty;
      }
      else
      {
        adornerText = string.Format(Properties.Resources.TMIBConnection_ConnectionInvalid, string.Format(Properties.Resources.TMIBConnection_NotMatchingTypes, this.TMIB.Name));
      }

      // The adorner is updated only while the manager holds a dragged element; on success a null
      // text is passed.
      if (this.Manager.DraggedElement != null)
        this.Manager.UpdateAdorner(e, adornerText);
    }

    private void OnDrop(object sender, DragEventArgs e)
    {
      SensorSettings sensor = e.Data.GetData(typeof(SensorSettings)) as SensorSettings;
      if (sensor == null)
        return;

      // After connecting, the dropped sensor's checklist item is checked directly, so the
      // checklist matches without a rebuild.
      this.Manager.Connect(sensor.Key, this.TMIB.Key);
      this.SelectableSensors.FirstOrDefault(a => (a.Item as TopologySensor).Key == sensor.Key).IsSelected = true;

      e.Handled = true;
    }

    #endregion Drag 'N' Drop

    #region SelectedSensors
    private void OnSelectedSensorsChanged(object sender, RoutedEventArgs e)
    {
      // Keys of the checked items in the checklist; the query is lazy and would re-read state on
      // each enumeration.
      IEnumerable<int> selectedKeys = cbSelectedSensors.SelectedItems.Where(a => a.IsSelected).Select(b => (b.Item as TopologySensor).Key);
      // Both differences are materialised with ToList before any connect or disconnect, since
      // those calls can change the unit's sensor list. For example, current {1,2} and checked
      // {2,3} disconnect 1, then connect 3.
      var deselectedKeys = this.TMIB.TMIB.Sensors.Except(selectedKeys).ToList();
      var newSelectedKeys = selectedKeys.Except(this.TMIB.TMIB.Sensors).ToList();

      // Execute all command after collecting the toggle items is done, to avoid deselected problems
      foreach (var key in deselectedKeys)
        this.Manager.Disconnect(key, this.TMIB.Key);
      foreach (var key in newSelectedKeys)
        this.Manager.Connect(key, this.TMIB.Key);
    }
    #endregion SelectedSensors
  }
}
