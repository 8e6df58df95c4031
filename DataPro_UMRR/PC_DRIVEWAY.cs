/*
 * Groups road-course values, labelled slope, curvature and curvature change, left and right lane
 * widths, a separate curve curvature and slope, a reliable distance, range and speed, with two
 * 16-bit fields that hold flags. In sequential layout the block is 48 bytes. Seven floats fill 28
 * bytes, and b_curveDriveway_present plus 2 padding bytes bring reliableDistance to offset 32.
 * Three floats reach 44, and moving plus 2 padding bytes round the block to 48.
 */
namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct PC_DRIVEWAY
    {
        [System.ComponentModel.Description("Steigung")]
        public float beta;
        [System.ComponentModel.Description("Kruemmung")]
        public float c0;
        [System.ComponentModel.Description("Kruemmungsaenderung")]
        public float c1;
        [System.ComponentModel.Description("laneWidth_ri")]
        public float laneWidth_ri;
        [System.ComponentModel.Description("laneWidth_le")]
        public float laneWidth_le;
        [System.ComponentModel.Description("f_curve_c0")]
        public float f_curve_c0;
        [System.ComponentModel.Description("f_curve_beta")]
        public float f_curve_beta;
        [System.ComponentModel.Description("b_curveDriveway_present")]
        public short b_curveDriveway_present;
        [System.ComponentModel.Description("reliableDistance")]
        public float reliableDistance;
        [System.ComponentModel.Description("f_range")]
        public float f_range;
        [System.ComponentModel.Description("f_speed")]
        public float f_speed;
        [System.ComponentModel.Description("moving")]
        public short moving;
    }
}
