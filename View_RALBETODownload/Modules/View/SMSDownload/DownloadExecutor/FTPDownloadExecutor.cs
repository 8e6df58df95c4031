/*
 * Uploads an update container to a device over FTP and checks the outcome after the device
 * restarts. PrepareDownload creates a device record if none is set, opens an FTP client to
 * TargetAddress, and removes an old copy of the container and any old ".FAILED" marker. Download
 * starts the async upload and polls until it ends or is canceled. FinishDownload reconnects after
 * the restart, treats a ".FAILED" file as the failure text, and runs the version check. The steps
 * share one client, built by InitClient and released by DeinitClient, so they must run in that
 * order; COM hubs skip the restart wait and the check.
 */
using SmartFrame.Basic;
using SmartFrame.Basic.Download;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.View.SMSDownload.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SmartFrame.Modules.View.RALBETODownload;
using DownloadFile = SmartFrame.Basic.Download.DownloadFile;
using DownloadDeviceType = SmartFrame.Basic.Download.DownloadDeviceType;


namespace SmartFrame.Modules.View.SMSDownload.DownloadExecutor
{
	internal class FTPDownloadExecutor : BaseDownloadExecutor
	{
		#region properties
		public override bool IsCanceled
		{
			protected set
			{
				base.IsCanceled = value;

				// Canceling also aborts a running async transfer; the null check covers a client
				// that was never built or has already been released.
				if (value) ((FTPFileWebClient)Client)?.CancelAsync();
			}
		}

		private FTPFileWebClient Client { get; set; }

		public NetworkAddress TargetAddress { get; set; }
		#endregion properties
		#region constructor

		public FTPDownloadExecutor(CommandHelper handler) : base(handler)
			{ }
		#endregion constructor

		public string OptionalRelativePath { get; set; }
		public string RelativePath { get; set; } = "/";

		private long firstFTPConnection = long.MaxValue;
		protected override void StartWaitForRestarted()
		{
			firstFTPConnection = long.MaxValue;
		}

		private bool hasCanData = false;
		protected override bool check(DownloadFile file)
		{
			if (!base.check(file)) return false;

			// Any file other than an update container is rejected with the unsupported-format
			// message.
			if(!(file is UpdateContainerFile))
				ThrowError(DownloadSteps.PrepareDownload, string.Format(Resources.err_DownloadExecutor_FTPUnsupported, file.Filename));

			return true;
		}

		public override bool PrepareDownload(DownloadFile file)
		{
			if (Device == null)
			{
				// A device record is created only when none was assigned: COM_HUB units get the
				// COMHub download type and all others get Bumper.
				if(DeviceType == UnitType.COM_HUB)
					Device = new DownloadDevice(new DeviceHWInfo(
							CommandHelper.GetVirtualKey(Bus, DeviceID, DeviceType),
							Bus, DeviceID, -1, DeviceType),
						DownloadDeviceType.COMHub);
				else
					Device = new DownloadDevice(new DeviceHWInfo(
							CommandHelper.GetVirtualKey(Bus, DeviceID, DeviceType),
							Bus, DeviceID, -1, DeviceType),
						DownloadDeviceType.Bumper);
			}

			if (!base.PrepareDownload(file)) return false;

			// Upload progress is spread over this many points starting at 10, so the bar runs from
			// 10 to 15 during the transfer.
			SendindDataPercentage = 5;
			RaiseProgressChanged(2, Resources.inf_DownloadExecutor_PreparingConnection);
			InitClient();
			if (Client.CheckServer(2000) != FileWebClientResult.OK)
				ThrowError(DownloadSteps.PrepareDownload, string.Format(Resources.err_DownloadExecutor_FTPServerNotAvailable, TargetAddress));

			if (Client.ListDirectory("/", out List<string> files) != FileWebClientResult.OK)
				ThrowError(DownloadSteps.PrepareDownload, Resources.err_DownloadExecutor_FTPDirNotAvailable);

			// Removing an old container and an old .FAILED marker here means that any .FAILED file
			// FinishDownload finds was written after this run's upload.
			if (files.Contains(file.SimpleFilename))
				deleteFile(file.SimpleFilename, false);

			string failFile = ((file as UpdateContainerFile).SimpleFilename) + ".FAILED";
			if (files.Contains(failFile))
				deleteFile(failFile, true);

			RaiseProgressChanged(5, Resources.inf_DownloadExecutor_FTPTargetReady);
			return true;
		}

