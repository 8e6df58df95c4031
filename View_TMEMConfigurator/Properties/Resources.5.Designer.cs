namespace SmartFrame.Modules.View.TMEMConfigurator.Properties {
    public partial class Resources {
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IW_WM_NewEnforcement_Key {
            get {
                return ResourceManager.GetString("str_IW_WM_NewEnforcement_Key", resourceCulture);
            }
        }
        
        public static string str_IW_WM_NewSEM_dscr {
            get {
                return ResourceManager.GetString("str_IW_WM_NewSEM_dscr", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IW_WM_NewSEM_Key {
            get {
                return ResourceManager.GetString("str_IW_WM_NewSEM_Key", resourceCulture);
            }
        }
        
        public static string str_IW_WM_Select_dscr {
            get {
                return ResourceManager.GetString("str_IW_WM_Select_dscr", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IW_WM_Select_Key {
            get {
                return ResourceManager.GetString("str_IW_WM_Select_Key", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWBackground_KeyText {
            get {
                return ResourceManager.GetString("str_IWBackground_KeyText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die general information in English ähnelt.
        /// </summary>
        public static string str_IWBackground_Subtitle {
            get {
                return ResourceManager.GetString("str_IWBackground_Subtitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Allgemeine Informationen in English ähnelt.
        /// </summary>
        public static string str_IWBackground_Title {
            get {
                return ResourceManager.GetString("str_IWBackground_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Es konnte keine Liste aller Wizard Seiten erstellt werden. in English ähnelt.
        /// </summary>
        public static string str_IWCatalog_ErrorInitWizard {
            get {
                return ResourceManager.GetString("str_IWCatalog_ErrorInitWizard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWCCheckList_KeyText {
            get {
                return ResourceManager.GetString("str_IWCCheckList_KeyText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Checklist for the assembly ähnelt.
        /// </summary>
        public static string str_IWCCheckList_Subtitle {
            get {
                return ResourceManager.GetString("str_IWCCheckList_Subtitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Checklist für die Montage ähnelt.
        /// </summary>
        public static string str_IWCCheckList_Title {
            get {
                return ResourceManager.GetString("str_IWCCheckList_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Here you can find detailed information about the installation of DTM-MAX. Please prepare all parameters and take them with you when installing the system to facilitate the installation. ähnelt.
        /// </summary>
        public static string str_IWCheckList_List {
            get {
                return ResourceManager.GetString("str_IWCheckList_List", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Instructions how to wire the strands of the DTM-MAX-cable ähnelt.
        /// </summary>
        public static string str_IWCheckList_Wiring {
            get {
                return ResourceManager.GetString("str_IWCheckList_Wiring", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWCommunicationCatalog_KeyText {
            get {
                return ResourceManager.GetString("str_IWCommunicationCatalog_KeyText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWConfiguration_KeyText {
            get {
                return ResourceManager.GetString("str_IWConfiguration_KeyText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Detect all sensors in range ähnelt.
        /// </summary>
        public static string str_IWConfiguration_Subtitle {
            get {
                return ResourceManager.GetString("str_IWConfiguration_Subtitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die CAN Sensorkonfiguration in English ähnelt.
        /// </summary>
        public static string str_IWConfiguration_Title {
            get {
                return ResourceManager.GetString("str_IWConfiguration_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWConfigurationCatalog_KeyText {
            get {
                return ResourceManager.GetString("str_IWConfigurationCatalog_KeyText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWConfirmationCatalog_KeyText {
            get {
                return ResourceManager.GetString("str_IWConfirmationCatalog_KeyText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWCoverage_KeyText {
            get {
                return ResourceManager.GetString("str_IWCoverage_KeyText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die General information about the detected traffic in English ähnelt.
        /// </summary>
        public static string str_IWCoverage_Subtitle {
            get {
                return ResourceManager.GetString("str_IWCoverage_Subtitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Service in English ähnelt.
        /// </summary>
        public static string str_IWCoverage_Title {
            get {
                return ResourceManager.GetString("str_IWCoverage_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWCTest_KeyText {
            get {
                return ResourceManager.GetString("str_IWCTest_KeyText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die general information in English ähnelt.
        /// </summary>
        public static string str_IWCTest_Subtitle {
            get {
                return ResourceManager.GetString("str_IWCTest_Subtitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die CAN-Test in English ähnelt.
        /// </summary>
        public static string str_IWCTest_Title {
            get {
                return ResourceManager.GetString("str_IWCTest_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWCTopology_KeyText {
            get {
                return ResourceManager.GetString("str_IWCTopology_KeyText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Check connections and register sensors ähnelt.
        /// </summary>
        public static string str_IWCTopology_Subtitle {
            get {
                return ResourceManager.GetString("str_IWCTopology_Subtitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die CAN Topologie in English ähnelt.
        /// </summary>
        public static string str_IWCTopology_Title {
            get {
                return ResourceManager.GetString("str_IWCTopology_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Accept orientation ähnelt.
        /// </summary>
        public static string str_IWFineTuning_AcceptOrientation {
            get {
                return ResourceManager.GetString("str_IWFineTuning_AcceptOrientation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die accepts the orientation and width of the beams, if all sensors are aligned as planned. The function is related to the parameters for the calibration. ähnelt.
        /// </summary>
        public static string str_IWFineTuning_AcceptOrientationTTip {
            get {
                return ResourceManager.GetString("str_IWFineTuning_AcceptOrientationTTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Manual validation ähnelt.
        /// </summary>
        public static string str_IWFineTuning_CheckManual {
            get {
                return ResourceManager.GetString("str_IWFineTuning_CheckManual", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die activates the manual check of the tracking. The function is related to the parameters for the calibration. ähnelt.
        /// </summary>
        public static string str_IWFineTuning_CheckManualTTip {
            get {
                return ResourceManager.GetString("str_IWFineTuning_CheckManualTTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die [all sensors completely covered] ähnelt.
        /// </summary>
        public static string str_IWFineTuning_CoverageTestOK {
            get {
                return ResourceManager.GetString("str_IWFineTuning_CoverageTestOK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Difference to plan ähnelt.
        /// </summary>
        public static string str_IWFineTuning_DifferenceDetailsHeader {
            get {
                return ResourceManager.GetString("str_IWFineTuning_DifferenceDetailsHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWFineTuning_ErrorPlanCheck {
            get {
                return ResourceManager.GetString("str_IWFineTuning_ErrorPlanCheck", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Manual adjustment ähnelt.
        /// </summary>
        public static string str_IWFineTuning_ManualAdjustment {
            get {
                return ResourceManager.GetString("str_IWFineTuning_ManualAdjustment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die activates the manual adjustment of the orientation and width of the beams. The function is related to the parameters for the calibration. ähnelt.
        /// </summary>
        public static string str_IWFineTuning_ManualAdjustmentTTip {
            get {
                return ResourceManager.GetString("str_IWFineTuning_ManualAdjustmentTTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Reset planned values ähnelt.
        /// </summary>
        public static string str_IWFineTuning_ResetPlanValues {
            get {
                return ResourceManager.GetString("str_IWFineTuning_ResetPlanValues", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Resets the suggested corrections according to the planning. The function is related to the parameters for the calibration. ähnelt.
        /// </summary>
        public static string str_IWFineTuning_ResetPlanValuesTTip {
            get {
                return ResourceManager.GetString("str_IWFineTuning_ResetPlanValuesTTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die resets the entered parameters for the sensor. ähnelt.
        /// </summary>
        public static string str_IWFineTuning_ResetSensorTTip {
            get {
                return ResourceManager.GetString("str_IWFineTuning_ResetSensorTTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Save calibration parameters ähnelt.
        /// </summary>
        public static string str_IWFineTuning_SaveData {
            get {
                return ResourceManager.GetString("str_IWFineTuning_SaveData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die saving the calibration parameters failed. ähnelt.
        /// </summary>
        public static string str_IWFineTuning_SaveDataFailed {
            get {
                return ResourceManager.GetString("str_IWFineTuning_SaveDataFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die calibration parameters were saved. ähnelt.
        /// </summary>
        public static string str_IWFineTuning_SaveDataOK {
            get {
                return ResourceManager.GetString("str_IWFineTuning_SaveDataOK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die saves the calibration parameters in the sensor. The parameters are used after the next recording as starting point for the automatic calibration. ähnelt.
        /// </summary>
        public static string str_IWFineTuning_SaveDataTTip {
            get {
                return ResourceManager.GetString("str_IWFineTuning_SaveDataTTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die saves the result of the manual calibration and sends them to the backend. The parameters are used after the next recording as starting point for the automatic calibration. ähnelt.
        /// </summary>
        public static string str_IWFineTuning_SendResultsTTip {
            get {
                return ResourceManager.GetString("str_IWFineTuning_SendResultsTTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWIntroduction_Action {
            get {
                return ResourceManager.GetString("str_IWIntroduction_Action", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWIntroduction_KeyText {
            get {
                return ResourceManager.GetString("str_IWIntroduction_KeyText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Preface ähnelt.
        /// </summary>
        public static string str_IWIntroduction_Preface {
            get {
                return ResourceManager.GetString("str_IWIntroduction_Preface", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die welcome to the TMEM configurator ähnelt.
        /// </summary>
        public static string str_IWIntroduction_Subtitle {
            get {
                return ResourceManager.GetString("str_IWIntroduction_Subtitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Introduction ähnelt.
        /// </summary>
        public static string str_IWIntroduction_Title {
            get {
                return ResourceManager.GetString("str_IWIntroduction_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Welcome in English ähnelt.
        /// </summary>
        public static string str_IWIntroduction_Welcome {
            get {
                return ResourceManager.GetString("str_IWIntroduction_Welcome", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWIntroductionCatalog_KeyText {
            get {
                return ResourceManager.GetString("str_IWIntroductionCatalog_KeyText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die ServerConfigurationData. ähnelt.
        /// </summary>
        public static string str_IWIntroductionInfo_KeyText {
            get {
                return ResourceManager.GetString("str_IWIntroductionInfo_KeyText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWIntroductionInfo_Subtitle {
            get {
                return ResourceManager.GetString("str_IWIntroductionInfo_Subtitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Backend Configuration in English ähnelt.
        /// </summary>
        public static string str_IWIntroductionInfo_Title {
            get {
                return ResourceManager.GetString("str_IWIntroductionInfo_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die TMEM-Configurator Wizard ähnelt.
        /// </summary>
        public static string str_IWizard_Title {
            get {
                return ResourceManager.GetString("str_IWizard_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWLanesZones_KeyText {
            get {
                return ResourceManager.GetString("str_IWLanesZones_KeyText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die No answer from backend server. ähnelt.
        /// </summary>
        public static string str_IWLanesZones_ResetTrackingFailed {
            get {
                return ResourceManager.GetString("str_IWLanesZones_ResetTrackingFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die define the lanes and tracking zones in the system in English ähnelt.
        /// </summary>
        public static string str_IWLanesZones_Subtitle {
            get {
                return ResourceManager.GetString("str_IWLanesZones_Subtitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Fahrspuren und Tracking-Zonen in English ähnelt.
        /// </summary>
        public static string str_IWLanesZones_Title {
            get {
                return ResourceManager.GetString("str_IWLanesZones_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWMADataRecording_KeyText {
            get {
                return ResourceManager.GetString("str_IWMADataRecording_KeyText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Information for the data recording and the calibration in English ähnelt.
        /// </summary>
        public static string str_IWMADataRecording_Subtitle {
            get {
                return ResourceManager.GetString("str_IWMADataRecording_Subtitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die data recording / calibration in English ähnelt.
        /// </summary>
        public static string str_IWMADataRecording_Title {
            get {
                return ResourceManager.GetString("str_IWMADataRecording_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Cancel ähnelt.
        /// </summary>
        public static string str_IWMAss_CancelCalibration {
            get {
                return ResourceManager.GetString("str_IWMAss_CancelCalibration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Communicating with Backserver ähnelt.
        /// </summary>
        public static string str_IWMAss_Communication {
            get {
                return ResourceManager.GetString("str_IWMAss_Communication", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Fill out information. für den Datarecording ähnelt.
        /// </summary>
        public static string str_IWMAss_Datarecording_FillInInformation {
            get {
                return ResourceManager.GetString("str_IWMAss_Datarecording_FillInInformation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Elevation und Montagehöhe ähnelt.
        /// </summary>
        public static string str_IWMass_Finetuning_ElevationAndHeight {
            get {
                return ResourceManager.GetString("str_IWMass_Finetuning_ElevationAndHeight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Azimuth/Seitenwinkel ähnelt.
        /// </summary>
        public static string str_IWMass_HoriOri {
            get {
                return ResourceManager.GetString("str_IWMass_HoriOri", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Azimuth/Seitenwinkel [°] ähnelt.
        /// </summary>
        public static string str_IWMass_HoriOri_withUnit {
            get {
                return ResourceManager.GetString("str_IWMass_HoriOri_withUnit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWMAss_initCompassCal {
            get {
                return ResourceManager.GetString("str_IWMAss_initCompassCal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWMAssCalCompass {
            get {
                return ResourceManager.GetString("str_IWMAssCalCompass", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWMAssCompassCalibration_Key {
            get {
                return ResourceManager.GetString("str_IWMAssCompassCalibration_Key", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die start the compass calibration. ähnelt.
        /// </summary>
        public static string str_IWMAssCompassCalibration_Subtitle {
            get {
                return ResourceManager.GetString("str_IWMAssCompassCalibration_Subtitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Compass calibration in English ähnelt.
        /// </summary>
        public static string str_IWMAssCompassCalibration_Title {
            get {
                return ResourceManager.GetString("str_IWMAssCompassCalibration_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Compass not calibrated ähnelt.
        /// </summary>
        public static string str_IWMassCompassNotCalibrated {
            get {
                return ResourceManager.GetString("str_IWMassCompassNotCalibrated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sensors are active. However no lane assignments have been made yet or no groups for the tuning have been made yet. ähnelt.
        /// </summary>
        public static string str_IWMAssCompleteInstallation_AllAliveNoVerification {
            get {
                return ResourceManager.GetString("str_IWMAssCompleteInstallation_AllAliveNoVerification", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die All sensors are assigned. ähnelt.
        /// </summary>
        public static string str_IWMAssCompleteInstallation_AllSensors {
            get {
                return ResourceManager.GetString("str_IWMAssCompleteInstallation_AllSensors", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die There are sensors assigned to auxiliary lanes, but no lane assignments have been made for the sensors. Make sure that all sensors are assigned to the correct lanes. ähnelt.
        /// </summary>
        public static string str_IWMAssCompleteInstallation_AssignedAuxLanes {
            get {
                return ResourceManager.GetString("str_IWMAssCompleteInstallation_AssignedAuxLanes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die There are sensors assigned to the lanes, but no group for the tuning or a group definition for only one sensor. Make sure that a sensor group has been defined for all sensors to be controlled. ähnelt.
        /// </summary>
        public static string str_IWMAssCompleteInstallation_AssignedLanes {
            get {
                return ResourceManager.GetString("str_IWMAssCompleteInstallation_AssignedLanes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The configuration has been activated. ähnelt.
        /// </summary>
        public static string str_IWMAssCompleteInstallation_BatchActive {
            get {
                return ResourceManager.GetString("str_IWMAssCompleteInstallation_BatchActive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The configuration was canceled by the user. ähnelt.
        /// </summary>
        public static string str_IWMAssCompleteInstallation_BatchCancled {
            get {
                return ResourceManager.GetString("str_IWMAssCompleteInstallation_BatchCancled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The configuration could not be activated. Please check the communication to server. ähnelt.
        /// </summary>
        public static string str_IWMAssCompleteInstallation_BatchFailed {
            get {
                return ResourceManager.GetString("str_IWMAssCompleteInstallation_BatchFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The configuration could not be activated, a sensorcheck was not successful. ähnelt.
        /// </summary>
        public static string str_IWMAssCompleteInstallation_BatchFailedCheck {
            get {
                return ResourceManager.GetString("str_IWMAssCompleteInstallation_BatchFailedCheck", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The configuration could not be activated, a sensorcheck was not successful. Determine the cause of the error: ähnelt.
        /// </summary>
        public static string str_IWMAssCompleteInstallation_BatchFailedCheckEx {
            get {
                return ResourceManager.GetString("str_IWMAssCompleteInstallation_BatchFailedCheckEx", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The configuration could not be activated, the device does not run RTC. ähnelt.
        /// </summary>
        public static string str_IWMAssCompleteInstallation_BatchFailedRTC {
            get {
                return ResourceManager.GetString("str_IWMAssCompleteInstallation_BatchFailedRTC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The configuration could not be activated, the sensor tracking is deactivated. ähnelt.
        /// </summary>
        public static string str_IWMAssCompleteInstallation_BatchFailedTracking {
            get {
                return ResourceManager.GetString("str_IWMAssCompleteInstallation_BatchFailedTracking", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The selected sensors were configured. ähnelt.
        /// </summary>
        public static string str_IWMAssCompleteInstallation_BatchSuccessfull {
            get {
                return ResourceManager.GetString("str_IWMAssCompleteInstallation_BatchSuccessfull", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWMAssCompleteInstallation_CheckConnection {
            get {
                return ResourceManager.GetString("str_IWMAssCompleteInstallation_CheckConnection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWMAssCompleteInstallation_CommunicationError {
            get {
                return ResourceManager.GetString("str_IWMAssCompleteInstallation_CommunicationError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Configure polygons ähnelt.
        /// </summary>
        public static string str_IWMAssCompleteInstallation_ConfigPolygons {
            get {
                return ResourceManager.GetString("str_IWMAssCompleteInstallation_ConfigPolygons", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The connection status of a sensor has changed. The sensor configuration has been canceled at this point. ähnelt.
        /// </summary>
        public static string str_IWMAssCompleteInstallation_ConnectionStatusChanged {
            get {
                return ResourceManager.GetString("str_IWMAssCompleteInstallation_ConnectionStatusChanged", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Due to various settings, the devices are not connected in the backend at the moment. The configuration cannot continue, please reconnect the devices and retry. ähnelt.
        /// </summary>
        public static string str_IWMAssCompleteInstallation_DevicesNotConnected {
            get {
                return ResourceManager.GetString("str_IWMAssCompleteInstallation_DevicesNotConnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die SensorChecks were not performed or no appropriate calibration data were available. ähnelt.
        /// </summary>
        public static string str_IWMAssCompleteInstallation_FinetuningNeccessary {
            get {
                return ResourceManager.GetString("str_IWMAssCompleteInstallation_FinetuningNeccessary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Hint! ähnelt.
        /// </summary>
        public static string str_IWMAssCompleteInstallation_Hint {
            get {
                return ResourceManager.GetString("str_IWMAssCompleteInstallation_Hint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWMAssCompleteInstallation_Key {
            get {
                return ResourceManager.GetString("str_IWMAssCompleteInstallation_Key", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die No device is connected. Check connection. ähnelt.
        /// </summary>
        public static string str_IWMAssCompleteInstallation_NoDeviceConnected {
            get {
                return ResourceManager.GetString("str_IWMAssCompleteInstallation_NoDeviceConnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die preparing to send ähnelt.
        /// </summary>
        public static string str_IWMAssCompleteInstallation_PreparingSending {
            get {
                return ResourceManager.GetString("str_IWMAssCompleteInstallation_PreparingSending", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWMAssCompleteInstallation_ReactivatingTrackingFailed {
            get {
                return ResourceManager.GetString("str_IWMAssCompleteInstallation_ReactivatingTrackingFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die resetting sensors ist ähnelt.
        /// </summary>
        public static string str_IWMAssCompleteInstallation_ResetSensor {
            get {
                return ResourceManager.GetString("str_IWMAssCompleteInstallation_ResetSensor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die resetting TMIBs ähnelt.
        /// </summary>
        public static string str_IWMAssCompleteInstallation_ResetTMIB {
            get {
                return ResourceManager.GetString("str_IWMAssCompleteInstallation_ResetTMIB", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die sending parameters ähnelt.
        /// </summary>
        public static string str_IWMAssCompleteInstallation_SendingParameters {
            get {
                return ResourceManager.GetString("str_IWMAssCompleteInstallation_SendingParameters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Send Values ähnelt.
        /// </summary>
        public static string str_IWMAssCompleteInstallation_SendValues {
            get {
                return ResourceManager.GetString("str_IWMAssCompleteInstallation_SendValues", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die A sensor reported an error while applying the configuration parameters to the sensor. Please check sensor installation, cabling and device status. ähnelt.
        /// </summary>
        public static string str_IWMAssCompleteInstallation_SensorSendError {
            get {
                return ResourceManager.GetString("str_IWMAssCompleteInstallation_SensorSendError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWMAssCompleteInstallation_Subtitle {
            get {
                return ResourceManager.GetString("str_IWMAssCompleteInstallation_Subtitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Complete Configuration in English ähnelt.
        /// </summary>
        public static string str_IWMAssCompleteInstallation_Title {
            get {
                return ResourceManager.GetString("str_IWMAssCompleteInstallation_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWMAssCompleteInstallation_TMIBsAreReady {
            get {
                return ResourceManager.GetString("str_IWMAssCompleteInstallation_TMIBsAreReady", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die the TMIB needed some time of the last configurations. This operation can take up to 2 minutes. Please wait. ähnelt.
        /// </summary>
        public static string str_IWMAssCompleteInstallation_TMIBsNeedSomeTime {
            get {
                return ResourceManager.GetString("str_IWMAssCompleteInstallation_TMIBsNeedSomeTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die There are sensors in the installation that have not been assigned to a lane and main lane or auxiliary lane. Make sure that they are assigned the correct lane. ähnelt.
        /// </summary>
        public static string str_IWMAssCompleteInstallation_UnassingnedLanes {
            get {
                return ResourceManager.GetString("str_IWMAssCompleteInstallation_UnassingnedLanes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The user has no rights to start a data recording. Please ask an administrator to log in or to give the required roles to the present user. The camera can be configured but not recorded. ähnelt.
        /// </summary>
        public static string str_IWMAssDataRecording_Forerun {
            get {
                return ResourceManager.GetString("str_IWMAssDataRecording_Forerun", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die We cannot verify that the lane layout is correct. Please mask part of some lanes and/or drive over the lanes to verify. ähnelt.
        /// </summary>
        public static string str_IWMAssDataRecording_SkipCheck {
            get {
                return ResourceManager.GetString("str_IWMAssDataRecording_SkipCheck", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die It is not possible to change the validation to manual during the recording. Wait for the end of the recording to change it. ähnelt.
        /// </summary>
        public static string str_IWMAssFinetuning_CancelCheck {
            get {
                return ResourceManager.GetString("str_IWMAssFinetuning_CancelCheck", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Due to low traffic, the collected data cannot be used for automatic validation. It is not possible to change the validation to manual during the recording. Wait for the end of the recording to change it. ähnelt.
        /// </summary>
        public static string str_IWMAssFinetuning_CancelCheckLowTraffic {
            get {
                return ResourceManager.GetString("str_IWMAssFinetuning_CancelCheckLowTraffic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die There are still TMIBs without a TMIB-ID! ähnelt.
        /// </summary>
        public static string str_IWMASSFinetuning_ChangeTMIBids {
            get {
                return ResourceManager.GetString("str_IWMASSFinetuning_ChangeTMIBids", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWMAssFinetuning_CheckCancelled {
            get {
                return ResourceManager.GetString("str_IWMAssFinetuning_CheckCancelled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWMAssFinetuning_CheckDone {
            get {
                return ResourceManager.GetString("str_IWMAssFinetuning_CheckDone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWMAssFinetuning_CheckOrientation {
            get {
                return ResourceManager.GetString("str_IWMAssFinetuning_CheckOrientation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWMAssFinetuning_EvaluatingObjects {
            get {
                return ResourceManager.GetString("str_IWMAssFinetuning_EvaluatingObjects", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Note ähnelt.
        /// </summary>
        public static string str_IWMAssFinetuning_Hint {
            get {
                return ResourceManager.GetString("str_IWMAssFinetuning_Hint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die data collection for the checks ist stopped & all needed objects has been collected. Evaluating objects, please wait ... ähnelt.
        /// </summary>
        public static string str_IWMAssFinetuning_Insufficient {
            get {
                return ResourceManager.GetString("str_IWMAssFinetuning_Insufficient", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Note ähnelt.
        /// </summary>
        public static string str_IWMAssFinetuning_LowTrafficCaption {
            get {
                return ResourceManager.GetString("str_IWMAssFinetuning_LowTrafficCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWMAssFinetuning_NoData {
            get {
                return ResourceManager.GetString("str_IWMAssFinetuning_NoData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Objects detected ähnelt.
        /// </summary>
        public static string str_IWMAssFinetuning_ObjectsDetected {
            get {
                return ResourceManager.GetString("str_IWMAssFinetuning_ObjectsDetected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Objekts needed ähnelt.
        /// </summary>
        public static string str_IWMAssFinetuning_ObjectsNeeded {
            get {
                return ResourceManager.GetString("str_IWMAssFinetuning_ObjectsNeeded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Keep current suggested values, ignore plan check ähnelt.
        /// </summary>
        public static string str_IWMAssFinetuning_OverridePlan {
            get {
                return ResourceManager.GetString("str_IWMAssFinetuning_OverridePlan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die If this checkbox is checked, the planning that was created in the planning tool is ignored and the suggested values are applied to the sensor. These values are controlled at a later point by an automated check of the planning. ähnelt.
        /// </summary>
        public static string str_IWMAssFinetuning_OverridePlanTTip {
            get {
                return ResourceManager.GetString("str_IWMAssFinetuning_OverridePlanTTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die preparing sensors for calibration ähnelt.
        /// </summary>
        public static string str_IWMAssFinetuning_PreparingSensors {
            get {
                return ResourceManager.GetString("str_IWMAssFinetuning_PreparingSensors", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWMAssFinetuning_RecordingStarted {
            get {
                return ResourceManager.GetString("str_IWMAssFinetuning_RecordingStarted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWMAssFinetuning_SendResults {
            get {
                return ResourceManager.GetString("str_IWMAssFinetuning_SendResults", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWMAssFinetuning_SendResultsSM {
            get {
                return ResourceManager.GetString("str_IWMAssFinetuning_SendResultsSM", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWMAssFinetuning_SendResultsSuccessfull {
            get {
                return ResourceManager.GetString("str_IWMAssFinetuning_SendResultsSuccessfull", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sensor accepted ähnelt.
        /// </summary>
        public static string str_IWMAssFinetuning_SensorStateTTip_Accepted {
            get {
                return ResourceManager.GetString("str_IWMAssFinetuning_SensorStateTTip_Accepted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sensor needs settting ähnelt.
        /// </summary>
        public static string str_IWMAssFinetuning_SensorStateTTip_ShallBeTuned {
            get {
                return ResourceManager.GetString("str_IWMAssFinetuning_SensorStateTTip_ShallBeTuned", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sensor is not tuned ähnelt.
        /// </summary>
        public static string str_IWMAssFinetuning_SensorStateTTip_Unavailable {
            get {
                return ResourceManager.GetString("str_IWMAssFinetuning_SensorStateTTip_Unavailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Tune sensors ähnelt.
        /// </summary>
        public static string str_IWMAssFinetuning_TuneSensors {
            get {
                return ResourceManager.GetString("str_IWMAssFinetuning_TuneSensors", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die the 3D coordinates of the recorded objects could not be matched to a plane. The start of the automatic calibration is not possible. Help: Setup a second 3D object by moving a lane marking cone any distance. ähnelt.
        /// </summary>
        public static string str_IWMAssFitError {
            get {
                return ResourceManager.GetString("str_IWMAssFitError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Check was aborted. Calibration has not yet been performed. Please document. ähnelt.
        /// </summary>
        public static string str_IWMAssSensorValidation_ACCNotCalibrated {
            get {
                return ResourceManager.GetString("str_IWMAssSensorValidation_ACCNotCalibrated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Check failed. ähnelt.
        /// </summary>
        public static string str_IWMAssSensorValidation_CalibrationFailed {
            get {
                return ResourceManager.GetString("str_IWMAssSensorValidation_CalibrationFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Check was aborted. Compass is not calibrated. Hint: TMIB needs exact values of elevation for automatic compass calibration. ähnelt.
        /// </summary>
        public static string str_IWMAssSensorValidation_CompassNotCalibrated {
            get {
                return ResourceManager.GetString("str_IWMAssSensorValidation_CompassNotCalibrated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWMAssSensorValidation_Key {
            get {
                return ResourceManager.GetString("str_IWMAssSensorValidation_Key", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Validation was successful ähnelt.
        /// </summary>
        public static string str_IWMAssSensorValidation_Subtitle {
            get {
                return ResourceManager.GetString("str_IWMAssSensorValidation_Subtitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sensor validation in English ähnelt.
        /// </summary>
        public static string str_IWMAssSensorValidation_Title {
            get {
                return ResourceManager.GetString("str_IWMAssSensorValidation_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWMAssStart_Key {
            get {
                return ResourceManager.GetString("str_IWMAssStart_Key", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Shortly before start in English ähnelt.
        /// </summary>
        public static string str_IWMAssStart_Subtitle {
            get {
                return ResourceManager.GetString("str_IWMAssStart_Subtitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Start data ähnelt.
        /// </summary>
        public static string str_IWMAssStart_Title {
            get {
                return ResourceManager.GetString("str_IWMAssStart_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Compass not available ähnelt.
        /// </summary>
        public static string str_IWMAssValidation_CompassNotAvailable {
            get {
                return ResourceManager.GetString("str_IWMAssValidation_CompassNotAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWMountingAssCatalog_KeyText {
            get {
                return ResourceManager.GetString("str_IWMountingAssCatalog_KeyText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWMountingPlan_KeyText {
            get {
                return ResourceManager.GetString("str_IWMountingPlan_KeyText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The configuration situation can now be checked on the website. ähnelt.
        /// </summary>
        public static string str_IWMountingPlan_Subtitle {
            get {
                return ResourceManager.GetString("str_IWMountingPlan_Subtitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Mounting Plan in English ähnelt.
        /// </summary>
        public static string str_IWMountingPlan_Title {
            get {
                return ResourceManager.GetString("str_IWMountingPlan_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWOverlay_KeyText {
            get {
                return ResourceManager.GetString("str_IWOverlay_KeyText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWOverlay_LoadBtn {
            get {
                return ResourceManager.GetString("str_IWOverlay_LoadBtn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die If you would like support in marking the lanes, you can upload a map file (GeoTiff)  that will be displayed in the editor. The file can be aligned map on the site (or not displayed at all, depending on the setting under optional setting). ähnelt.
        /// </summary>
        public static string str_IWOverlay_Subtitle {
            get {
                return ResourceManager.GetString("str_IWOverlay_Subtitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Overlay ähnelt.
        /// </summary>
        public static string str_IWOverlay_Title {
            get {
                return ResourceManager.GetString("str_IWOverlay_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWRelays_KeyText {
            get {
                return ResourceManager.GetString("str_IWRelays_KeyText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Define connection to relay outputs in English ähnelt.
        /// </summary>
        public static string str_IWRelays_Subtitle {
            get {
                return ResourceManager.GetString("str_IWRelays_Subtitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Relay Ausgänge in English ähnelt.
        /// </summary>
        public static string str_IWRelays_Title {
            get {
                return ResourceManager.GetString("str_IWRelays_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWResults_KeyText {
            get {
                return ResourceManager.GetString("str_IWResults_KeyText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Mounting completed successfully ähnelt.
        /// </summary>
        public static string str_IWResults_Subtitle {
            get {
                return ResourceManager.GetString("str_IWResults_Subtitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Ergebnisse ähnelt.
        /// </summary>
        public static string str_IWResults_Title {
            get {
                return ResourceManager.GetString("str_IWResults_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWResultsCatalog_KeyText {
            get {
                return ResourceManager.GetString("str_IWResultsCatalog_KeyText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Hint: While setting the lanes the sensor visualizations are not visible in the TMEM configurator. Only while fine tuning a sensor it is possible to watch the coverage and also while the sensorcheck is running. ähnelt.
        /// </summary>
        public static string str_IWSensorPositionsDescription {
            get {
                return ResourceManager.GetString("str_IWSensorPositionsDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Feedback Error ähnelt.
        /// </summary>
        public static string str_IWSensors_FBErrorCaption {
            get {
                return ResourceManager.GetString("str_IWSensors_FBErrorCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die More than one sensor has a faulty lane assignment. Please check. ähnelt.
        /// </summary>
        public static string str_IWSensors_FBErrorMessage {
            get {
                return ResourceManager.GetString("str_IWSensors_FBErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWSensors_KeyText {
            get {
                return ResourceManager.GetString("str_IWSensors_KeyText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Define the position of sensors in a grid. You can use the background image on the footprint tab as an orientation. The assignment to lanes follows in the next step. ähnelt.
        /// </summary>
        public static string str_IWSensors_Subtitle {
            get {
                return ResourceManager.GetString("str_IWSensors_Subtitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sensor Positionen  in English ähnelt.
        /// </summary>
        public static string str_IWSensors_Title {
            get {
                return ResourceManager.GetString("str_IWSensors_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Click and drag to add automatically new sensors to the layout ähnelt.
        /// </summary>
        public static string str_IWSensorsExpPositionBox {
            get {
                return ResourceManager.GetString("str_IWSensorsExpPositionBox", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Hint: ähnelt.
        /// </summary>
        public static string str_IWServerConfigInfo_Hint {
            get {
                return ResourceManager.GetString("str_IWServerConfigInfo_Hint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWServerConfigInfo_KeyText {
            get {
                return ResourceManager.GetString("str_IWServerConfigInfo_KeyText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Set up the IP on every DTM-Integrated using the MOXA web interface with the following data: ähnelt.
        /// </summary>
        public static string str_IWServerConfigInfo_MOXASetup {
            get {
                return ResourceManager.GetString("str_IWServerConfigInfo_MOXASetup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Before the next steps can be completed, setup of the TMIBs and server connection needs to be done. Please follow the instructions on each screen. All DTM-sensor modules need power and be wired together via the CAN bus cables. ähnelt.
        /// </summary>
        public static string str_IWServerConfigInfo_Preface {
            get {
                return ResourceManager.GetString("str_IWServerConfigInfo_Preface", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Prefix: ähnelt.
        /// </summary>
        public static string str_IWServerConfigInfo_Prefix {
            get {
                return ResourceManager.GetString("str_IWServerConfigInfo_Prefix", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die 1. Connect the MOXA network port via LAN cable to the configurator network. ähnelt.
        /// </summary>
        public static string str_IWServerConfigInfo_Steps {
            get {
                return ResourceManager.GetString("str_IWServerConfigInfo_Steps", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Before the sensor can be configured on the server and validate for data recording is possible, settings on TMIB e.g. installed compass or connection must be done. ähnelt.
        /// </summary>
        public static string str_IWServerConfigInfo_Subtitle {
            get {
                return ResourceManager.GetString("str_IWServerConfigInfo_Subtitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die TMIB Setup in English ähnelt.
        /// </summary>
        public static string str_IWServerConfigInfo_Title {
            get {
                return ResourceManager.GetString("str_IWServerConfigInfo_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWSitePlanCatalog_KeyText {
            get {
                return ResourceManager.GetString("str_IWSitePlanCatalog_KeyText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key ähnelt.
        /// </summary>
        public static string str_IWStatistics_KeyText {
            get {
                return ResourceManager.GetString("str_IWStatistics_KeyText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Set up the SenM in the status bar to store the data in the configurator for display in the later wizard pages. Make sure that the SenM sends messages at least every 10 seconds and listens to your IP port (refresh). ähnelt.
        /// </summary>
        public static string str_IWStatistics_Subtitle {
            get {
                return ResourceManager.GetString("str_IWStatistics_Subtitle", resourceCulture);
            }
        }
    }
}
