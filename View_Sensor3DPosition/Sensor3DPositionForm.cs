/*
 * A WinForms form that hosts the WPF sensor panel inside an element host and exposes the panel's
 * buttons as events. The owner passes the sensor dictionary to setSensor3DPositions. Combo-box
 * selection then stores the chosen sensor in selectedSensor3DPosition under selectionLock.
 * updateControl and setCalibrationWarning read that sensor and push their changes through the WPF
 * dispatcher. Dispose detaches handlers and tears down the host in a fixed order.
 */
using System;
using SmartFrame.App.View;
using SmartFrame.WPF.Controls;
using SmartFrame.Basic;
using System.Windows;
using System.ComponentModel;
using SmartFrame.App.Settings;

namespace SmartFrame.Modules.View.Sensor3DPosition
{
    public class Sensor3DPositionForm : SmartFrameForm
    {
       

        #region Public Methods
        /// <summary>
        /// Is called, when calibrate event was fired
        /// </summary>
        public event RoutedEventHandler CalibrateButtonClick
        {
            // Add and remove go straight to the WPF button's Click, so subscribers receive WPF
            // routed events with the button as sender.
            add { this.sensor3DPositionWPF1.btnCalibrateCompass.Click += value; }
            remove { this.sensor3DPositionWPF1.btnCalibrateCompass.Click -= value; }
        }

        /// <summary>
        /// Is called, when start output event was fired
        /// </summary>
        public event RoutedEventHandler StartOutputClick
        {
            add { this.sensor3DPositionWPF1.btnStartOutput.Click += value; }
            remove { this.sensor3DPositionWPF1.btnStartOutput.Click -= value; }
        }

        /// <summary>
        /// Is called, when stop output event was fired
        /// </summary>
        public event RoutedEventHandler StopOutputClick
        {
            add { this.sensor3DPositionWPF1.btnStopOutput.Click += value; }
            remove { this.sensor3DPositionWPF1.btnStopOutput.Click -= value; }
        }


        /// <summary>
        /// Written under selectionLock in OnDeviceSelected; it is null when nothing is selected or
        /// the selected item is not a Sensor3DPosition.
        /// </summary>
        internal Sensor3DPosition selectedSensor3DPosition;
        

        public object Settings
        {
            get { return settings; }
            set
            {
                SmartFrame.App.Settings.Module.View.Sensor3DPositionSettings view = (value as SmartFrame.App.Settings.Module.View.Sensor3DPositionSettings);
                // A value of any other type is ignored and the previous settings stay in place.
                if (view == null)
                {
                    return;
                }
                settings = view;
            }
        }
        #endregion Public Methods

        private SmartFrame.App.Settings.Module.View.Sensor3DPositionSettings settings;
        /// <summary>
        /// Serializes selection changes against the refresh and warning code so they don't read a
        /// selection that is halfway changed.
        /// </summary>
        private object selectionLock = new object();

        public Sensor3DPositionForm()
        {
            this.InitializeComponent();
            // Subscribed after InitializeComponent because the panel and its combo box are created
            // there.
            sensor3DPositionWPF1.cbDevices.SelectionChanged += OncbDevicesSelectionChanged;
        }

        #region Public Methods
        public void setSensor3DPositions(ObservableDictionary<int, Sensor3DPosition> positions)
        {
            if (positions == null) return;
            lock (selectionLock)
            {
                sensor3DPositionWPF1.cbDevices.ItemsSource = positions.GetValuesAsObservableList();
                // Selecting index 0 raises SelectionChanged, whose handler takes selectionLock
                // again. This works because Monitor locks are reentrant on the same thread.
                // Exceptions from the selection are swallowed.
                try { sensor3DPositionWPF1.cbDevices.SelectedIndex = 0; }
                catch { }
            }
        }

        public void setCalibrationButton(bool isCalibrationInProgress)
        {
            String change = isCalibrationInProgress ? Properties.Resources.str_CancelCalibration : Properties.Resources.str_StartCalibration;
            // The label and progress-bar updates are queued without waiting, while the horizon
            // reset below uses Invoke and blocks the caller until it has run.
            sensor3DPositionWPF1.btnCalibrateCompass.Dispatcher.BeginInvoke(new Action(() => {
                sensor3DPositionWPF1.btnCalibrateCompass.Content = change;
            }));
            sensor3DPositionWPF1.pbCalibration.Dispatcher.BeginInvoke(new Action(() => {
                sensor3DPositionWPF1.pbCalibration.Visibility = isCalibrationInProgress ? Visibility.Visible : Visibility.Hidden;
            }));
            sensor3DPositionWPF1.Dispatcher.Invoke(new Action(() => {
                sensor3DPositionWPF1.artHorizont.Reset();
            }));
        }

        public void setCalibrationWarning(Sensor3DPosition position, bool isCalibrationInProgress)
        {
            // The lock covers only this check. Warnings for any sensor other than the one
            // currently selected are dropped.
            lock (selectionLock)
                if (selectedSensor3DPosition == null || selectedSensor3DPosition.Key != position.Key)
                    return;
            String message = String.Empty;
            if(!isCalibrationInProgress)
            {
                // The ACC message takes priority over the compass message. Example: ACC
                // calibrated, compass not, 0 attempts gives CompassNotCalibrated.
                message = position.IsACCCalibrated ?
                                position.IsCompassCalibrated ?
                                    String.Empty :
                                    Properties.Resources.str_CompassNotCalibrated :
                                Properties.Resources.str_ACCNotCalibrated;
                
                // This overrides any earlier message, including the ACC one, e.g. compass
                // uncalibrated after 2 attempts gives CalibrationFailed. While calibration is in
                // progress the message stays empty and clears the text box.
                if (!position.IsCompassCalibrated && position.NumberOfCalibrationAttempts > 0)
                    message = Properties.Resources.str_CalibrationFailed;
            }
            // The panel field is checked again inside the queued action because Dispose can set it
            // to null before the action runs.
            sensor3DPositionWPF1?.tbMessages.Dispatcher.BeginInvoke(new Action(() => { if (sensor3DPositionWPF1 != null) sensor3DPositionWPF1.tbMessages.Text = message; }));
        }


