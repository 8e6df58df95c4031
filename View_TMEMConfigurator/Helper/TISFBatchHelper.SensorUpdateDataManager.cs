/*
 * Keeps per-sensor position, angle and elevation updates and sends the pending ones to the devices
 * as one batch per round. Under Gate, Send walks DataToSend and passes each dirty entry to
 * AddToBatch. AddToBatch queues assignment messages for that sensor and clears the entry's dirty
 * flag, but only once the sensor and its device version are known. The batch is then started and
 * awaited with a timeout outside the lock, while IsSending turns away overlapping rounds. Each
 * finished round starts Send again on a new thread until nothing is dirty. The file also declares
 * the position flags and the mode and application codes.
 */
using SmartFrame.Basic;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.View.SMSCommand;
using SmartFrame.Modules.View.TargetDraw;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using System;
using System.Windows.Media.Media3D;
using InterfaceID = SmartFrame.Basic.SMSInterfaceUtils.InterfaceID;

namespace SmartFrame.Modules.View.TMEMConfigurator.Helper
{
    public partial class TISFBatchHelper : IDisposable
    {
        private partial class SensorUpdateDataManager
        {
            private class SensorUpdateData
            {
                public Point3D Position;
                public float Angle;
                public float Elevation;
                /// <summary>
                /// New entries start dirty so the next Send picks them up.
                /// </summary>
                public bool isDirty = true;
                public int Key = -1;
            }
                        
            bool AddToBatch(SensorUpdateData d)
            {
                // A missing helper, a missing tisf or an unknown key returns false and leaves the
                // entry dirty, so a later round retries it.
                if (!(tisfBatchHelper?.tisf?.Sensors.ContainsKey(d.Key) ?? false))
                {
                    return false;
                }

                var sensor = tisfBatchHelper.tisf.Sensors[d.Key];
                var version = tisfBatchHelper.DeviceVersion(sensor.Key);
                // Without a device version no messages can be built, so the entry stays dirty as
                // well.
                if (version == null)
                {
                    return false;
                }

                var bus = tisfBatchHelper.tisf.Bus(sensor);
                var sid=System.Convert.ToInt32(sensor.SensorID);
                // X, Y, Z, angle and elevation go to five consecutive parameter numbers in the
                // same group, using the interface ID taken from the device version; the double
                // coordinates are narrowed to float.
                BatchHelper.AddUATToBatch(bus,sid, 0x7d0, 0x0032, System.Convert.ToSingle(d.Position.X), MessageType.Assignment, version, 0, (InterfaceID)version.UserIfcID.Value);
                BatchHelper.AddUATToBatch(bus, sid, 0x7d0, 0x0033, System.Convert.ToSingle(d.Position.Y), MessageType.Assignment, version, 0, (InterfaceID)version.UserIfcID.Value);
                BatchHelper.AddUATToBatch(bus, sid, 0x7d0, 0x0034, System.Convert.ToSingle(d.Position.Z), MessageType.Assignment, version, 0, (InterfaceID)version.UserIfcID.Value);
                BatchHelper.AddUATToBatch(bus, sid, 0x7d0, 0x0035, d.Angle, MessageType.Assignment, version, 0, (InterfaceID)version.UserIfcID.Value);
                BatchHelper.AddUATToBatch(bus, sid, 0x7d0, 0x0036, d.Elevation, MessageType.Assignment, version,0, (InterfaceID)version.UserIfcID.Value);
                // Only for user interface ID 1 are latitude, longitude and azimuth also sent, all
                // over the Cli interface.
                if (version.UserIfcID == 1)
                {
                    // With WGS coordinates disabled, zero pairs are sent instead of the sensor's
                    // values.
                    var lat = tisfBatchHelper.tisf.WGSCoordinatesEnabled ? sensor.LatitudeParameter : Tuple.Create(0,0.0f);
                    var lon = tisfBatchHelper.tisf.WGSCoordinatesEnabled ? sensor.LongitudeParameter : Tuple.Create(0, 0.0f);
                    // If either parameter is null, the whole block is skipped, azimuth included.
                    if(lat != null && lon != null)
                    {
                        BatchHelper.AddUATToBatch(bus, sid, 0x7D0, 0x38, lat.Item1, MessageType.Assignment, version, 700, InterfaceID.Cli);
                        BatchHelper.AddUATToBatch(bus, sid, 0x7D0, 0x39, lat.Item2, MessageType.Assignment, version, 700, InterfaceID.Cli);
                        BatchHelper.AddUATToBatch(bus, sid, 0x7D0, 0x3A, lon.Item1, MessageType.Assignment, version, 700, InterfaceID.Cli);
                        BatchHelper.AddUATToBatch(bus, sid, 0x7D0, 0x3B, lon.Item2, MessageType.Assignment, version, 700, InterfaceID.Cli);
                        // Azimuth uses the sensor's current Angle rather than the queued d.Angle,
                        // offset by the map's north.
                        var azi=System.Convert.ToSingle((new NormalizedAngle(sensor.Angle + tisfBatchHelper.tisf.Location.Map.North)).Deg);
                        BatchHelper.AddUATToBatch(bus, sid, 0x7D0, 0x3C, azi, MessageType.Assignment, version, 700, InterfaceID.Cli);
                    }
                }
                // The flag is cleared only after every message for this entry has been queued.
                d.isDirty = false;
                return true;
            }

