using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Threading;
using SmartFrame.App.Manager;
using SmartFrame.Basic;

namespace SmartFrame.Modules.HW.Helper.RS232
{
    public abstract class RS232Instrument
    {
        //#################################################################################
        //variables
        #region Variables
        private SerialPort serialPort = new System.IO.Ports.SerialPort();
        private SimulationSerialPort simuSerialPort = new SimulationSerialPort();
        protected bool simulate;
        protected SerialPortSettings settings = new SerialPortSettings();
        private string lastErrorString = "";

        // List of identified options - has to be assigned from classes derived 
        protected List<string> identityList = new List<string>();
        protected List<string> optionsList = new List<string>();
        protected string strIdentity = "Not Assigned";         //passed value
        protected string strManufacturer = "Not Assigned";     //calculated because of identity
        protected string strModel = "Not Assigned";            //calculated because of identity
        private uint pattern;
        private char[] answerChars = new char[256];
        #endregion

        #region Public Properties
        public string Identity
        {
            get { return strIdentity; }
        }

        public string Manufacturer
        {
            get { return strManufacturer; }
        }

        public string Model
        {
            get { return strModel; }
        }

        protected void ProcessIdentity(string strIdentityToProcess, char delimiters)
        {
            //take identity String as input and split it into the item as described
            strIdentity = strIdentityToProcess;
            //clear Lists of old items
            identityList.Clear();
            //split up into identityList
            identityList.AddRange(Identity.Split(delimiters));
            //extract manufacturer if present
            if (identityList.Count > 0)
            {
                // Manufacturer and model keep their previous values when the identity string holds
                // too few fields.
                strManufacturer = identityList[0];
            }
            //extract model if present
            if (identityList.Count > 1)
            {
                strModel = identityList[1];
            }
            //extract options if existing
            if (identityList.Count > 2)
            {
                // Every field after the model is treated as an option. For example, "A,B,C,D"
                // gives the options C and D.
                for (int it = 2; it <= identityList.Count - 1; it++)
                {
                    optionsList.Add(identityList[it]);
                }
            }
        }

        public bool BPortOpen
        {
            get { return serialPort.IsOpen; }
        }

        protected SerialPortSettings SerialPortSettings
        {
            get { return settings; }
        }

        public bool SimulationActive
        {
            get { return simulate; }
            set { simulate = value; }
        }

        public string ErrorString
        {
            get { return lastErrorString; }
        }
        public void ResetLastErrorString()
        { lastErrorString = ""; }

        public string SimulationBufferString
        {
            get
            {
                if (simulate)
                {
                    return simuSerialPort.InputBufferString;
                }
                else
                {
                    return "Simulation not active!";
                }
            }
            set
            {
                if (simulate)
                {
                    simuSerialPort.InputBufferString = value;
                }
            }
        }
        #endregion

