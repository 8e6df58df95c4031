/*
 * Wraps a status parameter together with the bus, device and interpretation-type identity held in
 * StatusIdBase, and forwards every GetValue overload to that parameter. The version tags' Update
 * methods receive such results as their source. They read fields through GetValue and cast to
 * reach Parameter, whose type tells reply kinds apart. Results always report success with an empty
 * message.
 */
using System;
using System.Text;
using SmartFrame.Basic;
using SmartFrame.App.Settings;
using SmartFrame.Basic.CANSpec;
using static SmartFrame.Basic.SMSInterfaceUtils;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    ///////////////////////////////////////////////////////////////////////
    /// <summary>
    /// status identifier and parameter
    /// </summary>
    /// <typeparam name="GetValueType">type of status parameter</typeparam>
    public class StatusResult<GetValueType> : StatusIdBase, IStatusResult
        where GetValueType : IGetValue
    {
        public bool Success { get { return true; } }
        public string Message { get { return string.Empty; } }
        public GetValueType Parameter { get; private set; }
        // creator
        public StatusResult(IStatus statusID, GetValueType parameter) : base(statusID)
        {
            this.Parameter = parameter;
        }
        public StatusResult(IDeviceSWInfo deviceInfo, InterpretationTypes type, Type requestType,
            InterfaceID ifcID, int fromVersion,
            GetValueType parameter) : base(deviceInfo, type, requestType, ifcID, fromVersion)
        {
            Parameter = parameter;
        }
        public bool Matches(IStatus other)
        {
            return Matches(other.DeviceInfo, other.InterpretationType);
        }
        public bool Matches(IDeviceSWInfo deviceInfo, InterpretationTypes interType)
        {
            // Unlike InterpretedStatusResult, the request type is not compared: bus, device ID and
            // interpretation type alone decide a match.
            return DeviceInfo.BusNr == deviceInfo.BusNr && DeviceInfo.DeviceID == deviceInfo.DeviceID &&
                InterpretationType == interType;
        }

        public bool GetValue(out object value, params string[] names)
        {
            return Parameter.GetValue(out value, names);
        }
        public object GetValue(params string[] names)
        {
            return Parameter.GetValue(names);
        }
        public bool GetValue<TValue>(out TValue value, params string[] names) where TValue : IConvertible
        {
            return Parameter.GetValue(out value, names);
        }
        public TValue GetValue<TValue>(params string[] names) where TValue : IConvertible
        {
            return Parameter.GetValue<TValue>(names);
        }
        public IDefinedValue<TValue> GetValue<TValue>(TValue refValue, params string[] names) where TValue : IConvertible
        {
            // refValue supplies TValue, and the tags check IsDefined on the result before they use
            // Value.
            return Parameter.GetValue(refValue, names);
        }
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // The output is the device header followed by the parameter's own text.
            sb.AppendLine($"Bus: {DeviceInfo.BusNr} ID: {DeviceInfo.DeviceID} - {InterpretationType}");
            sb.AppendLine(Parameter.ToString());
            return sb.ToString();
        }
    }


}
