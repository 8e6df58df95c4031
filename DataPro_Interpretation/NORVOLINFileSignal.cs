/*
 * Describes where one signal lies in a message and how its raw value is scaled or replaced by a
 * constant, and copies those settings into a ReadSignalDefinition.
 */
using SmartFrame.Basic.CANSpec;
using System.Xml.Serialization;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    public class NORVOLINFileSignal
    {
        /// <summary>
        /// Signal name from sdd.
        /// </summary>
        public string SignalName { get; set; }

        public string SignalAliasName { get; set; }

        public DataType DataType { get; set;}

        public DataUnit DataUnit { get; set;}

        /// <summary>
        /// Start and end positions combine as byte*8+bit into absolute bit indices; StartByte 2
        /// with StartBit 3 is bit 19.
        /// </summary>
        public short EndBit { get; set; }

        public short EndByte { get; set; }

        /// <summary>
        /// Constant signals of type DOUBLE or FLOAT take ConstFloat as their value, other
        /// non-STRING types take Const_Int, and STRING constants get null.
        /// </summary>
        public float ConstFloat { get; set; } = 0.0f;

        public int Const_Int { get; set; }

        public float Offset { get; set; } = 0.0f;

        public float Resolution { get; set; } = 0.0f;

        public SignalType SignalType { get; set; }

        public short StartBit { get; set; }

        public short StartByte { get; set; }

        /// <summary>
        /// When set, the message mask puts this signal's bit mask among its ident signal masks
        /// instead of its regular signal masks.
        /// </summary>
        public bool UsedIDBits { get; set; }

        public int IDOffset { get; set; } = 0;

        public float DataCorrection { get; set; } = 0.0f;

        public ListCounterUsageType ListCounterUsage { get; set; }

        internal ReadSignalDefinition toReadSignalDefinition()
        {
            var result = new ReadSignalDefinition();
            result.SignalName = SignalName;
            result.SignalAliasName = SignalAliasName;
            result.DataType = DataType;
            result.DataUnit = DataUnit;
            result.EndBit = EndBit;
            result.EndByte = EndByte;
            result.FloatConstant = ConstFloat;
            result.IntConstant = Const_Int;
            result.Offset = Offset;
            result.Resolution = Resolution;
            result.SignalType = SignalType;
            result.StartBit = StartBit;
            result.StartByte = StartByte;
            result.UseIDBits = UsedIDBits;
            result.DataCorrection = DataCorrection;
            result.ListCounterUsage = ListCounterUsage;

             return result;
        }

        public override string ToString()
        {
            return SignalName;
        }
    }
}
