using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;
using SmartFrame.App.Manager;
using SmartFrame.Basic;
using SmartFrame.Modules.View.SMSCommand.Properties;

namespace SmartFrame.Modules.View.SMSCommand
{
    /// <summary>
    /// Editor of one SMSCommand: name, bus, device, parameter number, action, read/write mode,
    /// value, format and the sequence mark. The form's handlers are given by SetClickHandler; send,
    /// save, save to, add and remove are buttons (the last four on a panel), the name is chosen in
    /// a combo box. Kept in the settings, so it stores its name and command. Built with the command
    /// classes (DataPro_Commander) because SMSCommand reads stored formats through it.
    /// </summary>
    [Serializable]
    public partial class SMSCommandControl : UserControl, ISerializable
    {
        private static readonly DataTypes[] Formats = { DataTypes.Int, DataTypes.VirtualFloat, DataTypes.IEEE754Float, DataTypes.int8, DataTypes.uint8, DataTypes.int16, DataTypes.uint16, DataTypes.uint32 };
        private static readonly ReadWriteModes[] Modes = { ReadWriteModes.Write, ReadWriteModes.WriteRead, ReadWriteModes.ReadOnly };

        private SMSCommand currentCommand = new SMSCommand();
        private bool filling;

        private ComboBox cmbName = new ComboBox();
        private ComboBox cmbCAN = new ComboBox();
        private TextBox txtDevice = new TextBox();
        private TextBox txtParNr = new TextBox();
        private TextBox txtAction = new TextBox();
        private ComboBox cmbReadWrite = new ComboBox();
        private TextBox txtValue = new TextBox();
        private ComboBox cmbFormat = new ComboBox();
        private CheckBox chkSequence = new CheckBox();
        private Button btnSend = new Button();
        private Panel pnlButtons = new Panel();
        private Button btnSave = new Button();
        private Button btnSaveTo = new Button();
        private Button btnAddNext = new Button();
        private Button btnRemove = new Button();
        private Label lblCAN, lblDevice, lblParNr, lblAction, lblValue, lblFormat;

        public bool AreClickHandlerSet { get; private set; }

        public string ChoosenCommandName
        {
            get { return cmbName.Text; }
            set { cmbName.Text = value; }
        }

        /// <summary>
        /// The command the fields edit.
        /// </summary>
        public SMSCommand CurrentCommand
        {
            get { return currentCommand; }
        }

        /// <summary>
        /// The saved command the control stands for: the fields show and edit a copy of it, so the
        /// saved command changes only when it is saved again.
        /// </summary>
        public SMSCommand PreDefinedCommand
        {
            get { return preDefinedCommand; }
            set
            {
                preDefinedCommand = value;
                currentCommand = new SMSCommand(value ?? new SMSCommand());
                ShowCommand();
            }
        }
        private SMSCommand preDefinedCommand;

        public SMSCommandControl()
        {
            Size = new Size(250, 128);
            BorderStyle = BorderStyle.FixedSingle;
            Place(cmbName, 2, 3, 110);
            Place(pnlButtons, 114, 1, 134);
            pnlButtons.Height = 24;
            PlaceButton(btnSave, 0, 40);
            PlaceButton(btnSaveTo, 42, 48);
            PlaceButton(btnAddNext, 92, 20);
            PlaceButton(btnRemove, 114, 20);
            btnAddNext.Text = "+";
            btnRemove.Text = "-";

            lblCAN = AddLabel(2, 31);
            Place(cmbCAN, 40, 28, 62);
            lblDevice = AddLabel(106, 31);
            Place(txtDevice, 148, 28, 34);
            Place(btnSend, 186, 27, 60);
            lblParNr = AddLabel(2, 57);
            Place(txtParNr, 40, 54, 34);
            lblAction = AddLabel(78, 57);
            Place(txtAction, 120, 54, 40);
            Place(cmbReadWrite, 164, 54, 82);
            lblValue = AddLabel(2, 83);
            Place(txtValue, 40, 80, 74);
            lblFormat = AddLabel(118, 83);
            Place(cmbFormat, 164, 80, 82);
            Place(chkSequence, 2, 104, 160);
            // Shown by these names: the enums give several names per value.
            cmbReadWrite.Items.AddRange(new object[] { "Write", "WriteRead", "ReadOnly" });
            cmbFormat.Items.AddRange(new object[] { "Int", "VirtualFloat", "IEEE754Float", "int8", "uint8", "int16", "uint16", "uint32" });
            cmbReadWrite.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbFormat.DropDownStyle = ComboBoxStyle.DropDownList;
            UpdateLanguage();

            cmbName.DropDown += cmbName_DropDown;
            cmbCAN.DropDown += cmbCAN_DropDown;
            cmbCAN.TextChanged += Field_Changed;
            txtDevice.TextChanged += Field_Changed;
            txtParNr.TextChanged += Field_Changed;
            txtAction.TextChanged += Field_Changed;
            txtValue.TextChanged += Field_Changed;
            cmbReadWrite.SelectedIndexChanged += Field_Changed;
            cmbFormat.SelectedIndexChanged += Field_Changed;
            chkSequence.CheckedChanged += Field_Changed;
            ShowCommand();
        }

        public SMSCommandControl(SerializationInfo info, StreamingContext context)
            : this()
        {
            currentCommand = (SMSCommand)info.GetValue("CurrentCommand", typeof(SMSCommand));
            ShowCommand();
            ChoosenCommandName = info.GetString("ChoosenCommandName");
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ChoosenCommandName", ChoosenCommandName);
            info.AddValue("CurrentCommand", currentCommand, typeof(SMSCommand));
        }

