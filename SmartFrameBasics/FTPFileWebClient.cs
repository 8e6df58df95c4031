/*
 * Adds FTP operations to FileWebClient: listing, deleting files, creating and removing folders,
 * and probing the server. Each operation sends one request through the base class's GetResponse
 * with the matching FTP method and maps the outcome to a FileWebClientResult instead of throwing;
 * a null response is reported as SERVER_NOT_RESPONDING. Paths are relative and are appended to
 * BaseUri.AbsoluteUri. RemoveDirectory builds on ListDirectory and DeleteFile to empty a folder
 * before removing it.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Linq;

namespace SmartFrame.Basic
{
    public class FTPFileWebClient : FileWebClient
    {
        public FTPFileWebClient(string baseUri) : base(baseUri)
        { }

        public FTPFileWebClient(Uri baseUri) : base(baseUri)
        {}

        public FTPFileWebClient(Uri baseUri, ICredentials credentials) : base(baseUri, credentials)
        {}
        public FTPFileWebClient(string baseUri, string username, string password) : base(baseUri, username, password)
        { }

        /// <summary>
        /// On success directoryContent holds one name per line of the server's reply; on any
        /// failure it is null. Example: the reply "a.log\r\nsub\r\n" becomes "a.log\rsub\r" after
        /// dropping LF, and splits into "a.log", "sub" and a trailing empty entry that callers must
        /// skip.
        /// </summary>
        public FileWebClientResult ListDirectory(string directoryPath, out List<string> directoryContent)
        {
            directoryContent = null;

            if (directoryPath == null || !Uri.IsWellFormedUriString(directoryPath, UriKind.Relative))
                return FileWebClientResult.INVALID_ARGUMENTS;

            try
            {
                // directoryPath is appended with no separator in between, unlike DeleteFile, so it
                // must continue directly after the base URI text.
                using (FtpWebResponse response = this.GetResponse(new Uri(this.BaseUri.AbsoluteUri + directoryPath), WebRequestMethods.Ftp.ListDirectory) as FtpWebResponse)
                {
                    if (response == null)
                        return FileWebClientResult.SERVER_NOT_RESPONDING;

                    using (Stream stream = response.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            string content = reader.ReadToEnd();
                            content = content.Replace("\n", string.Empty);
                            directoryContent = content.Split('\r').ToList();

                            // sometimes WebRequestMethods.Ftp.ListDirectory returns something like "/Newly/subDir.log", strip it to just "subDir.log"
                            if (directoryPath != string.Empty)
                            {
                                for (int i = 0; i < directoryContent.Count; i++)
                                {
                                    // The text up to the last slash is dropped, so
                                    // "a/b/c.log" keeps "c.log".
                                    if (directoryContent[i].Contains('/'))
                                        directoryContent[i] = directoryContent[i].Remove(0, directoryContent[i].LastIndexOf('/') + 1);
                                }
                            }
                            return FileWebClientResult.OK;
                        }
                    }
                }
            }
            catch
            {}

            directoryContent = null;
            return FileWebClientResult.LIST_DIRECTORY_ERROR;
        }

        /// <summary>
        /// Succeeds only on a CommandOK or FileActionOK reply; any other status, or an exception,
        /// gives DELETE_FILE_ERROR.
        /// </summary>
        public FileWebClientResult DeleteFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || !Uri.IsWellFormedUriString(filePath, UriKind.Relative))
                return FileWebClientResult.INVALID_ARGUMENTS;

            try
            {
                using (FtpWebResponse response = this.GetResponse(new Uri(this.BaseUri.AbsoluteUri + "/" + filePath), WebRequestMethods.Ftp.DeleteFile) as FtpWebResponse)
                {
                    if (response == null)
                        return FileWebClientResult.SERVER_NOT_RESPONDING;

                    if (response.StatusCode == FtpStatusCode.CommandOK || response.StatusCode == FtpStatusCode.FileActionOK)
                        return FileWebClientResult.OK;
                }
            }
            catch
            { }

            return FileWebClientResult.DELETE_FILE_ERROR;
        }

        /// <summary>
        /// With recursive set, the folder is emptied first. Entries are classified only by
        /// Path.HasExtension, so "x.log" is deleted as a file while "sub" is recursed into as a
        /// folder, and empty entries are skipped. Results of the listing and of these child calls
        /// are ignored, so only the final RemoveDirectory reply decides the outcome.
        /// </summary>
        public FileWebClientResult RemoveDirectory(string directoryPath, bool recursive)
        {
            if (string.IsNullOrEmpty(directoryPath) || !Uri.IsWellFormedUriString(directoryPath, UriKind.Relative))
                return FileWebClientResult.INVALID_ARGUMENTS;

            if (recursive)
            {
                //delete all the files and subfolders
                List<string> directoryContent = null;

                this.ListDirectory(directoryPath, out directoryContent);

                if (directoryContent != null)
                {
                    foreach (string fileOrFolder in directoryContent)
                    {
                        if (Path.HasExtension(fileOrFolder))
                            this.DeleteFile(directoryPath + "/" + fileOrFolder);
                        else if (!string.IsNullOrEmpty(fileOrFolder))
                            this.RemoveDirectory(directoryPath + "/" + fileOrFolder, recursive);
                    }
                }
            }

            try
            {
                using (FtpWebResponse response = this.GetResponse(new Uri(this.BaseUri.AbsoluteUri + directoryPath), WebRequestMethods.Ftp.RemoveDirectory) as FtpWebResponse)
                {
                    if (response == null)
                        return FileWebClientResult.SERVER_NOT_RESPONDING;

                    // Only a FileActionOK reply counts as success here.
                    if (response.StatusCode == FtpStatusCode.FileActionOK)
                        return FileWebClientResult.OK;
                }
            }
            catch
            { }

            return FileWebClientResult.REMOVE_DIRECTORY_ERROR;
        }

        public FileWebClientResult MakeDirectory(string directoryPath)
        {
            if (string.IsNullOrEmpty(directoryPath) || !Uri.IsWellFormedUriString(directoryPath, UriKind.Relative))
                return FileWebClientResult.INVALID_ARGUMENTS;

            try
            {
                using (FtpWebResponse response = this.GetResponse(new Uri(this.BaseUri.AbsoluteUri + directoryPath), WebRequestMethods.Ftp.MakeDirectory) as FtpWebResponse)
                {
                    if (response == null)
                        return FileWebClientResult.SERVER_NOT_RESPONDING;

                    // One MakeDirectory request is sent, and only a PathnameCreated reply counts
                    // as success.
                    if (response.StatusCode == FtpStatusCode.PathnameCreated)
                        return FileWebClientResult.OK;
                }
            }
            catch
            { }

            return FileWebClientResult.MAKE_DIRECTORY_ERROR;
        }


        /// <summary>
        /// Polls the server with PrintWorkingDirectory every 100 ms until a request gets any
        /// response or TimeOut milliseconds of TickCount have passed. Each attempt can take longer
        /// than the pause, so with the default 2000 ms there are at most about 20 tries. ERROR is
        /// returned only if something throws outside GetResponse.
        /// </summary>
        public FileWebClientResult CheckServer(long TimeOut = 2000 /*ms*/)
        {
            try
            {
                long time = System.Environment.TickCount + TimeOut;
                while (System.Environment.TickCount < time)
                {
                    {
                        using (FtpWebResponse response = this.GetResponse(BaseUri, WebRequestMethods.Ftp.PrintWorkingDirectory) as FtpWebResponse)
                        {
                            if (response != null)
                                return FileWebClientResult.OK;
                        }
                    }

                    System.Threading.Thread.Sleep(100);
                }

                return FileWebClientResult.SERVER_NOT_RESPONDING;

            }
            catch
            {
            }

            return FileWebClientResult.ERROR;
        }
        #region overrides

        /// <summary>
        /// Adds the ftp scheme requirement to the base check. BaseUri's setter calls this, so
        /// constructing with an http or other non-ftp URI throws ArgumentException.
        /// </summary>
        protected override bool IsValidBaseURI(Uri uri)
        {
            bool validBaseUri = base.IsValidBaseURI(uri);
            if (validBaseUri)
            {
                if (uri.Scheme != Uri.UriSchemeFtp)
                    validBaseUri = false;
            }
            return validBaseUri;
        }

        #endregion
    }
}
