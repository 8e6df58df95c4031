/*
 * Lets a wizard page attach sensors to polygons, and defines the page's two variants for the
 * wizard's config modes. Each SensorAttachmentItemSource stands for one sensor in a checkable
 * list. Its checked state is read from, and written to, whichever polygon is currently selected in
 * the shared ListView, and no change notice is raised here when that selection changes. The two
 * TWPolygones subclasses differ in their tool-wizard flag, their paired page type and their
 * navigation status.
 */
using SmartFrame.Basic;
using SmartFrame.Modules.View.DataRecorder;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.WPF.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Image = System.Windows.Controls.Image;
using CheckBox = System.Windows.Controls.CheckBox;
using ComboBox = System.Windows.Controls.ComboBox;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using ListView = System.Windows.Controls.ListView;
using TextAlignment = System.Windows.TextAlignment;
using TextBox = System.Windows.Controls.TextBox;

namespace SmartFrame.Modules.View.TMEMConfigurator.ToolWizard
{
    public class SensorAttachmentItemSource : INotifyPropertyChangedImpl
    {
        /// <summary>
        /// The sensor whose Key is looked up in the selected polygon's Sensors.
        /// </summary>
        internal readonly SensorSettings Sensor;
        ListView Polygons;
        TextBox Info;
        string statisticModuleInfo;

        public SensorAttachmentItemSource(SensorSettings s, ListView lv, TextBox infoBox, string StatisticModuleInfo)
        {
            Sensor = s;
            Polygons = lv;
            Info = infoBox;
            statisticModuleInfo = StatisticModuleInfo;
        }

        public string Text { get { return Sensor.HMIName + " " + statisticModuleInfo; } }

        public bool IsChecked
        {
            get
            {
                PolygonSettings p = Polygons.SelectedItem as PolygonSettings;
                // With no polygon selected, every sensor reads as unchecked.
                if (p == null)
                    return false;
                return p.Sensors.Contains(Sensor.Key);
            }
            set
            {
                // Setting the current value returns early, so no attach or detach is repeated and
                // no redundant notification fires.
                if (IsChecked == value)
                    return;
                PolygonSettings p = Polygons.SelectedItem as PolygonSettings;
                // Without a selected polygon the change is dropped and no notification is raised.
                if (p == null)
                    return;
                if (value && Sensor.Polygons.Count >= int.MaxValue)
                {
                    // Shows the limit message in the info box and leaves the attachment unchanged.
                    Info.Visibility = Visibility.Visible;
                    Info.Text = Resources.str_maxNrOfPolygonsPerSensor;
                    return;
                }

                if (value)
                    TWPolygones.AttachPoly(p, Sensor);
                else
                    TWPolygones.DetachPoly(p, Sensor);
                // Raised only after the attach or detach, so the binding re-reads the updated
                // state through the getter.
                NotifyPropertyChanged("IsChecked");
            }
        }
    }

    public class TWPolygones_Maintenance : TWPolygones
    {
        protected override bool isToolWizard { get { return true; } }

        public override Type Buddy(IWizardConfigMode configMode)
        {
            // Returns a paired page type only in InstallationMode, otherwise null.
            if (!(configMode is InstallationMode))
                return null;
            return typeof(IWSensors_Installation);
        }

        public TWPolygones_Maintenance(View_TMEMConfigurator Master) : base(Master)
        {
        }

        public override NavigationStatus Status
        {
            get
            {
                // Fixed to Permanent in InstallationMode; in any other mode the base class
                // decides.
                if (!(((Root as Wizard).ConfigMode is InstallationMode)))
                    return base.Status;
                return NavigationStatus.Permanent;
            }
        }
    }

    public class TWPolygones_Installation : TWPolygones
    {
        protected override bool isToolWizard { get { return false; } }

        public override Type Buddy(IWizardConfigMode configMode)
        {
            // Pairs with the maintenance variant only in ToolsMode.
            if (!(configMode is ToolsMode))
                return null;
            return typeof(TWPolygones_Maintenance);
        }

        public TWPolygones_Installation(View_TMEMConfigurator master) : base(master)
        {
        }

        /// <summary>
        /// Permanent in every mode, unlike the maintenance variant.
        /// </summary>
        public override NavigationStatus Status { get { return NavigationStatus.Permanent; } }
    }
}
