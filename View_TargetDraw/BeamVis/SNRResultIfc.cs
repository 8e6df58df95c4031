/*
 * Interface giving antenna parameters and a level computed for a given yaw or pitch.
 */
using SmartFrame.App.Settings.Module.View;

namespace SmartFrame.Modules.View.TargetDraw.BeamVis
{
    public interface SNRResultIfc
    {
        AntennaConfiguration.AntennaParameters AntennaPars { get; }

        double LevelYaw  (float yaw);
        double LevelPitch(float pitch);
    }
}
