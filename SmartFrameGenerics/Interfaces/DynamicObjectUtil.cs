/*
 * Type-compatibility checks, plus a factory that loads an assembly by path, finds a class by full
 * name and instantiates it only if it fits a required type.
 */
using System;
using System.Reflection;

namespace SmartFrame.Generic.Interfaces
{
    public static class DynamicObjectUtil
    {
        public static bool TypeIsAssignableTo(Type type, Type assignableType)
        {
            return assignableType.IsAssignableFrom(type);
        }

        /// <summary>
        /// Extension form of the check above, so calls read as type.IsAssignableTo(baseType).
        /// </summary>
        public static bool IsAssignableTo(this Type type, Type assignableType)
        {
            return TypeIsAssignableTo(type, assignableType);
        }

        public static object Create(Type ObjectType, string assemblyName, string classFullName)
        {
            try
            {
                Assembly ass = System.Reflection.Assembly.LoadFrom(assemblyName);

                if (null != ass)
                {
                    Type type = ass.GetType(classFullName);

                    // CreateInstance needs a public parameterless constructor; without one it
                    // throws, and the catch below turns that into null.
                    if (null != type && ObjectType.IsAssignableFrom(type)) return Activator.CreateInstance(type);
                }
            }
            catch
            {
            }
            return null;
        }
    }
}
