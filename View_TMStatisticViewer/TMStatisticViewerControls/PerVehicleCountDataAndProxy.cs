/*
 * Holds one per-vehicle count record and turns it into a semicolon-separated text line for export.
 * The constructor copies the raw values and hands Seconds and MilliSecs to the inherited
 * SetGetDateTime, and the Time column later reads the inherited DateTimeString. GetOutputLine asks
 * a caller-supplied predicate, column by column, which values to write. The proxy class is the
 * grid control specialised on PerVehicleCountGridColumns, adding nothing to its base.
 */
using SmartFrame.Basic;
using SmartFrame.Modules.View.TMStatisticViewer.TMStatisticViewerControls;
using SmartFrame.Util;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Windows.Forms;

#pragma warning disable 1591

namespace SmartFrame.Modules.View.TMStatisticViewer.TMStatisticViewerControls
{
    /// <summary>
    /// Count data in a way that can be simply shown in a table
    /// </summary>
    public class PerVehicleCountDataToDisplay : TimedTickedObject
    {
        public int UMRRID;
        public uint MilliSecs;
        public uint Seconds;
        public int ObjectNumber;
        public int ObjectID;
        public int Lane;
        public int mLine;
        public int Class;
        public float Speed;
        public int BusNo;
        public float Heading;
        public int L;
        public int MeasZone;
        public float ObjectLength;
        public int SensorKey;
        /// <summary>
        /// Separator appended after every written value, including the last one on the line.
        /// </summary>
        private const string splitString = "; ";
        /// <summary>
        /// The parameter mL is stored in MeasZone and l in L, while mLine is stored in the field
        /// mLine. The third argument to SetGetDateTime is always 0u here.
        /// </summary>
        public PerVehicleCountDataToDisplay(int UMRRID, int busNo, uint MilliSecs, uint Seconds, int ObjectNumber, int ObjectID, int Lane, int mLine, int Class, float Speed, float Heading, int l, int mL, float oLength, int sensorKey)
        {
            this.UMRRID = UMRRID;
            this.BusNo = busNo;
            this.MilliSecs = MilliSecs;
            this.Seconds = Seconds;
            this.ObjectNumber = ObjectNumber;
            this.ObjectID = ObjectID;
            this.Lane = Lane;
            this.mLine = mLine;
            this.Class = Class;
            this.Speed = Speed;
            this.Heading = Heading;
            ObjectLength = oLength;
            SensorKey = sensorKey;
            this.L = l;
            MeasZone = mL;
            SetGetDateTime(Seconds, MilliSecs, 0u);
        }

        /// <summary>
        /// Gives a fixed 52 bytes (4-byte uint times 13), whatever the field values are.
        /// </summary>
        public int CalculateSize()
        {
            return System.Runtime.InteropServices.Marshal.SizeOf(typeof(uint)) * 13;
        }

        /// <summary>
        /// Columns appear in the order of the checks below, not in enum order. If the predicate
        /// rejects every column, the result is only a newline.
        /// </summary>
        public string GetOutputLine(DoExportDataType ExportData, TMStatisticViewerForm form)
        {
            StringBuilder stringBuilder = new StringBuilder();
            if (ExportData(PerVehicleCountGridColumns.UMRRID))
                stringBuilder.Append(UMRRID.ToString() + splitString);
            if (ExportData(PerVehicleCountGridColumns.BusNo))
                stringBuilder.Append(BusNo.ToString() + splitString);
            if (ExportData(PerVehicleCountGridColumns.MilliSecs))
                stringBuilder.Append(MilliSecs.ToString() + splitString);
            if (ExportData(PerVehicleCountGridColumns.Seconds))
                stringBuilder.Append(Seconds.ToString() + splitString);
            if (ExportData(PerVehicleCountGridColumns.Time))
                stringBuilder.Append(DateTimeString + splitString);
            if (ExportData(PerVehicleCountGridColumns.ObjectNumber))
                stringBuilder.Append(ObjectNumber.ToString() + splitString);
            if (ExportData(PerVehicleCountGridColumns.ObjectID))
                stringBuilder.Append(ObjectID.ToString() + splitString);
            if (ExportData(PerVehicleCountGridColumns.ML))
                stringBuilder.Append(mLine.ToString() + splitString);
            // A negative L gives an empty cell, so -1 is written as just "; ".
            if (ExportData(PerVehicleCountGridColumns.L))
                stringBuilder.Append((L >= 0 ? L.ToString() : "") + splitString);
            // If the form returns a mapping for SensorKey, the mapped virtual class is written.
            // Otherwise the raw Class is used. For example, a null mapping with Class 3 writes "3;
            // ".
            if (ExportData(PerVehicleCountGridColumns.Class))
                stringBuilder.Append((form.getMappingOfSensor(SensorKey)?.VirtualClass(Class) ?? Class).ToString() + splitString);
            if (ExportData(PerVehicleCountGridColumns.Speed))
                stringBuilder.Append(Speed.ToString() + splitString);
            // Speed holds the raw value, and this column writes it through the speed unit
            // converter.
            if (ExportData(PerVehicleCountGridColumns.UnitSpeed))
                stringBuilder.Append(HMIUnitConverter.speedHourConverter.ConvertToString(Speed) + splitString);
            // A NaN heading is written as "?". Otherwise the heading has one decimal, so 12.34
            // becomes "12.3".
            if (ExportData(PerVehicleCountGridColumns.Heading))
                stringBuilder.Append((float.IsNaN(Heading) ? "?" : Heading.ToString("F1")) + splitString);
            if (ExportData(PerVehicleCountGridColumns.MeasZone))
                stringBuilder.Append(MeasZone.ToString() + splitString);
            if (ExportData(PerVehicleCountGridColumns.ObjectLength))
                stringBuilder.Append(HMIUnitConverter.lengthHeightConverter.ConvertToString(ObjectLength) + splitString);
            // Always the raw sensor class, with no mapping applied.
            if (ExportData(PerVehicleCountGridColumns.SensorClass))
                stringBuilder.Append(Class.ToString() + splitString);
            stringBuilder.AppendLine();
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Returns true for each column that GetOutputLine should include.
        /// </summary>
        public delegate bool DoExportDataType(PerVehicleCountGridColumns type);
    }

    public class PerVehicleCountViewControlProxy : TMStatViewGridControl<PerVehicleCountGridColumns>
    {


        public PerVehicleCountViewControlProxy()
            : base()
        {

        }
    }
}
#pragma warning restore 1591
