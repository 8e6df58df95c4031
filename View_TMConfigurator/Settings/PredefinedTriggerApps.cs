/*
 * Preset trigger applications, numbered in order from Custom at 0; None is 8, so it is not the
 * default value.
 */
namespace SmartFrame.Modules.View.TMConfigurator.Settings
{
    public enum PredefinedTriggerApps
    {
        Custom = 0,
        ETA,
        PresenceDetection,
        SpeedTrigger,
        QueueLengthMeasurement,
        WrongDirection,
        Custom_ETA,
        Custom_WrongDirection,
        // Apps of the TMEM configurator.
        None, CustomExit, CustomWithSpeedFilter, FullCustom, FullDetection_EntrySurveillance, AdvancePresence, Queue, WDETA,
        /// <summary>
        /// Numbering carries on from the line above, so SpeedRestriction is 16 and TripwireAntipole
        /// is 23.
        /// </summary>
        SpeedRestriction, SingleQueueLengthControl, TaggingQueueLengthMeasurement, TaggingWrongDirection, DirectionalTrigger, SBO, PALM_TREE, TripwireAntipole,
    }
}
