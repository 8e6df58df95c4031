/*
 * Base for renderers that draw a set of IDX3DObject items for one DX3DLayers layer: each subclass
 * implements Render, and the constructor keeps the control, the view-projection transform and,
 * when the control also implements IDpiScaling, that scaling for subclasses to use.
 */
using DirectXFont = Microsoft.DirectX.Direct3D.Font;

using System.Collections.Generic;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.Interfaces.DX3D;
using System;
using System.Drawing;
using System.Windows;


namespace SmartFrame.Generic.DX3D
{
    public abstract class DX3DObjectRenderer :IDisposable
    {
        protected readonly IViewProjection transform = null;
        protected readonly IControlDX3D control = null;
        protected readonly IDpiScaling scaling = null;
        public DX3DObjectRenderer(IControlDX3D iControl, IViewProjection iTransform)
        {
            this.transform = iTransform;
            this.control = iControl;
            this.scaling = iControl as IDpiScaling;
        }
        public abstract void Render(HashSet<IDX3DObject> drawObjects, DX3DLayers layer);
        public virtual void Dispose()
        {
        }
    }
}
