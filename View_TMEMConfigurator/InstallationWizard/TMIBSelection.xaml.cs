/*
 * A WPF user control that shows one TMIB hub and its sensors, and lets the user connect or
 * disconnect sensors by ticking them in a combo box or by dragging them onto the hub. It never
 * changes an assignment itself: every request goes out as the bubbling ConnectionChanged routed
 * event, carrying the hub, the sensor and a connect flag, for an ancestor to apply. Setting TMIB
 * or Sensors moves the PropertyChanged subscriptions to the new objects. After that, a change to
 * the hub's UnitType rebuilds SelectableSensors, and a change to a sensor's TMIB refreshes the
 * filtered sensor view, the mismatch warning and the combo box tick. Master is read for the TISF
 * settings and device proxies, so it must be set before selection or drag handling runs.
 */
using SmartFrame.Basic;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.WPF.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SmartFrame.Modules.View.TMEMConfigurator.InstallationWizard
{
    /// <summary>
    /// Payload of ConnectionChanged: Connect is true to attach Sensor to TMIB and false to detach
    /// it; the constructors simply mirror those of RoutedEventArgs.
    /// </summary>
    public class ConnectionChangedEventArgs : RoutedEventArgs
    {
        public TMIBSettings TMIB { get; set; }
        public SensorSettings Sensor { get; set; }
        public bool Connect { get; set; }

        public ConnectionChangedEventArgs() : base() { }
        public ConnectionChangedEventArgs(RoutedEvent routedEvent) : base(routedEvent) { }
        public ConnectionChangedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }
    }

    /// <summary>
    /// Interaktionslogik für TMIBSelection.xaml
    /// </summary>
    public partial class TMIBSelection : UserControl
    {
        public delegate void ConnectionChangedEventHandler(object source, ConnectionChangedEventArgs args);
        
        //ConnectionChangedEvent
        public static readonly RoutedEvent ConnectionChangedEvent = EventManager.RegisterRoutedEvent("ConnectionChanged", RoutingStrategy.Bubble, typeof(ConnectionChangedEventHandler), typeof(TMIBSelection));
        /// <summary>
        /// Handlers go through AddHandler, so with the Bubble strategy any ancestor element can
        /// also listen for this event.
        /// </summary>
        public event ConnectionChangedEventHandler ConnectionChanged { add { AddHandler(ConnectionChangedEvent, value); } remove { RemoveHandler(ConnectionChangedEvent, value); } }
        /// <summary>
        /// Each raise creates fresh args with this control as the source, so a handler can tell
        /// which hub control asked for the change.
        /// </summary>
        void RaiseConnectionChanged(TMIBSettings tmib, SensorSettings sensor, bool connect) { RaiseEvent(new ConnectionChangedEventArgs(ConnectionChangedEvent, this) { TMIB = tmib, Sensor = sensor, Connect = connect }); }

        //Read-Only Property
        public static readonly DependencyPropertyKey SelectableSensorsPropertyKey = DependencyProperty.RegisterReadOnly("SelectableSensors", typeof(IEnumerable<ISelectableItem>), typeof(TMIBSelection), new PropertyMetadata(null));
        /// <summary>
        /// Only this control can write the value, through the key in the SelectableSensors setter;
        /// bindings can only read it.
        /// </summary>
        public static DependencyProperty SelectableSensorsProperty { get { return SelectableSensorsPropertyKey.DependencyProperty; } }

        //ParentPage
        public static readonly DependencyProperty ParentPageProperty = DependencyProperty.Register("ParentPage", typeof(WizardPage), typeof(TMIBSelection), new PropertyMetadata(null));
        public WizardPage ParentPage { get { return (WizardPage)GetValue(ParentPageProperty); } set { SetValue(ParentPageProperty, value); } }

        //Master
        public static readonly DependencyProperty MasterProperty = DependencyProperty.Register("Master", typeof(View_TMEMConfigurator), typeof(TMIBSelection), new PropertyMetadata(null));
        public View_TMEMConfigurator Master { get { return (View_TMEMConfigurator)GetValue(MasterProperty); } set { SetValue(MasterProperty, value); } }

        //Sensors
        public static readonly DependencyProperty SensorsProperty = DependencyProperty.Register("Sensors", typeof(ObservableDictionary<int, SensorSettings>), typeof(TMIBSelection), new PropertyMetadata(null, OnSensorsPropertyChanged));
        /// <summary>
        /// All known sensors keyed by sensor key; OnSensorsPropertyChanged subscribes to the
        /// collection and rebuilds the derived state when it is replaced.
        /// </summary>
        public ObservableDictionary<int, SensorSettings> Sensors { get { return (ObservableDictionary<int, SensorSettings>)GetValue(SensorsProperty); } set { SetValue(SensorsProperty, value); } }
        
        //IsSelected
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(TMIBSelection), new PropertyMetadata(false));
        public bool IsSelected { get { return (bool)GetValue(IsSelectedProperty); } set { SetValue(IsSelectedProperty, value); } }

        //TMIB
        public static readonly DependencyProperty TMIBProperty = DependencyProperty.Register("TMIB", typeof(TMIBSettings), typeof(TMIBSelection), new PropertyMetadata(null, OnTMIBPropertyChanged));
        public TMIBSettings TMIB { get { return (TMIBSettings)GetValue(TMIBProperty); } set { SetValue(TMIBProperty, value); } }
        
        //ShowMatrix
        public static readonly DependencyProperty ShowMatrixProperty = DependencyProperty.Register("ShowMatrix", typeof(bool), typeof(TMIBSelection), new PropertyMetadata(true));
        public bool ShowMatrix { get { return (bool)GetValue(ShowMatrixProperty); } set { SetValue(ShowMatrixProperty, value); } }

        /// <summary>
        /// Reentrancy guard for OnSelectedSensorsChanged, so selection events fired while
        /// ConnectionChanged handlers run are ignored.
        /// </summary>
        bool inSelectedSensorChaned = false;

        public TMIBSelection() { InitializeComponent(); }

        /// <summary>
        /// Shortcut to the TISF settings, used to check sensor keys and look them up before raising
        /// events; it dereferences Master on every access.
        /// </summary>
        private TISFSettings tisf { get { return Master.settings.TISF; } }

        /// <summary>
        /// Each BIU owns a 16-column block: biu 2 gives offset_in 32, passed with a count of 16.
        /// The fill masks are refreshed first so the matrix sees the current active states before
        /// that block is set or cleared.
        /// </summary>
        void activateDeactivateBIU(int biu, bool set)
        {
            UpdateFillMasks();
            int offset_in = biu * 16;
            if (set)
                TMIB.MappingMatrixTS2.SetDefaultMapping(DefaultRelayMatrixMapping.ALL_TRUE, 0, 1, offset_in, 16);
            else
                TMIB.MappingMatrixTS2.ClearMatrix(0, 1, offset_in, 16);
        }

        /// <summary>
        /// Sets 16 column bits per active BIU. For example, with BIU 0 and BIU 2 active the mask is
        /// 0xFFFF | (0xFFFF &lt;&lt; 32) = 0x0000FFFF0000FFFF. Every row bit is always set.
        /// </summary>
        void UpdateFillMasks()
        {
            ulong ColumnMask = 0;
            for (int i = 0; i < TMIB.BiuActiveStates.Length; i++)
                if (TMIB.BiuActiveStates[i])
                    ColumnMask |= (ulong)0xFFFF << i * 16;
            TMIB.MappingMatrixTS2.RowFillMask = 0xFFFFFFFFFFFFFFFF;
            TMIB.MappingMatrixTS2.ColumnFillMask = ColumnMask;
        }

        /// <summary>
        /// Shows only sensors whose TMIB key equals this hub's key; when no hub is set the items
        /// keep their default acceptance.
        /// </summary>
        void OnSensorSourceFilter(object sender, FilterEventArgs e)
        {
            if (TMIB == null) return;
            if (e.Item is KeyValuePair<int, SensorSettings>)
            {
                KeyValuePair<int, SensorSettings> pair = (KeyValuePair<int, SensorSettings>)e.Item;
                e.Accepted = pair.Value.TMIB == TMIB.Key;
            }
        }

        /// <summary>
        /// Moves the PropertyChanged subscription from the old hub to the new one, so a replaced
        /// hub no longer triggers updates on this control.
        /// </summary>
        static void OnTMIBPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            var t = source as TMIBSelection;
            if (t == null) return;
            TMIBSettings oldTmibElement = args.OldValue as TMIBSettings;
            TMIBSettings newTmibElement = args.NewValue as TMIBSettings;
            if (oldTmibElement != null) oldTmibElement.PropertyChanged -= t.TMIB_PropertyChanged;
            if (newTmibElement != null) newTmibElement.PropertyChanged += t.TMIB_PropertyChanged;
        }

        /// <summary>
        /// Only UnitType matters here, because it decides which sensors are compatible and
        /// therefore offered in the combo box.
        /// </summary>
        void TMIB_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.IsProperty("UnitType")) SetSelectableSensors();    
        }

        /// <summary>
        /// Detaches from the old collection, then attaches to the new one. CheckUnitTypes and
        /// SetSelectableSensors read TMIB, so TMIB is expected to be set before Sensors is
        /// assigned.
        /// </summary>
        static void OnSensorsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            var t = source as TMIBSelection;
            if (t == null) return;
            if (args.OldValue != null) (args.OldValue as ObservableDictionary<int, SensorSettings>).PropertyChanged -= t.SensorsPropertyChanged;
            if (args.NewValue != null)
            {
                (args.NewValue as ObservableDictionary<int, SensorSettings>).PropertyChanged += t.SensorsPropertyChanged;
                t.CheckUnitTypes();
                t.SetSelectableSensors();
            }
        }

        /// <summary>
        /// The sender is cast to a sensor, so a TMIB change arrives here with that sensor as the
        /// sender. The refresh reruns OnSensorSourceFilter, and the matching combo item is ticked
        /// exactly when the sensor now points at this hub.
        /// </summary>
        void SensorsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.IsProperty("TMIB"))
            {
                CollectionViewSource.GetDefaultView(icSensors.ItemsSource).Refresh();
                CheckUnitTypes();
                //Update selcted sensors to be displayed in the ComboBox
                ISelectableItem Item = SelectableSensors.FirstOrDefault(a => a.Item == sender);
                SensorSettings s = sender as SensorSettings;
                if (Item != null && s != null) Item.IsSelected = s.TMIB == TMIB.Key;
            }
        }

        /// <summary>
        /// The list is ordered by key, limited to unit types that may connect to this hub, and
        /// pre-ticked from the hub's own sensor list. For example, compatible keys 3 and 1 with hub
        /// sensors {3} give items 1 (unticked) and 3 (ticked). The list is replaced as a whole
        /// rather than edited in place.
        /// </summary>
        void SetSelectableSensors()
        {
            SelectableSensors = new ObservableList<ISelectableItem>(Sensors.OrderBy(a => a.Key).Where(b => UnitConnections.canConnectUnit2TMIB(TMIB.UnitType, b.Value.UnitType)).Select(c => new SelectableItem(c.Value, TMIB.Sensors.Contains(c.Key))));
        }

        /// <summary>
        /// Compares the ticked keys with the hub's current keys. Hub {1,2} with ticks {2,5} raises
        /// a disconnect for 1, then a connect for 5. Both differences are built with ToList before
        /// any event fires, so handlers that change TMIB.Sensors do not alter what is iterated.
        /// Keys that TISF rejects are skipped.
        /// </summary>
        void OnSelectedSensorsChanged(object sender, RoutedEventArgs e)
        {
            if (inSelectedSensorChaned) return;
            try
            {
                inSelectedSensorChaned = true;
                //Get checked sensors
                var chKeys = cbSelectedSensors.SelectedItems.Where(a => a.IsSelected).Select(b => (b.Item as SensorSettings).Key);
                var disconnectKeys = TMIB.Sensors.Except(chKeys).ToList();
                var connectKeys = chKeys.Except(TMIB.Sensors).ToList();
                foreach (int key in disconnectKeys)
                    if (tisf.validSensorKey(key))
                        RaiseConnectionChanged(TMIB, tisf.Sensors[key], false);
                foreach (int key in connectKeys)
                    if (tisf.validSensorKey(key))
                        RaiseConnectionChanged(TMIB, tisf.Sensors[key], true);
            }
            finally
            {
                inSelectedSensorChaned = false;
            }
        }

        /// <summary>
        /// Shows the mismatch warning if any sensor assigned to the hub has an incompatible unit
        /// type. Unit type selection stays disabled while at least one sensor is assigned; with
        /// none, there is no warning and the combo box is enabled.
        /// </summary>
        void CheckUnitTypes()
        {
            var EffSensors = Sensors.Values.Where(a => TMIB.Sensors.Contains(a.Key));
            bool checkV2 = true;
            foreach (SensorSettings s in EffSensors)
                checkV2 &= IsValidAssignment(s);
            Warning = checkV2 ? null : Properties.Resources.TMIBSensorMismatch;
            //Disable Unit Type for Hub with assigned Sensors
            cbUnitType.IsEnabled = EffSensors.Count() == 0;
        }

        /// <summary>
        /// Accepts only SensorSettings data. A move is allowed when the hub has fewer sensors than
        /// its device allows and canConnectUnit agrees: with a limit of 4 and 4 assigned, the
        /// effect is None.
        /// </summary>
        void OnDragOver(object sender, DragEventArgs e)
        {
            if (!(e.Data.GetData(typeof(SensorSettings)) is SensorSettings s))
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }

            var tmibDevice = Master.GetValidDeviceProxy(TMIB.Key);
            // check if there are free inputs on the tmib bios
            int maxConnectedSensors = TMIBSettings.MaxConnectedSensors(tmibDevice);

            bool maxConnectionsReached = TMIB.Sensors.Count >= maxConnectedSensors;
            bool connectionValid = !maxConnectionsReached && TMIB.canConnectUnit(s.UnitType, tmibDevice, Master.GetDeviceProxy(s.Key));
           
            if (connectionValid)
            {
                e.Effects = DragDropEffects.Move;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;

            // The adorner message is updated only when the parent page is an IDragDropAnchor with
            // an active adorner and dragged element; the drop effects above are set either way.
            if (!(ParentPage is IDragDropAnchor drop) ||
                drop.Adorner == null || drop.DraggedElement == null) return;

            // show error message if connection is not valid
            string invalidMessage = string.Empty;
            // The limit message takes precedence over the type mismatch message; an empty string
            // clears the adorner text for a valid target.
            if (maxConnectionsReached)
            {
                invalidMessage = string.Format(Properties.Resources.TMIBConnection_ConnectionInvalid, string.Format(Properties.Resources.TMIBConnection_MaxNbOfConnections, TMIB.HMIName, maxConnectedSensors));
            }
            else if (connectionValid)
            {
                invalidMessage = string.Empty;
            }
            else
            {
                invalidMessage = string.Format(Properties.Resources.TMIBConnection_ConnectionInvalid, string.Format(Properties.Resources.TMIBConnection_NotMatchingTypes, TMIB.HMIName));
            }

            drop.Adorner.Update(e.GetPosition(drop.DraggedElement), invalidMessage);
        }

        /// <summary>
        /// Re-checks only unit-type compatibility; the connection limit is evaluated in OnDragOver,
        /// and applying the change is left to the ConnectionChanged handler.
        /// </summary>
        void OnDrop(object sender, DragEventArgs e)
        {
            if (!(e.Data.GetData(typeof(SensorSettings)) is SensorSettings s))
                return;
            if (IsValidAssignment(s))
            {
                RaiseConnectionChanged(TMIB, s, true);
                e.Handled = true;
            }
        }

        /// <summary>
        /// The disconnect request comes from a UMRRSelection child, and its ItemMaster is the
        /// sensor to detach.
        /// </summary>
        void OnDisconnect(object sender, RoutedEventArgs e)
        {
            if (sender is UMRRSelection t)
                RaiseConnectionChanged(TMIB, t.ItemMaster, false);
        }

        bool IsValidAssignment(SensorSettings s)
        {
            // A missing hub or sensor counts as valid, so CheckUnitTypes does not warn for it.
            if (TMIB == null || s == null) return true;
            if (!UnitConnections.canConnectUnit2TMIB(TMIB.UnitType, s.UnitType))
                return false;
            return true;
        }

        #region Public Properties

        /// <summary>
        /// Derived from the hub's unit type; the empty setter discards any assigned value.
        /// </summary>
        public bool IsComHub { get { return TMIB != null && TMIB.UnitType == UnitType.ComHub; } set { } }

        public IEnumerable<ISelectableItem> SelectableSensors { get { return (IEnumerable<ISelectableItem>)GetValue(SelectableSensorsProperty); } protected set { SetValue(SelectableSensorsPropertyKey, value); } }

        /// <summary>
        /// Write-only. Null or empty text collapses the info box; any other text is shown with the
        /// box visible.
        /// </summary>
        string Warning { set { InfoBox.Text = string.IsNullOrEmpty(value) ? string.Empty : value; InfoBox.Visibility = string.IsNullOrEmpty(InfoBox.Text) ? Visibility.Collapsed : Visibility.Visible; } }
        #endregion
    }
}
