/*
 * Stores the window settings of one view in the settings list inherited from IOModuleSettings:
 * location, size, window state, visibility, child and lock flags, and an identifier. Location and
 * Size write settingsList directly and raise NotifyPropertyChanged only when the new value differs
 * from the stored one. The other properties go through GetValue and SetValue with a default value.
 * The parameterless constructor seeds location, size and window state. The constructor taking
 * ModuleSettings instead takes over that object's SettingsList.
 */
using SmartFrame.App.Manager;
using SmartFrame.App.Properties;
using SmartFrame.App.Settings.Module;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SmartFrame.App.Settings
{
    [System.Serializable]
    public class ViewSettings : IOModuleSettings
    {
        /// <summary>
        /// Names of the settings all open views of this kind share.
        /// </summary>
        protected System.Collections.Generic.List<string> sharedSettings = new System.Collections.Generic.List<string>();

        #region public properties
        [Category("Window")]
        [Browsable(false)]
        public Point Location
        {
            get { return GetValue(() => { return new Point(50, 50); }); }
            set
            {
                // Called with the same default the getter uses, before the stored entry is read
                // and cast to Point for the comparison.
                CheckSettings("Location", new Point(50, 50));
                var oldLocation = (Point)settingsList["Location"];
                // Equal values skip both the write and the change notification.
                if (value != oldLocation)
                {
                    settingsList["Location"] = value;
                    NotifyPropertyChanged("Location");
                }
            }
        }
        [Category("Window")]
        [Browsable(false)]
        public Size Size
        {
            // A new instance does not report this 300 by 300 default, because the parameterless
            // constructor already stores 350 by 250.
            get { return GetValue(() => { return new Size(300, 300); }); }
            set
            {
                CheckSettings("Size", new Size(300, 300));
                var oldSize = (Size)settingsList["Size"];
                if (value != oldSize)
                {
                    settingsList["Size"] = value;
                    NotifyPropertyChanged("Size");
                }
            }
        }
        #region hiddenGUIProperty
        [Browsable(false)]
        public FormWindowState WindowState
        {
            get { return GetValue(FormWindowState.Normal); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public bool Show
        {
            get { return GetValue(true); }
            set { SetValue(value); }
        }
        [Browsable(false)]
        public bool IsChild
        {
            get { return GetValue(true); }
            set { SetValue(value); }
        }
        [Browsable(false)]
        public bool Locked
        {
            get { return GetValue(false); }
            set { SetValue(value); }
        }
        #endregion hiddenGUIProperty
        [Browsable(false)]
        public string FormIdentifierString
        {
            get { return GetValue(string.Empty); }
            set { SetValue(value); }
        }
        #endregion public properties
        #region public methods
        public ViewSettings() : base()
        {
            settingsList["Location"] = new Point(50, 50);
            settingsList["Size"] = new Size(350, 250);
            settingsList["WindowState"] = FormWindowState.Normal;
        }

        protected override void SetDLLInfo()
        {
            base.SetDLLInfo();

            // Set after base.SetDLLInfo, so this value is the one left in moduleType.
            moduleType = "View";
        }

        public ViewSettings(ModuleSettings moduleSettings) : base()
        {
            // None of the defaults from the parameterless constructor are stored here; the view
            // reads whatever the given settings hold.
            this.SettingsList = moduleSettings.SettingsList;
        }

        /// <summary>
        /// Empty override, so the base implementation does not run for views.
        /// </summary>
        protected override void SetInterfaceInfoList()
        {
        }
        #endregion public methods
    }
}
