/*
 * Downloads a map image for a chosen provider, zoom level and area on a background worker, and
 * saves it as a PNG for four street-map providers or as a JPEG otherwise. worker_DoWork runs the
 * download, encodes the bitmap and writes it under Path, using a name built by fileName. The
 * loader's progress callback feeds the worker's progress and passes cancellation back.
 * worker_RunWorkerCompleted turns the saved path into LoadedFile and sets DialogResult true only
 * when a file was written.
 */
using System;

using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using System.ComponentModel;
using GMap.NET;
using GMap.NET.MapProviders;
using GMap.NET.WindowsPresentation;
using SmartFrame.Basic;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    internal class GMapFileLoader : TaskProcessing
    {
        #region GMapFileLoader
        public GMapFileLoader(Window owner)
        {
            Owner = owner;
            Info = string.Empty;
            Progress.Value = 0.0d;
        }
        public string LoadedFile
        {
            get;
            private set;
        }
        public string TISFName
        {
            get;
            set;
        }
        public string Path
        {
            get;
            set;
        }
        public GMapProvider Provider
        {
            get;
            set;
        }
        public int Zoom
        {
            get;
            set;
        }
        public RectLatLng Area
        {
            get;
            set;
        }
        public Exception Error
        {
            get;
            set;
        }
        protected override void setWindowPosition()
        {
            // Places the dialog at a fixed offset from the owner window's top-left corner.
            Left = Owner.Left + 200.0d;
            Top = Owner.Top + 150.0d;
        }
        protected override void worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Clears the previous result so a failed or cancelled run leaves LoadedFile null.
            LoadedFile = null;
            try
            {
                e.Result = null;
                // Creates the target folder first so File.Create cannot fail on a missing
                // directory.
                Directory.CreateDirectory(FileUtil.GetAbsolutePath(Path));
                var loader = new GMapLoader();
                if (loader != null)
                {
                    try
                    {
                        loader.Progress += Loader_Progress;
                        var bitmap = loader.LoadMap(Provider, Zoom, Area);
                        if (bitmap != null)
                        {
                            var encoder = isMapProvider(Provider) ? (BitmapEncoder)new PngBitmapEncoder() : new JpegBitmapEncoder();
                            encoder.Frames.Add(BitmapFrame.Create(bitmap));
                            // Example: a midpoint of lat 48.1234567 and lng -11.5 at zoom 15 gives
                            // name_provider_15_48123456_-11500000 plus the extension.
                            string fileName = GMapFileLoader.fileName(Provider, Path, TISFName, Zoom, Area.LocationMiddle);
                            using (var stream = File.Create(fileName))
                                encoder.Save(stream);
                            e.Result = fileName;
                        }
                    }
                    finally
                    {
                        // Detaches the handler even when LoadMap throws, so the loader keeps no
                        // reference to this dialog.
                        loader.Progress -= Loader_Progress;
                    }
                }
            }
            catch (Exception exception)
            {
                // The exception is kept for callers, and e.Result stays null, so completion
                // reports failure.
                Error = exception;
            }
        }

        protected override void worker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            LoadedFile = (e.Result is Exception) ? null : e.Result as string;
            DialogResult = !string.IsNullOrEmpty(LoadedFile);
            base.worker_RunWorkerCompleted(sender, e);
        }
        #endregion

        #region Private methods
        private bool Loader_Progress(object sender, GMapLoader.ProgressEventArgs e)
        {
            // Treats Percent as a fraction, so 0.42 is reported as 42.
            worker.ReportProgress((int)(100.0d * e.Percent));
            if (worker.CancellationPending)
            {
                // Returning false passes the pending cancellation back to the loader.
                return false;
            }
            return true;
        }
        private static bool isMapProvider(GMapProvider Provider)
        {
            // Compares by reference against the shared provider instances, not by name.
            return ReferenceEquals(GMapProviders.OpenStreetMap, Provider) || 
                ReferenceEquals(GMapProviders.GoogleMap, Provider) || 
                ReferenceEquals(GMapProviders.BingMap, Provider) || 
                ReferenceEquals(GMapProviders.OviMap, Provider);
        }
        private static string defExtension(GMapProvider Provider)
        {
            return isMapProvider(Provider) ? ".png" : ".jpg";
        }
        public static string fileName(GMapProvider provider, string path, string TISFName, int Zoom, PointLatLng P)
        {
            // The Int64 casts truncate toward zero after scaling degrees by one million, keeping
            // six decimal places in the name.
            return FileUtil.GetAbsolutePath(String.Concat(path, "\\", System.IO.Path.GetFileNameWithoutExtension(TISFName), "_", 
                                    provider.ToString(), "_", Zoom.ToString(), "_", ((Int64)(P.Lat * 1000000d)).ToString(), "_", 
                                    ((Int64)(P.Lng * 1000000d)).ToString(), defExtension(provider)));
        }
        #endregion
    }
}
