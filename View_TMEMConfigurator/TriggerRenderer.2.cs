namespace SmartFrame.Modules.View.TMEMConfigurator
{
}
