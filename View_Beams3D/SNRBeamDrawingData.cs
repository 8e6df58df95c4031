using Microsoft.DirectX.Direct3D;
using SmartFrame.App.Settings.Module.Beams3D;
using SmartFrame.App.Settings.Module.Beams3D.Settings;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic;
using SmartFrame.Modules.View.Beams3D.MDXControl;
using System;
using System.Collections.Generic;
using System.Linq;
using ISOSNRDrawingSettings = SmartFrame.App.Settings.Module.Beams3D.Settings.ISOSNRDrawingSettings;

namespace SmartFrame.Modules.View.Beams3D
{
    /// <summary>
    /// Class containing elements needed to draw SNR for a snrBeam
    /// </summary>
    public class SNRBeamDrawingData : IDisposable
    {
        /// <summary>
        /// Settings of the SNR
        /// </summary>
        internal readonly SNRSettings Settings;

        /// <summary>
        /// Container of the intermediate results
        /// </summary>
        internal SNRIntermediateResults IntermediateResults = null;

        /// <summary>
        /// Vertices Colors Indices structure for the Slice result drawing
        /// </summary>
        internal SNRSliceResultsForDrawing sliceDrawingResults = null;

        public static SNRBeamDrawingData Create(int id, MDXControl.MDXControl master)
        {
            // Returns null when the sensor or its SNR settings are unknown; callers must accept no
            // drawing data for that id.
            var sensor = master.settings.GetSensorData(id);
            if (sensor == null)
                return null;

            var settings = master.settings.GetSNRSettings(id);
            if (settings == null)
                return null;

            return new SNRBeamDrawingData(settings, sensor);
        }

        /// <summary>
        /// Vertices Colors Indices structures for the Iso Surface result drawing
        /// </summary>
        internal Dictionary<ISOSNRDrawingSettings, ISOSNRResultsForDrawing> surfaceDrawingResults = new Dictionary<ISOSNRDrawingSettings, ISOSNRResultsForDrawing>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="settings">Settings of the SNR</param>
        /// <param name="sensorData">Settings for the Sensor</param>
        private SNRBeamDrawingData(SNRSettings settings, Beams3DSettings.SensorData sensorData)
        {
            Settings = settings;

            sliceDrawingResults = SNRSliceResultsForDrawing.Create(settings.SliceSettings, sensorData);

            Settings.PropertyChanged += onPropertyChanged;
        }

        /// <summary>
        /// Method to take action depending on a property change
        /// </summary>
        /// <param name="sender">Object from which arises the change</param>
        /// <param name="e">Event arguments</param>
        internal void onPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Iso surfaces rebuild only on a BeamChanged raised by the current intermediate
            // results; events from older results or other properties are ignored here.
            if (object.Equals(sender, IntermediateResults) && e.IsProperty("BeamChanged"))
            {
                foreach (var sdrValue in surfaceDrawingResults.Values)
                    sdrValue?.onPropertyChanged(sender, e);
            }

            // The slice gets every event, including settings changes, and decides itself what to
            // rebuild.
            sliceDrawingResults.onPropertyChanged(sender, e);
        }

        #region IDisposable Support
        /// <summary>
        /// Releases the resources of the class
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Unhooks both event sources so these settings and results no longer keep this
                    // object alive or call into disposed buffers.
                    Settings.PropertyChanged -= onPropertyChanged;
                    if (IntermediateResults != null)
                        IntermediateResults.PropertyChanged -= onPropertyChanged;

                    sliceDrawingResults?.Dispose();
                    sliceDrawingResults = null;

