using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using SmartFrame.App.Module;
using SmartFrame.App.Manager;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Module.View;
using SmartFrame.Basic.CANSpec;
using CANSingleValueForm = SmartFrame.Modules.View.CANSingleValue.CANSingleValueForm;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.App.Forms;
using SmartFrame.Basic;

namespace SmartFrame.Modules.View.CANSingleValue
{
    public class View_CANSingleValue : InterpretedCANDataViewModule, ISFMultipleView
    {
        #region Variables

        private CANSingleValueForm form = null;
        private CANSingleValueSettings settings = null;

        /// <summary>
        /// property for display in this view and use in input module
        /// </summary>
        public override object Settings
        {
            get { return settings; }
            set
            {
                // An incoming settings object rebuilds the whole set of sub-forms from its list. A
                // null value is stored, but the existing sub-forms are kept.
                settings = (CANSingleValueSettings)value;
                if (settings != null)
                {
                    // work-around due to problems of the settings window
                    form.FormIdentifierString = settings.FormIdentifierString;
                    CreateFormsFromList();
                }
            }
        }

        /// <summary>
        /// Each entry of the settings list becomes one docked sub-form, in list order.
        /// </summary>
        private void CreateFormsFromList()
        {
            // Only the list is cleared here; the old sub-forms are not closed or removed from the
            // menu by this step.
            singleValueFormList.Clear();

            foreach (CANSingleValueFormSettings formSettings in settings.CANSingleValueFormSettingsList)
                CreateNewFormAndAddToList(formSettings);
        }

        #region multiform specials

        private ToolStripMenuItem tsmiNewForm = null;
        private ToolStripMenuItem tsmiView = null;

        #endregion

        #endregion

        #region UI related methods

        private void SingleFormTSMIView_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem tsmi = sender as ToolStripMenuItem;

            if (tsmi == null)
                return;


            // The Tag of a sub-form's menu item is expected to hold that form. Other tags are
            // ignored.
            var newForm = tsmi.Tag as CANSingleValueForm;

            if (newForm != null)
                newForm.Activate(true);
        }

        #endregion       

        #region Fields

        /// <summary>
        /// dataInputCAN input framework
        /// </summary>
        TDataSink<SFDataItem> dataInput = new TDataSink<SFDataItem>();

        /// <summary>
        /// sf command output framework
        /// </summary>
        TDataSource<SFCommand> sfCommandOutput = new TDataSource<SFCommand>();

        /// <summary>
        /// filtered CAN input framework
        /// </summary>
        TDataSink<InterpretedCANData> interpretedCANDataInput = new TDataSink<InterpretedCANData>();

        /// <summary>
        /// This handler is created once in the constructor and kept in this field, so the -= calls
        /// remove the same delegate that += added.
        /// </summary>
        SingleValueEventHandler newSingleValueFormAcquired;
        List<CANSingleValueForm> singleValueFormList = new List<CANSingleValueForm>();
        SFCommand bitStatesOutputCommand = new SFCommand(SFCommandSwitch.BitStateOutput);

        #endregion

        #region constructor & dispose & init form elements

        public View_CANSingleValue()
            : base(new CANSingleValueForm())
        {
            // ForceDoUpdate is enabled on the base view.
            base.ForceDoUpdate = true;
            // The main form stays hidden; only its identifier string and its close-all event are
            // used here, while values are shown in the sub-forms.
            form = window as CANSingleValueForm;
            form.Visible = false;

            // One delegate instance, so unsubscribing on helper change and in Dispose matches the
            // subscription.
            newSingleValueFormAcquired = new SingleValueEventHandler(singleValueHelper_NewSingleValueFormAcquired);

            form.OnCloseAllWindows += new EventHandler(form_OnCloseAllWindows);
        }

        /// <summary>
        /// dispose-methode
        /// </summary>
        public override void Dispose()
        {
            // dataframework
            if (dataInput != null)
                dataInput.GotNewDataEvent -= new NewDataEventHandler(canDataInput_GotNewDataEvent);
            if (interpretedCANDataInput != null)
                interpretedCANDataInput.GotNewDataEvent -= new NewDataEventHandler(interpretedCANDataInput_GotNewDataEvent);

            // form items
            if (tsmiNewForm != null)
                tsmiNewForm.Click -= new EventHandler(tsmiNewForm_Click);

            if (singleValueHelper != null)
                singleValueHelper.NewSingleValueFormAcquired -= newSingleValueFormAcquired;

            // The main form is disposed only once; later Dispose calls find it null or already
            // disposed.
            if (form != null && !form.IsDisposed)
            {
                form.OnCloseAllWindows -= new EventHandler(form_OnCloseAllWindows);

                form.Dispose();
                form = null;
            }

            base.Dispose();
        }

