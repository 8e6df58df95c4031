/*
 * A module wrapper that hosts CANFreeMessageForm and exposes one CANData output and two inputs,
 * one for data items and one for commands. Frames sent from the form are cloned, stamped with host
 * time and pushed to the output. Incoming CAN frames may be rewritten by the form's manipulation
 * check before being passed on. Commands of kind CAN_SEND_FREE_MESSAGE send a message through the
 * form. Settings assigned to the module are forwarded to the form while it exists.
 */
using System;
using System.Windows.Forms;
using SmartFrame.App.Forms;
using SmartFrame.App.Manager;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Module.View;
using System.Collections.Generic;
using SmartFrame.App.IO;
using SmartFrame.App.Module;
using SmartFrame.Basic;
using SmartFrame.Forms.Docking;
using SmartFrame.App.Settings.Module.View;

namespace SmartFrame.Modules.View.CANFreeMessage
{

    public class View_CANFreeMessage : ViewModule
    {
        #region Settings

        CANFreeMessageForm form;
        CANFreeMessageSettings settings;

        override public object Settings
        {
            get { return settings; }
            set
            {
                settings = (CANFreeMessageSettings)value;
                // After Dispose the form is null, so later settings are kept only here.
                if (form != null)
                {
                    form.Settings = settings;
                }
            }
        }

        #endregion

        #region DataIO

        TDataSource<CANData> dataOutput =
            new TDataSource<CANData>();
        TDataSink<SFDataItem> dataInput =
            new TDataSink<SFDataItem>();
        TDataSink<SFCommand> commandInput =
            new TDataSink<SFCommand>();

        #endregion

        RealTimeIO timingHelper = new RealTimeIO();
        

        public View_CANFreeMessage()
            : base(new CANFreeMessageForm())
        {
            // The base constructor stores the passed form as window; it is cast back here so the
            // form's own members can be used.
            form = (CANFreeMessageForm)window;
            form.NewCANDataToSend += new EventHandler(form_NewCANDataToSend);
        }

        public override void Dispose()
        {
            if (form != null)
            {
                form.NewCANDataToSend -= new EventHandler(form_NewCANDataToSend);
            }
            dataInput.GotNewDataEvent -= dataInput_GotNewDataEvent;
            commandInput.GotNewDataEvent -= commandInput_GotNewDataEvent;
            base.Dispose();
            // This runs while form is still set, so form.Settings = null removes the old settings
            // bindings before the form is disposed.
            Settings = null;
            if (form != null)
            {
                form.Dispose();
            }
            form = null;
            if (timingHelper != null)
            {
                timingHelper.Dispose();
                timingHelper = null;
            }
        }

        void form_NewCANDataToSend(object sender, EventArgs e)
        {
            // The form reuses one CANData object for every send, so it is cloned before the next
            // send overwrites it.
            CANData toSend = (CANData)form.CANDataToSend.Clone();
            long currentTime = 0;
            timingHelper.GetCurrentHostTimeStamp(ref currentTime);
            toSend.HostTime = currentTime;
            dataOutput.InsertData(toSend);
        }

        #region DataIO
        /// <summary>
        /// Input handlers are subscribed here and detached in Dispose.
        /// </summary>
        public override void CreateDataInterfaces()
        {
            string moduleName = this.GetType().Name;

            dataOutput.module = moduleName;
            dataOutput.MaxBufferSize = 100;
            this.dataInterfaces.Add(dataOutput);

            dataInput.module = moduleName;
            dataInput.MaxBufferSize = 1000;
            dataInput.MaxNrDataSources = 10;
            dataInput.GotNewDataEvent += dataInput_GotNewDataEvent;
            this.dataInterfaces.Add(dataInput);

            commandInput.module = moduleName;
            commandInput.GotNewDataEvent += commandInput_GotNewDataEvent;
            commandInput.MaxNrDataSources = 5;
            commandInput.MaxBufferSize = 100;
            this.dataInterfaces.Add(commandInput);
        }
        #endregion

        #region Menu bar
        protected override void CreateMenuItemList()
        {
            tsmiList = new List<ToolStripMenuItem>();
            ToolStripMenuItem itm = new ToolStripMenuItem();
            itm.Tag = new MenuItemHandling(MenuSwitch.View, MenuSwitch.View, 0);
            tsmiList.Add(itm);
          
        }

        #endregion
        private void dataInput_GotNewDataEvent(object sender, DataEventArgs e)
        {
            // Requires settings to be assigned. In timer mode every notification is ignored,
            // including the non-CAN pass-through below.
            if (this.settings.DataProcessingTrigger == UpdateViewBy.UpdateTimer)
            {
                // no update from notification if timer has been selected
                return; 
            }
            // A new-data or send-with-answer CAN frame may be rewritten in place by the form, then
            // placed on the output. When InsertData returns 1, the answer is set to NewFrame.
            if ((e.SyncType == SyncType.NewData || e.SyncType == SyncType.WITH_SEND_ANSWER) && e.NewData is CANData)
		    {
                CANData canData = e.NewData as CANData;
                form.CheckFormManipulation(canData);
			    if (1 == dataOutput.InsertData(canData))
			    {
				    e.SyncAwnser = SyncAwnserType.NewFrame;
			    }
		    }
            else
            {
                // Other sync types or payloads are re-raised on the output unchanged.
                dataOutput.RaiseNewDataEvent(e);
            }
        }

        protected virtual void commandInput_GotNewDataEvent(object sender, DataEventArgs e)
        {
            try
            {
                SFCommand smsCommand = e.NewData as SFCommand;
                if (smsCommand == null)
                {
                    return;
                }
                switch (smsCommand.Command)
                {
                    case SFCommandSwitch.CAN_SEND_FREE_MESSAGE:
                        // Only the first parameter is read. An empty parameter list throws and is
                        // reported as a warning by the catch.
                        CANFreeMessage freeMes = smsCommand.Parameters[0] as CANFreeMessage;
                        if (freeMes != null)
                        {
                            form.SendFreeMessage(freeMes);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Warning);
            }

        }

        protected override void UpdateUI(object sender, DataEventArgs e)
        {

            if (!showAllowed)
            {
                return;
            }
            
        }


    }
}
