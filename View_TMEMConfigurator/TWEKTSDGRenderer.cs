/*
 * Shows one sensor's active targets in a WinForms grid placed on the TMEM control's owning form.
 * The Active property creates the grid on that form or removes and disposes it, and each Update
 * refills the rows from TMEMControl.SensorPositions for the selected Sensor. The constructor
 * routes eight table-style change events to one handler, and Dispose detaches them. Any style
 * change rebuilds the grid by switching Active off and on, because CreateList is where the style
 * is applied.
 */
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module;
using SmartFrame.Generic.DX3D;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Modules.View.TargetDraw;
using SmartFrame.Util;


namespace SmartFrame.Modules.View.TMEMConfigurator
{
    internal class TWEKTSDGRenderer : RenderControlTMEM
    {

        /// <summary>
        /// Null means the renderer is inactive; the Active getter is derived from this field.
        /// </summary>
        private GridRectControl ListRect;
        private SensorSettings sensor;

        /// <summary>
        /// Every style event goes to the same handler; Dispose must detach exactly this set.
        /// </summary>
        public TWEKTSDGRenderer(MDXTMEMControl master)
            : base(master)
        {
            this.Settings.TWEKTSDGTableStyle.AlternatingBackColorChanged += new System.EventHandler(this.TWEKTSDGTableStyleChanged);
            this.Settings.TWEKTSDGTableStyle.BackColorChanged += new System.EventHandler(this.TWEKTSDGTableStyleChanged);
            this.Settings.TWEKTSDGTableStyle.ForeColorChanged += new System.EventHandler(this.TWEKTSDGTableStyleChanged);
            this.Settings.TWEKTSDGTableStyle.GridLineColorChanged += new System.EventHandler(this.TWEKTSDGTableStyleChanged);
            this.Settings.TWEKTSDGTableStyle.GridLineStyleChanged += new System.EventHandler(this.TWEKTSDGTableStyleChanged);
            this.Settings.TWEKTSDGTableStyle.HeaderBackColorChanged += new System.EventHandler(this.TWEKTSDGTableStyleChanged);
            this.Settings.TWEKTSDGTableStyle.HeaderForeColorChanged += new System.EventHandler(this.TWEKTSDGTableStyleChanged);
            this.Settings.TWEKTSDGTableStyle.HeaderFontChanged += new System.EventHandler(this.TWEKTSDGTableStyleChanged);
        }


        /// <summary>
        /// Switching Active off first removes the grid from the form and disposes it; handlers are
        /// detached only while Settings is still alive.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Active = false;

