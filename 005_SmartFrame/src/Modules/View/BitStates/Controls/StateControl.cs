using System.Drawing;
using System.Windows.Forms;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;

namespace SmartFrame.Modules.View.BitStates.Controls
{
	public enum BitStates
	{ 
	  Unknown,
		On,
		Off
	}

  /// <summary>
  /// A new instance has State Unknown (the first enum value), is light grey and shows "?" until a
  /// bit value comes in.
  /// </summary>
  public class States
  { 
    public BitStates State;
		public int StateControlID;
		public Color StateColor = Color.LightGray;
		public string StateText = "?";
  }
}
