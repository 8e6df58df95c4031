/*
 * Probes network endpoints and serial ports for traffic in one of the two known link protocols by
 * reading incoming bytes and sliding a window over them until RS485LegacyProtocolAdapter or
 * SMSTransportProtocolAdapter reports a sync. The async probes first defer to their optional
 * callbacks, whose result replaces the whole probe. The serial probes open the port through
 * CreateSerialPort, bound the open with a race against a short delay, read in a timed polling loop
 * and close the port before returning. Results are the tested address or port name on success, and
 * null, an empty string or 0 otherwise.
 */
using SmartFrame.Basic;
using System;
using System.IO.Ports;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using static SmartFrame.Basic.ThreadUtils;

namespace SmartFrame.App.Module.IO.Protocol
{
    /// <summary>
    /// Provides access to various Protocol data and protocol related functions.
    /// </summary>
    public static class ProtocolUtils
    {
        /// <summary>
        /// Callback for TestServerAsync
        /// </summary>
        public static Func<NetworkAddress, UInt16, Task<NetworkAddress>> TestNetworkAddressAsyncCallback { get; set; }

        /// <summary>
        /// Test server connection
        /// </summary>
        /// <param name="address"></param>
        /// <param name="port"></param>
        /// <returns></returns>
        public static async Task<NetworkAddress> TestServerAsync(NetworkAddress address, UInt16 port)
        {
            // When a callback is set its result is returned as-is and no socket is opened.
            if (TestNetworkAddressAsyncCallback != null)
                return await TestNetworkAddressAsyncCallback(address, port);

            TcpClient client = null;
            TcpListener listener = null;
            try
            {
                // Listens on the given local address and port and waits up to 1000 ms for a peer
                // to connect; the probe is passive and succeeds only if the other side connects
                // and sends a sync pattern.
                listener = new TcpListener(address.AsIPAddress, port);
                listener.Start();
                client = await listener.AcceptTcpClientAsync().WithTimeout(1000);
                if (client == null)
                    return null;

                var networkStream = client.GetStream();
                networkStream.ReadTimeout = 1000;
                int tickCount = Environment.TickCount;
                var buffer = new byte[1024];
                int readOffset = 0; //bytes read
                // Each read overwrites the buffer from index 0, so readOffset is the length of the
                // latest chunk and syncOffset restarts at 0 for every chunk; a pattern split
                // across two reads is not matched. The loop ends when the peer closes (Read
                // returns 0), when TimeoutOccured reports the one-second window has passed, or
                // when the 1000 ms read timeout raises an IOException.
                while (!TimeoutOccured(tickCount, 1000) && (readOffset = networkStream.Read(buffer, 0, buffer.Length)) != 0)
                {
                    //check for SyncBytes
                    var syncOffset = 0;
                    if (SyncBuffer(buffer, readOffset, ref syncOffset))
                    {
                        return address;
                    }
                }
            }
            catch (System.IO.IOException)
            {
                // A read timeout or broken connection counts as no server found.
                return null;
            }
            finally
            {
                // Client and listener are released on every exit path, freeing the port for the
                // next probe.
                client?.Close();
                listener?.Stop();
            }
            return null;
        }

        public static Func<string, int, Task<String>> TestComportAsyncCallback { get; set; }

        public static async Task<String> TestCOMPortAsync(String comPort, int baudrate)
        {
            if (TestComportAsyncCallback != null)
                return await TestComportAsyncCallback(comPort, baudrate);

            SerialPort serialPort = null;
            try
            {
                serialPort = new SerialPort(comPort, baudrate);

                //create port
                var openTask = CreateSerialPort(serialPort);
                // Opening gets 500 ms; if CreateSerialPort has not finished by then, or reports
                // false, the port is treated as unusable and an empty string is returned.
                var eTask = await Task.WhenAny(openTask, Task.Delay(500));
                if (eTask == openTask)
                {
                    if (!openTask.Result)
                        return string.Empty;
                }
                else
                {
                    return string.Empty;
                }

                //find syncbytes
                int receivedBytes = 0;
                // Reading runs on a pool thread. It waits until at least the sync length is
                // pending, appends into one buffer so bytes accumulate across reads, and rescans
                // from the kept syncoffset; it gives up after one second or when the accumulated
                // data would exceed ReadBufferSize.
                var cTask = Task.Run(() =>
                {
                    int tickCount = Environment.TickCount;
                    int readoffset = 0;
                    int syncoffset = 0;
                    byte[] buffer = new byte[serialPort.ReadBufferSize];

                    //wait for bytes
                    while (!TimeoutOccured(tickCount, 1000))
                    {
                        // receivedBytes is shared with the code after the task and ends up holding
                        // the last BytesToRead value seen, not a running total.
                        receivedBytes = serialPort.BytesToRead;
                        if (receivedBytes >= SMSTransportProtocolAdapter.BytesNeededForSMSTransportProtocolSync)
                        {
                            if (readoffset + receivedBytes > buffer.Length)
                                return string.Empty;

                            serialPort.Read(buffer, readoffset, receivedBytes);
                            readoffset += receivedBytes;

                            //check for SyncBytes
                            if (SyncBuffer(buffer, readoffset, ref syncoffset))
                            {
                                return comPort;
                            }
                        }
                        else
                        {
                            Task.Delay(100);
                        }
                    }
                    return string.Empty;
                });
                var ret = await cTask;

                // No sync but bytes pending on the last poll gives "_aktiv", marking a port with
                // unrecognised traffic as opposed to a silent one, which gives an empty string.
                if ((ret == "") && (receivedBytes > 0))
                    ret = "_aktiv";

                return ret;
            }
            catch
            {
                return string.Empty;
            }
            finally
            {
                // The port is closed on every exit, including when the read task returned a port
                // name.
                if (serialPort?.IsOpen ?? false)
                    serialPort.Close();
            }
        }

