namespace SmartFrame.Basic.CANSpecUtils
{
    using System;
    using System.Collections.Generic;

    using SmartFrame.Basic.CANSpec;

    public static class CANSpecHelper
    {
        /// <summary>
        /// Units missing here, including _x, give an empty unit string.
        /// </summary>
        private static Dictionary<DataUnit, string> _mapUnit2String = new Dictionary<DataUnit, string>()
        {
            { DataUnit._m, "m" },
            { DataUnit._km, "km" },
            { DataUnit._s, "s" },
            { DataUnit._ms, "ms" },
            { DataUnit._ns, "ns" },
            { DataUnit._mi_s, "µs" },
            { DataUnit._m_per_s, "m/s" },
            { DataUnit._km_per_h, "km/h" },
            { DataUnit._deg_per_s, "°/s" },
            { DataUnit._rad_per_s, "rad/s" },
            { DataUnit._deg, "°" },
            { DataUnit._rad, "rad" },
            { DataUnit._dB, "dB" },
            { DataUnit._g, "g" },
            { DataUnit._dBm, "dBm" },
            { DataUnit._Hz, "Hz" },
            { DataUnit._kHz, "kHz" },
            { DataUnit._MHz, "MHz" },
            { DataUnit._GHz, "GHz" },
            { DataUnit._V, "V" },
            { DataUnit._degC, "°C" },
            { DataUnit._percent, "%" },
            { DataUnit._m_per_s_sq, "m/s²" },
            { DataUnit._rad_sq, "rad²" },
            { DataUnit._deg_sq, "°²" },
            { DataUnit._m_sq, "m²" },
            { DataUnit._W, "W" },
            { DataUnit._mW, "mW" },
            { DataUnit._m_sq_per_s_sq, "m²/s²" },
            { DataUnit._A, "A" },
            { DataUnit._mA, "mA" },
            { DataUnit._x, String.Empty }
        };

        /// <summary>
        /// Lookup lists hold alternate spellings of the same signal, tried in any order by
        /// EqualsAny.
        /// </summary>
        public static readonly string[] ObjectNumberLookup = { "Object_Number", "Objekt_Nummer", "Side_idx" };
        public static readonly string[] ObjectNumberAliasLookup = { "Object_Number", "Object_Object_Number", "UMRR_Object_Number" };
        public static readonly string[] NrOfObjectsLookup = { "Number_Of_Objects", "Number_of_Objects"};
        public static readonly string[] NrOfObjectsAliasLookup = { "Number_Of_Objects", "UMRR_Number_Of_Objects", "Object_Number_Of_Objects" };
        public static readonly string[] SerialNumberLookup = { "Sensor_Serial#", "Product_Number" };
        public static readonly string[] SensorIDLookup = { "Sensor_ID" };
        public static readonly string[] SensorIDAliasLookup = { "Object_Sensor_ID", "UMRR_Sensor_ID" };
        public static readonly string[] ModsigPrefixLookup = { "MODE_SIGNAL", "MODSIG" };

        /// <summary>
        /// Converts the DataUnit into a string, can be used user interfaces.
        /// </summary>
        /// <param name="dataUnit">The data unit of the signal.</param>
        /// <returns>
        /// An empty string if conversion is not possible or the unit text, if unit is found.
        /// </returns>
        public static string DataUnitToString(DataUnit dataUnit)
        {
            if (!_mapUnit2String.ContainsKey(dataUnit))
                return string.Empty;

            return _mapUnit2String[dataUnit];
        }

        /// <summary>
        /// Converts the DataUnit into a string, can be used for user interfaces to display the name of a signal.
        /// </summary>
        /// <param name="dataUnit">The data unit of the signal.</param>
        /// <param name="signalName">The signal name.</param>
        /// <returns>
        /// The signal name, followed by the unit in brackets if a unit is found.
        /// </returns>
        public static string DataUnitToString(DataUnit dataUnit, string signalName)
        {
            // Hex units put "0x" straight after the name without a space or brackets.
            if (DataUnit._x.Equals(dataUnit))
                return signalName + "0x";

            var unit = DataUnitToString(dataUnit);
            return signalName + (String.IsNullOrEmpty(unit) ? String.Empty : " [" + unit + "]");
        }

        public static bool IsObjectNumber(string name)
        {
            return name.EqualsAny(ObjectNumberLookup);
        }

        /// <summary>
        /// Uses its own short list, not ObjectNumberAliasLookup, so "UMRR_Object_Number" is not
        /// treated as an object number alias.
        /// </summary>
        public static bool IsObjectNumberAlias(string name)
        {
            return name.EqualsAny(new[]
            {
                "Object_Object_Number",
                "Object_Number",
            });
        }

        public static bool IsNumberOfObjects(this string name)
        {
            return name.EqualsAny(NrOfObjectsLookup);
        }

        /// <summary>
        /// Also a local list narrower than NrOfObjectsAliasLookup.
        /// </summary>
        public static bool IsNumberOfObjectsAlias(this string name)
        {
            return name.EqualsAny(new[]
            {
                "Object_Number_Of_Objects",
                "Number_Of_Objects",
            });
        }

        public static bool IsSerialNumber(string name)
        {
            return name.EqualsAny(SerialNumberLookup);
        }
    }
}
