/*
 * File path input with a prefix label that forwards pastes into the box through the Paste event,
 * reusing the delegate type of EditFieldWithPrefix.
 */
using System.Windows;

namespace SmartFrame.WPF.Controls
{
	/// <summary>
	/// Interaction logic for FileSelector.xaml
	/// </summary>
	public partial class FileSelector
	{
		public FileSelector()
		{
			this.InitializeComponent();
			DataObject.AddPastingHandler(this.Input, this.OnPaste);
		}

		public event EditFieldWithPrefix.PastingEventHandler Paste;

		private void OnPaste(object sender, DataObjectPastingEventArgs e)
		{
			if (Paste != null)
			{
				Paste(sender, e);
			}
		}

		/// <summary>
		/// A null prefix hides the label, while an empty one keeps it shown unchanged.
		/// </summary>
		public void Init(string file, string prefix)
		{
			if (!string.IsNullOrEmpty(file))
			{
				Input.Text = file;
			}

			if (!string.IsNullOrEmpty(prefix))
			{
				Prefix.Content = prefix;
			}
			else if (prefix == null)
			{
				Prefix.Visibility = System.Windows.Visibility.Hidden;
			}
		}
	}
}
