using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Text;
using SmartFrame.Modules.View.SMSCommand;
using SmartFrame.Modules.DataPro.Commander;

namespace SmartFrame.App.Settings.Module.DataPro
{
    /// <summary>
    /// Class to hold Commands executed by DataPro Commander
    /// </summary>
    /// <remarks>
    /// For SMS Commands, which have a name and begin with $, we insert the Sensor communictaion details as executed (if required).
    /// </remarks>
    [Serializable]
    public class SMSSequenceItem : Basic.INotifyPropertyChangedImpl, ISerializable,ICloneable
    {
        /// <summary>
        /// Our Command Name
        /// </summary>
        public string CommandName { get; set; } = string.Empty;

        SMSCommandTarget target = new SMSCommandTarget();        //for serialisation reasons initialised and not null
        /// <summary>
        /// How to target this command
        /// </summary>
        public SMSCommandTarget Target 
        { 
            get { return target; } 
            set 
            {
                // Handlers are moved from the old child to the new one, so change events from the
                // child reach listeners of this item. A replaced child stops forwarding its
                // events.
                if(!object.Equals(target,value))
                {
                    if (target != null)
                    {
                        target.PropertyChanged -= OnPropertyChanged;   //Cluster the event handling. 
                    }
                    target = value;
                    if (target != null)
                    {
                        target.PropertyChanged += OnPropertyChanged;
                    }
                    NotifyPropertyChanged(nameof(Target));
                } 
            } 
        }

        SMSRWModeForCommander rwMode = new SMSRWModeForCommander();  //for serialisation reasons initialised and not null

        /// <summary>
        /// What communication mode - read or write is used
        /// </summary>
        /// <remarks>
        /// If RWFixed with ParReadWrite = Undefined, we will use the Value to trigger between read and write
        /// </remarks>
        public SMSRWModeForCommander RWMode 
        { 
            get { return rwMode; } 
            set 
            {
                if(!object.Equals(rwMode,value))
                {
                    if (rwMode != null)
                    {
                        rwMode.PropertyChanged -= OnPropertyChanged;   //Cluster the event handling. 
                    }
                    rwMode = value;
                    if (rwMode != null)
                    {
                        rwMode.PropertyChanged += OnPropertyChanged;
                    }
                    NotifyPropertyChanged(nameof(RWMode));
                }
            }
        }

        SMSParValueForCommander _value = new SMSParValueForCommander();    //for serialisation reasons initialised and not null

        public SMSParValueForCommander Value 
        { 
            get { return _value; } 
            set
            {
                if(!object.Equals(_value,value))
                {
                    if (_value != null)
                    {
                        _value.PropertyChanged -= OnPropertyChanged;   //Cluster the event handling. 
                    }
                    _value = value;
                    if (_value != null)
                    {
                        _value.PropertyChanged += OnPropertyChanged;
                    }
                    NotifyPropertyChanged(nameof(Value));
                }
            }
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The original sender and event arguments are passed on, so listeners see the child's
            // property name rather than this item's.
            NotifyPropertyChanged(sender, e);
        }


        /// <summary>
        /// Standard Constructor - empty
        /// </summary>
        public SMSSequenceItem()
        {
            target.PropertyChanged += OnPropertyChanged;
            rwMode.PropertyChanged += OnPropertyChanged;
            _value.PropertyChanged += OnPropertyChanged;
        }

        /// <summary>
        /// Set the name only
        /// </summary>
        /// <remarks>
        /// Name may be null for an Item without a command
        /// </remarks>
        public SMSSequenceItem(string Name) : this() { CommandName = Name ?? string.Empty; }

        /// <summary>
        /// Copy constructor
        /// </summary>
        public SMSSequenceItem(SMSSequenceItem other):this(other?.CommandName)
        {
            if(other != null)
            {
                // New child objects are built instead of assigning the references, so edits to the
                // copy do not reach the source item.
                Target = new SMSCommandTarget(other.Target.CANNumber, other.Target.DeviceNumber);
                RWMode = new SMSRWModeForCommander(other.RWMode.RWFixed, other.RWMode.ParReadWrite); 
                Value = new SMSParValueForCommander(other.Value);
            }
        }

