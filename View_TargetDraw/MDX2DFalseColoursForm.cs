/*
 * Shows two false-colour plots, one labelled FF and one NF, with scroll bars for range-gate and
 * bin start/end, two channel bars and two legend limit fields. Assigning Settings binds the
 * controls, and later setting changes are pushed to both plots. Load copies the saved values into
 * the bars, clamping them so no assignment falls outside a bar's range, and each scroll writes the
 * bar values back into settings and calls the virtual Redraw. The plots' views are initialised
 * once the form is visible and docked, through Initialize, or when a minimised window is restored.
 * A move onto another monitor forces a full repaint of the form and both plots.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SmartFrame.App.Forms;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.App.View;
using SmartFrame.Forms.Docking;

namespace SmartFrame.Modules.View.TargetDraw
{
    /// <summary>
    /// The controls are protected fields, so subclasses can read the bar values and reach both
    /// plots from their Redraw.
    /// </summary>
    public class MDX2DFalseColoursForm : SmartFrameForm
    {
        /// <summary>
        /// Null until Settings is assigned, and Load and Resize return early while it is null.
        /// </summary>
        private MDX2DFalseColoursFormSettings settings;
        public MDX2DFalseColoursFormSettings Settings
        {
            get
            {
                return settings;
            }
            set
            {
                // Data bindings are attached before the change handler, so bound controls already
                // reflect the new settings when handlers run.
                settings = value;
                settings.SetDataBindings(this);
                settings.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(settings_PropertyChanged);
            }
        }
        /// <summary>
        /// Each settings property is pushed to both plots so the FF and NF views stay alike.
        /// </summary>
        private void settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Property names are matched as literal strings, so a renamed settings property would
            // stop matching here with no error.
            if (e.PropertyName == "LegendSettings")
            {
                // A field is editable only while its limit is not auto-scaled.
                nudLowLimit.Enabled = !settings.LegendSettings.AutoScaleLowLimit;
                nudHighLimit.Enabled = !settings.LegendSettings.AutoScaleHighLimit;

                this.mdX2DFalseColoursControl_FF.SetupLegendRendering(settings.LegendSettings);
                this.mdX2DFalseColoursControl_NF.SetupLegendRendering(settings.LegendSettings);
                // Only a legend change redraws here, while the three flags below are copied to the
                // plots without a Redraw call.
                Redraw();
            }

            if (e.PropertyName == "InterpolatePoints")
            {
                this.mdX2DFalseColoursControl_FF.InterpolatePoints = settings.InterpolatePoints;
                this.mdX2DFalseColoursControl_NF.InterpolatePoints = settings.InterpolatePoints;
            }

            if (e.PropertyName == "CenterToZero")
            {
                this.mdX2DFalseColoursControl_FF.CenterToZero = settings.CenterToZero;
                this.mdX2DFalseColoursControl_NF.CenterToZero = settings.CenterToZero;
            }

            if (e.PropertyName == "DisplayFlipY")
            {
                this.mdX2DFalseColoursControl_FF.DisplayFlipY = settings.DisplayFlipY;
                this.mdX2DFalseColoursControl_NF.DisplayFlipY = settings.DisplayFlipY;
            }
        }

        public MDX2DFalseColoursForm()
        {
            InitializeComponent();
            // The main form's Move is watched too, because moving the main form can carry this
            // docked form to another monitor without raising this form's own OnMove.
            MainForm.Instance.Move += new System.EventHandler(Instance_Move);
            this.VisibleChanged += new System.EventHandler(this.MDX2DFalseColoursForm_VisibleChanged);
            // The view is set up from the dock-state change rather than from Load.
            this.DockStateChanged += MDX2DFalseColoursForm_DockStateChanged;
        }

        private void MDX2DFalseColoursForm_DockStateChanged(object sender, EventArgs e)
        {
            // The DirectX views are only initialised once the form is visible and has a real dock
            // state. Unknown and Unloaded mean it is not placed yet.
            if (Visible == true &&
                this.DockState != DockState.Unknown &&
                this.DockState != DockState.Unloaded)
            {
                InitDirectXControl();
            }
        }

        private void MDX2DFalseColoursForm_VisibleChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Holds the screen last seen by monitorChanged, and is shared by both move paths.
        /// </summary>
        private Screen oldScreen;
        /// <summary>
        /// The first call returns true, because oldScreen starts as null. Later calls return true
        /// only when the form has moved to a different screen.
        /// </summary>
        private bool monitorChanged()
        {
            // Screen.FromControl returns the screen holding the largest part of the form.
            Screen newScreen = Screen.FromControl(this);
            if (newScreen == null || newScreen.Equals(oldScreen))
            {
                return false;
            }
            else
            {
                // Example: the form was last seen on screen A and is now on screen B, so B is
                // stored and true returned, and the next move on B returns false.
                oldScreen = newScreen;
                return true;
            }
        }
        /// <summary>
        /// Each call invalidates, paints at once, then refreshes, first the form and then both
        /// plots. The null checks cover calls after Dispose has cleared the plot fields.
        /// </summary>
        private void ForceRepaint()
        {
            this.Invalidate();
            this.Update();
            this.Refresh();

            mdX2DFalseColoursControl_FF?.Invalidate();
            mdX2DFalseColoursControl_FF?.Update();
            mdX2DFalseColoursControl_FF?.Refresh();

            mdX2DFalseColoursControl_NF?.Invalidate();
            mdX2DFalseColoursControl_NF?.Update();
            mdX2DFalseColoursControl_NF?.Refresh();
        }
        /// <summary>
        /// Instance_Move and OnMove share oldScreen, so for a single screen change only the first
        /// of them to see it repaints, and the other gets false.
        /// </summary>
        private void Instance_Move(object sender, EventArgs e)
        {
            if (monitorChanged())
            {
                ForceRepaint();
            }
        }
        protected override void OnMove(EventArgs e)
        {
            if (monitorChanged())
            {
                ForceRepaint();
            }
            // The base call comes after the repaint, so the form's Move subscribers run once the
            // plots have been repainted.
            base.OnMove(e);
        }
        protected override void OnClosing(CancelEventArgs e)
        {
            // MainForm lives on after this form closes. Unsubscribing keeps its Move event from
            // holding the closed form and calling into it.
            MainForm.Instance.Move -= new System.EventHandler(Instance_Move);
            // A delegate built anew with the same target and method compares equal, so the -=
            // above removes the one added in the constructor.
            base.OnClosing(e);
        }




        /// <summary>
        /// Without settings none of the controls are set up, and the bars keep their designer
        /// values.
        /// </summary>
        private void MDX2DFalseColoursForm_Load(object sender, EventArgs e)
        {
            if (settings == null)
            {
                return;
            }
            // A scroll bar's Value must lie between Minimum and Maximum or the assignment throws.
            // So each Maximum is set before its Value, and negative values are clamped to 0 first.
            scrRGStart.Maximum = Math.Max(scrRGStart.Maximum, settings.RangeEnd);
            // This can hold only when both the bar's Maximum and RangeEnd are negative.
            if (scrRGStart.Maximum < 0)
            {
                scrRGStart.Maximum = 0;
            }

            if (settings.RangeStart < 0)
            {
                // The clamped start is written back into settings, not only into the bar.
                settings.RangeStart = 0;
            }
            scrRGStart.Value = settings.RangeStart;

            // The end bar's Maximum is raised to the saved end when needed, but never lowered.
            scrRGEnd.Maximum = Math.Max(scrRGEnd.Maximum, settings.RangeEnd);
            scrRGEnd.Value = settings.RangeEnd;

            // Bins follow the same steps as range gates, bounded by BinEnd.
            scrBinsStart.Maximum = Math.Max(scrBinsStart.Maximum, settings.BinEnd);
            if (scrBinsStart.Maximum < 0)
            {
                scrBinsStart.Maximum = 0;
            }
            if (settings.BinStart < 0)
            {
                settings.BinStart = 0;
            }
            scrBinsStart.Value = settings.BinStart;

            scrBinsEnd.Maximum = Math.Max(scrBinsEnd.Maximum, settings.BinEnd);
            scrBinsEnd.Value = settings.BinEnd;

            // Channel and ramp are clamped to the bar limits because the saved values may fall
            // outside them. An out-of-range Value would throw.
            int channel = settings.Channel;
            if (channel < scrChannel_FF.Minimum)
            {
                channel = scrChannel_FF.Minimum;
            }
            if (channel > scrChannel_FF.Maximum)
            {
                channel = scrChannel_FF.Maximum;
            }
            scrChannel_FF.Value = channel;

            // Ramp is clamped against the NF bar, which is the bar whose value is later stored as
            // Ramp.
            int ramp = settings.Ramp;
            if (ramp < scrChannel_NF.Minimum)
            {
                ramp = scrChannel_NF.Minimum;
            }
            if (ramp > scrChannel_NF.Maximum)
            {
                ramp = scrChannel_NF.Maximum;
            }
            scrChannel_NF.Value = ramp;

            // Passing false only refreshes the labels, so loading never writes the bar values back
            // into settings.
            UpdateLabelsAndSettings(false);


            // The label refresh above already ran Redraw once, before the plots received the
            // legend and display flags set here.
            this.mdX2DFalseColoursControl_FF.SetupLegendRendering(settings.LegendSettings);
            this.mdX2DFalseColoursControl_FF.InterpolatePoints = settings.InterpolatePoints;
            this.mdX2DFalseColoursControl_FF.CenterToZero = settings.CenterToZero;
            this.mdX2DFalseColoursControl_FF.DisplayFlipY = settings.DisplayFlipY;

            this.mdX2DFalseColoursControl_NF.SetupLegendRendering(settings.LegendSettings);
            this.mdX2DFalseColoursControl_NF.InterpolatePoints = settings.InterpolatePoints;
            this.mdX2DFalseColoursControl_NF.CenterToZero = settings.CenterToZero;
            this.mdX2DFalseColoursControl_NF.DisplayFlipY = settings.DisplayFlipY;


            // Setting these values raises nudLowLimit_ValueChanged, which writes them back into
            // LegendSettings and rebuilds the legend on both plots.
            nudHighLimit.Value = (decimal)settings.LegendSettings.HighLimit;
            // A NumericUpDown raises ValueChanged only when the value actually differs, so an
            // equal limit does not rebuild the legend.
            nudLowLimit.Value = (decimal)settings.LegendSettings.LowLimit;
            // Enabled is set after the values, so both limits are assigned even when they are
            // auto-scaled.
            nudLowLimit.Enabled = !settings.LegendSettings.AutoScaleLowLimit;
            nudHighLimit.Enabled = !settings.LegendSettings.AutoScaleHighLimit;
        }

        private void scrRangeGates_Scroll(object sender, ScrollEventArgs e)
        {
            // Any exception from the adjustment, the settings update or Redraw is discarded, so
            // the bar keeps its new position and nothing is reported.
            try
            {
                // Start is kept below end where possible. When start reaches end and end is
                // already at its Maximum, nothing moves, so start can equal end. Example: with
                // Maximum 776 and both values at 776, the range stays 776..776.
                if (sender == scrRGStart)
                {
                    if (scrRGStart.Value >= scrRGEnd.Value)
                    {
                        if (scrRGEnd.Value < scrRGEnd.Maximum)
                        {
                            // Setting Value from code does not raise Scroll, so this adjustment
                            // cannot re-enter the handler.
                            scrRGEnd.Value = scrRGStart.Value + 1;
                        }
                    }
                }
                else if (sender == scrRGEnd)
                {
                    // Example: start at 300 and end dragged down to 300, so start is moved to 299.
                    if (scrRGStart.Value >= scrRGEnd.Value)
                    {
                        // Start is only pulled down while both values are above 0. With end at 0
                        // and start at 0, the pair stays 0..0.
                        if (scrRGStart.Value > 0 && scrRGEnd.Value > 0)
                        {
                            scrRGStart.Value = scrRGEnd.Value - 1;
                        }
                    }
                }

                // This runs after every scroll step, even when no adjustment was made, so each
                // step writes settings and redraws.
                UpdateLabelsAndSettings(true);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Applies the same start/end rules as the range-gate handler to the bin bars.
        /// </summary>
        private void srcBins_Scroll(object sender, ScrollEventArgs e)
        {
            try
            {
                if (sender == scrBinsStart)
                {
                    if (scrBinsStart.Value >= scrBinsEnd.Value)
                    {
                        if (scrBinsEnd.Value < scrBinsEnd.Maximum)
                        {
                            scrBinsEnd.Value = scrBinsStart.Value + 1;
                        }
                    }
                }
                else if (sender == scrBinsEnd)
                {
                    if (scrBinsStart.Value >= scrBinsEnd.Value)
                    {
                        // Example: with start 0 and end dragged to 0 the pair stays 0..0, while
                        // start 120 and end dragged to 120 moves start to 119.
                        if (scrBinsStart.Value > 0 && scrBinsEnd.Value > 0)
                        {
                            scrBinsStart.Value = scrBinsEnd.Value - 1;
                        }
                    }
                }

                UpdateLabelsAndSettings(true);
            }
            catch
            {
            }
        }
        /// <summary>
        /// The channel bars are independent, so there is no start/end coupling and only labels,
        /// settings and the redraw are updated.
        /// </summary>
        private void scrChannel_Scroll(object sender, ScrollEventArgs e)
        {
            try
            {
                UpdateLabelsAndSettings(true);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Labels are refreshed first from the bar values, and with updateSettings set all six
        /// values are also copied into settings before the redraw.
        /// </summary>
        private void UpdateLabelsAndSettings(bool updateSettings)
        {
            this.lblRGStart.Text = scrRGStart.Value.ToString();
            this.lblRGEnd.Text = scrRGEnd.Value.ToString();
            this.lblBinsStart.Text = scrBinsStart.Value.ToString();
            this.lblBinsEnd.Text = scrBinsEnd.Value.ToString();
            this.lblChannelFFValue.Text = scrChannel_FF.Value.ToString();
            this.lblChannelNFValue.Text = scrChannel_NF.Value.ToString();

            if (updateSettings)
            {
                // Settings are overwritten with the bar values as they stand after any start/end
                // adjustment above.
                this.settings.RangeStart = scrRGStart.Value;
                // Each of these assignments goes through the settings object, which is the same
                // object bound to the controls by SetDataBindings.
                this.settings.RangeEnd = scrRGEnd.Value;

                this.settings.BinStart = scrBinsStart.Value;
                this.settings.BinEnd = scrBinsEnd.Value;


                // The FF bar's value is stored as Channel and the NF bar's value as Ramp.
                this.settings.Channel = scrChannel_FF.Value;
                // The ramp comes from the NF bar, and the FF channel bar is hidden by the
                // designer.
                this.settings.Ramp = scrChannel_NF.Value;
            }

            // Redraw runs whether or not settings were updated, so Load draws once as well.
            Redraw();
        }
        /// <summary>
        /// Both limit fields share this handler, and sender decides which limit is stored.
        /// </summary>
        private void nudLowLimit_ValueChanged(object sender, EventArgs e)
        {
            // This also runs during Load, when Load sets both limit fields.
            if (sender == this.nudHighLimit)
            {
                // The decimal is narrowed to float, so digits beyond float precision are rounded.
                settings.LegendSettings.HighLimit = (float)nudHighLimit.Value;
            }
            else if (sender == this.nudLowLimit)
            {
                settings.LegendSettings.LowLimit = (float)nudLowLimit.Value;
            }

            // Both plots use the same legend, so both are rebuilt after either limit changes.
            this.mdX2DFalseColoursControl_FF.SetupLegendRendering(settings.LegendSettings);
            this.mdX2DFalseColoursControl_NF.SetupLegendRendering(settings.LegendSettings);
            Redraw();
        }

        /// <summary>
        /// The base form draws nothing. Derived forms override this to feed the plots.
        /// </summary>
        public virtual bool Redraw()
        {
            return true;
        }

        private void MDX2DFalseColoursForm_Resize(object sender, EventArgs e)
        {
            if (settings == null)
            {
                return;
            }

            // This holds only when the saved state is Minimized and the form's current state
            // differs, that is, once the window is restored. Both plots are then initialised
            // again.
            if (this.WindowState != settings.WindowState &&
                settings.WindowState == FormWindowState.Minimized)
            {
                this.mdX2DFalseColoursControl_FF.InitializeView();
                this.mdX2DFalseColoursControl_NF.InitializeView();
            }
        }

        /// <summary>
        /// Public path into the same view setup that the dock-state handler runs.
        /// </summary>
        public void Initialize()
        {
            InitDirectXControl();
        }

        /// <summary>
        /// The FF plot is initialised first, then the NF plot.
        /// </summary>
        private void InitDirectXControl()
        {
            // Each plot is set up by its own InitializeView call, and nothing is shared between
            // the two calls.
            this.mdX2DFalseColoursControl_FF.InitializeView();

            this.mdX2DFalseColoursControl_NF.InitializeView();
        }
        /// <summary>
        /// The plots are disposed only on an explicit dispose with a components container. The
        /// fields are then cleared so later null checks skip them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {

                if (mdX2DFalseColoursControl_FF != null)
                {
                    mdX2DFalseColoursControl_FF.Dispose();
                }

                mdX2DFalseColoursControl_FF = null;

                if (mdX2DFalseColoursControl_NF != null)
                {
                    mdX2DFalseColoursControl_NF.Dispose();
                }

                mdX2DFalseColoursControl_NF = null;

                // The container is disposed after the plots, which were already released above.
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// All four bars of a pair share one handler, and sender tells them apart: both range bars
        /// use scrRangeGates_Scroll, both bin bars srcBins_Scroll, both channel bars
        /// scrChannel_Scroll, and both limit fields nudLowLimit_ValueChanged. Every bar starts with
        /// Maximum 776 and LargeChange 1. The channel and limit groups start hidden, and the NF
        /// plot is placed above the FF plot.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblRGStart = new System.Windows.Forms.Label();
            this.lblRamps = new System.Windows.Forms.Label();
            this.scrRGStart = new System.Windows.Forms.HScrollBar();
            this.grpRangeGates = new System.Windows.Forms.GroupBox();
            this.scrRGEnd = new System.Windows.Forms.HScrollBar();
            this.lblRGEnd = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.grpBins = new System.Windows.Forms.GroupBox();
            this.scrBinsEnd = new System.Windows.Forms.HScrollBar();
            this.lblBinsEnd = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.scrBinsStart = new System.Windows.Forms.HScrollBar();
            this.lblBinsStart = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.grpChannel = new System.Windows.Forms.GroupBox();
            this.lblChannelNFValue = new System.Windows.Forms.Label();
            this.lblFF = new System.Windows.Forms.Label();
            this.scrChannel_NF = new System.Windows.Forms.HScrollBar();
            this.scrChannel_FF = new System.Windows.Forms.HScrollBar();
            this.lblNF = new System.Windows.Forms.Label();
            this.lblChannelFFValue = new System.Windows.Forms.Label();
            this.grpLimits = new System.Windows.Forms.GroupBox();
            this.lblLowLimit = new System.Windows.Forms.Label();
            this.nudLowLimit = new System.Windows.Forms.NumericUpDown();
            this.lblHighLimit = new System.Windows.Forms.Label();
            this.nudHighLimit = new System.Windows.Forms.NumericUpDown();
            this.mdX2DFalseColoursControl_FF = new SmartFrame.Modules.View.TargetDraw.MDX2DFalseColoursControl();
            this.mdX2DFalseColoursControl_NF = new SmartFrame.Modules.View.TargetDraw.MDX2DFalseColoursControl();
            this.grpRangeGates.SuspendLayout();
            this.grpBins.SuspendLayout();
            this.grpChannel.SuspendLayout();
            this.grpLimits.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudLowLimit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudHighLimit)).BeginInit();
            this.SuspendLayout();

            //
            // lblRGStart
            //
            this.lblRGStart.AutoSize = true;
            this.lblRGStart.Location = new System.Drawing.Point(154, 18);
            this.lblRGStart.Name = "lblRGStart";
            this.lblRGStart.Size = new System.Drawing.Size(13, 13);
            this.lblRGStart.TabIndex = 10;
            this.lblRGStart.Text = "0";
            //
            // lblRamps
            //
            this.lblRamps.AutoSize = true;
            this.lblRamps.Location = new System.Drawing.Point(6, 18);
            this.lblRamps.Name = "lblRamps";
            this.lblRamps.Size = new System.Drawing.Size(29, 13);
            this.lblRamps.TabIndex = 9;
            this.lblRamps.Text = "Start";
            //
            // scrRGStart
            //
            this.scrRGStart.LargeChange = 1;
            this.scrRGStart.Location = new System.Drawing.Point(38, 16);
            this.scrRGStart.Maximum = 776;
            this.scrRGStart.Name = "scrRGStart";
            this.scrRGStart.Size = new System.Drawing.Size(113, 15);
            this.scrRGStart.TabIndex = 8;
            this.scrRGStart.Scroll += new System.Windows.Forms.ScrollEventHandler(this.scrRangeGates_Scroll);
            //
            // grpRangeGates
            //
            this.grpRangeGates.Controls.Add(this.scrRGEnd);
            this.grpRangeGates.Controls.Add(this.lblRGEnd);
            this.grpRangeGates.Controls.Add(this.label2);
            this.grpRangeGates.Controls.Add(this.scrRGStart);
            this.grpRangeGates.Controls.Add(this.lblRGStart);
            this.grpRangeGates.Controls.Add(this.lblRamps);
            this.grpRangeGates.Location = new System.Drawing.Point(2, 2);
            this.grpRangeGates.Name = "grpRangeGates";
            this.grpRangeGates.Size = new System.Drawing.Size(175, 60);
            this.grpRangeGates.TabIndex = 11;
            this.grpRangeGates.TabStop = false;
            this.grpRangeGates.Text = "Range Gates";
            //
            // scrRGEnd
            //
            this.scrRGEnd.LargeChange = 1;
            this.scrRGEnd.Location = new System.Drawing.Point(38, 36);
            this.scrRGEnd.Maximum = 776;
            this.scrRGEnd.Name = "scrRGEnd";
            this.scrRGEnd.Size = new System.Drawing.Size(113, 15);
            this.scrRGEnd.TabIndex = 11;
            this.scrRGEnd.Scroll += new System.Windows.Forms.ScrollEventHandler(this.scrRangeGates_Scroll);
            //
            // lblRGEnd
            //
            this.lblRGEnd.AutoSize = true;
            this.lblRGEnd.Location = new System.Drawing.Point(154, 38);
            this.lblRGEnd.Name = "lblRGEnd";
            this.lblRGEnd.Size = new System.Drawing.Size(13, 13);
            this.lblRGEnd.TabIndex = 13;
            this.lblRGEnd.Text = "0";
            //
            // label2
            //
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 38);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(26, 13);
            this.label2.TabIndex = 12;
            this.label2.Text = "End";
            //
            // grpBins
            //
            this.grpBins.Controls.Add(this.scrBinsEnd);
            this.grpBins.Controls.Add(this.lblBinsEnd);
            this.grpBins.Controls.Add(this.label4);
            this.grpBins.Controls.Add(this.scrBinsStart);
            this.grpBins.Controls.Add(this.lblBinsStart);
            this.grpBins.Controls.Add(this.label6);
            this.grpBins.Location = new System.Drawing.Point(183, 2);
            this.grpBins.Name = "groupBox1";
            this.grpBins.Size = new System.Drawing.Size(183, 60);
            this.grpBins.TabIndex = 14;
            this.grpBins.TabStop = false;
            this.grpBins.Text = "Bins";
            //
            // scrBinsEnd
            //
            this.scrBinsEnd.LargeChange = 1;
            this.scrBinsEnd.Location = new System.Drawing.Point(38, 36);
            this.scrBinsEnd.Maximum = 776;
            this.scrBinsEnd.Name = "scrBinsEnd";
            this.scrBinsEnd.Size = new System.Drawing.Size(113, 15);
            this.scrBinsEnd.TabIndex = 11;
            this.scrBinsEnd.Scroll += new System.Windows.Forms.ScrollEventHandler(this.srcBins_Scroll);
            //
            // lblBinsEnd
            //
            this.lblBinsEnd.AutoSize = true;
            this.lblBinsEnd.Location = new System.Drawing.Point(154, 38);
            this.lblBinsEnd.Name = "lblBinsEnd";
            this.lblBinsEnd.Size = new System.Drawing.Size(13, 13);
            this.lblBinsEnd.TabIndex = 13;
            this.lblBinsEnd.Text = "0";
            //
            // label4
            //
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 38);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(26, 13);
            this.label4.TabIndex = 12;
            this.label4.Text = "End";
            //
            // scrBinsStart
            //
            this.scrBinsStart.LargeChange = 1;
            this.scrBinsStart.Location = new System.Drawing.Point(38, 16);
            this.scrBinsStart.Maximum = 776;
            this.scrBinsStart.Name = "scrBinsStart";
            this.scrBinsStart.Size = new System.Drawing.Size(113, 15);
            this.scrBinsStart.TabIndex = 8;
            this.scrBinsStart.Scroll += new System.Windows.Forms.ScrollEventHandler(this.srcBins_Scroll);
            //
            // lblBinsStart
            //
            this.lblBinsStart.AutoSize = true;
            this.lblBinsStart.Location = new System.Drawing.Point(154, 18);
            this.lblBinsStart.Name = "lblBinsStart";
            this.lblBinsStart.Size = new System.Drawing.Size(13, 13);
            this.lblBinsStart.TabIndex = 10;
            this.lblBinsStart.Text = "0";
            //
            // label6
            //
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(6, 18);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(29, 13);
            this.label6.TabIndex = 9;
            this.label6.Text = "Start";
            //
            // grpChannel
            //
            this.grpChannel.Controls.Add(this.lblChannelNFValue);
            this.grpChannel.Controls.Add(this.lblFF);
            this.grpChannel.Controls.Add(this.scrChannel_NF);
            this.grpChannel.Controls.Add(this.scrChannel_FF);
            this.grpChannel.Controls.Add(this.lblNF);
            this.grpChannel.Controls.Add(this.lblChannelFFValue);
            this.grpChannel.Location = new System.Drawing.Point(372, 2);
            this.grpChannel.Name = "grpChannel";
            this.grpChannel.Size = new System.Drawing.Size(204, 60);
            this.grpChannel.TabIndex = 15;
            this.grpChannel.TabStop = false;
            this.grpChannel.Text = "Channel";
            this.grpChannel.Visible = false;
            //
            // lblChannelNFValue
            //
            this.lblChannelNFValue.AutoSize = true;
            this.lblChannelNFValue.Location = new System.Drawing.Point(156, 38);
            this.lblChannelNFValue.Name = "lblChannelNFValue";
            this.lblChannelNFValue.Size = new System.Drawing.Size(13, 13);
            this.lblChannelNFValue.TabIndex = 12;
            this.lblChannelNFValue.Text = "0";
            //
            // lblFF
            //
            this.lblFF.AutoSize = true;
            this.lblFF.Location = new System.Drawing.Point(171, 18);
            this.lblFF.Name = "lblFF";
            this.lblFF.Size = new System.Drawing.Size(25, 13);
            this.lblFF.TabIndex = 13;
            this.lblFF.Text = "[FF]";
            //
            // scrChannel_NF
            //
            this.scrChannel_NF.LargeChange = 1;
            this.scrChannel_NF.Location = new System.Drawing.Point(11, 36);
            this.scrChannel_NF.Maximum = 776;
            this.scrChannel_NF.Name = "scrChannel_NF";
            this.scrChannel_NF.Size = new System.Drawing.Size(142, 15);
            this.scrChannel_NF.TabIndex = 11;
            this.scrChannel_NF.Scroll += new System.Windows.Forms.ScrollEventHandler(this.scrChannel_Scroll);
            //
            // scrChannel_FF
            //
            this.scrChannel_FF.LargeChange = 1;
            this.scrChannel_FF.Location = new System.Drawing.Point(11, 16);
            this.scrChannel_FF.Maximum = 776;
            this.scrChannel_FF.Name = "scrChannel_FF";
            this.scrChannel_FF.Size = new System.Drawing.Size(142, 15);
            this.scrChannel_FF.TabIndex = 8;
            this.scrChannel_FF.Visible = false;
            this.scrChannel_FF.Scroll += new System.Windows.Forms.ScrollEventHandler(this.scrChannel_Scroll);
            //
            // lblNF
            //
            this.lblNF.AutoSize = true;
            this.lblNF.Location = new System.Drawing.Point(171, 38);
            this.lblNF.Name = "lblNF";
            this.lblNF.Size = new System.Drawing.Size(27, 13);
            this.lblNF.TabIndex = 14;
            this.lblNF.Text = "[NF]";
            //
            // lblChannelFFValue
            //
            this.lblChannelFFValue.AutoSize = true;
            this.lblChannelFFValue.Location = new System.Drawing.Point(156, 18);
            this.lblChannelFFValue.Name = "lblChannelFFValue";
            this.lblChannelFFValue.Size = new System.Drawing.Size(13, 13);
            this.lblChannelFFValue.TabIndex = 10;
            this.lblChannelFFValue.Text = "0";
            this.lblChannelFFValue.Visible = false;
            //
            // grpLimits
            //
            this.grpLimits.Controls.Add(this.lblLowLimit);
            this.grpLimits.Controls.Add(this.nudLowLimit);
            this.grpLimits.Controls.Add(this.lblHighLimit);
            this.grpLimits.Controls.Add(this.nudHighLimit);
            this.grpLimits.Location = new System.Drawing.Point(582, 2);
            this.grpLimits.Name = "grpLimits";
            this.grpLimits.Size = new System.Drawing.Size(171, 60);
            this.grpLimits.TabIndex = 17;
            this.grpLimits.TabStop = false;
            this.grpLimits.Text = "Limits";
            this.grpLimits.Visible = false;
            //
            // lblLowLimit
            //
            this.lblLowLimit.AutoSize = true;
            this.lblLowLimit.Location = new System.Drawing.Point(7, 38);
            this.lblLowLimit.Name = "lblLowLimit";
            this.lblLowLimit.Size = new System.Drawing.Size(27, 13);
            this.lblLowLimit.TabIndex = 3;
            this.lblLowLimit.Text = "Low";
            //
            // nudLowLimit
            //
            this.nudLowLimit.DecimalPlaces = 2;
            this.nudLowLimit.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.nudLowLimit.Location = new System.Drawing.Point(42, 36);
            this.nudLowLimit.Maximum = new decimal(new int[] {
            -4967296,
            0,
            0,
            0});
            this.nudLowLimit.Minimum = new decimal(new int[] {
            -4967296,
            0,
            0,
            -2147483648});
            this.nudLowLimit.Name = "nudLowLimit";
            this.nudLowLimit.Size = new System.Drawing.Size(120, 20);
            this.nudLowLimit.TabIndex = 2;
            this.nudLowLimit.ValueChanged += new System.EventHandler(this.nudLowLimit_ValueChanged);
            //
            // lblHighLimit
            //
            this.lblHighLimit.AutoSize = true;
            this.lblHighLimit.Location = new System.Drawing.Point(7, 13);
            this.lblHighLimit.Name = "lblHighLimit";
            this.lblHighLimit.Size = new System.Drawing.Size(29, 13);
            this.lblHighLimit.TabIndex = 1;
            this.lblHighLimit.Text = "High";
            //
            // nudHighLimit
            //
            this.nudHighLimit.DecimalPlaces = 2;
            this.nudHighLimit.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.nudHighLimit.Location = new System.Drawing.Point(42, 11);
            this.nudHighLimit.Maximum = new decimal(new int[] {
            -4967296,
            0,
            0,
            0});
            this.nudHighLimit.Minimum = new decimal(new int[] {
            -4967296,
            0,
            0,
            -2147483648});
            this.nudHighLimit.Name = "nudHighLimit";
            this.nudHighLimit.Size = new System.Drawing.Size(120, 20);
            this.nudHighLimit.TabIndex = 0;
            this.nudHighLimit.ValueChanged += new System.EventHandler(this.nudLowLimit_ValueChanged);
            //
            // mdX2DFalseColoursControl_FF
            //
            this.mdX2DFalseColoursControl_FF.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right));
            this.mdX2DFalseColoursControl_FF.BackgroundColor = System.Drawing.Color.Gray;
            this.mdX2DFalseColoursControl_FF.CenterToZero = false;
            this.mdX2DFalseColoursControl_FF.InterpolatePoints = false;
            this.mdX2DFalseColoursControl_FF.DisplayFlipY = false;
            this.mdX2DFalseColoursControl_FF.Location = new System.Drawing.Point(2, 403);
            this.mdX2DFalseColoursControl_FF.Name = "mdX2DFalseColoursControl_FF";
            this.mdX2DFalseColoursControl_FF.Size = new System.Drawing.Size(754, 312);
            this.mdX2DFalseColoursControl_FF.TabIndex = 0;
            this.mdX2DFalseColoursControl_FF.ToolTipTextXValue = "Bin: ";
            this.mdX2DFalseColoursControl_FF.ToolTipTextYValue = "RangeGate: ";
            this.mdX2DFalseColoursControl_FF.XDeltaValue = 1F;
            this.mdX2DFalseColoursControl_FF.XStartValue = 0F;
            this.mdX2DFalseColoursControl_FF.YDeltaValue = 1F;
            this.mdX2DFalseColoursControl_FF.YStartValue = 0F;
            //
            // mdX2DFalseColoursControl_NF
            //
            this.mdX2DFalseColoursControl_NF.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right));
            this.mdX2DFalseColoursControl_NF.BackgroundColor = System.Drawing.Color.Gray;
            this.mdX2DFalseColoursControl_NF.CenterToZero = false;
            this.mdX2DFalseColoursControl_NF.InterpolatePoints = false;
            this.mdX2DFalseColoursControl_NF.DisplayFlipY = false;
            this.mdX2DFalseColoursControl_NF.Location = new System.Drawing.Point(2, 68);
            this.mdX2DFalseColoursControl_NF.Name = "mdX2DFalseColoursControl_NF";
            this.mdX2DFalseColoursControl_NF.Size = new System.Drawing.Size(754, 328);
            this.mdX2DFalseColoursControl_NF.TabIndex = 18;
            this.mdX2DFalseColoursControl_NF.ToolTipTextXValue = "Bin: ";
            this.mdX2DFalseColoursControl_NF.ToolTipTextYValue = "RangeGate: ";
            this.mdX2DFalseColoursControl_NF.XDeltaValue = 1F;
            this.mdX2DFalseColoursControl_NF.XStartValue = 0F;
            this.mdX2DFalseColoursControl_NF.YDeltaValue = 1F;
            this.mdX2DFalseColoursControl_NF.YStartValue = 0F;

            //
            // MDX2DFalseColoursForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(765, 718);
            this.Controls.Add(this.grpLimits);
            this.Controls.Add(this.grpChannel);
            this.Controls.Add(this.grpBins);
            this.Controls.Add(this.grpRangeGates);
            this.Controls.Add(this.mdX2DFalseColoursControl_FF);
            this.Controls.Add(this.mdX2DFalseColoursControl_NF);
            this.Name = "MDX2DFalseColoursForm";
            this.Text = "SXVFFTZoomForm";
            this.Load += new System.EventHandler(this.MDX2DFalseColoursForm_Load);
            this.Resize += new System.EventHandler(this.MDX2DFalseColoursForm_Resize);
            this.grpRangeGates.ResumeLayout(false);
            this.grpRangeGates.PerformLayout();
            this.grpBins.ResumeLayout(false);
            this.grpBins.PerformLayout();
            this.grpChannel.ResumeLayout(false);
            this.grpChannel.PerformLayout();
            this.grpLimits.ResumeLayout(false);
            this.grpLimits.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudLowLimit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudHighLimit)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        protected Label lblRGStart;
        protected Label lblRamps;
        protected HScrollBar scrRGStart;
        protected GroupBox grpRangeGates;
        protected HScrollBar scrRGEnd;
        protected Label lblRGEnd;
        protected Label label2;
        protected GroupBox grpBins;
        protected HScrollBar scrBinsEnd;
        protected Label lblBinsEnd;
        protected Label label4;
        protected HScrollBar scrBinsStart;
        protected Label lblBinsStart;
        protected Label label6;
        protected GroupBox grpChannel;
        /// <summary>
        /// Hidden by the designer, and its value is stored as Channel.
        /// </summary>
        protected HScrollBar scrChannel_FF;
        protected Label lblChannelFFValue;
        protected GroupBox grpLimits;
        protected Label lblLowLimit;
        protected NumericUpDown nudLowLimit;
        protected Label lblHighLimit;
        protected NumericUpDown nudHighLimit;
        protected Label lblChannelNFValue;
        protected Label lblFF;
        /// <summary>
        /// Visible channel bar, and its value is stored as Ramp.
        /// </summary>
        protected HScrollBar scrChannel_NF;
        protected Label lblNF;
        /// <summary>
        /// The lower plot, placed at y 403, while the NF plot sits above it at y 68.
        /// </summary>
        protected MDX2DFalseColoursControl mdX2DFalseColoursControl_FF;
        protected MDX2DFalseColoursControl mdX2DFalseColoursControl_NF;
    }
}
