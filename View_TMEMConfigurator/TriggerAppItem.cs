/*
 * Holds one selectable entry of a trigger-app list: a predefined trigger app, its display name and
 * whether it can be picked. Each setter stores the value and raises a change notification only
 * when the value actually differs, so bound views refresh only on real changes.
 */
using SF = SmartFrame.Basic;
using SMC = SmartFrame.Modules.View.TMConfigurator;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    public class TriggerAppItem : SF.INotifyPropertyChangedImpl
    {
        private SMC.Settings.PredefinedTriggerApps triggerApp = SMC.Settings.PredefinedTriggerApps.PALM_TREE;
        public SMC.Settings.PredefinedTriggerApps TriggerApp
        {
            get
            {
                return triggerApp;
            }
            set
            {
                if (triggerApp != value)
                {
                    triggerApp = value;
                    NotifyPropertyChanged("TriggerApp");
                }
            }
        }

        private string displayName = string.Empty;
        public string DisplayName
        {
            get
            {
                return displayName;
            }
            set
            {
                if(displayName != value)
                {
                    displayName = value;
                    NotifyPropertyChanged("DisplayName");
                }
            }
        }

        private bool isSelectable = true;
        public bool IsSelectable 
        {
            get
            {
                return isSelectable;
            }
            set
            {
                if(isSelectable != value)
                {
                    isSelectable = value;
                    NotifyPropertyChanged("IsSelectable");
                }
            }
        }

        /// <summary>
        /// The values go through the property setters, so notifications fire only where they differ
        /// from the field defaults. Passing PALM_TREE, for example, or the IsSelectable default of
        /// true raises no event.
        /// </summary>
        public TriggerAppItem(SMC.Settings.PredefinedTriggerApps app, string name)
        {
            TriggerApp = app;
            DisplayName = name;
            IsSelectable = true;
        }
    }
}
