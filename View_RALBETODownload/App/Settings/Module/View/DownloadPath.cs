/*
 * Lists the transport routes a download can take to reach a device.
 */
namespace SmartFrame.App.Settings.Module.View
{
	public enum DownloadPath
	{
		viaRS485,
		viaCAN,
		viaEthernet,
		viaTMIBV2,
		viaMoxa,
	}
}
