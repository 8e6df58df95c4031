/*
 * List row for one sensor or TMIB on the RTC page, showing its name, its RTC text, a selection
 * check box and success or failure indicators. RTC, Result and the private selected value are
 * dependency properties whose change callbacks push each new value straight into the named XAML
 * elements. Name and active state are read from the wrapped device, which must be a SensorSettings
 * or TMIBSettings to give anything but empty or false.
 */
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator.ToolWizard
{
	/// <summary>
	/// Interaction logic for TWRTCListItem.xaml
	/// </summary>
	public partial class TWRTCListItem : UserControl
	{
		public TWRTCListItem()
		{
			InitializeComponent();
			Result = 0;
		}

		public static readonly DependencyProperty RTCProperty = DependencyProperty.Register("RTC",
				typeof(string), typeof(TWRTCListItem),
					new PropertyMetadata(string.Empty, OnRTCPropertyChanged));

		public static readonly DependencyProperty ResultProperty = DependencyProperty.Register("Result",
				typeof(int), typeof(TWRTCListItem),
					new PropertyMetadata(0, OnResultPropertyChanged));

		public static readonly DependencyProperty selectedProperty = DependencyProperty.Register("selected",
				typeof(bool), typeof(TWRTCListItem),
					new PropertyMetadata(false, OnselectedPropertyChanged));

		public object device
		{
			get;
			private set;
		}

		private MDXTMEMControl TMEMControl
		{
			get;
			set;
		}

		public TWRTCListItem(object device, MDXTMEMControl ctrl) : this()
		{
			this.device = device;
			TMEMControl = ctrl;

			DataContext = this;
		}

		private static void OnRTCPropertyChanged(DependencyObject source,
			   DependencyPropertyChangedEventArgs e)
		{
			TWRTCListItem TLI = source as TWRTCListItem;

			string v = e.NewValue as string;

			// A null RTC value leaves the previous text in place.
			if (TLI != null && v != null)
			{
				TLI.tbRTC.Text = v;
			}
		}

		private static void OnResultPropertyChanged(DependencyObject source,
			  DependencyPropertyChangedEventArgs e)
		{
			TWRTCListItem TLI = source as TWRTCListItem;
			if (TLI == null)
				return;

			// Both indicators follow the sign of Result: 1 shows success, -1 shows failure and 0
			// hides both.
			TLI.indicatorSuccess.Visibility = TLI.Succeded;
			TLI.indicatorFailed.Visibility = TLI.Failed;
		}

		private static void OnselectedPropertyChanged(DependencyObject source,
			DependencyPropertyChangedEventArgs e)
		{
			TWRTCListItem TLI = source as TWRTCListItem;
			if (TLI == null)
				return;
			// Reads IsSelected rather than the new value, so an inactive device's check box stays
			// unchecked even when selected becomes true.
			TLI.cbSelect.IsChecked = TLI.IsSelected;
		}

		public string HMIName
		{
			get
			{
				if (device is SensorSettings settings)
				{
					return settings.HMIName;
				}

				if (device is TMIBSettings TMIBsettings)
				{
					return TMIBsettings.HMIName;
				}
				return string.Empty;
			}
			set { }
		}

		/// <summary>
		/// A device of any other type counts as inactive.
		/// </summary>
		public bool IsActive
		{
			get
			{
				if (device is SensorSettings settings)
				{
					return settings.IsActive;
				}

				if (device is TMIBSettings TMIBsettings)
				{
					return TMIBsettings.IsActive;
				}

				return false;
			}
			set { }
		}

		public Visibility Succeded
		{
			get
			{
				return Result > 0 ? Visibility.Visible : Visibility.Hidden;
			}
			set { }
		}

		public Visibility Failed
		{
			get
			{
				return Result < 0 ? Visibility.Visible : Visibility.Hidden;
			}
			set { }
		}

		/// <summary>
		/// The getter combines the stored flag with IsActive, so setting true on an inactive device
		/// still reads false; the setter stores the value unchanged.
		/// </summary>
		public bool IsSelected
		{
			get
			{
				return IsActive && selected;
			}
			set
			{
				selected = value;
			}
		}

		public string RTC
		{
			get
			{
				return (string)GetValue(RTCProperty);
			}
			set
			{
				SetValue(RTCProperty, value);
			}
		}

		public int Result
		{
			get
			{
				return (int)GetValue(ResultProperty);
			}
			set
			{
				SetValue(ResultProperty, value);
			}
		}

		private bool selected
		{
			get
			{
				return (bool)GetValue(selectedProperty);
			}
			set
			{
				SetValue(selectedProperty, value);
			}
		}


	}
}
