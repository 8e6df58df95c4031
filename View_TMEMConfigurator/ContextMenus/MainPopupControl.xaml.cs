/*
 * Hosts the configurator's main popup: the wizard button, the start/stop monitoring buttons, a
 * flags panel and a right-click menu of display options. The constructor builds the menu, applies
 * the settings, subscribes to sensor status events and seeds a state for each known sensor.
 * OnAttached hooks the host's mouse clicks and the controller's property changes, then syncs the
 * monitoring buttons. OnDetached unhooks both and disposes the control, which releases the menu,
 * the flags control and the sensor subscription. Menu check boxes are read from
 * TMEMControl.Settings each time the menu opens and written back on click.
 */
using SmartFrame.App.Forms.Controller;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Util;
using SmartFrame.WPF.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SmartFrame.Modules.View.TMEMConfigurator.ContextMenus
{
    /// <summary>
    /// Interaction logic for MainPopupControl.xaml
    /// </summary>
    public partial class MainPopupControl : UserControl, ILayoutChanged, IWPFControlForHost, IDisposable
    {
        #region Properties & Attributes

        /// <summary>
        /// Set in the constructor and cleared on Dispose; TMEMControl.Settings holds the display
        /// options that the menu reads and writes.
        /// </summary>
        private MDXTMEMControl TMEMControl = null;

        private View_TMEMConfigurator Master = null;

        #endregion



        #region Construction

        public MainPopupControl(MDXTMEMControl ctrl)
        {
            TMEMControl = ctrl;
            // Master comes from the owning form and must exist before the flags control and the
            // sensor proxy are wired below.
            Master = ctrl.owningForm.Master;

            InitializeComponent();

            // In viewer mode the installation wizard button is disabled.
            if (View_TMEMConfigurator.isViewer)
                btnIW.IsEnabled = false;

            InitializeContextMenu();
            updateContent();

            FlagsControl.Master = Master;

            MouseDown += Control_MouseDown;

            // This subscription is removed in Dispose; the loop then seeds one entry per sensor
            // key already known.
            Master.SensorStatusProxy.Execute += SensorStatusProxy_Execute;

            foreach (int i in Master.settings.TISF.Sensors.Keys)
                addState(Master.SensorStatusProxy.getSensorStatus(i));
        }



        public void OnAttached(WPFHostControl whc)
        {
            if (whc != null)
            {
                // Right clicks on the host or on its header open the same menu as right clicks on
                // the control.
                whc.MouseDown += whc_MouseDown;
                if (whc.lblHeader != null)
                    whc.lblHeader.MouseDown += whc_MouseDown;
            }

            UpdateMonitoringBtn();

            // The controller is subscribed only when it implements INotifyPropertyChanged;
            // OnDetached makes the same check before unsubscribing.
            if (SmartFrame.App.Forms.Controller.ControllerCore.Instance is INotifyPropertyChanged)
                ((INotifyPropertyChanged)SmartFrame.App.Forms.Controller.ControllerCore.Instance).PropertyChanged += ControllerCore_PropertyChanged;
        }

        public void OnDetached(WPFHostControl whc)
        {
            if (whc != null)
            {
                whc.MouseDown -= whc_MouseDown;
                if (whc.lblHeader != null)
                    whc.lblHeader.MouseDown -= whc_MouseDown;
            }

            if (SmartFrame.App.Forms.Controller.ControllerCore.Instance is INotifyPropertyChanged)
                ((INotifyPropertyChanged)SmartFrame.App.Forms.Controller.ControllerCore.Instance).PropertyChanged -= ControllerCore_PropertyChanged;


            // Detaching also disposes the control, so the menu and the sensor subscription are
            // released with it.
            Dispose();
        }

        private void whc_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                Menu.IsOpen = true;
                return;
            }
        }

        private void SensorStatusProxy_Execute(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Status changes arrive as MouseEventArgs; only a Data payload that carries a sensor
            // is handled.
            SensorStatusProxy.Data data = e as SensorStatusProxy.Data;
            if (data == null || data.sensor == null)
                return;

            switch (data.action)
            {
                case SensorStatusProxy.Action.Add:
                    // Invoke runs the add or remove on this control's UI thread and blocks until
                    // it has finished.
                    this.Dispatcher.Invoke((Action<SensorStatusWrapper>)addState, data.sensor);
                    break;
                case SensorStatusProxy.Action.Remove:
                    this.Dispatcher.Invoke((Action<SensorStatusWrapper>)removeState, data.sensor);
                    break;
                // Property actions are accepted but do nothing here.
                case SensorStatusProxy.Action.Property:
                    break;
            }
        }

        private void addState(SensorStatusWrapper ssw)
        {
        }

        private void removeState(SensorStatusWrapper ssw)
        {
        }

        private void updateState(SensorStatusWrapper ssw)
        {
        }


        private void Control_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Right)
            {
                Menu.IsOpen = true;
                return;
            }
        }

        private void updateContent()
        {
            // The wizard button shows only when both showIWBtn and showWizardBtn are true; any
            // other combination collapses it.
            btnIW.Visibility = TMEMControl.Settings.showIWBtn && TMEMControl.Settings.showWizardBtn ? Visibility.Visible : Visibility.Collapsed;
        }

        


        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var m = this.MainGrid.Margin.Left;
            if (sender == btnIW)
            {
                Master.requestInstallationWizard(true);
                return;
            }
            else if (sender == btnStartMonitoring)
            {
                // The clicked button stays disabled until UpdateMonitoringBtn re-enables it after
                // the controller reports a Monitoring or Recording change, which blocks repeated
                // requests.
                btnStartMonitoring.IsEnabled = false;
                SmartFrame.App.Forms.Controller.Controller.Instance.StartMonitoring(true);
                return;
            }
            else if (sender == btnStopMonitoring)
			{
                btnStopMonitoring.IsEnabled = false;
                // Stopping passes false to the same StartMonitoring call.
                SmartFrame.App.Forms.Controller.Controller.Instance.StartMonitoring(false);
                return;
            }
            
        }

		private void ControllerCore_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
            // Only Monitoring and Recording changes refresh the buttons; other property names are
            // ignored.
            if (e.PropertyName == "Monitoring" || e.PropertyName == "Recording")
			{
                UpdateMonitoringBtn();
            }
        }
        private void UpdateMonitoringBtn()
		{
			// A call from a non-UI thread re-posts itself asynchronously to the dispatcher and
			// returns at once.
			if (!Dispatcher.CheckAccess())
			{
                Dispatcher.BeginInvoke((Action)(() => { UpdateMonitoringBtn(); }));
                return;
			}
            // Exactly one of the two buttons is visible and enabled: Stop while monitoring, Start
            // otherwise. Hidden keeps both buttons in the same layout slot.
            if (SmartFrame.App.Forms.Controller.Controller.Instance.Monitoring)
            {
                btnStartMonitoring.Visibility = Visibility.Hidden;
                btnStopMonitoring.Visibility = Visibility.Visible;
                btnStopMonitoring.IsEnabled = true;
            }
            else
			{
                btnStopMonitoring.Visibility = Visibility.Hidden;
                btnStartMonitoring.Visibility = Visibility.Visible;
                btnStartMonitoring.IsEnabled = true;
            }
		}


		#endregion

		/// <summary>
		/// L'état de cette control a changé.
		/// </summary>
		protected void NotifyLayoutChanged()
		{
			NotifyLayoutChanged(this);
		}

		/// <summary>
		/// L'état de cette control a changé.
		/// </summary>
		/// <param name="sender">Le control à l'origine du changement</param>
		public void NotifyLayoutChanged(object sender)
		{
			// With no subscribers, the null-conditional call does nothing.
			LayoutChanged?.Invoke(sender, new EventArgs());
		}

		/// <summary>Se produit lorsque l'état de cette control a changé.</summary>
		public event EventHandler LayoutChanged;

		#region Context Menu

		/// <summary>
		/// Built in InitializeContextMenu and opened by right clicks on the control or its host;
		/// DisposeContextMenu sets it to null.
		/// </summary>
		private ContextMenu Menu;

		private MenuItem cmiShowWizardBtn = null;
		private MenuItem cmiShowIWBtn = null;
		private MenuItem cmiShowTWBtn = null;
		private MenuItem cmiShowDRBtn = null;
		private MenuItem cmiShowFlags = null;
        private MenuItem cmiShowSensorFlags = null;
        private MenuItem cmiShowTMIBFlags = null;

		private void InitializeContextMenu()
		{
            RoutedEventHandler clickHandler = new RoutedEventHandler(m_Click);
            Menu = new ContextMenu();
            Menu.Opened += Menu_Opened;

            // The three button options are created first because the wizard item takes them as its
            // children; the two flag options go under the flags item in the same way.
            cmiShowIWBtn = ContextMenuHelper.InitCheckBoxMenu(Properties.Resources.infoBox_showIWBtn, true, clickHandler);
            cmiShowTWBtn = ContextMenuHelper.InitCheckBoxMenu(Properties.Resources.infoBox_showTWBtn, true, clickHandler);
            cmiShowDRBtn = ContextMenuHelper.InitCheckBoxMenu(Properties.Resources.infoBox_showDRBtn, true, clickHandler);

            cmiShowWizardBtn = ContextMenuHelper.InitCheckBoxMenu(Properties.Resources.infoBox_showWizardBtn, new List<Control>() { cmiShowIWBtn, cmiShowTWBtn, cmiShowDRBtn }, true, clickHandler);

            cmiShowSensorFlags = ContextMenuHelper.InitCheckBoxMenu(Properties.Resources.infoBox_showSensorFlags, true, clickHandler);
            cmiShowTMIBFlags = ContextMenuHelper.InitCheckBoxMenu(Properties.Resources.infoBox_showTMIBFlags, true, clickHandler);

            cmiShowFlags = ContextMenuHelper.InitCheckBoxMenu(Properties.Resources.infoBox_showFlags, new List<Control>() { cmiShowSensorFlags, cmiShowTMIBFlags }, true, clickHandler);

            // Only the two parent items go directly into the menu.
            Menu.Items.Add(cmiShowWizardBtn);
            Menu.Items.Add(cmiShowFlags);
        }

        /// <summary>
        /// Detaches the click handler and removes the item from the menu; the ref lets the caller's
        /// field be set to null.
        /// </summary>
        private void DisposeMenuItem(ref MenuItem menuItem)
        {
            if (menuItem != null)
            {
                menuItem.Click -= m_Click;
                if (Menu != null)
                    Menu.Items.Remove(menuItem);
                menuItem = null;
            }
        }
        /// <summary>
        /// Disposes any MenuItem children found in a StackPanel inside an Expander header, then
        /// disposes the parent item itself.
        /// </summary>
        private void DisposeExpanderCMI(ref MenuItem menuItem)
        {
            if (menuItem == null)
                return;
            if(menuItem.Header is Expander expander)
            {
                if(expander.Content is StackPanel stackPanel)
                {
                    foreach (var item in stackPanel.Children)
                    {
                        // subItem is a local variable, so the child fields are set to null
                        // separately in DisposeContextMenu.
                        if (item is MenuItem subItem)
                            DisposeMenuItem(ref subItem);
                    }
                }
            }
            DisposeMenuItem(ref menuItem);            
        }

        private void DisposeContextMenu()
        {
            DisposeExpanderCMI(ref cmiShowWizardBtn);
            DisposeExpanderCMI(ref cmiShowFlags);
            // The child items were already released through their parents; here only the fields
            // are cleared.
            cmiShowSensorFlags = null;
            cmiShowTMIBFlags = null;
            cmiShowIWBtn = null;
            cmiShowTWBtn = null;
            cmiShowDRBtn = null;
            if (Menu != null)
                Menu.Opened -= Menu_Opened;
            Menu = null;
        }


        private void updateContextMenu()
		{
            // Checks are refreshed from the settings each time the menu opens, so changes made
            // elsewhere are shown.
            cmiShowWizardBtn.IsChecked = TMEMControl.Settings.showWizardBtn;
            cmiShowIWBtn.IsChecked = TMEMControl.Settings.showIWBtn;
            cmiShowTWBtn.IsChecked = TMEMControl.Settings.showTWBtn;
            cmiShowDRBtn.IsChecked = TMEMControl.Settings.showDRBtn;
            cmiShowFlags.IsChecked = TMEMControl.Settings.ShowFlags;
            cmiShowSensorFlags.IsChecked = TMEMControl.Settings.ShowSensorFlags;
            cmiShowTMIBFlags.IsChecked = TMEMControl.Settings.ShowTMIBFlags;
        }

        private void m_Click(object sender, RoutedEventArgs e)
        {
            // Each item writes its own check state to the matching setting; updateContent then
            // reapplies the wizard button's visibility.
            if(sender == cmiShowWizardBtn)
                TMEMControl.Settings.showWizardBtn = cmiShowWizardBtn.IsChecked;
            else if (sender == cmiShowIWBtn)
                TMEMControl.Settings.showIWBtn = cmiShowIWBtn.IsChecked;
            else if (sender == cmiShowTWBtn)
                TMEMControl.Settings.showTWBtn = cmiShowTWBtn.IsChecked;
            else if (sender == cmiShowDRBtn)
                TMEMControl.Settings.showDRBtn = cmiShowDRBtn.IsChecked;
            else if (sender == cmiShowFlags)
                TMEMControl.Settings.ShowFlags = cmiShowFlags.IsChecked;
            else if (sender == cmiShowSensorFlags)
                TMEMControl.Settings.ShowSensorFlags = cmiShowSensorFlags.IsChecked;
            else if (sender == cmiShowTMIBFlags)
                TMEMControl.Settings.ShowTMIBFlags = cmiShowTMIBFlags.IsChecked;
            updateContent();
        }

        private void Menu_Opened(object sender, RoutedEventArgs e)
        {
            updateContextMenu();
        }
        #endregion

        private void OnFlagsCtrlSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Re-raises the flags control's size change from this control.
            RaiseEvent(e);
        }

        #region dispose

        protected virtual void Dispose(bool disposing)
        {
            // disposedValue makes every Dispose call after the first do nothing.
            if (!disposedValue)
            {
                if (disposing)
                {
                    DisposeContextMenu();

                    FlagsControl?.Dispose();
                    FlagsControl = null;
                    btnIW = null;

                    // Master may already be null, so the unsubscribe is guarded before both
                    // references are dropped.
                    if (Master?.SensorStatusProxy != null)
                    {
                        Master.SensorStatusProxy.Execute -= SensorStatusProxy_Execute;
                    }
                    TMEMControl = null;
                    Master = null;
                }

                disposedValue = true;
            }
        }

        private bool disposedValue;

        public void Dispose()
        {
            Dispose(disposing: true);
        }

        #endregion



    }
}
