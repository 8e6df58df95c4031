/*
 * The command form of an IO control request. It has the same fields as IOControlByDataIdentifier
 * so the two convert both ways: this constructor copies from a decoded request, and the request's
 * SetData copies back.
 */
namespace SmartFrame.Basic.Protocol.UDS
{
    public class SFCommandUDSRequestIOControlByIdentifier : SFCommandUDSRequestBase
    {
        public DataIdentifier DataIdentifier { get; set; }

        public ushort CustomDataIdentifier { get; set; }

        public IOControlParameter IOControlParameter { get; set; }

        public byte[] ControlState { get; set; }

        public byte[] ControlEnableMaskRecord { get; set; }

        public SFCommandUDSRequestIOControlByIdentifier()
        {
        }

        /// <summary>
        /// The arrays are shared by reference, not copied, so changing a byte through either object
        /// changes both.
        /// </summary>
        public SFCommandUDSRequestIOControlByIdentifier(IOControlByDataIdentifier request)
        {
            DataIdentifier = request.DataIdentifier;
            CustomDataIdentifier = request.CustomDataIdentifier;
            IOControlParameter = request.IOControlParameter;
            ControlState = request.ControlState;
            ControlEnableMaskRecord = request.ControlEnableMaskRecord;
        }

        public override string ToString()
        {
            return "IO Control";
        }
    }
}
