using System;
using System.Collections.Generic;
using System.Reflection;

namespace SmartFrame.App.Manager.Helper
{
    /// <summary>
    /// Reads the fields of data structures by name, for field lists, tooltips and filters. A name is
    /// the path of public fields from the object, joined by '.', with "[i]" for an array element,
    /// e.g. "s_cycle_info.u32_Cycle_Count" or "as_peaks[3].u16_range_gate".
    /// </summary>
    public class DescriptionHelper
    {
        /// <summary>
        /// Classname: names may start with the class name of the object ("PC_RAW_TARGET.f_range").
        /// </summary>
        public enum FieldTypeSelector
        {
            None,
            Classname,
            All
        }

        /// <summary>
        /// A data type whose fields are listed, down to MaxDepth levels (-1: all levels) and with
        /// at most MaxArrayElements elements of each array.
        /// </summary>
        public class ObjectType
        {
            public Type Type { get; private set; }
            public FieldTypeSelector Selector { get; private set; }
            public int MaxDepth { get; private set; }
            public int MaxArrayElements { get; private set; }

            public ObjectType(Type type, FieldTypeSelector selector)
            {
                Type = type;
                Selector = selector;
                MaxDepth = -1;
            }

            public ObjectType(object instance, int maxDepth, int maxArrayElements)
            {
                Type = instance.GetType();
                MaxDepth = maxDepth;
                MaxArrayElements = maxArrayElements;
            }
        }

        private static DescriptionHelper instance;

        public static DescriptionHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DescriptionHelper();
                }
                return instance;
            }
        }

        /// <summary>
        /// The field names of each type listed so far.
        /// </summary>
        private Dictionary<Type, List<string>> fieldLists = new Dictionary<Type, List<string>>();

        public void FillFieldList(List<ObjectType> objectTypes)
        {
            foreach (ObjectType objectType in objectTypes)
            {
                if (!fieldLists.ContainsKey(objectType.Type))
                {
                    List<string> names = new List<string>();
                    AddFieldNames(names, objectType.Type, string.Empty, objectType.MaxDepth, objectType.MaxArrayElements);
                    fieldLists[objectType.Type] = names;
                }
            }
        }

        /// <summary>
        /// The field names of the type, listed on first use.
        /// </summary>
        public List<string> GetFieldNames(ObjectType objectType)
        {
            FillFieldList(new List<ObjectType>() { objectType });
            return fieldLists[objectType.Type];
        }

        public void FillFieldList(object obj)
        {
            if (obj != null)
            {
                FillFieldList(new List<ObjectType>() { new ObjectType(obj, -1, 25) });
            }
        }

        private static void AddFieldNames(List<string> names, Type type, string prefix, int depth, int maxArrayElements)
        {
            foreach (FieldInfo fi in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                Type fieldType = fi.FieldType.IsArray ? fi.FieldType.GetElementType() : fi.FieldType;
                int count = fi.FieldType.IsArray ? maxArrayElements : 1;
                for (int i = 0; i < count; i++)
                {
                    string name = prefix + fi.Name + (fi.FieldType.IsArray ? "[" + i + "]" : string.Empty);
                    if (fieldType.IsPrimitive || fieldType.IsEnum || fieldType == typeof(string) || depth == 0)
                    {
                        names.Add(name);
                    }
                    else
                    {
                        AddFieldNames(names, fieldType, name + ".", depth - 1, maxArrayElements);
                    }
                }
            }
        }

        /// <summary>
        /// The value of the named field of obj, or null when obj has no such field or an array
        /// index lies outside the array.
        /// </summary>
        public object GetFieldValue(ObjectType objectType, string fieldName, object obj)
        {
            if (obj == null || string.IsNullOrEmpty(fieldName))
            {
                return null;
            }
            if (objectType.Selector != FieldTypeSelector.None && fieldName.StartsWith(objectType.Type.Name + "."))
            {
                fieldName = fieldName.Substring(objectType.Type.Name.Length + 1);
            }
            object value = obj;
            foreach (string part in fieldName.Split('.'))
            {
                int bracket = part.IndexOf('[');
                FieldInfo fi = value.GetType().GetField(bracket < 0 ? part : part.Substring(0, bracket), BindingFlags.Public | BindingFlags.Instance);
                value = fi == null ? null : fi.GetValue(value);
                if (value != null && bracket >= 0)
                {
                    Array array = value as Array;
                    int index;
                    if (array == null || !int.TryParse(part.Substring(bracket + 1).TrimEnd(']'), out index) || index < 0 || index >= array.Length)
                    {
                        return null;
                    }
                    value = array.GetValue(index);
                }
                if (value == null)
                {
                    return null;
                }
            }
            return value;
        }
    }
}
