/*
 * Enumerations for the target drawing view: display types, how an object's anchor is placed
 * lengthwise and crosswise, and the codes used to filter debug output object classes. Most use
 * ResourceEnumConverter for type conversion; the obsolete sensor beam enum goes through
 * SensorBeamTypesMigrationConverter instead.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using SmartFrame.App.Settings;
using SmartFrame.Basic;

namespace SmartFrame.App.Settings.Module.View
{
    #region SensorBeamTypes
    /// <summary>
    /// Any reference to this enum is flagged as obsolete at build time. Values are implicit,
    /// counting from Unknown = 0, so inserting or reordering members shifts every later value.
    /// </summary>
    [Obsolete]
    [TypeConverter(typeof(SensorBeamTypesMigrationConverter))]
    public enum SensorBeamTypes
    {
        Unknown,
        AntennaType29,
        AntennaType29_13,
        AntennaType30,
        AntennaType30_13,
        AntennaType31,
        AntennaType31_13,
        AntennaType32,
        AntennaType32_13,
        AntennaType29plus,
        AntennaType32plus,
        AntennaType38_20,
        AntennaType38_13,
        AntennaType39_20,
        AntennaType39_13,
        AntennaType40_20,
        AntennaType40_13,
        AntennaTypeTest,
        AntennaBeam1,
        AntennaBeam2,
        AntennaBeam3,
        AntennaBeam4,
        AntennaBeam5,
        AntennaBeam6,
        AntennaBeam7,
        AntennaBeam8,
        AntennaBeam9,
        AntennaBeam10
    }
    #endregion

    #region DisplayTypes
    [TypeConverter(typeof(ResourceEnumConverter))]
    public enum DisplayTypes
    {
        /// <summary>
        /// Implicit values run from Stable = 0 to ECGO_VIEWPORT = 9. The trailing comma after the
        /// last member adds nothing.
        /// </summary>
        Stable,
        Vehicle,
        VehicleBearing,
        LocalSpace,
        DrivingTubeBirdview,
        DrivingTubeRotatingCenter,
        BEV,
        Beam,
        FREE_VIEWPORT,
        ECGO_VIEWPORT,
    }
    #endregion

    #region ObjectAnchorLengthwiseModes
    [TypeConverter(typeof(ResourceEnumConverter))]
    public enum ObjectAnchorLengthwiseModes
    {
        /// <summary>
        /// Explicit numbers keep each mode's value fixed even if the members are reordered.
        /// </summary>
        FRONT=0,
        REAR=1,
        CENTER=2,
        SENSORSIDE=3 
    }
    #endregion

    #region ObjectAnchorCrosswiseModes
    [TypeConverter(typeof(ResourceEnumConverter))]
    public enum ObjectAnchorCrosswiseModes 
    {
        LEFT=0,
        RIGHT=1,
        CENTER=2,
        SENSORSIDE=3 
    }
    #endregion

    #region Output Debug Filters


    /// <summary>
    /// Values are not contiguous: 0x46 to 0x4A form one run, and the rest stand apart, so they
    /// cannot be used as a dense index.
    /// </summary>
    public enum UMRROutputDebugObjectClasses
    {
        TTargets       = 0x37, //55 
        TObjects_conf  = 0x3C, //60
        TObjects_susp  = 0x3D, //61
        TObjects_tent  = 0x3E, //62
        TObj_Undef     = 0x46, //70
        TObj_Ped       = 0x47, //71
        TObj_Bike      = 0x48, //72
        TObj_Car       = 0x49, //73
        TObj_Truck     = 0x4A, //74
        DetExt         = 0x50  //80
    }
    #endregion 

}
