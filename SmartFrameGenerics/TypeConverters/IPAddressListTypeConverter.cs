/*
 * Lists the local machine's IPv4 addresses as a closed set of choices for property editing. Each
 * GetStandardValues call runs Refresh first, which clears m_list and refills it from a DNS lookup
 * of the host's own name, so the list tracks address changes between openings.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Sockets;
using System.Net;

namespace SmartFrame.Generic.TypeConverters
{
  public class IPAddressListTypeConverter : TypeConverter
  {
    private List<string> m_list = new List<string>();
    public IPAddressListTypeConverter()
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
      return new StandardValuesCollection(m_list);
    }

    protected void SetList(List<string> list)
    {
      m_list = list;
    }

    public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
    {
      Refresh();
      return GetValues();
    }
    
    public void Refresh()
    {
      m_list.Clear();
      foreach (IPAddress address in Dns.GetHostAddresses(Dns.GetHostName()))
      {
        // IPv6 and other address families are skipped, so only IPv4 strings reach the list.
        if (address.AddressFamily == AddressFamily.InterNetwork)
          m_list.Add(address.ToString());
      }
    }
  }
}
