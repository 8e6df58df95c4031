/*
 * Writes log lines to a text file through static members that all share one lazily created
 * instance, which holds the current file name, directory, level filter and two timers. Setting
 * LogFileDir, AuxLogFileDir or LogFileNameSuffixString rebuilds the file name at once, while
 * PrefixMode is only read at the next rebuild. One timer periodically starts a new time-stamped
 * file and the other periodically writes a "software active" line. Entries pass through
 * AddLogEntry, which filters by level, formats with logString and appends via Output. Every file
 * access takes logFileLock, so writes from timer threads and callers are serialized.
 */
using SmartFrame.Basic;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Principal;
using System.Timers;


// ReSharper disable once CheckNamespace
namespace SmartFrame.App.Manager
{
    /// <summary>
    /// Used as a hub for writing log entries to log files.
    /// Instance: holds and sets log file parameters, like current log file and path.
    /// Static methods: interact with log file: write and clear
    /// </summary>
    public class LogFileOutput
    {
        #region publiciclass variables

        /// <summary>
        /// Assigning a full path here skips the directory-selection rules and restarts the new-file
        /// timer. The next timer tick or directory/suffix change replaces it with a generated name.
        /// </summary>
        public static string LogFileName
        {
            get { return Instance.logFileName; }
            set
            {
                Instance.logFileName = value;
                Instance.logFilePath = Path.GetDirectoryName(Instance.logFileName);
                Instance.SetLogFileTimer();
            }
        }

        public static SwitchLevel CurrentLevel
        {
            get { return Instance.currentLevel; }
            set { Instance.currentLevel = value; }
        }

        public static LogFileNameSuffixModes PrefixMode
        {
            get { return Instance.prefixMode; }
            set { Instance.prefixMode = value; }
        }

        /// <summary>
        /// Interval in minutes between "software active" lines. A new value restarts the timer
        /// right away.
        /// </summary>
        public static UInt32 SWActiveAckIntervall
        {
            get { return Instance.swActiveAckIntervall; }
            set
            {
                Instance.swActiveAckIntervall = value;
                Instance.SetSWActiveAckTimer();
            }
        }

        /// <summary>
        /// Interval in hours after which a new log file name is generated. A new value restarts
        /// that timer.
        /// </summary>
        public static UInt32 LogFileIntervall
        {
            get { return Instance.logFileIntervall; }
            set
            {
                Instance.logFileIntervall = value;
                Instance.SetLogFileTimer();
            }
        }

        public static string LogFileDir
        {
            get { return Instance.logFileDir; }
            set
            {
                Instance.logFileDir = value;
                Instance.SetLogFileName();
            }
        }

        public static string AuxLogFileDir
        {
            get { return Instance.auxLogFileDir; }
            set
            {
                Instance.auxLogFileDir = value;
                Instance.SetLogFileName();
            }
        }

        public static string LogFileNameSuffixString
        {
            get { return Instance.logFileNameSuffixString; }
            set
            {
                Instance.logFileNameSuffixString = value;
                Instance.SetLogFileName();
            }
        }

        #endregion


        #region private class variables

        /// <summary>
        /// Guards every read and write of the log file. Output is called while AddLogEntry already
        /// holds it, which works because C# lock can be re-entered by the same thread.
        /// </summary>
        private object logFileLock = new object();
        /// <summary>
        /// Holds the last octet of the first IPv4 address, used as a file name suffix. It stays
        /// empty when the host has no IPv4 address.
        /// </summary>
        private string ipAdressLastByte = string.Empty;
        private string strWindowsUser = string.Empty;

        private UInt32 swActiveAckIntervall = 60;
        private UInt32 logFileIntervall = 60;

        private string logFileDir = String.Empty;
        private string auxLogFileDir = String.Empty;
        private string logFileNameSuffixString = String.Empty;

        #endregion


        #region private class properties

