using SmartFrame.Basic;
using System;


// ReSharper disable once CheckNamespace
namespace SmartFrame.App.Manager
{
    /// <summary>
    /// Holds a message string and a switch level
    /// </summary>
    public class LogEntry : INotifyPropertyChangedImpl, ILogEntry
    {
        /// <summary>
        /// A macro has the form "${Name:value}", for example "${SwitchLevel:4}".
        /// </summary>
        public const string MacroPrefix = "${";
        public const string MacroSufix = "}";
        public const string MacroValuePrefix = ":";

        public const string LevelMacro = "SwitchLevel";
        public const string ModuleMacro = "Module";
        public const string SubmoduleMacro = "SubModule";
        public const string ForceOutputMacro = "ForceOutput";

        private DateTime timestamp = DateTime.MinValue;

        private SwitchLevel level;

        private string message = string.Empty;

        private string module = string.Empty;

        private string submodule = string.Empty;

        private bool forceOutput;

        public SwitchLevel Level
        {
            get
            {
                return level;
            }
            set
            {
                if (level != value)
                {
                    level = value;
                    NotifyPropertyChanged("Level");
                }
            }
        }

        public DateTime Timestamp
        {
            get
            {
                return timestamp;
            }
            set
            {
                if (!timestamp.Equals(value))
                {
                    timestamp = value;
                    NotifyPropertyChanged("Timestamp");
                }
            }
        }

        public string Message
        {
            get
            {
                return message;
            }
            set
            {
                if (message != value)
                {
                    message = value;
                    NotifyPropertyChanged("Message");
                }
            }
        }

        public string Module
        {
            get
            {
                return module;
            }
            set
            {
                if (module != value)
                {
                    module = value;
                    NotifyPropertyChanged(ModuleMacro);
                }
            }
        }

        public string Submodule
        {
            get
            {
                return submodule;
            }
            set
            {
                if (submodule != value)
                {
                    submodule = value;
                    NotifyPropertyChanged("Submodule");
                }
            }
        }

        public bool ForceOutput
        {
            get
            {
                return forceOutput;
            }
            set
            {
                if (forceOutput != value)
                {
                    forceOutput = value;
                    NotifyPropertyChanged(ForceOutputMacro);
                }
            }
        }

        /// <summary>
        /// default constructor
        /// </summary>
        public LogEntry() { }

        /// <summary>
        /// Constructor for getting a log entry by constructing the log entry data by given parameters
        /// </summary>
        /// <param name="level">log level</param>
        /// <param name="time">log entry time stamp</param>
        /// <param name="message">log message</param>
        public LogEntry(SwitchLevel level, DateTime time, string message)
        {
            Level = level;
            Timestamp = time;
            Message = message;
        }

        /// <summary>
        /// Constructs a log entry by given source:
        /// The time stamp is DateTime.Now, Module, and submodule are empty, force output is false,
        /// But if source includes macros for log level, module, submodule, and force output, the corresponding
        /// parameters are set.
        /// Subsequently, the message is built from the given source without macros.
        /// Exam: source: "${Module:Module1} This is an exam message"
        ///       => Level : default (no level macro given)
        ///       => Timestamp: DateTime.Now (time of creation of the entry)
        ///       => Message: "This is an exam message"
        ///       => Module: "Module1"
        ///       => Submodule: string.Empty
        ///       => ForceOutput: false
        ///       
        /// Source format: "{0}{1}{2}{3}{4} {5}", MacroPrefix, [macro name], MacroValuePrefix, [macro value], MacroSufix, [message]
        /// other exam: "${Module:Module1}${SubModule:Submodule2} This is an exam message" => Module = "Module1", Submodule = "Submodule2"
        /// </summary>
        public LogEntry(string source)
        {
            // The timestamp is always the creation time, since the source has no time macro.
            Timestamp = DateTime.Now;

            string level = getMacroValue(source, LevelMacro) ?? String.Empty;
            try
            {
                int iLevel;
                // Only integers 0 to 5 set the level. Anything else leaves the default.
                if (int.TryParse(level, out iLevel) && (0 <= iLevel) && (6 > iLevel))
                {
                    Level = (SwitchLevel)iLevel;
                }
            }
            catch
            {
                Level = SwitchLevel.Off;
            }

            Module = getMacroValue(source, ModuleMacro) ?? String.Empty;
            Submodule = getMacroValue(source, SubmoduleMacro) ?? String.Empty;
            // True whenever the macro is present, whatever its value, so even
            // "${ForceOutput:false}" forces output.
            ForceOutput = (getMacroValue(source, ForceOutputMacro) != null);
            Message = getMessage(source);
        }

        public override string ToString()
        {
            // The timestamp is formatted with the current culture.
            return string.Format("{0}, {1}, {2}", Timestamp, Level, Message);
        }

        /// <summary>
        /// Searches from the first "${" for "${" followed by the macro name, then takes the
        /// text between the next ":" and the next "}".
        /// </summary>
        private string getMacroValue(string source, string macroName)
        {
            int iStart = source.IndexOf(MacroPrefix);
            if (0 > iStart)
                return null;

            int iMacroName = source.IndexOf(MacroPrefix + macroName, iStart) + MacroPrefix.Length;
            if (MacroPrefix.Length > iMacroName)
                return null;

            int iValue = source.IndexOf(MacroValuePrefix, iMacroName + macroName.Length);
            if (0 > iValue)
                return null;

            iValue += MacroValuePrefix.Length;
            int iEnd = source.IndexOf(MacroSufix, iValue);
            if (0 > iEnd)
                return null;

            return source.Substring(iValue, iEnd - iValue);
        }


        /// <summary>
        /// Removes macros one at a time, recursing until none remain. One space before a macro, or
        /// after a macro at the start, goes with it, so "${Module:M1} Text" gives "Text".
        /// </summary>
        private string getMessage(string source)
        {
            int iStart = source.IndexOf(MacroPrefix);
            if (0 > iStart)
                return source;

            int iEnd = source.IndexOf(MacroSufix, iStart + MacroPrefix.Length);
            if (0 > iEnd)
                return source;

            if ((0 < iStart) && (' ' == source[iStart - 1]))
                --iStart;

            if ((0 == iStart) && (iEnd + 1 < source.Length) && (' ' == source[iEnd + 1]))
                ++iEnd;

            return getMessage(source.Remove(iStart, (iEnd + 1) - iStart));
        }
    }
}
