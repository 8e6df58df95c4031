/*
 * Numbers the kinds of output data, starting at zero.
 */
namespace SmartFrame.Modules.DataPro.UMRR
{
    public enum UMRROutputDataTypes : int
    {
        /// <summary>
        /// Later members count up from this explicit 0, so CANFD equals 11.
        /// </summary>
        PlotLineData = 0,
        DetectionData,
        TrackingData,
        PLLData,
        ProbeID,
        CoreID,
        DetectionInputData,
        DetectionData2DFFT,
        DetectionDataExtTargets,
        LaboratoryData,
        SwPortData,
        CANFD
    };
}