        /// <summary>
        /// The method CreateDataInterfaces() is used for initializing the interface to the other modules.
        /// </summary>
        public override void CreateDataInterfaces()
        {
            string thisModuleName = GetType().Name;

            dataInput.module = thisModuleName;
            this.dataInterfaces.Add(dataInput);
            // The raw data input gets a buffer size of 0. Every message is handled directly in the
            // event handler by ProcessCANData.
            dataInput.MaxBufferSize = 0;
            dataInput.GotNewDataEvent += new NewDataEventHandler(canDataInput_GotNewDataEvent);

            sfCommandOutput.module = thisModuleName;
            this.dataInterfaces.Add(sfCommandOutput);
            sfCommandOutput.MaxBufferSize = 1;

            interpretedCANDataInput.module = thisModuleName;
            this.dataInterfaces.Add(interpretedCANDataInput);
            // Up to 15 interpreted data items can be buffered for this view.
            interpretedCANDataInput.MaxBufferSize = 15;
            interpretedCANDataInput.GotNewDataEvent += new NewDataEventHandler(interpretedCANDataInput_GotNewDataEvent);
        }

        protected override void CreateMenuItemList()
        {
            ((SmartFrameModule)this).TSMIList = new List<ToolStripMenuItem>();

            tsmiNewForm = new ToolStripMenuItem();
            tsmiNewForm.Text = SmartFrame.Modules.View.CANSingleValue.Properties.Resources.string_NewForm;
            tsmiNewForm.Click += new EventHandler(tsmiNewForm_Click);
            tsmiNewForm.Font = new Font(tsmiNewForm.Font, FontStyle.Italic);

            tsmiView = new ToolStripMenuItem();
            tsmiView.Tag = new MenuItemHandling(MenuSwitch.View, MenuSwitch.ViewInterpreted, (int)WindowFunctionality.ShowDockedWindow);

            ((SmartFrameModule)this).TSMIList.Add(tsmiView);

            tsmiView.DropDownItems.Add(tsmiNewForm);
        }

        /// <summary>
        /// redraw method, is invoked periodically
        /// </summary>
        protected override void RedrawCustom()
        {
            // Hidden, minimized or locked forms are skipped, so they keep their last drawn value.
            foreach (CANSingleValueForm form in singleValueFormList)
                if (form.Visible && form.WindowState != FormWindowState.Minimized && !form.Locked)
                    // draw value
                    form.DrawValue();
        }
        #endregion

        /// <summary>
        /// Custom update of view. Update of view is initialized by timer or directly by an input module when a new data arrives.
        /// Don't update (draw) here because of possible speed reduction and timer might not be used.
        /// </summary>
        /// <param name="newData">list of data values</param>
        protected override void UpdateData(Object newData)
        {
            base.UpdateData(newData);

            lock (viewDataLock)
            {
                foreach (CANSingleValueForm singleFormData in singleValueFormList)
                {
                    // Channel-list signals are the forms whose SensorID is -1; sensor-bound forms
                    // are handled in UpdateDataCustom instead. The count check runs before
                    // indexing, so a SignalID past the end skips the form and does not throw. A
                    // bit-state command goes out only when UpdateSignal reports a change and the
                    // form has a bit-state window index of zero or more.
                    if (singleFormData.Settings.InputSwitch == CANSingleValueFormSettings.InputSwitches.InterpretedCAN &&
                        singleFormData.Settings.InterpretedCANDataChoiceSettings.SensorID == -1 && // sensor ID == -1 -> data signal (no sensor ID and not triggered)
                        this.interpretedCANData.ChannelList.Count > singleFormData.Settings.InterpretedCANDataChoiceSettings.SignalID &&
                        singleFormData.UpdateSignal(this.interpretedCANData.ChannelList[singleFormData.Settings.InterpretedCANDataChoiceSettings.SignalID]))
                        if (singleFormData.Settings.BitStateWindowIndex >= 0)
                            SendBitStateSFCommand(singleFormData.LastIntValue, singleFormData.Settings.BitStateWindowIndex);
                }
            }
        }

