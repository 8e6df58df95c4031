/*
 * Event arguments that carry interpreted CAN data and expose the sensor selected by its
 * TriggeredSensorID.
 */
using SmartFrame.Modules.DataPro.Interpretation;
using System;

using SmartFrame.Basic.CANSpec;
namespace SmartFrame.Modules.View.TMEMConfigurator.Helper
{
    public class CANMessageEventArgs : EventArgs
    {
        public InterpretedCANData Data { get; private set; }

        public Sensor Message
        {
            get
            {
                // Out-of-range IDs give null instead of an exception; for example, ID 3 with three
                // sensors, or ID -1, returns null.
                if (0 > Data.TriggeredSensorID || Data.SensorList.Count <= Data.TriggeredSensorID)
                    return null;

                return Data.SensorList[Data.TriggeredSensorID];
            }
        }

        public CANMessageEventArgs(InterpretedCANData interpretedCANData)
        {
            Data = interpretedCANData;
        }
    }
}
