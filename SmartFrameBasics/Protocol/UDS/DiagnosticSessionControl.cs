namespace SmartFrame.Basic.Protocol.UDS
{
    using SmartFrame.Basic.Properties;
    using System;

    /// <summary>
    /// Base class for diagnostic session control request implementation.
    /// </summary>
    /// <remarks>32.3.1</remarks>
    public class DiagnosticSessionControl : UDSServiceBaseRequest, IDiagnosticSessionControl
    {
        /// <summary>
        /// ID of the service.
        /// </summary>
        public override ServiceIDs ServiceID { get { return ServiceIDs.DiagnosticSessionControl; } }

        /// <summary>
        /// Session to be applied to the service request.
        /// </summary>
        /// <value>
        /// The type of the diagnostic session.
        /// </value>
        /// <remarks>32.4.1</remarks>
        public DiagnosticSessionTypes DiagnosticSessionType { get; set; }

        /// <summary>
        /// Gets the raw serialized data of this UDS service.
        /// </summary>
        /// <returns> Serialized data of this UDS service.</returns>
        public override byte[] GetData()
        {
            // The request is always two bytes: service ID, then the session type with the
            // suppress-positive-response bit merged into the same byte by
            // Helper.MaskWithSuppression.
            return new byte[]
            {
                (byte)this.ServiceID,
                Helper.MaskWithSuppression((byte)this.DiagnosticSessionType, this.SuppressPositiveResponse)
            };
        }

        /// <summary>
        /// Sets the raw serialized data to this UDS service instance.
        /// </summary>
        /// <param name="source">Data to be applied.</param>
        /// <exception cref="SmartFrame.Basic.Protocol.UDS.IncorrectMessageLengthException">No data provided.</exception>
        public override void SetData(byte[] source)
        {
            // throws exception if source is null oder length != 2
            Helper.CheckSourceData(source, 2, true, this.ServiceID);

            // The suppression flag and the session type share byte 1, so the flag is read first
            // and the type is then taken with that bit stripped; casting the raw byte would give a
            // session type that differs whenever the flag is set.
            this.SuppressPositiveResponse = Helper.IsSuppressionBitSet(source[1]);
            this.DiagnosticSessionType = (DiagnosticSessionTypes)Helper.GetValueWithoutSuppressionBit(source[1]);
        }

        /// <summary>
        /// Sets the raw serialized data.
        /// </summary>
        /// <param name="sfRequest">Data to be applied.</param>
        public override void SetData(ISFCommandUDSRequest sfRequest)
        {
            // Base fields are applied first, then the session type is copied only when the command
            // is the session-control kind; any other command type leaves the current session type
            // unchanged.
            base.SetData(sfRequest);

            var sfDsc = sfRequest as SFCommandUDSRequestDiagnosticSessionControl;
            if (sfDsc != null)
            {
                this.DiagnosticSessionType = sfDsc.SessionType;
            }
        }

        /// <summary>
        /// Computes a conversion of this instance into a string.
        /// </summary>
        /// <returns>String representation of this instance.</returns>
        public override string ToString()
        {
            return string.Format(Resources.str_DiagnosticSessionRequestInfo, base.ToString(), this.DiagnosticSessionType, ParseUtil.ByteArrayToHexString(this.GetData(), " "));
        }
    }

    /// <summary>
    /// Class for setting up positive DiagnosticSessionControl response.
    /// </summary>
    /// <remarks>32.3.2</remarks>
    public class DiagnosticsSessionControlPositiveResponse : UDSServiceBaseResponse, IDiagnosticsSessionControlPositiveResponse
    {
        /// <summary>
        /// Gets the service ID.
        /// </summary>
        public override ServiceIDs ServiceID => ServiceIDs.DiagnosticSessionControlPositiveResponse;

        /// <summary>
        /// Gets or sets the type of the diagnostic session.
        /// </summary>
        /// <value>
        /// The type of the diagnostic session.
        /// </value>
        public DiagnosticSessionTypes DiagnosticSessionType { get; set; }

        /// <summary>
        /// Gets the session parameter record.
        /// </summary>
        /// <value>
        /// The session parameter record.
        /// </value>
        public byte[] SessionParameterRecord { get; private set; }

        /// <summary>
        /// P2 server max value.
        /// </summary>
        /// <value>
        /// The p2 server maximum.
        /// </value>
        /// <remarks>7.9.1</remarks>
        public ushort P2_Server_Max 
        {
            get
            {
                // Both timing values live in the four-byte record, so a missing or short record
                // reads as 0 instead of throwing.
                if (this.SessionParameterRecord == null || this.SessionParameterRecord.Length < 4) return 0;
                // Big-endian: byte 0 is the high byte. For example, bytes 0x00 0x32 give 50.
                return (ushort)(this.SessionParameterRecord[0] * 256  /*(2^8)*/ + this.SessionParameterRecord[1]);
            }
            set
            {
                // A missing or short record makes the setter do nothing, so the assignment is
                // silently dropped.
                if (this.SessionParameterRecord == null || this.SessionParameterRecord.Length < 4) return;
                // Stored high byte first, matching the getter; for example, 50 is written as 0x00,
                // 0x32.
                this.SessionParameterRecord[0] = (byte)(value >> 8);
                this.SessionParameterRecord[1] = (byte)(value & 0xFF);
            }
        }

        /// <summary>
        /// P2 Enhanced server max.
        /// </summary>
        /// <value>
        /// The p2 enhanced server maximum.
        /// </value>
        public ushort P2_Enhanced_Server_Max
        {
            get
            {
                if (this.SessionParameterRecord == null || this.SessionParameterRecord.Length < 4) return 0;

                // Same big-endian layout as P2_Server_Max, using bytes 2 and 3; for example, 0x01
                // 0xF4 gives 500.
                return (ushort)(this.SessionParameterRecord[2] * 256 /*(2^8)*/ + this.SessionParameterRecord[3]);
            }
            set
            {
                if (this.SessionParameterRecord == null || this.SessionParameterRecord.Length < 4) return;
                this.SessionParameterRecord[2] = (byte)(value >> 8);
                this.SessionParameterRecord[3] = (byte)(value & 0xFF);
            }
        }

        /// <summary>
        /// Initializes a new instance of the DiagnosticsSessionControlPositiveResponse class.
        /// </summary>
        public DiagnosticsSessionControlPositiveResponse()
        {
            // The record is created with exactly four bytes so the P2 accessors and GetData always
            // have both timing values to work with.
            this.SessionParameterRecord = new byte[4];
        }

        /// <summary>
        /// Gets data serialized of this UDS service.
        /// </summary>
        /// <returns>Serialized data of this UDS service.</returns>
        public override byte[] GetData()
        {
            // Six bytes: service ID, session type, then the four-byte parameter record at offset
            // 2.
            byte[] retVal = new byte[6];

            retVal[0] = (byte)this.ServiceID;
            retVal[1] = (byte)this.DiagnosticSessionType;

            // The copy length comes from the record, which the constructor sizes at four bytes, so
            // it fits exactly into bytes 2 to 5.
            Buffer.BlockCopy(this.SessionParameterRecord, 0, retVal, 2, this.SessionParameterRecord.Length);

            return retVal;
        }

        /// <summary>
        /// Sets data to this UDS service.
        /// </summary>
        /// <param name="source">Raw serialized data of UDS service.</param>
        public override void SetData(byte[] source)
        {
            // The reply must be exactly six bytes; the session byte is cast directly because no
            // suppression bit is stripped in the response.
            Helper.CheckSourceData(source, 6, true, this.ServiceID);

            this.DiagnosticSessionType = (DiagnosticSessionTypes)source[1];

            Buffer.BlockCopy(source, 2, this.SessionParameterRecord, 0, this.SessionParameterRecord.Length);
        }

        /// <summary>
        /// Creates string representaion of this instance.
        /// </summary>
        /// <returns>String representation.</returns>
        public override string ToString()
        {
            return string.Format(Resources.str_DiagnosticSessionPositiveResponseInfo, this.P2_Server_Max, this.P2_Enhanced_Server_Max);
        }
    }
}