        /// <summary>
        /// Custom update of view. Update of view is initialized by timer or directly by an input module when a new data arrives.
        /// Don't update (draw) here because of possible speed reduction and timer might not be used.
        /// </summary>
        /// <param name="newData">list of data values</param>
        protected override void UpdateDataCustom(InterpretedCANData completeSensorList, bool checkSensorNumber)
        {
            lock (viewDataLock)
            {
                int count = 0;
                // update value assigned to a sensor
                foreach (CANSingleValueForm singleFormData in singleValueFormList)
                {
                    // update and check if bitstate is tagged
                    if (singleFormData.Settings.InputSwitch == CANSingleValueFormSettings.InputSwitches.InterpretedCAN &&
                        singleFormData.Settings.InterpretedCANDataChoiceSettings.SensorID != -1 && // sensor ID != -1 -> sensor signal
                        completeSensorList != null &&
                        completeSensorList.SensorList != null &&
                        completeSensorList.SensorList.Count > singleFormData.Settings.InterpretedCANDataChoiceSettings.SensorID &&
                        (!checkSensorNumber || completeSensorList.TriggeredSensorID == singleFormData.Settings.InterpretedCANDataChoiceSettings.SensorID))
                    {
                        // current sensor values
                        Sensor cSensor = completeSensorList.SensorList[singleFormData.Settings.InterpretedCANDataChoiceSettings.SensorID];
                        // The form stays untouched unless a matching signal is found. A TargetID
                        // of -1 selects the sensor's own control signals, and a TargetID of zero
                        // or more selects one entry of its target signals. Any other value leaves
                        // doUpdate false.
                        bool doUpdate = false;

                        // OnBoard Sensors
                        if (singleFormData.Settings.InterpretedCANDataChoiceSettings.TargetID == -1)
                        {
                            // A null ControlSignals list, or a SignalID past its end, skips the
                            // update and does not throw.
                            if (cSensor.ControlSignals != null && cSensor.ControlSignals.Count > singleFormData.Settings.InterpretedCANDataChoiceSettings.SignalID)
                                doUpdate = singleFormData.UpdateSignal(cSensor.ControlSignals[singleFormData.Settings.InterpretedCANDataChoiceSettings.SignalID]);
                        }
                        // Remote Sensors
                        else if (singleFormData.Settings.InterpretedCANDataChoiceSettings.TargetID >= 0 &&
                                 singleFormData.Settings.InterpretedCANDataChoiceSettings.TargetID < (cSensor.TargetSignals).Count &&
                                 cSensor.TargetSignals != null && cSensor.TargetSignals.Count > singleFormData.Settings.InterpretedCANDataChoiceSettings.TargetID &&
                                 cSensor.TargetSignals[singleFormData.Settings.InterpretedCANDataChoiceSettings.TargetID] != null &&
                                 cSensor.TargetSignals[singleFormData.Settings.InterpretedCANDataChoiceSettings.TargetID].Count >
                                 singleFormData.Settings.InterpretedCANDataChoiceSettings.SignalID &&
                                 singleFormData.Settings.InterpretedCANDataChoiceSettings.SignalID >= 0)
                            doUpdate = singleFormData.UpdateSignal(cSensor.TargetSignals[singleFormData.Settings.InterpretedCANDataChoiceSettings.TargetID][singleFormData.Settings.InterpretedCANDataChoiceSettings.SignalID]);

                        // The bit-state command is sent only after a real update, so a form whose
                        // signal was skipped never forwards a stale LastIntValue.
                        if (doUpdate)
                            if (singleFormData.Settings.BitStateWindowIndex >= 0)
                                SendBitStateSFCommand(singleFormData.LastIntValue, singleFormData.Settings.BitStateWindowIndex);
                    }
                    count++;
                }
            }
        }

        /// <summary>
        /// The initialisation of the view is done with this method. The following tasks are typically performed by this method:
        /// <br>- In this method are access-methods to data from other modules which are stored in the SmartFrame module framework for actualization of control
        /// data of the view.</br>
        /// <br>- Initialization of text- and button-controls is also typical a step which is done by the method InitView().</br>
        /// </summary>
        /// <param name="newData">data</param>
        /// <remarks><i>Please be aware of that a direct calling of drawing methods in this method or there called methods could provoke a system crash!</i></remarks>
        protected override void InitView(InterpretedCANData newInterpretedCANData)
        {
            doViewReinit = false;
        }

