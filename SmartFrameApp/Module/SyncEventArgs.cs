/*
 * Carries one sync notification: its type, a time value and an optional tag, each replaceable
 * after construction.
 */
using System;

namespace SmartFrame.App.Module
{
	public class SyncEventArgs : EventArgs
	{
		private SyncType syncType;

		private long syncTime;

		private object tag;

		public SyncType SyncType
		{
			get
			{
				return syncType;
			}
			set
			{
				syncType = value;
			}
		}

		public long SyncTime
		{
			get
			{
				return syncTime;
			}
			set
			{
				syncTime = value;
			}
		}

		public object Tag
		{
			get
			{
				return tag;
			}
			set
			{
				tag = value;
			}
		}

		public SyncEventArgs(SyncType syncType, long syncTime, object tag)
		{
			this.syncType = syncType;
			this.syncTime = syncTime;
			this.tag = tag;
		}
	}
}
