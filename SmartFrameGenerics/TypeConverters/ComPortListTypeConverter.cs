/*
 * Offers the serial port names the system reports as a closed drop-down list for property editing,
 * since both Supported and Exclusive return true. Every GetStandardValues call clears m_list and
 * refills it with the current port names before wrapping it, so ports attached since the last
 * opening appear.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;

namespace SmartFrame.Generic.TypeConverters
{
  public class ComPortListTypeConverter : TypeConverter
  {
    private List<string> m_list = new List<string>();
    public ComPortListTypeConverter()
    {
    }

    public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
    {
      return true;
    }

    public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
    {
      return true;
    }

    private StandardValuesCollection GetValues()
    {
      InitAdressList();
      return new StandardValuesCollection(m_list);
    }

    protected void SetList(List<string> list)
    {
      m_list = list;
    }
    private void InitAdressList()
    {
      m_list.Clear();
      foreach (string port in SerialPort.GetPortNames())
      {
        m_list.Add(port);
      }
    }
    public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
    {
      return GetValues();
    }
  }
}
