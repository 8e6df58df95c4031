/*
 * Declares two renderer interfaces in the older namespace, marked obsolete so that callers get
 * compiler warnings pointing them to the DX3D namespace. Also declares a struct that pairs a
 * legend texture with its screen position.
 */
using SmartFrame.Generic.Interfaces.DX3D;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using Font = System.Drawing.Font;
using Rectangle = System.Drawing.Rectangle;

using System;
using System.Collections.Generic;
using System.Linq;


namespace SmartFrame.Generic.Interfaces
{
    [Obsolete("Use definitions from SmartFrame.Generic.Interfaces.DX3D")]
    public interface IDX3DRefreshable
    {
        bool isDirty { get; set; }
    }

    [Obsolete("Use definitions from SmartFrame.Generic.Interfaces.DX3D")]
    public interface IDX3DRenderer
    {
        Device DX3Ddevice { get; }
        SwapChain DX3DswapChain { get; }

        /// <summary>
        /// Every member below takes the owning drawable as its first argument, so draw objects are
        /// always read, checked, removed or replaced per owner.
        /// </summary>
        List<IDX3DObject> get(IDX3DDrawable owner);

        bool hasAny(IDX3DDrawable owner);

        void remove(IDX3DDrawable owner, IDX3DObject drawObject);

        void update(IDX3DDrawable owner, List<IDX3DObject> drawObjects);
    }
}

namespace SmartFrame.Generic.Interfaces.DX3D
{
    /// <summary>
    /// legend image with its position on the screen
    /// </summary>
    public struct LegendSprite
    {
        public System.Drawing.Point Position;
        public Texture Texture;
    }
}
