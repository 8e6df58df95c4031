/*
 * A pair of 32-bit signed integer coordinates, 8 bytes with no padding.
 */
namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct PC_INDEX_XY_I32
    {
        [System.ComponentModel.Description("X")]
        public int i32_x;
        [System.ComponentModel.Description("Y")]
        public int i32_y;
    }
}
