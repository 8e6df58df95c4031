namespace SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay
{
    /// <summary>
    /// Car and SmallCar share 4, and Truck and ShortTruck share 7. Value 5 is skipped because Van
    /// is set to 6.
    /// </summary>
    public enum VehicleClasses
    {
        Undefined,
        Pedestrian,
        Bike,
        Motorbike,
        Car,
        SmallCar = Car,
        Van = 6,
        Truck,
        ShortTruck = Truck,
        LongTruck,
        // Class the TMEM configurator takes out of its triggers.
        staticObjects = 9
    }
}
