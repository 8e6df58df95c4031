using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using SmartFrame.App.Module;

namespace SmartFrame.App.Settings.Module
{
    /// <summary>
    /// Settings of a module with data pins; InterfaceInfoList describes the pins in the order of
    /// the module's DataInterfaces and is kept in settingsList, so the pin IDs go into the desktop.
    /// </summary>
    public abstract class IOModuleSettings : ModuleSettings
    {
        [Browsable(false)]
        public List<DataInterfaceInfo> InterfaceInfoList
        {
            get { return GetValue(() => { return new List<DataInterfaceInfo>(); }); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public virtual bool Invisible
        {
            get { return GetValue(false); }
            set { SetValue(value); }
        }

        public UpdateViewBy DataProcessingTrigger
        {
            get { return GetValue(UpdateViewBy.NewDataEvent); }
            set { SetValue(value); }
        }

        public IOModuleSettings() : base()
        {
        }

        /// <summary>
        /// Fills InterfaceInfoList when it is still empty.
        /// </summary>
        protected override void SetDLLInfo()
        {
            base.SetDLLInfo();
            if (InterfaceInfoList.Count == 0)
            {
                SetInterfaceInfoList();
            }
        }

        protected abstract void SetInterfaceInfoList();

        /// <summary>
        /// The owner's text goes into Name whenever it changes.
        /// </summary>
        public void SetDataBindings(Form owner)
        {
            owner.DataBindings.Add("Text", this, "Name", true, DataSourceUpdateMode.OnPropertyChanged).ControlUpdateMode = ControlUpdateMode.Never;
        }

        /// <summary>
        /// Removes the bindings of the owner to these settings.
        /// </summary>
        /// <summary>
        /// Removes the bindings of the named properties of the owner (e.g. "Text") to these settings.
        /// </summary>
        public void ResetDataBindings(Form owner, System.Collections.Generic.List<string> properties)
        {
            for (int i = owner.DataBindings.Count - 1; i >= 0; i--)
            {
                if (owner.DataBindings[i].DataSource == this && properties.Contains(owner.DataBindings[i].PropertyName))
                {
                    owner.DataBindings.RemoveAt(i);
                }
            }
        }

        public void ResetDataBindings(Form owner)
        {
            for (int i = owner.DataBindings.Count - 1; i >= 0; i--)
            {
                if (owner.DataBindings[i].DataSource == this)
                {
                    owner.DataBindings.RemoveAt(i);
                }
            }
        }
    }
}
