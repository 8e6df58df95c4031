/*
 * Connects the application's CAN layer to a CANL2 driver through the CANL2dotNET wrapper. Opening
 * checks that the required DLLs exist and that the driver version is recent enough, then lists the
 * driver's channels as SoftingChannelData entries in StatusData.ChannelData, each paired with a
 * timing from the settings. Initializing a channel puts it into FIFO mode and subscribes
 * OnCanEvent, which turns driver callbacks into CANData messages, bus-state flags and recovery
 * requests. Sending, fill-level polling and closing find channels in that shared list by Index and
 * act only when the OPEN and INITIALIZED flags allow it, while ErrorMsg turns driver return codes
 * into LastErrorString.
 */
using SmartFrame.App.Forms.Connection;
using SmartFrame.App.Manager;
using SmartFrame.App.Module.HW.CAN;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module.HW;
using SmartFrame.Basic;
using SmartFrame.Modules.HW.CAN.Properties;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace SmartFrame.Modules.HW.CAN
{
    public class CANSofting: CANBase
    {
        /// <summary>
        /// Highest transmit FIFO level seen when a send returned -1; it only ever grows.
        /// </summary>
        int maxFifoLevel;

        #region Constructors

        /// <summary>
        /// Passes the lock object and settings to the base class; channels are only created later,
        /// when the interface is opened.
        /// </summary>
        public CANSofting(object lockObj, CANSettings settings) : base(lockObj, settings)
        {
            StatusData.Name = "Softing";

        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns true only when the second channel query returns 0. An exception or a nonzero
        /// query result returns false. State is reset to NONE first, so a failed open leaves no
        /// OPEN flag from an earlier attempt.
        /// </summary>
        protected override bool OpenCANInterfaceLocked()
        {
            StatusData.State = ConnectionState.NONE;

            try
            {
                //Check dlls

                string canL2DllFileName = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + @"\canL2.dll";
                // The path is built from the entry assembly's folder, so the DLL must sit next to
                // the executable; being on the search path is not enough.
                if (!File.Exists(canL2DllFileName))
                {
                    throw new Exception("CANSofting: canL2.dll " + Resources.error_dllNotFound);
                }

                if (!File.Exists(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + @"\canL2.dll"))
                {
                    throw new Exception("CANSofting: CANL2dotNET.dll " + Resources.error_dllNotFound);
                }


                // The driver DLL is looked up in the Windows system folder rather than beside the
                // executable.
                string driverFileName= Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\canchd.dll";
                if (!File.Exists(driverFileName))
                {
                    throw new Exception("CANSofting: canchd.dll " + Resources.error_dllNotFound);
                }

                FileVersionInfo v_CANL2dllData = FileVersionInfo.GetVersionInfo(canL2DllFileName);
                FileVersionInfo v_driverData = FileVersionInfo.GetVersionInfo(driverFileName);

                // CANL2 DLL versions 5.17 and above need driver 2.66 or newer. For example, DLL
                // 5.17 with driver 2.65 throws here, while DLL 5.10 with driver 2.65 passes both
                // checks.
                if(v_CANL2dllData.FileMajorPart == 5 && v_CANL2dllData.FileMinorPart > 16)
                {
                    if(v_driverData.FileMajorPart < 2 || (v_driverData.FileMajorPart == 2 && v_driverData.FileMinorPart < 66))
                    {
                        throw new SoftingDriverToOldException("CANSofting: " + String.Format(Resources.error_dllToOld, "canchd.dll", v_driverData.FileMajorPart, v_driverData.FileMinorPart, "2.69"));
                    }
                }

                // Applies whatever the CANL2 DLL version is: driver 2.64, or any 1.x, throws here.
                if (v_driverData.FileMajorPart < 2 || (v_driverData.FileMajorPart == 2 && v_driverData.FileMinorPart < 65))
                {
                    throw new SoftingDriverToOldException("CANSofting: " + String.Format(Resources.error_dllToOld, "canchd.dll", v_driverData.FileMajorPart, v_driverData.FileMinorPart, "2.65"));
                }



                CANL2dotNET.CANL2Channel l2 = new CANL2dotNET.CANL2Channel();
                // Two-pass query: the first call with room for one entry lets the driver write the
                // real channel count into channelCount, and the array is then resized to that count.
                UInt32 channelCount = 1;

                CANL2dotNET.CHDSNAPSHOT[] chds = new CANL2dotNET.CHDSNAPSHOT[channelCount];

                // The return value of this first call is ignored; only the count it writes back is
                // used.
                l2.CANL2_get_all_CAN_channels(ref channelCount, ref chds);

                chds = new CANL2dotNET.CHDSNAPSHOT[channelCount];

                // If this query fails, no exception is raised: the method skips to return false,
                // adds no channels and leaves LastErrorString unchanged.
                if (l2.CANL2_get_all_CAN_channels(ref channelCount, ref chds) == 0)
                {
                    int index = 0;
                    foreach (CANL2dotNET.CHDSNAPSHOT chd in chds)
                    {
                        // The timing is looked up by offset plus local index. With
                        // DeviceChannelIndexOffset 2, driver channel 0 uses the timing for bus 2.
                        // A missing timing only raises a warning: the channel is still added, but
                        // it gets state ERROR without OPEN, so InitializeChannelLocked later
                        // refuses it.
                        App.Module.HW.CAN.CANTiming timing = Settings.GetTimingForBus(StatusData.DeviceChannelIndexOffset + index);
                        if (timing == null)
                        {
                            ErrorManager.Warning(string.Format(Resources.str_NotEnoughTimingsDefined,
                                index + StatusData.DeviceChannelIndexOffset, StatusData.Name));
                        }


                        // Each entry gets its own CANL2Channel instead of sharing the enumerating
                        // object l2. Snapshot keeps the driver record whose ChannelName is used to
                        // open the channel. The maximum fill level of 100 matches the percentages
                        // computed in GetBufferLevelLocked.
                        SoftingChannelData cd = new SoftingChannelData(index, false, timing)
                        {
                            Name = GetDeviceTypeString(chd.u32DeviceType),
                            State = timing != null ? ConnectionState.OPEN : ConnectionState.ERROR,
                            Channel = new CANL2dotNET.CANL2Channel(),
                            Snapshot = chd,
                            ShowRXFillLevel = true,
                            ShowTXFillLevel = true,
                            RXMaxFillLevel = 100,
                            TXMaxFillLevel = 100
                        };
                        StatusData.ChannelData.Add(cd);
                        index++;
                    }
                    // Set even if some channels had no timing; each channel's own State shows
                    // whether it can be used.
                    StatusData.State |= ConnectionState.OPEN;
                    return true;
                }
            }
            catch (SoftingDriverToOldException driverException)
            {
                // An out-of-date driver is reported at Error level, while other failures go in at
                // Verbose. Both copy the message into LastErrorString through ErrorMsg(-1, ...).
                ErrorManager.Instance.HandleException(driverException, SwitchLevel.Error, false);
                ErrorMsg(-1, driverException.Message);
            }
            catch (Exception e)
            {
                ErrorManager.Instance.HandleException(e, SwitchLevel.Verbose, false);
                ErrorMsg(-1, e.Message);
            }

            return false;
        }

        /// <summary>
        /// Maps driver device type codes to display names; any code not listed gives the generic
        /// "Interface".
        /// </summary>
        private string GetDeviceTypeString(uint deviceType)
        {
            switch (deviceType)
            {
                
                case 5: return "CANCard2";
                case 7: return "CAN-PCI";
                case 8: return "CAN-PCI/DN";
                case 9: return "CAN-104";
                case 10: return "CANusb";
                case 13: return "CAN-PCIe";
                case 14: return "CAN-PC+";
                case 15: return "CANpro USB";
                case 0x0105: return "EDICcard2";
                default: return "Interface";

            }
        }

        /// <summary>
        /// Channel specific initialization
        /// </summary>
        /// <param name="channelData"></param>
        protected override bool InitializeChannelLocked(CANHWStatusChannelData channelData)
        {
            // Only channels that got a timing during open (and so carry OPEN) are initialized;
            // anything else returns false with no driver call.
            if (!(channelData is SoftingChannelData channel) || !channel.State.HasFlag(ConnectionState.OPEN))
                return false;


            // Runs before the channel's Timing values are copied into the driver configuration.
            HandleTimingSupport(channel);

            channel.Channel.CANEvent += OnCanEvent;

            int l2returnCode;

            // Built from the channel's timing, with all acceptance codes and masks set to zero and
            // with acknowledge and error-frame reporting enabled. ReInitializeChannelLocked builds
            // the same values, so a change here must be made there too.
            CANL2dotNET.L2CONFIG l2Config = new CANL2dotNET.L2CONFIG();

            l2Config.s32Prescaler = channel.Timing.Prescaler;
            l2Config.s32Sam = 1;
            l2Config.s32Sjw = channel.Timing.SJW;
            l2Config.s32Tseg1 = channel.Timing.TSeg1;
            l2Config.s32Tseg2 = channel.Timing.TSeg2;
            l2Config.bEnableAck = 1;
            l2Config.bEnableErrorframe = 1;
            l2Config.s32AccCodeStd = 0;
            l2Config.s32AccCodeXtd = 0;
            l2Config.s32AccMaskStd = 0;
            l2Config.s32AccMaskXtd = 0;
            l2Config.s32OutputCtrl = 250;

            // Opens the channel by the name the driver reported. ErrorMsg runs even on success,
            // and code 0 leaves LastErrorString as it was.
            l2returnCode = channel.Channel.INIL2_intitialize_channel(channel.Snapshot.ChannelName);
            ErrorMsg(l2returnCode, "INIL2_intitialize_channel: " + channel.Snapshot.ChannelName);
            if (l2returnCode != 0) 
                return false;

            // If FIFO setup fails, the channel just opened is closed again. State still carries
            // OPEN, so a later initialization call can try again.
            l2returnCode = channel.Channel.CANL2_initialize_fifo_mode(l2Config);
            ErrorMsg(l2returnCode, "CANL2_initialize_fifo_mode: ");
            if (l2returnCode != 0)
            {
                               
                channel.Channel.INIL2_close_channel();
                return false;
            }

            // The flag mask (combined 0x0F) and 4 are passed to the driver unchanged.
            l2returnCode = channel.Channel.CANL2_init_signals((0x00000008 | 0x00000004 | 0x00000002 | 0x00000001), 4);
            if (l2returnCode != 0)
            {
                ErrorMsg(l2returnCode, "CANL2_init_signals: ");

                channel.Channel.INIL2_close_channel();
                return false;
            }


            if (l2returnCode == 0)
            {
                // INITIALIZED is set only after all three driver calls returned 0. Sending,
                // fill-level polling and closing all depend on this flag.
                channel.State |= ConnectionState.INITIALIZED;
            }
            else
            {
                ErrorMsg(l2returnCode, "CANL2_init_signals: ");

                channel.Channel.INIL2_close_channel();
                channel.State &= ~ConnectionState.OPEN;
                channel.State &= ~ConnectionState.INITIALIZED;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reapplies the FIFO configuration to an already opened channel, without reopening it or
        /// subscribing the event again.
        /// </summary>
        protected override bool ReInitializeChannelLocked(CANHWStatusChannelData channelData)
        {
            if (!(channelData is SoftingChannelData channel) || !channel.State.HasFlag(ConnectionState.OPEN))
                return false;


            CANL2dotNET.L2CONFIG l2Config = new CANL2dotNET.L2CONFIG();
            l2Config.s32Prescaler = channel.Timing.Prescaler;
            l2Config.s32Sam = 1;
            l2Config.s32Sjw = channel.Timing.SJW;
            l2Config.s32Tseg1 = channel.Timing.TSeg1;
            l2Config.s32Tseg2 = channel.Timing.TSeg2;
            l2Config.bEnableAck = 1;
            l2Config.bEnableErrorframe = 1;
            l2Config.s32AccCodeStd = 0;
            l2Config.s32AccCodeXtd = 0;
            l2Config.s32AccMaskStd = 0;
            l2Config.s32AccMaskXtd = 0;
            l2Config.s32OutputCtrl = 250;

            int l2returnCode = channel.Channel.CANL2_initialize_fifo_mode(l2Config);
            ErrorMsg(l2returnCode, "CANL2_initialize_fifo_mode: ");
            if (l2returnCode != 0)
            {
                // On failure the channel is closed and both flags are cleared, so sending and
                // polling ignore it until it is opened again.
                channel.Channel.INIL2_close_channel();
                channel.State &= ~ConnectionState.OPEN;
                channel.State &= ~ConnectionState.INITIALIZED;
                return false;
            }


            return true;
        }

        /// <summary>
        /// Send a CAN message
        /// </summary>
        /// <param name="sendMessage">CAN message to send</param>
        /// <returns>Success of the function</returns>
        protected override int SendMessageLocked(CANData sendMessage)
        {
            int extended = 0;
            // Identifiers above 2047 are sent as extended frames. Values up to 2047 use the
            // standard format.
            if (sendMessage.Ident > 2047)
            {
                extended = 1;
            }

            // The target channel is the one whose Index equals the message's CAN number. The
            // method returns -2 when there is no such channel, or when it is not both opened and
            // initialized.
            SoftingChannelData openChannel = StatusData.ChannelData.FirstOrDefault(a => a.Index == sendMessage.CAN) as SoftingChannelData;
            if (openChannel == null || !openChannel.State.HasFlag(ConnectionState.OPEN) || !openChannel.State.HasFlag(ConnectionState.INITIALIZED))
                return -2;

            if (!openChannel.State.HasFlag(ConnectionState.INITIALIZED))
                return -3;

            // An ident of 2047 (0x7FF) goes out as a standard frame, and 2048 as an extended one.
            int result = openChannel.Channel.CANL2_send_data(sendMessage.Ident, extended, sendMessage.DataLength, sendMessage.Data);

            // On -1 the transmit FIFO level is sampled to record its peak. Callers get -1 both for
            // this case and for any other nonzero driver code, so they cannot tell the two apart.
            if (result == -1)
            {
                int fifoLevel = openChannel.Channel.CANL2_read_xmt_fifo_level();
                if (fifoLevel > this.maxFifoLevel)
                    this.maxFifoLevel = fifoLevel;
                return -1; //Timeout
            }
            else if (result != 0)
            {
                return -1; // Error, return value < 0
            }

            return 0;
        }

        /// <summary>
        /// Close the connection to the CAN interface
        /// </summary>
        protected override void CloseCANInterfaceLocked()
        {

            foreach (CANHWStatusChannelData chData in StatusData.ChannelData)
            {
                // Only initialized channels are closed and unsubscribed; channels that are OPEN
                // but not initialized keep their flags.
                if (!(chData is SoftingChannelData cd && cd.State.HasFlag(ConnectionState.INITIALIZED)))
                    continue;

                cd.Channel.CANEvent -= OnCanEvent;
                cd.Channel.INIL2_close_channel();
                cd.State &= ~ConnectionState.OPEN;
                cd.State &= ~ConnectionState.INITIALIZED;
            }
            
            

            // Only INITIALIZED is cleared on the interface; its OPEN flag stays set.
            StatusData.State &= ~ConnectionState.INITIALIZED;
        }

        /// <summary>
        /// Print the error message
        /// </summary>
        /// <param name="errorCode">Error code</param>
        /// <param name="txt">Last function</param>
        private void ErrorMsg(int errorCode, string txt)
        {
            // -1 stores the caller's text as it is, and 0 keeps the previous message. Codes with a
            // known meaning map to localized resource strings. Any other code is printed as hex,
            // left-aligned in 8 characters; for example, -2 becomes "0xFFFFFFFE".
            switch (errorCode)
            {
                case -1:
                    LastErrorString = txt;
                    break;
                case 0:
                    break;
                case -108:  // format does not match hw
                    LastErrorString = Resources.string_Error + Resources.error_WrongHWVersion + "\n";
                    break;
                case -104:  // no answer from hw (hw missing?)
                    LastErrorString = Resources.string_Error + Resources.error_NoFirmwareRespond + "\n";
                    break;
                case -102:
                    LastErrorString = Resources.string_Error + Resources.error_WrongBaudrate + "\n";
                    break;
                case -536215523:
                    LastErrorString = Resources.string_Error + Resources.error_WrongChannelName + "\n";
                    break;
                case -536215514:
                    LastErrorString = Resources.string_Error + Resources.error_ChannelAlreadyOpen + "\n";
                    break;
                default:
                    LastErrorString = string.Format(Resources.string_Error + " 0x{0,-8:X}\n", errorCode);
                    break;
            }

        }

        /// <summary>
        /// This function is called as event from the CAN interface driver
        /// </summary>
        /// <param name="param"></param>
        /// <param name="type"></param>
        public void OnCanEvent(CANL2dotNET.PARAM_CLASS param, int type)
        {
            

            // Driver events are routed to a channel by param.Can; events for unknown or disposed
            // channels are dropped.
            SoftingChannelData chnl = StatusData.ChannelData.FirstOrDefault(a => a.Index == param.Can) as SoftingChannelData;
            if (chnl == null || chnl.IsDisposed)
                return;

            switch (type)
            {
                // A timeout is relabelled as an error frame, so it takes the error-frame path and
                // is recorded with ReadReturnValue 0x0F.
                case -1000: //Timeout occured
                    type = 0x0f; //Error se that error is handled
                    goto case 0x0F;

                case 0x05: //Busstate

                    // Both bus passive and bus off set ERROR, and only bus active clears it. The
                    // event is still recorded as a message afterwards.
                    switch (param.Bus_state)
                    {
                        case 0: // bus active
                            chnl.State &= ~ConnectionState.ERROR;
                            break;
                        case 1: // bus passive
                            chnl.State |= ConnectionState.ERROR;
                            break;
                        case 2: // busoff
                            chnl.State |= ConnectionState.ERROR;
                            break;
                        default: // Should never happen
                            break;
                    }

                    goto default;

                case 0x0F: //error frame occured

                    // RecoveryNeeded is set in ConnectionStates for this CAN number, while the
                    // flag cleared at the end of the default branch is the one on the channel's
                    // own State. The wait is longer when timing auto-detection is enabled.
                    ErrorFrameOccured(chnl);
                    ConnectionStates[param.Can] |= ConnectionState.RecoveryNeeded;
                    if (chnl.Timing.IsAutoDetectEnabled)
                    {
                        HelperMethods.Instance.RealTimeWait(100);
                    }
                    else
                    {
                        Thread.Sleep(1); 
                    }
                    goto default;

                case 0x01:
                case 0x02:
                case 0x03:
                case 0x04:
                default:
                    if (param != null)
                    {
                        CANData cd = new CANData();
                        cd.CAN = param.Can;
                        cd.CANTime = (ulong)param.Time;


                        // Copies at most 8 bytes, and none past DataLength; bytes beyond
                        // DataLength keep whatever CANData starts with.
                        for (int i = 0; i < 8; i++)
                            if (i < param.DataLength) 
                                cd.Data[i] = param.RCV_data[i];
                        cd.DataLength = param.DataLength;

                        cd.Ident = param.Ident;

                        // The event type is stored with the message, so receivers can tell error
                        // frames (0x0F) from ordinary receive events.
                        cd.ReadReturnValue = type;

                        long hosttime = 0;
                        // A host timestamp is taken at callback time and stored next to the
                        // driver's own Time value.
                        TimingHelper.GetCurrentHostTimeStamp(ref hosttime);

                        cd.HostTime = hosttime;

                        AddMessage(cd);
                        chnl.State &= ~ConnectionState.RecoveryNeeded;
                    }

                    break;
            }
        }


        /// <summary>
        /// Get Buffer Level
        /// </summary>
        protected override void GetBufferLevelLocked()
        {
            foreach (CANHWStatusChannelData chd in StatusData.ChannelData)
            {
                // Only initialized channels are polled.
                if (!(chd is SoftingChannelData sc)|| !sc.State.HasFlag(ConnectionState.INITIALIZED))
                    continue;

                // Levels are reported as a percentage of 270 entries. For example, 135 queued
                // frames give 135 * 100 / 270.0 = 50.0.
                sc.RXFillLevel = sc.Channel.CANL2_read_rcv_fifo_level() * 100 / 270.0f;
                sc.TXFillLevel = sc.Channel.CANL2_read_xmt_fifo_level() * 100 / 270.0f;
            }
        }


        #endregion
    }

    /// <summary>
    /// Per-channel data for this driver: the wrapper object used for every driver call and the
    /// snapshot record it was opened from. The setters raise a change notification only when the
    /// reference actually changes.
    /// </summary>
    public class SoftingChannelData: CANHWStatusChannelData
    {
        #region Fields

        private CANL2dotNET.CHDSNAPSHOT snapshot;
        private CANL2dotNET.CANL2Channel channel;
        #endregion


        #region Properties

        public CANL2dotNET.CHDSNAPSHOT Snapshot
        {
            get => snapshot;
            set
            {
                if (snapshot != value)
                {
                    snapshot = value;
                    NotifyPropertyChanged("Snapshot");
                }
            }
        }

        public CANL2dotNET.CANL2Channel Channel
        {
            get => channel;
            set
            {
                if (channel != value)
                {
                    channel = value;
                    NotifyPropertyChanged("Channel");
                }
            }
        }
        #endregion

        

        public SoftingChannelData(int index, bool isFDSupported, App.Module.HW.CAN.CANTiming timing): base(index, isFDSupported, timing)
        { 
        }

        /// <summary>
        /// On the first disposing call both references are cleared, which raises change
        /// notifications, before the base class marks the object disposed. OnCanEvent checks
        /// IsDisposed so that it skips such channels.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed && disposing)
            {
                Snapshot = null;
                Channel = null;
            }

            base.Dispose(disposing);
        }
    }
    /// <summary>
    /// Thrown by the driver version checks, so OpenCANInterfaceLocked can report it at Error level
    /// instead of Verbose.
    /// </summary>
    public class SoftingDriverToOldException : InvalidOperationException
    {
        public SoftingDriverToOldException(string message) : base(message)
        {
        }
    }


}
