 
namespace SmartFrame.Modules.View.TMEMConfigurator.TISF
{
/// <summary>
/// Polygons markers the direction of an object traveling in the aproaching or receeding direction
/// </summary>
public enum PolygonDirection
    {
        /// <summary>
        /// Starts at 1, so a zero direction is neither approaching nor receding.
        /// </summary>
        APPROACHING = 1,
        RECEDING = 2
    }
}
