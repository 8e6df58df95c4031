/*
 * Exception that records the download step at which a failure occurred together with its message.
 */
using System;

namespace SmartFrame.Modules.View.SMSDownload
{
    public class DownloadException : Exception
    {
        public DownloadSteps Step { get; private set; }

        public DownloadException(DownloadSteps step, String message)
            : base(message)
        {
            this.Step = step;
        }
    }
}
