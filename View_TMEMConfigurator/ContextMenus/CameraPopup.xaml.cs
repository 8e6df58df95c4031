/*
 * Shows a camera's display name and its data-flow state in a popup, and keeps both current while
 * the popup is in the visual tree. Two event sources drive it: name changes arrive through
 * PropertyChanged on the TISF settings, and sensor status changes arrive through
 * SensorStatusProxy.Execute. Each handler filters for this camera's key and queues the UI update
 * on the dispatcher. The subscriptions are dropped on Unloaded and restored on Loaded, so a popup
 * that is shown again picks up events and refreshes both fields.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SmartFrame.App;
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.WPF.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator.ContextMenus
{
    public partial class CameraPopup : UserControl
    {
        /// <summary>
        /// Camera whose Key filters every incoming event; it must not be null, since every handler
        /// reads its Key without a check.
        /// </summary>
        CameraSettings camera = null;
        View_TMEMConfigurator Master;

        /// <summary>
        /// Handlers on SensorStatusProxy and TISF are added here, removed when the popup is unloaded
        /// and added again when it is loaded.
        /// </summary>
        public CameraPopup(View_TMEMConfigurator Master, CameraSettings cs)
        {
            this.Master = Master;
            this.camera = cs;

            InitializeComponent();
            Master.SensorStatusProxy.Execute += this.SensorStatusProxy_Execute;
            Master.settings.TISF.PropertyChanged += this.PropertyChanged;
            this.Unloaded += delegate
            {
                this.Master.SensorStatusProxy.Execute -= this.SensorStatusProxy_Execute;
                this.Master.settings.TISF.PropertyChanged -= this.PropertyChanged;
            };
            this.Loaded += delegate
            {
                // Removing before adding keeps one subscription per event: Loaded also fires after
                // the constructor has already subscribed, and removing a handler that is not
                // attached has no effect on an ordinary event.
                this.Master.SensorStatusProxy.Execute -= this.SensorStatusProxy_Execute;
                this.Master.settings.TISF.PropertyChanged -= this.PropertyChanged;
                this.Master.SensorStatusProxy.Execute += this.SensorStatusProxy_Execute;
                this.Master.settings.TISF.PropertyChanged += this.PropertyChanged;
                // Refreshes on every load, because changes raised while the popup was unloaded
                // were not received.
                updateName();
                updateState();
            };

            updateName();
            updateState();
        }

        private void PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is SensorSettings)
            {
                SensorSettings s = sender as SensorSettings;
                // Only HMIName changes of the sensor sharing this camera's key matter; BeginInvoke
                // queues the change so the text is updated on the control's thread, whatever
                // thread raised the event.
                if (s.Key == camera.Key && e.PropertyName.Equals("HMIName"))
                {
                    Dispatcher.BeginInvoke((Action)delegate
                    {
                        this.updateName();
                    });
                }
            }
        }

        private void SensorStatusProxy_Execute(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            SensorStatusProxy.Data data = e as SensorStatusProxy.Data;
            // Ignores args that are not SensorStatusProxy.Data, data without a sensor, and other
            // devices; camera.Key is compared with the sensor's DeviceKey.
            if (data == null || data.sensor == null || camera.Key != data.sensor.DeviceKey)
                return;

            switch (data.action)
            {
                case SensorStatusProxy.Action.Add:
                    this.dfState.Dispatcher.BeginInvoke((Action)delegate 
                    {
                        updateState();
                    });
                    break;
                case SensorStatusProxy.Action.Remove:
                    // On removal there is no status left to read, so the state is set directly to
                    // NOT_OK; unlike the other cases, Invoke waits until the UI thread has applied
                    // it.
                    this.dfState.Dispatcher.Invoke(new Action(delegate { dfState.State = SmartFrame.WPF.Controls.DataFlowStateControl.DataFlowControlStates.NOT_OK; }));
                    break;
                case SensorStatusProxy.Action.Property:
                    // Only DataFlowState changes trigger a refresh; other properties and a null
                    // property name are ignored.
                    if (data.propertyName != null && data.propertyName.Equals("DataFlowState"))
                        this.dfState.Dispatcher.BeginInvoke((Action)delegate { updateState(); });
                    break;
            }
        }

        private void updateState()
        {
            // Reads the current status on each call; a missing master, proxy or status entry shows
            // NOT_OK instead of an old value.
            SensorStatusWrapper w = this.Master?.SensorStatusProxy?.getSensorStatus(camera.Key);
            if (w == null)
                dfState.State = SmartFrame.WPF.Controls.DataFlowStateControl.DataFlowControlStates.NOT_OK;
            else
                dfState.State = w.DataFlowState;
        }

        private void updateName()
        {
            // The extra name line is shown only when ToString differs from HMIName; when they
            // match it is collapsed, so the same name does not appear twice.
            if (camera.ToString() != camera.HMIName)
            {
                txtName.Text = camera.ToString();
                txtName.Visibility = Visibility.Visible;
            }
            else
            {
                txtName.Visibility = Visibility.Collapsed;
            }
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabControl tc = e.Source as TabControl;
        }
    }
}
