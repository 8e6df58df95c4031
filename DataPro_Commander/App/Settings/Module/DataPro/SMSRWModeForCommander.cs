/*
 * Holds a sequence item's read/write mode and whether that mode is fixed. The adjust methods copy
 * a caller's mode onto this object or onto a command unless the target's mode is fixed or the
 * caller's mode is null. LogString picks the mode to show without changing anything.
 */
using System;
using SmartFrame.Modules.View.SMSCommand;

namespace SmartFrame.App.Settings.Module.DataPro
{
    /// <summary>
    /// Read/write mode of a sequence item; a mode that is not fixed takes the caller's mode, null leaves it open.
    /// </summary>
    [Serializable]
    public class SMSRWModeForCommander : Basic.INotifyPropertyChangedImpl
    {
        bool rwFixed;
        public bool RWFixed
        {
            get { return rwFixed; }
            set
            {
                if (rwFixed != value)
                {
                    rwFixed = value;
                    NotifyPropertyChanged(nameof(RWFixed));
                }
            }
        }

        /// <summary>
        /// Null means no mode is chosen, so the command's own mode applies.
        /// </summary>
        ReadWriteModes? parReadWrite;
        public ReadWriteModes? ParReadWrite
        {
            get { return parReadWrite; }
            set
            {
                if (!object.Equals(parReadWrite, value))
                {
                    parReadWrite = value;
                    NotifyPropertyChanged(nameof(ParReadWrite));
                }
            }
        }

        public SMSRWModeForCommander() { }

        /// <summary>
        /// Sets the fields directly, without change notifications.
        /// </summary>
        public SMSRWModeForCommander(bool rwFixed, ReadWriteModes? rw)
        {
            this.rwFixed = rwFixed;
            parReadWrite = rw;
        }

        /// <summary>
        /// A null command gives a mode that is not fixed and a null mode.
        /// </summary>
        public SMSRWModeForCommander(SMSCommand cmd) : this(cmd?.RWFixed ?? false, cmd?.ParReadWrite) { }

        public SMSRWModeForCommander(SMSRWModeForCommander other) : this(other?.RWFixed ?? false, other?.ParReadWrite) { }

        public void AdjustForCaller(SMSRWModeForCommander caller)
        {
            if (caller == null || RWFixed || caller.ParReadWrite == null)
                return;
            ParReadWrite = caller.ParReadWrite;
        }

        public static void AdjustCommandForCaller(SMSCommand cmd, SMSRWModeForCommander caller)
        {
            if (cmd == null || caller == null || cmd.RWFixed || caller.ParReadWrite == null)
                return;
            // Value cannot throw here, because a null caller mode has already returned above.
            cmd.ParReadWrite = caller.ParReadWrite.Value;
        }

        public string LogString(bool rwFixed, ReadWriteModes rw)
        {
            // If the given rwFixed is false and ParReadWrite is WriteRead, WriteRead is shown; if
            // rwFixed is true, rw is shown instead.
            return CommandUtil.RWString((RWFixed || rwFixed || ParReadWrite == null) ? rw : ParReadWrite.Value);
        }
    }
}
