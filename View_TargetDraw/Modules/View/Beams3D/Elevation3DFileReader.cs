/*
 * Loads a 3D antenna level table from a text file and interpolates it. ReadPTUFile splits each
 * line on ';' or tab: the first line holds an integer and then the elevation angles, each later
 * line an azimuth angle followed by dB values stored as linear power. GetLevelOf3DElevation finds
 * the grid cell around an azimuth/elevation pair and interpolates bilinearly. The lists are never
 * cleared, so reading a second file into the same instance appends to the first.
 */
namespace SmartFrame.Modules.View.Beams3D
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using SmartFrame.Util;

    public class Elevation3DFileReader
    {
        public List<float> AzimuthAngles
        {
            get
            {
                return azimuthAngles;
            }
        }

        public List<float> ElevationAngles
        {
            get
            {
                return elevationAngles;
            }
        }

        public List<List<double>> Levels
        {
            get
            {
                return levels;
            }
        }

        private List<float> azimuthAngles = new List<float>();
        private List<float> elevationAngles = new List<float>();
        private List<List<double>> levels = new List<List<double>>();

        public Elevation3DFileReader()
        {
        }

        public bool ReadPTUFile(string filename)
        {
            StreamReader fs = null;

            try
            {
                fs = File.OpenText(filename);

                int lineCounter = 0;

                while (!fs.EndOfStream)
                {
                    var l = fs.ReadLine().Split(new[] { ';', '\t' }, StringSplitOptions.RemoveEmptyEntries);

                    if (lineCounter == 0)
                    {
                        // The first cell must parse as an integer or the read fails; its value is
                        // not kept.
                        int.Parse(l[0]);
                        for (int i = 1; i < l.Length; i++)
                        {
                            this.elevationAngles.Add(HMIConverter.getFloat(l[i]));
                        }
                    }
                    else
                    {
                        this.azimuthAngles.Add(HMIConverter.getFloat(l[0]));
                        this.levels.Add(new List<double>());
                        for (int i = 1; i < l.Length; i++)
                        {
                            // dB to linear power, e.g. -3 gives about 0.501 and 10 gives 10.
                            this.levels.Last().Add(Math.Pow(10, HMIConverter.getFloat(l[i]) / 10));
                        }
                    }
                    lineCounter++;

                }

                return true;
            }
            catch (Exception e)
            {
                // Any failure, such as a missing file or a bad number, is rethrown with the file
                // name and only the inner message.
                throw new Exception("Error reading 3D Elevation file " + filename + " Error: " + e.Message);
            }
            finally
            {
                // The reader is closed whether the read succeeded or threw.
                if (fs != null)
                    fs.Close();
            }
        }

        public bool GetLevelOf3DElevation(double azimuth, double elevation, out double level)
        {
            level = 0;
            var az = GetAngleIndex(azimuth, AzimuthAngles);
            var el = GetAngleIndex(elevation, ElevationAngles);

            // Outside the table, including an angle equal to the last grid angle, level stays 0
            // and false is returned.
            if ((az < 0) || (el < 0) || (az >= Levels.Count) || (el >= Levels[0].Count))
            {
                return false;
            }
            else
            {
                // Fractions within the cell: azimuth 2.5 between grid angles 0 and 10 gives 0.25;
                // with fracEl 0.5 the four corner weights are 0.375, 0.125, 0.375 and 0.125.
                var fracAz = (azimuth - AzimuthAngles[az]) / (AzimuthAngles[az + 1] - AzimuthAngles[az]);
                var fracEl = (elevation - ElevationAngles[el]) / (ElevationAngles[el + 1] - ElevationAngles[el]);

                level = (1 - fracAz) * (1 - fracEl) * Levels[az][el] +
                    fracAz * (1 - fracEl) * Levels[az + 1][el] +
                    (1 - fracAz) * fracEl * Levels[az][el + 1] +
                    fracAz * fracEl * Levels[az + 1][el + 1];
            }
            return true;
        }

        /// <summary>
        /// Returns i with angles[i] &lt;= angle &lt; angles[i+1], -1 below the first angle and
        /// Count at or above the last; it assumes ascending angles and throws on an empty list.
        /// </summary>
        private int GetAngleIndex(double angle, List<float> angles)
        {
            if (angle < angles[0])
            {
                return -1;
            }
            for (int i = 0; i < angles.Count - 1; i++)
            {
                if (angle < angles[i + 1])
                {
                    return i;
                }
            }
            return angles.Count;
        }
    }
}
