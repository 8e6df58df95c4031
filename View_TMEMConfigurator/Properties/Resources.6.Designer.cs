namespace SmartFrame.Modules.View.TMEMConfigurator.Properties {
    public partial class Resources {
        
        public static string str_IWStatistics_Title {
            get {
                return ResourceManager.GetString("str_IWStatistics_Title", resourceCulture);
            }
        }
        
        public static string str_IWTestProtocol_AdjustingIDs {
            get {
                return ResourceManager.GetString("str_IWTestProtocol_AdjustingIDs", resourceCulture);
            }
        }
        
        public static string str_IWTestProtocol_AdjustingSerialNr {
            get {
                return ResourceManager.GetString("str_IWTestProtocol_AdjustingSerialNr", resourceCulture);
            }
        }
        
        public static string str_IWTestProtocol_ChangeIDNotAllSuccessfull {
            get {
                return ResourceManager.GetString("str_IWTestProtocol_ChangeIDNotAllSuccessfull", resourceCulture);
            }
        }
        
        public static string str_IWTestProtocol_ChangeIDsFailed {
            get {
                return ResourceManager.GetString("str_IWTestProtocol_ChangeIDsFailed", resourceCulture);
            }
        }
        
        public static string str_IWTestProtocol_ChangeIDSuccessfull {
            get {
                return ResourceManager.GetString("str_IWTestProtocol_ChangeIDSuccessfull", resourceCulture);
            }
        }
        
        public static string str_IWTestProtocol_CheckingIDs {
            get {
                return ResourceManager.GetString("str_IWTestProtocol_CheckingIDs", resourceCulture);
            }
        }
        
        public static string str_IWTestProtocol_CheckSerials {
            get {
                return ResourceManager.GetString("str_IWTestProtocol_CheckSerials", resourceCulture);
            }
        }
        
        public static string str_IWTestprotocol_DeactivateSensors {
            get {
                return ResourceManager.GetString("str_IWTestprotocol_DeactivateSensors", resourceCulture);
            }
        }
        
        public static string str_IWTestProtocol_DuplicateIDs {
            get {
                return ResourceManager.GetString("str_IWTestProtocol_DuplicateIDs", resourceCulture);
            }
        }
        
        public static string str_IWTestProtocol_ExpectedDetected {
            get {
                return ResourceManager.GetString("str_IWTestProtocol_ExpectedDetected", resourceCulture);
            }
        }
        
        public static string str_IWTestprotocol_GotoPage {
            get {
                return ResourceManager.GetString("str_IWTestprotocol_GotoPage", resourceCulture);
            }
        }
        
        public static string str_IWTestProtocol_InvalidSerial {
            get {
                return ResourceManager.GetString("str_IWTestProtocol_InvalidSerial", resourceCulture);
            }
        }
        
        public static string str_IWTestProtocol_KnownSerialWrongBus {
            get {
                return ResourceManager.GetString("str_IWTestProtocol_KnownSerialWrongBus", resourceCulture);
            }
        }
        
        public static string str_IWTestProtocol_NeedChangeID {
            get {
                return ResourceManager.GetString("str_IWTestProtocol_NeedChangeID", resourceCulture);
            }
        }
        
        public static string str_IWTestProtocol_NoActiveDevicesConfiguerd {
            get {
                return ResourceManager.GetString("str_IWTestProtocol_NoActiveDevicesConfiguerd", resourceCulture);
            }
        }
        
        public static string str_IWTestProtocol_NoChangeNecessary {
            get {
                return ResourceManager.GetString("str_IWTestProtocol_NoChangeNecessary", resourceCulture);
            }
        }
        
        public static string str_IWTestProtocol_NoNetworkSetup {
            get {
                return ResourceManager.GetString("str_IWTestProtocol_NoNetworkSetup", resourceCulture);
            }
        }
        
        public static string str_IWTestProtocol_OnlyOneSensorORTMIBAllowed {
            get {
                return ResourceManager.GetString("str_IWTestProtocol_OnlyOneSensorORTMIBAllowed", resourceCulture);
            }
        }
        
        public static string str_IWTestProtocol_PossibleReasons {
            get {
                return ResourceManager.GetString("str_IWTestProtocol_PossibleReasons", resourceCulture);
            }
        }
        
        public static string str_IWTestProtocol_PrepareChangeID {
            get {
                return ResourceManager.GetString("str_IWTestProtocol_PrepareChangeID", resourceCulture);
            }
        }
        
        public static string str_IWTestProtocol_RestartingSensors {
            get {
                return ResourceManager.GetString("str_IWTestProtocol_RestartingSensors", resourceCulture);
            }
        }
        
        public static string str_IWTestProtocol_SavingIDs {
            get {
                return ResourceManager.GetString("str_IWTestProtocol_SavingIDs", resourceCulture);
            }
        }
        
        public static string str_IWTestProtocol_SearchingForDevices {
            get {
                return ResourceManager.GetString("str_IWTestProtocol_SearchingForDevices", resourceCulture);
            }
        }
        
        public static string str_IWTestProtocol_SendIDs {
            get {
                return ResourceManager.GetString("str_IWTestProtocol_SendIDs", resourceCulture);
            }
        }
        
        public static string str_IWTestProtocol_SensorFound {
            get {
                return ResourceManager.GetString("str_IWTestProtocol_SensorFound", resourceCulture);
            }
        }
        
        public static string str_IWTestProtocol_SensorsDisconnected {
            get {
                return ResourceManager.GetString("str_IWTestProtocol_SensorsDisconnected", resourceCulture);
            }
        }
        
        public static string str_IWTestProtocol_SettingsTargetIP {
            get {
                return ResourceManager.GetString("str_IWTestProtocol_SettingsTargetIP", resourceCulture);
            }
        }
        
        public static string str_IWTestProtocol_StartChangeID {
            get {
                return ResourceManager.GetString("str_IWTestProtocol_StartChangeID", resourceCulture);
            }
        }
        
        public static string str_IWTestProtocol_StopChangeID {
            get {
                return ResourceManager.GetString("str_IWTestProtocol_StopChangeID", resourceCulture);
            }
        }
        
        public static string str_IWTestProtocol_TestingCOMPorts {
            get {
                return ResourceManager.GetString("str_IWTestProtocol_TestingCOMPorts", resourceCulture);
            }
        }
        
        public static string str_IWTestProtocol_WaitingForDevices {
            get {
                return ResourceManager.GetString("str_IWTestProtocol_WaitingForDevices", resourceCulture);
            }
        }
        
        public static string str_IWTestProtocol_WrongBandwidth {
            get {
                return ResourceManager.GetString("str_IWTestProtocol_WrongBandwidth", resourceCulture);
            }
        }
        
        public static string str_IWTestprotocol_WrongFB {
            get {
                return ResourceManager.GetString("str_IWTestprotocol_WrongFB", resourceCulture);
            }
        }
        
        public static string str_IWTestprotocol_WrongFB_DetectedInvalidConfiguration {
            get {
                return ResourceManager.GetString("str_IWTestprotocol_WrongFB_DetectedInvalidConfiguration", resourceCulture);
            }
        }
        
        public static string str_IWTestprotocol_WrongFB_DetectedInvalidFB {
            get {
                return ResourceManager.GetString("str_IWTestprotocol_WrongFB_DetectedInvalidFB", resourceCulture);
            }
        }
        
        public static string str_IWTestprotocol_WrongPower {
            get {
                return ResourceManager.GetString("str_IWTestprotocol_WrongPower", resourceCulture);
            }
        }
        
        public static string str_IWTestprotocol_WrongPower_expectedDetected {
            get {
                return ResourceManager.GetString("str_IWTestprotocol_WrongPower_expectedDetected", resourceCulture);
            }
        }
        
        public static string str_IWTestProtocol_WrongTargetIPTMIBv2 {
            get {
                return ResourceManager.GetString("str_IWTestProtocol_WrongTargetIPTMIBv2", resourceCulture);
            }
        }
        
        public static string str_IWTestProtocol_WrongUnitType {
            get {
                return ResourceManager.GetString("str_IWTestProtocol_WrongUnitType", resourceCulture);
            }
        }
        
        public static string str_IWTMIB_AddTTip {
            get {
                return ResourceManager.GetString("str_IWTMIB_AddTTip", resourceCulture);
            }
        }
        
        public static string str_IWTMIB_Subtitle {
            get {
                return ResourceManager.GetString("str_IWTMIB_Subtitle", resourceCulture);
            }
        }
        
        public static string str_IWTMIB_Title {
            get {
                return ResourceManager.GetString("str_IWTMIB_Title", resourceCulture);
            }
        }
        
        public static string str_IWTMIBCatalog_KeyText {
            get {
                return ResourceManager.GetString("str_IWTMIBCatalog_KeyText", resourceCulture);
            }
        }
        
        public static string str_IWTopology_AddDeviceTTip {
            get {
                return ResourceManager.GetString("str_IWTopology_AddDeviceTTip", resourceCulture);
            }
        }
        
        public static string str_IWTopology_AvailableSensors {
            get {
                return ResourceManager.GetString("str_IWTopology_AvailableSensors", resourceCulture);
            }
        }
        
        public static string str_IWTopology_CollisionOn {
            get {
                return ResourceManager.GetString("str_IWTopology_CollisionOn", resourceCulture);
            }
        }
        
        public static string str_IWTopology_DisconnectedTMIBPresent {
            get {
                return ResourceManager.GetString("str_IWTopology_DisconnectedTMIBPresent", resourceCulture);
            }
        }
        
        public static string str_IWTopology_NoSupportForAziElevRoll {
            get {
                return ResourceManager.GetString("str_IWTopology_NoSupportForAziElevRoll", resourceCulture);
            }
        }
        
        public static string str_IWTopology_RemoveUMRRCfromTMIB {
            get {
                return ResourceManager.GetString("str_IWTopology_RemoveUMRRCfromTMIB", resourceCulture);
            }
        }
        
        public static string str_IWTopology_SeperateDevices {
            get {
                return ResourceManager.GetString("str_IWTopology_SeperateDevices", resourceCulture);
            }
        }
        
        public static string str_IWTrigger_ExtendedConfigurationTab_TTip {
            get {
                return ResourceManager.GetString("str_IWTrigger_ExtendedConfigurationTab_TTip", resourceCulture);
            }
        }
        
        public static string str_IWTriggerPointSettings_NextFreeRelay {
            get {
                return ResourceManager.GetString("str_IWTriggerPointSettings_NextFreeRelay", resourceCulture);
            }
        }
        
        public static string str_IWTriggerPointSettings_NextRelay {
            get {
                return ResourceManager.GetString("str_IWTriggerPointSettings_NextRelay", resourceCulture);
            }
        }
        
        public static string str_IWTriggerPointSettings_SameRelay {
            get {
                return ResourceManager.GetString("str_IWTriggerPointSettings_SameRelay", resourceCulture);
            }
        }
        
        public static string str_IWTriggers_KeyText {
            get {
                return ResourceManager.GetString("str_IWTriggers_KeyText", resourceCulture);
            }
        }
        
        public static string str_IWTriggers_NotAllTriggerAssigned {
            get {
                return ResourceManager.GetString("str_IWTriggers_NotAllTriggerAssigned", resourceCulture);
            }
        }
        
        public static string str_IWTriggers_Subtitle {
            get {
                return ResourceManager.GetString("str_IWTriggers_Subtitle", resourceCulture);
            }
        }
        
        public static string str_IWTriggers_Title {
            get {
                return ResourceManager.GetString("str_IWTriggers_Title", resourceCulture);
            }
        }
        
        public static string str_IWTriggerSignalTone {
            get {
                return ResourceManager.GetString("str_IWTriggerSignalTone", resourceCulture);
            }
        }
        
        public static string str_IWZones_KeyText {
            get {
                return ResourceManager.GetString("str_IWZones_KeyText", resourceCulture);
            }
        }
        
        public static string str_IWZones_Subtitle {
            get {
                return ResourceManager.GetString("str_IWZones_Subtitle", resourceCulture);
            }
        }
        
        public static string str_IWZones_Title {
            get {
                return ResourceManager.GetString("str_IWZones_Title", resourceCulture);
            }
        }
        
        public static string str_Lane {
            get {
                return ResourceManager.GetString("str_Lane", resourceCulture);
            }
        }
        
        public static string str_LaneWrigth_CannotMoveTrigger {
            get {
                return ResourceManager.GetString("str_LaneWrigth_CannotMoveTrigger", resourceCulture);
            }
        }
        
        public static string str_LaneWrigth_InvalidDependencyStructure {
            get {
                return ResourceManager.GetString("str_LaneWrigth_InvalidDependencyStructure", resourceCulture);
            }
        }
        
        public static string str_LaneWrigth_InvalidLaneSegmentDefinition {
            get {
                return ResourceManager.GetString("str_LaneWrigth_InvalidLaneSegmentDefinition", resourceCulture);
            }
        }
        
        public static string str_LaneWrigth_Segment {
            get {
                return ResourceManager.GetString("str_LaneWrigth_Segment", resourceCulture);
            }
        }
        
        public static string str_LoadingMapData {
            get {
                return ResourceManager.GetString("str_LoadingMapData", resourceCulture);
            }
        }
        
        public static string str_logNetworkChanges {
            get {
                return ResourceManager.GetString("str_logNetworkChanges", resourceCulture);
            }
        }
        
        public static string str_Low {
            get {
                return ResourceManager.GetString("str_Low", resourceCulture);
            }
        }
        
        public static string str_MainBaudRate {
            get {
                return ResourceManager.GetString("str_MainBaudRate", resourceCulture);
            }
        }
        
        public static string str_Manual {
            get {
                return ResourceManager.GetString("str_Manual", resourceCulture);
            }
        }
        
        public static string str_ManuallySetConenctionSettings {
            get {
                return ResourceManager.GetString("str_ManuallySetConenctionSettings", resourceCulture);
            }
        }
        
        public static string str_Map {
            get {
                return ResourceManager.GetString("str_Map", resourceCulture);
            }
        }
        
        public static string str_maxNrOfPolygonsPerSensor {
            get {
                return ResourceManager.GetString("str_maxNrOfPolygonsPerSensor", resourceCulture);
            }
        }
        
        public static string str_MeasLine {
            get {
                return ResourceManager.GetString("str_MeasLine", resourceCulture);
            }
        }
        
        public static string str_MeasLine_Header_ID {
            get {
                return ResourceManager.GetString("str_MeasLine_Header_ID", resourceCulture);
            }
        }
        
        public static string str_MeasLine_Header_Position {
            get {
                return ResourceManager.GetString("str_MeasLine_Header_Position", resourceCulture);
            }
        }
        
        public static string str_MeasLine_Header_Type {
            get {
                return ResourceManager.GetString("str_MeasLine_Header_Type", resourceCulture);
            }
        }
        
        public static string str_MeasLine_Header_ZoneRangeAhead {
            get {
                return ResourceManager.GetString("str_MeasLine_Header_ZoneRangeAhead", resourceCulture);
            }
        }
        
        public static string str_MeasLine_Header_ZoneRangeBehind {
            get {
                return ResourceManager.GetString("str_MeasLine_Header_ZoneRangeBehind", resourceCulture);
            }
        }
        
        public static string str_MeasureZonePrefix {
            get {
                return ResourceManager.GetString("str_MeasureZonePrefix", resourceCulture);
            }
        }
        
        public static string str_MeasureZones {
            get {
                return ResourceManager.GetString("str_MeasureZones", resourceCulture);
            }
        }
        
        public static string str_MeasuringLines_BoxHeader {
            get {
                return ResourceManager.GetString("str_MeasuringLines_BoxHeader", resourceCulture);
            }
        }
        
        public static string str_Message {
            get {
                return ResourceManager.GetString("str_Message", resourceCulture);
            }
        }
        
        public static string str_MissmatchBtwConfigSensor {
            get {
                return ResourceManager.GetString("str_MissmatchBtwConfigSensor", resourceCulture);
            }
        }
        
        public static string str_MLineFunction {
            get {
                return ResourceManager.GetString("str_MLineFunction", resourceCulture);
            }
        }
        
        public static string str_MountingHeigth {
            get {
                return ResourceManager.GetString("str_MountingHeigth", resourceCulture);
            }
        }
        
        public static string str_MountingPositionTTip {
            get {
                return ResourceManager.GetString("str_MountingPositionTTip", resourceCulture);
            }
        }
        
        public static string str_Moxas {
            get {
                return ResourceManager.GetString("str_Moxas", resourceCulture);
            }
        }
        
        public static string str_Name {
            get {
                return ResourceManager.GetString("str_Name", resourceCulture);
            }
        }
        
        public static string str_Nearby {
            get {
                return ResourceManager.GetString("str_Nearby", resourceCulture);
            }
        }
        
        public static string str_nestledTo {
            get {
                return ResourceManager.GetString("str_nestledTo", resourceCulture);
            }
        }
        
        public static string str_NetworkSetupNeccessaryFor {
            get {
                return ResourceManager.GetString("str_NetworkSetupNeccessaryFor", resourceCulture);
            }
        }
        
        public static string str_newSensorName {
            get {
                return ResourceManager.GetString("str_newSensorName", resourceCulture);
            }
        }
        
        public static string str_NoLanesDefined {
            get {
                return ResourceManager.GetString("str_NoLanesDefined", resourceCulture);
            }
        }
        
        public static string str_NoMessagesReceivedFromDevices {
            get {
                return ResourceManager.GetString("str_NoMessagesReceivedFromDevices", resourceCulture);
            }
        }
        
        public static string str_NoRepliesReceived {
            get {
                return ResourceManager.GetString("str_NoRepliesReceived", resourceCulture);
            }
        }
        
        public static string str_NorthAbbreviation {
            get {
                return ResourceManager.GetString("str_NorthAbbreviation", resourceCulture);
            }
        }
        
        public static string str_NotActive {
            get {
                return ResourceManager.GetString("str_NotActive", resourceCulture);
            }
        }
        
        public static string str_NotAvailable {
            get {
                return ResourceManager.GetString("str_NotAvailable", resourceCulture);
            }
        }
        
        public static string str_NOTOK {
            get {
                return ResourceManager.GetString("str_NOTOK", resourceCulture);
            }
        }
        
        public static string str_ObjectClasses {
            get {
                return ResourceManager.GetString("str_ObjectClasses", resourceCulture);
            }
        }
        
        public static string str_OK {
            get {
                return ResourceManager.GetString("str_OK", resourceCulture);
            }
        }
        
        public static string str_Opacity {
            get {
                return ResourceManager.GetString("str_Opacity", resourceCulture);
            }
        }
        
        public static string str_Orientation {
            get {
                return ResourceManager.GetString("str_Orientation", resourceCulture);
            }
        }
        
        public static string str_Output {
            get {
                return ResourceManager.GetString("str_Output", resourceCulture);
            }
        }
        
        public static string str_Outputs {
            get {
                return ResourceManager.GetString("str_Outputs", resourceCulture);
            }
        }
        
        public static string str_Overlay {
            get {
                return ResourceManager.GetString("str_Overlay", resourceCulture);
            }
        }
        
        public static string str_Parameter {
            get {
                return ResourceManager.GetString("str_Parameter", resourceCulture);
            }
        }
        
        public static string str_Plan {
            get {
                return ResourceManager.GetString("str_Plan", resourceCulture);
            }
        }
        
        public static string str_PleaseWait {
            get {
                return ResourceManager.GetString("str_PleaseWait", resourceCulture);
            }
        }
        
        public static string str_Polygon {
            get {
                return ResourceManager.GetString("str_Polygon", resourceCulture);
            }
        }
        
        public static string str_PolygonElement {
            get {
                return ResourceManager.GetString("str_PolygonElement", resourceCulture);
            }
        }
        
        public static string str_PolyNotSendToSensor {
            get {
                return ResourceManager.GetString("str_PolyNotSendToSensor", resourceCulture);
            }
        }
        
        public static string str_Port {
            get {
                return ResourceManager.GetString("str_Port", resourceCulture);
            }
        }
        
        public static string str_Position {
            get {
                return ResourceManager.GetString("str_Position", resourceCulture);
            }
        }
        
        public static string str_PrefixGeograficCoordinates {
            get {
                return ResourceManager.GetString("str_PrefixGeograficCoordinates", resourceCulture);
            }
        }
        
        public static string str_PRFTTip {
            get {
                return ResourceManager.GetString("str_PRFTTip", resourceCulture);
            }
        }
        
        public static string str_QueryTMIB {
            get {
                return ResourceManager.GetString("str_QueryTMIB", resourceCulture);
            }
        }
        
        public static string str_Recedinging {
            get {
                return ResourceManager.GetString("str_Recedinging", resourceCulture);
            }
        }
        
        public static string str_Recheck {
            get {
                return ResourceManager.GetString("str_Recheck", resourceCulture);
            }
        }
        
        public static string str_ResponsesTakeTooLong {
            get {
                return ResourceManager.GetString("str_ResponsesTakeTooLong", resourceCulture);
            }
        }
        
        public static string str_RESTServer {
            get {
                return ResourceManager.GetString("str_RESTServer", resourceCulture);
            }
        }
        
        public static string str_Result {
            get {
                return ResourceManager.GetString("str_Result", resourceCulture);
            }
        }
        
        public static string str_RS485 {
            get {
                return ResourceManager.GetString("str_RS485", resourceCulture);
            }
        }
        
        public static string str_RS485BaudRateViaMoxa {
            get {
                return ResourceManager.GetString("str_RS485BaudRateViaMoxa", resourceCulture);
            }
        }
        
        public static string str_SaveParameterInDevice {
            get {
                return ResourceManager.GetString("str_SaveParameterInDevice", resourceCulture);
            }
        }
        
        public static string str_SDLC {
            get {
                return ResourceManager.GetString("str_SDLC", resourceCulture);
            }
        }
        
        public static string str_SDLC_ComHubIP {
            get {
                return ResourceManager.GetString("str_SDLC_ComHubIP", resourceCulture);
            }
        }
        
        public static string str_SDLC_Gateway {
            get {
                return ResourceManager.GetString("str_SDLC_Gateway", resourceCulture);
            }
        }
        
        public static string str_SDLC_IP {
            get {
                return ResourceManager.GetString("str_SDLC_IP", resourceCulture);
            }
        }
        
        public static string str_SDLC_Subnet {
            get {
                return ResourceManager.GetString("str_SDLC_Subnet", resourceCulture);
            }
        }
        
        public static string str_SDLCNet {
            get {
                return ResourceManager.GetString("str_SDLCNet", resourceCulture);
            }
        }
        
        public static string str_Search {
            get {
                return ResourceManager.GetString("str_Search", resourceCulture);
            }
        }
        
        public static string str_SearchingForSensorsTMIBs {
            get {
                return ResourceManager.GetString("str_SearchingForSensorsTMIBs", resourceCulture);
            }
        }
        
        public static string str_SecondsUnits {
            get {
                return ResourceManager.GetString("str_SecondsUnits", resourceCulture);
            }
        }
        
        public static string str_SelectConnectionCaption {
            get {
                return ResourceManager.GetString("str_SelectConnectionCaption", resourceCulture);
            }
        }
        
        public static string str_Selected {
            get {
                return ResourceManager.GetString("str_Selected", resourceCulture);
            }
        }
        
        public static string str_SelectZoneAndCreateOutput {
            get {
                return ResourceManager.GetString("str_SelectZoneAndCreateOutput", resourceCulture);
            }
        }
        
        public static string str_Send {
            get {
                return ResourceManager.GetString("str_Send", resourceCulture);
            }
        }
        
        public static string str_SendBatch {
            get {
                return ResourceManager.GetString("str_SendBatch", resourceCulture);
            }
        }
        
        public static string str_Sensor {
            get {
                return ResourceManager.GetString("str_Sensor", resourceCulture);
            }
        }
        
        public static string str_SensorElement {
            get {
                return ResourceManager.GetString("str_SensorElement", resourceCulture);
            }
        }
        
        public static string str_SensorFlags {
            get {
                return ResourceManager.GetString("str_SensorFlags", resourceCulture);
            }
        }
        
        public static string str_SensorID_Prefix {
            get {
                return ResourceManager.GetString("str_SensorID_Prefix", resourceCulture);
            }
        }
        
        public static string str_Sensors {
            get {
                return ResourceManager.GetString("str_Sensors", resourceCulture);
            }
        }
        
        public static string str_SensorSupportNrPolyAndPoints {
            get {
                return ResourceManager.GetString("str_SensorSupportNrPolyAndPoints", resourceCulture);
            }
        }
        
        public static string str_Seperator {
            get {
                return ResourceManager.GetString("str_Seperator", resourceCulture);
            }
        }
        
        public static string str_Serial {
            get {
                return ResourceManager.GetString("str_Serial", resourceCulture);
            }
        }
        
        public static string str_SerialNotSetFor {
            get {
                return ResourceManager.GetString("str_SerialNotSetFor", resourceCulture);
            }
        }
        
        public static string str_SerialNumber {
            get {
                return ResourceManager.GetString("str_SerialNumber", resourceCulture);
            }
        }
        
        public static string str_SerialNumberShort {
            get {
                return ResourceManager.GetString("str_SerialNumberShort", resourceCulture);
            }
        }
        
        public static string str_Server {
            get {
                return ResourceManager.GetString("str_Server", resourceCulture);
            }
        }
        
        public static string str_ServerModeNotSupportedFor {
            get {
                return ResourceManager.GetString("str_ServerModeNotSupportedFor", resourceCulture);
            }
        }
        
        public static string str_SET_NameOfFiles {
            get {
                return ResourceManager.GetString("str_SET_NameOfFiles", resourceCulture);
            }
        }
        
        public static string str_SetToForTrigger {
            get {
                return ResourceManager.GetString("str_SetToForTrigger", resourceCulture);
            }
        }
        
        public static string str_ShowHelp_VideoFileNotFound {
            get {
                return ResourceManager.GetString("str_ShowHelp_VideoFileNotFound", resourceCulture);
            }
        }
        
        public static string str_SMSEthernet {
            get {
                return ResourceManager.GetString("str_SMSEthernet", resourceCulture);
            }
        }
        
        public static string str_SMVersion {
            get {
                return ResourceManager.GetString("str_SMVersion", resourceCulture);
            }
        }
        
        public static string str_SortBy {
            get {
                return ResourceManager.GetString("str_SortBy", resourceCulture);
            }
        }
        
        public static string str_SouthAbbreviation {
            get {
                return ResourceManager.GetString("str_SouthAbbreviation", resourceCulture);
            }
        }
        
        public static string str_Speed {
            get {
                return ResourceManager.GetString("str_Speed", resourceCulture);
            }
        }
        
        public static string str_State {
            get {
                return ResourceManager.GetString("str_State", resourceCulture);
            }
        }
        
        public static string str_staticIP_dublicateIP {
            get {
                return ResourceManager.GetString("str_staticIP_dublicateIP", resourceCulture);
            }
        }
        
        public static string str_StaticIP_Header {
            get {
                return ResourceManager.GetString("str_StaticIP_Header", resourceCulture);
            }
        }
        
        public static string str_StaticIP_ON_OFF {
            get {
                return ResourceManager.GetString("str_StaticIP_ON_OFF", resourceCulture);
            }
        }
        
        public static string str_Statistics {
            get {
                return ResourceManager.GetString("str_Statistics", resourceCulture);
            }
        }
        
        public static string str_StatisticsElement {
            get {
                return ResourceManager.GetString("str_StatisticsElement", resourceCulture);
            }
        }
        
        public static string str_Suggested {
            get {
                return ResourceManager.GetString("str_Suggested", resourceCulture);
            }
        }
        
        public static string str_SuspendUndesiredConnection {
            get {
                return ResourceManager.GetString("str_SuspendUndesiredConnection", resourceCulture);
            }
        }
        
        public static string str_TargetIPAddress {
            get {
                return ResourceManager.GetString("str_TargetIPAddress", resourceCulture);
            }
        }
        
        public static string str_TestBandwidthNotMatch {
            get {
                return ResourceManager.GetString("str_TestBandwidthNotMatch", resourceCulture);
            }
        }
        
        public static string str_TestBandwidthUnknown {
            get {
                return ResourceManager.GetString("str_TestBandwidthUnknown", resourceCulture);
            }
        }
        
        public static string str_TISF_ConvertExceedMaxNrSensors {
            get {
                return ResourceManager.GetString("str_TISF_ConvertExceedMaxNrSensors", resourceCulture);
            }
        }
        
        public static string str_TISF_ConvertExceedMaxNrTMIBs {
            get {
                return ResourceManager.GetString("str_TISF_ConvertExceedMaxNrTMIBs", resourceCulture);
            }
        }
        
        public static string str_TISF_NameOfFiles {
            get {
                return ResourceManager.GetString("str_TISF_NameOfFiles", resourceCulture);
            }
        }
        
        public static string str_TMIB {
            get {
                return ResourceManager.GetString("str_TMIB", resourceCulture);
            }
        }
        
        public static string str_TMIB_SelectSensors {
            get {
                return ResourceManager.GetString("str_TMIB_SelectSensors", resourceCulture);
            }
        }
        
        public static string str_TMIBFlags {
            get {
                return ResourceManager.GetString("str_TMIBFlags", resourceCulture);
            }
        }
        
        public static string str_TMIBPopup_Loop {
            get {
                return ResourceManager.GetString("str_TMIBPopup_Loop", resourceCulture);
            }
        }
        
        public static string str_TMIBs {
            get {
                return ResourceManager.GetString("str_TMIBs", resourceCulture);
            }
        }
        
        public static string str_TMIBsMoxas {
            get {
                return ResourceManager.GetString("str_TMIBsMoxas", resourceCulture);
            }
        }
        
        public static string str_TooManySensorsDetected {
            get {
                return ResourceManager.GetString("str_TooManySensorsDetected", resourceCulture);
            }
        }
        
        public static string str_TooManyTMIBsDetected {
            get {
                return ResourceManager.GetString("str_TooManyTMIBsDetected", resourceCulture);
            }
        }
        
        public static string str_TopologyDevice_RemoveDeviceTTip {
            get {
                return ResourceManager.GetString("str_TopologyDevice_RemoveDeviceTTip", resourceCulture);
            }
        }
        
        public static string str_Tracking {
            get {
                return ResourceManager.GetString("str_Tracking", resourceCulture);
            }
        }
        
        public static string str_TrafficType {
            get {
                return ResourceManager.GetString("str_TrafficType", resourceCulture);
            }
        }
        
        public static string str_TransmitterPower {
            get {
                return ResourceManager.GetString("str_TransmitterPower", resourceCulture);
            }
        }
        
        public static string str_Trigger {
            get {
                return ResourceManager.GetString("str_Trigger", resourceCulture);
            }
        }
        
        public static string str_TriggerElement {
            get {
                return ResourceManager.GetString("str_TriggerElement", resourceCulture);
            }
        }
        
        public static string str_TurnDown {
            get {
                return ResourceManager.GetString("str_TurnDown", resourceCulture);
            }
        }
        
        public static string str_TurnLeft {
            get {
                return ResourceManager.GetString("str_TurnLeft", resourceCulture);
            }
        }
        
        public static string str_TurnRight {
            get {
                return ResourceManager.GetString("str_TurnRight", resourceCulture);
            }
        }
        
        public static string str_TurnUp {
            get {
                return ResourceManager.GetString("str_TurnUp", resourceCulture);
            }
        }
        
        public static string str_TWAncillaryCatalog_KeyText {
            get {
                return ResourceManager.GetString("str_TWAncillaryCatalog_KeyText", resourceCulture);
            }
        }
        
        public static string str_twATXVer_Key {
            get {
                return ResourceManager.GetString("str_twATXVer_Key", resourceCulture);
            }
        }
        
        public static string str_TWCommunication_BackToTMIB {
            get {
                return ResourceManager.GetString("str_TWCommunication_BackToTMIB", resourceCulture);
            }
        }
        
        public static string str_TWCommunication_BaudRatesTTip {
            get {
                return ResourceManager.GetString("str_TWCommunication_BaudRatesTTip", resourceCulture);
            }
        }
        
        public static string str_TWCommunication_cbCOMPortTTip {
            get {
                return ResourceManager.GetString("str_TWCommunication_cbCOMPortTTip", resourceCulture);
            }
        }
        
        public static string str_TWCommunication_DeleteMappingTTip {
            get {
                return ResourceManager.GetString("str_TWCommunication_DeleteMappingTTip", resourceCulture);
            }
        }
        
        public static string str_TWCommunication_HeaderCOMPortSettings {
            get {
                return ResourceManager.GetString("str_TWCommunication_HeaderCOMPortSettings", resourceCulture);
            }
        }
        
        public static string str_TWCommunication_Key {
            get {
                return ResourceManager.GetString("str_TWCommunication_Key", resourceCulture);
            }
        }
        
        public static string str_TWCommunication_ShowAllCOMPorts {
            get {
                return ResourceManager.GetString("str_TWCommunication_ShowAllCOMPorts", resourceCulture);
            }
        }
        
        public static string str_TWCommunication_Subtitle {
            get {
                return ResourceManager.GetString("str_TWCommunication_Subtitle", resourceCulture);
            }
        }
    }
}
