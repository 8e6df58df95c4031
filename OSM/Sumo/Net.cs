/*
 * Maps the codes in SUMO network XML to named enum members, which XmlSerializer reads and writes
 * through each member's XmlEnum text.
 */
using System.Xml.Serialization;

namespace SmartFrame.OSM.Sumo
{
    public enum NetConnectionState
    {
        /// <summary>
        /// Codes are matched by exact case, so "M" and "m" give different members.
        /// </summary>
        [XmlEnum("-")]
        DeadEnd,

        [XmlEnum("=")]
        Equal,

        [XmlEnum("M")]
        MajorLink,

        [XmlEnum("m")]
        MinorLink,

        [XmlEnum("O")]
        ControllerOff,

        [XmlEnum("o")]
        YellowFlashing,

        [XmlEnum("Y")]
        YellowMajorLink,

        [XmlEnum("y")]
        YellowMinorLink,

        [XmlEnum("R")]
        Red,

        [XmlEnum("G")]
        GreenMajor,

        [XmlEnum("g")]
        GreenMinor
    }

    public enum NetConnectionDirection
    {
        // Straight
        [XmlEnum("s")]
        Straight,

        // Turn
        [XmlEnum("t")]
        Turn,

        // Left - DriveRight
        [XmlEnum("l")]
        Left,

        // Rigth - DriveRigth
        [XmlEnum("r")]
        Rigth,

        [XmlEnum("L")]
        PartiallyLeft,

        /// <summary>
        /// This "R" does not clash with Red's "R", because each enum is mapped on its own.
        /// </summary>
        [XmlEnum("R")]
        PartiallyRight,

        //No direction
        [XmlEnum("invalid")]
        NoDirection


    }
}
