using System;
using System.Collections.Generic;
using SmartFrame.App.Properties;

namespace SmartFrame.App.Module.IO
{
    /// <summary>
    /// Command id carried by an SFCommand. Other parts add the commands they send.
    /// </summary>
    public enum SFCommandSwitch
    {
        NewAlarmAnalyzerResultsForTargetDraw,
        StartTimedRecording,
        HWCANRS232,
        SetCANSpecIDMapping,
        CMD_RESET_FILE_POSITION,
        DataReceived,
        HW_CAN,
        opRestart,
        CMD_SET = opRestart + 1,
        Unused,
        SendSMS,
        SendRawMessage,
        SendCANSpec,
        SendBatch,
        StartManagerSwitch,
        SetParameter,
        RegisterProtocol,
        HWMoxaOnCell,
        Close,
        // Lab device readings that DataPro_DataSync inserts as lab data blocks.
        PTU,
        DopplerGenerator,
        GPS,
        // An integer shown as lamps: [0] value, [1] window index (View_CANSingleValue sends it,
        // View_BitStates shows it).
        BitStateOutput,
        // Array plot data for the osci ([0] sender, [1] y, [2] z, [3] x, [4] run state, [5] z
        // field, [6] x field), sent by the grids.
        Start,
        // View_BitStates, View_CSVExport and View_CANFreeMessage: asks the bit views whether one has the window index in [0]; each ORs its
        // answer into Results[0].
        D_GetBitStateFromWindowIndex = Start + 1,
        // [0] path of the file being replayed.
        SetDR2FileName,
        // [0] path of the file being recorded.
        FrameTakenDateTime,
        Play,
        // [0] a CANFreeMessage to send.
        CAN_SEND_FREE_MESSAGE,
        // View_SMSCommand builds and sends a command from [0] value, [1] parameter number,
        // [2] device, [3] action, [4] bus (or "Both"), [5] DataTypes, [6] ReadWriteModes.
        SendSequence,
        // File_CANDataSink and File_CANDataSource: the CAN recorder is started and stopped remotely and takes a
        // player's file infos (SendDAQData); the CAN player sends its replay commands
        // (SendDAQData) and asks for the CAN devices.
        NEW_RECORD_FILE = SendSequence + 1,
        NEW_RECORD_FILE_SILENT,
        WAIT_FOR_RECORD_FILE_SILENT,
        STOP_RECORD_FILE,
        SendDAQData,
        RequestDevices,
        // File_Video: [0] the recording file whose overlay settings are saved beside it.
        SaveRecordingFileRelatedData,
        // The download view: download [0] file, [1] bus, [2] device (then unit type,
        // J2SC, UAT, temporary ID 0, FTP address); get and set its download parameters; add a
        // device to the SMS device manager. It asks for the download parameters of a device, for
        // loom profiles and for the bus devices (PPO vectors), tells the download result, posts
        // bumper data packets, and passes UDS requests, controls and responses.
        CAN_DOWNLOAD_COMMAND,
        CAN_DL_GET_DL_PARAMETERS_COMMAND,
        CAN_DL_SET_DL_PARAMETERS_COMMAND,
        CAN_ADD_DEVICE_TO_SMSDEVICEMANAGER,
        CAN_DL_REQUEST_DL_PARAMETERS_COMMAND,
        CAN_DL_HAS_LOOMPROFILES_COMMAND,
        CAN_GET_PPO_VECTOR,
        CAN_DL_INFORM_ABOUT_RESULT,
        FB_BumperDataPacket,
        UDSRequest,
        UDSControl,
        UDSResponse,
        // The target view: its views tell each other of changed settings [0]; it
        // draws [0] polygons by legend, [1] with caption, [2] colours by legend (and adds the
        // result); takes [0] sensor positions by index, [1] whether they are global; asks to
        // switch to the data explorer.
        SETTINGS_CHANGED,
        ADD_POLYGON_TO_DRAWINGS,
        CHANGE_SENSOR_POSITION,
        SwitchToDataExplorerModule,
        // The traffic configurator: asks a view for its devices (results: true
        // and the device list, or false and a message); passes on a statistic frame it got.
        ReadDevices = 900,
        TMCStatisticFrame = 901,
        // The traffic statistic viewer shows one per-vehicle record: [0] sensor ID,
        // [1] ms, [2] s, [3] object number, [4] object ID, [5] lane, [6] measuring line,
        // [7] class (ints), [8] speed in km/h (float); optional [9] bus, [10] heading, [11] lane
        // shown, [12] object length, [13] sensor key.
        TrafficManagement_HandlePerVehicleCountData,
        // The TMEM configurator: commands it takes from other modules, and its standby
        // and raw vehicle count requests.
        RecordData, Sync, RequestSMSDownloadParameters, IsWizardStillOpen, ResetDeviceProxies, BatchSMSCommand,
        Standby, VehicleCount_RawData,
        // The beam view sends the reference body cut to its table view: [0] and [1]
        // unused (null), [2] the reference body settings, [3] the levels per radius, angle, height.
        View_Beams3DTable_SetData,
    }

