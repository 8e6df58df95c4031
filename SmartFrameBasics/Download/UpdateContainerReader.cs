/*
 * Opens update containers as tar archives through an external tar process, and picks a container
 * subclass from the meta file inside. Create reads the meta JSON and deserializes it into a typed
 * meta file. It then maps that type to a container class and sets Filename and MetaFile before
 * calling Init, so Init can rely on both. Any failure in this chain yields null rather than an
 * exception. ReadContent extracts the chosen files into a fresh temporary directory, returns their
 * bytes keyed by file name, and deletes that directory afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Text;
using SmartFrame.Basic.Properties;
using System.IO;

namespace SmartFrame.Basic.Download
{
    public abstract class UpdateContainerBase
    {
        /// <summary>
        /// Gets the filename of the Container.
        /// </summary>
        /// <value>
        /// The filename.
        /// </value>
        protected String Filename { get; private set; }
        public UpdateMetaFile MetaFile { get; private set; }

        /// <summary>
        /// Reads the content of the given files from the container.
        /// </summary>
        /// <param name="fileNames">The file names, if none is given, all files will be read.</param>
        /// <returns></returns>
        public Dictionary<String, Byte[]> ReadContent(params String[] fileNames)
        {
            return ReadFileContent(this.Filename, fileNames);
        }

        /// <summary>
        /// Extracts with tar into a unique temp directory and waits up to UnpackTimeout
        /// milliseconds. Any stderr text is treated as failure. Directory.GetFiles is not
        /// recursive, so only files placed directly in the temp directory are returned.
        /// </summary>
        public static Dictionary<String, Byte[]> ReadFileContent(String containerName, params String[] fileNames)
        {
            var content = new Dictionary<String, Byte[]>();
            var unpackDir = String.Empty;
            try
            {
                unpackDir = Basic.DirUtil.CreateUniqueTempDirectory();
                using (var proc = new Process())
                {
                    String filesToUnpack = "*";
                    // With no names, all members are extracted. With names, "--" ends tar's option
                    // parsing, so names starting with "-" are taken as member names.
                    if (fileNames != null && fileNames.Any())
                        filesToUnpack = "-- " + String.Join(" ", fileNames.Select(QuoteArgument));

                    // Any quotes already around the container path are stripped before re-quoting,
                    // so the path is not double-quoted.
                    var quotedContainer = "\"" + containerName?.Trim('"') + "\"";
                    var quotedUnpackDir = "\"" + unpackDir + "\"";
                    proc.StartInfo = new ProcessStartInfo("tar", $"-xf { quotedContainer } -C { quotedUnpackDir } { filesToUnpack }")
                    {
                        CreateNoWindow = true,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        UseShellExecute = false
                    };

                    proc.Start();
                    // WaitForExit returns after the timeout even if tar is still running.
                    // HasExited then decides whether to kill it and throw.
                    proc.WaitForExit(UpdateMetaFile.UnpackTimeout);
                    if (!proc.HasExited)
                    {
                        proc.Kill();
                        throw new TimeoutException(String.Format(Resources.err_TimeOutExtractingFiles, UpdateMetaFile.UnpackTimeout));
                    }

                    string strErrorOutput = proc.StandardError.ReadToEnd();

                    if (!String.IsNullOrEmpty(strErrorOutput))
                    {
                        throw new InvalidOperationException(String.Format(Resources.err_ErrorExtractingFiles, strErrorOutput));
                    }
                }

                foreach (var curFile in Directory.GetFiles(unpackDir))
                {
                    if (!Directory.Exists(curFile))
                        content[Path.GetFileName(curFile)] = File.ReadAllBytes(curFile);
                }
            }
            finally
            {
                // Runs even when extraction throws, so the temp directory is also removed after a
                // timeout or a tar error. The empty check skips deletion if the directory was
                // never created.
                if (!String.IsNullOrEmpty(unpackDir) && Directory.Exists(unpackDir))
                    Directory.Delete(unpackDir, true);
            }
            return content;
        }

        /// <summary>
        /// Quotes one argument for Windows-style command-line parsing. Backslashes are doubled only
        /// before a quote or before the closing quote, and each embedded quote gets one extra
        /// backslash. Example: ab followed by one backslash becomes "ab" with two backslashes
        /// before the closing quote.
        /// </summary>
        private static String QuoteArgument(String arg)
        {
            var sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (var c in arg ?? String.Empty)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                sb.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                sb.Append(c);
            }
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        /// <summary>
        /// A catch-all wraps the whole chain, so an unreadable archive, a missing meta.json, bad
        /// JSON or an unknown type all return null. UpdateContainerFile tests Container for null.
        /// </summary>
        public static UpdateContainerBase Create(String filename)
        {
            try
            {
                var metaFile = UpdateMetaFile.Create(UpdateMetaFile.ReadJSON(filename));
                var container = Create(metaFile);
                if (container != null)
                {
                    container.Filename = filename;
                    container.MetaFile = metaFile;
                    container.Init();
                }

                return container;
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Matches the exact runtime type, so a subclass of one of these meta files gives null, as
        /// does a null meta file.
        /// </summary>
        private static UpdateContainerBase Create(UpdateMetaFile metaFile)
        {
            Type ut = metaFile?.GetType();
            if (typeof(TDAXMetaFile).Equals(ut))
            {
                return new UpdateContainerTDAX();
            }
            if (typeof(COMHubMetaFile).Equals(ut))
            {
                return new UpdateContainerCOMHUB();
            }
            if (typeof(TRUGRDStreamMetaFile).Equals(ut))
            {
                return new UpdateContainerTRUGRDStream();
            }
            return null;
        }

        protected abstract Boolean Init();
    }

    public class UpdateContainerTDAX : UpdateContainerBase
    {
        private Lazy<Byte[]> hash;
        public Byte[] Hash { get => hash.Value;}
        protected override bool Init()
        {
            // The MD5 of the whole container file is computed only on the first read of Hash,
            // using the Filename set before Init.
            hash = new Lazy<Byte[]>(() => { return HashUtils.CalcHashMD5(Filename); }, false);
            return true;
        }
    }

    public class UpdateContainerCOMHUB : UpdateContainerBase
    {
        protected override bool Init()
        {
            return true;
        }
    }

    public class UpdateContainerTRUGRDStream : UpdateContainerBase
    {
        protected override bool Init()
        {
            return true;
        }
    }
}
