using SmartFrame.Basic.Download;
using SmartFrame.App.Module.IO;
using SmartFrame.Modules.View.SMSCommand;
using SmartFrame.Modules.View.SMSDownload;
using System;
using System.Collections.Generic;
using System.Threading;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.App.Settings.Module.App;
using System.Windows.Forms;
using SmartFrame.App.Manager;
using System.Linq;
using SmartFrame.Basic;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.App.IO;
using SmartFrame.Modules.View.RALBETODownload;
using DownloadFile = SmartFrame.Basic.Download.DownloadFile;
using DownloadBlock = SmartFrame.Basic.Download.DownloadBlock;
using DownloadDeviceType = SmartFrame.Basic.Download.DownloadDeviceType;
using DownloadDeviceTypeHelper = SmartFrame.Basic.Download.DownloadDeviceTypeHelper;

namespace SmartFrame.Modules.View.SMSDownload
{
    /// <summary>
    /// Download executor for the SMS Download
    /// </summary>
    class SMSDownloadExecutor : BaseDownloadExecutor
    {
        /// <summary>
        /// Ms in S
        /// </summary>
        private const int mSPerS = 1000;

        /// <summary>
        /// Maximum length of a data packet sent to the bumper
        /// </summary>
        private const int max_Packet_Length = 1464;

        /// <summary>
        /// Whether accerlerated baudrate can shoud be used
        /// Only valid for UMRR devices
        /// </summary>
        public bool AccelerateBaudate { get; private set; }

        /// <summary>
        /// Prefix for the download numbe in logfiles, empty if singular download, and download number if in batch
        /// </summary>
        private string DownloadNrStr =>
            DownloadNr >= 0 ? $"DL#{DownloadNr}: " : String.Empty;

        /// <summary>
        /// Indicates if the current download is done in a batch
        /// </summary>
        private bool UsedInBatch =>
            DownloadNr >= 0;

        /// <summary>
        /// Indicates whether the block splitting into blocks smaller 128Bytes is allowed
        /// (applies only to ASIC sensors)
        /// </summary>
        private bool AllowBlockSplitting { get; set; }

        /// <summary>
        /// Indicates how often the start block message shoud be resend
        /// applies only to ASIC sensors
        /// </summary>
        private int NoStartBlockResends { get; set; }

        /// <summary>
        /// Indicates whether the download mus use the smartcore messages for version lower V50
        /// applies only to ASIC sensors
        /// </summary>
        private bool UseOlderVersionOfSmartcore { get; set; }

        /// <summary>
        /// Indicates whether all messages to the spec. sensor should be send with an id 0
        /// </summary>
        private bool SetTempID0 { get; set; }

        /// <summary>
        /// Indicates whether the messages should be stamped
        /// </summary>
        private bool StampMessages { get; set; }

        /// <summary>
        /// whether debugging information are written in the log file.
        /// </summary>
        private bool LogDebugInfos { get; set; }

        /// <summary>
        /// help command to send UAT data
        /// </summary>
        private SmartFrame.Modules.View.SMSCommand.SMSCommand smsCommandToSend = new SmartFrame.Modules.View.SMSCommand.SMSCommand();

        /// <summary>
        /// helper class for realtime
        /// </summary>
        private RealTimeIO timimngHelper = new RealTimeIO();

        /// <summary>
        /// Create a instance of the SMSDownloadExecutor
        /// </summary>
        /// <param name="handler">Reference to the parent CommandHelper</param>
        /// <param name="accelerate">Whether acceleration of banudrate should be used</param>
        public SMSDownloadExecutor(CommandHelper handler, bool accelerate = false)
            : base(handler)
        {
            AccelerateBaudate = accelerate;
            CANData = new RingBuffer<CANData>();
        }

        /// <summary>
        /// Prepares the settings for the download accoring the settings object
        /// </summary>
        /// <param name="settings">Settings that define the download - specific handling</param>
        public override void Init(SMSDownloadSettings settings)
        {
            base.Init(settings);
            AllowBlockSplitting = settings.AllowBlockSplitting;
            NoStartBlockResends = settings.NoStartBlockResends;
            UseOlderVersionOfSmartcore = settings.UseOlderVersionOfSmartcore;
            SetTempID0 = settings.SetTempID0;
            StampMessages = settings.StampMessages;
            LogDebugInfos = settings.LogDebugInfos;
        }

        /// <summary>
        /// Get whether sensor is restarted
        /// </summary>
        /// <returns>-1: not checkable, 0: restarted no can message received, 1: restarted, can messages were received</returns>
        protected override int IsRestarted()
        {
            if (!hasCanData)
            {
                // Without received data, a device on a bus above 0 counts as not checkable (-1),
                // while bus 0 reports restarted with no messages (0).
                if (Device.BusNr > 0)
                    return -1;
                else
                    return 0;
            }
            return 1;
        }

        /// <summary>
        /// whether the device has send CAN messages since the last flashing
        /// </summary>
        private bool hasCanData = false;

        /// <summary>
        /// Checks whether the current device can accept the given file
        /// </summary>
        /// <param name="file">File to check</param>
        /// <returns>True if device accepts the file</returns>
        protected override bool check(DownloadFile file)
        {
            if (!base.check(file))
                return false;
            // An unsupported address bit width raises an error through ThrowError and does not
            // return false.
            if (!Unit.getUnit(DeviceType).supportsBitWidth(file.AddressBitWidth, DeviceID))
            {
                ThrowError(DownloadSteps.PrepareDownload, Properties.Resources.DLError_CannotAcceptFile + file.Filename);
            }
            return true;
        }

