/*
 * Shows a text input between optional prefix and postfix labels and reports each committed edit
 * once through InputTextChanged. The text is snapshotted when the input gains keyboard focus.
 * Pressing Return or losing focus compares the current text with that snapshot, raises the event
 * only if they differ, and then takes a new snapshot. Pasting is forwarded as is through the Paste
 * event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SmartFrame.WPF.Controls
{
    /// <summary>
    /// Interaction logic for TextBlockWithPrefix.xaml
    /// </summary>
    public partial class TextBlockWithPrefix : UserControl
    {
        public TextBlockWithPrefix()
        {
            InitializeComponent();
            DataObject.AddPastingHandler(Input, OnPaste);
            Input.GotKeyboardFocus += Input_GotKeyboardFocus;
            Input.LostKeyboardFocus += Input_LostKeyboardFocus;
            Input.KeyUp += Input_KeyUp;
        }

        public event EventHandler InputTextChanged;

        /// <summary>
        /// Return commits when the key is released. Marking it handled stops the event from
        /// bubbling further.
        /// </summary>
        private void Input_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                OnTextChanged();
            }
        }

        private void Input_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            OnTextChanged();
        }

        private void Input_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ReinitOldText();
        }

        private void ReinitOldText()
        {
            oldText = Input.Text;
        }

        private void OnTextChanged()
        {
            // string.Compare here is culture-sensitive and case-sensitive, so a change in letter
            // case alone counts as an edit.
            if (string.Compare(oldText, Input.Text)!=0)
            {
                if (InputTextChanged!=null)
                {
                    InputTextChanged(this, new EventArgs());
                }
                ReinitOldText();
            }
        }

        public delegate void PastingEventHandler(object sender, DataObjectPastingEventArgs e);
        public event PastingEventHandler Paste;

        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            if (Paste != null)
            {
                Paste(sender, e);
            }
        }

        private string oldText = string.Empty;
        /// <summary>
        /// Empty or null text leaves the input as it is. For prefix and postfix, null collapses the
        /// label, while an empty string leaves it visible with its current content.
        /// </summary>
        public void Init(string text,string prefix, string postfix)
        {
            if (!string.IsNullOrEmpty(text))
            {
                Input.Text = text;
            }
            if (!string.IsNullOrEmpty(prefix))
            {
                Prefix.Content = prefix;
            }
            else if (prefix == null)
            {
                Prefix.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (!string.IsNullOrEmpty(postfix))
            {
                Postfix.Content = postfix;
            }
            else if (postfix == null)
            {
                Postfix.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
    }
}
