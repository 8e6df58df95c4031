using SmartFrame.Basic.CANSpec;

namespace SmartFrame.Basic.CANSpecUtils.RRStatus
{
    /// <summary>
    /// This is the status of the tracking (spline + polygon).
    /// </summary>
    [BatchSection(Section)]// This is the status of the tracking (spline + polygon).
    public class TMTrackingStatus : VersionStatusBase
    {
        /// <summary>
        /// Section 2008. The version fields 0 to 4 come from VersionStatusBase, and the spline and
        /// polygon parameters follow from 5.
        /// </summary>
        public const int Section = 2008;

        /// <summary>
        /// Dimension of the spline.
        /// </summary>
        public const uint Dim = 0;

        /// <summary>
        /// Major tracking module version number.
        /// </summary>
        public const int TMTrackingVersionMajor = 0;

        /// <summary>
        /// Minor tracking module version number.
        /// </summary>
        public const int TMTrackingVersionMinor = 1;

        /// <summary>
        /// Patch tracking module version number.
        /// </summary>
        public const int TMTrackingVersionPatch = 2;

        /// <summary>
        /// Buildstage tracking module.
        /// </summary>
        public const int TMTrackingBuildStage = 3;

        /// <summary>
        /// Variant tracking module.
        /// </summary>
        public const int TMTrackingVariant = 4;

        /// <summary>
        /// Spline module version number.
        /// </summary>
        public const int SplineVersion = 5;

        /// <summary>
        /// Maximum number of splines that can be stored.
        /// </summary>
        public const int MaxNofSplines = 6;

        /// <summary>
        /// Maximum number of control points in each spline.
        /// </summary>
        public const int MaxNofCtrlPoints = 7;

        /// <summary>
        /// Number of valid splines.
        /// </summary>
        public const int NofValidSplines = 8;

        /// <summary>
        /// Validity of spline with index 0 to 31.
        /// </summary>
        public const int Spline_0_31_Status = 9;

        /// <summary>
        /// Validity of spline with index 32 to 63.
        /// </summary>
        public const int Spline_32_63_Status = 10;

        /// <summary>
        /// Major polygon module version number
        /// </summary>
        public const int PolygonVersion = 11;

        /// <summary>
        /// Maximum number of polygon colors that can be stored.
        /// </summary>
        public const int MaxNofPolygons = 12;

        /// <summary>
        /// Maximum number of lines in each polygon.
        /// </summary>
        public const int MaxNofLines = 13;

        /// <summary>
        /// Validity of polygon with index 0 to 7.
        /// </summary>
        public const int Polygon_0_7_Status = 14;

        /// <summary>
        /// Validity of polygon with index 8 to 15.
        /// </summary>
        public const int Polygon_8_15_Status = 15;

    }

    /// <summary>
    /// Reads only the spline part of section 2008, parameters 5 to 10. It derives from
    /// DeviceStatusBase, so the version fields are not mapped here.
    /// </summary>
    [BatchSection(TMTrackingStatus.Section)]// This is the status of the tracking (spline + polygon).
    public class TMSplineStatus : DeviceStatusBase
    {
        public const int Section = 2008;

        [BatchParameterNumber(TMTrackingStatus.SplineVersion, "", "SplineVersion")]
        public uint SplineVersion { get; private set; }

        [BatchParameterNumber(TMTrackingStatus.MaxNofSplines, "", "SplineMaxNumber")]
        public uint SplineMaxNumber { get; private set; }

        [BatchParameterNumber(TMTrackingStatus.MaxNofCtrlPoints, "", "SplineMaxNumberOfCtrlPoints")]
        public uint SplineMaxNumberOfCtrlPoints { get; private set; }

        [BatchParameterNumber(TMTrackingStatus.NofValidSplines, "", "SplineNumberOfValid")]
        public uint SplineNumberOfValid { get; private set; }

        /// <summary>
        /// Each uint holds the validity of one range of 32 spline indices.
        /// </summary>
        [BatchParameterNumber(TMTrackingStatus.Spline_0_31_Status, "", "SplineStatus_0_31")]
        public uint SplineStatus_0_31 { get; private set; }

        [BatchParameterNumber(TMTrackingStatus.Spline_32_63_Status, "", "SplineStatus_32_63")]
        public uint SplineStatus_32_63 { get; private set; }
    }


    /// <summary>
    /// Reads only the polygon part of section 2008, parameters 11 to 15.
    /// </summary>
    [BatchSection(TMTrackingStatus.Section)]// This is the status of the tracking (spline + polygon).
    public class TMPolygonStatus : DeviceStatusBase
    {
        public const int Section = 2008;
        /// <summary>
        /// Equals Polygon_8_15_Status, the last parameter of the section.
        /// </summary>
        public const int StatusPolygonLast = 15;

        [BatchParameterNumber(TMTrackingStatus.PolygonVersion, "", "PolygonVersion")]
        public uint PolygonVersion { get; private set; }

        [BatchParameterNumber(TMTrackingStatus.MaxNofPolygons, "", "PolygonMaxNumber")]
        public uint PolygonMaxNumber { get; private set; }

        /// <summary>
        /// The property name speaks of control points, but it is mapped to MaxNofLines.
        /// </summary>
        [BatchParameterNumber(TMTrackingStatus.MaxNofLines, "", "PolygonMaxNumberOfCtrlPoints")]
        public uint PolygonMaxNumberOfCtrlPoints { get; private set; }

        [BatchParameterNumber(TMTrackingStatus.Polygon_0_7_Status, "", "PolygonStatus_0_7")]
        public uint PolygonStatus_0_7 { get; private set; }

        [BatchParameterNumber(TMTrackingStatus.Polygon_8_15_Status, "", "PolygonStatus_8_15")]
        public uint PolygonStatus_8_15 { get; private set; }
    }

}