        private void canDataInput_GotNewDataEvent(object sender, DataEventArgs e)
        {
            if (e.NewData is CANData)
                ProcessCANData(e.NewData as CANData);

            // Forms fed by raw input are updated in ProcessCANData above. This call only triggers
            // the base view update, and it is skipped when the trigger is set to None.
            if (settings.DataProcessingTrigger != UpdateViewBy.None)
                base.UpdateView(this, e);
        }

        private void interpretedCANDataInput_GotNewDataEvent(object sender, DataEventArgs e)
        {
            // SetSingleValueHelper does not carry measurement data. It hands over the helper whose event
            // asks this view to open a new form for a chosen signal.
            if (e.SyncType == SyncType.SetSingleValueHelper)
            {
                SingleValueHelper newHelper = e.NewData as SingleValueHelper;

                if (newHelper == null)
                    return;

                // When the helper changes, the event is moved from the old helper to the new one.
                // The same helper sent again is not subscribed twice, so one request does not open
                // two forms.
                if (!newHelper.Equals(singleValueHelper))
                {
                    if (singleValueHelper != null)
                        singleValueHelper.NewSingleValueFormAcquired -= newSingleValueFormAcquired;

                    singleValueHelper = newHelper;
                    singleValueHelper.NewSingleValueFormAcquired += newSingleValueFormAcquired;
                }
                // The helper message stops here and never reaches the base data handling.
                return;
            }
            else
                base.dataInterface_GotNewDataEvent(sender, e);
        }

        #region CAN related functions

        /// <summary>
        /// processes new CAN data and the view's settings
        /// </summary>
        /// <param name="canData"></param>
        private void ProcessCANData(CANData canData)
        {
            try
            {
                int count = 0;

                // Only forms set to raw input take part here. All other forms are fed by the
                // interpreted data paths.
                foreach (CANSingleValueForm singleFormData in singleValueFormList)
                {
                    // only process incoming command, if job is done here
                    if (singleFormData.Settings.InputSwitch == CANSingleValueFormSettings.InputSwitches.CAN)
                    {
                        // update and check if bitstate is tagged
                        if (singleFormData.UpdateCANData(canData))
                            if (singleFormData.Settings.BitStateWindowIndex >= 0)
                                SendBitStateSFCommand(singleFormData.LastIntValue, singleFormData.Settings.BitStateWindowIndex);

                        // A redraw is requested whenever at least one raw-input form exists, even
                        // if its value did not change.
                        doRedraw = true;
                    }
                    count++;
                }
            }
            catch (Exception e)
            {
                // An exception from one form ends processing of this message for all forms. It is
                // reported, and the data event still continues.
                ErrorManager.Instance.HandleException(e, SwitchLevel.Error, false);
            }
        }
        #endregion

        #region helper functions for filtered CAN data
        /// <summary>
        /// One command object is reused: its parameters are cleared and refilled with value first
        /// and window index second. Receivers get that same instance, so the parameters hold only
        /// the latest call's values.
        /// </summary>
        private void SendBitStateSFCommand(long value, int bitStateWindowIndex)
        {
            bitStatesOutputCommand.Parameters.Clear();
            bitStatesOutputCommand.Parameters.Add(value);
            bitStatesOutputCommand.Parameters.Add(bitStateWindowIndex);
            // The output buffer size of 1 is set in CreateDataInterfaces.
            sfCommandOutput.RaiseNewDataEvent(new DataEventArgs(bitStatesOutputCommand));
        }

        #endregion

        #region interface implementations

        private bool isFirstView = false;
        bool ISFMultipleView.IsFirstView
        {
            get { return isFirstView; }
            set { isFirstView = value; }
        }

        private int sourceID = -1;
        int ISFMultipleView.SourceID
        {
            get { return sourceID; }
            set { sourceID = value; }
        }

        public string GroupName
        {
            get { return SmartFrame.Modules.View.CANSingleValue.Properties.Resources.string_MultipleViewGroup; }
        }

