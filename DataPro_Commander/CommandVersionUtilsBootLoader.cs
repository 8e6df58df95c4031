using System;
using System.Linq;
using SmartFrame.Modules.View.SMSCommand;

namespace SmartFrame.Modules.DataPro.Commander
{
    /// <summary>
    /// retrieve Device Manager commands from Device version definitions
    /// </summary>
    internal static class CommandVersionUtilsBootLoader
    {
        /// <summary>
        /// adjust parameter value for given device version
        /// </summary>
        public static object AdjustParameterValue(int section, int parNo, object v, int from, int to, IDeviceSWInfo device)
        {
            // ifcBootLoader values pass through unchanged whatever the version.
            return v;
        }

        /// <summary>
        /// adjust parameter dimension for given device version
        /// </summary>
        public static byte AdjustParCallDimension(int section, int parNo, byte dim, IDeviceSWInfo device)
        {
            // The dimension is returned unchanged.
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
            // Nothing is remapped and the reference is always accepted.
            return true;
        }

        /// <summary>
        /// adjust parameter reference (mType, section, parNo, Indices) for given version
        /// </summary>
        public static bool AdjustParCallParameter(ref int section, ref int parNo, ref MessageType mType, ref DataTypes dType, ref UInt16 index0, ref UInt16 index1, int from, IDeviceSWInfo to)
        {
            // All ref parameters stay as given; the result is always true.
            return true;
        }

        /// <summary>
        /// check parameter reference (section, parNo Indices) for given version
        /// </summary>
        public static bool CheckCallParameter(int section, int parNo, UInt16 index0, UInt16 index1, IDeviceSWInfo to)
        {
            // Every reference passes this check for ifcBootLoader devices.
            return true;
        }

        /// <summary>
        /// check parameter reference (mType, section, parNo Indices) for given version
        /// </summary>
        public static bool CheckCallParameter(int section, int parNo, MessageType mType, DataTypes dType, UInt16 index0, UInt16 index1, IDeviceSWInfo to)
        {
            // Always true, whatever the message and data type.
            return true;
        }
    }

}
