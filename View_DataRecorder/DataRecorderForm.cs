/*
 * A WinForms form that hosts the WPF DataRecorderWPF control inside a CustomElementHost. Its set*
 * methods pass devices, filter settings and flags into that control. Commands raised by the
 * control are re-raised to whoever subscribed to CommandEvent. Dispose detaches the WPF child from
 * the host before disposing the pieces.
 */
using SmartFrame.App.Settings.Module.View;
using SmartFrame.App.View;
using SmartFrame.Basic;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.View.RALBETOCommand;
using SmartFrame.Modules.View.DataRecorder.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SmartFrame.Modules.View.DataRecorder
{
    public class DataRecorderForm : SmartFrameForm
    {
        /// <summary>
        /// A public delegate field rather than an event, so outside code can assign to it or invoke
        /// it directly. It is null while nothing is subscribed.
        /// </summary>
        public CommandEventHandler CommandEvent;

        private System.ComponentModel.IContainer components;
        private SmartFrame.Modules.View.DataRecorder.DataRecorderWPF dataRecorderWPF1;
        private SmartFrame.WPF.Controls.CustomElementHost elementHost1;

        public DataRecorderForm()
        {
            InitializeComponent();
            this.dataRecorderWPF1.CommandEvent += OnDataRecorderCommand;

        }

        public void setDevices(ObservableDictionary<int, DataRecorderDevice> deviceItems)
        {
            this.dataRecorderWPF1.Devices = deviceItems;
        }

        public void setFilterSettings(Dictionary<UnitType, FilterSettings> filtersPerUnit)
        {
            this.dataRecorderWPF1.FiltersPerUnit = filtersPerUnit;
        }

        public void setCustomFilterEnabled(bool isEnabled)
        {
            this.dataRecorderWPF1.DeviceItemControl.IsCustomFilterEnabled = isEnabled;

        }

        public void setOutputQueueCount(int count)
        {
            // BeginInvoke queues the assignment on the WPF control's dispatcher and returns at
            // once, so this can be called from any thread; the count takes effect later on the
            // dispatcher thread.
            dataRecorderWPF1.Dispatcher.BeginInvoke(new Action(() =>
            {
                dataRecorderWPF1.OutputQueueCount = count;
            }));

        }

        private void OnDataRecorderCommand(object source, CommandEventArgs e)
        {
            // This check skips forwarding when nothing is subscribed; invoking a null delegate
            // would throw.
            if (this.CommandEvent != null)
            {
                this.CommandEvent(source, e);
            }
        }
        protected override void Dispose(bool disposing)
        {
            // After a first Dispose, elementHost1 is set to null, so any repeat call returns here.
            if (this.elementHost1 == null)
            {
                return;
            }
            System.Windows.FrameworkElement child = elementHost1.Child as System.Windows.FrameworkElement;
            if (child != null)
            {
                // Builds a delegate on elementHost1's method of that name. A delegate with the
                // same target and method compares equal, so the -= removes a matching subscription
                // from the child. CreateDelegate throws if the host has no such method.
                System.Windows.SizeChangedEventHandler method = (System.Windows.SizeChangedEventHandler)Delegate.CreateDelegate(typeof(System.Windows.SizeChangedEventHandler), this.elementHost1, "childFrameworkElement_SizeChanged");
                child.SizeChanged -= method;
            }
            elementHost1.Child = null;
            if (disposing)
            {
                if (dataRecorderWPF1 != null)
                {
                    this.dataRecorderWPF1.CommandEvent -= OnDataRecorderCommand;
                    this.dataRecorderWPF1.Dispose();
                }
             
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
            // The host is disposed and cleared only after base.Dispose has run.
            this.elementHost1.Dispose();
            this.elementHost1.Parent = null;
            this.elementHost1 = null;
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.elementHost1 = new SmartFrame.WPF.Controls.CustomElementHost();
            this.dataRecorderWPF1 = new SmartFrame.Modules.View.DataRecorder.DataRecorderWPF();
            this.SuspendLayout();
            // 
            // elementHost1
            // 
            this.elementHost1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.elementHost1.Location = new System.Drawing.Point(0, 0);
            this.elementHost1.Name = "elementHost1";
            this.elementHost1.Size = new System.Drawing.Size(292, 266);
            this.elementHost1.TabIndex = 1;
            this.elementHost1.TabStop = false;
            this.elementHost1.Text = "elementHost1";
            this.elementHost1.Child = this.dataRecorderWPF1;
            // 
            // DataRecorderForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.Controls.Add(this.elementHost1);
            this.Name = "DataRecorderForm";
            this.Text = SmartFrame.Modules.View.DataRecorder.Properties.Resources.DataRecorder;
            this.ResumeLayout(false);

        }
    }
}
