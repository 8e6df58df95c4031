/*
 * Describes an interface by ID, type, subtype and three base IDs, and decides which unit types a
 * subtype can serve. The copy constructor copies all six properties, and Clone returns such a
 * copy. In the static check, ANY accepts every unit type, SENSOR_0A_F accepts SENSOR_0A_F, A00,
 * A00_SPLIT and SOC, and SENSOR_0C accepts SENSOR_0C, B20 and SDL. TMIB accepts only TERM, and
 * every other subtype is rejected.
 */
using System;
using System.Diagnostics;
using SmartFrame.Basic.CANSpec;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    [DebuggerDisplay("ID:{ID} Type:{Type} {Subtype}")]
    public class NORVOLINFileInterface : ICANSpecInterface
    {
        public Int16 ID { get; set; }
        public InterfaceType Type { get; set; }
        public CANSpecInterfaceSubType Subtype { get; set; }
        public int BaseID_UDT { get; set; }
        public int BaseID_Object { get; set; }
        public int BaseID_Target { get; set; }
    

        public NORVOLINFileInterface() { }

        public NORVOLINFileInterface(NORVOLINFileInterface source)
        {
            this.ID = source.ID;
            this.Type = source.Type;
            this.Subtype = source.Subtype;
            this.BaseID_UDT = source.BaseID_UDT;
            this.BaseID_Target = source.BaseID_Target;
            this.BaseID_Object = source.BaseID_Object;
        }

        public object Clone()
        {
            return new NORVOLINFileInterface(this);
        }

        static public bool InterfaceSubTypMatchesUnitType(CANSpecInterfaceSubType subType, UnitType unitType)
        {
            // A listed unit type breaks out to the final return true; an unlisted one returns
            // false inside the inner switch.
            switch (subType)
            {
                case CANSpecInterfaceSubType.ANY:
                    break;
                case CANSpecInterfaceSubType.SENSOR_0A_F:
                    switch (unitType)
                    {
                        case UnitType.SENSOR_0A_F:
                        case UnitType.A00:
                        case UnitType.A00_SPLIT:
                        case UnitType.SOC:
                            break;

                        default:
                            return false;
                    }
                    break;
                case CANSpecInterfaceSubType.SENSOR_0C:
                    switch (unitType)
                    {
                        case UnitType.SENSOR_0C:
                        case UnitType.B20:
                        case UnitType.SDL:
                            break;

                        default:
                            return false;
                    }
                    break;
                case CANSpecInterfaceSubType.TMIB:
                    switch (unitType)
                    {
                        case UnitType.TERM:
                            break;

                        default:
                            return false;
                    }
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Applies the static check to this interface's Subtype.
        /// </summary>
        public bool InterfaceSubTypMatchesUnitType(UnitType unitType)
        {
            return InterfaceSubTypMatchesUnitType(this.Subtype, unitType);
        }
    }
}
