using System.ComponentModel;
using System;

namespace Evvaro.Design
{
    /// <summary>
    /// Base class for defining attributes dynamically.
    /// </summary>
    public abstract class AttributeProvider
    {
        /// <summary>
        /// Gets <see cref="AttributeCollection"/> type defined for this instance.
        /// </summary>
        /// <param name="type">Type of item or property, want to get attributes for.</param>
        /// <returns>Collection of attributes.</returns>
        public abstract AttributeCollection GetAttributes(Type type);
    }
}
