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
        SetHWCANRS232 = HWCANRS232,
        CMD_NEW_SPEC_LOADED = SetCANSpecIDMapping,
        CMD_RESET_FILE_POSITION,
        DataReceived,
        HW_CAN,
        opRestart,
        opSetCANspecMapping = SetCANSpecIDMapping,
        CMD_SET = opRestart + 1,
        Unused,
        SendSMS,
        SendCommand = SendSMS,
        SendRawMessage,
        SendCANSpec,
        SendBatch,
        StartManagerSwitch,
        SetParameter,
        Module = SetParameter,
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
        D_BitState = BitStateOutput,
        // Array plot data for the osci ([0] sender, [1] y, [2] z, [3] x, [4] run state, [5] z
        // field, [6] x field), sent by the grids.
        Start,
        ReInit = opRestart,
        // Interpreted data for the CSV export ([Sensor, List<Signal>] or [InterpretedCANData,
        // Sensor]), which the interpretation sends as DataReceived.
        StartExport = DataReceived,
        // [0] the InterpretedCANData of a newly loaded CAN specification.
        SetCSDFileName = CMD_NEW_SPEC_LOADED,
        // Parts 005, 006 and 030; the values go on after Start (the aliases above reset the
        // count). Asks the bit views whether one has the window index in [0]; each ORs its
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

        public List<object> Parameters { get; private set; }

        public List<object> Results { get; private set; }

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
