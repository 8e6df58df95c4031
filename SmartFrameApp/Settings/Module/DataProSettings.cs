/*
 * Abstract module settings whose processing trigger is fixed to new-data events.
 */
using SmartFrame.App.Module;
using System.ComponentModel;
using System.Windows.Controls;

namespace SmartFrame.App.Settings.Module
{
    public abstract class DataProSettings : IOModuleSettings
    {
        #region General settings
        /// <summary>
        /// Hidden from the grid; writes are discarded and reads always give NewDataEvent.
        /// </summary>
        [Browsable(false)]
        public new UpdateViewBy DataProcessingTrigger { get { return UpdateViewBy.NewDataEvent; } set { } }
        #endregion

        protected override void SetDLLInfo()
        {
            base.SetDLLInfo();
        }

    }
}
