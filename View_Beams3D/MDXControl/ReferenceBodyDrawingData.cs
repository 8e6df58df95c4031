/*
 * Draws the reference body described by ReferenceBodySettings into a Direct3D scene. Create wraps
 * the settings' ReferenceBodySettings, and the instance stays subscribed to their PropertyChanged
 * until it is disposed. Render builds a ReferenceBodySurface on first use with the device it is
 * given. It then places the body with a Z rotation and a translation and draws it with lighting
 * and alpha blending on. Dispose unsubscribes from the settings and releases the cached surface.
 */
using System;
using System.ComponentModel;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic;
using SmartFrame.Generic;
using SmartFrame.Modules.View.Beams3D.Settings;


namespace SmartFrame.Modules.View.Beams3D.MDXControl
{
    public class ReferenceBodyDrawingData : IDisposable
    {
        private readonly ReferenceBodySettings Settings;
        private ReferenceBodySurface referenceBody;

        public static ReferenceBodyDrawingData Create(Beams3DSettings settings)
        {
            // Null settings give a null result, so callers must check what Create returns.
            if (settings == null) return null;

            return new ReferenceBodyDrawingData(settings.ReferenceBodySettings);
        }

        private ReferenceBodyDrawingData(ReferenceBodySettings settings)
        {
            Settings = settings;

            // The settings hold a reference to this object through the subscription until Dispose
            // removes it.
            Settings.PropertyChanged += onPropertyChanged;
        }

        private void onPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        // To detect redundant calls
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            // This guard turns a second Dispose call into a no-op.
            if (!disposedValue)
            {
                if (disposing)
                {
                    Settings.PropertyChanged -= onPropertyChanged;
                    referenceBody?.Dispose();
                    referenceBody = null;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        public void Render(Device device, Matrix world)
        {
            if (!Settings.RenderingEnabled)
                return;

            // The surface is built against the first device passed to Render and reused on later
            // calls.
            if (referenceBody == null)
                EnsureSurface(device);

            device.VertexFormat = CustomVertex.PositionNormalColored.Format;
            device.RenderState.Lighting = true;

            device.RenderState.AlphaBlendEnable = true;

            // The body is rotated about its own Z axis first, then moved, then the caller's world
            // matrix is applied. Z is lowered by half the height, so Height 2 at PositionZ 5 puts
            // the origin at z 4.
            device.Transform.World =
                Matrix.RotationZ(Convert.ToSingle(BaseAngle.Deg2Rad(Settings.RotationAngle))) *
                Matrix.Translation(Settings.PositionX, Settings.PositionY, Settings.PositionZ - Settings.Height/2) * world;

            device.RenderState.CullMode = Cull.None;
            device.RenderState.AlphaBlendOperation = BlendOperation.Min;
            referenceBody.Render(device, SurfaceRenderMode.Solid);

            // Alpha blending is switched off again so that later draws on the shared device are
            // not blended.
            device.RenderState.AlphaBlendEnable = false;
            device.RenderState.CullMode = Cull.None;

        }

        private void EnsureSurface(Device device)
        {
            referenceBody ??= ReferenceBodySurface.Create(device, Settings);
        }
    }
}
