/*
 * Collects debug data from UDP clients built from the settings' client definitions into pooled
 * DETECTION_INPUT buffers, and forwards completed frames as clones to one TDataSource output.
 * Buffers leave the empty pool through getFreeBuffer and return either filled through
 * CommitFilledBuffer or unused through FreeBuffer. The background worker picks the next frame with
 * getFilledBuffer and recycles it through SendBuffer. currentStatus is the shared state: the
 * public Open, Start, Stop, Close and ReInit calls and the settings handler set it, and the worker
 * acts on whatever value it finds at the top of each pass. clientListLock and bufferLock guard the
 * client list and the pools.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using SmartFrame.App.Forms.Connection;
using SmartFrame.App.Forms.Controller;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module.HW;
using SmartFrame.Basic;
using SmartFrame.App.Module;
using SmartFrame.App.Module.HW;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Manager;
using SmartFrame.Modules.DataPro.UMRR;
using SmartFrame.Util;
using SmartFrame.Generic.Interfaces;

namespace SmartFrame.Modules.HW.UDPDebugData
{
    /// <summary>
    /// Receives debug data from the active clients into pooled buffers and has the background
    /// worker forward complete frames, ordered by frame number, to a single data output.
    /// </summary>
    public class HW_UDPDebugData : HWModule
    {
        #region //Constructor Dispose
        /// <summary>
        /// Starting in NotConnect sends the worker's first pass through CheckConnection, which
        /// turns it into ReInit; the status control is built before any settings exist, so its name
        /// and address start empty.
        /// </summary>
        public HW_UDPDebugData()
        {
            currentStatus = UDPDebugDataStates.NotConnect;
            InitHWStatus();
        }

        /// <summary>
        /// The settings handler is detached first so no change event can reset currentStatus during
        /// teardown, and Closing is set so a running worker exits on its next pass.
        /// </summary>
        public override void Dispose()
        {
            if (settings != null)
                settings.PropertyChanged -= settings_PropertyChanged;
            currentStatus = UDPDebugDataStates.Closing;
            StopAquisition();
            HWDisconnect();
            HWClose();
            DeinitHWStatus();

            // hwStatus is dropped only after DeinitHWStatus has detached its button handlers.
            hwStatus = null;

            // Both locks are always taken in this order, clientListLock then bufferLock, as in
            // every buffer method; a different order elsewhere could deadlock against the
            // receiving clients.
            lock (clientListLock)
            lock (bufferLock)
            {
                // Clients are disposed and all pools emptied inside both locks, so no buffer
                // method can run between the two steps.
                DisposeClients();
                Clients = null;

                ClearBuffers();
            }

            base.Dispose();
        }
        #endregion

        #region Settings
        /// <summary>
        /// One past the largest 32-bit frame counter, so it can never equal a real frame number; it
        /// marks buffers whose frame cannot be read.
        /// </summary>
        private const long UndefinedFrame = 0x1_0000_0000;

        /// <summary>
        /// Stays null until the Settings setter runs; getFreeBuffer, Reset and StartAquisition read
        /// it without a null check, so it must be assigned before acquisition starts.
        /// </summary>
        internal UDPDebugDataSettings settings = null;
        public override object Settings
        {
            get
            {
                return settings;
            }
            // Assigning settings also starts the worker, so this alone is enough for clients to be
            // built and connection attempts to begin.
            set
            {
                //unregister from old settings
                if (settings != null)
                    settings.PropertyChanged -= settings_PropertyChanged;

                // A value of another type becomes null here, and the following ReInit then leaves
                // the client list empty.
                settings = value as UDPDebugDataSettings;
                // Any new settings object forces a full client rebuild on the next worker pass.
                currentStatus = UDPDebugDataStates.ReInit;

                //register on new settings
                if (settings != null)
                    settings.PropertyChanged += settings_PropertyChanged;

                RunBGW();
            }
        }

        /// <summary>
        /// The output is tagged with this type's name through module; each forwarded frame is a
        /// clone, so consumers never hold a pool buffer.
        /// </summary>
        public override void CreateDataInterfaces()
        {
            umrrDataOutput.module = module;
            this.dataInterfaces.Add(umrrDataOutput);
            umrrDataOutput.MaxBufferSize = 1000;
        }
        private TDataSource<DETECTION_INPUT> umrrDataOutput = new TDataSource<DETECTION_INPUT>();
        #endregion

        #region ReportModuleActions
        /// <summary>
        /// An empty list: this module adds no report menu items.
        /// </summary>
        protected override void CreateMenuItemList()
        {
            tsmiList = new List<ToolStripMenuItem>();
        }
        #endregion

        #region Module
        /// <summary>
        /// The type name is looked up once and cached; a subclass reports its own name.
        /// </summary>
        private string module
        {
            get
            {
                if (_module == null)
                    _module = GetType().Name;
                return _module;
            }
        }
        private string _module = null;
        #endregion

        #region Clients

        /// <summary>
        /// clientListLock guards Clients and is always the outer lock whenever both locks are
        /// taken.
        /// </summary>
        private object clientListLock = new object();
        private List<UDPDataClient> Clients = new List<UDPDataClient>();
        private object socketLock = new object();
        #endregion

        #region Buffer
        private object bufferLock = new object();
        /// <summary>
        /// Only the pools' initial capacity; how many buffers exist is set by settings.MaxBufferNb.
        /// </summary>
        internal const int DefQueueLength = 10;
        private Queue<DETECTION_INPUT> PoolOfEmptyBuffer = new Queue<DETECTION_INPUT>(DefQueueLength);
        private Queue<DETECTION_INPUT> PoolOfSentBuffer = new Queue<DETECTION_INPUT>(DefQueueLength);
        private List<DETECTION_INPUT> PoolOfFilledBuffer = new List<DETECTION_INPUT>(DefQueueLength);
        internal const int MaxMessageLength = 6294672;
        internal const int DefDataBlockSize = 3147336;
        /// <summary>
        /// Reset to the requested count by InitBuffers and raised by getFreeBuffer each time it
        /// creates a buffer.
        /// </summary>
        private int totalBufferNb = 0;

        /// <summary>
        /// Returns every filled and sent buffer to the empty pool, then tops the pool up to nb;
        /// existing buffers are kept, not trimmed, when nb shrinks.
        /// </summary>
        internal void InitBuffers(int nb, long length)
        {
            lock (clientListLock)
            lock (bufferLock)
            {
                // Taking index 0 each time keeps the filled buffers in their original order in the
                // empty queue.
                while (0 < PoolOfFilledBuffer.Count)
                {
                    PoolOfEmptyBuffer.Enqueue(PoolOfFilledBuffer[0]);
                    PoolOfFilledBuffer.RemoveAt(0);
                }
                while (0 < PoolOfSentBuffer.Count)
                {
                    PoolOfEmptyBuffer.Enqueue(PoolOfSentBuffer.Dequeue());
                }

                // length is in bytes and the block holds ushorts, so 3147336 bytes gives 1573668
                // elements.
                length >>= 1;
                // Example: with 3 empty buffers and nb 10, seven new buffers of length/2 ushorts
                // are added.
                while (nb > PoolOfEmptyBuffer.Count)
                {
                    DETECTION_INPUT item = new DETECTION_INPUT()
                    {
                        u16_datablock = new ushort[length]
                    };
                    PoolOfEmptyBuffer.Enqueue(item);
                }
                // Reset also grows any reused buffer shorter than DefaultBufferSize/2 ushorts and
                // clears its receive state, so old and new buffers leave here in the same state.
                foreach (DETECTION_INPUT item in PoolOfEmptyBuffer)
                    Reset(item);

                // Counts all buffers this module owns, including ones handed to clients, so
                // getFreeBuffer can cap growth at MaxBufferNb.
                totalBufferNb = nb;
            }
        }

        /// <summary>
        /// Nulling each block lets the arrays be collected even if a DETECTION_INPUT object is
        /// still referenced elsewhere.
        /// </summary>
        private static void ClearBuffers(IEnumerable<DETECTION_INPUT> pool)
        {
            foreach (DETECTION_INPUT buffer in pool)
            {
                buffer.u16_datablock = null;
            }
        }

        /// <summary>
        /// totalBufferNb is left unchanged, so afterwards getFreeBuffer creates new buffers only
        /// while that count is below MaxBufferNb; InitBuffers resets the count.
        /// </summary>
        internal void ClearBuffers()
        {
            lock (clientListLock)
            lock (bufferLock)
            {
                ClearBuffers(PoolOfEmptyBuffer);
                PoolOfEmptyBuffer.Clear();
                ClearBuffers(PoolOfSentBuffer);
                PoolOfSentBuffer.Clear();
                ClearBuffers(PoolOfFilledBuffer);
                PoolOfFilledBuffer.Clear();
            }
        }

        /// <summary>
        /// Returns null when the pool is empty and MaxBufferNb buffers already exist; callers must
        /// handle having no buffer.
        /// </summary>
        internal DETECTION_INPUT getFreeBuffer()
        {
            lock (clientListLock)
            lock (bufferLock)
            {
                // An existing buffer is always reused first; new buffers are made only when the
                // empty pool is exhausted.
                if (0 < PoolOfEmptyBuffer.Count)
                {
                    return PoolOfEmptyBuffer.Dequeue();
                }
                else if (totalBufferNb >= settings.MaxBufferNb)
                {
                    return null;
                }
                else
                {
                    // Example: with MaxBufferNb 10 and 9 buffers counted, a new buffer of
                    // DefaultBufferSize/2 ushorts is made and the count becomes 10; the next call
                    // with an empty pool returns null.
                    ++totalBufferNb;
                    return new DETECTION_INPUT()
                    {
                        u16_datablock = new ushort[settings.DefaultBufferSize >> 1]
                    };
                }
            }
        }

        /// <summary>
        /// Widening to long lets UndefinedFrame sit above every counter value, so in
        /// getFilledBuffer an unnumbered buffer always becomes the maximum and never the minimum.
        /// </summary>
        private long getFrameNb(DETECTION_INPUT di)
        {
            // Only blocks whose sensor ID is a module port selector carry a frame counter;
            // anything else, or null, is UndefinedFrame.
            if (di != null && BlockDescriptor.IsModulePortSelector(di.s_datablock_descriptor.sensorID))
            {
                return (long)BlockDescriptor.getFrameCounter(di);
            }
            else
            {
                return UndefinedFrame;
            }
        }

        /// <summary>
        /// Runs only from getFilledBuffer with both locks held; walking backwards keeps the indices
        /// still to be visited valid after each RemoveAt.
        /// </summary>
        private void freePendingFrames(List<long> fNbList)
        {
            int nb = 0;
            // The loop stops before index 0, so the oldest entry is never freed here.
            for (int ii = PoolOfFilledBuffer.Count - 1; 0 < ii; --ii)
            {
                if (fNbList.Contains(getFrameNb(PoolOfFilledBuffer[ii])))
                {
                    DETECTION_INPUT di = PoolOfFilledBuffer[ii];
                    PoolOfFilledBuffer.RemoveAt(ii);
                    // FreeBuffer takes both locks again; the same thread already holds them, and
                    // C# locks are re-entrant, so this does not block.
                    FreeBuffer(di);
                    ++nb;
                }
            }
            return;
        }

        /// <summary>
        /// Picks the next frame to send: an unnumbered head goes out at once, otherwise the lowest
        /// frame number, but only once frames at least two numbers apart are held, so a frame still
        /// arriving from another client is not sent early.
        /// </summary>
        private DETECTION_INPUT getFilledBuffer()
        {
            lock (clientListLock)
            lock (bufferLock)
            {
                if (0 == PoolOfFilledBuffer.Count)
                {
                    return null;
                }

                long fitFNb = getFrameNb(PoolOfFilledBuffer[0]);
                int foundIx = (fitFNb) == UndefinedFrame ? 0 : (-1);
                if (0 > foundIx)
                {
                    long minNb = fitFNb;
                    long maxNb = fitFNb;
                    // Unnumbered buffers after the head take part too; one of them makes maxNb
                    // equal UndefinedFrame, so the wait test below passes and the lowest numbered
                    // frame is sent.
                    for (int ii = 1; ii < PoolOfFilledBuffer.Count; ++ii)
                    {
                        long currFNb = getFrameNb(PoolOfFilledBuffer[ii]);
                        minNb = Math.Min(minNb, currFNb);
                        maxNb = Math.Max(maxNb, currFNb);
                    }
                    // Example: frames 7 and 8 held gives 9 > 8, so wait; frames 7 and 9 gives 9 >
                    // 9 false, so 7 is sent.
                    if ((minNb + 2) > maxNb)
                        return null;

                    // Two buffers per client are kept free for data still being received.
                    if ((maxNb != UndefinedFrame) && (PoolOfFilledBuffer.Count >= (settings.MaxBufferNb - 2 * Clients.Count)))// all buffer are occupied, we should free the pending one
                    {
                        // The maxNb check keeps this loop from stepping up towards UndefinedFrame;
                        // e.g. MaxBufferNb 10 with 2 clients starts pruning at 6 filled buffers.
                        List<long> lstDesc = new List<long>();
                        // Drops frame numbers minNb+1, minNb+3, ... below maxNb-2; e.g. min 10,
                        // max 17 frees frames 11, 13 and 15.
                        for (long currDescNb = minNb + 1; currDescNb < (maxNb - 2); currDescNb += 2)
                        {
                            lstDesc.Add(currDescNb);
                        }
                        // With a narrow spread nothing is freed: min 10 and max 12 give a first
                        // value 11, which is not below 10.
                        if (0 < lstDesc.Count)
                        {
                            freePendingFrames(lstDesc);
                        }
                    }

                    // minNb itself is never in the freed list, since only minNb+1, minNb+3 and so
                    // on are removed, so this search finds an entry.
                    for (int ii = 0; ii < PoolOfFilledBuffer.Count; ++ii)
                    {
                        // The first entry at or below the minimum is the oldest frame, so frames
                        // leave in frame-number order.
                        if (getFrameNb(PoolOfFilledBuffer[ii]) <= minNb)
                        {
                            foundIx = ii;
                            break;
                        }
                    }
                }
                if ((0 <= foundIx) && (foundIx < PoolOfFilledBuffer.Count))
                {
                    DETECTION_INPUT di = PoolOfFilledBuffer[foundIx];
                    PoolOfFilledBuffer.RemoveAt(foundIx);
                    return di;
                }
                return null;
            }
        }

        private void Reset(DETECTION_INPUT item)
        {
            // Buffers smaller than the current DefaultBufferSize are regrown here; larger ones
            // stay as they are.
            if (item.u16_datablock.Length < (settings.DefaultBufferSize >> 1))
                item.u16_datablock = new ushort[(settings.DefaultBufferSize >> 1)];
            item.ResetState();
        }

        /// <summary>
        /// Returns a buffer to the empty pool after resetting it; unused buffers, sent buffers and
        /// buffers whose send failed all end here.
        /// </summary>
        internal void FreeBuffer(DETECTION_INPUT item)
        {
            lock (clientListLock)
            lock (bufferLock)
            {
                Reset(item);
                PoolOfEmptyBuffer.Enqueue(item);
            }
        }

        /// <summary>
        /// The MessageEnded mark is what UpdateCycles counts for protocols other than
        /// RALBETODebugData; buffers join the end of the list, and getFilledBuffer chooses by frame
        /// number rather than arrival order.
        /// </summary>
        internal void CommitFilledBuffer(DETECTION_INPUT item)
        {
            lock (clientListLock)
            lock (bufferLock)
            {
                item.CurrentMessageReceiveState = DETECTION_INPUT.MessageReceiveState.MessageEnded;
                PoolOfFilledBuffer.Add(item);
            }
        }

        /// <summary>
        /// Runs with both locks held, so the clone is taken before any other thread can touch the
        /// buffer.
        /// </summary>
        private void SendBuffer(DETECTION_INPUT item)
        {
            lock (clientListLock)
            lock (bufferLock)
            {
                try
                {
                    // The output gets a clone so this buffer can go straight back to the empty
                    // pool; an insert failure is ignored and the buffer is still freed.
                    umrrDataOutput.InsertData(item.Clone() as DETECTION_INPUT);
                }
                catch { }
                FreeBuffer(item);
            }
        }

        #endregion

        #region Client

        /// <summary>
        /// Existing clients are always disposed first, so a call with missing or empty definitions
        /// leaves an empty list.
        /// </summary>
        private void InitClients()
        {
            lock (clientListLock)
            {
                if (null != Clients)
                    DisposeClients();
                if ((settings == null) || (settings.ClientDefs == null) || (settings.ClientDefs.Count == 0))
                    return;

                // Once a RALBETODebugData client exists, any later Auto or SFDebug client is refused;
                // clients listed before it are kept.
                bool oldSM = false;
                // Inactive definitions are skipped, and SFDebugV2 is refused under the same rule
                // as Auto and SFDebug.
                foreach (HWModuleSettings def in settings.ClientDefs)
                {
                    if (def.IsActive == false)
                        continue;
                    switch (def.ProtocolType) {
                        case UDPDebugDataSettings.Protocol.Auto:
                        case UDPDebugDataSettings.Protocol.SFDebug:
                        case UDPDebugDataSettings.Protocol.SFDebugV2:
                            if (oldSM) {
                                ErrorManager.Warning("Cannot instantiate module " + def.ModuleName + " using old data protocol");
                                continue;
                            }
                            break;
                        case UDPDebugDataSettings.Protocol.RALBETODebugData:
                            oldSM = true;
                            break;
                        default:
                            break;
                    }
                    // A definition for which Create returns null is skipped without a warning, so
                    // Clients.Count can be smaller than the number of active definitions.
                    UDPDataClient client = UDPDataClient.Create(this, def);
                    if (client != null) {
                        Clients.Add(client);
                    }
                }
            }
        }
        /// <summary>
        /// Clear keeps the list object, so a later InitClients fills the same list.
        /// </summary>
        private void DisposeClients()
        {
            lock (clientListLock)
            {
                if (null == Clients)
                    return;
                foreach (UDPDataClient client in Clients)
                {
                    client.Dispose();
                }
                Clients.Clear();
            }
        }
        #endregion

        #region HW
        /// <summary>
        /// Read and written from the UI thread, the settings handler and the worker without a lock;
        /// the worker only reacts to it between steps.
        /// </summary>
        private UDPDebugDataStates currentStatus = UDPDebugDataStates.Wait;
        /// <summary>
        /// NotConnect, Wait, LostConnection and ConnectionOK have no case of their own in the
        /// worker and are handled by CheckConnection in its default branch.
        /// </summary>
        public enum UDPDebugDataStates
        {
            NotConnect = 0,
            Wait,
            LostConnection,
            TryConnecting,
            ConnectionOK,
            StartDataAquistion,
            GettingData,
            StopDataAquisition,
            Closing,
            ReInit
        }
        /// <summary>
        /// Held by the worker for each step and by propsButton_Click for the whole settings dialog,
        /// so the worker pauses while the dialog is open.
        /// </summary>
        private object workerLock = new object();
        /// <summary>
        /// long.MaxValue is the "not started" mark tested by UpdateRate.
        /// </summary>
        private long lastTickCount = long.MaxValue;
        private long lastBytesCounter;

        /// <summary>
        /// State machine run on the background thread; workerLock serialises each step with the
        /// settings dialog.
        /// </summary>
        protected override void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            // The loop ends only on cancellation or through the return in the Closing case.
            while (!IsBGWCancelled)
            {
                lock (workerLock)
                {
                    switch (currentStatus)
                    {
                        // Buffers are dropped on every attempt; StartAquisition rebuilds them once
                        // a connection is made.
                        case UDPDebugDataStates.TryConnecting:
                            {
                                StopAquisition();
                                ClearBuffers();

                                // With no clients or no valid address, the worker retries once a
                                // second.
                                if ((Clients.Count == 0) || !NetworkUtil.CheckAddress(HMIConverter.getIPAddress(settings.ValidIPAddress)))
                                {
                                    Thread.Sleep(1000);
                                    break;
                                }

                                HWStatusData.StartAcquisition();

                                // The &= in HWConnect calls Connect on every client even after one
                                // fails, and success only counts when all connect; ConnectionOK
                                // then waits in CheckConnection until monitoring is on.
                                if (HWConnect())
                                    currentStatus = UDPDebugDataStates.ConnectionOK;
                                else
                                {
                                    Thread.Sleep(200);
                                    HWDisconnect();

                                    // Closing may be set from another thread during the connect
                                    // attempt and must not be overwritten.
                                    if (currentStatus != UDPDebugDataStates.Closing)
                                        currentStatus = UDPDebugDataStates.TryConnecting;
                                }
                                break;
                            }

                        case UDPDebugDataStates.StopDataAquisition:
                            {
                                StopAquisition();
                                currentStatus = UDPDebugDataStates.Wait;
                                break;
                            }

                        // TryConnecting is set first, so a failed address check or start falls
                        // back to reconnecting.
                        case UDPDebugDataStates.StartDataAquistion:
                            {

                                currentStatus = UDPDebugDataStates.TryConnecting;
                                if (NetworkUtil.CheckAddress(HMIConverter.getIPAddress(settings.ValidIPAddress)) && StartAquisition())
                                    currentStatus = UDPDebugDataStates.GettingData;
                                break;
                            }

                        case UDPDebugDataStates.GettingData:
                            {
                                // An empty list leads to a rebuild; a stopped client leads to
                                // LostConnection, which CheckConnection also turns into ReInit on
                                // the next pass.
                                if (Clients.Count == 0)
                                    currentStatus = UDPDebugDataStates.ReInit;
                                else if (!AllClientRunning)
                                    currentStatus = UDPDebugDataStates.LostConnection;
                                // Falls back to the outer loop so the new state is handled on the
                                // next pass.
                                if (UDPDebugDataStates.GettingData != currentStatus)
                                    continue;

                                // Null does not mean no data: getFilledBuffer may hold frames back
                                // while it waits for a gap of two frame numbers.
                                DETECTION_INPUT currentDataMessage = getFilledBuffer();
                                if (null == currentDataMessage)
                                {
                                    Thread.Sleep(1);
                                    continue;
                                }

                                try
                                {
                                    // The cycle count follows the first client's protocol only.
                                    UpdateCycles(currentDataMessage, Clients[0].Protocol);
                                    HWStatusData.TotalBytes = TotalBytes;

                                    SendBuffer(currentDataMessage);
                                }
                                catch
                                {
                                    // SendBuffer already ignores insert failures, so this is
                                    // reached mainly through UpdateCycles or the byte count; the
                                    // frame is then dropped and its buffer recycled.
                                    LogManager.Log("Exception on SendBuffer(currentDataMessage)");
                                    // destroy message
                                    FreeBuffer(currentDataMessage);
                                }
                                break;
                            }

                        // Order matters: acquisition stops and clients disconnect before they are
                        // rebuilt, the status list is refreshed for the new clients, and only then
                        // does connecting start.
                        case UDPDebugDataStates.ReInit:
                            {
                                StopAquisition();
                                HWDisconnect();
                                InitClients();
                                ReinitHWStatus();
                                currentStatus = UDPDebugDataStates.TryConnecting;
                                break;
                            }
                        // Returning ends DoWork, which is what CloseHW waits for through
                        // IsBGWBusy.
                        case UDPDebugDataStates.Closing:
                            {
                                StopAquisition();
                                HWDisconnect();
                                HWClose();
                                return;
                            }

                        // Polls every 100 ms in the waiting states listed on the enum.
                        default:
                            {
                                CheckConnection();
                                Thread.Sleep(100);
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns false with no clients, keeping the worker in TryConnecting.
        /// </summary>
        private bool HWConnect()
        {
            if ((Clients == null) || (Clients.Count == 0))
                return false;

            bool connected = true;
            foreach (var client in Clients)
            {
                connected &= client.Connect();
            }
            return connected;
        }

        
        /// <summary>
        /// Clients are closed and then disposed, leaving the list empty until the next InitClients.
        /// </summary>
        private void HWClose()
        {
            if ((Clients == null) || (Clients.Count == 0))
                return;

            lock (clientListLock)
            {
                foreach (var client in Clients)
                {
                    client.Close();
                }
                DisposeClients();
            }
        }

        /// <summary>
        /// Unlike HWClose, the clients are kept so they can reconnect.
        /// </summary>
        private void HWDisconnect()
        {
            if ((Clients == null) || (Clients.Count == 0))
                return;
            lock (clientListLock)
            {
                foreach (var client in Clients)
                {
                    client.Disconnect();
                }
            }
        }

        /// <summary>
        /// True when there are no clients.
        /// </summary>
        private bool AllClientRunning 
        { 
            get 
            {
                bool running = true;
                lock (clientListLock)
                {
                    foreach (var client in Clients)
                    {
                        running &= client.IsRunning;
                    }
                }
                return running;
            }
        }
        /// <summary>
        /// True while any client is still running.
        /// </summary>
        private bool AnyClientRunning
        {
            get
            {
                bool running = false;
                lock (clientListLock)
                {
                    foreach (var client in Clients)
                    {
                        running |= client.IsRunning;
                    }
                }
                return running;
            }
        }

        /// <summary>
        /// Every client is told to stop before any waiting, so the wait for all of them is bounded
        /// once by TimeOut rather than once per client.
        /// </summary>
        private void StopAquisition(bool waitForAll = true, int TimeOut = 1000)
        {
            // long.MaxValue makes UpdateRate skip until StartAquisition sets a real tick count.
            lastTickCount = long.MaxValue;
            if ((Clients == null) || (Clients.Count == 0))
                return;

            lock (clientListLock)
            {
                foreach (var client in Clients)
                {
                    client.StopAquisition(false, 100);
                }
            }
            if (waitForAll)
            {
                HMIUtil.FriendlyWaitFor(() => (AnyClientRunning), TimeOut);
            }
        }
        /// <summary>
        /// The byte counter and tick count are reset so the first rate is measured from this start;
        /// the pool is built before any client starts so buffers exist as soon as data arrives.
        /// </summary>
        private bool StartAquisition(bool waitForAll = true, int TimeOut = 1000)
        {
            lastBytesCounter = 0;
            lastTickCount = System.Environment.TickCount;
            // The pool is rebuilt on every start so size changes made while stopped take effect.
            InitBuffers(settings.MaxBufferNb, settings.DefaultBufferSize);
            // Returns false with no clients, so the StartDataAquistion case stays in
            // TryConnecting.
            if ((Clients == null) || (Clients.Count == 0))
                return false;

            lock (clientListLock)
            {
                foreach (var client in Clients)
                {
                    client.StartAquisition(false, 100);
                }
            }
            bool ok = true;
            if (waitForAll)
            {
                // Waits on the same any-running check as StopAquisition.
                ok &= HMIUtil.FriendlyWaitFor(() => (AnyClientRunning), TimeOut);
            }

            HWStatusData.StartAcquisition();
            return ok;
        }
        /// <summary>
        /// Called only from the worker's default branch; the two checks cannot both fire in one
        /// call, because ReInit does not match the second.
        /// </summary>
        private void CheckConnection()
        {
            if ((UDPDebugDataStates.LostConnection == currentStatus) || (UDPDebugDataStates.NotConnect == currentStatus))
                currentStatus = UDPDebugDataStates.ReInit;

            if (currentStatus == UDPDebugDataStates.ConnectionOK && Controller.Instance.Monitoring == true)
                currentStatus = UDPDebugDataStates.StartDataAquistion;

            UpdateHWStatus();
        }

        /// <summary>
        /// A sender of type HWModuleSettings, or the ClientDefs collection itself, always forces a
        /// rebuild; for other senders only the property names below matter and anything else is
        /// ignored.
        /// </summary>
        private void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            bool reinit = false;
            if (sender is HWModuleSettings)
            {
                reinit = true;
            }
            else if ((settings != null) && (sender != null) && (settings.ClientDefs == sender))
            {
                reinit = true;
            }
            else
            {
                switch (e.PropertyName)
                {
                    case "DefaultBufferSize":
                    case "MaxBufferNb":
                        // A buffer size or count change only stops acquisition; the pool is
                        // resized on the next start.
                        if (UDPDebugDataStates.GettingData == currentStatus)
                            currentStatus = UDPDebugDataStates.StopDataAquisition;
                        break;
                    case "IPAddress":
                        reinit = true;
                        break;

                }
            }
            if (reinit)
                currentStatus = UDPDebugDataStates.ReInit;
        }

        /// <summary>
        /// For RALBETODebugData the counter is read from the block and any change counts one cycle,
        /// so a repeated number adds none; e.g. 5 then 7 adds one cycle and stores 7. Other
        /// protocols count every committed buffer, since CommitFilledBuffer marks each one
        /// MessageEnded.
        /// </summary>
        private void UpdateCycles(DETECTION_INPUT di, UDPDebugDataSettings.Protocol protocol)
        {
            if (protocol == UDPDebugDataSettings.Protocol.RALBETODebugData)
            {
                Int64 newNb = Convert.ToInt64(BlockDescriptor.getFrameCounter(di.u16_datablock));
                // A negative CurrentFrameNb means no frame yet, so the first frame adds no cycle.
                if ((0 <= HWStatusData.CurrentFrameNb) && (newNb != HWStatusData.CurrentFrameNb))
                    ++HWStatusData.Cycles;

                HWStatusData.CurrentFrameNb = newNb;
            }
            else
            {
                if (DETECTION_INPUT.MessageReceiveState.MessageEnded == di.CurrentMessageReceiveState)
                {
                    ++HWStatusData.CurrentFrameNb;
                    ++HWStatusData.Cycles;
                }
            }
        }

        /// <summary>
        /// Called only from UpdateHWStatus while data is flowing; the rate is refreshed at most
        /// once a second.
        /// </summary>
        private void UpdateRate(long totalBytes)
        {
            long currentTicks = System.Environment.TickCount;
            // Also catches TickCount wrapping negative, which would give a wrong delta.
            if (currentTicks <= lastTickCount)
                return;
            double deltaT = currentTicks - lastTickCount;
            if (deltaT < 1000.0)
                return;

            // Bytes per second; e.g. 500000 bytes over 2000 ms gives 250000.
            HWStatusData.DataRate = (1000.0 * (totalBytes - lastBytesCounter)) / deltaT;
            lastTickCount = currentTicks;
            lastBytesCounter = totalBytes;
        }
        /// <summary>
        /// A running sum of all client counters; UpdateRate uses only its change between refreshes.
        /// </summary>
        private long TotalBytes
        {
            get
            {
                long total = 0;
                lock (clientListLock)
                {
                    foreach (var client in Clients)
                    {
                        total += client.DeviceState.TotalBytes;
                    }
                }
                return total;
            }
        }
        #endregion

        #region HWStatus
        UDPDebugDataHWStatusData HWStatusData { get; set; }
        /// <summary>
        /// Also runs from the constructor, where settings is still null, hence the empty name and
        /// IPAddress.None fallbacks; any previous control is unhooked first.
        /// </summary>
        public override void InitHWStatus()
        {
            DeinitHWStatus();
            HWStatusData = new UDPDebugDataHWStatusData();
            HWStatusData.Name = settings?.Name ?? String.Empty;
            HWStatusData.IPAddress = HMIConverter.getIPAddress(settings?.ValidIPAddress, IPAddress.None);
            UDPDebugDataHWStatus statusControl = new UDPDebugDataHWStatus();
            statusControl.SettingsClicked += propsButton_Click;
            statusControl.ReinitClicked += reInitButton_Click;
            statusControl.Init(HWStatusData);
            hwStatus = statusControl;
        }
        /// <summary>
        /// The device list is rebuilt on the WPF dispatcher thread and only when a WPF application
        /// exists; without one the list stays empty.
        /// </summary>
        public void ReinitHWStatus()
        {
            HWStatusData.ClearDeviceStateThreadSave();
            if (settings == null)
                return;
            HWStatusData.Name = settings.Name;
            HWStatusData.IPAddress = HMIConverter.getIPAddress(settings.ValidIPAddress, IPAddress.None);

            if (System.Windows.Application.Current != null)
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() => { UpdateClientHWStatus(); }));
        }
        /// <summary>
        /// Holding clientListLock keeps the client list from changing while each DeviceState is
        /// added.
        /// </summary>
        private void UpdateClientHWStatus()
        {
            lock (clientListLock)
            {
                foreach (var client in Clients)
                {
                    HWStatusData.AddDeviceThreadSave(client.DeviceState);
                }
            }
        }
        /// <summary>
        /// Returns early when no status control exists, and in that case the device list is left as
        /// it is.
        /// </summary>
        public void DeinitHWStatus()
        {
            UDPDebugDataHWStatus statusControl = hwStatus as UDPDebugDataHWStatus;
            if (null == statusControl)
                return;
            HWStatusData.ClearDeviceStateThreadSave();
            statusControl.SettingsClicked -= propsButton_Click;
            statusControl.ReinitClicked -= reInitButton_Click;
        }
        /// <summary>
        /// LostConnection, NotConnect and the start and stop states leave State and Message
        /// unchanged; every exception is swallowed so a status refresh never ends the worker's
        /// default branch.
        /// </summary>
        public override void UpdateHWStatus()
        {
            try
            {
                lock (clientListLock)
                {
                    if (Clients != null)
                    {
                        foreach (var client in Clients)
                        {
                            client.UpdateHWStatus();
                        }
                    }
                }

                if (currentStatus == UDPDebugDataStates.TryConnecting || currentStatus == UDPDebugDataStates.ReInit || currentStatus == UDPDebugDataStates.Closing)
                {
                    HWStatusData.State = ConnectionState.Connecting;
                    HWStatusData.Message = currentStatus.ToString();
                }
                else if (currentStatus == UDPDebugDataStates.Wait || currentStatus == UDPDebugDataStates.ConnectionOK)
                {
                    HWStatusData.State = ConnectionState.NONE;
                    HWStatusData.Message = currentStatus.ToString();
                }
                else if (currentStatus == UDPDebugDataStates.GettingData)
                {
                    HWStatusData.State = ConnectionState.OPEN;
                    HWStatusData.Message = String.Empty;
                    UpdateRate(TotalBytes);
                }

            }
            catch { }
        }

        /// <summary>
        /// The dialog runs while workerLock is held, so the worker is blocked until it closes;
        /// property changes made in it still set currentStatus through settings_PropertyChanged.
        /// </summary>
        private void propsButton_Click(object sender, EventArgs e)
        {
            lock (workerLock)
            {
                ModuleManager.Instance.ShowPropertyGridDialog(this);
                int nb = 0;
                foreach (HWModuleSettings clientDef in settings.ClientDefs)
                {
                    if (clientDef.IsActive)               
                        nb++;
                }
                // Only a change in the number of active clients triggers a rebuild from the
                // dialog.
                if (nb != Clients.Count)
                    currentStatus = UDPDebugDataStates.ReInit;
            }
        }
        private void reInitButton_Click(object sender, EventArgs e)
        {
            ReInitHW();
        }

        /// <summary>
        /// Each of these entry points sets the state and then makes sure the worker is running, so
        /// it is the worker that acts on it.
        /// </summary>
        public override void OpenHW()
        {
            currentStatus = UDPDebugDataStates.ReInit;
            RunBGW();
        }
        /// <summary>
        /// Consumers receive the StartMonitoring sync event before the worker begins acquisition.
        /// </summary>
        public override void StartMonitoring()
        {
            umrrDataOutput.RaiseNewDataEvent(new DataEventArgs(0, SyncType.StartMonitoring));
            currentStatus = UDPDebugDataStates.StartDataAquistion;
            RunBGW();
        }
        public override void StopMonitoring()
        {
            currentStatus = UDPDebugDataStates.StopDataAquisition;
            RunBGW();
        }
        /// <summary>
        /// Blocks the calling thread until the worker has left its loop.
        /// </summary>
        public override void CloseHW()
        {
            currentStatus = UDPDebugDataStates.Closing;

            RunBGW();
            // Closing is reasserted while waiting in case the worker's last step overwrote it;
            // DoEvents keeps the UI responsive.
            while (IsBGWBusy)
            {
                currentStatus = UDPDebugDataStates.Closing;
                System.Windows.Forms.Application.DoEvents();
            }
        }
        public override void ReInitHW()
        {
            currentStatus = UDPDebugDataStates.ReInit;
            RunBGW();
        }
        #endregion




    }
}
