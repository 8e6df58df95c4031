/*
 * A Windows Forms dialog with no controls or behaviour of its own.
 */
using System.Windows.Forms;

namespace SmartFrame.App.Forms.Helper
{
	public class HWSelectionDialog : Form
	{
		public HWSelectionDialog()
		{
		}
	}
}
