/*
 * Central logging entry point, reached through a lazily created singleton. Each entry goes to
 * LogFileOutput, which applies the level filter, and is also raised through NewLogEntry for live
 * viewers. The viewers receive every entry regardless of level. A named pipe server, started in
 * the constructor, lets other processes send lines. Each line is parsed with the LogEntry macro
 * syntax and handled like a local entry.
 */
using System;
using System.IO.Pipes;
using System.IO;
using System.Threading;
using System.Resources;


// ReSharper disable once CheckNamespace
namespace SmartFrame.App.Manager
{
    public class LogManager
    {
        public const string LogPipeName = "SmartFrameworkLog";

        public LogManager()
        {
            try
            {
                // The pipe is inbound only, allows up to five server instances and uses message
                // mode. If creation fails, the exception is swallowed and logging continues
                // without the pipe.
                PipeServer = new NamedPipeServerStream(LogPipeName, PipeDirection.In, 5, PipeTransmissionMode.Message);
                // Runs the listener loop on a thread-pool thread so the constructor returns at
                // once. The empty callback ignores its completion.
                new Action<NamedPipeServerStream>(pipeListener).BeginInvoke(PipeServer, a => { }, null);
            }
            catch
            { }

        }

        public void WriteAcknowledgeLine(bool withDriveInfo)
        {
            LogFileOutput.WriteAcknowledgeLine(withDriveInfo);
            // The line is built a second time for the event, so its memory figures can differ
            // slightly from the written line.
            NewLogEntry?.Invoke(this, new LogEntry(SwitchLevel.Off, DateTime.Now, LogFileOutput.GetAcknowledgeLine(withDriveInfo)) { ForceOutput = true});
        }

        public static LogManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new LogManager();
                }
                return instance;
            }
        }

        private NamedPipeServerStream PipeServer;

        private static LogManager instance;

        public void AddLogEntry(LogEntry entry)
        {
            try
            {
                LogFileOutput.AddLogEntry(entry);
                NewLogEntry?.Invoke(this, entry);
            }
            catch
            { }
        }

        public void AddLogEntry(string message, SwitchLevel switchLevel, DateTime? time = null, bool forceWriting = false)
        {
            try
            {
                LogFileOutput.AddLogEntry(message, switchLevel, time, forceWriting);
                // The event gets DateTime.Now as its timestamp even when a time is passed, and it
                // fires even if the file filter dropped the entry.
                NewLogEntry?.Invoke(this, new LogEntry(switchLevel, DateTime.Now, message) { ForceOutput = forceWriting });
            }
            catch
            { }
        }

        public void AddLogEntry(SwitchLevel switchLevel, DateTime? time, bool forceWriting, string info, ResourceManager rm, string FormatName, params object[] parameter)
        {
            try
            {
                // The text is resolved separately for the file and the view because each channel
                // can use its own culture in OutputLanguageManager. Extra info follows after a
                // blank line.
                string strLogEntry = OutputLanguageManager.GetString(OutputChannel.LogFile, rm, FormatName, parameter);
                if (false == string.IsNullOrWhiteSpace(info))
                {
                    strLogEntry += "  \n\n" + info;
                }
                LogFileOutput.AddLogEntry(strLogEntry, switchLevel, time, forceWriting);

                strLogEntry = OutputLanguageManager.GetString(OutputChannel.LogView, rm, FormatName, parameter);
                if (false == string.IsNullOrWhiteSpace(info))
                {
                    strLogEntry += "  \n\n" + info;
                }
                NewLogEntry?.Invoke(this, new LogEntry(switchLevel, DateTime.Now, strLogEntry) { ForceOutput = forceWriting });
            }
            catch
            { }
        }

        public event EventHandler<ILogEntry> NewLogEntry;

        public static void Log(string message)
        {
            // Without an explicit level, messages log as Verbose and are filtered by CurrentLevel.
            Instance.AddLogEntry(message, SwitchLevel.Verbose);
        }

        public static void Log(string message, SwitchLevel switchLevel)
        {
            Instance.AddLogEntry(message, switchLevel);
        }

        /// <summary>
        /// Level is Verbose and output is not forced, so it is filtered like the message-only Log
        /// overload.
        /// </summary>
        public static void Log(ResourceManager rm, string FormatName, params object[] parameter)
        {
            Instance.AddLogEntry(SwitchLevel.Verbose, null, false, null, rm, FormatName, parameter);
        }

        public static void Log(SwitchLevel switchLevel, ResourceManager rm, string FormatName, params object[] parameter)
        {
            Instance.AddLogEntry(switchLevel, null, false, null, rm, FormatName, parameter);
        }

        /// <summary>
        /// Serves one client at a time. It waits for a connection, turns each non-empty line into a
        /// LogEntry and handles it through AddLogEntry. It yields on empty reads until the client
        /// disconnects. Disconnecting in finally frees the pipe for the next client, even after a
        /// read error.
        /// </summary>
        private void pipeListener(NamedPipeServerStream pipe)
        {
            do
            {
                pipe.WaitForConnection();
                StreamReader reader = new StreamReader(pipe);

                try
                {
                    do
                    {
                        if (!pipe.IsConnected)
                            break;

                        string line = reader.ReadLine();
                        if ((line != null) && (line.Length > 0))
                        {
                            AddLogEntry(new LogEntry(line));
                        }
                        else
                        {
                            Thread.Yield();
                        }
                    } while (true);
                }
                catch
                { }
                finally
                {
                    pipe.Disconnect();
                }
            } while (true);
        }
    }
}
