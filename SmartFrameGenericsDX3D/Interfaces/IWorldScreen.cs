namespace SmartFrame.Generic.Interfaces
{
    /// <summary>
    /// generic interface to convert Screen coordinates
    /// to world coordinates (WPF &amp; Microsoft)
    /// </summary>
    public interface IWorldScreen
    {
        /// <summary>
        /// Each overload pair maps one way for one point type; WorldToScreen and ScreenToWorld
        /// should undo each other.
        /// </summary>
        System.Drawing.PointF WorldToScreen(Microsoft.DirectX.Vector3 pos3D);
        System.Drawing.PointF WorldToScreen(float x, float y);
        Microsoft.DirectX.Vector3 ScreenToWorld(float xScreen, float yScreen);
        Microsoft.DirectX.Vector3 ScreenToWorld(System.Drawing.PointF pos);

        /// <summary>
        /// Same conversions for WPF points, with no depth value.
        /// </summary>
        System.Windows.Point WorldToScreen(System.Windows.Point pos);
        System.Windows.Point ScreenToWorld(System.Windows.Point pos);
    }
}
