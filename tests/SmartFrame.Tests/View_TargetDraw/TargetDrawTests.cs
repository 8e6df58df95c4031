using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.DirectX;
using SmartFrame.App.Controls;
using SmartFrame.App.Manager;
using SmartFrame.App.Settings.Module;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic;
using SmartFrame.Modules.View.TargetDraw;
using SmartFrame.Modules.View.TargetDraw.BackGroundImage;
using SmartFrame.Modules.View.View.TargetDraw.ISOSNR;
using Xunit;
using SensorBeamTypes = SmartFrame.SensorBeamTypes;

namespace SmartFrame.Tests.View_TargetDraw
{
    /// <summary>
    /// The parts of View_TargetDraw that run here. Its window holds a DriveViewMDXControl, a
    /// DirectXBase whose IDpiScaling returns a WPF Transform, which Mono cannot load: the module
    /// itself cannot be made, so its settings in a desktop, the position code, the ISO-SNR
    /// calculation and the map placement are tested as the view uses them.
    /// </summary>
    [Collection("App")]
    public class TargetDrawTests
    {
        public TargetDrawTests()
        {
            App.Program.IsHeadless = true;
            ErrorManager.IsHeadless = true;
            LogFileManager.IsHeadless = true;
        }

        [Fact]
        public void TheDesktopKeepsTheViewSettings()
        {
            var own = new TargetDrawSettings { GridCellWidth = 25f, ShowPolygons = false, CameraLocation = new Vector3(1, 2, 3) };
            ModuleSettings loaded = DesktopRoundTrip.SaveAndLoad(own);

            // the module manager finds the assembly by name and rebuilds the settings class from it
            Assert.Equal("View_TargetDraw.dll", Path.GetFileName(loaded.AssemblyName.Replace('\\', '/')));
            var restored = new TargetDrawSettings(loaded);
            Assert.Equal(25f, restored.GridCellWidth);
            Assert.False(restored.ShowPolygons);
            Assert.Equal(new[] { 1f, 2f, 3f }, new[] { restored.CameraLocation.X, restored.CameraLocation.Y, restored.CameraLocation.Z });
        }

        /// <summary>
        /// The background image file is chosen in the file dialog of its setting, as the property
        /// grid opens it.
        /// </summary>
        [Fact]
        public void TheBackgroundImageIsChosenInTheFileDialogOfItsSetting()
        {
            string image = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            File.WriteAllBytes(image, new byte[0]);
            var editor = (UITypeEditor)TypeDescriptor.GetProperties(typeof(BackGroundImageSettings))["ImageFile"].GetEditor(typeof(UITypeEditor));

            FileDialogs.TypeAndOpen(image);
            Assert.Equal(image, editor.EditValue(null, null, Path.Combine(Path.GetTempPath(), "old.png")));
            File.Delete(image);
        }

        [Fact]
        public void TargetsTheirTailsAndSpeedFollowTheSensor()
        {
            // a sensor 2 m ahead, 1 m left and 0.5 m up, turned left by 90 degrees: 10 m in front of it
            var sensor = new SensorPosition(2f, 1f, 0.5f, (float)(Math.PI / 2), 0f, 0f, "Front");
            Vector3 seen = sensor.SensorCoord2World(new Vector3(10, 0, 0));
            Assert.Equal(2f, seen.X, 3);
            Assert.Equal(11f, seen.Y, 3);

            // the sensor moves from (2, 1) facing ahead to the origin facing left
            var target = new TargetToDraw { Translation = new Vector3(12, 1, 0), SpeedVector = new Vector3(5, 0, 0) };
            target.PersistanceList.Add(new TargetToDraw.PersistanceListElement { Translation = new Vector3(11, 1, 0) });
            target.Recalc(new Vector3(2, 1, 0), new Vector3(0, 0, 0), YawPitchRoll.CreateDeg(0, 0, 0), YawPitchRoll.CreateDeg(90, 0, 0));

            Assert.Equal(0f, target.Translation.X, 3);
            Assert.Equal(10f, target.Translation.Y, 3);
            Assert.Equal(9f, target.PersistanceList[0].Translation.Y, 3);
            Assert.Equal(0f, target.SpeedVector.X, 3);
            Assert.Equal(5f, target.SpeedVector.Y, 3);
        }

