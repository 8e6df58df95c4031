/*
 * Defines two coordinate-system wizard page variants that differ in their paired page type per
 * configuration mode and in navigation status. UndoRedoContext turns a TISF comparison result into
 * flags saying which reinitialisations can be skipped during undo or redo.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.Windows.Interop;
using SmartFrame.WPF.Controls;
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SFDS = System.Windows.Data;
namespace SmartFrame.Modules.View.TMEMConfigurator
{
    public class TWCoordinateSystem_Maintenance : TWCoordinateSystem
    {
        /// <summary>
        /// The paired page is IWSensors_Installation in InstallationMode; any other mode gives
        /// null.
        /// </summary>
        public override System.Type Buddy(SmartFrame.WPF.Controls.IWizardConfigMode configMode)
        {
            if (!(configMode is InstallationMode))
                return null;
            return typeof(IWSensors_Installation);
        }
        public TWCoordinateSystem_Maintenance(View_TMEMConfigurator Master) : base(Master) { }
        /// <summary>
        /// Skipped in InstallationMode, otherwise the base status; Root must be a Wizard.
        /// </summary>
        public override SmartFrame.WPF.Controls.NavigationStatus Status
        {
            get
            {
                if (!((Root as SmartFrame.WPF.Controls.Wizard).ConfigMode is InstallationMode))
                    return base.Status;
                return SmartFrame.WPF.Controls.NavigationStatus.Skipped;
            }
        }
    }

    public class TWCoordinateSystem_Installation : TWCoordinateSystem
    {
        /// <summary>
        /// The paired page is IWRelays_Maintenance in ToolsMode; any other mode gives null.
        /// </summary>
        public override System.Type Buddy(SmartFrame.WPF.Controls.IWizardConfigMode configMode)
        {
            if (!(configMode is ToolsMode))
                return null;
            return typeof(IWRelays_Maintenance);
        }

        public TWCoordinateSystem_Installation(View_TMEMConfigurator Master) : base(Master) { }

        /// <summary>
        /// Optional in every mode.
        /// </summary>
        public override SmartFrame.WPF.Controls.NavigationStatus Status { get { return SmartFrame.WPF.Controls.NavigationStatus.Optional; } }
    }

    /// <summary>
    /// Each Suppress flag is true only while IsPerformingUndoRedo is set and Result shows that part
    /// is unaffected; outside undo and redo, all are false. An undo with NeedsMapReload false gives
    /// SuppressMapReinit true.
    /// </summary>
    public class UndoRedoContext
    {
        public TISF.CompareTISFResult Result { get; set; } = new TISF.CompareTISFResult();
        public bool IsPerformingUndoRedo { get; set; }
        public bool SuppressCANSpecReload { get { return IsPerformingUndoRedo && !this.Result.NeedsCANSpecReload; } }
        public bool SuppressMapReinit { get { return IsPerformingUndoRedo && !this.Result.NeedsMapReload; } }
        public bool SuppressBeamReinit { get { return IsPerformingUndoRedo && !this.Result.NeedsBeamReinit; } }
        public bool SuppressHWReinit { get { return IsPerformingUndoRedo && !this.Result.NeedsHWDevicesReinit; } }
        /// <summary>
        /// Uses equal statistics directly rather than a Needs flag.
        /// </summary>
        public bool SuppressStatisticsRectReinit { get { return IsPerformingUndoRedo && this.Result.HasEqualStatistics; } }

        public object CurrentAdditionalContent { get; set; }
        public object NextAdditionalContent { get; set; }
    }
}
