/*
 * Uses reflection to treat a class marked with BatchSectionAttribute as a table of batch
 * parameters, where each public property carrying BatchParameterNumberAttribute is one entry.
 * Instructions are built either from a live object, carrying its current values, or from a type,
 * carrying defaults. Properties are read and written by matching a name against the attribute's
 * CustomName or PropertyName. ToPrettyString combines both to print a section as an aligned table.
 */
namespace SmartFrame.Basic.CANSpecUtils
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Text;

    using SmartFrame.Basic.CANSpec;
    using SmartFrame.Basic.CANSpecUtils.RRStatus;

    /// <summary>
    /// One batch parameter: section and parameter number, a value, and the display name from the
    /// attribute.
    /// </summary>
    public class BatchInstruction
    {
        public int Section { get; private set; }
        public int Parameter { get; private set; }
        public object EmptyValue { get; private set; }
        public string Name { get; private set; }

        public BatchInstruction(int section, int parameter, object valueWithType, string name)
        {
            Section = section;
            Parameter = parameter;
            EmptyValue = valueWithType;
            Name = name;
        }

        public static List<BatchInstruction> GetInstructions(IDeviceStatus source)
        {
            var commands = new List<BatchInstruction>();

            // A null source gives an empty list, but a type lacking BatchSectionAttribute gives
            // null; ToPrettyString checks for both.
            if (source == null)
                return commands;

            var type = source.GetType();
            var bSection = (BatchSectionAttribute)type.GetCustomAttribute(typeof(BatchSectionAttribute));

            if (bSection == null)
                return null;

            foreach (var property in type.GetProperties())
            {
                var par = (BatchParameterNumberAttribute)property.GetCustomAttribute(typeof(BatchParameterNumberAttribute));
                if (par == null)
                    continue;

                // Entries take the class's section and the property's current value, in the order
                // GetProperties returns them.
                commands.Add(new BatchInstruction(bSection.Section, par.ParameterNumber, property.GetValue(source), par.Name));
            }
            return commands;
        }

        public static List<BatchInstruction> GetInstructions(Type sourceType)
        {
            var commands = new List<BatchInstruction>();

            var bSection = (BatchSectionAttribute)sourceType.GetCustomAttribute(typeof(BatchSectionAttribute));

            if (bSection == null)
                return commands;

            foreach (var property in sourceType.GetProperties())
            {
                var par = (BatchParameterNumberAttribute)property.GetCustomAttribute(typeof(BatchParameterNumberAttribute));
                if (par == null)
                    continue;

                // Activator.CreateInstance gives the property type's default, e.g. 0 for a uint,
                // as a typed placeholder.
                commands.Add(new BatchInstruction(bSection.Section, par.ParameterNumber, Activator.CreateInstance(property.PropertyType), par.Name));
            }
            return commands;
        }

        public static bool GetValue(out object value, object source, params string[] names)
        {
            value = null;
            bool result = false;

            if (names.Length == 0 || source == null)
                return false;

            var type = source.GetType();
            var bSection = (BatchSectionAttribute)type.GetCustomAttribute(typeof(BatchSectionAttribute));

            if (bSection == null)
                return false;

            foreach (var property in type.GetProperties())
            {
                var par = (BatchParameterNumberAttribute)property.GetCustomAttribute(typeof(BatchParameterNumberAttribute));

                if (par != null)
                {
                    foreach (var name in names)
                    {
                        // A name matches when it equals the attribute's CustomName or the
                        // property's own name; the first matching property wins and both loops
                        // stop.
                        if (name.EqualsAny(new[] { par.CustomName, par.PropertyName }))
                        {
                            value = property.GetValue(source);
                            result = true;
                            break;
                        }
                    }
                }
                if (result)
                    break;
            }
            return result;
        }

        public static void SetValue(IGetValue source, object target)
        {
            if (source == null || target == null)
                return;

            var type = target.GetType();
            var bSection = (BatchSectionAttribute)type.GetCustomAttribute(typeof(BatchSectionAttribute));

            if (bSection == null)
                return;

            foreach (var property in type.GetProperties())
            {
                var par = (BatchParameterNumberAttribute)property.GetCustomAttribute(typeof(BatchParameterNumberAttribute));

                if (par != null)
                {
                    object value = null;
                    // Properties that source cannot supply by custom or property name keep their
                    // current value; supplied values are assigned unconverted, so their type must
                    // already fit the property.
                    if (source.GetValue(out value, par.CustomName, par.PropertyName))
                        property.SetValue(target, value);
                }
            }
        }

        public static void SetValue(string name, object value, object target)
        {
            if (name == null || value == null || target == null)
                return;

            var type = target.GetType();
            var bSection = (BatchSectionAttribute)type.GetCustomAttribute(typeof(BatchSectionAttribute));

            if (bSection == null)
                return;

            foreach (var property in type.GetProperties())
            {
                var par = (BatchParameterNumberAttribute)property.GetCustomAttribute(typeof(BatchParameterNumberAttribute));
                if (par != null && name.EqualsAny(new[] { par.CustomName, par.PropertyName }))
                {
                    // Unlike the IGetValue overload, this converts with ByteParser.ChangeType to
                    // the property type and sets only the first match.
                    property.SetValue(target, ByteParser.ChangeType(value, property.PropertyType));
                    break;
                }
            }
        }

        public static int GetParameterNumber(string name, object source)
        {
            if (String.IsNullOrEmpty(name))
                return -1;

            var type = source.GetType();
            var bSection = (BatchSectionAttribute)type.GetCustomAttribute(typeof(BatchSectionAttribute));

            if (bSection == null)
                return -1;

            // Looks up by C# property name only, not CustomName; -1 means empty name, no section
            // attribute, or an unknown or unattributed property.
            var prop = type.GetProperty(name);
            if (prop != null)
            {
                var par = (BatchParameterNumberAttribute)prop.GetCustomAttribute(typeof(BatchParameterNumberAttribute));
                if (par != null)
                    return par.ParameterNumber;
            }
            return -1;
        }

        public static string ToPrettyString(IDeviceStatus source)
        {
            if (source == null)
                return string.Empty;

            var commands = new StringBuilder();

            var toPrint = GetInstructions(source);
            if (toPrint != null && toPrint.Count > 0)
            {
                // Column width is the longest name plus one, e.g. Version and BuildStage give 11,
                // so "Version:" is padded to 11 characters.
                var length = toPrint.Max(a => a.Name.Length) + 1;

                var firstInst = toPrint.FirstOrDefault();
                if (firstInst != null)
                    commands.AppendLine(string.Format("Section: {0} - {1}", firstInst.Section, source.GetType().Name));

                foreach (var batchCmd in toPrint)
                {
                    object value = null;
                    GetValue(out value, source, batchCmd.Name);

                    // Right-aligns to four characters, e.g. parameter 0 gives " 0 -" and 14 gives
                    // "14 -".
                    var left = batchCmd.Parameter + " -";

                    commands.AppendLine(
                        string.Format("{0} {1} {2}", left.PadLeft(4), (batchCmd.Name + ":").PadRight(length), value));
                }
            }
            return commands.ToString();
        }
    }
}
