namespace SmartFrame.Modules.View.TMEMConfigurator.Properties {
    using System;


    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public partial class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Icon similar to (Icon).
        /// </summary>
        public static System.Drawing.Icon ActivSensor {
            get {
                object obj = ResourceManager.GetObject("ActivSensor", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to MAL.
        /// </summary>
        public static string auxTargetColumnTitle {
            get {
                return ResourceManager.GetString("auxTargetColumnTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Check to enable visualization of Active Loops - auxiliary (or Movement Assistance Loops) in Config Tool.
        /// </summary>
        public static string auxTargetColumnTitleTTip {
            get {
                return ResourceManager.GetString("auxTargetColumnTitleTTip", resourceCulture);
            }
        }
        
        public static System.Drawing.Bitmap BackgroundBlack {
            get {
                object obj = ResourceManager.GetObject("BackgroundBlack", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap BackgroundWhite {
            get {
                object obj = ResourceManager.GetObject("BackgroundWhite", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap BeamSelector {
            get {
                object obj = ResourceManager.GetObject("BeamSelector", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap BeamSelectorNo76GHz {
            get {
                object obj = ResourceManager.GetObject("BeamSelectorNo76GHz", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap BeamSmall {
            get {
                object obj = ResourceManager.GetObject("BeamSmall", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap BeamSmall_ART_IW {
            get {
                object obj = ResourceManager.GetObject("BeamSmall_ART_IW", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap BeamSmall_EM_IW {
            get {
                object obj = ResourceManager.GetObject("BeamSmall_EM_IW", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap BeamSmall_ENF_IW {
            get {
                object obj = ResourceManager.GetObject("BeamSmall_ENF_IW", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap BeamSmall_SEM_IW {
            get {
                object obj = ResourceManager.GetObject("BeamSmall_SEM_IW", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Background worker cancelled.
        /// </summary>
        public static string bgw_Cancelled {
            get {
                return ResourceManager.GetString("bgw_Cancelled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cannot start batch.
        ///Another batch is running.
        ///Wait a moment and try again..
        /// </summary>
        public static string bgw_CannotStartBatch {
            get {
                return ResourceManager.GetString("bgw_CannotStartBatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to InvalidDeviceInfo.
        /// </summary>
        public static string BGW_InvalidDeviceInfo {
            get {
                return ResourceManager.GetString("BGW_InvalidDeviceInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to NoRESTResponse.
        /// </summary>
        public static string BGW_NoRESTResponse {
            get {
                return ResourceManager.GetString("BGW_NoRESTResponse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Handling status {0}
        ///which is the final state..
        /// </summary>
        public static string bgw_OnFinalBatchInfo {
            get {
                return ResourceManager.GetString("bgw_OnFinalBatchInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to RESTError {0}.
        /// </summary>
        public static string BGW_RESTError {
            get {
                return ResourceManager.GetString("BGW_RESTError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The operation has timed out..
        /// </summary>
        public static string bgw_TimeOut {
            get {
                return ResourceManager.GetString("bgw_TimeOut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap BikePedestrianOnly {
            get {
                object obj = ResourceManager.GetObject("BikePedestrianOnly", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Align lane XY.
        /// </summary>
        public static string btn_AlignLaneXY {
            get {
                return ResourceManager.GetString("btn_AlignLaneXY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Calculate axis aligned bounding box and assign it to selected lane.
        ///Xmin Xmax set so that lane is in the middle. Ymin Ymax set to encompass lane.
        ///An axis aligned bounding box is always rectangular with zero bearing.
        ///Place the selected lane on a straight line with  distance sufficiently long so that there is no overlapping, to avoid ambiguity..
        /// </summary>
        public static string btn_AlignLaneXY_TTip {
            get {
                return ResourceManager.GetString("btn_AlignLaneXY_TTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Make origin.
        /// </summary>
        public static string btn_MakeOrigin {
            get {
                return ResourceManager.GetString("btn_MakeOrigin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sets the origin of Sensor and Configuration Coordinates to the location of currently selected lane AND
        ///sets all entities to the stream of that new origin.
        ///This can be used when making a new project based on existing one..
        /// </summary>
        public static string btn_MakeOrigin_TTip {
            get {
                return ResourceManager.GetString("btn_MakeOrigin_TTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Populate Zones.
        /// </summary>
        public static string btn_PopulateZones {
            get {
                return ResourceManager.GetString("btn_PopulateZones", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Automatic placement of Trigger and Statistic Zones based on lane line defintion and
        ///general entity lateral offset.
        ///Same number is used for all reasonably placed TZs. All TZ share the same shape and size - TZ 2 x 2.5 m, SL - 0.5 x 2.5 rectangles..
        /// </summary>
        public static string btn_PopulateZonesTTip {
            get {
                return ResourceManager.GetString("btn_PopulateZonesTTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Executes request 0x5161. Transmitted is binary file which was created using File Generator after pressing Save it..
        /// </summary>
        public static string btnApplyTMIBTTips {
            get {
                return ResourceManager.GetString("btnApplyTMIBTTips", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Loads binary TMIB for transmission to a device..
        /// </summary>
        public static string btnLoadTMIBTTips {
            get {
                return ResourceManager.GetString("btnLoadTMIBTTips", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Prints all plans for current configuration..
        /// </summary>
        public static string btnPrintAllPlansTTips {
            get {
                return ResourceManager.GetString("btnPrintAllPlansTTips", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Print plan of the camera image as it was in the time of the last snap..
        /// </summary>
        public static string btnPrintPlanTTips {
            get {
                return ResourceManager.GetString("btnPrintPlanTTips", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reset Statistics.
        /// </summary>
        public static string btnResetStatisticsModule_Text {
            get {
                return ResourceManager.GetString("btnResetStatisticsModule_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reset Statistics Module in connected (opened in Sensors 3D View or Communication) Traffic Management Module..
        /// </summary>
        public static string btnResetStatisticsModule_TTips {
            get {
                return ResourceManager.GetString("btnResetStatisticsModule_TTips", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sync Statistics.
        /// </summary>
        public static string btnSyncStatisticsModule_Text {
            get {
                return ResourceManager.GetString("btnSyncStatisticsModule_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Read stored Statistics and display them in Counting Zones. Corresponding Options for this command need to be turned on, otherwise no data available..
        /// </summary>
        public static string btnSyncStatisticsModule_TTips {
            get {
                return ResourceManager.GetString("btnSyncStatisticsModule_TTips", resourceCulture);
            }
        }
        
        public static System.Drawing.Bitmap Camera {
            get {
                object obj = ResourceManager.GetObject("Camera", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap CameraIcon {
            get {
                object obj = ResourceManager.GetObject("CameraIcon", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cameras.
        /// </summary>
        public static string Cameras_SettingsBoxHeader {
            get {
                return ResourceManager.GetString("Cameras_SettingsBoxHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap CameraSelect {
            get {
                object obj = ResourceManager.GetObject("CameraSelect", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Analog Video Settings.
        /// </summary>
        public static string cat_AnalogVideoSettings {
            get {
                return ResourceManager.GetString("cat_AnalogVideoSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Communication Hub.
        /// </summary>
        public static string cat_ComHubColors {
            get {
                return ResourceManager.GetString("cat_ComHubColors", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Target Filter Settings.
        /// </summary>
        public static string cat_FilterSettings {
            get {
                return ResourceManager.GetString("cat_FilterSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to RC - Lane Assignment.
        /// </summary>
        public static string cat_LaneAssignment {
            get {
                return ResourceManager.GetString("cat_LaneAssignment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to MI - Measurement Lines.
        /// </summary>
        public static string cat_MLineColors {
            get {
                return ResourceManager.GetString("cat_MLineColors", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Statistics.
        /// </summary>
        public static string cat_Statistics {
            get {
                return ResourceManager.GetString("cat_Statistics", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TC - Triggers.
        /// </summary>
        public static string cat_TriggerColors {
            get {
                return ResourceManager.GetString("cat_TriggerColors", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invert Sensor direction for TS1.
        /// </summary>
        public static string cbtn_InvertTS1 {
            get {
                return ResourceManager.GetString("cbtn_InvertTS1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Application Communication.
        /// </summary>
        public static string CheckHWVersionBGW {
            get {
                return ResourceManager.GetString("CheckHWVersionBGW", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Persistance Presets.
        /// </summary>
        public static string cmi_PersistancePresets {
            get {
                return ResourceManager.GetString("cmi_PersistancePresets", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Angle Ruler.
        /// </summary>
        public static string cmi_ShowAngleRuler {
            get {
                return ResourceManager.GetString("cmi_ShowAngleRuler", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Orientation Tool.
        /// </summary>
        public static string cmi_ShowOrientationTool {
            get {
                return ResourceManager.GetString("cmi_ShowOrientationTool", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Power Meter.
        /// </summary>
        public static string cmi_ShowPowerMeter {
            get {
                return ResourceManager.GetString("cmi_ShowPowerMeter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ruler.
        /// </summary>
        public static string cmi_ShowRuler {
            get {
                return ResourceManager.GetString("cmi_ShowRuler", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Intersection Componets.
        /// </summary>
        public static string cmiIntersectionComponents {
            get {
                return ResourceManager.GetString("cmiIntersectionComponents", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Styles.
        /// </summary>
        public static string cmiMainContextMenuStyle {
            get {
                return ResourceManager.GetString("cmiMainContextMenuStyle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cameras.
        /// </summary>
        public static string cmiShowCameras {
            get {
                return ResourceManager.GetString("cmiShowCameras", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lane Links.
        /// </summary>
        public static string cmiShowLanes {
            get {
                return ResourceManager.GetString("cmiShowLanes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Active Loops - All.
        /// </summary>
        public static string cmiShowLoops {
            get {
                return ResourceManager.GetString("cmiShowLoops", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Measurement Lines.
        /// </summary>
        public static string cmiShowMeasLines {
            get {
                return ResourceManager.GetString("cmiShowMeasLines", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to North Arrow.
        /// </summary>
        public static string cmiShowNorthArrow {
            get {
                return ResourceManager.GetString("cmiShowNorthArrow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Polygons.
        /// </summary>
        public static string cmiShowPolygons {
            get {
                return ResourceManager.GetString("cmiShowPolygons", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Relays.
        /// </summary>
        public static string cmiShowRelays {
            get {
                return ResourceManager.GetString("cmiShowRelays", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Scale.
        /// </summary>
        public static string cmiShowScaleDrawing {
            get {
                return ResourceManager.GetString("cmiShowScaleDrawing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Statisitc Rectangle Lines.
        /// </summary>
        public static string cmiShowStatisticRectLines {
            get {
                return ResourceManager.GetString("cmiShowStatisticRectLines", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Statisitc Rectangles.
        /// </summary>
        public static string cmiShowStatisticRects {
            get {
                return ResourceManager.GetString("cmiShowStatisticRects", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Stopbars.
        /// </summary>
        public static string cmiShowStopbars {
            get {
                return ResourceManager.GetString("cmiShowStopbars", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Detection Zones Range Areas.
        /// </summary>
        public static string cmiShowTriggerPointRanges {
            get {
                return ResourceManager.GetString("cmiShowTriggerPointRanges", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to (0,0).
        /// </summary>
        public static string cmiShowXYCenter {
            get {
                return ResourceManager.GetString("cmiShowXYCenter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Test.
        /// </summary>
        public static string colEditorCoverageTestText {
            get {
                return ResourceManager.GetString("colEditorCoverageTestText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Check to enable visualization of Active Loops – auxiliary/stopline in Config Tool.
        /// </summary>
        public static string ComHubColumnTitleTTip {
            get {
                return ResourceManager.GetString("ComHubColumnTitleTTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change of Coordinate System.
        /// </summary>
        public static string commit_ChangeCoordSystem {
            get {
                return ResourceManager.GetString("commit_ChangeCoordSystem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set of Origin.
        /// </summary>
        public static string commit_ChangeOfOrigin {
            get {
                return ResourceManager.GetString("commit_ChangeOfOrigin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Connected {
            get {
                object obj = ResourceManager.GetObject("Connected", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Controller {
            get {
                object obj = ResourceManager.GetObject("Controller", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to All.
        /// </summary>
        public static string coverage_AcceptAll {
            get {
                return ResourceManager.GetString("coverage_AcceptAll", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The angle to ground is larger than -2 degrees. The cover area may be too far (consider more negative angle to ground parameter) to measure accurately gap-outs..
        /// </summary>
        public static string coverage_AngleToGround_Description {
            get {
                return ResourceManager.GetString("coverage_AngleToGround_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Large angle to ground.
        /// </summary>
        public static string coverage_AngleToGround_Item {
            get {
                return ResourceManager.GetString("coverage_AngleToGround_Item", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The angle to autolevel is recommended only in exceptional cases. Better is to align the 3D model with world (align floor of cover to XY plane) and set the angle to ground appropriately..
        /// </summary>
        public static string coverage_AngleToTarget_Description {
            get {
                return ResourceManager.GetString("coverage_AngleToTarget_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Angle to autolevel.
        /// </summary>
        public static string coverage_AngleToTarget_Item {
            get {
                return ResourceManager.GetString("coverage_AngleToTarget_Item", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to KAOI margin is clipped to minimum value of 0.6 m. This value is close to 4 sigma of typical standard deviation of targets size along the beam and a bit larger than natural side margin on sides. To compensate uncertainties of sensor position use extended AOI..
        /// </summary>
        public static string coverage_AOI_Margin_Description {
            get {
                return ResourceManager.GetString("coverage_AOI_Margin_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Too small AOI margin.
        /// </summary>
        public static string coverage_AOI_Margin_Item {
            get {
                return ResourceManager.GetString("coverage_AOI_Margin_Item", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to .
        /// </summary>
        public static string coverage_ClassPrefix {
            get {
                return ResourceManager.GetString("coverage_ClassPrefix", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No Counting zones covered security mode 0..
        /// </summary>
        public static string coverage_CountingZoneInBeam_Item {
            get {
                return ResourceManager.GetString("coverage_CountingZoneInBeam_Item", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No Counting zones covered speed range.
        /// </summary>
        public static string coverage_CountingZoneInRange_Item {
            get {
                return ResourceManager.GetString("coverage_CountingZoneInRange_Item", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The respective zone is doubled. Check the Ternary coding of zone type..
        /// </summary>
        public static string coverage_DoubledSerNo_Description {
            get {
                return ResourceManager.GetString("coverage_DoubledSerNo_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Uncoded zone type.
        /// </summary>
        public static string coverage_DoubledSerNo_Item {
            get {
                return ResourceManager.GetString("coverage_DoubledSerNo_Item", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to When two sensors are mounted facing each other their active power aperture can deteriorate. At least one of the sensors needs to be installed on stronger UMRR0C firmware. Please check the hardware version..
        /// </summary>
        public static string coverage_FBInterferences_Description {
            get {
                return ResourceManager.GetString("coverage_FBInterferences_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Front to back interference.
        /// </summary>
        public static string coverage_FBInterferences_Item {
            get {
                return ResourceManager.GetString("coverage_FBInterferences_Item", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to When two sensors are mounted facing each other their active power aperture can deteriorate. The HW version of sensor covering this area is not a stronger UMRR0C SP or EM..
        /// </summary>
        public static string coverage_FBInterferencesUMRR0C_Description {
            get {
                return ResourceManager.GetString("coverage_FBInterferencesUMRR0C_Description", resourceCulture);
            }
        }
        
        public static string coverage_FBInterferencesUMRR0C_Description_addFacing {
            get {
                return ResourceManager.GetString("coverage_FBInterferencesUMRR0C_Description_addFacing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The check requires both sensors to be connected..
        /// </summary>
        public static string coverage_FBInterferencesUMRR0C_Description_addPRF {
            get {
                return ResourceManager.GetString("coverage_FBInterferencesUMRR0C_Description_addPRF", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Setup not supported.
        /// </summary>
        public static string coverage_FBInterferencesUMRR0C_SetupNotSupported {
            get {
                return ResourceManager.GetString("coverage_FBInterferencesUMRR0C_SetupNotSupported", resourceCulture);
            }
        }
        
        public static string coverage_FBInterferencesUMRR0C_SetupNotSupported_addIf150MHz {
            get {
                return ResourceManager.GetString("coverage_FBInterferencesUMRR0C_SetupNotSupported_addIf150MHz", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &lt;br/&gt;Currently, all UMRR0C configurations are supported except:&lt;br/&gt;1) sensors installed in reverse configuration direction (depending on hw version) or &lt;br/&gt;2) sensors configured on uncertified 150 MHz band simultaneously facing each other..
        /// </summary>
        public static string coverage_FBInterferencesUMRR0C_SetupNotSupported150MHz {
            get {
                return ResourceManager.GetString("coverage_FBInterferencesUMRR0C_SetupNotSupported150MHz", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The Coverage Tool allows you to evaluate trigger and statistic zone placement, range, height and tilt according UMRR specification, legal restrictions and other constraints. It is an useful planning and best practice tool that accelerates and secures successful project finalization. It is possible to import   a DXY file with the scene model. The coverage tests are based on information in the model and/or specific data put into this file. &lt;br&gt;(Import DXY file as Cover in context menu).&lt;br&gt;&lt;br&gt;The results can be exported into HTM format where one can find detailed explanation….
        /// </summary>
        public static string coverage_Introduction {
            get {
                return ResourceManager.GetString("coverage_Introduction", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The sensor is mounted below z: {0} line which is level of recommended height. The value of Mounting height is almost invisible for XTLocationData3. However we strongly recommend to mount thedevice in accordance with the manufacturer's recommendation..
        /// </summary>
        public static string coverage_MountingHeight_Description {
            get {
                return ResourceManager.GetString("coverage_MountingHeight_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sensor mounting height critical for device function. Please check manual..
        /// </summary>
        public static string coverage_MountingHeightCrucial_Description {
            get {
                return ResourceManager.GetString("coverage_MountingHeightCrucial_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Below minimum recom. height.
        /// </summary>
        public static string coverage_MountingHight_Item {
            get {
                return ResourceManager.GetString("coverage_MountingHight_Item", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The angle to ground is larger than 0. Consider more negative angle to ground..
        /// </summary>
        public static string coverage_NotRecommendedAngleToGround_Description {
            get {
                return ResourceManager.GetString("coverage_NotRecommendedAngleToGround_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not recom. angle to ground.
        /// </summary>
        public static string coverage_NotRecommendedAngleToGround_Item {
            get {
                return ResourceManager.GetString("coverage_NotRecommendedAngleToGround_Item", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hardware versions 1013173-0200E, 1013175-0100E and 1014191-0200E are  not certified for EU..
        /// </summary>
        public static string coverage_NotRecommendedSensorType {
            get {
                return ResourceManager.GetString("coverage_NotRecommendedSensorType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Current model contains EE defined zone(s) too wide for the hardware version. There are 3 types of HW – EM (regular), XHD and SP (denoted as HW version 0C, old and 76 GHz). Only EM HW effective bandwidth (TOP SPEED) is sufficient, all others are preserved for special purposes. The beam filling and coverage quality is lowered for excessively wide detection zones..
        /// </summary>
        public static string coverage_NotRecommendedSensorType_Description {
            get {
                return ResourceManager.GetString("coverage_NotRecommendedSensorType_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 0C – Not  recom. sensor type.
        ///Legacy – Not  recom. sensor type.
        ///SP – Not recom. sensor type.
        /// </summary>
        public static string coverage_NotRecommendedSensorType_TooWide {
            get {
                return ResourceManager.GetString("coverage_NotRecommendedSensorType_TooWide", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Stop bar is completely covered but its TC coding 2 does not start at start line. Insufficiently informed TC loop during light change is just potential source of CANfreel loss..
        /// </summary>
        public static string coverage_STOPBAR_Insufficient_Description {
            get {
                return ResourceManager.GetString("coverage_STOPBAR_Insufficient_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Detection Zone coding for light change insufficient.
        /// </summary>
        public static string coverage_Target_Insufficient_Description {
            get {
                return ResourceManager.GetString("coverage_Target_Insufficient_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insufficient light change coding.
        /// </summary>
        public static string coverage_Target_Insufficient_Item {
            get {
                return ResourceManager.GetString("coverage_Target_Insufficient_Item", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Double click on the test line opens 3D Editor and place it under the cursor.
        ///Double click on feasibility line write it to log file.
        ///All test lines can be copied and pasted into the Microsoft Office document..
        /// </summary>
        public static string coverage_ToolTip {
            get {
                return ResourceManager.GetString("coverage_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Too many lanes assigned to a beam. We recommend to assign at most 7 lanes to one beam ..
        /// </summary>
        public static string coverage_TooManyLanesForBeam {
            get {
                return ResourceManager.GetString("coverage_TooManyLanesForBeam", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Limit number of Lanes.
        /// </summary>
        public static string coverage_TooManyLanesForBeam_Description {
            get {
                return ResourceManager.GetString("coverage_TooManyLanesForBeam_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Too many Lanes for a Sensor.
        /// </summary>
        public static string coverage_TooManyLanesForSensor {
            get {
                return ResourceManager.GetString("coverage_TooManyLanesForSensor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Too many lanes assigned to a sensor. We recommend to assign at most 7 lanes to one sensor or split one sensor into more. .
        /// </summary>
        public static string coverage_TooManyLanesForSensor_Description {
            get {
                return ResourceManager.GetString("coverage_TooManyLanesForSensor_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wrong zone beam length.
        /// </summary>
        public static string coverage_WrongZoneBeamLength_Description {
            get {
                return ResourceManager.GetString("coverage_WrongZoneBeamLength_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wrong zone length.
        /// </summary>
        public static string coverage_WrongZoneLength_Description {
            get {
                return ResourceManager.GetString("coverage_WrongZoneLength_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wrong speed range length.
        /// </summary>
        public static string coverage_WrongZoneRangeLength_Description {
            get {
                return ResourceManager.GetString("coverage_WrongZoneRangeLength_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The area is clipped to record area. This makes it bit larger, outside the cover area. The obvious side effect of would be that no targets are detected and tracked outside the cover area which would lead to discontinuity in target track. If the clipping is intended, you can add some irrelevant zone..
        /// </summary>
        public static string coverage_ZoneAOI_Margin_Description {
            get {
                return ResourceManager.GetString("coverage_ZoneAOI_Margin_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Record area was extended.
        /// </summary>
        public static string coverage_ZoneAOI_Margin_Item {
            get {
                return ResourceManager.GetString("coverage_ZoneAOI_Margin_Item", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to CZ covers the area where there are zones from lower class (Stopbar or MIV). Please consider moving the CZ to closer range so no other zones are present or split it into more CZ which do not overlap..
        /// </summary>
        public static string coverage_ZoneBeyondClassLevelZone_Description {
            get {
                return ResourceManager.GetString("coverage_ZoneBeyondClassLevelZone_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to CZ is present where zones from lower class exists..
        /// </summary>
        public static string coverage_ZoneBeyondClassLevelZone_Item {
            get {
                return ResourceManager.GetString("coverage_ZoneBeyondClassLevelZone_Item", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to CZ covers the area with reduced power caused by another sensor too close (min detection level feature). Please check the sensor setup. If the short and close targets are not present consider moving the CZ to larger range so no other sensors are present or split it into more which do not overlap ..
        /// </summary>
        public static string coverage_ZoneBeyondMinDetectionLevel_Description {
            get {
                return ResourceManager.GetString("coverage_ZoneBeyondMinDetectionLevel_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to CZ is covered by target while minimum detection zone condition is present.
        /// </summary>
        public static string coverage_ZoneBeyondMinDetectionLevel_Item {
            get {
                return ResourceManager.GetString("coverage_ZoneBeyondMinDetectionLevel_Item", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TZ and SL are covered by target while Neither statistics nor count should be gathered at CZ. Please remove the CZ from the area or move outside the cover area..
        /// </summary>
        public static string coverage_ZoneHasNoTriggerOrStatistics {
            get {
                return ResourceManager.GetString("coverage_ZoneHasNoTriggerOrStatistics", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to CZ is present where SL or TZ are mandatory.
        /// </summary>
        public static string coverage_ZoneNotCovered {
            get {
                return ResourceManager.GetString("coverage_ZoneNotCovered", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to CZ and TZ zone length is larger than allowed...
        /// </summary>
        public static string coverage_ZoneTooLong_Item {
            get {
                return ResourceManager.GetString("coverage_ZoneTooLong_Item", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to CZ and TZ zone length is smaller than allowed..
        /// </summary>
        public static string coverage_ZoneTooShort_Item {
            get {
                return ResourceManager.GetString("coverage_ZoneTooShort_Item", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cameras.
        /// </summary>
        public static string ctxMenu_Cameras {
            get {
                return ResourceManager.GetString("ctxMenu_Cameras", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Data Recorder - Start.
        /// </summary>
        public static string ctxMenu_DataRecorderStart {
            get {
                return ResourceManager.GetString("ctxMenu_DataRecorderStart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Debug Recorder - Start.
        /// </summary>
        public static string ctxMenu_DebugRecorderStart {
            get {
                return ResourceManager.GetString("ctxMenu_DebugRecorderStart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start Intersection Wizard.
        /// </summary>
        public static string ctxMenu_IWizardStart {
            get {
                return ResourceManager.GetString("ctxMenu_IWizardStart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lanes and Zones Assignment.
        /// </summary>
        public static string ctxMenu_IWLanesZones {
            get {
                return ResourceManager.GetString("ctxMenu_IWLanesZones", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mounting Assistance.
        /// </summary>
        public static string ctxMenu_IWMountingAss {
            get {
                return ResourceManager.GetString("ctxMenu_IWMountingAss", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Snap Overlay Placement.
        /// </summary>
        public static string ctxMenu_IWOverlay {
            get {
                return ResourceManager.GetString("ctxMenu_IWOverlay", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to RTC Configuration.
        /// </summary>
        public static string ctxMenu_IWRTC {
            get {
                return ResourceManager.GetString("ctxMenu_IWRTC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sensor Placement.
        /// </summary>
        public static string ctxMenu_IWSensors {
            get {
                return ResourceManager.GetString("ctxMenu_IWSensors", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sensor Validation.
        /// </summary>
        public static string ctxMenu_IWSensorValidation {
            get {
                return ResourceManager.GetString("ctxMenu_IWSensorValidation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Statistics Planning.
        /// </summary>
        public static string ctxMenu_IWStatistics {
            get {
                return ResourceManager.GetString("ctxMenu_IWStatistics", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Topology Definition.
        /// </summary>
        public static string ctxMenu_IWTopology {
            get {
                return ResourceManager.GetString("ctxMenu_IWTopology", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Triggers Placement.
        /// </summary>
        public static string ctxMenu_IWTriggers {
            get {
                return ResourceManager.GetString("ctxMenu_IWTriggers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Load.
        /// </summary>
        public static string ctxMenu_Load {
            get {
                return ResourceManager.GetString("ctxMenu_Load", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save As.
        /// </summary>
        public static string ctxMenu_SaveAs {
            get {
                return ResourceManager.GetString("ctxMenu_SaveAs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Communication.
        /// </summary>
        public static string ctxMenu_TWCommunication {
            get {
                return ResourceManager.GetString("ctxMenu_TWCommunication", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Coordinate Systems.
        /// </summary>
        public static string ctxMenu_TWCoordSystem {
            get {
                return ResourceManager.GetString("ctxMenu_TWCoordSystem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to EKT and SDG Setup.
        /// </summary>
        public static string ctxMenu_TWEKTSDG {
            get {
                return ResourceManager.GetString("ctxMenu_TWEKTSDG", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ethernet.
        /// </summary>
        public static string ctxMenu_TWEthernet {
            get {
                return ResourceManager.GetString("ctxMenu_TWEthernet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start Trigger Wizard (not implemented yet).
        /// </summary>
        public static string ctxMenu_TWizardStart {
            get {
                return ResourceManager.GetString("ctxMenu_TWizardStart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parameters.
        /// </summary>
        public static string ctxMenu_TWParameters {
            get {
                return ResourceManager.GetString("ctxMenu_TWParameters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Polygons.
        /// </summary>
        public static string ctxMenu_TWPolygons {
            get {
                return ResourceManager.GetString("ctxMenu_TWPolygons", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Relays.
        /// </summary>
        public static string ctxMenu_TWRelays {
            get {
                return ResourceManager.GetString("ctxMenu_TWRelays", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sensor.
        /// </summary>
        public static string ctxMenu_TWSensor {
            get {
                return ResourceManager.GetString("ctxMenu_TWSensor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Simulation.
        /// </summary>
        public static string ctxMenu_TWSimulation {
            get {
                return ResourceManager.GetString("ctxMenu_TWSimulation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TMIBs.
        /// </summary>
        public static string ctxMenu_TWTMIBs {
            get {
                return ResourceManager.GetString("ctxMenu_TWTMIBs", resourceCulture);
            }
        }
        
        public static string desc_AllowSensorConnectionCAN {
            get {
                return ResourceManager.GetString("desc_AllowSensorConnectionCAN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allow for ethernet based (BBA based) sensors to participate in TMU decision making and initiate traffic controller transmissions.
        ///Since UMRR 0B and UMRR XHD.
        /// </summary>
        public static string desc_AllowSensorConnectionEthernet {
            get {
                return ResourceManager.GetString("desc_AllowSensorConnectionEthernet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allow for RS485 based (Legacy) sensors to participate in TMU decision making and initiate traffic controller transmissions..
        /// </summary>
        public static string desc_AllowSensorConnectionRS485 {
            get {
                return ResourceManager.GetString("desc_AllowSensorConnectionRS485", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to XY Central coordinates presentation (i.e. Distance from center lines presentation vs. Distance from sensor presentation).
        /// </summary>
        public static string desc_AnalyzerSettings {
            get {
                return ResourceManager.GetString("desc_AnalyzerSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Color for Auxiliary and MAL-only assigned Lanes..
        /// </summary>
        public static string desc_AssignedAuxLaneColor {
            get {
                return ResourceManager.GetString("desc_AssignedAuxLaneColor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Color for Lanes which are assigned to active sensor..
        /// </summary>
        public static string desc_AssignedLaneColor {
            get {
                return ResourceManager.GetString("desc_AssignedLaneColor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Color for communication medium (BBA2/TRJ).
        /// </summary>
        public static string desc_ColorComHub_1 {
            get {
                return ResourceManager.GetString("desc_ColorComHub_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Color for wireless and EXT_SRC communication medium..
        /// </summary>
        public static string desc_ColorComHub_2 {
            get {
                return ResourceManager.GetString("desc_ColorComHub_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Color for 1680 USB communication medium..
        /// </summary>
        public static string desc_ColorComHub_3 {
            get {
                return ResourceManager.GetString("desc_ColorComHub_3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Color for ethernet communication medium..
        /// </summary>
        public static string desc_ColorComHub_4 {
            get {
                return ResourceManager.GetString("desc_ColorComHub_4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configure (custom to Autocheck) maps for Reachability coverage indication.
        /// </summary>
        public static string desc_CoverageConfigurations {
            get {
                return ResourceManager.GetString("desc_CoverageConfigurations", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable Acquisition of (HighSpeedMode) Missed Frames attribute. This attribute is available only for XtLocationData3 Sensors (in Ethernet based Engineering mode Service Pages only)..
        /// </summary>
        public static string desc_EnableAutoMissedFramesAcquisition {
            get {
                return ResourceManager.GetString("desc_EnableAutoMissedFramesAcquisition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable sending acquisition request for Journal data..
        /// </summary>
        public static string desc_EnableUsEtaSmV2 {
            get {
                return ResourceManager.GetString("desc_EnableUsEtaSmV2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable sending headers and TMIB data with a valid version header..
        /// </summary>
        public static string desc_EnableUseTMIBv3 {
            get {
                return ResourceManager.GetString("desc_EnableUseTMIBv3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Permits to evaluate Finetuning and transfer it to the Sensor.
        ///This is to support finetuning of sensors according to DSP procedure..
        /// </summary>
        public static string desc_EvaluateFinetuning {
            get {
                return ResourceManager.GetString("desc_EvaluateFinetuning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Defines the behavior for Wizard content expansion. Expand all, Single/All sensors..
        /// </summary>
        public static string desc_ExpandWizardContent {
            get {
                return ResourceManager.GetString("desc_ExpandWizardContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Command 8900 contains sensor ID that equals the array index in the sensor config parameter array. TMEM does not have a knowledge of which sensor index goes to which laptop. So far it is not validated that both ends of intersections match. For one intersection several separate setups must be made to match..
        /// </summary>
        public static string desc_ForceLocalCoordinates {
            get {
                return ResourceManager.GetString("desc_ForceLocalCoordinates", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Force UMRR0C to use only Coordinates in meters (absolute and relative to sensor) for target position and speed..
        /// </summary>
        public static string desc_ForceLocalCoordinates0C {
            get {
                return ResourceManager.GetString("desc_ForceLocalCoordinates0C", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Shows internal configuration settings..
        /// </summary>
        public static string desc_InternalConfiguration {
            get {
                return ResourceManager.GetString("desc_InternalConfiguration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Forbids to Open view with Sensors for Traffic orientation and selection..
        /// </summary>
        public static string desc_Is3DViewAllowed {
            get {
                return ResourceManager.GetString("desc_Is3DViewAllowed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Color for MoveAssC MIV3, i.e. for MLines enabled for MoveAssC generation in MIV3 mode..
        /// </summary>
        public static string desc_MLineColorAdvanced {
            get {
                return ResourceManager.GetString("desc_MLineColorAdvanced", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Color for Combi lines (SGL and MVA).
        /// </summary>
        public static string desc_MLineColorCombi {
            get {
                return ResourceManager.GetString("desc_MLineColorCombi", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Color for Not assigned Measurement Lines, i.e. for MLines disabled for MoveAssC generation in MIV3 mode..
        /// </summary>
        public static string desc_MLineColorNotAssigned {
            get {
                return ResourceManager.GetString("desc_MLineColorNotAssigned", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Color for Statistic purpose lines (SG_L)..
        /// </summary>
        public static string desc_MLineColorStatistics {
            get {
                return ResourceManager.GetString("desc_MLineColorStatistics", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Color for Stopbar Measurement Lines (SG_L)..
        /// </summary>
        public static string desc_MLineColorStopbar {
            get {
                return ResourceManager.GetString("desc_MLineColorStopbar", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Number of made and sent unit anchors for each world unit. If it is chosen from 10^-2 to 10^-4, only the unit anchor in starting physical position is sent to Traffic Controller..
        /// </summary>
        public static string desc_ObjectAnchorPerUnit {
            get {
                return ResourceManager.GetString("desc_ObjectAnchorPerUnit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lateral offset of overlay in %..
        /// </summary>
        public static string desc_OverlayOffset_X {
            get {
                return ResourceManager.GetString("desc_OverlayOffset_X", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Panoramic (horizontal) offset of overlay in picture difference in %..
        /// </summary>
        public static string desc_OverlayOffset_Y {
            get {
                return ResourceManager.GetString("desc_OverlayOffset_Y", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lateral offset of overlay in %..
        /// </summary>
        public static string desc_OverlayOffsetX {
            get {
                return ResourceManager.GetString("desc_OverlayOffsetX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Panoramic (horizontal) offset of overlay in picture difference in %..
        /// </summary>
        public static string desc_OverlayOffsetY {
            get {
                return ResourceManager.GetString("desc_OverlayOffsetY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Color for excess of Queue Length limit (limit + 1)..
        /// </summary>
        public static string desc_QueueLengthExcessColor {
            get {
                return ResourceManager.GetString("desc_QueueLengthExcessColor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Color for reached Queue Length limit (one before excess)..
        /// </summary>
        public static string desc_QueueLengthLimitColor {
            get {
                return ResourceManager.GetString("desc_QueueLengthLimitColor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Color for Queue Length within limits..
        /// </summary>
        public static string desc_QueueLengthOKColor {
            get {
                return ResourceManager.GetString("desc_QueueLengthOKColor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Color of Relays in ON (Request or Call) state..
        /// </summary>
        public static string desc_RelayColorActive {
            get {
                return ResourceManager.GetString("desc_RelayColorActive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Color of Relays in OFF (Off) state..
        /// </summary>
        public static string desc_RelayColorNotActive {
            get {
                return ResourceManager.GetString("desc_RelayColorNotActive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Color of Not Assigned (but not deactivated) Relays..
        /// </summary>
        public static string desc_RelayColorNotAssigned {
            get {
                return ResourceManager.GetString("desc_RelayColorNotAssigned", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Color of Relays in Undefined or Unknown state..
        /// </summary>
        public static string desc_RelayColorUnknown {
            get {
                return ResourceManager.GetString("desc_RelayColorUnknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Color of Sensors drawn in traffic scene (in projection)..
        /// </summary>
        public static string desc_SensorColor {
            get {
                return ResourceManager.GetString("desc_SensorColor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show assigned lane. (Only in SCL mode)..
        /// </summary>
        public static string desc_ShowLaneAssignment {
            get {
                return ResourceManager.GetString("desc_ShowLaneAssignment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Color for background of Sensor Results Counters..
        /// </summary>
        public static string desc_SRCBackgroundColor {
            get {
                return ResourceManager.GetString("desc_SRCBackgroundColor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Color for Foreground of Sensor Results Counters..
        /// </summary>
        public static string desc_SRCForegroundColor {
            get {
                return ResourceManager.GetString("desc_SRCForegroundColor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show grid of Sensor Results Counters..
        /// </summary>
        public static string desc_SRCGrid {
            get {
                return ResourceManager.GetString("desc_SRCGrid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show properties of Sensor Results Counters..
        /// </summary>
        public static string desc_SRCProperties {
            get {
                return ResourceManager.GetString("desc_SRCProperties", resourceCulture);
            }
        }
    }
}
