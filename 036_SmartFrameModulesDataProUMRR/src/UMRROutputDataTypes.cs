namespace SmartFrame.Modules.DataPro.UMRR
{
    /// <summary>
    /// Values run from 0 in order and are passed as int; keep new members at the end.
    /// </summary>
    public enum UMRROutputDataTypes : int
    {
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
        CANFD,
        // Names other versions of this enum use: module port (SW-port) data, and the outputs.
        MDP = SwPortData,
        DetectionOutput = DetectionData,
        PLLOutput = PLLData,
        TrackingOutput = TrackingData,
        DetectionOutputFor2DFFT = DetectionData2DFFT
    };
}
