/*
 * Deep-copies an object by serializing it with BinaryFormatter into memory and reading it back, so
 * the whole object graph must be serializable.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace SmartFrame.Basic
{
    public static class CloneHelper
    {
        public static T Clone<T>(T clonable)
        {
            using (MemoryStream memStream = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();

                formatter.Serialize(memStream, clonable);
                memStream.Position = 0;
                return (T)formatter.Deserialize(memStream);
            }
        }
    }
}
