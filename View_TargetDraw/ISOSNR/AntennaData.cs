using System;

namespace SmartFrame.Modules.View.TargetDraw.ISOSNR
{
    /// <summary>
    /// Antenna pattern of one beam type: angles (degrees) and levels (dB) in the azimuth and the
    /// elevation plane.
    /// </summary>
    public class AntennaData
    {
        public float[] AnglesAzimuth;
        public float[] LevelsAzimuth;
        public float[] AnglesElevation;
        public float[] LevelsElevation;
    }

    /// <summary>
    /// The built-in form of an antenna pattern: the same arrays as packed 4-byte floats.
    /// </summary>
    public class AntennaDataRaw
    {
        public byte[] AnglesAzimuth;
        public byte[] LevelsAzimuth;
        public byte[] AnglesElevation;
        public byte[] LevelsElevation;
    }

    public partial class AntennaDataPool
    {
        /// <summary>
        /// Fills the raw pool with the built-in pattern tables. The measured tables are not part
        /// of this source tree, so the pool holds none: GetAntennaData answers false and the
        /// beam calculations use PTU pattern files instead.
        /// </summary>
        private void CreateRawData()
        {
        }
    }
}
