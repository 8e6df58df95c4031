/*
 * Builds the measurement-line configuration panel and moves its lines between the settings model
 * and each sensor through parameter batches for module 69. Sending writes a line count capped at
 * four, each line's X position and, for statistics module versions above 4, eight offsets per
 * line. Loading takes three calls in order. The pre-fill queues a read of the count. The fill
 * takes the received count, stores it per sensor key and queues reads of positions and offsets.
 * The last step resizes the line list to that count and copies the received values in. Before a
 * redraw, each sensor's lines are stretched vertically over all of its lanes, and redraws follow
 * the MDX control's lane, measurement-line and counting-zone change events.
 */
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.App.Manager.Helper;
using SmartFrame.Modules.View.TMConfigurator.MDXControl;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using DalraVio.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ConfiguratorResources = SmartFrameConfigurator.Properties.Resources;

namespace SmartFrame.Modules.View.TMConfigurator.Controls.MeasLines {
    public class ConfigureMeasLinesControlsFLP : ConfigureControlsFLP<MeasLineSettingsPerSensor> {
        private ConfigureMeasLinesControl configureMeasLinesControl;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Line count received from each sensor, keyed by sensor key. LoadFromSensor_FillBatch
        /// writes it, and LoadFromSensor_GetReceivedValues needs it and returns false when the key
        /// is absent.
        /// </summary>
        private Dictionary<int, int> numberOfMeasLines = new Dictionary<int, int>();

        #region constructor
        public ConfigureMeasLinesControlsFLP(ParameterBatchHelper parameterBatchHelper, MDXTMConfiguratorControl mdxConfigControl)
                : base(parameterBatchHelper,mdxConfigControl) {

            InitializeComponent();

            HandleSettingsImport(mdxConfigControl.Settings);
            // Removing each handler before adding it keeps it attached only once, so one event
            // does not trigger two redraws.
            mdxConfigControl.LanesUpdateDrawingNeeded -= laneSettings_UpdateDrawingNeeded;
            mdxConfigControl.LanesUpdateDrawingNeeded += laneSettings_UpdateDrawingNeeded;
            mdxConfigControl.MeasLineUpdateDrawingNeeded -= laneSettings_UpdateDrawingNeeded;
            mdxConfigControl.MeasLineUpdateDrawingNeeded += laneSettings_UpdateDrawingNeeded;

            mdxConfigControl.CountingZonesUpdateDrawingNeeded -= mdxConfigControl_CountingZonesUpdateDrawingNeeded;
            // Counting-zone changes also redraw the lines, through a separate handler with the
            // same effect.
            mdxConfigControl.CountingZonesUpdateDrawingNeeded += mdxConfigControl_CountingZonesUpdateDrawingNeeded;
        }

        private void mdxConfigControl_CountingZonesUpdateDrawingNeeded( object sender, EventArgs e ) {
            UpdateLines();
        }

        #endregion constructor
        #region Event Handler

        /// <summary>
        /// Serves both the lane and the measurement-line change events of the MDX control.
        /// </summary>
        private void laneSettings_UpdateDrawingNeeded(object sender, EventArgs e) {
            UpdateLines(); // simply to trigger the renewed drawing of lines
        }

        #endregion Event Handler

