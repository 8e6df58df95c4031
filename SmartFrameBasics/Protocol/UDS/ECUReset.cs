namespace SmartFrame.Basic.Protocol.UDS
{
    using SmartFrame.Basic.Properties;
    using System;

    /// <summary>
    /// Class for UDS ECUReset service
    /// </summary>
    /// <remarks>32.3.3</remarks>
    public class ECUReset : UDSServiceBaseRequest, IECUReset
    {
        /// <summary>
        /// The service ID for the service
        /// </summary>
        public override ServiceIDs ServiceID { get { return ServiceIDs.ECUReset; } }

        /// <summary>
        /// Reset typo to be used.
        /// </summary>
        public ResetTypes ResetType { get; set; }

        /// <summary>
        /// Gets the raw serialized data of this UDS service.
        /// </summary>
        /// <returns> Serialized data of this UDS service.</returns>
        public override byte[] GetData()
        {
            // Two bytes: service ID, then the reset type with the suppression bit merged into the
            // same byte.
            return new byte[]
            {
                (byte)this.ServiceID,
                Helper.MaskWithSuppression((byte)this.ResetType, this.SuppressPositiveResponse)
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

            // The flag is read before the reset type, and the type is then taken with the
            // suppression bit stripped, so a set flag does not change the resulting ResetType.
            this.SuppressPositiveResponse = Helper.IsSuppressionBitSet(source[1]);
            this.ResetType = (ResetTypes)Helper.GetValueWithoutSuppressionBit(source[1]);
        }

        /// <summary>
        /// Sets the raw serialized data.
        /// </summary>
        /// <param name="sfRequest">Data to be applied.</param>
        public override void SetData(ISFCommandUDSRequest sfRequest)
        {
            // Base fields are applied first; the reset type is copied only when the command is the
            // ECU-reset kind.
            base.SetData(sfRequest);
            var sfEcuRst = sfRequest as SFCommandUDSRequestECUReset;
            if(sfEcuRst != null)
            {
                this.ResetType = sfEcuRst.ResetType;
            }
        }

        /// <summary>
        /// Computes a conversion of this instance into a string.
        /// </summary>
        /// <returns>String representation of this instance.</returns>
        public override string ToString()
        {
            return string.Format(Resources.str_ECUResetRequest, base.ToString(), this.ResetType);
        }
    }

    /// <summary>
    /// Class implementing the <see cref="SmartFrame.Basic.Protocol.UDS.ECUReset"/> Server response.
    /// </summary>
    /// <seealso cref="SmartFrame.Basic.Protocol.UDS.UDSServiceBaseResponse" />
    /// <seealso cref="SmartFrame.Basic.Protocol.UDS.IECUResetPositiveResponse" />
    /// <remarks>32.3.4</remarks>
    public class ECUResetPositiveResponse : UDSServiceBaseResponse, IECUResetPositiveResponse
    {
        /// <summary>
        /// Gets the service ID.
        /// </summary>
        public override ServiceIDs ServiceID => ServiceIDs.ECUResetPositiveResopnse;

        /// <summary>
        /// Gets or sets the type of the reset.
        /// </summary>
        public ResetTypes ResetType { get; set; }

        /// <summary>
        /// Gets or sets the powerdown time.
        /// </summary>
        public byte PowerDownTime { get; set; }

        /// <summary>
        /// Gets data serialized of this UDS service.
        /// </summary>
        /// <returns>Serialized data of this UDS service.</returns>
        /// <exception cref="SmartFrame.Basic.Protocol.UDS.IncorrectMessageLengthException"></exception>
        public override byte[] GetData()
        {
            // Only the rapid power shutdown reset carries a third byte, the power-down time; every
            // other reset type makes a two-byte reply and PowerDownTime is not sent.
            bool isRapidShutdowmRequest = this.ResetType == ResetTypes.EnableRapidPowerShutDown;
            byte[] retVal = new byte[isRapidShutdowmRequest ? 3 : 2];

            retVal[0] = (byte)this.ServiceID;
            retVal[1] = (byte)this.ResetType;

            if (isRapidShutdowmRequest)
            {
                retVal[2] = this.PowerDownTime;
            }

            return retVal;
        }

        /// <summary>
        /// Sets data to this UDS service.
        /// </summary>
        /// <param name="source">Raw serialized data of the UDS service.</param>
        /// <exception cref="SmartFrame.Basic.Protocol.UDS.IncorrectMessageLengthException"></exception>
        public override void SetData(byte[] source)
        {
            // Two or three bytes are accepted here; the rule that rapid shutdown needs the third
            // byte is enforced below.
            Helper.CheckSourceData(source, 2, 3, this.ServiceID);

            this.ResetType = (ResetTypes)source[1];
            // A rapid-shutdown reply without a power-down time is rejected, because otherwise
            // PowerDownTime would keep a stale value.
            if (this.ResetType == ResetTypes.EnableRapidPowerShutDown && source.Length < 3)
            {
                throw new IncorrectMessageLengthException(2, 3, "ResetType is EnableRapidPowerShutDown but no PowerDownTime send.", (ServiceIDs)0x51);
            }

            // A third byte is read whenever present, even for other reset types; if absent, the
            // previous PowerDownTime is kept.
            if (source.Length == 3) this.PowerDownTime = source[2];
        }

        /// <summary>
        /// Creates string representaion of this instance.
        /// </summary>
        /// <returns>String representation.</returns>
        public override string ToString()
        {
            return string.Format(Resources.str_ECUResetPositiveResponse, this.ResetType, this.PowerDownTime);
        }
    }
}
