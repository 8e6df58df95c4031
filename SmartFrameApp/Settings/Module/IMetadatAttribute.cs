using System;

namespace SmartFrame.App.Settings.Module
{
    /// <summary>
    /// An attribute that HMIPropertyDescriptor replaces by the attributes Process returns.
    /// </summary>
    public interface IMetadatAttribute
    {
        Attribute[] Process();
    }
}
