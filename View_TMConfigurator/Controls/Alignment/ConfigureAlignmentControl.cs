/*
 * Lets the user edit one sensor's mounting settings (azimuth alignment, elevation, roll, mounting
 * height, antenna type and beam-on-plane display) and draws alignment guide lines for it. Each
 * user edit handler writes the value into mdxConfigControl.Settings.SensorSettings[SelectedKey]
 * and pushes it to the main control, which then refreshes the beam or the image. The
 * Update...Controls methods work the other way: they copy the stored settings into the controls
 * while the matching handlers are detached or blocked by internalRollChange, so loading a sensor
 * does not write its values back. Antenna changes can start an ISOSNR calculation whose completion
 * event resets the beam rendering.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using SmartFrame.App.Settings.Module.View;
using SmartFrame.App.Settings.Module.App;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using SmartFrame.Modules.View.TMConfigurator.MDXControl;
using SmartFrame.Modules.View.View.TargetDraw.ISOSNR;
using static SmartFrame.Modules.View.TargetDraw.BeamVis.BeamOnPlane;
using System.Resources;
using SmartFrame.Util;
using SmartFrame.App.Manager;

namespace SmartFrame.Modules.View.TMConfigurator.Controls.Alignment
{
    /// <summary>
    /// The user control for the configuration of the sensors in the TMConfigurator
    /// </summary>
    public partial class ConfigureAlignmentControl : SmartFrame.Modules.View.TMConfigurator.Controls.Alignment.ConfigureAlignmentControlProxy
    {
        /// <summary>
        /// Limits shared by trackBar1 and nudAlignment; the constructor applies both, converting to
        /// int for the trackbar, so the two stay in step.
        /// </summary>
        private float alignmentMin = -120;
        private float alignmentMax = 120;
        /// <summary>
        /// A single converter shared by every instance; its beam field is set and then ToString is
        /// read, so each use locks on it to keep the pair of steps together.
        /// </summary>
        private static SensorHMITypeWithPower BeamTypeConverter = new SensorHMITypeWithPower();
        /// <summary>
        /// Kept in fields so UpdateAlignmentControls detaches and reattaches the same handlers it
        /// registered here.
        /// </summary>
        private EventHandler trackBarScrollEventHandler;
        private EventHandler numericUpDownValueChangedEventHandler;
        /// <summary>
        /// Created once per control with the progress bar, and released through ReleaseObjects or
        /// Dispose.
        /// </summary>
        private ISOSNRCalc isoSNRCalc;
        /// <summary>
        /// Reused by every CalculateBeam3D call; its fields are overwritten from the current
        /// settings before each calculation.
        /// </summary>
        private ISOSNRSettings defaultSettings = new ISOSNRSettings();

        /// <summary>
        /// Parameterless signature used to re-post the Update methods to the UI thread through
        /// BeginInvoke.
        /// </summary>
        private delegate void UpdateAlignmentInvoked();

        /// <summary>
        /// Instantiate new ConfigureAlignment
        /// </summary>
        /// <param name="mdxConfigControl">the main control</param>
        /// <param name="progressBar">the progressbar control</param>
        public ConfigureAlignmentControl(MDXTMConfiguratorControl mdxConfigControl, SmartFrame.App.Controls.SFProgressBar progressBar)
            : base(mdxConfigControl)
        {
            // Must run first: the lines below overwrite the designer's limits, e.g. elevation and
            // roll move from -20..10 to -90..90 and -180..180, with one decimal place.
            InitializeComponent();

            // set TrackBar min and max values
            trackBar1.Minimum = Convert.ToInt32(alignmentMin);
            trackBar1.Maximum = Convert.ToInt32(alignmentMax);
            nudAlignment.Minimum = Convert.ToDecimal(alignmentMin);
            nudAlignment.Maximum = Convert.ToDecimal(alignmentMax);
            nudAlignment.Increment = Convert.ToDecimal(0.1f);
            nudAlignment.DecimalPlaces = 1;

            nudElevation.Minimum = -90;
            nudElevation.Maximum = 90;
            nudElevation.Increment = Convert.ToDecimal(0.1f);
            nudElevation.DecimalPlaces = 1;

            // Runs before the roll limits are set, using the AllowRoll setting as it stands when
            // the control is built; UpdateAllControlsCustom applies it again later.
            updateRollFieldsVisibility(mdxConfigControl.Settings.AllowRoll);
            nudRoll.Minimum = -180;
            nudRoll.Maximum = 180;
            nudRoll.Increment = Convert.ToDecimal(0.1f);
            nudRoll.DecimalPlaces = 1;

            // register events
            trackBarScrollEventHandler = new EventHandler(trackBar1_Scroll);
            // Scroll is attached here, after the limits are set, so the range changes above cannot
            // trigger an alignment write.
            trackBar1.Scroll += trackBarScrollEventHandler;
            numericUpDownValueChangedEventHandler = new EventHandler(numericUpDown1_ValueChanged);
            nudAlignment.ValueChanged += numericUpDownValueChangedEventHandler;
            
            // create the isosnr calculator
            isoSNRCalc = new ISOSNRCalc(progressBar);
            // When ISOSNR files are read and calculated, this handler resets beam rendering in the
            // main control.
            isoSNRCalc.CalculationCompleted += new EventHandler(isoSNRCalc_CalculationCompleted);            
        }

        private void updateRollFieldsVisibility(bool allowRoll)
        {
            // Returns early when the roll row already matches, so repeated calls do not resize the
            // group box again.
            if (nudRoll.Visible == allowRoll)
                return;

            nudRoll.Visible = allowRoll;
            chkUpsideDown.Visible = allowRoll;
            lblRoll.Visible = allowRoll;
            // The 50-pixel difference removes the roll row and the upside-down checkbox from the
            // group when roll is not allowed.
            grpAngleToRoad.Height = allowRoll ? 196 : 146;
        }

        /// <summary>
        /// User changed the value of the trackbar
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void trackBar1_Scroll(object sender, EventArgs e)
        {
            // set the value of the linked numericUpDrown control
            if (Convert.ToDecimal(trackBar1.Value) >= nudAlignment.Minimum && Convert.ToDecimal(trackBar1.Value) <= nudAlignment.Maximum)
            {
                // Assigning nudAlignment.Value raises its ValueChanged when the value differs, so
                // numericUpDown1_ValueChanged also runs and sets the alignment.
                nudAlignment.Value = Convert.ToDecimal(trackBar1.Value);
            }

            // set the new alignment in the radar control, config file and force an update of the images and text
            SetNewAlignment(Convert.ToSingle(nudAlignment.Value));

        }

        /// <summary>
        /// greift der benutzer in das numeric updown control ein, wird sein scrollposition im trackbar angepasst
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void numericUpDown1_ValueChanged(object sender, EventArgs e)
        {
            // update trackbar
            if (nudAlignment.Value >= trackBar1.Minimum && nudAlignment.Value <= trackBar1.Maximum)
            {
                // Convert.ToInt32 rounds half to even, so 12.5° puts the trackbar at 12 and 13.5°
                // at 14; a programmatic Value change does not raise Scroll, so this does not loop
                // back.
                trackBar1.Value = Convert.ToInt32(nudAlignment.Value);
            }

            // set the new alignment in the radar control, config file and force an update of the images and text
            SetNewAlignment(Convert.ToSingle(Math.Round(nudAlignment.Value, 1)));
        }

        /// <summary>
        /// Any failure while looking up the selected sensor leaves aligmentSettings null, and the
        /// handler then returns without doing anything.
        /// </summary>
        private void nudSensorHeight_ValueChanged(object sender, EventArgs e)
        {
            SpecificSensorSettings settings = null;
            AlignmentSettingsPerSensor aligmentSettings = null;
            try
            {
                settings = mdxConfigControl.Settings.SensorSettings[SelectedKey];
                aligmentSettings = settings.AlignmentSettings;
            }
            catch { }
            if (aligmentSettings == null)
                return;

            // The shown value is in the user's chosen length unit; it is stored in meters as a
            // float.
            aligmentSettings.SensorHeightF = ConvertToMeter(Convert.ToDecimal(nudSensorHeight.Value));
            // The integer height is kept alongside the float; Math.Round rounds half to even, so
            // 2.6 m gives 3 and 2.5 m gives 2.
            aligmentSettings.SensorHeight = (int)Math.Round(aligmentSettings.SensorHeightF);
            // Height, elevation and roll are always sent together, so each of the height,
            // elevation and roll handlers passes the currently stored values of the other two.
            mdxConfigControl.UpdateSensorHeightAndElevation(settings.SensorNr, aligmentSettings.SensorHeightF, aligmentSettings.Elevation, aligmentSettings.Roll);
            // The -1 metersPerPixel is also used by the other edit handlers; btnRefineBeam_Click
            // passes 0.2 instead.
            UpdateBeamOnPlane(SelectedKey, -1f, false);
        }

        private void nudElevation_ValueChanged(object sender, EventArgs e)
        {
            SpecificSensorSettings settings = null;
            AlignmentSettingsPerSensor aligmentSettings = null;
            try
            {
                settings = mdxConfigControl.Settings.SensorSettings[SelectedKey];
                aligmentSettings = settings.AlignmentSettings;
            }
            catch { }
            if (aligmentSettings == null)
                return;

            // The value is stored exactly as shown; unlike the height, no unit conversion applies
            // to degrees.
            aligmentSettings.Elevation = (float)nudElevation.Value;
            mdxConfigControl.UpdateSensorHeightAndElevation(settings.SensorNr, aligmentSettings.SensorHeightF, aligmentSettings.Elevation, aligmentSettings.Roll);
            UpdateBeamOnPlane(SelectedKey, -1f, false);
        }

        /// <summary>
        /// Combines nudRoll and chkUpsideDown into one roll in -180..180: nud 10 with upside down
        /// gives 190, which wraps to -170. Without AllowRoll it is always 0.
        /// </summary>
        private float getControlRoll()
        {
            if (!mdxConfigControl.Settings.AllowRoll)
                return 0;

            float roll = (float)nudRoll.Value;
            if (chkUpsideDown.Checked)
                roll += 180;
            if (roll > 180)
                roll -= 360;

            return roll;
        }

        /// <summary>
        /// Reverses getControlRoll: a roll beyond ±90° is shown as upside down plus a remainder
        /// within ±90. For -170, the checkbox is checked and -170 + 180 = 10 goes into nudRoll; for
        /// 200, it first wraps to -160 and shows as upside down with 20.
        /// </summary>
        private void setControlRoll(float roll)
        {
            if (!mdxConfigControl.Settings.AllowRoll)
                roll = 0;

            try
            {
                // Changing the checkbox and nudRoll below raises their change events; this flag
                // makes both handlers return so they do not write back while the controls are
                // being set.
                internalRollChange = true;
                
                if (roll > 180)
                    roll -= 360;
                chkUpsideDown.Checked = (roll < -90 || roll > 90);
                if (chkUpsideDown.Checked)
                    roll += 180;
                if (roll > 180)
                    roll -= 360;
                UpdateNUDValue(nudRoll, roll);
            }
            finally
            {
                internalRollChange = false;
            }
        }

        /// <summary>
        /// Shared by both roll handlers: stores the combined roll, pushes it, redraws the beam,
        /// then rewrites the controls in their normal form. For example, nud 100 without upside
        /// down stores 100 and then shows upside down with -80.
        /// </summary>
        private void getsetRoll()
        {
            if (!mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
                return;

            SpecificSensorSettings settings = mdxConfigControl.Settings.SensorSettings[SelectedKey];
            AlignmentSettingsPerSensor aligmentSettings = settings?.AlignmentSettings;
            if (aligmentSettings == null)
                return;
            
            aligmentSettings.Roll = getControlRoll();
            mdxConfigControl.UpdateSensorHeightAndElevation(settings.SensorNr, aligmentSettings.SensorHeightF, aligmentSettings.Elevation, aligmentSettings.Roll);
            UpdateBeamOnPlane(SelectedKey, -1f, false);
            // Runs last so the normalised display comes from the value that was actually stored.
            setControlRoll(aligmentSettings.Roll);
        }

        /// <summary>
        /// True only while setControlRoll is changing the roll controls.
        /// </summary>
        private bool internalRollChange;

        private void nudRoll_ValueChanged(object sender, EventArgs e)
        {
            if (internalRollChange)
                return;

            getsetRoll();
        }

        private void chkUpsideDown_Changed(object sender, EventArgs e)
        {
            if (internalRollChange)
                return;

            getsetRoll();
        }

        /// <summary>
        /// Translates the control's sensor key into the sensor number the main control uses; an
        /// unknown key does nothing.
        /// </summary>
        public void UpdateBeamOnPlane(int sensorKey, float metersPerPixel, bool forceUpdate)
        {
            if (mdxConfigControl.Settings.SensorSettings.ContainsKey(sensorKey))
            {
                mdxConfigControl.UpdateBeamOnPlane(mdxConfigControl.Settings.SensorSettings[sensorKey].SensorNr, metersPerPixel, forceUpdate);
            }
        }

        protected override void UnitOfLengthChanged()
        {
            base.UnitOfLengthChanged();
            // A unit change alters how the height is shown and what range it has, so the height
            // controls are rebuilt.
            UpdateSensorHeightControls();
        }

        public void UpdateSensorHeightControls()
        {
            // updating needs to occur on the correct thread
            if (nudSensorHeight.InvokeRequired)
            {
                // Re-posts the whole method to the UI thread and returns; the repeated call does
                // the work there.
                nudSensorHeight.BeginInvoke(new UpdateAlignmentInvoked(UpdateSensorHeightControls));
                return;
            }
            if (!mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
                return;

            // Meters with one decimal and 0.1 steps are used in TPS mode or for any tracking
            // generation other than Gen1; otherwise the height uses whole steps of 1.
            bool showMeter = (TMCMode == TMCModes.TPS) || (MDXConfigControl.Settings.SupportedTrackingGeneration != TMConfiguratorSettings.SupportedTrackingGenerations.Gen1);
            nudSensorHeight.DecimalPlaces = showMeter ? 1 : 0;
            nudSensorHeight.Increment = showMeter ? 0.1m : 1m;
            
            // Copying height and elevation to all sensors is offered only in TPS mode.
            btnUseHAndElForAllSensors.Visible = TMCMode == TMCModes.TPS;

            AlignmentSettingsPerSensor settings = mdxConfigControl.Settings.SensorSettings[SelectedKey].AlignmentSettings;
            
            if (TMCMode == TMCModes.TPS)
            {
                // in meter
                nudSensorHeight.Minimum = 0;
                nudSensorHeight.Maximum = 1000;
                UpdateNUDValue(nudSensorHeight, settings.SensorHeightF, new EventHandler(nudSensorHeight_ValueChanged), true);
                nudSensorHeight.Minimum = Convert.ToDecimal(ConvertToChosenLengthUnit(0));
                nudSensorHeight.Maximum = Convert.ToDecimal(ConvertToChosenLengthUnit(100));
            }
            else
            {
                // The non-TPS path follows the same order as the TPS path, with a final range of
                // 0..10 m converted instead of 0..100 m.
                nudSensorHeight.Minimum = 0;
                nudSensorHeight.Maximum = 100;
                UpdateNUDValue(nudSensorHeight, settings.SensorHeightF, new EventHandler(nudSensorHeight_ValueChanged), true);
                nudSensorHeight.Minimum = Convert.ToDecimal(ConvertToChosenLengthUnit(0));
                nudSensorHeight.Maximum = Convert.ToDecimal(ConvertToChosenLengthUnit(10));
            }

            // Roll goes through setControlRoll so the upside-down split and the internalRollChange
            // guard apply.
            setControlRoll(settings.Roll);
            UpdateNUDValue(nudElevation, settings.Elevation, new EventHandler(nudElevation_ValueChanged));
            if (mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
                UpdateCheckBox(chkBeamOnPlaneContours, settings.BeamOnPlaneDrawContours, new EventHandler(chkBeamOnPlaneContours_CheckedChanged));
        }
      
        /// <summary>
        /// fill the given combo box with the types to show
        /// </summary>
        /// <param name="cmb">the combo box</param>
        /// <param name="skipList">List of SensorBeamTypes which are not to be added.</param>
        /// <returns>true if the filling was successful</returns>
        private bool FillTypeComboBox(ComboBox cmb, params object[] skipList)
        {
            // The list is rebuilt from scratch: every enum value not in skipList is added in enum
            // order, using the shared converter's display text.
            cmb.Items.Clear();

            lock (BeamTypeConverter)
            {
                foreach (SensorBeamTypes type in System.Enum.GetValues(typeof(SensorBeamTypes)))
                {
                    bool doSkip = false;
                    if (skipList != null)
                    {
                        foreach (object skip in skipList)
                        {
                            // Only entries of type SensorBeamTypes that are equal to the value can
                            // skip it; entries of other types are ignored.
                            if (skip.GetType().Equals(typeof(SensorBeamTypes)) && skip.Equals(type))
                            {
                                doSkip = true;
                            }
                        }
                    }
                    if (doSkip)
                        continue;

                    BeamTypeConverter.beam = type;
                    cmb.Items.Add(BeamTypeConverter.ToString());
                }
            }

            // Returns false and leaves no selection when every type was skipped; otherwise the
            // first entry is selected.
            if (cmb.Items.Count <= 0) return false;

            cmb.SelectedIndex = 0;
            return true;
        }

        private void UpdateAntennaTypeDropDownList()
        {
            // updating needs to occur on the correct thread
            if (cmbAntennaType.InvokeRequired)
            {
                cmbAntennaType.BeginInvoke(new UpdateAlignmentInvoked(UpdateAntennaTypeDropDownList));
                return;
            }

            ResourceManager rm = SmartFrame.Basic.LocalizationUtil.GetResourceManager(typeof(SensorBeamTypes));
            // remove the event handler
            cmbAntennaType.SelectedIndexChanged -= new System.EventHandler(this.cmbAntennaType_SelectedIndexChanged);
            
            // The list is filled only once, so the skip list reflects the mode and user level at
            // the first call; later calls only change the selection.
            if (cmbAntennaType.Items.Count == 0)
            {
                List<object> speciallyHandledTypes = new List<object>();
                if (MDXConfigControl.Settings.TMCMode != TMCModes.TPS)
                {
                    speciallyHandledTypes.AddRange(new object[] {
                        SensorBeamTypes.TMS_12,
                        SensorBeamTypes.TMS_21,
                        SensorBeamTypes.TMS_31,
                        SensorBeamTypes.TMS_31_LowPower,
                        SensorBeamTypes.TMS_32,
                        SensorBeamTypes.TMS_32_LowPower,
                        SensorBeamTypes.TMS_32_Andor,
                        SensorBeamTypes.TMS_32_Andor2,
                        SensorBeamTypes.TMS_32_Andor3,
                        SensorBeamTypes.TMS_32_Andor_Fast,
                        SensorBeamTypes.TMS_32_LSF10010
                    });
                }

                // Antennas forbidden by Unit are always left out, whatever the mode or user level.
                speciallyHandledTypes.AddRange(Unit.ListOfForbiddenAntennas.Cast<object>());

                // Customer-level users do not see these additional types.
                if (SettingsManager.Instance.AppSettings.ModuleManagerSettings.UserLevelRunTime == SFUserLevel.Customer)
                {
                    speciallyHandledTypes.AddRange(new object[] {
                        SensorBeamTypes.Unknown, SensorBeamTypes.SFCDummy,
                        SensorBeamTypes.SFCM, SensorBeamTypes.SFCR, SensorBeamTypes.SFCM_OldFileName, 
                        SensorBeamTypes.SFCR_OldFileName, SensorBeamTypes.SFCR_2_SLB2,
                        SensorBeamTypes.SFCR_3_SLB2, SensorBeamTypes.SFCR_5_SLB2,
                        SensorBeamTypes.SFCR_4_SLB2, SensorBeamTypes.SFCR_6_SLB2_Dummy,
                        SensorBeamTypes.SFCR_AndorSmall, SensorBeamTypes.SFCR_AndorMedium,
                        SensorBeamTypes.SFCR_AndorLarge,
                        SensorBeamTypes.SFCR_AIM, SensorBeamTypes.SFCR_Aldevo, SensorBeamTypes.SFCR_Norrelio,
                        SensorBeamTypes.SFCR_Generic,
                    });
                }
                
                FillTypeComboBox(cmbAntennaType, speciallyHandledTypes.ToArray());
            }

            // Index 0 is the fallback when the sensor's stored antenna type is not in the list,
            // for example because it was skipped.
            cmbAntennaType.SelectedIndex = 0;

            if (mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
            {
                String antennaTypeName = "";
                lock (BeamTypeConverter)
                {
                    // The stored type is turned into display text with the same converter used to
                    // fill the list, so the strings compared below match exactly.
                    BeamTypeConverter.beam = mdxConfigControl.Settings.SensorSettings[SelectedKey].AlignmentSettings.AntennaType;

                    antennaTypeName = BeamTypeConverter.ToString();
                }
                for (int i = 0; i < cmbAntennaType.Items.Count; i++)
                {
                    if (antennaTypeName == cmbAntennaType.Items[i].ToString())
                    {
                        cmbAntennaType.SelectedIndex = i;
                        break;
                    }
                }
            }

            // change the event handler back
            cmbAntennaType.SelectedIndexChanged += new System.EventHandler(this.cmbAntennaType_SelectedIndexChanged);            
        }

        private void UpdateBeamOnPlaneDrawModeDropDownList()
        {
            // updating needs to occur on the correct thread
            if (cmbBeamOnPlaneDrawMode.InvokeRequired)
            {
                cmbBeamOnPlaneDrawMode.BeginInvoke(new UpdateAlignmentInvoked(UpdateBeamOnPlaneDrawModeDropDownList));
                return;
            }

            ResourceManager rm = SmartFrame.Basic.LocalizationUtil.GetResourceManager(typeof(BeamOnPlaneDrawModes));
            // remove the event handler
            cmbBeamOnPlaneDrawMode.SelectedIndexChanged -= new System.EventHandler(this.cmbBeamOnPlaneDrawMode_SelectedIndexChanged);

            if (cmbBeamOnPlaneDrawMode.Items.Count == 0)
            {
                // The list is filled once with localized names;
                // cmbBeamOnPlaneDrawMode_SelectedIndexChanged casts the index straight to
                // BeamOnPlaneDrawModes, so the entries must follow the enum's values starting at
                // 0.
                HelperMethods.Instance.FillComboBoxWithEnum(cmbBeamOnPlaneDrawMode, rm, typeof(BeamOnPlaneDrawModes));                
            }

            // change the event handler back
            cmbBeamOnPlaneDrawMode.SelectedIndexChanged += new System.EventHandler(this.cmbBeamOnPlaneDrawMode_SelectedIndexChanged);
        }
        /// <summary>
        /// Writes the alignment into the selected sensor's settings, pushes it to the main control,
        /// then raises the settings-changed and redraw notifications; an unknown key changes
        /// nothing.
        /// </summary>
        private void SetNewAlignment(float alignment)
        {
            if (mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
            {
                mdxConfigControl.Settings.SensorSettings[SelectedKey].AlignmentSettings.Alignment = alignment;
                mdxConfigControl.UpdateSensorAlignment(mdxConfigControl.Settings.SensorSettings[SelectedKey].SensorNr,
                    mdxConfigControl.Settings.SensorSettings[SelectedKey].AlignmentSettings.Alignment);

                OnUserChangedSettings();
                OnUpdateDrawingNeeded();
            }
        }

        public void UpdateAlignmentControls()
        {
            // updating needs to occur on the correct thread
            if (trackBar1.InvokeRequired)
            {
                // Re-posts to the UI thread, the same way as the other Update methods.
                trackBar1.BeginInvoke(new UpdateAlignmentInvoked(UpdateAlignmentControls));
                return;
            }
            
            // remove the event handler
            trackBar1.Scroll -= trackBarScrollEventHandler;
            nudAlignment.ValueChanged -= numericUpDownValueChangedEventHandler;
            trackBeamOnPlaneAlpha.Scroll -= new System.EventHandler(this.trackBeamOnPlaneAlpha_Scroll);
            cmbBeamOnPlaneDrawMode.SelectedIndexChanged -= new System.EventHandler(this.cmbBeamOnPlaneDrawMode_SelectedIndexChanged);
            try
            {
                // update the new alignment values
                if (mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
                {
                    SpecificSensorSettings settings = mdxConfigControl.Settings.SensorSettings[SelectedKey];

                    if (Convert.ToDecimal(trackBar1.Value) >= nudAlignment.Minimum && Convert.ToDecimal(trackBar1.Value) <= nudAlignment.Maximum)
                    {
                        nudAlignment.Value = Convert.ToDecimal(settings.AlignmentSettings.Alignment);
                    }
                    // update trackbar
                    if (nudAlignment.Value >= trackBar1.Minimum && nudAlignment.Value <= trackBar1.Maximum)
                    {
                        trackBar1.Value = Convert.ToInt32(nudAlignment.Value);
                    }

                    // An alpha outside the trackbar's 0..255 throws; the empty catch ends the
                    // update there, and finally still reattaches every handler.
                    trackBeamOnPlaneAlpha.Value = settings.AlignmentSettings.BeamOnPlaneAlpha;
                    // The draw mode is selected only when its index exists in the list, so an
                    // empty or shorter list keeps the current selection.
                    if (cmbBeamOnPlaneDrawMode.Items.Count > (int)settings.AlignmentSettings.BeamOnPlaneDrawMode)
                        cmbBeamOnPlaneDrawMode.SelectedIndex = (int)settings.AlignmentSettings.BeamOnPlaneDrawMode;
                }
            }
            catch
            {
            }
            finally
            {
                // change the event handler back
                trackBar1.Scroll += trackBarScrollEventHandler;
                nudAlignment.ValueChanged += numericUpDownValueChangedEventHandler;
                trackBeamOnPlaneAlpha.Scroll += new System.EventHandler(this.trackBeamOnPlaneAlpha_Scroll);
                cmbBeamOnPlaneDrawMode.SelectedIndexChanged += new System.EventHandler(this.cmbBeamOnPlaneDrawMode_SelectedIndexChanged);
            }        
        }

        /// <summary>
        /// Updates all controls from the settings of the currently selected sensor.
        /// Does not force an update of the radar image! (external call required after this method was called)
        /// </summary>
        protected override void UpdateAllControlsCustom()
        {
            base.UpdateAllControlsCustom();
            
            if (mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
            {
                mdxConfigControl.Settings.SensorSettings[SelectedKey].AlignmentSettings =
                    mdxConfigControl.Settings.SensorSettings[SelectedKey].AlignmentSettings;
            }
            // Alignment, height, antenna and draw-mode controls are refreshed in this order, then
            // the roll row is shown or hidden to match AllowRoll.
            UpdateAlignmentControls();
            UpdateSensorHeightControls();
            UpdateAntennaTypeDropDownList();
            UpdateBeamOnPlaneDrawModeDropDownList();
            updateRollFieldsVisibility(mdxConfigControl.Settings.AllowRoll);
        }

        
        /// <summary>
        /// Create and add lines to the given List. This function is called from the main drawing function.
        /// </summary>
        /// <param name="lineList">The list to add the lines to.</param>
        /// <param name="stringList">The list to add the strings to.</param>
        /// <param name="sensorID">The index of the currently shown sensor.</param>
        public override void UpdateLinesAndStringCustom(ref List<Line2D> lineList, ref List<String2D> stringList, int sensorID)
        {
            // Guide lines are drawn only in Standard mode.
            if (TMCMode != TMCModes.Standard)
            {
                return;
            }

            float length = 250;
            for (int i = -2; i < 3; i++)
            {
                float yPosLine = i * 10; // fixed at 10°
                Line2D nudLine = new Line2D(LineTypes.Normal, new PointF(0, yPosLine), new PointF(length, yPosLine));
                if (yPosLine == 0)
                {
                    nudLine.ArrowLineType = ArrowLineTypes.BothEndArrows;
                    nudLine.Width = 1;
                }
                else
                {
                    nudLine.ArrowLineType = ArrowLineTypes.NoArrows;
                    nudLine.Width = 1f;
                }
                nudLine.Color = Color.LightGray;
                lineList.Add(nudLine);
            }
        }

        /// <summary>
        /// Create and add lines to the given List for the help. This function is called from the main drawing function.
        /// </summary>
        /// <param name="lineList">The list to add the lines to.</param>
        /// <param name="stringList">The list to add the strings to.</param>
        public override void UpdateHelpLinesAndStringsCustom(ref List<Line2D> lineList, ref List<String2D> stringList)
        {
            if (mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
            {
                // The radar line starts at the origin, 125 long, and is rotated by the alignment
                // in degrees. At 30° its end is (125·cos30°, 125·sin30°) ≈ (108.25, 62.5).
                float radarLengthInMeters = 125;
                float arcXOffsetFromRadarCenterInMeters = 55;
                Line2D radarLine = new Line2D(LineTypes.Normal, new PointF(0, 0), new PointF(radarLengthInMeters, 0));
                radarLine.EndPoint = new PointF((float)(radarLengthInMeters * Math.Cos(mdxConfigControl.Settings.SensorSettings[SelectedKey].AlignmentSettings.Alignment * Math.PI / 180.0)),
                            (float)(radarLengthInMeters * Math.Sin(mdxConfigControl.Settings.SensorSettings[SelectedKey].AlignmentSettings.Alignment * Math.PI / 180.0)));
                radarLine.ArrowLineType = ArrowLineTypes.BothEndArrows;

                // The arc starts on the x-axis at radius 55 and spans the alignment angle, marking
                // the angle between the axis and the radar line.
                Line2D arcLine = new Line2D(LineTypes.Normal, new PointF(0, 0), new PointF(arcXOffsetFromRadarCenterInMeters, 0));
                arcLine.ArcAngle = mdxConfigControl.Settings.SensorSettings[SelectedKey].AlignmentSettings.Alignment;
                arcLine.Radius = arcXOffsetFromRadarCenterInMeters;
                arcLine.ArrowLineType = ArrowLineTypes.BothEndArrows;
                
                radarLine.Width = 1.2f;
                arcLine.Width = 1f;
                lineList.Add(radarLine);
                lineList.Add(arcLine);
            }
        }

        private void cmbAntennaType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
            {
                lock (BeamTypeConverter)
                {
                    // The selected display text is mapped back to an enum value by formatting each
                    // value and comparing; the first match wins, and with no match the stored
                    // antenna type stays unchanged.
                    foreach (SensorBeamTypes possibleType in System.Enum.GetValues(typeof(SensorBeamTypes)))
                    {
                        BeamTypeConverter.beam = possibleType;
                        if (BeamTypeConverter.ToString() == cmbAntennaType.Items[cmbAntennaType.SelectedIndex].ToString())
                        {
                            mdxConfigControl.Settings.SensorSettings[SelectedKey].AlignmentSettings.AntennaType = possibleType;
                            break;
                        }
                    }
                }

                base.OnUserChangedSettings(false);
                UpdateBeamOnPlane(SelectedKey, -1f, false);
                // A 3D beam is calculated only for sensors that have CalcBeam3D set, and only for
                // the newly chosen type.
                if (mdxConfigControl.Settings.SensorSettings[SelectedKey].AlignmentSettings.CalcBeam3D)
                {
                    CalculateBeam3D(new List<SensorBeamTypes> { mdxConfigControl.Settings.SensorSettings[SelectedKey].AlignmentSettings.AntennaType });
                }
                if (SelectedKey >= 0)
                {
                    mdxConfigControl.ForceSensorBeamRenderingReset();
                }
            }
        }
        /// <summary>
        /// Starts loading the beam files and calculating the ISOSNR profile for the 3D drawing
        /// </summary>
        /// <param name="sensorTypesToCalculate"></param>
        public void CalculateBeam3D(List<SensorBeamTypes> sensorTypesToCalculate)
        {
            // Nothing is calculated in TPS mode. The passed list is changed in place: types
            // already in isoSNRCalc.BeamList and Unknown are removed, and the calculation starts
            // only if any remain.
            if (TMCMode != TMCModes.TPS)
            {
                // only calc when not already calculated and when the sensor type is not none
                foreach (SensorBeamTypes type in isoSNRCalc.BeamList.Keys)
                {
                    sensorTypesToCalculate.Remove(type);
                }                

                sensorTypesToCalculate.Remove(SensorBeamTypes.Unknown);
                if (sensorTypesToCalculate.Count > 0)
                {
                    // The shared defaultSettings object is reconfigured from the current grid
                    // size, colouring and slice-plane offset before each run, so a run always uses
                    // the latest values.
                    defaultSettings.DrawingSettingsList[0].DoDraw = false;
                    defaultSettings.SmoothClipping = true;
                    defaultSettings.CommonCellSize = mdxConfigControl.Settings.SlicePlaneCellGridSize;
                    defaultSettings.SlicePlaneColoringSettings = mdxConfigControl.Settings.Beam3DCalcColouringSettings;
                    defaultSettings.SlicePlaneZPos = mdxConfigControl.Settings.SlicePlaneZOffset;
                    isoSNRCalc.ReadFilesAndCalculateISOSNR(defaultSettings, sensorTypesToCalculate);
                }
            }
        }

        /// <summary>
        /// Handles the event that the calculation is completed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void isoSNRCalc_CalculationCompleted(object sender, EventArgs e)
        {
            // The completion event can arrive after the main control is gone; the null check skips
            // the reset in that case.
            if (mdxConfigControl != null)
            {
                mdxConfigControl.ForceSensorBeamRenderingReset();
            }
        }


        private void btnUseHAndElForAllSensors_Click(object sender, EventArgs e)
        {
            if (!mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
                return;

            SpecificSensorSettings settings = mdxConfigControl.Settings.SensorSettings[SelectedKey];
            AlignmentSettingsPerSensor aligmentSettings = settings.AlignmentSettings;
            if (aligmentSettings == null)
                return;

            // Every sensor, including the selected one, receives the selected sensor's roll,
            // elevation and both height values, and each is pushed to the main control in turn.
            foreach (SpecificSensorSettings sensor in MDXConfigControl.Settings.SensorSettings.Values)
            {
                sensor.AlignmentSettings.Roll = aligmentSettings.Roll;
                sensor.AlignmentSettings.Elevation = aligmentSettings.Elevation;
                sensor.AlignmentSettings.SensorHeight = aligmentSettings.SensorHeight;
                sensor.AlignmentSettings.SensorHeightF = aligmentSettings.SensorHeightF;
                mdxConfigControl.UpdateSensorHeightAndElevation(sensor.SensorNr, aligmentSettings.SensorHeightF, aligmentSettings.Elevation, aligmentSettings.Roll);
            }
        }

        internal void ReleaseObjects()
        {
            isoSNRCalc.ReleaseObjects();
        }

        private void btnRefineBeam_Click(object sender, EventArgs e)
        {
            // Same beam-on-plane update as the edit handlers, but with 0.2 metersPerPixel instead
            // of -1; the main control is then invalidated to repaint.
            UpdateBeamOnPlane(SelectedKey, 0.2f, false);
            mdxConfigControl.Invalidate();
        }

        private void trackBeamOnPlaneAlpha_Scroll(object sender, EventArgs e)
        {
            if (mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
            {
                // The trackbar range 0..255 set in the designer bounds the stored alpha.
                mdxConfigControl.Settings.SensorSettings[SelectedKey].AlignmentSettings.BeamOnPlaneAlpha = trackBeamOnPlaneAlpha.Value;
                UpdateBeamOnPlane(SelectedKey, -1f, false);
                mdxConfigControl.Invalidate();
            }
        }

        private void chkBeamOnPlaneContours_CheckedChanged(object sender, EventArgs e)
        {
            if (mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
            {
                mdxConfigControl.Settings.SensorSettings[SelectedKey].AlignmentSettings.BeamOnPlaneDrawContours = chkBeamOnPlaneContours.Checked;
                UpdateBeamOnPlane(SelectedKey, -1f, false);
                mdxConfigControl.Invalidate();
            }
        }

        private void cmbBeamOnPlaneDrawMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
            {
                // The selected index is cast directly to the enum, which relies on the order used
                // when the list was filled.
                mdxConfigControl.Settings.SensorSettings[SelectedKey].AlignmentSettings.BeamOnPlaneDrawMode = (BeamOnPlaneDrawModes)cmbBeamOnPlaneDrawMode.SelectedIndex;
                UpdateBeamOnPlane(SelectedKey, -1f, false);
                mdxConfigControl.Invalidate();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (isoSNRCalc != null)
                {
                    // The handler is removed before the calculator is disposed, and the field is
                    // set to null so a second Dispose skips this block.
                    isoSNRCalc.CalculationCompleted -= new System.EventHandler(this.isoSNRCalc_CalculationCompleted);
                    isoSNRCalc.Dispose();
                    isoSNRCalc = null;
                }
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}
