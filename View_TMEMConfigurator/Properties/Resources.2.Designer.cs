namespace SmartFrame.Modules.View.TMEMConfigurator.Properties {
    public partial class Resources {
        
        public static string desc_TISFConfiguration {
            get {
                return ResourceManager.GetString("desc_TISFConfiguration", resourceCulture);
            }
        }
        
        public static string desc_TWEKTSDGTableStyle {
            get {
                return ResourceManager.GetString("desc_TWEKTSDGTableStyle", resourceCulture);
            }
        }
        
        public static string desc_UnassignedLaneColor {
            get {
                return ResourceManager.GetString("desc_UnassignedLaneColor", resourceCulture);
            }
        }
        
        public static string desc_ZonePopulationMode {
            get {
                return ResourceManager.GetString("desc_ZonePopulationMode", resourceCulture);
            }
        }
        
        public static string disp_AllowSensorConnectionCAN {
            get {
                return ResourceManager.GetString("disp_AllowSensorConnectionCAN", resourceCulture);
            }
        }
        
        public static string disp_AllowSensorConnectionEthernet {
            get {
                return ResourceManager.GetString("disp_AllowSensorConnectionEthernet", resourceCulture);
            }
        }
        
        public static string disp_AllowSensorConnectionRS485 {
            get {
                return ResourceManager.GetString("disp_AllowSensorConnectionRS485", resourceCulture);
            }
        }
        
        public static string disp_AnalyzerSettings {
            get {
                return ResourceManager.GetString("disp_AnalyzerSettings", resourceCulture);
            }
        }
        
        public static string disp_AssignedAuxLaneColor {
            get {
                return ResourceManager.GetString("disp_AssignedAuxLaneColor", resourceCulture);
            }
        }
        
        public static string disp_AssignedLaneColor {
            get {
                return ResourceManager.GetString("disp_AssignedLaneColor", resourceCulture);
            }
        }
        
        public static string disp_ColorComHub_1 {
            get {
                return ResourceManager.GetString("disp_ColorComHub_1", resourceCulture);
            }
        }
        
        public static string disp_ColorComHub_2 {
            get {
                return ResourceManager.GetString("disp_ColorComHub_2", resourceCulture);
            }
        }
        
        public static string disp_ColorComHub_3 {
            get {
                return ResourceManager.GetString("disp_ColorComHub_3", resourceCulture);
            }
        }
        
        public static string disp_ColorComHub_4 {
            get {
                return ResourceManager.GetString("disp_ColorComHub_4", resourceCulture);
            }
        }
        
        public static string disp_CoverageConfigurations {
            get {
                return ResourceManager.GetString("disp_CoverageConfigurations", resourceCulture);
            }
        }
        
        public static string disp_EnableAutoMissedFramesAcquisition {
            get {
                return ResourceManager.GetString("disp_EnableAutoMissedFramesAcquisition", resourceCulture);
            }
        }
        
        public static string disp_EnableUsEtaSmV2 {
            get {
                return ResourceManager.GetString("disp_EnableUsEtaSmV2", resourceCulture);
            }
        }
        
        public static string disp_EnableUseTMIBv3 {
            get {
                return ResourceManager.GetString("disp_EnableUseTMIBv3", resourceCulture);
            }
        }
        
        public static string disp_EvaluateFinetuning {
            get {
                return ResourceManager.GetString("disp_EvaluateFinetuning", resourceCulture);
            }
        }
        
        public static string disp_ExpandWizardContent {
            get {
                return ResourceManager.GetString("disp_ExpandWizardContent", resourceCulture);
            }
        }
        
        public static string disp_ForceLocalCoordinates {
            get {
                return ResourceManager.GetString("disp_ForceLocalCoordinates", resourceCulture);
            }
        }
        
        public static string disp_ForceLocalCoordinates0C {
            get {
                return ResourceManager.GetString("disp_ForceLocalCoordinates0C", resourceCulture);
            }
        }
        
        public static string disp_InternalConfiguration {
            get {
                return ResourceManager.GetString("disp_InternalConfiguration", resourceCulture);
            }
        }
        
        public static string disp_Is3DViewAllowed {
            get {
                return ResourceManager.GetString("disp_Is3DViewAllowed", resourceCulture);
            }
        }
        
        public static string disp_MLineColorAdvanced {
            get {
                return ResourceManager.GetString("disp_MLineColorAdvanced", resourceCulture);
            }
        }
        
        public static string disp_MLineColorCombi {
            get {
                return ResourceManager.GetString("disp_MLineColorCombi", resourceCulture);
            }
        }
        
        public static string disp_MLineColorNotAssigned {
            get {
                return ResourceManager.GetString("disp_MLineColorNotAssigned", resourceCulture);
            }
        }
        
        public static string disp_MLineColorStatistics {
            get {
                return ResourceManager.GetString("disp_MLineColorStatistics", resourceCulture);
            }
        }
        
        public static string disp_MLineColorStopbar {
            get {
                return ResourceManager.GetString("disp_MLineColorStopbar", resourceCulture);
            }
        }
        
        public static string disp_ObjectAnchorPerUnit {
            get {
                return ResourceManager.GetString("disp_ObjectAnchorPerUnit", resourceCulture);
            }
        }
        
        public static string disp_OverlayOffset_X {
            get {
                return ResourceManager.GetString("disp_OverlayOffset_X", resourceCulture);
            }
        }
        
        public static string disp_OverlayOffset_Y {
            get {
                return ResourceManager.GetString("disp_OverlayOffset_Y", resourceCulture);
            }
        }
        
        public static string disp_OverlayOffsetX {
            get {
                return ResourceManager.GetString("disp_OverlayOffsetX", resourceCulture);
            }
        }
        
        public static string disp_OverlayOffsetY {
            get {
                return ResourceManager.GetString("disp_OverlayOffsetY", resourceCulture);
            }
        }
        
        public static string disp_QueueLengthExcessColor {
            get {
                return ResourceManager.GetString("disp_QueueLengthExcessColor", resourceCulture);
            }
        }
        
        public static string disp_QueueLengthLimitColor {
            get {
                return ResourceManager.GetString("disp_QueueLengthLimitColor", resourceCulture);
            }
        }
        
        public static string disp_QueueLengthOKColor {
            get {
                return ResourceManager.GetString("disp_QueueLengthOKColor", resourceCulture);
            }
        }
        
        public static string disp_RelayColorActive {
            get {
                return ResourceManager.GetString("disp_RelayColorActive", resourceCulture);
            }
        }
        
        public static string disp_RelayColorNotActive {
            get {
                return ResourceManager.GetString("disp_RelayColorNotActive", resourceCulture);
            }
        }
        
        public static string disp_RelayColorNotAssigned {
            get {
                return ResourceManager.GetString("disp_RelayColorNotAssigned", resourceCulture);
            }
        }
        
        public static string disp_RelayColorUnknown {
            get {
                return ResourceManager.GetString("disp_RelayColorUnknown", resourceCulture);
            }
        }
        
        public static string disp_SensorColor {
            get {
                return ResourceManager.GetString("disp_SensorColor", resourceCulture);
            }
        }
        
        public static string disp_ShowLaneAssignment {
            get {
                return ResourceManager.GetString("disp_ShowLaneAssignment", resourceCulture);
            }
        }
        
        public static string disp_SRCBackgroundColor {
            get {
                return ResourceManager.GetString("disp_SRCBackgroundColor", resourceCulture);
            }
        }
        
        public static string disp_SRCForegroundColor {
            get {
                return ResourceManager.GetString("disp_SRCForegroundColor", resourceCulture);
            }
        }
        
        public static string disp_SRCGrid {
            get {
                return ResourceManager.GetString("disp_SRCGrid", resourceCulture);
            }
        }
        
        public static string disp_SRCProperties {
            get {
                return ResourceManager.GetString("disp_SRCProperties", resourceCulture);
            }
        }
        
        public static string disp_TISFConfiguration {
            get {
                return ResourceManager.GetString("disp_TISFConfiguration", resourceCulture);
            }
        }
        
        public static string disp_TWEKTSDGTableStyle {
            get {
                return ResourceManager.GetString("disp_TWEKTSDGTableStyle", resourceCulture);
            }
        }
        
        public static string disp_UnassignedLaneColor {
            get {
                return ResourceManager.GetString("disp_UnassignedLaneColor", resourceCulture);
            }
        }
        
        public static string disp_ZonePopulationMode {
            get {
                return ResourceManager.GetString("disp_ZonePopulationMode", resourceCulture);
            }
        }
        
        public static System.Drawing.Bitmap Drag_Small {
            get {
                object obj = ResourceManager.GetObject("Drag_Small", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string enum_DeviceType_CAN {
            get {
                return ResourceManager.GetString("enum_DeviceType_CAN", resourceCulture);
            }
        }
        
        public static string enum_DeviceType_ETHERNET {
            get {
                return ResourceManager.GetString("enum_DeviceType_ETHERNET", resourceCulture);
            }
        }
        
        public static string enum_DeviceType_RS485 {
            get {
                return ResourceManager.GetString("enum_DeviceType_RS485", resourceCulture);
            }
        }
        
        public static string enum_DeviceType_UDP_ETHERNET {
            get {
                return ResourceManager.GetString("enum_DeviceType_UDP_ETHERNET", resourceCulture);
            }
        }
        
        public static string enum_DeviceType_UNDEFINED {
            get {
                return ResourceManager.GetString("enum_DeviceType_UNDEFINED", resourceCulture);
            }
        }
        
        public static string enum_DeviceType_VIRTUAL {
            get {
                return ResourceManager.GetString("enum_DeviceType_VIRTUAL", resourceCulture);
            }
        }
        
        public static string enum_FilterLogCores_All {
            get {
                return ResourceManager.GetString("enum_FilterLogCores_All", resourceCulture);
            }
        }
        
        public static string enum_FilterLogCores_DSPX {
            get {
                return ResourceManager.GetString("enum_FilterLogCores_DSPX", resourceCulture);
            }
        }
        
        public static string enum_FilterLogCores_IPUX {
            get {
                return ResourceManager.GetString("enum_FilterLogCores_IPUX", resourceCulture);
            }
        }
        
        public static string enum_FilterLogServices_COM {
            get {
                return ResourceManager.GetString("enum_FilterLogServices_COM", resourceCulture);
            }
        }
        
        public static string enum_FilterLogServices_ICC {
            get {
                return ResourceManager.GetString("enum_FilterLogServices_ICC", resourceCulture);
            }
        }
        
        public static string enum_FilterLogServices_INST {
            get {
                return ResourceManager.GetString("enum_FilterLogServices_INST", resourceCulture);
            }
        }
        
        public static string enum_FilterLogServices_LIFE {
            get {
                return ResourceManager.GetString("enum_FilterLogServices_LIFE", resourceCulture);
            }
        }
        
        public static string enum_FSModes_Blind {
            get {
                return ResourceManager.GetString("enum_FSModes_Blind", resourceCulture);
            }
        }
        
        public static string enum_FSModes_Critical {
            get {
                return ResourceManager.GetString("enum_FSModes_Critical", resourceCulture);
            }
        }
        
        public static string enum_FSModes_Error {
            get {
                return ResourceManager.GetString("enum_FSModes_Error", resourceCulture);
            }
        }
        
        public static string enum_FSModes_Interference {
            get {
                return ResourceManager.GetString("enum_FSModes_Interference", resourceCulture);
            }
        }
        
        public static string enum_FSModes_Rain {
            get {
                return ResourceManager.GetString("enum_FSModes_Rain", resourceCulture);
            }
        }
        
        public static string enum_MeasureZoneFunctions_ADS {
            get {
                return ResourceManager.GetString("enum_MeasureZoneFunctions_ADS", resourceCulture);
            }
        }
        
        public static string enum_MeasureZoneFunctions_ADVANCE_DETECTION {
            get {
                return ResourceManager.GetString("enum_MeasureZoneFunctions_ADVANCE_DETECTION", resourceCulture);
            }
        }
        
        public static string enum_MeasureZoneFunctions_STATISTICS {
            get {
                return ResourceManager.GetString("enum_MeasureZoneFunctions_STATISTICS", resourceCulture);
            }
        }
        
        public static string enum_MeasureZoneFunctions_STOPBAR {
            get {
                return ResourceManager.GetString("enum_MeasureZoneFunctions_STOPBAR", resourceCulture);
            }
        }
        
        public static string enum_ZonePopulationModes_Disabled {
            get {
                return ResourceManager.GetString("enum_ZonePopulationModes_Disabled", resourceCulture);
            }
        }
        
        public static string enum_ZonePopulationModes_ZoneOnly {
            get {
                return ResourceManager.GetString("enum_ZonePopulationModes_ZoneOnly", resourceCulture);
            }
        }
        
        public static string enum_ZonePopulationModes_ZoneWithAssignment {
            get {
                return ResourceManager.GetString("enum_ZonePopulationModes_ZoneWithAssignment", resourceCulture);
            }
        }
        
        public static string err_CannotVerifyConnection {
            get {
                return ResourceManager.GetString("err_CannotVerifyConnection", resourceCulture);
            }
        }
        
        public static string err_CorruptedZoneStructure {
            get {
                return ResourceManager.GetString("err_CorruptedZoneStructure", resourceCulture);
            }
        }
        
        public static string err_InvalidSensorConfiguration {
            get {
                return ResourceManager.GetString("err_InvalidSensorConfiguration", resourceCulture);
            }
        }
        
        public static string err_InvalidSensorFBConfiguration {
            get {
                return ResourceManager.GetString("err_InvalidSensorFBConfiguration", resourceCulture);
            }
        }
        
        public static string err_InvalidSourceIPInSubnet {
            get {
                return ResourceManager.GetString("err_InvalidSourceIPInSubnet", resourceCulture);
            }
        }
        
        public static string err_InvalidTargetIP {
            get {
                return ResourceManager.GetString("err_InvalidTargetIP", resourceCulture);
            }
        }
        
        public static string err_InvalidZoneData {
            get {
                return ResourceManager.GetString("err_InvalidZoneData", resourceCulture);
            }
        }
        
        public static string err_NotSupported_0C_Detected {
            get {
                return ResourceManager.GetString("err_NotSupported_0C_Detected", resourceCulture);
            }
        }
        
        public static string err_SETnotSupported {
            get {
                return ResourceManager.GetString("err_SETnotSupported", resourceCulture);
            }
        }
        
        public static string err_TISFnotSupported {
            get {
                return ResourceManager.GetString("err_TISFnotSupported", resourceCulture);
            }
        }
        
        public static string errInvalidKeyAssignment {
            get {
                return ResourceManager.GetString("errInvalidKeyAssignment", resourceCulture);
            }
        }
        
        public static string errInvalidReceivedParameter {
            get {
                return ResourceManager.GetString("errInvalidReceivedParameter", resourceCulture);
            }
        }
        
        public static string errInvalidSensorInterface {
            get {
                return ResourceManager.GetString("errInvalidSensorInterface", resourceCulture);
            }
        }
        
        public static string errInvalidSimulationMode {
            get {
                return ResourceManager.GetString("errInvalidSimulationMode", resourceCulture);
            }
        }
        
        public static string errNotCompatibleFW {
            get {
                return ResourceManager.GetString("errNotCompatibleFW", resourceCulture);
            }
        }
        
        public static string errNotCompatibleTMIBFW {
            get {
                return ResourceManager.GetString("errNotCompatibleTMIBFW", resourceCulture);
            }
        }
        
        public static System.Drawing.Bitmap Error {
            get {
                object obj = ResourceManager.GetObject("Error", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string errStr_DistanceToLaneTooFar {
            get {
                return ResourceManager.GetString("errStr_DistanceToLaneTooFar", resourceCulture);
            }
        }
        
        public static string errStr_DistanceTooFar {
            get {
                return ResourceManager.GetString("errStr_DistanceTooFar", resourceCulture);
            }
        }
        
        public static string errStr_DistanceZones {
            get {
                return ResourceManager.GetString("errStr_DistanceZones", resourceCulture);
            }
        }
        
        public static string errStr_G_GEO_BAD_KEY {
            get {
                return ResourceManager.GetString("errStr_G_GEO_BAD_KEY", resourceCulture);
            }
        }
        
        public static string errStr_G_GEO_BAD_REQUEST {
            get {
                return ResourceManager.GetString("errStr_G_GEO_BAD_REQUEST", resourceCulture);
            }
        }
        
        public static string errStr_G_GEO_EXCEPTION {
            get {
                return ResourceManager.GetString("errStr_G_GEO_EXCEPTION", resourceCulture);
            }
        }
        
        public static string errStr_G_GEO_MISSING_QUERY {
            get {
                return ResourceManager.GetString("errStr_G_GEO_MISSING_QUERY", resourceCulture);
            }
        }
        
        public static string errStr_G_GEO_SERVER_ERROR {
            get {
                return ResourceManager.GetString("errStr_G_GEO_SERVER_ERROR", resourceCulture);
            }
        }
        
        public static string errStr_G_GEO_TOO_MANY_QUERIES {
            get {
                return ResourceManager.GetString("errStr_G_GEO_TOO_MANY_QUERIES", resourceCulture);
            }
        }
        
        public static string errStr_G_GEO_UNAVAILABLE_ADDRESS {
            get {
                return ResourceManager.GetString("errStr_G_GEO_UNAVAILABLE_ADDRESS", resourceCulture);
            }
        }
        
        public static string errStr_G_GEO_UNKNOWN {
            get {
                return ResourceManager.GetString("errStr_G_GEO_UNKNOWN", resourceCulture);
            }
        }
        
        public static string errStr_G_GEO_UNKNOWN_ADDRESS {
            get {
                return ResourceManager.GetString("errStr_G_GEO_UNKNOWN_ADDRESS", resourceCulture);
            }
        }
        
        public static string errStr_G_GEO_UNKNOWN_DIRECTIONS {
            get {
                return ResourceManager.GetString("errStr_G_GEO_UNKNOWN_DIRECTIONS", resourceCulture);
            }
        }
        
        public static string errStr_LaneDistanceCheckLanePosition {
            get {
                return ResourceManager.GetString("errStr_LaneDistanceCheckLanePosition", resourceCulture);
            }
        }
        
        public static string errStr_LaneDistanceToFocusTooFar {
            get {
                return ResourceManager.GetString("errStr_LaneDistanceToFocusTooFar", resourceCulture);
            }
        }
        
        public static string errStr_LaneDistanceToSensorTooFar {
            get {
                return ResourceManager.GetString("errStr_LaneDistanceToSensorTooFar", resourceCulture);
            }
        }
        
        public static string FlagsAndInfoBoxHeader {
            get {
                return ResourceManager.GetString("FlagsAndInfoBoxHeader", resourceCulture);
            }
        }
        
        public static string FSModes_BlindDelayTTip {
            get {
                return ResourceManager.GetString("FSModes_BlindDelayTTip", resourceCulture);
            }
        }
        
        public static string FSModes_BlindThresholdTTip {
            get {
                return ResourceManager.GetString("FSModes_BlindThresholdTTip", resourceCulture);
            }
        }
        
        public static string FSModes_BlindTTip {
            get {
                return ResourceManager.GetString("FSModes_BlindTTip", resourceCulture);
            }
        }
        
        public static string FSModes_CriticalTTip {
            get {
                return ResourceManager.GetString("FSModes_CriticalTTip", resourceCulture);
            }
        }
        
        public static string FSModes_ErrorTTip {
            get {
                return ResourceManager.GetString("FSModes_ErrorTTip", resourceCulture);
            }
        }
        
        public static string FSModes_InterferenceDelayTTip {
            get {
                return ResourceManager.GetString("FSModes_InterferenceDelayTTip", resourceCulture);
            }
        }
        
        public static string FSModes_InterferenceThresholdTTip {
            get {
                return ResourceManager.GetString("FSModes_InterferenceThresholdTTip", resourceCulture);
            }
        }
        
        public static string FSModes_InterferenceTTip {
            get {
                return ResourceManager.GetString("FSModes_InterferenceTTip", resourceCulture);
            }
        }
        
        public static string FSModes_RainDelayTTip {
            get {
                return ResourceManager.GetString("FSModes_RainDelayTTip", resourceCulture);
            }
        }
        
        public static string FSModes_RainThresholdTTip {
            get {
                return ResourceManager.GetString("FSModes_RainThresholdTTip", resourceCulture);
            }
        }
        
        public static string FSModes_RainTTip {
            get {
                return ResourceManager.GetString("FSModes_RainTTip", resourceCulture);
            }
        }
        
        public static string hdr_CameraPopUp_TabAttachment {
            get {
                return ResourceManager.GetString("hdr_CameraPopUp_TabAttachment", resourceCulture);
            }
        }
        
        public static string hdr_CameraPopUp_TabIdent {
            get {
                return ResourceManager.GetString("hdr_CameraPopUp_TabIdent", resourceCulture);
            }
        }
        
        public static string hdr_SensorPopUp_TabIdent {
            get {
                return ResourceManager.GetString("hdr_SensorPopUp_TabIdent", resourceCulture);
            }
        }
        
        public static string hdr_SensorPopUp_TabStatistics {
            get {
                return ResourceManager.GetString("hdr_SensorPopUp_TabStatistics", resourceCulture);
            }
        }
        
        public static string hdr_SensorPopUp_TabStatus {
            get {
                return ResourceManager.GetString("hdr_SensorPopUp_TabStatus", resourceCulture);
            }
        }
        
        public static System.Drawing.Bitmap HighlightNode {
            get {
                object obj = ResourceManager.GetObject("HighlightNode", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Icon InactivSensor {
            get {
                object obj = ResourceManager.GetObject("InactivSensor", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        public static string Info_bgwPrefill {
            get {
                return ResourceManager.GetString("Info_bgwPrefill", resourceCulture);
            }
        }
        
        public static string infoBox_BackgroundInfo {
            get {
                return ResourceManager.GetString("infoBox_BackgroundInfo", resourceCulture);
            }
        }
        
        public static string infoBox_showDRBtn {
            get {
                return ResourceManager.GetString("infoBox_showDRBtn", resourceCulture);
            }
        }
        
        public static string infoBox_showFlags {
            get {
                return ResourceManager.GetString("infoBox_showFlags", resourceCulture);
            }
        }
        
        public static string infoBox_showIWBtn {
            get {
                return ResourceManager.GetString("infoBox_showIWBtn", resourceCulture);
            }
        }
        
        public static string infoBox_showSensorFlags {
            get {
                return ResourceManager.GetString("infoBox_showSensorFlags", resourceCulture);
            }
        }
        
        public static string infoBox_showTMIBFlags {
            get {
                return ResourceManager.GetString("infoBox_showTMIBFlags", resourceCulture);
            }
        }
        
        public static string infoBox_showTMIBs {
            get {
                return ResourceManager.GetString("infoBox_showTMIBs", resourceCulture);
            }
        }
        
        public static string infoBox_showTWBtn {
            get {
                return ResourceManager.GetString("infoBox_showTWBtn", resourceCulture);
            }
        }
        
        public static string infoBox_showWizardBtn {
            get {
                return ResourceManager.GetString("infoBox_showWizardBtn", resourceCulture);
            }
        }
        
        public static string InstallationConfigName {
            get {
                return ResourceManager.GetString("InstallationConfigName", resourceCulture);
            }
        }
        
        public static System.Drawing.Bitmap InstallationMarker {
            get {
                object obj = ResourceManager.GetObject("InstallationMarker", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string IW_Configuration_InfoStr_Map {
            get {
                return ResourceManager.GetString("IW_Configuration_InfoStr_Map", resourceCulture);
            }
        }
        
        public static string IW_Configuration_InfoStr_Ovrl {
            get {
                return ResourceManager.GetString("IW_Configuration_InfoStr_Ovrl", resourceCulture);
            }
        }
        
        public static string IW_LaneGroupOpMode_ShiftOnly {
            get {
                return ResourceManager.GetString("IW_LaneGroupOpMode_ShiftOnly", resourceCulture);
            }
        }
        
        public static string IW_LaneGroupOpMode_WidthAndShift {
            get {
                return ResourceManager.GetString("IW_LaneGroupOpMode_WidthAndShift", resourceCulture);
            }
        }
        
        public static string IW_Lanes_TrafficType_BikesPedestrian_TTip {
            get {
                return ResourceManager.GetString("IW_Lanes_TrafficType_BikesPedestrian_TTip", resourceCulture);
            }
        }
        
        public static string IW_Lanes_TrafficType_Header {
            get {
                return ResourceManager.GetString("IW_Lanes_TrafficType_Header", resourceCulture);
            }
        }
        
        public static string IW_Lanes_TrafficType_NoRestriction_TTip {
            get {
                return ResourceManager.GetString("IW_Lanes_TrafficType_NoRestriction_TTip", resourceCulture);
            }
        }
        
        public static string IW_LanesGroupCreateFlagHeader {
            get {
                return ResourceManager.GetString("IW_LanesGroupCreateFlagHeader", resourceCulture);
            }
        }
        
        public static string IW_LanesGroupOptionsHeader {
            get {
                return ResourceManager.GetString("IW_LanesGroupOptionsHeader", resourceCulture);
            }
        }
        
        public static string IW_NotCoveredZone {
            get {
                return ResourceManager.GetString("IW_NotCoveredZone", resourceCulture);
            }
        }
        
        public static string IW_SEM_AutoAssigned {
            get {
                return ResourceManager.GetString("IW_SEM_AutoAssigned", resourceCulture);
            }
        }
        
        public static string IW_SEM_AutoGen {
            get {
                return ResourceManager.GetString("IW_SEM_AutoGen", resourceCulture);
            }
        }
        
        public static string IW_Statistics_SelectPrefix {
            get {
                return ResourceManager.GetString("IW_Statistics_SelectPrefix", resourceCulture);
            }
        }
        
        public static string IW_Triggers_NoMoreFreeRelays {
            get {
                return ResourceManager.GetString("IW_Triggers_NoMoreFreeRelays", resourceCulture);
            }
        }
        
        public static string IW_Triggers_NoMoreTriggers {
            get {
                return ResourceManager.GetString("IW_Triggers_NoMoreTriggers", resourceCulture);
            }
        }
        
        public static string IW_Triggers_SelectPrefix {
            get {
                return ResourceManager.GetString("IW_Triggers_SelectPrefix", resourceCulture);
            }
        }
        
        public static string IW_Triggers_UnassignedMLines {
            get {
                return ResourceManager.GetString("IW_Triggers_UnassignedMLines", resourceCulture);
            }
        }
        
        public static string IW_Triggers_WarningCannotReassignRelays {
            get {
                return ResourceManager.GetString("IW_Triggers_WarningCannotReassignRelays", resourceCulture);
            }
        }
        
        public static string IW_Triggers_WarningFreeRelays {
            get {
                return ResourceManager.GetString("IW_Triggers_WarningFreeRelays", resourceCulture);
            }
        }
        
        public static string IW_Triggers_WarningMixedSelection {
            get {
                return ResourceManager.GetString("IW_Triggers_WarningMixedSelection", resourceCulture);
            }
        }
        
        public static string IW_Triggers_WarningNotCoveredZones {
            get {
                return ResourceManager.GetString("IW_Triggers_WarningNotCoveredZones", resourceCulture);
            }
        }
        
        public static string IW_Triggers_WarningNotCoveredZonesTTip {
            get {
                return ResourceManager.GetString("IW_Triggers_WarningNotCoveredZonesTTip", resourceCulture);
            }
        }
        
        public static string IW_Triggers_WarningRelayAssignmentVolatile {
            get {
                return ResourceManager.GetString("IW_Triggers_WarningRelayAssignmentVolatile", resourceCulture);
            }
        }
        
        public static string IW_Triggers_WarningRelayAssignmentVolatileTTip {
            get {
                return ResourceManager.GetString("IW_Triggers_WarningRelayAssignmentVolatileTTip", resourceCulture);
            }
        }
        
        public static string IWBackground_None {
            get {
                return ResourceManager.GetString("IWBackground_None", resourceCulture);
            }
        }
        
        public static string IWCommunicationTestProtocol_IncompatibleSensor {
            get {
                return ResourceManager.GetString("IWCommunicationTestProtocol_IncompatibleSensor", resourceCulture);
            }
        }
        
        public static string IWConfiguration_EnableWGS {
            get {
                return ResourceManager.GetString("IWConfiguration_EnableWGS", resourceCulture);
            }
        }
        
        public static string IWConfiguration_EnableWGSTTip {
            get {
                return ResourceManager.GetString("IWConfiguration_EnableWGSTTip", resourceCulture);
            }
        }
        
        public static string IWConfiguration_ErrorText {
            get {
                return ResourceManager.GetString("IWConfiguration_ErrorText", resourceCulture);
            }
        }
        
        public static string IWConfiguration_ResetCacheHeader {
            get {
                return ResourceManager.GetString("IWConfiguration_ResetCacheHeader", resourceCulture);
            }
        }
        
        public static string IWConfiguration_ResetCacheTTip {
            get {
                return ResourceManager.GetString("IWConfiguration_ResetCacheTTip", resourceCulture);
            }
        }
        
        public static string IWConfigurationFileProvider {
            get {
                return ResourceManager.GetString("IWConfigurationFileProvider", resourceCulture);
            }
        }
        
        public static string IWConfigurationPrefixName {
            get {
                return ResourceManager.GetString("IWConfigurationPrefixName", resourceCulture);
            }
        }
        
        public static string IWConfigurationProvider {
            get {
                return ResourceManager.GetString("IWConfigurationProvider", resourceCulture);
            }
        }
        
        public static string IWConfigurationSearchFile {
            get {
                return ResourceManager.GetString("IWConfigurationSearchFile", resourceCulture);
            }
        }
        
        public static string IWConfigurationSearchGMap {
            get {
                return ResourceManager.GetString("IWConfigurationSearchGMap", resourceCulture);
            }
        }
        
        public static string IWCoverage_Recalc_Tooltip {
            get {
                return ResourceManager.GetString("IWCoverage_Recalc_Tooltip", resourceCulture);
            }
        }
        
        public static string IWFinetuning_AllOk {
            get {
                return ResourceManager.GetString("IWFinetuning_AllOk", resourceCulture);
            }
        }
        
        public static string IWFineTuning_CancelPrepare {
            get {
                return ResourceManager.GetString("IWFineTuning_CancelPrepare", resourceCulture);
            }
        }
        
        public static string IWFineTuning_ManuellBoxHeader {
            get {
                return ResourceManager.GetString("IWFineTuning_ManuellBoxHeader", resourceCulture);
            }
        }
        
        public static string IWFineTuning_PrepareSensors {
            get {
                return ResourceManager.GetString("IWFineTuning_PrepareSensors", resourceCulture);
            }
        }
        
        public static string IWFineTuning_PrepareSensorsTTip {
            get {
                return ResourceManager.GetString("IWFineTuning_PrepareSensorsTTip", resourceCulture);
            }
        }
        
        public static string IWFineTuningAcceptParForSensor {
            get {
                return ResourceManager.GetString("IWFineTuningAcceptParForSensor", resourceCulture);
            }
        }
        
        public static string IWFineTuningAcceptParForSensorTTip {
            get {
                return ResourceManager.GetString("IWFineTuningAcceptParForSensorTTip", resourceCulture);
            }
        }
        
        public static string IWFineTuningGoToSensorBtn {
            get {
                return ResourceManager.GetString("IWFineTuningGoToSensorBtn", resourceCulture);
            }
        }
        
        public static string IWFineTuningGoToSensorBtnTTip {
            get {
                return ResourceManager.GetString("IWFineTuningGoToSensorBtnTTip", resourceCulture);
            }
        }
        
        public static string IWFineTuningInfoInfoAdjustmentNotPossible {
            get {
                return ResourceManager.GetString("IWFineTuningInfoInfoAdjustmentNotPossible", resourceCulture);
            }
        }
        
        public static string IWFineTuningInfoInfoAdjustmentPossible {
            get {
                return ResourceManager.GetString("IWFineTuningInfoInfoAdjustmentPossible", resourceCulture);
            }
        }
        
        public static string IWFineTuningManualBtn {
            get {
                return ResourceManager.GetString("IWFineTuningManualBtn", resourceCulture);
            }
        }
        
        public static string IWFineTuningManualBtnTTip {
            get {
                return ResourceManager.GetString("IWFineTuningManualBtnTTip", resourceCulture);
            }
        }
        
        public static string IWFineTuningParForSensorAccepted {
            get {
                return ResourceManager.GetString("IWFineTuningParForSensorAccepted", resourceCulture);
            }
        }
        
        public static string IWFineTunning_ObjectsCounterPrefix {
            get {
                return ResourceManager.GetString("IWFineTunning_ObjectsCounterPrefix", resourceCulture);
            }
        }
    }
}
