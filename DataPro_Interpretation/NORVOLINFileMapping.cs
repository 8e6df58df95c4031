/*
 * Holds the lookup tables for one spec: identifier mappings per sensor, bus and TMIB by subtype,
 * interfaces, identifier-to-ID tables and serial number masks. It answers two queries. The first
 * reads a serial number out of a data item through the mask registered for its identifier. The
 * second translates a CAN identifier to a 16-bit ID, either within one subtype or across all of
 * them.
 */
using System;
using System.Collections.Generic;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Basic.CANSpecUtils;
using RawData = System.Byte;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    [System.Diagnostics.DebuggerDisplay("#Interfaces = {Interfaces.Count}; #Sensor = {PerSensorMapping.Count} #Bus = {PerBusMapping.Count}; #TMIB = {PerTMIBMapping.Count}")]
    public class NORVOLINFileMapping : ICANSpecMapping
    {
        public Dictionary<CANSpecInterfaceSubType, ICANSpecIdentifierMapping> PerSensorMapping { get; private set; }
        public Dictionary<CANSpecInterfaceSubType, ICANSpecIdentifierMapping> PerBusMapping { get; private set; }
        public Dictionary<CANSpecInterfaceSubType, ICANSpecIdentifierMapping> PerTMIBMapping { get; private set; }
        public Dictionary<CANSpecInterfaceSubType, ICANSpecInterface> Interfaces { get; private set; }
        public Dictionary<CANSpecInterfaceSubType, Dictionary<UInt32, UInt16>> IdentToIDLookup { get; private set; }
        public Dictionary<UInt32, ISignalMask> SerialBitMaks { get; private set; }

        /// <summary>
        /// Only PerSensorMapping and Interfaces are created here. The other tables stay null, so
        /// TryParseSerial and IdentToID need the full constructor.
        /// </summary>
        public NORVOLINFileMapping()
        {
            PerSensorMapping = new Dictionary<CANSpecInterfaceSubType, ICANSpecIdentifierMapping>();
            Interfaces = new Dictionary<CANSpecInterfaceSubType, ICANSpecInterface>();
        }

        public NORVOLINFileMapping(Dictionary<CANSpecInterfaceSubType, ICANSpecIdentifierMapping> perSensorMapping,
            Dictionary<CANSpecInterfaceSubType, ICANSpecIdentifierMapping> perBusMapping,
            Dictionary<CANSpecInterfaceSubType, ICANSpecIdentifierMapping> perTMIBMapping,
            Dictionary<CANSpecInterfaceSubType, ICANSpecInterface> interfaces,
            Dictionary<CANSpecInterfaceSubType, Dictionary<UInt32, UInt16>> identLookup,
            Dictionary<UInt32, ISignalMask> serialBitMaks
            )
        {
            PerSensorMapping = perSensorMapping;
            PerBusMapping = perBusMapping;
            PerTMIBMapping = perTMIBMapping;            
            Interfaces = interfaces;
            IdentToIDLookup = identLookup;
            SerialBitMaks = serialBitMaks;
        }

        /// <summary>
        /// serial is written only on success. Any exception from the mask calls or the conversion
        /// is turned into false.
        /// </summary>
        public bool TryParseSerial(SFDataItem data, ref uint serial)
        {
            if (data == null || !SerialBitMaks.ContainsKey(data.Ident))
                return false;

            try
            {
                var matcher = SerialBitMaks[data.Ident];
                if (matcher.Matches(data.Data))
                {                    
                    serial = (uint)(matcher.GetValue(data.Data));
                    return true;
                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        public bool IdentToID(UInt32 ident, CANSpecInterfaceSubType subtype, ref UInt16 id)
        {
            // Both the subtype table and the identifier must exist; otherwise id is left
            // unchanged.
            if (!IdentToIDLookup.ContainsKey(subtype) || !IdentToIDLookup[subtype].ContainsKey(ident))
                return false;

            id = IdentToIDLookup[subtype][ident];
            return true;            
        }

        /// <summary>
        /// Returns the entry from the first subtype table that holds ident, in dictionary
        /// enumeration order, so an identifier present under several subtypes may map to any of
        /// them. UInt16.MaxValue means not found.
        /// </summary>
        public UInt16 IdentToID(UInt32 ident)
        {
            foreach (var d in IdentToIDLookup.Values)
            {
                if (d.ContainsKey(ident))
                {
                    return d[ident];
                }
            }

            return UInt16.MaxValue;
        }
    }
}
