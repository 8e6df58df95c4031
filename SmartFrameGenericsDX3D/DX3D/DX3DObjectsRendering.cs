/*
 * Defines the drawable items handed to DX3D renderers. A base carries a layer and two matrices,
 * and subclasses hold a texture with a four-vertex quad, a sprite with position, size and color, a
 * sprite with text and fonts, and a set of control points. Each Dispose override releases the
 * Direct3D resources its class holds and then calls the base Dispose.
 */
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.Interfaces.DX3D;
using System.Collections.Generic;
using System.Windows.Media;

namespace SmartFrame.Generic.DX3D
{
    public class DX3DBaseObject : IObject, IDX3DObject, System.IDisposable
    {
        public DX3DLayers layer { get; set; }

        /// <summary>
        /// Local is the object's own transform and ToScreen the transform to the screen; both start
        /// as identity, so matrix is identity until one of them is set.
        /// </summary>
        internal Microsoft.DirectX.Matrix Local = Microsoft.DirectX.Matrix.Identity;
        internal Microsoft.DirectX.Matrix ToScreen = Microsoft.DirectX.Matrix.Identity;

        /// <summary>
        /// The product is computed on each read; with Direct3D's row-vector convention a point is
        /// transformed by Local first and then by ToScreen.
        /// </summary>
        public Microsoft.DirectX.Matrix matrix { get { return Local * ToScreen; } }
        /// <summary>
        /// Should be defined by Inherits.
        /// </summary>
        public virtual void Dispose() { }
    }
    public class DX3DImage : DX3DBaseObject
    {
        public Microsoft.DirectX.Direct3D.Texture texture{ get; set; } = null;
        public Microsoft.DirectX.Direct3D.VertexBuffer vertices { get; set; } = null;
        /// <summary>
        /// Writes the rectangle's corners into the buffer, and a null buffer is ignored. Lock(0, 0)
        /// locks the whole buffer and returns its vertices as an array, and the finally block
        /// unlocks it even when writing throws.
        /// </summary>
        public static void SetVertex(System.Drawing.Rectangle r,float level, Microsoft.DirectX.Direct3D.VertexBuffer vb)
        {
             if (null == vb)
            {
                return;
            }
            try
            {
                // Set up the vertex buffer that will be rendered.
                Microsoft.DirectX.Direct3D.CustomVertex.PositionTextured[] verts = (Microsoft.DirectX.Direct3D.CustomVertex.PositionTextured[])vb.Lock(0, 0);
                SetVertex(r, level, verts);
            }
            finally
            {
                vb.Unlock();
            }
        }
        /// <summary>
        /// This method sets the corners of the image rectangle.
        /// </summary>
        /// <param name="r">The Images Rectangle.</param>
        /// <param name="level">The zorder</param>
        /// <param name="verts">The vertices that are filled.</param>
        private static void SetVertex(System.Drawing.Rectangle r, float level, Microsoft.DirectX.Direct3D.CustomVertex.PositionTextured[] verts)
        {
            // Bottom right
            verts[3].Position = new Microsoft.DirectX.Vector3(r.Right, r.Bottom, level);
            // Texture coordinates run from (0,0) at the top-left corner to (1,1) at the
            // bottom-right, so the whole texture is stretched over the rectangle. Example:
            // Rectangle(10, 20, 100, 50) has Right 110 and Bottom 70, so this vertex lies at (110,
            // 70, level). The array must hold at least four vertices.
            verts[3].Tu = 1.0f;
            verts[3].Tv = 1.0f;

            // Bottom left
            verts[2].Position = new Microsoft.DirectX.Vector3(r.Left, r.Bottom, level);
            verts[2].Tu = 0.0f;
            verts[2].Tv = 1.0f;

            // Top right
            verts[1].Position = new Microsoft.DirectX.Vector3(r.Right, r.Top, level);
            verts[1].Tu = 1.0f;
            verts[1].Tv = 0.0f;

            // Top left
            verts[0].Position = new Microsoft.DirectX.Vector3(r.Left, r.Top, level);
            verts[0].Tu = 0.0f;
            verts[0].Tv = 0.0f;
        }
        public override void Dispose()
        {
            // Each resource is disposed only if present and not yet disposed; both references are
            // then cleared, so a second Dispose call does nothing more.
            if (null != texture && !texture.Disposed)
            {
                texture.Dispose();
            }
            texture = null;

            if (null != vertices && !vertices.Disposed)
            {
                vertices.Dispose();
            }
            vertices = null;
            base.Dispose();
        }
    }
    public class DX3DSprite : DX3DBaseObject
    {
        public Microsoft.DirectX.Direct3D.Texture Texture { get; set; } = null;
        public Microsoft.DirectX.Direct3D.Sprite Sprite { get; set; } = null;
        public Microsoft.DirectX.Vector3 Center { get; set; }
        public Microsoft.DirectX.Vector3 Position { get; set; }
        public System.Drawing.Size Size { get; set; }
        public System.Drawing.Color Color { get; set; }
        public override void Dispose()
        {
            // A reference is cleared only when this call disposed it.
            if (Texture != null && !this.Texture.Disposed)
            {
                this.Texture.Dispose();
                this.Texture = null;
            }
            if (this.Sprite != null && !this.Sprite.Disposed)
            {
                this.Sprite.Dispose();
                this.Sprite = null;
            }
            base.Dispose();
        }

        public System.Drawing.Point getPositionAsPoint()
        {
            // The casts truncate toward zero, so a position of (12.7, -3.9) gives the point (12,
            // -3); Z is dropped.
            return new System.Drawing.Point((int)Position.X, (int)Position.Y);
        }
    }
    public class DX3DTextWithBackground : DX3DSprite
    {
        public string Text { get; set; }
        public System.Drawing.Color TextColor { get; set; }
        public System.Drawing.Font Font { get; set; }
        public System.Drawing.Font Prototype { get; set; }
    }
    public class DX3DPoint : DX3DBaseObject
    {
        public Dictionary<int, ControlPoint> nodes { get; set; }
    }
}
