/*
 * Pairs slice drawing settings and one sensor's data with a lazily built SliceSurface. Create
 * returns null for null settings or a failing constructor; the constructor subscribes to the
 * settings' PropertyChanged, and Dispose removes that handler and disposes the surface.
 * onPropertyChanged decides per notification whether the surface must be rebuilt, patched in place
 * or left alone. EnsureSurface creates or rebuilds the surface from the settings, the intermediate
 * results and Sensor, and must run before Render draws anything.
 */
namespace SmartFrame.Modules.View.Beams3D
{
    using System;
    using System.ComponentModel;
    using SmartFrame.App.Settings.Module.Beams3D.Settings;
    using SmartFrame.App.Settings.Module.View;
    using SmartFrame.Generic;
    using Microsoft.DirectX.Direct3D;

    /// <summary>
    /// Class with data, settings and surface.
    /// Encapsulating these data gives the benefit of them being only handled when used. Also any irrelevant settings are filtered out.
    /// </summary>
    public class SNRSliceResultsForDrawing : IDisposable
    {
        internal SliceDrawingSettings settings;
        /// <summary>
        /// Reassigning this field does not mark the surface dirty; only a notification named
        /// "Sensor" does.
        /// </summary>
        public Beams3DSettings.SensorData Sensor;
        /// <summary>
        /// Starts true, so Render returns false until EnsureSurface has run.
        /// </summary>
        private bool dirty = true;

        private SliceSurface surface;

        public static SNRSliceResultsForDrawing Create(SliceDrawingSettings drawingSettings, Beams3DSettings.SensorData sensorData)
        {
            SNRSliceResultsForDrawing res = null;
            if (drawingSettings != null)
            {
                try
                {
                    res = new SNRSliceResultsForDrawing(drawingSettings, sensorData);
                }
                catch
                {
                    res?.Dispose();
                    res = null;
                }
            }
            return res;
        }

        private SNRSliceResultsForDrawing(SliceDrawingSettings drawingSettings, Beams3DSettings.SensorData sensor)
        {
            Sensor = sensor;
            settings = drawingSettings;

            settings.PropertyChanged += onPropertyChanged;
        }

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
            // Notifications raised by the Thresholds list itself are recognised by reference and
            // always force a rebuild, whatever their property name.
            if (settings.Thresholds == sender)
            {
                dirty = true;
                return;
            }

            switch (e.PropertyName)
            {
                case nameof(settings.SNRClipping):
                case nameof(SNRIntermediateResults.BeamChanged):
                case nameof(settings.DrawMode):
                case nameof(settings.RangeMode):
                case nameof(settings.ZPos):
                case "Sensor":
                    dirty = true;
                    break;
                case nameof(settings.AlphaValue):
                    if (surface != null)
                    {
                        // Alpha is applied to the live surface without a rebuild; with no surface
                        // yet nothing is done.
                        surface.AlphaValue = settings.AlphaValue;
                    }
                    break;
                case nameof(settings.PlainColor):
                    // Colour matters only in PlainAlpha mode; |= keeps a rebuild already pending
                    // in other modes.
                    dirty |= settings.DrawMode == BeamDrawingSettings.DrawModes.PlainAlpha;
                    break;
            }
        }

        public bool Render(Device device, SurfaceRenderMode renderMode)
        {
            // Nothing is drawn while a rebuild is pending; false reports that.
            if (dirty || surface == null)
            {
                return false;
            }

            return surface.Render(device, renderMode);
        }

        public void EnsureSurface(Device device, SNRIntermediateResults iR)
        {
            // The first call creates the surface; later calls rebuild it only when dirty, each
            // time from the current settings, results and Sensor.
            if (surface == null)
            {
                surface = SliceSurface.Create(device, settings, iR, Sensor);
            }
            else if (dirty)
            {
                surface.Update(device, settings, iR, Sensor);
            }

            dirty = false;
        }

    }
}
