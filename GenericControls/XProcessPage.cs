/*
 * Declares enums for address, cell, text, label and rectangle display states and for relay matrix
 * operations. It also declares the wizard component contract, a selectable item, a mapping change
 * delegate, and the process page contract with its completion delegates. Nothing here runs;
 * implementers supply the behaviour.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using SmartFrame.WPF.Controls.Behaviours;
using SmartFrame.Basic;
using SmartFrame.WPF.Controls;

namespace SmartFrame.WPF.Controls
{
    public enum IPAddressState { NORMAL, OK, ERROR };
    public enum CellStyles { Rectangle,Circle, /* View_TMEMConfigurator */ Colored };

    public enum RelayMatrixFunc { Idle, Clear, Default, ShiftLeft, ShiftRight };
    public enum DefaultRelayMatrixMapping { ALL_FALSE, ALL_TRUE, DIAGONAL, FIRST_ROW, /* View_TMEMConfigurator */ ONLY_SENSOR_SYNC, Modulo };

    public enum TextStyles { Normal, Error, Debug, /* View_TMEMConfigurator */ StandardMissingInformation };

    /// <summary>
    /// Eighteen members numbered 0 to 17 by position, so reordering changes any stored or compared
    /// integer value.
    /// </summary>
    public enum LabelStates
    {
        NOT_AVAILABLE,
        OK,
        NOT_OK,
        TURN_LEFT,
        TURN_RIGHT,
        TURN_UP,
        TURN_DOWN,
        TOO_SHORT,
        TOO_LONG,
        TOO_HIGH,
        TOO_LOW,
        COMMUNICATION_ERROR,
        COMMUNICATION_NOMESSAGES,
        COMMUNICATION_INIT,
        COMMUNICATION_SMARTCORE,
        MOVE_UP,
        MOVE_DOWN,
        COMMUNICATION_SUSPENDED
    };

    /// <summary>
    /// Members have no explicit values, so they number from 0 in order: DR_DELETE is 22 and the
    /// colour entries run from None at 23 to Blue at 28; inserting a member shifts every later
    /// number.
    /// </summary>
    public enum RectangleStates
    {
        NOT_AVAILABLE,
        OK,
        NOT_OK,
        OK_FLAG,
        NO_FLAG_RECEIVED,
        ERROR_FLAG_SET,
        ERROR_FLAG_NOT_SET,
        ERROR_FLAG_NOT_RECEIVED,
        INTERFERENCE_FLAG_SET,
        INTERFERENCE_FLAG_NOT_SET,
        INTERFERENCE_FLAG_NOT_RECEIVED,
        ERROR,
        TMIB_NUMBER_SENSORS_ERROR,
        TMIB_NUMBER_SENSORS_MATCH,
        TMIB_NUMBER_SENSORS_NOT_RECEIVED,
        DR_SETTINGS_MATCH,
        DR_SETTINGS_NOTMATCH,
        DR_SETTINGS_NOTRECEIVED,
        DR_STOP,
        DR_SAVE,
        DR_PLAY,
        DR_ERROR,
        DR_DELETE,
        // Recorder states the data recorder view shows as colours.
        None,
        Black,
        Red,
        DarkGreen,
        Yellow,
        Blue
    };

    /// <summary>
    /// Ancestor has a setter, so the parent link can be assigned or changed after construction
    /// rather than fixed by it.
    /// </summary>
    public interface IWizardComponent : IDisposable
    {
        string KeyText { get; }
        IWizardComponent Ancestor { get; set; }
        void finalInitialisation();
    }
   

    public interface ISelectableItem { bool IsSelected { get; set; } object Item { get; set; } };

    /// <summary>
    /// Controls.MappingEventArgs resolves through the enclosing SmartFrame.WPF namespace, not
    /// through the imported System.Windows.Controls.
    /// </summary>
    public delegate void MappingChangedEventHandler(Object sender, Controls.MappingEventArgs args);
 
    public delegate void ProcessCompleteDelegate();
    public interface IProcessPage : IWizardComponent, IDisposable
    {
        /// <summary>
        /// Getter only: callers register completion callbacks by adding to the returned list, as
        /// the startProcess example shows, instead of assigning a new list.
        /// </summary>
        List<ProcessCompleteDelegate> ProcessCompleteDelegates { get; }
        /// <summary>
        /// this starts a process. When the process is complete then 
        /// call the delegate.
        /// 
        /// for example
        /// var stateMenuItems = new List<string> { "Init A", "Init B", "Init C" };
        /// RegularOrInit.startProcess(procStepGroup, "Processing Initiation", stateMenuItems, ProcConfigFunctions, null);
        /// ProcessCompleteDelegates.Add(new Controls.ProcessCompleteDelegate(() => (this.Ancestor as IWizardPage).OnNext()));
        /// </summary>
        void startProcess();

        /// <summary>
        /// cancels the current process
        /// </summary>
        bool cancelProcess();
    }

}
