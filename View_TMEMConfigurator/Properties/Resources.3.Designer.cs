namespace SmartFrame.Modules.View.TMEMConfigurator.Properties
{
    public partial class Resources
    {
        public static string IWLanes_TrafficFlowDirectionButton
        {
            get
            {
                return ResourceManager.GetString("IWLanes_TrafficFlowDirectionButton", resourceCulture);
            }
        }

        public static string IWLanesZones_ApplyAllTTip
        {
            get
            {
                return ResourceManager.GetString("IWLanesZones_ApplyAllTTip", resourceCulture);
            }
        }

        public static string IWLanesZones_LoadAllTTip
        {
            get
            {
                return ResourceManager.GetString("IWLanesZones_LoadAllTTip", resourceCulture);
            }
        }

        public static string IWLanesZones_MLineTypeChangeWarning
        {
            get
            {
                return ResourceManager.GetString("IWLanesZones_MLineTypeChangeWarning", resourceCulture);
            }
        }

        public static string IWMAssSensorValidation_Info
        {
            get
            {
                return ResourceManager.GetString("IWMAssSensorValidation_Info", resourceCulture);
            }
        }

        public static string IWMAssSensorValidation_NoCompass
        {
            get
            {
                return ResourceManager.GetString("IWMAssSensorValidation_NoCompass", resourceCulture);
            }
        }

        public static string IWOverlay_NoOverlay
        {
            get
            {
                return ResourceManager.GetString("IWOverlay_NoOverlay", resourceCulture);
            }
        }

        public static string IWRelays_AssignedRelays
        {
            get
            {
                return ResourceManager.GetString("IWRelays_AssignedRelays", resourceCulture);
            }
        }

        public static string IWRelays_bgwApply_0
        {
            get
            {
                return ResourceManager.GetString("IWRelays_bgwApply_0", resourceCulture);
            }
        }

        public static string IWRelays_bgwApplyTestRelay
        {
            get
            {
                return ResourceManager.GetString("IWRelays_bgwApplyTestRelay", resourceCulture);
            }
        }

        public static string IWRelays_bgwClearTestRelay
        {
            get
            {
                return ResourceManager.GetString("IWRelays_bgwClearTestRelay", resourceCulture);
            }
        }

        public static string IWRelays_bgwLoad_0
        {
            get
            {
                return ResourceManager.GetString("IWRelays_bgwLoad_0", resourceCulture);
            }
        }

        public static string IWRelays_FailSafeHeader
        {
            get
            {
                return ResourceManager.GetString("IWRelays_FailSafeHeader", resourceCulture);
            }
        }

        public static string IWRelays_FSRelays
        {
            get
            {
                return ResourceManager.GetString("IWRelays_FSRelays", resourceCulture);
            }
        }

        public static string IWRelays_FSRelaysTTip
        {
            get
            {
                return ResourceManager.GetString("IWRelays_FSRelaysTTip", resourceCulture);
            }
        }

        public static string IWRelays_HysteresisTTip
        {
            get
            {
                return ResourceManager.GetString("IWRelays_HysteresisTTip", resourceCulture);
            }
        }

        public static string IWRelays_MatrixLabel
        {
            get
            {
                return ResourceManager.GetString("IWRelays_MatrixLabel", resourceCulture);
            }
        }

        public static string IWRelays_PulseDelayLabel
        {
            get
            {
                return ResourceManager.GetString("IWRelays_PulseDelayLabel", resourceCulture);
            }
        }

        public static string IWRelays_PulseDurationLabel
        {
            get
            {
                return ResourceManager.GetString("IWRelays_PulseDurationLabel", resourceCulture);
            }
        }

        public static string IWRelays_PulseExtensionLabel
        {
            get
            {
                return ResourceManager.GetString("IWRelays_PulseExtensionLabel", resourceCulture);
            }
        }

        public static string IWRelays_PulseParameterHeader
        {
            get
            {
                return ResourceManager.GetString("IWRelays_PulseParameterHeader", resourceCulture);
            }
        }

        public static string IWRelays_PulsePeriodLabel
        {
            get
            {
                return ResourceManager.GetString("IWRelays_PulsePeriodLabel", resourceCulture);
            }
        }

        public static string IWRelays_PulseSecDelayLabel
        {
            get
            {
                return ResourceManager.GetString("IWRelays_PulseSecDelayLabel", resourceCulture);
            }
        }

        public static string IWRelays_PulseTypeFunction
        {
            get
            {
                return ResourceManager.GetString("IWRelays_PulseTypeFunction", resourceCulture);
            }
        }

        public static string IWRelays_PulseTypePresence
        {
            get
            {
                return ResourceManager.GetString("IWRelays_PulseTypePresence", resourceCulture);
            }
        }

        public static string IWRelays_PulseTypeSingle
        {
            get
            {
                return ResourceManager.GetString("IWRelays_PulseTypeSingle", resourceCulture);
            }
        }

        public static string IWRelays_strDelay
        {
            get
            {
                return ResourceManager.GetString("IWRelays_strDelay", resourceCulture);
            }
        }

        public static string IWRelays_strFSActivated
        {
            get
            {
                return ResourceManager.GetString("IWRelays_strFSActivated", resourceCulture);
            }
        }

        public static string IWRelays_strFSDeactivated
        {
            get
            {
                return ResourceManager.GetString("IWRelays_strFSDeactivated", resourceCulture);
            }
        }

        public static string IWRelays_strHysteresis
        {
            get
            {
                return ResourceManager.GetString("IWRelays_strHysteresis", resourceCulture);
            }
        }

        public static string IWRelays_strThreshold
        {
            get
            {
                return ResourceManager.GetString("IWRelays_strThreshold", resourceCulture);
            }
        }

        public static string IWRelays_TestRelayHeader
        {
            get
            {
                return ResourceManager.GetString("IWRelays_TestRelayHeader", resourceCulture);
            }
        }

        public static string IWRelays_TT_SelectSensor
        {
            get
            {
                return ResourceManager.GetString("IWRelays_TT_SelectSensor", resourceCulture);
            }
        }

        public static string IWRelaysNOCToolTip
        {
            get
            {
                return ResourceManager.GetString("IWRelaysNOCToolTip", resourceCulture);
            }
        }

        public static string IWSensor_AutoDetect_CANLabel
        {
            get
            {
                return ResourceManager.GetString("IWSensor_AutoDetect_CANLabel", resourceCulture);
            }
        }

        public static string IWSensor_AutoDetect_IPLabel
        {
            get
            {
                return ResourceManager.GetString("IWSensor_AutoDetect_IPLabel", resourceCulture);
            }
        }

        public static string IWSensor_AutoDetect_RS485Label
        {
            get
            {
                return ResourceManager.GetString("IWSensor_AutoDetect_RS485Label", resourceCulture);
            }
        }

        public static string IWSensor_BeamSelectorTTip
        {
            get
            {
                return ResourceManager.GetString("IWSensor_BeamSelectorTTip", resourceCulture);
            }
        }

        public static string IWSensor_CompleteInstallation_CCFailed
        {
            get
            {
                return ResourceManager.GetString("IWSensor_CompleteInstallation_CCFailed", resourceCulture);
            }
        }

        public static string IWSensor_CompleteInstallation_FixedDBMBWFailed
        {
            get
            {
                return ResourceManager.GetString("IWSensor_CompleteInstallation_FixedDBMBWFailed", resourceCulture);
            }
        }

        public static string IWSensor_CompleteInstallation_Invalid
        {
            get
            {
                return ResourceManager.GetString("IWSensor_CompleteInstallation_Invalid", resourceCulture);
            }
        }

        public static string IWSensor_CompleteInstallation_QueryException
        {
            get
            {
                return ResourceManager.GetString("IWSensor_CompleteInstallation_QueryException", resourceCulture);
            }
        }

        public static string IWSensor_CompleteInstallation_SetupPositionFailed
        {
            get
            {
                return ResourceManager.GetString("IWSensor_CompleteInstallation_SetupPositionFailed", resourceCulture);
            }
        }

        public static string IWSensor_CompleteInstallation_SplineInfoHeader
        {
            get
            {
                return ResourceManager.GetString("IWSensor_CompleteInstallation_SplineInfoHeader", resourceCulture);
            }
        }

        public static string IWSensor_CompleteInstallation_WrongFB_DetectedInvalidFB
        {
            get
            {
                return ResourceManager.GetString("IWSensor_CompleteInstallation_WrongFB_DetectedInvalidFB", resourceCulture);
            }
        }

        public static string IWSensor_FreqBandTTip
        {
            get
            {
                return ResourceManager.GetString("IWSensor_FreqBandTTip", resourceCulture);
            }
        }

        public static string IWSensor_PossibleInterferences
        {
            get
            {
                return ResourceManager.GetString("IWSensor_PossibleInterferences", resourceCulture);
            }
        }

        public static string IWSensor_ShowBeamBtnTTip
        {
            get
            {
                return ResourceManager.GetString("IWSensor_ShowBeamBtnTTip", resourceCulture);
            }
        }

        public static string IWSensor_WaveFormTTip
        {
            get
            {
                return ResourceManager.GetString("IWSensor_WaveFormTTip", resourceCulture);
            }
        }

        public static string IWSensors_UndefinedSNRExist
        {
            get
            {
                return ResourceManager.GetString("IWSensors_UndefinedSNRExist", resourceCulture);
            }
        }

        public static string IWTrigger_btn_ClearSelection
        {
            get
            {
                return ResourceManager.GetString("IWTrigger_btn_ClearSelection", resourceCulture);
            }
        }

        public static string IWTrigger_ErrorUndefinedSensor
        {
            get
            {
                return ResourceManager.GetString("IWTrigger_ErrorUndefinedSensor", resourceCulture);
            }
        }

        public static string IWTrigger_ErrorUndefinedZone
        {
            get
            {
                return ResourceManager.GetString("IWTrigger_ErrorUndefinedZone", resourceCulture);
            }
        }

        public static string IWTrigger_USETAmoveTriggerError
        {
            get
            {
                return ResourceManager.GetString("IWTrigger_USETAmoveTriggerError", resourceCulture);
            }
        }

        public static string IWTrigger_WarningMaxNbOfLanes
        {
            get
            {
                return ResourceManager.GetString("IWTrigger_WarningMaxNbOfLanes", resourceCulture);
            }
        }

        public static string IWTrigger_WarningNbObjectsOfLane
        {
            get
            {
                return ResourceManager.GetString("IWTrigger_WarningNbObjectsOfLane", resourceCulture);
            }
        }

        public static string IWTrigger_WarningOldSensor
        {
            get
            {
                return ResourceManager.GetString("IWTrigger_WarningOldSensor", resourceCulture);
            }
        }

        public static string IWTrigger_WarningTooComplexZones
        {
            get
            {
                return ResourceManager.GetString("IWTrigger_WarningTooComplexZones", resourceCulture);
            }
        }

        public static string IWTrigger_WarningTooManyMLines
        {
            get
            {
                return ResourceManager.GetString("IWTrigger_WarningTooManyMLines", resourceCulture);
            }
        }

        public static string IWTrigger_WarningTooManyMLinesTTip
        {
            get
            {
                return ResourceManager.GetString("IWTrigger_WarningTooManyMLinesTTip", resourceCulture);
            }
        }

        public static string IWTriggerPoint_FunctionPrefx
        {
            get
            {
                return ResourceManager.GetString("IWTriggerPoint_FunctionPrefx", resourceCulture);
            }
        }

        public static string IWTriggerPoint_MaxHeadingDiff
        {
            get
            {
                return ResourceManager.GetString("IWTriggerPoint_MaxHeadingDiff", resourceCulture);
            }
        }

        public static string IWTriggerPoint_MinMileage
        {
            get
            {
                return ResourceManager.GetString("IWTriggerPoint_MinMileage", resourceCulture);
            }
        }

        public static string IWTriggerPoint_ObjectClasses
        {
            get
            {
                return ResourceManager.GetString("IWTriggerPoint_ObjectClasses", resourceCulture);
            }
        }

        public static string IWTriggerPoint_QueueMaxSpeedHeader
        {
            get
            {
                return ResourceManager.GetString("IWTriggerPoint_QueueMaxSpeedHeader", resourceCulture);
            }
        }

        public static string IWTriggerPoint_QueueMaxSpeedTTip
        {
            get
            {
                return ResourceManager.GetString("IWTriggerPoint_QueueMaxSpeedTTip", resourceCulture);
            }
        }

        public static string IWTriggerPoint_QueueMinLengthHeader
        {
            get
            {
                return ResourceManager.GetString("IWTriggerPoint_QueueMinLengthHeader", resourceCulture);
            }
        }

        public static string IWTriggerPoint_QueueMinLengthTTip
        {
            get
            {
                return ResourceManager.GetString("IWTriggerPoint_QueueMinLengthTTip", resourceCulture);
            }
        }

        public static string IWTriggerPoint_RangeOffset
        {
            get
            {
                return ResourceManager.GetString("IWTriggerPoint_RangeOffset", resourceCulture);
            }
        }

        public static string IWTriggerPoint_RelayPrefix
        {
            get
            {
                return ResourceManager.GetString("IWTriggerPoint_RelayPrefix", resourceCulture);
            }
        }

        public static string IWTriggerPoint_TimeOffset
        {
            get
            {
                return ResourceManager.GetString("IWTriggerPoint_TimeOffset", resourceCulture);
            }
        }

        public static string IWTriggerPoint_TimeOffset_Seconds
        {
            get
            {
                return ResourceManager.GetString("IWTriggerPoint_TimeOffset_Seconds", resourceCulture);
            }
        }

        public static string IWTriggerPoint_UnSelectAll
        {
            get
            {
                return ResourceManager.GetString("IWTriggerPoint_UnSelectAll", resourceCulture);
            }
        }

        public static string IWTriggers_AssignRelay
        {
            get
            {
                return ResourceManager.GetString("IWTriggers_AssignRelay", resourceCulture);
            }
        }

        public static string IWTriggers_RelaysTTip
        {
            get
            {
                return ResourceManager.GetString("IWTriggers_RelaysTTip", resourceCulture);
            }
        }

        public static string IWTriggers_TT_Create
        {
            get
            {
                return ResourceManager.GetString("IWTriggers_TT_Create", resourceCulture);
            }
        }

        public static string IWTriggers_TT_Delete
        {
            get
            {
                return ResourceManager.GetString("IWTriggers_TT_Delete", resourceCulture);
            }
        }

        public static string IWZone_btn_AttachTo
        {
            get
            {
                return ResourceManager.GetString("IWZone_btn_AttachTo", resourceCulture);
            }
        }

        public static string IWZone_btn_DetachFrom
        {
            get
            {
                return ResourceManager.GetString("IWZone_btn_DetachFrom", resourceCulture);
            }
        }

        public static string IWZone_PopulateOver
        {
            get
            {
                return ResourceManager.GetString("IWZone_PopulateOver", resourceCulture);
            }
        }

        public static string IWZone_RangePrefix
        {
            get
            {
                return ResourceManager.GetString("IWZone_RangePrefix", resourceCulture);
            }
        }

        public static string IWZone_strNoZoneAvailable
        {
            get
            {
                return ResourceManager.GetString("IWZone_strNoZoneAvailable", resourceCulture);
            }
        }

        public static string IWZone_WidthSource
        {
            get
            {
                return ResourceManager.GetString("IWZone_WidthSource", resourceCulture);
            }
        }

        public static System.Drawing.Bitmap LaneHead
        {
            get
            {
                object obj = ResourceManager.GetObject("LaneHead", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static string lbl_Active
        {
            get
            {
                return ResourceManager.GetString("lbl_Active", resourceCulture);
            }
        }

        public static string lbl_Address
        {
            get
            {
                return ResourceManager.GetString("lbl_Address", resourceCulture);
            }
        }

        public static string lbl_AliveMulticastAddress
        {
            get
            {
                return ResourceManager.GetString("lbl_AliveMulticastAddress", resourceCulture);
            }
        }

        public static string lbl_Check
        {
            get
            {
                return ResourceManager.GetString("lbl_Check", resourceCulture);
            }
        }

        public static string lbl_FieldOfView
        {
            get
            {
                return ResourceManager.GetString("lbl_FieldOfView", resourceCulture);
            }
        }

        public static string lbl_State
        {
            get
            {
                return ResourceManager.GetString("lbl_State", resourceCulture);
            }
        }

        public static string lbl_TargetHostAddress
        {
            get
            {
                return ResourceManager.GetString("lbl_TargetHostAddress", resourceCulture);
            }
        }

        public static string lbl_TargetIP
        {
            get
            {
                return ResourceManager.GetString("lbl_TargetIP", resourceCulture);
            }
        }

        public static string lbl_Times
        {
            get
            {
                return ResourceManager.GetString("lbl_Times", resourceCulture);
            }
        }

        public static string lbl_Type
        {
            get
            {
                return ResourceManager.GetString("lbl_Type", resourceCulture);
            }
        }

        public static string lbl_WrongAntShortcut
        {
            get
            {
                return ResourceManager.GetString("lbl_WrongAntShortcut", resourceCulture);
            }
        }

        public static string lbl_WrongAntTTip
        {
            get
            {
                return ResourceManager.GetString("lbl_WrongAntTTip", resourceCulture);
            }
        }

        public static string lbl_WrongBWShortcut
        {
            get
            {
                return ResourceManager.GetString("lbl_WrongBWShortcut", resourceCulture);
            }
        }

        public static string lbl_WrongBWTTip
        {
            get
            {
                return ResourceManager.GetString("lbl_WrongBWTTip", resourceCulture);
            }
        }

        public static string lbl_WrongCoProIDShortcut
        {
            get
            {
                return ResourceManager.GetString("lbl_WrongCoProIDShortcut", resourceCulture);
            }
        }

        public static string lbl_WrongCoProIDTTip
        {
            get
            {
                return ResourceManager.GetString("lbl_WrongCoProIDTTip", resourceCulture);
            }
        }

        public static string lbl_WrongDBMShortcut
        {
            get
            {
                return ResourceManager.GetString("lbl_WrongDBMShortcut", resourceCulture);
            }
        }

        public static string lbl_WrongDBMTTip
        {
            get
            {
                return ResourceManager.GetString("lbl_WrongDBMTTip", resourceCulture);
            }
        }

        public static string lbl_WrongDeadShortcut
        {
            get
            {
                return ResourceManager.GetString("lbl_WrongDeadShortcut", resourceCulture);
            }
        }

        public static string lbl_WrongDeadTTip
        {
            get
            {
                return ResourceManager.GetString("lbl_WrongDeadTTip", resourceCulture);
            }
        }

        public static string lbl_WrongFBShortcut
        {
            get
            {
                return ResourceManager.GetString("lbl_WrongFBShortcut", resourceCulture);
            }
        }

        public static string lbl_WrongFBTTip
        {
            get
            {
                return ResourceManager.GetString("lbl_WrongFBTTip", resourceCulture);
            }
        }

        public static string lbl_WrongFWShortcut
        {
            get
            {
                return ResourceManager.GetString("lbl_WrongFWShortcut", resourceCulture);
            }
        }

        public static string lbl_WrongFWTTip
        {
            get
            {
                return ResourceManager.GetString("lbl_WrongFWTTip", resourceCulture);
            }
        }

        public static string lbl_WrongIDShortcut
        {
            get
            {
                return ResourceManager.GetString("lbl_WrongIDShortcut", resourceCulture);
            }
        }

        public static string lbl_WrongIDTTip
        {
            get
            {
                return ResourceManager.GetString("lbl_WrongIDTTip", resourceCulture);
            }
        }

        public static string lbl_WrongIPShortcut
        {
            get
            {
                return ResourceManager.GetString("lbl_WrongIPShortcut", resourceCulture);
            }
        }

        public static string lbl_WrongIPTTip
        {
            get
            {
                return ResourceManager.GetString("lbl_WrongIPTTip", resourceCulture);
            }
        }

        public static string lbl_WrongMoxaShortcut
        {
            get
            {
                return ResourceManager.GetString("lbl_WrongMoxaShortcut", resourceCulture);
            }
        }

        public static string lbl_WrongMoxaTTip
        {
            get
            {
                return ResourceManager.GetString("lbl_WrongMoxaTTip", resourceCulture);
            }
        }

        public static string lbl_WrongUTShortcut
        {
            get
            {
                return ResourceManager.GetString("lbl_WrongUTShortcut", resourceCulture);
            }
        }

        public static string lbl_WrongUTTTip
        {
            get
            {
                return ResourceManager.GetString("lbl_WrongUTTTip", resourceCulture);
            }
        }

        public static string lblAliveServerTarget
        {
            get
            {
                return ResourceManager.GetString("lblAliveServerTarget", resourceCulture);
            }
        }

        public static string lblAliveTargetID
        {
            get
            {
                return ResourceManager.GetString("lblAliveTargetID", resourceCulture);
            }
        }

        public static string lblSensorPopup_FirmwareVersion
        {
            get
            {
                return ResourceManager.GetString("lblSensorPopup_FirmwareVersion", resourceCulture);
            }
        }

        public static string lblSensorPopup_InterfaceVersion
        {
            get
            {
                return ResourceManager.GetString("lblSensorPopup_InterfaceVersion", resourceCulture);
            }
        }

        public static string lblSensorPopup_Model
        {
            get
            {
                return ResourceManager.GetString("lblSensorPopup_Model", resourceCulture);
            }
        }

        public static string lblSensorPopup_NextUpdate
        {
            get
            {
                return ResourceManager.GetString("lblSensorPopup_NextUpdate", resourceCulture);
            }
        }

        public static string lblSensorPopup_Pitch
        {
            get
            {
                return ResourceManager.GetString("lblSensorPopup_Pitch", resourceCulture);
            }
        }

        public static string lblSensorPopup_RFSerial
        {
            get
            {
                return ResourceManager.GetString("lblSensorPopup_RFSerial", resourceCulture);
            }
        }

        public static string lblSensorPopup_Roll
        {
            get
            {
                return ResourceManager.GetString("lblSensorPopup_Roll", resourceCulture);
            }
        }

        public static string lblSensorPopup_SerialNo
        {
            get
            {
                return ResourceManager.GetString("lblSensorPopup_SerialNo", resourceCulture);
            }
        }

        public static string lblSensorPopup_SerialNoDSP
        {
            get
            {
                return ResourceManager.GetString("lblSensorPopup_SerialNoDSP", resourceCulture);
            }
        }

        public static string lblSensorPopup_Temp
        {
            get
            {
                return ResourceManager.GetString("lblSensorPopup_Temp", resourceCulture);
            }
        }

        public static System.Drawing.Bitmap LeftClick_Small
        {
            get
            {
                object obj = ResourceManager.GetObject("LeftClick_Small", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap LeftDoubleClick_Small
        {
            get
            {
                object obj = ResourceManager.GetObject("LeftDoubleClick_Small", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap MaintenanceMarker
        {
            get
            {
                object obj = ResourceManager.GetObject("MaintenanceMarker", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static string MHelp_AddLaneCreate
        {
            get
            {
                return ResourceManager.GetString("MHelp_AddLaneCreate", resourceCulture);
            }
        }

        public static string MHelp_AddLaneCreateLeft
        {
            get
            {
                return ResourceManager.GetString("MHelp_AddLaneCreateLeft", resourceCulture);
            }
        }

        public static string MHelp_AddLaneCreateRight
        {
            get
            {
                return ResourceManager.GetString("MHelp_AddLaneCreateRight", resourceCulture);
            }
        }

        public static string MHelp_AddLaneDiscard
        {
            get
            {
                return ResourceManager.GetString("MHelp_AddLaneDiscard", resourceCulture);
            }
        }

        public static string MHelp_AddLanePoint
        {
            get
            {
                return ResourceManager.GetString("MHelp_AddLanePoint", resourceCulture);
            }
        }

        public static string MHelp_AddLanePosition
        {
            get
            {
                return ResourceManager.GetString("MHelp_AddLanePosition", resourceCulture);
            }
        }

        public static string MHelp_AddMoxaCreate
        {
            get
            {
                return ResourceManager.GetString("MHelp_AddMoxaCreate", resourceCulture);
            }
        }

        public static string MHelp_AddMoxaDiscard
        {
            get
            {
                return ResourceManager.GetString("MHelp_AddMoxaDiscard", resourceCulture);
            }
        }

        public static string MHelp_AddMoxaPosition
        {
            get
            {
                return ResourceManager.GetString("MHelp_AddMoxaPosition", resourceCulture);
            }
        }

        public static string MHelp_AddPolyCreate
        {
            get
            {
                return ResourceManager.GetString("MHelp_AddPolyCreate", resourceCulture);
            }
        }

        public static string MHelp_AddPolyDiscard
        {
            get
            {
                return ResourceManager.GetString("MHelp_AddPolyDiscard", resourceCulture);
            }
        }

        public static string MHelp_AddPolyPoint
        {
            get
            {
                return ResourceManager.GetString("MHelp_AddPolyPoint", resourceCulture);
            }
        }

        public static string MHelp_AddPolyPosition
        {
            get
            {
                return ResourceManager.GetString("MHelp_AddPolyPosition", resourceCulture);
            }
        }

        public static string MHelp_AddSensorDiscard
        {
            get
            {
                return ResourceManager.GetString("MHelp_AddSensorDiscard", resourceCulture);
            }
        }

        public static string MHelp_AddSensorPosition
        {
            get
            {
                return ResourceManager.GetString("MHelp_AddSensorPosition", resourceCulture);
            }
        }

        public static string MHelp_AddTMIBCreate
        {
            get
            {
                return ResourceManager.GetString("MHelp_AddTMIBCreate", resourceCulture);
            }
        }

        public static string MHelp_AddTMIBDiscard
        {
            get
            {
                return ResourceManager.GetString("MHelp_AddTMIBDiscard", resourceCulture);
            }
        }

        public static string MHelp_AddTMIBPosition
        {
            get
            {
                return ResourceManager.GetString("MHelp_AddTMIBPosition", resourceCulture);
            }
        }

        public static string MHelp_AddZoneCreate
        {
            get
            {
                return ResourceManager.GetString("MHelp_AddZoneCreate", resourceCulture);
            }
        }

        public static string MHelp_AddZoneDiscard
        {
            get
            {
                return ResourceManager.GetString("MHelp_AddZoneDiscard", resourceCulture);
            }
        }

        public static string MHelp_AddZonePoint
        {
            get
            {
                return ResourceManager.GetString("MHelp_AddZonePoint", resourceCulture);
            }
        }

        public static string MHelp_AddZonePosition
        {
            get
            {
                return ResourceManager.GetString("MHelp_AddZonePosition", resourceCulture);
            }
        }

        public static string MHelp_CameraInfoBox
        {
            get
            {
                return ResourceManager.GetString("MHelp_CameraInfoBox", resourceCulture);
            }
        }

        public static string MHelp_CameraRemove
        {
            get
            {
                return ResourceManager.GetString("MHelp_CameraRemove", resourceCulture);
            }
        }

        public static string MHelp_CameraSelect
        {
            get
            {
                return ResourceManager.GetString("MHelp_CameraSelect", resourceCulture);
            }
        }

        public static string MHelp_ContextMenu
        {
            get
            {
                return ResourceManager.GetString("MHelp_ContextMenu", resourceCulture);
            }
        }

        public static string MHelp_CreateSensor
        {
            get
            {
                return ResourceManager.GetString("MHelp_CreateSensor", resourceCulture);
            }
        }

        public static string MHelp_DragPane
        {
            get
            {
                return ResourceManager.GetString("MHelp_DragPane", resourceCulture);
            }
        }

        public static string MHelp_HowToExit_MHelp
        {
            get
            {
                return ResourceManager.GetString("MHelp_HowToExit_MHelp", resourceCulture);
            }
        }

        public static string MHelp_LaneAuxDeselect
        {
            get
            {
                return ResourceManager.GetString("MHelp_LaneAuxDeselect", resourceCulture);
            }
        }

        public static string MHelp_LaneAuxSelect
        {
            get
            {
                return ResourceManager.GetString("MHelp_LaneAuxSelect", resourceCulture);
            }
        }

        public static string MHelp_LaneAuxSelection
        {
            get
            {
                return ResourceManager.GetString("MHelp_LaneAuxSelection", resourceCulture);
            }
        }

        public static string MHelp_LaneAuxSelectStick
        {
            get
            {
                return ResourceManager.GetString("MHelp_LaneAuxSelectStick", resourceCulture);
            }
        }

        public static string MHelp_LaneAuxStick
        {
            get
            {
                return ResourceManager.GetString("MHelp_LaneAuxStick", resourceCulture);
            }
        }

        public static string MHelp_LaneMultipointSelection
        {
            get
            {
                return ResourceManager.GetString("MHelp_LaneMultipointSelection", resourceCulture);
            }
        }

        public static string MHelp_LanePointPosition
        {
            get
            {
                return ResourceManager.GetString("MHelp_LanePointPosition", resourceCulture);
            }
        }

        public static string MHelp_LanePosition
        {
            get
            {
                return ResourceManager.GetString("MHelp_LanePosition", resourceCulture);
            }
        }

        public static string MHelp_LaneRemove
        {
            get
            {
                return ResourceManager.GetString("MHelp_LaneRemove", resourceCulture);
            }
        }

        public static string MHelp_LaneRemoveNode
        {
            get
            {
                return ResourceManager.GetString("MHelp_LaneRemoveNode", resourceCulture);
            }
        }

        public static string MHelp_LaneSelect
        {
            get
            {
                return ResourceManager.GetString("MHelp_LaneSelect", resourceCulture);
            }
        }

        public static string MHelp_LaneSelectPosition
        {
            get
            {
                return ResourceManager.GetString("MHelp_LaneSelectPosition", resourceCulture);
            }
        }

        public static string MHelp_LaneTrafficDirection
        {
            get
            {
                return ResourceManager.GetString("MHelp_LaneTrafficDirection", resourceCulture);
            }
        }

        public static string MHelp_LaneWidth
        {
            get
            {
                return ResourceManager.GetString("MHelp_LaneWidth", resourceCulture);
            }
        }

        public static string MHelp_MiddleArrowPosition
        {
            get
            {
                return ResourceManager.GetString("MHelp_MiddleArrowPosition", resourceCulture);
            }
        }

        public static string MHelp_MiddleArrowRotation
        {
            get
            {
                return ResourceManager.GetString("MHelp_MiddleArrowRotation", resourceCulture);
            }
        }

        public static string MHelp_MoxaConnection
        {
            get
            {
                return ResourceManager.GetString("MHelp_MoxaConnection", resourceCulture);
            }
        }

        public static string MHelp_MoxaRemove
        {
            get
            {
                return ResourceManager.GetString("MHelp_MoxaRemove", resourceCulture);
            }
        }

        public static string MHelp_NorthArrowPosition
        {
            get
            {
                return ResourceManager.GetString("MHelp_NorthArrowPosition", resourceCulture);
            }
        }

        public static string MHelp_NorthArrowRotation
        {
            get
            {
                return ResourceManager.GetString("MHelp_NorthArrowRotation", resourceCulture);
            }
        }

        public static string MHelp_PolyAttachToSensor
        {
            get
            {
                return ResourceManager.GetString("MHelp_PolyAttachToSensor", resourceCulture);
            }
        }

        public static string MHelp_PolyDetachFromSensor
        {
            get
            {
                return ResourceManager.GetString("MHelp_PolyDetachFromSensor", resourceCulture);
            }
        }

        public static string MHelp_PolyPointPosition
        {
            get
            {
                return ResourceManager.GetString("MHelp_PolyPointPosition", resourceCulture);
            }
        }

        public static string MHelp_PolyPosition
        {
            get
            {
                return ResourceManager.GetString("MHelp_PolyPosition", resourceCulture);
            }
        }

        public static string MHelp_PolyRemove
        {
            get
            {
                return ResourceManager.GetString("MHelp_PolyRemove", resourceCulture);
            }
        }

        public static string MHelp_PolyRemoveNode
        {
            get
            {
                return ResourceManager.GetString("MHelp_PolyRemoveNode", resourceCulture);
            }
        }

        public static string MHelp_PolySelect
        {
            get
            {
                return ResourceManager.GetString("MHelp_PolySelect", resourceCulture);
            }
        }

        public static string MHelp_SensorInfoBox
        {
            get
            {
                return ResourceManager.GetString("MHelp_SensorInfoBox", resourceCulture);
            }
        }

        public static string MHelp_SensorPosition
        {
            get
            {
                return ResourceManager.GetString("MHelp_SensorPosition", resourceCulture);
            }
        }

        public static string MHelp_SensorRemove
        {
            get
            {
                return ResourceManager.GetString("MHelp_SensorRemove", resourceCulture);
            }
        }

        public static string MHelp_SensorRotation
        {
            get
            {
                return ResourceManager.GetString("MHelp_SensorRotation", resourceCulture);
            }
        }

        public static string MHelp_SensorSelect
        {
            get
            {
                return ResourceManager.GetString("MHelp_SensorSelect", resourceCulture);
            }
        }

        public static string MHelp_TMIBConnection
        {
            get
            {
                return ResourceManager.GetString("MHelp_TMIBConnection", resourceCulture);
            }
        }

        public static string MHelp_TMIBConnectionActivate
        {
            get
            {
                return ResourceManager.GetString("MHelp_TMIBConnectionActivate", resourceCulture);
            }
        }

        public static string MHelp_TMIBConnectionRemove
        {
            get
            {
                return ResourceManager.GetString("MHelp_TMIBConnectionRemove", resourceCulture);
            }
        }

        public static string MHelp_TMIBRemove
        {
            get
            {
                return ResourceManager.GetString("MHelp_TMIBRemove", resourceCulture);
            }
        }
    }
}
