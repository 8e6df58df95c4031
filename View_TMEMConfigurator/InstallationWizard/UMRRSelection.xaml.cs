/*
 * A WPF user control that shows one sensor's name with a detail tooltip, offers a disconnect
 * button, and lets the user drag the sensor onto the parent wizard page. Assigning ItemMaster
 * fills the label and tooltip through a property callback. The disconnect button raises a bubbling
 * routed event for ancestors to handle. Dragging is split across two handlers: mouse down records
 * a start point, and mouse move checks a chain of conditions before running a blocking
 * drag-and-drop. During that drag an adorner and the dragged control are shared with the parent
 * page, which must implement IDragDropAnchor.
 */
using SmartFrame.App.Properties;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Util;
using SmartFrame.WPF.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using SmartFrame.Modules.View.TMConfigurator;
namespace SmartFrame.Modules.View.TMEMConfigurator.InstallationWizard
{
    /// <summary>
    /// Interaction logic for UMRRSelection.xaml
    /// </summary>
    public partial class UMRRSelection : UserControl
    {
        public static readonly DependencyProperty ParentPageProperty =
            DependencyProperty.Register("ParentPage", typeof(WizardPage), typeof(UMRRSelection), new PropertyMetadata(null));

        public static readonly DependencyProperty MasterProperty =
            DependencyProperty.Register("Master", typeof(View_TMEMConfigurator), typeof(UMRRSelection), new PropertyMetadata(null));

        /// <summary>
        /// Its change callback copies the sensor's name, type and identifiers into the label and
        /// tooltip.
        /// </summary>
        public static readonly DependencyProperty ItemMasterProperty =
            DependencyProperty.Register("ItemMaster", typeof(SensorSettings), typeof(UMRRSelection), new PropertyMetadata(null, new PropertyChangedCallback(OnItemMasterPropertyChanged)));

        /// <summary>
        /// The callback maps true to Visible and false to Collapsed, so a hidden button takes no
        /// layout space.
        /// </summary>
        public static readonly DependencyProperty IsDisconnectButtonVisibleProperty =
            DependencyProperty.Register("IsDisconnectButtonVisible", typeof(bool), typeof(UMRRSelection), new PropertyMetadata(true, new PropertyChangedCallback(OnIsDisconnectButtonVisiblePropertyChanged)));

        /// <summary>
        /// Bubbles up the tree, so a container can handle clicks from any of several of these
        /// controls with one handler.
        /// </summary>
        public static RoutedEvent DisconnectButtonClickedEvent = EventManager.RegisterRoutedEvent("DisconnectButtonClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(UMRRSelection));

        /// <summary>
        /// Holds the current sensor type; its ToString supplies the beam text shown in the tooltip.
        /// </summary>
        private SensorHMITypeWithPower beamConverter = new SensorHMITypeWithPower();
        /// <summary>
        /// Starts as (0,0), is set on each left press, and is reset to NaN after a drag to mark
        /// that no press is pending.
        /// </summary>
        private Point startDragPosition;

        public UMRRSelection()
        {
            InitializeComponent();
        }

        public SensorSettings ItemMaster {
            get => (SensorSettings)GetValue(ItemMasterProperty);
            set => SetValue(ItemMasterProperty, value);
        }

        public View_TMEMConfigurator Master {
            get => (View_TMEMConfigurator)GetValue(MasterProperty);
            set => SetValue(MasterProperty, value);
        }

        public WizardPage ParentPage {
            get => (WizardPage)GetValue(ParentPageProperty);
            set => SetValue(ParentPageProperty, value);
        }

        public bool IsDisconnectButtonVisible {
            get => (bool)GetValue(IsDisconnectButtonVisibleProperty);
            set => SetValue(IsDisconnectButtonVisibleProperty, value);
        }

        private IDragDropAnchor DragDropMaster => ParentPage as IDragDropAnchor;

        private static void OnKeyPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnItemMasterPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            // Non-SensorSettings values, including null, return early, so clearing ItemMaster
            // leaves the previous text in place.
            if (source is not UMRRSelection control)
            {
                return;
            }
            if (e.NewValue is not SensorSettings item)
            {
                return;
            }
            // Must come before the tooltip is built, because the tooltip reads the converter's
            // text.
            control.beamConverter.beam = item.SensorType;
            control.lblDeviceName.Text = item.HMIName;
            // Format arguments in order: the item's string form, sensor ID, serial number,
            // translated unit type, beam text.
            control.lblDeviceName.ToolTip = string.Format(Properties.Resources.UMRRSelection_TooltipFormat, item.ToString(), item.SensorID, item.SerialNumber, Brand.Translate(item.UnitType.ToString()), control.beamConverter.ToString()); ;
        }

        private static void OnIsDisconnectButtonVisiblePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            if (source is not UMRRSelection control)
            {
                return;
            }
            control.DisconnectBtn.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }

        public event RoutedEventHandler DisconnectButtonClicked {
            add { AddHandler(DisconnectButtonClickedEvent, value); }
            remove { RemoveHandler(DisconnectButtonClickedEvent, value); }
        }

        private void raiseDisconnectButtonClickedEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(DisconnectButtonClickedEvent);
            // Sets this control as Source so handlers higher up can tell which selection was
            // clicked.
            args.Source = this;
            RaiseEvent(args);
        }

        private void DisconnectBtn_Click(object sender, RoutedEventArgs e)
        {
            raiseDisconnectButtonClickedEvent();
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Measured against the same reference as in OnMouseMove, so the two points can be
            // subtracted.
            startDragPosition = e.GetPosition(null);
        }

        private TISFSettings tisf => Master?.settings.TISF;

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (double.IsNaN(startDragPosition.X) || double.IsNaN(startDragPosition.Y))
            {
                return;
            }
            if (sender is not UMRRSelection control)
            {
                return;
            }
            if (control?.ItemMaster == null)
            {
                return;
            }
            // A drag only starts while the pointer is over the name label, not elsewhere on the
            // control.
            if (!control.lblDeviceName.IsMouseOver)
            {
                return;
            }
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            if (ParentPage is not IDragDropAnchor)
            {
                return;
            }
            // Only sensors whose key is present in the TISF sensor map reached through Master can
            // be dragged.
            if (!tisf.Sensors.ContainsKey(control.ItemMaster.Key))
            {
                return;
            }
            Point currentPosition = e.GetPosition(null);
            // Drag threshold of 5 units: from (10,10) to (13,14) the distance is exactly 5, so a
            // drag starts; to (12,12) it is about 2.83, so nothing happens.
            if ((startDragPosition - currentPosition).Length < 5.0)
            {
                return;
            }
            SensorSettings data = control.ItemMaster;
            // UnitConnections.canConnectUnit2TMIBv2 must accept the unit type before a drag
            // starts.
            if (!UnitConnections.canConnectUnit2TMIBv2(data.UnitType))
            {
                return;
            }
            e.Handled = true;
            control.Background = EMCONSTS.WIZARD_BACKGROUND_DRAGGED;
            IDragDropAnchor dragDropAnchor = ParentPage as IDragDropAnchor;
            dragDropAnchor.DraggedElement = control;
            // The adorner draws the label text in the label's own font, and is stored on the
            // anchor so the page can reach it with DraggedElement.
            dragDropAnchor.Adorner = new DragDropAdorner(control, control.lblDeviceName.Text, new System.Windows.Media.Typeface(control.lblDeviceName.FontFamily, control.lblDeviceName.FontStyle, control.lblDeviceName.FontWeight, control.lblDeviceName.FontStretch), control.lblDeviceName.FontSize);
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(control);
            adornerLayer.Add(dragDropAnchor.Adorner);
            // Blocks until the drop completes or is cancelled, carrying the SensorSettings as
            // data; the cleanup below runs after either outcome.
            DragDrop.DoDragDrop(control, data, DragDropEffects.All);
            adornerLayer.Remove(dragDropAnchor.Adorner);
            control.Background = EMCONSTS.WIZARD_BACKGROUND_DEFAULT;
            dragDropAnchor.Adorner = null;
            dragDropAnchor.DraggedElement = null;
            e.Handled = true;
            // Clearing the start point stops further moves with the button still held from
            // starting a second drag.
            startDragPosition = new Point(Double.NaN, Double.NaN);
        }

    }
}