                if (Settings != null && !Settings.IsDisposed)
                {
                    Settings.TWEKTSDGTableStyle.AlternatingBackColorChanged -= this.TWEKTSDGTableStyleChanged;
                    Settings.TWEKTSDGTableStyle.BackColorChanged -= this.TWEKTSDGTableStyleChanged;
                    Settings.TWEKTSDGTableStyle.ForeColorChanged -= this.TWEKTSDGTableStyleChanged;
                    Settings.TWEKTSDGTableStyle.GridLineColorChanged -= this.TWEKTSDGTableStyleChanged;
                    Settings.TWEKTSDGTableStyle.GridLineStyleChanged -= this.TWEKTSDGTableStyleChanged;
                    Settings.TWEKTSDGTableStyle.HeaderBackColorChanged -= this.TWEKTSDGTableStyleChanged;
                    Settings.TWEKTSDGTableStyle.HeaderForeColorChanged -= this.TWEKTSDGTableStyleChanged;
                    Settings.TWEKTSDGTableStyle.HeaderFontChanged -= this.TWEKTSDGTableStyleChanged;
                }
            }
            base.Dispose(disposing);
        }


        public override void Update()
        {
            base.Update();
            // Refreshes the grid after the base update.
            UpdateList(Sensor);
        }

        
        /// <summary>
        /// Setting a sensor updates the header at once if the grid exists; otherwise CreateList
        /// applies it when the grid is built.
        /// </summary>
        public SensorSettings Sensor
        {
            get
            {
                return sensor;
            }
            set
            {
                sensor = value;
                if ((sensor != null) && (ListRect != null))
                    ListRect.Header = string.Format(Properties.Resources.TWEKTSDG_TargetBoxheader, sensor.HMIName);
            }
        }


        /// <summary>
        /// Turning on reuses an existing grid by making it visible or builds a new one; turning off
        /// removes the grid from the form before disposing it.
        /// </summary>
        public bool Active
        {
            get
            {
                return (ListRect != null);
            }
            set
            {
                if (value)
                {
                    if (ListRect != null)
                        ListRect.Visible = true;
                    else
                        ListRect = CreateList(TMEMControl);
                }
                else
                {
                    if (ListRect != null)
                    {
                        if ((TMEMControl != null) && (TMEMControl.owningForm != null))
                            TMEMControl.owningForm.Controls.Remove(ListRect);
                        ListRect.Dispose();
                        ListRect = null;
                    }
                }
            }
        }


        private void UpdateList(SensorSettings sensor)
        {
            if (ListRect == null)
                return;
            // A null sensor or a SensorNr beyond the known positions empties the table instead of
            // indexing out of range.
            if ((Sensor != null) && (Sensor.SensorNr < TMEMControl.SensorPositions.Count))
            {
                SensorPosition sp = TMEMControl.SensorPositions[sensor.SensorNr];

                // The row count covers only active targets, and cells are addressed by a row
                // counter that advances only for active targets.
                int rows = 0;
                foreach (TargetToDraw t in sp.TargetsToDraw)
                {
                    if (t.IsActive)
                        rows++;
                }

                ListRect.UpdateRows(rows);
                int row = 0;

                for (int i = 0; i < sp.TargetsToDraw.Count; i++)
                {
                    TargetToDraw s = sp.TargetsToDraw[i];
                    if(s.IsActive)
                    {
                        // Column 1 holds the target's index in TargetsToDraw, not the row number.
                        // Example: target 0 inactive, 1 and 2 active gives two rows showing "1"
                        // and "2".
                        ListRect.UpdateCellValue(1, row, i.ToString());
                        // Positions and speed are formatted by the HMI unit converters, so the
                        // displayed units follow their settings.
                        ListRect.UpdateCellValue(2, row, Util.HMIUnitConverter.distanceConverter.ConvertToString(s.Translation.X));
                        ListRect.UpdateCellValue(3, row, Util.HMIUnitConverter.distanceConverter.ConvertToString(s.Translation.Y));
                        ListRect.UpdateCellValue(4, row, Util.HMIUnitConverter.speedHourConverter.ConvertToString(s.SpeedX));
                        row++;
                    }
                }
            }
            else
                ClearList();
            // Repaints after both filling and clearing.
            ListRect.Invalidate();
        }


        private void ClearList()
        {
            // Drops all rows but keeps the grid and its header.
            ListRect?.UpdateRows(0);
        }


        private void TWEKTSDGTableStyleChanged(object sender, System.EventArgs e)
        {
            // Maps every style event to one property name so the override below handles them
            // alike.
            Settings_PropertyChanged(sender, new PropertyChangedEventArgs("TWEKTSDGTableStyle"));
        }


        /// <summary>
        /// Handles changes of the table style from the settings dialogs.
        /// </summary>
        /// <param name="sender">The object that launched the event.</param>
        /// <param name="e">Event specific arguments.</param>
        protected override void Settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Other property names are ignored here, and the base handler is not called.
            if (e.PropertyName.Equals("TWEKTSDGTableStyle"))
            {
                if (ListRect != null)
                {
                    // Switching off and on disposes the grid and builds a new one, so CreateList
                    // applies the new style; a renderer without a grid stays inactive.
                    Active = false;
                    Active = true;
                }                
            }
        }


        private GridRectControl CreateList(MDXTMEMControl Ctrl)
        {
            GridRectControl GridRect = new GridRectControl();
            try
            {
                // Child index 0 places the grid in front of the form's other controls.
                Ctrl.owningForm.Controls.Add(GridRect);
                Ctrl.owningForm.Controls.SetChildIndex(GridRect, 0);

                // Layout is suspended while style, header and size are set; the finally block
                // resumes it even if a step throws, and the grid is still returned, so Active ends
                // up true.
                GridRect.SuspendLayout();

                GridRect.UpdateStyle(Ctrl.Settings.TWEKTSDGTableStyle);

                if (sensor != null)
                    GridRect.Header = string.Format(Properties.Resources.TWEKTSDG_TargetBoxheader, sensor.HMIName);

                GridRect.SetDefaultSize();

                return GridRect;

            }
            catch { return GridRect; }
            finally
            {
                GridRect.ResumeLayout(true);
            }
        }
	}
}
