using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SmartFrame.App;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic;
using SmartFrame.Basic.Download;
using SmartFrame.Modules.View.SMSDownload;
using SmartFrame.Modules.View.SMSDownload.Properties;
using Xunit;
using DownloadFile = SmartFrame.Basic.Download.DownloadFile;

namespace SmartFrame.Tests.View_RALBETODownload
{
    /// <summary>
    /// The download view made by the module manager from desktop settings and shown. Its download
    /// worker names a WPF type (the message box icon), so under Mono it cannot start; the CAN
    /// download runs through the executor the view makes for its settings, as the worker would
    /// drive it. A simulated sensor (device 3 on the virtual bus 555) answers each download
    /// command with its echo (ident 803).
    /// </summary>
    [Collection("App")]
    public class DownloadTests : IDisposable
    {
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        readonly SMSDownloadSettings own = new SMSDownloadSettings { CANChannelNr = "virtual", DeviceID = "3" };
        readonly TDataSource<SFCommand> commands = new TDataSource<SFCommand>();
        readonly List<string> sent = new List<string>();
        readonly List<Tuple<int, string>> progress = new List<Tuple<int, string>>();
        Modules.View.RALBETODownload.View_RALBETODownload view;
        IDownloadExecutor executor;
        int dataFrames;

        /// <summary>
        /// The sensor's status answer to a download command (action, block end number), null: none.
        /// Download mode (6) Normal, ready (3) ReadyForDataReception, block end (7)
        /// ReceivedEndOfBlock, flash (4) FlashProcessSuccessful.
        /// </summary>
        Func<byte, int, byte?> sensor = (action, blockEnd) => action == 6 ? 0 : action == 3 ? 1 : action == 7 ? 2 : action == 4 ? (byte?)3 : null;
        int blockEnds;
        int echoedFrames = -1;
        byte smartcore = 0x2B;

        public DownloadTests()
        {
            Program.IsHeadless = true;
            ErrorManager.IsHeadless = true;
            LogFileManager.IsHeadless = true;
        }

        public void Dispose()
        {
            executor?.Dispose();
            view?.Window.Close();
            view?.Dispose();
            Directory.Delete(dir, true);
        }

        void Start()
        {
            ModuleManager.Instance.LoadModuleAssemblies(Path.GetDirectoryName(typeof(Modules.View.RALBETODownload.View_RALBETODownload).Assembly.Location));
            view = (Modules.View.RALBETODownload.View_RALBETODownload)ModuleManager.Instance.CreateModule(new ModuleSettings { SettingsList = own.SettingsList });
            commands.NewDataEvent += ((DataSink)view.DataInterfaces[2]).OnNewDataEvent;
            view.InitModulePrerequisite();
            view.InitModule();
            view.Window.Show();
        }

        /// <summary>
        /// The executor the view makes for its settings, set up as the view's worker sets it up.
        /// </summary>
        IDownloadExecutor Executor()
        {
            executor = view.CreateExecutor(555);
            executor.Init(own);
            executor.DeviceID = ParseUtil.getNo(own.DeviceID);
            executor.Bus = 555;
            executor.DownloadParametersToUse = own.DownloadParamters;
            executor.DeviceType = Unit.getUnitType(own.UnitType);
            executor.DownloadNr = -1;
            executor.NewCanData += (s, d) => Sensor((CANData)d);
            executor.ProgressChanged += (s, p) => progress.Add(p);
            return executor;
        }

        void Sensor(CANData frame)
        {
            sent.Add($"0x{frame.Ident:X} " + BitConverter.ToString(frame.Data.Take(frame.DataLength).ToArray()));
            if (frame.Ident == 0x3F4)
                dataFrames++;
            if (frame.CAN != 555 || frame.Ident != 0x3F2 || frame.Data[0] != 3)
                return;
            if (frame.Data[3] == 0 && frame.Data[2] == 16)
                dataFrames = 0;
            byte? status = sensor(frame.Data[3], frame.Data[3] == 7 ? ++blockEnds : 0);
            if (status != null)
                executor.ReceiveCANData(new CANData(8) { CAN = 555, Ident = 803, Data = new byte[] { status.Value, 3, smartcore, 0, 0, 0, (byte)(echoedFrames < 0 ? dataFrames : echoedFrames), 0 } });
        }