                    foreach (var sdrValue in surfaceDrawingResults.Keys)
                        surfaceDrawingResults[sdrValue]?.Dispose();
                    surfaceDrawingResults.Clear();
                    surfaceDrawingResults = null;
                    IntermediateResults = null;
                }

                disposedValue = true;
            }
        }
        private bool disposedValue = false;

        /// <summary>
        /// Releases the resources of the class
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

        /// <summary>
        /// Method to store the intermediate result
        /// </summary>
        /// <param name="type">Type of the beam</param>
        /// <param name="iR">Intermediate Results</param>
        public void SetIntermediate(SensorBeamTypes type, SNRIntermediateResults iR)
        {
            // Results for another beam type are ignored, so one shared producer can feed several
            // sensors.
            if (type != sliceDrawingResults.Sensor.Type)
                return;

            // Moves the subscription from the old results to the new ones, so only the current
            // results can raise BeamChanged here.
            if (IntermediateResults != null)
                IntermediateResults.PropertyChanged -= onPropertyChanged;

            IntermediateResults = iR;

            if (IntermediateResults != null)
                IntermediateResults.PropertyChanged += onPropertyChanged;

            // Raised by hand so existing surfaces and the slice rebuild at once, even when iR is
            // null.
            onPropertyChanged(IntermediateResults, new System.ComponentModel.PropertyChangedEventArgs("BeamChanged"));
        }

        /// <summary>
        /// Method to clean surface drawing results
        /// </summary>
        /// <param name="listOfSettings"></param>
        private void cleanSurfaceDrawingResults(IEnumerable<ISOSNRDrawingSettings> listOfSettings)
        {
            // Keys are copied before removal because the dictionary cannot change while it is
            // being enumerated.
            foreach (var sdrKey in surfaceDrawingResults.Keys.ToList().Where(sdrKey => !listOfSettings.Contains(sdrKey)).ToList())
            {
                surfaceDrawingResults[sdrKey].Dispose();
                surfaceDrawingResults.Remove(sdrKey);
            }
        }

        /// <summary>
        /// Method to initialize the drawing of surfaces
        /// </summary>
        /// <param name="device"></param>
        public void InitializeSurfaceDrawing(Device device)
        {
            // Works on a copy so a change to the settings list during the rebuild does not break
            // the loop.
            var listOfSettings = new List<ISOSNRDrawingSettings>(Settings.DrawingSettingsList);
            foreach (var drawingSettings in listOfSettings)
            {
                if (surfaceDrawingResults.ContainsKey(drawingSettings))
                {
                    // Every listed surface is disposed and rebuilt, unlike UpdateSurfaceDrawing
                    // which only adds missing ones.
                    surfaceDrawingResults[drawingSettings].Dispose();
                    surfaceDrawingResults.Remove(drawingSettings);
                }

                AddSurfaceDrawingResult(drawingSettings, device);
            }

            cleanSurfaceDrawingResults(listOfSettings);
        }

        /// <summary>
        /// Method to update the drawing of surfaces
        /// </summary>
        /// <param name="device"></param>
        public void UpdateSurfaceDrawing(Device device)
        {
            var listOfSettings = new List<ISOSNRDrawingSettings>(Settings.DrawingSettingsList);
            foreach (var drawingSettings in listOfSettings)
            {
                if (!surfaceDrawingResults.ContainsKey(drawingSettings))
                    AddSurfaceDrawingResult(drawingSettings, device);
            }

            cleanSurfaceDrawingResults(listOfSettings);
        }

        /// <summary>
        /// Method to add the surface drawing result for the given settings
        /// </summary>
        /// <param name="drawingSettings">SNR drawing settings</param>
        /// <param name="device">Device to be used to draw</param>
        public void AddSurfaceDrawingResult(ISOSNRDrawingSettings drawingSettings, Device device)
        {
            var sdr = ISOSNRResultsForDrawing.Create(drawingSettings);

            if (sdr == null)
                return;

            // Without intermediate results the entry is stored empty; its first Render returns
            // false and EnsureIsoSurface fills it later.
            if (drawingSettings.DoDraw && IntermediateResults != null)
                sdr.EnsureSurface(device, IntermediateResults);

            // Indexer assignment replaces any entry with the same settings key without throwing on
            // a duplicate.
            surfaceDrawingResults[drawingSettings] = sdr;
        }

        /// <summary>
        /// Drawing method for the SNR
        /// </summary>
        /// <param name="device">the DX device</param>
        /// <param name="world">the parent transformation</param>
        public void Render(Device device, Microsoft.DirectX.Matrix world)
        {
            try
            {
                Microsoft.DirectX.Matrix translation = Microsoft.DirectX.Matrix.Translation(new Microsoft.DirectX.Vector3(sliceDrawingResults.Sensor.Position.X, sliceDrawingResults.Sensor.Position.Y, sliceDrawingResults.Sensor.Position.Z));
                Microsoft.DirectX.Matrix rotateZ = Microsoft.DirectX.Matrix.RotationZ((float)(sliceDrawingResults.Sensor.Orientation.Yaw).Rad);
                // Pitch is negated so a positive pitch tilts the beam up about Y; the world order
                // is pitch, then yaw, then position.
                Microsoft.DirectX.Matrix rotateY = Microsoft.DirectX.Matrix.RotationY((float)(-(sliceDrawingResults.Sensor.Orientation.Pitch).Rad));

                device.Transform.World = rotateY * rotateZ * translation * world;

                if (Settings.EnableClipping)
                {
                    device.ClipPlanes[0].Enabled = true;
                    device.ClipPlanes[1].Enabled = true;
                    // Two opposite Z planes keep only the band between ClipAllBelow and
                    // ClipAllAbove, in the sensor-local frame after rotation.
                    device.ClipPlanes[0].Plane = Microsoft.DirectX.Plane.FromPointNormal(new Microsoft.DirectX.Vector3(0.0f, 0.0f, Settings.ClipAllAbove), new Microsoft.DirectX.Vector3(0.0f, 0.0f, -1.0f));
                    device.ClipPlanes[1].Plane = Microsoft.DirectX.Plane.FromPointNormal(new Microsoft.DirectX.Vector3(0.0f, 0.0f, Settings.ClipAllBelow), new Microsoft.DirectX.Vector3(0.0f, 0.0f, 1.0f));

                    device.RenderState.Clipping = true;
                }
                else
                {
                    device.RenderState.Clipping = false;
                    device.ClipPlanes[0].Enabled = false;
                    device.ClipPlanes[1].Enabled = false;
                }

                // Adds surfaces for new settings and drops removed ones each frame, before
                // iterating, so the key lookups below stay valid.
                UpdateSurfaceDrawing(device);

                // Drawn from the highest SNR threshold down; the array copy guards against
                // EnsureIsoSurface changing the collection.
                foreach (var sdr in surfaceDrawingResults.Keys.OrderByDescending(x => x.DrawSurfaceAtSNR).ToArray())
                    if (sdr.DoDraw)
                        if (!surfaceDrawingResults[sdr].Render(device, Settings.MeshRenderMode))
                            EnsureIsoSurface(device, sdr);
            }
            catch { }
        }

        /// <summary>
        /// Method to Draw the Slice
        /// </summary>
        /// <param name="device">MDXDevice</param>
        /// <param name="world">World matrix</param>
        public void RenderSlice(Device device, Microsoft.DirectX.Matrix world)
        {
            if (!Settings.SliceSettings.DoDraw)
                return;

            try
            {
                // The slice uses the sensor's X and Y only and ignores height and pitch, so it
                // stays flat at Z = 0.
                Microsoft.DirectX.Matrix translation = Microsoft.DirectX.Matrix.Translation(new Microsoft.DirectX.Vector3(sliceDrawingResults.Sensor.Position.X, sliceDrawingResults.Sensor.Position.Y, 0.0f));
                Microsoft.DirectX.Matrix rotateZ = Microsoft.DirectX.Matrix.RotationZ((float)(sliceDrawingResults.Sensor.Orientation.Yaw).Rad);

                device.Transform.World = rotateZ * translation * world;

                if (!(sliceDrawingResults?.Render(device, Settings.MeshRenderMode) ?? false))
                    EnsureSliceSurface(device);
            }
            catch { }
        }

        /// <summary>
        /// Method to ensure the surface at the given value
        /// </summary>
        /// <param name="device"></param>
        /// <param name="drawingSettings"></param>
        private void EnsureIsoSurface(Device device, ISOSNRDrawingSettings drawingSettings)
        {
            if (IntermediateResults != null)
                surfaceDrawingResults[drawingSettings].EnsureSurface(device, IntermediateResults);
        }

        /// <summary>
        /// Method to ensure the shet of surfaces used to draw the slice
        /// </summary>
        /// <param name="device"></param>
        private void EnsureSliceSurface(Device device)
        {
            if (IntermediateResults != null)
                sliceDrawingResults?.EnsureSurface(device, IntermediateResults);
        }
    }
}
