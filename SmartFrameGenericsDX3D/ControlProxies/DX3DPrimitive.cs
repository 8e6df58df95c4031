/*
 * Gives a 3D drawable a depth taken from a named layer. A derived class initialises through the
 * base class, draws itself once at once, and on de-initialisation passes the renderer a null
 * object list for itself.
 */
using System.Windows.Forms;
using System.Windows;

using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic;
using SmartFrame.Generic.DX3D;

namespace SmartFrame.Generic.ControlProxies
{
    public class DX3DPrimitive : IDX3DImpl, IDX3DRefreshable
    {
        // Levels, smallest numbers at the back of the display
        public enum Levels { 
            background=0,
            level1,level2,level3,level4,level5,level6,level7,level8,level9,
            foreground
        }
        /// <summary>
        /// Multiplies the level index by 0.001 and subtracts 0.01, so background (0) gives -0.01,
        /// level5 gives -0.005 and foreground (10) gives 0.
        /// </summary>
        public static double ZofLevel(Levels level)
        {
            return ((int)level) * 0.001 - .01;
        }

        public virtual bool isDirty { get; set; }
        public Levels Level { get; set; }
        public double Z { get { return ZofLevel(Level); } }

        public override void initDX3D(IDX3DRenderer renderer)
        {
            // The base call sets DX3DInitialized before draw runs, so a derived draw that checks
            // the flag does not return early.
            base.initDX3D(renderer);
            draw(renderer);
        }
        public override void deInitDX3D(IDX3DRenderer renderer)
        {
            base.deInitDX3D(renderer);
            if (renderer != null) { renderer.update(this, null); }
        }

    }
}
