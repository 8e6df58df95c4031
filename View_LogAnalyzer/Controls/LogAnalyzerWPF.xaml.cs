/*
 * Shows log entries in a data grid next to a timeline canvas with a time legend, a position
 * marker, level/time/regex filters and a magnifier. The grid's collection view asks
 * OnCollectionSourceFilter, and so MatchesFilter, whether each entry is shown. Filter-changing
 * handlers call CalcFilters, which refreshes that view and then the first/last/duration labels.
 * HandleNewEntries redraws legend and details after entries arrive, while scroll and size events
 * move the marker from the entries' X fractions. Most handlers read and write the shared Settings
 * object and assume it has been set.
 */
using SmartFrame.App.Manager;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;
using UserControl = System.Windows.Controls.UserControl;

namespace SmartFrame.Modules.View.LogAnalyzer.Controls
{
	/// <summary>
	/// Code-Behind für LogAnalyzerWPF.xaml
	/// </summary>
	public partial class LogAnalyzerWPF : UserControl, IDisposable
	{
		/// <summary>
		/// Holds the filter, sort, font and wrapping state that the handlers read and change; most
		/// of them dereference it without a null check.
		/// </summary>
		public static readonly DependencyProperty SettingsProperty =
			DependencyProperty.Register("Settings", typeof(LogAnalyzerSettings), typeof(LogAnalyzerWPF), new PropertyMetadata(null));

		/// <summary>
		/// The change callback only casts the source and does nothing more, so refreshing the
		/// legend and labels is left to HandleNewEntries.
		/// </summary>
		public static readonly DependencyProperty LogEntriesProperty =
			DependencyProperty.Register("LogEntries", typeof (ObservableList<ViewerLogEntry>), typeof (LogAnalyzerWPF), new PropertyMetadata(null, OnLogEntriesPropertyChanged));

		public static readonly DependencyProperty LegendCountProperty =
			DependencyProperty.Register("LegendCount", typeof(int), typeof(LogAnalyzerWPF), new PropertyMetadata(10));

		public static readonly DependencyProperty LegendFlowDirectionProperty =
			DependencyProperty.Register("LegendFlowDirection", typeof(FlowDirection), typeof(LogAnalyzerWPF), new PropertyMetadata(FlowDirection.LeftToRight));

		/// <summary>
		/// Set to 1 for ascending and -1 for descending sort by UdateSorting.
		/// </summary>
		public static readonly DependencyProperty TimelineScaleXProperty =
			DependencyProperty.Register("TimelineScaleX", typeof(int), typeof(LogAnalyzerWPF), new PropertyMetadata(1));

		public ObservableList<ViewerLogEntry> LogEntries
		{
			get { return (ObservableList<ViewerLogEntry>) GetValue(LogEntriesProperty); }
			set { SetValue(LogEntriesProperty, value); }
		}

		public int LegendCount
		{
			get { return (int)GetValue(LegendCountProperty); }
			set { SetValue(LegendCountProperty, value); }
		}

		public LogAnalyzerSettings Settings
		{
			get { return (LogAnalyzerSettings)GetValue(SettingsProperty); }
			set { SetValue(SettingsProperty, value); }
		}

		public FlowDirection LegendFlowDirection
		{
			get { return (FlowDirection)GetValue(LegendFlowDirectionProperty); }
			set { SetValue(LegendFlowDirectionProperty, value); }
		}

		public int TimelineScaleX
		{
			get { return (int)GetValue(TimelineScaleXProperty); }
			set { SetValue(TimelineScaleXProperty, value); }
		}


		/// <summary>
		/// Fraction of the magnifier circle's size taken as the brush's source area, kept in [0.1,
		/// 1.0] by OnCanvasMouseWheel; 0.5 shows an area half the circle's size, so it appears
		/// twice as large.
		/// </summary>
		private double _factor = 0.5;
		/// <summary>
		/// Regex built lazily from Settings.FilterRegex in MatchesFilter and reused for every
		/// entry; OnFilterRegexChanged resets it to null so the new pattern is compiled.
		/// </summary>
		private Regex regex;

