/*
 * Receives SFCommand objects through one data sink and passes each to the overridable
 * OnHandleSFCommand, but only when a listener is registered for that command's switch. The
 * constructor sets up the sink and publishes it in DataInterfaces. ConnectModules then subscribes
 * the sink to every module source pin whose name ends with ".SFCommand". Listeners are counted per
 * switch in a locked dictionary, so every AddListener needs a matching RemoveListener before that
 * switch stops being handled.
 */
using System;
using System.Collections.Generic;
using SmartFrame.App.Manager;
using SmartFrame.App.Module.IO;
using SmartFrame.Generic;

namespace SmartFrame.App.Forms.Controller
{
    public class ControllerCoreSMSComandHandling : ControllerUtil, IIODataInterfaces
    {
        /// <summary>
        /// Sink that all connected command sources feed. It is configured in CreateDataInterfaces
        /// and gets data only after ConnectModules has subscribed it to sources.
        /// </summary>
        TDataSink<SFCommand> commandInput = new TDataSink<SFCommand>();
        protected List<DataIO> dataInterfaces = new List<DataIO>();

        /// <summary>
        /// Holds the registration count for each switch. A key exists only while its count is at
        /// least 1, so HasListener only needs to test whether the key is present.
        /// </summary>
        Dictionary<SFCommandSwitch, int> SFCommands2Handle = new Dictionary<SFCommandSwitch, int>();
        public ControllerCoreSMSComandHandling()
        {
            CreateDataInterfaces();
        }
        protected void ConnectModules(List<IIODataInterfaces> ioModules)
        {
            ConnectModules(ioModules, commandInput);
        }
        protected void DisconnetModules()
        {
            DisconnetModules(commandInput);
        }
        /// <summary>
        /// Takes only source pins whose name ends with ".SFCommand" and skips every other pin.
        /// Because each match is subscribed with +=, connecting the same module again adds a second
        /// subscription for that pin.
        /// </summary>
        protected void ConnectModules(List<IIODataInterfaces> ioModules, TDataSink<SFCommand> mySink)
        {
            foreach (IIODataInterfaces ioModule in ioModules)
            {
                foreach (DataIO dataIO in ioModule.DataInterfaces)
                {
                    DataSource srcPin = dataIO as DataSource;
                    if (srcPin != null)
                    {
                        if (srcPin.Name.EndsWith(".SFCommand"))
                        {
                            mySink.DataSourceObject = srcPin;
                            srcPin.NewDataEvent += mySink.OnNewDataEvent;
                            srcPin.RaisePinConnection();
                        }
                    }
                }
            }
        }
        protected void DisconnetModules(TDataSink<SFCommand> mySink)
        {
            mySink.DisconnectDataSourceObjects();
        }

        public List<DataIO> DataInterfaces
        {
            get { return dataInterfaces; }
            set { dataInterfaces = value; }
        }

        public void CreateDataInterfaces()
        {
            commandInput.module = DebugHelper.AddModuleExt(this.GetType().Name, true);
            commandInput.MaxNrDataSources = 10;
            commandInput.MaxBufferSize = 100;
            commandInput.GotNewDataEvent += commandInput_GotNewDataEvent;
            // Adding the sink here makes it visible to other code that walks this object's
            // DataInterfaces.
            dataInterfaces.Add(commandInput);
        }

        protected void AddListener(SFCommandSwitch cmd)
        {
            lock (SFCommands2Handle)
            {
                if (SFCommands2Handle.ContainsKey(cmd))
                {
                    // Example: two AddListener calls for the same switch raise the count to 2. One
                    // RemoveListener lowers it to 1, and commands for that switch are still
                    // handled until the second removal.
                    SFCommands2Handle[cmd]++;
                }
                else
                {
                    SFCommands2Handle.Add(cmd, 1);
                }
            }
        }
        protected void RemoveListener(SFCommandSwitch cmd)
        {
            lock (SFCommands2Handle)
            {
                // Removing a switch that was never added does nothing.
                if (!SFCommands2Handle.ContainsKey(cmd))
                {
                    return;
                }
                if (1 == SFCommands2Handle[cmd])
                {
                    SFCommands2Handle.Remove(cmd);
                }
                else
                {
                    SFCommands2Handle[cmd]--;
                }
            }
        }

        private bool HasListener(SFCommandSwitch cmd)
        {
            lock (SFCommands2Handle)
            {
                return SFCommands2Handle.ContainsKey(cmd);
            }
        }
        /// <summary>
        /// Hook for derived controllers. The base version ignores the command.
        /// </summary>
        protected virtual void OnHandleSFCommand(SFCommand command) { }
        private void commandInput_GotNewDataEvent(object sender, DataEventArgs e)
        {
            try
            {
                // Data that is not an SFCommand, including null, is dropped without any report.
                if (!(e.NewData is SFCommand)) return;
                SFCommand command = e.NewData as SFCommand;
                // Commands whose switch has no registered listener are dropped here.
                if (HasListener(command.Command))
                {
                    OnHandleSFCommand(command);
                }
            }
            catch (Exception ex) { ErrorManager.Instance.HandleException(ex, SwitchLevel.Warning, false); }
        }
    }
}
