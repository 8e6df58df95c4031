/*
 * Computes a sensor's antenna levels for the 3D beam view on top of SNRAntennaData. Update reloads
 * the base data, then either loads a 3D elevation table, which GetLevel interpolates, or turns the
 * PTU azimuth and elevation cut files into levelsAz and levelsEl. It runs under a lock on the
 * instance and, in its finally block, raises PropertyChanged named BeamChanged when parameters or
 * levels changed; the drawing wrappers then mark their surfaces dirty.
 */
namespace SmartFrame.Modules.View.Beams3D
{
    using SmartFrame.App.Manager;
    using SmartFrame.App.Settings.Module.Beams3D.Settings;
    using SmartFrame.App.Settings.Module.View;
    using SmartFrame.Modules.View.TargetDraw.BeamVis;
    using System;
    using System.ComponentModel;
    using System.Linq;

    public class SNRIntermediateResults : SNRAntennaData
    {
        /// <summary>
        /// Only its name is used, through nameof, as the event's property name; the value 0 plays
        /// no part.
        /// </summary>
        public const int BeamChanged = 0;

        public event PropertyChangedEventHandler PropertyChanged;

        private Elevation3DFileReader elevation3DFileReader { get; set; }

        /// <summary>
        /// Returns null instead of throwing when the first Update fails.
        /// </summary>
        public static SNRIntermediateResults Create(SmartFrame.SensorBeamTypes type, Beams3DSettings settings)
        {
            try
            {
                SNRIntermediateResults irs = new SNRIntermediateResults();
                irs.Update(type, settings);
                return irs;
            }
            catch
            { }
            return null;
        }

        public void Update(SmartFrame.SensorBeamTypes type, Beams3DSettings settings)
        {
            lock (this)
            {
                // Copies taken before base.Update so the finally block can tell whether anything
                // changed.
                var oldAntennaPars = AntennaPars;
                var oldAz = levelsAz?.ToArray();
                var oldEl = levelsEl?.ToArray();

                try
                {
                    base.Update(type, -1);

                    try
                    {
                        // A failing 3D file read is logged and leaves the reader null, so the PTU
                        // cut path below can run.
                        elevation3DFileReader = settings.Uses3DElevationFile(type) ? getElevation3DFile(type, settings) : null;
                    }
                    catch (Exception e)
                    {
                        elevation3DFileReader = null;
                        LogManager.Log(e.Message);
                    }

                    if (elevation3DFileReader == null && settings.PTUFiles.ContainsKey(type) && settings.PTUFiles[type].AzimuthFiles.Any())
                    {
                        try
                        {
                            // The azimuth cut is required: if it yields no table Update returns
                            // early, though the finally block still runs.
                            if (!calculatePlaneValues(settings.PTUFiles[type], false))
                            {
                                LogManager.Log("Error: " + type.ToString() + " cannot open PTU file for elevation");
                                return;
                            }

                            // Without elevation files, or when they yield no table, a fixed cut
                            // with angles -1, 0, 1 and all levels 0 is used. An exception from
                            // either load is logged below and skips this step.
                            if (!settings.PTUFiles[type].ElevationFiles.Any() || !calculatePlaneValues(settings.PTUFiles[type], true))
                            {
                                calculatePlaneValues(new float[] { -1, 0, 1 }, new float[] { 0, 0, 0 }, true);
                            }
                        }
                        catch (Exception e)
                        {
                            LogManager.Log(e.Message);
                        }
                    }
                }
                finally
                {
                    // Fires when AntennaPars is null, no azimuth levels existed before, the
                    // parameters differ, or either level sequence differs from its snapshot.
                    if (AntennaPars == null || oldAz == null || !AntennaPars.Equals(oldAntennaPars) || !levelsAz.SequenceEqual(oldAz) || !levelsEl.SequenceEqual(oldEl))
                    {
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BeamChanged)));
                    }
                }
            }
        }

        private SNRIntermediateResults()
        {
        }

        /// <summary>
        /// With a 3D table, points outside it give 0, since the reader's false result is ignored
        /// and its out value starts at 0.
        /// </summary>
        public override double GetLevel(double elevation, double azimuth)
        {
            if (elevation3DFileReader == null)
            {
                return base.GetLevel(elevation, azimuth);
            }
            else
            {
                elevation3DFileReader.GetLevelOf3DElevation(azimuth, elevation, out var res);
                return res;
            }
        }

        /// <summary>
        /// The first azimuth file serves as the 3D table; a read error becomes a FormatException
        /// whose message is that file name.
        /// </summary>
        private Elevation3DFileReader getElevation3DFile(SmartFrame.SensorBeamTypes sensorType, Beams3DSettings settings)
        {
            try
            {
                var res = new Elevation3DFileReader();
                if (res.ReadPTUFile(settings.PTUFiles[sensorType].AzimuthFiles[0]))
                {
                    return res;
                }
            }
            catch (Exception e)
            {
                throw new FormatException(settings.PTUFiles[sensorType].AzimuthFiles[0], e);
            }
            return null;
        }

        /// <summary>
        /// The flag picks the file list and matching correction; false means CreatePTUTable built
        /// no table.
        /// </summary>
        private bool calculatePlaneValues(PTUFileSettings settings, bool elevation)
        {
            try
            {
                PTUFileReader ptu = new PTUFileReader(elevation ? settings.ElevationFiles : settings.AzimuthFiles);
                float correction = elevation ? settings.ElevationCorrection : settings.AzimuthCorrection;

                if (ptu.CreatePTUTable(correction))
                {
                    calculatePlaneValues(ptu.Angles, ptu.Levels, elevation);
                    return true;
                }
            }
            catch (Exception e)
            {
                throw new FormatException(settings.AzimuthFiles[0], e);
            }
            return false;
        }

        private void calculatePlaneValues(float[] angles, float[] levels, bool elevation)
        {
            // k is RangeAtSNR squared times 10^(SNRAtRange/20): RangeAtSNR 100 and SNRAtRange 20
            // give 1e8, then 1e10, fourth root 316.2, squared 1e5.
            var r4 = Math.Pow(AntennaPars.RangeAtSNR, 4);
            var k = Math.Pow(Math.Pow(Math.Pow(10, AntennaPars.SNRAtRange * 0.1) * r4, 0.25), 2);
            if (elevation)
            {
                Util.getBeamData(angles, levels, k, out levelsEl);
                return;
            }

            Util.getBeamData(angles, levels, k, out levelsAz);
        }
    }
}
