/*
 * Installs camera firmware from a TRUGRD stream container through an SMSIPCamProxy rather than
 * FTP. PrepareDownload reads the image and file-system entries and checks their CRC32 values
 * against the meta file and against the camera's stored persistence parameters, stopping if the
 * camera already has both. Download uploads both entries on a worker thread while the calling
 * thread reports progress. FinishDownload waits for the restart, writes names, CRCs, project ID,
 * version and a timestamp back as persistence parameters, and logs the version the camera reports.
 * The container, meta, content and values fields carry state between the steps, so they must run
 * in that order.
 */
using SmartFrame.App;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.Basic;
using SmartFrame.Basic.Download;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.View.SMSDownload.DownloadExecutor;
using SmartFrame.Modules.View.SMSDownload.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Forms;
using DownloadFile = SmartFrame.Basic.Download.DownloadFile;
using DownloadDeviceType = SmartFrame.Basic.Download.DownloadDeviceType;

namespace SmartFrame.Modules.View.SMSDownload.DownloadExecutor
{
	class TRUGRDStreamExecutor : BaseDownloadExecutor
	{
		#region properties
		private SMSIPCamProxy CamProxy { get; set; }

		private NetworkAddress targetAddress = new NetworkAddress(System.Net.IPAddress.Broadcast);
		public NetworkAddress TargetAddress
		{
			get { return targetAddress; }
			set
			{
				// The field starts at the broadcast address with no proxy, so a proxy exists only
				// after a different address is assigned, and each change replaces it.
				if (targetAddress == value) return;

				targetAddress = value;
				CamProxy = SMSIPCamProxy.Create(targetAddress);
			}
		}
		#endregion properties
		#region constructor

		public TRUGRDStreamExecutor(CommandHelper handler) : base(handler)
		{ }
		#endregion constructor

		Dictionary<string, string> values = new Dictionary<string, string>();
		Dictionary<string, byte[]> updateContent;
		SmartFrame.Basic.Download.UpdateContainerTRUGRDStream container;
		SmartFrame.Basic.Download.TRUGRDStreamMetaFile meta;

		private long firstFTPConnection = long.MaxValue;
		protected override void StartWaitForRestarted()
		{
			firstFTPConnection = long.MaxValue;
		}

		protected override int IsRestarted()
		{
			// Any device whose BusNr is not 555 gets -1. Otherwise the first call after
			// StartWaitForRestarted stamps the time, and calls return 0 for 120000 ms; after that
			// the camera must answer (1) or the result is -1. Example: stamped at 50000, a call at
			// 100000 gives 0 and one at 180000 tests the connection.
			if (Device.BusNr != 555) return -1;

			// if our connection is still recent - no success
			var cnt = Environment.TickCount;
			if (firstFTPConnection > cnt)
				firstFTPConnection = cnt;
			if ((cnt - firstFTPConnection) < 120000) return 0;

			if (CheckConnection() != FileWebClientResult.OK)
				return -1;

			return 1;
		}

		public FileWebClientResult CheckConnection()
		{
			// A non-empty reply counts as OK; no proxy or an empty reply gives file_unavailable,
			// and any exception gives directory_unavailable.
			try
			{
				var resp = CamProxy?.Request();
				if (resp == null) resp = String.Empty;

				return string.IsNullOrEmpty(resp) ? FileWebClientResult.file_unavailable : FileWebClientResult.OK;
			}
			catch
			{ }
			return FileWebClientResult.directory_unavailable;
		}

		protected override bool check(DownloadFile file)
		{
			if (!base.check(file)) return false;

			if (!(file is UpdateContainerFile))
				ThrowError(DownloadSteps.PrepareDownload, string.Format(Resources.err_DownloadExecutor_FTPUnsupported, file.Filename));

			return true;
		}

