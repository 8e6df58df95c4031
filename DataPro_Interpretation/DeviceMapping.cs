/*
 * Keeps two public lists of mappings, one for sensors and one for TMIBs, each wrapping a device
 * with its interface subtype, and checks whether a bus and ID pair is already mapped.
 */
using System.Collections.Generic;
using System.Linq;
using SmartFrame.Basic.CANSpec;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    public class DeviceMapping : ICANSpecDeviceMapping
    {
        public List<ICANSpecSensorMapping> Sensors { get; } = new List<ICANSpecSensorMapping>();
        public List<ICANSpecTMIBMapping> TMIBs { get; } = new List<ICANSpecTMIBMapping>();

        public void AddSensorMapping(IDevice device, CANSpecInterfaceSubType subType)
        {
            Sensors.Add(new SensorMapping(device, subType) );
        }

        public void AddTMIBMapping(IDevice device, CANSpecInterfaceSubType subtype)
        {
            TMIBs.Add(new TMIBMapping(device, subtype));
        }

        public bool ContainsDevice(int bus, int deviceID)
        {
            // Sensors match on their device ID or their coprocessor ID on that bus, while TMIBs
            // match on device ID only; empty lists give false.
            return Sensors.Any(a => a.BusNr == bus && (a.DeviceID == deviceID || a.CoProcessorID == deviceID))
                  || TMIBs.Any(a => a.BusNr == bus && a.DeviceID == deviceID);
        }
    }
}
