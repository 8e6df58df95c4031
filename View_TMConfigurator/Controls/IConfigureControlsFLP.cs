/*
 * Declares the contract shared by the configuration panels: visibility, active and enabled state,
 * the shared settings and selected sensor key, redraw and update calls, unit and mode setters,
 * per-sensor batch steps and activation events. SensorBatchStates names the steps passed to
 * SensorBatch.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SmartFrame.App.Manager;
using SmartFrame.App.Manager.Helper;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Generics;
using SmartFrame.Modules.View.TMConfigurator.MDXControl;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using SmartFrame.Modules.View.TMConfigurator.Controls.SensorNetwork;
using DalraVio.Properties;
using SmartFrame.Modules.DataPro.Interpretation;

namespace SmartFrame.Modules.View.TMConfigurator.Controls
{
    public interface IConfigureControlsFLP
    {
        Boolean IsVisible { get; set; }
        Boolean IsActive { get; set; }
        Boolean IsEnabled { get; set; }
        TMConfiguratorSettings MainSettings { get; set; }
        int SelectedKey { get; set; }
        SetnSaveToSensorControl SetSaveSensorControl { get; }

        void UpdateVisibility();
        void OverwriteSensorWithTMCSettings();
        TMCModes TMCMode { get; set; }
        void DoRedraw();
        void UpdateControls();
        void ShowOrHideCoProcessorSettings(bool show);
        TMConfiguratorSettings.UnitsOfLength UnitOfLength { set; }
        /// <summary>
        /// Runs one step of a sensor batch for the given sensor, with the step chosen by
        /// batchState, and returns a success flag.
        /// </summary>
        bool SensorBatch(SpecificSensorSettings sensor, SensorBatchStates batchState);
        event EventHandler ActivationButtonClicked;
        event EventHandler DeactivationButtonClicked;
        void AutoDeActive(bool activate);
        void HandleSettingsImport(TMConfiguratorSettings settings);
        void CheckSize(Size formSize);
        int NumberOfSensorsOnSelectedSensorBus { get; set; }
    }

    #region Enums
    /// <summary>
    /// Steps of a sensor batch: three fill steps around sending, then save and finish, then the
    /// fill and read steps of loading. Members are numbered 0 to 7 in declaration order, so a
    /// default value is FillPreSendBatch.
    /// </summary>
    public enum SensorBatchStates
    {
        FillPreSendBatch, FillSendBatch, FillPostSendBatch,
        Save, FinishBatch,
        FillPreLoadBatch, FillLoadBatch, GetLoadBatchData
    };
    #endregion

}
