/*
 * Operating modes, with the first six given explicit values 0 to 5.
 */
namespace SmartFrame.App.Settings.Module.View
{
    public enum TMCModes
    {
        Alignment = 0,
        Intersection = 1,
        Statistic = 2,
        Full = 3,
        ISOSNR = 4,
        // Names the rest of the tree uses.
        Systemtest = 5,
        /// <summary>
        /// Unnumbered members continue from 5, so TOC is 6, Normal is 9, Undefined is 16 and ET_E1
        /// is 20.
        /// </summary>
        TOC,
        PositionDeterminationStatistic,
        SensorCalibration,
        Normal,
        Tape,
        TPS,
        Standard,
        DisplayOnly,
        DataPro,
        Live,
        Undefined,
        TMCTrafficAnalysis,
        TMCConfigureSensor,
        CREATE,
        ET_E1
    }
}
