/*
 * Adapts the generic CAN data interpreter to the configurator settings. GetCopyMode picks a copy
 * mode from the interpretation type and the interface ID. GetDeviceMapping binds each configured
 * sensor and each TMIB entry to an interface subtype of its own.
 * DoManipulateFrameTriggeringSensors turns every VPH sensor into a frame trigger. The copy-mode
 * override table is always returned empty, and the constructor only sets the two table-of-contents
 * name lists to null.
 */
using System.Collections.Generic;
using SmartFrame.App.Manager;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.View.TMConfigurator.Settings;

namespace SmartFrame.Modules.View.TMConfigurator
{
    public class CANDataInterpreterManipulator : CANDataInterpreterManipulator<App.Settings.Module.View.TMConfiguratorSettings>
    {
        private const int TMIBReferenceSensorID = 48; // M1103026-1276
        private const int CoprocessorReferenceSensorID = 52; // M1103046-906

        /// <summary>
        /// Returns one of four modes from two tests: whether the type is in the listed set of
        /// status and identification types, and whether interfaceID is -1. For example,
        /// ChannelConfiguration with interface 3 gives RelevantOnlySingleFilterStorage, and an
        /// unlisted type with -1 gives AllInOne. The settings argument is not read.
        /// </summary>
        protected override GenericSensorCopyTypes GetCopyMode(InterpretationTypes interpretationType, App.Settings.Module.View.TMConfiguratorSettings settings, short interfaceID)
        {
            // M829013-1190 begin
            if (interpretationType == InterpretationTypes.AirlineCount2 ||
                interpretationType == InterpretationTypes.RadarAnomaly ||
                interpretationType == InterpretationTypes.SystemReset ||
                interpretationType == InterpretationTypes.AuxSensorStatus ||
                interpretationType == InterpretationTypes.ProductionLine ||
                interpretationType == InterpretationTypes.EOLTest ||
                interpretationType == InterpretationTypes.ObjectKind ||
                interpretationType == InterpretationTypes.HWAntennaType ||
                interpretationType == InterpretationTypes.SWAntennaType ||
                interpretationType == InterpretationTypes.AntennaType ||
                interpretationType == InterpretationTypes.HWHardwareFailure ||
                interpretationType == InterpretationTypes.SWHardwareFailure ||
                interpretationType == InterpretationTypes.HwSwVersion ||
                interpretationType == InterpretationTypes.DeviceSerNum ||
                // M568368-1284 begin - Change FUP for ChannelConfiguration
                interpretationType == InterpretationTypes.ChannelConfiguration ||
                // M568368-1284 end - Change FUP for ChannelConfiguration
                interpretationType == InterpretationTypes.ObjectStatus ||
                interpretationType == InterpretationTypes.WakeUpFlags)
            {
                // An interface ID of -1 selects the variant without single filter storage. The
                // same test is repeated below for the unlisted types.
                if (-1 == interfaceID)
                {
                    return GenericSensorCopyTypes.RelevantOnly;
                }
                return GenericSensorCopyTypes.RelevantOnlySingleFilterStorage;
            }
            
            if (-1 == interfaceID)
            {
                return GenericSensorCopyTypes.AllInOne;
            }
            return GenericSensorCopyTypes.SingleFilterStorage;
        }
       
