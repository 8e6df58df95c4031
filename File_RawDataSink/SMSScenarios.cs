/*
 * Holds one named scenario of command lists to send before a recording starts, after it stops, and
 * cyclically, each paired with an on/off flag, plus a cyclic interval. The attributes arrange
 * these values into categories and an order for a property grid, with a converter on each flag.
 * GetObjectData writes every value under a fixed key, and the serialization constructor reads the
 * same keys back, falling back to a default one value at a time, so data saved with fewer keys
 * still loads. Clone produces a copy whose values can be edited without touching the original.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

using SmartFrame.Basic;
using SmartFrame.App.Forms;

namespace SmartFrame.Modules.File.RawDataSink
{
    [Serializable]
    [TypeConverter(typeof(PropertySorter))]
    public class SMSScenarios :  ISerializable, ICloneable
    {
        /// <summary>
        /// The default name comes from the resource string; the deserialization constructor reuses
        /// it when the key is absent.
        /// </summary>
        private string scenariosName = Properties.Resources.unnamedCommand;
        [Category("Scenarios")] [PropertyOrder(10)] [Browsable(true)] [DisplayName("ScenariosName")] [Description("ScenariosName")]
        public string ScenariosName
        {
            get
            {
                return scenariosName;
            }
            set
            {
                scenariosName = value;
            }
        }

        /// <summary>
        /// Category names are constants so that each flag and its command string share one grid
        /// group.
        /// </summary>
        private const string CmdStartCategory = "CommandsToSendByStartRecord";
        private bool sendBeforeRecord = false;
        [Category(CmdStartCategory)] [PropertyOrder(20)] [Browsable(true)] [DisplayName("SendBeforeRecord")] [Description("SendBeforeRecord")] [TypeConverter(typeof(LocalizedBooleanYesNoConverter))]
        public bool SendBeforeRecord
        {
            get
            {
                return sendBeforeRecord;
            }
            set
            {
                sendBeforeRecord = value;
            }
        }
        /// <summary>
        /// Kept as raw text; the range-and-semicolon syntax from the description, where [2-4];0;2
        /// means 2,3,4,0,2, is not parsed in this class.
        /// </summary>
        private string commandValuesBeforeRecord = "0";
        [Category(CmdStartCategory)] [PropertyOrder(21)] [Browsable(true)] [DisplayName("CommandValuesBeforeRecord")] [Description("Define commands for the scenario. Example to send 2,3,4,0,2 : [2-4];0;2")]
        public string CommandValuesBeforeRecord
        {
            get
            {
                return commandValuesBeforeRecord;
            }
            set
            {
                commandValuesBeforeRecord = value;
            }
        }

        private const string CmdStopCategory = "CommandsToSendByStopRecord";
        private bool sendAfterRecord = false;
        [Category(CmdStopCategory)]  [PropertyOrder(30)] [Browsable(true)] [DisplayName("SendAfterRecord")] [Description("SendAfterRecord")] [TypeConverter(typeof(LocalizedBooleanYesNoConverter))]
        public bool SendAfterRecord
        {
            get
            {
                return sendAfterRecord;
            }
            set
            {
                sendAfterRecord = value;
            }
        }
        private string commandValuesAfterRecord = "0";
        [Category(CmdStopCategory)] [PropertyOrder(31)] [Browsable(true)] [DisplayName("CommandValuesAfterRecord")] [Description("Define commands for the scenario. Example to send 2,3,4,0,2 : [2-4];0;2")]
        public string CommandValuesAfterRecord
        {
            get
            {
                return commandValuesAfterRecord;
            }
            set
            {
                commandValuesAfterRecord = value;
            }
        }

        /// <summary>
        /// Unlike the start and stop groups, the properties in the cyclic group carry no
        /// PropertyOrder.
        /// </summary>
        private const string CmdSendCyclic = "CommandsToSendCyclic";
        private bool sendCyclic = false;
        [Category(CmdSendCyclic)] [Browsable(true)] [DisplayName("SendCyclic")] [Description("SendAfterRecord")] [TypeConverter(typeof(LocalizedBooleanYesNoConverter))]
        public bool SendCyclic
        {
            get
            {
                return sendCyclic;
            }
            set
            {
                sendCyclic = value;
            }
        }
        private string commandToSendCyclic = "0";
        [Category(CmdSendCyclic)]  [Browsable(true)] [DisplayName("CommandsToSendCyclic")] [Description("Define commands for the scenario. Example to send 2,3,4,0,2 : [2-4];0;2")]
        public string CommandToSendCyclic
        {
            get
            {
                return commandToSendCyclic;
            }
            set
            {
                commandToSendCyclic = value;
            }
        }
        /// <summary>
        /// Defaults to 30; the setter enforces no range, so zero or negative values are stored as
        /// given.
        /// </summary>
        private int cyclicTime = 30;
        [Category(CmdSendCyclic)]  [Browsable(true)] [DisplayName("CyclicTime")] [Description("Timespan for send commands cyclic")]
        public int CyclicTime
        {
            get
            {
                return cyclicTime;
            }
            set
            {
                cyclicTime = value;
            }
        }

        public SMSScenarios()
            : base()
        {
        }

        /// <summary>
        /// Each value is read in its own try block, so a missing or mistyped entry, which makes
        /// SerializationInfo throw, resets only that value to its default instead of skipping the
        /// rest.
        /// </summary>
        public SMSScenarios(SerializationInfo info, StreamingContext context)
        {
            // The outer catch swallows anything the inner blocks let through, leaving the object
            // with whatever values were set so far.
            try
            {
                try
                {
                    // Key names here must match those written in GetObjectData; a renamed key
                    // would fall back to the default on every load without any error.
                    ScenariosName = info.GetString("ScenariosName");
                }
                catch
                {
                    ScenariosName = Properties.Resources.unnamedCommand;
                }
                try
                {
                    CommandValuesBeforeRecord = info.GetString("CommandValuesBeforeRecord");
                }
                catch
                {
                    CommandValuesBeforeRecord = "0";
                }
                try
                {
                    SendBeforeRecord = info.GetBoolean("SendBeforeRecord");
                }
                catch
                {
                    SendBeforeRecord = false;
                }
                try
                {
                    CommandValuesAfterRecord = info.GetString("CommandValuesAfterRecord");
                }
                catch
                {
                    CommandValuesAfterRecord = "0";
                }
                try
                {
                    SendAfterRecord = info.GetBoolean("SendAfterRecord");
                }
                catch
                {
                    SendAfterRecord = false;
                }
                try
                {
                    CommandToSendCyclic = info.GetString("CommandToSendCyclic");
                }
                catch
                {
                    CommandToSendCyclic = "0";
                }
                try
                {
                    SendCyclic = info.GetBoolean("SendCyclic");
                }
                catch
                {
                    SendCyclic = false;
                }
                try
                {
                    CyclicTime = info.GetInt32("CyclicTime");
                }
                catch
                {
                    CyclicTime = 30;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes all eight values; the order of the AddValue calls does not matter because the
        /// constructor reads by name.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ScenariosName", ScenariosName);
            info.AddValue("SendBeforeRecord", SendBeforeRecord);
            info.AddValue("CommandValuesBeforeRecord", CommandValuesBeforeRecord);
            info.AddValue("SendAfterRecord", SendAfterRecord);
            info.AddValue("CommandValuesAfterRecord", CommandValuesAfterRecord);
            info.AddValue("SendCyclic", SendCyclic);
            info.AddValue("CommandToSendCyclic", CommandToSendCyclic);
            info.AddValue("CyclicTime", CyclicTime);
        }

        /// <summary>
        /// MemberwiseClone is a shallow copy, but every instance field is a bool, int or string,
        /// and strings are immutable, so an edit to the clone cannot change the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone() as SMSScenarios;
        }
    }
}
