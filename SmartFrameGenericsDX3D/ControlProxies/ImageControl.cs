/*
 * Shows a bitmap either as a textured quad through a DX3D renderer or with GDI+ DrawImage, chosen
 * by whether DX3D has been initialised. Setting Position or Size marks the control dirty, and the
 * next 3D draw then rewrites the quad's vertices at the depth of its level.
 */
using Microsoft.DirectX.Direct3D;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Windows.Media;

using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.DX3D;

namespace SmartFrame.Generic.ControlProxies
{
    public class ImageControl : DX3DPrimitive, IDrawable, IDrawingDrawable
    {
        private Point position = new Point(0, 0);
        private Size size;
        private Bitmap bmp;
        private BitmapSource bmpSrc;

        public Point Position { 
            get { return this.position; } 
            // Marking dirty is what makes the next draw(IDX3DRenderer) rewrite the existing vertex
            // buffer.
            set { this.position = value; this.isDirty = true; } 
        }
        public Size Size { 
            get { return this.size; } 
            set { this.size = value; this.isDirty = true; }
        }
        public ImageControl(Bitmap image) : this(image, image.Size, new Point()) { }
        public ImageControl(Bitmap image, Size size) : this(image, size, new Point()) { }
        public ImageControl(Bitmap image, Point position) : this(image, image.Size, position) { }
        public ImageControl(Bitmap image, Size size, Point position) {
            this.bmp = image;
            this.Size = size;
            this.Position = position;
            // The background level gives a depth Z of -0.01 for the quad's vertices.
            this.Level = DX3DPrimitive.Levels.background;
        }
        public ImageControl(BitmapSource image) {
            this.bmpSrc = image;
        }

        #region IDX3DDrawable implementation
        public override void draw(IDX3DRenderer renderer)
        {
            // Without initialisation, a bitmap and a renderer nothing is created, so a control
            // that was never initialised gets no 3D object.
            if (!DX3DInitialized || bmp == null || renderer == null) return;

            DX3DImage image;
            // When the renderer already holds an object, only its first entry is treated as this
            // control's image, and it is updated only if dirty.
            if (renderer.hasAny(this))  // Renderer already has an object for us
            {
                // Update vertices if dirty
                if (isDirty)    // check if dirty
                {
                    List<IDX3DObject> l = renderer.get(this);
                    if (l != null && l.Count>0)
                    {
                        updateVertices(l[0] as DX3DImage);
                    }
                    isDirty = false;
                }
            }
            else // We have not yet an object: create one
            {
                // Create a new image object and draw image
                image = new DX3DImage();
                try
                {
                    // The texture and a four-vertex buffer are both created in the managed pool,
                    // and the buffer is filled before the object is registered with the renderer.
                    image.texture = new Microsoft.DirectX.Direct3D.Texture(renderer.DX3Ddevice, bmp, Usage.None, Pool.Managed);
                    image.vertices = new VertexBuffer(typeof(Microsoft.DirectX.Direct3D.CustomVertex.PositionTextured),
                        4, renderer.DX3Ddevice, Usage.WriteOnly,
                        Microsoft.DirectX.Direct3D.CustomVertex.PositionTextured.Format, Pool.Managed);
                    updateVertices(image);
                    renderer.update(this, new List<IDX3DObject> { image });
                }
                catch
                {
                    // On failure nothing is registered, so the next draw tries the creation again.
                    image.Dispose();
                }
            }
        }
        private void updateVertices(DX3DImage dx3dImg)
        {
            if (dx3dImg != null)
            {
                // The quad covers the rectangle from Position with Size at the depth Z of the
                // current Level; isDirty is cleared even when no image was passed in.
                DX3DImage.SetVertex(new Rectangle(Position, Size), (float)Z, dx3dImg.vertices);
            }
            isDirty = false;
        }

        #endregion

        #region IDrawable implementation
        public void draw(DrawingContext dc)
        {
            if (bmp == null || !DX3DInitialized)
            {
                return;
            }
        }

        public void draw(Graphics graphics)
        {
            if (bmp == null || DX3DInitialized)
            {   // Image does not exist or we are using DX3D then we shall not be able to draw
                return;
            }
            // This GDI+ path runs only while DX3D is not initialised, so the image is never drawn
            // by both paths.
            graphics.DrawImage(bmp, Position.X, Position.Y, Size.Width, Size.Height);
        }
        #endregion
    }
}