        /// <summary>
        /// Construct by Command, setting the Communication paths the dynamic defaults
        /// </summary>
        public SMSSequenceItem(SMSCommand cmd) : this()
        {
            CommandName = cmd.CommandName;
            Target = new SMSCommandTarget(cmd);
            Value = new SMSParValueForCommander(cmd);
            RWMode = new SMSRWModeForCommander(cmd);
        }

        /// <summary>
        /// Construct by name, setting the Communication paths and the dynamic defaults
        /// </summary>
        /// <remarks>
        /// Migration Function - converts a sequence to an item - by setting the expected values in the dynamic fields as:
        /// - HostCAN -> "$CAN"
        /// - Command -> "$SENSORID"
        /// - and RW mode to be fixed write (as sequences are only read from firmware) even tho the sequence is of ReadWriteModes.undefined, to allow writing to the sensors
        /// </remarks>
        public SMSSequenceItem(SMSCommandSequence seq) : this()
        {
            CommandName = seq.SequenceName;
            Target = new SMSCommandTarget(seq.Target);
            Value = new SMSParValueForCommander(seq.Value);
            // Null here means the read/write direction is left open, while the fixed flag is still
            // copied from the source sequence.
            RWMode.ParReadWrite = null;
            RWMode.RWFixed = seq.RWMode.RWFixed;
        }

        /// <summary>
        /// Adjust this items dynamic values to the caller context
        /// </summary>
        /// <remarks>
        /// It'll call each value to be adjusted to the correpondingly paartial caller values
        /// Items handle their own dynamic values, only adjusting to the caller if required - as its the parents context that the items operate in.
        /// </remarks>
        public void AdjustForCaller(SMSSequenceItem caller) 
        {
            // A null caller leaves the item unchanged. Target and mode adapt to the caller, but
            // Value does not.
            if (caller == null)
                return;
            RWMode.AdjustForCaller(caller.RWMode);
            Target.AdjustForCaller(caller.Target);
        }

        /// <summary>
        /// Call Adjustment methods for a command ref as per this Item
        /// </summary>
        public static void AdjustCommandForCaller(SMSCommand cmd, SMSSequenceItem caller)
        {
            if (caller == null)  //early exit
                return;

            SMSParValueForCommander.AdjustCommandForCaller(cmd, caller.Value);
            SMSRWModeForCommander.AdjustCommandForCaller(cmd, caller.RWMode);
            SMSCommandTarget.AdjustCommandForCaller(cmd, caller.Target);
        }

        #region ISerializable interface - standard excepted for RWMode and Value (and we're extending this by Target.)
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("CommandName", CommandName);
            info.AddValue("Target", Target, typeof(SMSCommandTarget));
            // RWMode is written and read back under the mode type.
            info.AddValue("RWMode", RWMode, typeof(SMSRWModeForCommander));
            info.AddValue("Value", Value, typeof(SMSParValueForCommander));
        }

        public SMSSequenceItem(SerializationInfo info, StreamingContext context) : this()
        {
            try
            {
                CommandName = info.GetString("CommandName");
                Target = info.GetValue("Target", typeof(SMSCommandTarget)) as SMSCommandTarget;
                RWMode = info.GetValue("RWMode", typeof(SMSRWModeForCommander)) as SMSRWModeForCommander;
                Value = info.GetValue("Value", typeof(SMSParValueForCommander)) as SMSParValueForCommander;
            }
            catch //fail silently to not interact with exceptions in GetValue
            {
                // Target and RWMode may have been set to null by a failed cast. Later code
                // dereferences them without checking.
                if (Value == null)   //don't overwrite existing items
                    Value = new SMSParValueForCommander();
            }
        }
        #endregion

        #region Other Interfaces

        /// <summary>
        /// Standard Clone Method - with a shallow copy !
        /// </summary>
        public object Clone()
        {
            // The children are shared with the source, and so are its event handlers' targets.
            // Editing a clone's Target also edits the original's.
            return MemberwiseClone() as SMSSequenceItem;
        }
        #endregion

