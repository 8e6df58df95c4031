/*
 * Shows the sensors that are not attached to any known unit, alongside the list of TMIB units from
 * a TopologyManager, and accepts sensors dragged back into the unassigned list. Setting Manager
 * detaches the previous views and builds two sorted collection views: SensorView over
 * manager.Sensors and TMIBView over manager.TMIBs. The sensor filter reads the TISF property, so
 * callers change TISF and then call RefreshFilter to re-evaluate both views. Drag-over and drop
 * hand off to the manager, which updates the adorner and performs the disconnect.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Data;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using System.Windows.Input;
using SmartFrame.App.Manager.Helper;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
  /// <summary>
  /// Interaction logic for TopologySetup.xaml
  /// </summary>
  public partial class TopologySetup : UserControl
  {
    #region Properties

    /// <summary>
    /// Settings that FilterSensors uses to decide whether a sensor's unit key points to a known
    /// unit; it has no change callback, so setting it does not refilter by itself.
    /// </summary>
    public static readonly DependencyProperty TISFProperty = DependencyProperty.Register(nameof(TISF), typeof(TISFSettings), typeof(TopologySetup), new PropertyMetadata());
    public TISFSettings TISF
    {
      get => (TISFSettings)GetValue(TISFProperty);
      set => SetValue(TISFProperty, value);
    }

    /// <summary>
    /// Each new value rebuilds SensorView and TMIBView in OnManagerPropertyChanged.
    /// </summary>
    public static readonly DependencyProperty ManagerProperty = DependencyProperty.Register(nameof(Manager), typeof(TopologyManager), typeof(TopologySetup), new PropertyMetadata(OnManagerPropertyChanged));
    public TopologyManager Manager
    {
      get => (TopologyManager)GetValue(ManagerProperty);
      set => SetValue(ManagerProperty, value);
    }

    /// <summary>
    /// Read-only for callers: only OnManagerPropertyChanged sets it, through the key.
    /// </summary>
    public static readonly DependencyPropertyKey SensorViewPropertyKey = DependencyProperty.RegisterReadOnly(nameof(SensorView), typeof(ICollectionView), typeof(TopologySetup), new PropertyMetadata());
    public static DependencyProperty SensorViewProperty => SensorViewPropertyKey.DependencyProperty;
    public ICollectionView SensorView
    {
      get => (ICollectionView)GetValue(SensorViewProperty);
      protected set => SetValue(SensorViewPropertyKey, value);
    }

    public static readonly DependencyPropertyKey TMIBViewPropertyKey = DependencyProperty.RegisterReadOnly(nameof(TMIBView), typeof(ICollectionView), typeof(TopologySetup), new PropertyMetadata());
    public static DependencyProperty TMIBViewProperty => TMIBViewPropertyKey.DependencyProperty;
    public ICollectionView TMIBView
    {
      get => (ICollectionView)GetValue(TMIBViewProperty);
      protected set => SetValue(TMIBViewPropertyKey, value);
    }
    #endregion Properties

    #region Construction

    public TopologySetup()
    {
      InitializeComponent();
      
      // The unit list is collapsed when the protection helper's customer check returns true, which
      // leaves only the sensor list visible.
      TMIBList.Visibility = ProtectionHelper.Instance.IsSyvilinCustomer() ? Visibility.Collapsed : Visibility.Visible;
    }

    #endregion Construction

    #region PropertyChanged

    private static void OnManagerPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
    {
      TopologySetup control = source as TopologySetup;
      if (control == null)
        return;

      // The old view's filter handler is removed so the discarded view no longer calls back into
      // this control.
      if (control.SensorView != null)
      {
        control.SensorView.SortDescriptions.Clear();
        control.SensorView.Filter -= control.FilterSensors;
        control.SensorView = null;
      }

      TopologyManager manager = args.NewValue as TopologyManager;
      if (manager != null)
      {
        // Live filtering on IsConnected makes the view re-run FilterSensors when a sensor's
        // IsConnected changes, without a full refresh; items are sorted by Key ascending.
        ICollectionView defSensorView = new CollectionViewSource() { Source = manager.Sensors, IsLiveFilteringRequested = true, LiveFilteringProperties = { "IsConnected" } }.View;
        defSensorView.Filter += control.FilterSensors;
        defSensorView.SortDescriptions.Add(new SortDescription(nameof(TopologySensor.Key), ListSortDirection.Ascending));
        control.SensorView = defSensorView;
      }

      if (control.TMIBView != null)
      {
        control.TMIBView.SortDescriptions.Clear();
        control.TMIBView = null;
      }

      if (manager != null)
      {
        // The unit view sorts live on Key, so a unit whose key changes moves to its new place;
        // this view has no filter.
        ICollectionView defTMIBView = new CollectionViewSource() { Source = manager.TMIBs, IsLiveSortingRequested = true, LiveSortingProperties = { "Key" } }.View;
        defTMIBView.SortDescriptions.Add(new SortDescription(nameof(TopologySensor.Key), ListSortDirection.Ascending));
        control.TMIBView = defTMIBView;
      }
    }
    #endregion PropertyChanged

    #region Filter
    /// <summary>
    /// Keeps only unassigned sensors. Without TISF, a unit key of zero or less counts as
    /// unassigned; with TISF, any key it does not recognise counts. For example, a sensor on unit 3
    /// shows here when TISF holds no unit 3.
    /// </summary>
    private bool FilterSensors(object source)
    {
      TopologySensor sensor = source as TopologySensor;
      if (sensor == null)
        return false;

      return TISF == null ? sensor.Sensor.TMIB <= 0 : !TISF.validTMIBKey(sensor.Sensor.TMIB);
    }
    #endregion Filter
    
    #region Drag 'N' Drop

    private void OnDragOver(object sender, DragEventArgs e)
    {
      // The drop is rejected by default; only a dragged SensorSettings switches the effect to
      // Move.
      e.Effects = DragDropEffects.None;
      e.Handled = true;

      SensorSettings sensor = e.Data.GetData(typeof(SensorSettings)) as SensorSettings;
      if (sensor != null)
      {
        e.Effects = DragDropEffects.Move;
      }
      if (this.Manager.Adorner != null)
        this.Manager.UpdateAdorner(e, null);
    }

    private void OnDrop(object sender, DragEventArgs e)
    {
      SensorSettings sensor = e.Data.GetData(typeof(SensorSettings)) as SensorSettings;
      if (sensor == null)
        return;

      // Dropping onto the unassigned list disconnects the sensor, passing -1 as the unit key.
      this.Manager.Disconnect(sensor.Key, -1);

      e.Handled = true;
    }

    #endregion Drag 'N' Drop

    /// <summary>
    /// Re-evaluates filter and sort in both views; this is needed after changes that live filtering
    /// does not track, such as a new TISF.
    /// </summary>
    public void RefreshFilter()
    {
      this.SensorView?.Refresh();
      this.TMIBView?.Refresh();
    }
  }
}
