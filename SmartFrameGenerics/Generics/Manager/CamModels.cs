/*
 * Enumerates camera makes; Unknown comes first, so it is the default zero value.
 */
namespace SmartFrame.Generics.Manager
{
    public enum CamModels
    {
        Unknown,
        Smartmicro,
        Axis,
        Basler,
        Bomex,
        Foscam,
        Mobotix,
        Vivotek,
        Branetor,
        Generic,
        Zebra_FIXS,
        T48,
    }
}
