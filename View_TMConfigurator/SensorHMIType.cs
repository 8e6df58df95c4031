using SmartFrame.Basic;

namespace SmartFrame.Modules.View.TMConfigurator
{
    /// <summary>
    /// A sensor beam type as the user reads it: ToString gives the beam's display name.
    /// </summary>
    public class SensorHMIType
    {
        private static readonly ResourceEnumConverter converter = new ResourceEnumConverter(typeof(SensorBeamTypes));

        public SensorBeamTypes beam;

        public override string ToString()
        {
            return converter.ConvertToString(beam);
        }
    }

    /// <summary>
    /// The beam type list of the alignment page.
    /// </summary>
    public class SensorHMITypeWithPower : SensorHMIType
    {
    }
}
