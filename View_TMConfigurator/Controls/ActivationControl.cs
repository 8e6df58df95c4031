/*
 * A WinForms panel lets the user switch a configuration on or off for the currently selected
 * sensor, add or remove sensors, toggle help lines, choose between targets and objects, and follow
 * a progress bar. Its activate button's caption is its state: a caption that starts with the
 * activate resource string means inactive, and one that starts with the deactivate string means
 * active. Clicks are turned into events for the host, which owns the actual work. The public
 * setters and the progress methods check InvokeRequired and re-enter themselves on the UI thread,
 * so worker threads can call them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using SmartFrame.Modules.View.TMConfigurator.Settings;
using SmartFrame.App.Manager;

namespace SmartFrame.Modules.View.TMConfigurator.Controls
{
    public class ActivationControl : UserControl
    {
        public ActivationControlSettings Settings
        {
            get { return settings; }
            set
            {
                // If the checkbox is disabled, assigning Checked here is ignored by
                // chkShowHelpLines_CheckedChanged. If it is enabled and the value changes, the
                // same value is written back and ShowHelpLinesClicked is raised.
                settings = value;
                if (settings != null)
                {
                    this.chkShowHelpLines.Checked = settings.ShowHelpLines;
                }
            }
        }

        /// <summary>
        /// SelectedKey reads the SensorSettings dictionary from here, so this must be assigned
        /// before SelectedKey for the sensor name to be resolved.
        /// </summary>
        public App.Settings.Module.View.TMConfiguratorSettings MainSettings { get; set; }

        /// <summary>
        /// combobox refers to the sensorName-dictionary in mainSettings, we only hold the key here.
        /// </summary>
        public int SelectedKey
        {
            get { return selectedKey; }
            set
            {
                // The key is stored even when it is not in the dictionary. In that case sensorName
                // and the button captions keep their previous values.
                selectedKey = value;
                if (this.MainSettings != null && this.MainSettings.SensorSettings != null &&
                    this.MainSettings.SensorSettings.ContainsKey(SelectedKey))
                {
                    sensorName = this.MainSettings.SensorSettings[SelectedKey].ToString();
                    SetSelectedSensorName(sensorName);                    
                }
            }
        }
        private int selectedKey;
        private ActivationControlSettings settings;
        /// <summary>
        /// This is the name last shown on the buttons. btnActivate_Click reuses it when it flips
        /// the caption between activate and deactivate.
        /// </summary>
        private string sensorName;      

        public delegate void SetSelectedSensorNameInvoked(string sensorName);
        public delegate void UpdateProgessBarInvoked(int percent, string text);
        private delegate void ResetProgressBarInvoked();
        public delegate void ChangeVisibleStateOfRemoveAddSensorsButtonsInvoked(bool show);
        public delegate void ChangeLabelTextsInvoked(string label1Text, string label2Text, string onlineHelpKeyword);
        /// <summary>
        /// This is the help page fragment used by btnHelp_Click. It starts as label2Text and is
        /// replaced by ChangeConfigTypeLabelTexts.
        /// </summary>
        private string onlineHelpKeyword = "";


        public ActivationControl(string label1Text, string label2Text)
        {
            this.InitializeComponent();
            lblConfigTypeName1.Text = label1Text;
            lblConfigTypeName2.Text = label2Text;
            onlineHelpKeyword = label2Text;
            chkShowHelpLines.Enabled = false;
            // The caption starts as the bare activate string, so the control begins in the
            // inactive state without a sensor name until SetSelectedSensorName runs.
            this.btnActivate.Text = DalraVio.Properties.Resources.btnActivate;

            // A value of -1 means no height has been measured yet. AlignControls stores the real
            // height for the orientation it applies.
            this.HeigthHorizontallyAligned = -1;
            this.HeigthVerticallyAligned = -1;
            // The targets/objects group stays hidden until ActivateTargetOrObjectsGrpBox shows it.
            this.grpShowTargetsOrObjects.Visible = false;
        }

        public ActivationControl(string label1Text, string label2Text, bool showSensorSelectionBox, bool showHelpLineCheckbox, bool showActivateButton)
            : this(label1Text, label2Text)
        {
            grpHelpLines.Visible = showHelpLineCheckbox;
            btnActivate.Visible = showActivateButton;
            // With an activate button, the help-line checkbox stays disabled until activation
            // enables it. Without one, it is usable at once.
            chkShowHelpLines.Enabled = !(showActivateButton);
        }

        public ActivationControl(string label1Text, string label2Text, bool showSensorSelectionBox, bool showHelpLineCheckbox, bool showActivateButton, bool showRemoveAddSensorButtons)
            : this(label1Text, label2Text, showSensorSelectionBox, showHelpLineCheckbox, showActivateButton)
        {            
            ChangeVisibleStateOfRemoveAddSensorsButtons(showRemoveAddSensorButtons);
        }
        
        public ActivationControl(string label1Text, string label2Text, bool showSensorSelectionBox, bool showHelpLineCheckbox, bool showActivateButton, bool showRemoveAddSensorButtons, bool showProgressBar)
            : this(label1Text, label2Text, showSensorSelectionBox, showHelpLineCheckbox, showActivateButton, showRemoveAddSensorButtons)
        { 
           this.progressBar1.Visible = showProgressBar;
        }

        public bool ShowActivationButton
        {
            // This property is write-only and may be set from any thread, because the called
            // method marshals to the UI thread.
            set { ChangeVisibleStateOfActivationButton(value); }
        }
        
        /// <summary>
        /// height if configurator is in float-solution
        /// </summary>
        public int HeigthHorizontallyAligned { get; set; }

        /// <summary>
        /// height if configurator is docked
        /// </summary>
        public int HeigthVerticallyAligned { get; set; }

        /// <summary>
        /// align controls vertically or horizontally
        /// </summary>
        /// <param name="horizontally"></param>
        public void AlignControls(bool horizontally)
        {
            try
            {
                if (horizontally)
                {
                    // In horizontal mode the bar is narrowed to 95 and placed right after
                    // btnActivate in the top-down flow. For example, if btnActivate is child 5,
                    // the bar becomes child 6 and sits next to it instead of at the end of the
                    // panel.
                    this.progressBar1.Size = new Size(95, 25);

                    int indexActButton = this.flowLayoutPanel1.Controls.GetChildIndex(this.btnActivate, true);

                    this.flowLayoutPanel1.Controls.SetChildIndex(this.progressBar1, indexActButton + 1);

                    // The height is read after reordering. Any exception during the reorder, such
                    // as btnActivate not being a panel child, skips this assignment and is
                    // swallowed below.
                    HeigthHorizontallyAligned = this.Size.Height;

                }
                else
                {
                    this.progressBar1.Size = new Size(149, 25);
                    // In vertical mode the bar goes back to full width and to the last flow
                    // position.
                    this.flowLayoutPanel1.Controls.SetChildIndex(this.progressBar1, this.flowLayoutPanel1.Controls.Count - 1);
                    HeigthVerticallyAligned = this.Size.Height;
                }
            }
            catch {                
            }
        }

        private void ChangeVisibleStateOfActivationButton(bool show)
        {
            if (this.btnActivate.InvokeRequired)
            {
                // The remove/add delegate is reused here because it has the same single bool
                // parameter.
                this.btnActivate.Invoke(new ChangeVisibleStateOfRemoveAddSensorsButtonsInvoked(ChangeVisibleStateOfActivationButton), show);
                return;
            }

            this.btnActivate.Visible = show;
        }      

        public bool ShowRemoveAddSensorButtons
        {
            set { ChangeVisibleStateOfRemoveAddSensorsButtons(value); }
        }

        private void ChangeVisibleStateOfRemoveAddSensorsButtons(bool show)
        {
            if (this.btnAddNewSensor.InvokeRequired)
            {
                this.btnAddNewSensor.Invoke(new ChangeVisibleStateOfRemoveAddSensorsButtonsInvoked(ChangeVisibleStateOfRemoveAddSensorsButtons), show);
                return;
            }

            this.btnAddNewSensor.Visible = show;
            this.btnRemoveSensor.Visible = show;
        }

        public void ChangeConfigTypeLabelTexts(string label1Text, string label2Text, string onlineHelpKeyword)
        {
            // Any control created on the UI thread gives the same answer to InvokeRequired, so
            // btnAddNewSensor serves as the thread check.
            if (this.btnAddNewSensor.InvokeRequired)
            {
                this.btnAddNewSensor.Invoke(new ChangeLabelTextsInvoked(ChangeConfigTypeLabelTexts), label1Text, label2Text, onlineHelpKeyword);
                return;
            }

            lblConfigTypeName1.Text = label1Text;
            lblConfigTypeName2.Text = label2Text;
            this.onlineHelpKeyword = onlineHelpKeyword;
        }

        public void SetSelectedSensorName(string origSensorName)
        {
            if (this.btnActivate.InvokeRequired)
            {
                this.btnActivate.Invoke(new SetSelectedSensorNameInvoked(SetSelectedSensorName), origSensorName);
                return;
            }
            sensorName = origSensorName;

            // The caption is rebuilt with the same activate or deactivate prefix it already has,
            // so changing the sensor never changes the activation state. If the caption starts
            // with neither prefix, btnActivate is left unchanged.
            if (btnActivate.Text.StartsWith(DalraVio.Properties.Resources.btnActivate))
            {
                CheckTextForMultiLine(btnActivate, DalraVio.Properties.Resources.btnActivate + " " + DalraVio.Properties.Resources.stringFor, sensorName);
            }
            else if (btnActivate.Text.StartsWith(DalraVio.Properties.Resources.btnDeActivate))
            {
                CheckTextForMultiLine(btnActivate, DalraVio.Properties.Resources.btnDeActivate + " " + DalraVio.Properties.Resources.stringFor, sensorName);
            }
            
            btnRemoveSensor.Text = DalraVio.Properties.Resources.btnRemove + " " + sensorName;
        }

        private void CheckTextForMultiLine(Button btnActivate, string part1, string part2)
        {
            string test = part1 + " " + part2;
            // The text width plus the button's left and right margins is compared with the button
            // width. For example, a measured width of 160 plus margins of 3 and 3 gives 166, which
            // is more than 149. The text is then split after part1 and the button is made 42 high.
            // Otherwise the text stays on one line at 23 high.
            int length = (int)TextRenderer.MeasureText(test, btnActivate.Font).Width + btnActivate.Margin.Left + btnActivate.Margin.Right;
            if (length > btnActivate.Width)
            {
                btnActivate.Text = part1 + "\n\r" + part2;
                btnActivate.Height = 42;
            }
            else
            {
                btnActivate.Text = test;
                btnActivate.Height = 23;
            }
        }

        /// <summary>
        /// user wants to activate or deacitvate the configuration. 
        /// </summary>
        public event EventHandler ActivationButtonClicked, DeactivationButtonClicked, ShowHelpLinesClicked;

        public void btnActivate_Click(object sender, EventArgs e)
        {
            try
            {
                // The current caption prefix decides which event is raised. The caption is then
                // switched to the opposite prefix, so the next click performs the reverse action.
                // Exceptions from the handlers are reported as warnings, and whatever steps were
                // not yet done are skipped.
                if (btnActivate.Text.StartsWith(DalraVio.Properties.Resources.btnActivate))
                {
                    //activation
                    if (ActivationButtonClicked != null)
                    {
                        ActivationButtonClicked(sender, EventArgs.Empty);
                    }
                    CheckTextForMultiLine(btnActivate, DalraVio.Properties.Resources.btnDeActivate + " " + DalraVio.Properties.Resources.stringFor, sensorName);
                    // While the control is active, help lines can be toggled and the
                    // targets/objects choice is locked. Deactivation reverses both.
                    chkShowHelpLines.Enabled = true;
                    if (ShowHelpLinesClicked != null)
                    {
                        ShowHelpLinesClicked(sender, e);
                    }
                    this.grpShowTargetsOrObjects.Enabled = false;
                }
                else if (btnActivate.Text.StartsWith(DalraVio.Properties.Resources.btnDeActivate))
                {
                    //deactivation
                    if (DeactivationButtonClicked != null)
                    {
                        DeactivationButtonClicked(sender, EventArgs.Empty);
                    }
                    CheckTextForMultiLine(btnActivate, DalraVio.Properties.Resources.btnActivate + " " + DalraVio.Properties.Resources.stringFor, sensorName);
                    chkShowHelpLines.Enabled = false;
                    if (ShowHelpLinesClicked != null)
                    {
                        ShowHelpLinesClicked(sender, e);
                    }
                    this.grpShowTargetsOrObjects.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Warning, false);
            }
        }


        //UPDATE PROGRESS
        public App.Controls.SFProgressBar ProgressBar
        {
            get { return this.progressBar1; }
        }

        public void UpdateProgessBar(int percent, string text)
        {
            if (this.progressBar1.InvokeRequired)
            {
                // If another thread already holds the lock while marshalling an update, this
                // update is dropped instead of queued. Because Invoke waits for the UI thread, the
                // lock is held until the bar has actually been updated.
                if (!System.Threading.Monitor.TryEnter(this.progressBar1)) return;
                this.Invoke(new UpdateProgessBarInvoked(UpdateProgessBar), percent, text);
                System.Threading.Monitor.Exit(this.progressBar1);
                return;
            }

            // A value of -1 signals failure: the bar is shown full in red. The red colour stays
            // until ResetProgressBar restores green.
            if (percent == -1)
            {
                percent = 100;
                this.progressBar1.ForeColor = Color.Red;
            }

            if (this.progressBar1.Maximum != 100)
            {
                this.progressBar1.Maximum = 100;
            }
            if (this.progressBar1.Minimum != 0)
            {
                this.progressBar1.Minimum = 0;
            }
            if (this.progressBar1.Value != percent)
            {
                // Values outside 0 to 100 other than -1 leave the bar position unchanged, but the
                // text is still applied. For example, 150 keeps the old value and shows the new
                // text.
                if (percent <= 100 && percent >= 0)
                {
                    this.progressBar1.Value = percent;
                }
            }
            this.progressBar1.Text = text;
            this.progressBar1.Invalidate();
            
        }

        internal void ResetProgressBar()
        {
            if (this.progressBar1.InvokeRequired)
            {
                this.Invoke(new ResetProgressBarInvoked(ResetProgressBar));
                return;
            }

            // The colour is set before the value is cleared, so a bar turned red by a -1 update
            // returns to the normal colour.
            this.progressBar1.ForeColor = Color.LimeGreen;            
            this.UpdateProgessBar(0, string.Empty);
        }

        private void chkShowHelpLines_CheckedChanged(object sender, EventArgs e)
        {            
            // Changes are ignored while the checkbox is disabled, which covers both programmatic
            // assignment from the Settings setter and the inactive state. When enabled, Settings
            // must already be assigned.
            if (this.chkShowHelpLines.Enabled)
            {
                settings.ShowHelpLines = this.chkShowHelpLines.Checked;
                if (ShowHelpLinesClicked != null)
                {
                    ShowHelpLinesClicked(sender, e);
                }
            }
        }        

        public event EventHandler RemoveSensorButtonClicked, AddNewSensorButtonClicked;

        private void btnRemoveSensor_Click(object sender, EventArgs e)
        {
            if (RemoveSensorButtonClicked != null)
            { 
                RemoveSensorButtonClicked(sender, e);
            }
        }
                
        private void btnAddNewSensor_Click(object sender, EventArgs e)
        {
            if (AddNewSensorButtonClicked != null)
            {
                AddNewSensorButtonClicked(sender, e);
            }
        }

        /// <summary>
        /// switch the originalSensorName (e.g.: TMIB4ID0x0a) to (UMRR_ID0x0a).
        /// For name without "id0x0a" there was no difference in the past
        /// </summary>
        /// <param name="originalSensorName"></param>
        /// <returns></returns>
        static internal string GetUMRRSensorName(string originalSensorName)
        {
            // For example, "SENSORID0x0a" has "ID" at index 6 and gives "UMRR_ID0x0a". A name that
            // starts with "ID" (index 0), has no "ID", or contains "TMIB" is returned unchanged.
            int indexId0x0a = originalSensorName.IndexOf("ID");
            if (indexId0x0a > 0 && !originalSensorName.Contains("TMIB"))
            {
                return "UMRR_" + originalSensorName.Substring(indexId0x0a);
            }
            return originalSensorName;
        }

        private void btnHelp_Click(object sender, EventArgs e)
        {
            // For example, the keyword "Alignment" gives "HowTo.TMConfigurator.Alignment.html".
            string onlineDoc = "HowTo.TMConfigurator." + onlineHelpKeyword + ".html";
            App.Forms.MainForm.Instance.MainForm_HelpRequested_ByString(onlineDoc);
        }

        /// <summary>
        /// show targets or objects changed
        /// </summary>
        public event EventHandler ShowTargetsOrObjectsChanged;
        
        /// <summary>
        /// show targets (otherwise objects)
        /// </summary>
        public bool ShowTargets { get; set; }
        
        private void radShowTargets_CheckedChanged(object sender, EventArgs e)
        {
            // Both radio buttons are wired to this handler, so one switch raises it for each
            // button. ShowTargets is always read from radShowTargets, whichever button sent the
            // event.
            this.ShowTargets = this.radShowTargets.Checked;
            if (this.ShowTargetsOrObjectsChanged != null)
            {
                this.ShowTargetsOrObjectsChanged(sender, e);
            }
        }

        /// <summary>
        /// activate this group box if you really need it
        /// </summary>
        public void ActivateTargetOrObjectsGrpBox(bool showTargets)
        {            
            this.grpShowTargetsOrObjects.Visible = true;
            // The handlers are detached so that setting the radio buttons in code raises no
            // ShowTargetsOrObjectsChanged. ShowTargets keeps its previous value until the user
            // changes a radio button.
            this.radShowTargets.CheckedChanged -= new EventHandler(radShowTargets_CheckedChanged);
            this.radShowObjects.CheckedChanged -= new EventHandler(radShowTargets_CheckedChanged);
            this.radShowTargets.Checked = showTargets;
            this.radShowObjects.Checked = !showTargets;
            this.radShowTargets.CheckedChanged += new EventHandler(radShowTargets_CheckedChanged);
            this.radShowObjects.CheckedChanged += new EventHandler(radShowTargets_CheckedChanged);
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The components container disposes whatever components were registered in it. Child
            // controls are disposed by base.Dispose through the Controls collection.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblConfigTypeName1 = new System.Windows.Forms.Label();
            this.btnActivate = new System.Windows.Forms.Button();
            this.lblConfigTypeName2 = new System.Windows.Forms.Label();
            this.grpHelpLines = new System.Windows.Forms.GroupBox();
            this.chkShowHelpLines = new System.Windows.Forms.CheckBox();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.grpShowTargetsOrObjects = new System.Windows.Forms.GroupBox();
            this.radShowObjects = new System.Windows.Forms.RadioButton();
            this.radShowTargets = new System.Windows.Forms.RadioButton();
            this.btnRemoveSensor = new System.Windows.Forms.Button();
            this.btnAddNewSensor = new System.Windows.Forms.Button();
            this.btnCustom = new System.Windows.Forms.Button();
            this.progressBar1 = new SmartFrame.App.Controls.SFProgressBar();
            this.btnHelp = new System.Windows.Forms.Button();
            this.grpHelpLines.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.grpShowTargetsOrObjects.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblConfigTypeName1
            // 
            this.lblConfigTypeName1.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblConfigTypeName1.Location = new System.Drawing.Point(3, 0);
            this.lblConfigTypeName1.Name = "lblConfigTypeName1";
            this.lblConfigTypeName1.Size = new System.Drawing.Size(152, 13);
            this.lblConfigTypeName1.TabIndex = 5;
            this.lblConfigTypeName1.Text = "Configure";
            // 
            // btnActivate
            // 
            this.btnActivate.Location = new System.Drawing.Point(3, 135);
            this.btnActivate.Name = "btnActivate";
            this.btnActivate.Size = new System.Drawing.Size(149, 23);
            this.btnActivate.TabIndex = 4;
            this.btnActivate.Text = "Deactivate for UMRR_ID10";
            this.btnActivate.UseVisualStyleBackColor = true;
            this.btnActivate.Click += new System.EventHandler(this.btnActivate_Click);
            // 
            // lblConfigTypeName2
            // 
            this.lblConfigTypeName2.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblConfigTypeName2.Location = new System.Drawing.Point(3, 13);
            this.lblConfigTypeName2.Name = "lblConfigTypeName2";
            this.lblConfigTypeName2.Size = new System.Drawing.Size(149, 13);
            this.lblConfigTypeName2.TabIndex = 6;
            this.lblConfigTypeName2.Text = "Alignment";
            // 
            // grpHelpLines
            // 
            this.grpHelpLines.Controls.Add(this.chkShowHelpLines);
            this.grpHelpLines.Location = new System.Drawing.Point(3, 193);
            this.grpHelpLines.Name = "grpHelpLines";
            this.grpHelpLines.Size = new System.Drawing.Size(149, 41);
            this.grpHelpLines.TabIndex = 10;
            this.grpHelpLines.TabStop = false;
            this.grpHelpLines.Text = "Helplines";
            this.grpHelpLines.Visible = false;
            // 
            // chkShowHelpLines
            // 
            this.chkShowHelpLines.AutoSize = true;
            this.chkShowHelpLines.Location = new System.Drawing.Point(6, 18);
            this.chkShowHelpLines.Name = "chkShowHelpLines";
            this.chkShowHelpLines.Size = new System.Drawing.Size(53, 17);
            this.chkShowHelpLines.TabIndex = 0;
            this.chkShowHelpLines.Text = "Show";
            this.chkShowHelpLines.UseVisualStyleBackColor = true;
            this.chkShowHelpLines.CheckedChanged += new System.EventHandler(this.chkShowHelpLines_CheckedChanged);
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.Controls.Add(this.lblConfigTypeName1);
            this.flowLayoutPanel1.Controls.Add(this.lblConfigTypeName2);
            this.flowLayoutPanel1.Controls.Add(this.grpShowTargetsOrObjects);
            this.flowLayoutPanel1.Controls.Add(this.btnRemoveSensor);
            this.flowLayoutPanel1.Controls.Add(this.btnAddNewSensor);
            this.flowLayoutPanel1.Controls.Add(this.btnActivate);
            this.flowLayoutPanel1.Controls.Add(this.btnCustom);
            this.flowLayoutPanel1.Controls.Add(this.grpHelpLines);
            this.flowLayoutPanel1.Controls.Add(this.progressBar1);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel1.MaximumSize = new System.Drawing.Size(260, 300);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(158, 268);
            this.flowLayoutPanel1.TabIndex = 1;
            // 
            // grpShowTargetsOrObjects
            // 
            this.grpShowTargetsOrObjects.Controls.Add(this.radShowObjects);
            this.grpShowTargetsOrObjects.Controls.Add(this.radShowTargets);
            this.grpShowTargetsOrObjects.Location = new System.Drawing.Point(3, 29);
            this.grpShowTargetsOrObjects.Name = "grpShowTargetsOrObjects";
            this.grpShowTargetsOrObjects.Size = new System.Drawing.Size(149, 42);
            this.grpShowTargetsOrObjects.TabIndex = 13;
            this.grpShowTargetsOrObjects.TabStop = false;
            this.grpShowTargetsOrObjects.Text = "Show";
            // 
            // radShowObjects
            // 
            this.radShowObjects.AutoSize = true;
            this.radShowObjects.Location = new System.Drawing.Point(73, 19);
            this.radShowObjects.Name = "radShowObjects";
            this.radShowObjects.Size = new System.Drawing.Size(61, 17);
            this.radShowObjects.TabIndex = 1;
            this.radShowObjects.TabStop = true;
            this.radShowObjects.Text = "Objects";
            this.radShowObjects.UseVisualStyleBackColor = true;
            this.radShowObjects.CheckedChanged += new System.EventHandler(this.radShowTargets_CheckedChanged);
            // 
            // radShowTargets
            // 
            this.radShowTargets.AutoSize = true;
            this.radShowTargets.Location = new System.Drawing.Point(6, 19);
            this.radShowTargets.Name = "radShowTargets";
            this.radShowTargets.Size = new System.Drawing.Size(61, 17);
            this.radShowTargets.TabIndex = 0;
            this.radShowTargets.TabStop = true;
            this.radShowTargets.Text = "Targets";
            this.radShowTargets.UseVisualStyleBackColor = true;
            this.radShowTargets.CheckedChanged += new System.EventHandler(this.radShowTargets_CheckedChanged);
            // 
            // btnRemoveSensor
            // 
            this.btnRemoveSensor.Location = new System.Drawing.Point(3, 77);
            this.btnRemoveSensor.Name = "btnRemoveSensor";
            this.btnRemoveSensor.Size = new System.Drawing.Size(149, 23);
            this.btnRemoveSensor.TabIndex = 11;
            this.btnRemoveSensor.Text = "Remove UMRR_ID10";
            this.btnRemoveSensor.UseVisualStyleBackColor = true;
            this.btnRemoveSensor.Visible = false;
            this.btnRemoveSensor.Click += new System.EventHandler(this.btnRemoveSensor_Click);
            // 
            // btnAddNewSensor
            // 
            this.btnAddNewSensor.Location = new System.Drawing.Point(3, 106);
            this.btnAddNewSensor.Name = "btnAddNewSensor";
            this.btnAddNewSensor.Size = new System.Drawing.Size(149, 23);
            this.btnAddNewSensor.TabIndex = 12;
            this.btnAddNewSensor.Text = "Add new UMRR";
            this.btnAddNewSensor.UseVisualStyleBackColor = true;
            this.btnAddNewSensor.Visible = false;
            this.btnAddNewSensor.Click += new System.EventHandler(this.btnAddNewSensor_Click);
            // 
            // btnCustom
            // 
            this.btnCustom.Location = new System.Drawing.Point(3, 164);
            this.btnCustom.Name = "btnCustom";
            this.btnCustom.Size = new System.Drawing.Size(149, 23);
            this.btnCustom.TabIndex = 0;
            this.btnCustom.Text = "Custom";
            this.btnCustom.UseVisualStyleBackColor = true;
            this.btnCustom.Visible = false;
            // 
            // progressBar1
            // 
            this.progressBar1.ForeColor = System.Drawing.Color.YellowGreen;
            this.progressBar1.Location = new System.Drawing.Point(3, 240);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(149, 25);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressBar1.TabIndex = 7;
            // 
            // btnHelp
            // 
            this.btnHelp.Location = new System.Drawing.Point(132, 4);
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.Size = new System.Drawing.Size(20, 20);
            this.btnHelp.TabIndex = 13;
            this.btnHelp.Text = "?";
            this.btnHelp.UseVisualStyleBackColor = true;
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // ActivationControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Name = "ActivationControl";
            this.Size = new System.Drawing.Size(158, 268);
            this.grpHelpLines.ResumeLayout(false);
            this.grpHelpLines.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.grpShowTargetsOrObjects.ResumeLayout(false);
            this.grpShowTargetsOrObjects.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion        

        private IContainer components;
        private Label lblConfigTypeName1;
        /// <summary>
        /// This button is public, so external code can change its Text. Because btnActivate_Click
        /// and SetSelectedSensorName read the caption prefix as the activation state, any text
        /// written here must keep the activate or deactivate prefix.
        /// </summary>
        public Button btnActivate;
        private Label lblConfigTypeName2;
        /// <summary>
        /// The progress bar sits last in the flow panel at design time. AlignControls moves it and
        /// UpdateProgessBar drives its value, colour and text.
        /// </summary>
        private App.Controls.SFProgressBar progressBar1;
        private GroupBox grpHelpLines;
        private CheckBox chkShowHelpLines;
        private FlowLayoutPanel flowLayoutPanel1;
        public Button btnRemoveSensor;
        public Button btnAddNewSensor;
        private Button btnHelp;
        private GroupBox grpShowTargetsOrObjects;
        private RadioButton radShowObjects;
        private RadioButton radShowTargets;
        /// <summary>
        /// This button is hidden by default and has no click handler here. Being public, the host
        /// can show it and attach its own handler.
        /// </summary>
        public Button btnCustom;
    }
}
