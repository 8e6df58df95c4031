/*
 * Shows a distance and a resolution, each in the current global unit, in an owned window that does
 * not take focus when shown. The distance, resolution and pixels properties are kept consistent:
 * setting one recomputes another and rewrites the text boxes. The window hides while the main form
 * is minimized, returns focus to the wizard when it becomes visible, and scales Left, Top, Width
 * and Height by the main form's DPI. RibbonInfoSingle shows only a read-only distance, and
 * AngleInfoSingle reuses that field for an angle in degrees.
 */
using SmartFrame.Basic;
using SmartFrame.WPF.Controls;
using SmartFrame.Util;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Threading;
using SmartFrame.App.Forms;
using SmartFrame.App.Manager;
using SmartFrame.App.Settings;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Forms.Integration;
using System.Windows.Forms;

namespace SmartFrame.Modules.View.TMEMConfigurator.ContextMenus
{
    /// <summary>
    /// Interaction logic for RibbonInfo.xaml
    /// </summary>
    public partial class RibbonInfo : Window
    {
        public View_TMEMConfigurator Master { get; set; }
        /// <summary>
        /// Floor for the distance setter: any value whose absolute value is at most this becomes
        /// this value.
        /// </summary>
        protected double minDistance = 1;

        public RibbonInfo()
        {
            InitializeComponent();
            // The window does not take focus when shown.
            this.ShowActivated = false;

            AppHelpers.setOwner(this, MainForm.Instance);

            this.Visibility = Visibility.Hidden;
            
            // Both fields use an empty prefix and the unit text as postfix, with fixed widths so
            // the window size measured in UpdateSize stays predictable.
            Resolution.Init("", null, HMIUnitConverter.resolutionConverter.UnitText);
            Resolution.MinWidth = 0;
            Resolution.Input.FontSize = 11;
            Resolution.Input.FontWeight = FontWeights.Bold;
            Resolution.Postfix.FontSize = 10;
            Resolution.Postfix.FontWeight = FontWeights.SemiBold;
            Resolution.Postfix.MinWidth = 32;
            Resolution.Postfix.MaxWidth = 32;
            Resolution.Input.MinWidth = 40;
            Resolution.Input.MaxWidth = 40;
            Resolution.Input.Margin = new Thickness(0, 0, 4, 0);

            Distance.Init("", null, HMIUnitConverter.distanceConverter.UnitText);
            Distance.MinWidth = 0;
            Distance.Input.FontSize = 11;
            Distance.Input.FontWeight = FontWeights.Bold;
            Distance.Postfix.FontSize = 10;
            Distance.Postfix.FontWeight = FontWeights.SemiBold;
            Distance.Postfix.MinWidth = 32;
            Distance.Postfix.MaxWidth = 32;
            Distance.Input.MinWidth = 40;
            Distance.Input.MaxWidth = 40;
            Distance.Input.Margin = new Thickness(0, 0, 4, 0);

            // Removed again in OnClosed, so the long-lived settings object does not keep a
            // reference to a closed window.
            SettingsManager.Instance.AppSettings.GlobalUnitSettings.PropertyChanged += new PropertyChangedEventHandler(globalLengthUnit_PropertyChanged);            
            this.Focusable = true;

            ShowInTaskbar = false;

            // Lets keyboard input reach this WPF window while it is shown modelessly from the
            // Windows Forms main form.
            ElementHost.EnableModelessKeyboardInterop(this);
            WindowInteropHelper windowInterop = new WindowInteropHelper(this);
            // Owned by the main form's handle, so it stays with and above that form.
            windowInterop.Owner = MainForm.Instance.Handle;

            MainForm.Instance.Resize += MainForm_Resize;
            this.IsVisibleChanged += RibbonInfo_IsVisibleChanged;

            try
            {
                // Factors are relative to 96 dpi; for example, 144 dpi gives 1.5. If reading them
                // fails, both stay 1.
                Graphics g = MainForm.Instance.CreateGraphics();
                dpiXFactor = g.DpiX / 96;
                dpiYFactor = g.DpiY / 96;
                g.Dispose();
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Acts only when the window becomes visible and a wizard exists. A background thread waits
        /// 100 ms, then focuses the wizard and resizes this window through the wizard's dispatcher.
        /// </summary>
        private void RibbonInfo_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Wizard w = Master?.contextIW?.Owner;
            if (Visibility == Visibility.Visible && w != null)
            {
                new Thread(new ThreadStart(() =>
                 {
                     Thread.Sleep(100);
                     w.Dispatcher.Invoke(() =>
                     {
                         w.Focus();
                         this.UpdateSize();
                     });
                 })).Start();
            }
        }

        /// <summary>
        /// Detaches both handlers attached to objects outside this window in the constructor.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            MainForm.Instance.Resize -= MainForm_Resize;
            SettingsManager.Instance.AppSettings.GlobalUnitSettings.PropertyChanged -= new PropertyChangedEventHandler(globalLengthUnit_PropertyChanged);
            base.OnClosed(e);
        }

        private double _distance = 128;
        /// <summary>
        /// Equal values are ignored. With 128 pixels, setting 64 gives a resolution of 2. Values
        /// within minDistance of zero, such as -0.5 or 0.5, become minDistance, giving a resolution
        /// of 128 when minDistance is 1. A near-zero result falls back to a resolution of 10000.
        /// </summary>
        public double distance
        {
            get { return _distance; }
            set
            {
                if (!CalcUtil.isEqual(value, _distance))
                {
                    if (Math.Abs(value) <= minDistance)
                        value = minDistance;
                    _distance = value;
                    _resolution = Math.Abs(_distance) < 0.001 ? 10000 : _pixels / _distance;
                    updateContent();
                }
            }
        }

