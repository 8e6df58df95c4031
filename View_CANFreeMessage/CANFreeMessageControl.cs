/*
 * Builds a fixed-layout WinForms editor for one CAN free message and keeps a CANFreeMessage in
 * step with its fields. Every field change copies all fields into the message, except while
 * PreDefinedFreeMessage fills the fields from a cloned message, which the filling flag marks.
 * SetClickHandler adds the form's handlers and stores the send handler in a field, so the send
 * button and the loop timer both call it; ResetClickHandler removes them again and stops the
 * timer. GetObjectData and the serialisation constructor save and restore the chosen name and the
 * message.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;
using SmartFrame.App.Manager;
using SmartFrame.Basic;
using SmartFrame.Modules.View.CANFreeMessage.Properties;

namespace SmartFrame.Modules.View.CANFreeMessage
{
    /// <summary>
    /// Editor of one free message: name, channel, identifier, length, eight data bytes, delay, loop
    /// and manipulation. The form's handlers are given by SetClickHandler; send, save, save to, add
    /// and remove are buttons (the last four on a panel), the name is chosen in a combo box. With
    /// Loop the send button starts and stops sending every Delay milliseconds. Kept in the
    /// settings, so it stores its name and message.
    /// </summary>
    [Serializable]
    public class CANFreeMessageControl : UserControl, ISerializable
    {
        /// <summary>
        /// Replaced by a clone on each PreDefinedFreeMessage set, so the message passed in is not
        /// edited by the fields; CurrentFreeMessage hands out this live instance.
        /// </summary>
        private CANFreeMessage freeMessage = new CANFreeMessage();
        /// <summary>
        /// Without it, each TextChanged during a fill would copy the fields not yet filled, which
        /// still show the old message, over the new message.
        /// </summary>
        private bool filling;
        /// <summary>
        /// Null before SetClickHandler and after ResetClickHandler; both callers use ?.Invoke, so a
        /// click or tick then sends nothing.
        /// </summary>
        private EventHandler sendHandler;

        private ComboBox cmbName = new ComboBox();
        private ComboBox cmbCAN = new ComboBox();
        private TextBox txtIdentifier = new TextBox();
        private TextBox txtLength = new TextBox();
        /// <summary>
        /// The slots stay null until the constructor's loop creates the boxes, which has to happen
        /// before its closing PreDefinedFreeMessage call.
        /// </summary>
        private TextBox[] txtDataBytes = new TextBox[8];
        private TextBox txtDelay = new TextBox();
        private CheckBox chkLoop = new CheckBox();
        private CheckBox chkManipulation = new CheckBox();
        private Button btnSend = new Button();
        private Panel pnlButtons = new Panel();
        private Button btnSave = new Button();
        private Button btnSaveTo = new Button();
        private Button btnAddNext = new Button();
        private Button btnRemove = new Button();
        /// <summary>
        /// A Windows Forms timer, so Tick runs on the UI thread alongside the click handlers; its
        /// Interval must be at least 1.
        /// </summary>
        private Timer loopTimer = new Timer();

        /// <summary>
        /// Calling SetClickHandler twice would add each Click handler twice; this shows whether the
        /// handlers are wired.
        /// </summary>
        public bool AreClickHandlerSet { get; private set; }

        public string ChoosenFreeMessageName
        {
            get { return cmbName.Text; }
            set { cmbName.Text = value; }
        }

        /// <summary>
        /// The message the fields edit.
        /// </summary>
        public CANFreeMessage CurrentFreeMessage
        {
            get { return freeMessage; }
        }

        /// <summary>
        /// Shows a copy of the message, which the fields then edit.
        /// </summary>
        public CANFreeMessage PreDefinedFreeMessage
        {
            set
            {
                freeMessage = (CANFreeMessage)value.Clone();
                filling = true;
                cmbCAN.Text = freeMessage.CANNumber;
                txtIdentifier.Text = freeMessage.Identifier;
                txtLength.Text = freeMessage.Length;
                for (int i = 0; i < txtDataBytes.Length; i++)
                {
                    txtDataBytes[i].Text = freeMessage.DataBytes[i];
                }
                txtDelay.Text = freeMessage.Delay;
                // Setting Checked to a new value raises chkLoop_CheckedChanged, where filling
                // mutes only the Field_Changed call, so it still relabels the send button and,
                // when unchecking, stops the loop.
                chkLoop.Checked = freeMessage.ForLoop;
                chkManipulation.Checked = freeMessage.ForManipulation;
                filling = false;
            }
        }

        public CANFreeMessageControl()
        {
            Size = new Size(400, 80);
            BorderStyle = BorderStyle.FixedSingle;
            cmbName.Text = Resources.unnamedMessage;
            Place(cmbName, 2, 3, 160);
            Place(pnlButtons, 236, 1, 160);
            pnlButtons.Height = 24;
            // PlaceButton positions are inside pnlButtons: 0-44, 46-110, 112-134 and 136-158 fit
            // its 160-pixel width.
            PlaceButton(btnSave, Resources.btnSave, 0, 44);
            PlaceButton(btnSaveTo, Resources.btnSaveTo, 46, 64);
            PlaceButton(btnAddNext, "+", 112, 22);
            PlaceButton(btnRemove, "-", 136, 22);

            AddLabel(Resources.lblCAN, 2, 30);
            Place(cmbCAN, 32, 27, 58);
            AddLabel(Resources.lblID, 94, 30);
            Place(txtIdentifier, 114, 27, 60);
            AddLabel(Resources.lblLength, 178, 30);
            Place(txtLength, 222, 27, 22);
            chkManipulation.Text = "Manipulate";
            Place(chkManipulation, 248, 27, 80);
            btnSend.Text = Resources.btnSend;
            Place(btnSend, 328, 26, 68);

            for (int i = 0; i < txtDataBytes.Length; i++)
            {
                txtDataBytes[i] = new TextBox();
                // Box i starts at 2 + 31i, so box 7 runs from 219 to 249, just left of the delay
                // label at 250.
                Place(txtDataBytes[i], 2 + i * 31, 53, 30);
                txtDataBytes[i].TextChanged += Field_Changed;
            }
            AddLabel(Resources.lblDelay, 250, 56);
            Place(txtDelay, 312, 53, 36);
            chkLoop.Text = Resources.chkLoop;
            Place(chkLoop, 350, 53, 48);

            cmbCAN.DropDown += cmbCAN_DropDown;
            cmbCAN.TextChanged += Field_Changed;
            txtIdentifier.TextChanged += Field_Changed;
            txtLength.TextChanged += Field_Changed;
            txtDelay.TextChanged += Field_Changed;
            txtDelay.Validated += txtDelay_Validated;
            chkLoop.CheckedChanged += chkLoop_CheckedChanged;
            chkManipulation.CheckedChanged += Field_Changed;
            cmbName.DropDown += cmbName_DropDown;
            btnSend.Click += btnSend_Click;
            // The timer sends through the same handler with btnSend as sender, as a click does.
            loopTimer.Tick += (s, e) => sendHandler?.Invoke(btnSend, e);
            // Shows the initial message in the fields; freeMessage becomes a clone of it.
            PreDefinedFreeMessage = freeMessage;
        }

        public CANFreeMessageControl(SerializationInfo info, StreamingContext context)
            : this()
        {
            // this() has built the controls first, so the fill has fields to write into; the keys
            // must match GetObjectData.
            PreDefinedFreeMessage = (CANFreeMessage)info.GetValue("CurrentFreeMessage", typeof(CANFreeMessage));
            ChoosenFreeMessageName = info.GetString("ChoosenFreeMessageName");
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ChoosenFreeMessageName", ChoosenFreeMessageName);
            info.AddValue("CurrentFreeMessage", freeMessage, typeof(CANFreeMessage));
        }

        public void SetClickHandler(EventHandler save, EventHandler saveTo, EventHandler addNext, EventHandler remove, EventHandler chosenChanged, EventHandler send)
        {
            btnSave.Click += save;
            btnSaveTo.Click += saveTo;
            btnAddNext.Click += addNext;
            btnRemove.Click += remove;
            cmbName.SelectionChangeCommitted += chosenChanged;
            sendHandler = send;
            AreClickHandlerSet = true;
        }

        public void ResetClickHandler(EventHandler save, EventHandler saveTo, EventHandler addNext, EventHandler remove, EventHandler chosenChanged, EventHandler send)
        {
            // -= removes only a delegate equal to the one passed, so these must be the delegates
            // given to SetClickHandler.
            btnSave.Click -= save;
            btnSaveTo.Click -= saveTo;
            btnAddNext.Click -= addNext;
            btnRemove.Click -= remove;
            cmbName.SelectionChangeCommitted -= chosenChanged;
            sendHandler = null;
            loopTimer.Stop();
            // With the timer stopped, the label shows start-loop again when Loop is checked.
            btnSend.Text = chkLoop.Checked ? Resources.btnSend_StartLoop : Resources.btnSend;
            AreClickHandlerSet = false;
        }

        private void Place(Control control, int x, int y, int width)
        {
            control.Location = new Point(x, y);
            control.Width = width;
            Controls.Add(control);
        }

        private void PlaceButton(Button button, string text, int x, int width)
        {
            button.Text = text;
            button.SetBounds(x, 0, width, 23);
            pnlButtons.Controls.Add(button);
        }

        private void AddLabel(string text, int x, int y)
        {
            Label label = new Label();
            label.Text = text;
            // AutoSize sizes the label to its text, so the width of 0 that Place sets does not
            // hide it.
            label.AutoSize = true;
            Place(label, x, y, 0);
        }

        private void Field_Changed(object sender, EventArgs e)
        {
            if (filling)
            {
                return;
            }
            // All fields are copied as text on any change, with no checks; only the delay is
            // validated, when its box is left.
            freeMessage.CANNumber = cmbCAN.Text;
            freeMessage.Identifier = txtIdentifier.Text;
            freeMessage.Length = txtLength.Text;
            for (int i = 0; i < txtDataBytes.Length; i++)
            {
                freeMessage.DataBytes[i] = txtDataBytes[i].Text;
            }
            freeMessage.Delay = txtDelay.Text;
            freeMessage.ForLoop = chkLoop.Checked;
            freeMessage.ForManipulation = chkManipulation.Checked;
        }

        /// <summary>
        /// A delay must be 0 ms to 24 h; any other text is reported and set to 0.
        /// </summary>
        private void txtDelay_Validated(object sender, EventArgs e)
        {
            int delay;
            // 24 * 3600 * 1000 is 86,400,000 ms, within int. "abc", "-5" or "90000000" each give
            // the error; setting "0" then raises TextChanged, which stores it in the message.
            if (!int.TryParse(txtDelay.Text, out delay) || delay < 0 || delay > 24 * 3600 * 1000)
            {
                ErrorManager.Error(Resources.error_Delay);
                txtDelay.Text = "0";
            }
        }

        private void chkLoop_CheckedChanged(object sender, EventArgs e)
        {
            Field_Changed(sender, e);
            // Unchecking ends a running loop; checking only relabels, and the loop starts with the
            // next Send click.
            if (!chkLoop.Checked)
            {
                loopTimer.Stop();
            }
            btnSend.Text = chkLoop.Checked ? Resources.btnSend_StartLoop : Resources.btnSend;
        }

        /// <summary>
        /// Sends once; with Loop starts sending every Delay milliseconds, or stops it.
        /// </summary>
        private void btnSend_Click(object sender, EventArgs e)
        {
            // A click while looping only stops the timer and sends nothing.
            if (chkLoop.Checked && loopTimer.Enabled)
            {
                loopTimer.Stop();
                btnSend.Text = Resources.btnSend_StartLoop;
                return;
            }
            sendHandler?.Invoke(btnSend, e);
            if (chkLoop.Checked)
            {
                int delay;
                int.TryParse(txtDelay.Text, out delay);
                // A failed parse leaves delay 0, and Math.Max raises it to 1 because the timer
                // rejects an Interval below 1: text "" gives a 1 ms interval.
                loopTimer.Interval = Math.Max(1, delay);
                loopTimer.Start();
                btnSend.Text = Resources.btnSend_StopLoop;
            }
        }

        private void cmbName_DropDown(object sender, EventArgs e)
        {
            // FindForm gives the nearest form; when it is not a CANFreeMessageForm or has no list,
            // the old items stay.
            CANFreeMessageForm form = FindForm() as CANFreeMessageForm;
            if (form?.FreeMessageNameList != null)
            {
                cmbName.Items.Clear();
                cmbName.Items.AddRange(form.FreeMessageNameList.ToArray());
            }
        }

        /// <summary>
        /// Offers the channels the hardware monitor knows and the virtual one.
        /// </summary>
        private void cmbCAN_DropDown(object sender, EventArgs e)
        {
            cmbCAN.Items.Clear();
            // Rebuilt at each drop-down: the virtual channel first, then one entry per bus number
            // the hardware monitor lists.
            cmbCAN.Items.Add(CommunicationUtils.VirtualCanString);
            foreach (uint canNr in ModuleManager.Instance.HWMonitor.CANBusNumbers)
            {
                cmbCAN.Items.Add(CommunicationUtils.CANNumberString((int)canNr));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The timer is not in Controls or any container, so base.Dispose does not dispose
                // it.
                loopTimer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