        public override void InitControls( MDXTMConfiguratorControl mdxConfigControl ) {
            activationControl = new ActivationControl( Resources.stringConfigure, ConfiguratorResources.stringMeasLines );
            // customConfigurationControl gets the same instance that is kept in
            // configureMeasLinesControl.
            configureMeasLinesControl = new ConfigureMeasLinesControl( mdxConfigControl );
            customConfigurationControl = configureMeasLinesControl;
            setSaveToSensorControl = new SetnSaveToSensorControl( true, true, false, true );
        }
        #region SendToSensor & LoadFromSensor X InterfaceImplementation
        // send to sensor
        public override bool SendToSensor_FillBatch(int sensorKey) {
            // An unknown sensor key queues nothing and reports false.
            if (!mainSettings.SensorSettings.ContainsKey(sensorKey)) {
                return false;
            }
            SpecificSensorSettings sensorSettings = MainSettings.SensorSettings[sensorKey];
            // This version decides below whether per-line offsets are sent.
            int measLineModuleVersion = getSensorHWData(sensorKey).StatisticsModuleVersion;

            //statcountzones
            int statisticsModuleId = 69;
            int statisticsKeyParamId = 9;

            // number of statlanes
            int numberOfMeasLines = sensorSettings.MeasLineSettings.MeasLineList.Count; // A sensor has max 4 stat zones
            if (numberOfMeasLines > 4) numberOfMeasLines = 4;

            // The count written is the capped value, so it matches the number of lines the loop
            // sends. It goes to parameter 9, the same parameter the load steps read back.
            AddParameterToBatch(sensorSettings.BusNr, sensorSettings.SensorID, statisticsModuleId, statisticsKeyParamId, numberOfMeasLines, false, "NrML");

            //statcountzones
            int statisticsMeasLineParamIDStart = 134;

            // parameter of stat lanes
            for (int i = 0; i < numberOfMeasLines; i++) {
                // send parameter to sensor
                MeasLine segment = sensorSettings.MeasLineSettings.MeasLineList[i];

                //statcountzones
                AddParameterToBatch(sensorSettings.BusNr, sensorSettings.SensorID, statisticsModuleId, statisticsKeyParamId + 2 + i, segment.XPos, false, "Xpos");

                if (measLineModuleVersion > 4) {
                    for (int j = 0; j< 8; j++) {
                        int measLineParamIndex = i * 8 + j;
                        // StatisticsOffsets is indexed by line and then by slot, in the same order
                        // the load fills it.
                        AddParameterToBatch(sensorSettings.BusNr, sensorSettings.SensorID, statisticsModuleId, statisticsMeasLineParamIDStart + measLineParamIndex, sensorSettings.StatisticsSetupSettings.StatisticsOffsets[i,j], false, "MZOffset");
                    }
                }
            }

            // True means the parameters were added to the batch.
            return true;
        }
        // load from sensor
        // 2 steps: - first get number of statistic lanes from sensor
        //          - then get lane settings from sensor for each statistic lane
        public override bool LoadFromSensor_PreFillBatch( int sensorKey ) {
            if ( !mainSettings.SensorSettings.ContainsKey( sensorKey ) ) {
                return false;
            }

            // zones id
            //statcountzones
            int statisticsModuleId = 69;
            int statisticsKeyParamId = 9;

            int returnValueDefaultValue = 0;

            // Only the count is queued here. The position and offset reads depend on it, so they
            // are queued in LoadFromSensor_FillBatch once the count has arrived.
            AddParameterToBatch( mainSettings.SensorSettings[sensorKey].BusNr, mainSettings.SensorSettings[sensorKey].SensorID, statisticsModuleId, statisticsKeyParamId, returnValueDefaultValue, true, "NrML" );

            return true;
        }