        /// <summary>
        /// An S-record file of 20 bytes at 0x1000 (16 + 4 in two records).
        /// </summary>
        DownloadFile Firmware()
        {
            own.FilePath = Path.Combine(dir, "fw.s19");
            File.WriteAllLines(own.FilePath, new[] { "S00600004844521B", "S1131000101112131415161718191A1B1C1D1E1F64", "S10710102021222352", "S9031000EC" });
            return DownloadFile.Create(own.FilePath);
        }

        bool Run(DownloadFile file) => executor.PrepareDownload(file) && executor.Download(file) && executor.FinishDownload(file);

        /// <summary>
        /// Download mode (action 6), ready for data (3), the block's start address, its bytes in
        /// reversed halves padded with 0xFF, the block end with length 20 and the CRC16 (CCITT)
        /// of the bytes (7) and the flash command (4); the progress ends at 100 % with the
        /// success text.
        /// </summary>
        [Fact]
        public void AnSRecordIsDownloadedOverCANByTheExecutorTheViewMakes()
        {
            Start();
            var file = Firmware();
            Executor();

            Assert.True(Run(file));
            Assert.Equal(new[]
            {
                "0x3F2 03-00-00-06-00-00-00-00", "0x3F2 03-00-00-03-00-00-00-00", "0x3F2 03-00-10-00-00-10-00-00",
                "0x3F4 13-12-11-10-17-16-15-14", "0x3F4 1B-1A-19-18-1F-1E-1D-1C", "0x3F4 23-22-21-20-FF-FF-FF-FF",
                "0x3F2 03-00-12-07-14-00-D9-3B", "0x3F2 03-00-00-04-00-00-00-00",
            }, sent);
            Assert.Equal(new[] { 0, 10 }, progress.Select(p => p.Item1).Take(2));
            Assert.Equal(Tuple.Create(100, Resources.DLStatus_DLSuccessfull), progress.Last());
        }

        /// <summary>
        /// From smartcore version 0x30 an ASIC sensor gets the count of unencrypted bytes (none in
        /// an S-record) and the CRC over the block padded with 0xFF to whole frames.
        /// </summary>
        [Fact]
        public void FromVersion0x30TheBlockEndCountsUnencryptedBytesAndPaddedCRC()
        {
            smartcore = 0x30;
            Start();
            var file = Firmware();
            Executor();

            Assert.True(Run(file));
            Assert.Contains("0x3F2 03-00-12-07-00-00-3C-50", sent);
        }

        /// <summary>
        /// A block of an odd byte count (19) ends with its own length and a CRC16 over the bytes
        /// padded with the frame filler.
        /// </summary>
        [Fact]
        public void AnOddLengthBlockIsDownloaded()
        {
            Start();
            own.FilePath = Path.Combine(dir, "fw.s19");
            File.WriteAllLines(own.FilePath, new[] { "S1131000101112131415161718191A1B1C1D1E1F64", "S106101020212276", "S9031000EC" });
            var file = DownloadFile.Create(own.FilePath);
            Executor();

            Assert.True(Run(file));
            Assert.Contains(sent, f => f.StartsWith("0x3F2 03-00-12-07-13-00-"));
        }

        /// <summary>
        /// A block end the sensor answers with "error in data block" makes the executor send the
        /// whole block again (start address, data, block end) before it flashes.
        /// </summary>
        [Fact]
        public void ABlockTheSensorReportsAsFaultyIsSentAgain()
        {
            sensor = (action, blockEnd) => action == 6 ? 0 : action == 3 ? 1 : action == 7 ? (byte)(blockEnd == 1 ? 7 : 2) : action == 4 ? (byte?)3 : null;
            Start();
            var file = Firmware();
            Executor();

            Assert.True(Run(file));
            Assert.Equal(2, sent.Count(f => f == "0x3F2 03-00-10-00-00-10-00-00"));
            Assert.Equal(6, sent.Count(f => f.StartsWith("0x3F4 ")));
            Assert.Equal("0x3F2 03-00-00-04-00-00-00-00", sent.Last());
        }

