/*
 * Supplies a type's own attributes plus ReadOnlyAttribute(true); FromExisting replaces any
 * ReadOnlyAttribute the type already carries, so the result is read-only.
 */
using System;
using System.ComponentModel;

namespace Evvaro.Design
{
    /// <summary>
    /// An <see cref="AttributeProvider"/> that returns ReadOnlyAttribute.Yes.
    /// </summary>
    public class ReadOnlyAttributeProvider : AttributeProvider
    {
        public override AttributeCollection GetAttributes(Type type)
        {
            return AttributeCollection.FromExisting(TypeDescriptor.GetAttributes(type),
                new ReadOnlyAttribute(true));
        }
    }
}
