/*
 * Hosts the CAN sender's WPF control in a Windows Forms window through an element host and passes
 * settings and property-change messages into it. The WPF control is created in
 * InitializeComponent, gets its master from the owning view, and loads its data when the form is
 * first shown. Changes raised by the settings object are forwarded to the control. Disposal
 * detaches the control from the host before the host itself is disposed.
 */
using SmartFrame.Basic;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module.DataPro;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.View.SequenceCommander;
using SmartFrame.WPF.Controls;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SmartFrame.Modules.View.CANSender
{
    /// <summary>
    /// Form side of the CAN sender view; the owning view reaches the WPF control through wpfControl
    /// and hands over settings through the Settings property.
    /// </summary>
    public class CANSenderForm : SequenceCommanderBaseForm
    {
        /// <summary>
        /// Settings the form currently listens to; it stays null until a CANSenderSettings object
        /// is assigned, and a value of any other type assigned through Settings also leaves it
        /// null.
        /// </summary>
        private SmartFrame.App.Settings.Module.View.CANSenderSettings settings = null;
        public override object Settings
        {
            get { return settings; }
            set
            {
                SmartFrame.App.Settings.Module.View.CANSenderSettings newSettings = value as SmartFrame.App.Settings.Module.View.CANSenderSettings;
                // The handler is moved from the old settings object to the new one so changes are
                // never announced twice or lost.
                if (settings != null) { settings.PropertyChanged -= Settings_PropertyChanged; }
                settings = newSettings;
                if (settings != null) { settings.PropertyChanged += Settings_PropertyChanged; }

                // A settings swap may change ShowEditDialog, so the view is asked to refresh.
                if (wpfControl != null) { wpfControl.NotifyPropertyChanged(this, "ShowEditDialog"); }
            }
        }

        /// <summary>
        /// Each settings change is forwarded with its original sender and property name, so the
        /// control can handle ShowEditDialog itself; nothing is forwarded while wpfControl is null.
        /// </summary>
        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (wpfControl != null)
            {
                wpfControl.NotifyPropertyChanged(sender, e.PropertyName);
            }
        }

        private object selectionLock = new object();
        public CANSenderForm()
        {
            InitializeComponent();
        }
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            // Data is loaded only once the form is shown, after the WPF control has its master.
            wpfControl.InitializeData();
        }

        public override void NotifyPropertyChanged(object sender, string info)
        {
            wpfControl.NotifyPropertyChanged(sender, info);
        }

        /// <summary>
        /// The WPF control is created here together with its host, so wpfControl already exists
        /// when the constructor returns, which the owning view's constructor relies on when it
        /// calls Init.
        /// </summary>
        private void InitializeComponent()
        {
            this.elementHost = new SmartFrame.WPF.Controls.CustomElementHost();
            wpfControl = new CANSenderWPF();
            this.SuspendLayout();
            // 
            // elementHost
            // 
            this.elementHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.elementHost.Location = new System.Drawing.Point(0, 0);
            this.elementHost.Name = "elementHost";
            this.elementHost.Size = new System.Drawing.Size(292, 266);
            this.elementHost.TabIndex = 9;
            this.elementHost.TabStop = false;
            this.elementHost.Text = "elementHost";
            this.elementHost.Child = wpfControl;
            // 
            // CANSenderDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.Controls.Add(this.elementHost);
            this.Name = "CANSenderDlg";
            this.Text = "CANSenderDlg";
            this.ResumeLayout(false);
        }

        protected override void Dispose(bool disposing)
        {
            // A second Dispose finds the host already cleared and only runs the base disposal.
            if (this.elementHost == null)
            {
                base.Dispose(disposing);
                return;
            }
            // The size handler and child are detached before disposal so the host no longer holds
            // the WPF control.
            if (disposing && this.elementHost != null)
            {
                System.Windows.FrameworkElement fElem = this.elementHost.Child as System.Windows.FrameworkElement;
                if (fElem != null) { fElem.SizeChanged -= this.elementHost.childFrameworkElement_SizeChanged; }
                this.elementHost.Child = null;
            }

            if (disposing)
            {
                if (this.settings != null) { this.settings.PropertyChanged -= Settings_PropertyChanged; }
                if (this.wpfControl != null)
                {
                    // Only the form's reference is dropped; the control itself is not disposed
                    // here.
                    this.wpfControl = null;
                }
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);

            // The host is disposed after base.Dispose and then cut from its parent.
            if (disposing && this.elementHost != null)
            {
                this.elementHost.Dispose();
                this.elementHost.Parent = null;
                this.elementHost = null;
            }
        }

        private System.ComponentModel.IContainer components;
        private SmartFrame.WPF.Controls.CustomElementHost elementHost;

        internal CANSenderWPF wpfControl;
    }
}
