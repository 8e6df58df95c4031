using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    /// <summary>
    /// Error counts per task, kept as task number mapped to its error numbers and their counts.
    /// </summary>
    public class StellarisErrorFrequencyClass : ICloneable
    {
        public UInt32 u32NofTasks;

        public class SingleTaskClass : ICloneable
        {

            /// <summary>
            /// Maps an error number to its count. Keys are meant to run without gaps from 0.
            /// </summary>
            public Dictionary<UInt32, UInt32> ErrorDict = new Dictionary<uint, uint>();

            /// <summary>
            /// This is true only when the highest key equals Count - 1. With distinct keys that
            /// means exactly 0..n-1, for example keys {0,1,2} with Count 3. An empty dictionary
            /// counts 0 as its highest key and so is not complete.
            /// </summary>
            public bool bMsgComplete
            {
                get
                {
                    uint U32MaxDictKey = ErrorDict.Keys.DefaultIfEmpty().Max();
                    return U32MaxDictKey == ErrorDict.Count - 1;
                }
            }


            public object Clone()
            {
                SingleTaskClass _MyClone = this.MemberwiseClone() as SingleTaskClass;
                // Copying the dictionary gives the clone its own map. The keys and values are
                // uints, so nothing inside stays shared.
                _MyClone.ErrorDict = new Dictionary<uint, uint>(this.ErrorDict);
                return _MyClone;
            }

            public SingleTaskClass CloneSpecific()
            {
                return this.Clone() as SingleTaskClass;
            }

        }

        public Dictionary<UInt32, SingleTaskClass> TasksDict = new Dictionary<uint, SingleTaskClass>();
        /// <summary>
        /// Complete when the number of tasks equals u32NofTasks and every task's error list is
        /// complete. A task with no errors is not complete.
        /// </summary>
        public bool bTasksComplete
        {
            get
            {
                bool bCompleteMsgs = true;
                foreach (var singletask in TasksDict.Values)
                {
                    bCompleteMsgs &= singletask.bMsgComplete;
                }
                return (TasksDict.Count == u32NofTasks) &&  bCompleteMsgs ;
            }
        }
        
        /// <summary>
        /// Never returns null. An unknown task gets its text appended to strError and an empty,
        /// unstored SingleTaskClass is returned.
        /// </summary>
        public SingleTaskClass GetTaskMsg(UInt32 u32Task, ref string strError)
        {
            if (TasksDict.ContainsKey(u32Task))
            {
                return TasksDict[u32Task];
            }
            else
            {
                strError += "TaskErrorFrequency: Task " + u32Task.ToString() + "is not in reveived Data";
            }
            return new SingleTaskClass();
        }

        public object Clone()
        {
            // Each task is deep-copied into a new dictionary so the clone and the source share no
            // error maps.
            StellarisErrorFrequencyClass _MyClone = this.MemberwiseClone() as StellarisErrorFrequencyClass;
            _MyClone.TasksDict = new Dictionary<uint, SingleTaskClass>();
            foreach (var task in TasksDict)
            {
                _MyClone.TasksDict.Add(task.Key, task.Value.CloneSpecific());
            }
            return _MyClone;
        }

        /// <summary>
        /// class with all variable names for the msg components
        /// </summary>
        public static class MsgNameClass
        {
            /// <summary>
            /// u32NofTasks = Number_of_Tasks
            /// </summary>
            public static readonly List<string> NumberOfTasks = new List<string> { "Number_of_Tasks" };
            /// <summary>
            /// TasksDict[u32Task] = Object_Number | Task_Number
            /// </summary>
            public static readonly List<string> TaskNumber = new List<string> { "Object_Number", "Task_Number"  };
            /// <summary>
            /// TasksDict[u32Task].ErrorDict[u32Error]=Error_?
            /// </summary>
            public static readonly List<string> ErrorNumber = new List<string> { "Error_" };
        }
    }
}
