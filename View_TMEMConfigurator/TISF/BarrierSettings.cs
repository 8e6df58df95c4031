namespace SmartFrame.Modules.View.TMEMConfigurator.TISF
{
    /// <summary>
    /// Crash test barriers and radar barriers of a site: items of these kinds in the view open no
    /// default context menu (MDXTMEMControl.objectTypesToSuppressDefaultContext). No site of this
    /// program holds them yet, so they carry no data.
    /// </summary>
    public class CrashTestBarrierSettings
    {
    }

    public class RadarBarrierSettings
    {
    }
}
