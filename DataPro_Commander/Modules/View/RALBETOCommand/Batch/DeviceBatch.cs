/*
 * Gathers the parameter queries meant for one device, and the constructor requires that device to
 * be non-null. Plain entries and UAT entries share one list in insertion order. The AddUATEntry
 * overloads taking a ReadWriteModes tag each query with a format version set by how many indices
 * they accept: none gives UATv1, four give UATv2 and eight give UATv3. Readers split the list by
 * query type, by version tag or by optional flag. GetCompatibleQueries writes each UAT query's
 * numeric UATVersion, translated for the device's unit type by ToCompatibleUATVersion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.View.SMSCommand;

namespace SmartFrame.Modules.View.RALBETOCommand.Batch
{
    public class DeviceBatch
    {
        public IDeviceSWInfo Device { get; private set; }

        /// <summary>
        /// Holds plain and UAT queries together. The Get methods tell them apart by runtime type,
        /// since UATParameterQueryToSend derives from ParameterQueryToSend.
        /// </summary>
        List<ParameterBatchHelperUtils.ParameterQueryToSend> _Queries { get; set; } =
            new List<ParameterBatchHelperUtils.ParameterQueryToSend>();

        public DeviceBatch(IDeviceSWInfo device)
        {
            // Every AddEntry reads BusNr and DeviceID from Device, so a null device is rejected
            // here rather than failing later.
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            this.Device = device;
        }

        /// <summary>
        /// Plain entry: the data type comes from GetDataType with false. The final constructor
        /// argument is false, the slot SingleCommandEventArgs fills with noReadBack. The query
        /// carries no UAT version, so GetCompatibleQueries passes it through untouched.
        /// </summary>
        public void AddEntry(int action, int parameter, object value, ReadWriteModes mode, bool isOptional = false)
        {
            this._Queries.Add(new ParameterBatchHelperUtils.ParameterQueryToSend(this.Device.BusNr, this.Device.DeviceID, action, parameter, value, mode,
                ParameterBatchHelperUtils.UATParameterQueryToSend.GetDataType(value, false),
                CommandUtil.Bus(this.Device.BusNr), this.Device.BusNr.ToString(), false){IsOptional = isOptional});
        }

        /// <summary>
        /// Shared builder for the version-tagged UAT overloads. The no-read-back slot is true only
        /// for writes, and the version goes into UATVersionAsEnum. The numeric UATVersion is not
        /// set here; GetCompatibleQueries derives it later.
        /// </summary>
        private void AddEntry(int action, int parameter, object value, ReadWriteModes mode,
            UATFormatVersions uatVersion,
            ushort index0 = 0, ushort index1 = 0, ushort index2 = 0, ushort index3 = 0, ushort index4 = 0,
            ushort index5 = 0, ushort index6 = 0, ushort index7 = 0, bool isOptional = false)
        {
            var entry = new ParameterBatchHelperUtils.UATParameterQueryToSend(
                this.Device.BusNr, this.Device.DeviceID, action, parameter,
                value, mode, ParameterBatchHelperUtils.UATParameterQueryToSend.GetDataType(value, true),
                CommandUtil.Bus(this.Device.BusNr),
                this.Device.DeviceID.ToString(), mode == ReadWriteModes.Write,
                index0, index1, index2, index3,
                index4, index5, index6, index7);

            entry.UATVersionAsEnum = uatVersion;
            entry.IsOptional = isOptional;

            this._Queries.Add(entry);
        }

        public void AddUATEntry(int action, int parameter, object value, ReadWriteModes mode, bool isOptional = false)
        {
            this.AddEntry(action, parameter, value, mode, UATFormatVersions.UATv1,0, 0, 0, 0, 0, 0, 0, 0, isOptional);
        }

        public void AddUATEntry(int action, int parameter, object value, ReadWriteModes mode,
            ushort index0 = 0, ushort index1 = 0, ushort index2 = 0, ushort index3 = 0, bool isOptional = false)
        {
            this.AddEntry(action, parameter, value, mode, UATFormatVersions.UATv2, index0, index1, index2, index3, 0, 0, 0, 0, isOptional);
        }

        public void AddUATEntry(int action, int parameter, object value, ReadWriteModes mode,
            ushort index0 = 0, ushort index1 = 0, ushort index2 = 0, ushort index3 = 0,
            ushort index4 = 0, ushort index5 = 0, ushort index6 = 0, ushort index7 = 0, bool isOptional = false)
        {
            this.AddEntry(action, parameter, value, mode, UATFormatVersions.UATv3, index0, index1, index2, index3, index4, index5, index6, index7, isOptional);
        }

        /// <summary>
        /// Builds a two-index query addressed by section and MessageType through a different
        /// constructor. UATVersionAsEnum is not assigned here, so its version tag is whatever that
        /// constructor sets.
        /// </summary>
        public void AddUATEntry(int section, int parameter, object value, MessageType type, ushort index0 = 0,
            ushort index1 = 0, bool isOptional = false)
        {
            this._Queries.Add(new ParameterBatchHelperUtils.UATParameterQueryToSend(this.Device.BusNr, this.Device.DeviceID, section, parameter, value, type,
                ParameterBatchHelperUtils.UATParameterQueryToSend.GetDataType(value, true),
                CommandUtil.Bus(this.Device.BusNr), this.Device.DeviceID.ToString(),
                index0, index1){IsOptional = isOptional});
        }

        /// <summary>
        /// Adds the entry with its address adjusted from interface version vf to the device's
        /// version; an address the device's version cannot take is not added.
        /// </summary>
        public void AddUATEntry(int section, int parameter, object value, MessageType type, ushort index0, ushort index1,
            bool isOptional, int vf, SmartFrame.Basic.SMSInterfaceUtils.InterfaceID interfaceID)
        {
            // Section, parameter and both indices are passed by ref, so the values added below are
            // the adjusted ones, not the caller's.
            if (CommandVersionUtils.AdjustParCallParameter(ref section, ref parameter, ref index0, ref index1, interfaceID, vf, this.Device))
            {
                this.AddUATEntry(section, parameter, value, type, index0, index1, isOptional);
            }
        }

        /// <summary>
        /// Lazy iterator: each UAT query's numeric version is rewritten on the stored object as
        /// enumeration reaches it. Nothing changes until the result is enumerated, and every
        /// enumeration repeats the rewrite. On an MQBCIP device with a non-UATv4 query, the
        /// exception surfaces mid-enumeration, after earlier queries were already yielded and
        /// rewritten.
        /// </summary>
        public IEnumerable<ParameterBatchHelperUtils.ParameterQueryToSend> GetCompatibleQueries()
        {
            foreach (var query in this._Queries)
            {
                if (query is ParameterBatchHelperUtils.UATParameterQueryToSend)
                {
                    var uatQuery = query as ParameterBatchHelperUtils.UATParameterQueryToSend;
                    var ver = ToCompatibleUATVersion(uatQuery.UATVersionAsEnum, this.Device);
                    uatQuery.UATVersion = CommandUtil.ConvertUATVersionEnum2Int(ver);
                }

                yield return query;
            }
        }

        /// <summary>
        /// Yields only plain queries despite the general name; for a list [plain A, UAT B, plain C]
        /// it yields A, then C.
        /// </summary>
        public IEnumerable<ParameterBatchHelperUtils.ParameterQueryToSend> GetQueries()
        {
            foreach (var query in this._Queries)
            {
                if (!(query is ParameterBatchHelperUtils.UATParameterQueryToSend))
                {
                    yield return query;
                }
            }
        }

        public IEnumerable<ParameterBatchHelperUtils.UATParameterQueryToSend> GetUATQueries()
        {
            foreach (var query in this._Queries)
            {
                if (query is ParameterBatchHelperUtils.UATParameterQueryToSend)
                {
                    yield return query as ParameterBatchHelperUtils.UATParameterQueryToSend;
                }
            }
        }

        /// <summary>
        /// Filters on the version tag set by AddEntry, not on the numeric UATVersion that
        /// GetCompatibleQueries may have written.
        /// </summary>
        public IEnumerable<ParameterBatchHelperUtils.UATParameterQueryToSend> GetUATQueries(UATFormatVersions version)
        {
            foreach (var uatQuery in this.GetUATQueries())
            {
                if (uatQuery.UATVersionAsEnum == version)
                {
                    yield return uatQuery;
                }
            }
        }

        /// <summary>
        /// Tuple order is (Action, ParNr, BusNr, DeviceID). No Distinct is applied, so a parameter
        /// added twice as optional appears twice.
        /// </summary>
        public IEnumerable<Tuple<int, int, int, int>> GetOptionalParameters()
        {
            return this._Queries
                .Where(a => a.IsOptional)
                .Select(b => new Tuple<int, int, int, int>(b.Action, b.ParNr, b.BusNr, b.DeviceID));
        }

        /// <summary>
        /// MQBCIP accepts only UATv4. Other units accept versions whose enum value is 2 or less
        /// unchanged, MQB gets UATv4 lowered to UATv2 and the others keep UATv4. Only an MQBCIP asked
        /// for an older version throws.
        /// </summary>
        public static UATFormatVersions ToCompatibleUATVersion(UATFormatVersions originalVersion,
            IDeviceSWInfo device)
        {
            if (device.UnitType == UnitType.MQBCIP)
            {
                if (originalVersion == UATFormatVersions.UATv4)
                {
                    return originalVersion;
                }
            }
            else if ((int)originalVersion <= 2)
            {
                return originalVersion;
            }
            else if ((originalVersion == UATFormatVersions.UATv4) && device.UnitType == UnitType.MQB)
            {
                return UATFormatVersions.UATv2;
            }
            else if (originalVersion == UATFormatVersions.UATv4)
            {
                // Other sensors keep UATv4: the commander's status queries by attributes and
                // ParameterBatchHelper.GetReceivedUATParameterValue count on it.
                return originalVersion;
            }

            // Only a version other than UATv4 on an MQBCIP ends here.
            throw new InvalidOperationException($"Cannot convert UAT version");
        }

        /// <summary>
        /// Returns false only for the InvalidOperationException that ToCompatibleUATVersion throws.
        /// In that case version keeps its incoming value, because the assignment never completes. A
        /// null device raises NullReferenceException, which is not caught.
        /// </summary>
        public static bool TryToCompatibleUATVersion(UATFormatVersions originalVersion,
            IDeviceSWInfo device, ref UATFormatVersions version)
        {
            try
            {
                version = ToCompatibleUATVersion(originalVersion, device);
            }
            catch (InvalidOperationException)
            {
                return false;
            }

            return true;
        }
    }
}
