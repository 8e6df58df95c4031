using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace SmartFrame.Basic
{
    /// <summary>
    /// Binary (de)serialisation helpers.
    /// </summary>
    public static class SerialisationUtil
    {
        /// <summary>
        /// Handed on in StreamingContext.Context when the application itself saves, so settings may store paths instead of data.
        /// </summary>
        public class SerialisationContext
        {
        }

        public static T CreateDeepCopy<T>(T source)
        {
            if (source == null)
                return default(T);
            using (var stream = SerializeToStream(source))
                return (T)DeserializeFromStream(stream);
        }

        public static MemoryStream SerializeToStream(object source)
        {
            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, source);
            stream.Position = 0;
            return stream;
        }

        public static object DeserializeFromStream(Stream stream)
        {
            stream.Position = 0;
            return new BinaryFormatter().Deserialize(stream);
        }
    }
}
