/*
 * Six floats, 24 bytes, matching PC_FMSK_FREQ_DATA field for field apart from the names of the
 * last two and the absence of Description metadata.
 */
namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct PC_FMSKFSK_FREQ_DATA
    {
        public float f_fhub_MHz;
        public float f_df_MHz;
        public float f_soll_fhub_MHz;
        public float f_soll_df_MHz;
        public float f_fmskfsk_range_delta_binpos;
        public float f_fmskfsk_range_binpos_corr;
    }
}
