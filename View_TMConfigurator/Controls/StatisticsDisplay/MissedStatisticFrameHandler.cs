using SmartFrame.Generic;
using System;
using System.Collections.Generic;

namespace SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay
{
    /// <summary>
    /// Handles missed statistic frames per sensor and bus.
    /// </summary>
    public class MissedStatisticFrameHandler : IDisposable

    {
        private Dictionary<Int64, MissedStatisticFrameHandlerPerSensor> handlerPerSensorList = new Dictionary<Int64, MissedStatisticFrameHandlerPerSensor>();

        /// <summary>
        /// Gets the handler for a given sensor and bus.
        /// </summary>
        /// <param name="sensorNr">The hardware sensor number.</param>
        /// <param name="busID">The measuring bus id.</param>
        /// <returns>The handler.</returns>
        private MissedStatisticFrameHandlerPerSensor GetHandlerPerSensor(int sensorNr, int busID)
        {
            // Sensor number goes in the upper 32 bits and bus in the lower ones. For sensor 3 and
            // bus 1 the key is 0x0000000300000001. A negative busID is sign-extended and borrows
            // from the upper half.
            Int64 key = ((Int64)sensorNr << 32) + busID;

            // Creates the handler on first access, so the indexer never returns null for a new
            // pair while the object is undisposed.
            if (!handlerPerSensorList.ContainsKey(key))
            {
                handlerPerSensorList.Add(key, new MissedStatisticFrameHandlerPerSensor());
                handlerPerSensorList[key].DeviceID = sensorNr;
                handlerPerSensorList[key].BusNr = busID;
            }
            return handlerPerSensorList[key];
        }

        /// <summary>
        /// Gets the handler for a given sensor and bus.
        /// </summary>
        /// <param name="sensorNr">The hardware sensor number.</param>
        /// <param name="busID">The measuring bus id.</param>
        /// <returns>The handler.</returns>
        public MissedStatisticFrameHandlerPerSensor this[int sensorNr, int busID]
        {
            get
            {
                return GetHandlerPerSensor(sensorNr, busID);
            }
        }



        #region IDisposable Support
        private bool disposedValue = false; // Dient zur Erkennung redundanter Aufrufe.

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // After disposal the map is null, so any later indexer call throws
                    // NullReferenceException.
                    if (handlerPerSensorList != null)
                    {
                        foreach (var no in handlerPerSensorList.Values)
                        {
                            // Each per-sensor handler is disposed before the map is emptied.
                            no.Dispose();
                        }
                        handlerPerSensorList.Clear();
                        handlerPerSensorList = null;
                    }
                }

                disposedValue = true;
            }
        }

        // Dieser Code wird hinzugefügt, um das Dispose-Muster richtig zu implementieren.
        public void Dispose()
        {
            // No finalizer exists, so GC.SuppressFinalize is not needed.
            Dispose(true);
        }
        #endregion
    }
}
