/*
 * Response objects returned for UDS requests. SFCommandUDSResponseSuccess holds the originating
 * request, a success flag, an optional negative response and an optional message, and its ToString
 * builds a readable summary from them. Each subclass adds the fields of one service's positive
 * reply. Success, NegativeResponse and Message have internal setters, so only code in this
 * assembly can fill them, while several subclass payloads can be set publicly.
 */
using SmartFrame.Basic.Protocol.UDS;
using SmartFrame.Basic.Properties;
using System;
using System.Collections.Generic;

namespace SmartFrame.Basic.Protocol.UDS
{
    // Generic class for SmartFrame command response
    public class SFCommandUDSResponseSuccess : ISFCommandUDSResponse
    {
        public ISFCommandUDSRequest Request { get; private set; }
        public bool Success { get; internal set; }  // Command was successfull
        public INegativeResponse NegativeResponse { get; internal set; } // Server gave negative response (NRC)
        public string Message { get; internal set; }

        public SFCommandUDSResponseSuccess(ISFCommandUDSRequest request)
        {
            Request = request;
        }
        /// <summary>
        /// Storing a negative response leaves Success at its default of false unless it is set
        /// separately.
        /// </summary>
        public SFCommandUDSResponseSuccess(ISFCommandUDSRequest request, INegativeResponse negativeResponse): this(request)
        {
            NegativeResponse = negativeResponse;
        }
        public override string ToString()
        {
            string result;
            // The first line combines the request's text with the succeeded or failed resource
            // string; the message and the negative response are each appended on their own line
            // only when present. For example, a failed request with a message and an NRC gives
            // three lines.
            result = String.Format(Resources.str_RequestPrefix, Request, Success ? Resources.str_succeeded : Resources.str_failed);
            if (!String.IsNullOrEmpty(Message))
            {
                result = result + Environment.NewLine + Message;
            }
            if (NegativeResponse != null)
            {
                result = result + Environment.NewLine + NegativeResponse.ToString();
            }
            return result;
        }
    }

    public class SFCommandUDSResponseECUReset : SFCommandUDSResponseSuccess
    {
        public byte PowerDownTime { get; internal set; }

        public SFCommandUDSResponseECUReset(ISFCommandUDSRequest request) : base(request)
        {
        }
    }

    public class SFCommandUDSResponseReadDataByIdentifier : SFCommandUDSResponseSuccess
    {
        public List<Tuple<DataIdentifier, byte[]>> Data { get; internal set; }
        public List<Tuple<ushort, byte[]>> CustomData { get; internal set; }

        public SFCommandUDSResponseReadDataByIdentifier(ISFCommandUDSRequest request) : base(request)
        {
            // Both lists are created here, so ToString can count them even when nothing was
            // received.
            Data = new List<Tuple<DataIdentifier, byte[]>>();
            CustomData = new List<Tuple<ushort, byte[]>>();
        }

        public override string ToString()
        {
            // Reports only how many entries arrived, counting standard and custom identifiers
            // together; for example, 2 Data entries plus 1 CustomData entry gives 3.
            return String.Format(Resources.str_NrReceivedData, Data.Count + CustomData.Count);
        }
    }

    public class SFCommandUDSResponseReadDTCInformation : SFCommandUDSResponseSuccess
    {
        public ReportType ReportType { get; set; }
        /// <summary>
        /// The raw bytes of the DTC reply, stored without being parsed here.
        /// </summary>
        public byte[] DTCData { get; set; }

        public SFCommandUDSResponseReadDTCInformation(ISFCommandUDSRequest request) : base(request)
        {
        }
    }

    public class SFCommandUDSResponseRoutineControl : SFCommandUDSResponseSuccess
    {
        public RoutineIdentifiers RoutineIdentifier { get; set; }
        public ushort CustomRoutineIdentifier { get; set; }
        public byte RoutineInfo { get; set; }
        public byte[] RoutineStatusRecord { get; set; }

        public SFCommandUDSResponseRoutineControl(ISFCommandUDSRequest request) : base(request)
        {
        }

        public override string ToString()
        {
            // Named identifiers are shown by their enum name, and Custom ones as four-digit
            // uppercase hex, so 0x1A2 prints as 01A2; the status record is printed as hex bytes
            // separated by spaces.
            return String.Format(Resources.str_RoutineResponseInfo,
                RoutineIdentifier != RoutineIdentifiers.Custom ? RoutineIdentifier.ToString() : CustomRoutineIdentifier.ToString("X4"),
                RoutineInfo, ParseUtil.ByteArrayToHexString(RoutineStatusRecord, " "));
        }
    }

    public class SFCommandUDSResponseIOControlByIdentifier : SFCommandUDSResponseSuccess
    {
        public DataIdentifier DataIdentifier { get; set; }
        /// <summary>
        /// Read only when DataIdentifier does not name a known identifier, in the same way as
        /// CustomRoutineIdentifier above.
        /// </summary>
        public ushort CustomDataIdentifer { get; set; }
        public IOControlParameter IOControlParameter { get; set; }
        public byte[] ControlState { get; set; }

        public SFCommandUDSResponseIOControlByIdentifier(ISFCommandUDSRequest request) : base(request)
        {
        }
    }
}
