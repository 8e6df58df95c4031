using System;
using System.Xml.Serialization;

namespace SmartFrame.Basic.CANSpecUtils.RESTCommand
{
    /// <summary>
    /// Defines the key for RESTInterface ComHub parameter get / set commands.
    /// </summary>
    public static class ComHub
    {
        /// <summary>
        /// Type of parameter
        /// </summary>
        public const int Section = 0xEA74;                  // V100
    }
}
