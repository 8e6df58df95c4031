/*
 * Defines a text item with a string, colour and screen point, and a renderer that draws each such
 * item of one layer through the control's font, drawing nothing at all when the control returns no
 * font.
 */
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.Interfaces.DX3D;
using System.Collections.Generic;
using System.Drawing;

namespace SmartFrame.Generic.DX3D
{
    public class DX3DText : DX3DBaseObject
    {
        public string Text { get; set; }
        public Color Color { get; set; }
        public Point Position { get; set; }
    }

    public class DX3DTextRenderer : DX3DObjectRenderer
    {
        public DX3DTextRenderer(IControlDX3D iControl, IViewProjection iTransform) : base(iControl, iTransform) { }

        public override void Render(HashSet<IDX3DObject> drawObjects, DX3DLayers layer)
        {
            var font = control.GetFont(null);
            if(null == font) { return; }

            foreach (var item in drawObjects)
            {
                if (item.layer != layer) { continue; }
                // Objects of other types become null here and are skipped, as are blank or
                // whitespace texts.
                var dxText = item as DX3DText;
                if (string.IsNullOrWhiteSpace(dxText?.Text)) { continue; }
                font.DrawText(null, dxText.Text, dxText.Position, dxText.Color);
            }
        }
    }
}
