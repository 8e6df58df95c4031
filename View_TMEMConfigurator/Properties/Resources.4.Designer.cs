namespace SmartFrame.Modules.View.TMEMConfigurator.Properties {
    using System;
    
    
    public partial class Resources {

        /// <summary>
        ///   Looks up a localized string similar to ESC to deselect zone or zone auxiliary.
        /// </summary>
        public static string MHelp_ZoneAuxDeselect {
            get {
                return ResourceManager.GetString("MHelp_ZoneAuxDeselect", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to CTRL + Left-click to select zone or zone auxiliary.
        /// </summary>
        public static string MHelp_ZoneAuxSelect {
            get {
                return ResourceManager.GetString("MHelp_ZoneAuxSelect", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to S + Left-click to select zone auxiliary.
        /// </summary>
        public static string MHelp_ZoneAuxSelection {
            get {
                return ResourceManager.GetString("MHelp_ZoneAuxSelection", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Mouse-drag zone node to a new position to adjust the length..
        /// </summary>
        public static string MHelp_ZoneLength {
            get {
                return ResourceManager.GetString("MHelp_ZoneLength", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to &lt;b&gt;Zone operations:&lt;/b&gt;
        ///
        ///&lt;deflist&gt;
        ///&lt;li&gt;&lt;tag&gt;Left-click&lt;/tag&gt; = Set a new zone node.&lt;/li&gt;
        ///&lt;li&gt;&lt;tag&gt;Middle-click&lt;/tag&gt; = Remove the selected zone node.&lt;/li&gt;
        ///&lt;li&gt;&lt;tag&gt;Right-click&lt;/tag&gt; = Cancel last operation.&lt;/li&gt;
        ///&lt;li&gt;&lt;tag&gt;CTRL &amp;#45; Left-click&lt;/tag&gt; = Select zone.&lt;/li&gt;
        ///&lt;li&gt;&lt;tag&gt;ESC&lt;/tag&gt; = Deselect zone.&lt;/li&gt;
        ///&lt;li&gt;&lt;tag&gt;Mouse-wheel&lt;/tag&gt; = Zoom in and out on the map.&lt;/li&gt;
        ///&lt;li&gt;&lt;tag&gt;S &amp;#45; Left-click&lt;/tag&gt; = Select zone auxiliary.&lt;/li&gt;
        ///&lt;/deflist&gt;.
        /// </summary>
        public static string MHelp_ZoneMenu {
            get {
                return ResourceManager.GetString("MHelp_ZoneMenu", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Mouse-drag zone node to a new position to adjust the point position..
        /// </summary>
        public static string MHelp_ZonePointPosition {
            get {
                return ResourceManager.GetString("MHelp_ZonePointPosition", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Mouse-drag zone node or mouse-drag zone to a new position to adjust the zone position..
        /// </summary>
        public static string MHelp_ZonePosition {
            get {
                return ResourceManager.GetString("MHelp_ZonePosition", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Mouse-drag zone node or mouse-drag zone to a new position to adjust the zone laneposition..
        /// </summary>
        public static string MHelp_ZonePositionLane {
            get {
                return ResourceManager.GetString("MHelp_ZonePositionLane", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Middle-click (hold shift) to remove the selected zone node..
        /// </summary>
        public static string MHelp_ZoneRemove {
            get {
                return ResourceManager.GetString("MHelp_ZoneRemove", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Shift + Middle-click to remove the selected zone node..
        /// </summary>
        public static string MHelp_ZoneRemoveNode {
            get {
                return ResourceManager.GetString("MHelp_ZoneRemoveNode", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to CTRL + Left-click to select zone or zone auxiliary..
        /// </summary>
        public static string MHelp_ZoneSelect {
            get {
                return ResourceManager.GetString("MHelp_ZoneSelect", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Mouse-drag zone node to a new position to adjust the width.
        /// </summary>
        public static string MHelp_ZoneWidth {
            get {
                return ResourceManager.GetString("MHelp_ZoneWidth", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Mouse-wheel to zoom in and out on the map..
        /// </summary>
        public static string MHelp_Zoom {
            get {
                return ResourceManager.GetString("MHelp_Zoom", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Middle_Small {
            get {
                object obj = ResourceManager.GetObject("Middle_Small", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to &apos;Configurator&apos;.
        /// </summary>
        public static string ModuleName {
            get {
                return ResourceManager.GetString("ModuleName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap MOXA_48x48 {
            get {
                object obj = ResourceManager.GetObject("MOXA_48x48", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap MOXA_Platzhalter {
            get {
                object obj = ResourceManager.GetObject("MOXA_Platzhalter", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Saving in TISF file is only enabled if you are in debug mode, otherwise, we save the data in the database..
        /// </summary>
        public static string msg_CannotSaveInTISF {
            get {
                return ResourceManager.GetString("msg_CannotSaveInTISF", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Image size is too large can only be 1024x1024! Please resize your image.
        /// </summary>
        public static string msg_ImageTooLarge {
            get {
                return ResourceManager.GetString("msg_ImageTooLarge", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to This function can&apos;t be executed while the wizard is active!.
        /// </summary>
        public static string MsgBoxText_CannotExecuteFuncDueToWizard {
            get {
                return ResourceManager.GetString("MsgBoxText_CannotExecuteFuncDueToWizard", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Not executable!.
        /// </summary>
        public static string MsgBoxText_CannotExecuteFuncDueToWizard_Caption {
            get {
                return ResourceManager.GetString("MsgBoxText_CannotExecuteFuncDueToWizard_Caption", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap MWheel_Small {
            get {
                object obj = ResourceManager.GetObject("MWheel_Small", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap NewPolygon {
            get {
                object obj = ResourceManager.GetObject("NewPolygon", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap newTMIB {
            get {
                object obj = ResourceManager.GetObject("newTMIB", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The hardware base generic wizard has not been completed!.
        /// </summary>
        public static string NotCompleteHWBGWError {
            get {
                return ResourceManager.GetString("NotCompleteHWBGWError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap NoTrafficRestriction {
            get {
                object obj = ResourceManager.GetObject("NoTrafficRestriction", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Open {
            get {
                object obj = ResourceManager.GetObject("Open", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Play1616 {
            get {
                object obj = ResourceManager.GetObject("Play1616", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Plus_Small {
            get {
                object obj = ResourceManager.GetObject("Plus_Small", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Target Detection Points\nFlows against capture direction.\n0 no\n1 yes.
        /// </summary>
        public static string polygon_GlobalTargetsFlagsTTip {
            get {
                return ResourceManager.GetString("polygon_GlobalTargetsFlagsTTip", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Track Detection Points\nFlows against capture direction.\n0 no\n1 yes.
        /// </summary>
        public static string polygon_GlobalTrackFlagsTTip {
            get {
                return ResourceManager.GetString("polygon_GlobalTrackFlagsTTip", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Incoming limit track point.
        /// </summary>
        public static string polygon_Header_Flags_InLimit {
            get {
                return ResourceManager.GetString("polygon_Header_Flags_InLimit", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Incoming limit.
        /// </summary>
        public static string polygon_Header_Flags_InLimit_SMv3 {
            get {
                return ResourceManager.GetString("polygon_Header_Flags_InLimit_SMv3", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Outgoing limit track point.
        /// </summary>
        public static string polygon_Header_Flags_OutLimit {
            get {
                return ResourceManager.GetString("polygon_Header_Flags_OutLimit", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Radar Detection Points.
        /// </summary>
        public static string polygon_Header_Flags_RadarDetection_SMv3 {
            get {
                return ResourceManager.GetString("polygon_Header_Flags_RadarDetection_SMv3", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Target Detection Points.
        /// </summary>
        public static string polygon_Header_Flags_Targets {
            get {
                return ResourceManager.GetString("polygon_Header_Flags_Targets", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Incoming Limit Trackpoints\nSending without data if vehicle outside the global coverage zone.\n0 no\n1 During the global emission (global\nsection has to be enabled)\n.
        /// </summary>
        public static string polygon_InLimit_FlagsTTip_SMv3 {
            get {
                return ResourceManager.GetString("polygon_InLimit_FlagsTTip_SMv3", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Incoming Limit Track Points\nSending without data if vehicle outside the global coverage zone.\n0 no\n1 During the global emission (global\nsection has to be enabled)\n.
        /// </summary>
        public static string polygon_InLimitTrackFlagsTTip {
            get {
                return ResourceManager.GetString("polygon_InLimitTrackFlagsTTip", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Outgoing Limit Track Points\nSending without data if vehicle outside the global coverage zone.\n0 no\n1 During the global emission (global\nsection has to be enabled).
        /// </summary>
        public static string polygon_OutLimitTrackFlagsTTip {
            get {
                return ResourceManager.GetString("polygon_OutLimitTrackFlagsTTip", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Radar Detection Trackpoints.
        /// </summary>
        public static string polygon_RadarDetectionFlagsTTip_SMv3 {
            get {
                return ResourceManager.GetString("polygon_RadarDetectionFlagsTTip_SMv3", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Target Detection Points\nSending without data if vehicle outside the global coverage zone.\n0 no\n1 During the global emission (global section has to be enabled).
        /// </summary>
        public static string polygon_TargetsFlagsTTip {
            get {
                return ResourceManager.GetString("polygon_TargetsFlagsTTip", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to X-Direction (m/s).
        /// </summary>
        public static string polygon_XSpeedLabel {
            get {
                return ResourceManager.GetString("polygon_XSpeedLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Radar-X-Direction - radar 1 (m/s).
        /// </summary>
        public static string polygon_XSpeedLabel_RRF {
            get {
                return ResourceManager.GetString("polygon_XSpeedLabel_RRF", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Radar-X-Direction - radar 2 (m/s).
        /// </summary>
        public static string polygon_XSpeedLabel2_RRF {
            get {
                return ResourceManager.GetString("polygon_XSpeedLabel2_RRF", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Y-Direction (m/s).
        /// </summary>
        public static string polygon_YSpeedLabel {
            get {
                return ResourceManager.GetString("polygon_YSpeedLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Radar-Y-Direction - radar 1 (m/s).
        /// </summary>
        public static string polygon_YSpeedLabel_RRF {
            get {
                return ResourceManager.GetString("polygon_YSpeedLabel_RRF", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Radar-Y-Direction - radar 2 (m/s).
        /// </summary>
        public static string polygon_YSpeedLabel2_RRF {
            get {
                return ResourceManager.GetString("polygon_YSpeedLabel2_RRF", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Direction Detection Points.
        /// </summary>
        public static string polygonType_Direction {
            get {
                return ResourceManager.GetString("polygonType_Direction", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Disable Zone.
        /// </summary>
        public static string polygonType_Disable {
            get {
                return ResourceManager.GetString("polygonType_Disable", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Limit Detection Points.
        /// </summary>
        public static string polygonType_Limit {
            get {
                return ResourceManager.GetString("polygonType_Limit", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to ({0}/{1}) Points.
        /// </summary>
        public static string PolyTTip_NbPoints {
            get {
                return ResourceManager.GetString("PolyTTip_NbPoints", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap RightClick_Small {
            get {
                object obj = ResourceManager.GetObject("RightClick_Small", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Global.
        /// </summary>
        public static string RPC_ExtenderHeader_Global {
            get {
                return ResourceManager.GetString("RPC_ExtenderHeader_Global", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Trigger.
        /// </summary>
        public static string RPC_ExtenderHeader_Trigger {
            get {
                return ResourceManager.GetString("RPC_ExtenderHeader_Trigger", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Do you want to load the desktop {0}?.
        /// </summary>
        public static string sdlg_LoadDesktop {
            get {
                return ResourceManager.GetString("sdlg_LoadDesktop", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to You can&apos;t copy the configuration data, because no module opened.&lt;br/&gt;&lt;br/&gt;Please close the {0} and start the copy function from the {1}..
        /// </summary>
        public static string sdlg_NeedToClose {
            get {
                return ResourceManager.GetString("sdlg_NeedToClose", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Vehicle TMS loggen activated.&lt;br/&gt;&lt;br/&gt;&lt;br/&gt;Do you want to download TMS?.
        /// </summary>
        public static string sdlg_StartDownload {
            get {
                return ResourceManager.GetString("sdlg_StartDownload", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap sensor_ohneHintergrund {
            get {
                object obj = ResourceManager.GetObject("sensor_ohneHintergrund", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Outgoing detection [{0}m]: {1}&apos;{2}&apos;.
        /// </summary>
        public static string StatisticsParInfoTxtFmt {
            get {
                return ResourceManager.GetString("StatisticsParInfoTxtFmt", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Loading of map data aborted.
        /// </summary>
        public static string str_AbortLoadingMapData {
            get {
                return ResourceManager.GetString("str_AbortLoadingMapData", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Activate.
        /// </summary>
        public static string str_Activate {
            get {
                return ResourceManager.GetString("str_Activate", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Activate tracking for: ({0}) Sensors.
        /// </summary>
        public static string str_ActivatingTrackingFor {
            get {
                return ResourceManager.GetString("str_ActivatingTrackingFor", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Active.
        /// </summary>
        public static string str_Active {
            get {
                return ResourceManager.GetString("str_Active", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Actual.
        /// </summary>
        public static string str_Actual {
            get {
                return ResourceManager.GetString("str_Actual", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Address/Port.
        /// </summary>
        public static string str_Address_Port {
            get {
                return ResourceManager.GetString("str_Address_Port", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Currently active hardware configuration:.
        /// </summary>
        public static string str_AdjustConfig {
            get {
                return ResourceManager.GetString("str_AdjustConfig", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to All.
        /// </summary>
        public static string str_All {
            get {
                return ResourceManager.GetString("str_All", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Settings of the chosen hardware base generic wizard successfully loaded..
        /// </summary>
        public static string str_AllParameterReceived {
            get {
                return ResourceManager.GetString("str_AllParameterReceived", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to All Sensors.
        /// </summary>
        public static string str_AllSensors {
            get {
                return ResourceManager.GetString("str_AllSensors", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Angle.
        /// </summary>
        public static string str_Angle {
            get {
                return ResourceManager.GetString("str_Angle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Antenna.
        /// </summary>
        public static string str_Antenna {
            get {
                return ResourceManager.GetString("str_Antenna", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Apply.
        /// </summary>
        public static string str_Apply {
            get {
                return ResourceManager.GetString("str_Apply", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Apply.
        /// </summary>
        public static string str_ApplyChanges {
            get {
                return ResourceManager.GetString("str_ApplyChanges", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Approaching.
        /// </summary>
        public static string str_Approaching {
            get {
                return ResourceManager.GetString("str_Approaching", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Assigned.
        /// </summary>
        public static string str_Assigned {
            get {
                return ResourceManager.GetString("str_Assigned", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Auto.
        /// </summary>
        public static string str_Auto {
            get {
                return ResourceManager.GetString("str_Auto", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to AutoDetect connection settings.
        /// </summary>
        public static string str_AutoDetectConnectionSettings {
            get {
                return ResourceManager.GetString("str_AutoDetectConnectionSettings", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Checking CAN.
        /// </summary>
        public static string str_AutoDetectStatus_CANCheck {
            get {
                return ResourceManager.GetString("str_AutoDetectStatus_CANCheck", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Checking.
        /// </summary>
        public static string str_AutoDetectStatus_Checking {
            get {
                return ResourceManager.GetString("str_AutoDetectStatus_Checking", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Checking SMS Ethernet.
        /// </summary>
        public static string str_AutoDetectStatus_CheckingSMSEthernet {
            get {
                return ResourceManager.GetString("str_AutoDetectStatus_CheckingSMSEthernet", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Checking RS485.
        /// </summary>
        public static string str_AutoDetectStatus_RS485Check {
            get {
                return ResourceManager.GetString("str_AutoDetectStatus_RS485Check", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Wait for device...
        /// </summary>
        public static string str_AutoDetectStatus_Waiting {
            get {
                return ResourceManager.GetString("str_AutoDetectStatus_Waiting", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Auto Power Setting to:.
        /// </summary>
        public static string str_AutoPowerSetting {
            get {
                return ResourceManager.GetString("str_AutoPowerSetting", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Bad connection detected.
        /// </summary>
        public static string str_BadConnectionDetected {
            get {
                return ResourceManager.GetString("str_BadConnectionDetected", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Bandwidth.
        /// </summary>
        public static string str_Bandwidth {
            get {
                return ResourceManager.GetString("str_Bandwidth", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Baudrate.
        /// </summary>
        public static string str_Baudrate {
            get {
                return ResourceManager.GetString("str_Baudrate", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Beam Type.
        /// </summary>
        public static string str_BeamType {
            get {
                return ResourceManager.GetString("str_BeamType", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Bearing Line.
        /// </summary>
        public static string str_BearingLine {
            get {
                return ResourceManager.GetString("str_BearingLine", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Bearing Line End Point.
        /// </summary>
        public static string str_BearingLineEnd {
            get {
                return ResourceManager.GetString("str_BearingLineEnd", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to &lt;b&gt;Step 1:&lt;/b&gt;&lt;br/&gt;&lt;br/&gt;Please click on the starting point of the bearing line.&lt;br/&gt;&lt;br/&gt;The starting point is defined as the location from where you are looking along the bearing line, typically where the camera is placed..
        /// </summary>
        public static string str_BearingLineStepDescription1 {
            get {
                return ResourceManager.GetString("str_BearingLineStepDescription1", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to &lt;b&gt;Step 2:&lt;/b&gt;&lt;br/&gt;&lt;br/&gt;Please click on the end point of the bearing line.&lt;br/&gt;&lt;br/&gt;The end point is defined as the location where you are looking at along the bearing line, typically where the area of interest is located..
        /// </summary>
        public static string str_BearingLineStepDescription2 {
            get {
                return ResourceManager.GetString("str_BearingLineStepDescription2", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to 1st Click:.
        /// </summary>
        public static string str_BearingLineStepLabel1 {
            get {
                return ResourceManager.GetString("str_BearingLineStepLabel1", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to 2nd Click:.
        /// </summary>
        public static string str_BearingLineStepLabel2 {
            get {
                return ResourceManager.GetString("str_BearingLineStepLabel2", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Selected Sensor:.
        /// </summary>
        public static string str_BearingLineStepLabel3 {
            get {
                return ResourceManager.GetString("str_BearingLineStepLabel3", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Read.
        /// </summary>
        public static string str_btn_StaticIPRead {
            get {
                return ResourceManager.GetString("str_btn_StaticIPRead", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Write.
        /// </summary>
        public static string str_btn_StaticIPWrite {
            get {
                return ResourceManager.GetString("str_btn_StaticIPWrite", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Search.
        /// </summary>
        public static string str_btnAutoDetect {
            get {
                return ResourceManager.GetString("str_btnAutoDetect", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Auto Setting.
        /// </summary>
        public static string str_btnAutoFreqSet {
            get {
                return ResourceManager.GetString("str_btnAutoFreqSet", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Automatic setting of the most suitable transmission frequency determined by the SMS for the optimal antenna performance..
        /// </summary>
        public static string str_btnAutoFreqSetTTip {
            get {
                return ResourceManager.GetString("str_btnAutoFreqSetTTip", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Check Frequency.
        /// </summary>
        public static string str_btnCheckFreq {
            get {
                return ResourceManager.GetString("str_btnCheckFreq", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Measurement of the current used antenna transmission frequency..
        /// </summary>
        public static string str_btnCheckFreqTTip {
            get {
                return ResourceManager.GetString("str_btnCheckFreqTTip", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Bus.
        /// </summary>
        public static string str_Bus {
            get {
                return ResourceManager.GetString("str_Bus", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Camera.
        /// </summary>
        public static string str_Camera {
            get {
                return ResourceManager.GetString("str_Camera", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Attached Sensor:.
        /// </summary>
        public static string str_CameraPopUp_AttachedSensor {
            get {
                return ResourceManager.GetString("str_CameraPopUp_AttachedSensor", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to IP Address:.
        /// </summary>
        public static string str_CameraPopUp_IPAddress {
            get {
                return ResourceManager.GetString("str_CameraPopUp_IPAddress", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Not attached.
        /// </summary>
        public static string str_CameraPopUp_NotAttached {
            get {
                return ResourceManager.GetString("str_CameraPopUp_NotAttached", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Configurator.Cameras.
        /// </summary>
        public static string str_Cameras_Key {
            get {
                return ResourceManager.GetString("str_Cameras_Key", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to You can configure the attributes of the connected cameras..
        /// </summary>
        public static string str_Cameras_Subtitle {
            get {
                return ResourceManager.GetString("str_Cameras_Subtitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cameras.
        /// </summary>
        public static string str_Cameras_Title {
            get {
                return ResourceManager.GetString("str_Cameras_Title", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to CAN.
        /// </summary>
        public static string str_CAN {
            get {
                return ResourceManager.GetString("str_CAN", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cancel.
        /// </summary>
        public static string str_Cancel {
            get {
                return ResourceManager.GetString("str_Cancel", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Set to default config.
        /// </summary>
        public static string str_CancelBatch {
            get {
                return ResourceManager.GetString("str_CancelBatch", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to CAN Bus with the specifications [{0}] is not sufficient for the vision system functions..
        /// </summary>
        public static string str_CANSpec_FunctionsNotWorking {
            get {
                return ResourceManager.GetString("str_CANSpec_FunctionsNotWorking", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Insufficient.
        /// </summary>
        public static string str_CANSpec_Insufficient {
            get {
                return ResourceManager.GetString("str_CANSpec_Insufficient", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Missing interface type(s) for moving objects: [{0}]!.
        /// </summary>
        public static string str_CANSpec_MissingIntTypes {
            get {
                return ResourceManager.GetString("str_CANSpec_MissingIntTypes", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Qualified.
        /// </summary>
        public static string str_CANSPec_Qualified {
            get {
                return ResourceManager.GetString("str_CANSPec_Qualified", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Device(s) parameters have been changed - do you want to save this device(s) parameters to HW?.
        /// </summary>
        public static string str_ChangedParameterForSensors {
            get {
                return ResourceManager.GetString("str_ChangedParameterForSensors", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Please change network configuration, so that the device is up and running..
        /// </summary>
        public static string str_ChangeNetworkSettingsOfDevice {
            get {
                return ResourceManager.GetString("str_ChangeNetworkSettingsOfDevice", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Check.
        /// </summary>
        public static string str_Check {
            get {
                return ResourceManager.GetString("str_Check", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The antenna frequency could not be read..
        /// </summary>
        public static string str_CheckAntenna_error {
            get {
                return ResourceManager.GetString("str_CheckAntenna_error", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A general error occurred. Please make sure that the device is connected properly..
        /// </summary>
        public static string str_CheckAntenna_generalError {
            get {
                return ResourceManager.GetString("str_CheckAntenna_generalError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Configuration successful.
        /// </summary>
        public static string str_CheckConfigForSensorsSuccessful {
            get {
                return ResourceManager.GetString("str_CheckConfigForSensorsSuccessful", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Check Connections.
        /// </summary>
        public static string str_CheckConnections {
            get {
                return ResourceManager.GetString("str_CheckConnections", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Please check the connection wiring.
        /// </summary>
        public static string str_CheckConnectionWiring {
            get {
                return ResourceManager.GetString("str_CheckConnectionWiring", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Class '{0}' not supported in version '{1}'..
        /// </summary>
        public static string str_ClassNotSupported {
            get {
                return ResourceManager.GetString("str_ClassNotSupported", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Client.
        /// </summary>
        public static string str_Client {
            get {
                return ResourceManager.GetString("str_Client", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Comhub for 'SDLC'.
        /// </summary>
        public static string str_ComHubForSDLC {
            get {
                return ResourceManager.GetString("str_ComHubForSDLC", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to ComHub.
        /// </summary>
        public static string str_ComHubNetIDHeader {
            get {
                return ResourceManager.GetString("str_ComHubNetIDHeader", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Comhub.
        /// </summary>
        public static string str_CommConnectorHdr {
            get {
                return ResourceManager.GetString("str_CommConnectorHdr", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Device.
        /// </summary>
        public static string str_CommDevice {
            get {
                return ResourceManager.GetString("str_CommDevice", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Do you really delete this connection?.
        /// </summary>
        public static string str_CommSelect_RemoveConnection {
            get {
                return ResourceManager.GetString("str_CommSelect_RemoveConnection", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Do you really delete TMIB&apos;{0}&apos;?.
        /// </summary>
        public static string str_CommSelect_RemoveTMIB {
            get {
                return ResourceManager.GetString("str_CommSelect_RemoveTMIB", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to COM-Port.
        /// </summary>
        public static string str_COMPort {
            get {
                return ResourceManager.GetString("str_COMPort", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Configuration of sensors failed, there are interferences between radars.
        ///Would you write the device(s) parameters to HW? Problems may occur due to interferences.
        ///We recommend to cancel the writing and to perform the &quot;Adjust Configuration of Device&quot; in the &quot;Sensors&quot; wizard..
        /// </summary>
        public static string str_ConfigForSensorsInterferences {
            get {
                return ResourceManager.GetString("str_ConfigForSensorsInterferences", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Configuration process of sensors successful.
        ///Would you write the configuration of sensors to HW?.
        /// </summary>
        public static string str_ConfigForSensorsSuccessful {
            get {
                return ResourceManager.GetString("str_ConfigForSensorsSuccessful", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Configuration.
        /// </summary>
        public static string str_Configuration {
            get {
                return ResourceManager.GetString("str_Configuration", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to AssignedID: {0}.
        /// </summary>
        public static string str_ConnectionProxy_AssignedID {
            get {
                return ResourceManager.GetString("str_ConnectionProxy_AssignedID", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Please check the connection topology of the devices..
        /// </summary>
        public static string str_ConnectionProxy_CheckTopology {
            get {
                return ResourceManager.GetString("str_ConnectionProxy_CheckTopology", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to DetectedID: {0}.
        /// </summary>
        public static string str_ConnectionProxy_DetectedID {
            get {
                return ResourceManager.GetString("str_ConnectionProxy_DetectedID", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Checking received serials CAN-Bus-uids as ok.
        /// </summary>
        public static string str_ConnectionProxy_IDOK {
            get {
                return ResourceManager.GetString("str_ConnectionProxy_IDOK", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to ({0}) unknown CAN-Bus-uid(s) found.
        ///Please check the connection topology of the sensors..
        /// </summary>
        public static string str_ConnectionProxy_UnkownSerialsFound {
            get {
                return ResourceManager.GetString("str_ConnectionProxy_UnkownSerialsFound", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to ID: ({0}) unknown CAN-Bus-uids received.
        /// </summary>
        public static string str_ConnectionProxy_UnkownSerialsReceived {
            get {
                return ResourceManager.GetString("str_ConnectionProxy_UnkownSerialsReceived", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to ({0}) unknown CAN-Bus-uids received.
        ///Please check the connection topology of devices..
        /// </summary>
        public static string str_ConnectionProxy_UnkownTMIBSerialsFound {
            get {
                return ResourceManager.GetString("str_ConnectionProxy_UnkownTMIBSerialsFound", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Connect to server.
        /// </summary>
        public static string str_ConnectToServer {
            get {
                return ResourceManager.GetString("str_ConnectToServer", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to File(s) successfully released.
        ///
        ///File(s) destination: &lt;{0}&gt;.
        /// </summary>
        public static string str_ContextMenuItemText {
            get {
                return ResourceManager.GetString("str_ContextMenuItemText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Coprocessor-ID.
        /// </summary>
        public static string str_CoProcessor_ID {
            get {
                return ResourceManager.GetString("str_CoProcessor_ID", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Coprocessor ID.
        /// </summary>
        public static string str_CoProcessorID {
            get {
                return ResourceManager.GetString("str_CoProcessorID", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Couldn&apos;t detect firmware version for id &apos;{0}&apos;..
        /// </summary>
        public static string str_CouldNotDetectFirmwareVersionFor {
            get {
                return ResourceManager.GetString("str_CouldNotDetectFirmwareVersionFor", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Could not get &apos;{0}&apos; from sensor with unique id [{1}]..
        /// </summary>
        public static string str_CouldNotGetParameterFromSensor {
            get {
                return ResourceManager.GetString("str_CouldNotGetParameterFromSensor", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Couldn&apos;t get sensor hardware parameters!.
        /// </summary>
        public static string str_CouldNotGetSensorHWParams {
            get {
                return ResourceManager.GetString("str_CouldNotGetSensorHWParams", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Count.
        /// </summary>
        public static string str_Count {
            get {
                return ResourceManager.GetString("str_Count", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Traffic Angle Coverage.
        /// </summary>
        public static string str_Coverage_TrafficAngle {
            get {
                return ResourceManager.GetString("str_Coverage_TrafficAngle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Create New.
        /// </summary>
        public static string str_CreateNew {
            get {
                return ResourceManager.GetString("str_CreateNew", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Current.
        /// </summary>
        public static string str_Current {
            get {
                return ResourceManager.GetString("str_Current", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to dBm.
        /// </summary>
        public static string str_DBM {
            get {
                return ResourceManager.GetString("str_DBM", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Details.
        /// </summary>
        public static string str_Details {
            get {
                return ResourceManager.GetString("str_Details", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Detected.
        /// </summary>
        public static string str_Detected {
            get {
                return ResourceManager.GetString("str_Detected", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Device.
        /// </summary>
        public static string str_Device {
            get {
                return ResourceManager.GetString("str_Device", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Device ID.
        /// </summary>
        public static string str_Device_ID {
            get {
                return ResourceManager.GetString("str_Device_ID", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Device Id.
        /// </summary>
        public static string str_DeviceID {
            get {
                return ResourceManager.GetString("str_DeviceID", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Device Information.
        /// </summary>
        public static string str_DeviceParameter {
            get {
                return ResourceManager.GetString("str_DeviceParameter", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Devices are:.
        /// </summary>
        public static string str_DevicesAre {
            get {
                return ResourceManager.GetString("str_DevicesAre", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Server is:.
        /// </summary>
        public static string str_DevicesAreServer {
            get {
                return ResourceManager.GetString("str_DevicesAreServer", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The selected settings differ from the actual ones.
        ///Do you really want to apply?.
        /// </summary>
        public static string str_DifferentValuesDetected_Apply {
            get {
                return ResourceManager.GetString("str_DifferentValuesDetected_Apply", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Distance.
        /// </summary>
        public static string str_Distance {
            get {
                return ResourceManager.GetString("str_Distance", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Duplicate Bus.
        /// </summary>
        public static string str_DuplicateBusDetected {
            get {
                return ResourceManager.GetString("str_DuplicateBusDetected", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Ensure that each camera is connected to a different bus to avoid data loss..
        /// </summary>
        public static string str_DuplicateBusTTipHelp {
            get {
                return ResourceManager.GetString("str_DuplicateBusTTipHelp", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to East.
        /// </summary>
        public static string str_EastAbbreviation {
            get {
                return ResourceManager.GetString("str_EastAbbreviation", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to El.:.
        /// </summary>
        public static string str_ElevationAngle_Prefix {
            get {
                return ResourceManager.GetString("str_ElevationAngle_Prefix", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Equal.
        /// </summary>
        public static string str_Equal {
            get {
                return ResourceManager.GetString("str_Equal", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Disable of USE/ETA is not possible -&gt;
        ///The other needed sensor will not get any event..
        /// </summary>
        public static string str_errDisableUSETATrigger {
            get {
                return ResourceManager.GetString("str_errDisableUSETATrigger", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Error during getting parameter from sensor for parameter.
        /// </summary>
        public static string str_ErrorGettingParameter {
            get {
                return ResourceManager.GetString("str_ErrorGettingParameter", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to An error occured during relay selection.
        ///Please try again..
        /// </summary>
        public static string str_errRelaySelection {
            get {
                return ResourceManager.GetString("str_errRelaySelection", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Error comitting remove of USE/ETA.
        /// </summary>
        public static string str_errRemoveUSETATrigger {
            get {
                return ResourceManager.GetString("str_errRemoveUSETATrigger", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Ethernet.
        /// </summary>
        public static string str_Ethernet {
            get {
                return ResourceManager.GetString("str_Ethernet", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to UDP.
        /// </summary>
        public static string str_ethMode_UDP {
            get {
                return ResourceManager.GetString("str_ethMode_UDP", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Exit.
        /// </summary>
        public static string str_Exit {
            get {
                return ResourceManager.GetString("str_Exit", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Extent.
        /// </summary>
        public static string str_Extent {
            get {
                return ResourceManager.GetString("str_Extent", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Fetching required parameter of type &apos;{0}&apos; for all associated radar sensors at com hub &apos;{1}&apos;..
        /// </summary>
        public static string str_FetchingRequiredParameter {
            get {
                return ResourceManager.GetString("str_FetchingRequiredParameter", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Fetching required parameter of type &apos;{0}&apos; for all radar sensors..
        /// </summary>
        public static string str_FetchingRequiredParameterFor {
            get {
                return ResourceManager.GetString("str_FetchingRequiredParameterFor", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Finetuning.
        /// </summary>
        public static string str_Finetuning {
            get {
                return ResourceManager.GetString("str_Finetuning", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Fixed.
        /// </summary>
        public static string str_Fixed {
            get {
                return ResourceManager.GetString("str_Fixed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Frequency Band.
        /// </summary>
        public static string str_FrequencyBand {
            get {
                return ResourceManager.GetString("str_FrequencyBand", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Frequency ID.
        /// </summary>
        public static string str_FrequencyId {
            get {
                return ResourceManager.GetString("str_FrequencyId", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to deg.
        /// </summary>
        public static string str_GradUnit {
            get {
                return ResourceManager.GetString("str_GradUnit", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to High.
        /// </summary>
        public static string str_High {
            get {
                return ResourceManager.GetString("str_High", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to bitmap‘y’-mtd.bmp/mbp;bitmap‘y’-norm.bmp/mbp;bitmap‘y’-4c.bmp/mbp;bitmap‘y’.bmp/mbp.
        /// </summary>
        public static string str_Images_NameOfFiles {
            get {
                return ResourceManager.GetString("str_Images_NameOfFiles", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Inactive.
        /// </summary>
        public static string str_Inactive {
            get {
                return ResourceManager.GetString("str_Inactive", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Info about a single sensor can be found in the left panel under &apos;Sensor-Assignment&apos;. Click on any point of the map to deselect the sensor..
        /// </summary>
        public static string str_InfoSensorAssignment {
            get {
                return ResourceManager.GetString("str_InfoSensorAssignment", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Click on any point of the map to deselect the sensor..
        /// </summary>
        public static string str_InfoSensorAssignment_DeselectInfo {
            get {
                return ResourceManager.GetString("str_InfoSensorAssignment_DeselectInfo", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Invalid multicast address: &apos;{0}&apos;.
        /// </summary>
        public static string str_InvalidMulticastAddress {
            get {
                return ResourceManager.GetString("str_InvalidMulticastAddress", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to IP Address.
        /// </summary>
        public static string str_IPAddress {
            get {
                return ResourceManager.GetString("str_IPAddress", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Couldn&apos;t convert settings to new camera enlargement functionality! .
        /// </summary>
        public static string str_IW_WM_Convert_CouldNotConvertSettings {
            get {
                return ResourceManager.GetString("str_IW_WM_Convert_CouldNotConvertSettings", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Couldn&apos;t load settings file &apos;{0}&apos;.
        /// </summary>
        public static string str_IW_WM_Convert_CouldNotLoadSettings {
            get {
                return ResourceManager.GetString("str_IW_WM_Convert_CouldNotLoadSettings", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Select settings file created with the SirSet (used for legacy SIRs).
        /// </summary>
        public static string str_IW_WM_Convert_dscr {
            get {
                return ResourceManager.GetString("str_IW_WM_Convert_dscr", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Empty project created.
        /// </summary>
        public static string str_IW_WM_Convert_EmptyProjectCreated {
            get {
                return ResourceManager.GetString("str_IW_WM_Convert_EmptyProjectCreated", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Selected file is not a valid settings file!.
        /// </summary>
        public static string str_IW_WM_Convert_InvalidOrOldSettings {
            get {
                return ResourceManager.GetString("str_IW_WM_Convert_InvalidOrOldSettings", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Convert Legacy Settings.
        /// </summary>
        public static string str_IW_WM_Convert_Key {
            get {
                return ResourceManager.GetString("str_IW_WM_Convert_Key", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Modify the hardware configuration of the currently active configuration.
        /// </summary>
        public static string str_IW_WM_Current_dscr {
            get {
                return ResourceManager.GetString("str_IW_WM_Current_dscr", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Reassign/Import.
        /// </summary>
        public static string str_IW_WM_Current_Key {
            get {
                return ResourceManager.GetString("str_IW_WM_Current_Key", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Import the hardware configuration from device (will override cam up/downconvention).
        /// </summary>
        public static string str_IW_WM_Import_dscr {
            get {
                return ResourceManager.GetString("str_IW_WM_Import_dscr", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Create New From Hardware.
        /// </summary>
        public static string str_IW_WM_Import_Key {
            get {
                return ResourceManager.GetString("str_IW_WM_Import_Key", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Create a new hardware configuration with preset build, module inventory and mounting options..
        /// </summary>
        public static string str_IW_WM_New_dscr {
            get {
                return ResourceManager.GetString("str_IW_WM_New_dscr", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Create New.
        /// </summary>
        public static string str_IW_WM_New_Key {
            get {
                return ResourceManager.GetString("str_IW_WM_New_Key", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Create a new arterial lane configuration by combining lanes from different downlooking hardware configurations.
        /// </summary>
        public static string str_IW_WM_NewArterial_dscr {
            get {
                return ResourceManager.GetString("str_IW_WM_NewArterial_dscr", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Create New Arterial.
        /// </summary>
        public static string str_IW_WM_NewArterial_Key {
            get {
                return ResourceManager.GetString("str_IW_WM_NewArterial_Key", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Create a new hardware configuration with preset build, module inventory and mounting options. Enforcement specific settings will be added automatically..
        /// </summary>
        public static string str_IW_WM_NewEnforcement_dscr {
            get {
                return ResourceManager.GetString("str_IW_WM_NewEnforcement_dscr", resourceCulture);
            }
        }
    }
}
