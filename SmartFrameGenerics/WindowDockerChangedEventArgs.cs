/*
 * Carries four flags, one per side, set by the constructor; only the declaring assembly can change
 * them afterwards.
 */
namespace SmartFrame.Generic
{
	public class WindowDockerChangedEventArgs
	{
		public WindowDockerChangedEventArgs(bool top, bool left, bool bottom, bool right)
		{
			Top = top;
			Left = left;
			Bottom = bottom;
			Right = right;
		}

		public bool Top { get; internal set; }
		public bool Left { get; internal set; }
		public bool Bottom { get; internal set; }
		public bool Right { get; internal set; }
	}
}
