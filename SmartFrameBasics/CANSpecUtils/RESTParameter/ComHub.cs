using System;

namespace SmartFrame.Basic.CANSpecUtils.RESTParameter
{
    /// <summary>
    /// Section 60000 holds the ComHub network settings; the members are indexes within that
    /// section, and the section is read with Dim 0.
    /// </summary>
    public static class ComHubEthernetParam
    {
        /// <summary>
        /// Section: 60000 (0xEA60)
        /// </summary>
        public const int Section = 0xEA60;                  // V100

        /// <summary>
        /// Dim: 0
        /// </summary>
        public const uint Dim = 0;                          // V100

        /// <summary>
        /// Index 3 stays reserved for the obsolete Broadcast, so new indexes must not reuse it.
        /// </summary>
        public const int Source_IP = 0;                     // V100
        public const int SubnetMask = 1;                    // V100
        public const int Gateway = 2;                       // V100
        [Obsolete("Removed in SFComHub V2.0.0 - ComHubMVP v 3.0")]
        public const int Broadcast = 3;                     // V100
    }

    /// <summary>
    /// ParamHub - SDLC section to hold SDLC Ethernet config parameter
    /// </summary>
    public static class ComHubSDLCEthernetParam
    {
        /// <summary>
        /// Section: 60002 (0xEA62)
        /// </summary>
        public const int Section = 0xEA62;                  // V400

        /// <summary>
        /// Dim: 0
        /// </summary>
        public const uint Dim = 0;                          // V400

        /// <summary>
        /// Index 3 is held by the obsolete Broadcast, which is why SDLC_IP takes 4.
        /// </summary>
        public const int COMHub_IP = 0;                     // V400
        /// <summary>
        /// IP mask for communicating with sensors via SDLC ethernet
        /// </summary>
        public const int SubnetMask = 1;                    // V400
        public const int Gateway = 2;                       // V400
        [Obsolete("Removed in SFComHub V2.0.0 - ComHubMVP v 3.0")]
        public const int Broadcast = 3;                     // V400
        /// <summary>
        /// The SDLC address comes after the reserved Broadcast slot.
        /// </summary>
        public const int SDLC_IP = 4;                     // V400
    }

    /// <summary>
    /// System time section 60001, sitting between the Ethernet section 60000 and the SDLC section
    /// 60002.
    /// </summary>
    public static class ComHubSysTimeParam
    {
        /// <summary>
        /// Section: 60001
        /// </summary>
        public const int Section = 0xEA61;                  // V100

        /// <summary>
        /// Dim: 0
        /// </summary>
        public const uint Dim = 0;                          // V100

        /// <summary>
        /// Index 0 is the reference time and index 1 the time of its last update.
        /// </summary>
        public const int RefTime = 0;                       // V100
        public const int LastUpdate = 1;                    // V100
    }
}
