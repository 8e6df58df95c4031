using System;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace SmartFrame.Modules.View.SMSCommand
{
    /// <summary>
    /// Editor control of one SMSCommand. Built with the command classes (DataPro_Commander) because
    /// SMSCommand reads stored formats through it.
    /// </summary>
    public partial class SMSCommandControl : UserControl
    {
        /// <summary>
        /// The stored "Format" of a command; streams of older versions may hold it as another enum
        /// or a number, so its numeric value is taken.
        /// </summary>
        public static DataTypes GetFormat(SerializationInfo info, StreamingContext context)
        {
            return (DataTypes)Convert.ToInt32(info.GetValue("Format", typeof(object)));
        }
    }
}
