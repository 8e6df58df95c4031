/*
 * Extension methods convert points between WPF and System.Drawing types, narrowing double
 * coordinates to float or int.
 */
using System.Drawing;
using System.Windows;
using Point = System.Windows.Point;

namespace SmartFrame.Generic
{
	public static class PointCalc
	{
		public static PointF getPointF(this Point p)
		{
			return new((float)p.X, (float)p.Y);
		}
		public static System.Drawing.Point getDrawingPoint(this Point p)
		{
			// Int casts truncate toward zero, so (2.9, -1.7) becomes (2, -1).
			return new((int)p.X, (int)p.Y);
		}
		public static Point getPoint(this PointF p)
		{
			return new(p.X, p.Y);
		}
		public static Point getPoint(this System.Drawing.Point p)
		{
			return new(p.X, p.Y);
		}
	}
}
