/*
 * Describes one named scenario of commands tied to a recording. For each of three moments (before
 * the recording starts, when it starts and after it stops) a flag says whether to send and a text
 * holds the command values. Instances are edited in a property grid, grouped by the two category
 * constants, and are written and read through ISerializable with one named entry per value.
 * Reading handles missing or bad entries field by field, so a partial stored record still loads,
 * with defaults for the rest.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using SmartFrame.App.Forms;
using SmartFrame.App.Settings.Editor;
using SmartFrame.Basic;

namespace SmartFrame.Modules.File.CANDataSink
{
    /// <summary>
    /// Serializable together with ISerializable makes the formatter call GetObjectData when writing
    /// and the (SerializationInfo, StreamingContext) constructor when reading, so both must use the
    /// same keys.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(PropertySorter))]
    public class SMSScenarios : ISerializable, ICloneable
    {
        //###################################
        //###################################
        //# Cross Cutting Concern: Category #
        //###################################
        //###################################
        #region Category

        /// <summary>
        /// Category for the class CommandsToSend
        /// </summary>
        private const string CmdStartCategory = "CommandsToSendByStartRecord";
        /// <summary>
        /// Shared by SendAfterRecord and CommandValuesAfterRecord, while the before and at settings
        /// share CmdStartCategory, which splits the grid into a start group and a stop group.
        /// </summary>
        private const string CmdStopCategory = "CommandsToSendByStopRecord";


        #endregion


        //###################################
        //###################################
        //# Cross Cutting Concern: Category #
        //###################################
        //###################################
        #region Categories

        #region Category "Scenarios"

        /// <summary>
        /// Scenario to send
        /// </summary>
        [Category("Scenarios"), DisplayName("ScenariosName"),
        Description("ScenariosName"), PropertyOrder(10), Browsable(true)]
        public string ScenariosName 
        { 
            // The property reads and writes the field directly, and the deserialization
            // constructor fills that field itself; this name is what ScenarioNameConverter lists
            // and SendRecordCommands stores.
            get => scenariosName;
            set => scenariosName = value;
        }
        #endregion

        #region Category "CommandsToSendByStartRecord"

        /// <summary>
        /// Send commands or not
        /// </summary>
        [Category(CmdStartCategory), DisplayName("SendBeforeRecord"),
        Description("SendBeforeRecord"), PropertyOrder(20), Browsable(true)]
        [TypeConverter(typeof(LocalizedBooleanYesNoConverter))]
        public bool SendBeforeRecord { get => sendBeforeRecord; set => sendBeforeRecord = value; }


        /// <summary>
        /// Commands to send
        /// </summary>
        [Category(CmdStartCategory), DisplayName(nameof(CommandValuesBeforeRecord)),
        Description("Define commands for the scenario. Example to send 2,3,4,0,2 : [2-4];0;2"), PropertyOrder(21), Browsable(true)]
        public string CommandValuesBeforeRecord { get; set; } = "0";


        /// <summary>
        /// Send commands or not
        /// </summary>
        [Category(CmdStartCategory), DisplayName("SendAtRecord"),
        Description("SendAtRecord"), PropertyOrder(22), Browsable(true)]
        [TypeConverter(typeof(LocalizedBooleanYesNoConverter))]
        public bool SendAtRecord { get => sendAtRecord; set => sendAtRecord = value; }


        /// <summary>
        /// Commands to send
        /// </summary>
        [Category(CmdStartCategory), DisplayName(nameof(CommandValuesAtRecord)),
        Description("Define commands for the scenario. Example to send 2,3,4,0,2 : [2-4];0;2"), PropertyOrder(23), Browsable(true)]
        public string CommandValuesAtRecord { get; set; } = "0";

        #endregion


        #region Category "CommandsToSendByStopRecord"

        /// <summary>
        /// Send commands or not
        /// </summary>
        [Category(CmdStopCategory), DisplayName("SendAfterRecord"),
        Description("SendAfterRecord"), PropertyOrder(30), Browsable(true)]
        [TypeConverter(typeof(LocalizedBooleanYesNoConverter))]
        public bool SendAfterRecord { get => sendAfterRecord; set => sendAfterRecord = value; }


        /// <summary>
        /// Commands to send
        /// </summary>
        [Category(CmdStopCategory), DisplayName(nameof(CommandValuesAfterRecord)),
        Description("Define commands for the scenario. Example to send 2,3,4,0,2 : [2-4];0;2"), PropertyOrder(31), Browsable(true)]
        public string CommandValuesAfterRecord { get; set; } = "0";

        #endregion

        #endregion

        /// <summary>
        /// Starts from the resource text for an unnamed command; the deserialization constructor
        /// falls back to the same text, so new scenarios and scenarios with an unreadable name look
        /// alike.
        /// </summary>
        string scenariosName = Properties.Resources.unnamedCommand;
        /// <summary>
        /// The send flags default to false here and in every fallback of the deserialization
        /// constructor, so nothing is sent unless a flag was set.
        /// </summary>
        bool sendBeforeRecord;
        bool sendAtRecord;
        
        bool sendAfterRecord;

        //###########################
        //#   INSTANTIATE OBJECT    #
        //###########################
        #region Instantiate object

        /// <summary>
        /// Constructor for creating the class.
        /// </summary>
        public SMSScenarios() : base()
        {
        }


        /// <summary>
        /// Deserialization constructor
        /// </summary>
        public SMSScenarios(SerializationInfo info, StreamingContext context)
        {
            try
            {
                 
                // Each value has its own try block because SerializationInfo.GetString throws when
                // a key is absent or cannot be converted, and catching per field keeps the values
                // that were found. For example, data holding only ScenariosName and
                // SendAtRecord=true loads with that name, sendAtRecord true, and "0" or false for
                // the rest.
                try { scenariosName = info.GetString("ScenariosName"); } catch { scenariosName = Properties.Resources.unnamedCommand; }

                // This key comes from nameof while the flag keys are literals, so renaming the
                // property changes the key, and data stored under the old name then loads as "0".
                try { CommandValuesBeforeRecord = info.GetString(nameof(CommandValuesBeforeRecord)); } catch { CommandValuesBeforeRecord = "0"; }
                try { sendBeforeRecord = info.GetBoolean("SendBeforeRecord"); } catch { sendBeforeRecord = false; }

                try { CommandValuesAtRecord = info.GetString(nameof(CommandValuesAtRecord)); } catch { CommandValuesAtRecord = "0"; }
                try { sendAtRecord = info.GetBoolean("SendAtRecord"); } catch { sendAtRecord = false; }

                try { CommandValuesAfterRecord = info.GetString(nameof(CommandValuesAfterRecord)); } catch { CommandValuesAfterRecord = "0"; }
                try { sendAfterRecord = info.GetBoolean("SendAfterRecord"); } catch { sendAfterRecord = false; }

            }
            catch { }
        }
        #endregion



        //###########################
        //# ISERIALIZABLE INSTANCES #
        //###########################
        #region iSerializable
        /// <summary>
        /// Method, that converts an instance into a serializable object
        /// and saves the result.
        /// </summary>
        /// <param name="info">..</param>
        /// <param name="context">..</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
                // Keys written here must match those read in the deserialization constructor; a
                // mismatch raises no error and only turns the value into its default on the next
                // load.
                info.AddValue("ScenariosName", scenariosName);

                info.AddValue("SendBeforeRecord", sendBeforeRecord);
                info.AddValue(nameof(CommandValuesBeforeRecord), CommandValuesBeforeRecord);

                info.AddValue("SendAtRecord", sendAtRecord);
                info.AddValue(nameof(CommandValuesAtRecord), CommandValuesAtRecord);

                info.AddValue("SendAfterRecord", sendAfterRecord);
                info.AddValue(nameof(CommandValuesAfterRecord), CommandValuesAfterRecord);

        }
        #endregion



        //######################
        //# INTERFACE ICLONABLE
        //######################
        #region iCloneable
        /// <summary>
        /// Cloining an instance.
        /// </summary>
        public object Clone()
        {
            // MemberwiseClone copies every field; since they are only strings and bools, the clone
            // shares no state with the original that can change.
            return this.MemberwiseClone() as SMSScenarios;
        }
        #endregion
    }
}
