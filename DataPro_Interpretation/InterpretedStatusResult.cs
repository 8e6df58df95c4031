/*
 * Presents a name-keyed dictionary of interpreted signals as a status result for one bus and
 * device, so it can be matched against status requests like other results. It always reports
 * success with an empty message, and Signals exposes the dictionary's values.
 */
using SmartFrame;
using SmartFrame.Basic;
using SmartFrame.App.Settings;
using SmartFrame.Basic.CANSpec;
using static SmartFrame.Basic.SMSInterfaceUtils;
using SmartFrame.Modules.DataPro.Interpretation;
using System;
using System.Collections.Generic;
using System.Text;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    public class InterpretedStatusResult : InterpretedSignalsContainerImpl, IStatusResult
    {
        public IDeviceSWInfo DeviceInfo { get; private set; }
        public InterpretationTypes InterpretationType { get; private set; }
        public Type RequestType { get; private set; }
        public InterfaceID InterfaceID { get; private set; }
        public int DefinedForVersion { get; private set; }
        public bool Success { get { return true; } }
        public string Message { get { return string.Empty; } }
        Dictionary<string, IInterpretedSignal> Values { get; set; }
        public override IEnumerable<IInterpretedSignal> Signals => Values.Values;

        public InterpretedStatusResult( int bus, int deviceID, InterpretationTypes interType,
            Type requestType, Dictionary<string, IInterpretedSignal> values)
        {
            // Only bus and device ID carry real values; the other device fields are -1 and the
            // unit type is Unknown, which Matches never looks at.
            DeviceInfo = new DeviceHWInfo(-1, bus, deviceID, -1, UnitType.Unknown);
            InterpretationType = interType;
            RequestType = requestType;
            Values = values;
        }
        public bool Matches(IStatus other)
        {
            return Matches(other.DeviceInfo,  other.InterpretationType,  other.RequestType);
        }
        public bool Matches(IDeviceSWInfo deviceInfo,  InterpretationTypes interType, Type requestType)
        {
            // A null RequestType on this result accepts any requested type, while a non-null one
            // must equal it exactly.
            return DeviceInfo.BusNr == deviceInfo.BusNr && DeviceInfo.DeviceID == deviceInfo.DeviceID &&
                InterpretationType == interType && ( RequestType == null || RequestType == requestType);
        }


        public override string ToString()
        {
            StringBuilder str = new StringBuilder();
            // The header names bus, device and interpretation type, and each dictionary entry
            // follows it.
            str.AppendLine($"Bus: {DeviceInfo.BusNr} ID: {DeviceInfo.DeviceID} - {InterpretationType}");
            str.AppendDictionary(Values);
            return str.ToString();
        }
    }

}
