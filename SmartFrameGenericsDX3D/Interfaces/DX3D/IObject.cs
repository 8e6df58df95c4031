namespace SmartFrame.Generic.Interfaces.DX3D
{
    /// <summary>
    /// An object a drawable hands to the renderer (successor of the obsolete IDX3DObject); the
    /// renderer picks how to draw it by its concrete type.
    /// </summary>
    public interface IObject
    {
    }
}
