/*
 * Selectable CAN bit timings with explicit numeric values. Most names give a baud rate followed by
 * numbers, and Custom is 8.
 */
namespace SmartFrame.App.Module.HW.CAN
{
    public enum PredefinedTimings
    {
        baud1000k_1_2_4_3 = 0,
        baud500k_1_2_8_7 = 1,
        baud250k_2_3_8_7 = 2,
        baud125k_4_2_8_7 = 3,
        baud100k_4_4_11_8 = 4,
        baud800k_1_2_6_3 = 5,
        baud10k_32_4_16_8 = 6,
        smsAutomotive = 7,
        Custom = 8,
        smsAutomotiveFD = 9,
        // Choices of their own in HW_CAN's timing editor.
        PT_1M_70P = 10,
        Baud500k = 11,
        Baud500kFD2M = 12,
    }
}
