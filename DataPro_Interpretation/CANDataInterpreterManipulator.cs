using System.Collections.Generic;
using SmartFrame.Basic.CANSpec;

namespace SmartFrame.Modules.DataPro.Interpretation
{
  /// <summary>
  /// Template class to provide CAN data for CAN data interpretation
  /// </summary>
  /// <typeparam name="UserSettings">Settings type</typeparam>
  public class CANDataInterpreterManipulator<UserSettings>
  {
    /// <summary>
    /// Generic sensor copy types
    /// </summary>
    protected enum GenericSensorCopyTypes
    {
      /// <summary>
      /// Copy kinds that subclasses return from GetCopyMode. The base class never copies.
      /// </summary>
      NoCopy,                   // Dont copy
      CopyPerSensor,            // on change of ReferenceSensor set by the interface
      CopyPerCANBus,            // if ReferenceSensor it changes to differnet Canbus on copy
      CopyPerInterfaceAndSensor,// = CopyPerSensor + CopyPerInterface
      CopyPerInterface,         // Copied for each Interface
      CopyPerTMIB,              // Copied for each TMIB sensor
      HideSensor,
      // Kinds the traffic configurator returns.
      AllInOne,
      SingleFilterStorage,
      RelevantOnly,
      RelevantOnlySingleFilterStorage,
    }
    /// <summary>
    /// Retrieve the copy mode to be setup for the manipulated sensor
    /// </summary>
    /// <param name="interpretationType">Interpretation type</param>
    /// <param name="settings">setting to be used</param>
    /// <param name="InterfaceID">Interface ID</param>
    /// <returns>Copu mode for the given interpretation type</returns>
    protected virtual GenericSensorCopyTypes GetCopyMode(InterpretationTypes interpretationType, UserSettings settings, short InterfaceID)
    {
      return GenericSensorCopyTypes.NoCopy;
    }
    /// <summary>
    /// Method to handle sensor manipulation of virtual sensors
    /// </summary>
    /// <param name="canInterpreter">data interpretation to be used (request by reference)</param>
    /// <param name="settings">sttings to be used</param>
    public virtual void DoManipulateGenericSensorSettings(CANDataInterpretation canInterpreter, UserSettings settings)
    {
    }
    /// <summary>
    /// Method to handle sensor manipulation of triggering virtual sensors
    /// </summary>
    /// <param name="canInterpreter">data interpretation to be used (request by reference)</param>
    /// <param name="settings">sttings to be used</param>
    public virtual void DoManipulateFrameTriggeringSensors(CANDataInterpretation canInterpreter, UserSettings settings)
    {
    }
    /// <summary>
    /// Request device mapping based on the user settings
    /// </summary>
    /// <param name="settings">user settings</param>
    /// <returns>Sensor mapping</returns>
    public virtual ICANSpecDeviceMapping GetDeviceMapping(UserSettings settings)
    {
      // The base class supplies no mapping. Callers have to handle null.
      return null;
    }
    /// <summary>
    /// Request copy modes overrides for a given interpretation type
    /// </summary>
    /// <param name="settings">user settings</param>
    /// <returns>Dictionary mapping an interpretation type to a copy (could be null for no override)</returns>
    public virtual Dictionary<InterpretationTypes, CANSpecCopyModes> GetCopyModesOverrides(UserSettings settings)
    {
      // Null means no overrides for this setting.
      return null;
    }
  }
}
