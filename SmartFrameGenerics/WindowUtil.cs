/*
 * Positions WPF windows and WinForms forms relative to the screen holding an application window.
 * Object arguments dispatch by runtime type to Window or Form overloads, and other types get empty
 * rectangles, false or no move. Screen bounds are device pixels, so Window positions in
 * device-independent units go through the presentation source's matrices both ways. A rectangle
 * counts as on a screen when IsOverlap finds one of its corners inside.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using Point = System.Windows.Point;

namespace SmartFrame.Generic
{
	public static class WindowUtil
	{
		/// <summary>
		/// The window/form is moved to a visible region.
		/// </summary>
		public static bool EnsureWindowVisible(object appWndOrForm, object wndOrForm)
		{
			if (0 == Screen.AllScreens.Length)
				return false;

			Rectangle currentRect = GetScreenBounds(wndOrForm);

			// Only acts when the window or form is not on any screen: a window then gets an empty
			// rectangle, a form the nearest screen, which its rectangle does not meet.
			if (!currentRect.IsEmpty && currentRect.IntersectsWith(GetScreenRect(wndOrForm)))
				return false;

			// If the application Window lies over no screen, bounds are empty and the target
			// becomes device point (0,0).
			Rectangle mainBounds = GetScreenBounds(appWndOrForm);

			if (wndOrForm is Form)
			{
				Form f = (Form)wndOrForm;

				f.Top = mainBounds.Top;
				f.Left = mainBounds.Left;
			}
			else if (wndOrForm is Window)
			{
				Window f = (Window)wndOrForm;

				// Window Left and Top are device-independent, so the device position is converted:
				// at 150% scaling device x 1920 becomes 1280.
				Matrix m = PresentationSource.FromVisual(f).CompositionTarget.TransformFromDevice;

				Point p = m.Transform(new Point(mainBounds.X, mainBounds.Top));

				f.Left = p.X;
				f.Top = p.Y;
			}
			else
				return false;

			return true;
		}

		/// <summary>
		/// The [wndOrForm] window/form is on the same screen as [appWndOrForm]
		/// </summary>
		public static bool IsOnSameScreen(object appWndOrForm, object wndOrForm)
		{
			if (null == appWndOrForm || null == wndOrForm)
				return true;

			Rectangle mainBounds = GetScreenBounds(appWndOrForm);

			Rectangle wndRect = GetScreenRect(wndOrForm);
			// Shrinking by 5 pixels on each side keeps a window whose edge merely touches the
			// screen from counting as on it.
			wndRect.X += 5;
			wndRect.Y += 5;
			wndRect.Width -= 10;
			wndRect.Height -= 10;

			return IsOverlap(mainBounds, wndRect);
		}

		/// <summary>
		/// The [wndOrForm] window/form is moved to the screen of [appWndOrForm]
		/// </summary>
		public static bool MoveToSameScreen(object appWndOrForm, object wndOrForm)
		{
			if (null == appWndOrForm || null == wndOrForm)
				return true;

			if (0 == Screen.AllScreens.Length)
				return false;

			Rectangle mainBounds = GetScreenBounds(appWndOrForm);

			// The window's top-left corner is placed at the top-left of the application's screen.
			if (wndOrForm is Window)
			{
				Window f = (Window)wndOrForm;

				Matrix m = PresentationSource.FromVisual(f).CompositionTarget.TransformFromDevice;

				Point p = m.Transform(new Point(mainBounds.X, mainBounds.Top));

				f.Left = p.X;
				f.Top = p.Y;
			}
			else if (wndOrForm is Form)
			{
				Form f = (Form)wndOrForm;

				f.Top = mainBounds.Top;
				f.Left = mainBounds.Left;
			}
			else
				return false;

			return true;
		}
		/// <summary>
		/// Shifts by a delta in device pixels, converted for a Window and rounded for a Form;
		/// exceptions, such as from a Window without a presentation source, are swallowed.
		/// </summary>
		public static void MoveWindowOrForm(object wndOrForm, double diffLeft, double diffTop)
		{
			try
			{
				if (wndOrForm is Window)
				{
					Window f = (Window)wndOrForm;

					Matrix m = PresentationSource.FromVisual(f).CompositionTarget.TransformFromDevice;

					Point p = m.Transform(new Point(diffLeft, diffTop));

					f.BeginInit();
					f.Left += p.X;
					f.Top += p.Y;
					f.EndInit();
				}
				else if (wndOrForm is Form)
				{
					Form f = (Form)wndOrForm;

					f.Left += (int)Math.Round(diffLeft);
					f.Top += (int)Math.Round(diffTop);
				}
			}
			catch { }
		}

		public static Rectangle GetScreenBounds(object wndOrForm)
		{
			if (wndOrForm is Window)
				return GetScreenBounds((Window)wndOrForm);

			if (wndOrForm is Form)
				return GetScreenBounds((Form)wndOrForm);

			return default(Rectangle);
		}
		public static Rectangle GetScreenBounds(Window wnd)
		{
			Rectangle currentRect = GetScreenRect(wnd);

			// Returns the first screen holding a corner of the window, or an empty rectangle when
			// none does.
			foreach (Screen s in Screen.AllScreens)
				if (IsOverlap(s.Bounds, currentRect))
					return s.Bounds;

			return default(Rectangle);
		}
		public static Rectangle GetScreenBounds(Form form)
		{
			return Screen.FromControl(form).Bounds;
		}

		public static Rectangle GetScreenRect(object wndOrForm)
		{
			if (wndOrForm is Window)
				return GetScreenRect((Window)wndOrForm);

			if (wndOrForm is Form)
				return GetScreenRect((Form)wndOrForm);

			return default(Rectangle);
		}
		public static Rectangle GetScreenRect(Window wnd)
		{
			Matrix m = PresentationSource.FromVisual(wnd).CompositionTarget.TransformToDevice;
			Point p0 = m.Transform(new Point(wnd.Left, wnd.Top));
			// Width and height are transformed on their own, scaling them to device pixels;
			// Rectangle takes a size here, not a second corner.
			Point p1 = m.Transform(new Point(wnd.ActualWidth, wnd.ActualHeight));

			return new Rectangle((int)Math.Round(p0.X), (int)Math.Round(p0.Y), (int)Math.Round(p1.X), (int)Math.Round(p1.Y));
		}

		public static Rectangle GetScreenRect(Form form)
		{
			return new Rectangle(form.Left, form.Top, form.Width, form.Height);
		}

		/// <summary>
		/// Only corners are tested, so a rectangle larger than bounds on every side, with no corner
		/// inside, is not reported as overlapping.
		/// </summary>
		public static bool IsOverlap(Rectangle bounds, Rectangle innerRect)
		{
			return IsInside(innerRect.Left, innerRect.Top, bounds) ||
				IsInside(innerRect.Right, innerRect.Top, bounds) ||
				IsInside(innerRect.Left, innerRect.Bottom, bounds) ||
				IsInside(innerRect.Right, innerRect.Bottom, bounds);
		}
		public static bool IsInside(int x, int y, Rectangle bounds)
		{
			// Right and Bottom are exclusive, so an empty rectangle contains no point.
			return	x >= bounds.Left && x < bounds.Right &&
					y >= bounds.Top && y < bounds.Bottom;
		}
	}
}
