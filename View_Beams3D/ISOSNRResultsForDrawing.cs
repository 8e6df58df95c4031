/*
 * Pairs ISO-SNR drawing settings with a lazily built ISOSurface and keeps the surface in step with
 * setting changes. Create returns null for null settings or a failing constructor; the constructor
 * subscribes to the settings' PropertyChanged, and Dispose removes that handler and disposes the
 * surface. onPropertyChanged marks the surface dirty only for DrawSurfaceAtSNR or the BeamChanged
 * notification of SNRIntermediateResults, and copies AlphaValue and SurfaceColor straight onto an
 * existing surface. EnsureSurface builds or rebuilds the surface and clears the flag, and must run
 * before Render draws anything.
 */
namespace SmartFrame.Modules.View.Beams3D
{
    using System;
    using System.ComponentModel;
    using SmartFrame.App.Settings.Module.Beams3D.Settings;
    using SmartFrame.Generic;
    using Microsoft.DirectX.Direct3D;

    /// <summary>
    /// Class with data, settings and surface.
    /// Encapsulating these data gives the benefit of them being only handled when used. Also any irrelevant settings are filtered out.
    /// </summary>
    public class ISOSNRResultsForDrawing : IDisposable
    {
        private ISOSNRDrawingSettings settings;
        private ISOSurface surface;


        public static ISOSNRResultsForDrawing Create(ISOSNRDrawingSettings drawingSettings)
        {
            ISOSNRResultsForDrawing res = null;
            if (drawingSettings != null)
            {
                try
                {
                    res = new ISOSNRResultsForDrawing(drawingSettings);
                }
                catch
                {
                    res?.Dispose();
                    res = null;
                }
            }
            return res;
        }

        private ISOSNRResultsForDrawing(ISOSNRDrawingSettings drawingSettings)
        {
            settings = drawingSettings;

            settings.PropertyChanged += onPropertyChanged;
        }

        /// <summary>
        /// Starts true, so Render returns false until the first EnsureSurface call.
        /// </summary>
        private bool dirty = true;

        #region IDisposable Support

        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Removing the handler stops the settings object from calling into a disposed
                    // instance.
                    settings.PropertyChanged -= onPropertyChanged;

                    surface?.Dispose();
                    surface = null;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

        internal void onPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(settings.DrawSurfaceAtSNR):
                case nameof(SNRIntermediateResults.BeamChanged):
                    dirty = true;
                    break;
                // Cheap changes are applied to the live surface without a rebuild; with no surface
                // yet nothing is done here.
                case nameof(settings.AlphaValue):
                    if (surface != null)
                    {
                        surface.AlphaValue = settings.AlphaValue;
                    }
                    break;
                case nameof(settings.SurfaceColor):
                    if (surface != null)
                    {
                        surface.Color = settings.SurfaceColor;
                    }

                    break;
            }
        }

        public bool Render(Device device, SurfaceRenderMode renderMode)
        {
            // A dirty surface is not drawn even though one exists; false tells the caller nothing
            // was rendered.
            if (dirty || surface == null)
            {
                return false;
            }

            return surface.Render(device, renderMode);
        }

        public void EnsureSurface(Device device, SNRIntermediateResults iR)
        {
            // Each axis gets twice its rounded-up clipping angle plus 5, e.g. AzimuthClipping 30.2
            // gives 31*2+5 = 67 and ElevationClipping -10 gives 10*2+5 = 25, so 67 x 25.
            var size = new System.Drawing.Size((int)Math.Ceiling(Math.Abs(iR.AntennaPars.AzimuthClipping)) * 2 + 5, (int)Math.Ceiling(Math.Abs(iR.AntennaPars.ElevationClipping)) * 2 + 5);

            if (surface == null)
            {
                surface = ISOSurface.Create(device, size, iR, settings);
            }
            else if (dirty)
            {
                // An existing surface is rebuilt only when dirty, with a context carrying the
                // results and the current DrawSurfaceAtSNR.
                surface.Update(device, size, new ISOSurface.Context(iR, settings.DrawSurfaceAtSNR));
            }

            dirty = false;
        }

    }
}
