using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using SmartFrame.Modules.View.TargetDraw.BeamVis;

namespace SmartFrame.App.Settings.Module.View
{
    /// <summary>
    /// What the ISO-SNR calculation works on: the grid cell size, the pattern files and the
    /// calculation values per beam type, the surfaces to draw and the colouring of the slice plane.
    /// </summary>
    [Serializable]
    public class ISOSNRSettings
    {
        /// <summary>
        /// Edge length of a grid cell in metres.
        /// </summary>
        public float CommonCellSize { get; set; } = 1f;

        /// <summary>
        /// Threads for the voxel pass; 0 takes the processor count.
        /// </summary>
        public int NoOfCalculatingCores { get; set; }

        public bool SkipNormalization { get; set; }

        public bool SmoothClipping { get; set; }

        public float SlicePlaneZPos { get; set; }

        public ValueLegendSettings SlicePlaneColoringSettings { get; set; } = new ValueLegendSettings();

        /// <summary>
        /// Pattern files per beam type; beam types without files use the built-in patterns.
        /// </summary>
        public Dictionary<SmartFrame.SensorBeamTypes, ISOSNRPTUFiles> PTUFiles { get; set; } = new Dictionary<SmartFrame.SensorBeamTypes, ISOSNRPTUFiles>();

        public List<ISOSNRDrawingSettings> DrawingSettingsList { get; set; } = new List<ISOSNRDrawingSettings> { new ISOSNRDrawingSettings() };

        /// <summary>
        /// One entry per beam type, taken from the antenna configuration of that type.
        /// </summary>
        public List<ISOSNRCalculatingSettings> CalculationSettingsList { get; set; } =
            Enum.GetValues(typeof(SmartFrame.SensorBeamTypes)).Cast<SmartFrame.SensorBeamTypes>().Distinct().Select(t => new ISOSNRCalculatingSettings(t)).ToList();
    }

    /// <summary>
    /// Azimuth and elevation pattern files of a beam type, with the angle correction of each plane.
    /// </summary>
    [Serializable]
    public class ISOSNRPTUFiles
    {
        public List<string> AzimuthFiles { get; set; } = new List<string>();

        public List<string> ElevationFiles { get; set; } = new List<string>();

        public float AzimuthCorrection { get; set; }

        public float ElevationCorrection { get; set; }
    }

    /// <summary>
    /// Values the calculation of one beam type needs: the SNR reached at a range (which sets the
    /// greatest range), the clipping of SNR and angles, and whether a plane is mirrored.
    /// </summary>
    [Serializable]
    public class ISOSNRCalculatingSettings
    {
        public ISOSNRCalculatingSettings(SmartFrame.SensorBeamTypes antennaType)
        {
            AntennaConfiguration.AntennaParameters parameters = AntennaConfiguration.GetAntennaParameters(antennaType);
            AntennaType = antennaType;
            SNRAtRange = (float)parameters.SNRAtRange;
            RangeAtSNR = (float)parameters.RangeAtSNR;
            AzimuthClipping = (float)parameters.AzimuthClipping;
            ElevationClipping = (float)parameters.ElevationClipping;
        }

        public SmartFrame.SensorBeamTypes AntennaType { get; set; }

        public float SNRAtRange { get; set; }

        public float RangeAtSNR { get; set; }

        /// <summary>
        /// Lowest SNR (dB) taken into the grid.
        /// </summary>
        public float SNRClipping { get; set; }

        public float AzimuthClipping { get; set; }

        public float ElevationClipping { get; set; }

        public bool FlipAzimuth { get; set; }

        public bool FlipElevation { get; set; }
    }

    /// <summary>
    /// An ISO-SNR surface to draw: at which SNR and in which colour.
    /// </summary>
    [Serializable]
    public class ISOSNRDrawingSettings
    {
        public float DrawSurfaceAtSNR { get; set; } = 20f;

        public Color SurfaceColor { get; set; } = Color.Orange;

        public byte AlphaValue { get; set; } = 255;

        public bool DoDraw { get; set; } = true;
    }
}
