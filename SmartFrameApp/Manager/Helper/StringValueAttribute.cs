using System;

namespace SmartFrame.App.Manager.Helper
{
    /// <summary>
    /// Text that belongs to an enum member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class StringValueAttribute : Attribute
    {
        public string StringValue { get; private set; }

        public StringValueAttribute(string value)
        {
            StringValue = value;
        }
    }
}
