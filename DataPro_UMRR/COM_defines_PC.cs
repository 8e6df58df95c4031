/*
 * Declares fixed binary layouts for per-cycle, per-sensor, per-chip and extra signal-processing
 * status records, plus an ordered list of detection-output structure identifiers. Every struct
 * uses sequential layout with one-byte packing. When marshalled, fields therefore follow
 * declaration order with no padding, and each record's byte image is exactly the sum of its field
 * sizes. Nested records are held by value: OUTPUT_CHIP_INFO holds three OUTPUT_CHIP_INFO_SEQ
 * entries, and PC_ADD_SIGPRO_SEQ_DATA opens with twelve PC_ADD_SIGPRO_RX_ANT_DATA entries. Most
 * fields carry a Description string with a label followed, after pipe characters, by unit or
 * display tokens.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace SmartFrame.Modules.DataPro.UMRR
{
    /// <summary>
    /// Members take implicit values that start at zero and rise by one in declaration order, so the
    /// 35 identifiers run from 0 to 34. Inserting or reordering any member renumbers every member
    /// after it, which changes what any stored or transmitted value means. The int base type makes
    /// a field of this enum four bytes wide.
    /// </summary>
    public enum DetectionOutput2DFFT_StructureIDs : int
    {
        /// <summary>
        /// TimeDomain is 0, the default value of any field or variable of this enum type, so
        /// zero-initialized data reads as TimeDomain.
        /// </summary>
        TimeDomain,
        RFFT,
        VFFT,
        DBF,
        MagnitudeDBF,
        ThresholdDBF,
        NoiseDBF,
        MagnitudeVFFT,
        NoiseVFFT,
        RxAntCorrVFFT,
        ThresholdVFFT,
        MagnitudeDetSpecVFFT,
        NoiseDetSpecVFFT,
        ThresholdDetSpecVFFT,
        StatClutterDBF,
        StatClutterVFFT,
        StatClutterDetSpecVFFT,
        MSRFFT,
        VFFTin,
        RFFTiq,
        TranspThresholdDBF,
        TranspThresholdVFFT,
        TranspThresholdDetSpecVFFT,
        /// <summary>
        /// Worked example: TranspVFFT is the twenty-fourth member, so its value is 23.
        /// </summary>
        TranspVFFT,
        TranspDBF,
        TranspMagnitudeDBF,
        TranspMagnitudeVFFT,
        TranspRxAntCorrVFFT,
        TranspMagnitudeDetSpecVFFT,
        TranspStatClutterDBF,
        TranspStatClutterVFFT,
        TranspStatClutterDetSpecVFFT,
        Noise2DBF,
        Noise2VFFT,
        /// <summary>
        /// Noise2DetSpecVFFT, at 34, is the highest value; a member appended after it gets 35
        /// without disturbing any existing value.
        /// </summary>
        Noise2DetSpecVFFT,
    }

    /// <summary>
    /// Per-cycle status record of 236 marshalled bytes, counting each char field as one byte. With
    /// one-byte packing, u32_Selector follows the two-byte version field and sits at offset 2, not
    /// 4. Multi-byte fields can therefore sit at unaligned offsets, and adding, removing,
    /// reordering or retyping any field moves every field after it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct OUTPUT_CYLCE_INFO
    {
        [Description("RawData Version")]
        public ushort u16_rawdata_version;
        [Description("Data Selector")]
        public uint u32_Selector;
        [Description("Rawdata Transfer Mode")]
        public ushort u16_transfer_mode;
        [Description("PC Puffer Laenge")]
        public uint u32_buffer_size_PC;
        [Description("DSP Puffer Laenge")]
        public uint u32_buffer_size_DSP;
        /// <summary>
        /// The DisplayHexadecimal token after the pipe shares one Description string with the
        /// label, so edits to the text must keep the pipe to leave the two separable.
        /// </summary>
        [Description("Datenblock Laenge|DisplayHexadecimal")]
        public uint u32_used_buffer_size;
        [Description("Number of Chips")]
        public ushort u16_Nof_Chips;
        [Description("Number of Sensors")]
        public ushort u16_Nof_sensors;
        [Description("Operation Mode")]
        public ushort u16_Mode;
        [Description("Sub Mode")]
        public ushort u16_Sub_Mode;
        [Description("Cycle Count")]
        public uint u32_Cycle_Count;
        [Description("Lost Cycle")]
        public uint u32_Lost_Cyle;
        /// <summary>
        /// The only signed 32-bit field in the record, at offset 36; unlike the uint counters
        /// around it, it can hold negative values.
        /// </summary>
        [Description("SF DataBlock status")]
        public Int32 i32_sfDataBlockStatus;
        [Description("Number of fault reports")]
        public uint u32_nofFaultReports;
        /// <summary>
        /// ByValArray with SizeConst 2 stores two ushort values inline, four bytes at offsets 44 to
        /// 47, rather than a pointer. When the struct is built from unmanaged memory, this array
        /// has exactly two elements.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2), Description("TX-Beam")]
        public ushort[] au16_tx_beam;
        /// <summary>
        /// An eight-byte double at offset 48. Its Description carries two tokens after the label, a
        /// unit and a format pattern, each after its own pipe.
        /// </summary>
        [Description("Sensor-Timestamp|Second|d_hh_mm_ss_ff")]
        public double d_Timestamp__ts;
        [Description("CycleTime|MilliSecond")]
        public double d_Cycle_Time__ms;
        [Description("Time since last cycle|MilliSecond")]
        public double d_timeSinceLastCycleMs;
        /// <summary>
        /// Two inline doubles, sixteen bytes; this field and af64_measurementTime are the only
        /// double arrays in this record.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2), Description("DSP-Core CycleTime|MilliSecond")]
        public double[] d_dsp_core_cycle_time__ms;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2), Description("Sensor measurement time|MilliSecond")]
        public double[] af64_measurementTime;
        [Description("PC-Host-Timestamp|Second|d_hh_mm_ss_ff")]
        public double d_PCHostTimeStamp;
        [Description("Eigengeschwindigkeit|MeterPerSecond")]
        public double d_ego_speed;
        [Description("Eigengierrate|DegPerSecond")]
        public double d_ego_yawrate;
        [Description("EXPRO DSP")]
        public ushort u16_expro_dsp;
        [Description("EXPRO Konfiguration DSP")]
        public ushort u16_expro_cfg_dsp;
        [Description("EXPRO PC")]
        public ushort u16_expro_pc;
        [Description("EXPRO Konfiguration PC")]
        public ushort u16_expro_cfg_pc;
        [Description("TAG-Typ")]
        public ushort u16_tagType;
        /// <summary>
        /// The six char fields from here on carry u8 prefixes. Because the layout keeps the default
        /// ANSI character set, each marshals as one byte, filling offsets 138 to 143, although in
        /// managed memory each is a two-byte char.
        /// </summary>
        [Description("Release-Typ")]
        public char u8_releaseType;
        [Description("Hauptrelease Tag1")]
        public char u8_hauptRelease_Tag_1;
        [Description("Hauptrelease Tag2")]
        public char u8_hauptRelease_Tag_2;
        [Description("Hauptrelease Tag3")]
        public char u8_hauptRelease_Tag_3;
        [Description("Nebenrelease Tag1")]
        public char u8_nebenRelease_Tag_1;
        [Description("Nebenrelease Tag2")]
        public char u8_nebenRelease_Tag_2;
        [Description("Kundenkennung")]
        public ushort u16_kundenKennung;
        [Description("Aktive Applikation")]
        public ushort u16_activeApplication;
        [Description("Aktiver Compiler")]
        public ushort u16_activeCompiler;
        [Description("Aktiver SW-Typ")]
        public ushort u16_activeSwType;
        [Description("Frequenzversatz zwischen Sensoren")]
        public ushort u16_id_dependent_center_freqshift;
        [Description("FPGA ID")]
        public ushort u16_fpga_id;
        [Description("FPGA DSP revision")]
        public ushort u16_fpga_revision;
        [Description("FPGA build features")]
        public ushort u16_fpga_build_features;
        [Description("FPGA version")]
        public uint u32_fpga_version;
        [Description("FPGA RFE type")]
        public uint u32_fpga_rfe_type;
        [Description("DSP SW compile date|Second|yyyy_mm_dd_hh_mm_ss")]
        public ulong u64_dsp_sw_comp_date;
        [Description("DSP SW SVN date|Second|yyyy_mm_dd_hh_mm_ss")]
        public ulong u64_dsp_sw_svn_date;
        [Description("DSP SW SVN revision")]
        public uint u32_dsp_sw_svn_revision;
        [Description("PC SW compile date|Second|yyyy_mm_dd_hh_mm_ss")]
        public ulong u64_pc_sw_comp_date;
        [Description("PC SW SVN date|Second|yyyy_mm_dd_hh_mm_ss")]
        public ulong u64_pc_sw_svn_date;
        [Description("PC SW SVN revision")]
        public uint u32_pc_sw_svn_revision;
        /// <summary>
        /// The diagnostic arrays end the record. The error words for COM, HAL, SW and FW have 1, 4,
        /// 1 and 1 elements, and the status words that follow repeat those counts. Each group of
        /// seven ushorts takes 14 bytes, so the two groups fill offsets 208 to 235. A one-element
        /// array is still marshalled inline as a single ushort, but the managed field remains an
        /// array reference.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1),
        Description("Diag_error_COM|DisplayHexadecimal")]
        public ushort[] Diag_error_COM;
        /// <summary>
        /// Four inline elements, the only diagnostic entry wider than one word; changing SizeConst
        /// here resizes the record and moves every status field after it.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4),
        Description("Diag_error_HAL|DisplayHexadecimal")]
        public ushort[] Diag_error_HAL;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1),
        Description("Diag_error_SW|DisplayHexadecimal")]
        public ushort[] Diag_error_SW;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1),
        Description("Diag_error_FW|DisplayHexadecimal")]
        public ushort[] Diag_error_FW;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1),
        Description("Diag_status_COM|DisplayHexadecimal")]
        public ushort[] Diag_status_COM;
        /// <summary>
        /// Matches the four-element error array above, so the error and status groups keep the same
        /// count for each area.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4),
        Description("Diag_status_HAL|DisplayHexadecimal")]
        public ushort[] Diag_status_HAL;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1),
        Description("Diag_status_SW|DisplayHexadecimal")]
        public ushort[] Diag_status_SW;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1),
        Description("Diag_status_FW|DisplayHexadecimal")]
        public ushort[] Diag_status_FW;
    }

    /// <summary>
    /// Per-sensor record of 192 marshalled bytes. It holds three ushorts, two four-element ushort
    /// arrays, six ushort version fields, four ulongs, a chip count, two six-element chip arrays
    /// and eleven doubles.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct OUTPUT_SENSOR_INFO
    {
        [Description("Number of Chips")]
        public ushort u16_Nof_Chips;
        [Description("Sensor Status")]
        public ushort u16_Sensor_Status;
        [Description("Network ID des Sensors")]
        public ushort u16_network_id;
        /// <summary>
        /// Four ushorts stored inline, eight bytes at offset 6; the DSP array that follows occupies
        /// offsets 14 to 21.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4), Description("Frontend ID")]
        public ushort[] au16_RF_Serial_ID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4), Description("DSP ID")]
        public ushort[] au16_DSP_Serial_ID;
        [Description("Hardware Generation")]
        public ushort u16_Active_Hardware_Gen;
        [Description("Hardware Modifikation")]
        public ushort u16_Active_Hardware_Mod;
        [Description("Hardware Revision")]
        public ushort u16_Active_Hardware_Rev;
        [Description("Antenna Generation")]
        public ushort u16_RF_Antenna_Gen;
        [Description("Antenna Modifikation")]
        public ushort u16_RF_Antenna_Mod;
        [Description("Antenna Revision")]
        public ushort u16_RF_Antenna_Rev;
        /// <summary>
        /// The first of four ulong fields, at offset 34. With one-byte packing it is not eight-byte
        /// aligned, so reads straight from the raw buffer cannot assume natural alignment.
        /// </summary>
        [Description("DSP Type|DisplayHexadecimal")]
        public ulong u64_dspHardwareType;
        [Description("RF Type|DisplayHexadecimal")]
        public ulong u64_rfHardwareType;
        [Description("DSP Serial|DisplayHexadecimal")]
        public ulong u64_dspSerialNum;
        [Description("RF Serial|DisplayHexadecimal")]
        public ulong u64_rfSerialNum;
        /// <summary>
        /// The struct does not tie this count to the two six-element arrays that follow, so all six
        /// slots of each array are marshalled whatever the count holds.
        /// </summary>
        [Description("Number of RF Chips")]
        public ushort u16_Nof_RF_Chips;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6), Description("RF Chip Types")]
        public ushort[] au16_chip_types;
        /// <summary>
        /// Six uints, 24 bytes at offsets 80 to 103; the eleven doubles that follow fill offsets
        /// 104 to 191.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6), Description("RF Chip Rev Codes|DisplayHexadecimal")]
        public uint[] au32_chip_revision_codes;
        [Description("Min Center Freq|MHz")]
        public double f64_minCenterFreq;
        [Description("Max Center Freq|MHz")]
        public double f64_maxCenterFreq;
        [Description("Min Actual Freq|MHz")]
        public double f64_minActualSamplesFreq;
        [Description("Max Actual Freq|MHz")]
        public double f64_maxActualSamplesFreq;
        [Description("Min Total Freq|MHz")]
        public double f64_minAllSamplesFreq;
        [Description("Max Total Freq|MHz")]
        public double f64_maxAllSamplesFreq;
        [Description("Max Seq Diff Freq|MHz")]
        public double f64_maxSeqDiffFreq;
        [Description("Min Freq Sweep|MHz")]
        public double f64_minFreqSweep;
        [Description("Max Freq Sweep|MHz")]
        public double f64_maxFreqSweep;
        [Description("Min Samp Freq|kHz")]
        public double f64_minSampFreq;
        [Description("Max Samp Freq|kHz")]
        public double f64_maxSampFreq;
    }
    /// <summary>
    /// One chip sequence entry of 130 marshalled bytes, nested three times in OUTPUT_CHIP_INFO.
    /// Two-, four- and eight-byte fields are packed back to back, so each field's offset is the
    /// running sum of the sizes before it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct OUTPUT_CHIP_INFO_SEQ
    {
        [Description("Frequenzband Index")]
        public ushort u16_rf_frequency_index;
        [Description("Chip Status")]
        public ushort u16_Chip_Status;
        [Description("TX Power Settings")]
        public short i16_txPowerSetting;
        /// <summary>
        /// Worked offset: three two-byte fields come before this float, so it starts at byte 6,
        /// which is not a multiple of four.
        /// </summary>
        [Description("TX Power|dBm")]
        public float f32_txPowerDbm;
        /// <summary>
        /// Three inline Int32 values, twelve bytes, beside the single short setting above; the
        /// float array that follows also holds three entries, ending at offset 33.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3), Description("TX ant power setting")]
        public Int32[] ai32_txPowerSetting;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3), Description("TX ant power|dBm")]
        public float[] af32_txPowerDbm;
        [Description("Gain Level")]
        public short i16_gain_level;
        [Description("Schwelle Gain hoch min")]
        public ushort u16_gain_switch_high_min;
        [Description("Schwelle Gain hoch max")]
        public ushort u16_gain_switch_high_max;
        [Description("Schwelle Gain runter min")]
        public ushort u16_gain_switch_low_min;
        [Description("Nof Samples")]
        public ushort u16_nof_Steps;
        [Description("FFT length 1")]
        public ushort u16_fft_length;
        [Description("FFT window 1")]
        public ushort u16_fft_window;
        [Description("FFT length 2")]
        public ushort u16_fftLength2;
        [Description("FFT window 2")]
        public ushort u16_fftWindow2;
        [Description("Nof intertwined Frequenzen")]
        public ushort u16_nof_freq;
        [Description("Nof Antennen")]
        public ushort u16_nof_ant;
        [Description("Noise Level")]
        public float f32_noiselevel;
        [Description("Noise Level dB|dB")]
        public float f_noiselevel_dB;
        [Description("ADC Range")]
        public ushort u16_ADC_RANGE;
        /// <summary>
        /// The two temperature doubles start at offset 66. The six frequency doubles after them run
        /// from offset 82 to the end of the 130-byte entry.
        /// </summary>
        [Description("Temperatur|Deg")]
        public double d_temperature;
        [Description("Änderung der Temperatur|DegPerMin")]
        public double d_temperature_gradient;

        [Description("Min Freq|MHz")]
        public double f64_minFreq;
        [Description("Max Freq|MHz")]
        public double f64_maxFreq;
        [Description("Center Freq|MHz")]
        public double f64_centerFreq;
        [Description("Freq Offset Seq 0|MHz")]
        public double f64_seqDiffFreq;
        [Description("Freq Sweep|MHz")]
        public double f64_freqSweep;
        [Description("Samp Freq|kHz")]
        public double f64_sampFreq;
    }
    /// <summary>
    /// Holds exactly three sequence entries inline, 390 marshalled bytes, with each entry a full
    /// nested copy rather than a reference.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct OUTPUT_CHIP_INFO
    {
        /// <summary>
        /// When read from unmanaged memory, as_Seq holds three elements, indexed 0 to 2, one for
        /// each fixed slot of the layout.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public OUTPUT_CHIP_INFO_SEQ[] as_Seq;
    }


    /// <summary>
    /// Per-receive-antenna record of 34 float fields, 136 bytes with no padding;
    /// PC_ADD_SIGPRO_SEQ_DATA embeds twelve of them inline. Many values come as a linear field and
    /// a separate dB field, and both are stored rather than one being computed from the other here.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PC_ADD_SIGPRO_RX_ANT_DATA
    {
        /// <summary>
        /// The first eight fields are phase differences tagged with the Deg token, at offsets 0
        /// through 28.
        /// </summary>
        [Description("dPhiI|Deg")]
        public float f32_diffPhaseIChannel;
        [Description("dPhiQ|Deg")]
        public float f32_diffPhaseQChannel;
        [Description("dPhiIQ|Deg")]
        public float f32_diffPhaseIQChannel;
        [Description("dPhiQ1I0|Deg")]
        public float f32_diffPhaseQ1I0Channel;
        [Description("dPhiQ0I1|Deg")]
        public float f32_diffPhaseQ0I1Channel;
        [Description("dPhiRFFT|Deg")]
        public float f32_diffPhaseRfftRxAnt;
        [Description("dPhiVFFTcorr|Deg")]
        public float f32_diffPhaseVfftRxAntCorr;
        [Description("dPhiVFFTuncorr|Deg")]
        public float f32_diffPhaseVfftRxAntUncorr;
        [Description("RFFT Abs")]
        public float f32_absValueRfftRxAnt;
        [Description("RFFTI Abs")]
        public float f32_absValueRfftIChannel;
        [Description("RFFTQ Abs")]
        public float f32_absValueRfftQChannel;
        [Description("RFFT Abs|dB")]
        public float f32_absValueRfftRxAntDb;
        [Description("RFFTI Abs|dB")]
        public float f32_absValueRfftIChannelDb;
        [Description("RFFTQ Abs|dB")]
        public float f32_absValueRfftQChannelDb;
        [Description("CorrRefPhi|Deg")]
        public float f32_refCorrPhaseOffset;
        [Description("CorrRefAmp")]
        public float f32_refCorrAmpRatio;
        [Description("CorrAdjPhi|Deg")]
        public float f32_adjCorrPhaseOffset;
        [Description("CorrAdjAmp")]
        public float f32_adjCorrAmpRatio;
        [Description("CorrIQPhi|Deg")]
        public float f32_iqCorrPhaseOffset;
        [Description("CorrIQAmp")]
        public float f32_iqCorrAmpRatio;
        [Description("VFFTcorrAbs")]
        public float f32_vfftRxAntCorrAmp;
        [Description("VFFTcorrAbs|dB")]
        public float f32_vfftRxAntCorrAmpDb;
        [Description("VFFTcorrAmpRatio")]
        public float f32_vfftRxAntCorrAmpRatio;
        [Description("VFFTuncorrAbs")]
        public float f32_vfftRxAntUncorrAmp;
        [Description("VFFTuncorrAbs|dB")]
        public float f32_vfftRxAntUncorrAmpDb;
        [Description("VFFTuncorrAmpRatio")]
        public float f32_vfftRxAntUncorrAmpRatio;
        [Description("RFFTAmpRatio")]
        public float f32_rfftRxAntAmpRatio;
        [Description("RFFTIAmpRatio")]
        public float f32_rfftIChanAmpRatio;
        [Description("RFFTQAmpRatio")]
        public float f32_rfftQChanAmpRatio;
        [Description("RFFTIQAmpRatio")]
        public float f32_rfftIQChanAmpRatio;

        /// <summary>
        /// The four SNR fields close the record at offsets 120 to 135. Appending a field here grows
        /// each of the twelve embedded copies by its size.
        /// </summary>
        [Description("VFFTCorrSNR")]
        public float f32_vfftRxAntCorrSnr;
        [Description("VFFTCorrSNR|dB")]
        public float f32_vfftRxAntCorrSnrDb;
        [Description("VFFTUncorrSNR")]
        public float f32_vfftRxAntUncorrSnr;
        [Description("VFFTUncorrSNR|dB")]
        public float f32_vfftRxAntUncorrSnrDb;
    }
    /// <summary>
    /// Per-sequence record that opens with twelve antenna records, 1632 bytes, followed by 216
    /// bytes of summary statistics, so its first scalar field starts at offset 1632.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PC_ADD_SIGPRO_SEQ_DATA
    {
        /// <summary>
        /// Twelve PC_ADD_SIGPRO_RX_ANT_DATA entries stored inline. Any size change in that struct
        /// is multiplied by twelve here and shifts every field after the array.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12), Description("A")]
        public PC_ADD_SIGPRO_RX_ANT_DATA[] as_addSigproRxAntData;
        [Description("VFFTCorrAvgAbs")]
        public float f32_vfftRxAntCorrAvgAmp;
        [Description("VFFTCorrMinAbs")]
        public float f32_vfftRxAntCorrMinAmp;
        [Description("VFFTCorrMaxAbs")]
        public float f32_vfftRxAntCorrMaxAmp;
        [Description("VFFTCorrStdDevAbs")]
        public float f32_vfftRxAntCorrStdDevAmp;
        /// <summary>
        /// Together the two ushort index fields take four bytes, so the float after them starts at
        /// offset 1652, still a multiple of four; the later min/max index pairs keep the same
        /// alignment in the same way.
        /// </summary>
        [Description("VFFTCorrMinAbsIdx")]
        public ushort u16_vfftRxAntCorrMinAmpIndex;
        [Description("VFFTCorrMaxAbsIdx")]
        public ushort u16_vfftRxAntCorrMaxAmpIndex;
        [Description("VFFTCorrAvgAbs|dB")]
        public float f32_vfftRxAntCorrAvgAmpDb;
        [Description("VFFTCorrMinAbs|dB")]
        public float f32_vfftRxAntCorrMinAmpDb;
        [Description("VFFTCorrMaxAbs|dB")]
        public float f32_vfftRxAntCorrMaxAmpDb;
        [Description("VFFTUncorrAvgAbs")]
        public float f32_vfftRxAntUncorrAvgAmp;
        [Description("VFFTUncorrMinAbs")]
        public float f32_vfftRxAntUncorrMinAmp;
        [Description("VFFTUncorrMaxAbs")]
        public float f32_vfftRxAntUncorrMaxAmp;
        [Description("VFFTUncorrStdDevAbs")]
        public float f32_vfftRxAntUncorrStdDevAmp;
        [Description("VFFTUncorrMinAbsIdx")]
        public ushort u16_vfftRxAntUncorrMinAmpIndex;
        [Description("VFFTUncorrMaxAbsIdx")]
        public ushort u16_vfftRxAntUncorrMaxAmpIndex;
        [Description("VFFTUncorrAvgAbs|dB")]
        public float f32_vfftRxAntUncorrAvgAmpDb;
        [Description("VFFTUncorrMinAbs|dB")]
        public float f32_vfftRxAntUncorrMinAmpDb;
        [Description("VFFTUncorrMaxAbs|dB")]
        public float f32_vfftRxAntUncorrMaxAmpDb;
        [Description("VFFTCorrDbAvgAbs|dB")]
        public float f32_vfftRxAntCorrDbAvgAmp;
        [Description("VFFTCorrDbStdDevAbs|dB")]
        public float f32_vfftRxAntCorrDbStdDevAmp;
        [Description("VFFTUncorrDbAvgAbs|dB")]
        public float f32_vfftRxAntUncorrDbAvgAmp;
        [Description("VFFTUncorrDbStdDevAbs|dB")]
        public float f32_vfftRxAntUncorrDbStdDevAmp;

        /// <summary>
        /// Each SNR block has four statistics floats, two ushort indices and nine gain floats
        /// (average, minimum and maximum, in linear form and in dB), 56 bytes per block. The
        /// uncorrected block below repeats this shape.
        /// </summary>
        [Description("VFFTCorrAvgSNR")]
        public float f32_vfftRxAntCorrAvgSnr;
        [Description("VFFTCorrMinSNR")]
        public float f32_vfftRxAntCorrMinSnr;
        [Description("VFFTCorrMaxSNR")]
        public float f32_vfftRxAntCorrMaxSnr;
        [Description("VFFTCorrStdDevSnr")]
        public float f32_vfftRxAntCorrStdDevSnr;
        [Description("VFFTCorrMinSNRIdx")]
        public ushort u16_vfftRxAntCorrMinSnrIndex;
        [Description("VFFTCorrMaxSNRIdx")]
        public ushort u16_vfftRxAntCorrMaxSnrIndex;
        [Description("VFFTCorr2DSAvgSNRGain")]
        public float f32_vfftToDsRxAntCorrAvgSnrGain;
        [Description("VFFTCorr2DSMinSNRGain")]
        public float f32_vfftToDsRxAntCorrMinSnrGain;
        [Description("VFFTCorr2DSMaxSNRGain")]
        public float f32_vfftToDsRxAntCorrMaxSnrGain;
        [Description("VFFTCorrAvgSNR|dB")]
        public float f32_vfftRxAntCorrAvgSnrDb;
        [Description("VFFTCorrMinSNR|dB")]
        public float f32_vfftRxAntCorrMinSnrDb;
        [Description("VFFTCorrMaxSNR|dB")]
        public float f32_vfftRxAntCorrMaxSnrDb;
        [Description("VFFTCorr2DSAvgSNRGain|dB")]
        public float f32_vfftToDsRxAntCorrAvgSnrGainDb;
        [Description("VFFTCorr2DSMinSNRGain|dB")]
        public float f32_vfftToDsRxAntCorrMinSnrGainDb;
        [Description("VFFTCorr2DSMaxSNRGain|dB")]
        public float f32_vfftToDsRxAntCorrMaxSnrGainDb;

        [Description("VFFTUncorrAvgSNR")]
        public float f32_vfftRxAntUncorrAvgSnr;
        [Description("VFFTUncorrMinSNR")]
        public float f32_vfftRxAntUncorrMinSnr;
        [Description("VFFTUncorrMaxSNR")]
        public float f32_vfftRxAntUncorrMaxSnr;
        [Description("VFFTUncorrStdDevSnr")]
        public float f32_vfftRxAntUncorrStdDevSnr;
        [Description("VFFTUncorrMinSNRIdx")]
        public ushort u16_vfftRxAntUncorrMinSnrIndex;
        [Description("VFFTUncorrMaxSNRIdx")]
        public ushort u16_vfftRxAntUncorrMaxSnrIndex;
        [Description("VFFTUncorr2DSAvgSNRGain")]
        public float f32_vfftToDsRxAntUncorrAvgSnrGain;
        [Description("VFFTUncorr2DSMinSNRGain")]
        public float f32_vfftToDsRxAntUncorrMinSnrGain;
        [Description("VFFTUncorr2DSMaxSNRGain")]
        public float f32_vfftToDsRxAntUncorrMaxSnrGain;
        [Description("VFFTUncorrAvgSNR|dB")]
        public float f32_vfftRxAntUncorrAvgSnrDb;
        [Description("VFFTUncorrMinSNR|dB")]
        public float f32_vfftRxAntUncorrMinSnrDb;
        [Description("VFFTUncorrMaxSNR|dB")]
        public float f32_vfftRxAntUncorrMaxSnrDb;
        [Description("VFFTUncorr2DSAvgSNRGain|dB")]
        public float f32_vfftToDsRxAntUncorrAvgSnrGainDb;
        [Description("VFFTUncorr2DSMinSNRGain|dB")]
        public float f32_vfftToDsRxAntUncorrMinSnrGainDb;
        [Description("VFFTUncorr2DSMaxSNRGain|dB")]
        public float f32_vfftToDsRxAntUncorrMaxSnrGainDb;

        /// <summary>
        /// These four dB-domain average and deviation floats add 16 bytes, between the two SNR
        /// blocks and the closing frequencies.
        /// </summary>
        [Description("VFFTCorrDbAvgSNR|dB")]
        public float f32_vfftRxAntCorrDbAvgSnr;
        [Description("VFFTCorrDbStdDevSNR|dB")]
        public float f32_vfftRxAntCorrDbStdDevSnr;
        [Description("VFFTUncorrDbAvgSNR|dB")]
        public float f32_vfftRxAntUncorrDbAvgSnr;
        [Description("VFFTUncorrDbStdDevSNR|dB")]
        public float f32_vfftRxAntUncorrDbStdDevSnr;

        /// <summary>
        /// DopplerFreq and RangeFreq end the record at offsets 1840 and 1844, for a total
        /// marshalled size of 1848 bytes: 1632 for the antenna array plus 216 for the summary
        /// fields. They are held once per sequence, not once per antenna.
        /// </summary>
        [Description("DopplerFreq|Hz")]
        public float f32_dopplerFreq;
        [Description("RangeFreq|Hz")]
        public float f32_rangeFreq;
    }
}
