/*
 * Adapts the target-drawing view to a TMConfiguratorBaseForm. The constructor gives the form the
 * view's command output and sets a settings flag saying a configurator is present. The overrides
 * clear the form's sensor list before base initialisation, and make the form redraw after the base
 * custom redraw.
 */
namespace SmartFrame.Modules.View.TMConfigurator
{
    using global::SmartFrame.App.Manager;
    using global::SmartFrame.App.Module;
    using global::SmartFrame.Modules.DataPro.Interpretation;
    using global::SmartFrame.Basic.CANSpec;
    using global::SmartFrame.Modules.View.TargetDraw;
    using System.Collections.Generic;
    using System.Windows.Forms;

    public class View_TMConfiguratorBase : View_TargetDraw
    {
        #region protected properties

        protected TMConfiguratorBaseForm form { get; set; }

        #endregion protected properties

        #region public constructors

        public View_TMConfiguratorBase(TMConfiguratorBaseForm form) : base(form)
        {
            this.form = form;
            this.form.CommandOutput = commandOutput;
            SettingsManager.Instance.AppSettings.ModuleManagerSettings.TMConfiguratorDetected = true;
        }
        #endregion public constructors

        #region protected methods

        protected override void CreateMenuItemList()
        {
            tsmiList = new List<ToolStripMenuItem>();
            ToolStripMenuItem item = new ToolStripMenuItem();
            // The menu holds a single item, tagged for the TMC switch with the auto parameter mode
            // entry.
            item.Tag = new MenuItemHandling(
                MenuSwitch.TMC, MenuSwitch.TMC, (int)EnumMenuItem.AutoParameterMode);
            tsmiList.Add(item);
        }

        protected override void InitView(InterpretedCANData newInterpretedCANData)
        {
            // The ?. skips this while form is still unset, as it is while the base constructor
            // runs.
            form?.ClearSensorList();
            base.InitView(newInterpretedCANData);
        }

        protected override void RedrawCustom()
        {
            base.RedrawCustom();
            form?.ObligatoryRedraw();
        }

        #endregion protected methods
    }
}
