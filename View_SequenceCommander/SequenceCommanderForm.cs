/*
 * Hosts a WPF sequence commander control inside a Windows Forms window and keeps it informed of
 * settings changes. Assigning Settings moves the PropertyChanged subscription from the old
 * settings object to the new one, retitles the window and tells the control that Settings changed.
 * Later property changes are forwarded the same way. On first show the control learns whether a
 * TMEM configurator module is loaded, then initializes its data. Disposal detaches events and the
 * WPF child before base disposal, and disposes the host only afterwards.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Properties;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.WPF.Controls;
using SmartFrame.Modules.View.SMSCommand;

namespace SmartFrame.Modules.View.SequenceCommander
{
    public class SequenceCommanderForm : SequenceCommanderBaseForm
	{
		#region Attributes

		private SequenceCommanderSettings settings = null;

		#endregion

		#region Properties

		public override object Settings
		{
			get
			{
				return settings;
			}
			set
			{
				SequenceCommanderSettings s = value as SequenceCommanderSettings;

				// Unsubscribing first keeps a replaced settings object from still pushing changes
				// to this form.
				if (settings != null)
					settings.PropertyChanged -= Settings_PropertyChanged;
				settings = s;
				// A null value or one that is not SequenceCommanderSettings leaves no settings and
				// no subscription, and keeps the old title.
				if (settings != null)
				{
					this.Text = Brand.Translate(settings.Name);
					settings.PropertyChanged += Settings_PropertyChanged;

					// wpfControl is null after Dispose, hence the null-conditional call.
					wpfControl?.NotifyPropertyChanged(this, nameof(Settings));
				}
			}
		}

		#endregion

		#region Methods

		private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			wpfControl?.NotifyPropertyChanged(sender, e.PropertyName);
		}

		#endregion

		#region Constructor & Destructor

		public SequenceCommanderForm()
		{
			InitializeComponent();

			this.Text = Brand.Translate(SequenceCommander.Properties.Resources.SequenceCommander);
		}

		#endregion

		#region Events

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);

            // True only when a module implementing IViewTMEMConfigurator is loaded, and set before
            // InitializeData is called.
            wpfControl.IsTMC = ModuleManager.Instance.FindLoadedModule(typeof(IViewTMEMConfigurator)) != null;

			wpfControl.InitializeData();
		}

		#endregion

		#region IViewCommunicator

		public override void NotifyPropertyChanged(Object sender, string info)
		{
			wpfControl.NotifyPropertyChanged(sender, info);
		}

		#endregion

		#region IDisposable

		protected override void Dispose(bool disposing)
		{
			// A null host means Dispose already ran, so only the base disposal is repeated.
			if (elementHost == null)
			{
				base.Dispose(disposing);
				return;
			}
			// Builds a SizeChanged delegate bound to the host's method of that name, so the
			// matching handler is removed from the child before the child is detached.
			if (disposing && elementHost.Child is FrameworkElement childFrameworkElement)
			{
				// clear event
				childFrameworkElement.SizeChanged -= (SizeChangedEventHandler)Delegate.CreateDelegate(typeof(SizeChangedEventHandler), elementHost, "childFrameworkElement_SizeChanged");
			}

			// clear host
			if (disposing) { elementHost.Child = null; }

			if (disposing)
			{
				if (settings != null)
					settings.PropertyChanged -= Settings_PropertyChanged;

				if (wpfControl != null)
				{
					wpfControl = null;
				}

				if (components != null)
				{
					components.Dispose();
				}
			}

			base.Dispose(disposing);		// for IDisposable object on this form

			// must be AFTER base.Dispose(disposing) !!!
			if (disposing)
			{
				elementHost.Dispose();
				elementHost.Parent = null;
				elementHost = null;
			}
		}

		#endregion

		#region Component Designer generated code

		private System.ComponentModel.IContainer components;
		internal CustomElementHost elementHost;

		internal SequenceCommanderWPF wpfControl;

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.elementHost = new CustomElementHost();
			this.wpfControl = new SequenceCommanderWPF();
			this.SuspendLayout();
			// 
			// elementHost
			// 
			this.elementHost.Dock = DockStyle.Fill;
			this.elementHost.Location = new System.Drawing.Point(0, 0);
			this.elementHost.Name = "elementHost";
			this.elementHost.Size = new System.Drawing.Size(292, 266);
			this.elementHost.TabIndex = 9;
			this.elementHost.TabStop = false;
			this.elementHost.Text = "elementHost";
			this.elementHost.Child = wpfControl;
            // 
            // SequenceCommanderForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.Controls.Add(this.elementHost);
            this.Name = "SequenceCommanderForm";
            this.Text = "SequenceCommanderForm";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
