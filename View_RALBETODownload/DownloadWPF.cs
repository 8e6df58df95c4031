/*
 * Shows download settings in a WPF form and writes user edits back to them. It takes an
 * SMSDownloadSettings object from its master module, shows its values in combo boxes and
 * checkboxes, and writes the user's changes back into that object. Init hooks the control's own
 * UpdateDownloadDestinations and CheckFile events to local handlers, then handles a "Settings"
 * change, which fetches the settings, subscribes to their changes and fills the controls through
 * initDialog. The destination, CAN bus, device number and device type selections depend on each
 * other: changing one re-validates the others, and adjustEnabledTypeSelect and CheckButtons then
 * decide which controls stay editable. While a download runs, OnProgressChanged_Dialog builds and
 * updates the block list, and Deinit detaches everything and clears the master reference.
 */
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Settings.Module.App;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic;
using SmartFrame.Basic.Download;
using SmartFrame.Modules.View.SMSDownload.Properties;
using SmartFrame.WPF.Controls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using SmartFrame.Modules.View.SMSDownload;
using DownloadBlock = SmartFrame.Basic.Download.DownloadBlock;
using DownloadDeviceType = SmartFrame.Basic.Download.DownloadDeviceType;

namespace SmartFrame.Modules.View.RALBETODownload
{
    /// <summary>
    /// Interaction logic for DownloadWPF.xaml
    /// </summary>
    public partial class DownloadWPF : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Set by Init and cleared by Deinit; handlers such as btnStartDL_Click, onCheckFile and
        /// OnProgressChanged_Dialog use it directly, so they rely on being called between those two
        /// calls.
        /// </summary>
        public View_RALBETODownload Master;
        /// <summary>
        /// Re-fetched from the master whenever a "Settings" change is handled; it stays null when
        /// the master's Settings is not an SMSDownloadSettings, and most handlers below read it
        /// without a check.
        /// </summary>
        SMSDownloadSettings settings;


        /// <summary>
        /// Text shown in place of the generic "virtual" CAN entry while the selected device type
        /// supports FTP; adjustCANNumberToGeneric maps it back to "virtual" before anything is
        /// written to settings.
        /// </summary>
        internal const string CANFTP = "FTP";

        /// <summary>
        /// Rows shown in lvBlocks, one per block of the master's file; rebuilt at 5% progress and
        /// emptied by onStartDL.
        /// </summary>
        ObservableList<DataBlock> Blocks = new ObservableList<DataBlock>();

        public DownloadWPF()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each handler is removed before it is added, so repeated Init calls do not subscribe
        /// twice. The closing "Settings" notification is what loads the settings and fills the
        /// controls.
        /// </summary>
        internal void Init(View_RALBETODownload master)
        {
            this.Master = master as View_RALBETODownload;
            CheckFile -= this.onCheckFile;
            UpdateDownloadDestinations -= this.onUpdateDownloadDst;

            UpdateDownloadDestinations += this.onUpdateDownloadDst;
            CheckFile += this.onCheckFile;
            OnPropertyChanged_Handled(this, "Settings");
        }

        /// <summary>
        /// Master is cleared before the "Settings" notification, so that step unsubscribes from the
        /// old settings object and resolves settings to null; initDialog then returns without
        /// touching the controls.
        /// </summary>
        internal void Deinit()
        {
            Master = null;
            if(null != ModuleManager.Instance.HWMonitor)
            {
                ModuleManager.Instance.HWMonitor.CANBusNumbersChanged -= HWMonitor_CANBusNumbersChanged;
            }
            UpdateDownloadDestinations -= this.onUpdateDownloadDst;
            CheckFile -= this.onCheckFile;
            OnPropertyChanged_Handled(this, "Settings");
        }

        #region INotifyPropertyChanged Member

