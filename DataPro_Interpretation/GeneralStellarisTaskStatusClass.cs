/*
 * Stores per-task status messages keyed by the numeric value of eTaskEnum, together with the
 * reported task count and output version. Callers fill Messages, use BAllMessageCompleteReceived
 * to see whether every stored message is done, fetch one task with GetMessageOfTask, and empty
 * everything with ReInit. Clone builds a copy with its own dictionary filled with each message's
 * CloneSpecific result.
 */
namespace SmartFrame.Modules.DataPro.Interpretation
{
    public class GeneralStellarisTaskStatusClass : System.ICloneable
    {
        /// <summary>
        /// Each member is cast to uint to form the Messages key, so Control is key 0 and RS485 is
        /// key 11; reordering members changes which key a task maps to.
        /// </summary>
        public enum eTaskEnum
        {
            Control,
            Command,
            CAN,
            I2C,
            Serial,
            Ethernet,
            Uart0,
            DspLink,
            Filter,
            Flash,
            KTSDG,
            RS485
        }

        public uint u32NofTasks = 0;
        public uint u32OutputVersion = 0;
        public System.Collections.Generic.Dictionary<uint, GeneralStellarisTaskStatusSingleMessageClass> Messages
            = new System.Collections.Generic.Dictionary<uint, GeneralStellarisTaskStatusSingleMessageClass>();

        /// <summary>
        /// An empty dictionary yields true, so this alone does not show that any message has
        /// arrived.
        /// </summary>
        public bool BAllMessageCompleteReceived
        {
            get
            {
                bool bOut = true;
                foreach (GeneralStellarisTaskStatusSingleMessageClass SingleMsg in Messages.Values)
                {
                    bOut = bOut && SingleMsg.BMsgCompleteReceived;
                }

                return bOut;
            }
        }

        internal void ReInit()
        {
            Messages.Clear();
            u32NofTasks = 0;
            u32OutputVersion = 0;
        }

        /// <summary>
        /// Each list holds the accepted spellings of one field name; for example, both
        /// "Error_Flag_0" and "Errorflag_0" count as ErrorFlag0.
        /// </summary>
        public static class MsgNameClass
        {
            public static readonly System.Collections.Generic.List<string> NumberOfTasks = new System.Collections.Generic.List<string>()
            {
                "Number_of_Tasks"
            };

            public static readonly System.Collections.Generic.List<string> OutputVersion = new System.Collections.Generic.List<string>()
            {
                "Output_Version"
            };

            public static readonly System.Collections.Generic.List<string> ObjectNumber = new System.Collections.Generic.List<string>()
            {
                "Object_Number"
            };

            public static readonly System.Collections.Generic.List<string> NofDataQueueLow = new System.Collections.Generic.List<string>()
            {
                "Nof_Data_Queue_Low",
                "Nof_data_Queue_low"
            };

            public static readonly System.Collections.Generic.List<string> NofDataQueueHigh = new System.Collections.Generic.List<string>()
            {
                "Nof_Data_Queue_High",
                "Nof_data_Queue_high"
            };

            public static readonly System.Collections.Generic.List<string> ErrorFlag0 = new System.Collections.Generic.List<string>()
            {
                "Error_Flag_0",
                "Errorflag_0"
            };

            public static readonly System.Collections.Generic.List<string> ErrorFlag1 = new System.Collections.Generic.List<string>()
            {
                "Error_Flag_1",
                "Errorflag_1"
            };
        }

        /// <summary>
        /// A missing task does not return null; the result is a new default message.
        /// </summary>
        public GeneralStellarisTaskStatusSingleMessageClass GetMessageOfTask(GeneralStellarisTaskStatusClass.eTaskEnum eTask, ref string strError)
        {
            if (Messages.ContainsKey((uint)eTask))
            {

                return Messages[(uint)eTask];
            }
            else
            {
                // Appends rather than assigns, so errors from several lookups build up in one
                // string, which callers must check to tell a placeholder from real data.
                strError += "GeneralTMIBTaskStatus: Task " + eTask.ToString() + " is not in received Data";
                return new GeneralStellarisTaskStatusSingleMessageClass();
            }
        }

        public object Clone()
        {
            GeneralStellarisTaskStatusClass Out = MemberwiseClone() as GeneralStellarisTaskStatusClass;

            // MemberwiseClone copies the uint fields but only the reference to Messages, so a new
            // dictionary is needed to keep the copy's Messages separate from the original's.
            Out.Messages = new System.Collections.Generic.Dictionary<uint, GeneralStellarisTaskStatusSingleMessageClass>();
            foreach (
                System.Collections.Generic.KeyValuePair<uint, GeneralStellarisTaskStatusSingleMessageClass> kvP
                in Messages
                )
            {
                Out.Messages.Add(kvP.Key, kvP.Value.CloneSpecific());
            }

            return Out;
        }

        /// <summary>
        /// Typed wrapper so callers avoid casting the object returned by Clone.
        /// </summary>
        public GeneralStellarisTaskStatusClass CloneSpecific()
        {
            return (GeneralStellarisTaskStatusClass)Clone();
        }
    }
}
