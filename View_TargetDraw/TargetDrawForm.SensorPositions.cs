using System.Collections.Generic;
using System.Linq;
using SmartFrame.App.Manager;
using SmartFrame.Basic.CANSpec;

namespace SmartFrame.Modules.View.TargetDraw
{
    public partial class TargetDrawForm
    {
        /// <summary>
        /// Rebuilds what depends on the sensors of the CAN specification. Sensors that
        /// UpdateSensorList draws get the running index it uses (inactive ones and usage types 10
        /// to 31 get none): their drawing settings slot (the "@" entries stay behind these), their
        /// position from the specification's offsets, and a view preset after the bird view unless
        /// the sensor presets are hidden.
        /// </summary>
        protected virtual void FillSensorPositionList(InterpretedCANData interpretedCANData)
        {
            if (settings == null || interpretedCANData?.SensorList == null)
            {
                return;
            }
            lastData = interpretedCANData;
            showAllSensorInSensorPositionList = showAllSensorInSensorPositionListAccessAttribute.Browsable;

            List<Sensor> drawnSensors = interpretedCANData.SensorList
                .Where(s => !s.IsInactive && !((10 <= s.UsageType) && (32 > s.UsageType))).ToList();
            CleanSensorDrawingSettings(drawnSensors.Count);
            sensorNames = drawnSensors.Select(s => s.SensorName).ToList();
            HelperMethods.Instance.SetSensorNames(settings.SensorDrawing, sensorNames);

            Dictionary<int, SensorPosition> positions = new Dictionary<int, SensorPosition>();
            for (int iSensor = 0; iSensor < drawnSensors.Count; iSensor++)
            {
                Sensor sensor = drawnSensors[iSensor];
                settings.SensorDrawing[iSensor].SensorName = sensor.SensorName;
                switch ((InterpretationTypes)sensor.InterpretationType)
                {
                    case InterpretationTypes.UMRR:
                        HandleUMRRSensor(iSensor, sensor);
                        break;
                    case InterpretationTypes.Bumper:
                        HandleBumper(iSensor, sensor);
                        break;
                    case InterpretationTypes.Corner:
                        HandleCornerSensor(iSensor, sensor);
                        break;
                    default:
                        HandleMiscSensor(iSensor, sensor);
                        break;
                }
                positions[iSensor] = new SensorPosition(sensor.Position.XPosOffset, sensor.Position.YPosOffset, sensor.Position.ZPosOffset,
                    sensor.Position.XOrientOffset, sensor.Position.XZOrientOffset, sensor.Position.YZOrientOffset, sensor.SensorName);
            }
            driveViewControl.SensorPositions = positions;
            driveViewControl.ForceSensorBeamRenderingReset();

            sensorPositionList.Clear();
            InitViewSelectComboBox();
            if (!hideAllSensorsInSensorPositionList && showAllSensorInSensorPositionList)
            {
                foreach (SensorPosition position in positions.Values)
                {
                    cmbChooseViewPos.Items.Add(position.SensorName);
                    sensorPositionList.Add(GetCameraAdjustment(position));
                }
            }
            cmbChooseViewPos.SelectedIndex = (settings.SelectedPosID < cmbChooseViewPos.Items.Count) ? settings.SelectedPosID : 0;
        }

        /// <summary>
        /// The sensor presets of the view list are shown only to user levels allowed to see them.
        /// </summary>
        private void mainForm_userLevelChanged()
        {
            if (showAllSensorInSensorPositionList != showAllSensorInSensorPositionListAccessAttribute.Browsable)
            {
                FillSensorPositionList(lastData);
            }
        }
    }
}
