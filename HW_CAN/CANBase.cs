/*
 * Keeps the status model, a receive queue and auto-baudrate stepping for a CAN device, while
 * subclasses supply the driver calls in the abstract *Locked methods. Each of those methods is
 * called inside lock(interfaceLockHW), the lock object given to the constructor; the receive queue
 * uses its own lockBuffer instead. Open attaches handlers to every channel's property changes and
 * CloseCANInterface removes them. Through those handlers and the settings handler, state and
 * timing changes raise ConnectionStatesChanged, start identification or reinitialize a channel.
 * Repeated error frames step through static timing lists that every instance shares.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using SmartFrame.App.Forms.Connection;
using SmartFrame.App.IO;
using SmartFrame.App.Manager;
using SmartFrame.App.Module.HW.CAN;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module.HW;
using SmartFrame.Basic;

namespace SmartFrame.Modules.HW.CAN
{
    public abstract class CANBase
          : ICANDeviceConnection, IDisposable
    {
        /// <summary>
        /// This list determines the used predefinedTimings/PredefinedTimings during the auto detect
        /// </summary>
        [Obsolete("Use SmartFrame.App.Module.HW.CAN.PredefinedTimings")]
        public enum AutoBaudrateConfigEnum
        {
            /// <summary>
            /// Values run 0 to 6 in this order; TranslateBaudrate casts them by number, so
            /// reordering these members changes which PredefinedTimings each one selects.
            /// </summary>
            baud1000k_1_2_4_3,
            baud500k_1_2_8_7,
            baud250k_2_3_8_7,
            baud125k_4_2_8_7,
            baud100k_4_4_11_8,
            baud800k_1_2_6_3,
            baud10k_32_4_16_8
        }

        /// <summary>
        /// Auto-detect cycle used when SpecialAutoTimings is empty, and the set that special
        /// timings are checked against; static, so every instance shares it, and it is refilled by
        /// the constructor and ReInitialize.
        /// </summary>
        public static List<PredefinedTimings> PredefinedAutoTimings = new List<PredefinedTimings>();
        public static List<PredefinedTimings> DefaultPredefinedAutoTimings = new List<PredefinedTimings>();
        /// <summary>
        /// When non-empty it replaces PredefinedAutoTimings as the auto-detect cycle; it is emptied
        /// on every construction and ReInitialize, so special timings must be set after those.
        /// </summary>
        public static List<PredefinedTimings> SpecialAutoTimings = new List<PredefinedTimings>();
        /// <summary>
        /// Static and shared by every instance; Initialize and ReInitialize reset it to an empty
        /// string before touching the channels.
        /// </summary>
        public static string LastErrorString { get; protected set; }

        protected object interfaceLockHW;
        private CANSettings settings;

        /// <summary>
        /// Guarded by lockBuffer, not interfaceLockHW; AddMessage appends to the end and
        /// ReadMessage takes from the front.
        /// </summary>
        private List<CANData> RXBuffer { get; set; } = new List<CANData>();
        protected object lockBuffer = new object();
        /// <summary>
        /// Signaled after each buffered message so a reader can wait instead of polling; when null,
        /// nothing is signaled.
        /// </summary>
        public AutoResetEvent NewDataHandle { get; set; }
        public CANHWStatusDeviceData StatusData { get; private set; }

        public CANSettings Settings
        {
            get => settings;
            // Moves the PropertyChanged subscription from the old settings object to the new one,
            // so replacing or clearing the settings (as Dispose does) leaves no handler on a
            // detached object.
            set
            {
                if(settings != null)
                {
                    settings.PropertyChanged -= Settings_PropertyChanged;
                }
                settings = value;
                if(settings != null)
                {
                    settings.PropertyChanged += Settings_PropertyChanged;
                }
            }
        }

        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Baudrate or IsFDEnabled changes count, and only when the sender is a CANTiming;
            // every channel whose Timing is that same instance is reinitialized under the hardware
            // lock, so a timing shared by several channels reinitializes all of them.
            if(e.IsProperty(nameof(App.Module.HW.CAN.CANTiming.Baudrate),nameof(App.Module.HW.CAN.CANTiming.IsFDEnabled)))
            {
                if(sender is App.Module.HW.CAN.CANTiming timing)
                {
                    foreach(var channel in StatusData.ChannelData.Where(a => a.Timing == timing))
                    {
                        ReInitializeChannel(channel);
                    }
                }
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="lockObj"></param>
        /// <param name="settings"></param>
        public CANBase(object lockObj, CANSettings settings)
        {
            // StatusData has to exist before Settings is assigned, because the settings handler
            // walks StatusData.ChannelData.
            StatusData = new CANHWStatusDeviceData();
            interfaceLockHW = lockObj;
            Settings = settings;
            // Resets the static timing lists, which also throws away SpecialAutoTimings set
            // through any earlier instance.
            ReInitAutoDetectVariables();
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // Settings is cleared before StatusData, so the settings handler is detached while
            // StatusData still exists; afterwards ConnectionStates returns null and
            // NumberOfChannels returns 0.
            if(TimingHelper != null)
            {
                TimingHelper.Dispose();
            }
            TimingHelper = null;
            interfaceLockHW = null;
            Settings = null;
            if(StatusData != null)
            {
                StatusData.Dispose();
                StatusData = null;
            }
        }

        public List<ConnectionState> ConnectionStates
        {
            // Returns null, not an empty list, once Dispose has removed StatusData.
            get => StatusData?.ChannelData.Select(a => a.State).ToList();
        }

        public string ConnectionName
        {
            get => StatusData?.Name ?? "N/A";
            private set
            {
                if(StatusData != null)
                {
                    StatusData.Name = value;
                }
            }
        }

        public int NumberOfChannels => StatusData?.ChannelData.Count ?? 0;

        public int ChannelIndex
        {
            get => StatusData.DeviceChannelIndexOffset;
            set => StatusData.DeviceChannelIndexOffset = value;
        }

        public event EventHandler ConnectionStatesChanged;

        private void ChannelData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // State changes become ConnectionStatesChanged: in headless mode it is raised on the
            // calling thread, otherwise it is queued through WPFDispatcher.BeginInvoke, so UI
            // subscribers run later and asynchronously.
            if(e.IsProperty(nameof(CANHWStatusChannelData.State)))
            {
                if(ConnectionStatesChanged != null)
                {
                    if(SmartFrame.App.Program.IsHeadless)
                    {
                        ConnectionStatesChanged?.Invoke(this, EventArgs.Empty);
                    }
                    else
                    {
                        WPFDispatcher.BeginInvoke(() =>
                        {
                            ConnectionStatesChanged?.Invoke(this, EventArgs.Empty);
                        });
                    }
                }
            }
            else if(e.IsProperty(nameof(CANHWStatusChannelData.IsIdentifying)))
            {
                // Toggling IsIdentifying, for example by double-clicking a channel in
                // CANHWStatusChannel, runs the subclass identify routine under the hardware lock;
                // the same call is made whether the flag turned on or off.
                var channelData = sender as CANHWStatusChannelData;
                IdentifyChannel(channelData);
            }
        }

        public bool IsConnectionSuspended { get; protected set; }

        /// <summary>
        /// Adds the SUSPENDED flag to the device and to each channel without touching other flags;
        /// while suspended, AddMessage stops queueing and SendMessage returns -1 at once.
        /// </summary>
        public void SuspendConnection()
        {
            IsConnectionSuspended = true;
            if(StatusData != null)
            {
                StatusData.State |= ConnectionState.SUSPENDED;
                foreach(var channelData in StatusData.ChannelData)
                {
                    channelData.State |= ConnectionState.SUSPENDED;
                }
            }
        }

        public void ResumeConnection()
        {
            // Clears only SUSPENDED, leaving OPEN, ERROR and the other flags as they were.
            IsConnectionSuspended = false;
            if(StatusData != null)
            {
                StatusData.State &= ~ConnectionState.SUSPENDED;
                foreach(var channelData in StatusData.ChannelData)
                {
                    channelData.State &= ~ConnectionState.SUSPENDED;
                }
            }
        }

        public ConnectionSettings GetConnectionSettings()
        {
            CANConnectionSettings result = new CANConnectionSettings();
            // Uses the timing for this device's channel offset and casts its baudrate integer
            // straight to CANBaudrates; only CANBaudrate is filled in, and it is left unset when
            // no timing is found.
            App.Module.HW.CAN.CANTiming canTiming = settings.GetTimingForBus(StatusData.DeviceChannelIndexOffset);
            if(canTiming != null)
            {
                result.CANBaudrate = (CANConnectionSettings.CANBaudrates)canTiming.Baudrate;
            }

            return result;
        }

        public void RestartConnection(ConnectionSettings settings)
        {
            //hint: do nothing, restart is not necessary because iuts done by device index
        }

        public void UpdateConnection(ConnectionSettings conSettings)
        {
            // Settings of any other ConnectionSettings type are ignored.
            if(conSettings is not CANConnectionSettings settings)
            {
                return;
            }
            // The timing is looked up before the bus offset changes; BusOffset is then truncated
            // to a byte, so 300 would become 44.
            var canTiming = this.settings.GetTimingForBus(StatusData.DeviceChannelIndexOffset);

            //set bus offset
            this.settings.ChannelNrOffset = (byte)settings.BusOffset;

            // Predefined is reassigned only when the requested baudrate differs numerically from
            // the current one, so repeating the same rate changes nothing.
            if(canTiming != null && (int)settings.CANBaudrate != canTiming.Baudrate)
            {
                canTiming.Predefined = TranslateBaudrate(settings.CANBaudrate);
            }
        }

        /// <summary>
        /// Created with the instance and disposed and cleared in Dispose.
        /// </summary>
        protected RealTimeIO TimingHelper { get; private set; } = new RealTimeIO();

        #region Interface
        /// <summary>
        /// Open MCAN Interface
        /// </summary>
        /// <returns>true, if sucessfull</returns>
        public bool Open()
        {
            lock(interfaceLockHW)
            {
                // Channel handlers are attached only after the driver opened successfully; the
                // synthetic State notification fires ConnectionStatesChanged once per channel so
                // listeners see the current states right away.
                if(OpenCANInterfaceLocked())
                {
                    foreach(var channelData in StatusData.ChannelData)
                    {
                        channelData.PropertyChanged += ChannelData_PropertyChanged;
                        ChannelData_PropertyChanged(channelData, new System.ComponentModel.PropertyChangedEventArgs(nameof(CANHWStatusChannelData.State)));
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        protected abstract bool OpenCANInterfaceLocked();

        /// <summary>
        /// Initialize MCAN Interface and buffer
        /// </summary>
        /// <returns>true, if sucessfull</returns>
        public virtual bool Initialize()
        {
            lock(interfaceLockHW)
            {
                LastErrorString = "";
                bool bRet = true;
                foreach(var channelData in StatusData.ChannelData)
                {
                    // The non-short-circuit &= still initializes every channel after one fails;
                    // any failure clears OPEN and sets ERROR on the device, while full success, or
                    // having no channels at all, sets OPEN and clears ERROR.
                    bRet &= InitializeChannelLocked(channelData);
                }

                if(!bRet)
                {
                    StatusData.State &= ~ConnectionState.OPEN;
                    StatusData.State |= ConnectionState.ERROR;
                    return false;
                }

                StatusData.State |= ConnectionState.OPEN;
                StatusData.State &= ~ConnectionState.ERROR;

                return true;
            }
        }

        /// <summary>
        /// Initialize MCAN Interface and buffer
        /// </summary>
        /// <returns>true, if sucessfull</returns>
        internal bool InitializeChannel(CANHWStatusChannelData channelData)
        {
            lock(interfaceLockHW)
            {
                // Single-channel entry point that takes the hardware lock; it leaves the
                // device-level OPEN and ERROR flags untouched.
                return InitializeChannelLocked(channelData);
            }
        }

        protected abstract bool InitializeChannelLocked(CANHWStatusChannelData channelData);

        /// <summary>
        /// ReInitialize MCAN Interface and buffer
        /// </summary>
        public void ReInitialize()
        {
            // Same pass as Initialize but using ReInitializeChannelLocked and returning nothing;
            // it also resets the static timing lists, so special auto-detect timings have to be
            // set again afterwards.
            lock(interfaceLockHW)
            {
                LastErrorString = "";
                bool bRet = true;
                foreach(var channelData in StatusData.ChannelData)
                {
                    bRet &= ReInitializeChannelLocked(channelData);
                }

                if(!bRet)
                {
                    StatusData.State &= ~ConnectionState.OPEN;
                    StatusData.State |= ConnectionState.ERROR;
                }
                else
                {
                    StatusData.State |= ConnectionState.OPEN;
                    StatusData.State &= ~ConnectionState.ERROR;
                }

                ReInitAutoDetectVariables();
            }
        }

        /// <summary>
        /// ReInitialize MCAN Interface and buffer
        /// </summary>
        private bool ReInitializeChannel(CANHWStatusChannelData channelData)
        {
            lock(interfaceLockHW)
            {
                // Called by the settings handler when a channel's timing changes; the result is
                // ignored there and the device flags are not updated.
                return ReInitializeChannelLocked(channelData);
            }
        }

        protected abstract bool ReInitializeChannelLocked(CANHWStatusChannelData channelData);

        /// <summary>
        /// Close MCAN Interface
        /// </summary>
        public void CloseCANInterface()
        {
            lock(interfaceLockHW)
            {
                // The driver closes before the handlers are removed, so State changes it makes
                // while closing still reach ConnectionStatesChanged.
                CloseCANInterfaceLocked();
                foreach(var channelData in StatusData.ChannelData)
                {
                    channelData.PropertyChanged -= ChannelData_PropertyChanged;
                }
            }
        }

        protected abstract void CloseCANInterfaceLocked();

        protected void HandleTimingSupport(CANHWStatusChannelData channelData)
        {
            if(channelData?.Timing == null)
            {
                return;
            }
            // Only logs a warning; the timing itself is left as it is.
            if(!channelData.IsFDSupported && channelData.Timing.IsFDEnabled)
            {
                ErrorManager.Warning(channelData.Name + ": FD is enabled in timing but channel does not support FD. Only nominal timing parameters will be used.");
            }
        }

        /// <summary>
        /// Get Buffer Levels and other CAN Status infos from Driver
        /// </summary>
        public void GetBufferLevel()
        {
            lock(interfaceLockHW)
            {
                GetBufferLevelLocked();
            }
        }

        protected abstract void GetBufferLevelLocked();

        /// <summary>
        /// Start monitoring CAN bus, buffer will be cleared on every start
        /// </summary>
        public void StartMonitoring()
        {
            lock(lockBuffer)
            {
                // Frames added at the same time land either before the clear, and are dropped, or
                // after it, because both sides take lockBuffer.
                RXBuffer.Clear();
            }
        }

        /// <summary>
        /// Add new to Receive Buffer
        /// </summary>
        protected void AddMessage(CANData newMessage)
        {
            // In the UI application, frames are ignored entirely, bootloader tracking included,
            // unless the controller is monitoring; headless runs always accept them.
            if(!App.Program.IsHeadless && !App.Forms.Controller.Controller.Instance.Monitoring)
            {
                return;
            }

            lock(lockBuffer)
            {
                // A suspended connection keeps the frame out of the queue, but the bootloader
                // tracking below still runs.
                if(!IsConnectionSuspended)
                {
                    RXBuffer.Add(newMessage);
                    NewDataHandle?.Set();
                }
            }

            // Channels are matched by Index against the frame's CAN field; a frame for an unknown
            // channel is still queued above but changes no channel state.
            var channelData = StatusData.ChannelData.FirstOrDefault(a => a.Index == newMessage.CAN);
            if(channelData != null)
            {
                if(CommunicationUtils.IsSmartcoreMessage(newMessage.Ident))
                {
                    channelData.LastBootloaderTick = Environment.TickCount;
                    channelData.State |= ConnectionState.Bootloader;
                }

                // This check runs only when a frame arrives, so the Bootloader flag is cleared on
                // a later frame once TimeoutOccured returns true for LastBootloaderTick and
                // SMARTCORE_MESSAGE_TIMEOUT; a channel that goes silent keeps the flag.
                if(Basic.ThreadUtils.TimeoutOccured(channelData.LastBootloaderTick, CommunicationUtils.SMARTCORE_MESSAGE_TIMEOUT))
                {
                    channelData.State &= ~ConnectionState.Bootloader;
                }
            }
        }

        /// <summary>
        /// Get oldest message from buffer, deletes read message, returns null if buffer is empty
        /// </summary>
        /// <param name="recvMessage"></param>
        public void ReadMessage(out CANData recvMessage)
        {
            lock(lockBuffer)
            {
                recvMessage = null;
                if(RXBuffer.Count > 0)
                {
                    // Takes the oldest frame; RemoveAt(0) shifts the remaining entries, so the
                    // cost grows with the backlog.
                    recvMessage = RXBuffer[0];
                    RXBuffer.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Send a message to CAN interface
        /// </summary>
        /// <param name="sndMessage">new can message</param>
        /// <returns>0 if send successful, else -1</returns>
        public int SendMessage(CANData sendMessage)
        {
            // A result of -1 counts as busy and is retried, 0 ends the loop through its condition,
            // and any other value breaks out and is returned as-is. Example: busy three times and
            // then 0 gives three sleeps of 2 ms and returns 0; busy on all 1000 attempts returns
            // -1 after at least two seconds of sleeping.
            int iRetVal = -1;

            if(IsConnectionSuspended)
            {
                return iRetVal;
            }

            //retry maximum of 1000 times if busy
            int iMaxTimeout = 1000;
            for(int iTimeout = 0; (iRetVal == -1) && (iTimeout < iMaxTimeout); iTimeout++)
            {
                // The lock is taken once per attempt and released during the sleep, so other
                // senders and driver calls can slip in between retries.
                lock(interfaceLockHW)
                {
                    iRetVal = SendMessageLocked(sendMessage);
                }

                if((iTimeout == iMaxTimeout) || ((iRetVal != -1) && (iRetVal != 0)))
                {
                    break;
                }

                if(iRetVal == -1)
                {
                    Thread.Sleep(2); //small timeout
                }
            }

            return iRetVal;
        }

        protected abstract int SendMessageLocked(CANData sendMessage);
        #endregion

        protected void ErrorFrameOccured(CANHWStatusChannelData channelData)
        {
            if(channelData == null)
            {
                return;
            }
            channelData.State |= ConnectionState.ErrorFrame;
            // The 101st error frame, not the 100th, passes the > 100 check; it triggers one
            // auto-timing step and restarts the count, so sustained errors move the timing on once
            // every 101 frames.
            channelData.ErrorFrameCount++;
            if(channelData.ErrorFrameCount > 100)
            {
                HandleAutoTiming(channelData);
                channelData.ErrorFrameCount = 0;
            }
        }

        protected void HandleAutoTiming(CANHWStatusChannelData channelData)
        {
            if(channelData?.Timing == null)
            {
                return;
            }
            // Steps only while the controller is monitoring and this timing has auto-detect
            // enabled; the OPEN check happens inside AutoTimingNextState.
            if(App.Forms.Controller.Controller.Instance.Monitoring && channelData.Timing.IsAutoDetectEnabled)
            {
                AutoTimingNextState(channelData);
            }
        }

        private void IdentifyChannel(CANHWStatusChannelData channelData)
        {
            lock(interfaceLockHW)
            {
                IdentifyChannelLocked(channelData);
            }
        }

        /// <summary>
        /// Empty by default, so identification does nothing unless a subclass overrides this
        /// method.
        /// </summary>
        protected virtual void IdentifyChannelLocked(CANHWStatusChannelData channelData)
        {

        }

        private static void InitPredefinedAutoBaudRates()
        {
            // Sets the cycle order: 500k first, then 1000k, 250k, 125k, 100k, 800k and 10k, which
            // differs from the AutoBaudrateConfigEnum order.
            PredefinedAutoTimings.Clear();

            PredefinedAutoTimings.Add(PredefinedTimings.baud500k_1_2_8_7);
            PredefinedAutoTimings.Add(PredefinedTimings.baud1000k_1_2_4_3);

            PredefinedAutoTimings.Add(PredefinedTimings.baud250k_2_3_8_7);

            PredefinedAutoTimings.Add(PredefinedTimings.baud125k_4_2_8_7);
            PredefinedAutoTimings.Add(PredefinedTimings.baud100k_4_4_11_8);
            PredefinedAutoTimings.Add(PredefinedTimings.baud800k_1_2_6_3);
            PredefinedAutoTimings.Add(PredefinedTimings.baud10k_32_4_16_8);
        }
        private static void InitDefaultAutoBaudRates()
        {
            DefaultPredefinedAutoTimings.Clear();
            DefaultPredefinedAutoTimings.Add(PredefinedTimings.baud1000k_1_2_4_3);
            DefaultPredefinedAutoTimings.Add(PredefinedTimings.baud500k_1_2_8_7);
            DefaultPredefinedAutoTimings.Add(PredefinedTimings.baud250k_2_3_8_7);
        }

        /// <summary>
        /// Also empties SpecialAutoTimings, so the cycle falls back to PredefinedAutoTimings until
        /// new special timings are set.
        /// </summary>
        private static void ReInitAutoDetectVariables()
        {
            InitPredefinedAutoBaudRates();
            InitDefaultAutoBaudRates();
            SpecialAutoTimings.Clear();
        }

        public bool SetBaudRate(int fullChannelIndex, CANConnectionSettings.CANBaudrates baudrate)
        {
            return SetBaudRate(fullChannelIndex, TranslateBaudrate(baudrate));
        }

        public bool SetBaudRate(int fullChannelIndex, CANBase.AutoBaudrateConfigEnum baudrate)
        {
            return SetBaudRate(fullChannelIndex, TranslateBaudrate(baudrate));
        }

        public bool SetBaudRate(int fullChannelIndex, PredefinedTimings predefined)
        {
            // Looks the channel up by FullIndex, whereas AddMessage matches on Index; false means
            // no channel has that full index, and assigning Predefined is the only change made.
            var channelData = StatusData.ChannelData.FirstOrDefault(a => a.FullIndex == fullChannelIndex);
            if(channelData == null)
            {
                return false;
            }

            channelData.Timing.Predefined = predefined;
            return true;
        }

        public static List<string> SetSpecialAutodetectBautrates(List<PredefinedTimings> specialBaudrates)
        {
            // The old special list is cleared first, so when every entry is rejected, auto-detect
            // falls back to PredefinedAutoTimings.
            SpecialAutoTimings.Clear();
            var strippedOut = new List<string>();
            foreach(var sBaud in specialBaudrates)
            {
                // Only timings already in PredefinedAutoTimings are accepted. Example: given 250k
                // and a timing X missing from that list, SpecialAutoTimings becomes just 250k and
                // the result is the header line followed by X's name; an empty result means every
                // entry was accepted.
                if(PredefinedAutoTimings.Contains(sBaud))
                {
                    SpecialAutoTimings.Add(sBaud);
                }
                else
                {
                    strippedOut.Add(sBaud.ToString());
                }
            }
            if(strippedOut.Count > 0)
            {
                strippedOut.Insert(0, "SpecialAutoTimings(s) can/could not be set, unkown in PredefinedAutoTimings");
            }
            return strippedOut;
        }

        public static List<string> SetSpecialAutodetectBautrates(List<AutoBaudrateConfigEnum> specialBaudrates)
        {
            var transBaudrates = new List<PredefinedTimings>();
            foreach(var sBaud in specialBaudrates)
            {
                // Each value is converted by numeric cast and then goes through the same
                // membership check.
                transBaudrates.Add(TranslateBaudrate(sBaud));
            }

            return SetSpecialAutodetectBautrates(transBaudrates);
        }

        public static void ClearSpecialAutodetectBautrates()
        {
            SpecialAutoTimings.Clear();
        }

        private void AutoTimingNextState(CANHWStatusChannelData channelData)
        {
            lock(interfaceLockHW)
            {
                // Channels without the OPEN flag keep their timing.
                if(channelData.State.HasFlag(ConnectionState.OPEN))
                {
                    var autodetectSettings = SpecialAutoTimings.Count > 0 ? SpecialAutoTimings : PredefinedAutoTimings;

                    if(autodetectSettings.Count == 0)
                    {
                        ErrorManager.Error("Auto Baudrate detect: Autodetect dictionary hat keine eintraege");
                        return;
                    }
                    // A timing missing from the list is treated as if it were the first entry, so
                    // the second one is chosen. Example with PredefinedAutoTimings: current 500k
                    // (index 0) and an unlisted timing both lead to index 1, baud1000k_1_2_4_3.
                    var iIndex = autodetectSettings.IndexOf(channelData.Timing.Predefined);
                    if(iIndex == -1)
                    {
                        iIndex = 0;
                    }
                    iIndex++;
                    // Wraps around after the last entry. Example: with the seven default timings,
                    // baud10k_32_4_16_8 at index 6 becomes 7, which wraps to 0 and gives baud500k_1_2_8_7.
                    if(iIndex >= autodetectSettings.Count)
                    {
                        iIndex = 0;
                    }

                    // Assigning Predefined is the only change; nothing here calls a
                    // reinitialization directly.
                    channelData.Timing.Predefined = autodetectSettings[iIndex];
                }
            }
        }

        public static PredefinedTimings TranslateBaudrate(AutoBaudrateConfigEnum baudrate)
        {
            // Casts by underlying value, so the result depends on each member's number, not on its
            // name.
            return (PredefinedTimings)baudrate;
        }

        public static PredefinedTimings TranslateBaudrate(CANConnectionSettings.CANBaudrates baudrate)
        {
            switch(baudrate)
            {
                case CANConnectionSettings.CANBaudrates._10k: return PredefinedTimings.baud10k_32_4_16_8;
                case CANConnectionSettings.CANBaudrates._125k: return PredefinedTimings.baud125k_4_2_8_7;
                case CANConnectionSettings.CANBaudrates._250k: return PredefinedTimings.baud250k_2_3_8_7;
                case CANConnectionSettings.CANBaudrates._500k: return PredefinedTimings.baud500k_1_2_8_7;
                case CANConnectionSettings.CANBaudrates._800k: return PredefinedTimings.baud800k_1_2_6_3;
                case CANConnectionSettings.CANBaudrates._1000k: return PredefinedTimings.baud1000k_1_2_4_3;
                // Unknown baudrate values fall back to baud500k_1_2_8_7.
                default: return PredefinedTimings.baud500k_1_2_8_7;
            }
        }

        #region CANUtils

        public static int GetDLCFromLength(int dataLength, bool useFD)
        {
            // Maps a payload length to a DLC code. Up to 8 bytes the DLC equals the length;
            // without FD, longer data is capped at 8; with FD the length is rounded up to the next
            // allowed size, so 13 bytes gives DLC 10, a 16-byte frame. Lengths above 64 throw.
            if(dataLength <= 8)
            {
                return dataLength;
            }
            if(!useFD)
            {
                return 8;
            }
            if(dataLength <= 12)
            {
                return 9;
            }
            if(dataLength <= 16)
            {
                return 10;
            }
            if(dataLength <= 20)
            {
                return 11;
            }
            if(dataLength <= 24)
            {
                return 12;
            }
            if(dataLength <= 32)
            {
                return 13;
            }
            if(dataLength <= 48)
            {
                return 14;
            }
            if(dataLength <= 64)
            {
                return 15;
            }
            throw new ArgumentOutOfRangeException(nameof(dataLength), "Invalid data length");
        }

        public static int GetLengthFromDLC(int dlc)
        {
            // Reverses GetDLCFromLength for codes up to 15, so 10 gives 16 and a 13-byte payload
            // comes back as 16 bytes; codes above 15 throw.
            if(dlc <= 8)
            {
                return dlc;
            }
            switch(dlc)
            {
                case 9: return 12;
                case 10: return 16;
                case 11: return 20;
                case 12: return 24;
                case 13: return 32;
                case 14: return 48;
                case 15: return 64;
                default: throw new ArgumentOutOfRangeException("Invalid DLC value");
            }
        }

        #endregion
    }
}