        /// <summary>
        /// A sensor that echoes fewer data frames than were sent, or that breaks off when asked
        /// into download mode, fails the download: the executor sends the break command (action 8)
        /// and reports 0 % with the reason; nothing is flashed.
        /// </summary>
        [Fact]
        public void AShortEchoOrABreakFromTheSensorEndsTheDownloadWithABreakCommand()
        {
            Start();
            var file = Firmware();
            echoedFrames = 2;
            Executor();
            Assert.False(Run(file));
            Assert.Equal("0x3F2 03-00-00-08-00-00-00-00", sent.Last());
            Assert.DoesNotContain("0x3F2 03-00-00-04-00-00-00-00", sent);
            Assert.Equal(Tuple.Create(0, Resources.DLStatus_DLFailed), progress.Last());

            executor.Dispose();
            sent.Clear();
            progress.Clear();
            sensor = (action, blockEnd) => (byte)4;
            Executor();
            Assert.False(Run(file));
            Assert.Equal(new[] { "0x3F2 03-00-00-06-00-00-00-00", "0x3F2 03-00-00-08-00-00-00-00" }, sent);
            Assert.Equal(Tuple.Create(0, Resources.DLStatus_SetupDSPFailed), progress.Last());
        }

        /// <summary>
        /// The unit type picks the executor: UDS units get the UDS one, others the CAN/RS485 one;
        /// a COM hub is only reached over Ethernet, so on a CAN bus the download is cancelled.
        /// </summary>
        [Fact]
        public void TheUnitTypeChoosesTheExecutor()
        {
            Start();
            Assert.Equal("SMSDownloadExecutor", view.CreateExecutor(555).GetType().Name);
            own.UnitType = Unit.getUnit(UnitType.UDS_COMPATIBLE).Name;
            Assert.Equal("UDSDownloadExecutor", view.CreateExecutor(555).GetType().Name);
            own.UnitType = Unit.getUnit(UnitType.COM_HUB).Name;
            Assert.Equal("CancelException", Assert.ThrowsAny<Exception>(() => view.CreateExecutor(1)).GetType().Name);
        }

        /// <summary>
        /// Through the command pin: the download parameters are set and read back; a set without
        /// parameters and download commands with too few or mistyped parameters answer false with
        /// the reason, before any download starts.
        /// </summary>
        [Fact]
        public void DownloadCommandsAreServedThroughTheCommandPin()
        {
            Start();
            SFCommand Send(SFCommandSwitch command, params object[] parameters)
            {
                var sfCommand = new SFCommand(command);
                sfCommand.Parameters.AddRange(parameters);
                commands.RaiseNewDataEvent(new DataEventArgs(sfCommand));
                return sfCommand;
            }

            var set = Send(SFCommandSwitch.CAN_DL_SET_DL_PARAMETERS_COMMAND, new DownloadParameter { BlockSize = SMSDownloadSettings.BlockSizes.BS_256, AnswerTimeOut = 7 });
            Assert.Equal(new object[] { true, string.Empty }, set.Results);
            var get = Send(SFCommandSwitch.CAN_DL_GET_DL_PARAMETERS_COMMAND);
            Assert.Equal(new object[] { true, string.Empty }, get.Results.Take(2));
            Assert.Equal(SMSDownloadSettings.BlockSizes.BS_256, ((DownloadParameter)get.Results[2]).BlockSize);
            Assert.Equal((ushort)7, ((DownloadParameter)get.Results[2]).AnswerTimeOut);

            Assert.Equal(new object[] { false, Resources.DLError + " Could not set DownloadParamter" }, Send(SFCommandSwitch.CAN_DL_SET_DL_PARAMETERS_COMMAND, "x").Results);
            Assert.Equal(new object[] { false, Resources.DLError + Resources.Error_SFCommand_Not_Enough_Paramaters }, Send(SFCommandSwitch.CAN_DOWNLOAD_COMMAND, "fw.s19", "virtual").Results);
            Assert.Equal(new object[] { false, Resources.DLError + Resources.Error_SFCommand_Wrong_Parameter }, Send(SFCommandSwitch.CAN_DOWNLOAD_COMMAND, "fw.s19", "virtual", "3", "QB").Results);
        }
    }
}