    /// <summary>
    /// Command ids beyond SFCommandSwitch, cast to it: HWRIOSwitchExt carries a CAN ID mapping to
    /// the gateway modules.
    /// </summary>
    public enum SFCommandSwitchExt
    {
        HWRIOSwitchExt = 1000,
    }

    /// <summary>
    /// Command passed between modules over SFCommand pins. Parameters carry the arguments in a
    /// fixed order per command; Results carry the answer, Results[0] being the success flag.
    /// </summary>
    public class SFCommand
    {
        public static string SFResult_InvalidParameter => Resources.err_SFResult_InvalidParameter;
        public static string SFResult_InvalidParameter_Unknown => Resources.err_SFResult_InvalidParameter_Unknown;
        public static string SFResult_InvalidParameterCount => Resources.err_SFResult_InvalidParameterCount;
        public static string SFResult_InvalidSettings => Resources.err_SFResult_InvalidSettings;
        public static string SFResult_NotImplemented => Resources.err_SFResult_NotImplemented;

        public SFCommand(SFCommandSwitch command)
        {
            Command = command;
            Parameters = new List<object>();
            Results = new List<object>();
        }

        public SFCommand(SFCommandSwitch command, int parameterCount)
            : this(command)
        {
            Parameters.Capacity = parameterCount;
        }

        public SFCommandSwitch Command { get; set; }

        public bool IsCommandSwitch(SFCommandSwitch command)
        {
            return Command == command;
        }

        /// <summary>
        /// True when the receiver answered with true in Results[0].
        /// </summary>
        public static bool SFCommandSucceeded(SFCommand command)
        {
            return command.Results.Count > 0 && command.Results[0] is bool && (bool)command.Results[0];
        }

        public List<object> Parameters { get; set; }

        public List<object> Results { get; set; }

        /// <summary>
        /// True when a receiver answered and no result is false.
        /// </summary>
        public bool Succeeded => Results.Count > 0 && !Results.Contains(false);

        /// <summary>
        /// True when Parameters[0..] are instances of the given types, in that order.
        /// </summary>
        public bool ValidateParameter(params Type[] types)
        {
            return ValidateParameter(0, types);
        }

        /// <summary>
        /// True when the parameters from startIndex on are instances of the given types, in that
        /// order. Otherwise Results is set to false and the reason.
        /// </summary>
        public bool ValidateParameter(int startIndex, params Type[] types)
        {
            if (Parameters.Count < startIndex + types.Length)
            {
                SetFailure(string.Format(SFResult_InvalidParameterCount, Parameters.Count));
                return false;
            }
            for (int i = 0; i < types.Length; i++)
            {
                if (!types[i].IsInstanceOfType(Parameters[startIndex + i]))
                {
                    SetFailure(string.Format(SFResult_InvalidParameter, startIndex + i));
                    return false;
                }
            }
            return true;
        }

        public T GetParameter<T>(int index)
        {
            return (T)Parameters[index];
        }

        private void SetFailure(string reason)
        {
            Results.Clear();
            Results.Add(false);
            Results.Add(reason);
        }
    }

    /// <summary>
    /// A module that sends commands to subscribers.
    /// </summary>
    public interface ISFCommandPublisher
    {
    }

    /// <summary>
    /// Message a publisher passes to ISFCommandSubscriber.Notify.
    /// </summary>
    public class SFCommandMessage
    {
    }
}
