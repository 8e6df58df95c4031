/*
 * Declares an internal exception type with no message, data or members.
 */
using System;

namespace SmartFrame.Modules.View.SMSDownload
{
	internal class CancelException : Exception
	{
		public CancelException()
		{
		}
	}
}
