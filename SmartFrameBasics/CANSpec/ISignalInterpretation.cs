namespace SmartFrame.Basic.CANSpec
{
    /// <summary>
    /// Interface for objects which can get the value information of a signal, which is coded in a byte array.
    /// </summary>
    public interface ISignalInterpretation
    {
        /// <summary>
        /// Gets or sets the name of the signal.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the alias name of the signal.
        /// </summary>
        string AliasName { get; set; }

        /// <summary>
        /// Gets the DataType.
        /// </summary>
        DataType DataType { get; }

        /// <summary>
        /// Gets the DataUnit.
        /// </summary>
        DataUnit DataUnit { get; }

        /// <summary>
        /// Gets a value indicating whether to use ID bits.
        /// </summary>
        bool UseIDBits { get; }

        /// <summary>
        /// Gets a value indicating whether to use Header bits.
        /// </summary>
        bool UseHeaderBits { get; }

        /// <summary>
        /// Gets or sets the value format (usually generic or native).
        /// </summary>
        DataFormat VolatileFormat { get; set; }

        /// <summary>
        /// Gets the list counter usage type.
        /// </summary>
        /// <remarks>
        /// This is set by <see cref="ChannelInterpretationList"/>. It will only change the position of multi target 
        /// related signal masks.
        /// </remarks>
        ListCounterUsageType ListCounterUsage { get; }

        /// <summary>
        /// Counter value consumed only when building list item names; it is kept apart from
        /// ListItemCounter so that naming does not shift the positions the list counter usage
        /// applies to.
        /// </summary>
        int ForListItemCounterOnly { get; set; }

        /// <summary>
        /// Gets or sets the list item counter.
        /// </summary>
        /// <remarks>
        /// This is used to make a signal name unique within multi target channel signal masks.
        /// </remarks>
        int ListItemCounter { get; set; }

        /// <summary>
        /// Gets the start bit of the signal in byte array. 
        /// </summary>
        int StartBit
        {
            // Bit index into the data array passed to GetSignalValue and CheckModeSignal, not into
            // a single byte.
            get;
        }

        /// <summary>
        /// Gets a value indicating whether the signal has a constant value.
        /// </summary>
        bool IsConstant
        { get; }

        /// <summary>
        /// Gets the constant value of this signal.
        /// </summary>
        object ConstantValue { get; }

        /// <summary>
        /// Scaling terms applied when the raw bits are turned into a value; a Resolution of zero
        /// would collapse every raw value to the same result.
        /// </summary>
        float Offset { get; }
        float Resolution { get; }
        float DataCorrection { get; }

        /// <summary>
        /// Gets a value indicating whether the mode signal exists in the given data.
        /// </summary>
        /// <param name="data">The data to check.</param>
        /// <returns>True, when the moodsignal is existing in the given data.</returns>
        bool CheckModeSignal(byte[] data);

        /// <summary>
        /// Gets a value indicating whether the value calculated value from the signalmask.
        /// </summary>
        /// <param name="data">The data of this signal, the value can be calculated from.</param>
        /// <returns>The calculate signal value.</returns>
        object GetSignalValue(byte[] data);
    }
}
