using Vector = System.Windows.Vector;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using SmartFrame.Generic.Interfaces;

namespace SmartFrame.Generic.Interfaces.DX3D
{
    public interface IControlDX3D
    {
        Device Device3D { get; }
        Matrix ToWorld { get; }
        Line Line3D { get; }

        /// <summary>
        /// Calls come in pairs, PrepareRenderTexture before drawing to a texture and
        /// FinalizeRenderTexture after.
        /// </summary>
        void PrepareRenderTexture();
        void FinalizeRenderTexture();

        /// <summary>
        /// With a null template, the choice of font is left to the control.
        /// </summary>
        Microsoft.DirectX.Direct3D.Font GetFont(System.Drawing.Font template = null);
    }


    public enum Layers
    {
        Base,       //static mostly  
        Selected,   //can change frequently, those are not dirty
        /// <summary>
        /// Count of layers, used as a bound rather than a real layer.
        /// </summary>
        MaxLayer    // this is an maximal value
    }
}