		public LogAnalyzerWPF()
		{
			// Takes the current culture for the control so bound dates and numbers are formatted
			// to match it.
			Language = XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag);
			InitializeComponent();
			Init();
		}

		private void Init()
		{
			cbSwitchLevel.ItemsSource = Helper.SupportedSwitchLevel;
			cbFilterType.ItemsSource = Helper.SuportedFilterTypes;
		}

		public void Dispose()
		{

		}

		/// <summary>
		/// Sorts the grid by Counter in Settings.EntrySortDirection and turns the legend and
		/// timeline to the same direction.
		/// </summary>
		public void UdateSorting()
		{
			ICollectionView view = CollectionViewSource.GetDefaultView(dataGrid.ItemsSource);
			// Clearing first keeps repeated calls from stacking sort descriptions.
			view.SortDescriptions.Clear();
			view.SortDescriptions.Add(new SortDescription("Counter", Settings.EntrySortDirection));
			view.Refresh();

			if (Settings.EntrySortDirection == ListSortDirection.Ascending)
			{
				LegendFlowDirection = FlowDirection.LeftToRight;
				TimelineScaleX = 1;
			}
			else
			{
				LegendFlowDirection = FlowDirection.RightToLeft;
				TimelineScaleX = -1;
			}
		}

		/// <summary>
		/// Places one legend timestamp per 100 px of canvas width, each in the middle of an equal
		/// slice of the span from the first to the last entry. Example: span 1000 ticks, width 450
		/// gives LegendCount 4 (ToInt32 rounds 4.5 to even), interval 250, offset 125, so marks at
		/// +125, +375, +625, +875. With fewer than two entries the legend stays as it was.
		/// </summary>
		public void CalcLegend()
		{
			if (LogEntries != null && LogEntries.Count >= 2)
			{
				var first = LogEntries[0];
				var timeSpan = (LogEntries[LogEntries.Count - 1].Timestamp - first.Timestamp).Ticks;

				var tmpLegend = new ObservableList<DateTime>();
				LegendCount = System.Convert.ToInt32(mainCanvas.ActualWidth / 100);

				// A canvas narrower than 50 px yields LegendCount 0; Math.Max avoids dividing by
				// zero and the loop then adds nothing.
				var interval = timeSpan / Math.Max(LegendCount, 1);
				var offset = interval / 2;
				for (var counter = 0; counter < LegendCount; counter++)
				{
					tmpLegend.Add(new DateTime(first.Timestamp.Ticks + (interval * counter) + offset));
				}
				icLegend.ItemsSource = tmpLegend;
			}
		}

		/// <summary>
		/// Uses the first and last visible entries; with none visible both labels get null and the
		/// nullable duration falls back to "N/A".
		/// </summary>
		private void UpdateDetails()
		{
			var firstEntry = LogEntries.FirstOrDefault(a => a.IsVisible);
			var lastEntry = LogEntries.LastOrDefault(a=>a.IsVisible);
			lblFirstEntry.Content = firstEntry?.Timestamp.ToString(Helper.DateTimeFormat);
			lblLastEntry.Content = lastEntry?.Timestamp.ToString(Helper.DateTimeFormat);
			lblDuration.Content = ((lastEntry?.Timestamp - firstEntry?.Timestamp)?.ToString(Helper.TimeSpanFormat) ?? "N/A");
		}

