/*
 * Shows a modal dialog for editing a CAN timing. The timing has a classic parameter set, picked
 * from presets or typed as prescaler, SJW and two segment values, and a CAN FD set picked from the
 * same presets, plus an auto-detect flag and an FD enable flag. The constructor clones the
 * caller's timing, and every control change writes into that clone. Only OK copies the clone's
 * values back onto the caller's object; Cancel leaves it alone. OK and Cancel each raise the
 * baudrate-changed event on the caller's timing parameter when raiseBaudrateChangedEvent is set.
 * BaudRateEditor opens the dialog from a property grid, and CANTimingConverter renders a timing as
 * a baudrate caption.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;
using System.Drawing.Design;
using SmartFrame.Modules.HW.CAN;

namespace SmartFrame.Modules.HW.CAN
{
    [Obsolete]
    public partial class BaudrateGenerator : Form
    {
        #region Properties

        /// <summary>
        /// The caller's own CANTiming object, not a copy; OK overwrites its fields, and
        /// BaudRateEditor returns it as the edited value.
        /// </summary>
        public CANTiming CANTimingOutput { get; set; }

        /// <summary>
        /// Working clone that every text box, combo and check box handler writes into, so abandoned
        /// edits never reach the caller.
        /// </summary>
        private CANTiming CANTimingInput { get; set; }

        /// <summary>
        /// Preset list shared by both combo boxes; Load adds one item per entry in list order, so a
        /// combo index is also an index into this list.
        /// </summary>
        private List<CANTimingParameter> PredefinedTimings { get; set; } = new List<CANTimingParameter>();
        #endregion

        /// <summary>
        /// This flag is used to track the cancel click. On cancel click no need to raise baudrate selected event.
        /// </summary>
        bool raiseBaudrateChangedEvent = true;

        #region CTOR
        public BaudrateGenerator(CANTiming canTimingInput)
        {
            // Cloning first keeps all edits off the caller's object until OK is pressed.
            CANTimingInput = canTimingInput.Clone() as CANTiming;
            CANTimingOutput = canTimingInput;

            // Creates the controls; setting the texts and check state below before this call would
            // throw on null controls.
            InitializeComponent();

            gbPreDefined.Text = Properties.Resources.gbPreDefined;
            gpPreDefinedFD.Text = Properties.Resources.gbPreDefined;
            gpDefine.Text = Properties.Resources.gpDefine;
            gpDefine.Text = Properties.Resources.gpDefine;
            gpChoosen.Text = Properties.Resources.gpChoosen;
            gbAutoDetect.Text = Properties.Resources.gbAutoDetect;
            chkEnableAuto.Text = Properties.Resources.chkEnableAuto;

            Text = Properties.Resources.title_BaudrateGenerator;
            btnOK.Text = SmartFrame.App.Properties.Resources.btnOK;
            btnCancel.Text = SmartFrame.App.Properties.Resources.btnCancel;

            // If this changes the check box, OncbCANFDChanged copies the value into the clone's
            // EnableCANFD.
            chkCANFD.Checked = canTimingInput.EnableCANFD;

            // Presets are only built here; the Load handler is what puts them into the combos.
            SetUpPreDefinedTimings();
        }

        private void SetUpPreDefinedTimings()
        {
            // Clearing first keeps a repeated call from adding the presets twice.
            PredefinedTimings.Clear();

            // Each preset's Baudrate, as computed by CANTimingParameter, becomes its combo caption
            // in the Load handler.
            PredefinedTimings.Add(new CANTimingParameter(1, 2, 4, 3));
            PredefinedTimings.Add(new CANTimingParameter(1, 2, 6, 3));
            PredefinedTimings.Add(new CANTimingParameter(1, 2, 8, 7));
            PredefinedTimings.Add(new CANTimingParameter(2, 3, 8, 7));
            PredefinedTimings.Add(new CANTimingParameter(4, 2, 8, 7));
            PredefinedTimings.Add(new CANTimingParameter(4, 4, 11, 8));
            PredefinedTimings.Add(new CANTimingParameter(32, 4, 16, 8));
        }
        #endregion
        #region EventHandlers

        private void BaudrateGenerator_Load(object sender, EventArgs e)
        {
            cmbPredefinedTimings.Items.Clear();
            // Both indexes default to the first preset when no preset matches the input. If
            // several presets match, the later one wins because each match overwrites the index.
            int selectedIndex = 0;
            int selectedIndexFD = 0;
            foreach (CANTimingParameter timing in PredefinedTimings)
            {
                cmbPredefinedTimings.Items.Add(timing.Baudrate.ToString());
                cmbPredefinedTimingsFD.Items.Add(timing.Baudrate.ToString());
                // Equality is decided by CANTimingParameter.Equals, so a typed timing that equals
                // a preset gets that preset selected.
                if (timing.Equals(CANTimingInput.TimingParameter))
                {
                    selectedIndex = cmbPredefinedTimings.Items.Count - 1;
                }
                if (timing.Equals(CANTimingInput.TimingParameterFD))
                {
                    selectedIndexFD = cmbPredefinedTimingsFD.Items.Count - 1;
                }
            }
            // Setting the FD index runs the FD combo handler, which writes the preset into the
            // FD parameters, so the input's own FD values are kept here and put back afterwards.
            var fdPrescaler = CANTimingInput.TimingParameterFD.Prescaler;
            var fdSJW = CANTimingInput.TimingParameterFD.SJW;
            var fdTSeg1 = CANTimingInput.TimingParameterFD.TSeg1;
            var fdTSeg2 = CANTimingInput.TimingParameterFD.TSeg2;
            // Setting the index in code does not raise SelectionChangeCommitted, so only the shown
            // text changes here; the FD combo listens to SelectedIndexChanged instead and does
            // react.
            cmbPredefinedTimings.SelectedIndex = selectedIndex;
            cmbPredefinedTimingsFD.SelectedIndex = selectedIndexFD;
            CANTimingInput.TimingParameterFD.Prescaler = fdPrescaler;
            CANTimingInput.TimingParameterFD.SJW = fdSJW;
            CANTimingInput.TimingParameterFD.TSeg1 = fdTSeg1;
            CANTimingInput.TimingParameterFD.TSeg2 = fdTSeg2;
            // Writes the input's own values into the boxes, whose TextChanged handlers store them
            // back into the clone and refresh the shown baudrate.
            UpdateCurrentTimingValues(CANTimingInput.TimingParameter, CANTimingInput.TimingParameterFD, CANTimingInput.AutoDetectBaudrate);
        }
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Switching TopMost on and straight off raises a modal dialog above other windows
            // without pinning it there.
            if (Modal) // bring it to front:
            {
                this.TopMost = true;
                this.TopMost = false;
            }
        }

        /// <summary>
        /// Fills the text boxes from the given parameter sets. A null set leaves its boxes
        /// untouched, and a null autodetect leaves the check box as it is. Each text assignment
        /// runs txtTimingValue_TextChanged, so the values also land in the clone.
        /// </summary>
        private void UpdateCurrentTimingValues(CANTimingParameter timing, CANTimingParameter timingFD, bool? autodetect)
        {
            // The flag is cleared while the boxes are rewritten and set back at the end.
            raiseBaudrateChangedEvent = false;
            if (timing != null)
            {
                this.txtPrescaler.Text = timing.Prescaler.ToString();
                this.txtSJW.Text = timing.SJW.ToString();
                this.txtTSeg1.Text = timing.TSeg1.ToString();
                this.txtTSeg2.Text = timing.TSeg2.ToString();
                this.txtGeneratedBaudrate.Text = timing.Baudrate.ToString();
                // Auto-detect is applied only together with a classic parameter set.
                if (autodetect != null)
                    this.chkEnableAuto.Checked = autodetect.Value;
            }

            if (timingFD != null)
            {
                this.txtPrescalerFD.Text = timingFD.Prescaler.ToString();
                this.txtSJWFD.Text = timingFD.SJW.ToString();
                this.txtTSeg1FD.Text = timingFD.TSeg1.ToString();
                this.txtTSeg2FD.Text = timingFD.TSeg2.ToString();
            }

            raiseBaudrateChangedEvent = true;
        }

        private void cmbPredefinedTimings_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // Passes the current check state, so picking a preset keeps auto-detect unchanged and
            // leaves the FD boxes alone.
            UpdateCurrentTimingValues(PredefinedTimings[cmbPredefinedTimings.SelectedIndex], null, chkEnableAuto.Checked);
        }

        private void cmbPredefinedTimingsFD_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // Wired to SelectedIndexChanged, so it also runs when Load sets the index in code. It
            // fills only the FD boxes, which are read-only and change only through this path or
            // Load.
            UpdateCurrentTimingValues(null, PredefinedTimings[cmbPredefinedTimingsFD.SelectedIndex], null);
        }

        /// <summary>
        /// Shared by all eight timing boxes; it dispatches on the control's Name, so renaming a box
        /// in the designer stops its value from being stored without any error.
        /// </summary>
        private void txtTimingValue_TextChanged(object sender, EventArgs e)
        {
            TextBox txt = sender as TextBox;
            if (txt == null)
            {
                return;
            }
            // Empty text is ignored, so clearing a box before typing does not show an error.
            if (txt.Text == "")
                return;

            // r ends up true only when a value in range was parsed and stored.
            bool r = true;
            byte tValue = 0;

            switch (txt.Name)
            {
                case "txtPrescaler":
                    // Example: typing 40 here fails the 1 to 32 range and shows the Min 1, Max 32
                    // message. The clone keeps its previous prescaler while the box still shows
                    // 40.
                    if ((r = Parse(txt.Text, 1, 32, "Prescaler", out tValue)))
                    {
                        CANTimingInput.TimingParameter.Prescaler = tValue;
                    }
                    break;
                case "txtSJW":
                    if ((r = Parse(txt.Text, 1, 4, "CAN-Synchronisation-Jump-Width", out tValue)))
                    {
                        CANTimingInput.TimingParameter.SJW = tValue;
                    }
                    break;
                case "txtTSeg1":
                    if ((r = Parse(txt.Text, 1, 16, "CAN-Time-Segment1", out tValue)))
                    {
                        CANTimingInput.TimingParameter.TSeg1 = tValue;
                    }

                    break;
                case "txtTSeg2":
                    if ((r = Parse(txt.Text, 1, 8, "CAN-Time-Segment2", out tValue)))
                    {
                        CANTimingInput.TimingParameter.TSeg2 = tValue;
                    }

                    break;

                // FD values are checked against the same ranges as the classic ones.
                case "txtPrescalerFD":
                    if ((r = Parse(txt.Text, 1, 32, "Prescaler", out tValue)))
                    {
                        CANTimingInput.TimingParameterFD.Prescaler = tValue;
                    }
                    break;
                case "txtSJWFD":
                    if ((r = Parse(txt.Text, 1, 4, "CAN-Synchronisation-Jump-Width", out tValue)))
                    {
                        CANTimingInput.TimingParameterFD.SJW = tValue;
                    }
                    break;
                case "txtTSeg1FD":
                    if ((r = Parse(txt.Text, 1, 16, "CAN-Time-Segment1", out tValue)))
                    {
                        CANTimingInput.TimingParameterFD.TSeg1 = tValue;
                    }

                    break;
                case "txtTSeg2FD":
                    if ((r = Parse(txt.Text, 1, 8, "CAN-Time-Segment2", out tValue)))
                    {
                        CANTimingInput.TimingParameterFD.TSeg2 = tValue;
                    }

                    break;
                default:
                    // Any other sender name stores nothing and skips the baudrate refresh.
                    r = false;
                    break;

            }
            if (r)    // change value
            {
                // Only the classic parameter's baudrate is recalculated and displayed, also after
                // an FD value changes.
                CANTimingInput.TimingParameter.CalculateBaudrate();
                txtGeneratedBaudrate.Text = CANTimingInput.TimingParameter.Baudrate.ToString();
            }
        }

        /// <summary>
        /// Returns true only when input parses as a byte within lower to upper inclusive. Text that
        /// is not a byte, such as "-1", "abc" or "300", returns false silently; only a parsed byte
        /// outside the range shows a message box.
        /// </summary>
        private bool Parse(string input, byte lower, byte upper, string name, out byte result)
        {


            if (byte.TryParse(input, out result))
            {
                if (result < lower || result > upper)
                {
                    MessageBox.Show(string.Format("Wrong {0} value: Min: {1}, Max: {2}", name, lower, upper));
                    return false;
                }
                return true;
            }
            return false;
        }

        private void chkEnableAuto_CheckedChanged(object sender, EventArgs e)
        {
            // Also runs when UpdateCurrentTimingValues sets Checked, keeping the clone in step
            // with the box.
            CANTimingInput.AutoDetectBaudrate = this.chkEnableAuto.Checked;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // The caller's timing is unchanged here, so raising the event lets listeners refresh
            // from the values it still holds. The button's DialogResult closes the dialog.
            if (raiseBaudrateChangedEvent)
            {
                // Changes will NOT to be saved. Raise event to update the parent timing values.
                CANTimingOutput.TimingParameter.RaiseBaudrateChangedEvent();
            }
        }

		private void btnOK_Click(object sender, EventArgs e)
		{
            // Copies the clone's four settings onto the caller's object, which BaudRateEditor then
            // returns.
            CANTimingOutput.AutoDetectBaudrate = CANTimingInput.AutoDetectBaudrate;
            CANTimingOutput.TimingParameter = CANTimingInput.TimingParameter;
            CANTimingOutput.TimingParameterFD = CANTimingInput.TimingParameterFD;
            CANTimingOutput.EnableCANFD = CANTimingInput.EnableCANFD;

			if (raiseBaudrateChangedEvent)
			{
                // So the changes will be saved now. Raise event to parent to update the new values.
                CANTimingOutput.TimingParameter.RaiseBaudrateChangedEvent();
            }
        }

        private void OncbCANFDChanged(object sender, EventArgs e)
        {
            // Only the flag changes; the FD boxes and combo stay as they are whether or not FD is
            // enabled.
            CANTimingInput.EnableCANFD = chkCANFD.Checked;
        }
        #endregion
    }

    [Obsolete]
    public class BaudRateEditor : UITypeEditor
    {
        BaudrateGenerator brg;
        /// <summary>
        /// Modal style makes the property grid offer a button that opens the dialog.
        /// </summary>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        /// <summary>
        /// Only CANTiming values open the dialog; other values pass through unchanged.
        /// CANTimingOutput is the same object the dialog received, so the returned value is the
        /// original instance after OK or Cancel alike, edited in place on OK.
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (value is CANTiming)
            {
                brg = new BaudrateGenerator((CANTiming)value);
                if (brg.ShowDialog() == DialogResult.OK)
                {
                    value = brg.CANTimingOutput;
                }
            }
            // UITypeEditor's base EditValue returns value as given.
            return base.EditValue(context, provider, value);
        }
    }

    [Obsolete]
    public class CANTimingConverter : Int32Converter
    {
        #region Type Converter

        /// <summary>
        /// Reports CANTiming as a supported target type; all other targets are decided by
        /// Int32Converter.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(CANTiming))
            {
                return true;
            }

            return base.CanConvertTo(context, destinationType);
        }

        /// <summary>
        /// A CANTiming shown as text becomes "Baudrate:" plus its classic baudrate, so a Baudrate
        /// of 500 gives "Baudrate:500". Every other case goes to Int32Converter.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is CANTiming)
            {
                CANTiming theValue = (CANTiming)value;

                return "Baudrate:" + theValue.TimingParameter.Baudrate;
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        #endregion
    }
}
