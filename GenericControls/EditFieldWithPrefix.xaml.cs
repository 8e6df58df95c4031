/*
 * Text input with a prefix and postfix label that raises InputTextChanged only when an edit is
 * committed. Gaining keyboard focus records the current text as the baseline. Losing focus or
 * pressing Return compares the text against that baseline. Pastes into the box are forwarded
 * through the Paste event.
 */
using System;
using System.Windows;
using System.Windows.Input;


namespace SmartFrame.WPF.Controls
{
	/// <summary>
	/// Interaction logic for EditFieldWithPrefix.xaml
	/// </summary>
	public partial class EditFieldWithPrefix
	{
		/// <summary>
		/// Baseline text taken when focus arrives, so leaving the field unchanged raises no event.
		/// </summary>
		private string oldText = string.Empty;

		public event EventHandler InputTextChanged;

		public EditFieldWithPrefix()
		{
			this.InitializeComponent();
			DataObject.AddPastingHandler(this.Input, this.OnPaste);
			Input.GotKeyboardFocus += Input_GotKeyboardFocus;
			Input.LostKeyboardFocus += Input_LostKeyboardFocus;
			Input.KeyUp += Input_KeyUp;
		}

		void Input_KeyUp(object sender, KeyEventArgs e)
		{
			// Return commits the edit without leaving the field; marking it handled stops the key
			// going further.
			if (e.Key == Key.Return)
			{
				e.Handled = true;
				OnTextChanged();
			}
		}

		void Input_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			OnTextChanged();
		}

		void Input_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			ReinitOldText();
		}

		private void ReinitOldText()
		{
			oldText = Input.Text;
		}

		private void OnTextChanged()
		{
			// Raises the event only on a real difference, then moves the baseline so a second
			// commit of the same text stays silent.
			if (string.Compare(oldText, Input.Text) != 0)
			{
				if (InputTextChanged != null)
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

		/// <summary>
		/// For prefix and postfix, null hides the label while an empty string leaves it visible
		/// with its current content; an empty text keeps the existing input.
		/// </summary>
		public void Init(string text, string prefix, string postfix)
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
				Prefix.Visibility = System.Windows.Visibility.Hidden;
			}

			if (!string.IsNullOrEmpty(postfix))
			{
				Postfix.Content = postfix;
			}
			else if (postfix == null)
			{
				Postfix.Visibility = System.Windows.Visibility.Hidden;
			}
		}
	}
}
