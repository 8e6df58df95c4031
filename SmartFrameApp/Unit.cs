namespace SmartFrame
{
    /// <summary>
    /// Client IDs of the units on the network: the top byte holds the client type (e.g.
    /// 0x01000000, 0x04000000), the lower three bytes the unit's serial number.
    /// </summary>
    public partial class Unit
    {
        public static uint ID2SN(uint clientID)
        {
            return clientID & 0x00FFFFFF;
        }

        /// <summary>
        /// Client types, as the top byte of a client ID. SF marks the alive items of other
        /// SmartFrame instances; REST devices are known by their address.
        /// </summary>
        public enum ClientIDTypes
        {
            Undefined = 0,
            SF = 0x04000000,
            REST = 0x05000000,
            Fleet = 0x06000000,
            // Types the SMS Ethernet module (HW_SMSEthernet) uses: the alive server (Master), the
            // SmartFrame clients (Client) and the devices it creates UDP clients for.
            Master = 0x01000000,
            UMRR = 0x02000000,
            TMIB = 0x03000000,
            // Client types the TMEM configurator gives a COM hub and the HMI.
            ComHUB_Serial = 0x07000000,
            HMIPREMIUM = 0x08000000,
        }

        public static ClientIDTypes ID2ClientType(uint clientID)
        {
            return (ClientIDTypes)(clientID & 0xFF000000);
        }

        /// <summary>
        /// The serial number of a device known by its address: the last three bytes of its IPv4
        /// address, as in IP2ID.
        /// </summary>
        public static uint IP2SN(System.Net.IPAddress ip)
        {
            return ID2SN(IP2ID(ip, ClientIDTypes.Undefined));
        }

        public static uint IP2SN(SmartFrame.Basic.NetworkAddress address)
        {
            return IP2SN(address.AsIPAddress);
        }

        /// <summary>
        /// The CAN specification subtype of a unit type: its sensor family, the TMIB one, or any.
        /// </summary>
        public static SmartFrame.Basic.CANSpec.CANSpecInterfaceSubType CANSpecIfc(UnitType type)
        {
            switch (type)
            {
                case UnitType.UMRR_0A:
                case UnitType.UMRR_0F:
                    return SmartFrame.Basic.CANSpec.CANSpecInterfaceSubType.SENSOR_0A_F;
                case UnitType.UMRR_0C:
                    return SmartFrame.Basic.CANSpec.CANSpecInterfaceSubType.SENSOR_0C;
                case UnitType.UMRR_11:
                    return SmartFrame.Basic.CANSpec.CANSpecInterfaceSubType.SENSOR_11;
                case UnitType.UMRR_9:
                    return SmartFrame.Basic.CANSpec.CANSpecInterfaceSubType.SENSOR_09;
                case UnitType.TMIB:
                case UnitType.TMIB_V2:
                case UnitType.TMIB_V3:
                    return SmartFrame.Basic.CANSpec.CANSpecInterfaceSubType.CANSpecTMIB;
                default:
                    return SmartFrame.Basic.CANSpec.CANSpecInterfaceSubType.ANY;
            }
        }

        public static uint SN2ID(uint serialNumber, ClientIDTypes type)
        {
            return (uint)type | ID2SN(serialNumber);
        }

        /// <summary>
        /// Client ID of a device known by its address: the last three bytes of its IPv4 address.
        /// </summary>
        public static uint IP2ID(System.Net.IPAddress ip, ClientIDTypes type)
        {
            byte[] b = ip.MapToIPv4().GetAddressBytes();
            return SN2ID((uint)(b[1] << 16 | b[2] << 8 | b[3]), type);
        }

        /// <summary>
        /// CAN device IDs 48 to 51 belong to TMIBs (the sensors have the IDs below 48).
        /// </summary>
        public static bool IsTmibID(int deviceID)
        {
            return deviceID >= 48 && deviceID < 52;
        }

        /// <summary>
        /// Object classes a sensor reports are 0 to 15 (one bit each in a 16-bit class mask).
        /// </summary>
        public static bool ValidClassID(int classID)
        {
            return classID >= 0 && classID < 16;
        }

        /// <summary>
        /// Entries of SensorBeamTypes that stand for no antenna ("all types", the count of the
        /// list); they are never stored as the beam type of a sensor.
        /// </summary>
        public static readonly System.Collections.Generic.List<SensorBeamTypes> ListOfForbiddenAntennas =
            new System.Collections.Generic.List<SensorBeamTypes> { SensorBeamTypes.Calc_All, SensorBeamTypes.CNT };

        /// <summary>
        /// Product code a sensor reports (SWExpro): the hexadecimal number of its type, as in
        /// UnitType (UMRR_9D = 0x9D).
        /// </summary>
        public enum EXPROCode
        {
            Unknown = 0,
            UMRR_11 = 0x11,
            UMRR_12 = 0x12,
            UMRR_A1 = 0xA1,
            UMRR_A4 = 0xA4,
            UMRR_A7 = 0xA7,
        }

        /// <summary>
        /// Sensors with firmware configurations, regions and waveforms (TMIB V3 connects them).
        /// </summary>
        public static bool IsFamilyUMRR_RR(UnitType type)
        {
            switch (type)
            {
                case UnitType.UMRR_11:
                case UnitType.UMRR_12:
                case UnitType.UMRR_9D:
                case UnitType.UMRR_9F:
                case UnitType.UMRR_A1:
                case UnitType.UMRR_A4:
                case UnitType.UMRR_A7:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The unit type of a product generation: the hexadecimal number in the type's name (0x0C:
        /// UMRR_0C, 0xA7: UMRR_A7); Unknown for the others.
        /// </summary>
        public static UnitType getUnitType(uint productGeneration)
        {
            UnitType type;
            if (System.Enum.TryParse("UMRR_" + productGeneration.ToString("X2"), out type)
                || System.Enum.TryParse("UMRR_" + productGeneration.ToString("X"), out type))
            {
                return type;
            }
            return UnitType.Unknown;
        }

        public static bool IsFamilyComHub(UnitType type)
        {
            return type == UnitType.COM_HUB;
        }

        /// <summary>
        /// Units that report a base and a user interface with versions (SMS interface protocol).
        /// </summary>
        public static bool SupportsUserIfc(UnitType type)
        {
            return IsFamilyUMRR_RR(type) || IsFamilyComHub(type) || type == UnitType.DataPro;
        }

        /// <summary>
        /// The user interfaces a unit of this type can carry; empty for units without one.
        /// </summary>
        public static SmartFrame.Basic.SMSInterfaceUtils.InterfaceID[] GetPossibleIfc(UnitType type)
        {
            switch (type)
            {
                case UnitType.UMRR_11:
                    return new[] { SmartFrame.Basic.SMSInterfaceUtils.InterfaceID.ifcTM_11 };
                case UnitType.UMRR_12:
                case UnitType.DataPro:
                    return new[] { SmartFrame.Basic.SMSInterfaceUtils.InterfaceID.ifcTM };
                case UnitType.UMRR_A1:
                    return new[] { SmartFrame.Basic.SMSInterfaceUtils.InterfaceID.ifcTM_A1 };
                case UnitType.UMRR_A4:
                    return new[] { SmartFrame.Basic.SMSInterfaceUtils.InterfaceID.ifcTM_A4 };
                case UnitType.UMRR_A7:
                    return new[] { SmartFrame.Basic.SMSInterfaceUtils.InterfaceID.ifcTM_A7 };
                case UnitType.UMRR_96:
                    return new[] { SmartFrame.Basic.SMSInterfaceUtils.InterfaceID.ifcAutomotive, SmartFrame.Basic.SMSInterfaceUtils.InterfaceID.ifcAutomotive_96_coll };
                case UnitType.UMRR_9D:
                    return new[] { SmartFrame.Basic.SMSInterfaceUtils.InterfaceID.ifcAutomotive_9d_coll };
                case UnitType.UMRR_9F:
                    return new[] { SmartFrame.Basic.SMSInterfaceUtils.InterfaceID.ifcAutomotive_9f_coll };
                case UnitType.COM_HUB:
                    return new[] { SmartFrame.Basic.SMSInterfaceUtils.InterfaceID.ifcComHub };
                default:
                    return new SmartFrame.Basic.SMSInterfaceUtils.InterfaceID[0];
            }
        }

        /// <summary>
        /// The CAN sensors from UMRR-0C to UMRR-11 (TMIB V2 connects them).
        /// </summary>
        public static bool IsFamilyUMRR_0C_11(UnitType type)
        {
            switch (type)
            {
                case UnitType.UMRR_0C:
                case UnitType.UMRR_0F:
                case UnitType.UMRR_10:
                case UnitType.UMRR_11:
                    return true;
                default:
                    return false;
            }
        }
    }
}
