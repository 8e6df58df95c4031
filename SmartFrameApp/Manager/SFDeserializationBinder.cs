using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace SmartFrame.App.Manager
{
    /// <summary>
    /// Binds the types of a settings stream to the assemblies already loaded (the program and
    /// the module assemblies), whatever version wrote the stream.
    /// </summary>
    public class SFDeserializationBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            string name = new AssemblyName(assemblyName).Name;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.GetName().Name == name)
                {
                    Type type = assembly.GetType(typeName);
                    if (type != null)
                    {
                        return type;
                    }
                }
            }
            return Type.GetType(typeName + ", " + assemblyName);
        }
    }
}
