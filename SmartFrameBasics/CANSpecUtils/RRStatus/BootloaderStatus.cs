namespace SmartFrame.Basic.CANSpecUtils.RRStatus
{
    /// <summary>
    /// Section 3046 on its own; parameter numbers restart at 0 and may repeat those of section
    /// 3042.
    /// </summary>
    [BatchSection(3046)]
    public class BootloaderStatus : DeviceStatusBase
    {
        /// <summary>
        /// Must match the BatchSection attribute; the helpers use only the attribute.
        /// </summary>
        public new const int Section = 3046;

        //0	4	unsigned int	BootLoaderVersion	unit: ex. 1.1.0	-	x.x.x	-
        [BatchParameterNumber(0)]
        public uint BootLoaderVersion { get; private set; }

        //1	2	unsigned int	BootLoaderProjectID	x,xx	-	-	-	100..999	-
        [BatchParameterNumber(1)]
        public uint BootLoaderProjectID { get; private set; }

        //2	2	unsigned int	BootLoaderCustomerID	x,xx	-	-	-	00..99	-
        [BatchParameterNumber(2)]
        public uint BootLoaderCustomerID { get; private set; }

        //3	2	unsigned int	BootLoaderAppletID	x,xx	-	-	-	-	-
        [BatchParameterNumber(3)]
        public uint BootLoaderAppletID { get; private set; }

        //4	4	unsigned int	BootLoaderVersionDigits	x,x,x	-	-	-	-	-
        [BatchParameterNumber(4)]
        public uint BootLoaderVersionDigits { get; private set; }

        //5	1	unsigned int	BootLoaderVersion1	x,	-	-	-	-	-
        [BatchParameterNumber(5)]
        public uint BootLoaderVersion1 { get; private set; }

        //6	1	unsigned int	BootLoaderVersion2	,x,	-	-	-	-	-
        [BatchParameterNumber(6)]
        public uint BootLoaderVersion2 { get; private set; }

        //7	1	unsigned int	BootLoaderVersion3	,x	-	-	-	-	-
        [BatchParameterNumber(7)]
        public uint BootLoaderVersion3 { get; private set; }

        //8	1	unsigned int	BootLoaderVersion4	-	-	-	-	-	-
        [BatchParameterNumber(8)]
        public uint BootLoaderVersion4 { get; private set; }

        //9	1	unsigned int	BootLoaderVersion5	-	-	-	-	-	-
        [BatchParameterNumber(9)]
        public uint BootLoaderVersion5 { get; private set; }

        //10	1	unsigned int	BootLoaderVersion6	-	-	-	-	-	-
        [BatchParameterNumber(10)]
        public uint BootLoaderVersion6 { get; private set; }

        //11	1	unsigned int	BootLoaderVersion7	-	-	-	-	-	-
        [BatchParameterNumber(11)]
        public uint BootLoaderVersion7 { get; private set; }

        //12	1	unsigned int	BootLoaderVersion8	-	-	-	-	-	-
        [BatchParameterNumber(12)]
        public uint BootLoaderVersion8 { get; private set; }

        //13	1	unsigned int	BootLoaderVersion9	-	-	-	-	-	-
        [BatchParameterNumber(13)]
        public uint BootLoaderVersion9 { get; private set; }

        //14	2	unsigned int	BootLoaderBuildStage	-	-	-	-	-	-
        [BatchParameterNumber(14)]
        public uint BootLoaderBuildStage { get; private set; }

        //15	2	unsigned int	BootLoaderMajorVersion	-	-	-	-	-	-
        [BatchParameterNumber(15)]
        public uint BootLoaderMajorVersion { get; private set; }

        //16	2	unsigned int	BootLoaderMinorVersion	-	-	-	-	-	-
        [BatchParameterNumber(16)]
        public uint BootLoaderMinorVersion { get; private set; }

        //17	2	unsigned int	BootLoaderPatchVersion	-	-	-	-	-	-
        [BatchParameterNumber(17)]
        public uint BootLoaderPatchVersion { get; private set; }

        //18	2	unsigned int	BootLoaderRootBuildStage	-	-	-	-	-	-
        [BatchParameterNumber(18)]
        public uint BootLoaderRootBuildStage { get; private set; }

        //19	2	unsigned int	BIOSMajorVersion	-	-	-	-	-	-
        [BatchParameterNumber(19)]
        public uint BIOSMajorVersion { get; private set; }

        //20	2	unsigned int	BIOSMinorVersion	-	-	-	-	-	-
        [BatchParameterNumber(20)]
        public uint BIOSMinorVersion { get; private set; }

        //21	2	unsigned int	BIOSPatchVersion	-	-	-	-	-	-
        [BatchParameterNumber(21)]
        public uint BIOSPatchVersion { get; private set; }
    }
}
