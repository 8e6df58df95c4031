using Microsoft.DirectX.Direct3D;
using SmartFrame.App.Manager;
using SmartFrame.App.Settings.Module;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Modules.View.Beams3D;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace SmartFrame.Modules.View.View.TargetDraw.ISOSNR
{
    /// <summary>
    /// Holds the grid sizes, clipping limits, SNR bounding indices and voxel grid for one ISO-SNR
    /// calculation.
    /// </summary>
    public class ISOSNRIntermediateResults
    {
        public bool ValuesAzimuthPlaneSet { get; set; }
        public bool ValuesElevationPlaneSet { get; set; }

        public float Alpha;

        public float MinSNR;
        public float MinElevation;
        public float MinAzimuth;
        public float MaxElevation;
        public float MaxAzimuth;
        public float MaxRange;
        public float MaxLevelAzimuth;
        public float MaxLevelElevation;

        public int NrValuesX;
        public int NrValuesY;
        public int NrValuesZ;

        public List<Exception> LoggedExceptions { get; set; }

        public int FirstXIndexOverMinSNR { get; set; }
        public int LastXIndexOverMinSNR { get; set; }
        public int FirstYIndexOverMinSNR { get; set; }
        public int LastYIndexOverMinSNR { get; set; }
        public int FirstZIndexOverMinSNR { get; set; }
        public int LastZIndexOverMinSNR { get; set; }

        public double[,] ValuesAzimuthPlane;
        public double[,] ValuesElevationPlane;

        public float[,,] Voxels;

        public bool FlipElevation { get; set; }
        public bool FlipAzimuth { get; set; }

        /// <summary>
        /// 3D pattern flag
        /// </summary>
        private bool uses3DElevationFile;
        public bool Uses3DElevationFile { get { return uses3DElevationFile; } }
        public Elevation3DFileReader Elevation3DFileReader { get; set; }

        /// <summary>
        /// ISOSNR settings of the module
        /// </summary>
        private ISOSNRSettings settings;
        public ISOSNRSettings Settings { get { return settings; } }

        /// <summary>
        /// Constructor
        /// </summary>
        public ISOSNRIntermediateResults(ISOSNRSettings settings, ISOSNRCalculatingSettings calculationSettings)
        {
            this.Alpha = 4.0f; // ln(0.1) / 20 * (-10) -> SNR to intensity and intensity to voltage level, 10*log10(snr) - snrAtRange = y and 20*alog10(range) - rangeAtSNR = x

            this.MinSNR = calculationSettings.SNRClipping;

            this.MinAzimuth = -calculationSettings.AzimuthClipping;
            this.MaxAzimuth = calculationSettings.AzimuthClipping;

            this.MinElevation = -calculationSettings.ElevationClipping;
            this.MaxElevation = calculationSettings.ElevationClipping;

            this.FlipElevation = calculationSettings.FlipElevation;
            this.FlipAzimuth = calculationSettings.FlipAzimuth;

            this.settings = settings;

            this.LoggedExceptions = new List<Exception>();

            // Calculate max range from SNR thresholding
            CalculateMaxRange(calculationSettings);

            // Check if the selected beam type is calculated using 3D file
            uses3DElevationFile = CheckIfCalculationUses3DFile(calculationSettings.AntennaType);
            if (!uses3DElevationFile)
            {
                ValuesAzimuthPlaneSet = false;
                ValuesElevationPlaneSet = false;

                // 2D pattern has to be preprocessed, calculating AZ and EL heat maps
                // Calculate the amount of values in the X,Y,Z dimension, aggregated median values are entered in the arrays.
                NrValuesX = (int)(MaxRange / settings.CommonCellSize) + 1;
                // Y and Z are doubled so the grid spans both sides of the sensor, with index
                // NrValuesY / 2 (or NrValuesZ / 2) at zero, as GetVoxelValue assumes. Example:
                // MaxRange 1000 and CommonCellSize 10 give X = 101 and Y = Z = 202.
                NrValuesY = ((int)(MaxRange / settings.CommonCellSize) + 1) * 2;
                NrValuesZ = ((int)(MaxRange / settings.CommonCellSize) + 1) * 2;

                // Create the arrays.
                ValuesAzimuthPlane = new double[NrValuesX, NrValuesY]; // Stores the azimuth angle, for each point in the azimuth plane.
                ValuesElevationPlane = new double[NrValuesX, NrValuesZ]; // Stores the elevation angle, for each point in the elevation plane.
            }

            // -1 means no index over MinSNR has been found yet. CreateVoxelArray throws while any
            // of these is still -1.
            FirstXIndexOverMinSNR = -1;
            LastXIndexOverMinSNR = -1;
            FirstYIndexOverMinSNR = -1;
            LastYIndexOverMinSNR = -1;
            FirstZIndexOverMinSNR = -1;
            LastZIndexOverMinSNR = -1;
        }


        private bool CheckIfCalculationUses3DFile(SensorBeamTypes sensorBeamType)
        {
            // Only the first azimuth file name of the beam type is checked, with a case-sensitive
            // "3D" substring match.
            return settings != null
                && (settings.PTUFiles.ContainsKey(sensorBeamType) && settings.PTUFiles[sensorBeamType].AzimuthFiles.Count > 0 && settings.PTUFiles[sensorBeamType].AzimuthFiles[0].Contains("3D")); // Attempts to get the correct GainPattern and checks if its first azimuth file is a 3D file

        }

        private void CalculateMaxRange(ISOSNRCalculatingSettings settings)
        {
            // This is RangeAtSNR times the fourth root of 10^(SNRAtRange / 10). Example:
            // SNRAtRange 0 gives MaxRange = RangeAtSNR, and SNRAtRange 40 gives 10 × RangeAtSNR.
            MaxRange = (float)Math.Sqrt(Math.Sqrt(Math.Pow(10, settings.SNRAtRange / 10.0f) * Math.Pow(settings.RangeAtSNR, 4)));
        }

        [SuppressMessage("Microsoft.Performance", "CA1814:PreferJaggedArraysOverMultidimensional", MessageId = "Body", Justification = "Voxel values need to be accessed multiple times")]
        internal bool CreateVoxelArray()
        {
            // Total X values is last index in array - first index + 1 value
            // Invalid if : Missing a set index, or first > last
            if (FirstXIndexOverMinSNR == -1 || LastXIndexOverMinSNR == -1 || LastXIndexOverMinSNR <= FirstXIndexOverMinSNR
                || FirstYIndexOverMinSNR == -1 || LastYIndexOverMinSNR == -1 || LastYIndexOverMinSNR <= FirstYIndexOverMinSNR
                || FirstZIndexOverMinSNR == -1 || LastZIndexOverMinSNR == -1 || LastZIndexOverMinSNR <= FirstZIndexOverMinSNR)
            {
                // Each axis needs last > first, so an extent of a single index is rejected as well
                // as a missing one.
                throw new Exception("Could not create voxel array: invalid dimension length");
            }

            // Voxel index 0 on each axis corresponds to grid index First*IndexOverMinSNR. Example:
            // FirstX 3 and LastX 10 give 8 voxels on X.
            Voxels = new float[LastXIndexOverMinSNR - FirstXIndexOverMinSNR + 1, LastYIndexOverMinSNR - FirstYIndexOverMinSNR + 1, LastZIndexOverMinSNR - FirstZIndexOverMinSNR + 1]; // Create the array with the known length for all dimensions.

            return true;
        }

        internal void WriteVoxelValuesToFile(string fileName)
        {
            using (System.IO.FileStream s = System.IO.File.OpenWrite(fileName))
            {
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                formatter.Serialize(s, Voxels);
            }
        }

        /// <summary>
        /// Voxel values are within a regular grid space, values have to be aligned to the actual world values
        /// This method aligns a world position to the voxel and calculates a trilinear interpolated value for x, y, z
        /// </summary>
        /// <param name="x">X position we want to be a voxel value for</param>
        /// <param name="y">Y position we want to be a voxel value for</param>
        /// <param name="z">Z position we want to be a voxel value for</param>
        /// <returns>Trilinear interpolated value within the voxel grid</returns>
        public float GetVoxelValue(float x, float y, float z)
        {
            // Converts world coordinates to fractional voxel indices. X starts at the grid origin,
            // while Y and Z are shifted by half the grid so that zero is at the center. Example:
            // cell 10, y = -25, NrValuesY 202 and FirstY 90 give -2.5 + 101 - 90 = 8.5, so index 8
            // with weight 0.5.
            float iposxerror = x / settings.CommonCellSize - FirstXIndexOverMinSNR;
            float iposyerror = (y / settings.CommonCellSize) + NrValuesY / 2 - FirstYIndexOverMinSNR;
            float iposzerror = (z / settings.CommonCellSize) + NrValuesZ / 2 - FirstZIndexOverMinSNR;

            int iposx = (int)iposxerror;
            int iposy = (int)iposyerror;
            int iposz = (int)iposzerror;

            // Let the latest error be part of trilinear interpolation
            iposxerror -= iposx;
            iposyerror -= iposy;
            iposzerror -= iposz;

            // The +1 checks keep the upper neighbours inside the array, so the last index on each
            // axis also returns -1.
            if (iposx < 0 || iposy < 0 || iposz < 0 || iposx + 1 >= Voxels.GetLength(0) || iposy + 1 >= Voxels.GetLength(1) || iposz + 1 >= Voxels.GetLength(2))
            {
                return -1;
            }

            // The eight corner weights sum to 1. Each corner is weighted by the fractional
            // distances toward it on the three axes.
            return Voxels[iposx, iposy, iposz] * (1 - iposxerror) * (1 - iposyerror) * (1 - iposzerror) +
                 Voxels[iposx + 1, iposy, iposz] * (iposxerror) * (1 - iposyerror) * (1 - iposzerror) +
                 Voxels[iposx, iposy + 1, iposz] * (1 - iposxerror) * (iposyerror) * (1 - iposzerror) +
                 Voxels[iposx, iposy, iposz + 1] * (1 - iposxerror) * (1 - iposyerror) * (iposzerror) +
                 Voxels[iposx + 1, iposy, iposz + 1] * (iposxerror) * (1 - iposyerror) * (iposzerror) +
                 Voxels[iposx, iposy + 1, iposz + 1] * (1 - iposxerror) * (iposyerror) * iposzerror +
                 Voxels[iposx + 1, iposy + 1, iposz] * (iposxerror) * (iposyerror) * (1 - iposzerror) +
                 Voxels[iposx + 1, iposy + 1, iposz + 1] * (iposxerror) * (iposyerror) * (iposzerror);
        }
    }
}