        #region Internal Properties
        protected bool IsOpen
        {
            get
            {
                if (simulate)
                    return simuSerialPort.IsOpen;
                else
                    return serialPort.IsOpen;
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public RS232Instrument(bool simulate)
        {
            this.simulate = simulate;
        }
        #endregion

        #region Serial Port functions
        /// <summary>
        /// Close the port. If no port is open no error is generated.
        /// </summary>
        protected void ClosePort()
        {
            // close the port without regarding errors
            if (simulate)
            {
                simuSerialPort.Close();
            }
            else
            {
                serialPort.Close();
            }
        }

        /// <summary>
        /// Open the defined port. To close it first ClosePort is called.
        /// </summary>
        protected void OpenPort()
        {
            // Closing first lets the port settings below be changed, because SerialPort refuses
            // some of them (the read buffer size among them) while it is open. This also makes
            // OpenPort usable for a reopen.
            ClosePort();
            // The hardware port is configured even in simulation mode, so these settings must hold
            // valid values whichever mode is active.
            serialPort.PortName = settings.PortName;
            serialPort.BaudRate = settings.BaudRate;
            serialPort.Parity = settings.Parity;
            serialPort.DataBits = settings.DataBits;
            serialPort.StopBits = settings.StopBits;
            serialPort.Handshake = settings.Handshake;
            serialPort.ReadBufferSize = 65536;
            serialPort.DtrEnable = settings.DtrEnable;
            serialPort.RtsEnable = settings.RtsEnable;
            serialPort.ReadTimeout = settings.ReadTimeOutValue;
            serialPort.WriteTimeout = settings.WriteTimeOutValue;
            if (simulate)
            {
                simuSerialPort.Open();
            }
            else
            {
                serialPort.Open();
            }
        }

        /// <summary>
        /// Reads a line from the port. If the line cannot be read an error message
        /// is stored and false is returned.
        /// </summary>
        public bool ReadLine(ref string strData)
        {
            try
            {
                // no simulation support (not in use yet)

                //read port answer and set in passed string
                strData = serialPort.ReadLine();
            }
            catch (Exception ex)
            {
                lastErrorString = "Error reading data!\n" + ex.Message;
                return false;
            }
            return true;
        }

        public bool ReadLinePowerSupply(ref string strData)
        {
            try
            {
                // no simulation support (not in use yet)

                //read port answer and set in passed string
                strData = serialPort.ReadLine();
            }
            catch (Exception ex)
            {
                // The retry is made only on a timeout with nothing read. An exception from this
                // second ReadLine is caught and reported as a failure.
                if(strData == string.Empty && (ex is TimeoutException))
                {
                    try
                    {
                        strData = serialPort.ReadLine();
                    }
                    catch
                    {
                    }
                    if (strData != string.Empty)
                        return true;
                }
                lastErrorString = "Error reading data!\n" + ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads string with stopChars, maxBytes and timeoutValue. If string cannot be read an error message
        /// is generated and returned false
        /// </summary>
        /// <param name="data"> Data received are stored in this string</param>
        /// <param name="stopChars">Array of the StopChars that tell the system that the string is finished</param>
        /// <param name="maxBytes">Number of Chars to be read maximum</param>
        /// <param name="timeoutValue">Timeout value in milliseconds</param>
        protected bool ReadStringOrg(ref string data, char[] stopChars, int maxBytes, int timeoutValue)
        {
            // call general function for reading and reverse arguments
            int addedChars = 0;

            // answerChars is a shared 256-char buffer, so maxBytes must not exceed 256. The result
            // is copied into a new string before the buffer is reused.
            if (!ReadStringOrg(answerChars, stopChars, maxBytes, timeoutValue, ref addedChars))
            {
                return false;
            }
            data = new string(answerChars, 0, addedChars);
            return true;
        }

        /// <summary>
        /// Reads a char array with stopChars, maxBytes and timeoutValue. If string cannot be read an error message is generated and returned false      
        /// </summary>
        /// <param name="data"> Data received are stored in this array</param>
        /// <param name="stopChars">Array of the StopChars that tell the system that the string is finished</param>
        /// <param name="maxBytes">Number of Chars to be read maximum</param>
        /// <param name="timeoutValue">Timeout value in milliseconds</param>
        /// <param name="addedChars">number of chars read</param>
        protected bool ReadStringOrg(char[] data, char[] stopChars, int maxBytes, int timeoutValue, ref int addedChars)
        {
            // The deadline is computed from Environment.TickCount once, before the loop. The whole
            // string must arrive within timeoutValue ms, not each character.
            serialPort.ReadTimeout = timeoutValue;
            int timeoutTime = Environment.TickCount + timeoutValue;
            bool wait = true;

            addedChars = 0;
            int retbytes = 0;

            try
            {
                while (!ThreadUtils.TimeoutReached(timeoutTime) && wait)
                {
                    if (simulate)
                    {
                        // One char is read per pass so each one can be tested against the stop
                        // chars as it arrives. It is written straight into data at the current
                        // count.
                        retbytes = simuSerialPort.Read(data, addedChars, 1);
                    }
                    else
                    {
                        retbytes = serialPort.Read(data, addedChars, 1);
                    }

                    if (retbytes != 1)
                    {
                        lastErrorString = "ReadStringOrg(), number of retbytes was " + retbytes.ToString() +
                                ", expected 1, number of added chars until error: " + addedChars.ToString() + " chars: ";

                        for (int charIt = 0; charIt < addedChars; charIt++)
                        {
                            lastErrorString += data[charIt].ToString();
                        }

                        return false;
                    }
                    bool stopCharReached = false;
                    for (int stopCharsIt = 0; stopCharsIt < stopChars.Length; stopCharsIt++)
                    {
                        if (data[addedChars] == stopChars[stopCharsIt])
                        {
                            stopCharReached = true;
                            break;
                        }
                    }
                    // The stop char is kept in the result. With maxBytes = 5 and no stop char,
                    // reading ends after the fifth char, so at most maxBytes chars are returned.
                    if (stopCharReached || addedChars >= maxBytes - 1)
                    {
                        addedChars++;
                        return (true);
                    }
                    addedChars++;
                }
            }
            catch (Exception ex)
            {
                lastErrorString = "Error reading data!\n" + ex.Message;
                return false;
            }
            // Reached only when the deadline passes without a stop char or the length limit. Chars
            // already read are left in data, but the call reports failure.
            return (false);
        }

        protected bool ReadString(ref string data, char[] stopChars, int maxBytes, int timeoutValue)
        {
            // call general function for reading and reverse arguments
            int addedChars = 0;

            // Same shared buffer as ReadStringOrg, so the 256-char limit applies here as well.
            if (!ReadString(answerChars, stopChars, maxBytes, timeoutValue, ref addedChars))
            {
                return false;
            }
            // A successful read always adds at least one char, so the empty branch only guards the
            // copy.
            if (addedChars > 0)
            {
                data = new string(answerChars, 0, addedChars);
            }
            else
            {
                data = string.Empty;
            }

            return true;
        }

        protected bool ReadString(char[] data, char[] stopChars, int maxBytes, int timeoutValue, ref int addedChars)
        {
            serialPort.ReadTimeout = timeoutValue;
            int timeoutTime = Environment.TickCount + timeoutValue;
            bool wait = true;

            addedChars = 0;
            int retbytes = 0;
            byte[] toRead = new byte[300];

            // Unlike ReadStringOrg, this returns false at once when nothing is pending, rather
            // than waiting for the timeout. The check applies to the hardware port only.
            if (!simulate && this.serialPort.BytesToRead == 0)
            {
                return false;
            }

            try
            {
                while (!ThreadUtils.TimeoutReached(timeoutTime) && wait)
                {
                    if (simulate)
                    {
                        retbytes = simuSerialPort.Read(data, addedChars, 1);
                    }
                    else
                    {
                        // toRead is indexed by the running count, so reads are also limited by its
                        // 300-byte size. Each byte becomes one char with no encoding, so byte
                        // values map directly to char codes.
                        retbytes = serialPort.Read(toRead, addedChars, 1);
                        data[addedChars] = System.Convert.ToChar(toRead[addedChars]);
                    }

                    if (retbytes != 1)
                    {
                        // No error text is stored on this path, so ErrorString may still hold an
                        // older message.
                        return false;
                    }
                    bool stopCharReached = false;
                    for (int stopCharsIt = 0; stopCharsIt < stopChars.Length; stopCharsIt++)
                    {
                        if (data[addedChars] == stopChars[stopCharsIt])
                        {
                            stopCharReached = true;
                            break;
                        }
                    }
                    if (stopCharReached || addedChars >= maxBytes - 1)
                    {
                        addedChars++;
                        return (true);
                    }
                    addedChars++;
                }
            }
            catch (Exception ex)
            {
                lastErrorString = "Error reading data!\n" + ex.Message;
                return false;
            }
            return (false);
        }

        /// <summary>
        /// Bytes before the start sequence go to unusedBytes, the payload goes to data, and neither
        /// sequence is stored. The method returns true only once the whole end sequence has been
        /// matched.
        /// </summary>
        protected bool ReadBytes(ref List<byte> data, int timeoutValue, byte[] startSequence, byte[] endSequence, out List<byte> unusedBytes)
        {
            serialPort.ReadTimeout = timeoutValue;
            int timeoutTime = Environment.TickCount + timeoutValue;
            bool wait = true;

            byte[] toReadStartBytes = new byte[startSequence.Length];
            byte[] toReadEndBytes = new byte[endSequence.Length];
            unusedBytes = new List<byte>();
            int startIndexCounter = 0;
            int stopIndexCounter = 0;
            int readBytes = this.serialPort.BytesToRead;

            try
            {
                // When nothing is pending, the call sleeps 2 ms and returns false, so callers poll
                // it repeatedly.
                if(readBytes > 0)
                {
                    while (!ThreadUtils.TimeoutReached(timeoutTime) && wait)
                    {
                        if (startIndexCounter < toReadStartBytes.Length)
                        {
                            this.serialPort.Read(toReadStartBytes, startIndexCounter, 1);
                            
                            if (toReadStartBytes[startIndexCounter] == startSequence[startIndexCounter])
                            {
                                startIndexCounter += 1;
                            }
                            else
                            {
                                wait = true;
                                startIndexCounter = ShiftToPrefix(toReadStartBytes, startIndexCounter + 1, startSequence, unusedBytes);
                            }
                        }
                        else if (stopIndexCounter < toReadEndBytes.Length)
                        {
                            this.serialPort.Read(toReadEndBytes, stopIndexCounter, 1);
                            // This loop tracks a partial match of the end sequence. For example,
                            // with end {0x0D, 0x0A}, a 0x0D followed by 0x41 is not a terminator,
                            // so the held bytes are moved into data as payload and matching
                            // restarts from the first position.
                            while (true)
                            {
                                if (toReadEndBytes[stopIndexCounter] == endSequence[stopIndexCounter])
                                {
                                    stopIndexCounter += 1;
                                    break;
                                }
                                else if (stopIndexCounter == 0)
                                {
                                    data.Add(toReadEndBytes[stopIndexCounter]);
                                    break;
                                }
                                else
                                {
                                    stopIndexCounter = ShiftToPrefix(toReadEndBytes, stopIndexCounter + 1, endSequence, data);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            break;
                        }
                        
                    }
                }
                else
                {
                    Thread.Sleep(2);
                }
            }
            catch (Exception ex)
            {
                lastErrorString = "Error reading data!\n" + ex.Message;
                return false;
            }
            // On timeout the partial frame stays in data, but false is returned.
            return (toReadEndBytes.Length == stopIndexCounter);
        }

        /// <summary>
        /// Moves leading held bytes to target until the remaining held bytes form a prefix of
        /// sequence. Returns the number of bytes still held.
        /// </summary>
        private static int ShiftToPrefix(byte[] buffer, int held, byte[] sequence, List<byte> target)
        {
            while (held > 0)
            {
                bool isPrefix = true;
                for (int i = 0; i < held; i++)
                {
                    if (buffer[i] != sequence[i])
                    {
                        isPrefix = false;
                        break;
                    }
                }
                if (isPrefix)
                    break;
                target.Add(buffer[0]);
                held--;
                Array.Copy(buffer, 1, buffer, 0, held);
            }
            return held;
        }

        /// <summary>
        /// Frames are detected by shifting every received byte into the uint pattern, which holds
        /// the last four bytes. Start and end markers are therefore compared as 4-byte values, and
        /// the first branch takes priority: while inside a message, every byte that does not
        /// complete the end marker is payload.
        /// </summary>
        protected bool ReadBytes(ref List<byte> data, int timeoutValue, uint ui_startSequence, uint ui_endSequence, uint ui_replyStartSequence, uint ui_replyEndSequence, out List<byte> replyBytes, out List<byte> unusedBytes)
        {
            int timeoutTime = Environment.TickCount + timeoutValue;
            bool wait = true;

            byte[] toReadBytes = new byte[1];
            unusedBytes = new List<byte>();
            replyBytes = new List<byte>();

            bool bInResponse = false;
            bool bInMessage = false;
            bool bAnswerCompletRead = false;

            if (!serialPort.IsOpen)
                return false;

            try
            {
                serialPort.ReadTimeout = timeoutValue;
                while (!ThreadUtils.TimeoutReached(timeoutTime) && wait)
                {
                    if (serialPort.IsOpen && serialPort.BytesToRead > 0)
                    {
                        serialPort.Read(toReadBytes, 0, 1);
                        // pattern is a field, so its content persists across calls. A marker can
                        // be completed by bytes spread over two calls.
                        pattern <<= 8;
                        pattern |= toReadBytes[0];

                        if ((pattern != ui_endSequence) && (bInMessage == true))
                        {
                            data.Add(toReadBytes[0]);
                            wait = true;
                        }
                        else if (pattern != ui_replyEndSequence && bInResponse == true)
                        {
                            replyBytes.Add(toReadBytes[0]);
                            wait = true;
                        }
                        else if (pattern == ui_startSequence)
                        {
                            bInMessage = true;
                            wait = true;
                        }
                        else if (pattern == ui_replyStartSequence)
                        {
                            bInResponse = true;
                            wait = true;
                        }
                        else if (pattern == ui_endSequence && bInMessage == true)
                        {
                            bInMessage = false;
                            //only used data
                            data.RemoveRange(data.Count - (Marshal.SizeOf(ui_endSequence.GetType()) - 1), Marshal.SizeOf(ui_endSequence.GetType()) - 1);
                            wait = false;
                            bAnswerCompletRead = true;
                        }
                        else if (pattern == ui_replyEndSequence && bInResponse == true)
                        {
                            bInResponse = false;
                            //only used data
                            replyBytes.RemoveRange(replyBytes.Count - (Marshal.SizeOf(ui_replyEndSequence.GetType()) - 1), Marshal.SizeOf(ui_replyEndSequence.GetType()) - 1);
                            wait = false;
                            bAnswerCompletRead = true;
                        }
                    }
                    else
                    {
                        // An empty input buffer ends the loop only when no frame is open. Inside a
                        // frame, the method keeps polling every 1 ms until the deadline.
                        if (!bInResponse && !bInMessage)
                            wait = false;
                        else
                            Thread.Sleep(1);
                    }
                }
            }
            catch (Exception ex)
            {
                // The 100 ms pause delays the caller's next attempt after a port error.
                Thread.Sleep(100);//to try to connect again
                lastErrorString = "Error reading data!\n" + ex.Message;
                return false;
            }
            return bAnswerCompletRead;
        }

        /// <summary>
        /// Write the given data at once
        /// </summary>
        protected bool WriteBytes(byte[] data, int dataLen)
        {
            try
            {
                // write only when port is open
                if ((data != null) && (dataLen > 0) && (IsOpen) && (!simulate))
                {
                    // Nothing is sent when the data is null, dataLen is not positive, the port
                    // is closed, or simulation is active, yet the method still returns true.
                    serialPort.Write(data, 0, dataLen);
                }
            }
            catch (Exception ex)
            {
                lastErrorString = "Error writing data!\n" + ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Write the given string at once
        /// </summary>
        protected bool WriteString(char[] data, int length)
        {
            try
            {
                // nothing is written in simulation mode
                if (!simulate)
                {
                    serialPort.Write(data, 0, length);
                }
            }
            catch (Exception ex)
            {
                lastErrorString = "Error writing data!\n" + ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Write the given string at once
        /// </summary>
        protected bool WriteString(string data)
        {
            try
            {
                // nothing is written in simulation mode
                if (!simulate)
                {
                    // SerialPort.Write(string) encodes with the port's Encoding, whose default is
                    // ASCII.
                    serialPort.Write(data);
                }
            }
            catch (Exception ex)
            {
                lastErrorString = "Error writing data!\n" + ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Clears the read buffer of the port
        /// </summary>
        protected void ClearReadBuffer()
        {
            if (simulate)
            {
                simuSerialPort.InputBufferString = "";
            }
            else
            {
                serialPort.DiscardInBuffer();
            }
        }

        /// <summary>
        /// Calculates the Integer value that is contained in the received string.
        /// (Helper Function)
        /// </summary>
        protected int ReadInteger(string strBuffer)
        {
            int value = 0;
            try
            {
                // Line endings and blanks are stripped before parsing. An unparsable or null input
                // returns 0, which cannot be told apart from a real 0.
                value = int.Parse(strBuffer.Replace("\r\n", "").Trim());
            }
            catch
            {
            }
            return value;
        }

        /// <summary>
        /// Calculates the Integer32 value that is contained in the received string.
        /// (Helper Function)
        /// </summary>
        protected int ReadInt32(string strBuffer)
        {
            int value = 0;
            try
            {
                value = int.Parse(strBuffer.Replace("\r\n", "").Trim());
            }
            catch
            {
            }
            return value;
        }
        #endregion
    }
}
