/*
 * A pair of 32-bit float coordinates, 8 bytes with no padding.
 */
namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct PC_INDEX_XY_F32
    {
        [System.ComponentModel.Description("X")]
        public float f32_x;
        [System.ComponentModel.Description("Y")]
        public float f32_y;
    }
}