        public override bool LoadFromSensor_FillBatch( int sensorKey ) {
            if ( !mainSettings.SensorSettings.ContainsKey( sensorKey ) ) {
                return false;
            }

            //statcountzones
            int statisticsModuleId = 69;
            int statisticsKeyParamId = 9;

            int sensorBusNr = mainSettings.SensorSettings[sensorKey].BusNr;
            int sensorAddress = mainSettings.SensorSettings[sensorKey].SensorID;
            // get number of stat zones

            if ( !GetReceivedParameterValue( sensorKey, statisticsModuleId, statisticsKeyParamId, ref returnValue ) ) {
                // Without a received count, nothing more is queued and the load cannot go on.
                return false;
            }

            // how many zones
            int numberOfMeasLines = (int)returnValue;

            //statcountzones
            if ( !this.numberOfMeasLines.ContainsKey( sensorKey ) ) {
                // The count is stored per sensor so that LoadFromSensor_GetReceivedValues uses the
                // same count that set the queued reads. A repeated load overwrites the earlier
                // entry.
                this.numberOfMeasLines.Add( sensorKey, numberOfMeasLines );
            } else {
                this.numberOfMeasLines[sensorKey] = numberOfMeasLines;
            }

            int heightFirstMeasLineParamIndex = 11;

            // statcountzones
            int statisticsMeasLineParamIDStart = 134; // 134 as there are 8 positions per statistics zone

            // The same version test as in the send decides whether offset reads are queued.
            int measLineModuleVersion = getSensorHWData(sensorKey).StatisticsModuleVersion;

            // parameter of stat zones
            for (int i = 0; i < numberOfMeasLines; i++) {
                // The queued values are zero placeholders. For example, 2 lines on a version above
                // 4 queue position reads at IDs 11 and 12 and 16 offset reads at IDs 134 to 149.
                AddParameterToBatch(sensorBusNr, sensorAddress, statisticsModuleId, heightFirstMeasLineParamIndex + i, 0f, true, "Xpos");

                if (measLineModuleVersion > 4) {
                    for (int j = 0; j < 8; j++) {
                        int measLineParamIndex = i * 8 + j;
                        AddParameterToBatch(sensorBusNr, sensorAddress, statisticsModuleId, statisticsMeasLineParamIDStart + measLineParamIndex, 0f, true, "MLOffset");
                    }
                }
            }
            return true;
        }
        public override bool LoadFromSensor_GetReceivedValues(int sensorKey) {
            // Needs a count stored by LoadFromSensor_FillBatch for this sensor. Without one it
            // returns false before changing any settings.
            if (!this.numberOfMeasLines.ContainsKey(sensorKey) || !mainSettings.SensorSettings.ContainsKey(sensorKey)) {
                return false;
            }

            // The received values are written into the MDX control's settings for this sensor.
            SpecificSensorSettings measLineSensorSettings = mdxConfigControl.Settings.SensorSettings[sensorKey];

            //statcountzones
            int statisticsModuleId = 69;
            int statisticsMeasLineIDStart = 134; // 134 as there are 8 positions per statistics zone
            int measLineModuleVersion = getSensorHWData(sensorKey).StatisticsModuleVersion;

            int numberOfMeasLines = this.numberOfMeasLines[sensorKey];
            // Trims surplus lines from the end so the list length equals the received count. For
            // example, 5 lines with a count of 3 drops the last two.
            while ( measLineSensorSettings.MeasLineSettings.MeasLineList.Count > numberOfMeasLines ) {
                measLineSensorSettings.MeasLineSettings.MeasLineList.RemoveAt(measLineSensorSettings.MeasLineSettings.MeasLineList.Count - 1);
            }

            // parameter of stat zones
            for ( int i = 0; i < numberOfMeasLines; i++ ) {
                // Grows the list with new MeasLine objects so index i exists. Lines that already
                // exist keep their other fields, and only XPos is overwritten.
                while ( measLineSensorSettings.MeasLineSettings.MeasLineList.Count <= i ) {
                    measLineSensorSettings.MeasLineSettings.MeasLineList.Add(new MeasLine());
                }
                // get parameter from sensor
                if ( !GetReceivedParameterValue( sensorKey, statisticsModuleId, 11 + i, ref returnValue ) ) {
                    // A missing value stops the copy, and lines or offsets already written stay
                    // changed.
                    return false;
                }

                // add statistic zone to settings
                float heightValue = (float)returnValue;
                measLineSensorSettings.MeasLineSettings.MeasLineList[i].XPos = heightValue;

                // statcountzones
                if (measLineModuleVersion > 4) {
                    for (int j = 0; j < 8; j++) {
                        int measLineParamIndex = i * 8 + j;
                        // get parameter from sensor
                        if (!GetReceivedParameterValue(sensorKey, statisticsModuleId, statisticsMeasLineIDStart + measLineParamIndex, ref returnValue)) {
                            return false;
                        }
                        // Convert.ToSingle turns each received offset into the float the offsets
                        // array holds.
                        measLineSensorSettings.StatisticsSetupSettings.StatisticsOffsets[i,j] = Convert.ToSingle(returnValue);
                    }
                }
            }

            return true;
        }
        #endregion SendToSensor & LoadFromSensor X InterfaceImplementation
        #region PreUpdateLinesTemplateMethod

