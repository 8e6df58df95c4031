using System;

namespace SmartFrame.Basic.Protocol.UDS
{
    /// <summary>
    /// A request whose service ID the enum does not know; its bytes are kept and sent as they
    /// are.
    /// </summary>
    public class UDSFreeService : UDSServiceBaseRequest
    {
        private byte[] data = new byte[0];

        public override ServiceIDs ServiceID => ServiceIDs.FreeService;

        public override byte[] GetData()
        {
            return data;
        }

        public override void SetData(byte[] source)
        {
            if (source == null)
            {
                throw new ArgumentNullException();
            }
            data = source;
        }

        public override string ToString()
        {
            return "Free service: " + ParseUtil.ByteArrayToHexString(data);
        }
    }

    /// <summary>
    /// A reply whose service ID the enum does not know; its bytes are kept as they are.
    /// </summary>
    public class UDSFreeServicePositiveResponse : UDSServiceBaseResponse
    {
        private byte[] data = new byte[0];

        public override ServiceIDs ServiceID => ServiceIDs.FreeServicePositiveResponse;

        public override byte[] GetData()
        {
            return data;
        }

        public override void SetData(byte[] source)
        {
            if (source == null)
            {
                throw new ArgumentNullException();
            }
            data = source;
        }

        public override string ToString()
        {
            return "Free service response: " + ParseUtil.ByteArrayToHexString(data);
        }
    }
}
