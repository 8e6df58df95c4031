using System;
using System.Runtime.Serialization;

namespace SmartFrame.Modules.View.TMStatisticViewer.Settings
{
    /// <summary>
    /// The per-vehicle grid keeps what the statistic message grid keeps: its columns and its auto export.
    /// </summary>
    [Serializable]
    public class PVRViewerSettings : StatMessageViewerSettings
    {
        public PVRViewerSettings() : base() { }
        public PVRViewerSettings(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }
}
