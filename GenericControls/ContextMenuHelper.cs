/*
 * Builds WPF menu items whose header is either an 11-point Label or a collapsed Expander that
 * holds a stack of child controls. The string overloads wrap the text in that header and then hand
 * off to the object overloads, which set the header, checkability and click handler and clear the
 * icon. UpdateItemMenu later changes the header text, choosing what to change by which of the two
 * header kinds the item holds.
 */
using SmartFrame.WPF.Controls;

using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.WPF.Controls
{
	public class ContextMenuHelper
	{
		/// <summary>
		/// Private text variant: the item is never checkable, yet its click handler is always
		/// attached.
		/// </summary>
		private static MenuItem InitTextMenu(object h, RoutedEventHandler func)
		{
			MenuItem mi = new MenuItem() { Header = h, IsCheckable = false };
			mi.Click += func;
			mi.Icon = null;
			return mi;
		}

		public static MenuItem InitTextMenu(string header, RoutedEventHandler func)
		{
			// The negative right margin lets the label stretch 40 units past its layout slot.
			return InitTextMenu(new Label() { Content = header, FontSize = 11, Margin = new Thickness(0, 0, -40, 0) }, func);
		}

		public static MenuItem InitCheckBoxMenu(object h, bool checkable, RoutedEventHandler func)
		{
			MenuItem mi = new MenuItem();
			mi.Header = h;
			mi.IsCheckable = checkable;
			// Non-checkable items get no click handler, so func is ignored when checkable is
			// false.
			if (checkable)
				mi.Click += func;
			mi.Icon = null;
			return mi;
		}

		public static MenuItem InitCheckBoxMenu(string header, bool checkable, RoutedEventHandler func)
		{
			return InitCheckBoxMenu(new Label() { Content = header, FontSize = 11, Margin = new Thickness(0, 0, -40, 0) }, checkable, func);
		}

		public static MenuItem InitCheckBoxMenu(string header, List<Control> submenues, bool checkable, RoutedEventHandler func)
		{
			var ex = new Expander();
			ex.Header = DialogLayoutHelpers.ExpanderHeader(header);
			ex.Style = ResourcesHelper.GetStyle("TrafficUIExpander");
			ex.Margin = new Thickness(0, 0, -40, 0);
			ex.IsExpanded = false;

			var p = new StackPanel();
			foreach (var c in submenues)
			{
				// Each child is forced to font size 11 so it matches the Label headers.
				c.FontSize = 11;
				p.Children.Add(c);
			}

			ex.Content = p;

			return InitCheckBoxMenu(ex, checkable, func);
		}
		/// <summary>
		/// Returns false, leaving the item untouched, when the header is neither a Label nor an
		/// Expander, for example an object passed straight to InitCheckBoxMenu.
		/// </summary>
		public static bool UpdateItemMenu(MenuItem mi, string text)
		{
			if (mi.Header is Label)
			{
				((Label)mi.Header).Content = text;
				return true;
			}
			else if (mi.Header is Expander)
			{
				((Expander)mi.Header).Header = DialogLayoutHelpers.ExpanderHeader(text);
				return true;
			}
			return false;
		}
	}
}
