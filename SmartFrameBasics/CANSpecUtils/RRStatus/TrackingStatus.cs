/*
 * Section 3044 adds nothing to VersionStatusBase, so it exposes only parameters 0 to 4.
 */
using SmartFrame.Basic.CANSpec;
using SmartFrame.Basic.CANSpecUtils.RRCommand;

namespace SmartFrame.Basic.CANSpecUtils.RRStatus
{
    [BatchSection(Section)]
    public class TrackingStatus : VersionStatusBase
    {
        public const int Section = 3044;
    }
}
