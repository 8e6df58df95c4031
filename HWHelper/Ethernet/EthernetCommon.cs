/*
 * Provides Ethernet helpers for device communication: a TCP listener that accepts one client, a
 * TCP client wrapper, a UDP client and a ping check. TCPIPListener starts an asynchronous accept
 * and blocks on a static event until the accept callback has read one buffer from the client,
 * logged it and closed the connection. TCPIPHelper goes through a TcpClient property that
 * recreates the client when its socket is null. OpenTcp connects with a timeout, and then Write,
 * Read or Receive exchange ASCII text or raw bytes until CloseTcp or TcpClientSocketShutdown. UDP
 * binds a UdpClient to the same port number it later connects to, then sends and receives through
 * that socket. Messages go to the application log through LogMessage, and caught exceptions go to
 * ErrorManager.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using SmartFrame.App.Manager;

namespace SmartFrame.Modules.HW.Helper.Ethernet
{
    public class EthernetCommon
    {
        public class TCPIPListener
        {
            /// <summary>
            /// This field is assigned only in StartListening, so StopListening requires
            /// StartListening to have run first.
            /// </summary>
            TcpListener listener;
            private IPAddress localAddr;
            private Int32 iPort;
            
            /// <summary>
            /// The event is static, so every listener instance shares it. The accept callback sets
            /// it after it has logged and closed a client.
            /// </summary>
            public static ManualResetEvent clientConnected = new ManualResetEvent(false);

            public TCPIPListener()
            {
            }


            /// <summary>
            /// Local IP address of the server. This can also be the 'ANY' address, to accept sockets from any interface.
            /// </summary>
            public IPAddress LocalAddr
            {
                get { return localAddr; }
                set { localAddr = value; }
            }

            /// <summary>
            /// port on which the clients will try to connect.
            /// </summary>
            public Int32 Port
            {
                get { return iPort; }
                set { iPort = value; }
            }
            /// <summary>
            /// Method which calls the .NET 'DNS' class and IPHosEntry class to get the server's IP address 
            /// and set the private IPAddress member variable.
            /// </summary>
            public void SetAddressFromIPHostEntry()
            {
                IPHostEntry host;
                // Resolves the local machine's own host name, not a remote host.
                host = Dns.GetHostEntry(Dns.GetHostName());
                // Takes whichever address the resolver lists first, which can be of either address
                // family.
                localAddr = host.AddressList[0];                
            }
            /// <summary>
            /// Method to start the listener.
            /// </summary>
            public bool StartListening()
            {
                // A new listener is created on each call, so LocalAddr and Port (or
                // SetAddressFromIPHostEntry) must be set beforehand.
                listener = new TcpListener(localAddr, iPort);
                listener.Start();
                LogMessage("Waiting for a connection...",SwitchLevel.Info);
                // Only one accept is started, and the callback does not start another, so each
                // call handles a single client.
                listener.BeginAcceptTcpClient(new AsyncCallback(DoAcceptSocketCallback), listener);
                // Blocks the calling thread until DoAcceptSocketCallback sets the shared event.
                clientConnected.WaitOne();
                return true;
            }
            /// <summary>
            /// Static so it can serve as the AsyncCallback; the listener arrives through AsyncState
            /// as passed at BeginAcceptTcpClient.
            /// </summary>
            public static void DoAcceptSocketCallback(IAsyncResult ar)
            {
                // Get the listener that handles the client request.
                TcpListener listener = (TcpListener)ar.AsyncState;

                // End the operation and get the connected client.
                TcpClient client = listener.EndAcceptTcpClient(ar);

                // Get the stream object for reading and writing
                NetworkStream stream = client.GetStream();

                // Read the data and write it to the log if possible
                if (stream.CanRead)
                {
                    // Reads the data that came back from the host.
                    Byte[] bytes = new Byte[client.ReceiveBufferSize];
                    // A single Read returns whatever has arrived, up to the buffer size, so a
                    // longer message is only partly logged.
                    stream.Read(bytes, 0, client.ReceiveBufferSize);
                    String returnData = Encoding.UTF8.GetString(bytes);
                    LogMessage("This is what the host returned to you: " + returnData,SwitchLevel.Info);
                }
                else
                {
                    LogMessage("You cannot read data from this stream.",SwitchLevel.Info);
                    client.Close();
                    stream.Close();
                    return;
                }
                // Close the connection.
                stream.Close();
                client.Close();
                LogMessage("Client connected completed",SwitchLevel.Info);
                // Releases the WaitOne in StartListening.
                clientConnected.Set();
            }
            /// <summary>
            /// Method to stop listening.
            /// </summary>
            public void StopListening()
            {
                this.listener.Stop();
            }
        }

        public class TCPIPHelper
        {
            #region Constructor
            /// <summary>
            /// Leaves sTcpData at default values (port 0, null address, timeout 0), so the caller
            /// must fill sTcpData before OpenTcp.
            /// </summary>
            public TCPIPHelper()
            {
                // nothing to do
            }

            /// <summary>
            /// iTimeOut is in milliseconds and is used for the connect wait, the socket send and
            /// receive timeouts, and the stream read timeout.
            /// </summary>
            public TCPIPHelper(string strIPv4, int iPort, int iTimeOut)
            {
                this.sTcpData.strIPv4 = strIPv4;
                this.sTcpData.iPort = iPort;
                this.sTcpData.iTimeOut = iTimeOut;
            }
            #endregion

            #region Public Struct Data
            public struct TcpData
            {
                public int iPort;
                public string strIPv4;
                public int iTimeOut;
            }
            #endregion

            #region Variables
            /// <summary>
            /// Created eagerly; the TcpClient property swaps in a new instance whenever this one's
            /// Client socket is null.
            /// </summary>
            TcpClient tcpClient = new TcpClient();
            Socket tcpClientSocket;
            public TcpData sTcpData;
            #endregion

            #region Public methods
            /// <summary>
            /// Every method reaches the client through this property rather than the field, so a
            /// client whose socket is gone is replaced before use.
            /// </summary>
            public TcpClient TcpClient
            {
                get
                {
                    if (tcpClient.Client == null)
                    {
                        tcpClient = new TcpClient();
                    }
                    return tcpClient;
                }
            }

            /// <summary>
            /// Reading TcpClient here first refreshes the tcpClient field if needed, so the cached
            /// socket always follows the current client.
            /// </summary>
            public Socket TcpClientSocket
            {
                get
                {
                    if (tcpClientSocket != TcpClient.Client)
                    {
                        // The socket is cached, and taken again once TcpClient has been replaced.
                        tcpClientSocket = tcpClient.Client;
                    }
                    return tcpClientSocket;
                }
            }
            //Functions
            #region Functions
            public bool OpenTcp()
            {
                // If the client is already connected, nothing is done and the timeouts set by an
                // earlier call stay in place.
                if (!TcpClient.Connected)
                {
                    // An asynchronous connect is used so that waiting on its handle can impose the
                    // iTimeOut limit.
                    IAsyncResult ar = TcpClient.BeginConnect(sTcpData.strIPv4, sTcpData.iPort, null, null);
                    System.Threading.WaitHandle wh = ar.AsyncWaitHandle;
                    try
                    {
                        // With iTimeOut 2000, this waits up to two seconds for the connect to
                        // complete before giving up.
                        if (!ar.AsyncWaitHandle.WaitOne(TimeSpan.FromMilliseconds(sTcpData.iTimeOut), false))
                        {
                            // Closing the client abandons the pending connect; the thrown
                            // TimeoutException is caught below, logged at Info level, and turned
                            // into a false result.
                            TcpClient.Close();
                            throw new TimeoutException();
                        }

                        // EndConnect rethrows any connect failure, such as a refused connection,
                        // into the same catch.
                        TcpClient.EndConnect(ar);
                        // The send and receive timeouts are applied only after a successful
                        // connect.
                        TcpClient.SendTimeout = sTcpData.iTimeOut;
                        TcpClient.ReceiveTimeout = sTcpData.iTimeOut;
                    }
                    catch (Exception ex)
                    {
                        ErrorManager.Instance.HandleException(ex, SwitchLevel.Info);
                        return false;
                    }
                    finally
                    {
                        // Runs on success and on failure, so the wait handle is released in both
                        // cases.
                        wh.Close();
                    }
                }
                return true;
            }

            /// <summary>
            /// Returns true only when a connected client was actually closed. It returns false when
            /// there was nothing to close.
            /// </summary>
            public bool CloseTcp()
            {
                //function to close the TCP connection - to be called at the end of the communication
                try
                {
                    // Connected reports the state as of the last socket operation, not a live
                    // check of the remote end.
                    if (TcpClient.Connected)
                    {
                        TcpClient.Close();
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception e)
                {
                    ErrorManager.Instance.HandleException(e, SwitchLevel.Error);
                    return false;
                }
            }

            /// <summary>
            /// Stops sending and receiving in both directions without releasing the socket, so the
            /// client object stays in place until CloseTcp.
            /// </summary>
            public bool TcpClientSocketShutdown()
            {
                // Shutdown close only one side of close
                try
                {
                    if ((TcpClientSocket != null) && TcpClient.Connected)
                    {
                        TcpClientSocket.Shutdown(SocketShutdown.Both);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception e)
                {
                    ErrorManager.Instance.HandleException(e, SwitchLevel.Error);
                    return false;
                }
            }
            #endregion
            #endregion

            #region Write Function
            /// <summary>
            /// Write function
            /// </summary>
            /// <param name="strData">String to write into buffer</param>
            public bool Write(string strData, bool bUseNewline = true)
            {
                // When not connected, no write is attempted and false is returned.
                if (TcpClient.Connected)
                {
                    try
                    {
                        if(bUseNewline)
                        {
                            // By default a CRLF terminator is appended; pass false to send the
                            // text unchanged.
                            strData += "\r\n";
                        }
                        
                        // Write as ASCII
                        TcpClient.GetStream().Write(System.Text.Encoding.ASCII.GetBytes(strData), 0, strData.Length);
                    }
                    catch (Exception e)
                    {
                        // Any stream failure, including a send timeout, is logged at Error level
                        // and reported as false.
                        ErrorManager.Instance.HandleException(e, SwitchLevel.Error);
                        return false;
                    }

                    return true;
                }
                else
                    return false;
            }
            #endregion

            #region Read Function
            /// <summary>
            /// Read function
            /// </summary>
            public bool Read(ref string strOutput)
            {
                if (TcpClient.Connected)
                {
                    // The buffer matches the client's receive buffer size, so one Read call can
                    // drain whatever the socket currently holds.
                    var myReadBuffer = new Byte[TcpClient.ReceiveBufferSize];
                    var myCompleteMessage = new StringBuilder();
                    Stream nStream;
                    int numberOfBytesRead = 0;
                    try
                    {
                        nStream = TcpClient.GetStream();
                        // Once the timeout expires, Read throws and the catch returns false,
                        // leaving strOutput unchanged.
                        nStream.ReadTimeout = sTcpData.iTimeOut;

                        if (nStream.CanRead)
                        {
                            // Reads repeat only while bytes are already pending, so the message is
                            // taken to end at the first moment nothing is buffered; anything
                            // arriving later is left for the next call.
                            do
                            {
                                // Blocks until at least one byte arrives or the timeout expires; 0
                                // means the remote end closed the connection.
                                numberOfBytesRead = nStream.Read(myReadBuffer, 0, myReadBuffer.Length);
                                // Decoded as ASCII, so bytes above 127 become '?'.
                                myCompleteMessage.AppendFormat("{0}", Encoding.ASCII.GetString(myReadBuffer, 0,
                                numberOfBytesRead));

                                // A full buffer or a large chunk suggests more data is on the way.
                                // For example, with an 8192-byte buffer, a read of 8192 bytes
                                // waits briefly, while a read of 300 bytes does not.
                                if (numberOfBytesRead == myReadBuffer.Length || numberOfBytesRead > 1024)
                                {
                                    DateTime timeout = DateTime.Now.AddMilliseconds(5);
                                    // Busy-waits up to 5 ms for more bytes, so that the loop
                                    // condition below sees them and continues.
                                    while (TcpClient.Available == 0 && timeout > DateTime.Now)
                                    {

                                    }
                                }
                            }
                            while (TcpClient.Available > 0);
                            // strOutput is assigned only on this success path.
                            strOutput = myCompleteMessage.ToString();
                        }
                        else
                        {
                            return false;
                        }
                    }
                    catch (Exception e)
                    {
                        ErrorManager.Instance.HandleException(e, SwitchLevel.Error);
                        return false;
                    }

                    return true;
                }
                else
                    return false;
            }
            /// <summary>
            /// Same read loop as the text overload, but it keeps the raw bytes. Because btData is
            /// an out parameter, it is assigned on every path and is an empty array on any failure.
            /// </summary>
            public bool Read(out byte[] btData)
            {
                var myReadBuffer = new Byte[TcpClient.ReceiveBufferSize];
                Stream nStream;
                int numberOfBytesRead = 0;
                if (TcpClient.Connected)
                {
                    try
                    {
                        nStream = TcpClient.GetStream();
                        nStream.ReadTimeout = sTcpData.iTimeOut;


                        // Collects each chunk in order, so the result is the concatenation of all
                        // reads in this call.
                        MemoryStream ms = new MemoryStream();
                        if (nStream.CanRead)
                        {
                            do
                            {
                                numberOfBytesRead = nStream.Read(myReadBuffer, 0, myReadBuffer.Length);
                                ms.Write(myReadBuffer, 0, numberOfBytesRead);

                                // Same 5 ms grace wait as the text overload, taken after a
                                // full-buffer or large read.
                                if (numberOfBytesRead == myReadBuffer.Length || numberOfBytesRead > 1024)
                                {
                                    DateTime timeout = DateTime.Now.AddMilliseconds(5);
                                    while (TcpClient.Available == 0 && timeout > DateTime.Now)
                                    {

                                    }
                                }
                            }
                            while (TcpClient.Available > 0);
                            btData = ms.ToArray();
                        }
                        else
                        {
                            btData = new byte[0];
                            return false;
                        }

                      
                    }
                    catch (Exception e)
                    {
                        ErrorManager.Instance.HandleException(e, SwitchLevel.Error);
                        btData = new byte[0];
                        return false;
                    }

                    return true;
                }
                // The not-connected case returns an empty array rather than null.
                btData = new byte[0];
                return false;
            }
            /// <summary>
            /// Write function
            /// </summary>
            /// <param name="data">Data to write into buffer</param>
            public bool Write(byte[] data)
            {
                if (TcpClient.Connected)
                {
                    try
                    {
                        // Writes the whole array; a null array throws inside the try and is
                        // reported as false.
                        TcpClient.GetStream().Write(data, 0, data.Length);
                    }
                    catch (Exception e)
                    {
                        ErrorManager.Instance.HandleException(e, SwitchLevel.Error);
                        return false;
                    }

                    return true;
                }
                else
                    return false;
            }

            #region Asyncon
            private static ManualResetEvent receiveDone =
                new ManualResetEvent(false);
            /// <summary>
            /// Static, so it holds the text of the most recent receive from any TCPIPHelper
            /// instance.
            /// </summary>
            private static String response = String.Empty;
            /// <summary>
            /// Returns as soon as the receive has started; the data shows up later in
            /// ReceiveCallback and the response field, not in the return value.
            /// </summary>
            public bool Receive()
            {
                if (TcpClient.Connected)
                {
                    try
                    {
                        // Create the state object.
                        StateObject state = new StateObject();
                        // The socket travels in the state object so that the callback can complete
                        // the receive on the same socket.
                        state.workSocket = this.TcpClientSocket;
                        // Begin receiving the data from the remote device.
                        LogMessage("Waiting for data...",SwitchLevel.Info);
                        // Only one receive of up to 256 bytes is issued, and the callback does not
                        // start another, so only that first chunk is captured.
                        this.TcpClientSocket.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0, new AsyncCallback(ReceiveCallback), state);                        
                    }
                    catch (Exception e)
                    {
                        // Unlike the other methods here, this failure is written to the console
                        // rather than to ErrorManager.
                        Console.WriteLine(e.ToString());                        
                        return false;
                    }

                    return true;
                }
                else
                    return false;
            }
            /// <summary>
            /// Runs on a thread-pool thread after data arrives or the connection closes, in which
            /// case bytesRead is 0 and nothing is appended.
            /// </summary>
            public void ReceiveCallback(IAsyncResult ar)
            {
                try
                {
                    // Retrieve the state object and the client socket 
                    // from the asynchronous state object.
                    StateObject state = (StateObject)ar.AsyncState;
                    
                    // Read data from the remote device.
                    int bytesRead = state.workSocket.EndReceive(ar);

                    // Store the data received so far.
                    state.sb.Append(Encoding.ASCII.GetString(state.buffer, 0, bytesRead));

                    // Each receive uses a fresh StringBuilder, so this replaces the previous
                    // response rather than extending it.
                    response = state.sb.ToString();
                    LogMessage("Data received..." + response,SwitchLevel.Info);
                }
                catch (Exception exc)
                {
                    // Failures inside the callback are only logged at Info level; Receive's caller
                    // is not told.
                    LogMessage(exc.ToString(),SwitchLevel.Info);
                }
            }

            /// <summary>
            /// Per-receive container holding the socket, a 256-byte buffer and the decoded text for
            /// one asynchronous receive.
            /// </summary>
            public class StateObject
            {
                /// <summary>
                /// Client socket.
                /// </summary>
                public Socket workSocket = null;
                /// <summary>
                /// Size of receive buffer.
                /// </summary>
                public const int BufferSize = 256;
                /// <summary>
                /// Receive buffer.
                /// </summary>
                public byte[] buffer = new byte[BufferSize];
                /// <summary>
                /// Received data string.
                /// </summary>
                public StringBuilder sb = new StringBuilder();
            }
            #endregion

            #endregion


        }

        /// <summary>
        /// Sends one ICMP echo with the default timeout. It returns true only on Success; a
        /// PingException yields false, while other exceptions, such as an invalid argument, reach
        /// the caller.
        /// </summary>
        public static bool PingHost(string strNameOrAddress)
        {
        
        bool pingable = false;
        Ping pinger = null;
        
        try
        {
            pinger = new Ping();
            PingReply reply = pinger.Send(strNameOrAddress);
            pingable = reply.Status == IPStatus.Success;    
        }
        catch (PingException)
        {
            // Discard PingExceptions and return false;
        }
        finally
        {
            if (pinger != null)
            {
                // Disposed in finally so the Ping is released even when Send throws.
                pinger.Dispose();
            }
        }

        return pingable;
    }

        public class UDP
        {
            //Attributes
            private UdpClient socket;
            /// <summary>
            /// These defaults are overwritten by the constructor.
            /// </summary>
            private string IPv4 = string.Empty;
            private int port = 10000;
            private int timeOut = 2000; //timeout in Milisec


            #region Public classes
            public UDP(string IPv4, int port, int timeOut)
            {
                // Binds locally to the same port number that OpenUdp later uses as the remote
                // port, so that local port must be free when the object is constructed.
                this.socket = new UdpClient(port);
                this.IPv4 = IPv4;
                this.port = port;
                this.timeOut = timeOut;
            }
            #endregion

            #region Public methods
            /// <summary>
            /// Recreates the client bound to the same port whenever its socket is null.
            /// </summary>
            public UdpClient cSocket
            {
                get
                {
                    if (socket.Client == null)
                    {
                        socket = new UdpClient(this.port);
                    }
                    return socket;
                }
            }

            public bool OpenUdp()
            {
                // Connecting a UDP socket only records the default remote endpoint; no packets are
                // exchanged.
                if (!cSocket.Client.Connected)
                {
                    IAsyncResult ar = cSocket.Client.BeginConnect(this.IPv4, this.port, null, null);
                    System.Threading.WaitHandle wh = ar.AsyncWaitHandle;
                    try
                    {
                        // timeOut is in milliseconds and also becomes the send and receive timeout
                        // below.
                        if (!ar.AsyncWaitHandle.WaitOne(TimeSpan.FromMilliseconds(timeOut), false))
                        {
                            cSocket.Client.Close();
                            throw new TimeoutException();
                        }

                        cSocket.Client.EndConnect(ar);
                        cSocket.Client.SendTimeout = this.timeOut;
                        cSocket.Client.ReceiveTimeout = this.timeOut;
                    }
                    catch (TimeoutException ex)
                    {
                        // Only a timeout is caught and logged at Warning level; other connect
                        // failures propagate to the caller, unlike in OpenTcp.
                        ErrorManager.Instance.HandleException(ex, SwitchLevel.Warning);
                        return false;
                    }
                    finally
                    {
                        wh.Close();
                    }
                }
                return true;
            }
            public bool CloseUdp()
            {
                try
                {
                    // Closes the socket only if it is connected, then closes the UdpClient in
                    // every case.
                    if (this.cSocket.Client.Connected)
                    {
                        this.cSocket.Client.Close();
                    }
                    this.cSocket.Close();
                }
                catch (Exception ex)
                {
                    ErrorManager.Instance.HandleException(ex, SwitchLevel.Warning);
                    return false;
                }

                return true;
            }
            public bool SendData(string strData)
            {
                Byte[] sendBytes
                    = Encoding.ASCII.GetBytes(strData);
                try
                {
                    // Sends to the remote endpoint set by OpenUdp, so OpenUdp must succeed first.
                    this.cSocket.Client.Send(sendBytes);

                }
                catch (Exception ex)
                {
                    ErrorManager.Instance.HandleException(ex, SwitchLevel.Warning);
                    return false;
                }
                return true;
            }

            #region Read functions
            public bool ReadData(ref string strOutput)
            {

                // Only 1024 bytes are provided, which caps how much of one datagram a single call
                // can hold.
                Byte[] result = new Byte[1024];
                try
                {
                    // Blocks for at most the ReceiveTimeout set in OpenUdp; without OpenUdp, no
                    // timeout was set and the wait can last indefinitely.
                    int received = this.cSocket.Client.Receive(result);
                    strOutput = Encoding.ASCII.GetString(result, 0, received);
                }
                catch (Exception ex)
                {
                    // On failure the output is cleared, unlike TCPIPHelper.Read, which leaves it
                    // untouched.
                    strOutput = "";
                    ErrorManager.Instance.HandleException(ex, SwitchLevel.Warning);
                    return false;
                }
                return true;

            }
            #endregion
            #endregion

        }

        /// <summary>
        /// Static so that the static accept callback and the nested classes can all log through the
        /// one log file manager.
        /// </summary>
        public static void LogMessage(string message,SwitchLevel debugLevel)
        {
            LogFileManager.Instance.WriteToLogFile(message, debugLevel);        
        }

    }
}
