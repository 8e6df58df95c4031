/*
 * User control, normally opened in its own window by ShowAsWindow, for checking a single status of
 * a sensor while showing the elapsed time of the master's batch synchronizer. A DispatcherTimer
 * refreshes ElapsedTime every 200 ms from Synchronizer's stopwatch. GetStatusClicked builds one
 * StatusRequest, either from the selected sensor or from the manually entered Bus, DeviceID and
 * unit type. It sends the request through Master.StatusHelper and prints the result to Output. A
 * static field limits the window to one instance, and closing that window stops the timer and
 * drops the control's references.
 */
using SmartFrame.App.Manager;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using static SmartFrame.Basic.SMSInterfaceUtils;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.View.Sensor3DPosition;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.WPF.Controls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SmartFrame.Modules.View.TMEMConfigurator.Helper
{
    /// <summary>
    /// Interaction logic for DevDebugInfoControl.xaml
    /// </summary>
    public partial class DevDebugInfoControl : UserControl
    {
        /// <summary>
        /// GetStatusClicked reads settings and StatusHelper through this; StopDebugInfo sets it to
        /// null.
        /// </summary>
        public View_TMEMConfigurator Master { get; set; }
        /// <summary>
        /// Created and started in the constructor, stopped and unsubscribed only in StopDebugInfo.
        /// </summary>
        private DispatcherTimer Timer { get; set; }
        /// <summary>
        /// Supplies the stopwatch shown in ElapsedTime; while it is null, ticks leave ElapsedTime
        /// unchanged.
        /// </summary>
        public ActionSynchronizer Synchronizer { get { return (ActionSynchronizer)GetValue(SynchronizerProperty); }
            set { SetValue(SynchronizerProperty, value); } }

        public static readonly DependencyProperty SynchronizerProperty = DependencyProperty.Register("Synchronizer", typeof(ActionSynchronizer), typeof(DevDebugInfoControl), new PropertyMetadata(null));


        /// <summary>
        /// Formatted as minutes, seconds and milliseconds, e.g. 83.5 s elapsed gives "01:23.500";
        /// an hour or more is not shown in the text.
        /// </summary>
        public string ElapsedTime
        {
            get { return (string)GetValue(ElapsedTimeProperty); }
            set { SetValue(ElapsedTimeProperty, value); }
        }

        /// <summary>
        /// GetStatusClicked casts the selected item to KeyValuePair&lt;int, SensorSettings&gt;, so
        /// the sensor selector has to list the entries of this dictionary.
        /// </summary>
        public ObservableDictionary<int, SensorSettings> Sensors
        {
            get { return (ObservableDictionary<int, SensorSettings>)GetValue(SensorsProperty); }
            set { SetValue(SensorsProperty, value); }
        }

        public ObservableList<InterpretationTypes> SupportedStatusTypes
        {
            get { return (ObservableList<InterpretationTypes>)GetValue(SupportedStatusProperty); }
            set { SetValue(SupportedStatusProperty, value); }
        }

        /// <summary>
        /// Defaults to true. When true, the bus, device ID and unit come from the selected sensor;
        /// when false, they come from Bus, DeviceID and the selected unit type.
        /// </summary>
        public bool UsePredefinedDevices
        {
            get { return (bool)GetValue(UsePredefinedDevicesProperty); }
            set { SetValue(UsePredefinedDevicesProperty, value); }
        }

        public int Bus
        {
            get { return (int)GetValue(BusProperty); }
            set { SetValue(BusProperty, value); }
        }

        public int DeviceID
        {
            get { return (int)GetValue(DeviceIDProperty); }
            set { SetValue(DeviceIDProperty, value); }
        }

        public ObservableList<UnitType> SupportedUnitTypes
        {
            get { return (ObservableList<UnitType>)GetValue(SupportedUnitTypesProperty); }
            set { SetValue(SupportedUnitTypesProperty, value); }
        }

        public static readonly DependencyProperty ElapsedTimeProperty = DependencyProperty.Register("ElapsedTime", typeof(string), typeof(DevDebugInfoControl), new PropertyMetadata(String.Empty));
        public static readonly DependencyProperty SensorsProperty = DependencyProperty.Register("Sensors", typeof(ObservableDictionary<int, SensorSettings>), typeof(DevDebugInfoControl), new PropertyMetadata(null));
        public static readonly DependencyProperty SupportedStatusProperty = DependencyProperty.Register("SupportedStatusTypes", typeof(ObservableList<InterpretationTypes>), typeof(DevDebugInfoControl), new PropertyMetadata(null));
        public static readonly DependencyProperty UsePredefinedDevicesProperty = DependencyProperty.Register("UsePredefinedDevices", typeof(bool), typeof(DevDebugInfoControl), new PropertyMetadata(true));
        public static readonly DependencyProperty BusProperty = DependencyProperty.Register("Bus", typeof(int), typeof(DevDebugInfoControl), new PropertyMetadata(0));
        public static readonly DependencyProperty DeviceIDProperty = DependencyProperty.Register("DevDebugInfoControl", typeof(int), typeof(DevDebugInfoControl), new PropertyMetadata(0));
        public static readonly DependencyProperty SupportedUnitTypesProperty = DependencyProperty.Register("SupportedUnitTypes", typeof(ObservableList<UnitType>), typeof(DevDebugInfoControl), new PropertyMetadata(null));

        /// <summary>
        /// Static, so it is shared by all instances; it is non-null only while a debug window is
        /// open.
        /// </summary>
        private static Window CurrentWindow { get; set; } = null;

        public DevDebugInfoControl()
        {
            this.InitializeComponent();

            // These lists hold the choices offered for status type and unit type; a type missing
            // from them cannot be requested.
            SupportedStatusTypes = new ObservableList<InterpretationTypes>();

            // use these to test it
            SupportedStatusTypes.Add(InterpretationTypes.StatusDeviceModePredefinedTMEM);
            SupportedStatusTypes.Add(InterpretationTypes.StatusDeviceModePredefinedGlobal);
            SupportedStatusTypes.Add(InterpretationTypes.StatusDeviceModeExtendedTMEM);
            SupportedStatusTypes.Add(InterpretationTypes.StatusDeviceModeExtendedGlobal);
            SupportedStatusTypes.Add(InterpretationTypes.StatusDeviceMode_Globals3D);
            SupportedStatusTypes.Add(InterpretationTypes.StatusDeviceMode_TMEM3D);
            SupportedStatusTypes.Add(InterpretationTypes.StatusCANBaudrateDefinitions);

            SupportedUnitTypes = new ObservableList<UnitType>();
            SupportedUnitTypes.Add(UnitType.SMSTemperatureHumidity);
            SupportedUnitTypes.Add(UnitType.CMEM);
            SupportedUnitTypes.Add(UnitType.TemperatureHumidityTPU101);
            SupportedUnitTypes.Add(UnitType.CO2Transmitter);
            SupportedUnitTypes.Add(UnitType.STi2fio);


            // The timer starts as soon as the control is constructed, whether or not it is hosted
            // in a window, and keeps running until StopDebugInfo.
            Timer = new DispatcherTimer();
            Timer.Tick += Timer_Tick;
            Timer.Interval = TimeSpan.FromMilliseconds(200);
            Timer.Start();
        }

        /// <summary>
        /// DispatcherTimer ticks on the UI thread, so the dependency property can be set here
        /// directly.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            if (Synchronizer?.StopWatch != null)
                ElapsedTime = $"{Synchronizer.StopWatch.Elapsed.ToString(@"mm\:ss\.fff")}";
        }

        /// <summary>
        /// Removing the handler as well as stopping the timer means the timer no longer references
        /// this control.
        /// </summary>
        public void StopDebugInfo()
        {
            Timer.Stop();
            Timer.Tick -= Timer_Tick;
            Master = null;
            Sensors = null;
        }

        /// <summary>
        /// A second call only activates the open window. master.BatchHelper must be non-null,
        /// because Synchronizer is read from it.
        /// </summary>
        public static void ShowAsWindow(View_TMEMConfigurator master)
        {
            if (CurrentWindow != null)
            {
                CurrentWindow.Activate();
                return;
            }

            CurrentWindow = new Window() { Width = 500, Height = 800, Title = "Debug Info" };
            var info = new DevDebugInfoControl() { Master = master, Sensors = master.settings.TISF.Sensors, Synchronizer = master.BatchHelper.Synchronizer };
            CurrentWindow.Content = info;
            
            // The static field is cleared so the next call opens a new window. Synchronizer is
            // cleared before the timer stops, so no later tick reads the stopwatch.
            CurrentWindow.Closed +=
                (_, __) =>
                {
                    CurrentWindow = null;
                    info.Synchronizer = null;
                    info.StopDebugInfo();
                };
            CurrentWindow.Show();
        }

        private async void GetStatusClicked(object sender, RoutedEventArgs e) 
        {
            // All three selectors need a selection, including the unit type in predefined mode
            // where its value is not used.
            if (SelectedSensor.SelectedItem == null || SelectedStatus.SelectedItem == null || SelectedUnitType.SelectedItem == null)
                return;

            List<StatusRequest> requests = new List<StatusRequest>();
            var selectedSensor = (KeyValuePair<int, SensorSettings>)SelectedSensor.SelectedItem;
            var selectedStatus = (InterpretationTypes)SelectedStatus.SelectedItem;
            // In predefined mode the bus is resolved from the sensor through the TISF settings
            // rather than taken from the sensor itself.
            int bus = UsePredefinedDevices ? Master.settings.TISF.Bus(selectedSensor.Value) : Bus;
            int deviceID = UsePredefinedDevices ? selectedSensor.Value.SensorID : DeviceID;
            var selectedUnit = UsePredefinedDevices ? selectedSensor.Value.UnitType : (UnitType)SelectedUnitType.SelectedItem;
            // SMS_Basic is the fallback, e.g. CMEM has no branch and keeps it; the other branches
            // compare numeric enum values.
            InterfaceID ifc = InterfaceID.SMS_Basic;
            if (UnitType.SMSTemperatureHumidity == selectedUnit)
                ifc = InterfaceID.SMS_MultiSensor;
            else if ((int)UnitType.TemperatureHumidityTPU101 == (int)selectedUnit)
                ifc = InterfaceID.TemperatureHumidityTPU101;
            else if ((int)UnitType.CO2Transmitter == (int)selectedUnit)
                ifc = InterfaceID.eCO2Transmitter;
            else if ((int)UnitType.STi2fio == (int)selectedUnit)
                ifc = InterfaceID.STi2fio;


            // Only bus, device ID and unit come from the selection; the other two arguments are
            // -1.
            DeviceHWInfo activeDevice = new DeviceHWInfo(-1, bus, deviceID, -1, selectedUnit);
            // Data type and update mask are the defaults StatusBatchHelper gives for the selected
            // status type.
            requests.Add(new StatusRequest(activeDevice, selectedStatus, SmartFrame.Modules.DataPro.Commander.StatusBatchHelper.GetDefaultRequestDataType(selectedStatus), ifc, 0, SmartFrame.Modules.DataPro.Commander.StatusBatchHelper.GetDefaultUpdateMask(selectedStatus)));

            // Results are read from each request's Result only after this await completes.
            await Master.StatusHelper.UpdateRequestsAsync(requests, 2000, 500, -1, this);

            foreach (var request in requests)
            {
                PrintStatus(request.Result);
            }
        }

        /// <summary>
        /// Same handling as DebugPage.PrintStatus: a null result prints a placeholder in the
        /// missing-information style, and any other result prints its ToString text.
        /// </summary>
        private void PrintStatus(IStatusResult result)
        {
            if (result == null)
            {
                Output.AppendText("No result.", TextStyles.StandardMissingInformation);
                return;
            }
            Output.AppendText(result.ToString());
        }

    }
}
