/*
 * Records video by letting a VideoCaptureHandler write the AVI file while this module writes a
 * companion .vid file of host timestamps and frame counts through VidFileWriter; each name of the
 * pair is derived from the other. OnRecordBegin starts the handler on the UI thread and creates
 * the writer. Each OnRecordLoop pass polls the handler's frame count, logs a sample when it
 * changes and tracks length and AVI size. StoppedCustom writes the end record, closes the stream
 * and in some modes stops the handler. A background worker refreshes the device name lists used by
 * the settings converters about every five seconds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using SmartFrame.App.Forms;
using SmartFrame.App.Forms.Controller;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Settings.Module.File;
using SmartFrame.Basic;
using SmartFrame.Generics.Manager;
using SmartFrame.Modules.File.Video.Properties;
using SmartFrame.Modules.File.Video.Settings;
using SmartFrame.Modules.View.TargetDraw;
using SWF = System.Windows.Forms;

namespace SmartFrame.Modules.File.Video
{
    public class VideoFileSinkModule : FileSinkModule, IDisposable
    {
        private VidFileWriter vidFileWriter;
        private long currentHostTime;
        private string _module;
        private VideoFileSinkSettings VFSSettings;
        private bool firstFrame;
        private long lastFrameCount;
        private long notDroppedFrames;
        public bool recording;
        private FileInfo aviFileInfo;
        private bool checkedForHighVideoSize;
        private string aviFileName;
        private BackgroundWorker bgwNewDevice = new BackgroundWorker();

        private string module
        {
            get
            {
                if (_module == null)
                {
                    _module = GetType().Name;
                }

                return _module;
            }
        }

        public override object Settings
        {
            get
            {
                return this.VFSSettings;
            }
            set
            {
               this.VFSSettings = (VideoFileSinkSettings)value;
               base.Settings =  this.VFSSettings;
            }
        }

        public VideoCaptureHandler VideoRecordingHandler { get; set; }

        public override bool ChooseFileToSave()
        {
            if (!base.ChooseFileToSave(Resources.stringAVIFileFilter))
            {
                return false;
            }

            if (System.IO.File.Exists(this.fileName))
            {
                // Existing files at the chosen path are deleted up front, both the AVI and its
                // .vid counterpart.
                System.IO.File.Delete(this.fileName);
            }

            if (System.IO.File.Exists(this.fileName.Replace(".avi", ".vid")))
            {
                System.IO.File.Delete(this.fileName.Replace(".avi", ".vid"));
            }

            // Name pairing: choosing 'rec.avi' keeps aviFileName 'rec.avi' and sets fileName to
            // 'rec.vid'. Choosing 'rec.vid' gives aviFileName 'rec.avi' and leaves fileName
            // unchanged. Replace acts on every '.avi' in the path, not only on the extension.
            if (!this.fileName.EndsWith(".avi"))
            {
               this.aviFileName = this.fileName.Substring(0, this.fileName.LastIndexOf(".")) + ".avi";
            }
            else
            {
               this.aviFileName = this.fileName;
               this.fileName = this.fileName.Replace(".avi", ".vid");
            }

            return true;
        }

        protected override bool OnRecordBegin(ref System.IO.FileStream fs)
        {
            var hr = base.OnRecordBegin(ref fs);
            if (!hr)
            {
                return hr;
            }

            // Without a chosen AVI name, reassigning FileName runs its setter, which derives
            // aviFileName from the .vid name.
            if (this.aviFileName == null)
            {
                this.FileName = this.fileName;
            }

            try
            {
                this.StartRecord();
            }
            catch
            { 
                // A failure to start the handler is logged as access denied for the AVI path, and
                // the recording is stopped.
                LogFileManager.Instance.WriteToLogFile(string.Format(Resources.stringAccessDenied, this.aviFileName), SwitchLevel.Error);
                StopRecord();
            }
            this.recording = true;

            // Restarts host timing for this file; the start record itself is stamped on the first
            // loop pass.
            this.timingHelper.SetHostStartToNow();

            this.vidFileWriter = new VidFileWriter(fs);
            aviFileInfo = null;
            this.firstFrame = true;

            return true;
        }

      private delegate void DxRecordStartRecordInvoked();

      private void StartRecord()
        {
            // Re-enters itself on the main form's thread through a blocking Invoke, so the
            // settings update and the handler start always run there.
            if (MainForm.Instance.InvokeRequired)
            {
               MainForm.Instance.Invoke(new DxRecordStartRecordInvoked(this.StartRecord));
               return;
            }

            this.VFSSettings.NextRecordFileName = this.FileName;
            this.VideoRecordingHandler.StartRecording(true);         
            }
      

        /// <summary>
        /// Splits a continuous recording. StoppedCustom finishes the current .vid file, the base
        /// opens the next stream, and OnRecordBegin runs only when the base succeeded; a null
        /// stream goes straight to the base.
        /// </summary>
        protected override bool OnContinuousRecordNextFile(ref System.IO.FileStream fs)
        {
            if (fs == null)
            {
                return base.OnContinuousRecordNextFile(ref fs);
            }

            this.StoppedCustom(fs);

            return base.OnContinuousRecordNextFile(ref fs) && this.OnRecordBegin(ref fs);
        }

        protected override bool OnRecordLoop(ref System.IO.FileStream fs)
        {
           if (!recording || timingHelper == null)
              { return false; }

            if (this.firstFrame)
            {
                // The first pass writes the start record with the current stamp and the clock
                // frequency, and makes that stamp the zero point for fileLengthTime.
                this.timingHelper.GetCurrentHostTimeStamp(ref this.currentHostTime);
                this.vidFileWriter.WriteStart(this.currentHostTime, this.timingHelper.HostTiming.ClockFrequency);
                this.timingHelper.HostTiming.BeginStampValue = this.currentHostTime;

                this.firstFrame = false;
                this.checkedForHighVideoSize = false;

                this.lastFrameCount = 0;
                this.notDroppedFrames = 0;
            }

            try
            {
                this.notDroppedFrames = this.VideoRecordingHandler.GetTotalFramesCount();
            }
            catch (Exception ex)
            {
                LogFileManager.Instance.WriteToLogFile("Getting frame count value failed!\n" + "Record stopped due the following error:\n" + ex.Message, SwitchLevel.Info);
                this.StopRecord();
            }

           if (!recording || timingHelper == null)
              { return false; }

            this.timingHelper.GetCurrentHostTimeStamp(ref this.currentHostTime);

            // Counts of 0, 30, 30, 31 on successive passes write samples only for 30 and 31; a
            // count that stays at 0 writes none.
            if (this.lastFrameCount != this.notDroppedFrames)
            {
                this.vidFileWriter.WriteSample(this.currentHostTime, this.notDroppedFrames);
                this.lastFrameCount = this.notDroppedFrames;
            }

            // Milliseconds since the first pass: 30,000,000 ticks at 10,000,000 Hz give 3000.
            // Convert.ToInt32 throws OverflowException beyond int range.
            this.fileLengthTime = Convert.ToInt32(((this.currentHostTime - this.timingHelper.HostTiming.BeginStampValue) * 1000) / this.timingHelper.HostTiming.ClockFrequency);

            // The handler may create the AVI file after recording starts, so its existence is
            // polled. Refresh is needed because FileInfo caches Length.
            if (this.aviFileInfo == null && System.IO.File.Exists(this.aviFileName))
            {
                this.aviFileInfo = new FileInfo(this.aviFileName);
            }

            if (this.aviFileInfo != null)
            {
                this.aviFileInfo.Refresh();
                this.fileSize = this.aviFileInfo.Length;
            }

            // data rate must be lower than 26214400 (25 MB/s)
            if (!this.checkedForHighVideoSize && this.fileLengthTime > 20000)
            {
                this.checkedForHighVideoSize = true;

                // Checked only on the first pass past 20 s: 524,288,000 bytes over 20 s is 25
                // MiB/s. The reported figure is bytes/1000/ms, so 600,000,000 bytes at 21,000 ms
                // gives 28.
                if (this.fileSize > 524288000)
                {
                    ErrorManager.Instance.HandleError(String.Format(Resources.stringHighAmountOfVideoData, this.fileSize / 1000 / this.fileLengthTime), SwitchLevel.Error);
                }
            }

            return true;
        }

        protected override bool StoppedCustom(System.IO.FileStream fs)
        {
            try
            {
                long hostCurrent = 0;
                this.timingHelper.GetCurrentHostTimeStamp(ref hostCurrent);
                long clKilo = this.timingHelper.HostTiming.ClockFrequency;

                if (fs == null)
                {
                    return true;
                }

                // The end record is appended at the stream's end. Clearing the writer keeps a
                // second call from writing another end record.
                fs.Position = fs.Length;
                this.vidFileWriter?.WriteEnd(hostCurrent, clKilo);
                this.vidFileWriter = null;

                fs.Close();


                // && binds tighter than ||, so the handler is stopped when the controller records
                // with the SignalKeyframeScanAny trigger, or whenever continuous recording is on.
                if (Controller.Instance.Recording && this.VFSSettings.RecordingTrigger == FileSinkSettings.StartRecordTrigger.SignalKeyframeScanAny || this.VFSSettings.ContinuousRecordEnabled)
                {
                    this.VideoRecordingHandler.StopRecording();
                }
            }
            catch (Exception ex)
            {
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Info);
                return false;
            }

            return true;
        }

        protected override bool GetNewData()
        {
            System.Threading.Thread.Sleep(1);
            return true;
        }

        public override string FileName
        {
            get
            {
                return base.FileName;
            }

            set
            {
               // Setting 'rec.avi' stores 'rec.vid' and sets aviFileName to the extension-less
               // result plus '.avi'; any other name is stored as given.
               base.FileName = value.EndsWith(".avi") ? value.Replace(".avi", ".vid") : value;
               this.aviFileName = FileUtil.GetCompleteFileNameWithoutExtension(base.FileName) + ".avi";
            }
        }

        public override string FileExtension
        {
            get
            {
                return "vid";
            }
        }

        public override void CreateDataInterfaces()
        {
        }

        public override string[] FileExtensions { get; } = { "avi", "vid", "vidx" };

        protected override void CreateMenuItemList()
        {
            this.tsmiList = new List<ToolStripMenuItem>();

            ToolStripMenuItem tsmi = new ToolStripMenuItem();
            tsmi.Text = "Vid";
            tsmi.Size = new Size(40, 25);
            tsmi.Tag = new MenuItemHandling(MenuSwitch.HIDE, MenuSwitch.NONE, 0);
            this.tsmiList.Add(tsmi);
        }

        public VideoFileSinkModule(DxVideoOverlay videoOverlay)
        {
           // Converter lists are filled once here; the worker later refreshes the device lists but
           // not the compressors.
           DeviceNameConverter.DeviceNames = VideoCaptureHandler.DeviceNameList;
           MCDeviceNameConverter.DeviceNames = VideoCaptureHandler.MultichannelDevices;
           CompressionNameConverter.CompressionNames = VideoCaptureHandler.CompressionNameList;
         
            this.bgwNewDevice.WorkerSupportsCancellation = true;
            this.bgwNewDevice.DoWork += new DoWorkEventHandler(this.bgw_DoWork);
            this.bgwNewDevice.RunWorkerAsync();
        }

      public override void Dispose()
      {
         if (this.bgwNewDevice != null)
         {
            // Cancellation is only requested; the worker notices it at its next 100 ms check.
            // Sleep(0) just yields the thread rather than waiting for the worker.
            if (this.bgwNewDevice.IsBusy)
            {
               this.bgwNewDevice.CancelAsync();
               System.Threading.Thread.Sleep(0);
            }
            this.bgwNewDevice = null;
         }
         base.Dispose();
      }

      public void StopRecordCustom()
      {
         base.StopRecord();
         this.VideoRecordingHandler?.StopRecording();
         this.recording = false;
      }

        private void bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker bgw = sender as BackgroundWorker;
            int newList = 5000; // don't scan too often

            while (!bgw.CancellationPending)
            {
                System.Threading.Thread.Sleep(100);
                newList -= 100;
               // The countdown passes 0 only on the 51st 100 ms sleep, so device lists are rebuilt
               // roughly every 5.1 s until cancellation.
               if (0 > newList)
               {
                  DeviceNameConverter.DeviceNames = VideoCaptureHandler.DeviceNameList;
                  MCDeviceNameConverter.DeviceNames = VideoCaptureHandler.MultichannelDevices;
                  newList = 5000;
               }
            }
        }

      internal void CloseModule()
      {
      }
   }
}
