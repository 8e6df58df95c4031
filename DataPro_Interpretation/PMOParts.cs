namespace SmartFrame.Modules.DataPro.Interpretation
{
    /// <summary>
    ///   Parts of the PMO buffer that can be de/compiled.
    /// </summary>
    public enum PMOParts
    {
        /// <summary>
        ///   Product information section
        /// </summary>
        Productinfo = 0,

        /// <summary>
        ///   Lifetime counter section
        /// </summary>
        Lifetime = 1,

        /// <summary>
        ///   Header section.
        /// </summary>
        Header = 2,

        /// <summary>
        ///   Work section.
        /// </summary>
        Work = 3,

        /// <summary>
        ///   Logger section.
        /// </summary>
        Logger = 4,

        /// <summary>
        ///   Setup section.
        /// </summary>
        Setup = 5,

        /// <summary>
        ///   System section.
        /// </summary>
        System = 6
    }
}
