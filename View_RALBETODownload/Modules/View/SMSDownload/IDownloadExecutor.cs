/*
 * Defines the contract every download executor follows. The target is identified by DeviceID, Bus
 * and DeviceType, and settings arrive through Init. PrepareDownload, Download and FinishDownload
 * then run in turn, each returning a bool. Cancel and IsCanceled abort a run, CAN data and
 * commands arrive through the Receive methods, and progress is reported as a number-and-text pair
 * through ProgressChanged.
 */
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic;
using SmartFrame.Basic.Download;
using SmartFrame.Modules.DataPro.Interpretation;
using System;
using DownloadFile = SmartFrame.Basic.Download.DownloadFile;


namespace SmartFrame.Modules.View.SMSDownload
{
	public interface IDownloadExecutor : IDisposable
	{
		int DeviceID { get; set; }

		int Bus { get; set; }

		UnitType DeviceType { get; set; }

		int DownloadNr { get; set; }

		bool IsCanceled { get; }

		DownloadDevice Device { get; set; }

		DownloadParameter DownloadParametersToUse { get; set; }

		void Init(SMSDownloadSettings settings);

		bool PrepareDownload(DownloadFile file);

		bool Download(DownloadFile file);

		bool FinishDownload(DownloadFile file);

		void Cancel();

		void ReceiveCANData(SFDataItem streamData);

		void ReceiveSFCommand(SFCommand command);

		event EventHandler<Tuple<int, string>> ProgressChanged;

		event EventHandler<SFDataItem> NewCanData;

		event EventHandler<SFCommand> NewCommand;
	}
}
