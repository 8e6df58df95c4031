/*
 * Shows up to two drag-and-drop templates, TMIB and Moxa, each made of a control point, an image
 * and a header image, and turns left-button gestures on them into Data requests sent through
 * RequestExecute. A left press on a template sends FETCH and stores its hit code in movingHotSpot.
 * A drag then moves that template and sends MOVE, or sends MOVE_MAP while the cursor is outside
 * the client area. A release or double-click sends DROP or DROP_MOXA and calls Reset. Reset
 * returns both templates to their default positions and matches the drawables to ShowTMIB and
 * ShowMoxa; it also runs on construction, resize and DPI change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using SmartFrame.WPF.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
	public class TMIBAddProxy : BaseProxy
	{

		/// <summary>
		/// isOn reads these flags directly, but the drawables list only follows a change at the
		/// next Reset.
		/// </summary>
		public bool ShowTMIB { get; set; } = true;
		public bool ShowMoxa { get; set; } = true;

		/// <summary>
		/// Offset from a template's control point to its image's top-left corner, in unscaled
		/// units. isOn also uses it as the hit box: within 24 to either side of the point and up to
		/// 55 above it.
		/// </summary>
		private const double imgOffsetX = -24;
		private const double imgOffsetY = -55;

		private ControlPoint PointTMIB { get; set; }
		private DrawableProxy TMIBHead { get; set; }
		private DrawableProxy NewTMIB { get; set; }
		private DrawableProxy ImageTMIB { get; set; }

		private ControlPoint PointMoxa { get; set; }
		private DrawableProxy MoxaHead { get; set; }
		private DrawableProxy NewMoxa { get; set; }
		private DrawableProxy ImageMoxa { get; set; }

		public TMIBAddProxy(MDXTMEMControl master) : base(master)
		{
			PointTMIB = new ControlPoint();
			System.Drawing.Size size = Resources.TMIB_front.Size;
			// The TMIB image is drawn at a quarter of its resource size in both dimensions.
			size.Width /= 4;
			size.Height /= 4;
			ImageTMIB = new DrawableProxy(new ImageControl(new Bitmap(Resources.TMIB_front, size)) { Level = DX3DPrimitive.Levels.level2 });
			TMIBHead = new DrawableProxy(new ImageControl(Resources.newTMIB));
			NewTMIB = new DrawableProxy(PointTMIB);

			PointMoxa = new ControlPoint();
			ImageMoxa = new DrawableProxy(new ImageControl(Resources.MOXA_48x48) { Level = DX3DPrimitive.Levels.level2 });
			// The Moxa header uses the same resource as the TMIB header; Reset shifts it right
			// when both templates are shown.
			MoxaHead = new DrawableProxy(new ImageControl(Resources.newTMIB));
			NewMoxa = new DrawableProxy(PointMoxa);

			// Reset reads TMEMControl, so it relies on base(master) having already set it.
			Reset();
		}

		/// <summary>
		/// Default positions are in unit coordinates and go through ToPixel in Reset.
		/// </summary>
		private static System.Windows.Point DefaultPointTMIB = new System.Windows.Point(32, 80);
		/// <summary>
		/// The integer expression is 32 + 70 = 102, placing the Moxa template 70 units right of the
		/// TMIB one; this matches the header shift in Reset.
		/// </summary>
		private static System.Windows.Point DefaultPointMoxa = new System.Windows.Point(96 * 32 / 96 + 70, 80);

		/// <summary>
		/// Moxa hit codes are raised by this amount so that a single int can name either template.
		/// For example, a Moxa point code of 0 becomes 10000, and a hit on the Moxa image alone
		/// becomes 10000.
		/// </summary>
		public static readonly int MoxaHitCodeOffset = 10000;

		public enum Action { FETCH, MOVE, DROP, DROP_MOXA, MOVE_MAP }

		public class Data : MouseEventArgs
		{
			public Data(MouseEventArgs ma) : base(ma.Button, ma.Clicks, ma.X, ma.Y, ma.Delta) { }
			public Data() : base(MouseButtons.None, 0, 0, 0, 0) { }

			public Action Action { get; set; }
			public System.Windows.Point At { get; set; }
		}

		/// <summary>
		/// Returns a TMIB code below MoxaHitCodeOffset, a Moxa code at or above it, or NoHit. TMIB
		/// is tested first, so where the two overlap TMIB wins, and a hidden template is never hit.
		/// </summary>
		private int isOn(System.Windows.Point at)
		{
			int hit = ShowTMIB ? PointTMIB.getHit(new System.Windows.Point(at.X, at.Y), TMEMControl) : ControlPoint.NoHit;
			if (0 > hit)
			{
				hit = ShowMoxa ? PointMoxa.getHit(new System.Windows.Point(at.X, at.Y), TMEMControl) : ControlPoint.NoHit;
				if (0 > hit)
				{
					// Neither control point was hit, so the click still counts as the sensor
					// template (code 0) if it lies within the sensor image width, or as the
					// gateway template if it lies within the gateway image width; anything
					// farther away, or above or below the image, returns NoHit.
					if (Math.Abs(at.X - PointTMIB.point.X) > Math.Abs(imgOffset.X) ||
					   (at.Y < PointTMIB.point.Y + imgOffset.Y || at.Y > PointTMIB.point.Y))
					{
						if (Math.Abs(at.X - PointMoxa.point.X) > Math.Abs(imgOffset.X) ||
							(at.Y < PointMoxa.point.Y + imgOffset.Y || at.Y > PointMoxa.point.Y))
							return ControlPoint.NoHit;
						hit = MoxaHitCodeOffset;
					}
					else
						hit = 0;
				}
				else
					hit += MoxaHitCodeOffset;

			}
			return hit;
		}
		public override bool MouseHelpActive => true;

		/// <summary>
		/// Returns help texts keyed by mouse gesture. A negative code gives null, a positive code
		/// gives the Moxa texts and zero gives the TMIB texts; isOn is evaluated again for each
		/// test.
		/// </summary>
		public override IDictionary<string, string> HelpMouseDown(System.Drawing.Point at)
		{
			System.Windows.Point p = new System.Windows.Point(at.X, at.Y);
			if (0 > isOn(p))
				return null;
			if (0 < isOn(p))
				return new Dictionary<string, string>
				{
					{ $"{SmartFrame.WPF.Controls.Properties.Resources.KeyStr_MouseMiddle} {SmartFrame.WPF.Controls.Properties.Resources.KeyStr_Click}", string.Empty},
					{ $"{SmartFrame.WPF.Controls.Properties.Resources.KeyStr_MouseLeft} {SmartFrame.WPF.Controls.Properties.Resources.KeyStr_Ctrl} {SmartFrame.WPF.Controls.Properties.Resources.KeyStr_Alt}", Resources.MHelp_AddMoxaDiscard },
					{ $"{SmartFrame.WPF.Controls.Properties.Resources.KeyStr_MouseLeft} {SmartFrame.WPF.Controls.Properties.Resources.KeyStr_Drag}", Resources.MHelp_AddMoxaPosition },
					{ $"{SmartFrame.WPF.Controls.Properties.Resources.KeyStr_MouseLeft} {SmartFrame.WPF.Controls.Properties.Resources.KeyStr_DoubleClick}", Resources.MHelp_AddMoxaCreate }
				};
			if (0 == isOn(p))
				return new Dictionary<string, string>
				{
					{ $"{SmartFrame.WPF.Controls.Properties.Resources.KeyStr_MouseMiddle} {SmartFrame.WPF.Controls.Properties.Resources.KeyStr_Click}", string.Empty},
					{ $"{SmartFrame.WPF.Controls.Properties.Resources.KeyStr_MouseLeft} {SmartFrame.WPF.Controls.Properties.Resources.KeyStr_Ctrl} {SmartFrame.WPF.Controls.Properties.Resources.KeyStr_Alt}", Resources.MHelp_AddTMIBDiscard },
					{ $"{SmartFrame.WPF.Controls.Properties.Resources.KeyStr_MouseLeft} {SmartFrame.WPF.Controls.Properties.Resources.KeyStr_Drag}", Resources.MHelp_AddTMIBPosition },
					{ $"{SmartFrame.WPF.Controls.Properties.Resources.KeyStr_MouseLeft} {SmartFrame.WPF.Controls.Properties.Resources.KeyStr_DoubleClick}", Resources.MHelp_AddTMIBCreate }
				};
			return null;
		}
		public override bool HandleMouseDown(MouseEventArgs e)
		{
			System.Windows.Point at = new System.Windows.Point(e.X, e.Y);
			int hit = isOn(at);
			// Every code at or below NoHit is ignored, so the event passes to other handlers.
			if (ControlPoint.NoHit >= hit)
				return false;
			// A remove gesture, listed in the help as left click with Ctrl and Alt, discards the
			// drag by calling Reset.
			if (isRemoveEvent(e))
			{
				Reset();
				return true;
			}
			if (MouseButtons.Left == e.Button)
			{
				// Move, up and double-click handlers act only after this hit code is stored.
				movingHotSpot = hit;
				Data data = new Data(e);
				data.Action = Action.FETCH;
				data.At = CoordTrafo.ScreenToWorld(at);
				RequestExecute(data);
				return true;
			}
			return base.HandleMouseDown(e);
		}
		/// <summary>
		/// A left release while a template is held counts as a drop, so every drag ends with DROP
		/// or DROP_MOXA and a Reset.
		/// </summary>
		public override bool HandleMouseUp(MouseEventArgs e)
		{
			if (MouseButtons.Left != e.Button || ControlPoint.NoHit == movingHotSpot)
				return base.HandleMouseUp(e);
			else
				return HandleMouseDoubleClick(e);
		}
		public override bool HandleMouseMove(MouseEventArgs e)
		{
			if (ControlPoint.NoHit == movingHotSpot)
				return base.HandleMouseMove(e);
			if (e.Button == MouseButtons.Left)
			{
				System.Windows.Point at = new System.Windows.Point(e.X, e.Y);
				Data data = new Data(e);
				data.At = CoordTrafo.ScreenToWorld(at);
				// Outside the client rectangle the template stays at its last inside position and
				// only MOVE_MAP is reported. The point is kept in screen pixels, while data.At
				// carries world coordinates.
				if (TMEMControl.ClientRectangle.Contains(e.Location))
				{
					if (movingHotSpot < MoxaHitCodeOffset)
					{
						PointTMIB.point = at;
						ImageTMIB.Translation.X = e.X + imgOffset.X;
						ImageTMIB.Translation.Y = e.Y + imgOffset.Y;
						ImageTMIB.isDirty = true;
					}
					else
					{
						PointMoxa.point = at;
						ImageMoxa.Translation.X = e.X + imgOffset.X;
						ImageMoxa.Translation.Y = e.Y + imgOffset.Y;
						ImageMoxa.isDirty = true;
					}
					data.Action = Action.MOVE;
				}
				else
					data.Action = Action.MOVE_MAP;
				RequestExecute(data);
				TMEMControl.Invalidate();
				return true;
			}
			return false;
		}

		public override bool HandleMouseDoubleClick(MouseEventArgs e)
		{
			if (ControlPoint.NoHit == movingHotSpot)
				return base.HandleMouseDoubleClick(e);
			if (e.Button == MouseButtons.Left)
			{
				Data data = new Data(e);
				if (movingHotSpot < MoxaHitCodeOffset)
				{
					// The drop uses the stored point, not the event position, so a release outside
					// the control drops at the last position inside it.
					data.At = CoordTrafo.ScreenToWorld(PointTMIB.point);
					data.Action = Action.DROP;
				}
				else
				{
					data.At = CoordTrafo.ScreenToWorld(PointMoxa.point);
					data.Action = Action.DROP_MOXA;
				}
				RequestExecute(data);
				// Clears movingHotSpot, so later moves and releases fall through to the base
				// handlers.
				Reset();
				return true;
			}
			return false;
		}
		protected override void Master_SizeChanged(object sender, EventArgs e)
		{
			// Reset runs before the base handler so that the defaults are recomputed through
			// ToPixel for the new size.
			Reset();
			base.Master_SizeChanged(sender, e);
		}
		public void Reset()
		{
			// The Contains checks keep repeated Reset calls from adding a drawable twice.
			if (ShowTMIB)
			{
				if (!drawables.Contains(TMIBHead))
					drawables.Add(TMIBHead);
				if (!drawables.Contains(ImageTMIB))
					drawables.Add(ImageTMIB);
				if (!drawables.Contains(NewTMIB))
					drawables.Add(NewTMIB);
			}
			else
			{
				drawables.Remove(TMIBHead);
				drawables.Remove(ImageTMIB);
				drawables.Remove(NewTMIB);
			}
			if (ShowMoxa)
			{
				if (!drawables.Contains(MoxaHead))
					drawables.Add(MoxaHead);
				if (!drawables.Contains(ImageMoxa))
					drawables.Add(ImageMoxa);
				if (!drawables.Contains(NewMoxa))
					drawables.Add(NewMoxa);
			}
			else
			{
				drawables.Remove(MoxaHead);
				drawables.Remove(ImageMoxa);
				drawables.Remove(NewMoxa);
			}
			movingHotSpot = ControlPoint.NoHit;
			PointTMIB.point = TMEMControl.ToPixel.Transform(DefaultPointTMIB);
			ImageTMIB.Translation = new System.Windows.Media.TranslateTransform(PointTMIB.point.X + imgOffset.X, PointTMIB.point.Y + imgOffset.Y);
			// The Moxa header is shifted 70 units, scaled to pixels, only when the TMIB header
			// also occupies the left slot.
			MoxaHead.Translation = ShowTMIB ? new System.Windows.Media.TranslateTransform(70 * TMEMControl.DpiScalingToUnit, 0) : null;
			// When TMIB is hidden, the Moxa template takes the TMIB default slot.
			System.Windows.Point p = TMEMControl.ToPixel.Transform(ShowTMIB ? DefaultPointMoxa : DefaultPointTMIB);
			PointMoxa.point = p;
			ImageMoxa.Translation = new System.Windows.Media.TranslateTransform(p.X + imgOffset.X, p.Y + imgOffset.Y);
			// Every drawable is marked dirty so that the next Invalidate redraws all of them at
			// their new translations.
			TMIBHead.isDirty = NewTMIB.isDirty = ImageMoxa.isDirty = MoxaHead.isDirty = NewMoxa.isDirty = ImageTMIB.isDirty = true;
			TMEMControl.Invalidate();
		}

		/// <summary>
		/// Starts unscaled; Master_DPIChanged rescales it by DpiScalingToPixel.
		/// </summary>
		private System.Windows.Point imgOffset = new System.Windows.Point(imgOffsetX, imgOffsetY);

		protected override void Master_DPIChanged(object sender, EventArgs e)
		{
			// The offset must be rescaled before Reset, because Reset uses it to place both
			// images.
			imgOffset = new System.Windows.Point(imgOffsetX * TMEMControl.DpiScalingToPixel, imgOffsetY * TMEMControl.DpiScalingToPixel);
			Reset();
			base.Master_DPIChanged(sender, e);
		}

	}
}
