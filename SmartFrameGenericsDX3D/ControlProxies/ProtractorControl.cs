using SmartFrame.Generic.Interfaces;
using System.Windows;
using SmartFrame.Generic.Util;
using Microsoft.DirectX.Direct3DX;
using SmartFrame.Generic.DX3D;
using SmartFrame.Generic.Interfaces.DX3D;
using SmartFrame.Generic.Properties;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;

namespace SmartFrame.Generic.ControlProxies
{
    public partial class ProtractorControl : DX3DPrimitive, SmartFrame.Generic.Interfaces.IDrawable, SmartFrame.Generic.Interfaces.IDrawingDrawable
    {
    }
}
