/*
 * A WPF list row shows one sensor's name, speed filter, direction and active flag. A header
 * subclass reuses the same layout to show column titles instead. The row binds to itself and
 * listens for property changes on the global unit settings and on the control. It then raises
 * change notifications for its read-only wrapper properties so the bindings refresh. Dispose
 * detaches these handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Net.Sockets;
using System.ComponentModel;
using SmartFrame.WPF.Controls;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using SmartFrame.Util;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module.App;
using System.Windows.Media.TextFormatting;
using SmartFrame.App.Manager;

namespace SmartFrame.Modules.View.TMEMConfigurator.ToolWizard
{
	/// <summary>
	/// Interaction logic for TWEKTSDGListItem.xaml
	/// </summary>
	public partial class TWEKTSDGListItem : UserControl, INotifyPropertyChanged, IDisposable
	{		public SensorSettings Sensor { get; private set; }
		private MDXTMEMControl TMEMControl { get; set; }

		/// <summary>
		/// Every instance, the header row included, subscribes to global unit changes here, so the
		/// speed unit label follows unit switches until Dispose.
		/// </summary>
		public TWEKTSDGListItem()
		{
			InitializeComponent();

			((BaseSettings)SettingsManager.Instance.AppSettings.GlobalUnitSettings).PropertyChanged += new PropertyChangedEventHandler(ExtPropertyChanged);
		}

		public TWEKTSDGListItem(SensorSettings s, MDXTMEMControl ctrl)
			: this()
		{
			Sensor = s;
			TMEMControl = ctrl;
			// With DataContext set to this, the XAML binds to the wrapper properties below. The
			// call with s as sender raises every notification once and fills the unit label.
			DataContext = this;			TMEMControl.PropertyChanged += new PropertyChangedEventHandler(ExtPropertyChanged);
			ExtPropertyChanged(s, null);
		}
		/// <summary>
		/// Unhooking matters because the long-lived settings object would otherwise keep this
		/// control reachable. Clearing Sensor makes the getters return their empty or false
		/// defaults.
		/// </summary>
		public void Dispose()
		{
			((BaseSettings)SettingsManager.Instance.AppSettings.GlobalUnitSettings).PropertyChanged -= new PropertyChangedEventHandler(ExtPropertyChanged);
			if (TMEMControl != null)
			{
				TMEMControl.PropertyChanged -= new PropertyChangedEventHandler(ExtPropertyChanged);
			}
			TMEMControl = null;
			Sensor = null;
		}
		/// <summary>
		/// The setters are empty, so values written by a binding are discarded.
		/// </summary>
		public string HMIName { get => Sensor == null ? string.Empty : Sensor.HMIName; set { } }
		public string Speed { get => Sensor?.EKTSDG.HMISpeedFilter.ToString() ?? string.Empty; set { } }
		/// <summary>
		/// Direction is true when the sensor is not approaching.
		/// </summary>
		public bool Direction { get => Sensor == null ? false : !Sensor.EKTSDG.IsApproaching; set { } }
		public bool Active { get => Sensor == null ? false : Sensor.EKTSDG.IsActive; set { } }

		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Changes to this row's sensor or its EKTSDG settings refresh all fields, while global
		/// unit changes refresh only the speed.
		/// </summary>
		protected void ExtPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (sender is SensorSettings)
			{
				if (sender == Sensor)
				{
					NotifyAll();
					NotifySpeed();
				}
			}
			else if (sender is EKTSDGSettings)
			{
				if (((EKTSDGSettings)sender) == Sensor.EKTSDG)
				{
					NotifyAll();
					NotifySpeed();
				}
			}
			else if (sender is GlobalUnitSettings)
			{
				NotifySpeed();
			}
		}
		
		private void NotifyAll()
		{
			if (PropertyChanged == null) { return; }
			PropertyChanged.Invoke(this, new PropertyChangedEventArgs("Direction"));
			PropertyChanged.Invoke(this, new PropertyChangedEventArgs("Active"));
			PropertyChanged.Invoke(this, new PropertyChangedEventArgs("HMIName"));
		}
		private void NotifySpeed()
		{
			if (PropertyChanged != null) { PropertyChanged.Invoke(this, new PropertyChangedEventArgs("Speed")); }
			// The unit text is written through the label's Dispatcher, so the update runs on that
			// UI thread.
			lbSpeedTitle.Dispatcher.Invoke(new System.Action(() => { lbSpeedTitle.Content = "[" + HMIUnitConverter.speedHourConverter.UnitText + "]"; }));
		}
	}

	/// <summary>
	/// Only the default constructor is used, so Sensor stays null and the bound values stay empty.
	/// </summary>
	public class TWEKTSDGListItemHeader : TWEKTSDGListItem
	{
		public TWEKTSDGListItemHeader()
		{
			cbActive.Visibility = Visibility.Collapsed;
			lbActiveTitle.Visibility = Visibility.Visible;

			txtName.Content = SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.str_Sensor;
			txtName.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
			txtSpeed.Visibility = Visibility.Collapsed;
			lbSpeedTitle.Visibility = Visibility.Visible;
			lbSpeedTitle.Content = "[" + HMIUnitConverter.speedHourConverter.UnitText + "]";

			lbDirTitle.Visibility = Visibility.Visible;
			tbDir.Visibility = Visibility.Collapsed;			
		}
	}
}
