namespace SmartFrame.App.Module.IO
{
    /// <summary>
    /// CAN FD frame. Modules that handle classic CAN frames only pass it by.
    /// </summary>
    public class CANFDData : CANData
    {
        /// <summary>
        /// A CAN FD frame carries up to 64 data bytes.
        /// </summary>
        protected override int MaxDataLength { get { return 64; } }

        public CANFDData() {
        }

        public CANFDData(int dataLength)
            : base(dataLength) {
        }

        public CANFDData(CANFDData inData)
            : base(inData) {
        }

        public override object Clone() {
            return new CANFDData(this);
        }
    }
}
