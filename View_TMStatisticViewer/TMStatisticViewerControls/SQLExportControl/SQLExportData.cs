/*
 * Maps the PCs, Frames and Messages tables for LINQ to SQL. The export control reads these
 * attributes by reflection to build CREATE TABLE and ALTER TABLE ADD statements, and inserts rows
 * through a DataContext. Each Message row points to a Frame, and each Frame points to a PC,
 * through the foreign keys declared by the Association attributes.
 */
using System;
using System.Data.Linq.Mapping;
 

namespace SmartFrame.Modules.View.TMStatisticViewer.TMStatisticViewerControls.SQLExportControl
{
    [Table(Name = "PCs")]
    public class PC
    {
        /// <summary>
        /// Becomes an IDENTITY(1,1) primary key, so the database assigns the value on insert.
        /// </summary>
        [Column(DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, CanBeNull = false)]
        public int PCID { get; set; }

        [Column(DbType="VARCHAR(20)")]
        public string MacAddress { get; set; }
    }

    [Table(Name = "Frames")]
    public class Frame
    {
        [Column(DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, CanBeNull = false)]
        public int FrameID { get; set; }

        [Column(DbType = "INT", CanBeNull = false)]
        public int PCID { get; set; }

        /// <summary>
        /// The table builder emits FOREIGN KEY (Name) REFERENCES PCs(ThisKey), so both values must
        /// name the key column.
        /// </summary>
        [Association(Name = "PCID", ThisKey = "PCID", IsForeignKey = true)]
        public PC PC { get; set; }

        [Column(DbType="TINYINT")]
        public byte UMRRID { get; set; }

        [Column(DbType="TINYINT")]
        public byte BusID {get; set;} = 1;

        [Column(DbType = "DATETIME")]
        public DateTime DateTime { get; set; }

        /// <summary>
        /// For example, seconds 1 and fraction 2147483648 give 10,000,000 plus 5,000,000 ticks,
        /// which is 1.5 s. The offset then adds the tick count from DateTime.MinValue to 1970-01-01
        /// UTC.
        /// </summary>
        public void SetDateTime(uint seconds, uint fraction)
        {
            DateTime = new DateTime(ToTicks(seconds, fraction) + 621355968000000000L, DateTimeKind.Utc);
        }

        private long ToTicks(uint seconds, uint fracture)
        {
            ulong full = seconds * 10000000ul;
            // The cast to long comes before the multiplication, so a full 32-bit fraction times
            // 10^7 still fits.
            long fraction = (long)fracture * 10000000L;
            fraction /= 4294967295L;

            return (long)full + fraction;
        }

    }

    [Table(Name="Messages")]
    public class Message
    {
        [Column(DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, CanBeNull = false)]
        public int MessageID { get; set; }

        [Column(DbType="INT", CanBeNull = false)]
        public int FrameID { get; set; }

        [Column(DbType="TINYINT")]
        public byte MeasLine { get; set; }

        /// <summary>
        /// Holds 255 when the exporter finds no lane for the zone.
        /// </summary>
        [Column(DbType="TINYINT")]
        public byte Lane { get; set; }

        [Column(DbType="TINYINT")]
        public byte Class { get; set; }

        [Column(DbType = "REAL")]
        public float HeadWay { get; set; }

        [Column(DbType="REAL")]
        public float Speed85Perc { get; set; }

        [Column(DbType="REAL")]
        public float SpeedAvg { get; set; }

        [Column(DbType="REAL")]
        public float Gap { get; set; }

        [Column(DbType="INT")]
        public int Volume { get; set; }

        [Column(DbType="REAL")]
        public float Occupancy { get; set; }

        [Column(DbType = "TINYINT")]
        public byte MeasZone { get; set; }

        [Column(DbType = "VARCHAR(40)")]
        public string ZoneName { get; set; }

        [Column(DbType = "TINYINT")]
        public byte SensorClass { get; set; }

        [Association(Name = "FrameID", ThisKey = "FrameID", IsForeignKey = true)]
        public Frame Frame { get; set; }
    }
}
