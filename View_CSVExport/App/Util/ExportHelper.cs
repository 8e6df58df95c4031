using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SmartFrame.App.Util
{
    /// <summary>
    /// State of a running CSV export: the file the lines go to, the columns chosen when the header
    /// was written, the time base of the lines and the UDP stream of the lines.
    /// </summary>
    public class ExportHelper
    {
        public bool ExportActive { get; set; }

        public bool StreamingEnabled { get; set; }

        public int StreamingPort { get; set; }

        public IPAddress StreamingAddress { get; set; }

        public UDPStreamer UDPStreamer { get; } = new UDPStreamer();

        public bool IncludeHeader { get; set; }

        public bool IncludeSensorNo { get; set; }

        public bool IncludeVideoTime { get; set; }

        public bool MarkEmptyTarget { get; set; }

        public bool ResetCANTime { get; set; }

        public string EmptyEntry { get; set; }

        /// <summary>
        /// Per exported sensor: [0] the empty control columns, [1] the empty target columns.
        /// </summary>
        public Dictionary<string, List<string>> ExportSensors { get; set; }

        public Dictionary<string, int> ExportSensorNumbers { get; set; }

        public List<string> ExportChannels { get; set; } = new List<string>();

        /// <summary>
        /// Name and extension of the file written; the writers lock on it.
        /// </summary>
        public string ExportFile { get; private set; } = string.Empty;

        public StreamWriter StreamWriter { get; set; }

        private long referenceTime = -1;
        private long lastHostTime = -1;

        /// <summary>
        /// The source file's folder and name where the settings give none: "D:\rec\run1.dr2" with
        /// no name and folder gives "D:\rec\run1".
        /// </summary>
        public string CreateNewFileName(string fileName, string folder, string sourceFileName)
        {
            string name = string.IsNullOrEmpty(fileName) ? Path.GetFileNameWithoutExtension(sourceFileName) : fileName;
            string directory = string.IsNullOrEmpty(folder) ? Path.GetDirectoryName(sourceFileName) : folder;
            return Path.Combine(directory, name);
        }

        /// <summary>
        /// The name with the first "_NN" suffix whose file with the extension does not exist yet:
        /// "run" gives "run_01", or "run_02" when run_01.csv is there.
        /// </summary>
        public string IncrementFilenameSuffix(string fileName, string extension)
        {
            int number = 0;
            string newName;
            do
            {
                number++;
                newName = fileName + "_" + number.ToString("D2");
            }
            while (File.Exists(newName + extension));
            return newName;
        }

        /// <summary>
        /// Folder, name (else "CSVExport") and the time of the call, e.g. "Export_20240131_120000".
        /// </summary>
        public string GetFileNameForLiveRecord(string fileName, string folder, string extension)
        {
            string name = Path.Combine(folder, (string.IsNullOrEmpty(fileName) ? "CSVExport" : fileName) + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss"));
            return File.Exists(name + extension) ? IncrementFilenameSuffix(name, extension) : name;
        }

        /// <summary>
        /// Closes the file written so far and opens the new one (name plus extension), emptied.
        /// With ResetCANTime the last line written so far is the new file's time zero.
        /// </summary>
        public void CreateFile(object sender, string fileName, string extension)
        {
            if (StreamWriter != null)
            {
                StreamWriter.Flush();
                StreamWriter.Dispose();
            }
            ExportFile = fileName + extension;
            StreamWriter = new StreamWriter(ExportFile, false);
            referenceTime = lastHostTime;
        }

        /// <summary>
        /// The host time in milliseconds; with ResetCANTime counted from the reference time (the
        /// first line when there is none).
        /// </summary>
        public string GetHostCANTime(long hostTime, long hostTimeFreq)
        {
            lastHostTime = hostTime;
            if (ResetCANTime)
            {
                if (referenceTime < 0)
                {
                    referenceTime = hostTime;
                }
                hostTime -= referenceTime;
            }
            return (hostTime * 1000.0 / hostTimeFreq).ToString("0.###", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Sends text as UDP datagrams.
    /// </summary>
    public class UDPStreamer
    {
        private readonly UdpClient client = new UdpClient();

        public void SendMessage(string message, int port, IPAddress address)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(message);
            client.Send(bytes, bytes.Length, new IPEndPoint(address, port));
        }
    }
}
