namespace SmartFrame.Generic
{
    /// <summary>   Values that represent SurfaceRenderMode.   </summary>
    public enum SurfaceRenderMode
    {
        Solid,
        PointsOnly,
        WireFrameOnly,
        PointsOnSolid,
        WireFrameOnSolid
    }
}
