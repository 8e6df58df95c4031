namespace SmartFrame.Basic.CANSpecUtils.RRStatus
{
    /// <summary>
    /// Section 3042 is shared with BaseInterfaceInfo and UserInterfaceInfo; they split it by
    /// parameter numbers 0 to 18, 19 to 21 and 22 to 24, which must not overlap.
    /// </summary>
    [BatchSection(3042)]
    public class SoftwareInfo : DeviceStatusBase
    {
        /// <summary>
        /// Kept equal to the BatchSection argument; the reflection helpers read the attribute, not
        /// this constant.
        /// </summary>
        public new const int Section = 3042;

        //0	4	unsigned int	Version	unit: ex. 1.1.0	-	x.x.x	-
        [BatchParameterNumber(0)]
        public uint Version { get; private set; }

        //1	2	unsigned int	ProjectID	x,xx	-	-	-	100..999	-
        [BatchParameterNumber(1)]
        public uint ProjectID { get; private set; }

        //2	2	unsigned int	CustomerID	x,xx	-	-	-	00..99	-
        [BatchParameterNumber(2)]
        public uint CustomerID { get; private set; }

        //3	2	unsigned int	AppletTypeID	x,xx	-	-	-	-	-
        [BatchParameterNumber(3)]
        public uint AppletTypeID { get; private set; }

        //4	4	unsigned int	VersionNrOfDigits	x,x,x	-	-	-	-	-
        [BatchParameterNumber(4)]
        public uint VersionNrOfDigits { get; private set; }

        //5	1	unsigned int	Version1	x,	-	-	-	-	-
        [BatchParameterNumber(5)]
        public uint Version1 { get; private set; }

        //6	1	unsigned int	Version2	,x,	-	-	-	-	-
        [BatchParameterNumber(6)]
        public uint Version2 { get; private set; }

        //7	1	unsigned int	Version3	,x	-	-	-	-	-
        [BatchParameterNumber(7)]
        public uint Version3 { get; private set; }

        //8	1	unsigned int	Version4	-	-	-	-	-	-
        [BatchParameterNumber(8)]
        public uint Version4 { get; private set; }

        //9	1	unsigned int	Version5	-	-	-	-	-	-
        [BatchParameterNumber(9)]
        public uint Version5 { get; private set; }

        //10	1	unsigned int	Version6	-	-	-	-	-	-
        [BatchParameterNumber(10)]
        public uint Version6 { get; private set; }

        //11	1	unsigned int	Version7	-	-	-	-	-	-
        [BatchParameterNumber(11)]
        public uint Version7 { get; private set; }

        //12	1	unsigned int	Version8	-	-	-	-	-	-
        [BatchParameterNumber(12)]
        public uint Version8 { get; private set; }

        //13	1	unsigned int	Version9	-	-	-	-	-	-
        [BatchParameterNumber(13)]
        public uint Version9 { get; private set; }

        //14	2	unsigned int	BuildStage	-	-	-	-	-	-
        [BatchParameterNumber(14)]
        public uint BuildStage { get; private set; }

        //15	2	unsigned int	MajorBaseVersion	-	-	-	-	-	-
        [BatchParameterNumber(15)]
        public uint MajorBaseVersion { get; private set; }

        //16	2	unsigned int	MinorBaseVersion	-	-	-	-	-	-
        [BatchParameterNumber(16)]
        public uint MinorBaseVersion { get; private set; }

        //17	2	unsigned int	PatchBaseVersion	-	-	-	-	-	-
        [BatchParameterNumber(17)]
        public uint PatchBaseVersion { get; private set; }

        //18	2	unsigned int	BaseBuildStage	-	-	-	-	-	-
        [BatchParameterNumber(18)]
        public uint BaseBuildStage { get; private set; }
    }
}
