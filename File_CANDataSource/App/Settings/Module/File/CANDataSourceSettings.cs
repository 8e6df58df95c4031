/*
 * Holds the settings for a module whose description reads "Read CanData from File (.dr2)". Each
 * value lives in the inherited settingsList dictionary under its property name, and setters raise
 * a property-changed notification. The route list is created on first read and subscribed once, so
 * editing its items also raises a change for "RouteDefinitions". Both constructors apply defaults
 * through SetDLLInfo; the second then assigns the settings list taken from the given
 * ModuleSettings.
 */
namespace SmartFrame.App.Settings.Module.File {
    using System;
    using System.Windows.Forms;
    using SmartFrame.App.Settings;
    using SmartFrame.App.Settings.Module;
    using SmartFrame.App.Module;
    using System.Collections.Generic;
    using SmartFrame.Basic;
    using System.ComponentModel;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using SmartFrame.Generics;
    using SmartFrame.App.Settings.Module.App;
    using SmartFrame.App.Settings.Editor;
    
    /// <summary>
    /// CANDataSourceController settings container
    /// </summary>
    [SFPropertyAccessControl(NotAllowedUserLevels=new[] {SFUserLevel.USER, SFUserLevel.KEYUSER, SFUserLevel.POWERUSER})]
    [Serializable]
    public class CANDataSourceSettings : FileSourceSettings {
        
        private const string RouterCategory = "Router";
        // True while RouteDefinitions_CollectionChanged is attached to the stored route
        // collection. It stops repeated reads of RouteDefinitions from adding duplicate handlers,
        // which would raise one notification per handler.
        private bool collectionChangedEventAdded;
        
        protected override void SetDLLInfo() {
            base.SetDLLInfo();
            this.SetAttributeCustom("ForReRecord");
            // An empty or whitespace name falls back to the "${ModuleName}" placeholder, so a name
            // that is already set is kept.
            if ( (string.IsNullOrWhiteSpace(this.Name) == true) ) {
                this.Name = "${ModuleName}";
            }
            // The stored colour is replaced only when it equals Color.Empty, so a colour chosen
            // earlier survives this call.
            if ( ((System.Drawing.Color)(settingsList["ModuleRectColor"]) == System.Drawing.Color.Empty) ) {
                settingsList["ModuleRectColor"] = System.Drawing.Color.LightSalmon;
            }
            this.description = "Read CanData from File (.dr2)";
        }

        
        [Browsable(true)]
        public bool ForReRecord {
            get {
                // Called with false as the default before the unchecked cast on the next line
                // reads the entry.
                this.CheckSettings("ForReRecord", false);
                return ((bool)(settingsList["ForReRecord"]));
            }
            set {
                this.CheckSettings("ForReRecord", false);
                settingsList["ForReRecord"] = value;
                NotifyPropertyChanged("ForReRecord");
            }
        }
        
        public CANDataSourceSettings() {
            this.SetDLLInfo();
        }
        
        public CANDataSourceSettings(ModuleSettings moduleSettings) {
            this.SetDLLInfo();
            this.SettingsList = moduleSettings.SettingsList;
        }
        
        // Registers two Input interfaces, which requires the "InterfaceInfoList" entry to hold a
        // List<DataInterfaceInfo>.
        protected override void SetInterfaceInfoList() {
			((List<DataInterfaceInfo>)(settingsList["InterfaceInfoList"])).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Input));
			((List<DataInterfaceInfo>)(settingsList["InterfaceInfoList"])).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Input));
        }
        
        [HMIProperty(BrowsableMode.Always, typeof(CANDataSourceSettings), RouterCategory, "AutoRouter", "AutoRouter", TypeConverter=typeof(ResourceEnumConverter))]
        public AutoRouteMode AutoRouter { 
            get {
                return GetValue<AutoRouteMode>(AutoRouteMode.Off, "AutoRouter");
            } set {
                SetValue(value, "AutoRouter");
            }
        }
        [HMIProperty(BrowsableMode.Always, typeof(CANDataSourceSettings), RouterCategory, "RouteDefinitions", "RouteDefinitions", Editor=typeof(CANRouteDefinitionCollectionEditor))]
		public ObservableCollection<CANRouteDefinition> RouteDefinitions {
	        get {
                // Creates an empty collection on first access, so callers never see a missing key.
                if ((CheckSettings("RouteDefinitions") == false)) {
                    settingsList.Add("RouteDefinitions", new ObservableCollection<CANRouteDefinition>());
                }
                ObservableCollection<CANRouteDefinition> value = (ObservableCollection<CANRouteDefinition>)settingsList["RouteDefinitions"];
                // Attaches the handler only once and never to null, so a null stored value can be
                // read without throwing.
                if ((collectionChangedEventAdded == false) && (value != null)) {
                    collectionChangedEventAdded = true;
                    value.CollectionChanged += RouteDefinitions_CollectionChanged;
                }
                return value;
            }
			set {
                // Detaches from the collection being replaced so its later edits stop raising
                // notifications for this object.
                if ((collectionChangedEventAdded == true)) {
                    RouteDefinitions.CollectionChanged -= RouteDefinitions_CollectionChanged;
                    collectionChangedEventAdded = false;
                }
                if ((CheckSettings("RouteDefinitions") == false)) {
                    settingsList.Add("RouteDefinitions", new ObservableCollection<CANRouteDefinition>());
                }
                settingsList["RouteDefinitions"] = value;
                NotifyPropertyChanged("RouteDefinitions");
                // A null assignment leaves the flag false, so a later read can attach to whatever
                // collection is stored by then.
                if ( (value != null) ) {
                    value.CollectionChanged += RouteDefinitions_CollectionChanged;
                    collectionChangedEventAdded = true;
                }
            }
        }
        
        void RouteDefinitions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            NotifyCollectionChangedAction action = e.Action;
            // Add, Remove and Replace raise a change notification; Move and Reset fall through
            // without one.
            switch (action) {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                    NotifyPropertyChanged("RouteDefinitions");
                    break;
            }
        }
    }
}
