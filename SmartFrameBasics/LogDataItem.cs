/*
 * Carries an ASCII-encoded text message as its payload, capped at 256 bytes by MaxDataLength, so
 * Create cuts longer text.
 */
using System.Diagnostics;
using System.Text;

namespace SmartFrame.Basic
{
    [DebuggerDisplay("LogInfo: {LogInfo}")]
    public class LogDataItem : SFDataItem
    {
        public static LogDataItem Create(string info)
        {
            var item = new LogDataItem();
            // A null string becomes empty, which leaves DataLength 0 and no buffer, so LogInfo
            // then returns an empty string.
            var data = Encoding.ASCII.GetBytes(info ?? string.Empty);
            item.DataLength = data.Length;
            item.Data = data;
            return item;
        }

        protected override int MaxDataLength
        {
            get { return 256; }
        }

        public string LogInfo
        {
            get
            {
                if (this.data != null) return Encoding.ASCII.GetString(this.data);
                return string.Empty;
            }
        }

    }
}
