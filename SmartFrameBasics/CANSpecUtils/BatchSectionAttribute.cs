/*
 * Marks a class with the section number that its batch-numbered properties belong to.
 */
namespace SmartFrame.Basic.CANSpecUtils
{
    using System;

    [AttributeUsage(AttributeTargets.Class)]
    public class BatchSectionAttribute : Attribute
    {
        public int Section { get; set; }

        public BatchSectionAttribute(int section)
        {
            Section = section;
        }
    }
}
