/*
 * Holds the settings of a CAN sender view module: a command dictionary hidden from property grids,
 * and a visible flag that allows editing CAN messages. The parameterless constructor places and
 * sizes the window from the primary screen dimensions. Both constructors apply a default name,
 * rectangle colour and description through SetDLLInfo.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using SmartFrame.App.Settings.Module.DataPro;
using SmartFrame.Basic;

namespace SmartFrame.App.Settings.Module.View {
    [System.Serializable]
    public class CANSenderSettings : ViewSettings {
        [System.ComponentModel.DisplayName("Commands")]
        [System.ComponentModel.Description("Individual Commands managed in Commander Module"), System.ComponentModel.Browsable(false)]
        public ObservableDictionary<string, SMSSequenceItem> CurrentCommands {
            // The lambda supplies an empty dictionary as the default for GetValue.
            get { return GetValue(() => new ObservableDictionary<string, SMSSequenceItem>()); }
            set { SetValue(value); }
        }
        [System.ComponentModel.DisplayName("Show Edit Dialog")]
        [System.ComponentModel.Description("Allow to redefine CAN messages in repository"), System.ComponentModel.Browsable(true)]
        public bool ShowEditDialog {
            get { return GetValue(()=> { return false; }); }
            set { SetValue(value); }
        }

        public CANSenderSettings() : base() {
            SetDLLInfo();
            // Position and size are fractions of the primary screen width and height from
            // SystemParameters, truncated by the int casts. On a 1920 by 1080 screen the location
            // becomes (7, 1) and the size 698 by 487.
            settingsList["Location"] = new System.Drawing.Point((int)(SystemParameters.FullPrimaryScreenWidth*0.004f), (int)(SystemParameters.FullPrimaryScreenHeight*0.001f));
		    settingsList["Size"] = new System.Drawing.Size((int)(SystemParameters.FullPrimaryScreenWidth*0.364f), (int)(SystemParameters.FullPrimaryScreenHeight*0.451f));
        }

        /// <summary>
        /// Only SetDLLInfo runs here, so Location and Size are not reset and stay as base(settings)
        /// leaves them.
        /// </summary>
        public CANSenderSettings(ModuleSettings settings) : base(settings) {
            SetDLLInfo();
        }

        /// <summary>
        /// Sets an interface List. CAN Generator uses udp and tcp communication interfaces.
        /// </summary>
        protected override void SetInterfaceInfoList() {
            // The base entries come first, then one input and one output interface are appended.
            // This requires InterfaceInfoList to hold a List<DataInterfaceInfo>.
            base.SetInterfaceInfoList();

            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Input));
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Output));
        }

        protected override void SetDLLInfo() {
            base.SetDLLInfo();
            // Set an initial name for this module
            if (string.IsNullOrWhiteSpace(settingsList["Name"] as string)) {
                // The placeholder name is written only when the stored name is null, empty,
                // whitespace or not a string.
                settingsList["Name"] = "${ModuleName}";
            }
            // Set module rect
            if ((Color)settingsList["ModuleRectColor"] == Color.Empty) {
                // Color.Empty counts as unset, so a colour that was already chosen is kept. The
                // cast above needs a Color stored under ModuleRectColor.
                settingsList["ModuleRectColor"] = Color.YellowGreen;
            }

            // Set the correct description for the CAN Stimulation module. 
            this.description = SmartFrame.Modules.View.CANSender.Properties.Resources.desc_CANSender;
            SetAttributeCustom(nameof(ShowEditDialog));
        }
    }
}
