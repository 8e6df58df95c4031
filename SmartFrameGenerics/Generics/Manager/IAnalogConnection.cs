/*
 * Exposes a read-only analog video input pin choice, composite or S-Video, for a camera
 * connection.
 */
using SmartFrame.Basic;
using System.ComponentModel;

namespace SmartFrame.Generics.Manager
{
    [TypeConverter(typeof(SFResourceEnumConverter))]
    public enum VideoInputPins
    {
        CompositeVideoIn,
        SVideoIn,
    }
    public interface IAnalogConnection
    {
        VideoInputPins InputPin { get;  }
    }

}
