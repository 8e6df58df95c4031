using System;
using System.Linq;
using SmartFrame.Modules.View.SMSCommand;

namespace SmartFrame.Modules.DataPro.Commander
{
    /// <summary>
    /// retrieve Device Manager commands from Device version definitions
    /// </summary>
    internal static class CommandVersionUtilsAutomotive
    {
        /// <summary>
        /// adjust parameter value for given device version for Automotive
        /// </summary>
        public static object AdjustParameterValue(int section, int parNo, object v, int from, int to, IDeviceSWInfo device)
        {
            // For Automotive devices the value passes through unchanged.
            return v;
        }

        /// <summary>
        /// adjust parameter dimension for given device version
        /// </summary>
        public static byte AdjustParCallDimension(int section, int parNo, byte dim, IDeviceSWInfo device)
        {
            // The dimension is returned unchanged whatever the version.
            return dim;
        }

        /// <summary>
        /// adjust parameter reference (section, parNo Indices) for given version
        /// </summary>
        /// <param name="section">parameter section</param>
        /// <param name="parNo">parameter number</param>
        /// <param name="index0">array or list index</param>
        /// <param name="index1">array or list index</param>
        public static bool AdjustParCallParameter(ref int section, ref int parNo, ref UInt16 index0, ref UInt16 index1, int from, IDeviceSWInfo to)
        {
            // The reference is never changed and is always accepted.
            return true;
        }

        /// <summary>
        /// adjust parameter reference (mType, section, parNo, Indices) for given version
        /// </summary>
        public static bool AdjustParCallParameter(ref int section, ref int parNo, ref MessageType mType, ref DataTypes dType, ref UInt16 index0, ref UInt16 index1, int from, IDeviceSWInfo to)
        {
            // The message and data types, indices and section stay as given; the result is always
            // true.
            return true;
        }

        /// <summary>
        /// check parameter reference (section, parNo Indices) for given version
        /// </summary>
        public static bool CheckCallParameter(int section, int parNo, UInt16 index0, UInt16 index1, IDeviceSWInfo to)
        {
            // Every reference passes this check for Automotive devices.
            return true;
        }

        /// <summary>
        /// check parameter reference (mType, section, parNo Indices) for given version
        /// </summary>
        public static bool CheckCallParameter(int section, int parNo, MessageType mType, DataTypes dType, UInt16 index0, UInt16 index1, IDeviceSWInfo to)
        {
            // Always true: there are no version limits on message or data types here.
            return true;
        }
    }

}