        /// <summary>
        /// Synchronous variant of TestCOMPortAsync with a 50 ms open window and a 250 ms polling
        /// window, using the same accumulate-and-scan logic and the same return values except
        /// "_aktiv".
        /// </summary>
        public static String TestCOMPortForInitialisation(String comPort, int baudrate)
        {
            SerialPort serialPort = null;
            try
            {
                serialPort = new SerialPort(comPort, baudrate);

                //create port
                var openTask = CreateSerialPort(serialPort);
                Task task = new Task(() => Task.WhenAny(openTask, Task.Delay(50)));
                task.RunSynchronously();
                // Only an open task that has already completed with true lets the probe continue;
                // a still-pending open gives an empty string.
                if ((openTask.Status != TaskStatus.RanToCompletion) || !openTask.Result)
                    return string.Empty;

                //find syncbytes
                int tickCount = Environment.TickCount;
                int receivedBytes = 0;
                int readoffset = 0;
                int syncoffset = 0;
                byte[] buffer = new byte[serialPort.ReadBufferSize];
                //wait for bytes
                while (!TimeoutOccured(tickCount, 250))
                {
                    receivedBytes = serialPort.BytesToRead;
                    if (receivedBytes >= SMSTransportProtocolAdapter.BytesNeededForSMSTransportProtocolSync)
                    {
                        if (readoffset + receivedBytes > buffer.Length)
                            return string.Empty;

                        serialPort.Read(buffer, readoffset, receivedBytes);
                        readoffset += receivedBytes;

                        //check for SyncBytes
                        if (SyncBuffer(buffer, readoffset, ref syncoffset))
                        {
                            return comPort;
                        }
                    }
                    else
                    {
                        Task.Delay(50);
                    }
                }

                return string.Empty;
            }
            catch
            {
                serialPort?.Close();
                return string.Empty;
            }
            finally
            {
                if (serialPort?.IsOpen == true)
                    serialPort.Close();
            }
        }

        /// <summary>
        /// Checks only that the port opens at this rate, without reading data; returns the baud
        /// rate on success and 0 otherwise, closing the port in both cases.
        /// </summary>
        public static int TestCOMPortBaudrate(String comPort, int baudrate)
        {
            SerialPort serialPort = null;
            try
            {
                serialPort = new SerialPort(comPort, baudrate);

                //create port
                var openTask = CreateSerialPort(serialPort);
                Task task = new Task(() => Task.WhenAny(openTask, Task.Delay(50)));
                task.RunSynchronously();
                if ((openTask.Status != TaskStatus.RanToCompletion) || !openTask.Result)
                    return 0;
                serialPort.Close();

                return baudrate;
            }
            catch
            {
                if (serialPort != null)
                    serialPort.Close();
                return 0;
            }
        }

        /// <summary>
        /// Returns false without touching a port that is already open, and also when any of the
        /// calls throws; true means the port is now open with its input buffer emptied.
        /// </summary>
        public static async Task<bool> CreateSerialPort(SerialPort serialPort)
        {
            try
            {
                if (serialPort.IsOpen)
                    return false;

                // RTS is raised and reads block for at most 2500 ms.
                serialPort.RtsEnable = true;
                serialPort.ReadTimeout = 2500;

                // fix possible hardware/driver related issue
                serialPort.Dispose();

                serialPort.Open();
                // Bytes buffered before the open are dropped, so the sync scan only sees traffic
                // that arrives afterwards.
                serialPort.DiscardInBuffer();
                return true;
            }
            catch
            {
                await Task.Delay(0);
                return false;
            }
        }

        /// <summary>
        /// Slides a window of BytesNeededForSMSTransportProtocolSync bytes over the first
        /// readOffset bytes, asking the legacy adapter first and the SMS adapter only if the legacy
        /// one does not match. syncOffset advances past each failed start and is kept by the
        /// caller, so a later call with more data resumes where the last one stopped. The loop runs
        /// while syncOffset + window &lt; readOffset, so with a window of 4 and 10 bytes read the
        /// starts 0 through 5 are tested.
        /// </summary>
        private static bool SyncBuffer(byte[] buffer, int readOffset, ref int syncOffset)
        {
            while (syncOffset + SMSTransportProtocolAdapter.BytesNeededForSMSTransportProtocolSync < readOffset)
            {
                var compareBytes = new byte[SMSTransportProtocolAdapter.BytesNeededForSMSTransportProtocolSync];
                Buffer.BlockCopy(buffer, syncOffset, compareBytes, 0, SMSTransportProtocolAdapter.BytesNeededForSMSTransportProtocolSync);
                var protocolName_Legacy = RS485LegacyProtocolAdapter.Sync(compareBytes.ToList());
                var protocolName_SMS = protocolName_Legacy ? false : SMSTransportProtocolAdapter.Sync(compareBytes.ToList());
                if (protocolName_Legacy || protocolName_SMS)
                {
                    return true;
                }
                ++syncOffset;
            }
            return false;
        }
    }
}
