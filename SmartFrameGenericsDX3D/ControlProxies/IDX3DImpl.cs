/*
 * Keeps a DX3D initialisation flag that derived drawables set and clear through initDX3D and
 * deInitDX3D. It also filters the renderer's objects for this instance down to those that
 * implement IObject.
 */
using System.Collections.Generic;

using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic;
using SmartFrame.Generic.DX3D;

namespace SmartFrame.Generic.ControlProxies
{
    public class IDX3DImpl: IDX3DDrawable
    {
        protected bool DX3DInitialized = false;
        public virtual void initDX3D(IDX3DRenderer renderer)
        {
            DX3DInitialized = true;
        }
        public virtual void deInitDX3D(IDX3DRenderer renderer)
        {
            DX3DInitialized = false;
        }

        public virtual void draw(IDX3DRenderer renderer) { }

        /// <summary>
        /// Returns an empty list rather than null when the renderer holds nothing for this
        /// instance; a null renderer throws at the get call.
        /// </summary>
        public virtual List<Interfaces.DX3D.IObject> getDX3DObjects(IDX3DRenderer renderer)
        {
            List<IDX3DObject> dx3dObjs = renderer.get(this);
            List<Interfaces.DX3D.IObject> objs = new List<Interfaces.DX3D.IObject>();
            if (dx3dObjs != null)
            {
                foreach (IDX3DObject obj in dx3dObjs)
                {
                    if (obj is Interfaces.DX3D.IObject)
                    {
                        objs.Add(obj as Interfaces.DX3D.IObject);
                    }
                }
            }
            return objs;
        }
    }
}
