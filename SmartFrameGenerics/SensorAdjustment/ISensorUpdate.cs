/*
 * Declares a contract for computing Cartesian values from a Sensor.
 */
namespace SmartFrame.SensorAdjustment
{
    public interface ISensorUpdate
    {
        /// <summary>
        /// Returns nothing, so results must be stored elsewhere, possibly on the sensor.
        /// </summary>
        void CalculateCartesian(Sensor sensor);
    }
}
