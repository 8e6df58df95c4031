namespace SmartFrame.Modules.View.TMConfigurator
{
    using global::SmartFrame.App.Module.IO;
    using global::SmartFrame.App.Settings.Module.View;

    /// <summary>
    /// The traffic configurator view: the configurator base view with its own form; the
    /// sensors' device list is handed out on request.
    /// </summary>
    public class View_TMConfigurator : View_TMConfiguratorBase
    {
        public View_TMConfigurator()
            : base(new TMConfiguratorBaseForm())
        {
        }

        public override object Settings
        {
            get { return base.Settings; }
            set
            {
                base.Settings = value;
                if (form != null)
                {
                    form.Settings = value as TMConfiguratorSettings;
                }
            }
        }

        protected override void commandInput_GotNewDataEvent(object sender, DataEventArgs e)
        {
            base.commandInput_GotNewDataEvent(sender, e);
            if (Settings is TMConfiguratorSettings settings)
            {
                CommandHandler.HandleRequestDevices(e.NewData as SFCommand, settings);
            }
        }
    }
}
