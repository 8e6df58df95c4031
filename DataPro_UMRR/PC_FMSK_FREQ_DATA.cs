/*
 * Actual (Ist) versus target (Soll) frequency hub and delta-F in MHz, plus a range resolution in
 * metres per bin and a range value labelled Eindeutigkeit in bins. All six are 32-bit floats, for
 * 24 bytes; PC_FR_MODE_FMSK_WAVEFORM holds five of these inline.
 */
namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct PC_FMSK_FREQ_DATA
    {
        [System.ComponentModel.Description("Ist Frequenz Hub|MHz")]
        public float f_fhub_MHz;
        [System.ComponentModel.Description("Ist deltaF|MHz")]
        public float f_df_MHz;
        [System.ComponentModel.Description("Soll Frequenz Hub|MHz")]
        public float f_soll_fhub_MHz;
        [System.ComponentModel.Description("Soll deltaF|MHz")]
        public float f_soll_df_MHz;
        [System.ComponentModel.Description("R Auflösung|MeterPerBin")]
        public float f_fmsk_range_delta_binpos;
        [System.ComponentModel.Description("R Eindeutigkeit|Bin")]
        public float f_fmsk_range_binpos_corr;
    }
}