		/// <summary>
		/// isFailed selects which message pair is used, the one for a failure marker or the one for
		/// an earlier container; a refused delete goes to ThrowError before anything is logged.
		/// </summary>
		private void deleteFile(string fileName, bool isFailed)
		{
			if (Client.DeleteFile(fileName) != FileWebClientResult.OK)
				ThrowError(DownloadSteps.PrepareDownload, isFailed ? Resources.err_DownloadExecutor_FTPFailedDeleteDenied : Resources.err_DownloadExecutor_FTPDeleteAccessDenied);
			SmartFrame.App.Manager.LogManager.Log(isFailed ? Resources.inf_DownloadExecutor_FTPFailedDeleted : Resources.inf_DownloadExecutor_FTPPreviousContainerDeleted);
		}

		public override bool Download(DownloadFile file)
		{
			if (!base.Download(file)) return false;

			// The upload is asynchronous: the loop below pumps the UI every 100 ms until the
			// WebClient is idle or IsCanceled is set, and setting IsCanceled also cancels the
			// transfer through its setter.
			var res = Client.UploadFileAsync(file.Filename, file.SimpleFilename);
			if (res != FileWebClientResult.OK)
				ThrowError(DownloadSteps.Download, string.Format(Resources.err_DownloadExecutor_FTPDownloadFileFailed, res));

			while (Client.WebClient.IsBusy && !IsCanceled)
			{
				Application.DoEvents();
				Thread.Sleep(100);
			}

			if (IsCanceled)
			{
				// On cancel the partly uploaded file is removed, and a refused delete is reported
				// with the failure-marker message.
				deleteFile(file.SimpleFilename, true);
				RaiseProgressChanged(0, Resources.DLStatus_DLCancelled);
				return false;
			}

			RaiseProgressChanged(-1);
			RaiseProgressChanged(SendindDataPercentage + 10, Resources.inf_DownloadExecutor_FTPDownloaded);

			// The client is released here because every device except a COM hub resets after the
			// upload.
			DeinitClient();

			// COMHubs send no reply after the upload; all other devices reset
			if(Device.UnitType != UnitType.COM_HUB)
				waitForReset(file);

			return true;
		}

