/*
 * Shows the status of connected hardware units in a dockable window and keeps one combined list of
 * their CAN bus channels for the rest of the application. Each HWStatus in hwStatusList supplies
 * rows of controls, and UpdateView places them into nested flow panels, rebuilding all of them
 * when a status asks for a refresh. Before drawing, UpdateView calls CheckCANBusNumbers, which
 * gathers every unit's channel numbers, bumper values and descriptions into three parallel lists,
 * shows duplicates in a red error block and later raises CANBusNumbersChanged. The CheckCAN,
 * CheckIfCANIs and SetupCANNumberComboBox members answer lookups and fill selection boxes from
 * those lists, with 555 standing for the virtual channel. Once all modules are initiated and at
 * least one channel is known, the form offers to start monitoring a single time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SmartFrame.Forms;

using System.Linq;
using SmartFrame.App.Settings;
using SmartFrame.App.View;
using SmartFrame.App.Module;
using SmartFrame.App.Module.HW;
using SmartFrame.App.Forms.Connection;
using SmartFrame.App.Manager;
using SmartFrame.App.Forms.Helper;
using SmartFrame.App.Properties;
using SmartFrame.App.Forms.Controller;

namespace SmartFrame.App.Forms
{
    /// <summary>
    /// this form is used for displaying, settting and clearing the hardware monitoring
    /// </summary>
    public partial class HWMonitor : SmartFrameForm
    {
        /// <summary>
        /// Set when a status requests a rebuild or a module is removed; UpdateView then clears and
        /// rebuilds all panels and resets the flag at its end.
        /// </summary>
        private bool refresh;
        /// <summary>
        /// Parallel to canBusNumbers and canBusNumberStrings: position i of all three lists
        /// describes the same channel, and every channel of one unit carries that unit's
        /// CanBusIsSecBumper value.
        /// </summary>
        List<int> canBusIsHWBumperList = new List<int>();
        /// <summary>
        /// Channel numbers of all units in unit order; a number reported by two units appears
        /// twice, which is what the duplicate check and the combo box merging look for.
        /// </summary>
        private List<uint> canBusNumbers = new List<uint>();
        /// <summary>
        /// Description text per channel, shown in brackets in the combo boxes and searched by the
        /// Ethernet and RS485 checks.
        /// </summary>
        private List<string> canBusNumberStrings = new List<string>();
        
        /// <summary>
        /// Statuses are drawn in list order; the constructor adds the error-message status first,
        /// so it comes ahead of every unit.
        /// </summary>
        private List<HWStatus> hwStatusList;
        /// <summary>
        /// Status that holds two rows of red bold labels, made visible only while duplicate channel
        /// numbers exist.
        /// </summary>
        private HWStatus statusErrorMessages;
        /// <summary>
        /// Row 0 label carrying the general duplicate message.
        /// </summary>
        private HWStatusLabel lblErrorMessages;
        /// <summary>
        /// Row 1 label listing the duplicated channels.
        /// </summary>
        private HWStatusLabel lblErrorMessagesCANNr;

        /// <summary>
        /// Stored window settings; the load, shown and closing handlers skip their work when it is
        /// null.
        /// </summary>
        ViewSettings settings;
        protected override bool hasSettings
        {
            get { return false; }
        }

        /// <summary>
        /// Gets or sets the HW satus list.
        /// </summary>
        /// <value>
        /// The HW satus list.
        /// </value>
        public List<HWStatus> HWSatusList
        {
            get { return hwStatusList; }
            set { hwStatusList = value; }
        }

        /// <summary>
        /// Gets or sets the settings.
        /// </summary>
        /// <value>
        /// The settings.
        /// </value>
        public ViewSettings Settings
        {
            get { return settings; }
            set { settings = value; }
        }

        /// <summary>
        /// Raised only by a visible UpdateView on the UI thread, after the channel lists have been
        /// replaced, so handlers can reread CANBusNumbers.
        /// </summary>
        public event EventHandler CANBusNumbersChanged;

        /// <summary>
        /// Updates the view. Updates all HWstatus controls.
        /// </summary>
        public void UpdateView()
        {
            // The lock keeps callers from rebuilding panels or channel lists at the same time; a
            // call from another thread only refreshes the channel lists and then queues itself on
            // the UI thread, where it takes the lock again.
            lock (updateViewGate)
            {
                try
                {
                    if (MainForm.Instance.DoExit || formClosing) return;
                    // Runs before the visibility check, so the channel lists and the duplicate
                    // warning stay current even while the window is hidden or the call comes from
                    // a worker thread.
                    CheckCANBusNumbers();

                    if (!Visible) return; // no update necessary of no visible

                    if (InvokeRequired)
                    {
                        // BeginInvoke queues instead of waiting; waiting here while holding
                        // updateViewGate would deadlock with the queued UI call, which needs the
                        // same lock.
                        if (!MainForm.Instance.DoExit && !formClosing && !IsDisposed) BeginInvoke(new MyProgressEventsHandler(UpdateView));
                        return;
                    }

                    // Layout is suspended for the whole rebuild and resumed at the end, so the
                    // many panel additions lead to one layout pass.
                    SuspendLayout();

                    int j = 0;
                    int k = 0;
                    int i = 0;
                    // Any status with RefreshHWMonitor set triggers a full rebuild, and every such
                    // flag is consumed here so each request is handled once.
                    foreach (HWStatus status in hwStatusList)
                    {
                        if (status.RefreshHWMonitor)
                        {
                            refresh = true;
                            status.RefreshHWMonitor = false;
                        }
                    }

                    // Only the blocks are removed; the status controls are added again below from
                    // each status's HWStatusLines.
                    if (refresh) flpControls.Controls.Clear();

                    foreach (HWStatus status in hwStatusList)
                    {
                        // Invisible statuses get no block and do not advance i, so blocks stay
                        // packed without gaps.
                        if (status.Invisible) continue;

                        // A block is created only when missing; on a normal update the existing
                        // block at the same position is reused for the same status.
                        if (i == flpControls.Controls.Count)
                        {
                            flpControls.Controls.Add(new FlowLayoutPanel());
                            ((FlowLayoutPanel)flpControls.Controls[i]).FlowDirection = FlowDirection.TopDown;
                            ((FlowLayoutPanel)flpControls.Controls[i]).AutoSize = true;
                            ((FlowLayoutPanel)flpControls.Controls[i]).AutoSizeMode = AutoSizeMode.GrowAndShrink;
                            ((FlowLayoutPanel)flpControls.Controls[i]).BackColor = Color.White;
                        }

                        // Inside a block each status line becomes one left-to-right row panel; j
                        // counts rows that hold controls and k the controls placed in the current
                        // row.
                        FlowLayoutPanel flpStatus = ((FlowLayoutPanel)flpControls.Controls[i]);
                        j = 0;

                        int k2 = 0;
                        k = 0;
                        for(; k2<status.HWStatusLines.Count; k2++)
                        {
                            List<Control> controlList = status.HWStatusLines[k2];
                            // Stays true when row j does not exist yet or when every control of
                            // this line already sits in row j; it turns false once the line holds
                            // a control that row j lacks.
                            bool bControlHasStatusLineChanged = true;
                            if (j < flpStatus.Controls.Count)
                            {
                                bControlHasStatusLineChanged = controlList.Except(flpStatus.Controls[j].Controls.OfType<Control>()).Count() == 0;
                            }
                            // check if control has statusline changed, otherwise control will only be changed after a hwstatus refreh is necessary
                            if ((j >= flpStatus.Controls.Count || flpStatus.Controls[j].Controls.Count == 0) && controlList.Count > 0 || !bControlHasStatusLineChanged)                                
                            {
                                // A row panel is built when row j is missing or empty and the line
                                // has controls, or when the line gained a control that row j does
                                // not hold; otherwise the row is left untouched.
                                flpStatus.Controls.Add(new FlowLayoutPanel());
                                ((FlowLayoutPanel)flpStatus.Controls[j]).FlowDirection = FlowDirection.LeftToRight;
                                ((FlowLayoutPanel)flpStatus.Controls[j]).AutoSize = true;
                                ((FlowLayoutPanel)flpStatus.Controls[j]).AutoSizeMode = AutoSizeMode.GrowAndShrink;
                                ((FlowLayoutPanel)flpStatus.Controls[j]).BackColor = Color.White;

                                k = 0;
                                foreach (Control control in controlList)
                                {
                                    if (!control.IsDisposed)
                                    {
                                        // A control is added only while row j holds exactly k
                                        // controls, so controls are appended in list order and
                                        // those already in the row are not added twice; disposed
                                        // controls are skipped without counting.
                                        if (flpStatus.Controls[j].Controls.Count == k)
                                        {
                                            // A right margin and padding of one pixel keep
                                            // neighbouring controls in a row slightly apart.
                                            control.Margin = new Padding(0, 0, 1, 0);
                                            control.Padding = new Padding(0, 0, 1, 0);
                                            flpStatus.Controls[j].Controls.Add(control);
                                        }

                                        // Labels flagged with UpdateMe are repainted at once and
                                        // the flag is cleared, so each pending change costs one
                                        // repaint.
                                        if (control is HWStatusLabel && ((HWStatusLabel)control).UpdateMe)
                                        {
                                            control.Refresh();
                                            ((HWStatusLabel)control).UpdateMe = false;
                                        }
                                        k++;
                                    }
                                }
                            }
                            else
                            {
                                // A row that ended up without controls is removed so it takes no
                                // space in the block.
                                if (j < flpStatus.Controls.Count && ((FlowLayoutPanel)flpStatus.Controls[j]).Controls.Count == 0)
                                {
                                    flpStatus.Controls.RemoveAt(j);
                                }
                            }
                            // Lines without controls do not advance j, so the next non-empty line
                            // reuses the same row position.
                            if(controlList.Count>0) j++; // add new flowlayoutpanel for next statusline row
                        }
                        i++;
                    }

                    // A change found while the form was hidden stays pending in
                    // canBusNumbersChanged until the next visible update gets here.
                    if(canBusNumbersChanged)
                    {
                        CANBusNumbersChanged?.Invoke(this, EventArgs.Empty);
                        canBusNumbersChanged = false;
                    }

                    // The start-monitoring offer needs at least one known channel; the method
                    // itself also waits for AllModulesInitiated and runs once.
                    if (canBusNumbers.Count > 0) CheckForShowingStartMonitoringMessageBox();
                    if (refresh) refresh = false;
                    ResumeLayout();
                }
                catch (Exception ex)
                {
                    // Errors during the rebuild go to ErrorManager at Verbose level and are not
                    // passed on to the caller.
                    ErrorManager.Instance.HandleException(ex, SwitchLevel.Verbose);
                }
            }
        }

        /// <summary>
        /// Lock object for UpdateView, shared by every thread that calls it.
        /// </summary>
        object updateViewGate = new object();


        

        /// <summary>
        /// Checks the can bus numbers.
        /// </summary>
        private void CheckCANBusNumbers()
        {
            // A unit reporting changed channels forces the three lists to be emptied, so the
            // comparison below replaces them and the event fires even when the same numbers come
            // back.
            foreach (HWStatus hWStatus in hwStatusList)
            {
                if (hWStatus.CANBusNumbersChanged)
                {
                    // CAN Bus Nummer muss neu gebildet werden, da in einer Hardwareeinheit zwar die Nummern nicht zurückgesetzt worden sind, aber trotzdem die CANBus Anzahl geändert hat z.B. CCU1016 letzter Kanal deatkiviert
                    canBusNumbers.Clear();
                    canBusNumberStrings.Clear();
                    canBusIsHWBumperList.Clear();
                    hWStatus.CANBusNumbersChanged = false;
                    canBusNumbersChanged = true;
                }
            }

            // Every unit's channels are collected in unit order, a number reported by several
            // units once per unit. For example, units {1,2} and {2,3} give {1,2,2,3}. The lists
            // are replaced only when the result differs. CANBusExtendedStringList must be at
            // least as long as CANBusNumberList.
            List<uint> numbers = new List<uint>();
            List<int> bumpers = new List<int>();
            List<string> strings = new List<string>();
            foreach (HWStatus hWStatus in hwStatusList)
            {
                for (int i = 0; i < hWStatus.CANBusNumberList.Count; i++)               
                {
                    numbers.Add(hWStatus.CANBusNumberList[i]);
                    // The unit's single CanBusIsSecBumper value is copied for each of its
                    // channels; a unit with three channels and value 1 adds {1,1,1}.
                    bumpers.Add(hWStatus.CanBusIsSecBumper);
                    strings.Add(hWStatus.CANBusExtendedStringList[i]);
                }
            }
            // Comparing all three lists also catches a changed description or bumper value on a
            // channel whose number stayed the same.
            if (!numbers.SequenceEqual(canBusNumbers) || !bumpers.SequenceEqual(canBusIsHWBumperList) || !strings.SequenceEqual(canBusNumberStrings))
            {
                canBusNumbers.Clear();
                canBusNumbers.AddRange(numbers);
                canBusIsHWBumperList.Clear();
                canBusIsHWBumperList.AddRange(bumpers);
                canBusNumberStrings.Clear();
                canBusNumberStrings.AddRange(strings);
                canBusNumbersChanged = true;
            }
            // Runs on every call, not only after a change, so the warning labels always match the
            // current lists.
            checkForDuplicateCANBusNumbers();
        }

        /// <summary>
        /// Until this is true, CheckForShowingStartMonitoringMessageBox returns at once and no
        /// offer is made.
        /// </summary>
        public bool AllModulesInitiated { get; set; }

        /// <summary>
        /// Indicates whether the StartMonitoringMessageBox was already shown or not
        /// </summary>
        bool StartMonitoringMessageBoxWasShown = false;

        /// <summary>
        /// Checks if message box for monitoring needs to be shown
        /// </summary>
        public void CheckForShowingStartMonitoringMessageBox()
        {
            // conditions to check for showing the message box "start monitoring" or not
            if (!AllModulesInitiated)
            {
                return; // not all modules are initiated
            }
            else if (StartMonitoringMessageBoxWasShown)
            {
                return; // message box was already shown
            }

            // Set before the dialog opens: ShowDialog runs its own message loop, so a queued
            // UpdateView can run meanwhile and would otherwise open a second dialog.
            StartMonitoringMessageBoxWasShown = true;


            // With the dialog turned off, the stored AutoStartMonitoring value alone decides
            // whether monitoring starts.
            if (!SettingsManager.Instance.AppSettings.ShowStartMonitoringDialog)
            {
                if (SettingsManager.Instance.AppSettings.AutoStartMonitoring)
                {
                    StartMonitoring();
                }

                return;
            }


            StartMonitoringDialog form = new StartMonitoringDialog();
            DialogResult result = form.ShowDialog();
            if (result == DialogResult.Yes)
            {
                StartMonitoring();
            }
            // Ticking DontShowAgain disables the dialog and stores the answer: Yes turns
            // AutoStartMonitoring on, any other result turns it off.
            if (form.DontShowAgain)
            {
                SettingsManager.Instance.AppSettings.ShowStartMonitoringDialog = false;
                SettingsManager.Instance.AppSettings.AutoStartMonitoring = result == DialogResult.Yes;
            }
        }

        private void StartMonitoring()
        {
            // The controller is a control with its own thread, so a call from elsewhere is queued
            // there without waiting.
            if (Controller.Controller.Instance.InvokeRequired)
            {
                Controller.Controller.Instance.BeginInvoke(new StartMonitoringInvoked(StartMonitoring));
                return;
            }

            Controller.Controller.Instance.StartMonitoring(true, true);
        }

        /// <summary>
        /// Removes the HW module.
        /// </summary>
        /// <param name="module">The module.</param>
        internal void RemoveHWModule(SmartFrameModule module)
        {
            // The loop breaks right after Remove, because continuing to enumerate a list that was
            // just changed would throw.
            foreach (HWStatus status in hwStatusList)
            {
                if (status == ((IHWModule)module).HWStatus)
                {
                    hwStatusList.Remove(status);
                    refresh = true;
                    break;
                }
            }
            // The refresh makes UpdateView clear and rebuild every block, which drops the removed
            // unit's controls; if nothing matched, no redraw happens unless a refresh was already
            // pending.
            if (refresh) UpdateView();
        }

        /// <summary>
        /// Set when the channel lists change and cleared once UpdateView has raised
        /// CANBusNumbersChanged.
        /// </summary>
        bool canBusNumbersChanged;


        /// <summary>
        /// Used with BeginInvoke to requeue UpdateView and StartMonitoring on the right thread.
        /// </summary>
        private delegate void MyProgressEventsHandler();
        private delegate void StartMonitoringInvoked();



        /// <summary>
        /// Initializes a new instance of the <see cref="HWMonitor"/> class.
        /// </summary>
        public HWMonitor()
        {
            // hwStatusList must exist before initStatusErrorMessages, which adds the error status
            // as its first entry.
            InitializeComponent();

            Text = Resources.title_HWMonitor;

            hwStatusList = new List<HWStatus>();

            initStatusErrorMessages();
            
            // Root panel stacking one block per status from top to bottom without wrapping, sized
            // to its content.
            flpControls = new FlowLayoutPanel();
            flpControls.FlowDirection = FlowDirection.TopDown;
            flpControls.WrapContents = false;
            flpControls.AutoSize = true;
            flpControls.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            flpControls.BackColor = Color.White;
            Controls.Add(flpControls);

            // Holds back the start-monitoring offer until the modules report that they are
            // initiated.
            AllModulesInitiated = false;
        }

        

        private void initStatusErrorMessages()
        {
            statusErrorMessages = new HWStatus();
            // Two status lines with one red bold label each, both starting with empty text; row 0
            // receives the general message and row 1 the list of channel numbers.
            statusErrorMessages.HWStatusLines.Add(new List<Control>());
            lblErrorMessages = new HWStatusLabel(200, string.Empty);
            lblErrorMessages.Bold = true;
            lblErrorMessages.ForeColor = Color.Red;

            statusErrorMessages.HWStatusLines[0].Add(lblErrorMessages);
            statusErrorMessages.HWStatusLines.Add(new List<Control>());
            
            lblErrorMessagesCANNr = new HWStatusLabel(200, string.Empty);
            lblErrorMessagesCANNr.Bold = true;
            lblErrorMessagesCANNr.ForeColor = Color.Red;
            statusErrorMessages.HWStatusLines[1].Add(lblErrorMessagesCANNr);

            // Added in the constructor, this status is the first entry of hwStatusList, so its
            // block is the first child of flpControls, which errorMessageVisibility toggles.
            hwStatusList.Add(statusErrorMessages);
        }

        /// <summary>
        /// Checks for duplicate can bus numbers.
        /// </summary>
        private void checkForDuplicateCANBusNumbers()
        {
            // Example: channels {1,2,2,3,3} give duplicates {2,3}, so the second label reads " CH2
            // CH3 " and both labels and the error block are shown.
            List<uint> DuplicateActiveCANBusNumbers = getDuplicateActiveCANBusNumbers();
            if (DuplicateActiveCANBusNumbers.Count > 0)
            {
                // The ThreadSafe setters are needed because this runs from CheckCANBusNumbers,
                // which UpdateView calls before it switches to the UI thread.
                lblErrorMessages.TextThreadSafe = Resources.str_DuplicateActiveCANBusNr;

                string CanBusNumber = string.Empty;
                foreach (uint channel in DuplicateActiveCANBusNumbers) CanBusNumber += (" CH" + channel.ToString());
                CanBusNumber += " ";
                lblErrorMessagesCANNr.TextThreadSafe = CanBusNumber;

                lblErrorMessages.VisibleThreadSafe = true;
                lblErrorMessagesCANNr.VisibleThreadSafe = true;


                errorMessageVisibility(true);
            }
            else
            {
                // Without duplicates the block is hidden and both labels are emptied and hidden as
                // well.
                errorMessageVisibility(false);
                lblErrorMessages.TextThreadSafe = string.Empty;
                lblErrorMessagesCANNr.TextThreadSafe = string.Empty;
                lblErrorMessages.VisibleThreadSafe = false;
                lblErrorMessagesCANNr.VisibleThreadSafe = false;
            }
        }

        /// <summary>
        /// Sets the error message statusline visibility
        /// </summary>
        /// <param name="visibility">visibility flag</param>
        void errorMessageVisibility(bool visibility)
        {
            // Nothing happens before a visible UpdateView has built the first block; a later check
            // then sets the visibility.
            if (flpControls.Controls.Count == 0) return;
            Control control = flpControls.Controls[0];
            // A call from another thread is queued on the form's thread with the same value and
            // returns at once.
            if (control.InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(() => { errorMessageVisibility(visibility); }));
                return;
            }

            control.Visible = visibility;
        }

        /// <summary>
        /// Gets the can bus numbers that are active more than once.
        /// </summary>
        /// <returns>The duplicate can bus numbers</returns>
        public List<uint> getDuplicateActiveCANBusNumbers()
        {
            // GroupBy keeps the order of first appearance, so numbers come back in the order they
            // first occur; an empty or duplicate-free list yields an empty result.
            List<uint> duplicateCANBusNumbers = canBusNumbers.ToList().GroupBy(x => x).Where(group => group.Count() > 1).Select(group => group.Key).ToList();
            return duplicateCANBusNumbers;
        }


        /// <summary>
        /// Setups the CAN number combo box.
        /// </summary>
        /// <param name="cmbCANNumber">The CMB can number.</param>
        /// <param name="selectedCAN">The selected can.</param>
        /// <returns></returns>
        public bool SetupCANNumberComboBox(ComboBox cmbCANNumber, string selectedCAN)
        {
            // The first pass merges channels sharing a number: duplikate marks numbers seen more
            // than once and duplikatecontent joins their descriptions with " + ".
            Dictionary<uint, bool> duplikate = new Dictionary<uint, bool>();
            Dictionary<uint, string> duplikatecontent = new Dictionary<uint, string>();

            for (int i = 0; i < canBusNumbers.Count; i++)
            {
                if (!duplikate.ContainsKey(canBusNumbers[i]))
                {
                    duplikate.Add(canBusNumbers[i], false);
                    duplikatecontent.Add(canBusNumbers[i], canBusNumberStrings[i]);
                }
                else
                {
                    //CAN channel in list and is doublette
                    duplikate[canBusNumbers[i]] = true;
                    duplikatecontent[canBusNumbers[i]] = duplikatecontent[canBusNumbers[i]] + " + " + canBusNumberStrings[i];
                }
            }

            // Example: numbers {1,2,2,3} with descriptions {A,B,C,D} produce the items "CAN1
            // [A]", "CAN2  [B + C]", "CAN3  [D]" and "virtual".
            int index = -1;
            cmbCANNumber.Items.Clear();

            int selectionCAN = -1;
            // "CAN3" yields 3; text of three characters or fewer keeps -1, and a failed parse
            // yields 0 but cannot match, since every generated name is "CAN" followed by digits.
            if (selectedCAN.Length > 3) int.TryParse(selectedCAN.Substring(3), out selectionCAN);

            
            List<uint> alreadyAddedCAN = new List<uint>();
            for (int i = 0; i < canBusNumbers.Count; i++)           
            {
                uint uCAN = canBusNumbers[i];
                string nameOfCAN = uCAN.ToString();
                uint uCANIndex = Convert.ToUInt32(i);
                string strCAN = "CAN" + nameOfCAN;
                //Select index for the requested CAN (when selection is requested via can name and not via index)
                if ((strCAN == selectedCAN) && (index == -1) && (selectionCAN != -1))
                {

                    // Each distinct number gets exactly one item, in first-seen order, and this
                    // key position is used as the item index; in the example, "CAN3" gives index
                    // 2.
                    index = duplikatecontent.Keys.ToList().IndexOf((uint)selectionCAN);
                }

                if (duplikate[canBusNumbers[i]])
                {
                    //Do not show duplikates (2 can bus with the same number)
                    if (alreadyAddedCAN.Contains(canBusNumbers[i]))
                    {
                        // Later occurrences of a shared number are skipped, so the merged entry
                        // appears once, at the position of its first occurrence.
                        continue;
                    }
                    else
                    {
                        strCAN += ("  [" + duplikatecontent[canBusNumbers[i]] + "]");
                        alreadyAddedCAN.Add(canBusNumbers[i]);
                    }


                }
                else
                {
                    if (canBusNumberStrings.Count > i)
                        strCAN += ("  [" + canBusNumberStrings[i] + "]");
                }
                cmbCANNumber.Items.Add(strCAN);
            }
            // "virtual" always follows all channel items.
            cmbCANNumber.Items.Add("virtual");
            if (index != -1)
            {
                cmbCANNumber.SelectedIndex = index;
                cmbCANNumber.BackColor = Color.White;
            }
            else
            {
                // A requested channel that is not present, such as "CAN7" in the example, is
                // appended after "virtual" with a not-available note, selected and shown on red;
                // the method then returns false.
                if ((selectedCAN.StartsWith("CAN")) && (selectedCAN.Length >= 4))
                {
                    string str = selectedCAN + "  [" +  Resources.string_notAvailable + "]";
                    cmbCANNumber.Items.Add(str);
                    cmbCANNumber.SelectedItem = str;
                    cmbCANNumber.BackColor = Color.Red;
                }
                else
                {
                    if (selectedCAN == "virtual")
                    {
                        cmbCANNumber.SelectedItem = "virtual";
                        cmbCANNumber.BackColor = Color.White;
                    }
                    else
                    {
                        // Any other text selects the first item, which is "virtual" when no
                        // channels are known.
                        cmbCANNumber.SelectedIndex = 0;
                    }
                }
            }
            // True only when the requested channel is among the listed channels; selecting
            // "virtual" returns false.
            return (index != -1);
        }



        /// <summary>
        /// Same logic for a WPF ComboBox: items are wrapped in StringComboBoxItem and the colour is
        /// set through Background brushes; only the "virtual" selection works differently.
        /// </summary>
        public bool SetupCANNumberComboBox(System.Windows.Controls.ComboBox cmbCANNumber, string selectedCAN)
        {
            Dictionary<uint, bool> duplikate = new Dictionary<uint, bool>();
            Dictionary<uint, string> duplikatecontent = new Dictionary<uint, string>();

            for (int i = 0; i < canBusNumbers.Count; i++)
            {
                if (!duplikate.ContainsKey(canBusNumbers[i]))
                {
                    duplikate.Add(canBusNumbers[i], false);
                    duplikatecontent.Add(canBusNumbers[i], canBusNumberStrings[i]);
                }
                else
                {
                    //CAN channel in list and is doublette
                    duplikate[canBusNumbers[i]] = true;
                    duplikatecontent[canBusNumbers[i]] = duplikatecontent[canBusNumbers[i]] + " + " + canBusNumberStrings[i];
                }
            }

            int index = -1;
            cmbCANNumber.Items.Clear();

            int selectionCAN = -1;
            if (selectedCAN.Length > 3) int.TryParse(selectedCAN.Substring(3), out selectionCAN);


            List<uint> alreadyAddedCAN = new List<uint>();
            for (int i = 0; i < canBusNumbers.Count; i++)
            {
                uint uCAN = canBusNumbers[i];
                string nameOfCAN = uCAN.ToString();
                uint uCANIndex = Convert.ToUInt32(i);
                string strCAN = "CAN" + nameOfCAN;
                //Select index for the requested CAN (when selection is requested via can name and not via index)
                if ((strCAN == selectedCAN) && (index == -1) && (selectionCAN != -1))
                {

                    index = duplikatecontent.Keys.ToList().IndexOf((uint)selectionCAN);
                }

                if (duplikate[canBusNumbers[i]])
                {
                    //Do not show duplikates (2 can bus with the same number)
                    if (alreadyAddedCAN.Contains(canBusNumbers[i]))
                    {
                        continue;
                    }
                    else
                    {
                        strCAN += ("  [" + duplikatecontent[canBusNumbers[i]] + "]");
                        alreadyAddedCAN.Add(canBusNumbers[i]);
                    }


                }
                else
                {
                    if (canBusNumberStrings.Count > i)
                        strCAN += ("  [" + canBusNumberStrings[i] + "]");
                }
                cmbCANNumber.Items.Add(new StringComboBoxItem(strCAN));
            }
            cmbCANNumber.Items.Add(new StringComboBoxItem("virtual"));
            if (index != -1)
            {
                cmbCANNumber.SelectedIndex = index;
                cmbCANNumber.Background = System.Windows.Media.Brushes.White;
            }
            else
            {
                if ((selectedCAN.StartsWith("CAN")) && (selectedCAN.Length >= 4))
                {
                    string str = selectedCAN + "  [" + Resources.string_notAvailable + "]";
                    StringComboBoxItem item = new StringComboBoxItem(str);
                    cmbCANNumber.Items.Add(item);
                    cmbCANNumber.SelectedItem = item;
                    cmbCANNumber.Background = System.Windows.Media.Brushes.Red;
                }
                else
                {
                    if (selectedCAN == "virtual")
                    {
                        // The virtual item is searched by text, with "FTP" as a second name, and
                        // appended when neither is found, so the selected index always points to
                        // an existing item.
                        int index1 = StringComboBoxItem.IndexOfItem(cmbCANNumber, "virtual");
                        if (index1 < 0) index1 = StringComboBoxItem.IndexOfItem(cmbCANNumber, "FTP");
                        if (index1 < 0)
                        {
                            index1 = cmbCANNumber.Items.Count;
                            cmbCANNumber.Items.Add(new StringComboBoxItem("virtual"));
                        }
                        cmbCANNumber.SelectedIndex = index1;
                        cmbCANNumber.Background = System.Windows.Media.Brushes.White;
                    }
                    else
                    {
                        cmbCANNumber.SelectedIndex = 0;
                    }
                }
            }
            return (index != -1);
        }
        /// <summary>
        /// Get can Canpport nominal value from a string "CANXX"
        /// CANXX -> XX
        /// "else" -> 555 (Virtual Canport)
        /// </summary>
        /// <param name="strChannelNumber">The string port number.</param>
        /// <returns>
        ///intPortNumber The can bus number
        /// </returns>
        private int String2CAN(string strChannelNumber)
        {
            int intPortNumber;
            // "virtual" maps to 555; other text must start with "CAN", and every "CAN" is removed
            // before parsing, so "CAN12" gives 12 and "CANx" makes int.Parse throw.
            if (strChannelNumber == "virtual")
                intPortNumber = 555; // virtual channel
            else
            {
                if (!strChannelNumber.StartsWith("CAN"))
                {
                    throw new Exception(Resources.error_noValidCANChannel);
                }
                intPortNumber = int.Parse(strChannelNumber.Replace("CAN", string.Empty));
            }
            return intPortNumber;
        }


        /// <summary>
        /// Returns the list field itself, so callers see later updates made by CheckCANBusNumbers.
        /// </summary>
        public List<uint> CANBusNumbers { get { return canBusNumbers; } set { canBusNumbers = value; } }

        /// <summary>
        /// return CAN bus nominal key and "true" if exists and CAN number in "true" case
        /// </summary>
        /// <param name="strChannelNumber">"CANXX"</param>
        /// <param name="intChannelNumber">XX</param>
        /// <returns></returns>
        public bool CheckCAN(string strChannelNumber, ref int intChannelNumber)
        {
            // Any parse failure yields false and leaves intChannelNumber as the caller passed it,
            // because the assignment never completes.
            try
            {
                intChannelNumber = String2CAN(strChannelNumber);
            }
            catch
            {
                return false;
            }


            // The virtual channel counts as available without being in the list.
            return ((555 == intChannelNumber) || canBusNumbers.Contains((uint)intChannelNumber));
        }

        /// <summary>
        /// return CAN-bus-key and "true" if exists and CAN number in "true" case
        /// </summary>
        public bool CheckCAN(int intChannelNumber)
        {
            // Same test as the string overload, without parsing.
            return ((555 == intChannelNumber) || canBusNumbers.Contains((uint)intChannelNumber));
        }

        /// <summary>
        /// return CAN bus nominal key and "true" if exists and CAN number in "true" case
        /// </summary>
        /// <param name="strChannelNumber">"CANXX"</param>
        /// <param name="intChannelNumber">XX</param>
        /// <returns></returns>
        public bool CheckCAN(string strChannelNumber, ref int intChannelNumber, bool bCheckConn)
        {
            try
            {
                intChannelNumber = String2CAN(strChannelNumber);
            }
            catch
            {
                return false;
            }

            // The virtual channel is accepted before any connection lookup.
            if (555 == intChannelNumber) return true;

            bool bOpen = true;
            if (bCheckConn)
            {
                // GetChannelnState liefert "geöffnet + geschlossen" , wenn der Bus z.Zt. nicht geschlossen werden kann ( reset Task)
                ConnectionState state = ConnectionManager.Instance.GetChannelState(intChannelNumber);
                // Only the OPEN bit is tested, so a state combining open and closed still counts
                // as open.
                bOpen = ((state & ConnectionState.OPEN) == ConnectionState.OPEN);
            }
            return ((canBusNumbers.Contains((uint)intChannelNumber) && bOpen));
        }
        /// <summary>
        /// Get can number for report list. Checks also for duplicates active can bus numbers
        /// </summary>
        /// <param name="strChannelNumber">CAN str</param>
        /// <param name="intChannelNumber">Available CAN number in the report list</param>
        /// <param name="isSecBumper"> Indication for prelim interventions</param>
        /// <returns>
        /// Returns false in case of: 
        /// -The requested communication channel is NOT identified by the monitoring hardware/connections
        /// 
        /// Returns true in case of: 
        /// - Virtual  
        /// - The requested communication channel is identified by the monitoring hardware/connections.
        /// </returns>
        public bool CheckCAN(string strChannelNumber, ref int intChannelNumber, ref int isSecBumper)
        {
            bool value = false;

            // Reuses the parsing overload; the bumper value is taken from the first position
            // holding the number.
            if (CheckCAN(strChannelNumber, ref intChannelNumber))
            {
                for (int i = 0; i < canBusNumbers.Count; i++)
                {
                    if (intChannelNumber == canBusNumbers[i])
                    {
                        isSecBumper = canBusIsHWBumperList[i];
                        value = true;
                        break;
                    }
                }
            }

            // When 555 is not among the channels, the virtual channel returns true here with
            // isSecBumper left as the caller passed it.
            if (!value && intChannelNumber == 555)
                return true;

            return value;
        }

        /// <summary>
        /// Check if CAN channel is secondary line of a HW bumper (second-bumper)
        /// </summary>
        /// <param name="channelNumber">CAN str</param>
        /// <returns>
        /// Returns 0 if the connection is not considered and 1 if it is considered.
        /// </returns>
        public int CheckIfCANIsSecBumper(int channelNumber)
        {
            // Returns the bumper value at the first position holding the number, or 0 when the
            // number is unknown or no channels exist.
            if (canBusIsHWBumperList.Count == 0)
                return 0;
            else
            {
                int value = 0;
                for (int i = 0; i < canBusNumbers.Count; i++)
                {
                    if (channelNumber == canBusNumbers[i])
                    {
                        value = Convert.ToInt32(canBusIsHWBumperList[i]);
                        break;
                    }
                }
                return value;
            }
        }

        /// <summary>
        /// Check if CAN channel is with Ethernet protocol
        /// </summary>
        /// <param name="channelNumber">CAN str</param>
        /// <returns>
        /// Returns true if the channel description contains "via TCP", "Ethernet" or "LAN", otherwise false
        /// </returns>
        public bool CheckIfCANIsEthernet(int channelNumber)
        {
            for (int i = 0; i < canBusNumbers.Count; i++)
            {
                if (channelNumber == canBusNumbers[i])
                {
                    // Decided from the description text alone, at the first position holding the
                    // number; the match is case-sensitive.
                    return canBusNumberStrings[i].Contains("via TCP") || canBusNumberStrings[i].Contains("Ethernet") || canBusNumberStrings[i].Contains("LAN");
                }
            }
            return false;
        }

        public bool CheckIfCANIsRS485(int channelNumber)
        {
            for (int i = 0; i < canBusNumbers.Count; i++)
            {
                if (channelNumber == canBusNumbers[i])
                {
                    // Same text test as the Ethernet check, looking for "RS485".
                    return canBusNumberStrings[i].Contains("RS485");
                }
            }
            return false;
        }

        /// <summary>
        /// Check if CAN channel is connected via Moxa
        /// </summary>
        /// <param name="channelNumber">CAN str</param>
        /// <returns>
        /// Returns true if the channel belongs to a Moxa hardware unit, otherwise false
        /// </returns>
        public bool CheckIfCANIsConnectedViaMoxa(int channelNumber)
        {
            // Every status is checked by its ToString text and its own channel list, so a shared
            // number counts when any owning unit matches.
            foreach (HWStatus status in HWSatusList)
            {
                if (status.ToString().Contains("Moxa") && status.CANBusNumberList.Contains(Convert.ToUInt32(channelNumber)))
                {
                    return true;
                }
            }
            return false;
        }

        public Dictionary<string, int> ConnectedBumperList { get { return connectedBumperList; } }
        public Dictionary<int, bool> BumperListSensorExchangeActive { get { return bumperListSensorExchangeActive; } }

        Dictionary<string, int> connectedBumperList = new Dictionary<string, int>();
        Dictionary<int, bool> bumperListSensorExchangeActive = new Dictionary<int, bool>();

        public Type GetComType(string strChannelNumber)
        {
            Type type;

            // The virtual channel has no channel type and returns null; other names are parsed
            // like String2CAN and the type comes from ConnectionManager.
            if (strChannelNumber == "virtual")
                return null;

            if (!strChannelNumber.StartsWith("CAN"))
            {
                throw new Exception(Resources.error_noValidCANChannel);
            }

            int intPortNumber = int.Parse(strChannelNumber.Replace("CAN", string.Empty));

            type = ConnectionManager.Instance.GetChannelType(intPortNumber);

            return type;
        }


        /// <summary>
        /// Root panel whose first child is the error block, followed by the unit blocks in
        /// hwStatusList order.
        /// </summary>
        FlowLayoutPanel flpControls;

        private void HWMonitor_Load(object sender, EventArgs e)
        {
            // Without stored settings the form keeps its designer size and position; otherwise the
            // name is set before the data bindings and the saved bounds and window state are
            // applied.
            if (settings != null)
            {
                settings.Name = Text;
                settings.SetDataBindings(this);

                this.Size = settings.Size;
                this.Location = settings.Location;

                this.WindowState = settings.WindowState;
            }
        }

        // wird aufgerufen, wenn Fenster geschlossen oder ausgegliedert wird
        private void HWMonitor_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Set first so that UpdateView stops touching the panels from here on.
            formClosing = true;

            if (!(sender is Form)) return;
            if (Settings == null) return;
            Form form = (Form)sender;
            // Hidden before the close reason is checked, so Settings.Show below records false.
            form.Visible = false;
            if (e.CloseReason == CloseReason.UserClosing)
            {
                // A user close is cancelled: the form survives hidden and its settings record it
                // as not shown.
                e.Cancel = true;
                Settings.Show = form.Visible;
            }

            // Errors while saving the window state are ignored so they cannot stop the close
            // handling.
            try
            {
                UpdateWindowSettings();
            }
            catch 
            { 
            }
        }

        bool formClosing = false;

        // wird aufgerufen, wenn das Fenster einblendet wird (auch bei ausgegliederten Fenstern)
        private void HWMonitor_Shown(object sender, EventArgs e)
        {
            if (!(sender is Form)) return;
            if (Settings == null) return;
            Form form = (Form)sender;
            // Records the current visibility whenever the window is shown.
            Settings.Show = form.Visible;
        }

        /// <summary>
        /// schreibt Fensterkoordinaten und -einstellungen in Settings-Klasse
        /// </summary>
        internal void UpdateWindowSettings()
        {
            // Nothing is written into disposed settings.
            if (settings.IsDisposed) return;

            settings.WindowState = this.WindowState;
            // For a maximized or minimized window RestoreBounds holds the normal size and
            // position, so those are saved instead of the current bounds.
            if (this.WindowState == FormWindowState.Normal)
            {
                settings.Size = this.Size;
                settings.Location = this.Location;
            }
            else
            {
                settings.Size = this.RestoreBounds.Size;
                settings.Location = this.RestoreBounds.Location;
            }
            // While floating, the float window's location replaces the form's own location.
            if (FloatPane != null && FloatPane.FloatWindow != null)
            {
                settings.Location = FloatPane.FloatWindow.Location;
            }
            settings.FormIdentifierString = FormIdentifierString;
        }

        protected override void DockStateChangeCustom()
        {
            base.DockStateChangeCustom();
            // Docked states use a fixed size with no minimum; floating makes the form size to its
            // content with a minimum width of 250; an Unknown state changes nothing.
            if ((DockState != SmartFrame.Forms.Docking.DockState.Unknown) &&
                (DockState != SmartFrame.Forms.Docking.DockState.Float))
            {
                AutoSize = false;
                this.MinimumSize = new System.Drawing.Size(0,0);
            }
            else if (DockState == SmartFrame.Forms.Docking.DockState.Float)
            {
                AutoSize = true;
                this.MinimumSize = new System.Drawing.Size(250, 0);
            }

        }

        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container only on explicit disposal, then lets the base form
            // release the rest.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Wires Load, Shown and FormClosing to the handlers above; AutoSize with GrowAndShrink
        /// lets the form follow the size of its content.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HWMonitor));
            this.SuspendLayout();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(392, 66);
            this.Icon = StaticResources.SF_Transparent_Icon;
            this.Name = "HWMonitor";
            this.ShowIcon = false;
            this.Text = "HWMonitor";
            this.Load += new System.EventHandler(this.HWMonitor_Load);
            this.Shown += new System.EventHandler(this.HWMonitor_Shown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.HWMonitor_FormClosing);
            this.ResumeLayout(false);

        }

       
    }
}
