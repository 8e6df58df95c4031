/*
 * Wraps the default reflection-based type description so each property it reports is handed out as
 * an HMIPropertyDescriptor. A TypeDescriptor query reaches HMITypeDescriptionProvider, which takes
 * the default descriptor for the type and wraps it in HMITypeDescriptor. GetProperties then maps
 * each property from that descriptor into the wrapper type.
 */
using System;
using System.ComponentModel;
using System.Linq;
namespace SmartFrame.App.Settings.Module
{
    /// <summary>
    /// https://msdn.microsoft.com/en-us/library/ms171819(v=vs.80).aspx
    /// https://github.com/dotnet/dotnet-api-docs/blob/master/xml/System.ComponentModel/PropertyDescriptor.xml
    /// https://code.google.com/archive/p/propertygridex/downloads
    /// https://msdn.microsoft.com/en-us/library/system.componentmodel.icustomtypedescriptor(v=vs.80).aspx
    /// </summary>
    public class HMITypeDescriptor : CustomTypeDescriptor
    {
        private ICustomTypeDescriptor original;

        public HMITypeDescriptor(ICustomTypeDescriptor originalDescriptor) : base(originalDescriptor)
        {
            // Save the original descriptor, which is used to obtain default behavior.
            original = originalDescriptor;
        }
        public override PropertyDescriptorCollection GetProperties()
        {
            // Passing an empty filter routes the unfiltered call through the overload below, so
            // both calls return wrapped properties.
            return GetProperties(new Attribute[0]);
        }

        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // Properties are wrapped one-to-one in base order, after the base descriptor applies
            // the attribute filter.
            HMIPropertyDescriptor[] newProps = base.GetProperties(attributes)
                .Cast<PropertyDescriptor>()
                .Select(p => { return new HMIPropertyDescriptor(p); })
                .ToArray();
            // Array covariance lets the HMIPropertyDescriptor array be passed as
            // PropertyDescriptor[] without copying.
            PropertyDescriptor[] props = newProps;
            return new PropertyDescriptorCollection(props);
        }
    }
    /// <summary>
    /// https://stackoverflow.com/questions/1906147/change-properties-using-customtypedescriptor-propertygrid/2115562#2115562
    /// https://stackoverflow.com/questions/8820235/is-there-a-way-to-create-a-property-filter-for-a-class-using-attributes-in-c-sha/8820649#8820649
    /// </summary>
    public class HMITypeDescriptionProvider : TypeDescriptionProvider
    {
        /// <summary>
        /// Chaining to the object provider makes the default descriptions the source that gets
        /// wrapped.
        /// </summary>
        public HMITypeDescriptionProvider()
            : base(TypeDescriptor.GetProvider(typeof(object)))
        {
        }
        public override ICustomTypeDescriptor GetTypeDescriptor(System.Type objectType, object instance)
        {
            ICustomTypeDescriptor baseProvider = base.GetTypeDescriptor(objectType, instance);
            return new HMITypeDescriptor(baseProvider);
        }


    }
}
