/*
 * Passes interpreted CAN data to event handlers and gives the sensor whose ID triggered it.
 */
using System;
using SmartFrame.Basic.CANSpec;
using SmartFrame.App.Manager;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    public class IntrpretedMessageEventArgs : EventArgs
    {
        public InterpretedCANData Data { get; private set; }

        public Sensor Message
        {
              get
              {
                  // A negative ID, or one at or past the end of SensorList (ID 3 with three
                  // entries), gives null instead of an index exception.
                  if ((0 > Data.TriggeredSensorID) || (Data.SensorList.Count <= Data.TriggeredSensorID))
                  {
                      return null;
                  }

                  return Data.SensorList[Data.TriggeredSensorID];
              }
        }

        public IntrpretedMessageEventArgs(InterpretedCANData interpretedCANData)
        {
              Data = interpretedCANData;
        }
    }
}
