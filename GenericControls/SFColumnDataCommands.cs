/*
 * Declares routed commands for opening, closing and detaching a chart, clearing data and toggling
 * hex display. Each is a single static instance that command sources and CommandBindings must
 * share.
 */
using SmartFrame.WPF.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SmartFrame.WPF.Controls
{
	public static class SFColumnDataCommands
	{
		public static RoutedCommand OpenChart = new RoutedCommand();
		public static RoutedCommand CloseChart = new RoutedCommand();
		public static RoutedCommand DetachChart = new RoutedCommand();

		public static RoutedCommand ClearData = new RoutedCommand();

		public static RoutedCommand ToggleHex = new RoutedCommand();
	}
}
