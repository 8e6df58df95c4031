/*
 * Wizard page that runs one developer test at a time against the configurator it belongs to. The
 * user picks an entry of AvailableDebugTypes into DebugType, and OnBtnClicked dispatches to the
 * matching routine. Those routines use the master's settings, BatchHelper or StatusHelper, and
 * write their results to the Output control. OnPageEnter and OnPageLeave switch the vertical
 * scroll bar of a hosting ScrollViewer off and back on. Two subclasses pair the page across
 * installation and tools modes through Buddy, and each hides itself while the wizard is in the
 * other mode.
 */
using SmartFrame.App.Manager;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using static SmartFrame.Basic.SMSInterfaceUtils;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.View.SMSCommand;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.WPF.Controls;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator.Helper
{
    /// <summary>
    /// Interaction logic for DebugPage.xaml
    /// </summary>
    public partial class DebugPage : WizardPage
    {
        /// <summary>
        /// Every test routine reaches settings, BatchHelper and StatusHelper through this
        /// reference, so it must be set before the button is clicked.
        /// </summary>
        private View_TMEMConfigurator Master { get; set; }

        /// <summary>
        /// DebugPage_Maintenance is the only type in this file that overrides this to true.
        /// </summary>
        protected virtual bool isToolWizard => false;

        /// <summary>
        /// Each value has its own case in OnBtnClicked; a value without a case falls into the empty
        /// default and does nothing.
        /// </summary>
        public enum DebugTypes
        {
            TestStatusBatchHelper,
            TestStatusBatchhelperAsync,
            TestUATv4,
            GetSensorStatus,
            GUITest
        }

        public DebugTypes DebugType
        {
            get { return (DebugTypes)GetValue(DebugTypeProperty); }
            set { SetValue(DebugTypeProperty, value); }
        }
        public ObservableList<DebugTypes> AvailableDebugTypes
        {
            get { return (ObservableList<DebugTypes>)GetValue(AvailableDebugTypesProperty); }
            set { SetValue(AvailableDebugTypesProperty, value); }
        }

        /// <summary>
        /// The default list is created once at registration, so every DebugPage that never assigns
        /// the property reads the same list instance.
        /// </summary>
        public static readonly DependencyProperty AvailableDebugTypesProperty = DependencyProperty.Register("AvailableDebugTypes", typeof(ObservableList<DebugTypes>), typeof(DebugPage), new PropertyMetadata(new ObservableList<DebugTypes>() { 
                DebugTypes.TestStatusBatchHelper,
                DebugTypes.TestStatusBatchhelperAsync,
                DebugTypes.TestUATv4,
                DebugTypes.GetSensorStatus,
                DebugTypes.GUITest
        }));

        /// <summary>
        /// With this default, clicking the button without changing the selection runs GUITest.
        /// </summary>
        public static readonly DependencyProperty DebugTypeProperty = DependencyProperty.Register("DebugType", typeof(DebugTypes), typeof(DebugPage), new PropertyMetadata(DebugTypes.GUITest));

        public DebugPage(View_TMEMConfigurator master)
        {
            Master = master;

            this.InitializeComponent();

            // KeyText, Title and Subtitle are assigned after InitializeComponent, so values set in
            // the XAML are replaced by these.
            KeyText = "Debug";
            Title = "Debug";
            Subtitle = "Only for Debugging";
        }
        public override void OnPageEnter()
        {
            base.OnPageEnter();

            // The pattern match already fails for a null Parent; only a page whose direct parent
            // is a ScrollViewer is affected.
            if (Parent != null && Parent is ScrollViewer scroll)
            {
                scroll.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
            }
        }

        public override void OnPageLeave()
        {
            base.OnPageLeave();

            if (Parent != null && Parent is ScrollViewer scroll)
            {
                // Leaving restores Auto rather than the value the scroll bar had before
                // OnPageEnter.
                scroll.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            }
        }

        /// <summary>
        /// Being async void, an exception from an awaited test is rethrown on the UI dispatcher
        /// instead of being returned to a caller.
        /// </summary>
        private async void OnBtnClicked(object sender, RoutedEventArgs e)
        {
            switch (DebugType)
            {
                case DebugTypes.TestStatusBatchHelper: TestStatusBatchHelper(); break;
                case DebugTypes.TestStatusBatchhelperAsync: await TestStatusBatchHelperAsync(); break;
                case DebugTypes.TestUATv4: await TestUATv4(); break;
                case DebugTypes.GetSensorStatus: await GetSensorStatusAsync(); break;
                case DebugTypes.GUITest: GUITest(); break;
                default:
                    break;
            }
        }

        private void TestStatusBatchHelper()
        {
            foreach (SensorSettings sensor in Master.settings.TISF.Sensors.Values)
            {
            }
        }

        private async Task TestStatusBatchHelperAsync()
        {
            foreach (SensorSettings sensor in Master.settings.TISF.Sensors.Values)
            {
            }

            await Task.CompletedTask;
        }

        /// <summary>
        /// Each sensor gets its own new request list, which is passed to UpdateRequestsAsync
        /// together with this page; after the await, the Result of every request in the list is
        /// printed.
        /// </summary>
        private async Task GetSensorStatusAsync()
        {
            // prepare requests
            foreach (var sensor in Master.settings.TISF.Sensors.Values)
            {
                List<StatusRequest> requests = new List<StatusRequest>();
                await Master.StatusHelper.UpdateRequestsAsync(requests, 2000, 500, -1, this);

                foreach (var request in requests)
                {
                    PrintStatus(request.Result);
                }
            }
        }

        /// <summary>
        /// A null result prints a placeholder in the missing-information style; otherwise the
        /// result's ToString text is appended.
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

        /// <summary>
        /// Does nothing when the master has no BatchHelper; otherwise SendUATv4Commands runs as a
        /// batch labelled "TestUATv4" with no cancellation.
        /// </summary>
        private async Task TestUATv4()
        {
            if (Master.BatchHelper != null)
                await Master.BatchHelper.DoBatchAsync(this, SendUATv4Commands, -1, default(CancellationToken), "TestUATv4");
        }

        /// <summary>
        /// Queues seven reads to device 0 on bus 21, starts the batch and waits for it, then checks
        /// for missing parameters. The finally block clears received values and resets the batch
        /// even when an exception is thrown, so the next batch starts empty.
        /// </summary>
        private void SendUATv4Commands()
        {
            const int bus = 21; // CAN0
            const int deviceID = 0;
            try
            {
                // Clearing first keeps values left from an earlier batch out of this batch's
                // results.
                Master.BatchHelper?.ClearAllReceivedParameter();

                IDeviceSWInfo sw = SMSDeviceManager.GetDevice(bus)?.SWInfo();
                // Without a device on the bus or its software info, sw is null and the interface
                // ID falls back to -1 cast to InterfaceID.
                InterfaceID ifID = (InterfaceID)(sw?.UserIfcID ?? -1);

                Master.BatchHelper?.AddUATToBatch(bus, deviceID, 303, 2, 0, MessageType.ParameterRead, 0, 0, sw, 0, ifID); //read Boot version
                Master.BatchHelper?.AddUATToBatch(bus, deviceID, 303, 1, 0, MessageType.ParameterRead, 0, 0, sw, 0, ifID); //read App version
                Master.BatchHelper?.AddUATToBatch(bus, deviceID, 303, 0, 0, MessageType.ParameterRead, 0, 0, sw, 0, ifID); //read Configurator version

                // These four reads use the same action 302 and parameter 4 and differ only in the
                // seventh argument, which runs 0, 1, 2, 3.
                Master.BatchHelper?.AddUATToBatch(bus, deviceID, 302, 4, 0, MessageType.ParameterRead, 0, 0, sw, 0, ifID);
                Master.BatchHelper?.AddUATToBatch(bus, deviceID, 302, 4, 0, MessageType.ParameterRead, 1, 0, sw, 0, ifID);
                Master.BatchHelper?.AddUATToBatch(bus, deviceID, 302, 4, 0, MessageType.ParameterRead, 2, 0, sw, 0, ifID);
                Master.BatchHelper?.AddUATToBatch(bus, deviceID, 302, 4, 0, MessageType.ParameterRead, 3, 0, sw, 0, ifID);

                Master.BatchHelper?.StartAndWaitForBatch();
                Master.BatchHelper?.CheckForMissingParameter();
            }
            finally
            {
                // Runs on success and on failure, leaving BatchHelper with no queued commands and
                // no stored values.
                Master.BatchHelper?.ClearAllReceivedParameter();
                Master.BatchHelper?.ResetBatch();
            }
        }

        /// <summary>
        /// Prints the value the batch stored for this bus, device, action, parameter and the two
        /// indices. "No value received" is printed when the lookup returns false or BatchHelper is
        /// null, because the null-coalescing falls back to false.
        /// </summary>
        private void OutputReceivedValue(int bus, int deviceID, int action, int parameter, ushort i1, ushort i2)
        {
            IDeviceSWInfo sw = SMSDeviceManager.GetDevice(bus)?.SWInfo();
            InterfaceID ifID = (InterfaceID)(sw?.UserIfcID ?? -1);

            object value = null;
            if (Master.BatchHelper?.GetReceivedUATParameterValue(bus, deviceID, action, parameter, ref value, i1, i2, sw, 0, ifID) ?? false)
            {
                Output.AppendText($"Value received: {value}");
            }
            else
                Output.AppendText("No value received", TextStyles.StandardMissingInformation);
        }

        /// <summary>
        /// Builds 1000 numbered lines, 0 through 999, and hands them to ErrorManager.Error as one
        /// string.
        /// </summary>
        private void GUITest()
        {
            StringBuilder txt = new StringBuilder();
            for (int i = 0; i < 1000; i++)
            {
                txt.AppendLine($"{i} All work and no play makes Jack a dull boy!");
            }
            ErrorManager.Error(txt.ToString());
        }

    }



    /// <summary>
    /// Buddy returns the installation variant when the mode is InstallationMode and null for any
    /// other mode.
    /// </summary>
    public class DebugPage_Maintenance : DebugPage
    {
        protected override bool isToolWizard => true;

        public override Type Buddy(IWizardConfigMode configMode)
        {
            if (configMode is InstallationMode)
                return typeof(DebugPage_Installation);
            return null;
        }

        public DebugPage_Maintenance(View_TMEMConfigurator Master) : base(Master)
        {
        }

        /// <summary>
        /// Root must be a Wizard, or the as-cast yields null and reading ConfigMode throws.
        /// </summary>
        public override NavigationStatus Status => ((Root as Wizard).ConfigMode is InstallationMode ? NavigationStatus.Invisible : base.Status);
    }

    /// <summary>
    /// Mirrors DebugPage_Maintenance: Buddy returns the maintenance variant only in ToolsMode, and
    /// the page is invisible in that mode.
    /// </summary>
    public class DebugPage_Installation : DebugPage
    {
        protected override bool isToolWizard => false;

        public override Type Buddy(IWizardConfigMode configMode)
        {
            if (configMode is ToolsMode)
                return typeof(DebugPage_Maintenance);
            return null;
        }


        public DebugPage_Installation(View_TMEMConfigurator Master) : base(Master)
        {
        }

        public override NavigationStatus Status => (((Root as Wizard).ConfigMode is ToolsMode) ? NavigationStatus.Invisible : base.Status);
    }
}