        /// <summary>
        /// ANY accepts every unit type. Each of the three named subtypes accepts only the unit
        /// types listed in its case, and any other subtype accepts none.
        /// </summary>
        private bool InterfaceSubTypMatchesUnitType(CANSpecInterfaceSubType subType, UnitType unitType)
        {
            switch (subType)
            {
                case CANSpecInterfaceSubType.ANY:
                    return true;
                case CANSpecInterfaceSubType.OnlyCorner:
                    return unitType == UnitType.SRR || unitType == UnitType.SRR_24G || unitType == UnitType.SRR_DSP || unitType == UnitType.SRR_2xx;
                case CANSpecInterfaceSubType.OnlyFront:
                    return unitType == UnitType.FRR || unitType == UnitType.FRR_2xx;
                case CANSpecInterfaceSubType.UMRR_RR:
                    // Coprocessor is accepted here, which matches GetDeviceMapping giving
                    // Coprocessor TMIB entries the UMRR_RR subtype.
                    return unitType == UnitType.CUP_200 || unitType == UnitType.GRR_DSP_UMRR || unitType == UnitType.GRR || unitType == UnitType.GRR_ADAN_FULL_2xx || unitType == UnitType.ComfortDSP2xx || unitType == UnitType.GRR_DSP_UMRR_13Obj || unitType == UnitType.GRR_ADAN2xx || unitType == UnitType.CUP || unitType == UnitType.Coprocessor;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Add special sensors.
        /// </summary>
        /// <param name="canInterpreter"></param>
        /// <param name="settings"></param>
        public override void DoManipulateFrameTriggeringSensors(CANDataInterpretation canInterpreter, App.Settings.Module.View.TMConfiguratorSettings settings)
        {
            // The null-conditional chain makes a missing interpreter or a missing settings object
            // behave like a disabled option, so the method returns without touching anything. The
            // comparison with true is needed because the flag is a nullable bool.
            bool? flag = canInterpreter?.Settings?.EnableGenericSensorSettingsList;
            if (true != flag)
            {
                return;
            }

            // Builds a semicolon-terminated list of sensor numbers. For example, VPH sensors 3 and
            // 7 give "3;7;". When there is no VPH sensor, the trigger list is set to an empty
            // string, which replaces any earlier value.
            string result = string.Empty;
            foreach (Sensor sensor in canInterpreter.InterpretedData.SensorList)
            {
                // Add VPHA...
                if (InterpretationTypes.VPH == (InterpretationTypes)sensor.InterpretationType)
                {
                    result += sensor.SensorNr + ";";
                }
            } // foreach
            canInterpreter.Settings.TriggerFrameBySensors = result;
        }

        /// <summary>
        /// returns the list of the available sensornames in this CAN-file use for dynamic column names
        /// </summary>
        public List<string> tocSensorNames { get; set; }
        // M829013-1190 begin
        /// <summary>
        /// returns the list of the available tmib names in this CAN-file use for dynamic column names
        /// </summary>
        public List<string> tocTMIBNames { get; set; }
        // M829013-1190 end

        public CANDataInterpreterManipulator()
        {
            // Both lists start as null, not empty, so code that reads them has to allow for null.
            tocSensorNames = null;
            tocTMIBNames = null;
        }

        /// <summary>
        /// Maps each sensor and each TMIB individually to its interface to not have to use the "full featured" interface.
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        public override ICANSpecDeviceMapping GetDeviceMapping(App.Settings.Module.View.TMConfiguratorSettings settings)
        {
            // Each call builds a new mapping from the current settings, so a removed sensor does
            // not carry over from an earlier call.
            DeviceMapping originMap = new DeviceMapping();
            foreach (SpecificSensorSettings sensorSettings in settings.SensorSettings.Values)
            {
                // Sensors default to the corner subtype. Only unit types that Unit.IsFamilyUMRR_RR
                // accepts are moved to UMRR_RR.
                CANSpecInterfaceSubType subType = CANSpecInterfaceSubType.OnlyCorner;
                if (Unit.IsFamilyUMRR_RR(sensorSettings.UnitType))
                {
                    subType = CANSpecInterfaceSubType.UMRR_RR;
                }
                originMap.AddSensorMapping(sensorSettings, subType);
            }
            foreach (SpecificSensorSettings sensorSettings in settings.TMIBSensorSettings.Values)
            {
                // A TMIB entry whose unit type is Coprocessor gets UMRR_RR, and every other TMIB
                // unit type gets ANY, which InterfaceSubTypMatchesUnitType accepts for any unit.
                originMap.AddTMIBMapping(sensorSettings, UnitType.Coprocessor == sensorSettings.UnitType ? CANSpecInterfaceSubType.UMRR_RR : CANSpecInterfaceSubType.ANY);
            }
            return originMap;
        }

        /// <summary>
        /// Copy mode overrides based on UnitTypes.
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        public override Dictionary<InterpretationTypes, CANSpecCopyModes> GetCopyModesOverrides(App.Settings.Module.View.TMConfiguratorSettings settings)
        {
            // A new empty dictionary is returned on each call, so no copy mode is overridden, and
            // callers can change the dictionary without affecting later calls.
            return new Dictionary<InterpretationTypes, CANSpecCopyModes>();
        }
    }
}
