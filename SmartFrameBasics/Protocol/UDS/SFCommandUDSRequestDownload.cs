/*
 * A command that carries the DownloadFile to download, with the fixed display label "Download".
 */
using SmartFrame.Basic.Download;

namespace SmartFrame.Basic.Protocol.UDS
{
    public class SFCommandUDSRequestDownload : SFCommandUDSRequestBase
    {
        public SmartFrame.Basic.Download.DownloadFile File { get; set; }

        public override string ToString()
        {
            return "Download";
        }
    }
}
