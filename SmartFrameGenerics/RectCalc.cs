/*
 * Computes where a rectangle must move to stay inside a limiting rectangle with a one-pixel
 * margin, clamping each axis on its own.
 */
using System;
using System.Drawing;

namespace SmartFrame.Generic
{
	public static class RectCalc
	{
		[Flags]
		public enum RectPos
		{
			/// <summary>
			/// Left and Top share the value 0, so they cannot be tested; only the Right and Bottom
			/// bits change behaviour.
			/// </summary>
			Left = 0, Right = 1, Top = 0, Bottom = 32
		}

		public static Point getLocation(Rectangle currRect, Rectangle limitingRect, RectPos VisibilityMode)
		{
			Point point = currRect.Location;

			// When the rectangle is wider than the limit, the clamp applied last wins: with limit
			// 0..100, width 150 and x 10, Right yields x = -51, otherwise x = 1.
			if (1 == ((int)VisibilityMode & (int)RectPos.Right))
			{
				if (point.X < limitingRect.Left + 1)
					point.X = limitingRect.Left + 1;

				if (point.X + currRect.Width + 1 > limitingRect.Right)
					point.X = limitingRect.Right - currRect.Width - 1;
			}
			else
			{
				if (point.X + currRect.Width + 1 > limitingRect.Right)
					point.X = limitingRect.Right - currRect.Width - 1;

				if (point.X < limitingRect.Left + 1)
					point.X = limitingRect.Left + 1;
			}

			if (32 == ((int)VisibilityMode & (int)RectPos.Bottom))
			{
				if (point.Y < limitingRect.Top + 1)
					point.Y = limitingRect.Top + 1;

				if (point.Y + currRect.Height + 1 > limitingRect.Bottom)
					point.Y = limitingRect.Bottom - currRect.Height - 1;
			}
			else
			{
				if (point.Y + currRect.Height + 1 > limitingRect.Bottom)
					point.Y = limitingRect.Bottom - currRect.Height - 1;

				if (point.Y < limitingRect.Top + 1)
					point.Y = limitingRect.Top + 1;
			}

			return point;
		}
	}
}
