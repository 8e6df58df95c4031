/*
 * Reads status section 3043, which holds the five version fields from VersionStatusBase plus the
 * tracking-class count, the region code and the used tracking classes.
 */
using SmartFrame.Basic.CANSpec;
using SmartFrame.Basic.CANSpecUtils.RRCommand;

namespace SmartFrame.Basic.CANSpecUtils.RRStatus
{
    [BatchSection(Section)]
    public class AppTMStatus : VersionStatusBase
    {
        public const int Section = 3043;

        [BatchParameterNumber(StatusNofTrackingClasses, "", "NofTrackingClasses")]
        public byte NofTrackingClasses { get; private set; }

        [BatchParameterNumber(StatusRegionCode, "", "RegionCode")]
        public ushort RegionCode { get; private set; }

        [BatchParameterNumber(StatusUsedTrackingClasses, "", "UsedTrackingClasses")]
        public ushort UsedTrackingClasses { get; private set; }

        /// <summary>
        /// Numbering starts at 5 because VersionStatusBase already binds parameters 0 to 4 to
        /// Major, Minor, Patch, Stage and Variant.
        /// </summary>
        public const int StatusNofTrackingClasses = 5;
        public const int StatusRegionCode = 6;
        public const int StatusUsedTrackingClasses = 7;
    }
}
