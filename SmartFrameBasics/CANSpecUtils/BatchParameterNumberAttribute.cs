/*
 * Tags a property with its batch parameter number and an optional custom name, which Name prefers
 * over the property name when non-empty.
 */
namespace SmartFrame.Basic.CANSpecUtils
{
    using System;
    using System.Runtime.CompilerServices;

    [AttributeUsage(AttributeTargets.Property)]
    public class BatchParameterNumberAttribute : Attribute
    {
        public int ParameterNumber { get; private set; }

        public string CustomName { get; private set; }

        public string PropertyName { get; private set; }

        public string Name
        {
            get
            {
                if (!String.IsNullOrEmpty(CustomName))
                    return CustomName;
                return PropertyName;
            }
        }

        /// <summary>
        /// Used as an attribute, CallerMemberName fills property with the decorated property's
        /// name, so callers pass only number and name.
        /// </summary>
        public BatchParameterNumberAttribute(int parameter, string name = "",
            [CallerMemberName] string property = "")
        {
            ParameterNumber = parameter;
            CustomName = name;
            PropertyName = property;
        }
    }
}
