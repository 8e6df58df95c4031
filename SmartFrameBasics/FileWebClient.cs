/*
 * Wraps a WebClient bound to one base URI and one set of credentials, and reports each transfer as
 * a FileWebClientResult instead of throwing. Each public transfer first checks its arguments, then
 * whether the client was disposed or is busy with an async call, and only then contacts the
 * server. MyWebClient switches off keep-alive on FTP and HTTP requests. Derived clients reuse
 * GetResponse for single raw requests and override IsValidBaseURI to restrict the scheme.
 */
using System;
using System.IO;
using System.Net;

namespace SmartFrame.Basic
{
    internal class MyWebClient : WebClient
    {
        /// <summary>
        /// KeepAlive is set per request, so each request the wrapper issues closes its connection
        /// afterwards.
        /// </summary>
        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);

            if (request is FtpWebRequest)
                (request as FtpWebRequest).KeepAlive = false;

            if (request is HttpWebRequest)
                (request as HttpWebRequest).KeepAlive = false;

            return request;
        }
    }

    public class FileWebClient : IDisposable
    {
        /// <summary>
        /// Dispose sets this to null; the public methods test for that and return CLIENT_DISPOSED.
        /// </summary>
        public WebClient WebClient { get; private set; }
        protected Uri baseUri;
        private ICredentials credentials;
        /// <summary>
        /// Block size in bytes for FilesAreEqual, the size of one Int64.
        /// </summary>
        private const int BYTES_TO_READ = 8;

        public Uri BaseUri
        {
            get { return baseUri; }
            // Validated through the virtual IsValidBaseURI, so a derived class's rule already
            // applies during construction; the setter also writes BaseAddress, so WebClient must
            // exist first.
            private set
            {
                if (IsValidBaseURI(value))
                {
                    baseUri = value;
                    WebClient.BaseAddress = value.AbsoluteUri;
                }
                else
                {
                    throw new ArgumentException("Invalid BaseURI");
                }
            }
        }

        public ICredentials Credentials
        {
            get { return credentials; }
            // Kept on both this object and WebClient: WebClient uses it for transfers, and
            // GetResponse copies it onto each raw request.
            set
            {
                credentials = value;
                WebClient.Credentials = value;
            }
        }

        /* constructors */
        public FileWebClient(string baseUri) : this(new Uri(baseUri))
        { }

        public FileWebClient(Uri baseUri) : this(baseUri, new NetworkCredential(string.Empty, string.Empty))
        { }

        public FileWebClient(string baseUri, string username, string password) : this(new Uri(baseUri), new NetworkCredential(username, password))
        { }

        public FileWebClient(Uri baseUri, ICredentials credentials)
        {
            // WebClient is created first because the BaseUri and Credentials setters write through
            // to it. An invalid URI throws ArgumentException here; the shorter constructors pass
            // an empty user name and password when none are given.
            this.WebClient = new MyWebClient();
            this.BaseUri = baseUri;
            this.WebClient.BaseAddress = this.BaseUri.AbsoluteUri;
            this.Credentials = credentials;
            this.WebClient.Credentials = credentials;
        }


        /// <summary>
        /// sourcePath is relative and is resolved by WebClient against BaseAddress; targetPath is a
        /// local file. Any failure in the blocking download gives DOWNLOAD_ERROR.
        /// </summary>
        public FileWebClientResult DownloadFile(string sourcePath, string targetPath)
        {
            if (string.IsNullOrEmpty(sourcePath) || string.IsNullOrEmpty(targetPath) || !Uri.IsWellFormedUriString(sourcePath, UriKind.Relative))
                return FileWebClientResult.INVALID_ARGUMENTS;

            if (this.WebClient == null)
                return FileWebClientResult.CLIENT_DISPOSED;

            if (this.WebClient.IsBusy)
                return FileWebClientResult.CLIENT_ISBUSY;

            try
            {
                this.WebClient.DownloadFile(sourcePath, targetPath);
                return FileWebClientResult.OK;
            }
            catch
            { }

            return FileWebClientResult.DOWNLOAD_ERROR;
        }

        /// <summary>
        /// Blocking upload of the local sourcePath to targetPath, which is relative to BaseAddress;
        /// the local file must exist beforehand.
        /// </summary>
        public FileWebClientResult UploadFile(string sourcePath, string targetPath)
        {
            if (string.IsNullOrEmpty(sourcePath) || string.IsNullOrEmpty(targetPath) || !Uri.IsWellFormedUriString(targetPath, UriKind.Relative))
                return FileWebClientResult.INVALID_ARGUMENTS;

            if (this.WebClient == null)
                return FileWebClientResult.CLIENT_DISPOSED;

            if (this.WebClient.IsBusy)
                return FileWebClientResult.CLIENT_ISBUSY;

            if (!File.Exists(sourcePath))
                return FileWebClientResult.UPLOAD_ERROR_FILEDOESNOTEXIST;

            try
            {
                this.WebClient.UploadFile(targetPath, sourcePath);
                return FileWebClientResult.OK;
            }
            catch
            { }

            return FileWebClientResult.UPLOAD_ERRROR;
        }

        public FileWebClientResult UploadFileAsync(string sourcePath, string targetPath)
        {
            if (string.IsNullOrEmpty(sourcePath) || string.IsNullOrEmpty(targetPath) || !Uri.IsWellFormedUriString(targetPath, UriKind.Relative))
                return FileWebClientResult.INVALID_ARGUMENTS;

            if (this.WebClient == null)
                return FileWebClientResult.CLIENT_DISPOSED;

            if (this.WebClient.IsBusy)
                return FileWebClientResult.CLIENT_ISBUSY;

            if (!File.Exists(sourcePath))
                return FileWebClientResult.UPLOAD_ERROR_FILEDOESNOTEXIST;

            try
            {
                // The address is built by joining BaseUri, without its trailing slash, and targetPath
                // with "/" instead of relying on BaseAddress. OK here only means the upload started;
                // completion is reported through the WebClient events.
                this.WebClient.UploadFileAsync(new Uri(this.BaseUri.ToString().TrimEnd('/') + "/" + targetPath), sourcePath);
                return FileWebClientResult.OK;
            }
            catch
            { }

            return FileWebClientResult.UPLOAD_ERRROR;
        }

        /// <summary>
        /// With check set, the uploaded file is downloaded to a temporary file and compared with
        /// the source. A mismatch gives UPLOAD_ERROR_FILESNOTEQUAL. The temporary file is deleted in
        /// every case.
        /// </summary>
        public FileWebClientResult UploadFile(string sourcePath, string targetPath, bool check)
        {
            if (string.IsNullOrEmpty(sourcePath) || string.IsNullOrEmpty(targetPath) || !Uri.IsWellFormedUriString(targetPath, UriKind.Relative))
                return FileWebClientResult.INVALID_ARGUMENTS;

            if (this.WebClient == null)
                return FileWebClientResult.CLIENT_DISPOSED;

            if (this.WebClient.IsBusy)
                return FileWebClientResult.CLIENT_ISBUSY;

            if (!File.Exists(sourcePath))
                return FileWebClientResult.UPLOAD_ERROR_FILEDOESNOTEXIST;

            string tmpFileName = string.Empty;
            FileWebClientResult result = FileWebClientResult.OK;

            try
            {
                // Both steps go through the public overloads, so their checks and result codes
                // pass through unchanged, and a failed upload returns without downloading.
                result = this.UploadFile(sourcePath, targetPath);

                if (result == FileWebClientResult.OK & check)
                {
                    // GetTempFileName creates an empty file that the download overwrites; its name
                    // is kept so finally can delete it.
                    tmpFileName = System.IO.Path.GetTempFileName();
                    result = this.DownloadFile(targetPath, tmpFileName);

                    if (result == FileWebClientResult.OK)
                        result = FilesAreEqual(sourcePath, tmpFileName) ? FileWebClientResult.OK : FileWebClientResult.UPLOAD_ERROR_FILESNOTEQUAL;
                }
                return result;
            }
            catch
            { }
            finally
            {
                if (!string.IsNullOrEmpty(tmpFileName))
                    File.Delete(tmpFileName);
            }

            return FileWebClientResult.UPLOAD_ERRROR;
        }

        /// <summary>
        /// Compares lengths first, then the contents in 8-byte blocks read as Int64 values.
        /// Example: two 20-byte files need ceil(20 / 8) = 3 block comparisons. Any exception, such
        /// as a file that cannot be opened, gives false.
        /// </summary>
        protected bool FilesAreEqual(string filePath1, string filePath2)
        {
            try
            {
                using (FileStream fs1 = new FileStream(filePath1, FileMode.Open, FileAccess.Read))
                {
                    using (FileStream fs2 = new FileStream(filePath2, FileMode.Open, FileAccess.Read))
                    {
                        if (fs1.Length == fs2.Length)
                        {
                            int numOfIterations = (int)Math.Ceiling((double)fs1.Length / (double)BYTES_TO_READ);

                            byte[] one = new byte[BYTES_TO_READ];
                            byte[] two = new byte[BYTES_TO_READ];

                            for (int i = 0; i < numOfIterations; i++)
                            {
                                fs1.Read(one, 0, BYTES_TO_READ);
                                fs2.Read(two, 0, BYTES_TO_READ);

                                if (BitConverter.ToInt64(one, 0) != BitConverter.ToInt64(two, 0))
                                    return false;
                            }
                        }
                        else
                            return false;
                        return true;
                    }
                }
            }
            catch { }

            return false;
        }

        protected virtual bool IsValidBaseURI(Uri uri)
        {
            // Base rule: only absolute URIs; overrides may narrow it further.
            return uri.IsAbsoluteUri;
        }

        /// <summary>
        /// Builds a fresh WebRequest outside WebClient, with this object's credentials and the
        /// given method. Any exception gives null, and for FTP an error reply from the server
        /// raises one, so a refused command also comes back as null. The caller owns the response
        /// and must dispose it.
        /// </summary>
        protected WebResponse GetResponse(Uri uri, string method)
        {
            WebRequest request = WebRequest.Create(uri);
            request.Credentials = this.Credentials;
            request.Method = method;

            try
            {
                return request.GetResponse();
            }
            catch
            { }

            return null;
        }

        public void CancelAsync()
        {
            // Stops a pending async transfer such as UploadFileAsync; after disposal it does
            // nothing.
            this.WebClient?.CancelAsync();
        }
        #region Dispose

        /* Dispose */
        protected virtual void Dispose(bool disposing)
        {
            // Cancels any pending async transfer before disposing the WebClient, then clears it so
            // later calls report CLIENT_DISPOSED.
            if (disposing)
            {
                if (this.WebClient != null)
                {
                    this.CancelAsync();
                    this.WebClient.Dispose();
                }

                this.WebClient = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
