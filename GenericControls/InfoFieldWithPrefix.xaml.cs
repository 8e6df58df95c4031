/*
 * Read-only style field with prefix and postfix labels; Init fills the text and captions.
 */
using System.Windows;

namespace SmartFrame.WPF.Controls
{
	/// <summary>
	/// Interaction logic for InfoFieldWithPrefix.xaml
	/// </summary>
	public partial class InfoFieldWithPrefix
	{
		public InfoFieldWithPrefix()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Null prefix or postfix hides that label, while empty keeps it visible; empty text keeps
		/// the existing input.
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
