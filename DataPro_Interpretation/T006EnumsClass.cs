using System.Collections.Generic;

namespace SmartFrame.Modules.DataPro.Interpretation {

    /// <summary>
    /// Static wrapper class for Enums
    /// </summary>
    public static class T006EnumsClass {

        //======================================================================

        public enum DataConvertEnum {
            /// <summary>
            /// Invalid is 0, so it is the default of an unset DataConvertEnum field. It has no
            /// entry in ConvertTypeToExpectedFileRowsDict, so an indexer lookup of the row count
            /// for Invalid throws KeyNotFoundException.
            /// </summary>
            Invalid = 0,
            /// <summary>
            /// Each 16-bit type takes one file row and each 32-bit type takes two; see
            /// ConvertTypeToExpectedFileRowsDict.
            /// </summary>
            Int16 = 1,
            /// <summary>
            /// Unsigned 16-bit values share the one-row width of Int16.
            /// </summary>
            UInt16 = 2,
            /// <summary>
            /// Signed 32-bit values take two file rows, the same as UInt32.
            /// </summary>
            Int32 = 3,
            /// <summary>
            /// UInt32 is the highest value. A new member needs an entry in
            /// ConvertTypeToExpectedFileRowsDict, or its row count cannot be looked up.
            /// </summary>
            UInt32 = 4
        }

        #region TableTypes

        /// <summary>
        ///  Enumeration of table types used in GSAFramework Table Structure
        /// </summary>
        public enum TableTypes {
            /// <summary>
            /// Invalid tabletype; initialization value
            /// </summary>
            INVALIDTABLETYPE = -1,
            /// <summary>
            /// Offset signal table
            /// </summary>
            SIGNALOFFSETTABLES = 0x1,
            /// <summary>
            /// Transmit Power table
            /// </summary>
            TXPOWERTABLES = 0xA,
            /// <summary>
            /// Combined frequency table
            /// </summary>
            COMBINEDFREQUENCYTABLES = 0x14,
            /// <summary>
            /// Transmitter level frequency table
            /// </summary>
            TXLEVELFREQUENCYTABLES = 0x15,
            /// <summary>
            /// I/Q frequency table
            /// </summary>
            IQVALUESFREQUENCYTABLES = 0x16,
            /// <summary>
            /// Correction values table for base band
            /// </summary>
            CORRVALUESBASEBANDFREQUENCYTABLES = 0x17,
            /// <summary>
            /// Correction values table for transmitter
            /// </summary>
            CORRVALUESTXFREQUENCYTABLES = 0x18,
            /// <summary>
            ///  Receiver gain factor table
            /// </summary>
            RXGAINFACTORTABLES = 0x1E,
            /// <summary>
            /// PLL table
            /// </summary>
            PLLINFOTABLES = 0x28,
            /// <summary>
            /// Product tables
            /// </summary>
            PRODUCTINFOTABLES = 0x2D,
            /// <summary>
            /// Waveform storing tables
            /// </summary>
            WAVEFORMDESCTABLES = 0x2E,
            /// <summary>
            /// Systemant diagram tables version 1, now obsolete
            /// </summary>
            SYSTEMANTENNADIAGRAMTABLES_V1 = 0x32,
            /// <summary>
            /// Accelerometer tables
            /// </summary>
            ACCELEROMETERTABLES = 0x3C,
        }
        #endregion

        #region ComponentTypes