        /// <summary>
        /// The stored "Format" of a command; streams of older versions may hold it as another enum
        /// or a number, so its numeric value is taken.
        /// </summary>
        public static DataTypes GetFormat(SerializationInfo info, StreamingContext context)
        {
            return (DataTypes)Convert.ToInt32(info.GetValue("Format", typeof(object)));
        }

        /// <summary>
        /// Shows the saved command again under its name, dropping the edits.
        /// </summary>
        public void SetPreDefinedValues()
        {
            PreDefinedCommand = preDefinedCommand;
            ChoosenCommandName = currentCommand.CommandName;
        }

        public void UpdateLanguage()
        {
            btnSave.Text = Resources.btnSave;
            btnSaveTo.Text = Resources.btnSaveTo;
            btnSend.Text = Resources.btnSend;
            lblCAN.Text = Resources.lblCAN;
            lblDevice.Text = Resources.lblDevice;
            lblParNr.Text = Resources.lblParNr;
            lblAction.Text = Resources.lblAction;
            lblValue.Text = Resources.lblValue;
            lblFormat.Text = Resources.lblFormat;
            chkSequence.Text = Resources.disp_ForSequence;
        }

        public void SetClickHandler(EventHandler save, EventHandler saveTo, EventHandler addNext, EventHandler remove, EventHandler chosenChanged, EventHandler send)
        {
            btnSave.Click += save;
            btnSaveTo.Click += saveTo;
            btnAddNext.Click += addNext;
            btnRemove.Click += remove;
            cmbName.SelectionChangeCommitted += chosenChanged;
            btnSend.Click += send;
            AreClickHandlerSet = true;
        }

        public void ResetClickHandler(EventHandler save, EventHandler saveTo, EventHandler addNext, EventHandler remove, EventHandler chosenChanged, EventHandler send)
        {
            btnSave.Click -= save;
            btnSaveTo.Click -= saveTo;
            btnAddNext.Click -= addNext;
            btnRemove.Click -= remove;
            cmbName.SelectionChangeCommitted -= chosenChanged;
            btnSend.Click -= send;
            AreClickHandlerSet = false;
        }

        private void Place(Control control, int x, int y, int width)
        {
            control.Location = new Point(x, y);
            control.Width = width;
            Controls.Add(control);
        }

        private void PlaceButton(Button button, int x, int width)
        {
            button.SetBounds(x, 0, width, 23);
            pnlButtons.Controls.Add(button);
        }

        private Label AddLabel(int x, int y)
        {
            Label label = new Label();
            label.AutoSize = true;
            Place(label, x, y, 0);
            return label;
        }

        /// <summary>
        /// A fixed value or read/write mode cannot be edited; a mode or format the lists do not
        /// offer is shown as none and kept.
        /// </summary>
        private void ShowCommand()
        {
            filling = true;
            cmbCAN.Text = currentCommand.CANNumber;
            txtDevice.Text = currentCommand.DeviceNumber;
            txtParNr.Text = currentCommand.ParNumber;
            txtAction.Text = currentCommand.ParAction;
            cmbReadWrite.SelectedIndex = Array.IndexOf(Modes, currentCommand.ParReadWrite);
            txtValue.Text = currentCommand.ParValue;
            cmbFormat.SelectedIndex = Array.IndexOf(Formats, currentCommand.Format);
            chkSequence.Checked = currentCommand.ForSequence;
            txtValue.Enabled = !currentCommand.ValueFixed;
            cmbReadWrite.Enabled = !currentCommand.RWFixed;
            filling = false;
        }

        private void Field_Changed(object sender, EventArgs e)
        {
            if (filling)
            {
                return;
            }
            currentCommand.CANNumber = cmbCAN.Text;
            currentCommand.DeviceNumber = txtDevice.Text;
            currentCommand.ParNumber = txtParNr.Text;
            currentCommand.ParAction = txtAction.Text;
            if (cmbReadWrite.SelectedIndex >= 0)
            {
                currentCommand.ParReadWrite = Modes[cmbReadWrite.SelectedIndex];
            }
            currentCommand.ParValue = txtValue.Text;
            if (cmbFormat.SelectedIndex >= 0)
            {
                currentCommand.Format = Formats[cmbFormat.SelectedIndex];
            }
            currentCommand.ForSequence = chkSequence.Checked;
            txtValue.Enabled = !currentCommand.ValueFixed;
        }

        /// <summary>
        /// Offers the names of the saved commands, which the form (built above this assembly)
        /// gives as CommandNameList.
        /// </summary>
        private void cmbName_DropDown(object sender, EventArgs e)
        {
            Form form = FindForm();
            if (form?.GetType().GetProperty("CommandNameList")?.GetValue(form) is List<string> names)
            {
                cmbName.Items.Clear();
                cmbName.Items.AddRange(names.ToArray());
            }
        }

        /// <summary>
        /// Offers the channels the hardware monitor knows and the virtual one.
        /// </summary>
        private void cmbCAN_DropDown(object sender, EventArgs e)
        {
            cmbCAN.Items.Clear();
            cmbCAN.Items.Add(CommunicationUtils.VirtualCanString);
            foreach (uint canNr in ModuleManager.Instance.HWMonitor.CANBusNumbers)
            {
                cmbCAN.Items.Add(CommunicationUtils.CANNumberString((int)canNr));
            }
        }
    }
}
