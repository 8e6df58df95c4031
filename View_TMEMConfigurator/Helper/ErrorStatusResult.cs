using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Modules.DataPro.Interpretation;

namespace SmartFrame.Modules.View.TMEMConfigurator.Helper
{
    /// <summary>
    /// The result of a status request that failed: it holds no values, Success is false and
    /// Message tells why (timeout, exception, status not supported by the unit).
    /// </summary>
    internal class ErrorStatusResult : StatusResult<NamedValues>, IStatusResult
    {
        public ErrorStatusResult(IDeviceSWInfo deviceInfo, InterpretationTypes type, string message)
            : base(deviceInfo, type, null, SMSInterfaceUtils.InterfaceID.ifcUndefined, 0, new NamedValues())
        {
            Message = message;
        }

        public new bool Success => false;

        public new string Message { get; }
    }
}
