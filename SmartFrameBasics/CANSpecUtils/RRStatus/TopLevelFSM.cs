/*
 * Binds status section 2201 to a uint operating mode (parameter 0) and a byte recording flag
 * (parameter 1).
 */
using SmartFrame.Basic.CANSpec;
using SmartFrame.Basic.CANSpecUtils.RRCommand;

namespace SmartFrame.Basic.CANSpecUtils.RRStatus
{
    [BatchSection(Section)]
    public class TopLevelFSM : DeviceStatusBase
    {
        public TopLevelFSM()
            : base()
        {
        }

        [BatchParameterNumber(StatusOpMode, "", "OpMode")]
        public uint OpMode { get; private set; }
        /// <summary>
        /// IsRecording is a byte, so a GetValue&lt;bool&gt; read goes through Convert.ChangeType: 0
        /// gives false and any other value gives true.
        /// </summary>
        [BatchParameterNumber(StatusRecording, "", "IsRecording")]
        public byte IsRecording { get; private set; }


        public const int Section = 2201;
        public const int StatusOpMode = 0;
        public const int StatusRecording = 1;
    }
}
