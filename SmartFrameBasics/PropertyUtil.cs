/*
 * Reads and alters component-model metadata on properties: it reports whether a member is
 * browsable, looks up display names, and rewrites the Browsable and ReadOnly flags on the
 * attribute instances that TypeDescriptor returns for a type's property. The setters find the
 * property descriptor by name, take the attribute from its collection and write the attribute's
 * private field through reflection. The array overloads repeat the single-name version for each
 * name.
 */
using System;
using System.Reflection;

namespace SmartFrame.Basic {
    public class PropertyUtil
    {
        public static bool GetBrowsableState(MemberInfo info)
        {
            // Passing true also includes attributes inherited from base declarations.
            return PropertyUtil.GetBrowsableState(info.GetCustomAttributes(true));
        }

        /// <summary>
        /// With no BrowsableAttribute the member counts as browsable; if several are present the
        /// last one in the array decides, e.g. [Browsable(false)] then [Browsable(true)] yields
        /// true.
        /// </summary>
        private static bool GetBrowsableState(object[] attribtutes)
        {
            bool browsable = true;
            foreach (object obj in attribtutes)
            {
                if (obj is System.ComponentModel.BrowsableAttribute)
                {
                    browsable = (obj as System.ComponentModel.BrowsableAttribute).Browsable;
                }
            }
            return browsable;
        }

        public static void SetBrowsableAttrribute(Type objectType, string PropertyName, bool value)
        {
            try
            {
                // An unknown property name gives a null descriptor, and the method returns without
                // changing anything.
                System.ComponentModel.PropertyDescriptor property = System.ComponentModel.TypeDescriptor.GetProperties(objectType)[PropertyName];
                if (property == null)
                    return;

                System.ComponentModel.BrowsableAttribute attrib = (System.ComponentModel.BrowsableAttribute)property.Attributes[typeof(System.ComponentModel.BrowsableAttribute)];


                // A property without a Browsable attribute is left untouched; no attribute is
                // added to it.
                if (attrib != null)
                {
                    // Any exception, including one from a null field lookup, is swallowed, so a
                    // failure leaves the flag unchanged without notice.
                    System.Reflection.FieldInfo field = attrib.GetType().GetField("browsable", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    field.SetValue(attrib, value);
                }
            }
            catch
            {
                // it? failed we don't care
            }
        }
        public static void SetBrowsableAttrribute(Type objectType, string[] PropertyNames, bool value)
        {
            // A null array is ignored, and each name is handled on its own, so a missing name does
            // not stop the rest.
            if (PropertyNames != null)
            {
                foreach (string p in PropertyNames)
                    SetBrowsableAttrribute(objectType, p, value);
            }
        }

        public static void SetReadOnlyAttrribute(Type objectType, string PropertyName, bool value)
        {
            try
            {
                System.ComponentModel.PropertyDescriptor property = System.ComponentModel.TypeDescriptor.GetProperties(objectType)[PropertyName];
                if (property == null)
                    return;

                System.ComponentModel.ReadOnlyAttribute attrib = (System.ComponentModel.ReadOnlyAttribute)property.Attributes[typeof(System.ComponentModel.ReadOnlyAttribute)];


                // As in the Browsable setter, only an existing ReadOnly attribute is modified,
                // through its private isReadOnly field, and errors are swallowed.
                if (attrib != null)
                {
                    System.Reflection.FieldInfo field = attrib.GetType().GetField("isReadOnly", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    field.SetValue(attrib, value);
                }
            }
            catch
            {
                // it? failed we don't care
            }
        }
        public static void SetReadOnlyAttrribute(Type objectType, string[] PropertyNames, bool value)
        {
            if (PropertyNames != null)
            {
                foreach (string p in PropertyNames)
                    SetReadOnlyAttrribute(objectType, p, value);
            }
        }

        public static string GetDisplayName(PropertyInfo propertyInfo)
        {
            // Only the first DisplayNameAttribute found is used; without one the plain property
            // name is returned.
            object[] customAttributes = propertyInfo.GetCustomAttributes(typeof(System.ComponentModel.DisplayNameAttribute), true);
            if (customAttributes.Length != 0)
            {
                return (customAttributes[0] as System.ComponentModel.DisplayNameAttribute).DisplayName;
            }
            return propertyInfo.Name;
        }
    }
}
