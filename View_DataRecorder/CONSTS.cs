using System;

namespace SmartFrame.Modules.View.DataRecorder
{
    public class CONSTS
    {
        /// <summary>
        /// Recorder timestamps count seconds from this date; it also marks an unset date.
        /// </summary>
        public static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public const string ID = "ID";

        /// <summary>
        /// Alive timeout in ms until the device has reported its own.
        /// </summary>
        public const int DEFAULT_ALIVE_TIMEOUT = 3000;
    }
}
