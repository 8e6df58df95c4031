/*
 * Gives data-contract classes that derive from JSONObject a way to serialize themselves to JSON
 * text and to write that text, pretty-printed by JSONUtil.Format, to a file.
 */
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace SmartFrame.Basic
{
    [DataContract]
    public class JSONObject : JSONObjectifc
    {
        public string ToJSON()
        {
            // The serializer is built for the runtime type, so the members of the derived class
            // are written, not just those of JSONObject.
            var s = new DataContractJsonSerializer(GetType());
            using (var ms = new MemoryStream())
            {
                s.WriteObject(ms, this);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }
        /// <summary>
        /// Returns false instead of throwing when serialization or the file write fails.
        /// </summary>
        public bool CreateFile(string path)
        {
            try
            {
                File.WriteAllText(path, JSONUtil.Format(ToJSON()));
                return true;
            }
            catch
            {
            }
            return false;
        }
    }
}
