using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

/// <summary>
/// Namespace of basic support elements for the SmartFrame concept
/// </summary>
namespace SmartFrame.Basic
{
    /// <summary>
    /// Namespace of all CANSpec related elements of the SmartFrame concept
    /// </summary>
    namespace CANSpec
    {
        /// <summary>
        /// Describes how one CAN message is interpreted. Mode signals (ModsigSignals) decide
        /// whether a frame of data belongs to this mask.
        /// </summary>
        public class MessageInterpretationMask
        {
            public string MessageName;
            public string MessageAliasName;
            public List<ISignalInterpretation> Signals = new List<ISignalInterpretation>();
            public List<ISignalInterpretation> ModsigSignals = new List<ISignalInterpretation>();
            public ObjectType MessageType;
            public List<uint> PossibleIDs;
            public uint SensorNr;   // only needed for InterPretationType.Interpretation_ObstacleList
            public int ID;
            public short ListNbItems { get; set; }
            public short ListDataOffset { get; set; }
            public short ListDataShift { get; set; }
            public int ListItemCounter { get; set; }
            public bool AllowBuffering;
            public int PortID { get; set; }
            public int PortIdx { get; set; } // casted import port idx for control
                                             //indicates messages that are symbolicaly related to different data formats

            //useful for abstracting from underlying physical layer  and for messages interpretation that use a volatile data format
            public DataFormat MessageFormat { get; set; }
            //used for messages interpretation that use a volatile data format
            public DataFormat VolatileFormat { get; set; }
            public bool LastSensorHeaderMessage { get; set; }
            public MessageInterpretationMask HeaderMaskOfSensor { get; set; }

            /// <summary>
            /// With VOLATILE format each mode signal is tried in Intel and then Motorola order.
            /// This sets VolatileFormat on the shared signal interpretations as a side effect, and
            /// whichever format was tried last stays set.
            /// </summary>
            public bool CheckModeSignal(byte[] data)
            {
                var modsigSignalsCounter = ModsigSignals.Count;

                //Check for modesignal
                if (modsigSignalsCounter == 0)
                {
                    return true;
                }

                //Simple case: explicit definition
                if (DataFormat.VOLATILE != MessageFormat)
                {
                    return VerifyModeSignal(data, MessageFormat);
                }

                //Verify modesignals until all signals or conversations are checked
                int match = 0;
                // Each signal may match in a different byte order; any single signal that matches
                // in neither order makes the result false.
                foreach (ISignalInterpretation modSigSignalInterpretation in ModsigSignals)
                {
                    //Try Intel first
                    modSigSignalInterpretation.VolatileFormat = DataFormat.INTEL;
                    if (modSigSignalInterpretation.CheckModeSignal(data))
                    {
                        match += 1;
                    }
                    else
                    {
                        //Try Motorola
                        modSigSignalInterpretation.VolatileFormat = DataFormat.MOTOROLA;
                        if (modSigSignalInterpretation.CheckModeSignal(data))
                        {
                            match += 1;
                        }
                    }

                    //Finished?
                    if (match >= modsigSignalsCounter)
                    {
                        return true;
                    }
                }

                //No data format correct
                return false;
            }

            /// <summary>
            /// True only if every mode signal matches in the given format. An empty list passes
            /// every frame.
            /// </summary>
            public bool VerifyModeSignal(byte[] data, DataFormat format)
            {
                var modsigSignalsCounter = ModsigSignals.Count;

                //Check for modesignal
                if (modsigSignalsCounter == 0)
                {
                    return true;
                }

                //format is explicitly defined
                //all modesignals have to match
                int match = 0;

                foreach (ISignalInterpretation signalInterpretation in ModsigSignals)
                {
                    signalInterpretation.VolatileFormat = format;
                    if (signalInterpretation.CheckModeSignal(data))
                    {
                        match++;

                        //Everything matches lets go
                        if (match == modsigSignalsCounter)
                        {
                            return true;
                        }
                    }

                }
                return false;
            }

            public override string ToString()
            {
                ISignalInterpretation modeSignal = ModsigSignals.Any() ? ModsigSignals[0] : null;
                // Shows -1 when there is no mode signal or no constant; the hex column then reads
                // FFFFFFFF.
                int modeSignalValue = (modeSignal != null) && (modeSignal.ConstantValue != null) ? Convert.ToInt32(modeSignal.ConstantValue) : -1;
                return string.Format("{0} - {1} - ModSig: {2} (0x{3:X})", MessageName, MessageType.ToString(), modeSignalValue, modeSignalValue);
            }

            /// <summary>
            /// Shallow copy: the Signals, ModsigSignals and PossibleIDs lists are shared with
            /// other. Only SensorNr is set apart from the source.
            /// </summary>
            public static MessageInterpretationMask Create(MessageInterpretationMask other, uint forSensor)
            {
                var result = other.MemberwiseClone() as CANSpec.MessageInterpretationMask;

                if (result != null)
                {
                    result.SensorNr = forSensor;
                }

                return result;
            }
        }
    }
}
