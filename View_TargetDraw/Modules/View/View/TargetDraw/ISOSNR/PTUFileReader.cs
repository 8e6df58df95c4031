/*
 * Loads angle and level tables from one or more measurement text files and turns them into
 * parallel Angles and Levels arrays. With one file the table is read directly. With several, each
 * table is resampled onto a shared, evenly spaced angle grid by linear interpolation and averaged
 * per grid point. ReadPTUFile returns rows sorted by angle, and the averaging step depends on that
 * order. Angles and Levels stay null until CreatePTUTable has returned true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using SmartFrame.Util;

namespace SmartFrame.Modules.View.View.TargetDraw.ISOSNR
{
    public class PTUFileReader
    {
        /// <summary>
        /// Filled by CreatePTUTable; index i of angles and levels describes the same row.
        /// </summary>
        private float[] angles;
        private float[] levels;
        private List<string> fileList;

        /// <summary>
        /// Number of header lines skipped before the data rows of the "PTU2" format.
        /// </summary>
        private const int FIRSTLINE_PTU_VALUES = 21;
        /// <summary>
        /// Column indices into a semicolon-split "PTU2" row: the angle column, then the four level
        /// columns ReadPTUFile reads.
        /// </summary>
        private const int COL_PTU_ANGLE = 0;
        private const int COL_ANT0_CYCLE0 = 1;
        private const int COL_ANT1_CYCLE0 = 3;
        private const int COL_ANT0_CYCLE1 = 7;
        private const int COL_ANT1_CYCLE1 = 9;

        public float[] Angles
        {
            get { return this.angles; }
        }
        public float[] Levels
        {
            get { return this.levels; }
        }

        public PTUFileReader(List<string> fileList)
        {
            this.fileList = fileList;
        }

        /// <summary>
        /// Returns false without touching Angles or Levels when the list is null or empty;
        /// otherwise it fills both and returns true. The correction is subtracted from every angle,
        /// so a row at 45 with correction 5 gives 40.
        /// </summary>
        public bool CreatePTUTable(float correction)
        {
            if (this.fileList == null || this.fileList.Count < 1)
                return false;
            List<float[]> ptuValues = null;
            if (this.fileList.Count > 1)
            {
                ptuValues = this.AverageFiles(this.fileList);
            }
            else
            {
                ptuValues = this.ReadPTUFile(this.fileList[0]);
            }
            
            this.angles = new float[ptuValues.Count];
            this.levels = new float[ptuValues.Count];
            for (int i = 0; i < ptuValues.Count; i++)
            {
                this.angles[i] = ptuValues[i][0] - correction;
                // Five-value rows hold four linear power values, so their mean is converted back
                // to dB. For example, 10, 10, 20 and 20 dB are 10, 10, 100 and 100 linear, with
                // mean 55, which gives about 17.4 dB. Rows whose length is neither 5 nor 2 leave
                // the level at 0.
                if (ptuValues[i].Length == 5)
                {
                    this.levels[i] = (float)(10.0 * Math.Log10((ptuValues[i][1]+ptuValues[i][2]+ptuValues[i][3]+ptuValues[i][4])/4.0f));
                }
                else if (ptuValues[i].Length == 2)
                {
                    this.levels[i] = ptuValues[i][1];
                }
            }
            return true;
        }

        /// <summary>
        /// Reads every file in list order and hands all tables to CalculateAverage; each result row
        /// has the grid angle in column 0.
        /// </summary>
        private List<float[]> AverageFiles(List<string> fileList)
        {
            List<List<float[]>> ptuFilesContent = new List<List<float[]>>();
            foreach (string file in fileList)
            {
                ptuFilesContent.Add(this.ReadPTUFile(file));
            }

            return this.CalculateAverage(ptuFilesContent);
        }

        /// <summary>
        /// Builds maxCount evenly spaced angles from the smallest to the largest angle in any file,
        /// where maxCount is the row count of the longest file. Example: angles covering 0 to 90
        /// with a longest file of 10 rows give step 10 and the grid 0, 10, ..., 90. Only the first
        /// numberOfValuesToAverage columns are kept, which is the shortest row length across all
        /// files. So mixing five-value and two-value files averages column 1 only.
        /// </summary>
        private List<float[]> CalculateAverage(List<List<float[]>> ptuFilesContent)
        {
            float max = ptuFilesContent.Max(a => a.Max(f => f[0]));
            float min = ptuFilesContent.Min(a => a.Min(f => f[0]));
            int maxCount = ptuFilesContent.Max(a => a.Count);
            int numberOfValuesToAverage = ptuFilesContent.Min(a => a.Min(f => f.Length));
            float step = (max - min) / (maxCount - 1);
            List<float[]> ptuAverage = new List<float[]>();
            // Counts, per grid point, how many files gave an interpolated value there, since files
            // with narrower angle ranges skip points outside them.
            int[] contributions = new int[maxCount];
            for (int i = 0; i < maxCount; i++)
            {
                float[] vals = new float[numberOfValuesToAverage];
                vals[0] = min + (step * i);
                for (int j = 1; j < numberOfValuesToAverage; j++)
                {
                    vals[j] = 0;
                }
                ptuAverage.Add(vals);
            }

            foreach (List<float[]> ptufile in ptuFilesContent)
            {
                int j = 0; //Startpunkt bei diesem Durchgang
                // Grid angles and file rows are both ascending, so j only moves forward through
                // the file from one grid point to the next.
                for (int k = 0; k < ptuAverage.Count; k++)
                {
                    float angle = ptuAverage[k][0];
                    // Grid points past this file's last angle cannot be bracketed, and every later
                    // one is larger still, so the loop stops.
                    if (angle > ptufile.Last()[0])
                        break;
                    // Grid points before this file's first angle get no contribution from it.
                    if (angle < ptufile[0][0])
                        continue;

                    // j moves to the last row whose successor is not below the grid angle; i then
                    // counts forward to the first row not below it, so the grid angle lies between
                    // rows j and j+i.
                    while (ptufile[j][0] < angle && ptufile[j + 1][0] < angle)
                        j++;
                    int i = 1;
                    while (ptufile.Count > (j + i) && ptufile[j + i][0] < angle)
                        i++;
                    if (ptufile.Count > (j + i))
                    {
                        float diff = ptufile[j + i][0] - ptufile[j][0];
                        // Linear interpolation weight. Rows at 10 and 20 with grid angle 12 give
                        // 0.2, so the row at 10 counts 0.8 and the row at 20 counts 0.2. An exact
                        // match on row j+i gives weight 1.
                        float undIdee = (angle - ptufile[j][0]) / diff;  //Anteil am Gesamtunterschied
                        contributions[k]++;
                        for (int l = 1; l < numberOfValuesToAverage; l++)
                        {
                            ptuAverage[k][l] += ((1 - undIdee) * ptufile[j][l] + undIdee * ptufile[j + i][l]);
                        }
                    }
                }
            }
            // Turns the sums into means over the number of files that contributed to each grid angle.
            int idx = 0;
            ptuAverage.ForEach(a =>
                {
                    // Grid points that no file reached keep zeros in every value column.
                    if (contributions[idx] > 0)
                    {
                        for (int i = 1; i < numberOfValuesToAverage; i++)
                            a[i] /= (contributions[idx]);
                    }
                    idx++;
                });

            return ptuAverage;
        }

        /// <summary>
        /// Returns the file's rows sorted ascending by angle. A name containing "PTU2" selects the
        /// semicolon format with five values per row. Any other name is read as angle and level
        /// pairs.
        /// </summary>
        private List<float[]> ReadPTUFile(string filename)
        {

            StreamReader reader = File.OpenText(filename);
            List<float[]> ptuValues = new List<float[]>();

            if (filename.Contains("PTU2"))
            {
                for (int i = 0; i < PTUFileReader.FIRSTLINE_PTU_VALUES; i++)
                {
                    reader.ReadLine();
                }
                while (!reader.EndOfStream)
                {
                    string[] line = reader.ReadLine().Split(new char[] { ';' });
                    float[] val = new float[5];

                    val[PTUFileReader.COL_PTU_ANGLE] = HMIConverter.getFloat(line[PTUFileReader.COL_PTU_ANGLE]);
                    // Levels are stored as linear power, 10^(dB/10), so averaging and the mean in
                    // CreatePTUTable work on power; 20 dB becomes 100.
                    val[1] = (float)(Math.Pow(10, HMIConverter.getFloat(line[PTUFileReader.COL_ANT0_CYCLE0]) / 10));
                    val[2] = (float)(Math.Pow(10, HMIConverter.getFloat(line[PTUFileReader.COL_ANT1_CYCLE0]) / 10));
                    val[3] = (float)(Math.Pow(10, HMIConverter.getFloat(line[PTUFileReader.COL_ANT0_CYCLE1]) / 10));
                    val[4] = (float)(Math.Pow(10, HMIConverter.getFloat(line[PTUFileReader.COL_ANT1_CYCLE1]) / 10));
                    if (ptuValues.Count == 0)
                        ptuValues.Add(val);
                    else
                    {
                        // Insertion scans backwards from the end and puts the new row right after
                        // the last row whose angle is not greater. Rows with equal angles keep
                        // file order, and input that is already ascending is appended at once.
                        for (int i = ptuValues.Count - 1; i >= 0; i--)
                        {
                            if (ptuValues[i][0] > val[0])
                            {
                                if (i == 0)
                                {
                                    ptuValues.Insert(0, val);
                                    break;
                                }
                                else
                                    continue;
                            }
                            else if (i < ptuValues.Count - 1)
                            {
                                ptuValues.Insert(i + 1, val);
                                break;
                            }
                            else
                            {
                                ptuValues.Add(val);
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                using (TextReader tr = File.OpenText(filename))
                {
                    string fileContent = tr.ReadToEnd();
                    // Splits only on CRLF and drops empty lines. Each line is split on semicolons
                    // and spaces, and only lines giving exactly two tokens become rows, so header
                    // lines and other lines are skipped.
                    string[] fileContentLines = fileContent.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < fileContentLines.Length; i++)
                    {
                        float[] val = new float[2];
                        var tmp = fileContentLines[i].Split(new string[] { ";", " " }, StringSplitOptions.RemoveEmptyEntries);
                        if (tmp.Length == 2)
                        {
                            val[0] = HMIConverter.getFloat(tmp[0]);
                            val[1] = HMIConverter.getFloat(tmp[1]);                        
                            if (ptuValues.Count == 0)
                                ptuValues.Add(val);
                            else
                            {
                                // Same backward insertion as in the "PTU2" branch, keeping rows
                                // ascending by angle.
                                for (int j = ptuValues.Count - 1; j >= 0; j--)
                                {
                                    if (ptuValues[j][0] > val[0])
                                    {
                                        if (j == 0)
                                        {
                                            ptuValues.Insert(0, val);
                                            break;
                                        }
                                        else
                                            continue;
                                    }
                                    else if (j < ptuValues.Count - 1)
                                    {
                                        ptuValues.Insert(j + 1, val);
                                        break;
                                    }
                                    else
                                    {
                                        ptuValues.Add(val);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            reader.Close();
            return ptuValues;
        }
    }
}
