namespace SmartFrame.Basic
{
    public enum FileWebClientResult
    {
        /// <summary>
        /// OK is the first member and therefore has the value zero.
        /// </summary>
        OK,
        ERROR,
        CLIENT_DISPOSED,
        CLIENT_ISBUSY,
        SERVER_NOT_RESPONDING,

        INVALID_ARGUMENTS,

        DOWNLOAD_ERROR,

        UPLOAD_ERRROR,
        /// <summary>
        /// Upload failures are split by cause.
        /// </summary>
        UPLOAD_ERROR_FILEDOESNOTEXIST,
        UPLOAD_ERROR_FILESNOTEQUAL,

        DELETE_FILE_ERROR,

        REMOVE_DIRECTORY_ERROR,
        MAKE_DIRECTORY_ERROR,
        LIST_DIRECTORY_ERROR,
        // Names the download executors use: a file or directory that cannot be reached.
        file_unavailable,
        directory_unavailable
    }
}
