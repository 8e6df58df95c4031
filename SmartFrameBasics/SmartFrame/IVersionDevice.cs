/*
 * A bus device reporting whether its base and user devices are valid, its base interface major and
 * minor versions, and its user interface ID with that interface's major and minor versions, all as
 * IDefinedValue<int>.
 */
using SmartFrame.Basic.CANSpec;
using SmartFrame.Basic.CANSpecUtils.RRStatus;

namespace SmartFrame
{
    public interface IVersionDevice : IBusDevice
    {
        bool ValidBaseDevice { get; }
        bool ValidUserDevice { get; }
        IDefinedValue<int> BaseIfcMajorVersion { get; }
        IDefinedValue<int> BaseIfcMinorVersion { get; }

        IDefinedValue<int> UserIfcID { get; }
        IDefinedValue<int> UserIfcMajorVersion { get; }
        IDefinedValue<int> UserIfcMinorVersion { get; }
    }
}
