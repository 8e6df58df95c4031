namespace SmartFrame.Basic.CANSpecUtils.RRStatus
{
    /// <summary>
    /// Shares section 3042 with SoftwareInfo; parameters start at 19, after SoftwareInfo's 18.
    /// </summary>
    [BatchSection(3042)]
    public class BaseInterfaceInfo : DeviceStatusBase
    {
        /// <summary>
        /// Must match the BatchSection attribute above.
        /// </summary>
        public new const int Section = 3042;

        //19	2	unsigned int	BaseIfcID	x,xx	-	-	unsigned int	100..999	-
        [BatchParameterNumber(19)]
        public uint BaseIfcID { get; private set; }

        //20	1	unsigned int	BaseIfcMajorVersion	x,	-	-	unsigned int	-	-
        [BatchParameterNumber(20)]
        public uint BaseIfcMajorVersion { get; private set; }

        //21	1	unsigned int	BaseIfcMinorVersion	,x	-	-	unsigned int	-	-
        [BatchParameterNumber(21)]
        public uint BaseIfcMinorVersion { get; private set; }
    }
}
