using System;
using System.ComponentModel;
using System.Linq;

namespace SmartFrame.App.Forms
{
    /// <summary>
    /// Shows the properties of a class in the order of their PropertyOrderAttribute; properties
    /// without one come last, by name.
    /// </summary>
    public class PropertySorter : ExpandableObjectConverter
    {
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(value, attributes);
            string[] names = properties.Cast<PropertyDescriptor>()
                .OrderBy(p => (p.Attributes[typeof(PropertyOrderAttribute)] as PropertyOrderAttribute)?.Order ?? int.MaxValue)
                .ThenBy(p => p.Name)
                .Select(p => p.Name)
                .ToArray();
            return properties.Sort(names);
        }
    }
}
