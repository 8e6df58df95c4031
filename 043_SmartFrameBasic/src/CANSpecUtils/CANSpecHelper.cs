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
            { DataUnit.m, "m" },
            { DataUnit.km, "km" },
            { DataUnit.sec, "s" },
            { DataUnit.msec, "ms" },
            { DataUnit.nsec, "ns" },
            { DataUnit.mikros, "µs" },
            { DataUnit.mpersec, "m/s" },
            { DataUnit.kmperh, "km/h" },
            { DataUnit.deg_div_sec, "°/s" },
            { DataUnit.rad_div_sec, "rad/s" },
            { DataUnit.deg, "°" },
            { DataUnit.rad, "rad" },
            { DataUnit.dB, "dB" },
            { DataUnit.g, "g" },
            { DataUnit.dBm, "dBm" },
            { DataUnit.Hz, "Hz" },
            { DataUnit.kHz, "kHz" },
            { DataUnit.MHz, "MHz" },
            { DataUnit.GHz, "GHz" },
            { DataUnit.V, "V" },
            { DataUnit.degC, "°C" },
            { DataUnit.pct, "%" },
            { DataUnit.mpersqsec, "m/s²" },
            { DataUnit.radsqr, "rad²" },
            { DataUnit.degsqr, "°²" },
            { DataUnit.msqr, "m²" },
            { DataUnit.W, "W" },
            { DataUnit.mW, "mW" },
            { DataUnit.met_p2_per_p_sec2, "m²/s²" },
            { DataUnit.A, "A" },
            { DataUnit.mA, "mA" },
            { DataUnit.Rest, String.Empty }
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
