using System.ComponentModel;

namespace SmartFrame.App.Settings.Module.View
{
    /// <summary>
    /// Settings of a view that draws a Plot2DControl: the grids and the default scale the user can
    /// switch to (UserScale) instead of auto scaling.
    /// </summary>
    public class Plot2DSettings : ViewSettings
    {
        [Category("Plot")]
        [Browsable(true)]
        public bool ShowMajorGrid
        {
            get { return GetValue(true); }
            set { SetValue(value); }
        }

        [Category("Plot")]
        [Browsable(true)]
        public bool ShowMinorGrid
        {
            get { return GetValue(false); }
            set { SetValue(value); }
        }

        /// <summary>
        /// True while the plot shows the default scale below instead of scaling itself.
        /// </summary>
        [Browsable(false)]
        public bool UserScale
        {
            get { return GetValue(false); }
            set { SetValue(value); }
        }

        /// <summary>
        /// The x range is not fitted to the data when auto scaling is off.
        /// </summary>
        [Browsable(false)]
        public bool OverwriteDefaultScale
        {
            get { return GetValue(false); }
            set { SetValue(value); }
        }

        [Category("Plot")]
        [Browsable(true)]
        public double XMinDefaultScale
        {
            get { return GetValue(0.0); }
            set { SetValue(value); }
        }

        [Category("Plot")]
        [Browsable(true)]
        public double XMaxDefaultScale
        {
            get { return GetValue(10.0); }
            set { SetValue(value); }
        }

        [Category("Plot")]
        [Browsable(true)]
        public double YMinDefaultScale
        {
            get { return GetValue(0.0); }
            set { SetValue(value); }
        }

        [Category("Plot")]
        [Browsable(true)]
        public double YMaxDefaultScale
        {
            get { return GetValue(10.0); }
            set { SetValue(value); }
        }
    }
}
