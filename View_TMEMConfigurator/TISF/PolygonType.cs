
/*
 * Names three polygon kinds numbered 1 to 3, so default 0 is unnamed.
 */
namespace SmartFrame.Modules.View.TMEMConfigurator.TISF
{
    public enum PolygonType
    {
        DIRECTION = 1,
        DISABLE = 2,
        LIMIT = 3
    }
}
