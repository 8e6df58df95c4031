namespace SmartFrame.Basic.CANSpec
{
    /// <summary>
    /// Interface for objects which can used as a signal mask by a signal interpretation
    /// </summary>
    /// <seealso cref="ISignalInterpretation" />
    public interface ISignalMask
    {
        /// <summary>
        /// Gets the key of the signal.
        /// </summary>
        string Key { get; }

        /// <summary>
        /// Gets the name of this signal mask..
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the alias signame which will be initialised by the <see cref="Name"/> 
        /// and might be changed e.g. for making it unique of by the UI.
        /// </summary>
        string AliasName { get; }

        /// <summary>
        /// Gets the subtype of the signal mask.
        /// </summary>
        /// <remarks>
        /// E.g. CSD, SDLC or GPS
        /// </remarks>
        CANSpecInterfaceSubType Subtype { get; }

        /// <summary>
        /// Gets the Endian Format of the value of the signal.
        /// </summary>
        DataFormat Endian { get; }
        /// <summary>
        /// Unit of the decoded value; it can differ from the unit implied by the signal name.
        /// </summary>
        DataUnit DataUnit { get; }

        /// <summary>
        /// Gets the mask bytes for the value of this signal.
        /// </summary>
        byte[] ValueMask { get; }

        /// <summary>
        /// Gets the offset of the value within the data.
        /// </summary>
        int ValueOffset { get; }

        /// <summary>
        /// Scaling terms of the mask, applied by GetValue after the masked bits are extracted from
        /// ValueOffset.
        /// </summary>
        float Offset { get; }
        float Resolution { get; }
        float DataCorrection { get; }

        /// <summary>
        /// Gets the value of the mode signal
        /// </summary>
        uint ModsigValue { get; }

        /// <summary>
        /// Gets the mode signal mask.
        /// </summary>
        byte[] ModsigMask { get; }

        /// <summary>
        /// Gets the offset of the mode signal within the data.
        /// </summary>
        int ModsigOffset { get; }

        /// <summary>
        /// True when the data carries the mode signal of this mask, by comparing the bits under
        /// ModsigMask at ModsigOffset with ModsigValue.
        /// </summary>
        bool Matches(byte[] data);

        /// <summary>
        /// Gets the value from the data.
        /// </summary>
        /// <param name="data">The data to get the value from.</param>
        /// <returns>The value of the signal.</returns>
        object GetValue(byte[] data);

        /// <summary>
        /// Gets the value from the data, which can have an different endianess than the mask.
        /// </summary>
        /// <param name="data">The data to get the value from.</param>
        /// <param name="usedFormat">The format to use for getting the value.</param>
        /// <returns>The value of the signal.</returns>
        object GetValue(byte[] data, DataFormat usedFormat);
    }
}
