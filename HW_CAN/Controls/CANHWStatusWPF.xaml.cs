/*
 * Code-behind for a WPF control that shows a CAN hardware status object and enables its reinit and
 * settings buttons only while the runtime user level is not locked. The constructor sets the
 * button state once, then subscribes to the shared module manager settings so that later
 * user-level changes run the same check again.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace SmartFrame.Modules.HW.CAN.Controls
{
    /// <summary>
    /// Interaction logic for CANHWStatusWPF.xaml
    /// </summary>
    public partial class CANHWStatusWPF
    {
        /// <summary>
        /// Registered as a dependency property so XAML can bind StatusData; it stays null until a
        /// CANHWStatusData is assigned.
        /// </summary>
        public static readonly DependencyProperty StatusDataProperty =
            DependencyProperty.Register(nameof(StatusData), typeof(CANHWStatusData), typeof(CANHWStatusWPF),
                new PropertyMetadata(default(CANHWStatusData)));

        public CANHWStatusData StatusData
        {
            get { return (CANHWStatusData) GetValue(StatusDataProperty); }
            set { SetValue(StatusDataProperty, value); }
        }

        [SuppressMessage("Major Code Smell", "S3010:Static fields should not be updated in constructors",
            Justification = "<Pending>")]
        public CANHWStatusWPF()
        {
            InitializeComponent();
            adjustBtn();
            SmartFrame.App.Manager.SettingsManager.Instance.AppSettings.ModuleManagerSettings.PropertyChanged +=
                ModuleManagerSettings_PropertyChanged;
        }

        private void adjustBtn()
        {
            // Both buttons get the same result, which is true for every user level except
            // USER_LOCKED.
            btnReinit.IsEnabled = btnSettings.IsEnabled =
                SmartFrame.App.Manager.SettingsManager.Instance.AppSettings.ModuleManagerSettings
                    .UserLevelRunTime != SmartFrame.App.Settings.Module.App.SFUserLevel.USER_LOCKED;
        }

        private void ModuleManagerSettings_PropertyChanged(object sender,
            System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Changes to other settings properties are ignored; only a change of UserLevelRunTime
            // re-evaluates the buttons.
            if (e.PropertyName.Equals(nameof(SmartFrame.App.Manager.SettingsManager.Instance.AppSettings
                    .ModuleManagerSettings.UserLevelRunTime)))
                adjustBtn();
        }
    }
}