		/// <summary>
		/// Finds the first and last visible entries whose row containers lie inside the grid's
		/// viewport and stretches PositionMarker across the canvas between their X fractions. Items
		/// without a row container are skipped.
		/// </summary>
		private void CalcVisibleRows()
		{
			ViewerLogEntry firstEntry = null;
			ViewerLogEntry lastEntry = null;
			foreach (var dataGridRow in dataGrid.Items)
			{
				var entry = dataGridRow as ViewerLogEntry;
				if (entry.IsVisible == false)
					continue;

				var row = dataGrid.ItemContainerGenerator.ContainerFromItem(dataGridRow) as DataGridRow;
				if (row != null)
				{
					var rowPoint = row.TransformToVisual(dataGrid).Transform(new Point(0, 0));
					// Check visibilibty of row
					if (rowPoint.Y - row.ActualHeight < 0)
						continue; // Row above the scroll area

					// Breaking here relies on items coming in display order, so every later row is
					// lower still.
					if (rowPoint.Y + row.ActualHeight >= dataGrid.ActualHeight)
						break; // Row below the scroll area

					if (firstEntry == null)
						firstEntry = entry;

					lastEntry = entry;
				}
			}

			if (firstEntry == null)
				return;

			if (lastEntry == null)
				lastEntry = LogEntries?.LastOrDefault();

			// Guarantee that firstEntry is earlier than lastEntry
			if (firstEntry.Timestamp > lastEntry.Timestamp)
			{
				var temp = lastEntry;
				lastEntry = firstEntry;
				firstEntry = temp;
			}

			var l = mainCanvas.ActualWidth * (firstEntry?.X ?? 0);
			var relativeWidth = (lastEntry?.X - firstEntry?.X) ?? 1;

			Canvas.SetLeft(PositionMarker, l);
			// The extra 10 px keeps the marker visible when one entry is both first and last.
			PositionMarker.Width = relativeWidth * mainCanvas.ActualWidth + 10; // Keep >0
		}

		/// <summary>
		/// Needs more than two visible entries, and scrolls to the last one only if the
		/// second-to-last has a row container; otherwise the scroll position stays as it is.
		/// </summary>
		public void ScrollToEnd()
		{
			var visibleEntries = LogEntries.Where(a => a.IsVisible);
			if (visibleEntries.Count() > 2)
			{
				var lastVisibleEntry = visibleEntries.ElementAt(visibleEntries.Count() - 2);
				var lastEntry = visibleEntries.LastOrDefault();
				if (lastVisibleEntry == null || lastEntry == null)
					return;
				var row = dataGrid.ItemContainerGenerator.ContainerFromItem(lastVisibleEntry) as DataGridRow;
				if (row == null)
					return;

				dataGrid.ScrollIntoView(lastEntry);
			}
		}

		/// <summary>
		/// Refresh reruns the filter on every item before the labels are updated from the new
		/// visibility.
		/// </summary>
		private void CalcFilters()
		{
			CollectionViewSource.GetDefaultView(dataGrid.ItemsSource).Refresh();
			UpdateDetails();
		}

		/// <summary>
		/// An entry must pass the level test chosen by Settings.FilterType, the optional inclusive
		/// start and end times, and the optional regex on its message. Example: Minimum with
		/// Warning accepts Warning and every level above it in enum order; an unknown filter type
		/// rejects all.
		/// </summary>
		private bool MatchesFilter(ViewerLogEntry entry)
		{
			bool matches = true;

			var switchLevel = Settings.FilterLevel;
			var filterType = Settings.FilterType;

			switch (filterType)
			{
				case FilterTypes.Minimum:
					matches &= entry.Level >= switchLevel;
					break;

				case FilterTypes.Maximum:
					matches &= entry.Level <= switchLevel;
					break;

				case FilterTypes.Only:
					matches &= entry.Level == switchLevel;
					break;

				case FilterTypes.Exclusive:
					matches &= !(entry.Level == switchLevel);
					break;

				default:
					matches = false;
					// Unknown filter type
					break;
			}

			if (Settings.FilterStart != null)
				matches &= entry.Timestamp >= Settings.FilterStart;
			if (Settings.FilterEnd != null)
				matches &= entry.Timestamp <= Settings.FilterEnd;

			// An empty or invalid pattern leaves regex null, so construction is tried again for
			// the next entry and the message test is skipped.
			if (regex == null)
			{
				if(!string.IsNullOrEmpty(Settings.FilterRegex))
				{
					try
					{
						regex = new Regex(Settings.FilterRegex);
					}
					catch (ArgumentException)
					{
						// Incomplete or invalid pattern: no regex filtering
					}
				}
			}

			if(regex!=null)
				matches &= regex.IsMatch(entry.Message);

			return matches;
		}

		private static void OnLogEntriesPropertyChanged(
			DependencyObject source,
			DependencyPropertyChangedEventArgs args)
		{
			var view = source as LogAnalyzerWPF;
			if (view == null)
				return;
		}