        #region Logging Functionality

        /// <summary>
        /// Sting representation of this Item (Command)
        /// </summary>
        /// <param name="refCmd">Reference Command, used to look up write/ read mode</param>
        public string LogString(SMSCommand refCmd) 
        {
            if(refCmd == null || string.IsNullOrWhiteSpace(CommandName))
            {
                return "Invalid or Unkown Command)"; 
            }
            var sb = LogStringBuilder(refCmd.CANNumber, refCmd.DeviceNumber, refCmd.RWFixed, refCmd.ParReadWrite);
            sb.Append(" " + Value.LogString(refCmd));
            return sb.ToString();
        }

        /// <summary>
        /// Sting representation of this Item (Sequence)
        /// </summary>
        /// <param name="refSeq">Reference Sequence, used to look up write/ read mode</param>
        public string LogString(SMSCommandSequence refSeq) 
        {
            if (refSeq == null || string.IsNullOrWhiteSpace(CommandName))
            {
                return "Invalid or Unkown Sequence)";
            }
            //Sequences don't have a value - so no need to handle this
            return LogStringBuilder(refSeq.Target.CANNumber, refSeq.Target.DeviceNumber, refSeq.RWMode.RWFixed, refSeq.RWMode.ParReadWrite ?? ReadWriteModes.ReadOnly).ToString();
        }

