/*
 * State for a protractor drawn around a ScaleRibbon, whose two points give centre and radius. It
 * holds a per-instance 2D pen that defaults to black, the computed circumference points, the
 * background polygon and the count of circumference segments.
 */
using Microsoft.DirectX.Direct3DX;
using SmartFrame.Generic.DX3D;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.Interfaces.DX3D;
using SmartFrame.Generic.Util;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Microsoft.DirectX;
using System.Drawing;

namespace SmartFrame.Generic.ControlProxies
{
    public partial class ProtractorControl : DX3DPrimitive, SmartFrame.Generic.Interfaces.IDrawable, SmartFrame.Generic.Interfaces.IDrawingDrawable
    {
        private System.Drawing.Pen pen2D; //not static!

        
        private ScaleRibbon ScaleRibbon;

        //constructor
        public ProtractorControl(ScaleRibbon scaleRibbon, System.Drawing.Color? color = null)
        {
            this.ScaleRibbon = scaleRibbon;
            this.pen2D = new System.Drawing.Pen(color ?? System.Drawing.Color.Black);
        }

        public List<System.Windows.Point> circumferencePoints;
        private DX3DPolygon protractorBackground;
        private int detail;
    }
}
