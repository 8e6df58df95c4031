using System;

namespace SmartFrame.App.Forms
{
    /// <summary>
    /// Position of a property in the property grid of a class sorted by PropertySorter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyOrderAttribute : Attribute
    {
        public int Order { get; private set; }

        public PropertyOrderAttribute(int order)
        {
            Order = order;
        }
    }
}
