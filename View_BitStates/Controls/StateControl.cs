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

  /// <summary>
  /// One lamp of the bit view: a circle in BitState.StateColor above the bit number
  /// (StateControlID) and BitState.StateText.
  /// </summary>
  public class StateControl : UserControl
  {
    public States BitState = new States();

    public StateControl()
    {
      this.Size = new Size(20, 44);
      this.Font = new Font(FontFamily.GenericSansSerif, 6f);
      this.DoubleBuffered = true;
    }

    /// <summary>
    /// Redraws the lamp with the colour and text BitState holds now.
    /// </summary>
    public void UpdateSensorState()
    {
      this.Invalidate();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);
      int d = this.Width - 3;
      using (SolidBrush brush = new SolidBrush(this.BitState.StateColor))
      {
        e.Graphics.FillEllipse(brush, 1, 1, d, d);
      }
      e.Graphics.DrawEllipse(Pens.Black, 1, 1, d, d);
      using (StringFormat format = new StringFormat { Alignment = StringAlignment.Center })
      {
        e.Graphics.DrawString(this.BitState.StateControlID.ToString(), this.Font, Brushes.Black, new RectangleF(0, d + 3, this.Width, 10), format);
        e.Graphics.DrawString(this.BitState.StateText, this.Font, Brushes.Black, new RectangleF(-4, d + 13, this.Width + 8, 10), format);
      }
    }
  }
}
