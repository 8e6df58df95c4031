/*
 * Exports CAN data to CSV by turning commands from a command sink into calls on its CSVExportForm,
 * which does the actual export. CreateDataInterfaces puts the sink first in the interface list and
 * subscribes to it; Dispose later unsubscribes from that same sink, so CreateDataInterfaces has to
 * run first. The settings object is shared with the form, and a change to its Filename property
 * makes the form refresh its UI.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SF = SmartFrame.App.Module;
using SFIO = SmartFrame.App.Module.IO;
using SFCAN = SmartFrame.Basic.CANSpec;
using SFSettings = SmartFrame.App.Settings.Module;
using SFView = SmartFrame.App.View;
using System.IO;

namespace SmartFrame.Modules.View.CSVExport
{
    public class View_CSVExport :SmartFrame.App.Module.ViewModule
    {
        SFIO.SFCommandSink commandInput;
        CSVExportForm form;
        SFSettings.View.CSVExportSettings settings;
        /// <summary>
        /// The setter moves the PropertyChanged subscription from the old settings to the new ones,
        /// so an object that has been replaced no longer refreshes the form. A null value is passed
        /// to the form as well.
        /// </summary>
        public override object Settings
        {
            get
            {
                return this.settings;
            }
            set
            {
                if (this.settings!=null)
                    this.settings.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(settings_PropertyChanged);

                this.settings = (SFSettings.View.CSVExportSettings)value;

                if (this.settings != null)
                    this.settings.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(settings_PropertyChanged);

                this.form.Settings = this.settings;
                
            }
        }
        SFCAN.InterpretedCANData inputData = new SmartFrame.Basic.CANSpec.InterpretedCANData();

        public View_CSVExport()
            : base(new CSVExportForm())
        {
            // The base constructor keeps the form as window; the cast gives typed access to the
            // form's export methods.
            this.form = this.window as CSVExportForm;
        }

        public override void Dispose()
        {
            if(this.settings!=null)
                this.settings.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(settings_PropertyChanged);

            // Unsubscribing from the sink drops its reference to this module's handler.
            this.commandInput.GotNewDataEvent -= new SmartFrame.App.Module.IO.NewDataEventHandler(commandInterface_GotNewDataEvent);

            if (this.form != null)
            {
                this.form.Dispose();
                this.form = null;
            }
                
            base.Dispose();
        }

        public override void CreateDataInterfaces()
        {
            // Inserting at index 0 makes the sink the first data interface, ahead of any the base
            // class may already hold.
            this.dataInterfaces.Insert(0,new SFIO.SFCommandSink());
            this.commandInput = this.dataInterfaces[0] as SFIO.SFCommandSink;
            this.commandInput.GotNewDataEvent += new SmartFrame.App.Module.IO.NewDataEventHandler(commandInterface_GotNewDataEvent);
        }

        protected override void CreateMenuItemList()
        {
            this.tsmiList = new List<ToolStripMenuItem>();

            ToolStripMenuItem tsmiDisplay = new ToolStripMenuItem();
            tsmiDisplay.Tag = new SF.MenuItemHandling(SF.MenuSwitch.View, SF.MenuSwitch.ViewInterpreted);
            this.tsmiList.Add(tsmiDisplay);
        }
        void commandInterface_GotNewDataEvent(object sender, SFIO.DataEventArgs e)
        {
            // Anything on the sink that is not an SFCommand is ignored. Unknown command types fall
            // through the switch and are ignored too.
            if (!(e.NewData is SFIO.SFCommand))
                return;

            SFIO.SFCommand newCommand = e.NewData as SFIO.SFCommand;

            switch (newCommand.Command)
            {
                case SFIO.SFCommandSwitch.FrameTakenDateTime:
                    if (newCommand.Parameters.Count < 1 || !(newCommand.Parameters[0] is string))
                        return;

                    //Parameters:
                    //Parameter0: Datei Pfad und Name
                    string filename = newCommand.Parameters[0] as string;

                    // Strips only the extension and keeps the folder, so "logs\trip.dr2" becomes
                    // "logs\trip". A name with no folder leaves just the base name.
                    string path = Path.GetDirectoryName(filename);
                    string basename = Path.GetFileNameWithoutExtension(filename);
                    filename = Path.Combine(path, basename);

                    this.form.liveExportFileName = filename;
                    this.form.SetFileName(this.form.liveExportFileName, newCommand.Command);
                    break;
                case SFIO.SFCommandSwitch.SetDR2FileName:
                    //Parameters:
                    //Parameter0: Datei Pfad und Name
                    if (newCommand.Parameters.Count < 1 || !(newCommand.Parameters[0] is string))
                        return;

                    this.form.NewCANFile(newCommand.Parameters[0]);
                    break;
                // The Sensor plus signal-list shape is tried first, then InterpretedCANData plus
                // Sensor. If neither matches, nothing is exported.
                case SFIO.SFCommandSwitch.DataReceived:
                    if (newCommand.ValidateParameter(typeof(SFCAN.Sensor), typeof(List<SFCAN.Signal>)))
                        this.form.DoExport(newCommand.Parameters[0] as SFCAN.Sensor, newCommand.Parameters[1] as List<SFCAN.Signal>);
                    else if (newCommand.ValidateParameter(typeof(SFCAN.InterpretedCANData),typeof(SFCAN.Sensor)))
                        this.form.DoExport(newCommand.Parameters[0] as SFCAN.InterpretedCANData, newCommand.Parameters[1] as SFCAN.Sensor);
                    break;
                case SFIO.SFCommandSwitch.SetCANSpecIDMapping:
                    // The mapping is passed on only when the first parameter is
                    // InterpretedCANData.
                    if (newCommand.Parameters.Count < 1 || !(newCommand.Parameters[0] is SFCAN.InterpretedCANData))
                        return;

                    this.form.NewCSDFile(newCommand.Parameters[0]);
                    break;
            }
        }

        void settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The name is compared as a literal string, and changes to any other property are
            // ignored.
            if (e.PropertyName == "Filename")
                this.form.UpdateUI();
        }

        /// <summary>
        /// Data events cause no redraw; in this class the form is refreshed only through
        /// settings_PropertyChanged.
        /// </summary>
        protected override void UpdateUI(object sender, SFIO.DataEventArgs e)
        {
            
        }
    }
}
