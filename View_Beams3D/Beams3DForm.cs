/*
 * Shows sensors and targets in a 3D view by reusing the target-drawing form and replacing its 2D
 * drawing control with an MDX control. The constructor removes the 2D navigation controls and
 * builds four fixed camera positions for the view combo box. Settings assigned by the owning view
 * are passed on to the 3D control, bound to the form and watched for changes. When a sensor list
 * arrives, sensor numbers from the interpreted CAN data are copied into the sensor settings and
 * the TISF, and each beam whose type or position changed is recalculated. A registered CAN
 * interpreter is given callbacks that send its sensor-setting, device-mapping and copy-mode
 * decisions through one static manipulator, using the current settings.
 */
using Microsoft.DirectX;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic.CANSpec;
using SensorPosition = SmartFrame.Modules.View.TargetDraw.SensorPosition;
using SmartFrame.Generic.DX3D;
using SmartFrame.Generic.Interfaces.DX3D;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.View.Beams3D.MDXControl;
using SmartFrame.Modules.View.TargetDraw;
using SmartFrame.Modules.View.TMConfigurator;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SmartFrame.Modules.View.Beams3D
{
    public class Beams3DForm : TargetDrawForm
    {       
        /// <summary>
        /// Backing field for Master. It is kept here so the value can also be handed to the 3D
        /// control whenever that control exists.
        /// </summary>
        private View_Beams3D _Master = null;

        //hack: CAN43 interpretation provides DevicesMapping but Generic doesnt... need to create MDX Hack
        protected CANDataInterpretation registeredCANInterpreter = null;

        /// <summary>
        /// Set once in the constructor to the replacement drawing control. The Settings setter and
        /// the handlers below use it without a null check, so they depend on the constructor having
        /// run first.
        /// </summary>
        internal MDXControl.MDXControl mdxControl { get; private set; } = null;
        internal View_Beams3D Master 
        {
            get { return _Master; }
            set 
            { 
                _Master = value;
                if (mdxControl != null)
                {
                    // Both branches of the conditional give the same value, so the control always
                    // gets exactly the master stored here, including null.
                    mdxControl.Master = _Master == null ? null : _Master;
                }
            }
        }
        /// <summary>
        /// Typed view of the base settings. A value that is not a Beams3DSettings reads back as
        /// null, and the 3D control then gets null as well.
        /// </summary>
        public new Beams3DSettings Settings
        {
            get { return base.Settings as Beams3DSettings; }
            set
            {
                // This still reads the old settings, because base.Settings has not been replaced
                // yet. Unsubscribing here stops the previous settings object from calling
                // settings_PropertyChanged after the swap.
                if (Settings != null)
                {
                    Settings.PropertyChanged -= settings_PropertyChanged;
                }
                base.Settings = value;
                mdxControl.Settings = Settings;
                if (Settings != null)
                {
                    // Binding and subscribing happen only after the control has the new settings,
                    // so change notifications never reach a control that still holds the old ones.
                    Settings.SetDataBindings(this);
                    Settings.PropertyChanged += settings_PropertyChanged;
                }
            }
        }

        public Beams3DForm()
        {
            // The dictionary must exist before CreatePredefinedCameraAdjustmentList runs at the
            // end of the constructor, because that method clears it and fills it.
            this.preDefinedCameraAdjustments = new Dictionary<string, CameraAdjustment>();
            InitializeComponent();
            this.SuspendLayout();           
            // These 2D navigation and FFT controls are removed from the form's Controls so they
            // are not shown in the 3D view.
            Controls.Remove(btnPlus);
            Controls.Remove(btnMinus);
            Controls.Remove(btnUp);
            Controls.Remove(btnLeft);
            Controls.Remove(btnDown);
            Controls.Remove(btnRight);
            Controls.Remove(pnl2DFFTControls);
            Controls.Remove(cbtnSeq);
            Controls.Remove(driveViewControl);            
            // The old control's size is read before the field is replaced, so the MDX control
            // fills the same area and is anchored on all sides.
            Size s = driveViewControl.Size;
            // Assigning to the inherited driveViewControl field means base-class code that uses
            // this field, such as SetCameraAdjustment, now acts on the 3D control.
            driveViewControl = new MDXControl.MDXControl(this)
            {
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                BackgroundColor = Color.Black,
                Location = new Point(0, 0),
                Name = "mdxSensorSystemControl",
                Settings = null,
                Size = s,
                TabIndex = 0,
            };
            this.mdxControl = driveViewControl as MDXControl.MDXControl;
            Controls.Add(mdxControl);
            cmbChooseViewPos.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.ResumeLayout(false);
            CreatePredefinedCameraAdjustmentList();
        }

        private Dictionary<string, CameraAdjustment> preDefinedCameraAdjustments = null;
        /// <summary>
        /// Each camera is built from a sensor-style position and an angle. For example, "righthand
        /// view" sits at y = -100 facing 90, and "front view" sits at x = +200 facing 180. Clearing
        /// first lets the method run again without Add throwing on a duplicate key.
        /// </summary>
        private void CreatePredefinedCameraAdjustmentList()
        {
            preDefinedCameraAdjustments.Clear();
            preDefinedCameraAdjustments.Add("righthand view", GetCameraAdjustment(new SensorPosition(new Vector3(0, -100, 0), 90)));
            preDefinedCameraAdjustments.Add("lefthand view", GetCameraAdjustment(new SensorPosition(new Vector3(0, +100, 0), -90)));
            preDefinedCameraAdjustments.Add("back view", GetCameraAdjustment(new SensorPosition(new Vector3(-50, 0, 0), 0)));
            preDefinedCameraAdjustments.Add("front view", GetCameraAdjustment(new SensorPosition(new Vector3(+200, 0, 0), 180)));
        }

        /// <summary>
        /// Runs only when the control is not used by the traffic-management configurator. It makes
        /// the automotive and sensor-beam options visible and hides the lane, relay, queue-length,
        /// tail and object-class options.
        /// </summary>
        private void Beams3DForm_Load(object sender, System.EventArgs e)
        {
            if (!mdxControl.isUsedByTMC)
            {
                // OVR: enable the automotive settings (if not yet done so)
                Settings?.UnmaskAttribute("AutomotiveSettings");
                Settings?.UnmaskAttribute("SensorDrawing.SensorBeamType");
                Settings?.UnmaskAttribute("SensorDrawing.WaveFormIndex");
                // mask not required settings
                Settings?.MaskAttribute("LaneColor");
                Settings?.MaskAttribute("LanesColor");
                Settings?.MaskAttribute("BikeLaneColor");
                Settings?.MaskAttribute("MLineColorNotAssigned");
                Settings?.MaskAttribute("MLineColorStatistics");
                Settings?.MaskAttribute("MLineColorStopbar");
                Settings?.MaskAttribute("MLineColorAdvanced");
                Settings?.MaskAttribute("MLineColorCombi");
                Settings?.MaskAttribute("RelayColorActive");
                Settings?.MaskAttribute("RelayColorNotActive");
                Settings?.MaskAttribute("RelayColorUnknown");
                Settings?.MaskAttribute("RelayColorNotAssigned");
                Settings?.MaskAttribute("QueueLengthLimitColor");
                Settings?.MaskAttribute("QueueLengthOKColor");
                Settings?.MaskAttribute("QueueLengthExcessColor");
                Settings?.MaskAttribute("ShowTail");
                Settings?.MaskAttribute("HeightColorFilter");
                Settings?.MaskAttribute("ObjectClassDrawingSettings");
                Settings?.MaskAttribute("TailSettings");
                if (!mdxControl.isUsedByTMC)
                {
                    // Inside this branch the whole SensorDrawing group is hidden, after its
                    // beam-type and waveform entries were unmasked above.
                    Settings?.MaskAttribute("SensorDrawing");
                }
            }
        }


        /// <summary>
        /// For a valid class ID, the class is mapped through the TISF sensor whose SensorNr
        /// matches. FirstOrDefault passes null when no sensor matches. Otherwise the class is first
        /// estimated from the target's length and then mapped, and a negative result is clamped to
        /// 0. For example, a mapped value of -1 becomes 0.
        /// </summary>
        protected override void AdjustTargetClass(TargetToDraw t, int objectClass, int SensorNr)
        {
            if (Unit.ValidClassID(objectClass))
            {
                t.ObjectClassNumber = this.Settings.VirtualObjectClass(Settings.TISF.Sensors.Values.Where(a => a.SensorNr == SensorNr).FirstOrDefault(), objectClass);
            }
            else
            {
                AdjustTargetClassByLength(t, objectClass);
                int c = Settings.VirtualObjectClass(t.ObjectClassNumber);
                t.ObjectClassNumber = 0 > c ? 0 : c;
            }
        }

        /// <summary>
        /// In TMC mode every beam is switched off first. Then each sensor whose SensorNr falls
        /// inside SensorDrawing gets its tail preset, its speed-number display and point-object
        /// drawing turned off. For example, SensorNr 3 is skipped when there are only 3 drawing
        /// entries. The control then reloads as if a new file had been opened.
        /// </summary>
        private void updateBumperSettingsList()
        {
            if (this.mdxControl.isUsedByTMC)
            {
                foreach (SensorDrawingSettings s in Settings.SensorDrawing)
                {
                    s.SensorBeamType = SensorBeamTypes.NONE;
                    s.BeamAngle = 0;
                }
            }
            foreach (SpecificSensorSettings sensor in Settings.SensorSettings.Values)
            {
                if (sensor.SensorNr < Settings.SensorDrawing.Count)
                {
                    SensorDrawingSettings s = Settings.SensorDrawing[sensor.SensorNr];
                    s.ForceDrawingObjectsAsPointObjects = false;
                    if (Settings.UsePersistenceDurationPreset)
                    {
                        Settings.TailSettings.CopyTo(s.TailSettings);
                    }
                    if (s.CustomNumberSettings != null)
                    {
                        s.CustomNumberSettings.ShowNumber = Settings.ShowSpeedAtObjects;
                    }
                }
            }
            this.mdxControl.HandleNewFileEvent();
        }

        protected override void FillSensorPositionList(InterpretedCANData interpretedCANData)
        {
            // Without settings or a TISF nothing is changed, not even the camera list.
            if (Settings?.TISF == null) return;
            // Beam types and positions are copied before the base rebuild, so the loops below can
            // find which sensors changed.
            List<SensorBeamTypes> sensorBeamTypes = new List<SensorBeamTypes>();
            List<SensorPosition> sensorPositions = new List<SensorPosition>();
            foreach (SmartFrame.App.Settings.Module.View.SensorDrawingSettings ssds in Settings.SensorDrawing)
            {
                sensorBeamTypes.Add(ssds.SensorBeamType);
            }
            foreach (SmartFrame.Modules.View.TargetDraw.SensorPosition sp in this.mdxControl.SensorPositions.Values)
            {
                sensorPositions.Add(sp);
            }
            // The clone's sensor list is the one read after the base call, for the renumbering
            // below.
            InterpretedCANData iCANData2 = interpretedCANData.Clone() as InterpretedCANData;

            hideAllSensorsInSensorPositionList = true;
            base.FillSensorPositionList(interpretedCANData);

            // Each sensor name is turned into a settings key. The sensor's current number is
            // written into both SensorSettings and the TISF when that key exists there, so later
            // lookups by SensorNr find the right entries.
            for (int isen = iCANData2.SensorList.Count - 1; isen >= 0; isen--)
            {
                Sensor SensorX = iCANData2.SensorList[isen];
                int key = Settings.getSensorKey(SensorX.SensorName);
                if (Settings.SensorSettings.ContainsKey(key))
                {
                    Settings.SensorSettings[key].SensorNr = (int)SensorX.SensorNr;
                }
                if (Settings.TISF.validSensorKey(key))
                {
                    Settings.TISF.Sensors[key].SensorNr = (int)SensorX.SensorNr;
                }
            }
            // Drawing settings are updated only after the numbers are corrected, because
            // updateBumperSettingsList indexes SensorDrawing by SensorNr.
            updateBumperSettingsList();
            SmartFrame.App.Settings.Module.View.Beams3DSettings.SynchronizeSensors(this.mdxControl, this.mdxControl.Settings.TISF, false);
            // The loop runs to the longer list, and a missing entry counts as NONE. For example, a
            // newly added drawing entry whose type is NONE causes no recalculation, but one with
            // any other type does.
            for (int i = 0; i < Math.Max(sensorBeamTypes.Count, Settings.SensorDrawing.Count); i++)
            {
                SensorBeamTypes n = sensorBeamTypes.Count > i ? sensorBeamTypes[i] : SensorBeamTypes.NONE;
                SensorBeamTypes a = Settings.SensorDrawing.Count > i ? Settings.SensorDrawing[i].SensorBeamType : SensorBeamTypes.NONE; 
                if (a != n)
                {
                    this.mdxControl.ForceRecalculateSensorBeam(i, true);
                }
            }
            // The i-th entry of the earlier snapshot is compared with the control's entry under
            // key i. A missing entry on either side, or unequal positions, forces that beam to be
            // recalculated.
            for (int i = 0; i < Math.Max(sensorPositions.Count, mdxControl.SensorPositions.Count); i++)
            {
                SensorPosition o = sensorPositions.Count > i ? sensorPositions[i] : null;
                SensorPosition n = this.mdxControl.SensorPositions.ContainsKey(i) ? this.mdxControl.SensorPositions[i] : null;
                if (n == null || o == null || !n.Equals(o))
                {
                    this.mdxControl.ForceRecalculateSensorBeam(i, true);
                }
            }
            // The camera names are appended to the combo box each time this method completes.
            foreach (string name in preDefinedCameraAdjustments.Keys)
            {
                cmbChooseViewPos.Items.Add(name);
            }
        }

        /// <summary>
        /// A UMRR sensor gets no beam size, no number or name, and a visible velocity vector. Its
        /// drawn orientation is taken from the X orientation offset of its position. The sensor is
        /// then registered in the configurator settings.
        /// </summary>
        protected override void HandleUMRRSensor(int iSensor, Sensor sensor)
        {
            base.HandleUMRRSensor(iSensor, sensor);
            Settings.SensorDrawing[iSensor].BeamAngle = 0;
            Settings.SensorDrawing[iSensor].BeamLength = 0;
            if (this.mdxControl.isUsedByTMC)
            {
                Settings.SensorDrawing[iSensor].SensorBeamType = SensorBeamTypes.NONE;
            }      
            Settings.SensorDrawing[iSensor].ShowSensorNumber = false;
            Settings.SensorDrawing[iSensor].ShowSensorName = false;
            Settings.SensorDrawing[iSensor].ShowVelocityVector = true;           
            Settings.SensorDrawing[iSensor].SensorNumberSettings.ShowNumber = false;
            Settings.SensorDrawing[iSensor].CustomNumberSettings.ShowNumber = false;
            Settings.SensorDrawing[iSensor].CustomSensorOrientation = sensor.Position.XOrientOffset;
            (Settings as TMConfiguratorSettings).addNewSensor(iSensor, sensor, false);
        }

        /// <summary>
        /// When no sensor settings exist yet, the bumper gets a default beam of angle 30 and length
        /// 30 and shows its number. Otherwise the number is hidden. A new custom number style takes
        /// its color from the target color and its font from the object number style.
        /// </summary>
        protected override void HandleBumper(int iSensor, Sensor sensor)
        {
            base.HandleBumper(iSensor, sensor);
            Settings.SensorDrawing[iSensor].DrawTargets = true;
            Settings.SensorDrawing[iSensor].SensorNumberSettings.ShowNumber = false;
            Settings.SensorDrawing[iSensor].ShowVelocityVector = true;
            Settings.SensorDrawing[iSensor].ShowSensorName = false;

            if (!Settings.SensorSettings.Any())
            {
                Settings.SensorDrawing[iSensor].BeamAngle = 30;
                Settings.SensorDrawing[iSensor].BeamLength = 30;
                Settings.SensorDrawing[iSensor].ShowSensorNumber = true;
            }
            else
            {
                Settings.SensorDrawing[iSensor].ShowSensorNumber = false;
            }
            Settings.SensorDrawing[iSensor].CustomNumberSettings = new NumberDrawingSettings();
            Settings.SensorDrawing[iSensor].CustomNumberSettings.NumberColor = Settings.SensorDrawing[iSensor].TargetColor;
            Settings.SensorDrawing[iSensor].CustomNumberSettings.ShowNumber = Settings.ShowSpeedAtObjects;
            Settings.SensorDrawing[iSensor].CustomNumberSettings.NumberFont = Settings.SensorDrawing[iSensor].ObjectNumberSettings.NumberFont;
            if (this.mdxControl.isUsedByTMC)
            {
                Settings.SensorDrawing[iSensor].SensorBeamType = SensorBeamTypes.NONE;
            }
            (Settings as TMConfiguratorSettings).addNewSensor(iSensor, sensor, false);
        }

        /// <summary>
        /// The base handler runs first. Items that are not strings are ignored. A name missing from
        /// the predefined list falls back to birdViewAdjustment, and auxiliary rendering is reset
        /// before the camera changes.
        /// </summary>
        protected override void cmbChooseViewPos_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            base.cmbChooseViewPos_SelectedIndexChanged(sender, e);
            ComboBox box = sender as ComboBox;
            if (box == null || !(box.SelectedItem is string))
            {
                return;
            }
         
            this.mdxControl.ResetAuxRendering();
            driveViewControl.SetCameraAdjustment(preDefinedCameraAdjustments.ContainsKey(box.SelectedItem as string) ? preDefinedCameraAdjustments[box.SelectedItem as string] : birdViewAdjustment);            
        }

        #region
        /// <summary>
        /// The empty override keeps the base form's load logic from running for this form. Setup is
        /// done in Beams3DForm_Load.
        /// </summary>
        protected override void TargetDrawForm_Load(object sender, System.EventArgs e)
        {
        }
        #endregion

        internal void ReleaseObjects()
        {
        }
        
        /// <summary>
        /// Gives the owning view access to the protected registration. Passing null detaches the
        /// current interpreter.
        /// </summary>
        internal void internalRegisterCANInterpreter(object p)
        {
            RegisterCANInterpreter(p);
        }

        protected void RegisterCANInterpreter(object p)
        {
            // Callbacks and handlers are removed from the previous interpreter before it is
            // replaced, so it stops calling into this form.
            if (registeredCANInterpreter != null)
            {
                registeredCANInterpreter.GetDeviceMapping = null;
                registeredCANInterpreter.GetCopyModesOverrides = null;
                registeredCANInterpreter.DoManipulateGenericSensorSettings -= canInterpreter_DoManipulateGenericSensorSettings;
                registeredCANInterpreter.DoManipulateFrameTriggeringSensors -= canInterpreter_DoManipulateFrameTriggeringSensors;
            }


            // A value that is not a CANDataInterpretation leaves nothing registered, just as null
            // does.
            CANDataInterpretation deviceMapping = p as CANDataInterpretation;
            registeredCANInterpreter = deviceMapping;
            // HACK: CAN43 interpretation provides DevicesMapping but Generic doesnt... need to create MDX Hack
            // HACK: TMExplorer hack
            if (this.registeredCANInterpreter != null)
            {
                this.registeredCANInterpreter.DoManipulateGenericSensorSettings += canInterpreter_DoManipulateGenericSensorSettings;
                this.registeredCANInterpreter.DoManipulateFrameTriggeringSensors += canInterpreter_DoManipulateFrameTriggeringSensors;
                this.registeredCANInterpreter.GetDeviceMapping = canInterpreter_GetDeviceMapping;
                this.registeredCANInterpreter.GetCopyModesOverrides = canInterpreter_GetCopyModesOverrides;
            }
        }
        /// <summary>
        /// A single static manipulator is shared by all instances of this form. Only the
        /// generic-settings handler locks it. The other callbacks call it without a lock.
        /// </summary>
        private static CANDataInterpreterManipulator canInterpreter_Manipulator = new CANDataInterpreterManipulator();
        private void canInterpreter_DoManipulateGenericSensorSettings(object sender, System.EventArgs e)
        {
            lock (canInterpreter_Manipulator)
            {
                canInterpreter_Manipulator.DoManipulateGenericSensorSettings(sender as CANDataInterpretation, Settings as TMConfiguratorSettings);
                // The two name caches are set to null inside the lock after each manipulation, so
                // the next call does not start from their previous contents.
                canInterpreter_Manipulator.tocSensorNames = null;
                canInterpreter_Manipulator.tocTMIBNames = null;
            }
        }

        private void canInterpreter_DoManipulateFrameTriggeringSensors(object sender, System.EventArgs e)
        {
            canInterpreter_Manipulator.DoManipulateFrameTriggeringSensors(sender as CANDataInterpretation, Settings as TMConfiguratorSettings);
        }

        private ICANSpecDeviceMapping canInterpreter_GetDeviceMapping()
        {
            return canInterpreter_Manipulator.GetDeviceMapping(Settings as TMConfiguratorSettings);
        }

        private Dictionary<InterpretationTypes, CANSpecCopyModes> canInterpreter_GetCopyModesOverrides()
        {
            return canInterpreter_Manipulator.GetCopyModesOverrides(Settings as TMConfiguratorSettings);
        }

        /// <summary>
        /// Does nothing when no interpreter is registered or it has no settings. Otherwise the
        /// interpreter is flagged to reload its CAN spec.
        /// </summary>
        internal void ForceInterpreterToReloadCANSpec()
        {
            if (registeredCANInterpreter?.Settings != null)
            {
                registeredCANInterpreter.Settings.ForceReloadCANSpec = true;
            }
        }

        public event CANMessageReceivedEvent CANMessageReceived;
        /// <summary>
        /// Subscribers are told about the data only when sensor numbers are being checked, and
        /// before the base class processes the list.
        /// </summary>
        public override void UpdateSensorList(InterpretedCANData interpretedCANData, bool checkSensorNumber)
        {
            if (checkSensorNumber)
            {
                CANMessageReceived?.Invoke(this, new IntrpretedMessageEventArgs(interpretedCANData));
            }
            base.UpdateSensorList(interpretedCANData, checkSensorNumber);
        }

        /// <summary>
        /// Empty hook that the Settings setter subscribes. A derived form can override it to react
        /// to setting changes.
        /// </summary>
        protected virtual void settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Sets the form's size and icon and connects Load to Beams3DForm_Load, which does the
        /// setting masking.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Beams3DForm));
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(557, 317);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Name = "SensorSystem3DForm";
            this.Text = "SensorSystem3DForm";
            this.Load += new System.EventHandler(this.Beams3DForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
