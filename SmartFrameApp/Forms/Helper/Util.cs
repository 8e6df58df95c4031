/*
 * Extension helpers for the WPF message control: one turns a GDI icon into a WPF image, the other
 * prefixes an underscore access key to a label.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SmartFrame.App.Forms.Helper
{
	internal static class Util
	{
		internal static ImageSource ToImageSource(this Icon icon)
		{
			ImageSource source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
			return source;
		}

		internal static string TryAddKeyboardAccellerator(this string input)
		{
			// Text that already has an underscore is returned unchanged. Otherwise "Yes" becomes
			// "_Yes", making Y its access key.
			if (input.Contains("_"))
			{
				return input;
			}
			return "_" + input;
		}
	}
}
