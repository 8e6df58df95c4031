/*
 * Byte offsets of fields in port-88 data. DRXFileReader uses OFFSET_TIMESTAMPOFMEASUREMENT to find
 * the two measurement timestamp words.
 */
using SmartFrame.App.Module.IO.Protocol;

namespace SmartFrame.Modules.File.Video
{
    public class Port88DataProtocolHeader : PortDataProtocolHeader
    {
        public const byte OFFSET_PAYLOAD = 0x18;
        public const byte OFFSET_CYCLETIME = 0x18;
        public const byte OFFSET_NOOFOBJECTS = 0x1c;
        public const byte OFFSET_SELECTEDREFERENCEPOINT = 0x1d;
        public const byte OFFSET_OBJECTSIZE = 0x1e;
        public const byte OFFSET_TIMESTAMPOFMEASUREMENT = 0x20;
 
        // Constants
        public const int STATIC_PORT_HDR_LENGTH = 16;

    }
}
