/*
 * A WinForms user control that wraps one docked button and steps a counter through MinStep to
 * MaxStep on each click, wrapping at the ends. With EveryEnabled set, the first overshoot past a
 * bound parks the value one step beyond that bound and shows the "every" caption instead of
 * wrapping. SetText builds the caption from isSelectButton, everyFlag, title and selectedStep, and
 * the setters that change the last three call it. Each click adds StepWidth through SelectedStep
 * and then raises ButtonPressedEvent.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SmartFrame.App.Properties;

namespace SmartFrame.App.Controls
{
    public class CycleButton : UserControl
    {
        private bool everyEnabled;
        private bool isSelectButton;

        private int maxStep = 1;
        private int minStep;
        private int selectedStep;
        private bool everyFlag;

        private int stepWidth = 1;

        private string title = "Text";

        private IContainer components;
        private Button btnCycle;

        public CycleButton()
        {
            InitializeComponent();
            // No setter has run yet, so this replaces the designer caption with the title and the
            // starting step, giving "Text 0".
            btnCycle.Text = title + " " + selectedStep;
        }

        public bool EveryEnabled
        {
            get { return everyEnabled; }
            set { everyEnabled = value; }
        }

        public bool IsSelectButton
        {
            get { return isSelectButton; }
            set { isSelectButton = value; }
        }

        public int MaxStep
        {
            get { return maxStep; }
            set
            {
                if (value != maxStep)
                {
                    maxStep = value;
                    everyFlag = false;
                    // Assigning the current value again reruns the range check in SelectedStep, so
                    // a step left outside the new bounds is moved and the caption refreshed.
                    // Clearing everyFlag first lets an out-of-range value take the "every"
                    // position when enabled, rather than wrapping.
                    SelectedStep = selectedStep;
                }
            }
        }

        public int MinStep
        {
            get { return minStep; }
            set
            {
                if (value != minStep)
                {
                    minStep = value;
                    everyFlag = false;
                    SelectedStep = selectedStep;
                }
            }
        }

        public int StepWidth
        {
            get { return stepWidth; }
            set { stepWidth = value; }
        }

        public int SelectedStep
        {
            get { return selectedStep; }
            set
            {
                // With min 1, max 3, width 1 and EveryEnabled, clicks from 3 give 4 with everyFlag
                // set, then 5, which wraps to 1. Without EveryEnabled, 3 goes straight to 1. Going
                // down from 1 gives 0 with everyFlag set, then 3.
                selectedStep = value;
                // A click from the "every" value max+1 lands beyond max+1, which still exceeds max, and
                // everyFlag is already set, so it wraps to minStep.
                if (selectedStep > maxStep)
                    if (everyEnabled && !everyFlag)
                    {
                        everyFlag = true;
                        selectedStep = maxStep + 1;
                    }
                    else
                    {
                        selectedStep = minStep;
                        everyFlag = false;
                    }
                else if (selectedStep < minStep)
                    if (everyEnabled && !everyFlag)
                    {
                        everyFlag = true;
                        selectedStep = minStep - 1;
                    }
                    else
                    {
                        selectedStep = maxStep;
                        everyFlag = false;
                    }
                else
                    everyFlag = false;

                SetText();
            }
        }

        public bool EveryFlag
        {
            get { return everyFlag; }
            set
            {
                // Only the caption changes here, because selectedStep is left as it is.
                everyFlag = value;
                SetText();
            }
        }

        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                SetText();
            }
        }

        private void Btn_Cycle_Click(object sender, EventArgs e)
        {
            // Going through the property applies the wrapping and caption update before the event
            // is raised, so handlers read the new step.
            SelectedStep += stepWidth;

            ButtonPressedEvent?.Invoke(this, new CycleButtonPressedEventArgs(sender as Button));
        }

        private void SetText()
        {
            // Select mode wins over the "every" caption, which wins over the title and step.
            if (isSelectButton)
                btnCycle.Text = Resources.str_Select;
            else if (everyFlag)
                btnCycle.Text = Resources.str_Every;
            else
                btnCycle.Text = title + " " + selectedStep;
        }

        public event EventHandler<CycleButtonPressedEventArgs> ButtonPressedEvent;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            btnCycle = new Button();
            SuspendLayout();

            btnCycle.Dock = DockStyle.Fill;
            btnCycle.Location = new Point(0, 0);
            btnCycle.Name = "btnCycle";
            btnCycle.Size = new Size(77, 24);
            btnCycle.TabIndex = 0;
            btnCycle.Text = "Text";
            btnCycle.UseVisualStyleBackColor = true;
            btnCycle.Click += new EventHandler(Btn_Cycle_Click);

            Controls.Add(btnCycle);
            Name = "CycleButton";
            Size = new Size(77, 24);
            ResumeLayout(false);
        }
    }

    /// <summary>
    /// The sender is cast with as, so PressedButton is null when the click did not come from a
    /// Button.
    /// </summary>
    public class CycleButtonPressedEventArgs : EventArgs
    {
        private Button button;

        public CycleButtonPressedEventArgs(Button button)
        {
            this.button = button;
        }

        public Button PressedButton { get { return button; } }
    }
}