        /// <summary>
        /// Enumeration of component types
        /// </summary>
        public enum ComponentTypes {
            /// <summary>
            /// Invalid componenttype; initialization value
            /// </summary>
            INVALIDCOMPONENT = -1,
            /// <summary>
            /// TXFREQMOD is used for storing information about different settings and data related to transmitter frequency
            /// </summary>
            TXFREQMOD = 0x0C8,
            /// <summary>
            /// TXPOWERMOD is used for storing information about transmitter power
            /// </summary>
            TXPOWERMOD = 0x0C9,
            /// <summary>
            /// TXANTENNA is used for storing information about different settings and data related to transmitter antenna
            /// </summary>
            TXANTENNA = 0x0CA,
            /// <summary>
            /// RXCHANNEL is used for storing information about different settings and data related to receiver channel
            /// </summary>
            RXCHANNEL = 0x0CB,
            /// <summary>
            /// RXPOWERMOD is used for storing information about different settings and data related to reveiver power
            /// </summary>
            RXPOWERMOD = 0x0CC,
            /// <summary>
            /// TXBEAM is used for storing information about different settings and data related to transmitter beam
            /// </summary>
            TXBEAM = 0x0CD,
            /// <summary>
            /// PLL is used for storing information about different settings and data related to Phase Locked Loop
            /// </summary>
            PLL = 0x0CE,
            /// <summary>
            /// TEMPERATURESENSOR is used for storing information about different settings and data related to temperature
            /// </summary>
            TEMPERATURESENSOR = 0x0CF,
            /// <summary>
            /// ADC is used for storing information about different settings and data related to Analog Digital Converter
            /// </summary>
            ADC = 0x0D0,
            /// <summary>
            /// SEQUENCE is used for storing information about different settings and data related to sequence type(s)
            /// </summary>
            SEQUENCE = 0x0D1,
            /// <summary>
            /// FILTERUNIT is used for storing information about different settings and data related to filter unit
            /// </summary>
            FILTERUNIT = 0x0D2,
            /// <summary>
            /// SENSORINDEX is used for storing information about different settings and data related to sensor index
            /// </summary>
            SENSORINDEX = 0x0D3,
            /// <summary>
            /// PRODUCTCOMPONENT is used for storing information about different settings and data related to product info
            /// </summary>
            PRODUCTCOMPONENT = 0x0D4,
            /// <summary>
            /// DSPBOARDCOMPONENT is used for storing information about different settings and data related to dsp board
            /// </summary>
            DSPBOARDCOMPONENT = 0x0D5,
            /// <summary>
            /// RFBOARDCOMPONENT is used for storing information about different settings and data related to rf board
            /// </summary>
            RFBOARDCOMPONENT = 0x0D6,
            /// <summary>
            /// RADOMCOMPONENT is used for storing information about different settings and data related to radom
            /// </summary>
            RADOMCOMPONENT = 0x0D7,
            /// <summary>
            /// HOUSINGCOMPONENT is used for storing information about different settings and data related to housing
            /// </summary>
            HOUSINGCOMPONENT = 0x0D8,
            /// <summary>
            /// MACADRESSCOMPONENT is used for storing information about different settings and data related to mac adress
            /// </summary>
            MACADRESSCOMPONENT = 0x0D9,
            /// <summary>
            /// WAVEFORMCONFIGCOMPONENT is used for storing information about different settings and data related to waveform config
            /// </summary>
            WAVEFORMCONFIGCOMPONENT = 0x0DA,
            /// <summary>
            /// INFOTAGCHARINDEX is used for storing information about infotag char indices
            /// </summary>
            INFOTAGCHARINDEX = 0x0DB,
            /// <summary>
            /// EXTENDEDINFOTAGCHARINDEX is used for storing information about extended infotag char indices
            /// </summary>
            EXTENDEDINFOTAGCHARINDEX = 0x0DC,
            /// <summary>
            /// RESERVEDDATA is used to store information about RESERVED DATA/unused data in the xtf files,
            /// not considered a valid component type, but needed in the parsing methods.
            /// </summary>
            RESERVEDDATA = 0x0DD,
            /// <summary>
            /// MEASSETUP is used for storing information that we have gotten from CAN messages
            /// </summary>
            MEASSETUP = 0x0DE,
            /// <summary>
            /// ANGLEPLANE is used for storing information that we have gotten from CAN messages
            /// </summary>
            ANGLEPLANE = 0x0DF,
            /// <summary>
            /// CHIRP is used for storing information that we have gotten from CAN messages
            /// </summary>
            CHIRP = 0x0E0,
            /// <summary>
            /// RXANTENNA is used for storing information about different settings and data related to receiver antenna
            /// </summary>
            RXANTENNA = 0x0E1,
            /// <summary>
            /// MEASINDEX Used for storing information about meas index in CAN messages CAN messages
            /// </summary>
            MEASINDEX = 0x0E2,
            /// <summary>
            /// ANTENNATYPECOMPONENT is used for storing information about different settings and data related to antenna type
            /// </summary>
            ANTENNATYPECOMPONENT = 0x0E3,
            /// <summary>
            /// POSITIONSENSOR Used for storing information about position sensor in CAN messages CAN messages
            /// </summary>
            POSITIONSENSOR = 0x0E4
        }

        #endregion

