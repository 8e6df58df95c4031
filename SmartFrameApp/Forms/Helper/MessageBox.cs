/*
 * Shows a modal message dialog and returns the number of the button the user chose. Each Show
 * overload fills in defaults and passes its arguments on to the five-argument overload. The
 * defaults are an empty caption, an empty label list, no image and default button 1. That overload
 * packs the arguments into a Par and runs ShowSTA on a new STA thread. It then blocks on Join
 * until the dialog closes. The form's Load handler hosts a WPF MessageBoxControl, whose button
 * event writes the chosen number into the static Result field and closes the form.
 */
using SmartFrame.App.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Forms;

namespace SmartFrame.App.Forms.Helper
{
    public class MessageBox : Form
    {
        /// <summary>
        /// Shared across threads: Show presets it to defButton, MessageBox_OnButtonClick overwrites
        /// it on the dialog thread, and Show reads it after Join. Closing the window without a
        /// button therefore returns defButton.
        /// </summary>
        private static int Result;

        private IContainer components;

        /// <summary>
        /// Arguments for this instance, read later by MessageBox_Load when it builds the hosted
        /// control.
        /// </summary>
        private Par par
        {
            get;
            set;
        }

        public static int Show(string message)
        {
            return Show(message, MessageBoxImage.None);
        }

        public static int Show(string message, MessageBoxImage image)
        {
            return Show(message, new List<string>(), image);
        }

        public static int Show(string message, List<string> btnLabels)
        {
            return Show(message, btnLabels, MessageBoxImage.None);
        }

        public static int Show(string message, List<string> btnLabels, int defButton)
        {
            return Show(message, btnLabels, MessageBoxImage.None, defButton);
        }

        public static int Show(string message, List<string> btnLabels, MessageBoxImage image)
        {
            return Show(message, btnLabels, image, 1);
        }

        public static int Show(string message, List<string> btnLabels, MessageBoxImage image, int defButton)
        {
            // An empty caption leaves the window title blank.
            return Show(message, "", btnLabels, image, defButton);
        }

        public static int Show(string message, string caption)
        {
            return Show(message, caption, MessageBoxImage.None);
        }

        public static int Show(string message, string caption, MessageBoxImage image)
        {
            return Show(message, caption, new List<string>(), image);
        }

        public static int Show(string message, string caption, List<string> btnLabels)
        {
            return Show(message, caption, btnLabels, MessageBoxImage.None);
        }

        public static int Show(string message, string caption, List<string> btnLabels, int defButton)
        {
            return Show(message, caption, btnLabels, MessageBoxImage.None, defButton);
        }

        public static int Show(string message, string caption, List<string> btnLabels, MessageBoxImage image)
        {
            return Show(message, caption, btnLabels, image, 1);
        }

        public static int Show(string message, string caption, List<string> btnLabels, MessageBoxImage image, int defButton)
        {
            Result = defButton;
            // Any exception while starting or joining the thread is swallowed, and the preset
            // defButton is returned.
            try
            {
                // WPF elements must be created on an STA thread, so the dialog gets its own thread
                // whatever the caller's apartment is.
                Thread thread = new Thread(ShowSTA);
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start(new Par(caption, message, btnLabels, image, defButton));
                // Blocks the caller until ShowSTA returns, which makes Show synchronous.
                thread.Join();
            }
            catch
            {
            }
            return Result;
        }

        private MessageBox(Par par)
        {
            this.par = par;
            InitializeComponent();
            base.Text = par.caption;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Toggling TopMost brings the window in front of other windows once, without leaving
            // it always on top.
            base.TopMost = true;
            base.TopMost = false;
        }

        private void MessageBox_Load(object sender, EventArgs e)
        {
            // The form and the host both AutoSize, so the window grows to fit the WPF control's
            // buttons and text.
            System.Windows.Forms.Integration.ElementHost elementHost = new System.Windows.Forms.Integration.ElementHost();
            elementHost.AutoSize = true;
            elementHost.Anchor = (AnchorStyles.Top | AnchorStyles.Left);
            base.Controls.Add(elementHost);
            MessageBoxControl messageBoxControl = new MessageBoxControl(par.message, par.btnLabels, par.image, par.defButton);
            messageBoxControl.InitializeComponent();
            elementHost.Child = messageBoxControl;
            PerformLayout();
            // After this subscription, a click sets Result and closes the form, which ends
            // ShowDialog in ShowSTA.
            messageBoxControl.OnButtonClick += MessageBox_OnButtonClick;
        }

        private void MessageBox_OnButtonClick(object sender, MessageBoxControl.EventArgs args)
        {
            // args.Result is 1 to 4, as mapped in MessageBoxControl.Button_Click.
            Result = args.Result;
            Close();
        }

        private static void ShowSTA(object p)
        {
            // Exceptions here are swallowed, so the thread ends and Show returns whatever Result
            // holds.
            try
            {
                MessageBox messageBox = new MessageBox(p as Par);
                // ShowDialog runs a modal message loop on this STA thread until Close is called.
                messageBox.ShowDialog();
                messageBox.Dispose();
            }
            catch
            {
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            base.AutoSize = true;
            base.ClientSize = new System.Drawing.Size(227, 59);
            base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "MessageBox";
            base.Load += new System.EventHandler(MessageBox_Load);
            ResumeLayout(false);
        }

		/// <summary>
		/// Bundles Show's arguments into the single object that a parameterised thread start
		/// accepts.
		/// </summary>
		private class Par
		{
			public string caption;

			public string message;

			public List<string> btnLabels;

			public MessageBoxImage image;

			public int defButton;

			public Par(string caption, string message, List<string> btnLabels, MessageBoxImage image, int defButton)
			{
				this.caption = caption;
				this.message = message;
				this.btnLabels = btnLabels;
				this.image = image;
				this.defButton = defButton;
			}
		}
	}
}
