using System.Collections;

using Microsoft.DirectX.Direct3D;

/// <summary>
/// Lists the adapters, device types and windowed device combos that DirectXBase chooses its device
/// from. Enumerate rebuilds the lists on every call.
/// </summary>
public class D3DEnumeration
{
    /// <summary>   The adapters found by the last Enumerate, as GraphicsAdapterInfo.   </summary>
    public ArrayList AdapterInfoList = new ArrayList();

    /// <summary>   True when the device needs a depth stencil buffer.   </summary>
    public bool AppUsesDepthBuffer = true;

    private static readonly Format[] backBufferFormats = { Format.A8R8G8B8, Format.X8R8G8B8 };

    /// <summary>
    /// Adds every adapter with a hardware and a reference device; each device gets one windowed
    /// combo per back buffer format that the adapter's current display format can present.
    /// </summary>
    public void Enumerate()
    {
        AdapterInfoList.Clear();
        for (int adapter = 0; adapter < Manager.Adapters.Count; adapter++)
        {
            Format adapterFormat = Manager.Adapters[adapter].CurrentDisplayMode.Format;
            GraphicsAdapterInfo adapterInfo = new GraphicsAdapterInfo();
            foreach (DeviceType devType in new DeviceType[] { DeviceType.Hardware, DeviceType.Reference })
            {
                GraphicsDeviceInfo deviceInfo = new GraphicsDeviceInfo() { DevType = devType };
                foreach (Format backBufferFormat in backBufferFormats)
                {
                    if (!Manager.CheckDeviceType(adapter, devType, adapterFormat, backBufferFormat, true))
                    {
                        continue;
                    }
                    DeviceCombo combo = new DeviceCombo()
                    {
                        DevType = devType,
                        AdapterFormat = adapterFormat,
                        BackBufferFormat = backBufferFormat,
                        IsWindowed = true
                    };
                    foreach (DepthFormat depthFormat in System.Enum.GetValues(typeof(DepthFormat)))
                    {
                        if (Manager.CheckDepthStencilMatch(adapter, devType, adapterFormat, backBufferFormat, depthFormat))
                        {
                            combo.DepthStencilFormatList.Add(depthFormat);
                        }
                    }
                    combo.MultiSampleTypeList.Add(MultiSampleType.None);
                    if (devType == DeviceType.Hardware)
                    {
                        combo.VertexProcessingTypeList.Add(VertexProcessingType.Hardware);
                        combo.VertexProcessingTypeList.Add(VertexProcessingType.Mixed);
                    }
                    combo.VertexProcessingTypeList.Add(VertexProcessingType.Software);
                    if (!AppUsesDepthBuffer || combo.DepthStencilFormatList.Count > 0)
                    {
                        deviceInfo.DeviceComboList.Add(combo);
                    }
                }
                adapterInfo.DeviceInfoList.Add(deviceInfo);
            }
            AdapterInfoList.Add(adapterInfo);
        }
    }
}

/// <summary>   One adapter and its devices.   </summary>
public class GraphicsAdapterInfo
{
    /// <summary>   The devices of this adapter, as GraphicsDeviceInfo.   </summary>
    public ArrayList DeviceInfoList = new ArrayList();
}

/// <summary>   One device type of an adapter and its combos.   </summary>
public class GraphicsDeviceInfo
{
    public DeviceType DevType;

    /// <summary>   The usable combos, as DeviceCombo.   </summary>
    public ArrayList DeviceComboList = new ArrayList();
}

/// <summary>
/// A device type with an adapter format and a back buffer format, and the depth formats,
/// multisample types and vertex processing types that go with it.
/// </summary>
public class DeviceCombo
{
    public DeviceType DevType;
    public Format AdapterFormat;
    public Format BackBufferFormat;
    public bool IsWindowed;

    /// <summary>   DepthFormat values.   </summary>
    public ArrayList DepthStencilFormatList = new ArrayList();

    /// <summary>   MultiSampleType values.   </summary>
    public ArrayList MultiSampleTypeList = new ArrayList();

    /// <summary>   VertexProcessingType values, in the order they are tried.   </summary>
    public ArrayList VertexProcessingTypeList = new ArrayList();
}
