namespace SmartFrame.Basic.Protocol.UDS
{
    using SmartFrame.Basic.Properties;
    using System;

    /// <summary>
    /// Class for implementing UDS TesterPresent service
    /// </summary>
    /// <remarks>32.3.7</remarks>
    public class TesterPresent : UDSServiceBaseRequest, ITesterPresent
    {
        /// <summary>
        /// The service id for the UDSService.
        /// </summary>
        public override ServiceIDs ServiceID => ServiceIDs.TesterPresent;

        /// <summary>
        /// Sub function of test present service.
        /// </summary>
        /// <value>
        /// The zero sub function.
        /// </value>
        /// <exception cref="System.ArgumentException">Value must either be 0x00 or 0x80.</exception>
        public byte ZeroSubfunction
        {
            get
            {
                // The sub-function byte has no other meaning: 0x80 when the suppression flag is
                // set, otherwise 0x00.
                return (byte)(this.SuppressPositiveResponse ? 0x80 : 0x00);
            }

            set
            {
                // Only 0x00 and 0x80 are accepted, because the getter can only ever produce those
                // two values.
                switch (value)
                {
                    case 0x00:
                    case 0x80:
                        this.SuppressPositiveResponse = value == 0x80;
                        break;

                    default:
                        throw new ArgumentException("Value must either be 0x00 or 0x80.");
                }
            }
        }
        /// <summary>
        /// Gets the raw serialized data of this UDS service.
        /// </summary>
        /// <returns> Serialized data of this UDS service.</returns>
        public override byte[] GetData()
        {
            return new byte[]
            {
                (byte)this.ServiceID,
                this.ZeroSubfunction
            };
        }

        /// <summary>
        /// Sets the raw serialized data to this UDS service instance.
        /// </summary>
        /// <param name="source">Data to be applied.</param>
        /// <exception cref="System.ArgumentException">ZeroSubfunction either be 0x00 or 0x80.</exception>
        /// <exception cref="SmartFrame.Basic.Protocol.UDS.IncorrectMessageLengthException">No data provided.</exception>
        public override void SetData(byte[] source)
        {
            // throws exception if source is null oder length != 2
            Helper.CheckSourceData(source, 2, true, this.ServiceID);

            // Checked here as well so a bad byte throws with a parse-specific message before the
            // setter would throw its own.
            if (source[1] != 0x00 && source[1] != 0x80)
            {
                throw new ArgumentException("ZeroSubfunction either be 0x00 or 0x80.");
            }

            this.ZeroSubfunction = source[1];
        }

        /// <summary>
        /// Sets the raw serialized data.
        /// </summary>
        /// <param name="sfRequest">Data to be applied.</param>
        public override void SetData(ISFCommandUDSRequest sfRequest)
        {
            base.SetData(sfRequest);

            var sfTesterPresent = sfRequest as SFCommandUDSRequestTesterPresent;
            if (sfTesterPresent != null)
            {
                // Only the suppression flag is copied, since it is the only state this request
                // carries.
                this.SuppressPositiveResponse = sfTesterPresent.SuppressPositiveResponse;
            }
        }

        /// <summary>
        /// Computes a conversion of this instance into a string.
        /// </summary>
        /// <returns>String representation of this instance.</returns>
        public override string ToString()
        {
            return string.Format(Resources.str_TesterPresentRequest, base.ToString(), this.ZeroSubfunction);
        }

    }

    /// <summary>
    /// Class implementing the positive response.
    /// </summary>
    /// <seealso cref="SmartFrame.Basic.Protocol.UDS.UDSServiceBaseResponse" />
    public class TesterPresentPositiveResponse : UDSServiceBaseResponse, ITesterPresentPositiveResponse
    {
        /// <summary>
        /// The service id.
        /// </summary>
        public override ServiceIDs ServiceID { get { return ServiceIDs.TesterPresentPositiveResponse; } }

        /// <summary>
        /// Gets or sets the zero subfunction.
        /// </summary>
        public byte ZeroSubfunction { get { return 0x00; } set { } }
        
        /// <summary>
        /// Gets data serialized of this UDS service.
        /// </summary>
        /// <returns>Serialized data of this UDS service.</returns>
        public override byte[] GetData()
        {
            return new byte[]
            {
                (byte)this.ServiceID,
                this.ZeroSubfunction
            };
        }

        /// <summary>
        /// Sets data to this UDS service.
        /// </summary>
        /// <param name="source">Raw serialized data of the UDS service.</param>
        /// <exception cref="System.ArgumentException">ZeroSubfunction must be 0x00 for positive response.</exception>
        public override void SetData(byte[] source)
        {
            Helper.CheckSourceData(source, 2, true, this.ServiceID);

            // A positive reply never sets the suppression bit, so only 0x00 is accepted.
            if (source[1] != 0x00)
            {
                throw new ArgumentException("ZeroSubfunction must be 0x00 for positive response.");
            }

            // The setter discards the value and the getter always returns 0x00; this assignment
            // has no effect.
            this.ZeroSubfunction = source[1];
        }

        /// <summary>
        /// Creates string representaion of this instance.
        /// </summary>
        /// <returns>String representation.</returns>
        public override string ToString()
        {
            return string.Format(Resources.str_TesterPresentPositiveResponse);
        }
    }
}
