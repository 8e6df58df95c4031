using System;

namespace SmartFrame.App.Module.IO
{
    /// <summary>
    /// Carries the payload and the sync type of a data event. SyncAwnser is used for replies in the
    /// other direction.
    /// </summary>
    public class DataEventArgs: EventArgs
    {
        SyncType syncType;

        /// <summary>
        /// Specifies an indication type of this event
        /// </summary>
        public SyncType SyncType {
            get { return this.syncType; }
            set { this.syncType = value; }
        }

        object newData = null;

        public object NewData {
            get { return newData; }
            set { newData = value; }
        }

        SyncAwnserType syncAwnser;

        /// <summary>
        /// Gets or sets the SyncAwnser.
        /// This property is used to handle communication in both directions.
        ///
        /// For example it can be used if the master was sending a synchronization request to the
        /// periferial components.
        /// </summary>
        /// <value>The sync answer.</value>
        public SyncAwnserType SyncAwnser {
            get { return this.syncAwnser; }
            set { this.syncAwnser = value; }
        }

        /// <summary>
        /// Answers to queries such as SyncType.CheckTXQueueLength: the length found and whether it
        /// could be found.
        /// </summary>
        public int OutputLen { get; set; }

        public bool ResultSuccess { get; set; }

        /// <summary>
        /// Defaults the sync type to SyncType.NewData.
        /// </summary>
        public DataEventArgs(object newData) {
            this.newData = newData;
            this.syncType = SyncType.NewData;
        }

        /// <summary>
        /// Every call after the first returns the same instance. Its setters change it for all
        /// callers.
        /// </summary>
        public static DataEventArgs Empty {
            get {
                if (DataEventArgs.empty == null) {
                    empty = new DataEventArgs(null);
                }
                return empty;
            }
        }

        /// <summary>
        /// SyncAwnser keeps its default value here.
        /// </summary>
        public DataEventArgs(
            object newData,
            SyncType syncType
            ) {
            this.newData = newData;
            this.syncType = syncType;
        }

        static DataEventArgs empty = null;
    }
}