		public override bool FinishDownload(DownloadFile file)
		{
			if (IsCanceled) return false;
			var updateContainer = file as UpdateContainerFile;
			if (updateContainer == null)
				ThrowError(DownloadSteps.FinishDownload, string.Format(Resources.err_DownloadExecutor_FTPUnsupported, file.Filename));

			if (Device.UnitType == UnitType.COM_HUB)	// no return-communication for COMHubs
			{	
				SmartFrame.App.Manager.ErrorManager.Instance.HandleError(string.Format(Resources.inf_ResetCOMHub, file.Filename, TargetAddress, RelativePath));
				return base.FinishDownload(file);
			}

			InitClient();
			hasCanData = false;

			// wait for reset to re-connect:
			if (!waitForRestarted(file, 900000)) return false;

			// A new client is built after the wait, replacing the one opened before the restart.
			InitClient();

			RaiseProgressChanged(95, Resources.inf_DownloadExecutor_VerifyDownload);

			// check which files are now on the target
			var res = FileWebClientResult.file_unavailable;
			var files = new List<string>();
			// A failed listing is retried once a second for up to 20000 ms of TickCount; if it
			// still fails, the directory error is raised.
			var end = Environment.TickCount + 20000;
			while (Environment.TickCount < end)
			{
				res = Client.ListDirectory("/", out files);
				if (res == FileWebClientResult.OK) break;

				Application.DoEvents();
				Thread.Sleep(1000);
			}
			if (res != FileWebClientResult.OK)
				ThrowError(DownloadSteps.FinishDownload, Resources.err_DownloadExecutor_FTPDirNotAvailable);

			if (!Directory.Exists(DirUtil.SFTempDirectory))
				Directory.CreateDirectory(DirUtil.SFTempDirectory);

			var failFileName = (updateContainer.SimpleFilename) + ".FAILED";
			// A .FAILED marker holds the target's failure text: it is fetched into the temp
			// directory, read, deleted locally, and passed on as the update-failed error.
			if (files.Contains(failFileName))
			{
				var failFile = DirUtil.SFTempDirectory + failFileName;
				if (File.Exists(failFile)) File.Delete(failFile);

				res = Client.DownloadFile(failFileName, failFile);
				var msg = File.ReadAllText(failFile);
				File.Delete(failFile);
				ThrowError(DownloadSteps.FinishDownload, string.Format(Resources.err_DownloadExecutor_UpdateFailed, msg));
			}

			var meta = (file as UpdateContainerFile).Container.MetaFile;
			string resultText;
			// The verify overload is chosen by the meta file's type, and any non-blank text it
			// returns is raised as the failure reason.
			if (meta is COMHubMetaFile)
				resultText = View_RALBETODownload.VerifyDownload(Device, CommandHelper, meta as COMHubMetaFile);
			else
				resultText = View_RALBETODownload.VerifyDownload(Device, CommandHelper, meta as TDAXMetaFile);

			if (!string.IsNullOrWhiteSpace(resultText))
				ThrowError(DownloadSteps.FinishDownload, resultText);

			return base.FinishDownload(file);
		}

		#region interface methods

		public override void Cancel()
		{
			((FTPFileWebClient)Client)?.CancelAsync();
			base.Cancel();
		}
		#endregion interface methods

		#region helper
		void InitClient()
		{
			DeinitClient();

			Client = new FTPFileWebClient($"ftp://{TargetAddress}{RelativePath}", Username, Password);
			if (!string.IsNullOrWhiteSpace(OptionalRelativePath))
			{
				// check for EUR-subdirectory of COMHub
				var dirs = OptionalRelativePath.TrimStart('/');
				if (Client.ListDirectory("/", out List<string> d) == FileWebClientResult.OK && 
					d.Contains(dirs))
				{
					Client.CancelAsync();
					Client.Dispose();
					Client = new FTPFileWebClient($"ftp://{TargetAddress}/{dirs}", Username, Password);
				}
			}

			Client.WebClient.UploadProgressChanged += WebClient_UploadProgressChanged;
		}

		void DeinitClient()
		{
			if(Client != null)
			{
				Client.WebClient.UploadProgressChanged -= WebClient_UploadProgressChanged;
				Client.CancelAsync();
				Client.Dispose();
				Client = null;
			}
		}

		public override void ReceiveCANData(SFDataItem streamData)
		{
			// The flag is sticky: it becomes true when an item's CAN number equals the device bus
			// (or 0 while no device is set), and only FinishDownload clears it.
			hasCanData |= streamData.CAN == (Device?.BusNr ?? 0);
		}

		/// <summary>
		/// Every client this executor builds logs in with these fixed static credentials.
		/// </summary>
		private static readonly string Username = "anonymous";

		private static readonly string Password = "guest";

		private void WebClient_UploadProgressChanged(object sender, System.Net.UploadProgressChangedEventArgs e)
		{
			// percentage is passed as byte-count, therefore is calculated
			double percentage = ((double)e.BytesSent / e.TotalBytesToSend);
			// Example with SendindDataPercentage 5: 300 of 600 bytes sent gives 0.5 * 5 + 10 =
			// 12.5, reported as 12.
			percentage = percentage * SendindDataPercentage + 10;
			RaiseProgressChanged((int)percentage);
		}

		public override void Dispose()
		{
			if (Client != null)
			{
				Client.WebClient.UploadProgressChanged -= WebClient_UploadProgressChanged;
				Client.Dispose();
				Client = null;
			}
		}
		#endregion helper
	}
}