		/// <summary>
		/// Called after entries are added: legend first, then labels, then the scroll to the newest
		/// entry.
		/// </summary>
		public void HandleNewEntries()
		{
			CalcLegend();
			UpdateDetails();
			ScrollToEnd();
		}

		#region Events
		/// <summary>
		/// Mirrors the grid selection into IsSelected flags, then shows the time between the first
		/// and last selected entries in list order; a single selection shows "N/A".
		/// </summary>
		private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			foreach (var added in e.AddedItems)
			{
				var item = added as ViewerLogEntry;
				if (item != null) 
					item.IsSelected = true;
			}
			foreach (var removed in e.RemovedItems)
			{
				var item = removed as ViewerLogEntry;
				if (item != null) 
					item.IsSelected = false;
			}

			var firstEntry = LogEntries.FirstOrDefault(a => a.IsSelected);
			var lastEntry = LogEntries.LastOrDefault(a=>a.IsSelected);
			var durationString = @"N/A";
			if (firstEntry != null && lastEntry != null && firstEntry != lastEntry)
				durationString = (lastEntry.Timestamp - firstEntry.Timestamp).ToString(Helper.TimeSpanFormat);

			lblDurationSelected.Content = durationString;
		}

		/// <summary>
		/// A single click on a timeline ellipse scrolls the grid to its entry and makes it the only
		/// selected one.
		/// </summary>
		private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (e.ClickCount == 1)
			{
				var x = sender as Ellipse;
				var entry = x?.DataContext as ViewerLogEntry;
				if (entry == null) 
					return;

				dataGrid.ScrollIntoView(entry);
				foreach (var logEntry in LogEntries)
				{
					logEntry.IsSelected = false;
				}
				entry.IsSelected = true;
			}
		}

		private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			// Ctrl+wheel changes the font size with a floor of 6 and no upper bound; marking it
			// handled stops the grid from scrolling.
			if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
			{
				if (e.Delta > 0)
				{
					Settings.FontSize++;
				}
				else if(e.Delta < 0)
				{
					Settings.FontSize = Math.Max(Settings.FontSize - 1, 6);
				}
				e.Handled = true;
			}
		}

		private void OnScrollChanged(object sender, RoutedEventArgs e)
		{
			CalcVisibleRows();
		}

		/// <summary>
		/// Height decides which rows fit and so the marker; width decides the legend count.
		/// </summary>
		private void OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
			if(e.HeightChanged)
				CalcVisibleRows();
			if(e.WidthChanged)
				CalcLegend();
		}

		private void OnClick(object sender, RoutedEventArgs e)
		{
			var ofd = new Microsoft.Win32.OpenFileDialog();
			ofd.Filter = "Log Files (*.txt)|*.txt";
			if (ofd.ShowDialog() == true)
			{
				Settings.Filename = ofd.FileName;
			}
		}

		private void OnSwitchLevelSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			CalcFilters();
		}

		private void OnSetFilterStart(object sender, RoutedEventArgs e)
		{
			var entry = dataGrid?.CurrentItem as ViewerLogEntry;
			Settings.FilterStart = entry?.Timestamp;
			CalcFilters();
		}

		private void OnSetFilterEnd(object sender, RoutedEventArgs e)
		{
			var entry = dataGrid?.CurrentItem as ViewerLogEntry;
			Settings.FilterEnd = entry?.Timestamp;
			CalcFilters();
		}

		private void OnResetFilterClicked(object sender, RoutedEventArgs e)
		{
			Settings.FilterStart = null;
			Settings.FilterEnd = null;
			Settings.FilterLevel = SwitchLevel.Verbose;
			Settings.FilterType = FilterTypes.Minimum;
			Settings.FilterRegex = string.Empty;
			CalcFilters();
		}

		/// <summary>
		/// Dropping the cached regex makes MatchesFilter compile the new pattern during this
		/// refresh.
		/// </summary>
		private void OnFilterRegexChanged(object sender, TextChangedEventArgs e)
		{
			regex = null;
			CalcFilters();
		}

		/// <summary>
		/// Hides the set-start and set-end items while the filter is hidden; this handler never
		/// shows them again.
		/// </summary>
		private void OnContextMenuOpened(object sender, RoutedEventArgs e)
		{
			if (Settings != null && !Settings.IsFilterVisible)
			{
				miSetFilterStart.Visibility = Visibility.Collapsed;
				miSetFilterEnd.Visibility = Visibility.Collapsed;
			}
		}

		private void OnCopyMessageClicked(object sender, RoutedEventArgs e)
		{
			var entry = dataGrid?.CurrentItem as ViewerLogEntry;
			if (entry != null)
			{
				Clipboard.SetText(entry.Message);
			}
		}

		private void OnCopyCompleteEntryClicked(object sender, RoutedEventArgs e)
		{
			var entry = dataGrid?.CurrentItem as ViewerLogEntry;
			if (entry != null)
			{
				Clipboard.SetText(entry.ToString());
			}
		}

		private void OnWrapTextClicked(object sender, RoutedEventArgs e)
		{
			if (Settings == null) 
				return;
			if (Settings.MessageWrapping == TextWrapping.Wrap)
				Settings.MessageWrapping = TextWrapping.NoWrap;
			else
				Settings.MessageWrapping = TextWrapping.Wrap;
		}

		/// <summary>
		/// Items that are not ViewerLogEntry keep the default Accepted value.
		/// </summary>
		private void OnCollectionSourceFilter(object sender, FilterEventArgs e)
		{
			var entry = e.Item as ViewerLogEntry;
			if (entry != null)
			{
				e.Accepted = MatchesFilter(entry);
			}
		}

		private void OnClearAll(object sender, RoutedEventArgs e)
		{
			LogEntries.Clear();
		}

		private void CanCopyAll(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = dataGrid != null;
		}

		/// <summary>
		/// Joins the selected entries' ToString output with CRLF, a trailing line break included.
		/// </summary>
		private void OnCopyAllClicked(object sender, RoutedEventArgs e)
		{
			var finalText = "";
			foreach (ViewerLogEntry logEntry in dataGrid.SelectedItems)
				finalText = finalText + logEntry + "\r\n";
			Clipboard.SetText(finalText);
		}

		/// <summary>
		/// Shows the magnifier only while right Ctrl is held. The brush's viewbox is a rectangle of
		/// circle size times _factor centred on the mouse; the circle is centred on the mouse
		/// horizontally and in the canvas vertically. Example: circle 100x100, factor 0.5, mouse
		/// (300, 40) gives viewbox (275, 15, 50, 50) shown at 100x100.
		/// </summary>
		private void OnCanvasMouseMove(object sender, MouseEventArgs e)
		{
			if (Keyboard.IsKeyDown(Key.RightCtrl))
				MagnifierPanel.Visibility = Visibility.Visible;
			else
			{
				MagnifierPanel.Visibility = Visibility.Hidden;
				e.Handled = true;
				return;
			}
			Point position = e.GetPosition(icCanvas);
			Point point = icCanvas.TransformToAncestor(this).Transform(new Point(0.0, 0.0));
			var h = MagnifierCircle.ActualHeight * _factor;
			var top = (icCanvas.ActualHeight - MagnifierCircle.ActualHeight) / 2;
			var w = MagnifierCircle.ActualWidth * _factor;
			Rect rect = new Rect(
				position.X - w / 2.0,
				position.Y - h / 2.0,
				w,
				h);
			MagnifierBrush.Viewbox = rect;
			MagnifierCircle.SetValue(Canvas.LeftProperty, position.X - MagnifierCircle.ActualWidth / 2);
			MagnifierCircle.SetValue(Canvas.TopProperty, top);
			e.Handled = true;
		}

		/// <summary>
		/// Steps _factor by 0.1 within [0.1, 1.0] and redraws through OnCanvasMouseMove so the zoom
		/// shows at once.
		/// </summary>
		private void OnCanvasMouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (e.Delta < 0)
			{
				_factor = Math.Max(0.1, _factor - 0.1);
			}
			else
			{
				if (e.Delta <= 0)
					return;
				_factor = Math.Min(1.0, _factor + 0.1);
			}
			OnCanvasMouseMove(sender, e);
		}
		#endregion
	}
}
