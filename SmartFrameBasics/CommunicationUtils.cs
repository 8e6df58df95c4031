using System;
using System.Linq;

namespace SmartFrame.Basic
{
    public static class CommunicationUtils
    {
        /// <summary>
        /// First virtual 555 channel
        /// </summary>
        public const int VirtualChannel = 555;
        public const string VirtualCanString = "virtual";
        public const string CanString = "CAN";

        /// <summary>
        /// The smartcore message timeout in ms - required if looking for the smartcore reply
        /// </summary>
        public static readonly int SMARTCORE_MESSAGE_TIMEOUT = 1000;

        /// <summary>
        /// The identifier for Upload reply messages from the smartcore controller
        /// </summary>
        public static Identifier SMARTCORE_IDENTIFIER
        {
            get;
            private set;
        }

        static CommunicationUtils()
        {
            // Smartcore reply identifiers for device d fall in [800 + d, 800 + d + 1). With Range
            // 1 each device matches exactly one identifier.
            SMARTCORE_IDENTIFIER = new Identifier { Base = 800, Range = 1, Offset = 1 };
        }

        private static readonly int SENSOR_ID_BASE = 0;
        private static readonly int SENSOR_ID_RANGE = 4;

        public static string CANNumberString (int canNb)
        {
            // VirtualChannel maps to "virtual", other non-negative numbers map to "CAN<n>", and
            // negative numbers map to "CAN?".
            if (canNb >= 0)
            {
                switch (canNb)
                {
                    case CommunicationUtils.VirtualChannel:
                        return CommunicationUtils.VirtualCanString;
                    default:
                        return CommunicationUtils.CanString + canNb.ToString();
                }
            }
            return "CAN?";
        }

        /// <summary>
        /// Returns true if a multi-packet / request-reply localin CAN identifier is given
        /// </summary>
        public static bool IsSmartcoreMessage(uint identToCheck) 
        {
            // Devices 0..3 are checked. The first match returns true.
            for (int id = SENSOR_ID_BASE; id < SENSOR_ID_BASE + SENSOR_ID_RANGE; id++)
            {
                if (IsSmartcoreMessage(identToCheck, id))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true if a multi-packet / request-reply localin CAN identifier is given
        /// </summary>
        public static bool IsSmartcoreMessage(uint identToCheck, int deviceID)
        {
            return SMARTCORE_IDENTIFIER.MatchesIdentifier(identToCheck, deviceID);            
        }
    }

    public class Identifier
    {
        public int Base { get; set; }
        public int Range { get; set; }
        public int Offset { get; set; }

        public bool MatchesIdentifier(uint identToCheck, int deviceID)
        {
            return MatchesIdentifier(identToCheck, deviceID, this);
        }

        public static bool MatchesIdentifier(uint identToCheck, int deviceID, Identifier identifier)
        {
            // The sum is computed in int and cast to uint, so a negative result wraps to a large
            // identifier.
            uint ident = (uint)(identifier.Base + (deviceID * identifier.Offset));
            // Range is an exclusive upper bound: identifiers ident..ident + Range - 1 match. A
            // Range of 0 matches nothing.
            return ((identToCheck >= ident) && (identToCheck < (ident + identifier.Range)));
        }
    }
}
