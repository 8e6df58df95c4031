/*
 * Abstract base for sequence commander windows: derived forms supply the settings object through
 * Settings, and NotifyPropertyChanged is a hook that derived forms override to pass change notices
 * on.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using SmartFrame.App.Settings;

namespace SmartFrame.Modules.View.SequenceCommander
{
    public abstract class SequenceCommanderBaseForm : App.View.SmartFrameForm
	{
		#region Properties

		public abstract object Settings { get; set; }

		#endregion

		#region Methods

		/// <summary>
		/// Does nothing here, so a form that does not override it drops every notice.
		/// </summary>
		public virtual void NotifyPropertyChanged(Object sender, string info)
		{
		}

		#endregion

		#region Constructor & Destructor

		protected SequenceCommanderBaseForm()
		{
		}

        #endregion

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // SequenceCommanderBaseForm
            // 
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.Name = "SequenceCommanderBaseForm";
            this.ResumeLayout(false);

        }
        #endregion
    }
}
