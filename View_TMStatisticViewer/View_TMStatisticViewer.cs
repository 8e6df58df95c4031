/*
 * Wraps the statistic viewer form as a view module and feeds it from a single command input.
 * Incoming data is dispatched by sync type and then by runtime type. New-file notices go to
 * HandleNewFile, and SFCommands go to the statistic or per-vehicle handler according to their
 * command. Sensor settings, layout panels, class descriptions and class mappings go to the
 * matching form methods. Settings assigned to the module are passed on to the form.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.View;
using SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using SmartFrame.Modules.View.TMStatisticViewer.TMStatisticViewerControls;
using SmartFrame.App.Manager;
using SmartFrame.Basic;
using SmartFrame.Modules.View.TMConfigurator;
using SmartFrame.App.Settings.Module.View;

namespace SmartFrame.Modules.View.TMStatisticViewer
{
    public class View_TMStatisticViewer : ViewModule
    {
        TMStatisticViewerForm form;
        TMStatisticViewerSettings settings;

        public override object Settings
        {
            get
            {
                return settings;
            }
            set
            {
                this.settings = (TMStatisticViewerSettings)value;
                // The form is created in the constructor, so it exists before any settings are
                // assigned.
                form.Settings = settings;
            }
        }

        /// <summary>
        /// The module's only input; it receives nothing until CreateDataInterfaces adds it and
        /// subscribes the handler.
        /// </summary>
        TDataSink<SFCommand> commandInput = new TDataSink<SFCommand>();

        public View_TMStatisticViewer() : base(new TMStatisticViewerForm())
        {
            // Casts the base window to the concrete form type so the module can call its internal
            // handlers.
            form = (TMStatisticViewerForm)window;
        }

        public override void CreateDataInterfaces()
        {
            dataInterfaces.Add(commandInput);
            commandInput.GotNewDataEvent += new NewDataEventHandler(dataInterface_GotNewDataEvent);
        }

        protected override void CreateMenuItemList()
        {
            tsmiList = new List<ToolStripMenuItem>()
            {
                new ToolStripMenuItem() { Tag = new MenuItemHandling(MenuSwitch.View, MenuSwitch.Disabled, 0) }
            };
        }

        private void dataInterface_GotNewDataEvent(object sender, DataEventArgs e)
        {
            // Every exception raised while dispatching is silently discarded, including invalid
            // casts of command parameters.
            try
            {

            switch (e.SyncType)
            {
                case SyncType.NewFile:
                    // Only string payloads are forwarded.
                    if (e.NewData is string)
                    {
                        form.HandleNewFile(e.NewData);
                    }
                    break;
                case SyncType.NewData:
                    if (e.NewData is SFCommand)
                    {
                            SFCommand sfCommand = e.NewData as SFCommand;
                            // Any other command is ignored.
                            switch (sfCommand.Command)
                            {
                                case SFCommandSwitch.TMCStatisticFrame: form.HandleNewStatisticData(sfCommand); break;
                                case SFCommandSwitch.TrafficManagement_HandlePerVehicleCountData: form.HandlePerVehicleCountData(sfCommand); break;
                            }
                    }
                    else if (e.NewData is Dictionary<int, SpecificSensorSettings>)
                    {
                        Dictionary<int, SpecificSensorSettings> sensorsettings = e.NewData as Dictionary<int, SpecificSensorSettings>;
                        form.HandleStatisticDisplaySettings(sensorsettings);
                        // The same dictionary also initializes the sensor mapping held by the
                        // settings object.
                        settings.initSensorMapping(sensorsettings);
                    }
                    else if (e.NewData is FlowLayoutPanel)
                    {
                        // A FlowLayoutPanel payload only requests a relayout. Off the UI thread,
                        // the call is marshalled with BeginInvoke.
                        if (form.InvokeRequired)
                        {
                            // The cast makes null a single delegate argument instead of a null
                            // params array.
                            form.BeginInvoke(new HandleStatisticDisplaySettingsInvokeDelegate(form.HandleStatisticDisplaySettings), (Dictionary<int, SpecificSensorSettings>)null);
                        }
                        else
                        {
                            form.HandleStatisticDisplaySettings(null);
                        }
                    }
                    else if (e.NewData is ItemSetDescription<int>)
                    {
                        form.HandleNewClassDescription(e.NewData as ItemSetDescription<int>);
                    }
                    else if (e.NewData is ObjectClassManager)
                    {
                        form.HandleNewClassMapping(e.NewData as ObjectClassManager);
                    }
                    break;
            }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Matches HandleStatisticDisplaySettings so that method can be passed to BeginInvoke.
        /// </summary>
        private delegate void HandleStatisticDisplaySettingsInvokeDelegate(Dictionary<int, SpecificSensorSettings> sensorsettings);

        protected override void UpdateUI(object sender, DataEventArgs e)
        {
            try
            {
                form.UpdateUI();
            }
            catch (Exception ex)
            {
                // Unlike data dispatch, refresh failures are reported to ErrorManager at error
                // level instead of being discarded.
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Error);
            }
        }
    }
}