        #region SettingAndDataTypes
        /// <summary>
        /// Enumeration of the setting and data types
        /// </summary>
        public enum SettingAndDataTypes {
            /// <summary>
            /// Invalid setting or data; initialization value
            /// </summary>
            INVALIDSETTINGORDATA = -1,
            /// <summary>
            /// Digital analogue converter
            /// </summary>
            DAC = 0x12C,
            /// <summary>
            /// Raw measured frequency
            /// </summary>
            RAWFREQ = 0x12D,
            /// <summary>
            /// Pulse width modulator
            /// </summary>
            PWM = 0x12E,
            /// <summary>
            /// Frequency setting with signal base band frequency (24125)
            /// </summary>
            FREQUENCY_SETTING_24125 = 0x12F,
            /// <summary>
            /// Frequency setting for eTC/ACC frequency (base band f is 76500)
            /// </summary>
            FREQUENCY_SETTING_76500 = 0x130,
            /// <summary>
            /// Frequency setting for Remote sensor base band frequency (79000)
            /// </summary>
            FREQUENCY_SETTING_79000 = 0x131,
            /// <summary>
            /// Tx power setting
            /// </summary>
            TXPOWERSETTING = 0x140,
            /// <summary>
            /// Rx gain setting
            /// </summary>
            RXGAINSETTING = 0x154,
            /// <summary>
            /// Transmit level
            /// </summary>
            TXLEVEL = 0x3E8,
            /// <summary>
            /// Frequency measured (F24125))
            /// </summary>
            FREQUENCY_24125 = 0x3F2,
            /// <summary>
            /// Frequency measured (F24000)
            /// </summary>
            FREQUENCY_24000 = 0x3F3,
            /// <summary>
            /// Frequency offset measured from (10 KHz from precise 24125)
            /// </summary>
            FREQUENCY_10KHZ_OFFSET24125 = 0x3F4,
            /// <summary>
            /// Frequency offset measured from (10 KHz)
            /// </summary>
            FREQUENCY_10KHZ = 0x3F5,
            /// <summary>
            /// Frequency measured (F76500)
            /// </summary>
            FREQUENCY_76500 = 0x3F6,
            /// <summary>
            /// Frequency measured (F79000)
            /// </summary>
            FREQUENCY_79000 = 0x3F7,
            /// <summary>
            /// Phase difference
            /// </summary>
            IQPHASE = 0x3FC,
            /// <summary>
            /// Phase difference
            /// </summary>
            DIFFPHASE = 0x3FD,
            /// <summary>
            /// Amplitude
            /// </summary>
            AMPLITUDE = 0x406,
            /// <summary>
            /// Gain ratio
            /// </summary>
            RXGAINRATIO = 0x410,
            /// <summary>
            /// Signal offset
            /// </summary>
            SIGNALOFFSET = 0x41A,
            /// <summary>
            /// PLL sensor error voltage
            /// </summary>
            VTUNEERROR = 0x424,
            /// <summary>
            /// Temperature DAC
            /// </summary>
            TEMPERATUREDAC = 0x42E,
            /// <summary>
            /// Baseband frequency in Hz
            /// </summary>
            BASEBANDFREQ_HZ = 0x438,
            /// <summary>
            /// Product ID Serial number
            /// </summary>
            PRODUCTIDSERIAL = 0x2711,
            /// <summary>
            /// RF Serial number
            /// </summary>
            RFSERIAL = 0x2712,
            /// <summary>
            /// DSP Serial number
            /// </summary>
            DSPSERIAL = 0x2713,
            /// <summary>
            /// Product info component: Generation number
            /// </summary>
            PRODUCTGEN = 0x2714,
            /// <summary>
            /// Product info component: Module number high
            /// </summary>
            PRODUCTMODHIGH = 0x2715,
            /// <summary>
            /// Product info component: Module number low
            /// </summary>
            PRODUCTMODLOW = 0x2716,
            /// <summary>
            /// Product info component: Revision number
            /// </summary>
            PRODUCTREV = 0x2717,
            /// <summary>
            /// DSP board component: Generation number
            /// </summary>
            DSPBOARDGEN = 0x2718,
            /// <summary>
            /// DSP board component: Module number high
            /// </summary>
            DSPBOARDMODHIGH = 0x2719,
            /// <summary>
            /// DSP board component: Module number low
            /// </summary>
            DSPBOARDMODLOW = 0x271A,
            /// <summary>
            /// DSP board component: Revision number
            /// </summary>
            DSPBOARDREV = 0x271B,
            /// <summary>
            /// RF board component: Generation number
            /// </summary>
            RFBOARDGEN = 0x271C,
            /// <summary>
            /// RF board component: Module number high
            /// </summary>
            RFBOARDMODHIGH = 0x271D,
            /// <summary>
            /// RF board component: Module number low
            /// </summary>
            RFBOARDMODLOW = 0x271E,
            /// <summary>
            /// RF board component: Revision number
            /// </summary>
            RFBOARDREV = 0x271F,
            /// <summary>
            /// Radom component: Generation number
            /// </summary>
            RADOMGEN = 0x2720,
            /// <summary>
            /// Radom component: Module number high
            /// </summary>
            RADOMMODHIGH = 0x2721,
            /// <summary>
            /// Radom component: Module number low
            /// </summary>
            RADOMMODLOW = 0x2722,
            /// <summary>
            /// Radom component: Revision number
            /// </summary>
            RADOMREV = 0x2723,
            /// <summary>
            /// Housing component: Generation number
            /// </summary>
            HOUSINGGEN = 0x2724,
            /// <summary>
            /// Housing component: Module number high
            /// </summary>
            HOUSINGMODHIGH = 0x2725,
            /// <summary>
            /// Housing component: Module number low
            /// </summary>
            HOUSINGMODLOW = 0x2726,
            /// <summary>
            /// Housing component: Revision number
            /// </summary>
            HOUSINGREV = 0x2727,
            /// <summary>
            /// Mac adress component: Mac adress high
            /// </summary>
            MACADRESSHIGH = 0x2728,
            /// <summary>
            /// Mac adress component: Mac adress low
            /// </summary>
            MACADRESSLOW = 0x2729,
            /// <summary>
            /// Char data
            /// </summary>
            CHAR = 0x272A,
            /// <summary>
            /// Double word data
            /// </summary>
            DOUBLEWORDDATA = 0x272B,
            /// <summary>
            /// Antenna type component
            /// </summary>
            ANTENNATYPE = 0x272C,
            /// <summary>
            /// Antenna type component: Generation number
            /// </summary>
            ANTENNATYPEGEN = 0x272D,
            /// <summary>
            /// Antenna type component: Module number high
            /// </summary>
            ANTENNATYPEMODHIGH = 0x272E,
            /// <summary>
            /// Antenna type component: Module number low
            /// </summary>
            ANTENNATYPEMODLOW = 0x272F,
            /// <summary>
            /// Antenna type component: Revision number
            /// </summary>
            ANTENNATYPEREV = 0x2730,
            /// <summary>
            /// Digital filter ID
            /// </summary>
            DIGITALFILTERID = 0x2740,
            /// <summary>
            /// Filter hash ID
            /// </summary>
            FILTERHASHID = 0x2741,
            /// <summary>
            /// Filter hash data byte 0
            /// </summary>
            FILTERHASHBYTE0 = 0x2742,
            /// <summary>
            /// Filter hash data byte 1
            /// </summary>
            FILTERHASHBYTE1 = 0x2743,
            /// <summary>
            /// Filter hash data byte 2
            /// </summary>
            FILTERHASHBYTE2 = 0x2744,
            /// <summary>
            /// Filter hash data byte 3
            /// </summary>
            FILTERHASHBYTE3 = 0x2745,
            /// <summary>
            /// Filter hash data byte 4
            /// </summary>
            FILTERHASHBYTE4 = 0x2746,
            /// <summary>
            /// Filter hash data byte 5
            /// </summary>
            FILTERHASHBYTE5 = 0x2747,
            /// <summary>
            /// Filter hash data byte 6
            /// </summary>
            FILTERHASHBYTE6 = 0x2748,
            /// <summary>
            /// Filter hash data byte 7
            /// </summary>
            FILTERHASHBYTE7 = 0x2749,
            /// <summary>
            /// Filter hash data byte 8
            /// </summary>
            FILTERHASHBYTE8 = 0x274A,
            /// <summary>
            /// Filter hash data byte 9
            /// </summary>
            FILTERHASHBYTE9 = 0x274B,
            /// <summary>
            /// Filter hash data byte 10
            /// </summary>
            FILTERHASHBYTE10 = 0x274C,
            /// <summary>
            /// Filter hash data byte 11
            /// </summary>
            FILTERHASHBYTE11 = 0x274D,
            /// <summary>
            /// Filter hash data byte 12
            /// </summary>
            FILTERHASHBYTE12 = 0x274E,
            /// <summary>
            /// Filter hash data byte 13
            /// </summary>
            FILTERHASHBYTE13 = 0x274F,
            /// <summary>
            /// Filter hash data byte 14
            /// </summary>
            FILTERHASHBYTE14 = 0x2750,
            /// <summary>
            /// Filter hash data byte 15
            /// </summary>
            FILTERHASHBYTE15 = 0x2751,
            /// <summary>
            /// Waveform configuration
            /// </summary>
            WAVEFORMCONFIG = 0x2760 ,
            /// <summary>
            /// Waveform description tx-antenna select
            /// </summary>
            WFD_TXANTSELECT = 0x2761 ,
            /// <summary>
            /// Waveform description tx-antenna select
            /// </summary>
            WFD_TXANTPOWERSET = 0x2762 ,
            /// <summary>
            /// Waveform description rx-antenna select
            /// </summary>
            WFD_RXANTSELECT = 0x2763 ,
            /// <summary>
            /// Waveform description center frequency F24125
            /// </summary>
            WFD_CENTERFREQ = 0x2764 ,
            /// <summary>
            /// Waveform description delta to seq0 information
            /// </summary>
            WFD_FREQDELTATOSEQ0 = 0x2765 ,
            /// <summary>
            /// Waveform description frequency sweep
            /// </summary>
            WFD_FREQSWEEP = 0x2766 ,
            /// <summary>
            /// Waveform description nof samples
            /// </summary>
            WFD_NOF_SAMPLES = 0x2767 ,
            /// <summary>
            /// Waveform description tx power, 0xFF indicates disabled Tx chain.
            /// </summary>
            WFD_TXPOWER = 0x2768 ,
            /// <summary>
            /// Waveform description diff time
            /// </summary>
            WFD_SAMPLETIMEDIFFHIGH = 0x2769 ,
            /// <summary>
            /// Waveform description diff time
            /// </summary>
            WFD_SAMPLETIMEDIFFLOW = 0x276A ,
            /// <summary>
            /// WFD sequence
            /// </summary>
            WFD_SEQUENCE = 0x276B ,
            /// <summary>
            /// WFD sample frequency
            /// </summary>
            WFD_SAMPLEFRQ = 0x276C ,
            /// <summary>
            /// WFD sequence types
            /// </summary>
            WFD_SEQTYPES = 0x276D ,
            /// <summary>
            /// WFD tx channels
            /// </summary>
            WFD_TXCHANNELS = 0x276E ,
            /// <summary>
            /// WFD rx channels
            /// </summary>
            WFD_RXCHANNELS = 0x276F ,
            /// <summary>
            /// WFD mode
            /// </summary>
            WFD_MODE = 0x2770 ,
            /// <summary>
            /// SAD Doppler phys distance to rfboard(passive), used as input in SystemAntenna
            /// </summary>
            SAD_DOPPLER_PHYSICAL_DISTANCE = 0x277E ,
            /// <summary>
            /// SAD Doppler height to ptu zero, used as input in SystemAntenna
            /// </summary>
            SAD_DOPPLER_HEIGHT_TO_PTU_ZERO = 0x277F ,
            /// <summary>
            /// SAD rfboard height to ptu zero, used as input in SystemAntenna
            /// </summary>
            SAD_RFBOARD_HEIGHT_TO_PTU_ZERO = 0x2780 ,
            /// <summary>
            /// SAD ptu sensor upside, used as input in SystemAntenna
            /// </summary>
            SAD_PTU_SENSOR_UPSIDEDOWN = 0x2781 ,
            /// <summary>
            /// SAD diagram type, used as input in SystemAntenna
            /// </summary>
            SAD_DIAGRAM_TYPE = 0x2782 ,
            /// <summary>
            /// SAD opposite angle, used as input in SystemAntenna
            /// </summary>
            SAD_OPPOSITE_ANGLE = 0x2783 ,
            /// <summary>
            /// SAD ptu angle, used as input in SystemAntenna
            /// </summary>
            SAD_PTU_ANGLE = 0x2784 ,
            /// <summary>
            /// SAD nof receivers used as input in SystemAntenna
            /// </summary>
            SAD_NOFRXANTENNAS = 0x2785 ,
            /// <summary>
            /// SAD nof phase samples, used as input in SystemAntenna
            /// </summary>
            SAD_NOFDIFFPHASES = 0x2786 ,
            /// <summary>
            /// SAD diff phase offset, used as input in SystemAntenna
            /// </summary>
            SAD_DIFFPHASEOFFSET = 0x2787 ,
            /// <summary>
            /// SAD chirp, used as input in SystemAntenna
            /// </summary>
            SAD_CHIRP = 0x2788 ,
            /// <summary>
            /// SAD rxlevel db, used as input in SystemAntenna
            /// </summary>
            SAD_RXLEVEL_DB = 0x2789 ,
            /// <summary>
            /// SAD diff phase degree, used as input in SystemAntenna
            /// </summary>
            SAD_DIFFPHASE_DEG = 0x278A ,
            /// <summary>
            /// SAD antenna distance, used as input in SystemAntenna
            /// </summary>
            SAD_ANTENNA_DISTANCE = 0x278B ,
            /// <summary>
            /// Meas index, also known as Meascycle.
            /// </summary>
            MEAS_INDEX = 0x2792,
            /// <summary>
            /// Doppler used as physical distance between sensors, in cm
            /// </summary>
            DOPPLER_PHYSICAL_DISTANCE_CM = 0x279C ,
            /// <summary>
            /// Doppler used as relative height between ptu and passive sensor, in cm, used as input in systemantenna
            /// </summary>
            DOPPLER_HEIGHT_TO_PTU_ZERO_CM = 0x279D,
            /// <summary>
            /// Rf board used as relative height between ptu and active sensor, in cm, used as input in systemantenna
            /// </summary>
            RFBOARD_HEIGHT_TO_PTU_ZERO_CM = 0x279E,
            /// <summary>
            /// Ptu mount upside down
            /// </summary>
            PTUMOUNT_UPSIDEDOWN = 0x27A6,
            /// <summary>
            /// Yaw angle in degrees
            /// </summary>
            YAW_ANGLE_DEG = 0x27A7,
            /// <summary>
            /// Pitch angle in degrees
            /// </summary>
            PITCH_ANGLE_DEG = 0x27A8,
            /// <summary>
            /// Roll angle in degrees
            /// </summary>
            ROLL_ANGLE_DEG = 0x27A9,
            /// <summary>
            /// Accelerometer type
            /// </summary>
            PS_ACCELEROMETER_TYPE = 0x27B0,
            /// <summary>
            /// Axis offset, in inc for accelerometer
            /// </summary>
            PS_AXIS_OFFSET_INC = 0x27B1,
            /// <summary>
            /// Modul type.
            /// </summary>
            TS_HWMODULE = 0x27BA,
            /// <summary>
            /// Measurement time
            /// </summary>
            TS_MEASTIME = 0x27BB,
            /// <summary>
            /// Measured value in K
            /// </summary>
            TS_MEASVALUE_K = 0x27BC,
            /// <summary>
            /// Number of components
            /// </summary>
            TS_NOF_COMPONENTS = 0x27BD,
            /// <summary>
            /// Measurement time
            /// </summary>
            MEASDURATION_S = 0x27C4
        }