		public override bool PrepareDownload(DownloadFile file)
		{
			container = (file as UpdateContainerFile)?.Container as UpdateContainerTRUGRDStream;
			meta = (container?.MetaFile as TRUGRDStreamMetaFile);
			if (meta == null)
				ThrowError(DownloadSteps.PrepareDownload, string.Format(Resources.err_DownloadExecutor_FTPUnsupported, file));

			if (Device == null)
			{
				Device = new DownloadDevice(new DeviceHWInfo(
						CommandHelper.GetVirtualKey(Bus, DeviceID, DeviceType),
						Bus, DeviceID, -1, DeviceType),
					DownloadDeviceType.TRUGRD);
			}

			if (!base.PrepareDownload(file)) return false;

			SendindDataPercentage = 5;
			RaiseProgressChanged(2, Resources.inf_DownloadExecutor_PreparingConnection);
			if (CheckConnection() != FileWebClientResult.OK)
				ThrowError(DownloadSteps.PrepareDownload, string.Format(Resources.err_DownloadExecutor_FTPServerNotAvailable, TargetAddress));

			var paras = CamProxy.GetPersistenceParameter();
			// An empty parameter set marks the target as invalid for this download.
			if (!paras.Any())
				ThrowError(DownloadSteps.PrepareDownload, string.Format(Resources.err_DownloadExecutor_TRUGRDInvalid, TargetAddress));

			RaiseProgressChanged(3, Resources.inf_DownloadExecutor_PreparingConnection);
			updateContent = container.ReadContent(meta.VersionInfo.ImageFileInfo.Name, meta.VersionInfo.FSFileInfo.Name);
			// The meta file must name both an image entry and a file-system entry, both must be
			// present in the container, and each CRC32 must equal the value stored in the meta
			// file.
			if (!updateContent.ContainsKey(meta.VersionInfo.ImageFileInfo.Name) || !updateContent.ContainsKey(meta.VersionInfo.FSFileInfo.Name))
				ThrowError(DownloadSteps.PrepareDownload, string.Format(Resources.err_DownloadExecutor_FTPUnsupported, file));

			var crcImg = SMSIPCamProxy.CRC32(updateContent[meta.VersionInfo.ImageFileInfo.Name]);
			var crcFS = SMSIPCamProxy.CRC32(updateContent[meta.VersionInfo.FSFileInfo.Name]);
			if (crcImg != meta.VersionInfo.ImageFileInfo.CRC || crcFS != meta.VersionInfo.FSFileInfo.CRC)
				ThrowError(DownloadSteps.PrepareDownload, string.Format(Resources.err_DownloadContainerCorrupt, file));

			RaiseProgressChanged(4, Resources.inf_DownloadExecutor_PreparingConnection);
			values = new Dictionary<string, string>();
			values["fna0"] = meta.VersionInfo.ImageFileInfo.Name;
			// CRCs are written as eight upper-case hex digits, so 0x1A2B becomes "00001A2B"; these
			// entries are later sent back to the camera in FinishDownload.
			values["crc0"] = crcImg.ToString("X08");
			values["fna1"] = meta.VersionInfo.FSFileInfo.Name;
			values["crc1"] = crcFS.ToString("X08");

			// The camera's stored CRCs are compared without regard to case, and a match on both
			// raises the download-unnecessary warning.
			if (paras.ContainsKey("crc0") && paras.ContainsKey("crc1") && 
				values["crc0"].ToLower().Equals(paras["crc0"].ToLower()) &&
				values["crc1"].ToLower().Equals(paras["crc1"].ToLower()))
				ThrowError(DownloadSteps.PrepareDownload, Resources.wrn_DownloadUnnecessary);

			RaiseProgressChanged(SendindDataPercentage, Resources.inf_DownloadExecutor_FTPTargetReady);
			return true;
		}

		public override bool Download(DownloadFile file)
		{
			if (!base.Download(file)) return false;

			bool? res = null;
			var percentage = SendindDataPercentage;

			// res stays null until the worker finishes. Every 20 passes of 100 ms the percentage
			// rises by one but is shown only while below 15, so from 5 the bar reaches 14 after
			// about 18 s and then holds.
			new Thread(() =>
			{
				// upload both files in same thread to reserve progress-bar for FW-installation
				res = CamProxy.UploadFirmware(meta.VersionInfo.ImageFileInfo.Name, meta.VersionInfo.FSFileInfo.Name, 
					updateContent[meta.VersionInfo.ImageFileInfo.Name], updateContent[meta.VersionInfo.FSFileInfo.Name]);
			}).Start();

			int iterations = 0;
			while (res == null)
			{
				iterations++;
				if (iterations % 20 == 0)
				{
					percentage++;
					if (percentage < 15) RaiseProgressChanged(percentage, Resources.inf_DownloadingFirmware);
				}

				Application.DoEvents();
				Thread.Sleep(100);
			}

			if (res == null) return false;

			// The step's result is the value UploadFirmware returned.
			return res.Value;
		}

		public override bool FinishDownload(DownloadFile file) 
		{
			if (IsCanceled) return false;

			RaiseProgressChanged(-1);

			// wait for reset
			if (!waitForRestarted(file, 300000 / 2)) return false;

			// now the new software will be started:
			// so far, we know of no version number protocol, thus we accept any outcome - if installation is
			// complete and content is not corrupt, we have no way of knowing, what will take place
			values["fwid"] = meta.VersionInfo.ProjectID;
			// The version is built as Major.Minor.Patch-Variant, for example 1.2.3-0, and the date
			// and time come from the local clock.
			values["fwvs"] = $"{meta.VersionInfo.VersionMajor}.{meta.VersionInfo.VersionMinor}.{meta.VersionInfo.VersionPatch}-{meta.VersionInfo.VersionVariant}";
			values["tsdt"] = DateTime.Now.ToString("yyyy-MM-dd");
			values["tstm"] = DateTime.Now.ToString("HH:mm:ss");

			// WebClient does not collect doubling header-response of SetPersistence; thus we fire one request at a time
			var percent = 90;
			// Progress starts at 90 and rises by one per request, but values of 99 and above are
			// not reported in this loop.
			foreach (var request in SMSIPCamProxy.PersistenceParameterGET(values))
			{
				if (percent < 99) RaiseProgressChanged(percent, Resources.inf_UpdateCamParameter);
				percent++;
				CamProxy.RequestPersistence(request);
			}

			RaiseProgressChanged(99, Resources.inf_CheckCamParameter);

			// do not check for CRC - just version number
			var fw_new = SMSIPCamProxy.GetPersistenceParameter("fwvs", CamProxy.RequestPersistence());

			// short pause before finishing
			var end = Environment.TickCount + 2000;
			while (Environment.TickCount < end)
			{
				Application.DoEvents();
				Thread.Sleep(200);
			}

			// since camera indicates fulfilled software parameter-update (FW version number is set), this message protocols an installed software
			if (!string.IsNullOrWhiteSpace(fw_new))
				LogManager.Instance.AddLogEntry($"Camera {Device.Name}: FW V.{fw_new} installed", SwitchLevel.Warning);

			// Finishing succeeds through the base class even when no version is read back; a blank
			// fwvs only skips the log entry.
			return base.FinishDownload(file);
		}

	}
}
