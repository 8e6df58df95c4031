namespace SmartFrame.Basic.Protocol.UDS
{
    using SmartFrame.Basic.Properties;
    using System;

    /// <summary>
    /// Class for UDS security access request.
    /// </summary>
    /// <remarks>32.3.5</remarks>
    public class SecurityAccess : UDSServiceBaseRequest, ISecurityAccess
    {
        /// <summary>
        /// Service id
        /// </summary>
        public override ServiceIDs ServiceID { get { return ServiceIDs.SecurityAccess; } }

        /// <summary>
        /// Secury access type or access level.
        /// </summary>
        public SecurityAccessTypes SecurityAccessType { get; set; }

        /// <summary>
        /// Data with key or appropriate algorithm indicator to be passed to the ECU.
        /// </summary>
        public byte[] SecurityAccessDataRecord { get; set; }

        /// <summary>
        /// Odd access types request a seed and even types send a key; for example, 0x01 requests a
        /// seed and 0x02 sends the matching key. The check uses the enum value without the
        /// suppression bit.
        /// </summary>
        private bool IsRequestSeed => (byte)SecurityAccessType % 2 == 1;

        /// <summary>
        /// Gets the raw serialized data of this UDS service.
        /// </summary>
        /// <returns> Serialized data of this UDS service.</returns>
        /// <exception cref="System.InvalidOperationException">SecurityAccessDataRecord cannot be null if SecurityAccessType is sendKey.</exception>
        public override byte[] GetData()
        {
            // A send-key request must carry the key bytes; a seed request may go without a data
            // record.
            if(!this.IsRequestSeed && this.SecurityAccessDataRecord == null )
            {
                throw new InvalidOperationException("SecurityAccessDataRecord cannot be null if SecurityAccessType is sendKey.");
            }

            // With no record the request is two bytes; otherwise the record follows at offset 2.
            // For example, a 4-byte key gives 6 bytes in total.
            byte[] retVal = new byte[this.SecurityAccessDataRecord == null ? 2 : 2 + this.SecurityAccessDataRecord.Length];
            retVal[0] = (byte)this.ServiceID;

            retVal[1] = Helper.MaskWithSuppression((byte)this.SecurityAccessType, this.SuppressPositiveResponse);

            if (this.SecurityAccessDataRecord != null)
            {
                Buffer.BlockCopy(this.SecurityAccessDataRecord, 0, retVal, 2, this.SecurityAccessDataRecord.Length);
            }

            return retVal;
        }

        /// <summary>
        /// Sets the raw serialized data to this UDS service instance.
        /// </summary>
        /// <param name="source">Data to be applied.</param>
        public override void SetData(byte[] source)
        {
            // throws exception if source is null oder length < 2
            Helper.CheckSourceData(source, 2, false, this.ServiceID);

            // The flag is read first and the access type is taken with the suppression bit
            // stripped, so the odd/even seed test sees the true level.
            this.SuppressPositiveResponse = Helper.IsSuppressionBitSet(source[1]);
            this.SecurityAccessType = (SecurityAccessTypes)Helper.GetValueWithoutSuppressionBit(source[1]);

            // Send-key needs at least one key byte after the two header bytes.
            if(!this.IsRequestSeed && source.Length < 3)
            {
                throw new IncorrectMessageLengthException(expectedLength: 3, isCheckUpToLength: false, message: "SecurityAccessType is sendKey but source does not contain key.", requestSid: ServiceIDs.SecurityAccess);
            }

            // The record always gets a new array, which is empty for a bare two-byte seed request,
            // so the property is never left null after parsing.
            this.SecurityAccessDataRecord = new byte[source.Length - 2];
            Buffer.BlockCopy(source, 2, this.SecurityAccessDataRecord, 0, this.SecurityAccessDataRecord.Length);
        }

        /// <summary>
        /// Sets the raw serialized data.
        /// </summary>
        /// <param name="sfRequest">Data to be applied.</param>
        public override void SetData(ISFCommandUDSRequest sfRequest)
        {
            base.SetData(sfRequest);

            var sfSecAccess = sfRequest as SFCommandUDSRequestAccessSecurityLevel;
            if (sfSecAccess != null)
            {
                this.SecurityAccessType = sfSecAccess.SecurityLevel;
            }
        }

        /// <summary>
        /// Computes a conversion of this instance into a string.
        /// </summary>
        /// <returns>String representation of this instance.</returns>
        public override string ToString()
        {
            return string.Format(Resources.str_SecurityAccessRequest, this.SecurityAccessType, this.SecurityAccessDataRecord);
        }
    }

    /// <summary>
    /// Class implementing positive response for the <see cref="SmartFrame.Basic.Protocol.UDS.SecurityAccess"/> service.
    /// </summary>
    /// <seealso cref="SmartFrame.Basic.Protocol.UDS.UDSServiceBaseResponse" />
    /// <seealso cref="SmartFrame.Basic.Protocol.UDS.ISecurityAccessPositiveResponse" />
    /// <remarks>32.3.6</remarks>
    public class SecurityAccessPositiveResponse : UDSServiceBaseResponse, ISecurityAccessPositiveResponse
    {
        /// <summary>
        /// Gets the UDS service id.
        /// </summary>
        public override ServiceIDs ServiceID => ServiceIDs.SecurityAccessPositiveResponse;

        /// <summary>
        /// Gets or sets the type of the security access.
        /// </summary>
        public SecurityAccessTypes SecurityAccessType { get; set; }

        /// <summary>
        /// Gets or sets the security seed.
        /// </summary>
        public byte[] SecuritySeed { get; set; }

        private bool IsRequestSeed => (byte)this.SecurityAccessType % 2 == 1;

        /// <summary>
        /// Gets data to this UDS service.
        /// </summary>
        /// <returns>Serialized data of this UDS service.</returns>
        /// <exception cref="System.InvalidOperationException">SecuritySeed not set.</exception>
        public override byte[] GetData()
        {
            // A seed reply must carry a seed; a key reply may be two bytes with no data.
            if (IsRequestSeed && this.SecuritySeed == null)
            {
                throw new InvalidOperationException("SecuritySeed not set.");
            }

            // For example, a 4-byte seed gives a 6-byte reply.
            byte[] retval = new byte[this.SecuritySeed == null ? 2 : 2+this.SecuritySeed.Length];
            retval[0] = (byte)this.ServiceID;
            retval[1] = (byte)this.SecurityAccessType;

            if(this.SecuritySeed != null)
            {
                Buffer.BlockCopy(this.SecuritySeed, 0, retval, 2, this.SecuritySeed.Length);
            }

            return retval;
        }

        /// <summary>
        /// Sets data to this UDS service.
        /// </summary>
        /// <param name="source">Raw serialized UDS service data.</param>
        /// <exception cref="SmartFrame.Basic.Protocol.UDS.IncorrectMessageLengthException"></exception>
        public override void SetData(byte[] source)
        {
            Helper.CheckSourceData(source, 2, false, this.ServiceID);
            // Cast directly, with no suppression bit stripped, because a response carries no
            // suppression flag.
            this.SecurityAccessType = (SecurityAccessTypes)source[1];

            // A seed reply needs at least one seed byte after the two header bytes.
            if(IsRequestSeed && source.Length < 3)
            {
                throw new IncorrectMessageLengthException(expectedLength: 3, isCheckUpToLength: false, message: "SecurityAccessType is requestSeed but source does not contain seed.", requestSid: ServiceIDs.SecurityAccessPositiveResponse);
            }
            else if (source.Length > 2)
            {
                    // When there are no extra bytes, SecuritySeed keeps its previous value rather
                    // than being cleared.
                    int seedLenth = source.Length - 2;
                    this.SecuritySeed = new byte[seedLenth];
                    Buffer.BlockCopy(source, 2, this.SecuritySeed, 0, seedLenth);
            }
        }

        /// <summary>
        /// Creates string representaion of this instance.
        /// </summary>
        /// <returns>String representation.</returns>
        public override string ToString()
        {
            return string.Format(Resources.str_SecurityAccessPositiveResponse, this.SecurityAccessType, this.SecuritySeed);
        }
    }
}
