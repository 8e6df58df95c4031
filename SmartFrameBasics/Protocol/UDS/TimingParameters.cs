using System;

namespace SmartFrame.Basic.Protocol.UDS
{
    /// <summary>
    /// UDS application timing in milliseconds (ISO 14229-2): P2 is the time the server has for its
    /// first reply, P2* the time after a "response pending", S3 the time a non-default session
    /// stays open without requests. Client times add Delta_P2 for the transport delay.
    /// </summary>
    [Serializable]
    public class TimingParameters
    {
        public const int Default_P2_Server = 50;
        public const int Default_P2_Enhanced_Server = 5000;
        public const int NonDefault_S3_Server = 5000;
        /// <summary>
        /// Tester present interval; below S3_Server so the session does not expire.
        /// </summary>
        public const int NonDefault_S3_Client = 2000;

        public int P2_Server { get; set; } = Default_P2_Server;

        public int P2_Enhanced_Server { get; set; } = Default_P2_Enhanced_Server;

        public int Delta_P2 { get; set; } = 100;

        public int P2_Client { get; set; } = Default_P2_Server + 100;

        public int P2_Enhanced_Client { get; set; } = Default_P2_Enhanced_Server + 100;

        /// <summary>
        /// Gap after a physically or functionally addressed request that expects no reply.
        /// </summary>
        public int P3_Client_Phys { get; set; } = Default_P2_Server;

        public int P3_Client_Func { get; set; } = Default_P2_Server;

        /// <summary>
        /// Least time between a reply and the next request; 0 sends at once.
        /// </summary>
        public int RequestCooldown { get; set; }
    }
}
