/*
 * Delegate whose handler reports connection state back through its ref bool argument.
 */
namespace SmartFrame.Modules.View.TargetDraw
{
    public delegate void VideoModuleConntectedCheckEventHandler(object sender, ref bool videoModuleIsConnected); 
}
