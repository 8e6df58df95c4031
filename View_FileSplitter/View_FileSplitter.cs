/*
 * Wraps FileSplitterForm as a view module. It resizes the floating window whenever the form
 * resizes, and moves its PropertyChanged subscription to each new settings object. It adds one
 * Tools menu entry. Data interfaces, UI updates and settings changes are left empty.
 */
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Module.View;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.App.View;
using SmartFrame.Modules.View.FileSplitter;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using System;
using System.Collections.Generic;

namespace SmartFrame.Modules.View.FileSplitter
{
    public class View_FileSplitter : ViewModule
    {
        private  FileSplitterSettings settings; 
        public View_FileSplitter() : base((SmartFrameForm)new FileSplitterForm())
        {
            this.window.SizeChanged += new EventHandler(this.Window_SizeChanged);
        }

        private void Window_SizeChanged(object sender, EventArgs e)
        {
            // When no float pane exists, there is no separate window to resize.
            if (this.window.FloatPane == null)
                return;
            // Pads the client size for the floating window frame, so a 540x130 client gives a
            // 556x170 float window.
            this.window.FloatPane.FloatWindow.Size = new Size(this.window.ClientSize.Width + 16, this.window.ClientSize.Height + 40);
        }

        public override object Settings
        {
            get
            {
                return this.settings;
            }
            set
            {
                // Unsubscribing first stops the old settings object from still calling the handler
                // once it is replaced.
                if (this.settings != null)
                    this.settings.PropertyChanged -= new PropertyChangedEventHandler(this.settings_PropertyChanged);
                // A value of any other type becomes null here, so settings is cleared and no
                // handler is attached.
                this.settings = value as FileSplitterSettings;
                if (this.settings == null)
                    return;
                this.settings.PropertyChanged += new PropertyChangedEventHandler(this.settings_PropertyChanged);
            }
        }

        public override void CreateDataInterfaces()
        {
        }

        protected override void CreateMenuItemList()
        {
            this.tsmiList = new System.Collections.Generic.List<ToolStripMenuItem>();
            ToolStripMenuItem toolStripMenuItem = new ToolStripMenuItem();
            // The item is identified only by this Tag, which places it under Tools with no
            // submenu.
            toolStripMenuItem.Tag = new MenuItemHandling( MenuSwitch.Tools, MenuSwitch.NoSubMenu);
            this.tsmiList.Add(toolStripMenuItem);
        }

        protected override void UpdateUI(object sender, DataEventArgs e)
        {
        }

        private void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }
}
