using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

using SmartFrame;
using SmartFrame.Basic;
using SmartFrame.WPF.Controls;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using GMap.NET.WindowsPresentation;
using GMap.NET;


namespace SmartFrame.Modules.View.TMEMConfigurator {
    public class IWTriggers_Maintenance : IWTriggers {
        protected override bool isToolWizard {
            get {
                return true;
            }
        }

        /// <summary>
        /// Points to the counterpart page for installation mode and returns null in every other
        /// mode.
        /// </summary>
        public override Type Buddy(IWizardConfigMode configMode) {
            var installationMode = configMode as InstallationMode;
            if (installationMode == null) return null;
            return typeof(IWTriggers_Installation);
        }

        public IWTriggers_Maintenance(View_TMEMConfigurator Master)
            : base(Master) {
        }

        public override NavigationStatus Status {
            get {
                // Mirror of the installation page: blocked only in installation mode. The cast
                // assumes Root is a Wizard; any other root would throw a NullReferenceException
                // here.
                var installationMode = (this.Root as Wizard).ConfigMode as InstallationMode;
                if (installationMode == null)
                    return base.Status;
                return NavigationStatus.Blocked;
            }
        }
    }

    public class IWTriggers_Installation : IWTriggers {
        protected override bool isToolWizard {
            get {
                return false;
            }
        }

        /// <summary>
        /// Points to the counterpart page for tools mode and returns null in every other mode.
        /// </summary>
        public override Type Buddy(IWizardConfigMode configMode) {
            var toolsMode = configMode as ToolsMode;
            if (toolsMode == null) return null;
            return typeof(IWTriggers_Maintenance);
        }

        public IWTriggers_Installation(View_TMEMConfigurator Master)
            : base(Master) {
        }

        public override NavigationStatus Status {
            get {
                // The installation page is blocked while the wizard runs in tools mode, where the
                // maintenance page takes its place; in every other mode it keeps the base status.
                var toolsMode = (this.Root as Wizard).ConfigMode as ToolsMode;
                if (toolsMode == null)
                    return base.Status;
                return NavigationStatus.Blocked;
            }
        }
    }

    /// <summary>
    /// This class represents a zone of a Target Intrusion Supervision Field of one particular sensor in a TMEM and holds the corresponding context menu entries.
    /// One zone may correspond to several triggers and/orstatistics entries for multiple TMEMs.
    /// </summary>
    public class ZoneItemSource : INotifyPropertyChangedImpl {

          /// <summary>
          /// get the TISFSettings of the master TMEM
          /// </summary>
          TISFSettings tisf { get { return master?.TMEMControl?.Settings?.TISF; } }

        /// <summary>
        /// Create an instance to display the zone name
        /// </summary>
        /// <param name="page">Either the trigger page or the statistics page</param>
        /// <param name="zoneSettings">The zone to be printed</param>
        public ZoneItemSource(IWTriggers page, ZoneSettings zoneSettings) {
            zone = zoneSettings;
            master = page;
        }

        /// <summary>
        /// the name of zone
        /// </summary>
        public String Text { get { return zone.HMIName; } }

        /// <summary>
        /// Determines the sorting of the context menu items
        /// </summary>
        public int SortKey { get { return zone.Key; } }

        /// <summary>
        /// Determines the position of the selection cursor
        /// </summary>
        public bool IsSelected { get; set; }

          /// <summary>
          /// Set the IsChecked property of the context menu item to check it if it refers to the selected zone of the selected sensor
          /// </summary>
          public bool IsChecked {
                get {
                    var sensor = master.SelectedSensor;
                    // With no sensor selected, no zone is shown as checked.
                    if (sensor == null)
                        return false;

                    // The page decides which assignment counts: on the trigger page a zone is
                    // checked when it has at least one trigger for the sensor, otherwise when it
                    // has at least one statistics entry.
                    if (master.forTriggers)
                        return 0 < zone.getTrigger(tisf, sensor.Key).Count;

                    return 0 < zone.getStatistics(tisf, sensor.Key).Count;
                }
                set { }
        }

        /// <summary>
        /// Figure out the zone color and set it as cursor foreground color
        /// </summary>
        public Brush Foreground {
            get {
                // The zone colour is rebuilt as an opaque brush from its R, G and B parts only, so
                // any alpha in the stored colour is dropped.
                var color = zone.getColor(master.TMEMControl.Settings);
                return new SolidColorBrush(System.Windows.Media.Color.FromRgb(
                    color.R, color.G, color.B));
            }
        }

        /// <summary>
        /// Needs to be called when the underlying zone color of the corresponding configuration has changed to assume the new color
        /// </summary>
        public void NotifyColorChanged() {
            // The name must match the Foreground property for bound menu items to pick up a new
            // colour.
            NotifyPropertyChanged("Foreground");
        }

        /// <summary>
        /// Needs to be called when the underlying assignment of sensible triggers or statistics items to zones has changed
        /// </summary>
        public void NotifyAssignmentChanged() {
            NotifyPropertyChanged("IsChecked");
        }

        /// <summary>
        /// The zone itself
        /// </summary>
        public ZoneSettings zone;

        /// <summary>
        /// The parent to be updated once either the zone color or the assignment of the zone to the selected sensor has changed
        /// </summary>
        IWTriggers master;

    }

    /// <summary>
    /// The MapSnippet control shows a map image in its original pixel size
    /// </summary>
    public partial class MapSnippet : UserControl {

        public MapSnippet() {
            InitializeComponent();
        }

        public void SetSource(System.Windows.Media.Imaging.BitmapImage bm) {
            image.Source = bm;
            // Width and MaxWidth are set to the bitmap's pixel size so the image is never
            // stretched; a 200 x 150 pixel bitmap gives a 200 x 150 control. bm must not be null.
            this.Width = this.MaxWidth = bm.PixelWidth;
            this.Height = this.MaxHeight = bm.PixelHeight;
        }
    }
}