        public void updateControl()
        {
            // This check runs without the lock; updateControlSafe repeats it under the lock
            // because the selection can change before the queued call runs.
            if (selectedSensor3DPosition == null) return;
            
            sensor3DPositionWPF1.Dispatcher.BeginInvoke(new Action(() => { updateControlSafe(); }));
        }
        #endregion Public Methods

        #region Private Methods
        private void updateControlSafe()
        {
            lock (selectionLock)
            {

                if (sensor3DPositionWPF1 != null)
                {
                    // This runs even when HasStellaris is false, so the panel is reset to
                    // not-available. The values below are only shown when it is true, and
                    // setCompassValues relies on the button state set here.
                    sensor3DPositionWPF1.setCalibrationPossible(selectedSensor3DPosition);
                    if (selectedSensor3DPosition != null && selectedSensor3DPosition.HasStellaris)
                    {
                        sensor3DPositionWPF1.setCalibrationState(selectedSensor3DPosition);
                        sensor3DPositionWPF1.setCompassValues(selectedSensor3DPosition);
                        sensor3DPositionWPF1.setCalibrationProgress(selectedSensor3DPosition);
                    }
                }
            }
        }
        #endregion Private Methods

        #region Events
        private void OncbDevicesSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Invoke runs OnDeviceSelected synchronously, so the new selection is stored before
            // SelectionChanged returns.
            sensor3DPositionWPF1.Dispatcher.Invoke(new Action(() => { OnDeviceSelected(); }));
        }

        private void OnDeviceSelected()
        {
            lock (selectionLock)
            {
                // An item that fails the cast clears the selection. The message box is cleared so
                // a warning about the previous sensor doesn't stay on screen.
                try { selectedSensor3DPosition = (sensor3DPositionWPF1.cbDevices.SelectedItem != null) ? (Sensor3DPosition)sensor3DPositionWPF1.cbDevices.SelectedItem : null; }
                catch { selectedSensor3DPosition = null; }

                sensor3DPositionWPF1.tbMessages.Text = String.Empty;
            }
        }
        #endregion Events

        #region Main Form control
        protected override void Dispose(bool disposing)
        {
            // A null host means an earlier Dispose already tore everything down, so only the base
            // disposal runs.
            if (this.elementHost1 == null)
            {
                base.Dispose(disposing);
                return;
            }
            if (disposing && this.elementHost1.Child is FrameworkElement)
            {
                FrameworkElement fe = this.elementHost1.Child as FrameworkElement;
                // This builds a delegate bound to elementHost1 by method name, so it compares
                // equal to the handler the host attached and the -= below can remove it.
                SizeChangedEventHandler rm = (SizeChangedEventHandler)Delegate.CreateDelegate(typeof(SizeChangedEventHandler), this.elementHost1, "childFrameworkElement_SizeChanged");
                fe.SizeChanged -= rm;
            }
            if (disposing)
            {
                // The child is detached first, then the panel's combo-box handler is removed and
                // the field cleared.
                this.elementHost1.Child = null;
                if (sensor3DPositionWPF1 != null)
                {
                    sensor3DPositionWPF1.cbDevices.SelectionChanged -= this.OncbDevicesSelectionChanged;
                    sensor3DPositionWPF1.cbDevices.DisplayMemberPath = String.Empty;
                    sensor3DPositionWPF1 = null;
                }
                if (components != null)
                {
                    components.Dispose();
                }
            }
            // The base form is disposed before the host itself. The host field is nulled last, so
            // a repeated Dispose takes the early exit above.
            base.Dispose(disposing);
            if (disposing)
            {
                this.elementHost1.Dispose();
                this.elementHost1.Parent = null;
                this.elementHost1 = null;
            }
        }

        private IContainer components;
        private SmartFrame.WPF.Controls.CustomElementHost elementHost1;
        private Sensor3DPositionWPF sensor3DPositionWPF1;

        /// <summary>
        /// Creates the WPF panel, docks it as the host's child to fill the form, and takes the form
        /// caption from the module resources.
        /// </summary>
        private void InitializeComponent()
        {
            this.elementHost1 = new SmartFrame.WPF.Controls.CustomElementHost();
            this.sensor3DPositionWPF1 = new SmartFrame.Modules.View.Sensor3DPosition.Sensor3DPositionWPF();
            this.SuspendLayout();

            this.elementHost1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.elementHost1.Location = new System.Drawing.Point(0, 0);
            this.elementHost1.Name = "elementHost1";
            this.elementHost1.Size = new System.Drawing.Size(292, 266);
            this.elementHost1.TabIndex = 9;
            this.elementHost1.TabStop = false;
            this.elementHost1.Text = "elementHost1";
            this.elementHost1.Child = this.sensor3DPositionWPF1;

            //
            // Sensor3DPositionForm
            //

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.Controls.Add(this.elementHost1);
            this.Name = "Sensor3DPositionForm";
            this.Text = Properties.Resources.ModuleName;
            this.ResumeLayout(false);

        }

        #endregion Main Form control
    }
}
