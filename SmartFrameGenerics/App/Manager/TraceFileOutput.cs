/*
 * Appends time-stamped lines to one fixed file. The constructor creates the file and its directory
 * if missing. Each Log call opens the file, appends one line formatted by LogFileOutput.LogString
 * and closes it again.
 */
using System;
using System.IO;
using SmartFrame.Basic;

// ReSharper disable once CheckNamespace
namespace SmartFrame.App.Manager
{
    public class TraceFileOutput
    {
        public String FileName { get; private set; }

        public TraceFileOutput(string filename)
        {
            FileName = filename;
            if (!FileUtil.CheckIfFileExists(filename))
            {
                string directory = Path.GetDirectoryName(filename);
                if (!String.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
                File.Create(filename).Dispose();
            }
        }

        public void Log(string message)
        {
            using (StreamWriter w = new StreamWriter(FileName, true))
            {
                w.WriteLine(LogFileOutput.LogString(message));
            }
        }
    }
}
