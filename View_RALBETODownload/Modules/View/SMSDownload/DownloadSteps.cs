/*
 * Names the three phases of a download; executors pass one with each error they raise.
 */
namespace SmartFrame.Modules.View.SMSDownload
{
	public enum DownloadSteps
	{
		PrepareDownload,
		Download,
		FinishDownload
	}
}