        private double _resolution = 1;
        /// <summary>
        /// Values equal to the current one or below 0.001 in absolute size are ignored. Otherwise
        /// the distance follows from the pixels, for example 128 / 4 = 32.
        /// </summary>
        public double resolution
        {
            get { return _resolution; }
            set
            {
                if (!CalcUtil.isEqual(value, _resolution) && Math.Abs(value) >= 0.001)
                {
                    _resolution = value;
                    _distance = _pixels / _resolution;
                    updateContent();
                }
            }
        }

        private double _pixels = 128;
        /// <summary>
        /// Values of 1 or less in absolute size are ignored. The resolution is kept and the
        /// distance recomputed, so 256 pixels at resolution 2 give 128, with 1000 as a fallback for
        /// a near-zero resolution.
        /// </summary>
        public double pixels
        {
            get { return _pixels; }
            set
            {
                if (!CalcUtil.isEqual(value, _pixels) && Math.Abs(value) > 1)
                {
                    _pixels = value;
                    _distance = Math.Abs(_resolution) < 0.0001 ? 1000 : _pixels / _resolution;
                    updateContent();
                }
            }
        }

        /// <summary>
        /// Only a GlobalLengthUnit change replaces the unit labels and reformats the numbers.
        /// </summary>
        protected virtual void globalLengthUnit_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "GlobalLengthUnit")
            {
                Distance.Postfix.Content = HMIUnitConverter.distanceConverter.UnitText;
                Resolution.Postfix.Content = HMIUnitConverter.resolutionConverter.UnitText;
                updateContent();
            }
        }

        /// <summary>
        /// Virtual so that AngleInfoSingle can format only the distance, in degrees.
        /// </summary>
        protected virtual void updateContent()
        {
            Distance.Input.Text = HMIUnitConverter.distanceConverter.ConvertToString(distance);
            Resolution.Input.Text = HMIUnitConverter.resolutionConverter.ConvertToString(resolution);
        }
        /// <summary>
        /// Spans from the top-left of the distance input to the bottom-right of the resolution
        /// postfix in screen pixels, plus 4. Assigning through the DPI-scaled Height and Width
        /// divides by the factor.
        /// </summary>
        public virtual void UpdateSize()
        {
            System.Windows.Point venPoint = this.Distance.Input.PointToScreen(new System.Windows.Point(0,0));
            System.Windows.Point hlPoint = this.Resolution.Postfix.PointToScreen(new System.Windows.Point(this.Resolution.Postfix.ActualWidth, this.Resolution.Postfix.ActualHeight));
            Height = Math.Abs(hlPoint.Y - venPoint.Y) + 4;
            Width =  Math.Abs(hlPoint.X - venPoint.X) + 4;
        }

        float dpiXFactor = 1;
        float dpiYFactor = 1;

        /// <summary>
        /// Any resize while the main form is not minimized shows a hidden window, including one
        /// that was hidden from the start.
        /// </summary>
        private void MainForm_Resize(object sender, EventArgs e)
        {
            if (MainForm.Instance.WindowState == System.Windows.Forms.FormWindowState.Minimized)
            {
                if (this.Visibility == Visibility.Visible)
                    this.Visibility = Visibility.Hidden;
            }
            else if (this.Visibility == Visibility.Hidden)
                this.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// These members hide the Window ones, so the scaling applies only through a
        /// RibbonInfo-typed reference. With factor 1.5, setting 300 stores 200 and reading returns
        /// 300.
        /// </summary>
        public new double Left
        {
            get { return base.Left * dpiXFactor; }
            set { base.Left = value / dpiXFactor; }
        }

        public new double Top
        {
            get { return base.Top * dpiYFactor; }
            set { base.Top = value / dpiYFactor; }
        }


        public new double Height
        {
            get { return base.Height * dpiYFactor; }
            set { base.Height = value / dpiYFactor; }
        }

        public new double Width
        {
            get { return base.Width * dpiXFactor; }
            set { base.Width = value / dpiXFactor; }
        }
    }

    /// <summary>
    /// Hides the separator and the resolution field, disables the distance field, and halves the
    /// height set by the base constructor.
    /// </summary>
    public class RibbonInfoSingle : RibbonInfo
    {
        public RibbonInfoSingle()
            : base()
        {
            Separator.Visibility = Visibility.Hidden;
            Resolution.Visibility = Visibility.Hidden;

            Distance.IsEnabled = false;
            Height = Height / 2;
        }

        /// <summary>
        /// Measures only the distance field, from its input's top-left to its postfix's
        /// bottom-right.
        /// </summary>
        public override void UpdateSize()
        {
            System.Windows.Point venPoint = this.Distance.Input.PointToScreen(new System.Windows.Point(0, 0));
            System.Windows.Point hlPoint = this.Distance.Postfix.PointToScreen(new System.Windows.Point(this.Distance.Postfix.ActualWidth, this.Distance.Postfix.ActualHeight));

            Height = Math.Abs(hlPoint.Y - venPoint.Y) + 4;
            Width = Math.Abs(hlPoint.X - venPoint.X) + 4;
        }
    }

    /// <summary>
    /// The distance field shows an angle in degrees. With minDistance 0, only an exact zero is
    /// floored, to zero.
    /// </summary>
    public class AngleInfoSingle : RibbonInfoSingle
    {
        public AngleInfoSingle()
            :base()
        {
            Distance.Postfix.Content = HMIUnitConverter.angleConverterDeg.UnitText;
            minDistance = 0;
        }

        /// <summary>
        /// Left empty so that a length-unit change never replaces the degree postfix.
        /// </summary>
        protected override void globalLengthUnit_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
           
        }

        protected override void updateContent()
        {
            Distance.Input.Text = HMIUnitConverter.angleConverterDeg.ConvertToString(distance);
        }
    }


}
