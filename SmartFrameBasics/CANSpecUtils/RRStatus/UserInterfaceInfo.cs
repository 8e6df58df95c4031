namespace SmartFrame.Basic.CANSpecUtils.RRStatus
{
    /// <summary>
    /// Third part of section 3042, parameters 22 to 24.
    /// </summary>
    [BatchSection(3042)]
    public class UserInterfaceInfo : DeviceStatusBase
    {
        public new const int Section = 3042;

        /// <summary>
        /// Must stay equal to the UserIfcID attribute number below.
        /// </summary>
        public const int parUserIfcID = 22;

        //22	2	unsigned int	UserIfcID	x,xx	-	-	unsigned int	-	-
        [BatchParameterNumber(22)]
        public uint UserIfcID { get; private set; }

        //23	1	unsigned int	UserIfcMajorVersion	x,	-	-	unsigned int	-	-
        [BatchParameterNumber(23)]
        public uint UserIfcMajorVersion { get; private set; }

        //24	1	unsigned int	UserIfcMinorVersion	,x	-	-	unsigned int	-	-
        [BatchParameterNumber(24)]
        public uint UserIfcMinorVersion { get; private set; }
    }
}
