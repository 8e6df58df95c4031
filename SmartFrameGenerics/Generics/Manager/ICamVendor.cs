/*
 * Exposes a camera's make as one CamModels value.
 */
namespace SmartFrame.Generics.Manager
{
    public interface ICamVendor
    {
        CamModels Make { get; }
    }
}