        #endregion

        /// <summary>
        /// Holds an alternative conversion for SIGNALOFFSET: UInt16 here, against Int16 in
        /// SettingAndDataTypeToConvertTypeDict. Both take one file row, so only the sign
        /// interpretation differs. A raw 0xFFFF reads as 65535 here and as -1 through the main
        /// dictionary. Pick the dictionary to match the data being read.
        /// </summary>
        public static Dictionary<SettingAndDataTypes, DataConvertEnum> OldSettingAndDataTypeToConvertTypeDictOld = new() {
            {SettingAndDataTypes.SIGNALOFFSET, DataConvertEnum.UInt16},
        };


        /// <summary>
        /// Maps each setting or data type to the integer type its raw value is read as. Together
        /// with ConvertTypeToExpectedFileRowsDict this gives the number of file rows each value
        /// takes. INVALIDSETTINGORDATA and any type not listed have no key, so the indexer throws
        /// KeyNotFoundException while TryGetValue returns false. This is a public static mutable
        /// field shared by every caller, so an entry added or changed at runtime is seen by all
        /// readers. A new SettingAndDataTypes member needs an entry here before it can be
        /// converted. Choosing between a 16-bit and a 32-bit type here changes the row count and
        /// shifts every value read after it. Example: DAC (UInt16, 1 row), FREQUENCY_SETTING_24125
        /// (Int32, 2 rows) and TXLEVEL (Int16, 1 row) read in sequence cover 1 + 2 + 1 = 4 rows.
        /// </summary>
        public static Dictionary<SettingAndDataTypes, DataConvertEnum> SettingAndDataTypeToConvertTypeDict = new() {
            {SettingAndDataTypes.DAC, DataConvertEnum.UInt16},
            {SettingAndDataTypes.RAWFREQ, DataConvertEnum.UInt16},
            {SettingAndDataTypes.PWM, DataConvertEnum.UInt16},
            {SettingAndDataTypes.FREQUENCY_SETTING_24125, DataConvertEnum.Int32},
            {SettingAndDataTypes.FREQUENCY_SETTING_76500, DataConvertEnum.Int32},
            {SettingAndDataTypes.FREQUENCY_SETTING_79000, DataConvertEnum.Int32},
            {SettingAndDataTypes.TXPOWERSETTING, DataConvertEnum.UInt16},
            {SettingAndDataTypes.RXGAINSETTING, DataConvertEnum.UInt16},
            {SettingAndDataTypes.TXLEVEL, DataConvertEnum.Int16},
            {SettingAndDataTypes.FREQUENCY_24125, DataConvertEnum.Int32},
            {SettingAndDataTypes.FREQUENCY_24000, DataConvertEnum.Int32},
            {SettingAndDataTypes.FREQUENCY_10KHZ_OFFSET24125, DataConvertEnum.Int16},
            {SettingAndDataTypes.FREQUENCY_10KHZ, DataConvertEnum.Int16},
            {SettingAndDataTypes.FREQUENCY_76500, DataConvertEnum.Int32},
            {SettingAndDataTypes.FREQUENCY_79000, DataConvertEnum.Int32},
            {SettingAndDataTypes.IQPHASE, DataConvertEnum.Int16},
            {SettingAndDataTypes.DIFFPHASE, DataConvertEnum.Int16},
            {SettingAndDataTypes.AMPLITUDE, DataConvertEnum.UInt16},
            {SettingAndDataTypes.RXGAINRATIO, DataConvertEnum.UInt16},
            {SettingAndDataTypes.SIGNALOFFSET, DataConvertEnum.Int16},
            {SettingAndDataTypes.VTUNEERROR, DataConvertEnum.Int16},
            {SettingAndDataTypes.TEMPERATUREDAC, DataConvertEnum.UInt16},
            {SettingAndDataTypes.BASEBANDFREQ_HZ, DataConvertEnum.Int32},
            {SettingAndDataTypes.PRODUCTIDSERIAL, DataConvertEnum.UInt32},
            {SettingAndDataTypes.RFSERIAL, DataConvertEnum.UInt32},
            {SettingAndDataTypes.DSPSERIAL, DataConvertEnum.UInt32},
            {SettingAndDataTypes.PRODUCTGEN, DataConvertEnum.UInt32},
            {SettingAndDataTypes.PRODUCTMODHIGH, DataConvertEnum.UInt32},
            {SettingAndDataTypes.PRODUCTMODLOW, DataConvertEnum.UInt32},
            {SettingAndDataTypes.PRODUCTREV, DataConvertEnum.UInt32},
            {SettingAndDataTypes.DSPBOARDGEN, DataConvertEnum.UInt32},
            {SettingAndDataTypes.DSPBOARDMODHIGH, DataConvertEnum.UInt32},
            {SettingAndDataTypes.DSPBOARDMODLOW, DataConvertEnum.UInt32},
            {SettingAndDataTypes.DSPBOARDREV, DataConvertEnum.UInt32},
            {SettingAndDataTypes.RFBOARDGEN, DataConvertEnum.UInt32},
            {SettingAndDataTypes.RFBOARDMODHIGH, DataConvertEnum.UInt32},
            {SettingAndDataTypes.RFBOARDMODLOW, DataConvertEnum.UInt32},
            {SettingAndDataTypes.RFBOARDREV, DataConvertEnum.UInt32},
            {SettingAndDataTypes.RADOMGEN, DataConvertEnum.UInt32},
            {SettingAndDataTypes.RADOMMODHIGH, DataConvertEnum.UInt32},
            {SettingAndDataTypes.RADOMMODLOW, DataConvertEnum.UInt32},
            {SettingAndDataTypes.RADOMREV, DataConvertEnum.UInt32},
            {SettingAndDataTypes.HOUSINGGEN, DataConvertEnum.UInt32},
            {SettingAndDataTypes.HOUSINGMODHIGH, DataConvertEnum.UInt32},
            {SettingAndDataTypes.HOUSINGMODLOW, DataConvertEnum.UInt32},
            {SettingAndDataTypes.HOUSINGREV, DataConvertEnum.UInt32},
            {SettingAndDataTypes.MACADRESSHIGH, DataConvertEnum.UInt32},
            {SettingAndDataTypes.MACADRESSLOW, DataConvertEnum.UInt32},
            {SettingAndDataTypes.CHAR, DataConvertEnum.UInt16},
            {SettingAndDataTypes.DOUBLEWORDDATA, DataConvertEnum.UInt32},
            {SettingAndDataTypes.ANTENNATYPE, DataConvertEnum.UInt32},
            {SettingAndDataTypes.ANTENNATYPEGEN, DataConvertEnum.UInt32},
            {SettingAndDataTypes.ANTENNATYPEMODHIGH, DataConvertEnum.UInt32},
            {SettingAndDataTypes.ANTENNATYPEMODLOW, DataConvertEnum.UInt32},
            {SettingAndDataTypes.ANTENNATYPEREV, DataConvertEnum.UInt32},
            {SettingAndDataTypes.DIGITALFILTERID, DataConvertEnum.UInt32},
            {SettingAndDataTypes.FILTERHASHID, DataConvertEnum.UInt32},
            {SettingAndDataTypes.FILTERHASHBYTE0, DataConvertEnum.UInt16},
            {SettingAndDataTypes.FILTERHASHBYTE1, DataConvertEnum.UInt16},
            {SettingAndDataTypes.FILTERHASHBYTE2, DataConvertEnum.UInt16},
            {SettingAndDataTypes.FILTERHASHBYTE3, DataConvertEnum.UInt16},
            {SettingAndDataTypes.FILTERHASHBYTE4, DataConvertEnum.UInt16},
            {SettingAndDataTypes.FILTERHASHBYTE5, DataConvertEnum.UInt16},
            {SettingAndDataTypes.FILTERHASHBYTE6, DataConvertEnum.UInt16},
            {SettingAndDataTypes.FILTERHASHBYTE7, DataConvertEnum.UInt16},
            {SettingAndDataTypes.FILTERHASHBYTE8, DataConvertEnum.UInt16},
            {SettingAndDataTypes.FILTERHASHBYTE9, DataConvertEnum.UInt16},
            {SettingAndDataTypes.FILTERHASHBYTE10, DataConvertEnum.UInt16},
            {SettingAndDataTypes.FILTERHASHBYTE11, DataConvertEnum.UInt16},
            {SettingAndDataTypes.FILTERHASHBYTE12, DataConvertEnum.UInt16},
            {SettingAndDataTypes.FILTERHASHBYTE13, DataConvertEnum.UInt16},
            {SettingAndDataTypes.FILTERHASHBYTE14, DataConvertEnum.UInt16},
            {SettingAndDataTypes.FILTERHASHBYTE15, DataConvertEnum.UInt16},
            {SettingAndDataTypes.WAVEFORMCONFIG, DataConvertEnum.UInt16},
            {SettingAndDataTypes.WFD_SEQUENCE, DataConvertEnum.UInt16},
            {SettingAndDataTypes.WFD_TXANTSELECT, DataConvertEnum.UInt32},
            {SettingAndDataTypes.WFD_TXANTPOWERSET, DataConvertEnum.UInt32},
            {SettingAndDataTypes.WFD_RXANTSELECT, DataConvertEnum.UInt32},
            {SettingAndDataTypes.WFD_CENTERFREQ, DataConvertEnum.Int32},
            {SettingAndDataTypes.WFD_FREQDELTATOSEQ0, DataConvertEnum.Int32},
            {SettingAndDataTypes.WFD_FREQSWEEP, DataConvertEnum.Int32},
            {SettingAndDataTypes.WFD_NOF_SAMPLES, DataConvertEnum.UInt32},
            {SettingAndDataTypes.WFD_TXPOWER, DataConvertEnum.UInt32},
            {SettingAndDataTypes.WFD_SAMPLETIMEDIFFHIGH, DataConvertEnum.UInt32},
            {SettingAndDataTypes.WFD_SAMPLETIMEDIFFLOW, DataConvertEnum.UInt32},
            {SettingAndDataTypes.WFD_SAMPLEFRQ, DataConvertEnum.UInt32},
            {SettingAndDataTypes.WFD_SEQTYPES, DataConvertEnum.UInt16},
            {SettingAndDataTypes.WFD_TXCHANNELS, DataConvertEnum.UInt16},
            {SettingAndDataTypes.WFD_RXCHANNELS, DataConvertEnum.UInt16},
            {SettingAndDataTypes.WFD_MODE, DataConvertEnum.UInt16},
            {SettingAndDataTypes.SAD_DOPPLER_PHYSICAL_DISTANCE, DataConvertEnum.UInt16},
            {SettingAndDataTypes.SAD_DOPPLER_HEIGHT_TO_PTU_ZERO, DataConvertEnum.Int16},
            {SettingAndDataTypes.SAD_RFBOARD_HEIGHT_TO_PTU_ZERO, DataConvertEnum.Int16},
            {SettingAndDataTypes.SAD_OPPOSITE_ANGLE, DataConvertEnum.Int32},
            {SettingAndDataTypes.SAD_PTU_SENSOR_UPSIDEDOWN, DataConvertEnum.UInt16},
            {SettingAndDataTypes.SAD_DIAGRAM_TYPE, DataConvertEnum.Int16},
            {SettingAndDataTypes.SAD_NOFRXANTENNAS, DataConvertEnum.UInt16},
            {SettingAndDataTypes.SAD_NOFDIFFPHASES, DataConvertEnum.UInt16},
            {SettingAndDataTypes.SAD_DIFFPHASEOFFSET, DataConvertEnum.Int32},
            {SettingAndDataTypes.SAD_PTU_ANGLE, DataConvertEnum.Int32},
            {SettingAndDataTypes.SAD_CHIRP, DataConvertEnum.UInt16},
            {SettingAndDataTypes.SAD_RXLEVEL_DB, DataConvertEnum.Int32},
            {SettingAndDataTypes.SAD_DIFFPHASE_DEG, DataConvertEnum.Int32},
            {SettingAndDataTypes.SAD_ANTENNA_DISTANCE, DataConvertEnum.Int16},
            {SettingAndDataTypes.MEAS_INDEX, DataConvertEnum.Int16 },
            {SettingAndDataTypes.DOPPLER_PHYSICAL_DISTANCE_CM, DataConvertEnum.UInt16},
            {SettingAndDataTypes.DOPPLER_HEIGHT_TO_PTU_ZERO_CM, DataConvertEnum.Int16},
            {SettingAndDataTypes.RFBOARD_HEIGHT_TO_PTU_ZERO_CM, DataConvertEnum.Int16},
            {SettingAndDataTypes.PTUMOUNT_UPSIDEDOWN, DataConvertEnum.UInt16},
            {SettingAndDataTypes.YAW_ANGLE_DEG, DataConvertEnum.Int32},
            {SettingAndDataTypes.PITCH_ANGLE_DEG, DataConvertEnum.Int32},
            {SettingAndDataTypes.ROLL_ANGLE_DEG, DataConvertEnum.Int32},
            {SettingAndDataTypes.PS_ACCELEROMETER_TYPE, DataConvertEnum.Int16},
            {SettingAndDataTypes.PS_AXIS_OFFSET_INC, DataConvertEnum.Int16},
            {SettingAndDataTypes.TS_HWMODULE, DataConvertEnum.Int16},
            {SettingAndDataTypes.TS_MEASTIME, DataConvertEnum.Int16},
            {SettingAndDataTypes.TS_MEASVALUE_K, DataConvertEnum.UInt16},
            {SettingAndDataTypes.TS_NOF_COMPONENTS, DataConvertEnum.UInt16},
            {SettingAndDataTypes.MEASDURATION_S, DataConvertEnum.UInt16},
        };

        /// <summary>
        /// Row count per conversion type: 16-bit types take 1 row and 32-bit types take 2. Invalid
        /// has no entry, so an indexer lookup of Invalid throws KeyNotFoundException. Worked
        /// example: a FREQUENCY_24125 value maps to Int32, which maps to 2 rows. The 16
        /// FILTERHASHBYTE entries, each UInt16, take 16 rows. FILTERHASHID, as UInt32, adds 2 more.
        /// </summary>
        public static Dictionary<DataConvertEnum, uint> ConvertTypeToExpectedFileRowsDict = new() {
            {DataConvertEnum.Int16, 1},
            {DataConvertEnum.UInt16, 1},
            {DataConvertEnum.Int32, 2},
            {DataConvertEnum.UInt32, 2}
        };
    }
}