            void Send()
            {
                // Collects the entries queued this round so a timeout can mark them dirty again.
                var sent = new System.Collections.Generic.List<SensorUpdateData>();
                lock (Gate)
                {
                    // While a round is in flight this call returns, and the running round's
                    // follow-up thread picks up later changes.
                    if (IsSending)
                    {
                        return;
                    }

                    try
                    {
                        var anyDirty = false;
                        foreach (var d in DataToSend.Values)
                        {
                            if (d.isDirty)
                            {
                                if (AddToBatch(d))
                                {
                                    anyDirty = true;
                                    sent.Add(d);
                                }
                            }
                        }

                        // Nothing queued ends the chain: no batch is started and no new thread is
                        // spawned.
                        if (!anyDirty)
                        {
                            return;
                        }

                        // Set while still holding the lock, so no other Send can start building
                        // between here and the batch start.
                        IsSending = true;
                    }
                    catch
                    {
                        // An exception while building returns without starting the batch.
                        return;
                    }
                }
            
                var timedOut = false;
                // Blocks for up to 500 units of BatchHelper's timeout, outside the lock so other
                // threads can keep updating entries.
                BatchHelper.StartAndWaitForBatchWithTimeOut(500,out timedOut);
                IsSending = false;
                if (timedOut)
                {
                    // With no acknowledgement the sent entries are marked dirty again, so the send
                    // below is retried until a sensor answers.
                    foreach (var d in sent)
                    {
                        d.isDirty = true;
                    }
                }
                // The next round on a new thread also picks up changes made during the wait; it
                // returns at once when nothing is dirty.
                new System.Threading.Thread(Send).Start();
            }
                        
        }
        
        /// <summary>
        /// Bit flags that can be combined. Heigth_Elevation also carries Roll, and All leaves out
        /// Latitude and Longitude.
        /// </summary>
        public enum SensorPostionsFlags
        {
            None = 0,
            X = 0x0001,
            Y = 0x0002,
            Heigth = 0x0004,
            Elevation = 0x0008,
            Azimuth = 0x0010,
            Roll = 0x0020,
            CCode = 0x0040,
            Latitude = 0x0080,
            Longitude = 0x0100,
            Heigth_Elevation = Heigth | Elevation | Roll,
            All = Elevation | Azimuth | Heigth | X | Y | Roll | CCode
        }
        /// <summary>
        /// These are sequential codes, not bits: WrongDirection (3) equals PresenceDetection |
        /// SpeedTrigger bitwise, so the values should not be combined.
        /// </summary>
        public enum TriggerApplications : int
        {
            None = 0x0000,
            PresenceDetection = 0x0001,
            SpeedTrigger= 0x0002,
            WrongDirection = 0x0003,
            ETA = 0x0004,
            QueueLength = 0x0005,
            FullDetection = 0x0006,
            Custom = 0x0008,
        }
        /// <summary>
        /// All and Operational share the value 0, so they compare equal.
        /// </summary>
        public enum SimulationMode
        {
            Operational = 0x00,
            ObjectSpline = 0x01,
            ObjectLane = 0x02,
            Target = 0x03,
            RCube = 0x04,
            Filter = 0x05,
            All = 0x00
        }
        public enum SensorWorkingModes
        {
            Operational = 0x00,
            Configuration = 0x01
        }
    }
}
