/*
 * Owns the 3D beams form, creates it at construction and passes it the settings assigned to the
 * view. Incoming data that registers a CAN interpreter is handed to the form before base handling.
 * Sensor-list updates reach the form under viewDataLock, and settings-changed commands go to the
 * 3D control. Dispose detaches the interpreter first and then releases the form and the settings.
 */
using SmartFrame.App;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.View.TargetDraw;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SmartFrame.Modules.View.Beams3D
{
    /// Main view for 3D 
    public class View_Beams3D : View_TargetDraw
    {
        /// settings class for View 3D
        private Beams3DSettings settings = null;
        #region commands

        // !!! plus, minus etc. commands must be implemented in Beams3DForm !!!

        /// Main form for View 3D
        protected Beams3DForm form => this.window as Beams3DForm;
        #endregion

        public View_Beams3D() : base(new Beams3DForm())
        {
        }

        public override object Settings
        {
            get
            {
                return settings;
            }
            set
            {
                // A non-null value that is not a Beams3DSettings throws here, before the base
                // class or the form see it. The form is updated last, after the base has stored
                // the value.
                settings = (Beams3DSettings)value;
                base.Settings = value;
                form.Settings = settings;
            }
        }

        protected override void dataInterface_GotNewDataEvent(object sender, DataEventArgs e)
        {
            // The interpreter is registered on the form before the base handler runs.
            if (e.SyncType == SyncType.RegisterCANInterpreter)
            {
                form.internalRegisterCANInterpreter(e.NewData);
            }

            base.dataInterface_GotNewDataEvent(sender, e);
        }

        protected override void UpdateDataCustom(InterpretedCANData completeSensorList, bool checkSensorNumber)
        {
            // calling SensorList-changed-Methode only if on UpdateTrigger
            lock (viewDataLock)
            {
                // The lock keeps the form's sensor-list update from overlapping other code that
                // holds viewDataLock.
                form?.UpdateSensorList(completeSensorList, checkSensorNumber);
            }
        }

        /// Method to create a own menu items for a specific view
        protected override void CreateMenuItemList()
        {
            // The list holds one menu item with no text, tagged with view switches.
            tsmiList = new System.Collections.Generic.List<System.Windows.Forms.ToolStripMenuItem>();

            var tsmiItem = new System.Windows.Forms.ToolStripMenuItem();    // empty

            tsmiItem.Tag = new MenuItemHandling(
                MenuSwitch.View,
                MenuSwitch.ViewInterpreted,
                (int)MenuSwitch.View
            );
            tsmiList.Add(tsmiItem);
        }

        protected override void commandInput_GotNewDataEvent(object sender, DataEventArgs e)
        {
            try
            {
                SFCommand command = e.NewData as SFCommand;
                if (command == null) return;

                // If Parameters is not a List<object>, the `as` cast gives null and Any throws.
                // That exception and any other are caught below and ignored.
                if (command.Command == SFCommandSwitch.SETTINGS_CHANGED && (command.Parameters as List<object>).Any())
                {
                    form?.mdxControl?.HandleSettingsChanged((command.Parameters as List<object>)[0]);
                }
            }
            catch
            {

            }
        }

        public override void Dispose()
        {
            // The interpreter is detached first, so its callbacks no longer reach the form while
            // it is being released and disposed.
            form?.internalRegisterCANInterpreter(null);
            base.Dispose();
            form?.ReleaseObjects();
            form?.Dispose();
            settings?.Dispose();
            settings = null;
        }
    }
}