        #region INotifyPropertyChanged_Eventhandler Variable
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        /// <summary>
        /// The event is raised only when local handling declines. The string overload claims
        /// "Settings" and any call whose sender is this control, so those notifications never reach
        /// PropertyChanged subscribers; other senders are passed through as they are.
        /// </summary>
        public void NotifyPropertyChanged(object sender, string info)
        {
            if (!OnPropertyChanged_Handled(sender, info))
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(sender, new PropertyChangedEventArgs(info));
                }
            }
        }

        /// <summary>
        /// With a null sender only "Settings" is handled locally; any other name, including an
        /// empty one, is raised with this control as the sender.
        /// </summary>
        internal void NotifyPropertyChanged(string info)
        {
            if (!OnPropertyChanged_Handled(null, info))
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(info));
                }
            }
        }

        /// <summary>
        /// Subscribed to the current settings object; it forwards the change to the event-args
        /// overload and ignores the returned flag.
        /// </summary>
        void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged_Handled(sender, e);
        }

        /// <summary> 
        /// Manual handling of Property changed events.
        /// </summary>
        /// <param name="sender">Object containing property.</param>
        /// <param name="e">EventArguments of the propertyChanged event.</param>
        bool OnPropertyChanged_Handled(object sender, PropertyChangedEventArgs e)
        {
            // A "Settings" change is handed to the string overload, which re-fetches the settings
            // object and reinitialises the dialog.
            if ("Settings" == e.PropertyName)
            {
                return OnPropertyChanged_Handled(sender, e.PropertyName);
            }
            else if (nameof(SMSDownloadSettings.TMIBFlashModeCommandViaUAT) == e.PropertyName)
            {
                // Entry 0 of cmbDeviceType is treated throughout as the choice that keeps the
                // manual controls editable, so the UAT box is forced from settings only when a
                // concrete type is selected.
                if (this.cmbDeviceType.SelectedIndex != 0)
                {
                    // UAT is checked only when the settings ask for flash-mode commands via UAT
                    // and usesUATMode accepts the current device ID.
                    this.UATBox.IsChecked = settings.TMIBFlashModeCommandViaUAT && View_RALBETODownload.usesUATMode(settings.DeviceID);
                }
            }
            else if (nameof(SMSDownloadSettings.UnitTypeSelActive) == e.PropertyName)
            {
                this.adjustEnabledTypeSelect();
            }
            // True only when this control raised the change itself; NotifyPropertyChanged uses
            // this flag to skip re-raising the event.
            return this == sender;
        }

        /// <summary> 
        /// Manual handling of Property changed events.
        /// </summary>
        /// <param name="sender">Object containing property.</param>
        /// <param name="info">Name of the property changed.</param>
        bool OnPropertyChanged_Handled(object sender, string info)
        {
            // An empty name is not handled here, so the NotifyPropertyChanged overloads go on to
            // raise it.
            if (string.IsNullOrEmpty(info))
            {
                return false;
            }
            if ("Settings" == info)
            {
                if (null != this.settings)
                {
                    // The handler is removed from the previous settings object before the object
                    // is replaced, so the old object cannot keep driving this control and repeated
                    // reloads do not stack handlers.
                    settings.PropertyChanged -= settings_PropertyChanged;
                }
                // Resolves to null when Master is null or its Settings is not an
                // SMSDownloadSettings.
                this.settings = (Master as SmartFrame.App.Module.SmartFrameModule)?.Settings as SMSDownloadSettings;
                if (null != settings)
                {
                    settings.PropertyChanged += new PropertyChangedEventHandler(settings_PropertyChanged);
                }
                // Runs even when settings ended up null; initDialog then returns at once.
                this.initDialog();

                return true;
            }
            return this == sender;
        }
        /// <summary>Method called by hosting window if user pressed the OK button.
        /// Implement this method in view dialog windows or controls.
        /// This method must be implemented in the controller class.
        /// </summary>
        /// <returns>Return false if settings are incorrect.</returns>
        internal bool onStartDL()
        {
            // Check changed DownloadDevice.
            if (null != this.cmbDownloadDst.SelectedItem)
            {
                // The current destination is saved, then the list is rebuilt by
                // onUpdateDownloadDst, which tries to reselect the same Key and DeviceID. If that
                // device has vanished, the selection falls back to index 1 or to the dummy entry
                // and the comparison below fails. Example: before the refresh the selection is Key
                // 3 with DeviceID 7; that device is gone and index 1 holds Key 4, so the download
                // is refused.
                KeyValuePair<string, DownloadDevice> devBefore = (KeyValuePair<string, DownloadDevice>)this.cmbDownloadDst.SelectedItem;
                this.onUpdateDownloadDst(null, null);
                // updatebDownloadDst always selects an index of 0 or more, because the dummy entry
                // is inserted first, so an item is selected here whenever the rebuild succeeds.
                KeyValuePair<string, DownloadDevice> dev = (KeyValuePair<string, DownloadDevice>)this.cmbDownloadDst.SelectedItem;
                // The download is refused when either the key or the device ID differs after
                // the refresh.
                if (devBefore.Value?.Key != dev.Value?.Key
                    || devBefore.Value?.DeviceID != dev.Value?.DeviceID)
                {
                    ErrorManager.Error(SMSDownload.Properties.Resources.str_SelectedDeviceChanged);
                    return false;
                }
            }

            // Adjust gui.
            lvBlocks.ItemsSource = null;
            // Unbinding, clearing and rebinding forces lvBlocks to show the emptied collection
            // before the new download fills it again.
            Blocks.Clear();
            lvBlocks.ItemsSource = Blocks;
            lvBlocks.Items.Refresh();

            return true;
        }

        /// <summary>
        /// While a download runs only Cancel is usable; onDownloadEnd reverses this. Both methods
        /// always return true.
        /// </summary>
        internal bool onDownloadStart()
        {
            btnStartDL.IsEnabled = false;
            btnCancelDL.IsEnabled = true;
            return true;
        }

        internal bool onDownloadEnd()
        {
            btnStartDL.IsEnabled = true;
            btnCancelDL.IsEnabled = false;
            return true;
        }

        #endregion

        /// <summary>Initialize all controls in the dialog.
        /// </summary>
        private void initDialog()
        {
            // Nothing is shown until the settings are available.
            if (null == settings)
            {
                return;
            }
            // Errors while reading the file path or the assembly version are swallowed, so the
            // rest of the initialisation still runs.
            try
            {
                this.txtFileName.Text = settings.FilePath;
                Version v = Assembly.GetExecutingAssembly().GetName().Version;
                this.lblVersion.Content = "V" + v.Major.ToString() + "." + v.Minor.ToString();
            }
            catch
            { }

            if (null != ModuleManager.Instance.HWMonitor)
            {
                // Removing the handler before adding it keeps repeated reloads from subscribing
                // twice.
                ModuleManager.Instance.HWMonitor.CANBusNumbersChanged -= HWMonitor_CANBusNumbersChanged;
                ModuleManager.Instance.HWMonitor.CANBusNumbersChanged += HWMonitor_CANBusNumbersChanged;

                // This call is made only when HWMonitor is present.
                ModuleManager.Instance.HWMonitor.SetupCANNumberComboBox(this.cmbCANNumber, settings.CANChannelNr);
            }
            // The drop-down handlers are called with null arguments to fill both combo boxes
            // before the stored values are selected. The device types come first, because marking
            // device numbers reads cmbDeviceType.Text. The Validated calls then snap each
            // selection to a list entry and write its exact text back into settings.
            this.onDeviceTypeDropDownOpened(null, null);
            this.onDeviceNumberDropDownOpened(null, null);
            StringComboBoxItem.SetSelectedText(cmbDeviceNumber, settings.DeviceID);
            StringComboBoxItem.SetSelectedText(cmbDeviceType, settings.UnitType);
            cmbDeviceNumber_Validated(null, null);
            cmbDeviceType_Validated(null, null);
            this.UATBox.IsChecked = settings.TMIBFlashModeCommandViaUAT && View_RALBETODownload.usesUATMode(settings.DeviceID);
            this.J2SCBox.IsChecked = settings.J2SC;
            // adjustEnabledTypeSelect runs settings.adjustSettingsinSF and syncs both checkboxes
            // first; the CAN entries are then renamed to suit the device type just selected.
            adjustEnabledTypeSelect();
            adjustCANBusNumbersToType();
            // No download is running right after initialisation, so Cancel starts disabled.
            this.btnCancelDL.IsEnabled = false;
        }

        private void btnStartDL_Click(object sender, EventArgs e)
        {
            Master.CheckAndStartDL();
        }

        private void btnCancelDL_Click(object sender, EventArgs e)
        {
            // Dispatcher.Invoke runs CancelDL synchronously on this control's dispatcher thread;
            // its bool result is discarded.
            Dispatcher.Invoke(new Func<bool>(Master.CancelDL));
        }
        internal ICollection getDestinationObjects()
        {
            // Returns the live Items collection, which includes the dummy destination at index 0.
            return cmbDownloadDst.Items;
        }

        /// <summary>Update the List of possible destinations.
        /// </summary>
        /// <param name="dstList">List of possible destinations.</param>
        private void updatebDownloadDst(Dictionary<string, DownloadDevice> dstList)
        {
            // The previous selection, or EmptyDownloadDevice when nothing was selected, is kept so
            // it can be restored after the items are rebuilt.
            var selectedBefore = (null != cmbDownloadDst.SelectedItem
                                  ? (KeyValuePair<string, DownloadDevice>)cmbDownloadDst.SelectedItem
                                  : DownloadDevice.EmptyDownloadDevice);
            this.cmbDownloadDst.Items.Clear();

            // add dummy destination
            this.cmbDownloadDst.Items.Add(DownloadDevice.DummyDownloadDestination);
            // Real destinations follow the dummy entry in the dictionary's enumeration order.
            if (dstList.Count > 0)
            {
                foreach (string text in dstList.Keys)
                {
                    this.cmbDownloadDst.Items.Add(new KeyValuePair<string, DownloadDevice>(text, dstList[text]));
                }
            }

            int selIndex = -1;
            // A user who had the dummy destination selected stays on it.
            if (selectedBefore.Equals(DownloadDevice.DummyDownloadDestination))
            {
                selIndex = 0;
            }
            else
            {
                // Otherwise the previous device is found again by Key and DeviceID; a missing
                // device contributes -1 for both values.
                selIndex = GetIndexOfDownloadDeviceByKey(selectedBefore.Value?.Key ?? -1, selectedBefore.Value?.DeviceID ?? -1);
            }
            if (selIndex < 0)
            {
                // Fallback when the previous device is gone. Example: with two destinations plus
                // the dummy there are 3 items, so index 1, the first real destination, is
                // selected; with no destinations the dummy at 0 is selected.
                selIndex = this.cmbDownloadDst.Items.Count > 1 ? 1 : 0;
            }
            cmbDownloadDst.SelectedIndex = selIndex;
            // Master may already be null after Deinit, hence the null-conditional call.
            Master?.EnsureHWProxies(null);
        }

        /// <summary>
        /// Search in the ComboBox items for a downloadDevice.
        /// </summary>
        /// <param name="key">Value of Key.Key</param>
        /// <param name="deviceID">ID of the device.</param>
        /// <returns>KeyValuePairs of the searched value. If not found the empty download device will be returned.</returns>
        KeyValuePair<string, DownloadDevice> GetDownloadDeviceByKey(int key, int deviceID)
        {
            // A linear scan returns the first item matching both Key and DeviceID. Items of other
            // types are skipped, and an item with a null device never matches.
            foreach(var cbItem in cmbDownloadDst.Items)
            {
                if (cbItem is KeyValuePair<string, DownloadDevice>)
                {
                    KeyValuePair<string, DownloadDevice> dlDevice = (KeyValuePair<string, DownloadDevice>)cbItem;
                    if (dlDevice.Value?.Key == key)
                    {
                        if (dlDevice.Value?.DeviceID == deviceID)
                        {
                            return dlDevice;
                        }
                    }
                }
            }

            return DownloadDevice.EmptyDownloadDevice;
        }
        /// <summary>
        /// Search in the ComboBox items for a downloadDevice and returns its index.
        /// </summary>
        /// <param name="key">Value of Key.Key</param>
        /// <param name="deviceID">ID of the device.</param>
        /// <returns>Index of the object. -1 if not found</returns>
        int GetIndexOfDownloadDeviceByKey(int key, int deviceID)
        {
            KeyValuePair<string, DownloadDevice> kvp = GetDownloadDeviceByKey(key, deviceID);
            // IndexOf compares by Equals, so the EmptyDownloadDevice returned for "not found"
            // yields -1 unless some item equals it.
            return this.cmbDownloadDst.Items.IndexOf(kvp);
        }

        private void onDownloadDstSelectionChanged(object sender, EventArgs e)
        {
            // Copies the chosen device's ID, unit type, bus and communication type into settings,
            // then pushes them back into the controls.
            ComboBox cmbBx = sender as ComboBox;
            if (cmbBx.SelectedItem is KeyValuePair<string, DownloadDevice>)
            {
                var downloadDevice = ((KeyValuePair<string, DownloadDevice>)cmbBx.SelectedItem).Value;
                if (downloadDevice != null)
                {
                    // Settings of selected device to the UI.
                    settings.IsParameterRequestAllowed = true;
                    settings.DeviceID = downloadDevice.DeviceID.ToString();
                    settings.UnitType = downloadDevice.UnitType.ToString();
                    settings.CANChannelNr = Basic.CommunicationUtils.CANNumberString(downloadDevice.BusNr);
                    settings.J2SC = CommunicationType.UAT == downloadDevice.CommunicationType;
                    if (null != downloadDevice.serverAddress)
                    {
                        settings.DeviceAddress = downloadDevice.serverAddress;
                    }

                    // UAT is switched off when the unit type is known and the bus is either CAN
                    // via Ethernet or CAN via RS485 with a UMRR_0C_11 family unit; in every other
                    // case it is switched on.
                    if ((UnitType.Unknown != Unit.getUnit(settings.UnitType).Type) &&
                        (View_RALBETODownload.isCANviaEthernet(settings.CANChannelNr)
                         || (View_RALBETODownload.isCANviaRS485(settings.CANChannelNr)
                             && Unit.getUnit(settings.UnitType).IsFamilyUMRR_0C_11())))
                    {
                        settings.UAT = false;
                    }
                    else
                    {
                        settings.UAT = true;
                    }
                    // This must run before isOnlyFTPPossible, because that check reads the device
                    // type text, which these steps update.
                    commitSettings2controls();
                    if (isOnlyFTPPossible())
                    {
                        settings.CANSelectedItem = "virtual";
                    }
                    else
                    {
                        // For Unix-family units the bus comes from the combo selection, mapped
                        // from "FTP" back to "virtual"; for other units it comes from the device's
                        // bus number.
                        settings.CANSelectedItem = Unit.IsFamilyUnix(downloadDevice.UnitType) 
                                                        ? adjustCANNumberToGeneric(this.SelectedCAN)
                                                        : Basic.CommunicationUtils.CANNumberString(downloadDevice.BusNr);
                    }
                    // CANChannelNr is re-derived from the chosen item and overwrites the value set
                    // from BusNr above.
                    settings.CANChannelNr = HelperMethods.Instance.GetCANNumberString(settings.CANSelectedItem);
                    // Virtual COM devices never allow parameter requests, even though they were
                    // allowed at the start of this branch.
                    if (downloadDevice.DownloadType == DownloadDeviceType.VirtualComDevice)
                    {
                        settings.IsParameterRequestAllowed = false;
                    }
                }
                else
                {
                    // An entry without a device, such as the dummy, disallows parameter requests;
                    // the bus is forced to "virtual" only when diag_dualstack is the selected
                    // type.
                    settings.IsParameterRequestAllowed = false;
                    if (isOnlyFTPPossible())
                    {
                        settings.CANSelectedItem = "virtual";
                        settings.CANChannelNr = HelperMethods.Instance.GetCANNumberString(settings.CANSelectedItem);
                    }
                }
                // The manual controls are editable only when the selection has no device behind
                // it.
                CheckButtons();
            }
        }

        /// <summary>Event to trigger an update of the available downalod destinations.
        /// </summary>
        public event EventHandler UpdateDownloadDestinations;
        /// <summary>Event to trigger Checkfile after OK was pressed in the dialog.
        /// </summary>
        public event EventHandler CheckFile;

        /// <summary>Handler for Update request by the DestinationComboBox.
        /// </summary>
        internal void onNeedUpdate(object sender, EventArgs e)
        {
            // Guards calls that arrive before InitializeComponent has created the combo box.
            if(null == this.cmbDownloadDst)
            {
                return;
            }
            // After Init this runs onUpdateDownloadDst.
            UpdateDownloadDestinations?.Invoke(this, new EventArgs());
        }

        private void onDestinationDropDownOpened(object sender, EventArgs e)
        {
        }

        private void onUpdateDownloadDst(object sender, EventArgs e)
        {
            try
            {
                // The handler unsubscribes itself while the list is rebuilt, so an
                // UpdateDownloadDestinations raised during the rebuild does not re-enter it; the
                // finally block subscribes it again even when the rebuild fails.
                this.UpdateDownloadDestinations -= this.onUpdateDownloadDst;
                // Exceptions here, including one caused by a null Master, are swallowed, and the
                // list stays as the rebuild left it.
                Dictionary<string, DownloadDevice> downloadDevices = this.Master.getListOfDestinations();
                if (downloadDevices != null)
                {
                    this.updatebDownloadDst(downloadDevices);
                }
            }
            catch
            {
            }
            finally
            {
                this.UpdateDownloadDestinations += this.onUpdateDownloadDst;
            }
        }

        /// <summary> Verify the loaded file and report errors.
        /// </summary>
        private void onCheckFile(object sender, EventArgs e)
        {
            // Verify returns an error text; a null parsed file or an empty or whitespace result
            // counts as no error.
            var loadedFile = this.Master.ParseFile();
            var valid = (loadedFile?.Verify() ?? string.Empty);
            if (!string.IsNullOrWhiteSpace(valid))
            {
                ErrorManager.Error(valid);
            }
        }



        #region Bus Settings

        string getCANString(int i)
        {
            return StringComboBoxItem.TextOfItem(cmbCANNumber, i);
        }

        /// <summary>
        /// Get the value (DataContext) of the selected item.
        /// </summary>
        string SelectedCAN
        {
            get { return StringComboBoxItem.SelectedValue(cmbCANNumber); }
        }

        /// <summary>
        /// Shows "virtual" as "FTP" only when the current type allows FTP. For example, "virtual"
        /// with a Unix-family type becomes "FTP", and "CAN1" is left unchanged.
        /// </summary>
        private string adjustCANNumberToType(string strCAN)
        {
            if(!isFTPPossible() || !"virtual".Equals(strCAN))
            {
                return strCAN;
            }

            return CANFTP;
        }
        /// <summary>
        /// The inverse mapping: "FTP" becomes "virtual" and everything else passes through. Routing
        /// values through this before storing them keeps "FTP" out of settings.
        /// </summary>
        private string adjustCANNumberToGeneric(string strCAN)
        {
            if (!CANFTP.Equals(strCAN))
            {
                return strCAN;
            }

            return "virtual";
        }

        private void adjustCANBusNumbersToType()
        {
            int indexOfFtp = -1;
            // Each entry is first turned into its generic form and then into the form for the
            // current type. An "FTP" left over from an FTP-capable type therefore turns back into
            // "virtual" when the type changes, and the reverse also happens. indexOfFtp records
            // the last entry that was rewritten.
            for (int i = 0; i < cmbCANNumber.Items.Count; i++)
            {

                string strCANOriginal = getCANString(i);
                string strCAN = adjustCANNumberToType(adjustCANNumberToGeneric(getCANString(i)));
                if (!strCAN.Equals(strCANOriginal))
                {
                    // The item is replaced rather than edited, so the combo box shows the new
                    // text.
                    cmbCANNumber.Items[i] = new StringComboBoxItem(strCAN);

                    indexOfFtp = i;
                }

            }

            // no further special handling if more than FTP is specified for the device.
            if(isOnlyFTPPossible())
            {
                adjustCANBusNumbersToFTPonly();
                return;
            }

            // The selection is resynced with the renamed entry when its displayed form changed.
            var newSel = adjustCANNumberToType(adjustCANNumberToGeneric(this.SelectedCAN));
            if (!newSel.Equals(this.SelectedCAN))
            {
                this.cmbCANNumber.SelectedItem = new StringComboBoxItem(newSel);
                this.cmbCANNumber.Text = newSel;
            }

            // force adjusting the visual of the selected item.
            if (cmbCANNumber.SelectedIndex == indexOfFtp)
            {
                InvalidateVisual();
            }
        }

        private void adjustCANBusNumbersToFTPonly()
        {
            // no further special handling if more than FTP is specified for the device.
            if (adjustCANNumberToType(adjustCANNumberToGeneric(this.SelectedCAN)) == CANFTP) // (TMConfigurator: No other bus allowed.)
            {
                return;
            }

            // Every entry reading "FTP" gets selected, so the last match wins; when none exists
            // the selection is left unchanged.
            for (int i = 0; i < cmbCANNumber.Items.Count; i++)
            {
                if (CANFTP == getCANString(i))
                {
                    this.cmbCANNumber.SelectedIndex = i;
                    this.InvalidateVisual();
                }
            }
        }


        private void HWMonitor_CANBusNumbersChanged(object sender, EventArgs e)
        {
            // The current selection is saved in its generic form, the bus list is rebuilt around
            // it, and the same value is stored in settings. The enabled states and the FTP
            // renaming are then applied again to the new items.
            string before = HelperMethods.Instance.GetCANNumberString(SelectedCAN);
            var generic = adjustCANNumberToGeneric(before);
            ModuleManager.Instance.HWMonitor.SetupCANNumberComboBox(this.cmbCANNumber, generic);
            settings.CANSelectedItem = generic;
            adjustEnabledTypeSelect();
            adjustCANBusNumbersToType();
            // With TMConfigurator detected, the serial number page, the manual page and the device
            // number controls are hidden.
            if (SettingsManager.Instance.AppSettings.ModuleManagerSettings.TMConfiguratorDetected)
            {
                this.SNPage.Visibility = this.ManualPage.Visibility = this.cmbDeviceNumber.Visibility = this.lblDevNumber.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void onCANDropDownOpened(object sender, EventArgs e)
        {
            // The generic selection is saved before the list is rebuilt from
            // settings.CANChannelNr, because rebuilding and renaming can change which item is
            // selected.
            var before = adjustCANNumberToGeneric(SelectedCAN);

            ModuleManager.Instance.HWMonitor.SetupCANNumberComboBox(this.cmbCANNumber,
                                                                    this.settings.CANChannelNr);

            adjustCANBusNumbersToType();
            // The saved value is converted to the form for the current type and the matching entry
            // is reselected; when none matches, the rebuilt selection stays.
            var after = adjustCANNumberToType(before);
            for (int i = 0; i < cmbCANNumber.Items.Count; i++)
            {
                if (after == getCANString(i))
                {
                    this.cmbCANNumber.SelectedIndex = i;
                    break;
                }
            }

            cmbCANNumber.Background = System.Windows.Media.Brushes.White;
        }

        private void onCANNumberSelectionChange(object sender, EventArgs e)
        {

            // Both values are stored in generic form, so an "FTP" selection is stored as
            // "virtual".
            settings.CANSelectedItem = adjustCANNumberToGeneric(SelectedCAN);
            settings.CANChannelNr = HelperMethods.Instance.GetCANNumberString(adjustCANNumberToGeneric(SelectedCAN));
            adjustEnabledTypeSelect();
        }

        #endregion

        #region Device-Type


        string getDevIDString(int i)
        {
            return StringComboBoxItem.TextOfItem(cmbDeviceNumber, i);
        }

        /// <summary>
        /// Get the value (DataContext) of the selected item.
        /// </summary>
        string SelectedDevID
        {
            get { return StringComboBoxItem.SelectedValue(cmbDeviceNumber); }
        }


        /// <summary>
        /// The typed text is matched to the list by the number ParseUtil.getNo extracts, so any
        /// spelling that gives the same number selects the same entry, whose text is then stored in
        /// settings.
        /// </summary>
        private void cmbDeviceNumber_Validated(object sender, EventArgs e)
        {
            for (int i = 0; i < cmbDeviceNumber.Items.Count; i++)
            {

                string str = getDevIDString(i);
                if (ParseUtil.getNo(cmbDeviceNumber.Text) == ParseUtil.getNo(str))
                {

                    settings.DeviceID = str;
                    cmbDeviceNumber.SelectedIndex = i;

                    return;
                }
            }
            // With no match, the parsed number is stored as text and the combo selection is
            // cleared.
            settings.DeviceID = ParseUtil.getNo(cmbDeviceNumber.Text).ToString();
            cmbDeviceNumber.SelectedIndex = -1;
        }

        private void onDeviceNumberDropDownOpened(object sender, EventArgs e)
        {
            // Lists every device ID, then marks each one as valid or invalid for the typed device
            // type and highlights the one equal to the current text.
            StringComboBoxItem.Populate(this.cmbDeviceNumber, Unit.GetAllDevIDs(true));
            var uType = Unit.getUnit(cmbDeviceType.Text);
            foreach (var item in this.cmbDeviceNumber.Items)
            {
                this.adjustDeviceNumberItem(item as StringComboBoxItem, uType);
            }
        }

        private void adjustDeviceNumberItem(StringComboBoxItem item, Unit unit)
        {
            if(null == item)
            {
                return;
            }
            var text = item.Text;
            item.AdjustVisual(unit.isValidDeviceID(ParseUtil.getNo(text)), text == this.cmbDeviceNumber.Text);
        }

        private void onDeviceNumberSelectionChanged(object sender, EventArgs e)
        {
            try
            {
                Unit sensor = Unit.getUnit(this.cmbDeviceType.Text);
                // When the current type rejects the device ID and type selection is enabled, the
                // types from index 1 onward are searched for one that accepts it. The first match
                // wins; if none matches, the Unknown type is chosen.
                if (!sensor.isValidDeviceID(ParseUtil.getNo(this.settings.DeviceID)) && this.cmbDeviceType.IsEnabled)
                {
                    for (int i = 1; i < this.cmbDeviceType.Items.Count; i++)
                    {
                        sensor = Unit.getUnit(this.getDeviceTypeString(i));
                        if (sensor.isValidDeviceID(ParseUtil.getNo(settings.DeviceID)))
                        {
                            this.cmbDeviceType.Text = sensor.Name;
                            this.cmbDeviceType_Validated(null, null);
                            return;
                        }
                    }
                    this.cmbDeviceType.Text = Unit.getUnit(UnitType.Unknown).Name;
                    this.cmbDeviceType_Validated(null, null);
                }
            }
            finally
            {
                // The finally block runs on every path, including the early return after a
                // matching type is found.
                if (cmbDeviceType.SelectedIndex != 0)
                {
                    // J2SC is checked unless the bus is CAN via Ethernet, or CAN via RS485 with a
                    // UMRR_0C_11 family unit. The destination selection uses the same condition to
                    // switch UAT off.
                    J2SCBox.IsChecked = !View_RALBETODownload.isCANviaEthernet(settings.CANChannelNr) && (!View_RALBETODownload.isCANviaRS485(settings.CANChannelNr) || !Unit.getUnit(settings.UnitType).IsFamilyUMRR_0C_11());
                    UATBox.IsChecked = settings.TMIBFlashModeCommandViaUAT && View_RALBETODownload.usesUATMode(settings.DeviceID);
                }
                adjustEnabledTypeSelect();
                // The stored device ID is finally taken from the combo's selected value.
                settings.DeviceID = SelectedDevID;
            }
        }


        string getDeviceTypeString(int i)
        {
            return StringComboBoxItem.TextOfItem(cmbDeviceType, i);
        }

        /// <summary>
        /// Get the value (DataContext) of the selected item.
        /// </summary>
        string SelectedDeviceType
        {
            get { return StringComboBoxItem.SelectedValue(cmbDeviceType); }
        }

        private bool isTypeSelected(UnitType type)
        {
            return type == Unit.getUnitType(cmbDeviceType.Text);
        }

        /// <summary>
        /// FTP is offered for Unix-family and ComHub-family types, judged by the typed device type
        /// text.
        /// </summary>
        private bool isFTPPossible()
        {
            return Unit.IsFamilyUnix(Unit.getUnitType(cmbDeviceType.Text))
                || Unit.IsFamilyComHub(Unit.getUnitType(cmbDeviceType.Text));
        }
        /// <summary>
        /// Only diag_dualstack restricts the bus to FTP.
        /// </summary>
        private bool isOnlyFTPPossible()
        {
            return isTypeSelected(UnitType.diag_dualstack);
        }

        private void cmbDeviceType_SelectionChangedCommitted(object sender, EventArgs e)
        {

            settings.UnitType = SelectedDeviceType;
        }

        private void cmbDeviceType_Validated(object sender, EventArgs e)
        {
            // The typed text is resolved to a Unit, and the first list entry that resolves to the
            // same Unit is selected; its exact text is written to settings and back into the box.
            // When no entry matches, nothing changes.
            Unit sensor = Unit.getUnit(cmbDeviceType.Text);
            for (int i = 0; i < cmbDeviceType.Items.Count; i++)
            {
                string text = getDeviceTypeString(i);
                if (Unit.getUnit(text) == sensor)
                {
                    settings.UnitType = text;
                    cmbDeviceType.Text = settings.UnitType;

                    cmbDeviceType.SelectedIndex = i;

                    // For a concrete type, the serial number is reset to the type name plus
                    // SN_Postfix unless it already starts with that name; entry 0 leaves the
                    // serial number untouched.
                    if (i != 0 && !txtSN.Text.StartsWith(sensor.Name))
                    {
                        this.txtSN.Text = sensor.Name + Unit.SN_Postfix;
                    }
                    return;
                }
            }
        }

        private void onDeviceTypeDropDownOpened(object sender, EventArgs e)
        {
            // The previous selection is saved so it can be restored after the list is rebuilt; if
            // it is no longer offered, the first entry is selected.
            string text = SelectedDeviceType;
            this.cmbDeviceType.Items.Clear();
            List<string> hMIUnitTypes = Unit.GetHMIUnitTypes();
            // Under TMConfigurator several unit types are removed from the list; diag_singlestack
            // and none are removed in every case.
            if (SettingsManager.Instance.AppSettings.ModuleManagerSettings.TMConfiguratorDetected)
            {
                hMIUnitTypes.Remove(Unit.getUnit(UnitType.ett).Name);
                hMIUnitTypes.Remove(Unit.getUnit(UnitType.iIDU_v1).Name);
                hMIUnitTypes.Remove(Unit.getUnit(UnitType.custom_unit).Name);
                hMIUnitTypes.Remove(Unit.getUnit(UnitType.d0FFU).Name);
                hMIUnitTypes.Remove(Unit.getUnit(UnitType.cIDU).Name);
            }
            hMIUnitTypes.Remove(Unit.getUnit(UnitType.diag_singlestack).Name);
            hMIUnitTypes.Remove(Unit.getUnit(UnitType.none).Name);
            StringComboBoxItem sel = null;
            foreach (string str in hMIUnitTypes)
            {
                var item = new StringComboBoxItem(str);
                if (str == text)
                {
                    sel = item;
                    this.cmbDeviceType.Text = str;
                }
                this.adjustDeviceTypeItem(item);
                this.cmbDeviceType.Items.Add(item);
            }
            cmbDeviceType.SelectedItem = sel ?? cmbDeviceType.Items[0];
        }

        private void adjustDeviceTypeItem(StringComboBoxItem item)
        {
            if(null == item)
            {
                return;
            }
            var text = item.Text;
            // Each type is marked as valid or invalid for the stored device ID, and highlighted
            // when the box text starts with its name.
            item.AdjustVisual(Unit.getUnit(text).isValidDeviceID(ParseUtil.getNo(this.settings.DeviceID)),
                              this.cmbDeviceType.Text.StartsWith(text));
        }

        private void onDeviceTypeSelectionChanged(object sender, EventArgs e)
        {
            // Entry 0 clears the serial number. A concrete type whose valid IDs exclude the
            // current device ID switches the device number to the type's first valid ID.
            if (cmbDeviceType.SelectedIndex == 0)
            {
                txtSN.Text = string.Empty;
            }
            else
            {
                Unit sensor = Unit.getUnit(cmbDeviceType.Text);
                if (!sensor.isValidDeviceID(ParseUtil.getNo(settings.DeviceID)))
                {
                    this.cmbDeviceNumber.Text = sensor.ValidIDs[0].ToString();
                    this.cmbDeviceNumber_Validated(null, null);
                }
            }
            // Enabling and the CAN renaming are refreshed because FTP availability depends on the
            // type.
            adjustEnabledTypeSelect();
            adjustCANBusNumbersToType();

        }

        private void txtSN_Validated(object sender, EventArgs e)
        {
            // A serial number that parses to a different unit switches the device type to that
            // unit and re-validates the selection.
            Unit sensor2 = Unit.ParseSN(this.txtSN.Text);

            if (sensor2.Name != this.cmbDeviceType.Text)
            {
                this.cmbDeviceType.Text = sensor2.Name;
                this.cmbDeviceType_Validated(null, null);
            }
        }

        private void J2SCBox_CheckedChanged(object sender, EventArgs e)
        {
            // Unchecking J2SC also unchecks UAT. Checking J2SC is reverted for CAN via Ethernet
            // with a known unit type, or for CAN via RS485 with a UMRR_0C_11 family unit. Both
            // values are then stored from the boxes.
            if (!J2SCBox.IsChecked.Value)
            {
                UATBox.IsChecked = false;
            }
            else if (View_RALBETODownload.isCANviaEthernet(settings.CANChannelNr))
            {
                if (UnitType.Unknown != Unit.getUnit(settings.UnitType).Type)
                {
                    J2SCBox.IsChecked = false;
                }
            }
            else if (View_RALBETODownload.isCANviaRS485(settings.CANChannelNr) && Unit.getUnit(settings.UnitType).IsFamilyUMRR_0C_11())
            {
                J2SCBox.IsChecked = false;
            }
            settings.UAT = (bool)UATBox.IsChecked;
            settings.J2SC = (bool)J2SCBox.IsChecked;
        }

        private void UATBox_CheckedChanged(object sender, EventArgs e)
        {
            // Checking UAT forces J2SC on, except on the blocked buses with a known unit type,
            // where both boxes are cleared and stored.
            if (UATBox.IsChecked.Value)
            {
                if (UnitType.Unknown != Unit.getUnit(settings.UnitType).Type)
                {
                    if (View_RALBETODownload.isCANviaEthernet(settings.CANChannelNr)
                        || (View_RALBETODownload.isCANviaRS485(settings.CANChannelNr)
                            && Unit.getUnit(settings.UnitType).IsFamilyUMRR_0C_11()))
                    {
                        J2SCBox.IsChecked = false;
                        UATBox.IsChecked = false;
                        settings.UAT = (bool)UATBox.IsChecked;
                        settings.J2SC = (bool)J2SCBox.IsChecked;
                        return;
                    }
                }

                J2SCBox.IsChecked = true;
            }
            settings.UAT = (bool)UATBox.IsChecked;
            settings.J2SC = (bool)J2SCBox.IsChecked;
        }

        private void adjustEnabledTypeSelect()
        {
            // adjustSettingsinSF runs first and may change J2SC and UAT, so both checkboxes are
            // re-synced from settings afterwards.
            settings.adjustSettingsinSF();
            J2SCBox.IsChecked = settings.J2SC;
            UATBox.IsChecked = settings.UAT;

            // With type selection inactive, every type-related control is locked.
            if (!settings.UnitTypeSelActive)
            {
                SNPage.IsEnabled = false;
                ManualPage.IsEnabled = false;
                cmbDeviceType.IsEnabled = false;
                txtSN.IsEnabled = false;
                J2SCBox.IsEnabled = false;
                UATBox.IsEnabled = false;
                return;
            }

            // Otherwise the device type stays editable, while the manual page, the serial number
            // field and both checkboxes are enabled only when entry 0 is selected.
            bool isEnabled = (cmbDeviceType.SelectedIndex == 0);

            SNPage.IsEnabled = isEnabled;
            ManualPage.IsEnabled = isEnabled;
            cmbDeviceType.IsEnabled = true;
            txtSN.IsEnabled = isEnabled;
            J2SCBox.IsEnabled = ManualPage.IsEnabled;
            UATBox.IsEnabled = ManualPage.IsEnabled;
        }

        #endregion

        internal void CheckButtons()
        {
            // The SFDeveloper run-time level disables file choice, start, cancel and all custom
            // setting controls.
            if (SettingsManager.Instance.AppSettings.ModuleManagerSettings.UserLevelRunTime == SFUserLevel.SFDeveloper)
            {
                btnChooseFile.IsEnabled = false;
                btnStartDL.IsEnabled = false;
                btnCancelDL.IsEnabled = false;
                updateCustomSettingControls(false);
                return;
            }

            btnChooseFile.IsEnabled = true;
            DownloadDevice downloadDevice = null;
            if (null != cmbDownloadDst && null != cmbDownloadDst.SelectedItem)
            {
                downloadDevice = ((KeyValuePair<string, DownloadDevice>)this.cmbDownloadDst.SelectedItem).Value;
            }

            // The manual controls are editable only when the selected destination has no device,
            // such as the dummy, or nothing is selected.
            bool isEnabled = downloadDevice == null;

            updateCustomSettingControls(isEnabled);
        }

        internal DownloadDevice getSelectedDevice()
        {
            if (SettingsManager.Instance.AppSettings.ModuleManagerSettings.UserLevelRunTime == SFUserLevel.SFDeveloper)
            {
                return null;
            }
            DownloadDevice retMe = null;
            // The combo box is read through Dispatcher.Invoke so this can be called from a worker
            // thread; Invoke blocks until the lambda has run, so retMe is set before it is
            // returned.
            Dispatcher.Invoke(new Action(() => retMe = (null == cmbDownloadDst?.SelectedItem) ? null : ((KeyValuePair<string, DownloadDevice>)this.cmbDownloadDst.SelectedItem).Value));
            return retMe;
        }

        private void updateCustomSettingControls(bool enable)
        {
            // The CAN combo also stays enabled for Unix-family unit types when the other controls
            // are locked.
            var enableCAN = enable || Unit.IsFamilyUnix(Unit.getUnitType(settings.UnitType));
            this.cmbCANNumber.IsEnabled = enableCAN;
            this.cmbDeviceNumber.IsEnabled = enable;
            this.ModeSel.IsEnabled = enable;
            this.cmbDeviceType.IsEnabled = enable;
            this.J2SCBox.IsEnabled = enable;
            this.UATBox.IsEnabled = enable;
        }

        private void commitSettings2controls()
        {
            // The order matters: the CAN list is built first, then the device values are selected
            // and validated, and only then are the CAN entries renamed for the type just selected.
            // The checkboxes are set last.
            ModuleManager.Instance.HWMonitor.SetupCANNumberComboBox(cmbCANNumber, settings.CANChannelNr);
            StringComboBoxItem.SetSelectedText(cmbDeviceNumber, settings.DeviceID);
            StringComboBoxItem.SetSelectedText(cmbDeviceType, settings.UnitType);
            cmbDeviceNumber_Validated(null, null);
            cmbDeviceType_Validated(null, null);

            adjustCANBusNumbersToType();

            UATBox.IsChecked = settings.TMIBFlashModeCommandViaUAT && View_RALBETODownload.usesUATMode(settings.DeviceID);
            J2SCBox.IsChecked = settings.J2SC;
        }

        internal void OnProgressChanged_Dialog(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                // Non-negative values are percentages; negative values report a finished block as
                // -(index + 1).
                if (e.ProgressPercentage >= 0)
                {
                    double step = this.pbDownload.Value;
                    // SetMaxTimerResolution is called when progress crosses into a new 5% step.
                    // Example: the bar is at 7 and the new value is 10, so 10/5 = 2 > 1.4 and it
                    // is called. With the bar at 11 and a new value of 13, 2 > 2.2 is false, so it
                    // is not.
                    if (e.ProgressPercentage / 5 > (step / 5))
                    {
                        DateTimeUtil.SetMaxTimerResolution();
                    }
                    this.pbDownload.Value = e.ProgressPercentage;
                    if (e.UserState != null)
                    {
                        this.tbStatus.Text = (string)e.UserState;
                    }
                    // At 5% the block list is built from the master's file, and every block starts
                    // as not sent.
                    if (e.ProgressPercentage == 5)
                    {
                        this.lvBlocks.ItemsSource = null;

                        this.Blocks.Clear();
                        foreach (DownloadBlock blk in Master.File.Blocks)
                        {
                            this.Blocks.Add(new DataBlock
                                            {
                                                StartAddress = blk.StartAddress,
                                                NumberOfBytes = blk.NumberOfBytes,
                                                Status = SMSDownload.Properties.Resources.DLBlockStatus_NotSend
                                            });
                        }

                        this.lvBlocks.ItemsSource = Blocks;
                        this.lvBlocks.Items.Refresh();
                    }
                    // At 10% the first block is marked as sending.
                    if (e.ProgressPercentage == 10 && this.Blocks.Any())
                    {
                        this.Blocks[0].Status = SMSDownload.Properties.Resources.DLBlockStatus_Sending;
                    }

                    return;
                }
                // Example: -1 maps to block 0 and -3 maps to block 2; indices outside the list are
                // ignored.
                int iUpd = e.ProgressPercentage * -1 - 1; // since index 0 is not allowed for negative values.
                if (iUpd < 0 || iUpd >= Blocks.Count)
                    return;

                // While cancellation is pending, the reported block is marked cancelled instead of
                // OK.
                if (Master.backgroundWorker.CancellationPending == true)
                {
                    Blocks[iUpd].Status = SMSDownload.Properties.Resources.DLStatus_DLCancelled;
                }
                else
                {
                    Blocks[iUpd].Status = SMSDownload.Properties.Resources.DLBlockStatus_OK;
                    // Enter next data block to "Send" status.
                    if (iUpd + 1 < Master.File.Blocks.Count)
                    {
                        Blocks[iUpd + 1].Status = SMSDownload.Properties.Resources.DLBlockStatus_Sending;
                    }
                }

            }
            catch
            {
                // Any exception during an update cancels the background download.
                Master.backgroundWorker.CancelAsync();
            }
        }
        private void OnChooseFile(object sender, EventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Multiselect = false;
            var validNames = string.Empty;

            // The file filter depends on the unit type in settings; each filter is a sequence of
            // display|pattern pairs separated by "|".
            switch (Unit.getUnitType(settings.UnitType))
            {
                case UnitType.mToutDemoECU:
                    validNames = @"S-Record (*.s19;*.s28;*.s37;*.s1;*.s2;*.s3;*.sx;*.srec;*.mot)|*.s19;*.s28;*.s37;*.s1;*.s2;*.s3;*.sx;*.srec;*.mot";
                    break;
                case UnitType.diag_dualstack:
                case UnitType.MXI32:
                case UnitType.uniSonicModusH:
                case UnitType.Isam32:
                    validNames = "Update File *.enc|*.enc";
                    break;
                case UnitType.iICU:
                case UnitType.iIDU:
                    validNames = "(Delta-) Update File *.enc|*.enc";
                    break;
                default:
                    validNames = "Download-Files|*.cbt;*.cbx;*.xml"
                                  + "|cbx-" + SMSDownload.Properties.Resources.OpenFileDlg_File + " - *.cbx|*.cbx"
                                  + "|cbt-" + SMSDownload.Properties.Resources.OpenFileDlg_File + " - *.cbt|*.cbt|"
                                  + "xml-" + SMSDownload.Properties.Resources.OpenFileDlg_File + " - *.xml|*.xml";
                    break;
            }
            openFileDialog.Filter = validNames;
            openFileDialog.DefaultExt = SMSDownload.Properties.Resources.OpenFileDlg_DefaultExt;
            // The dialog opens in the folder of the previous file, or in the process's current
            // directory when no file was chosen yet.
            if (settings.FilePath.Length != 0)
            {
                openFileDialog.InitialDirectory = Path.GetDirectoryName(settings.FilePath);
            }
            else
            {
                { openFileDialog.InitialDirectory = System.Environment.CurrentDirectory; }
            }
            bool? nullable = openFileDialog.ShowDialog();
            if (nullable.HasValue && nullable.Value)
            {
                // After OK the path is stored, then the destinations are refreshed and the file is
                // checked, in that order.
                settings.FilePath = openFileDialog.FileName;
                this.txtFileName.Text = settings.FilePath;
                UpdateDownloadDestinations?.Invoke(this, new EventArgs());
                CheckFile?.Invoke(this, new EventArgs());
            }
        }
    }
}
