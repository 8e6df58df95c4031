/*
 * Binds status section 60030 to a string firmware version (parameter 0) and a uint client ID
 * (parameter 1).
 */
using SmartFrame.Basic.CANSpec;
using SmartFrame.Basic.CANSpecUtils.RRStatus;

namespace SmartFrame.Basic.CANSpecUtils.RESTStatus
{
    [BatchSection(Section)]
    public class ComHubInfo : DeviceStatusBase
    {
        public const int Section = 60030;


        /// <summary>
        /// A GetValue&lt;int&gt; call on this string goes through Convert.ChangeType, so
        /// non-numeric text throws, is caught, and the read returns false.
        /// </summary>
        [BatchParameterNumber(StatusFirmwareVersion, "", "FirmwareVersion")]
        public string FirmwareVersion { get; private set; }
        [BatchParameterNumber(StatusClientID, "", "ClientID")]
        public uint ClientID { get; private set; }

        public const int StatusFirmwareVersion = 0;
        public const int StatusClientID = 1;
    }
}