        /// <summary>
        /// indicates, that multiple views are enabled
        /// </summary>
        public bool EnableMultipleView
        {
            get { return true; }
        }

        /// <summary>
        /// indicates, that an own sub menu is enabled
        /// </summary>
        public bool EnableOwnSubMenu
        {
            get { return true; }
        }

        #endregion

        private void singleValueHelper_NewSingleValueFormAcquired(object sender, SingleValueEventArgs e)
        {
            CANSingleValueFormSettings newFormSettings = new CANSingleValueFormSettings();

            newFormSettings.InputSwitch = CANSingleValueFormSettings.InputSwitches.InterpretedCAN;
            // The new form is bound to the signal picked in the decoding module. A SensorID of -1
            // routes it through UpdateData, and any other value routes it through
            // UpdateDataCustom.
            newFormSettings.InterpretedCANDataChoiceSettings.SensorID = e.SensorID;
            newFormSettings.InterpretedCANDataChoiceSettings.SignalID = e.SignalID;
            newFormSettings.InterpretedCANDataChoiceSettings.TargetID = e.TargetID;

            // The settings entry is added before the form is created, so it is saved together with
            // the module settings.
            this.settings.CANSingleValueFormSettingsList.Add(newFormSettings);
            CreateNewFormAndAddToList(newFormSettings);
            // The new form is filled at once from the last received data, without waiting for the
            // next message.
            base.UpdateData(this.interpretedCANData, false);
            UpdateData(this.interpretedCANData.ChannelList);
        }

        private void tsmiNewForm_Click(object sender, EventArgs e)
        {
            CANSingleValueFormSettings newFormSettings = new CANSingleValueFormSettings();
            this.settings.CANSingleValueFormSettingsList.Add(newFormSettings);

            CreateNewFormAndAddToList(newFormSettings);
        }

        private CANSingleValueForm CreateNewFormAndAddToList(CANSingleValueFormSettings singleValueFormSettings)
        {
            // The form list is changed under the same lock the update methods hold while
            // iterating. Without it, an update running at the same time would fail on the modified
            // list.
            lock (viewDataLock)
            {
                CANSingleValueForm newForm = new CANSingleValueForm();

                newForm.Settings = singleValueFormSettings;

                // Each sub-form gets its own entry under the view menu, tagged with the form,
                // which SingleFormTSMIView_Click uses to activate it.
                tsmiView.DropDownItems.Add(newForm.TSMIView);
                newForm.TSMIView.Click += new EventHandler(SingleFormTSMIView_Click);

                newForm.FormIdentifierString = singleValueFormSettings.FormIdentifierString;
                // A form is shown docked only if it was saved as shown and not minimized.
                MainForm.Instance.AddViewDocked(newForm, newForm.Settings.Size, newForm.Settings.Location, newForm.Settings.Show && (newForm.Settings.WindowState != FormWindowState.Minimized));
                newForm.RemoveMe += new EventHandler(newForm_RemoveMe);
                singleValueFormList.Add(newForm);

                return newForm;
            }
        }

        private void newForm_RemoveMe(object sender, EventArgs e)
        {
            CANSingleValueForm formToRemove = sender as CANSingleValueForm;

            if (formToRemove == null)
                return;

            // Removing the form, its settings entry and its menu entry together keeps the three in
            // step. It also stops the form from being saved or updated after it is closed.
            lock (viewDataLock)
            {
                singleValueFormList.Remove(formToRemove);
                this.settings.CANSingleValueFormSettingsList.Remove(formToRemove.Settings);
                tsmiView.DropDownItems.Remove(formToRemove.TSMIView);
            }
        }

        private void form_OnCloseAllWindows(object sender, EventArgs e)
        {
            // ClosedByModuleManager is set before Close so that the form can tell a module
            // shutdown apart from a user closing it.
            foreach (CANSingleValueForm singleValueForm in singleValueFormList)
            {
                singleValueForm.ClosedByModuleManager = true;
                singleValueForm.Close();
            }
        }

        public override void UpdateWindowSettings()
        {
            // The size and location of each sub-form are written back into their settings entries,
            // so CreateFormsFromList can restore them later.
            settings.FormIdentifierString = form.FormIdentifierString;

            // update size and location of sub forms
            foreach (CANSingleValueForm singleValueForm in singleValueFormList)
                singleValueForm.UpdateWindowSettings();
        }
    }

}
