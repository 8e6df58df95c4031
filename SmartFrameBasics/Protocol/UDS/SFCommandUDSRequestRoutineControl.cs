/*
 * A command for routine control of ControlType. It holds an enum Identifier and a raw ushort
 * CustomRoutineIdentifer side by side, plus OptionRecord bytes.
 */
namespace SmartFrame.Basic.Protocol.UDS
{
    public class SFCommandUDSRequestRoutineControl : SFCommandUDSRequestBase
    {
        public RoutineControlTypes ControlType { get; set; }

        public RoutineIdentifiers Identifier { get; set; }

        public ushort CustomRoutineIdentifer { get; set; }

        public byte[] OptionRecord { get; set; }

        public override string ToString()
        {
            return "Routine Control";
        }
    }
}
