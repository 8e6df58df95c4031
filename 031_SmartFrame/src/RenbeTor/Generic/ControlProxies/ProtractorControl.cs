using RenbeTor.Generic.SMInteractions;
using RenbeTor.Generic.Interfaces;
using System.Windows;
using RenbeTor.Generic.Util;
using Microsoft.DirectX.Direct3DX;
using RenbeTor.Generic.DX3D;
using RenbeTor.Generic.Interfaces.DX3D;
using RenbeTor.Generic.Properties;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;

namespace RenbeTor.Generic.ControlProxies
{
    public partial class ProtractorControl : DX3DPrimitive, RenbeTor.Generic.Interfaces.IDrawable, RenbeTor.Generic.Interfaces.IDrawingDrawable
    {
    }
}
