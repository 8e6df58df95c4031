/*
 * Windows Forms front end for a download module: the user picks a file, a CAN channel, a device
 * number, a unit type (from a list, a serial number or the J2SC/UAT boxes) and a download
 * destination. All of these are stored in the SMSDownloadSettings object bound through the
 * Settings property. Control handlers and the settings' PropertyChanged event keep the combo
 * boxes, check boxes and settings in step, and "virtual" is stored where the CAN combo may show
 * "FTP". The View_RALBETODownload passed to Init runs the download, and onStartDL,
 * onDownloadStart, onDownloadEnd, OnProgressChanged_Dialog and btnCancelDL_Click use
 * InvokeRequired checks so they also work off the UI thread. Settings must be assigned before
 * Load, and Init must be called before the start and cancel buttons do anything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;

using SmartFrame.App;
using SmartFrame.App.Controls;
using SmartFrame.App.Manager;
using SmartFrame.App.Settings.Module.App;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.App.View;
using SmartFrame.Modules.View.RALBETODownload;


#pragma warning disable 1591

namespace SmartFrame.Modules.View.SMSDownload
{ 
    public partial class SMSDownloadForm : SmartFrameForm
    {
        /// <summary>
        /// Set by Init; the download, cancel, destination list, file parsing and progress grid all
        /// go through it, so it must be set before any of those handlers run.
        /// </summary>
        internal View_RALBETODownload Master;
        /// <summary>
        /// Text shown in cmbCANNumber instead of "virtual" when the selected unit type can use FTP;
        /// the settings always keep the "virtual" form.
        /// </summary>
        internal const string CANFTP = "FTP";

        #region Csv GridControl Eventhandling

        /// <summary>
        /// Signature used to re-run the bool UI methods on the grid's thread through Invoke;
        /// btnCancelDL_Click also uses it to BeginInvoke Master.CancelDL.
        /// </summary>
        internal delegate bool StartDLInvoked();

        #endregion Csv GridControl Eventhandling

        private SMSDownloadSettings settings;

        /// <summary>
        /// Setting this rebinds the form to a new SMSDownloadSettings instance; the value is cast
        /// directly, so any other type throws InvalidCastException.
        /// </summary>
        public object Settings
        {
            get { return settings; }
            set
            {
                // Detaches the previous instance first, so an old settings object no longer drives
                // this form after being replaced.
                if (settings != null)
                {
                    settings.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(settings_PropertyChanged);
                    settings.ResetDataBindings(this);
                }

                settings = (SMSDownloadSettings)value;
                settings.SetDataBindings(this);

                // The CAN combo is rebuilt with the stored channel selected before the device
                // combos are filled.
                ModuleManager.Instance.HWMonitor.SetupCANNumberComboBox(cmbCANNumber, settings.CANChannelNr);

                // The DropDown handlers fill the device number and type lists. This must happen
                // before the stored texts are selected below, or there would be no items to match.
                cmbDeviceNumber_DropDown(null, null);
                cmbDeviceType_DropDown(null, null);

                HelperMethods.Instance.SetSelectedComboBoxText(cmbDeviceNumber, settings.DeviceID);
                HelperMethods.Instance.SetSelectedComboBoxText(cmbDeviceType, settings.UnitType);

                // The Validated handlers map the combo texts back onto list items and write the
                // normalised DeviceID and UnitType into settings.
                cmbDeviceNumber_Validated(null, null);
                cmbDeviceType_Validated(null, null);

                // UAT is only shown checked when the stored flag is set and usesUATMode accepts
                // the stored device ID.
                UATBox.Checked = settings.TMIBFlashModeCommandViaUAT && View_RALBETODownload.usesUATMode(settings.DeviceID);
                J2SCBox.Checked = settings.J2SC;

                adjustEnabledTypeSelect();

                adjustCANBusNumbersToType();

                // Subscribed only after all the setup above, so the settings writes made during
                // setup do not re-enter settings_PropertyChanged.
                settings.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(settings_PropertyChanged);
            }
        }

        #region PropertyChanged fron settings

        /// <summary>
        /// Reacts to only two properties. A change of TMIBFlashModeCommandViaUAT re-evaluates the
        /// UAT box, and a change of UnitTypeSelActive re-runs the enable and tab logic. All other
        /// property changes are ignored here.
        /// </summary>
        private void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //if UAT has changed to true in settings then device allows TMIBModeViaUAT and we want to set this also to true in commitSettings2Controls
            if ("TMIBFlashModeCommandViaUAT" == e.PropertyName)
            {
                if (this.cmbDeviceType.SelectedIndex != 0) //not possible to select either J2SC or UAT if cmbDeviceType is set to "(unknown)"; other possibility would be to reset TMIBFlashModeCommandViaUAT in init settings
                {
                    UATBox.Checked = settings.TMIBFlashModeCommandViaUAT && View_RALBETODownload.usesUATMode(settings.DeviceID);
                }
            }
            else if ("UnitTypeSelActive" == e.PropertyName)
            {
                adjustEnabledTypeSelect();
            }
        }

        #endregion PropertyChanged fron settings

        /// <summary>
        /// Brand.InitializeHook runs before InitializeComponent, so it is in place before the
        /// designer code reads Properties.Resources.
        /// </summary>
        public SMSDownloadForm()
        {
            SmartFrame.App.Properties.Brand.InitializeHook("SmartFrame.Modules.View.SMSDownload.Properties.Resources", System.Reflection.Assembly.GetExecutingAssembly());
            InitializeComponent();

            // settings has not been assigned yet at this point, so the title comes from the
            // ModuleName resource.
            this.Text = SmartFrame.App.Properties.Brand.Translate(this.settings != null ? this.settings.Name : Properties.Resources.ModuleName);

            //locale
            btnChooseFile.Text = Properties.Resources.btnChooseFile;
            lblDevice.Text = Properties.Resources.lblDevice;
            lblCAN.Text = Properties.Resources.lblCAN;
            SensorPage.Text = Properties.Resources.SensorPageText;
            SNPage.Text = Properties.Resources.SNPageText;
            ManualPage.Text = Properties.Resources.ManualPageText;
            SensorPage.ToolTipText = Properties.Resources.SensorPageToolTipText;
            SNPage.ToolTipText = Properties.Resources.SNPageToolTipText;
            ManualPage.ToolTipText = Properties.Resources.ManualPageToolTipText;
            // Overrides the designer's Visible = false. onNeedUpdate only refreshes destinations
            // while lblDownloadDst is visible.
            lblDownloadDst.Visible = true;
            cbbDownloadDst.Visible = true;
        }

        /// <summary>
        /// Runs after OnLoad has already refreshed the destination list. It reads
        /// settings.FilePath, so Settings must have been assigned before the form loads.
        /// </summary>
        private void SMSDownloadForm_Load(object sender, EventArgs e)
        {
            gridDataBlocks.SetColumn(0, Properties.Resources.Table_Header_Adress, DataGridViewAutoSizeColumnMode.Fill);
            gridDataBlocks.SetColumn(1, Properties.Resources.Table_Header_NrBytes, DataGridViewAutoSizeColumnMode.Fill);
            gridDataBlocks.SetColumn(2, Properties.Resources.Table_Header_Status, DataGridViewAutoSizeColumnMode.Fill);

            txtFileName.Text = settings.FilePath;

            // Subscribe to an event a can bus is freed
            if (ModuleManager.Instance.HWMonitor != null)
            {
                // Keeps the CAN combo in step whenever the hardware monitor reports changed bus
                // numbers.
                ModuleManager.Instance.HWMonitor.CANBusNumbersChanged += HWMonitor_CANBusNumbersChanged;
            }

            // connect to CAN-Bus as configured
            HWMonitor_CANBusNumbersChanged(this, EventArgs.Empty);

            try
            {
                Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

                lblVersion.Text = "V" + version.Major + "." + version.Minor;
            }
            catch
            { }
        }

        private void SMSDownloadForm_Shown(object sender, EventArgs e)
        {
            // Cancel starts disabled; onDownloadStart enables it and onDownloadEnd disables it
            // again.
            btnCancelDL.Enabled = false;

            this.Refresh();
            this.PerformLayout();
        }

        /// <summary>
        /// Wires the start and cancel buttons and this form's own destination and check-file
        /// events. Until Init is called, those buttons do nothing and raising the events has no
        /// handler.
        /// </summary>
        internal void Init(View_RALBETODownload master)
        {
            Master = master;
            btnStartDL.Click += new EventHandler(btnStartDL_Click);
            btnCancelDL.Click += new EventHandler(btnCancelDL_Click);
            this.UpdateDownloadDestinations += onUpdateDownloadDst;
            this.CheckFile += onCheckFile;
        }

        /// <summary>
        /// Undoes every subscription made by Init. Removing a freshly built delegate works because
        /// delegates compare equal by target and method.
        /// </summary>
        internal void Deinit()
        {
            if (btnStartDL != null)
            {
                btnStartDL.Click -= new EventHandler(btnStartDL_Click);
            }

            if (btnCancelDL != null)
            {
                btnCancelDL.Click -= new EventHandler(btnCancelDL_Click);
            }

            UpdateDownloadDestinations -= onUpdateDownloadDst;
            CheckFile -= onCheckFile;
        }

        /// <summary>
        /// Handle any changes of the progress bars
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal void OnProgressChanged_Dialog(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            // Progress values from 0 upward are percentages with milestones. A negative value -n
            // reports that block n (counting from 1) has finished. For example, -2 marks grid row
            // 1 OK and row 2 as sending, but only if a third block exists.
            try
            {
                if (e.ProgressPercentage >= 0)
                {
                    // Fires only when the value moves into a higher bucket of five. For example,
                    // from 7 to 10 compares 2 > 1 and fires, while from 10 to 12 compares 2 > 2
                    // and does not.
                    if (e.ProgressPercentage / 5 > progressBar1.Value / 5)
                    {
                        SmartFrame.Basic.DateTimeUtil.SetMaxTimerResolution();
                    }

                    progressBar1.Value = e.ProgressPercentage;

                    if (e.UserState != null)
                    {
                        lblStatus.Text = (string)e.UserState;
                    }

                    // At 5% the grid is filled with one row per block of Master.File.Blocks: the
                    // start address in hex, the byte count and "not sent".
                    if (e.ProgressPercentage == 5)
                    {
                        int iRow = 0;
                        foreach (var block in Master.File.Blocks)
                        {
                            gridDataBlocks.SetCellValue(iRow, 0, "0x" + block.StartAddress.ToString("X"));
                            gridDataBlocks.SetCellValue(iRow, 1, block.NumberOfBytes);
                            gridDataBlocks.SetCellValue(iRow, 2, Properties.Resources.DLBlockStatus_NotSend);
                            iRow++;
                        }
                    }
                    // At 10% the first block is marked as being sent.
                    if (e.ProgressPercentage == 10)
                    {
                        gridDataBlocks.SetCellValue(0, 2, Properties.Resources.DLBlockStatus_Sending);
                    }
                }
                else
                {
                    // While a cancel is pending, the reported block is marked cancelled instead of
                    // OK, and the next block is not marked as sending.
                    if (Master.backgroundWorker.CancellationPending)
                    {
                        gridDataBlocks.SetCellValue((e.ProgressPercentage * -1) - 1, 2, Properties.Resources.DLStatus_DLCancelled);
                    }
                    else
                    {
                        gridDataBlocks.SetCellValue((e.ProgressPercentage * -1) - 1, 2, Properties.Resources.DLBlockStatus_OK);

                        // With n = -ProgressPercentage, row n is the next block. It exists only
                        // while n + 1 is at most the block count, so after the last block nothing
                        // is marked sending.
                        if (((e.ProgressPercentage * -1) + 1) <= Master.File.Blocks.Count)
                        {
                            gridDataBlocks.SetCellValue((e.ProgressPercentage * -1) + 1 - 1, 2, Properties.Resources.DLBlockStatus_Sending);
                        }
                    }
                }

                // reset description painting after download is completed
                if (e.ProgressPercentage == 0)
                {
                    // A value of exactly 0 is taken as the end of a download and restores the
                    // start button text.
                    btnStartDL.Text = Properties.Resources.Start_Download;
                }
            }
            catch (Exception ex)
            {
                // Any failure while updating the display cancels the worker and reports the error
                // once. If a cancel is already pending, nothing is reported again.
                if (Master.backgroundWorker.CancellationPending == false)
                {
                    Master.backgroundWorker.CancelAsync();
                    btnCancelDL_Click(null, null);

                    ErrorManager.Exception(ex, Properties.Resources.DLStatus_DLFailed);
                }

                // The return still runs the finally block, so the grid's update is always ended.
                return;
            }
            finally
            {
                // EndUpdate is marshalled onto the grid's thread when this handler runs off the UI
                // thread.
                if (gridDataBlocks.InvokeRequired)
                {
                    gridDataBlocks.Invoke(new Action(() => gridDataBlocks.EndUpdate()));
                }
                else
                {
                    gridDataBlocks.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Prepares the form for a new download and returns false to block it. Off the UI thread it
        /// re-runs itself through Invoke and returns that result.
        /// </summary>
        internal bool onStartDL()
        {
            // still needs an invoke as we are setting gridDataBlocks' properties directly which have invoking problems
            if (gridDataBlocks.InvokeRequired)
            {
                StartDLInvoked d = new StartDLInvoked(onStartDL);
                return (bool)gridDataBlocks.Invoke(d, new object[] { });
            }

            // make sure that the right data 
            if (this.cbbDownloadDst.SelectedItem != null)
            {
                // The selected destination is saved, the list is rebuilt, and the new selection is
                // compared with the saved one. If either the Key or the DeviceID differs, the
                // device behind the selection changed and the start is refused.
                var save = (KeyValuePair<string, DownloadDevice>)this.cbbDownloadDst.SelectedItem;
                this.onUpdateDownloadDst(null, null);
                var updt = (KeyValuePair<string, DownloadDevice>)this.cbbDownloadDst.SelectedItem;
                // An error is raised when either the key or the device ID differs.
                if ((save.Value?.Key != updt.Value?.Key) || (save.Value?.DeviceID != updt.Value?.DeviceID))
                {
                    ErrorManager.Error(Properties.Resources.str_SelectedDeviceChanged);
                    return false;
                }
            }

            // The grid is emptied so OnProgressChanged_Dialog can refill it at 5%.
            gridDataBlocks.ClearCells();
            gridDataBlocks.EndUpdate();

            return true;
        }

        /// <summary>
        /// Locks the start button and enables cancel for the running download. It marshals like
        /// onStartDL and always returns true.
        /// </summary>
        internal bool onDownloadStart()
        {
            // still needs an invoke as we are setting gridDataBlocks' properties directly which have invoking problems
            if (gridDataBlocks.InvokeRequired)
            {
                StartDLInvoked d = new StartDLInvoked(onDownloadStart);
                return (bool)gridDataBlocks.Invoke(d, new object[] { });
            }

            btnStartDL.Enabled = false;
            this.btnCancelDL.Enabled = true;

            return true;
        }

        /// <summary>
        /// Counterpart of onDownloadStart that re-enables start and disables cancel.
        /// </summary>
        internal bool onDownloadEnd()
        {
            // still needs an invoke as we are setting gridDataBlocks' properties directly which have invoking problems
            if (gridDataBlocks.InvokeRequired)
            {
                StartDLInvoked d = new StartDLInvoked(onDownloadEnd);
                return (bool)gridDataBlocks.Invoke(d, new object[] { });
            }

            btnStartDL.Enabled = true;
            btnCancelDL.Enabled = false;

            return true;
        }

        private void btnStartDL_Click(object sender, EventArgs e)
        {
            Master.CheckAndStartDL();
        }

        /// <summary>
        /// The optional parameters let other code call this without arguments, as the progress
        /// error path does.
        /// </summary>
        private void btnCancelDL_Click(object sender = null, EventArgs e = null)
        {
            // it might be called in the middle of a DL with a worker thread we need to invoke in this case
            if (gridDataBlocks.InvokeRequired)
            {
                // BeginInvoke only queues the cancel, so a worker thread is not blocked while the
                // UI thread runs it.
                gridDataBlocks.BeginInvoke(new StartDLInvoked(Master.CancelDL));
            }
            else
            {
                Master.CancelDL();
            }
        }


        /// <summary>
        /// Raised by onNeedUpdate; Init attaches onUpdateDownloadDst.
        /// </summary>
        public event EventHandler UpdateDownloadDestinations;
        /// <summary>
        /// Raised after a file is chosen; Init attaches onCheckFile.
        /// </summary>
        public event EventHandler CheckFile;

        /// <summary>
        /// Fetches destinations from Master and rebuilds the combo. The handler detaches itself
        /// while it runs, so a re-raise of UpdateDownloadDestinations does not re-enter it. It
        /// re-attaches in finally, even when fetching fails. Failures are swallowed, and a null
        /// list leaves the combo unchanged.
        /// </summary>
        private void onUpdateDownloadDst(object sender, EventArgs e)
        {
            try
            {
                UpdateDownloadDestinations -= onUpdateDownloadDst;
                Dictionary<string, DownloadDevice> destList = Master.getListOfDestinations();
                if (destList != null)
                {
                    updatebDownloadDst(destList);
                }
            }
            catch
            {

            }
            finally
            {
                UpdateDownloadDestinations += onUpdateDownloadDst;
            }
        }

        /// <summary>
        /// A null parser result skips Verify and yields an empty string. An empty or whitespace
        /// result counts as success, and anything else is shown as an error.
        /// </summary>
        private void onCheckFile(object sender, EventArgs e)
        {
            // return null, if parsing the file is not needed or there is no parser. return a empty string on success
            string parsingResult = Master.ParseFile()?.Verify() ?? string.Empty;

            if (!string.IsNullOrWhiteSpace(parsingResult))
            {
                ErrorManager.Error(parsingResult);
            }
        }

        /// <summary>
        /// Only raises UpdateDownloadDestinations while the destination label is visible; a null
        /// handler list makes the raise a no-op.
        /// </summary>
        private void onNeedUpdate(object sender, EventArgs e)
        {
            if (lblDownloadDst == null || !lblDownloadDst.Visible)
            {
                return;
            }
            UpdateDownloadDestinations?.Invoke(this, new EventArgs());
        }

        private void cbbDownloadDst_DropDown(object sender, EventArgs e)
        {
            onNeedUpdate(null, null);
        }

        /// <summary>
        /// The destination list is refreshed before base.OnLoad raises Load, so
        /// SMSDownloadForm_Load already sees it. Exceptions from the refresh are swallowed so
        /// loading continues.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            try
            {
                onNeedUpdate(null, null);
            }
            catch
            { }

            base.OnLoad(e);
        }

        /// <summary>
        /// Rebuilds the destination combo and tries to keep the previous choice. Index 0 always
        /// holds DummyDownloadDestination, followed by one Key/DownloadDevice pair per dictionary
        /// entry, displayed by Key.
        /// </summary>
        internal void updatebDownloadDst(Dictionary<string, DownloadDevice> dstList)
        {
            // With no selection, EmptyDownloadDevice stands in as the previous choice.
            var oldSelection = cbbDownloadDst.SelectedItem != null ? (KeyValuePair<string, DownloadDevice>)cbbDownloadDst.SelectedItem : DownloadDevice.EmptyDownloadDevice;
            cbbDownloadDst.Items.Clear();
            cbbDownloadDst.Items.Add(DownloadDevice.DummyDownloadDestination);
            if (dstList.Count > 0)
            {
                foreach (var key in dstList.Keys)
                {
                    cbbDownloadDst.Items.Add(new KeyValuePair<string, DownloadDevice>(key, dstList[key]));
                }
            }
            cbbDownloadDst.DisplayMember = "Key";
            cbbDownloadDst.ValueMember = "Value";


            // The previous choice is kept when it was the dummy entry, or when an entry with the
            // same Key and DeviceID still exists. A null device matches on -1.
            var dstSel = -1;
            if (oldSelection.Equals(DownloadDevice.DummyDownloadDestination))
            {
                dstSel = 0;
            }
            else
            {
                dstSel = GetIndexOfDownloadDeviceByKey(oldSelection.Value?.Key ?? -1, oldSelection.Value?.DeviceID ?? -1);
            }
            if (dstSel < 0)
            {
                // If the previous choice is gone, the first real destination is chosen, or the
                // dummy entry when the list holds no real destinations. For example, with two new
                // entries the index is 1. Changing SelectedIndex raises SelectedValueChanged, so
                // lbDownloadDst_SelectedValueChanged rewrites settings.
                dstSel = cbbDownloadDst.Items.Count > 1 ? 1 : 0;
            }
            cbbDownloadDst.SelectedIndex = dstSel;

            Master?.EnsureHWProxies(null); // single argument is Download File (not source path!)
        }

        /// <summary>
        /// Linear search for an entry matching both Key and DeviceID. Items that are not pairs,
        /// such as other entries, are skipped. With no match it returns EmptyDownloadDevice.
        /// </summary>
        private KeyValuePair<string, DownloadDevice> GetDownloadDeviceByKey(int key, int deviceID)
        {
            foreach (var item in cbbDownloadDst.Items)
            {
                if (item is KeyValuePair<string, DownloadDevice>)
                {
                    var p = (KeyValuePair<string, DownloadDevice>)item;
                    if (p.Value?.Key == key)
                    {
                        if (p.Value?.DeviceID == deviceID)
                        {
                            return p;
                        }
                    }
                }
            }
            return DownloadDevice.EmptyDownloadDevice;
        }

        private int GetIndexOfDownloadDeviceByKey(int key, int deviceID)
        {
            var dev = GetDownloadDeviceByKey(key, deviceID);
            // IndexOf compares the pairs with Equals, so this returns -1 unless an equal entry is
            // in the list.
            return cbbDownloadDst.Items.IndexOf(dev);
        }


        /// <summary>
        /// Copies the chosen destination into settings, then realigns the controls and buttons.
        /// Only Key/DownloadDevice pairs are handled.
        /// </summary>
        private void lbDownloadDst_SelectedValueChanged(object sender, EventArgs e)
        {
            ComboBox cbo = sender as ComboBox;

            if (cbo.SelectedItem is KeyValuePair<string, DownloadDevice>)
            {
                var val = (KeyValuePair<string, DownloadDevice>)cbo.SelectedItem;
                DownloadDevice ds = val.Value;
                if (ds != null)
                {
                    // Parameter requests are allowed for a real device, unless its download type
                    // turns out to be File below.
                    this.settings.IsParameterRequestAllowed = true;
                    this.settings.DeviceID = ds.DeviceID.ToString();
                    this.settings.UnitType = ds.UnitType.ToString();
                    // J2SC is set exactly when the device communicates via SPIDER; the address is
                    // only overwritten when the device supplies one.
                    this.settings.J2SC = (ds.CommunicationType == CommunicationType.SPIDER);
                    if (null != ds.serverAddress)
                    {
                        this.settings.DeviceAddress = ds.serverAddress;
                    }
                    // UAT is turned off when the unit type is known and the CAN channel is either
                    // Ethernet, or RS485 with a unit of the UMRR_0C_11 family. In every other case
                    // it is turned on.
                    if ((Unit.getUnit(this.settings.UnitType).Type != UnitType.Unknown)
                        && (View_RALBETODownload.isCANviaEthernet(settings.CANChannelNr) || (View_RALBETODownload.isCANviaRS485(settings.CANChannelNr) && Unit.getUnit(settings.UnitType).IsFamilyUMRR_0C_11()))
                        )
                    {
                        this.settings.UAT = false;
                    }
                    else
                    {
                        this.settings.UAT = true;
                    }

                    // Pushes the new settings into the combos before the CAN choice below is
                    // derived, because that choice reads cmbDeviceType and cmbCANNumber.
                    commitSettings2controls();

                    // TMDS_UNIX can only use FTP, so "virtual" is stored. Unix-family types keep
                    // the current combo entry in its generic form, and other types take the
                    // device's bus number.
                    if (isOnlyFTPPossible())
                    {
                        settings.CANSelectedItem = "virtual";
                    }
                    else
                    {
                        settings.CANSelectedItem = Unit.IsFamilyUnix(ds.UnitType) ? adjustCANNumberToGeneric((string)cmbCANNumber.SelectedItem) : SmartFrame.Basic.CommunicationUtils.CANNumberString(ds.BusNr);
                    }

                    // CANChannelNr is always derived from CANSelectedItem, so both stay
                    // consistent.
                    settings.CANChannelNr = HelperMethods.Instance.GetCANNumberString(settings.CANSelectedItem);

                    // HACK: this suppresses reading parameters when SMSDownload (component) is called with Spider bootload file
                    if (ds.DownloadType == SmartFrame.Basic.Download.DownloadDeviceType.File)
                    {
                        this.settings.IsParameterRequestAllowed = false;
                    }
                }
                else
                {
                    // A null device (the dummy entry) forbids parameter requests and, for
                    // TMDS_UNIX, forces the "virtual" channel.
                    settings.IsParameterRequestAllowed = false;
                    // set FTP allowed
                    if (isOnlyFTPPossible())
                    {
                        settings.CANSelectedItem = "virtual";
                        settings.CANChannelNr = HelperMethods.Instance.GetCANNumberString(settings.CANSelectedItem);
                    }
                }
                this.CheckButtons();
            }
        }

        /// <summary>
        /// Returns the combo's own Items collection. After updatebDownloadDst has run, index 0 is
        /// the dummy entry.
        /// </summary>
        internal System.Collections.ICollection getDestinationObjects()
        {
            return cbbDownloadDst.Items;
        }

        /// <summary>If the virtual FTP CAN is selected and the unit is a Unix device, convert it to FTP.
        /// </summary>
        private string adjustCANNumberToType(string strCAN)
        {
            // For example, "virtual" becomes "FTP" for a Unix or ComHub type but stays "virtual"
            // for other types. Any other text is returned unchanged.
            return isFTPPossible() && "virtual".Equals(strCAN) ? CANFTP : strCAN;
        }

        /// <summary>If the virtual FTP CAN is selected, convert it to virtual.
        /// </summary>
        private string adjustCANNumberToGeneric(string strCAN)
        {
            // Inverse of adjustCANNumberToType: "FTP" becomes "virtual", and anything else is
            // unchanged.
            return CANFTP.Equals(strCAN) ? "virtual" : strCAN;
        }

        /// <summary>Adjust the virtual FTP CAN if necessary to the new type.
        /// </summary>
        private void adjustCANBusNumbersToType()
        {
            // Adjust FTP item
            int iUpdateInvalidation = -1;
            // Each entry is first turned generic and then typed, so an "FTP" entry left over from
            // an earlier type becomes "virtual" again when the current type cannot use FTP. The
            // index of the last entry that changed is remembered.
            for (int i = 0; i < cmbCANNumber.Items.Count; i++)
            {
                //Remove "FTP" first if necessary
                string newNr = adjustCANNumberToType(adjustCANNumberToGeneric((string)cmbCANNumber.Items[i]));
                if (!newNr.Equals((string)cmbCANNumber.Items[i]))
                {
                    cmbCANNumber.Items[i] = newNr;
                    iUpdateInvalidation = i;
                }
            }
            // For TMDS_UNIX the FTP entry is selected. For other types only the selected entry is
            // renamed where needed.
            if (isOnlyFTPPossible())
            {
                adjustCANBusNumbersToFTPonly();
            }
            else
            {
                //Remove FTP from combo box controller (and value if it is in when not FTP)
                string selNr = adjustCANNumberToType(adjustCANNumberToGeneric((string)cmbCANNumber.SelectedItem));
                if (!selNr.Equals((string)cmbCANNumber.SelectedItem))
                {
                    cmbCANNumber.SelectedItem = selNr;
                    cmbCANNumber.Text = selNr;
                }
                // Renaming the selected item in place does not redraw the closed combo, so it is
                // invalidated.
                if (cmbCANNumber.SelectedIndex == iUpdateInvalidation) // force update of combo box for correct "FTP"
                {
                    cmbCANNumber.Invalidate();
                }

            }
        }

        /// <summary>
        /// Selects the entry whose text is "FTP" unless the selection already normalises to it. If
        /// several match, the last one wins.
        /// </summary>
        private void adjustCANBusNumbersToFTPonly()
        {
            if (adjustCANNumberToType(adjustCANNumberToGeneric((string)cmbCANNumber.SelectedItem)) != CANFTP)
            {
                for (int i = 0; i < cmbCANNumber.Items.Count; i++)
                {
                    if (cmbCANNumber.Items[i].ToString() == CANFTP)
                    {
                        cmbCANNumber.SelectedIndex = i;
                        cmbCANNumber.Invalidate(); // force update of combo box for correct "FTP"
                    }
                }
            }
        }

        /// <summary>
        /// Handles the monitor's bus number change and the first call from Load. The current
        /// selection is captured in generic form before SetupCANNumberComboBox rebuilds the list,
        /// then written back as CANSelectedItem.
        /// </summary>
        private void HWMonitor_CANBusNumbersChanged(object sender, EventArgs e)
        {
            // Remember current selection
            string curNr = adjustCANNumberToGeneric(HelperMethods.Instance.GetCANNumberString((string)cmbCANNumber.SelectedItem));

            // Update items and restore the previous selection.
            ModuleManager.Instance.HWMonitor.SetupCANNumberComboBox(cmbCANNumber, curNr);
            this.settings.CANSelectedItem = curNr;

            adjustEnabledTypeSelect();

            adjustCANBusNumbersToType();
        }

        /// <summary>
        /// Before the list opens, it is rebuilt from settings.CANChannelNr and normalised for the
        /// unit type. The entry selected before is restored only if its typed form is still in the
        /// list.
        /// </summary>
        private void cmbCANNumber_DropDown(object sender, System.EventArgs e)
        {
            // Remember current selection
            string curNr = adjustCANNumberToGeneric((string)cmbCANNumber.SelectedItem);

            // Update items and restore the previous selection.
            ModuleManager.Instance.HWMonitor.SetupCANNumberComboBox(cmbCANNumber, settings.CANChannelNr);

            // Remove "FTP" (and also it as value if necessary)
            adjustCANBusNumbersToType();

            // Restore (also with FTP if necessary)
            string selNr = adjustCANNumberToType(curNr);
            if (cmbCANNumber.Items.Contains(selNr))
            {
                cmbCANNumber.SelectedItem = selNr;
            }

            cmbCANNumber.BackColor = Color.White;
            HelperMethods.AutoDropDownWidth(cmbCANNumber);
        }

        /// <summary>
        /// The generic form is stored, so an "FTP" choice is saved as "virtual".
        /// </summary>
        private void cmbCANNumber_SelectionChangeCommitted(object sender, System.EventArgs e)
        {
            this.settings.CANSelectedItem = adjustCANNumberToGeneric((string)cmbCANNumber.SelectedItem);
            this.settings.CANChannelNr = HelperMethods.Instance.GetCANNumberString(adjustCANNumberToGeneric((string)cmbCANNumber.SelectedItem));
            adjustEnabledTypeSelect();
        }

        private void cmbDeviceNumber_SelectionChangeCommitted(object sender, System.EventArgs e)
        {
            this.settings.DeviceID = (string)this.cmbDeviceNumber.SelectedItem;
        }

        /// <summary>
        /// Matches typed text to a list item by the number ParseUtil.getNo extracts from each. The
        /// first item with the same number is selected and stored as DeviceID. With no match, the
        /// bare number is stored and the selection is cleared.
        /// </summary>
        private void cmbDeviceNumber_Validated(object sender, System.EventArgs e)
        {
            for (int i = 0; i < this.cmbDeviceNumber.Items.Count; ++i)
            {
                var item = this.cmbDeviceNumber.Items[i].ToString();
                if (SmartFrame.Basic.ParseUtil.getNo(this.cmbDeviceNumber.Text) == SmartFrame.Basic.ParseUtil.getNo(item))
                {
                    this.settings.DeviceID = item;
                    this.cmbDeviceNumber.SelectedIndex = i;
                    return;
                }
            }
            this.settings.DeviceID = SmartFrame.Basic.ParseUtil.getNo(cmbDeviceNumber.Text).ToString();
            this.cmbDeviceNumber.SelectedIndex = -1;
        }

        /// <summary>
        /// The list is refilled on every opening, so it follows the current TMConfiguratorDetected
        /// setting.
        /// </summary>
        private void cmbDeviceNumber_DropDown(object sender, System.EventArgs e)
        {
            Unit.propagateAllDevIDs(cmbDeviceNumber, SettingsManager.Instance.AppSettings.ModuleManagerSettings.TMConfiguratorDetected);
            ComboBox cbo = sender as ComboBox;
            if (cbo != null)
            {
                HelperMethods.AutoDropDownWidth(cbo);
            }
        }

        /// <summary>
        /// Items whose device ID the current unit type does not accept get the palette's invalid
        /// brushes. The item equal to the current text is drawn bold.
        /// </summary>
        private void cmbDeviceNumber_DrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e)
        {
            bool valid = Unit.getUnit(this.cmbDeviceType.Text).isValidDeviceID(SmartFrame.Basic.ParseUtil.getNo(this.cmbDeviceNumber.Items[e.Index].ToString()));
            bool selected = (e.State & DrawItemState.Selected) != 0;
            bool selectedValue = (this.cmbDeviceNumber.Items[e.Index].ToString() == this.cmbDeviceNumber.Text);

            e.Graphics.FillRectangle(Palette.cmbItemBackgroundBrush(valid, selected), e.Bounds);
            e.Graphics.DrawString(this.cmbDeviceNumber.Items[e.Index].ToString(), selectedValue ? new Font(e.Font, FontStyle.Bold) : e.Font, Palette.cmbItemTextBrush(valid, selected), e.Bounds.X, e.Bounds.Y);
        }

        /// <summary>
        /// When the stored device ID is not valid for the selected type, and the type combo is
        /// editable, this picks a matching type. The search starts at index 1 to skip the unknown
        /// entry at index 0. If no type accepts the ID, it falls back to the unknown type.
        /// </summary>
        private void cmbDeviceNumber_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            try
            {
                Unit type = Unit.getUnit(this.cmbDeviceType.Text);
                if (!type.isValidDeviceID(SmartFrame.Basic.ParseUtil.getNo(this.settings.DeviceID)) && this.cmbDeviceType.Enabled)
                {
                    for (int i = 1; i < this.cmbDeviceType.Items.Count; ++i)
                    {
                        type = Unit.getUnit(this.cmbDeviceType.Items[i].ToString());
                        if (type.isValidDeviceID(SmartFrame.Basic.ParseUtil.getNo(this.settings.DeviceID)))
                        {
                            this.cmbDeviceType.Text = type.Name;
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
                // If we got a invalid device type than don't check the connectors!
                if (this.cmbDeviceType.SelectedIndex != 0)
                {
                    // J2SC is checked unless the channel is Ethernet, or RS485 with a UMRR_0C_11
                    // unit. Both boxes' CheckedChanged handlers then write settings, before
                    // adjustEnabledTypeSelect reloads the boxes from settings.
                    this.J2SCBox.Checked = (!View_RALBETODownload.isCANviaEthernet(settings.CANChannelNr)) && ((!View_RALBETODownload.isCANviaRS485(settings.CANChannelNr)) || !Unit.getUnit(settings.UnitType).IsFamilyUMRR_0C_11());
                    this.UATBox.Checked = this.settings.TMIBFlashModeCommandViaUAT && View_RALBETODownload.usesUATMode(this.settings.DeviceID);
                }
                adjustEnabledTypeSelect();
            }
        }



        private bool isTypeSelected(UnitType type)
        {
            return type == Unit.getUnitType(this.cmbDeviceType.Text);
        }

        private bool isFTPPossible()
        {
            return Unit.IsFamilyUnix(Unit.getUnitType(this.cmbDeviceType.Text)) || Unit.IsFamilyComHub(Unit.getUnitType(this.cmbDeviceType.Text));
        }

        /// <summary>
        /// Only TMDS_UNIX counts as FTP-only, while isFTPPossible also accepts the wider Unix and
        /// ComHub families.
        /// </summary>
        private bool isOnlyFTPPossible()
        {
            return (isTypeSelected(UnitType.TMDS_UNIX));
        }

        private void cmbDeviceType_SelectionChangedCommitted(object sender, System.EventArgs e)
        {
            this.settings.UnitType = (string)this.cmbDeviceType.SelectedItem;
        }

        /// <summary>
        /// Finds the first list item whose Unit equals the unit of the typed text, then stores that
        /// item's text and selects it. For a known type, txtSN is reset to the type name plus
        /// SN_Postfix unless it already starts with that name. With no match, nothing changes.
        /// </summary>
        private void cmbDeviceType_Validated(object sender, System.EventArgs e)
        {
            Unit type = Unit.getUnit(this.cmbDeviceType.Text);
            for (int i = 0; i < this.cmbDeviceType.Items.Count; ++i)
            {
                string item = this.cmbDeviceType.Items[i].ToString();
                if (Unit.getUnit(item) == type)
                {
                    this.settings.UnitType = item;
                    this.cmbDeviceType.Text = this.settings.UnitType;
                    this.cmbDeviceType.SelectedIndex = i;
                    if ((i != 0) && (!this.txtSN.Text.StartsWith(type.Name)))
                    {
                        this.txtSN.Text = type.Name + Unit.SN_Postfix;
                    }
                    return;
                }
            }
        }


        /// <summary>
        /// The list is refilled from all unit types and some entries are then removed, so those
        /// types cannot be picked here.
        /// </summary>
        private void cmbDeviceType_DropDown(object sender, System.EventArgs e)
        {
            Unit.propagateUnitTypes(this.cmbDeviceType);

            if (SettingsManager.Instance.AppSettings.ModuleManagerSettings.TMConfiguratorDetected)
            {
                this.cmbDeviceType.Items.Remove(Unit.getUnit(UnitType.TMDS_MAS_ROUTER_250K).Name);        // with COM-Konfigurator (non MaxSIM) this device is a equvivalent to the TMDS_MAS_ROUTER_500K
            }

            this.cmbDeviceType.Items.Remove(Unit.getUnit(UnitType.TMDS_EMW).Name);            // EMW - MaxSIM special
            this.cmbDeviceType.Items.Remove(Unit.getUnit(UnitType.SPIDER_BASIC).Name);        // Spider Basic (UNIX) - MaxSIM special

            ComboBox cbo = sender as ComboBox;
            if (cbo != null)
            {
                HelperMethods.AutoDropDownWidth(cbo);
            }
        }

        /// <summary>
        /// An item is drawn as invalid when its unit does not accept the stored device ID. It is
        /// drawn bold when the current text starts with the item text.
        /// </summary>
        private void cmbDeviceType_DrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e)
        {
            bool valid = Unit.getUnit(this.cmbDeviceType.Items[e.Index].ToString()).isValidDeviceID(SmartFrame.Basic.ParseUtil.getNo(this.settings.DeviceID));
            bool selected = (e.State & DrawItemState.Selected) != 0;
            bool selectedValue = this.cmbDeviceType.Text.StartsWith(this.cmbDeviceType.Items[e.Index].ToString());

            e.Graphics.FillRectangle(Palette.cmbItemBackgroundBrush(valid, selected), e.Bounds);
            e.Graphics.DrawString(this.cmbDeviceType.Items[e.Index].ToString(), selectedValue ? new Font(e.Font, FontStyle.Bold) : e.Font, Palette.cmbItemTextBrush(valid, selected), e.Bounds.X, e.Bounds.Y);
        }

        /// <summary>
        /// Choosing the unknown entry at index 0 clears the serial number. Choosing a known type
        /// whose ID range excludes the stored device ID switches the device number to the type's
        /// first valid ID, ValidIDs[0].
        /// </summary>
        private void cmbDeviceType_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (this.cmbDeviceType.SelectedIndex == 0)
            {
                txtSN.Text = String.Empty;
            }
            else
            {
                Unit type = Unit.getUnit(this.cmbDeviceType.Text);

                if (!type.isValidDeviceID(SmartFrame.Basic.ParseUtil.getNo(this.settings.DeviceID)))
                {
                    this.cmbDeviceNumber.Text = type.ValidIDs[0].ToString();
                    this.cmbDeviceNumber_Validated(null, null);
                }
            }

            // The enable state and the "FTP" naming both depend on the type, so both are re-run
            // after every type change.
            adjustEnabledTypeSelect();

            adjustCANBusNumbersToType();
        }

        /// <summary>
        /// The unit is derived from the serial number and the type combo is synced through its
        /// Validated handler, only when the names differ.
        /// </summary>
        private void txtSN_Validated(object sender, System.EventArgs e)
        {
            Unit type = Unit.ParseSN(txtSN.Text);

            if (type.Name != this.cmbDeviceType.Text)
            {
                cmbDeviceType.Text = type.Name;
                cmbDeviceType_Validated(null, null);
            }
        }

        /// <summary>
        /// Unchecking J2SC also unchecks UAT. A check is reverted when the channel is Ethernet with
        /// a known unit type, or RS485 with a UMRR_0C_11 unit. Setting Checked here re-raises this
        /// handler, which writes the same values to settings.
        /// </summary>
        private void J2SCBox_CheckedChanged(object sender, System.EventArgs e)
        {
            if (!J2SCBox.Checked)
            {
                UATBox.Checked = false;
            }
            else
            {
                if (View_RALBETODownload.isCANviaEthernet(settings.CANChannelNr))
                {
                    if (Unit.getUnit(settings.UnitType).Type != UnitType.Unknown)
                    {
                        J2SCBox.Checked = false;
                    }
                }
                else if (View_RALBETODownload.isCANviaRS485(settings.CANChannelNr) && Unit.getUnit(settings.UnitType).IsFamilyUMRR_0C_11())
                {
                    J2SCBox.Checked = false;
                }
            }
            settings.UAT = UATBox.Checked;
            settings.J2SC = J2SCBox.Checked;
        }

        /// <summary>
        /// Checking UAT also requires J2SC. When the channel rules forbid it for a known unit, both
        /// boxes are cleared. For an unknown unit, J2SC is simply checked.
        /// </summary>
        private void UATBox_CheckedChanged(object sender, System.EventArgs e)
        {
            if (UATBox.Checked)
            {
                // If we got a invalid device type than don't check the connectors!
                if (Unit.getUnit(settings.UnitType).Type != UnitType.Unknown)
                {
                    if (View_RALBETODownload.isCANviaEthernet(settings.CANChannelNr) || (View_RALBETODownload.isCANviaRS485(settings.CANChannelNr) && Unit.getUnit(settings.UnitType).IsFamilyUMRR_0C_11()))
                    {
                        J2SCBox.Checked = false;
                        UATBox.Checked = false;
                    }
                    else
                    {
                        J2SCBox.Checked = true;
                    }
                }
                else
                {
                    J2SCBox.Checked = true;
                }
            }
            settings.UAT = UATBox.Checked;
            settings.J2SC = J2SCBox.Checked;
        }

        /*
         * Activates or deactivates the ManualPage, SNPage and cmbDeviceType depending 
         * on the value of settings.UnitTypeSelActive. 
         */
        private void adjustEnabledTypeSelect()
        {
            // Whenever the controls are activated or reactivated, we have to readjust the corresponding settings variables, 
            // because we often delegated the checks to the sf app and can't rely on those checks after the settings have been read from file 
            // or committed from inside sf module app.
            settings.adjustSettingsinSF();
            // The boxes are reloaded from the settings just corrected by adjustSettingsinSF.
            J2SCBox.Checked = settings.J2SC;
            UATBox.Checked = settings.UAT;

            if (!settings.UnitTypeSelActive)
            {
                SNPage.Enabled = false;
                ManualPage.Enabled = false;
                cmbDeviceType.Enabled = false;
                txtSN.Enabled = false;
                J2SCBox.Enabled = false;
                UATBox.Enabled = false;
            }
            else
            {
                // The serial number and manual pages are only usable while the type is the unknown
                // entry at index 0. Once a concrete type is chosen, only the type list stays
                // active.
                bool writeableType = cmbDeviceType.SelectedIndex == 0;

                SNPage.Enabled = writeableType;
                ManualPage.Enabled = writeableType;
                cmbDeviceType.Enabled = true;
                txtSN.Enabled = writeableType;
                J2SCBox.Enabled = ManualPage.Enabled;
                UATBox.Enabled = ManualPage.Enabled;
            }

            // Makes it possible to deactivate the tabs in ModeSel, if manual mode is not possible
            if (SNPage.Enabled)
            {
                // Disabled pages are taken out of ModeSel so their tabs disappear. Add appends a
                // page at the end, so a re-added page can come back in a different tab order.
                if (!this.ModeSel.Controls.Contains(SNPage))
                {
                    this.ModeSel.Controls.Add(this.SNPage);
                }
            }
            else
            {
                this.ModeSel.Controls.Remove(SNPage);
            }

            if (ManualPage.Enabled)
            {
                if (!this.ModeSel.Controls.Contains(ManualPage))
                {
                    this.ModeSel.Controls.Add(this.ManualPage);
                }
            }
            else
            {
                this.ModeSel.Controls.Remove(ManualPage);
            }
        }

        /// <summary>
        /// A Spectator user gets every button and setting control disabled. Otherwise file choice
        /// is enabled, and the manual settings controls are enabled only when no real destination
        /// device is selected. A null device, as with the dummy entry, enables them.
        /// </summary>
        internal void CheckButtons()
        { 
            if (SettingsManager.Instance.AppSettings.ModuleManagerSettings.UserLevelRunTime == SFUserLevel.Spectator)
            {
                this.btnChooseFile.Enabled = false;
                this.btnStartDL.Enabled = false;
                this.btnCancelDL.Enabled = false;
                updateCustomSettingControls(false);
            }
            else // !Spectator
            {
                this.btnChooseFile.Enabled = true;

                DownloadDevice ds = null;

                if (cbbDownloadDst != null && cbbDownloadDst.SelectedItem != null)
                {
                    ds = ((KeyValuePair<string, DownloadDevice>)cbbDownloadDst.SelectedItem).Value;
                }

                var enable = (ds == null);
                updateCustomSettingControls(enable);
            }
        }

        /// <summary>
        /// Returns null for Spectator users. Otherwise it reads the selected device on the form's
        /// thread via Invoke, which also runs directly when called from that thread.
        /// </summary>
        internal DownloadDevice getSelectedDevice()
        {
            // Spectator
            if (SettingsManager.Instance.AppSettings.ModuleManagerSettings.UserLevelRunTime == SFUserLevel.Spectator)
            {
                return null;
            }

            // !Spectator
            DownloadDevice value = null;
            this.Invoke(new Action(() =>
            {
                value = (cbbDownloadDst?.SelectedItem == null) ? null : ((KeyValuePair<string, DownloadDevice>)cbbDownloadDst.SelectedItem).Value;
            }));

            return value;
        }

        private void updateCustomSettingControls(bool enable)
        {
            // The CAN controls also stay enabled for Unix-family types, even while a destination
            // device is selected.
            bool enableCAN = enable || Unit.IsFamilyUnix(Unit.getUnitType(this.settings.UnitType));
            lblCAN.Enabled = enableCAN;
            cmbCANNumber.Enabled = enableCAN;
            lblDevice.Enabled = enable;
            cmbDeviceNumber.Enabled = enable;
            ModeSel.Enabled = enable;
            cmbDeviceType.Enabled = enable;
            J2SCBox.Enabled = enable;
            UATBox.Enabled = enable;
        }

        /// <summary>
        /// Pushes settings into the controls in the same order as the Settings setter: CAN list,
        /// combo texts, Validated normalisation, FTP naming and finally the two check boxes.
        /// </summary>
        private void commitSettings2controls()
        {
            ModuleManager.Instance.HWMonitor.SetupCANNumberComboBox(cmbCANNumber, settings.CANChannelNr);

            HelperMethods.Instance.SetSelectedComboBoxText(cmbDeviceNumber, this.settings.DeviceID);
            HelperMethods.Instance.SetSelectedComboBoxText(cmbDeviceType, this.settings.UnitType);

            cmbDeviceNumber_Validated(null, null);
            cmbDeviceType_Validated(null, null);

            //Remove FTP from combo box controller (and value if it is in when not FTP)
            adjustCANBusNumbersToType();

            UATBox.Checked = this.settings.TMIBFlashModeCommandViaUAT && View_RALBETODownload.usesUATMode(settings.DeviceID);
            J2SCBox.Checked = settings.J2SC;
        }

        private void tabCModeSel_Selecting(object sender, System.Windows.Forms.TabControlCancelEventArgs e)
        {
            // Blocks switching to a disabled tab page.
            e.Cancel = !e.TabPage.Enabled;
        }

        private void btnChooseFile_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();

            openFileDialog.Multiselect = false;

            string filter = string.Empty;

            // The file filter depends on the stored unit type. Types not listed get the combined
            // cbx/cbt/xml filter.
            switch (Unit.getUnitType(this.settings.UnitType))
            {
                case UnitType.SPIDER_1_1:
                    filter = "S-Record (*.s19;*.s28;*.s37;*.s1;*.s2;*.s3;*.sx;*.srec;*.mot)|*.s19;*.s28;*.s37;*.s1;*.s2;*.s3;*.sx;*.srec;*.mot";
                    break;
                case UnitType.TMDS_UNIX:
                    filter = "Update File *.enc|*.enc";
                    break;
                case UnitType.TMDS_MONO_UPD_1:
                case UnitType.TMDS_MONO_UPD_2:
                    filter = "(Delta-) Update File *.enc|*.enc";
                    break;
                case UnitType.TMDS_MAS_ROUTER_500K:
                case UnitType.TMDS_MAS_GATEWAY:
                case UnitType.TMDS_3G:
                case UnitType.TMDS_DUALCART:
                case UnitType.TMDS_WLAN2:
                case UnitType.TMDS_AIR:
                    filter = "Update File *.xml|*.xml";
                    break;
                default:
                    filter = "Download-Files|*.cbt;*.cbx;*.xml" + "|" +
                             "cbx-"+Properties.Resources.OpenFileDlg_File+" - *.cbx|*.cbx" + "|" +
                             "cbt-"+Properties.Resources.OpenFileDlg_File+" - *.cbt|*.cbt" + "|" +
                             "xml-"+Properties.Resources.OpenFileDlg_File+" - *.xml|*.xml";
                    break;
            }
            openFileDialog.Filter = filter;
            openFileDialog.DefaultExt = Properties.Resources.OpenFileDlg_DefaultExt;
            // With no stored path, the dialog starts in the current directory; otherwise it starts
            // in the directory of the last chosen file.
            openFileDialog.InitialDirectory = (this.settings.FilePath.Length == 0) ? openFileDialog.InitialDirectory = System.Environment.CurrentDirectory : System.IO.Path.GetDirectoryName(this.settings.FilePath);

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                this.settings.FilePath = openFileDialog.FileName;
                txtFileName.Text = this.settings.FilePath;
                // After a file is chosen, the destinations are refreshed before CheckFile asks
                // Master to parse and verify the new file.
                onNeedUpdate(null, null);
                CheckFile?.Invoke(this, new EventArgs());
            }
        }

    }
}