        /// <summary>
        /// Prepare the Download material and parameters
        /// </summary>
        /// <param name="file">File to pepare from</param>
        /// <returns>True when successful</returns>
        public override bool PrepareDownload(DownloadFile file)
        {
            if (Device == null)
            {
                var hwInfo = new DeviceHWInfo(CommandHelper.GetVirtualKey(Bus, DeviceID, DeviceType), Bus, DeviceID, -1, DeviceType);
                Device = new DownloadDevice(hwInfo, file.getDevType());
            }
            if (!base.PrepareDownload(file))
                return false;
            // Update container files take 40% of the progress bar for sending data.
            if (file is UpdateContainerFile)
                SendindDataPercentage = 40;
            switch (file.getDevType())
            {
                case DownloadDeviceType.Copro:
                    // For an unexpected device ID, restricted users can only cancel; other users
                    // are asked, and No is the default answer.
                    if (!DownloadDeviceTypeHelper.IsValidCoproDeviceID(DeviceID))
                    {
                        if (SettingsManager.Instance.AppSettings.ModuleManagerSettings.UserLevelRunTime == SFUserLevel.Restricted)
                        {
                            MessageBox.Show(Properties.Resources.DL_wrongDeviceIDExit, App.Properties.Resources.str_Download, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            RaiseProgressChanged(0, Properties.Resources.DLStatus_DLCancelled);
                            return false;
                        }
                        else if (MessageBox.Show(Properties.Resources.DL_wrongDeviceID, App.Properties.Resources.str_Download, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No)
                        {
                            RaiseProgressChanged(0, Properties.Resources.DLStatus_DLCancelled);
                            return false;
                        }
                    }
                    break;
                case DownloadDeviceType.TMIB:
                    if (!DownloadDeviceTypeHelper.IsValidTMIBDeviceID(DeviceID))
                    {
                        if (SettingsManager.Instance.AppSettings.ModuleManagerSettings.UserLevelRunTime == SFUserLevel.Restricted)
                        {
                            MessageBox.Show(Properties.Resources.DL_wrongDeviceIDExit, App.Properties.Resources.str_Download, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            RaiseProgressChanged(0, Properties.Resources.DLStatus_DLCancelled);
                            return false;
                        }
                        else if (MessageBox.Show(Properties.Resources.DL_wrongDeviceID, App.Properties.Resources.str_Download, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No)
                        {
                            RaiseProgressChanged(0, Properties.Resources.DLStatus_DLCancelled);
                            return false;
                        }
                    }
                    break;
                default:
                    if (!DownloadDeviceTypeHelper.IsValidDSPDeviceID(DeviceID))
                    {
                        if (SettingsManager.Instance.AppSettings.ModuleManagerSettings.UserLevelRunTime == SFUserLevel.Restricted)
                        {
                            MessageBox.Show(Properties.Resources.DL_wrongDeviceIDExit, App.Properties.Resources.str_Download, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            RaiseProgressChanged(0, Properties.Resources.DLStatus_DLCancelled);
                            return false;
                        }
                        else if (MessageBox.Show(Properties.Resources.DL_wrongDeviceID, App.Properties.Resources.str_Download, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No)
                        {
                            RaiseProgressChanged(0, Properties.Resources.DLStatus_DLCancelled);
                            return false;
                        }
                    }
                    break;
                // Host files skip the device ID check.
                case DownloadDeviceType.Host:
                    break;
            }
            return true;
        }

        /// <summary>
        /// set whether hardware second bumper are used
        /// </summary>
        public int CanIsHWSecBumper { get; set; }

        /// <summary>
        /// set whether UAT commands should be used for UMRR sensors
        /// </summary>
        public bool UseUAT { get; set; }

        /// <summary>
        /// Downloads a file to the device
        /// </summary>
        /// <param name="file">File to execute the download prepare on</param>
        /// <returns>True when successful</returns>
        public override bool Download(DownloadFile file)
        {
            byte smartcoreVersion = 0;
            byte forSensorViaBumper = 1;
            // Bumper is flashed as destination 0 (device on the same bus); all other types go
            // the sensor-via-bumper route (1).
            if (UnitType.Bumper == DeviceType)  // Bumper is 5
                forSensorViaBumper = 0;
            try
            {
                // With a second bumper the bumper is prepared and it reports flashing itself;
                // without one the sensor is switched directly and FlashBlocks runs later.
                if ((CanIsHWSecBumper != 0 && !SetBumperToDownloadMode(file, forSensorViaBumper))
                    || (CanIsHWSecBumper == 0 &&  !SetSensorToDownloadMode(ref smartcoreVersion, UseUAT)))
                {
                    breakDownloadBGW(Properties.Resources.DLStatus_SetupDSPFailed);
                    return false;
                }
                if (!base.Download(file))
                    return false;
                uint messageSendDelay = 0;

                if (CanIsHWSecBumper != 0)
                {
                    if (!DownloadDataBlocksToBumper(file, CanIsHWSecBumper, forSensorViaBumper))
                    {
                        breakDownloadBGW(Properties.Resources.DLStatus_DLFailed);
                        return false;
                    }
                }
                else
                {
                    if (!DownloadDataBlocks(file, smartcoreVersion, messageSendDelay))
                    {
                        breakDownloadBGW(Properties.Resources.DLStatus_DLFailed);
                        return false;
                    }
                }
                // Exceptions are swallowed and the method returns false; the finally block still
                // sends the break command if the download was cancelled.
                if (IsCanceled)
                    return false;
                RaiseProgressChanged(10 + SendindDataPercentage + 1, Properties.Resources.DLStatus_TryToFlash);
                if (CanIsHWSecBumper == 0 && !FlashBlocks(smartcoreVersion))
                {
                    breakDownloadBGW(Properties.Resources.DLStatus_FlashingFailed);
                    return false;
                }
                if (IsCanceled)
                    return false;
                RaiseProgressChanged(10 + SendindDataPercentage + 5, Properties.Resources.DLStatus_DLSuccessfull);
                SmartFrame.App.Manager.LogFileManager.Instance.WriteToLogFile(DownloadNrStr + Properties.Resources.DLStatus_DLSuccessfull + "SC V0." + smartcoreVersion.ToString(), SwitchLevel.Info);
                waitForReset(file);
                return true;
            }
            catch
            {
            }
            finally
            {
                if (IsCanceled)
                    breakDownloadBGW(Properties.Resources.DLStatus_DLCancelled);
            }
            return false;
        }

        /// <summary>
        /// Finish the process
        /// </summary>
        /// <param name="file">File to execute the download prepare on</param>
        /// <returns>True when successful</returns>
        public override bool FinishDownload(DownloadFile file)
        {
            hasCanData = false;
            // The restart wait is up to 900000 ms (15 minutes). hasCanData is reset first, so only
            // CAN traffic after flashing counts as a restart.
            if (!waitForRestarted(file, 900000))
                return false;
            if (file is UpdateContainerFile ucFile)
            {
                var errorString = View_RALBETODownload.VerifyDownload(Device, this.CommandHelper, ucFile.Container.MetaFile as TDAXMetaFile);
                if (!string.IsNullOrWhiteSpace(errorString))
                    ThrowError(DownloadSteps.FinishDownload, errorString);
            }

            return base.FinishDownload(file);
        }

        /// <summary>
        /// Defines the RS485 Baudrate that should be changed during download
        /// </summary>
        public void SetRS485BaudRate(int baudrate)
        {
            SendUATCommand(13, 2000, (uint)baudrate, UATFormatVersions.UATv3, SmartFrame.Modules.View.SMSCommand.MessageType.ParameterWrite);
        }

        /// <summary>
        /// Sends a command to the sensor to reset it
        /// V and R series need to be restarted after a sensor reset command in order to wake up all Time trigger messages again
        /// (workaround for missing wake up function)
        /// </summary>
        public void ForceSensorReset()
        {
            // only for V or R series
            if (!Unit.IsFamilyUMRR_RR(this.DeviceType))
                return;

            var waitTime = 0;
            // V series
            if (UnitType.SMSV == this.DeviceType)
            {
                this.SendUATCommand(342, 1000, 0, UATFormatVersions.UATv3);
                waitTime = 15000;
            }
            else if (UnitType.SMSR == this.DeviceType || UnitType.UMRR_A1 == this.DeviceType || UnitType.UMRR_A4 == this.DeviceType || UnitType.UMRR_A7 == this.DeviceType)
            {
                this.SendUATCommand(3, 2020, 0, UATFormatVersions.UATv3);
                waitTime = 45000;
            }
            if (waitTime > 0)
                Thread.Sleep(waitTime);
        }

        /// <summary>
        /// Download data blocks to bumper
        /// </summary>
        /// <param name="file">File to download</param>
        /// <param name="bumperFWVersion">Version of the bumper firmware</param>
        /// <param name="forSensorViaBumper">Flag, whether the data should be sent to the sensor via the bumper</param>
        /// <returns>True if successful</returns>
        private bool DownloadDataBlocksToBumper(DownloadFile file, int bumperFWVersion, byte forSensorViaBumper)
        {
            try
            {
                int dlMessagesSum = 0;
                int i = 0;
                uint crc = 0;

                byte[] data = new byte[max_Packet_Length];


                foreach (DownloadBlock dlBlock in file.Blocks)
                {
                    if (bumperFWVersion == 1)
                    {
                        crc = LegacyCRC.CalcCRC32(dlBlock.ByteData);
                    }
                    else if (bumperFWVersion == 2)
                    {
                        var tempData = new List<byte>(dlBlock.ByteData);
                        if (tempData.Count % 2 != 0)
                        {

                            // For odd lengths this adds one 0xFF byte so the CRC16 can run over
                            // 16-bit words; the padding goes into a copy, not into the block data.
                            int tempByteNum = 2 - (tempData.Count % 2);
                            for (int j = 0; j < tempByteNum; j++)
                            {
                                tempData.Add(0xFF);
                            }
                        }
                        crc = CalcCRC16(tempData);
                    }





                    // The number of bumper packets is rounded up, e.g. 3000 bytes give 3 packets
                    // of up to 1464 bytes.
                    int numMessages = (int)Math.Ceiling(dlBlock.ByteData.Count / (float)max_Packet_Length);

                    // send startup message with CrCRC32 of the data block as payload
                    var initCan = new App.Module.IO.CANData();
                    initCan.ReadReturnValue = GetDestinationByte(forSensorViaBumper, dlBlock.Encryption == 1, dlBlock.HasLengthInfo);
                    initCan.CAN = this.Bus;
                    // Start message layout: CRC low 16 bits, packet count 16 bits, start address
                    // 32 bits, all little-endian.
                    initCan.Data[0] = (byte)((crc) & 0x000000ff);
                    initCan.Data[1] = (byte)(((crc) & 0x0000FF00) >> 8);
                    initCan.Data[2] = (byte)((numMessages) & 0x000000ff);
                    initCan.Data[3] = (byte)(((numMessages) & 0x0000FF00) >> 8);
                    initCan.Data[4] = (byte)((dlBlock.StartAddress) & 0x000000ff);
                    initCan.Data[5] = (byte)(((dlBlock.StartAddress) & 0x0000FF00) >> 8);
                    initCan.Data[6] = (byte)(((dlBlock.StartAddress) & 0x00FF0000) >> 16);
                    initCan.Data[7] = (byte)(((dlBlock.StartAddress) & 0xFF000000) >> 24);
                    initCan.Ident = 0x3F6; //1014;

                    this.RaiseNewCANData(initCan);
                    // The receive buffer is cleared right after the start message, so only echoes
                    // that come after it reach the block-end check.
                    this.CANData.clear();

                    Thread.Sleep(500);

                    if (dlBlock.HasLengthInfo)
                    {
                        // send second startup message if encrypted file, with number of unencrypted bytes
                        initCan = new App.Module.IO.CANData();
                        initCan.ReadReturnValue = GetDestinationByte(forSensorViaBumper, dlBlock.Encryption == 1, dlBlock.HasLengthInfo);
                        initCan.CAN = this.Bus;
                        initCan.Data[0] = (byte)((dlBlock.NumberOfEncriptedBytes) & 0x00FF);
                        initCan.Data[1] = (byte)(((dlBlock.NumberOfEncriptedBytes) & 0xFF00) >> 8);
                        initCan.Data[2] = 0x00;
                        initCan.Data[3] = 0x00;
                        initCan.Data[4] = 0x00;
                        initCan.Data[5] = 0x00;
                        initCan.Data[6] = 0x00;
                        initCan.Data[7] = 0x00;
                        initCan.Ident = 0x3F7; //1015;

                        this.RaiseNewCANData(initCan);
                    }

                    Thread.Sleep(500);

                    int lastMessagesLength = 0;
                    int paddingBytesTotal = 0;

                    for (int message = 0; message < numMessages && !IsCanceled; message++)
                    {
                        lastMessagesLength = max_Packet_Length;                //is always fill up in the binfiles so this must be the length

                        // Build dataMessages
                        for (int c = 0; c < max_Packet_Length; c++)
                        {
                            // build a workaround to include if we dont have data
                            if (c >= max_Packet_Length || IsCanceled)
                            {
                                break;
                            }
                            // The read index is shifted back by the trailing 0xE7 bytes dropped so
                            // far; only the last packet is trimmed, so no packet is shifted.
                            if (dlBlock.ByteData.Count <= message * max_Packet_Length + c - paddingBytesTotal)
                            {
                                // reached end of data bytes
                                lastMessagesLength = c;
                                break;
                            }
                            else
                            {
                                data[c] = dlBlock.ByteData[message * max_Packet_Length + c - paddingBytesTotal];
                            }
                        }

                        // remove trailing padding bytes on the last 1464 byte
                        while (message == numMessages - 1 && lastMessagesLength > 0 && data[lastMessagesLength - 1] == 0xE7)
                        {
                            paddingBytesTotal++;
                            lastMessagesLength--;
                        }

                        // Post data message to bumper
                        var dataPacketCmd = new App.Module.IO.SFCommand(SFCommandSwitch.FB_BumperDataPacket);
                        dataPacketCmd.Parameters.Add(this.Bus);
                        dataPacketCmd.Parameters.Add(message);
                        dataPacketCmd.Parameters.Add(lastMessagesLength);
                        dataPacketCmd.Parameters.Add(data);
                        this.RaiseNewCommand(dataPacketCmd);

                        if ((dataPacketCmd.Results.Count > 0 && dataPacketCmd.Results[0] is bool && (bool)dataPacketCmd.Results[0]))
                        {
                            // Progress counts bumper packets as 8-byte messages, so it is on the
                            // same scale as MessagesToSend.
                            dlMessagesSum += lastMessagesLength / 8;
                        }
                        else
                            throw new DownloadException(DownloadSteps.Download, Properties.Resources.DLError_Bumper_SendingData);

                        if (dlMessagesSum * 100 / file.MessagesToSend > 0)
                        {
                            if (dlMessagesSum * 100 / file.MessagesToSend % 1 == 0)
                            {
                                this.RaiseProgressChanged(Convert.ToInt32(10 + dlMessagesSum * 100 / file.MessagesToSend * (SendindDataPercentage / 100d)));
                            }
                        }

                        // After every fifth packet there is a 500 ms pause before the next one.
                        if (message % 5 == 0 && message > 0)
                        {
                            Thread.Sleep(500);
                        }
                    }

                    if (IsCanceled)
                        break;


                    this.BumperTestBlockEnd((int)crc, false);

                    RaiseProgressChanged(-1 * (i + 1));
                    i++;
                }

                // Only on the route to a sensor through the bumper is a final flash
                // acknowledgement awaited; its CRC argument is the last block's and is not
                // compared there.
                if (forSensorViaBumper == 1)
                {
                    RaiseProgressChanged(10 + SendindDataPercentage, Properties.Resources.DLStatus_TryToFlash);

                    BumperTestBlockEnd((int)crc, true);
                }

                return true;
            }
            catch (Exception innerException)
            {
                ErrorManager.Instance.HandleError(Properties.Resources.DLError + innerException.Message, SwitchLevel.Error);
            }

            return false;
        }

        /// <summary>
        /// test bumper data block end
        /// </summary>
        private void BumperTestBlockEnd(int crc, bool sensorFlashAck)
        {
            BumperDSPEcho bumperEcho = new BumperDSPEcho();
            int timeout;
            if (sensorFlashAck)
                timeout = this.DownloadParametersToUse.FlashTimeOut * mSPerS * 7;
            else
                timeout = this.DownloadParametersToUse.BlockEndTestTimeOut * mSPerS;

            if (WaitForBumperEcho(timeout, ref bumperEcho, sensorFlashAck))
            {
                if (sensorFlashAck)
                {
                    if (bumperEcho.EthernetError != 0)
                    {
                        throw new DownloadException(DownloadSteps.Download, Properties.Resources.DLError_Bumper_FlashingSensorFailed + bumperEcho.EthernetError.ToString());
                    }
                }
                else
                {
                    switch (bumperEcho.BumperError)
                    {
                        // 00 no error
                        // 01 crc error (magic boot failure, crc failure, corrupt, zerolen ...)
                        case 1:
                            throw new DownloadException(DownloadSteps.Download, Properties.Resources.DLError_Bumper_Code1);
                        // 02 ethernet failure (connection etc)
                        case 2:
                            throw new DownloadException(DownloadSteps.Download, Properties.Resources.DLError_Bumper_Code2);
                        // 03 packet lost
                        case 3:
                            throw new DownloadException(DownloadSteps.Download, Properties.Resources.DLError_Bumper_Code3);
                        // 04 invalid bumper state
                        case 4:
                            throw new DownloadException(DownloadSteps.Download, Properties.Resources.DLError_Bumper_Code4);
                        default:
                            throw new DownloadException(DownloadSteps.Download, Properties.Resources.DLError_Bumper_CodeUnknown + bumperEcho.BumperError.ToString());
                        case 0:
                            if (bumperEcho.EthernetError > 0)
                            {
                                throw new DownloadException(DownloadSteps.Download, Properties.Resources.DLError_Bumper_EthCode + bumperEcho.EthernetError.ToString());
                            }
                            else if (bumperEcho.CRC != (uint)(crc & 0xFFFF))
                            {
                                // The bumper echoes only 16 bits of the CRC, so only the low 16
                                // bits of the block CRC are compared.
                                throw new DownloadException(DownloadSteps.Download, Properties.Resources.DL_TestBlockEnd + Properties.Resources.DLError_WrongCRC);
                            }
                            break;
                    }
                }
            }
            else
            {
                if (sensorFlashAck)
                {
                    throw new DownloadException(DownloadSteps.Download, Properties.Resources.DL_DSPFlash + Properties.Resources.DLError_FlashTimeOut);
                }
                else
                {
                    throw new DownloadException(DownloadSteps.Download, Properties.Resources.DL_TestBlockEnd + Properties.Resources.DLError_DSPEchoTimeOut);
                }
            }
        }

        /// <summary>
        /// waits for the echo of the second bumper
        /// </summary>
        private bool WaitForBumperEcho(int timeoutValue, ref BumperDSPEcho dspEcho, bool sensorFlashAck)
        {
            int timeout = Environment.TickCount + timeoutValue;
            bool to = true;
            // The non-short-circuit '&' evaluates the timeout check on every pass; the loop ends
            // at the timeout, on cancel, or once a matching echo has been taken.
            while (!ThreadUtils.TimeoutReached(timeout) & to && IsCanceled == false)
            {
                while (IsCanceled == false)
                {
                    var data = CANData.take();

                    if (data == null)
                        break;
                    if (data.CAN == Bus)
                    {
                        // Block-end echoes come on 0xA220 or 0xC320; the final flash
                        // acknowledgement comes on 0x2FA2 only.
                        if ((!sensorFlashAck &&
                            (data.Ident == 0xA220 || data.Ident == 0xC320)) ||
                            (sensorFlashAck && data.Ident == 0x2FA2))
                        {
                            CANDataToBumperEcho(data, ref dspEcho);
                            CANData.clear();
                            to = false;
                            break;
                        }
                    }
                }
                Thread.Sleep(1);
            }
            return !to;
        }

        /// <summary>
        /// Convert CANData element to bumper echo
        /// </summary>
        private void CANDataToBumperEcho(App.Module.IO.CANData canData, ref BumperDSPEcho dspEcho)
        {
            // Each echo field is a little-endian 16-bit value: CRC in bytes 0-1, bumper error in
            // 2-3, Ethernet error in 4-5.
            dspEcho.CRC = (((uint)canData.Data[1] << 8) & 0x0000FF00) + (uint)canData.Data[0];
            dspEcho.BumperError = (((uint)canData.Data[3] << 8) & 0x0000FF00) + (uint)canData.Data[2];
            dspEcho.EthernetError = (((uint)canData.Data[5] << 8) & 0x0000FF00) + (uint)canData.Data[4];
        }

        /// <summary>
        /// prepares the second bumper for the flashing of a device
        /// </summary>
        /// <param name="file">File to download</param>
        /// <param name="forSensorViaBumper">Flag, whether the data should be sent to the sensor via the bumper</param>
        /// <returns>true when download can start</returns>
        private bool SetBumperToDownloadMode(DownloadFile file, byte forSensorViaBumper)
        {
            try
            {
                foreach (uint canBusNumber in ModuleManager.Instance.HWMonitor.CANBusNumbers)
                {
                    SendSMS((int)canBusNumber, ReadReturnValues.NoResult);
                    // On odd bus numbers that are hardware second bumpers, a message on 0xD170
                    // with bytes 31,31 is sent to turn all devices on.
                    if (canBusNumber % 2 == 1 && ModuleManager.Instance.HWMonitor.CheckIfCANIsSecBumper((int)canBusNumber) != 0)
                    {
                        //turn all device on
                        var bumperSMSReset = new App.Module.IO.CANData();
                        bumperSMSReset.CAN = (int)canBusNumber;
                        bumperSMSReset.ReadReturnValue = (int)ReadReturnValues.NoResult;
                        bumperSMSReset.Data[0] = 31;
                        bumperSMSReset.Data[1] = 31;
                        bumperSMSReset.Ident = 0xD170;
                        this.RaiseNewCANData(bumperSMSReset);
                    }
                }

                var canData = new App.Module.IO.CANData();
                canData.CAN = this.Bus;
                // The mode request carries device ID, the value 3 and the block count in one byte,
                // so more than 255 blocks would wrap. The destination is taken from the first
                // block only, and a file with no blocks throws here.
                canData.ReadReturnValue = GetDestinationByte(forSensorViaBumper, file.Blocks[0].Encryption == 1, file.Blocks[0].HasLengthInfo);
                canData.Data[0] = (byte)this.DeviceID;
                canData.Data[3] = 0x03;
                canData.Data[4] = (byte)file.Blocks.Count;
                canData.Ident = 0x3F4;
                this.RaiseNewCANData(canData);
            }
            catch (Exception e)
            {
                ErrorManager.Instance.HandleError(Properties.Resources.DLError + Properties.Resources.DLError_SetupDL + e.Message, SwitchLevel.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Calculates the destination byte for the bumper
        /// 0: to spez. device connected on the same bus
        /// 1: flash command for spez device connected on the same bus
        /// 2: directly to bumper
        /// 3: encrypted file, spez. device connected on the same bus
        /// 4: encrypted file, flash command for spez device connected on the same bus
        /// 5: encrypted file, to bumper
        /// x: CBX instead of cfg file, spez. device connected on the same bus
        /// x+1: CBX instead of cfg file, flash command for spez device connected on the same bus
        /// x+2: CBX instead of cfg file, directly to bumper
        /// </summary>
        /// <param name="destination">according to list above</param>
        /// <param name="fileIsEncoded">dito</param>
        /// <param name="fileIsCBX">dito</param>
        /// <returns></returns>
        private int GetDestinationByte(byte destination, bool fileIsEncoded, bool fileIsCBX)
        {
            // Direct bumper targets (2) stay unchanged; otherwise encryption adds 3 and a
            // length-info block adds 2, e.g. sensor route 1 with both gives 6.
            if (destination == 2) //further settings should not be set for direct bumper connection
                return 2;
            if (fileIsEncoded)
                destination += 3;
            if (fileIsCBX)
                destination += 2;
            return destination;
        }

        /// <summary>
        /// Send messages to Flash the Smartcore of the sensor
        /// </summary>
        /// <param name="smartcoreVersion">Version of the Smartcore Software</param>
        /// <returns></returns>
        private bool FlashBlocks(byte smartcoreVersion)
        {
            SendDLCommand(0, 0, 4, 0, smartcoreVersion);

            try
            {
                int numberOfEchoWaits = 15;
                // The flash timeout is split into 15 waits; e.g. 30 s gives waits of 2 s. A data
                // block error echo just uses up one wait.
                int singleTimeOut = this.DownloadParametersToUse.FlashTimeOut * mSPerS / numberOfEchoWaits;
                var spezEcho = new CanDSPEcho();
                for (int j = 0; j < numberOfEchoWaits && !IsCanceled; j++)
                {
                    if (WaitForDSPEcho(singleTimeOut, ref spezEcho, DSPStatus.FlashProcessSuccessful))
                    {
                        if (spezEcho.Status != DSPStatus.ErrorInDataBlock)
                        {
                            if (spezEcho.Status == DSPStatus.BreakInitated)
                                throw new DownloadException(DownloadSteps.Download, Properties.Resources.DL_DSPFlash + Properties.Resources.DLError_DSPInitiatedBreak);

                            return true;
                        }
                    }
                }
                if (IsCanceled == false)
                    throw new DownloadException(DownloadSteps.Download, Properties.Resources.DL_DSPFlash + Properties.Resources.DLError_DSPEchoTimeOut);
            }
            catch (Exception e)
            {
                ErrorManager.Instance.HandleError(DownloadNrStr + Properties.Resources.DLError + e.Message, UsedInBatch ? SwitchLevel.Verbose : SwitchLevel.Error);
            }
            return false;
        }

        /// <summary>
        /// Copies the datablock to the sensor
        /// </summary>
        /// <param name="file">File to download</param>
        /// <param name="smartcoreVersion">Version of the smartcore Software</param>
        /// <param name="messageSendDelay">Delay between each message in ms</param>
        /// <returns>True on successful download</returns>
        private bool DownloadDataBlocks(DownloadFile file, byte smartcoreVersion, uint messageSendDelay)
        {
            try
            {
                var sendMessagesSum = 0;
                var i = 0;
                // max size for one block should by fixed, so block splitting doesn't mess up the selection list of separate blocks
                int dataBlockSize = (int)this.DownloadParametersToUse.BlockSize;
                foreach (var dlBlock in file.Blocks)
                {
                    if (IsCanceled)
                        return false;

                    // Smartcore versions below 0x2A or from 0xE0 up take the block whole; all
                    // others have it split to the current block size first. The block size is
                    // passed by ref, so a reduction made during retries carries over to every
                    // later block of the file.
                    if (smartcoreVersion < 0x2A || smartcoreVersion >= 0xE0)
                        this.DownloadBlockToSensor(dlBlock, ref sendMessagesSum, smartcoreVersion, messageSendDelay, ref dataBlockSize, file.MessagesToSend, file.AddressBitWidth);
                    else
                    {
                        foreach (var splitBlock in this.SplitBlockToMaxSize(dlBlock, dataBlockSize, file.AddressBitWidth))
                            this.DownloadBlockToSensor(splitBlock, ref sendMessagesSum, smartcoreVersion, messageSendDelay, ref dataBlockSize, file.MessagesToSend, file.AddressBitWidth);
                    }

                    RaiseProgressChanged(-1 * (i + 1));
                    i++;
                }
                return true;
            }
            catch (Exception e)
            {
                if (!IsCanceled)
                {
                    ErrorManager.Instance.HandleError(DownloadNrStr + Properties.Resources.DLError + e.Message, UsedInBatch ? SwitchLevel.Verbose : SwitchLevel.Error);
                }
            }
            return false;
        }

        /// <summary>
        /// Downloads the remaining databytes to the sensor
        /// </summary>
        private void DownloadBlockToSensor(DownloadBlock dlBlock, ref int sendMessagesSum, byte smartcoreVersion, uint messageSendDelay, ref int dataBlockSize, int messagesToSend, byte addressBitWidth)
        {
            // With block splitting off, the retry limit rises from 10 to 40, because no smaller
            // block can be tried once the limit is reached.
            int maxTrials = 10;
            // maxTrials (only used if downloadBlock send via BlockSplit) should not depend on DB-Size
            if (!AllowBlockSplitting)
                maxTrials *= 4;
            int failedTests = 0;
            int dlMessagesCount = 0;
            int lastSendMessagesSum = sendMessagesSum;
            do
            {
                // The first pass comes in with failedTests 0. The counter goes up before each
                // send, so the block is sent at most maxTrials+1 times before the exception.
                if (failedTests > maxTrials)
                {
                    throw new DownloadException(DownloadSteps.Download, Properties.Resources.DL_TestBlockEnd + Properties.Resources.DLError_NumberOfTestResendsExceeded);
                }
                else if (failedTests > 0)
                {
                    // On a retry the progress counter is reset to its value before this block, so
                    // resent messages are not counted twice.
                    sendMessagesSum = lastSendMessagesSum;
                    App.Manager.LogFileManager.Instance.WriteToLogFile(DownloadNrStr + string.Format(Properties.Resources.DLStatus_ResendingPacket, "0x" + dlBlock.StartAddress.ToString("X"), failedTests, maxTrials), SwitchLevel.Verbose);
                    if (AllowBlockSplitting)
                    {
                        // The block is re-sent as smaller pieces either when the last allowed try
                        // is reached and the size can still be halved (never below 64), or when
                        // the block is already larger than the current size, which happens after
                        // an earlier block lowered it. The recursive calls handle the retries of
                        // their own pieces, and this call returns without a final check of its
                        // own.
                        if ((failedTests == maxTrials && dataBlockSize > 64) ||
                            (dataBlockSize < dlBlock.NumberOfBytes))
                        {
                            if (failedTests == maxTrials && dataBlockSize > 64)
                            {
                                dataBlockSize = dataBlockSize / 2;
                                App.Manager.LogFileManager.Instance.WriteToLogFile(DownloadNrStr + $"Reducing block size to {dataBlockSize}", SwitchLevel.Verbose);
                            }
                            foreach (var splitBlock in this.SplitBlockToMaxSize(dlBlock, dataBlockSize, addressBitWidth))
                            {
                                this.DownloadBlockToSensor(splitBlock, ref sendMessagesSum, smartcoreVersion, messageSendDelay, ref dataBlockSize, messagesToSend, addressBitWidth);
                            }
                            return;
                        }
                    }
                }
                failedTests++;

                // make a new list with messages
                CANData.clear();

                // Different behaviour when using Smartcore V50 or higher
                // send start address
                int sentStartBlockResends = 0;
                do
                {
                    if (LogDebugInfos)
                    {
                        App.Manager.LogFileManager.Log($"Download: Send start address {dlBlock.StartAddress.ToString("X")}.");
                    }
                    SendDLCommand(dlBlock.Encryption, 16, 0, dlBlock.StartAddress, smartcoreVersion);
                    sentStartBlockResends++;
                }
                while (smartcoreVersion >= 0x36 && sentStartBlockResends < NoStartBlockResends);

                dlMessagesCount = 0;

                int numMessages = (int)Math.Ceiling(dlBlock.ByteData.Count / 8f);
                if (LogDebugInfos)
                {
                    App.Manager.LogFileManager.Log($"Download: send data at address {dlBlock.StartAddress.ToString("X")} with {dlBlock.ByteData.Count} bytes.");
                }

                for (int c = 0; c < numMessages && IsCanceled == false; c++)
                {
                    // build a workaround to include if we dont have data
                    List<byte> dlMessageBytes = dlBlock.ByteData.GetRange(c * 8, Math.Min(dlBlock.ByteData.Count - c * 8, 8));

                    // fill missing bytes in last message with 0xFF (0x00 for Unix family)
                    if (dlMessageBytes.Count < 8)
                        dlMessageBytes.AddRange(Enumerable.Repeat(Unit.IsFamilyUnix(this.DeviceType)? (byte)0 : (byte)0xff, 8 - dlMessageBytes.Count));

                    this.SendDLMessage(dlMessageBytes, smartcoreVersion);

                    if (messageSendDelay > 0)
                    {
                        HelperMethods.Instance.RealTimeWait((int)messageSendDelay);
                    }
                    dlMessagesCount++;
                    sendMessagesSum++;

                    // Progress maps sent/total messages onto the range
                    // 10..10+SendindDataPercentage; e.g. 50 of 200 sent with a 40% share gives 10
                    // + 25*0.4 = 20.
                    if (sendMessagesSum * 100 / messagesToSend > 0)
                    {
                        if (sendMessagesSum * 100 / messagesToSend % 1 == 0)
                        {
                            this.RaiseProgressChanged(Convert.ToInt32(10 + sendMessagesSum * 100 / messagesToSend * (SendindDataPercentage / 100d)));
                        }
                    }
                }
            } while (IsCanceled == false && !TestBlockEnd(dlMessagesCount, smartcoreVersion, dlBlock.ByteData, dlBlock.NumberOfEncriptedBytes));
        }

        /// <summary>
        /// splits the given downloadBlock to blocks lower than or equal to the given maximumSize
        /// ATTENTION: the byte offset will always be smaller than 128 Bytes / maximumSize (This is especially important if the AddressBitwidth
        ///            was set to 32 and needs an adaption for the 128Bytes offset)
        /// </summary>
        /// <param name="downloadBlock">the downloadblock to split</param>
        /// <param name="maxSize">the maximum size of all blocks contained in the returned list</param>
        /// <param name="addressBitWidth">the address bit width</param>
        /// <returns>element 0..n have a size lower or equal to the given limitsize</returns>
        private List<DownloadBlock> SplitBlockToMaxSize(DownloadBlock downloadBlock, int maxSize, byte addressBitWidth)
        {
            List<DownloadBlock> returnList = new List<DownloadBlock>();

            //determine the number of blocks
            int numOfDivisions = downloadBlock.NumberOfBytes / maxSize;
            if (downloadBlock.NumberOfBytes % maxSize > 0)
                ++numOfDivisions;
            //if the block is not to big we do not need to split
            if (numOfDivisions == 1)
            {
                returnList.Add(downloadBlock);
                return returnList;
            }

            //calculate the faktor
            int adressbytes = addressBitWidth / 8;
            for (int i=0; i<numOfDivisions; ++i)
            {
                DownloadBlock tempDBlock = new DownloadBlock();
                // starting address of newly generated block
                tempDBlock.StartAddress = (uint)((long)downloadBlock.StartAddress + ((i * maxSize) / adressbytes));
                tempDBlock.Encryption = downloadBlock.Encryption;
                tempDBlock.HasLengthInfo = downloadBlock.HasLengthInfo;

                int tempNumberOfBytes = maxSize;
                int encryptedBytes = maxSize;

                // for the last block in the list these numbers may differ (last block will be smaller in general)
                if ((i + 1) * maxSize >= downloadBlock.NumberOfBytes)
                {
                    tempNumberOfBytes = downloadBlock.NumberOfBytes - (i * maxSize);
                    // The last piece takes the rest of both the total and the encrypted byte
                    // count; earlier pieces count all of their bytes as encrypted.
                    encryptedBytes = downloadBlock.NumberOfEncriptedBytes - (i * maxSize);
                }

                tempDBlock.NumberOfBytes = tempNumberOfBytes;
                tempDBlock.NumberOfEncriptedBytes = encryptedBytes;

                // the ulong structure only saves 8Bit at a time (so here we have size / 8 and going on 1 time more if there is a rest)
                int startNumBytes = tempNumberOfBytes / 8;
                if ((tempNumberOfBytes % 8) > 0)
                    ++startNumBytes;

                if(downloadBlock.Data.Count > 0 )
                {
                    if( downloadBlock.Data.Count >= (i* maxSize) / 8 + startNumBytes )
                    {
                        tempDBlock.Data.AddRange(downloadBlock.Data.GetRange((i * maxSize) / 8, startNumBytes));
                    }
                    else
                    {
                        throw new DownloadException(DownloadSteps.Download, "Error during Blocksplit: Data.GetRange failed");
                    }
                }

                if(downloadBlock.ByteData.Count >= (i * maxSize) + tempNumberOfBytes )
                {
                     tempDBlock.ByteData.AddRange(downloadBlock.ByteData.GetRange(i * maxSize, tempNumberOfBytes ));
                }
                else{
                    throw new DownloadException(DownloadSteps.Download, "Error during Blocksplit: ByteData.GetRange failed");
                }

                returnList.Add(tempDBlock);
            }


            return returnList;
        }

        /// <summary>
        /// Finishes the download and tests the correct size and content of the downloaded block
        /// </summary>
        /// <param name="numMessages">Number of separatly send messages</param>
        /// <param name="smartcoreVersion">Version of the smartcore Firmware</param>
        /// <returns>True if everything is fine</returns>
        private bool TestBlockEnd(int numMessages, byte smartcoreVersion, List<byte> dataBytes, int numberOfUnencryptedBytes)
        {
            var spezEcho = new CanDSPEcho();

            // ASIC protocol V50
            // calculate CRC16 of block (standard CAN CRC16, Polinom X^16 + X^12 + X^5 + X^0)
            if (smartcoreVersion >= 0x2B && smartcoreVersion < 0xE0)
            {
                // By default the CRC end index is the full byte count. For ASIC devices (not Unix,
                // not UMRR/RR) at version 0x30 and up it becomes the unencrypted byte count
                // instead, and the CRC input is padded to a multiple of 8 with 0xFF; Unix devices
                // pad with 0x00. These fillers must match the ones used when the data was sent.
                int lastIndexDataToBeWritten = dataBytes.Count;

                if (smartcoreVersion >= 0x30)
                {
                    if (Unit.IsFamilyUnix(this.DeviceType))
                    {
                        // This pads the caller's block data list itself, so the block's ByteData
                        // grows by the padding bytes, and that change is still there if the block
                        // is resent.
                        if ((dataBytes.Count% 8) != 0)
                        {
                            int missingBytes = 8 - (dataBytes.Count % 8);
                            for (int j = 0; j < missingBytes; j++)
                                dataBytes.Add(0);
                        }
                    }
                    else if (!Unit.IsFamilyUMRR_RR(this.DeviceType))
                    {
                        lastIndexDataToBeWritten = numberOfUnencryptedBytes;

                        // for ASICs add full bytes (8)
                        if ((dataBytes.Count % 8) != 0)
                        {
                            int missingBytes = 8 - (dataBytes.Count % 8);
                            for (int j = 0; j < missingBytes; j++)
                                dataBytes.Add(0xFF);
                        }
                    }

                }
                // An odd count left (UMRR/RR, or below 0x30) is padded in a copy with the filler
                // the last frame was sent with, so the CRC16 can run over 16-bit words.
                var crcBytes = new List<byte>(dataBytes);
                if ((crcBytes.Count % 2) != 0)
                    crcBytes.Add(Unit.IsFamilyUnix(this.DeviceType) ? (byte)0 : (byte)0xFF);
                ushort dataBytesCrc16 = CalcCRC16(crcBytes);

                // From version 0x37 on, the block-end timeout is split into several shorter polls,
                // about one every 5 s, and the check command is resent each time; e.g. a 30 s
                // timeout gives 6 polls of 5 s. Versions below 0x35 and UMRR/RR devices always use
                // one poll.
                float decisionTimeFactor = smartcoreVersion >= 0x37 ? 0.2f : 1;
                var numberOfTestRuns = Convert.ToInt32(Math.Ceiling(this.DownloadParametersToUse.BlockEndTestTimeOut * decisionTimeFactor));
                if (smartcoreVersion < 0x35 || Unit.IsFamilyUMRR_RR(this.DeviceType))
                    numberOfTestRuns = 1;

                int singleTimeOut = this.DownloadParametersToUse.BlockEndTestTimeOut * mSPerS / numberOfTestRuns;

                // start new
                CANData.clear();
                for (int i = 0; i < numberOfTestRuns && IsCanceled == false; i++)
                {
                    // The value packs the byte count into the low 16 bits and the CRC16 into the
                    // high 16 bits, e.g. 200 bytes with CRC 0xABCD gives 0xABCD00C8. A count above
                    // 0xFFFF would overlap the CRC field.
                    this.SendDLCommand(0, 18, 7, (uint)lastIndexDataToBeWritten + ((uint)dataBytesCrc16 << 16), smartcoreVersion);

                    if (WaitForDSPEcho(singleTimeOut, ref spezEcho, DSPStatus.ReceivedEndOfBlock))
                    {
                        if (LogDebugInfos)
                        {
                            App.Manager.LogFileManager.Log($"Download: Test block end: Status = {spezEcho.dspStatus}. Send:{numMessages} Received:{spezEcho.dspMessageCount}");
                        }
                        if (spezEcho.Status == DSPStatus.ErrorInDataBlock)
                        {
                            App.Manager.LogFileManager.Instance.WriteToLogFile(DownloadNrStr + String.Format(Properties.Resources.stringResendBlock, numMessages, spezEcho.dspMessageCount, spezEcho.dspStatus), SwitchLevel.Info, true);
                            return false;
                        }
                        if (spezEcho.Status == DSPStatus.BreakInitated)
                            throw new DownloadException(DownloadSteps.Download, Properties.Resources.DL_TestBlockEnd + Properties.Resources.DLError_DSPInitiatedBreak);
                        // The message count echoed by the sensor must match the count sent
                        // exactly. Too few or too many ends the download instead of triggering a
                        // resend.
                        if (numMessages > spezEcho.dspMessageCount)
                            throw new DownloadException(DownloadSteps.Download, Properties.Resources.DL_TestBlockEnd + String.Format(Properties.Resources.DLError_NotAllMessagesRecv, numMessages, spezEcho.dspMessageCount));
                        if (numMessages < spezEcho.dspMessageCount)
                            throw new DownloadException(DownloadSteps.Download, Properties.Resources.DL_TestBlockEnd + String.Format(Properties.Resources.DLError_MoreMessagesRecv, numMessages, spezEcho.dspMessageCount));
                        return true;
                    }
                }
                throw new DownloadException(DownloadSteps.Download, Properties.Resources.DL_TestBlockEnd + Properties.Resources.DLError_DSPEchoTimeOut);
            }
            else
            {
                // older version...
                // indicating that block has been sent send first test message to pour it into eeprom check test results
                this.SendDLCommand(0, 17, 7, (uint)numMessages, smartcoreVersion);

                if (WaitForDSPEcho(this.DownloadParametersToUse.BlockEndTestTimeOut * mSPerS, ref spezEcho, DSPStatus.ReceivedEndOfBlock))
                {
                    // if received data are not OK -> resend last datablock
                    if (spezEcho.Status == DSPStatus.BreakInitated)
                        throw new DownloadException(DownloadSteps.Download, Properties.Resources.DL_TestBlockEnd + Properties.Resources.DLError_DSPInitiatedBreak);
                    if (numMessages > spezEcho.dspMessageCount)
                        throw new DownloadException(DownloadSteps.Download, Properties.Resources.DL_TestBlockEnd + String.Format(Properties.Resources.DLError_NotAllMessagesRecv, numMessages, spezEcho.dspMessageCount));
                    if (numMessages < spezEcho.dspMessageCount)
                        throw new DownloadException(DownloadSteps.Download, Properties.Resources.DL_TestBlockEnd + String.Format(Properties.Resources.DLError_MoreMessagesRecv, numMessages, spezEcho.dspMessageCount));
                }
                else
                {
                    throw new DownloadException(DownloadSteps.Download, Properties.Resources.DL_TestBlockEnd + Properties.Resources.DLError_DSPEchoTimeOut);
                }
            }
            return true;
        }

        /// <summary>
        /// Calculates the crc16 of a list over bytes
        /// </summary>
        /// <param name="dataBytes">the databytes to calculate the CRC</param>
        /// <returns>the resulting crc16</returns>
        private UInt16 CalcCRC16(List<byte> dataBytes)
        {
            // The byte list is consumed as 16-bit words, so callers must pad to an even count
            // first; both padding paths here (0xFF for bumper firmware 2, 0x00/0xFF in
            // TestBlockEnd) exist so this check never throws for odd-length blocks.
            if (dataBytes.Count % 2 != 0)
                throw new DownloadException(DownloadSteps.Download, "Error calculating crc16: uneven number of bytes not allowed for calculation of CRC16");
            List<UInt16> dataCRC16 = new List<UInt16>(dataBytes.Count / 2);

            for (int i = 0; i < dataBytes.Count / 2; i++)
            {
                //convert a byte array to a ushort array
                dataCRC16.Add((UInt16)(((dataBytes[i * 2]) << 8)
                                     + (dataBytes[i * 2 + 1])));
            }

            // run calculation
            return CalcCRC16(0xFFFF, dataCRC16);
        }

        /// <summary>
        /// Calculates the crc16 of a list over bytes with a starting crc
        /// </summary>
        /// <param name="crc">the starting crc</param>
        /// <param name="data">the databytes to calculate the crc</param>
        /// <returns>the resulting crc16</returns>
        private UInt16 CalcCRC16(UInt16 crc, List<UInt16> data)
        {
            int counter = 0;
            for (int i = 0; i < data.Count; i++)
            {
                // One round of the CRC over a 16-bit word: the high byte is fed first, then the
                // low byte, each via byte swap, XOR and the shift/XOR steps (>>4, <<12, <<5). Word
                // order comes from the caller, which packs bytes big-endian, so bytes {0x12,0x34}
                // enter as word 0x1234 and the result depends on that packing.
                crc = (ushort)((crc >> 8) | (crc << 8));
                crc = (ushort)(crc ^ (data[counter] >> 8));
                crc = (ushort)(crc ^ ((crc & 0xff) >> 4));
                crc = (ushort)(crc ^ (crc << 12));
                crc = (ushort)(crc ^ ((crc & 0xff) << 5));
                crc = (ushort)((crc >> 8) | (crc << 8));
                crc = (ushort)(crc ^ (data[counter++] & 0xff));
                crc = (ushort)(crc ^ ((crc & 0xff) >> 4));
                crc = (ushort)(crc ^ (crc << 12));
                crc = (ushort)(crc ^ ((crc & 0xff) << 5));
            }
            return (crc);
        }

        /// <summary>
        /// set the device in download mode
        /// </summary>
        /// <param name="smartcoreVersion"></param>
        /// <returns></returns>
        private bool SetSensorToDownloadMode(ref byte smartcoreVersion, bool useUAT, bool throwExceptions = true)
        {
            if (Unit.IsFamilyUMRR_RR(this.DeviceType) & useUAT)
            {
                // First try newer UMRR/UGRR messages.
                // If this fails, the sensor is retried again with old version.
                if (SetSensorToDownloadMode(ref smartcoreVersion, false, false))
                    return true;
            }
            try
            {
                var spezEcho = new CanDSPEcho();
                SendSMS(Bus, ReadReturnValues.NewData);

                // we should test the device 3 times every sec
                float decisionTimeFactor = this.UseOlderVersionOfSmartcore ? (float)2 : 0.2f;
                // The number of answer polls comes from AnswerTimeOut: 5 per second normally (200
                // ms each), or 2 per second with older Smartcore (500 ms each), never fewer than
                // 2.
                int toCount = (int)Math.Ceiling(this.DownloadParametersToUse.AnswerTimeOut * decisionTimeFactor);
                if (toCount < 2)
                    toCount = 2;    // some of the DSP needs more than 1 second... so we should do 2 tests...
                int singleTimeOut = (int)(mSPerS / decisionTimeFactor);
                bool erroneous = true;

                // We need to test if we need to address our spez device via SpecId 0
                // this is special for the 147.x devices... dsp did not answer on the origin ID it seems
                for (int i = 0; i < toCount && IsCanceled == false; i++)
                {
                    // When SetTempID0 is set, the wake command is first sent with device ID 0 and
                    // then to the real ID; the real ID is put back before the second send, and the
                    // echo wait also accepts ID 0.
                    if (DeviceID != 0 && SetTempID0)
                    {
                        int tempID = DeviceID;
                        DeviceID = 0;

                        if (useUAT)
                        {
                            if (Unit.IsFamilyUMRR_RR(this.DeviceType))
                            {
                                if (UnitType.SMSV == this.DeviceType)
                                {
                                    //reset device
                                    this.SendUATCommand(342, 1000, 0, UATFormatVersions.UATv3);
                                }
                            }
                            else
                            {
                                // using UAT 0
                                this.SendUATCommand(6, mSPerS, 0, UATFormatVersions.UATv0);
                            }
                        }
                        else
                        {
                            this.SendDLCommand(0, 0, 6, 0, 0x2B);
                        }
                        DeviceID = tempID;
                    }
                    if (useUAT)
                    {
                        if (Unit.IsFamilyUMRR_RR(this.DeviceType))
                        {
                            if (UnitType.SMSV == this.DeviceType)
                            {
                                //reset device
                                this.SendUATCommand(342, 1000, 0, UATFormatVersions.UATv3);
                            }
                        }
                        else
                        {
                            // using UAT 0
                            this.SendUATCommand(6, mSPerS, 0, UATFormatVersions.UATv0);
                        }
                    }
                    else
                    {
                        this.SendDLCommand(0, 0, 6, 0, 0x2B);
                    }

                    bool connectedRadarMessage = false;
                    if (Unit.IsFamilyUMRR_RR(this.DeviceType))
                    {
                        // RR systems will send BAActiveUATProgramRunning in certain situations when in bootloader
                        // this is due to bootloader send this message and application code does not
                        connectedRadarMessage = WaitForDSPEcho(singleTimeOut, ref spezEcho,
                            DSPStatus.Normal,
                            DSPStatus.AppPasswordNotFoundOrWrong,
                            DSPStatus.MemoryTestError,
                            DSPStatus.ClockError,
                            DSPStatus.PowerOn);
                    }
                    else
                        connectedRadarMessage = WaitForDSPEcho(singleTimeOut, ref spezEcho, DSPStatus.Normal);

                    if (connectedRadarMessage == true)
                    {
                        if (spezEcho.Status == DSPStatus.BreakInitated)
                        {
                            if (throwExceptions)
                                throw new DownloadException(DownloadSteps.Download, Properties.Resources.DLError_DSPInitiatedBreak);
                            return false;
                        }
                        else if (spezEcho.Status == DSPStatus.ErrorInDataBlock)
                        {
                            // A data block error status does not count as a try, so the loop keeps
                            // going while the sensor reports it and is limited only by the
                            // timeout.
                            i--;
                        }
                        else
                        {
                            smartcoreVersion = spezEcho.dspSWVersion;
                            erroneous = false;
                            break;
                        }
                    }
                }
                if (erroneous == true)
                {
                    if (throwExceptions)
                        throw new DownloadException(DownloadSteps.Download, Properties.Resources.DLError_DSPEchoTimeOut);
                    return false;
                }

                // set sensors ID to the real spezID
                if (DeviceID != 0 && SetTempID0)
                {
                    // After answering through ID 0, the device ID is taken from the echo itself.
                    DeviceID = spezEcho.dspID;
                }

                // dsp is started, ready for data reception
                erroneous = true;
                for (int i = 0; i < toCount && IsCanceled == false; i++)
                {
                    SendDLCommand(0, 0, 3, 0, smartcoreVersion);
                    if (WaitForDSPEcho(singleTimeOut, ref spezEcho, DSPStatus.ReadyForDataReception))
                    {
                        if (spezEcho.Status == DSPStatus.BreakInitated)
                        {
                            if (throwExceptions)
                                throw new DownloadException(DownloadSteps.Download, Properties.Resources.DLError_DSPInitiatedBreak);
                            return false;
                        }
                        else if (spezEcho.Status == DSPStatus.ErrorInDataBlock)
                        {
                            i--;
                        }
                        else
                        {
                            erroneous = false;
                            break;
                        }
                    }
                }
                if (erroneous == true)
                {
                    if (throwExceptions)
                        throw new DownloadException(DownloadSteps.Download, Properties.Resources.DLError_DSPEchoTimeOut);
                    return false;
                }
            }
            catch (Exception e)
            {
                if (!IsCanceled)
                    ErrorManager.Instance.HandleError(DownloadNrStr + Properties.Resources.DLError + Properties.Resources.DLError_SetupDL + e.Message, UsedInBatch ? SwitchLevel.Verbose : SwitchLevel.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// waits for an given dsp echo for at maximum timeoutValue in Ms
        /// </summary>
        /// <param name="timeoutValue">the maximum time in ms to wait for the right DSP echo</param>
        /// <param name="dspEcho">the received dsp echo if any (else undefined)</param>
        /// <param name="waitStatus">the acceptable DSP Status messages (if any given allow at least normal)</param>
        /// <returns>true if dsp echo was received</returns>
        private bool WaitForDSPEcho(int timeoutValue, ref CanDSPEcho dspEcho, params DSPStatus[] waitStatus)
        {
            // When a Normal status is expected and SetTempID0 is on, echoes from ID 0 are accepted
            // as well as from the real ID. Echoes are CAN ident 800 + ID whose byte 1 repeats the
            // ID.
            byte otherID = (CalcUtil.EqualsAny(DSPStatus.Normal, waitStatus) && DeviceID != 0 && SetTempID0) ? (byte)0 : (byte)DeviceID;
            int timeout = Environment.TickCount + timeoutValue;
            // The receive buffer is drained until empty, then the loop sleeps 1 ms; a matching
            // echo clears the buffer so stale echoes are not read by the next wait.
            while (ThreadUtils.TimeoutReached(timeout) == false && !IsCanceled)
            {
                while (!IsCanceled)
                {
                    var data = CANData.take();

                    if (data == null)
                        break;
                    if (data.CAN == Bus)
                    {
                        // test if the current can message is the spezid one 
                        if ((data.Ident == 800 + DeviceID && data.Data[1] == DeviceID)
                            || (data.Ident == 800 + otherID && data.Data[1] == otherID))
                        {
                            CANDataToDSPEcho(data, ref dspEcho);
                            if (dspEcho.Status == DSPStatus.Unknown)
                                throw new DownloadException(DownloadSteps.Download, "Unhandled Error: Unknown DSP Status " + dspEcho.dspStatus.ToString() + " delivered");
                            // Break and data block error statuses always end the wait as received,
                            // even if not listed, so callers have to check for them themselves.
                            // Any unmapped status throws.
                            if (CalcUtil.EqualsAny(dspEcho.Status, waitStatus) || dspEcho.Status == DSPStatus.BreakInitated || dspEcho.Status == DSPStatus.ErrorInDataBlock)
                            {
                                CANData.clear();
                                return true;
                            }
                        }
                    }
                }
                Thread.Sleep(1);
            }
            return false;
        }
        /// <summary>
        /// Converts CANData to a Dsp Echo
        /// </summary>
        /// <param name="canData">CanData to convert</param>
        /// <param name="dspEcho">DspEcho to store send data</param>
        private void CANDataToDSPEcho(App.Module.IO.CANData canData, ref CanDSPEcho dspEcho)
        {
            dspEcho.dspStatus = canData.Data[0];
            dspEcho.dspID = canData.Data[1];
            dspEcho.dspSWVersion = canData.Data[2];
            dspEcho.dspCycle = canData.Data[3];
            dspEcho.dspBoardSerialID = ((((uint)canData.Data[5]) << 8) & 0x0000FF00) + (uint)canData.Data[4];
            dspEcho.dspMessageCount = ((((uint)canData.Data[7]) << 8) & 0x0000FF00) + (uint)canData.Data[6];
        }

        /// <summary>
        /// send DLUnknown to cancel a download process
        /// </summary>
        /// <param name="info">Status Info</param>
        private void breakDownloadBGW(string info)
        {
            SendDLCommand(0, 0, 8, 0, 0);
            this.RaiseProgressChanged(0, info);
        }

        /// <summary>
        /// Sends a dl message over can
        /// </summary>
        private void SendDLMessage(List<byte> data, byte smartcoreVersion)
        {
            App.Module.IO.CANData dlMessage = new App.Module.IO.CANData();
            dlMessage.Ident = 0x3F4;
            dlMessage.DataLength = 8;
            dlMessage.CAN = this.Bus;
            // Each 4-byte half of the 8 data bytes is sent in reversed order: input bytes 0..3 go
            // out as 3,2,1,0 and 4..7 as 7,6,5,4. The receiver expects this order, so the data
            // list must always hold exactly 8 bytes or indexing throws.
            dlMessage.Data[0] = data[3];
            dlMessage.Data[1] = data[2];
            dlMessage.Data[2] = data[1];
            dlMessage.Data[3] = data[0];
            dlMessage.Data[4] = data[7];
            dlMessage.Data[5] = data[6];
            dlMessage.Data[6] = data[5];
            dlMessage.Data[7] = data[4];
            if (StampMessages)
            {
                var actualTime = 0L;
                timimngHelper.GetCurrentHostTimeStamp(ref actualTime);
                dlMessage.HostTime = actualTime;
                dlMessage.CANTime = (ulong)actualTime;
                dlMessage.ReadReturnValue = 1;
            }
            dlMessage.CanMessageType = CANMessageType.DownloadDataMessage;
            this.RaiseNewCANData(dlMessage);
        }

        /// <summary>
        /// Send a specific UAT Command to the sensor. This command builds up the Interpretation and Message to send the correct command on the can bus
        /// </summary>
        /// <param name="parNo"></param>
        /// <param name="action"></param>
        /// <param name="value"></param>
        /// <param name="uatVersion"></param>
        /// <param name="type"></param>
        private void SendUATCommand(int parNo, int action, uint value, UATFormatVersions uatVersion, MessageType type = MessageType.ParameterRead)
        {
            // build up command itself
            this.smsCommandToSend.CANNumber = CommunicationUtils.CANNumberString(this.Bus);
            smsCommandToSend.DeviceNumber = DeviceID.ToString();
            smsCommandToSend.ParAction = action.ToString();
            smsCommandToSend.ParNumber = parNo.ToString();
            smsCommandToSend.ParReadWrite = SmartFrame.Modules.View.SMSCommand.ReadWriteModes.Write;
            smsCommandToSend.MessageType = type;
            smsCommandToSend.ParValue = value.ToString();
            smsCommandToSend.Format = SmartFrame.Modules.View.SMSCommand.DataTypes.Int;
            smsCommandToSend.SendAsUAT = true;
            smsCommandToSend.UATFormatVersion = uatVersion;
            smsCommandToSend.SetCommandParameterType(-1);

            // now CAN message
            App.Module.IO.CANData[] dataBytes;
            if( !SmartFrame.Modules.View.SMSCommand.CommandUtil.ParseUATCommand(smsCommandToSend, out dataBytes ) )
            {
                throw new DownloadException(DownloadSteps.Download, "Could not parse UAT Commmand!");
            }

            // and now send
            for( int i = 0; i < dataBytes.Length; i++ )
            {
                App.Module.IO.CANData dlUAT = dataBytes[i];
                this.RaiseNewCANData(dlUAT);
            }
        }


        /// <summary>
        /// Send a DL command. With the information of the movescheme and if its not a outdated version we wait a short time until next command will be send.
        /// </summary>
        /// <param name="parNo">Parameter number to send</param>
        /// <param name="parType">Parameter type to send</param>
        /// <param name="action">Action to send</param>
        /// <param name="value">Value to send</param>
        /// <param name="smartcoreVersion">Smartcore version</param>
        private void SendDLCommand(int parNo, int parType, int action, uint value, byte smartcoreVersion)
        {

            SmartFrame.App.Module.IO.CANData dlMessage = new SmartFrame.App.Module.IO.CANData();
            dlMessage.Ident = 0x3F2;
            dlMessage.DataLength = 8;
            dlMessage.CAN = this.Bus;
            dlMessage.Data[0] = (byte)this.DeviceID;
            dlMessage.Data[1] = (byte)parNo;
            dlMessage.Data[2] = (byte)parType;
            dlMessage.Data[3] = (byte)action;
            // The 32-bit value is sent little-endian in bytes 4..7; e.g. 0x12345678 becomes 78 56
            // 34 12.
            dlMessage.Data[4] = (byte)(0xFF & value);
            value >>= 8;
            dlMessage.Data[5] = (byte)(0xFF & value);
            value >>= 8;
            dlMessage.Data[6] = (byte)(0xFF & value);
            value >>= 8;
            dlMessage.Data[7] = (byte)(0xFF & value);
            if (StampMessages)
            {
                var actualTime = 0L;
                timimngHelper.GetCurrentHostTimeStamp(ref actualTime);
                dlMessage.HostTime = actualTime;
                dlMessage.CANTime = (ulong)actualTime;
                dlMessage.ReadReturnValue = 1;
            }
            // Only action 6 (the wake/enter request) asks for an acknowledgement.
            dlMessage.CanMessageType = (action == 6) ? CANMessageType.SetToDownload : CANMessageType.DownloadCommand;
            this.RaiseNewCANData(dlMessage);

            // only for SmartCoreVersion < 0x2B
            if (smartcoreVersion < 0x2B || smartcoreVersion >= 0xE0)
            {
                int timeout = Environment.TickCount + 600;
                while (ThreadUtils.TimeoutReached(timeout) == false)
                {
                    Thread.Sleep(10);
                }
            }
        }

        /// <summary>
        /// Send SMS over CAN (Call, STOP, read serialnumber)
        /// </summary>
        /// <param name="canN"></param>
        /// <param name="rrv"></param>
        private void SendSMS(int canN, ReadReturnValues rrv)
        {
            // The SMS command is sent only when this PC's registration is verified, and is
            // otherwise skipped without an error.
            if (!SmartFrame.App.Manager.Helper.ProtectionHelper.Instance.Verified)
                return;
            var smsMessage = new App.Module.IO.CANData();
            smsMessage.Ident = 0x3F2;
            smsMessage.DataLength = 8;
            smsMessage.CAN = canN;
            smsMessage.Data[0] = 0xFF;
            smsMessage.Data[1] = 0xF1;
            smsMessage.Data[2] = 0x89;
            smsMessage.Data[3] = 0x0E;
            smsMessage.Data[4] = 0x12;
            smsMessage.Data[5] = 0x95;
            smsMessage.Data[6] = 0x48;
            smsMessage.Data[7] = 0x74;
            smsMessage.ReadReturnValue = (int)rrv;
            smsMessage.CanMessageType = CANMessageType.SetToDownload;
            this.RaiseNewCANData(smsMessage);
        }

        /// <summary>
        /// received canDatas
        /// </summary>
        private RingBuffer<CANData> CANData { get; set; }
        /// <summary>
        /// Process newly incoming CAN data
        /// </summary>
        /// <param name="streamData">Datastream with can data</param>
        public override void ReceiveCANData(SFDataItem streamData)
        {
            SmartFrame.App.Module.IO.CANData canData = streamData as SmartFrame.App.Module.IO.CANData;
            if (canData != null)
            {
                // Only messages on the device's bus (bus 0 when there is no device) mark the
                // device as having sent data.
                hasCanData |= canData.CAN == (Device?.BusNr ?? 0);

                CANData?.add(canData);
            }
        }

        public override void Dispose()
        {
            this.timimngHelper?.Dispose();
            this.timimngHelper = null;

            this.CANData?.Dispose();
            this.CANData = null;

            this.DownloadParametersToUse = null;

            base.Dispose();
        }
    }
}
