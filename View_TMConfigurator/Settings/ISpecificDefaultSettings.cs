/*
 * Contract for settings objects that reset themselves to their own defaults.
 */
namespace SmartFrame.Modules.View.TMConfigurator.Settings
{
    public interface ISpecificDefaultSettings
    {
        void SetDefaultValues();
    }
}
