/*
 * Holds a command or a sequence together with its stored settings item and an unsaved-edits flag.
 * It raises change notifications for its own properties and passes on those of the held command or
 * sequence. The Command and Sequence setters move a forwarding subscription from the old object to
 * the new one, so only the object currently held can raise events through this item.
 */
using System.ComponentModel;
using SmartFrame.App.Settings.Module.DataPro;

namespace SmartFrame.Modules.View.SequenceCommander
{
    /// <summary>
    /// One entry of the commander lists: a named command or a named sequence, the settings item
    /// stored for it and whether it holds unsaved edits. Changes of the command or sequence are
    /// passed on with their own sender.
    /// </summary>
    public class SequenceCommanderEditItem : Basic.INotifyPropertyChangedImpl
    {
        /// <summary>
        /// A shared instance with nothing set, so Valid is false for it.
        /// </summary>
        public static readonly SequenceCommanderEditItem EmptyEditItem = new SequenceCommanderEditItem();

        private SMSCommand.SMSCommand command;
        public SMSCommand.SMSCommand Command
        {
            get { return command; }
            set
            {
                // Returning on an equal value keeps the forwarder from being subscribed twice to
                // the same object and stops a change that did not happen from being raised; the
                // Sequence setter does the same.
                if (object.Equals(command, value))
                    return;
                if (command != null)
                    command.PropertyChanged -= Forward_PropertyChanged;
                command = value;
                if (command != null)
                    command.PropertyChanged += Forward_PropertyChanged;
                NotifyPropertyChanged(nameof(Command));
            }
        }

        private SMSCommandSequence sequence;
        public SMSCommandSequence Sequence
        {
            get { return sequence; }
            set
            {
                if (object.Equals(sequence, value))
                    return;
                if (sequence != null)
                    sequence.PropertyChanged -= Forward_PropertyChanged;
                sequence = value;
                if (sequence != null)
                    sequence.PropertyChanged += Forward_PropertyChanged;
                NotifyPropertyChanged(nameof(Sequence));
            }
        }

        public SMSSequenceItem Item { get; set; }

        private bool isDirty;
        public bool IsDirty
        {
            get { return isDirty; }
            set
            {
                if (isDirty == value)
                    return;
                isDirty = value;
                NotifyPropertyChanged(nameof(IsDirty));
            }
        }

        public bool ValidCommand => command != null;
        public bool ValidSequence => sequence != null;
        public bool Valid => ValidCommand || ValidSequence;

        public void Notify(string info)
        {
            NotifyPropertyChanged(info);
        }

        /// <summary>
        /// Re-raises with the original sender, so listeners see the command or sequence as the
        /// source of the change, not this item.
        /// </summary>
        private void Forward_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged(sender, e);
        }
    }
}
