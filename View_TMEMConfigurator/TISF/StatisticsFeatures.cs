/*
 * Bit flags choosing statistics; members combine by bitwise OR.
 */
using System;
using SmartFrame.Basic;


namespace SmartFrame.Modules.View.TMEMConfigurator.TISF
{
    [Flags]
    public enum StatisticsFeatures:int
    {
        NONE = 0,
        VOLUME = (1 << 0),
        OCCUPANCY = (1 << 2),
        AVG_SPEED = (1 << 1),      
        SPEED85PERCENTILE = (1 << 5),       
        HEADWAY = (1 << 3),
        GAP = (1 << 4),
        /// <summary>
        /// Six distinct single bits summed give 63, which equals their OR.
        /// </summary>
        ALL_FEATURES = VOLUME + OCCUPANCY + AVG_SPEED + SPEED85PERCENTILE + HEADWAY + GAP,
        /// <summary>
        /// Same value, 63, as ALL_FEATURES.
        /// </summary>
        ALL_SM2FEATURES = VOLUME + OCCUPANCY + AVG_SPEED + SPEED85PERCENTILE + HEADWAY + GAP
    }
}