        private StringBuilder LogStringBuilder(string can, string dev, bool rwFixed, ReadWriteModes rw) 
        {
            var sb = new StringBuilder();
            try
            {
                sb.Append(SmartFrame.Modules.View.SMSCommand.Properties.Resources.lblCommand + " [" + CommandName + "]: ");
                sb.Append(Target.LogString(can, dev));
                sb.Append(" " + RWMode.LogString(rwFixed, rw));
            }
            catch { }

            return sb;
        }
        #endregion



    }


    /// <summary>
    /// A class for user generated Commander Sequences - built from a list of Sequence or Command Items
    /// </summary>
    /// <remarks>
    /// A command Sequence is a list of commands (or their derivations like sequences or values), and an applicable write mode.
    /// </remarks>
    [Serializable]
    public class SMSCommandSequence : SMSSequenceItem, ISerializable,ICloneable
    {
        /// <summary>
        /// Get / set the name - in the context of a Sequence, the Command is Name makes sense, so we'll just overload that.
        /// </summary>
        public string SequenceName { get { return CommandName; } set { CommandName = value; } }

        string sequenceDescription = string.Empty;
        /// <summary>
        /// Get/ set the Description for the Sequence
        /// </summary>
        public string SequenceDescription
        {
            get => sequenceDescription;
            set
            {
                if(!object.Equals(sequenceDescription,value))
                {
                    sequenceDescription = value;
                    NotifyPropertyChanged(nameof(SequenceDescription));
                }
            }
        }

        /// <summary>
        /// Get/ set the list of Commands
        /// </summary>
        public List<SMSSequenceItem> Commands { get; set; } = new List<SMSSequenceItem>();

         /// <summary>
         /// Standard Constructor
         /// </summary>
        public SMSCommandSequence()
        {
            // New sequences default to the dynamic placeholders and to a non-fixed Read mode, so
            // they take over the caller's target when run.
            Target = new SMSCommandTarget("$CAN", "$SENSORID");
            RWMode = new SMSRWModeForCommander(false, ReadWriteModes.ReadOnly);
        }
        public SMSCommandSequence(string name):base(name)
        {
            Target = new SMSCommandTarget("$CAN", "$SENSORID");
            RWMode = new SMSRWModeForCommander(false, ReadWriteModes.ReadOnly);
        }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        public SMSCommandSequence(SMSCommandSequence other) : base(other) 
        {
            sequenceDescription = other.SequenceDescription;
            Commands = CreateCommands(other.Commands); //Deip Copy Values
        }

        #region ISerializable Interface - as needed because of the list of Sequnece Items required
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Commands", Commands, typeof(List<SMSSequenceItem>));
            info.AddValue("SequenceDescription", SequenceDescription);
        }

        /// <summary>
        /// Constructor from deserialization context
        /// </summary>
        public SMSCommandSequence(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            try
            {
                // Commands may end up null if the cast fails, and getItem or CreateCommands would
                // then throw.
                Commands = info.GetValue("Commands", typeof(List<SMSSequenceItem>)) as List<SMSSequenceItem>;
                // Older streams lack the description. The member count is used to tell versions
                // apart: the base class writes 4 entries and this class adds 2, so more than 5
                // means both are present.
                if (info.MemberCount > 5)       //CommandName = Version < 1; Target = Ver 3; RWmode = Ver2; Value = Ver1; members have an iterator ver = 5
                {
                    SequenceDescription = info.GetString("SequenceDescription");
                }
            }
            catch { }
        }
        #endregion
        #region Legacy internal functionality - attached to the SMSCommandSequence serialisation

        /// <summary>
        /// Helper to create a deep copy of a list of sequence items
        /// </summary>
        public static List<SMSSequenceItem> CreateCommands(List<SMSSequenceItem> src)
        {
            List<SMSSequenceItem> list = new List<SMSSequenceItem>();
            // Throws on a null list, and each entry becomes a plain item, so subtype information
            // such as nested sequences is lost in the copy.
            foreach (var c in src)
            {
                list.Add(new SMSSequenceItem(c));
            }
            return list;
        }

        /// <summary>
        /// Standard Clone implementation that also deep-copies lists
        /// </summary>
        public object Clone()
        {
            // The base members stay shared and only the command list is deep-copied.
            var res = MemberwiseClone() as SMSCommandSequence;
            res.Commands = CreateCommands(this.Commands);
            return res;
        }
        #endregion

        /// <summary>
        /// Helper to get a command item by name
        /// </summary>
        public SMSSequenceItem getItem(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return null;

            foreach (var cmd in Commands)
            {
                // The first item with an exactly matching, case-sensitive name wins. Later
                // duplicates are unreachable through this method.
                if(Equals(cmd.CommandName, name))
                {
                    return cmd;
                }
            }
            return null;
        }

    }



    /// <summary>
    /// A real structure to hold the pre-resolved command to execute.
    /// </summary>
    /// <remarks>
    /// The interpreter should deal with the actual commands, as command IDs, target bit ranges etc. can change.
    /// </remarks>
    internal abstract class SMSExecItem : SMSSequenceItem
    {
        /// <summary>
        /// The executable the item resolves to
        /// </summary>
        protected object executable;

        protected SMSExecItem(object executableObject = null, SMSSequenceItem other = null) : base(other)
        {
            executable = executableObject;
        }

        /// <summary>
        /// Main entry point - convert a command by name into an executable object
        /// </summary>
        public static SMSExecItem Create(string name, CommanderSettings Settings)
        {
            if (string.IsNullOrWhiteSpace(name))
                return null;

            // Commands are tried before sequences, so a name registered as both resolves to the
            // command.
            SMSExecItem ei = SMSExecCommand.Create(name, Settings);
            if (ei == null)
            {
                ei = SMSExecSequence.Create(name, Settings);
            }

            return ei;
        }

        /// <summary>
        /// Entry point - convert an SMSSequecneItem to an executable object 
        /// </summary>
        public static SMSExecItem Create(SMSSequenceItem si, CommanderSettings Settings)
        {
            if (si == null || Settings == null)
                return null;

            SMSExecItem ei = SMSExecCommand.Create(si, Settings);
            if (ei == null)
            {
                ei = SMSExecSequence.Create(si, Settings);
            }

            return ei;
        }

        /// <summary>
        /// Entry point - convert an SMSExecuteItem to an executable object 
        /// </summary>
        /// <remarks>
        /// used for deep copies over objects, where the source objects need to be shared - as nested sequences need this for the execution callstack
        /// </remarks>
        public static SMSExecItem Create(SMSExecItem other)
        {
            if (other is SMSExecCommand)
            {
                return SMSExecCommand.Create(other);
            }
            else if (other is SMSExecSequence)
            {
                return SMSExecSequence.Create(other);
            }

            return null;
        }

        /// <summary>
        /// Calls the executables name - as its not a settings based class, things like Undefined are resolved as defaults and not part of the source settings, which is what the SMSSequenceItem deriveds from
        /// </summary>
        public virtual string Name
        {
            get
            {
                return string.Empty;
            }
        }
    }



    /// <summary>
    /// Executable command wrapper - an actual SMS command instance
    /// </summary>
    /// <remarks>
    /// This object extends the settings context for the execution (logging) of an SMS command, by doing things like resolving the read/ write mode to an execution string result for the hardware.
    /// </remarks>
    internal class SMSExecCommand : SMSExecItem
    {
        /// <summary>
        /// Main entry point - convert a command by name into an executable object
        /// </summary>
        public static SMSExecCommand Create(string name, CommanderSettings Settings)
        {
            if (Settings == null || string.IsNullOrWhiteSpace(name) || !Settings.NamedCommands.ContainsKey(name))
                return null;

            return Create(Settings.NamedCommands[name], null);
        }

        /// <summary>
        /// Entry point - convert an SMSCommand to an executable object 
        /// </summary>
        public static SMSExecCommand Create(SMSCommand cmd, SMSSequenceItem si = null) 
        {
            if (cmd == null)
                return null;
            if (si == null)
                si = new SMSSequenceItem(cmd);

            return new SMSExecCommand(cmd, si);
        }

        /// <summary>
        /// Entry point - convert an SMSSequecneItem to an executable object 
        /// </summary>
        public static SMSExecCommand Create(SMSSequenceItem si, CommanderSettings Settings)
        {
            if (Settings == null || si == null)
                return null;

            if (!Settings.NamedCommands.ContainsKey(si.CommandName))
                return null;

            return new SMSExecCommand(Settings.NamedCommands[si.CommandName], si);
        }

        /// <summary>
        /// Entry point - convert an SMSExecuteItem to an executable object 
        /// </summary>
        /// <remarks>
        /// used for deep copies over objects, where the source objects need to be shared - as nested sequences need this for the execution callstack
        /// </remarks>
        public static SMSExecCommand Create(SMSExecItem ei)
        {
            SMSExecCommand ec = ei as SMSExecCommand;
            if (ec == null) return null;

            return new SMSExecCommand(ec.Command, ei);
        }

        /// <summary>
        /// Accessor to the command
        /// </summary>
        /// <remarks>
        /// Use the special internal copy constructor here for sanity reasons, but actually there should be no modifications made to the SMSCommand 
        /// that should persist past and of execution, so probably not needed.
        /// </remarks>
        public SMSCommand Command => executable as SMSCommand;

        /// <summary>
        /// Calls the executables name - as its not a settings based class, things like Undefined are resolved as defaults and not part of the settings, which is what the SMSSequenceItem deriveds from
        /// </summary>
        public override string Name
        {
            get
            {
                return Command?.CommandName ?? base.Name;
            }
        }

        /// <summary>
        /// Set values to this command instance.
        /// </summary>
        /// <remarks>
        /// Parses and verifies everything
        ///    for values which are given as free arguments (supported by sequence items that may call the command in a context like this, we expect the object to be a list of "named" objects in the sequence they are needed.
        /// </remarks>
        public string setValues(object values)
        {
            if (Command == null)
                return DataPro_Commander.SFResult_ErrorSequenceStructure;

            if (values == null)  //No Values, but that's ok - e.g. used for SendAsFree messages
                return null;

            // A plain string is taken as a parameter value. It is wrapped into a fresh value
            // object so it can go through the same adjust path as a real value.
            var parValue = values as SMSParValueForCommander;
            if (parValue == null && values is string)
            {
                parValue = new SMSParValueForCommander();
                parValue.ParValue = values as string;
            }

            if (parValue != null)
            {
                // The item's own Value is adjusted first and then pushed into the command.
                // Swapping these two steps would write the old value into the command.
                Value.AdjustForCaller(parValue);
                SMSParValueForCommander.AdjustCommandForCaller(Command, Value);
            }
            else
            {
                // Every free-value slot is gated here: unless the command has SendAsFree,
                // SendAsUAT and SendAsFD all set, anything other than a value or string is
                // rejected as a structure error.
                if (!Command.SendAsFree || !Command.SendAsUAT || !Command.SendAsFD)
                    return DataPro_Commander.SFResult_ErrorSequenceStructure;

                // Free arguments must come as a List<object>. Its position decides the slot: 0 to
                // 3 fill UATv2Index1..4 and 4 to 7 fill UATv3Index5..8.
                var list = values as List<object>;
                if (list == null)
                    return DataPro_Commander.SFResult_ErrorSequenceStructure;

                // Each slot is converted on its own, in order. The first failing conversion
                // returns at once, so the slots before it stay written on the command and the ones
                // after it do not.
                byte? b;
                string error = setFreeValue(list, 0, out b);
                if (!string.IsNullOrWhiteSpace(error))
                    return error;
                // A null or missing entry leaves that index untouched. A list of 3 values
                // therefore sets only UATv2Index1..3.
                if (b != null)
                    Command.UATv2Index1 = (ushort)b.Value;

                error = setFreeValue(list, 1, out b);
                if (!string.IsNullOrWhiteSpace(error))
                    return error;
                if (b != null)
                    Command.UATv2Index2 = (ushort)b.Value;

                error = setFreeValue(list, 2, out b);
                if (!string.IsNullOrWhiteSpace(error))
                    return error;
                if (b != null)
                    Command.UATv2Index3 = (ushort)b.Value;

                error = setFreeValue(list, 3, out b);
                if (!string.IsNullOrWhiteSpace(error))
                    return error;
                if (b != null)
                    Command.UATv2Index4 = (ushort)b.Value;

                error = setFreeValue(list, 4, out b);
                if (!string.IsNullOrWhiteSpace(error))
                    return error;
                if (b != null)
                    Command.UATv3Index5 = (ushort)b.Value;

                error = setFreeValue(list, 5, out b);
                if (!string.IsNullOrWhiteSpace(error))
                    return error;
                if (b != null)
                    Command.UATv3Index6 = (ushort)b.Value;

                error = setFreeValue(list, 6, out b);
                if (!string.IsNullOrWhiteSpace(error))
                    return error;
                if (b != null)
                    Command.UATv3Index7 = (ushort)b.Value;

                error = setFreeValue(list, 7, out b);
                if (!string.IsNullOrWhiteSpace(error))
                    return error;
                if (b != null)
                    Command.UATv3Index8 = (ushort)b.Value;


            }

            return null;
        }

        private static string setFreeValue(List<object> data, int at, out byte? b)
        {
            b = null;
            try
            {
                // An index beyond the list end counts as "not given", not as an error. This is
                // what lets callers pass shorter lists.
                if (at < data.Count && data[at] != null)
                {
                    // Convert.ToByte fails for values outside 0..255 or for text that is not a
                    // number. For example 300 or "abc" becomes the error string rather than an
                    // exception.
                    b = Convert.ToByte(data[at]);
                }
            }
            catch (Exception ex)
            {
                return string.Format(DataPro_Commander.SFResult_Exception, ex.Message);
            }
            return null;
        }

        /// <summary>
        /// The command is copied before wrapping, so the adjustments below change only this
        /// execution instance and never the shared entry in Settings.NamedCommands.
        /// </summary>
        private SMSExecCommand(SMSCommand cmd, SMSSequenceItem eI) : base(new SMSCommand(cmd), eI)
        {
            // This is taken from the copied command rather than from the item, so the name matches
            // the resolved command even when the source item named it differently or left it
            // empty.
            CommandName = Command.CommandName;     //Make sure to coerse the original settings... e.g. a hand build command may have unset (null) values for command name
            //Now fix the direct by reference Value and RW mode settings, so we have a ready to execute and possibly specialised command
            SMSSequenceItem.AdjustCommandForCaller(Command, this);
        }
    }



    /// <summary>
    /// Executable sequence - an actual list of SMS command instances
    /// </summary>
    /// <remarks>
    ///  Instead of chugging around a String[,]->Command dictionary in the device comm context, execute Sequences by iteration. Have it as the same namespace order: like Named output items: {HostCAN, Command}: {Item1,..,ItemN}, {HostCAN, Sequence} : {Item1,..,ItemN}
    /// </remarks>
    internal class SMSExecSequence : SMSExecItem
    {

        #region public instantiation entry points
        /// <summary>
        /// Main entry point - convert a Command Name and the refering Sequence Item into an executable object
        /// </summary>
        /// <remarks>
        /// This is a common wrapper to hide some fuzzy handling, and implies not for command Items from legacy or any other context
        /// </remarks>
        public static SMSExecSequence Create(string name, CommanderSettings Settings)
        {
            if (Settings == null || string.IsNullOrWhiteSpace(name) || !Settings.NamedSequences.ContainsKey(name))
                return null;

            var refSeq = Settings.NamedSequences[name];
            return Create(refSeq, new SMSSequenceItem(refSeq), Settings);
        }

        /// <summary>
        /// Entry point - convert an SMSCommandSequence and the refering Sequence Item into an executable object 
        /// </summary>
        public static SMSExecSequence Create(SMSCommandSequence seq, SMSSequenceItem si, CommanderSettings Settings)
        {
            if (seq == null || si == null)
                return null;

            // The sequence is copied, its copied plain items are cleared, and the resolved items
            // are added to the copy's list in this loop.
            var seqExecCmd = new SMSCommandSequence(seq);     //Make a copy to preserve the settings of the list properties
            seqExecCmd.Commands.Clear();
            // The sequence's own target and mode take on the caller's context before the children
            // are resolved. Each child then adjusts against this already-adjusted sequence, so
            // context flows down level by level.
            seqExecCmd.AdjustForCaller(si);                   //adjust the first level sequence commands Target/ RW Mode for the caller (following structure)
            foreach (var cmd in seq.Commands)
            {
                //pre-resolved ?
                SMSExecItem sei = cmd as SMSExecItem;
                // Items that are already resolved are re-created instead of shared, so two running
                // copies do not share nested state.
                if (sei != null) 
                    sei = SMSExecItem.Create(sei);

                //not-resolved
                if (sei == null)
                {
                    // Each child is copied before adjustment, so the stored sequence in Settings
                    // keeps its dynamic placeholders.
                    var cmdItemRef = new SMSSequenceItem(cmd);
                    cmdItemRef.AdjustForCaller(seqExecCmd);
                    var subseq = cmd as SMSCommandSequence;
                    if (subseq == null)
                    {
                        // A name is looked up as a sequence before it is looked up as a command.
                        // If a name exists in both dictionaries, the sequence wins.
                        if (Settings != null && Settings.NamedSequences.ContainsKey(cmd.CommandName))
                            subseq = Settings.NamedSequences[cmd.CommandName];
                    }

                    if (subseq != null)
                    {
                        // There is no recursion guard. A sequence that names itself, directly or
                        // through others, recurses without end.
                        sei = Create(subseq, cmdItemRef, Settings);
                    }
                    else
                    {
                        if(Settings != null && Settings.NamedCommands.ContainsKey(cmd.CommandName))
                            sei = SMSExecCommand.Create(Settings.NamedCommands[cmd.CommandName], cmdItemRef);
                    }
                }
                
                // Children that resolve to nothing are dropped silently. Because of this, indexes
                // in the result can shift against the source list.
                if(sei != null)
                    seqExecCmd.Commands.Add(sei);
            }

            return new SMSExecSequence(seqExecCmd, si);
        }

        /// <summary>
        /// Entry point - convert an SMSSequecneItem to an executable object 
        /// </summary>
        public static SMSExecSequence Create(SMSSequenceItem si, CommanderSettings Settings)
        {
            if (Settings == null || si == null)
                return null;

            if (!Settings.NamedSequences.ContainsKey(si.CommandName))
                return null;

            return Create(Settings.NamedSequences[si.CommandName], si, Settings);
        }

        /// <summary>
        /// Entry point - convert an SMSExecuteItem to an executable object 
        /// </summary>
        /// <remarks>
        /// used for deep copies over objects, where the source objects need to be shared - as nested sequences need this for the execution callstack
        /// </remarks>
        public static SMSExecSequence Create(SMSExecItem ei)
        {
            SMSExecSequence es = ei as SMSExecSequence;
            if (es == null) return null;

            // The copy constructor deep-copies the child list as plain items. These are cleared, so
            // only the execution items re-created below are held.
            var seqCopy = new SMSCommandSequence(es.Sequence);
            seqCopy.Commands.Clear();
            foreach (var cmd in es.Sequence.Commands)
            {
                var cmdRef = cmd as SMSExecItem;
                if (cmdRef != null)
                    cmdRef = SMSExecItem.Create(cmdRef);

                if (cmdRef != null)
                    seqCopy.Commands.Add(cmdRef);
            }

            return new SMSExecSequence(seqCopy, ei);

        }
        #endregion

        /// <summary>
        /// Accessor to the sequence
        /// </summary>
        /// <remarks>
        /// Use the special internal copy constructor here for sanity reasons, but actually there should be no modifications made to the SMSSequence 
        /// that should persist past the end of execution, so probably not needed.
        /// </remarks>
        public SMSCommandSequence Sequence => executable as SMSCommandSequence;

        /// <summary>
        /// Calls the executables name - as its not a settings based class, things like Undefined are resolved as defaults and not part of the settings, which is what the SMSSequenceItem deriveds from
        /// </summary>
        public override string Name
        {
            get
            {
                return Sequence?.SequenceName ?? base.Name;
            }
        }

        #region methods
        /// <summary>
        /// Set values to this sequence
        /// </summary>
        /// <remarks>
        ///  Parses and verifies everything - expects a list of same indexes as in Sequence.Commands, which may not be null, and then may be o type of WriteSpecialParameters or subtype of Sequence
        /// </remarks>
        public string setValues(List<object> values)
        {
            if (Sequence == null)
                return DataPro_Commander.SFResult_ErrorSequenceStructure;

            if (values == null)  //No Values, but that's ok - e.g. void sequences, that ignore free inputs or nested sequences with no free input available
                return null;

            // Extra values beyond the command count, and commands beyond the value count, are
            // ignored. For example, 5 values against 3 commands uses only the first 3.
            int end = Math.Min(values.Count, Sequence.Commands.Count);
            for(int i = 0; i < end; i++)
            {
                // A null value skips that slot, so callers can fill just some positions.
                if(values[i] != null && Sequence.Commands[i] != null)
                {
                    string error = null;

                    var exCmd = Sequence.Commands[i] as SMSExecCommand;
                    if (exCmd != null)
                    {
                        error = exCmd.setValues(values[i]);
                        if (!string.IsNullOrWhiteSpace(error))
                            return error;
                    }
                    else
                    {
                        var exSeq = Sequence.Commands[i] as SMSExecSequence;
                        if(exSeq == null)
                            return DataPro_Commander.SFResult_ErrorSequenceStructure;

                        // A nested sequence takes its part as a list. Anything else becomes null
                        // here and counts as "no values" rather than as an error.
                        error = exSeq.setValues(values[i] as List<object>);
                        if (!string.IsNullOrWhiteSpace(error))
                            return error;
                    }
                }
            }

            // Success returns an empty string, whereas the command variant returns null. Callers
            // test this with IsNullOrWhiteSpace, which treats both the same.
            return string.Empty;
        }
        #endregion

        private SMSExecSequence(SMSCommandSequence seq, SMSSequenceItem eI) : base(seq, eI)
        {
        }
    }
}