        [Fact]
        public void IsoSnrFromPatternFilesFallsWithRangeAndAngle()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            string azimuth = Path.Combine(dir, "azimuth.txt"), elevation = Path.Combine(dir, "elevation.txt");
            // angle;level lines: 0.5 dB less per degree in azimuth, 1 dB in elevation
            File.WriteAllText(azimuth, string.Join("\r\n", Enumerable.Range(-60, 121).Select(a => a + ";" + (-Math.Abs(a) * 0.5).ToString(System.Globalization.CultureInfo.InvariantCulture))));
            File.WriteAllText(elevation, string.Join("\r\n", Enumerable.Range(-20, 41).Select(a => a + ";" + -Math.Abs(a))));
            var settings = new ISOSNRSettings { CommonCellSize = 10f, NoOfCalculatingCores = 2 };
            settings.PTUFiles[SensorBeamTypes.AntennaType29] = new ISOSNRPTUFiles { AzimuthFiles = { azimuth }, ElevationFiles = { elevation } };

            var progress = new SFProgressBar();
            // the worker's progress and end reports go to the thread pool, not to a message loop
            SynchronizationContext.SetSynchronizationContext(null);
            var calc = new ISOSNRCalc(progress);
            try
            {
                calc.ReadFilesAndCalculateISOSNR(settings, new List<SensorBeamTypes> { SensorBeamTypes.AntennaType29 });
                var clock = Stopwatch.StartNew();
                while (!calc.BeamList.ContainsKey(SensorBeamTypes.AntennaType29) && clock.ElapsedMilliseconds < 3000)
                    Thread.Sleep(20);

                ISOSNRResultsForDrawing beam = calc.BeamList[SensorBeamTypes.AntennaType29].Single();
                ISOSNRIntermediateResults grid = beam.IntermediateResults;
                float at100 = grid.GetVoxelValue(100, 0, 0);
                // two-way: 12 dB less at twice the range; 20 degrees aside 10 dB less
                Assert.InRange(grid.GetVoxelValue(50, 0, 0) - at100, 11.8, 12.3);
                Assert.InRange(at100 - grid.GetVoxelValue(94, 34, 0), 9.5, 10.5);
                Assert.True(beam.NrTriangles > 0);
            }
            finally
            {
                calc.Dispose();
                progress.Dispose();
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// The background map dialog places a point metres north and east of its mid point by adding
        /// them to the mid point's UTM northing and easting (BGImageDialog.GetLatLon). The dialog
        /// holds a DriveViewMDXControl, so whether Mono can load it depends on what ran before; the
        /// UTM conversion it calls (internal to the view) is used here as the dialog uses it.
        /// </summary>
        [Fact]
        public void TheMapIsPlacedInMetresAroundItsMidPoint()
        {
            const double north = 100, east = 50, lat0 = 48.137, lon0 = 11.575;
            Type type = typeof(TargetDrawSettings).Assembly.GetType("SmartFrame.Modules.View.TargetDraw.BackGroundImage.UTM2WGS84Transformation", true);
            object utm = Activator.CreateInstance(type);
            Func<double, double, object[]> toUtm = (lat, lon) =>
            {
                var args = new object[] { 0, 'a', 0.0, 0.0, lat, lon };
                type.GetMethod("LatLonToUtmWGS84").Invoke(utm, args);
                return args;
            };
            object[] mid = toUtm(lat0, lon0);
            var back = new object[] { mid[0], mid[1], (double)mid[2] + east, (double)mid[3] + north, 0.0, 0.0 };
            type.GetMethod("UtmToLatLonWGS84").Invoke(utm, back);
            double movedLat = (double)back[4], movedLon = (double)back[5];

            Assert.Equal(32, (int)mid[0]);
            Assert.InRange(movedLat - lat0, 0.0008, 0.001);
            Assert.InRange(movedLon - lon0, 0.0006, 0.0008);
            // on the ground (spherical earth) the point lies sqrt(100^2 + 50^2) = 111.8 m away, and back
            // in UTM at its offsets, each within a metre: the conversion to UTM adds half a metre
            double dLat = (movedLat - lat0) * Math.PI / 180, dLon = (movedLon - lon0) * Math.PI / 180 * Math.Cos(lat0 * Math.PI / 180);
            Assert.InRange(6371000 * Math.Sqrt(dLat * dLat + dLon * dLon), 110.8, 112.8);
            object[] again = toUtm(movedLat, movedLon);
            Assert.InRange((double)again[3] - (double)mid[3], north - 1, north + 1);
            Assert.InRange((double)again[2] - (double)mid[2], east - 1, east + 1);
        }
    }
}
