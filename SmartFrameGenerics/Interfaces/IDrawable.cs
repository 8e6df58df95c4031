using System.Windows.Media;

namespace SmartFrame.Generic.Interfaces
{
    /// <summary>
    /// draw on WPF DrawingContext; IDrawingDrawable is the GDI+ counterpart.
    /// </summary>
    public interface IDrawable
    {
        void draw(DrawingContext dc);
    }

    public interface IDrawingDrawable
    {
        void draw(System.Drawing.Graphics graphics);
    }
}
