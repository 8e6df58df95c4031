/*
 * Shows up to three buttons (load, send, save), raises one event per button, and turns the clicked
 * button into a cancel button while an operation runs. setButtonsVisibility rebuilds the flow
 * panel with only the chosen buttons and decides their visibility from the statistic flag and the
 * hide flag. Each click goes through CheckCancelation: the first click relabels the button as
 * cancel and disables the others before the host's event fires, and a second click restores
 * everything and raises CancelClicked. Hosts use SetControlsToSendingMode and ResetButtons to
 * enter or leave that mode themselves.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SmartFrame.Modules.View.TMConfigurator.Controls
{
    public partial class SetnSaveToSensorControl : UserControl
    {
        /// <summary>
        /// Both heights stay -1, as set in the constructor, until AlignControls has run the
        /// matching branch.
        /// </summary>
        public int HeigthHorizontallyAligned { get; set; }
        public int HeigthVerticallyAligned { get; set; }

        /// <summary>
        /// The horizontal layout narrows the load and send buttons to 122 pixels and leaves the
        /// save button's size unchanged. The control's height is read after the flow direction is
        /// changed and stored for the chosen orientation.
        /// </summary>
        public void AlignControls(bool horizontally)
        {
            try
            {
                if (horizontally)
                {
                    btnLoadFromSensor.Size = new Size(122, 23);
                    btnSet.Size = btnLoadFromSensor.Size;
                    flowLayoutPanel1.FlowDirection = FlowDirection.LeftToRight;
                    HeigthHorizontallyAligned = this.Size.Height;
                }
                else
                {
                    btnLoadFromSensor.Size = new Size(149, 23);
                    btnSet.Size = new Size(149, 23);
                    flowLayoutPanel1.FlowDirection = FlowDirection.TopDown;
                    HeigthVerticallyAligned = this.Size.Height;
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Starts as false, so buttons that are shown stay visible until a host sets the property.
        /// </summary>
        bool hideLoadSaveIfStatisticControl;
        public bool HideLoadSaveIfStatisticControl
        {
            set
            {
                this.hideLoadSaveIfStatisticControl = value;
                // Takes effect only for a statistic control, and only on buttons chosen in
                // setButtonsVisibility.
                if (isStatisticControl)
                {
                    if (showLoadButton)
                        btnLoadFromSensor.Visible = !hideLoadSaveIfStatisticControl;

                    if (showSendButton)
                        btnSet.Visible = !hideLoadSaveIfStatisticControl;

                    if (showSaveButton)
                        btnSaveInSensor.Visible = !hideLoadSaveIfStatisticControl;
                }
            }
        }

        public bool IsSendButtonEnabled
        {
            get { return btnSet.Enabled; }
            set { btnSet.Enabled = value; }
        }

        public bool IsLoadButtonEnabled
        {
            get { return btnLoadFromSensor.Enabled; }
            set { btnLoadFromSensor.Enabled = value; }
        }

        /// <summary>
        /// setButtonsVisibility runs after InitializeComponent because it clears and refills the
        /// designer's panel.
        /// </summary>
        public SetnSaveToSensorControl(bool showLoadButton, bool showSendButton, bool showSaveButton, bool isStatisticControl)
            : base()
        {
            InitializeComponent();

            setButtonsVisibility(showLoadButton, showSendButton, showSaveButton, isStatisticControl);

            this.HeigthHorizontallyAligned = -1;
            this.HeigthVerticallyAligned = -1;            
        }

        bool showLoadButton, showSendButton, showSaveButton, isStatisticControl;
        /// <summary>
        /// Clearing and re-adding fixes the order as load, send, save and removes unchosen buttons
        /// entirely. A button is visible unless both flags are true; for example,
        /// isStatisticControl true with the hide flag true adds the buttons but hides them.
        /// </summary>
        public void setButtonsVisibility(bool showLoadButton, bool showSendButton, bool showSaveButton, bool isStatisticControl)
        {
            this.showLoadButton = showLoadButton;
            this.showSendButton = showSendButton;
            this.showSaveButton = showSaveButton;
            this.isStatisticControl = isStatisticControl;

            flowLayoutPanel1.Controls.Clear();

            if (showLoadButton)
            {
                flowLayoutPanel1.Controls.Add(this.btnLoadFromSensor);
                btnLoadFromSensor.Visible = !isStatisticControl || !hideLoadSaveIfStatisticControl;
            }
            if (showSendButton)
            {
                flowLayoutPanel1.Controls.Add(this.btnSet);
                btnSet.Visible = !isStatisticControl || !hideLoadSaveIfStatisticControl;
            }
            if (showSaveButton)
            {
                flowLayoutPanel1.Controls.Add(this.btnSaveInSensor);
                btnSaveInSensor.Visible = !isStatisticControl || !hideLoadSaveIfStatisticControl;
            }

            // Labels depend on ForTMIB as it is at this call, so setting ForTMIB later changes
            // nothing until the texts are reset again.
            ResetButtonTexts();
        }

        private void SetnSaveToSensorControl_Load(object sender, EventArgs e)
        {

        }

        public event EventHandler SendToSensorClicked;
        private void btnSendToSensor_Click(object sender, EventArgs e)
        {
            // The event is raised only for a starting click, not when the button is acting as
            // cancel.
            if (!CheckCancelation(sender as Button))
                if (SendToSensorClicked != null)
                    SendToSensorClicked(sender, e);
        }

        /// <summary>
        /// Calls from other threads are marshalled through btnSet and re-enter this method on the
        /// UI thread. customControl must be non-null when sending is true. ResetButtons does not
        /// change customControl's Enabled state.
        /// </summary>
        public void SetControlsToSendingMode(bool sending, Control customControl)
        {
            if (btnSet.InvokeRequired)
            {
                btnSet.Invoke(new SetControlsToSendingModeInvoked(SetControlsToSendingMode), new object[] { sending, customControl });
                return;
            }

            if (sending)
            {
                customControl.Enabled = false;
                btnSet.Text = DalraVio.Properties.Resources.txtCancel;
                foreach (Control control in flowLayoutPanel1.Controls)
                    control.Enabled = false;

                // Only the send button stays usable, so it can be clicked as cancel.
                btnSet.Enabled = true;
            }
            else
                ResetButtons();
        }
        private delegate void SetControlsToSendingModeInvoked(bool sending, Control customControl);

        public event EventHandler CancelClicked;
        /// <summary>
        /// A button is treated as running when its text equals the cancel resource, so any of the
        /// three buttons can act as its own cancel. Returns true when the click was a cancel.
        /// </summary>
        private bool CheckCancelation(Button button)
        {
            if (button.Text == DalraVio.Properties.Resources.txtCancel)
            {
                ResetButtons();

                if (CancelClicked != null)
                    CancelClicked(this, EventArgs.Empty);
                return true;
            }
            else
            {
                button.Text = DalraVio.Properties.Resources.txtCancel;
                foreach (Control control in flowLayoutPanel1.Controls)
                    control.Enabled = false;

                button.Enabled = true;
                return false;
            }
        }

        public void ResetButtons()
        {
            // When called off the UI thread this does nothing.
            if (!InvokeRequired)
            {
                ResetButtonTexts();

                foreach (Control control in flowLayoutPanel1.Controls)
                    control.Enabled = true;
            }
        }
        public bool ForTMIB { get; set; }
        private void ResetButtonTexts()
        {
            if (ForTMIB)
            {
                btnSet.Text = DalraVio.Properties.Resources.btnSendToTMIB;
                btnSaveInSensor.Text = DalraVio.Properties.Resources.btnSaveToTMIB;
                btnLoadFromSensor.Text = DalraVio.Properties.Resources.btnLoadFromTMIB;
            }
            else
            {
                btnSet.Text = DalraVio.Properties.Resources.btnSendToSensor;
                btnSaveInSensor.Text = DalraVio.Properties.Resources.btnSaveToSensor;
                btnLoadFromSensor.Text = DalraVio.Properties.Resources.btnLoadFromSensor;
            }
        }

        public event EventHandler LoadFromSensorClicked;
        public event EventHandler OnSendButtonEnabled;
        public event EventHandler OnLoadButtonEnabled;
        /// <summary>
        /// Wired by the designer to the send and load buttons only; each button's Enabled change is
        /// forwarded to its own event.
        /// </summary>
        private void btn_EnabledChanged(object sender, EventArgs e)
        {
            if (btnSet != null && btnSet.Equals(sender) && OnSendButtonEnabled != null)
                OnSendButtonEnabled(sender, new EventArgs());
            else if (btnLoadFromSensor != null && btnLoadFromSensor.Equals(sender) && OnLoadButtonEnabled != null)
                OnLoadButtonEnabled(sender, new EventArgs());
        }

        private void btnLoadFromSensor_Click(object sender, EventArgs e)
        {
            if (!CheckCancelation(sender as Button))
                if (LoadFromSensorClicked != null)
                    LoadFromSensorClicked(sender, e);
        }

        public event EventHandler SaveInSensorClicked;
        private void btnSaveInSensor_Click(object sender, EventArgs e)
        {
            if (!CheckCancelation(sender as Button))
                if (SaveInSensorClicked != null)
                    SaveInSensorClicked(sender, e);
        }
    }
}
