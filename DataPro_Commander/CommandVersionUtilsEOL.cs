/*
 * Every method returns its value or dimension argument unchanged or returns true, and none writes
 * its ref arguments, so callers keep the section, parameter, type and index values they passed.
 */
using SmartFrame.Modules.View.SMSCommand;
using System;

namespace SmartFrame.Modules.DataPro.Commander
{
	internal static class CommandVersionUtilsEOL
	{

		public static object AdjustParameterValue(int section, int parNo, object v, int from, int to, IDeviceSWInfo device)
		{
			return v;
		}

		public static byte AdjustParCallDimension(int section, int parNo, byte dim, IDeviceSWInfo device)
		{
			return dim;
		}

		/// <summary>
		/// Returning true without assigning any ref argument leaves the caller's section, parNo and
		/// indices as they were; from and to are not read.
		/// </summary>
		public static bool AdjustParCallParameter(ref int section, ref int parNo, ref UInt16 index0, ref UInt16 index1, int from, IDeviceSWInfo to)
		{
			return true;
		}

		public static bool AdjustParCallParameter(ref int section, ref int parNo, ref MessageType mType, ref DataTypes dType, ref UInt16 index0, ref UInt16 index1, int from, IDeviceSWInfo to)
		{
			return true;
		}

		/// <summary>
		/// No argument is examined, so every call passes.
		/// </summary>
		public static bool CheckCallParameter(int section, int parNo, UInt16 index0, UInt16 index1, IDeviceSWInfo to)
		{
			return true;
		}

		public static bool CheckCallParameter(int section, int parNo, MessageType mType, DataTypes dType, UInt16 index0, UInt16 index1, IDeviceSWInfo to)
		{
			return true;
		}
	}
}