        //statcountzones
        protected override void PreUpdateLines() {
            // The base step runs first, then each sensor's lines are fitted to its own lanes
            // before drawing.
            base.PreUpdateLines();

            foreach (SpecificSensorSettings sensorSettings in MainSettings.SensorSettings.Values) {
                UpdateMeasLinesWithLaneSettings(sensorSettings.LaneSettings.LaneList, sensorSettings.MeasLineSettings.MeasLineList);
            }
        }

        /// <summary>
        /// Sets every line's YPos and Width so it spans from the lowest to the highest lane edge of
        /// the given lanes. XPos is left unchanged.
        /// </summary>
        public void UpdateMeasLinesWithLaneSettings(List<Lane> laneList, List<MeasLine> measLineList) {
            float maxYValue = float.MinValue;
            float minYValue = float.MaxValue;
            foreach (Lane lane in laneList) {
                float maxYValueLane = float.MinValue;
                float minYValueLane = float.MaxValue;
                foreach (PointF laneCPoint in lane.CPoints) {
                    if (laneCPoint.Y > maxYValueLane) {
                        maxYValueLane = laneCPoint.Y;
                    }
                    if (laneCPoint.Y < minYValueLane) {
                        minYValueLane = laneCPoint.Y;
                    }
                }
                // A lane without control points leaves the max below the min, so it adds nothing
                // to the range.
                if (maxYValueLane < minYValueLane) {//not defined
                    continue;
                }
                // Control point Y values are shifted by the lane's YPos, and half the lane width
                // is added above and below. For example, points at Y 0 and 2 with YPos 10 and
                // Width 4 give a max of 14 and a min of 8.
                maxYValueLane += lane.YPos + lane.Width / 2;
                minYValueLane += lane.YPos - lane.Width / 2;
                maxYValue = maxYValueLane > maxYValue ? maxYValueLane : maxYValue;
                minYValue = minYValueLane < minYValue ? minYValueLane : minYValue;
            }
            // If no lane is defined, max stays float.MinValue and min stays float.MaxValue. The
            // lines then keep their current geometry.
            if (maxYValue < minYValue) {
                return;
            }
            foreach (MeasLine measLine in measLineList) {
                // With that range of 8 to 14, each line gets Width 6 and YPos 11, the centre of
                // the range.
                measLine.Width = maxYValue - minYValue;
                measLine.YPos = maxYValue - measLine.Width / 2;
            }
        }

        #endregion PreUpdateLinesTemplateMethod

        /// <summary>
        /// updates the lines when the last sensor is removed
        /// </summary>
        /// <param name="sensorKey"></param>
        protected override void HandleSensorRemoved( int sensorKey ) {
            // Lines are redrawn here only when the last sensor is gone. Other removals do nothing.
            if ( mdxConfigControl.Settings.SensorSettings.Count == 0 ) {
                UpdateLines();
            }
        }

        protected override void Dispose( bool disposing ) {
            if ( disposing ) {
                if (mdxConfigControl != null)
                {
                    // Detaches the handlers attached in the constructor, so the MDX control no
                    // longer calls into this disposed panel.
                    mdxConfigControl.LanesUpdateDrawingNeeded -= laneSettings_UpdateDrawingNeeded;
                    mdxConfigControl.MeasLineUpdateDrawingNeeded -= laneSettings_UpdateDrawingNeeded;
                    mdxConfigControl.CountingZonesUpdateDrawingNeeded -= mdxConfigControl_CountingZonesUpdateDrawingNeeded;
                }
                if (components != null) {
                    components.Dispose();
                }
            }
            // The base class is disposed after this class's own cleanup.
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Only creates the components container that Dispose releases.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
