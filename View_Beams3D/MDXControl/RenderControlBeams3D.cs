/*
 * A render control for the Beams3D view. It hands its MDXControl master to RenderControlBase and
 * also keeps that master as Control for derived classes.
 */
using Microsoft.DirectX.Direct3D;

using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic;
using SmartFrame.Modules.View.Beams3D.Settings;
using SmartFrame.Generic;


using SmartFrame.Modules.View.TMEMConfigurator;

namespace SmartFrame.Modules.View.Beams3D.MDXControl
{
    internal class RenderControlBeams3D : RenderControlBase
    {
        protected readonly MDXControl Control;

        public RenderControlBeams3D(MDXControl master) : base(master)
        {
            Control = master;
        }
    }
}
