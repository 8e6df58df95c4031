/*
 * A dockable form that lists CAN free-message editor controls, keeps a named library of saved
 * messages taken from the settings object, and turns a message into a CAN frame. Assigning
 * Settings rebinds the form and rebuilds the control list. Button handlers locate their control
 * through its parent chain and then add, remove, save or load messages before rebuilding the list.
 * SendFreeMessage parses a message into the single reused canDataToSend and raises
 * NewCANDataToSend, whose listener reads CANDataToSend. CheckFormManipulation rewrites the length
 * and data of an incoming frame in place when a flagged message matches its channel and
 * identifier.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using SmartFrame.App.Forms;
using SmartFrame.App.IO;
using SmartFrame.App.Manager;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Module.View;
using SmartFrame.App.Properties;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.App.View;
using SmartFrame.Basic;
using SmartFrame.Modules.View.CANFreeMessage.Properties;

namespace SmartFrame.Modules.View.CANFreeMessage
{
    public class CANFreeMessageForm : SmartFrameForm
    {
        public event EventHandler NewCANDataToSend;
        List<CANFreeMessageControl> freeMessageControlList;
        /// <summary>
        /// After Settings is assigned, this is the settings' own dictionary, so saves here change
        /// the settings object directly.
        /// </summary>
        Dictionary<string, CANFreeMessage> freeMessageList;
        /// <summary>
        /// A snapshot of the dictionary keys that is rebuilt after a name is added; it does not
        /// follow the dictionary automatically.
        /// </summary>
        List<string> freeMessageNameList;
        public List<string> FreeMessageNameList { get { return freeMessageNameList; } }
        /// <summary>
        /// One instance is overwritten by every send, so a listener must copy it before the next
        /// send.
        /// </summary>
        SmartFrame.App.Module.IO.CANData canDataToSend;
        public SmartFrame.App.Module.IO.CANData CANDataToSend { get { return canDataToSend; } }
        SmartFrame.App.Settings.Module.View.CANFreeMessageSettings settings;
        public object Settings 
        { 
            get
            { 
                return settings; 
            }
            set 
            {
                // Bindings to the previous settings are removed before the new object replaces it.
                if (settings != null)
                {
                    settings.ResetDataBindings(this);
                }
                settings = (SmartFrame.App.Settings.Module.View.CANFreeMessageSettings)value;
                if (settings != null) 
                {
                    settings.SetDataBindings(this);
                    // The library and the control list are the settings' collections themselves,
                    // not copies.
                    freeMessageList = settings.PreDefinedFreeMessages;
                    freeMessageControlList = settings.FreeMessageControls;
                    freeMessageNameList = new List<string>(freeMessageList.Keys);
                    Text = Brand.Translate(settings.Name);
                    UpdateFreeMessageControlList();
                }
            }
        }
        private enum FreeMessageFormat : byte
        {
           INT=0x00
           ,FLOAT=0x01
        }

        /// <summary>
        /// One name dialog is reused for every save-as action and is disposed with the form.
        /// </summary>
        SaveToDialog enterNameDlg = new SaveToDialog();

        public CANFreeMessageForm()
        {
            InitializeComponent();
            this.lblFreeMessage.Text = SmartFrame.Modules.View.CANFreeMessage.Properties.Resources.lblFreeMessage;
            this.Text = Brand.Translate(SmartFrame.Modules.View.CANFreeMessage.Properties.Resources.ModuleName);
            canDataToSend = new SmartFrame.App.Module.IO.CANData();
        }

        protected override void DockStateChangeCustom()
        {
            // When docked to a side panel, the form keeps a fixed size and scrolls. When floating,
            // it grows to fit its content. Document state matches neither branch, so its sizing is
            // left unchanged.
            if(DockState != SmartFrame.Forms.Docking.DockState.Document && DockState != SmartFrame.Forms.Docking.DockState.Float)
            {
                AutoSize = false;
                AutoScroll = true;
                this.Update();
            }
            else if(DockState == SmartFrame.Forms.Docking.DockState.Float)
            {
                this.AutoSize = true;
                this.AutoScroll = false;
                this.Update();
            }
        }

        private void CANFreeMessageForm_Load(object sender, EventArgs e)
        {

        }

        private void btnSaveFreeMessageTo_Click(object sender, EventArgs e)
        {

            // The save-as button sits in a panel inside the message control; any other layout
            // returns null and nothing happens.
            CANFreeMessageControl fmControl = GetFreeMessageControlFromPressedButton(sender);
            if (fmControl == null)
            {
                return;
            }

            // The dialog is pre-filled with the control's current name, so accepting it unchanged
            // overwrites that entry.
            enterNameDlg.EnteredName = fmControl.ChoosenFreeMessageName;
            if (enterNameDlg.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
            {

                if (freeMessageList.ContainsKey(enterNameDlg.EnteredName))
                {
                    freeMessageList[enterNameDlg.EnteredName] = fmControl.CurrentFreeMessage;
                }
                else
                {
                    freeMessageList.Add(enterNameDlg.EnteredName, fmControl.CurrentFreeMessage);
                }

                // Refreshes the key snapshot so a newly added name appears in FreeMessageNameList.
                freeMessageNameList = new List<string>(freeMessageList.Keys);

                fmControl.ChoosenFreeMessageName = enterNameDlg.EnteredName;
                // Calls the selection handler with the control itself as sender, so the control
                // loads the entry stored under the new name.
                btnChoosenFreeMessage_Changed(fmControl, e);
            }


        }

        private void btnSaveFreeMessage_Click(object sender, EventArgs e)
        {
            CANFreeMessageControl fmControl = GetFreeMessageControlFromPressedButton(sender);
            if (fmControl == null)
            {
                return;
            }

            // Only an existing name is overwritten. An unknown name saves nothing; the save-as
            // button is needed to create an entry.
            if (freeMessageList.ContainsKey(fmControl.ChoosenFreeMessageName))
            {
                freeMessageList[fmControl.ChoosenFreeMessageName] = fmControl.CurrentFreeMessage;
            }
            else
            {
                return;
            }
            // Every control showing the same name is given the stored message again, so all of
            // them refresh, not only the one pressed.
            foreach (CANFreeMessageControl c in freeMessageControlList)
            {
                if(c.ChoosenFreeMessageName == fmControl.ChoosenFreeMessageName)
                {
                    // Force The update since the FreeMessage is a custom class an not MVVM
                    c.PreDefinedFreeMessage = freeMessageList[fmControl.ChoosenFreeMessageName];
                }
            }
        }

        private void btnChoosenFreeMessage_Changed(object sender, EventArgs e)
        {
            CANFreeMessageControl control;
            string freeMsgName;
            // Two kinds of sender are handled: a combo box inside a message control (a user
            // selection) or the control itself (after save-as). A name missing from the library
            // leaves the control unchanged.
            if (sender is ComboBox)
            {
                ComboBox cmb = (ComboBox)sender;
                if (!(cmb.Parent is CANFreeMessageControl))
                {
                    return;
                }
                control = (CANFreeMessageControl)cmb.Parent;
                freeMsgName = (string)cmb.SelectedItem;
            }
            else if (sender is CANFreeMessageControl)
            {
                control = (CANFreeMessageControl)sender;
                freeMsgName = control.ChoosenFreeMessageName; 

            }
            else
            {
                return;
            }

            if (freeMessageList.ContainsKey(freeMsgName))
            {
                CANFreeMessage newFreeMessage = freeMessageList[freeMsgName];
                control.PreDefinedFreeMessage = newFreeMessage;
            }
        }

        private void btnSendFreeMessage_Click(object sender, EventArgs e)
        {
            // Unlike the other buttons, the send button's direct parent is the message control,
            // with no panel in between.
            if (!(sender is System.Windows.Forms.Button))
            {
                return;
            }
            System.Windows.Forms.Button senderButton = (System.Windows.Forms.Button)sender;
            if(!(senderButton.Parent is CANFreeMessageControl))
            {
                return;
            }
            CANFreeMessageControl fmControl = senderButton.Parent as CANFreeMessageControl;

            SendFreeMessage(fmControl.CurrentFreeMessage);
        }

        /// <summary>
        /// Walks Button, then Panel, then CANFreeMessageControl. Returns null at the first step
        /// that does not match.
        /// </summary>
        private CANFreeMessageControl GetFreeMessageControlFromPressedButton(object sender)
        {
            if (!(sender is System.Windows.Forms.Button))
            {
                return null;
            }
            System.Windows.Forms.Button btn = (System.Windows.Forms.Button)sender;
            if (!(btn.Parent is System.Windows.Forms.Panel))
            {
                return null;
            }
            System.Windows.Forms.Panel pnl = (System.Windows.Forms.Panel)btn.Parent;
            if (!(pnl.Parent is CANFreeMessageControl))
            {
                return null;
            }
            CANFreeMessageControl fmControl = pnl.Parent as CANFreeMessageControl;
            return fmControl;
        }

        private void btnAddFirstFreeMessageControl_Click(object sender, EventArgs e)
        {            
            this.AddFreeMessageControl(0);
            
        }

        private void btnAddNextFreeMessageControl_Click(object sender, EventArgs e)
        {
            CANFreeMessageControl fmControl = GetFreeMessageControlFromPressedButton(sender);
            if (fmControl == null)
            {
                return;
            }            
            // The new control goes right after the pressed one. For example, pressing add on the
            // control at index 2 inserts at index 3. A control not in the list gives IndexOf -1,
            // so the insert is at 0.
            int currentIndex = freeMessageControlList.IndexOf(fmControl);
            this.AddFreeMessageControl(currentIndex+1);
        }

        private void btnRemoveThisFreeMessageControl_Click(object sender, EventArgs e)
        {
            CANFreeMessageControl fmControl = GetFreeMessageControlFromPressedButton(sender);
            if (fmControl == null)
            {
                return;
            }
            // The control is only removed from the list; the rebuild clears the panel, so it
            // disappears from view.
            freeMessageControlList.Remove(fmControl);
            this.UpdateFreeMessageControlList();
        }
        private void AddFreeMessageControl(int index)
        {
            CANFreeMessageControl newControl = new CANFreeMessageControl();
            // A new control starts from a default message: length "8" and eight "0" bytes.
            newControl.PreDefinedFreeMessage = new CANFreeMessage();
            freeMessageControlList.Insert(index, newControl);
            this.UpdateFreeMessageControlList();
        }

        /// <summary>
        /// Clears the panel and re-adds every control in list order, so the panel order always
        /// follows freeMessageControlList. Suspending layout avoids a relayout for each added
        /// control.
        /// </summary>
        private void UpdateFreeMessageControlList()
        {
            this.SuspendLayout();
            this.ResetFreeMessageControlList();
            
            foreach (CANFreeMessageControl control in this.freeMessageControlList)
            {
                // Handlers are attached only to controls not yet wired, so repeated rebuilds do
                // not attach the same handlers twice.
                if (!control.AreClickHandlerSet)
                {
                    control.SetClickHandler( new EventHandler(this.btnSaveFreeMessage_Click)
                                            ,new EventHandler(this.btnSaveFreeMessageTo_Click)
                                            ,new EventHandler(this.btnAddNextFreeMessageControl_Click)
                                            ,new EventHandler(this.btnRemoveThisFreeMessageControl_Click)
                                            ,new EventHandler(this.btnChoosenFreeMessage_Changed)
                                            ,new EventHandler(this.btnSendFreeMessage_Click));
                    // A newly wired control loads the stored message when its chosen name exists
                    // in the library.
                    if (freeMessageList.ContainsKey(control.ChoosenFreeMessageName))
                    {
                        control.PreDefinedFreeMessage = freeMessageList[control.ChoosenFreeMessageName];
                    }
                    
                }
                this.flpFreeMessageControls.Controls.Add(control);   
            }
            this.ResumeLayout();
        }

        private void ResetFreeMessageControlList()
        {
            // Does nothing if the panel has not been created.
            if (flpFreeMessageControls == null)
            {
                return;
            }
            foreach (CANFreeMessageControl control in this.freeMessageControlList)
            {
                if (control.AreClickHandlerSet)
                {
                    control.ResetClickHandler(new EventHandler(this.btnSaveFreeMessage_Click)
                                           , new EventHandler(this.btnSaveFreeMessageTo_Click)
                                           , new EventHandler(this.btnAddNextFreeMessageControl_Click)
                                           , new EventHandler(this.btnRemoveThisFreeMessageControl_Click)
                                           , new EventHandler(this.btnChoosenFreeMessage_Changed)
                                           , new EventHandler(this.btnSendFreeMessage_Click));
                }
                flpFreeMessageControls.Controls.Remove(control);
            }
            // Clear also removes any panel child that is no longer in the list.
            flpFreeMessageControls.Controls.Clear();
        }

        /// <summary>
        /// Parsing problems surface as exceptions from the helpers below and end in the catch, so
        /// no event is raised for a message that fails to parse. Messages flagged ForLoop fail
        /// silently, while others are reported as errors.
        /// </summary>
        internal void SendFreeMessage(CANFreeMessage smsFreeMessage)
        {
            try
            {
                canDataToSend.Ident = (uint)HelperMethods.Instance.ParseToInt(smsFreeMessage.Identifier);
                canDataToSend.DataLength = ParseLength(smsFreeMessage.Length);
                if (!ParseToByte(smsFreeMessage.DataBytes[0], out canDataToSend.Data[0]))
                {
                    return;
                }
                if (!ParseToByte(smsFreeMessage.DataBytes[1], out canDataToSend.Data[1]))
                {
                    return;
                }
                if (!ParseToByte(smsFreeMessage.DataBytes[2], out canDataToSend.Data[2]))
                {
                    return;
                }
                if (!ParseToByte(smsFreeMessage.DataBytes[3], out canDataToSend.Data[3]))
                {
                    return;
                }
                if (!ParseToByte(smsFreeMessage.DataBytes[4], out canDataToSend.Data[4]))
                {
                    return;
                }
                if (!ParseToByte(smsFreeMessage.DataBytes[5], out canDataToSend.Data[5]))
                {
                    return;
                }
                if (!ParseToByte(smsFreeMessage.DataBytes[6], out canDataToSend.Data[6]))
                {
                    return;
                }
                if (!ParseToByte(smsFreeMessage.DataBytes[7], out canDataToSend.Data[7]))
                {
                    return;
                }
                canDataToSend.ReadReturnValue = 1;
                int canNr = 0;
                // CheckCAN turns the channel text into a channel number through the ref argument;
                // when it returns false, no frame is sent.
                if (!ModuleManager.Instance.HWMonitor.CheckCAN(smsFreeMessage.CANNumber, ref canNr))
                {
                    return;
                }
                canDataToSend.CAN = canNr;
                    
                // The listener reads the frame through CANDataToSend, which now holds this
                // message's identifier, length, bytes and channel.
                NewCANDataToSend(this, new System.EventArgs());
            }
            catch (Exception ex)
            {                
                if(!smsFreeMessage.ForLoop)
                {
                    ErrorManager.Instance.HandleException(ex, SwitchLevel.Error);
                }
            }
        }

        /// <summary>
        /// Values above 0xff throw with a resource message, e.g. 255 is accepted but 256 throws. A
        /// negative value makes Convert.ToByte throw an OverflowException.
        /// </summary>
        bool ParseToByte(string p, out byte byteValue)
        {
            int intVal = HelperMethods.Instance.ParseToInt(p);
            if (intVal > 0xff)
            {
                throw new Exception(SmartFrame.Modules.View.CANFreeMessage.Properties.Resources.error_ValueToHigh);
            }
            byteValue = Convert.ToByte(intVal);
            return true;
        }

        /// <summary>
        /// Accepts 0 to 8 inclusive, e.g. 8 is accepted but 9 or -1 throws.
        /// </summary>
        int ParseLength(string p)
        {
            int intVal =  HelperMethods.Instance.ParseToInt(p);
            if (intVal > 8 || intVal < 0)
            {
                throw new Exception(SmartFrame.Modules.View.CANFreeMessage.Properties.Resources.error_Length);
            }
            return intVal;
        }

        /// <summary>
        /// Only the first control whose message is flagged, on the frame's channel and with a
        /// matching identifier, is applied. The identifier must be written exactly as "0x" plus
        /// uppercase hex with no padding, e.g. Ident 0x1A matches "0x1A" but not "0x1a" or "0x01A".
        /// Any exception is swallowed; because the length is written before the bytes, a failure
        /// can leave a new length with old data.
        /// </summary>
        internal void CheckFormManipulation(SmartFrame.App.Module.IO.CANData canData)
        {
            try
            {
                foreach (CANFreeMessageControl control in this.freeMessageControlList)
                {
                    if (control.CurrentFreeMessage.ForManipulation &&
                        control.CurrentFreeMessage.CANNumber == CommunicationUtils.CANNumberString(canData.CAN))
                    {
                        if (control.CurrentFreeMessage.Identifier == "0x" + canData.Ident.ToString("X"))
                        {
                            int intVal;
                            // Unlike ParseLength, this uses int.TryParse with no range check, so
                            // only plain decimal text is accepted here.
                            if (int.TryParse(control.CurrentFreeMessage.Length, out intVal))
                            {
                                canData.DataLength = intVal;
                            }
                            else
                            {
                                // The break leaves the whole foreach, so later controls are not
                                // tried.
                                break;
                            }
                            for (int idx = 0; idx < canData.DataLength; idx++)
                            {
                                byte newValue;
                                if (this.ParseToByte(control.CurrentFreeMessage.DataBytes[idx], out newValue))
                                {
                                    canData.Data[idx] = newValue;
                                }
                                else
                                {
                                    break;
                                }
                            }                            
                            // The loop stops after the first match.
                            break;
                        }
                    }
                }
            }
            catch { }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (enterNameDlg != null)
                {
                    enterNameDlg.Dispose();
                }
                enterNameDlg = null;

                // Detaches the handlers from every listed control and clears the panel before
                // disposal.
                this.ResetFreeMessageControlList();
                if (settings != null)
                {
                    settings.ResetDataBindings(this);
                }

                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblFreeMessage;
        private System.Windows.Forms.Button btnAddFirstFreeMessage;
        /// <summary>
        /// After each rebuild, this panel holds the editor controls top-down, in the same order as
        /// freeMessageControlList.
        /// </summary>
        private FlowLayoutPanel flpFreeMessageControls;

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblFreeMessage = new System.Windows.Forms.Label();
            this.btnAddFirstFreeMessage = new System.Windows.Forms.Button();
            this.flpFreeMessageControls = new System.Windows.Forms.FlowLayoutPanel();
            this.SuspendLayout();
            // 
            // lblFreeMessage
            // 
            this.lblFreeMessage.AutoSize = true;
            this.lblFreeMessage.Location = new System.Drawing.Point(45, 9);
            this.lblFreeMessage.Name = "lblFreeMessage";
            this.lblFreeMessage.Size = new System.Drawing.Size(71, 13);
            this.lblFreeMessage.TabIndex = 0;
            this.lblFreeMessage.Text = "FreeMessage";
            // 
            // btnAddFirstFreeMessage
            // 
            this.btnAddFirstFreeMessage.Location = new System.Drawing.Point(312, 3);
            this.btnAddFirstFreeMessage.Name = "btnAddFirstFreeMessage";
            this.btnAddFirstFreeMessage.Size = new System.Drawing.Size(19, 19);
            this.btnAddFirstFreeMessage.TabIndex = 2;
            this.btnAddFirstFreeMessage.Text = "+";
            this.btnAddFirstFreeMessage.UseVisualStyleBackColor = true;
            this.btnAddFirstFreeMessage.Click += new System.EventHandler(this.btnAddFirstFreeMessageControl_Click);
            // 
            // flpFreeMessageControls
            // 
            this.flpFreeMessageControls.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.flpFreeMessageControls.AutoSize = true;
            this.flpFreeMessageControls.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flpFreeMessageControls.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flpFreeMessageControls.Location = new System.Drawing.Point(1, 28);
            this.flpFreeMessageControls.Name = "flpFreeMessageControls";
            this.flpFreeMessageControls.Size = new System.Drawing.Size(0, 0);
            this.flpFreeMessageControls.TabIndex = 4;
            // 
            // CANFreeMessageForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(404, 99);
            this.Controls.Add(this.flpFreeMessageControls);
            this.Controls.Add(this.lblFreeMessage);
            this.Controls.Add(this.btnAddFirstFreeMessage);
            this.MaximumSize = new System.Drawing.Size(420, 1200);
            this.Name = "CANFreeMessageForm";
            this.Text = "CANFreeMessageForm";
            this.Load += new System.EventHandler(this.CANFreeMessageForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
