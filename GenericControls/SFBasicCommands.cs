/*
 * Declares shared routed commands for selection changes, deleting an entry and reinitialising,
 * created once so that senders and bindings use the same instances.
 */
using SmartFrame.WPF.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace SmartFrame.WPF.Controls
{
	public static class SFBasicCommands
	{
		public static RoutedCommand SelectionChanged = new RoutedCommand();
		public static RoutedCommand DeleteEntry = new RoutedCommand();
		public static RoutedCommand Reinit = new RoutedCommand();
	}
}
