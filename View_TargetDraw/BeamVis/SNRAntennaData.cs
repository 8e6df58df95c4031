using Microsoft.DirectX;
using SmartFrame.Basic;
using SmartFrame.Modules.View.TargetDraw.ISOSNR;
using System;

namespace SmartFrame.Modules.View.TargetDraw.BeamVis
{
    /// <summary>
    /// SNR Strength calculation based on Antenna Data and simple acumulation of interest in directions
    /// </summary>
    public class SNRAntennaData : SNRResultIfc
    {

        /// <summary>
        /// The currently set parameters
        /// </summary>
        public AntennaConfiguration.AntennaParameters AntennaPars { get; private set; }

        protected float[] levelsAz;
        protected float[] levelsEl;

        #region SNRResultIfc Members

        public double LevelYaw(float yaw)
        {
            return Util.InterpLookup(levelsAz, yaw);
        }

        public double LevelPitch(float pitch)
        {
            return Util.InterpLookup(levelsEl, pitch);
        }

        public void Update(SensorBeamTypes type, int waveForm = -1)
        {
            // Both level arrays and AntennaPars come from the shared cache, so they can be null
            // when the beam type is not supported.
            this.AntennaPars = Util.getBeamData(type, waveForm, out this.levelsAz, out this.levelsEl);
        }
        #endregion

        /// <summary>
        /// Pattern arrays are indexed 0..180 for -90..+90 degrees, so 90 is added before lookup;
        /// the level is the product of the elevation and azimuth patterns.
        /// </summary>
        public virtual double GetLevel(double elevation, double azimuth)
        {
            // we need levels from 0 to 180° -- new interval from -90 to +90°
            return Util.InterpLookup(levelsEl, Convert.ToSingle(elevation+90.0)) * Util.InterpLookup(levelsAz, Convert.ToSingle(azimuth+90.0));
        }

        public double GetLevel(Vector3 v, Matrix toSensor, ref int mode, float mpp = 0.2f)
        {
            var vt = Vector3.TransformCoordinate(v, toSensor);
            mode = +1;
            var range = vt.Length();
            var yaw = new Angle180180 { Rad = Math.Atan2(vt.Y, vt.X) };
            var azimuth = yaw.Deg;
            // Azimuth is wrapped to -180..180 degrees by Angle180180; points beyond the clipping
            // half-angle get level 0 and mode stays +1.
            if (this.AntennaPars == null || Math.Abs(azimuth) > this.AntennaPars.AzimuthClipping)
            {
                return 0.0;
            }
            var elevation = BaseAngle.Rad2Deg(Math.Atan2(vt.Z, vt.X));
            if (Math.Abs(elevation) > this.AntennaPars.ElevationClipping)
            {
                return 0.0;
            }

            // is the pixel approx. on maximum range of the lobes?
            // then set cut edge differently:
            // -1: inside
            // 0: border
            // 1: outside
            var maxRange = this.AntennaPars.GetMaxRange(yaw);
            // Inside means more than one pixel (mpp metres) short of the lobe's maximum range for
            // this yaw; within one pixel either way is the border.
            if (maxRange - range>mpp)
            {
                mode = -1;
            }
            else if (Math.Abs(range-maxRange)<mpp)
            {
                mode = 0;
            }
            // Two-way radar equation: the combined pattern level over range^4, in dB. With range 0
            // this is log of infinity; a zero pattern level gives -infinity.
            return 10.0 * Math.Log10(GetLevel(elevation, azimuth) / Math.Pow(vt.Length(), 4.0));
        }
    }
}
