/*
 * Obsolete interface grouping the three renderer calls a DirectX-drawn object exposes: resource
 * setup, drawing and teardown.
 */
using SmartFrame.Generic.Interfaces;
using System;
using System.Linq;

namespace SmartFrame.Generic.Interfaces
{
    [System.Obsolete("Use definitions from SmartFrame.Generic.Interfaces.DX3D")]
    public interface IDX3DDrawable
    {
        void initDX3D(
            IDX3DRenderer renderer);
        void deInitDX3D(
            IDX3DRenderer renderer);
        void draw(
            IDX3DRenderer renderer);
    }
}