        /// <summary>
        /// Entries below this level are dropped unless forced. With the default Error, Verbose
        /// entries are not written.
        /// </summary>
        private SwitchLevel currentLevel { get; set; } = SwitchLevel.Error;

        #endregion


        #region singleton instance

        private static LogFileOutput instance;
        private static LogFileOutput Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new LogFileOutput();
                }
                return instance;
            }
        }

        #endregion


        #region C'tor and event handlers

        /// <summary>
        /// The timers are only created and wired here. They stay stopped until SWActiveAckIntervall
        /// or LogFileIntervall is assigned.
        /// </summary>
        private LogFileOutput()
        {
            activAcknowledgeTimer = new Timer();
            activAcknowledgeTimer.Elapsed += activAcknowledgeTimer_Elapsed;

            newLogFileTimer = new Timer();
            newLogFileTimer.Elapsed += newLogFileTimer_Elapsed;


            var hostName = System.Net.Dns.GetHostName();
            var ips = System.Net.Dns.GetHostEntry(hostName).AddressList;
            foreach (var ip in ips) 
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    this.ipAdressLastByte = ip.GetAddressBytes()[3].ToString();
                    break;
                }
            }

            // Strips a "DOMAIN\" prefix so only the account name is kept, for example
            // "DOMAIN\name" becomes "name". A name ending in a backslash becomes empty.
            string winUser = WindowsIdentity.GetCurrent().Name;
            int firstSplashIndex = winUser.LastIndexOf('\\');
            if (firstSplashIndex >= 0)
            {
                if (firstSplashIndex + 1 < winUser.Length)
                {
                    winUser = winUser.Substring(firstSplashIndex + 1);
                }
                else
                {
                    winUser = string.Empty;
                }
            }
            this.strWindowsUser = winUser;
        }

        /// <summary>
        /// Rolls over to a new file by regenerating the name with the current time. The old file is
        /// left as it is.
        /// </summary>
        private void newLogFileTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            SetLogFileName();
        }

        private void activAcknowledgeTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            WriteAcknowledgeLine(true);
        }

        #endregion


        #region public static methods

        /// <summary>
        /// Replaces the contents with a single newline rather than deleting the file. Nothing
        /// happens if the file does not exist.
        /// </summary>
        public static void ClearLogFile()
        {
            lock (Instance.logFileLock)
            {
                if (File.Exists(Instance.logFileName))
                    File.WriteAllText(Instance.logFileName, "\n");
            }
        }

        // Support for metering and other debug purposes
        public static string GetAcknowledgeLine(bool withDriveInfo)
        {
            // Working-set figures are divided by 1024 below, so they are reported in kilobytes.
            Process process = System.Diagnostics.Process.GetCurrentProcess();
            var ram_size_value = process.WorkingSet64;
            var max_ram_size_value = process.PeakWorkingSet64;


            string strDriveInfo = String.Empty;
            if (withDriveInfo)
            {
                strDriveInfo = ", Free disk space: ";
                var driveNames = DriveInfo.GetDrives();
                foreach (var d in driveNames)
                {
                    if (d.IsReady == true)
                    {
                        // Free space is shown in gigabytes with two decimals and a dot separator
                        // regardless of culture. For example, 5368709120 bytes gives "5.00 GB".
                        // Every ready drive is followed by ", ", including the last.
                        strDriveInfo += $@"{d.Name} { (d.AvailableFreeSpace / (1024.0 * 1024 * 1024)).ToString("F2", CultureInfo.InvariantCulture) } GB, ";
                    }
                }
            }

            return $"Software active, RAM using: { (ram_size_value / 1024) }, Max RAM using: { (max_ram_size_value / 1024) }{ strDriveInfo }";
        }

        public static void WriteAcknowledgeLine(bool withDriveInfo)
        {
            // Uses level Off with forced output, so the line is written whatever CurrentLevel is.
            AddLogEntry(GetAcknowledgeLine(withDriveInfo), SwitchLevel.Off, null, true);
        }

        public static void AddLogEntry(LogEntry entry)
        {
            AddLogEntry(entry.Message, entry.Level, entry.Timestamp, entry.ForceOutput);
        }

        public static void AddLogEntry(string message, SwitchLevel switchLevel, DateTime? time = null, bool forceWriting = false)
        {
            try
            {
                lock (Instance.logFileLock)
                {
                    // The level check and the write happen under one lock, so CurrentLevel cannot
                    // change between them. Any exception, including one from formatting, is
                    // swallowed and the entry is lost.
                    if (switchLevel >= CurrentLevel || forceWriting)
                    {
                        Output(logString(message, switchLevel, time));
                    }
                }
            }
            catch
            { }
        }

        private static string logString(string message, SwitchLevel switchLevel, DateTime? time = null)
        {
            var time_ = time ?? DateTime.Now;
            // Milliseconds are zero-padded to three digits, for example 7 becomes "007". The time
            // part follows the current culture's long time format.
            string strTime = time_.ToLongTimeString() + "." + time_.Millisecond.ToString().PadLeft(3, '0');
            string strHead = string.Format("{0}, {1}", ErrorManager.GetCaption(switchLevel), strTime);
            var sb = new System.Text.StringBuilder(strHead);
            if (false == string.IsNullOrWhiteSpace(message))
            {
                // Splits on every common line-ending style, so mixed endings in one message each
                // start a new output line.
                var messageLines = message.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
                sb.Append(", " + messageLines[0]);
                if (messageLines.Length > 1)
                {
                    // Continuation lines are indented by the head length plus two for the ", "
                    // separator, so they align under the first message line. For example, a
                    // 19-character head gives 21 spaces.
                    strHead = string.Empty.PadLeft(strHead.Length + 2);
                    for (int i = 1; i < messageLines.Length; i++)
                    {
                        sb.Append(Environment.NewLine + strHead + messageLines[i]);
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Unlike logString, this has no level caption and puts the message on one line. A null
        /// message gives just the time and ", ".
        /// </summary>
        public static string LogString(string message, DateTime? time = null)
        {
            var time_ = time ?? DateTime.Now;
            string strTime = time_.ToLongTimeString() + "." + time_.Millisecond.ToString().PadLeft(3, '0');
            return $"{strTime}, {message ?? string.Empty}";
        }

        public static void Output(string messageLine)
        {
            try
            {
                lock (Instance.logFileLock)
                {
                    // A missing directory and file are created here, so the first write after a
                    // rollover or path change creates the new file with a leading newline.
                    if (!File.Exists(Instance.logFileName))
                    {
                        // When log file doesn't exist => create
                        if (!Directory.Exists(Instance.logFilePath))
                            Directory.CreateDirectory(Instance.logFilePath);
                        File.WriteAllText(Instance.logFileName, "\n");
                    }

                    // The file is opened and closed for each line, so other processes can read or
                    // move it between writes.
                    using (StreamWriter w = File.AppendText(Instance.logFileName))
                    {
                        w.WriteLine(messageLine);
                        w.Flush();
                        w.Close();
                    }
                }
            }
            catch
            { }
        }

        #endregion


        #region private instance methods

        /// <summary>
        /// Tries the main directory, then the auxiliary one, each only when set and accepted by
        /// DirUtil.CheckIfDriveIsOKForRecord. Otherwise it falls back to a LogFiles folder beside
        /// the executing assembly. The result always ends in a backslash.
        /// </summary>
        private string GetDefLogFilePath()
        {
            if (!string.IsNullOrWhiteSpace(logFileDir) && DirUtil.CheckIfDriveIsOKForRecord(logFileDir, 50))
            {
                return logFileDir + @"\";
            }
            if (!string.IsNullOrWhiteSpace(auxLogFileDir) && DirUtil.CheckIfDriveIsOKForRecord(AuxLogFileDir, 50))
            {
                return AuxLogFileDir + @"\";
            }
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\LogFiles\";
        }

        private void SetLogFileName()
        {
            logFilePath = GetDefLogFilePath();
            // The name is "Log_" plus date and time, then an optional suffix, then ".txt". For
            // example, IPAddress mode with last octet 23 gives "Log_<yyyyMMdd>_<time>_IP23.txt".
            // Mode None matches no case and adds no suffix.
            logFileName = logFilePath + GetLogFilenameCurrentTime();
            switch (PrefixMode)
            {
                case LogFileNameSuffixModes.IPAddress:
                    {
                        logFileName = logFileName + "_IP" + ipAdressLastByte;
                        break;
                    }

                case LogFileNameSuffixModes.IPAddressPlusWindowsUser:
                    {
                        // The user name is lowercased only here. The IP part uses the octet cached
                        // at construction.
                        logFileName = logFileName + "_IP" + ipAdressLastByte + "_" + strWindowsUser.ToLower();
                        break;
                    }

                case LogFileNameSuffixModes.UserDefinedString:
                    {
                        logFileName = logFileName + "_" + LogFileNameSuffixString;
                        break;
                    }
            }

            logFileName += ".txt";
        }

        private void SetLogFileTimer()
        {
            if (logFileIntervall > 0)
            {
                newLogFileTimer.Enabled = false;
                // Hours are converted to milliseconds, so 60 becomes 216,000,000 ms. A zero
                // interval leaves the timer's current state unchanged.
                newLogFileTimer.Interval = logFileIntervall * 60 * 60 * 1000;
                newLogFileTimer.Enabled = true;
            }
        }

        private void SetSWActiveAckTimer()
        {
            if (swActiveAckIntervall > 0)
            {
                activAcknowledgeTimer.Enabled = false;
                // Minutes are converted to milliseconds, so the default 60 becomes 3,600,000 ms.
                // Disabling before changing Interval restarts the countdown from now.
                activAcknowledgeTimer.Interval = swActiveAckIntervall * 60 * 1000;
                activAcknowledgeTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Maps setting names to the same refresh each public setter performs: timer intervals
        /// restart their timer, and path or suffix settings rebuild the file name.
        /// </summary>
        private void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SWActiveAckIntervall":
                    {
                        SetSWActiveAckTimer();
                        break;
                    }

                case "LogFileIntervall":
                    {
                        SetLogFileTimer();
                        break;
                    }

                case "LogFileDir":
                case "AuxLogFileDir":
                case "LogFileNameSuffixString":
                case "PrefixMode":
                    {
                        SetLogFileName();
                        break;
                    }

                default:
                    break;
            }
        }

        #endregion


        #region further static methods

        public enum LogFileNameSuffixModes
        {
            None,
            UserDefinedString,
            IPAddress,
            IPAddressPlusWindowsUser,
        }


        public static string GetLogFilenameCurrentTime()
        {
            return GetLogFilenameCurrentTime("Log");
        }

        public static string GetLogFilenameCurrentTime(string prefix)
        {
            // The time part comes from the current culture's short time format with colons
            // removed. For example, "09:30" becomes "0930" and "9:30 AM" becomes "930 AM", so the
            // space stays in the name.
            return prefix + "_" + 
                DateTime.Now.Year.ToString() +
                DateTime.Now.Month.ToString("D2") +
                DateTime.Now.Day.ToString("D2") +
                "_" + DateTime.Now.ToShortTimeString().Replace(":", null);
        }

        public static string GetLogFilenameCurrentTime(string prefix, string extension)
        {
            return GetLogFilenameCurrentTime(prefix) + "." + extension;
        }

        private Timer activAcknowledgeTimer;
        private Timer newLogFileTimer;

        private string logFileName;
        private string logFilePath;
        private LogFileNameSuffixModes prefixMode;

        #endregion
    }
}
