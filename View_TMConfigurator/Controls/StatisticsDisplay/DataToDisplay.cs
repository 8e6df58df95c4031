/*
 * Holds one set of statistics values for display: a four-dimensional object array plus the sensor,
 * bus, frame and timestamp it came from. The long Update fills every field and passes the
 * timestamp to the base class. The short Update replaces only the array and its lane and
 * measuring-line counts. Clone gives each copy its own top-level array, CalculateSize derives a
 * size figure from the array's dimensions, and HasValidData reports whether any item of one class,
 * lane and line is set.
 */
using System;
using System.Collections.Generic;
using SmartFrame.Basic;
using SmartFrame.Generic;

namespace SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay
{
    public class DataToDisplay : TimedTickedObject, ICloneable
    {
        /// <summary>
        /// Shared by all instances; filled on the first read of StatisticItemsStrings and never
        /// cleared.
        /// </summary>
        private static Dictionary<StatisticItems, string> statisticItemsStrings = new Dictionary<StatisticItems, string>();
        public static Dictionary<StatisticItems, string> StatisticItemsStrings
        {
            get
            {
                // Filling only while the dictionary is empty keeps the Add calls from running a
                // second time, which would throw on the repeated keys. The three speed variants
                // share one resource string, and so do the three 85-percentile variants.
                if (statisticItemsStrings.Count == 0)
                {
                    statisticItemsStrings.Add(StatisticItems.Volume, SmartFrameConfigurator.Properties.Resources.stringStatisticItemsVolume);
                    statisticItemsStrings.Add(StatisticItems.Occupancy, SmartFrameConfigurator.Properties.Resources.stringStatisticItemsOccupancy);
                    statisticItemsStrings.Add(StatisticItems.AvgSpeed, SmartFrameConfigurator.Properties.Resources.stringStatisticItemsAvgSpeed);
                    statisticItemsStrings.Add(StatisticItems.AvgSpeedUnitSpeed, SmartFrameConfigurator.Properties.Resources.stringStatisticItemsAvgSpeed);
                    statisticItemsStrings.Add(StatisticItems.AvgSpeedMS, SmartFrameConfigurator.Properties.Resources.stringStatisticItemsAvgSpeed);
                    statisticItemsStrings.Add(StatisticItems.VehiclePresence, SmartFrameConfigurator.Properties.Resources.stringStatisticItemsVehiclePresence);
                    statisticItemsStrings.Add(StatisticItems.Speed85Percentile, SmartFrameConfigurator.Properties.Resources.stringStatisticItemsSpeed85Percentile);
                    statisticItemsStrings.Add(StatisticItems.Speed85PercentileUnitSpeed, SmartFrameConfigurator.Properties.Resources.stringStatisticItemsSpeed85Percentile);
                    statisticItemsStrings.Add(StatisticItems.Speed85PercentileMS, SmartFrameConfigurator.Properties.Resources.stringStatisticItemsSpeed85Percentile);
                    statisticItemsStrings.Add(StatisticItems.Headway, SmartFrameConfigurator.Properties.Resources.stringStatisticItemsHeadway);
                    statisticItemsStrings.Add(StatisticItems.Gap, SmartFrameConfigurator.Properties.Resources.stringStatisticItemsGap);
                    statisticItemsStrings.Add(StatisticItems.WrongDir, SmartFrameConfigurator.Properties.Resources.stringStatisticItemsWrongDir);
                }

                return statisticItemsStrings;
            }
        }

        /// <summary>
        /// Indexed as [class, lane, measuring line, item], the order HasValidData relies on; a null
        /// entry means no value.
        /// </summary>
        public Object[,,,] StatisticsData { get; set; }
        public int NrLanes { get; set; }
        public int NrMeasLines { get; set; }
        /// <summary>
        /// Fixed at 16 and not read from the array, so it can differ from
        /// StatisticsData.GetLength(0).
        /// </summary>
        public int NrClasses {
            get
            {
                return 16;
            }
        }
        /// <summary>
        /// Neither Update sets this, and MemberwiseClone in Clone leaves copies sharing the same
        /// dictionary.
        /// </summary>
        public Dictionary<Int32, Int32> LanesOfZones = new Dictionary<int, int>();
        public int UseKPH { get; set; }
        public uint Seconds { get; set; }
        public uint MicroSeconds { get; set; }
        public int SensorID { get; set; }
        public int BusID { get; set; }
        public int FrameID { get; set; }
        public int countDownValue { get; set; }

        public int SensorKey { get; set; }

        /// <summary>
        /// Formats the countdown as text; for example, countDownValue 5 gives "[-5s]".
        /// </summary>
        public string CountDownValue { 
            get { 
                return "["+"-"+countDownValue.ToString()+"s]"; 
            }
        }

        /// <summary>
        /// Stores the caller's array reference without copying it, so later changes by the caller
        /// show through.
        /// </summary>
        public void Update(Object[,,,] statisticsData, int nrLanes, int nrMeasLines)
        {
                StatisticsData = statisticsData;
                NrLanes = nrLanes;
                NrMeasLines = nrMeasLines;
         }

        /// <summary>
        /// Calls the short Update first, then sets the remaining fields. The seconds and
        /// microseconds are kept as properties and are also passed to the base class through
        /// SetGetDateTime, with 0 as the middle argument.
        /// </summary>
        public void Update(object[,,,] statisticsData, int sensorID, int busID, int frameID, int nrLanes, int nrMeasLines, int useKPH, uint seconds, uint microseconds, int sensorKey)
        { 
            Update(statisticsData, nrLanes, nrMeasLines);
            UseKPH = useKPH;

            Seconds = seconds;
            MicroSeconds = microseconds;
            SensorID = sensorID;
            SensorKey = sensorKey;
            BusID = busID;
            FrameID = frameID;

            this.SetGetDateTime(seconds,0, microseconds);
        }



        #region ICloneable Members

        /// <summary>
        /// Provides a copy of this object with its own statistics array.
        /// </summary>
        /// <returns>A copy of this object.</returns>
        public object Clone()
        {
            // MemberwiseClone shares the array reference, so the array is cloned separately to
            // give the copy its own array. Array.Clone is shallow, so both instances still share
            // the element objects.
            var m = this.MemberwiseClone() as DataToDisplay;
            m.StatisticsData = this.StatisticsData.Clone() as object[,,,];
            Array.Copy(this.StatisticsData, m.StatisticsData, this.StatisticsData.Length);
            return m;
        }
        #endregion

        /// <summary>
        /// Multiplies all four array lengths, then by 12, then adds 44. For example, 16 classes, 2
        /// lanes, 3 lines and 12 items give 1152 cells, and 44 + 1152*12 = 13868.
        /// </summary>
        public int CalculateSize()
        {
            return 44 + StatisticsData.GetLength(0) * StatisticsData.GetLength(1) * StatisticsData.GetLength(2) * StatisticsData.GetLength(3) * 12;
        }

        /// <summary>
        /// Returns true at the first non-null item for the given class, lane and line. An index at
        /// or above its array length returns false. The parameters come in the order class, line,
        /// lane, but the array is indexed class, lane, line.
        /// </summary>
        public bool HasValidData(int iClass, int iML, int iL)
        {
            if(iClass < StatisticsData.GetLength(0) && iML < StatisticsData.GetLength(2) && iL < StatisticsData.GetLength(1))
            {
                for (int i = 0; i < StatisticsData.GetLength(3); i++)
                {
                    if (StatisticsData[iClass, iL, iML, i] != null)
                        return true;
                }
            }
            return false;
        }
    }
}
