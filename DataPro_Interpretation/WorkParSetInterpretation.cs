using SmartFrame.App.Manager;
using SmartFrame.Basic.CANSpec;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Timers;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    /// <summary>
    /// Holds the receive state for one pair of identifiers and one CAN channel. Only
    /// RecUDTIndicesList is guarded by a lock; every other field is read and written without
    /// synchronization.
    /// </summary>
    public class WorkParSetInterpretation
    {
        #region Attributes

        /// <summary>
        /// Default message identifier for work parameter sets until SetNewWorkparsetIdentifier
        /// replaces it. A message with any other identifier is dropped unless the
        /// special-identifier or GSS exceptions in ProcessInterpretedCANMessage let it through.
        /// </summary>
        private uint uWorkparsetIdentifier = 0x700;
        /// <summary>
        /// Second accepted identifier. It is admitted only while the mode is Cal32BitMeasData or
        /// bUseAllMsgSpecialWpsIdentifier is set; in the Cal32BitMeasData branch its Modifier 0
        /// message is the header and its Modifier 1 messages are data.
        /// </summary>
        private uint u32SpecialWorkparsetIdentifier = 0x770;
        /// <summary>
        /// CAN channel that every message must carry. The check follows the identifier test, and
        /// the value is copied into each set as it starts.
        /// </summary>
        private int i32WorkparsetCan = 1;
        /// <summary>
        /// Base modifier of the mode-specific UDT messages. The header arrives at this value and
        /// the second header at one above; ACCC uses +1025 to +1029, FreqRangeSet +1040 to +1046,
        /// and each FreqRangeSet2 type uses this base plus its enum value. With the default 10000
        /// the FreqRangeSet header starts at 11040.
        /// </summary>
        private int caliModifierOffset = 10000;
        /// <summary>
        /// True until the first mode header has been handled, which keeps that first header from
        /// publishing a set that was never collected. The header branch sets it true and then false
        /// again around its own work.
        /// </summary>
        private bool bfirstcycle = true;
        /// <summary>
        /// Number of mode-specific data messages announced by the Nof_Obj signal of the latest mode
        /// header. It is compared with receivedMessages when the next header arrives.
        /// </summary>
        private uint expectedMessages = 0;
        /// <summary>
        /// Shared cursor used by most ranges. For the fixed general ranges it holds the modifier
        /// value expected next; for PDI V5, FreqRangeSet2 and the SW config list it holds an index;
        /// for mode-specific sets it counts accepted messages. Any block that resets it also breaks
        /// a set that another block was collecting.
        /// </summary>
        private uint receivedMessages = 0;
        /// <summary>
        /// Separate cursor for the TMIB status range 30000 to 30005. That range overlaps the
        /// Stellaris info range 30000 to 30006, which uses receivedMessages, so the two sets can be
        /// followed at the same time.
        /// </summary>
        private uint uReceivedMsgTmib = 0;
        /// <summary>
        /// When true, the special identifier is accepted in every mode, not only while
        /// Cal32BitMeasData is active.
        /// </summary>
        private bool bUseAllMsgSpecialWpsIdentifier = false;
        /// <summary>
        /// When true, any identifier passes the first filter as long as the current mode is not
        /// Cal32BitMeasData; the CAN channel check still applies.
        /// </summary>
        private bool bEnableGssList = false;
        /// <summary>
        /// Mode header messages expected and received. A complete header is the base message plus
        /// the one at caliModifierOffset + 1, so the expected value is set to 2.
        /// </summary>
        private uint expectedMessagesHeader = 0;
        private uint receivedMessagesHeader = 0;
        /// <summary>
        /// Object number of the last accepted CalErrorReport message. It is set to -1 after the
        /// 10751 start message, so the next accepted number must be 0.
        /// </summary>
        private int iPrevObjNumber = 0;
        /// <summary>
        /// Mode taken from the Parsetnr signal of the latest mode header. It decides which modifier
        /// windows count in the mode-specific branch and which kind of data ProcessParsetMessage
        /// expects.
        /// </summary>
        private UpdateSwitchWPS currentUpdateSwitchWPS = UpdateSwitchWPS.Undefined;

        /// <summary>
        /// General PLL set: five messages with modifiers 13000 to 13004, in order.
        /// </summary>
        private int GeneralPLLModifierStartOffset = 13000;
        private int GeneralPLLModifierEndOffset = 13004;

        /// <summary>
        /// Diagnostic error set: V1 covers 0x23 to 0x28, and version 5 and above extends to 0x2A.
        /// The version read from the data decides which end closes the set.
        /// </summary>
        private int GeneralDiagErrorV1ModifierStartOffset = 0x23;
        private int GeneralDiagErrorV1ModifierEndOffset = 0x28;
        private int GeneralDiagErrorV5ModifierEndOffset = 0x2A;
        /// <summary>
        /// Version of the diagnostic error reception in progress, or -1 when none is running; only
        /// 1 is ever set.
        /// </summary>
        private int i32GeneralDiagErrorRecStartedVersion = -1;

        /// <summary>
        /// Smartcore version tag set: modifiers 260 to 264.
        /// </summary>
        private int GeneralSmartcoreVersionTagModifierStartOffset = 260;
        private int GeneralSmartcoreVersionTagModifierEndOffset = 264;

        /// <summary>
        /// SW version tag set: modifiers 0x33 to 0x36.
        /// </summary>
        private int GeneralSWVersionTagModifierStartOffset = 0x33;
        private int GeneralSWVersionTagModifierEndOffset = 0x36;

        /// <summary>
        /// PDI table variants, each with its own modifier range. V5 is a single modifier whose
        /// messages are told apart by a message-number signal.
        /// </summary>
        private int GeneralPDITableV1ModifierStartOffset = 11000;
        private int GeneralPDITableV1ModifierEndOffset = 11011;
        private int GeneralPDITableV2ModifierStartOffset = 11012;
        private int GeneralPDITableV2ModifierEndOffset = 11023;
        private int GeneralPDITableV3ModifierStartOffset = 11200;
        private int GeneralPDITableV3ModifierEndOffset = 11213;
        private int GeneralPDITableV5ModifierStartOffset = 11215;
        private int GeneralPDITableV5ModifierEndOffset = 11215;
        private int GeneralPDITableV7ModifierStartOffset = 11216;
        private int GeneralPDITableV7ModifierEndOffset = 11247;
        /// <summary>
        /// PDI table version whose reception is running, or -1 when idle. A variant can only start
        /// while this is -1, so messages of another variant are ignored until the running one
        /// finishes or fails.
        /// </summary>
        private int i32GeneralPDITableRecStartedVersion = -1;

        /// <summary>
        /// Modifiers of the additional information set. Messages on either one are handled the same
        /// way, and completion depends only on the message index signal.
        /// </summary>
        private int AdditionalInfosV2Offset = 11401;
        private int AdditionalInfosV3Offset = 11402;


        /// <summary>
        /// Range of the combined value Modifier &lt;&lt; 8 | second signal used by the V3 32-bit
        /// calibration format. For example, Modifier 40 with index 5 gives 10245, inside the range,
        /// and Modifier 40 covers 10240 to 10495. The start value is also compared directly with
        /// the raw Modifier to recognize the V3 header.
        /// </summary>
        private int V3cal32BitWpsStartOffset = 10239;
        private int V3cal32BitWpsEndOffset = 10495;

        /// <summary>
        /// Range of the combined value Modifier &lt;&lt; 8 | object number for CalErrorReport.
        /// Modifier 42 with object numbers 0 to 17 gives 10752 to 10769.
        /// </summary>
        private int CalErrorReportStartOffset = 10752;
        private int CalErrorReportEndOffset = 10769;

        /// <summary>
        /// TMIB status set: modifiers 30000 to 30005, tracked with uReceivedMsgTmib.
        /// </summary>
        private int GeneralTMIBStatusStartOffset = 30000;
        private int GeneralTMIBStatusEndOffset = 30005;

        /// <summary>
        /// Stellaris task status: 30025 is both the header and the end trigger, and 30026 and 30027
        /// carry the two halves of each task entry.
        /// </summary>
        private int GeneralStellarisTaskStatusStartOffset = 30025;
        private int GeneralStellarisTaskStatusEndOffset = 30027;
        /// <summary>
        /// 1 while a task status reception is running, -1 when idle.
        /// </summary>
        private int i32GeneralStellarisTaskStatusRecStartedVersion = -1;

        /// <summary>
        /// Stellaris info set: modifiers 30000 to 30006, sharing its start with the TMIB status
        /// range.
        /// </summary>
        int GeneralStellarisInfoStartOffset = 30000;
        int GeneralStellarisInfoEndOffset = 30006;

        /// <summary>
        /// Stellaris error frequency set: header 30080 plus 16 task messages, 30081 to 30096.
        /// </summary>
        int StellarisErrorFrequencyStartOffset = 30080;
        int StellarisErrorFrequencyEndOffset = 30096;

        /// <summary>
        /// Shorter end for the Stellaris info set, used with the firmware versions listed in
        /// ProcessInterpretedCANMessage, so those sets close after 30005 instead of 30006.
        /// </summary>
        private int DopplerStatusEndOffset = 30005;
        /// <summary>
        /// Single-message Doppler lock detect.
        /// </summary>
        private int DopplerLockDetectOffset = 30800;

        /// <summary>
        /// TSDG status: modifiers 30200 to 30202.
        /// </summary>
        private int TSDGStatusStartOffset = 30200;
        private int TSDGStatusEndOffset = 30202;

        /// <summary>
        /// Gyro data 30300 to 30304, accelerometer data 30310 to 30313 and compass data 30320 to
        /// 30326, each read in order by its own Process method.
        /// </summary>
        private int GyroSensorDataStartOffset = 30300;
        private int GyroSensorDataEndOffset = 30304;

        private int AccSensorDataStartOffset = 30310;
        private int AccSensorDataEndOffset = 30313;

        private int CompassDataStartOffset = 30320;
        private int CompassDataEndOffset = 30326;

        /// <summary>
        /// Set currently being filled. The general ranges keep writing into the same object, while
        /// each mode header replaces it with a new one.
        /// </summary>
        WorkParameterSets workParameterSets = new WorkParameterSets();
        /// <summary>
        /// Clone taken each time a set completes; this is the only result
        /// ProcessInterpretedCANMessage publishes.
        /// </summary>
        WorkParameterSets lastInterpretedwps = new WorkParameterSets();
        /// <summary>
        /// SW config messages in the order they must arrive. receivedMessages indexes this list,
        /// and the range check uses its first and last elements, so the list must stay ascending.
        /// </summary>
        List<int> GeneralSWConfigUDTRecOrderList = new List<int> { 61, 62, 63, 64, 65, 66, 67, 68, 69, 70, 71, 72, 73, 74, 75, 76, 77 };

        /// <summary>
        /// FreqRangeSet2 types whose enum values double as modifier offsets from
        /// caliModifierOffset. Each type uses two modifiers: the offset for header messages and
        /// offset + 1 for data messages.
        /// </summary>
        List<UpdateSwitchWPS> FreqRangeTypesDict = new List<UpdateSwitchWPS>() { UpdateSwitchWPS.FreqRangeSet2_HF_Tx_Ant0 , UpdateSwitchWPS.FreqRangeSet2_HF_Tx_Ant1 , UpdateSwitchWPS.FreqRangeSet2_BASE_Tx_Ant0 , UpdateSwitchWPS.FreqRangeSet2_BASE_Tx_Ant1 };
        #region FreqRangSetMeasurementTmpValues
        /// <summary>
        /// ACCC angle messages counted so far and announced by Nof_Obj; the set completes when the
        /// two are equal.
        /// </summary>
        private int ACCCNrObjectsRead = 0;
        private int ACCCNrObjectsToGet = 0;
        /// <summary>
        /// FreqRangeSet target messages counted so far and announced by Nof_Obj.
        /// </summary>
        private int FreqRangeSetNrObjectsRead = 0;
        private int FreqRangeSetNrObjectsToGet = 0;
        /// <summary>
        /// FreqRangeSet header messages seen, number needed and next header modifier expected.
        /// Target messages are only taken once all three line up.
        /// </summary>
        private int FreqRangeSetNrHeaderObjectsReceived = 0;
        private int FreqRangeSetNrHeaderObjectsToGet = 0;
        private int FreqRangeSetNrHeaderNextModifier = 0;
        /// <summary>
        /// Index sets of FreqRangeSet target messages already received, used to detect a repeat.
        /// Every access goes through lockUDTRecList.
        /// </summary>
        private List<UpdatedUDTIndices> RecUDTIndicesList = new List<UpdatedUDTIndices>();
        private object lockUDTRecList = new object();
        /// <summary>
        /// Indices parsed from the message ProcessParsetMessage handled last; replaced with a new
        /// instance on every call.
        /// </summary>
        private UpdatedUDTIndices tempUDTIndices;
        /// <summary>
        /// Names of signals matched in ProcessParsetMessage and rebuilt in the UnInterprete
        /// methods. The fsr prefixes get the channel number appended, so channel 2 gives
        /// "ai16_amplitude_channel_2".
        /// </summary>
        private const string strUDTIndexModeSingal = "Modsig_u16_udt_index";
        private const string strObjectNumber = "Object_Number";
        private const string fsrAmplitude = "ai16_amplitude_channel_";
        private const string fsrPower = "ai16_power_channel_";
        private const string fsrDiffPhase = "ai16_diffphase_chij_";
        private const string strAngle = "angle";

        #endregion //#region FreqRangSetMeasureumentTmpValues
        #endregion //Attributes

        #region Properties
        /// <summary>
        /// Switches both identifiers and the filter flags. receivedMessages and the header signals
        /// are cleared so that a set half-received under the old identifiers is not finished under
        /// the new ones. The parameter bEnableGssList shadows the field, hence the this qualifier.
        /// </summary>
        internal void SetNewWorkparsetIdentifier(uint uIdentifier, uint uSpecialIdentifier, bool bUseAllWps, bool bEnableGssList)
        {
            uWorkparsetIdentifier = uIdentifier;
            u32SpecialWorkparsetIdentifier = uSpecialIdentifier;
            bUseAllMsgSpecialWpsIdentifier = bUseAllWps;
            this.bEnableGssList = bEnableGssList;
            receivedMessages = 0;
            workParameterSets.HeaderSignalList.Clear();
            workParameterSets.UpdateSwitch = UpdateSwitchWPS.Undefined;
        }
        /// <summary>
        /// Same reset as SetNewWorkparsetIdentifier, for a change of CAN channel.
        /// </summary>
        internal void SetNewWorkparsetCan(int i32Can)
        {
            i32WorkparsetCan = i32Can;
            receivedMessages = 0;
            workParameterSets.HeaderSignalList.Clear();
            workParameterSets.UpdateSwitch = UpdateSwitchWPS.Undefined;
        }
        /// <summary>
        /// The live set under construction; later messages keep changing it, unlike
        /// LastInterpretedwps.
        /// </summary>
        internal WorkParameterSets WorkParameterSets { get { return workParameterSets; } }

        /// <summary>
        /// Snapshot of the last completed set. A caller that sees ProcessInterpretedCANMessage
        /// return true reads the result here.
        /// </summary>
        internal WorkParameterSets LastInterpretedwps { get { return lastInterpretedwps; } }

        #endregion Properties

        #region Functions

        /// <summary>
        /// Restarts FreqRangeSet header tracking: nothing received, and the next expected modifier
        /// is caliModifierOffset + 1040 (11040 by default).
        /// </summary>
        private void ResetFreqRangeSetHeaderRec()
        {
            FreqRangeSetNrHeaderObjectsReceived = 0;
            // The six header modifiers run from this value to 11045, and 11046 follows for the
            // targets.
            FreqRangeSetNrHeaderNextModifier = caliModifierOffset + 1040;
            FreqRangeSetNrHeaderObjectsToGet = 6; // do not set to zero, otherwise there is a timing issue such that e.g. the last message is written as first one 
        }

        /// <summary>
        /// Drops all received FreqRangeSet target indices under the lock, so ProcessParsetMessage
        /// cannot see a half-cleared list.
        /// </summary>
        private void ResetFreqRangeTargetsRec()
        {
            lock (lockUDTRecList)
            {
                FreqRangeSetNrObjectsRead = 0;
                RecUDTIndicesList.Clear();
                FreqRangeSetNrObjectsToGet = FreqRangeSetNrObjectsRead + 1; // do not set to zero, otherwise there is a timing issue such that e.g. the last message is written as first one 
            }
        }

        /// <summary>
        /// Resets ACCC, FreqRangeSet header and target tracking and the shared cursor. The version
        /// markers, uReceivedMsgTmib and the mode header state are left as they are.
        /// </summary>
        public void ResetInterpreter()
        {
            ACCCNrObjectsRead = 0;
            ResetFreqRangeSetHeaderRec();
            ResetFreqRangeTargetsRec();
            receivedMessages = 0;
        }

        /// <summary>
        /// Entry point for every interpreted CAN message. After the identifier and channel filters,
        /// the modifier is tested against each range in turn. A block that finishes a set returns
        /// true at once, while FreqRangeSet2 and the mode header record success in bReturnVal and
        /// let the remaining blocks run. iDataLength is only used by the Doppler lock detect
        /// message. Callers read the finished set from LastInterpretedwps.
        /// </summary>
        internal bool ProcessInterpretedCANMessage(InterpretedCANMessage caliInputData, int iDataLength)
        {
            // Use special workpset identifier for cal eco meas wps received via 32 bit messages or use also if Mode wps is enough
            bool bReceiveSpecialWpsForCal32BitMeasData = caliInputData.Identifier == u32SpecialWorkparsetIdentifier && (currentUpdateSwitchWPS == UpdateSwitchWPS.Cal32BitMeasData || bUseAllMsgSpecialWpsIdentifier == true);
            // GSS mode lets any identifier in, but not while a Cal32BitMeasData set is being
            // received.
            bool bUseGssMeasData = bEnableGssList == true && currentUpdateSwitchWPS != UpdateSwitchWPS.Cal32BitMeasData;

            // New: True => Read only if Identifier == uWorkparsetIdentifier or we are in eco mode. when in eco mode (true) read also special identifier messages
            if (caliInputData.Identifier != uWorkparsetIdentifier && !bReceiveSpecialWpsForCal32BitMeasData && !bUseGssMeasData)
            {
                return false; // always stop if the identifiers does not match
            }

            // The channel test runs after the identifier test, so both must match. Nothing in the
            // state is changed for a rejected message.
            if (caliInputData.can != i32WorkparsetCan)
            {
                return false; // always stop if can is not equal
            }

            // Set by blocks that finish a set without returning, so later blocks still see the
            // same message.
            bool bReturnVal = false;
            // When true at the end, the raw signals of this message are appended to SignalList and
            // receivedMessages is advanced once more.
            bool bProcess = false;


            #region General Wps
            // Pattern shared by most general blocks. The first modifier restarts the set and loads
            // the cursor with that modifier, and each message is read only when the cursor equals
            // its modifier. A gap or a failed read sets the cursor to 0, which matches no modifier
            // in the range, so the rest is ignored until the first modifier comes again. Example:
            // 13000 to 13004 in order leave the cursor at 13005 and publish; 13000 followed by
            // 13002 drops it to 0.
            if (caliInputData.Modifier >= GeneralPLLModifierStartOffset && caliInputData.Modifier <= GeneralPLLModifierEndOffset)
            {
                // The restart also clears the header signals and stamps the set with this
                // message's time.
                if (caliInputData.Modifier == GeneralPLLModifierStartOffset)
                {
                    workParameterSets.i32WorkparsetCan = i32WorkparsetCan;
                    workParameterSets.HeaderSignalList.Clear();
                    workParameterSets.FirstCANMessageTimeStamp = caliInputData.TimeStamp;

                    // The cursor stores the modifier value itself, not a count.
                    receivedMessages = (uint)GeneralPLLModifierStartOffset;
                }
                

                if (receivedMessages == caliInputData.Modifier)
                {
                    // ReadSignalList fails when any non-float signal has no matching field in
                    // GeneralPLL, and that breaks the sequence too.
                    if (ReadSignalList(caliInputData.SignalList, workParameterSets.MeasData.GeneralPLL))
                    {
                        receivedMessages++;
                    }
                    else
                    {
                        receivedMessages = 0;
                    }
                }
                else
                {
                    receivedMessages = 0;
                }

                // End + 1 means every modifier of the range was read in order. The cursor stays at
                // 13005 after publishing, which no PLL modifier matches.
                if (receivedMessages == GeneralPLLModifierEndOffset + 1)
                {
                    workParameterSets.UpdateSwitch = UpdateSwitchWPS.GeneralPLLWorkparset;
                    // Publishes a clone as the result; workParameterSets itself stays in use for
                    // the next messages.
                    lastInterpretedwps = workParameterSets.Clone() as WorkParameterSets;
                    return true;
                }
            }

            // The range reaches up to the V5 end so that version 5 messages are taken, but a
            // reception only starts at the V1 start modifier while no diagnostic reception is
            // running.
            if (caliInputData.Modifier >= GeneralDiagErrorV1ModifierStartOffset && caliInputData.Modifier <= GeneralDiagErrorV5ModifierEndOffset)
            {
                if (caliInputData.Modifier == GeneralDiagErrorV1ModifierStartOffset && i32GeneralDiagErrorRecStartedVersion == -1)
                {
                    workParameterSets.i32WorkparsetCan = i32WorkparsetCan;
                    workParameterSets.HeaderSignalList.Clear();
                    workParameterSets.FirstCANMessageTimeStamp = caliInputData.TimeStamp;

                    receivedMessages = (uint)GeneralDiagErrorV1ModifierStartOffset;
                    i32GeneralDiagErrorRecStartedVersion = 1;
                }

                // Messages in the range are ignored, without touching the cursor, while no
                // reception is running.
                if (i32GeneralDiagErrorRecStartedVersion == 1)
                {
                    if (receivedMessages == caliInputData.Modifier)
                    {
                        if (ReadSignalList(caliInputData.SignalList, workParameterSets.MeasData.GeneralDiagError))
                        {
                            receivedMessages++;
                        }
                        else
                        {
                            receivedMessages = 0;
                            i32GeneralDiagErrorRecStartedVersion = -1;
                        }
                    }
                    else
                    {
                        receivedMessages = 0;
                        i32GeneralDiagErrorRecStartedVersion = -1;
                    }

                    // && binds tighter than ||, so the set closes at cursor 0x29 if the version
                    // read so far is below 5, or at 0x2B for any version. Example: version 3
                    // closes after 0x28, while version 5 goes on through 0x29 and 0x2A.
                    if (receivedMessages == GeneralDiagErrorV1ModifierEndOffset + 1 && GeneralDiagErrorInterpretedparsetClass.GetVersion(workParameterSets.MeasData.GeneralDiagError) < 5 || receivedMessages == GeneralDiagErrorV5ModifierEndOffset + 1)
                    {
                        // Both diagnostic layouts are reported with the V1 switch value.
                        workParameterSets.UpdateSwitch = UpdateSwitchWPS.GeneralDiagErrorV1Workparset;
                        lastInterpretedwps = workParameterSets.Clone() as WorkParameterSets;
                        // Going back to idle lets the next 0x23 start a new reception.
                        i32GeneralDiagErrorRecStartedVersion = -1;
                        return true;
                    }
                }
            }

            // Same ordered-modifier pattern as the PLL set, for modifiers 260 to 264.
            if (caliInputData.Modifier >= GeneralSmartcoreVersionTagModifierStartOffset && caliInputData.Modifier <= GeneralSmartcoreVersionTagModifierEndOffset)
            {
                if (caliInputData.Modifier == GeneralSmartcoreVersionTagModifierStartOffset)
                {
                    workParameterSets.i32WorkparsetCan = i32WorkparsetCan;
                    workParameterSets.HeaderSignalList.Clear();
                    workParameterSets.FirstCANMessageTimeStamp = caliInputData.TimeStamp;

                    receivedMessages = (uint)GeneralSmartcoreVersionTagModifierStartOffset;
                }

                if (receivedMessages == caliInputData.Modifier)
                {
                    if (ReadSignalList(caliInputData.SignalList, workParameterSets.MeasData.SmartcoreVersionTag))
                    {
                        receivedMessages++;
                    }
                    else
                    {
                        receivedMessages = 0;
                    }
                }
                else
                {
                    receivedMessages = 0;
                }

                if (receivedMessages == GeneralSmartcoreVersionTagModifierEndOffset + 1)
                {
                    workParameterSets.UpdateSwitch = UpdateSwitchWPS.SmartCoreVersionTagWorkparset;
                    lastInterpretedwps = workParameterSets.Clone() as WorkParameterSets;
                    return true;
                }
            }


            // PDI V1: the start modifier only begins a reception when no PDI variant is active.
            if (caliInputData.Modifier >= GeneralPDITableV1ModifierStartOffset && caliInputData.Modifier <= GeneralPDITableV1ModifierEndOffset)
            {
                if (caliInputData.Modifier == GeneralPDITableV1ModifierStartOffset && i32GeneralPDITableRecStartedVersion == -1)
                {
                    workParameterSets.i32WorkparsetCan = i32WorkparsetCan;
                    workParameterSets.HeaderSignalList.Clear();
                    workParameterSets.FirstCANMessageTimeStamp = caliInputData.TimeStamp;

                    receivedMessages = (uint)GeneralPDITableV1ModifierStartOffset;
                    i32GeneralPDITableRecStartedVersion = 1;
                    // ReInit is called with the chosen version before any message of the reception
                    // is read into the table.
                    workParameterSets.MeasData.GeneralPDITable.ReInit(i32GeneralPDITableRecStartedVersion);
                }

                // Only the variant recorded in the marker continues. V1 messages arriving while
                // another variant is running fall through untouched.
                if (i32GeneralPDITableRecStartedVersion == 1)
                {
                    if (receivedMessages == caliInputData.Modifier)
                    {
                        if (ReadSignalList(caliInputData.SignalList, workParameterSets.MeasData.GeneralPDITable))
                        {
                            receivedMessages++;
                        }
                        else
                        {
                            receivedMessages = 0;
                            i32GeneralPDITableRecStartedVersion = -1;
                        }
                    }
                    else
                    {
                        receivedMessages = 0;
                        i32GeneralPDITableRecStartedVersion = -1;
                    }

                    // Twelve messages, 11000 to 11011, leave the cursor at 11012 and close the
                    // set. The marker goes back to -1 so any variant can start next.
                    if (receivedMessages == GeneralPDITableV1ModifierEndOffset + 1)
                    {
                        workParameterSets.UpdateSwitch = UpdateSwitchWPS.GeneralPDITableWorkparset;
                        lastInterpretedwps  = workParameterSets.Clone() as WorkParameterSets;
                        i32GeneralPDITableRecStartedVersion = -1;
                        return true;
                    }
                }
            }

            // PDI V3, modifiers 11200 to 11213, with marker 3. The variant ranges do not overlap,
            // so the order of these blocks does not change which one runs.
            if (caliInputData.Modifier >= GeneralPDITableV3ModifierStartOffset && caliInputData.Modifier <= GeneralPDITableV3ModifierEndOffset)
            {
                if (caliInputData.Modifier == GeneralPDITableV3ModifierStartOffset && i32GeneralPDITableRecStartedVersion == -1)
                {
                    workParameterSets.i32WorkparsetCan = i32WorkparsetCan;
                    workParameterSets.HeaderSignalList.Clear();
                    workParameterSets.FirstCANMessageTimeStamp = caliInputData.TimeStamp;

                    receivedMessages = (uint)GeneralPDITableV3ModifierStartOffset;
                    i32GeneralPDITableRecStartedVersion = 3;
                    workParameterSets.MeasData.GeneralPDITable.ReInit(i32GeneralPDITableRecStartedVersion);
                }

                if (i32GeneralPDITableRecStartedVersion == 3)
                {
                    if (receivedMessages == caliInputData.Modifier)
                    {
                        if (ReadSignalList(caliInputData.SignalList, workParameterSets.MeasData.GeneralPDITable))
                        {
                            receivedMessages++;
                        }
                        else
                        {
                            receivedMessages = 0;
                            i32GeneralPDITableRecStartedVersion = -1;
                        }
                    }
                    else
                    {
                        receivedMessages = 0;
                        i32GeneralPDITableRecStartedVersion = -1;
                    }

                    if (receivedMessages == GeneralPDITableV3ModifierEndOffset + 1)
                    {
                        workParameterSets.UpdateSwitch = UpdateSwitchWPS.GeneralPDITableWorkparset;
                        lastInterpretedwps = workParameterSets.Clone() as WorkParameterSets;
                        i32GeneralPDITableRecStartedVersion = -1;
                        return true;
                    }
                }
            }

            // PDI V2, modifiers 11012 to 11023, with the same rules and marker 2.
            if (caliInputData.Modifier >= GeneralPDITableV2ModifierStartOffset && caliInputData.Modifier <= GeneralPDITableV2ModifierEndOffset)
            {
                if (caliInputData.Modifier == GeneralPDITableV2ModifierStartOffset && i32GeneralPDITableRecStartedVersion == -1)
                {
                    workParameterSets.i32WorkparsetCan = i32WorkparsetCan;
                    workParameterSets.HeaderSignalList.Clear();
                    workParameterSets.FirstCANMessageTimeStamp = caliInputData.TimeStamp;

                    receivedMessages = (uint)GeneralPDITableV2ModifierStartOffset;
                    i32GeneralPDITableRecStartedVersion = 2;
                    workParameterSets.MeasData.GeneralPDITable.ReInit(i32GeneralPDITableRecStartedVersion);
                }

                if (i32GeneralPDITableRecStartedVersion == 2)
                {
                    if (receivedMessages == caliInputData.Modifier)
                    {
                        if (ReadSignalList(caliInputData.SignalList, workParameterSets.MeasData.GeneralPDITable))
                        {
                            receivedMessages++;
                        }
                        else
                        {
                            receivedMessages = 0;
                            i32GeneralPDITableRecStartedVersion = -1;
                        }
                    }
                    else
                    {
                        receivedMessages = 0;
                        i32GeneralPDITableRecStartedVersion = -1;
                    }

                    if (receivedMessages == GeneralPDITableV2ModifierEndOffset + 1)
                    {
                        workParameterSets.UpdateSwitch = UpdateSwitchWPS.GeneralPDITableWorkparset;
                        lastInterpretedwps = workParameterSets.Clone() as WorkParameterSets;
                        i32GeneralPDITableRecStartedVersion = -1;
                        return true;
                    }
                }
            }


            // PDI V5 uses one modifier for all its messages. The second signal must have the name
            // shown and hold a boxed int, otherwise the message is ignored here. The message
            // number in that signal replaces the modifier as the ordering key.
            if (caliInputData.Modifier >= GeneralPDITableV5ModifierStartOffset && caliInputData.Modifier <= GeneralPDITableV5ModifierEndOffset && caliInputData.SignalList.Count > 1 && caliInputData.SignalList[1].Name == "Modsig_u16_message_number" && caliInputData.SignalList[1].Value is int)
            {
                int i32MessageNumber = Convert.ToInt32(caliInputData.SignalList[1].Value);

                // Message number 0 starts V5 only when no PDI variant is active.
                if (i32MessageNumber == 0 && i32GeneralPDITableRecStartedVersion == -1)
                {
                    workParameterSets.i32WorkparsetCan = i32WorkparsetCan;
                    workParameterSets.HeaderSignalList.Clear();
                    workParameterSets.FirstCANMessageTimeStamp = caliInputData.TimeStamp;

                    // For V5 the cursor counts message numbers from 0, not modifiers.
                    receivedMessages = 0; 
                    i32GeneralPDITableRecStartedVersion = 5;
                    workParameterSets.MeasData.GeneralPDITable.ReInit(i32GeneralPDITableRecStartedVersion);
                }

                if (i32GeneralPDITableRecStartedVersion == 5)
                {
                    // Message numbers must arrive as 0, 1, 2 and so on, with no gap.
                    if (receivedMessages == i32MessageNumber )
                    {
                        if (ReadSignalList(caliInputData.SignalList, workParameterSets.MeasData.GeneralPDITable))
                        {
                            receivedMessages++;
                        }
                        else
                        {
                            receivedMessages = 0;
                            i32GeneralPDITableRecStartedVersion = -1;
                        }
                    }
                    else
                    {
                        receivedMessages = 0;
                        i32GeneralPDITableRecStartedVersion = -1;
                    }

                    // Message numbers 0 to 23 make 24 messages; the 24th read sets the cursor to
                    // 24 and closes the set.
                    if (receivedMessages == 24)
                    {
                        workParameterSets.UpdateSwitch = UpdateSwitchWPS.GeneralPDITableWorkparset;
                        lastInterpretedwps  = workParameterSets.Clone() as WorkParameterSets;
                        i32GeneralPDITableRecStartedVersion = -1;
                        return true;
                    }
                }
            }

            // PDI V7: 32 messages, 11216 to 11247, with marker 7.
            if (caliInputData.Modifier >= GeneralPDITableV7ModifierStartOffset && caliInputData.Modifier <= GeneralPDITableV7ModifierEndOffset)
            {
                if (caliInputData.Modifier == GeneralPDITableV7ModifierStartOffset && i32GeneralPDITableRecStartedVersion == -1)
                {
                    workParameterSets.i32WorkparsetCan = i32WorkparsetCan;
                    workParameterSets.HeaderSignalList.Clear();
                    workParameterSets.FirstCANMessageTimeStamp = caliInputData.TimeStamp;

                    receivedMessages = (uint)GeneralPDITableV7ModifierStartOffset;
                    i32GeneralPDITableRecStartedVersion = 7;
                    workParameterSets.MeasData.GeneralPDITable.ReInit(i32GeneralPDITableRecStartedVersion);
                }

                if (i32GeneralPDITableRecStartedVersion == 7)
                {
                    if (receivedMessages == caliInputData.Modifier)
                    {
                        if (ReadSignalList(caliInputData.SignalList, workParameterSets.MeasData.GeneralPDITable))
                        {
                            receivedMessages++;
                        }
                        else
                        {
                            receivedMessages = 0;
                            i32GeneralPDITableRecStartedVersion = -1;
                        }
                    }
                    else
                    {
                        receivedMessages = 0;
                        i32GeneralPDITableRecStartedVersion = -1;
                    }

                    if (receivedMessages == GeneralPDITableV7ModifierEndOffset + 1)
                    {
                        workParameterSets.UpdateSwitch = UpdateSwitchWPS.GeneralPDITableWorkparset;
                        lastInterpretedwps = workParameterSets.Clone() as WorkParameterSets;
                        i32GeneralPDITableRecStartedVersion = -1;
                        return true;
                    }
                }
            }

            // TMIB status follows the PLL pattern but with its own cursor, so the Stellaris info
            // block, which sees the same modifiers 30000 to 30005, keeps its own progress in
            // receivedMessages.
            if (caliInputData.Modifier >= GeneralTMIBStatusStartOffset && caliInputData.Modifier <= GeneralTMIBStatusEndOffset)
            {
                if (caliInputData.Modifier == GeneralTMIBStatusStartOffset)
                {
                    workParameterSets.i32WorkparsetCan = i32WorkparsetCan;
                    workParameterSets.HeaderSignalList.Clear();
                    workParameterSets.FirstCANMessageTimeStamp = caliInputData.TimeStamp;

                    uReceivedMsgTmib = (uint)GeneralTMIBStatusStartOffset;
                }

                if (uReceivedMsgTmib == caliInputData.Modifier)
                {
                    if (ProcessTmibStatusMessage(caliInputData))
                    {
                        uReceivedMsgTmib++;
                    }
                    else
                    {
                        uReceivedMsgTmib = 0;
                    }
                }
                else
                {
                    uReceivedMsgTmib = 0;
                }

                // After 30005 is read the cursor is 30006. Unlike most blocks it is then reset to
                // 0, and the method returns before the Stellaris info block sees this message.
                if (uReceivedMsgTmib == GeneralTMIBStatusEndOffset + 1)
                {
                    workParameterSets.UpdateSwitch = UpdateSwitchWPS.GeneralTMIBStatusWorkparset;
                    lastInterpretedwps = workParameterSets.Clone() as WorkParameterSets;
                    uReceivedMsgTmib = 0;
                    return true;
                }
            }

            // Stellaris task status. 30025 opens a reception, or, if one is running with entries,
            // serves as the completion check. 30026 and 30027 alternate, one pair per task.
            if (caliInputData.Modifier >= GeneralStellarisTaskStatusStartOffset && caliInputData.Modifier <= GeneralStellarisTaskStatusEndOffset)
            {
                if (caliInputData.Modifier == GeneralStellarisTaskStatusStartOffset)
                {
                    // A new reception starts when none is running or no task entry has been stored
                    // yet. ReInit clears the previous entries, and the header itself is parsed for
                    // the task count and output version.
                    if (i32GeneralStellarisTaskStatusRecStartedVersion == -1 || workParameterSets.MeasData.GeneralStellarisTaskStatus.Messages.Count == 0)
                    {
                        workParameterSets.i32WorkparsetCan = i32WorkparsetCan;
                        workParameterSets.HeaderSignalList.Clear();
                        workParameterSets.FirstCANMessageTimeStamp = caliInputData.TimeStamp;

                        // Here the cursor is 0 or 1 and selects which of 30026 and 30027 is
                        // expected next.
                        receivedMessages = 0;
                        i32GeneralStellarisTaskStatusRecStartedVersion = 1;

                        workParameterSets.MeasData.GeneralStellarisTaskStatus.ReInit();

                        ProcessStellarisTaskStatusMessage(caliInputData);
                    }
                    else
                    {
                        // UpdateSwitch is set before completion is known, so an incomplete
                        // reception leaves it already changed.
                        workParameterSets.UpdateSwitch = UpdateSwitchWPS.GeneralStellarisTaskStatus;
                        
                        // With a nonzero task count, publishing needs at least that many entries
                        // and BAllMessageCompleteReceived. If either is missing, the reception
                        // keeps running and the method goes on to the later blocks.
                        uint u32Nof_tasks = workParameterSets.MeasData.GeneralStellarisTaskStatus.u32NofTasks;
                        if (u32Nof_tasks > 0)
                        {
                            if (workParameterSets.MeasData.GeneralStellarisTaskStatus.Messages.Count >= (int)u32Nof_tasks)
                            {
                                if (workParameterSets.MeasData.GeneralStellarisTaskStatus.BAllMessageCompleteReceived)
                                {
                                    lastInterpretedwps = workParameterSets.Clone() as WorkParameterSets;
                                    i32GeneralStellarisTaskStatusRecStartedVersion = -1;
                                    return true;
                                }
                            }
                        }
                        else
                        {
                            // With a task count of 0, the reception ends and true is returned even
                            // when BAllMessageCompleteReceived is false; in that case
                            // LastInterpretedwps keeps its previous value.
                            if (workParameterSets.MeasData.GeneralStellarisTaskStatus.BAllMessageCompleteReceived)
                            {
                                lastInterpretedwps = workParameterSets.Clone() as WorkParameterSets;
                            }
                            i32GeneralStellarisTaskStatusRecStartedVersion = -1;
                            return true;
                        }
                    }
                }
                else if (i32GeneralStellarisTaskStatusRecStartedVersion > 0)
                {
                    // The expected modifier is 30026 + cursor. Example: cursor 0 expects 30026,
                    // then 30027, and then the cursor wraps to 0 for the next task.
                    if (GeneralStellarisTaskStatusStartOffset + 1 + receivedMessages == caliInputData.Modifier)
                    {
                        if (ProcessStellarisTaskStatusMessage(caliInputData))
                        {
                            receivedMessages++;

                            if (receivedMessages > 1)
                            {
                                receivedMessages = 0;
                            }
                        }
                        else
                        {
                            // A failed read or a wrong order ends the reception; the next 30025
                            // starts a fresh one.
                            receivedMessages = 0;
                            i32GeneralStellarisTaskStatusRecStartedVersion = -1;
                        }
                    }
                    else
                    {
                        receivedMessages = 0;
                        i32GeneralStellarisTaskStatusRecStartedVersion = -1;
                    }
                }
            }



            // SW version tag, modifiers 0x33 to 0x36, with the same ordered pattern as the PLL
            // set.
            if (caliInputData.Modifier >= GeneralSWVersionTagModifierStartOffset && caliInputData.Modifier <= GeneralSWVersionTagModifierEndOffset)
            {
                if (caliInputData.Modifier == GeneralSWVersionTagModifierStartOffset)
                {
                    workParameterSets.i32WorkparsetCan = i32WorkparsetCan;
                    workParameterSets.HeaderSignalList.Clear();
                    workParameterSets.FirstCANMessageTimeStamp = caliInputData.TimeStamp;

                    receivedMessages = (uint)GeneralSWVersionTagModifierStartOffset;
                }

                if (receivedMessages == caliInputData.Modifier)
                {
                    if (ReadSignalList(caliInputData.SignalList, workParameterSets.MeasData.GeneralSWVersionTag))
                    {
                        receivedMessages++;
                    }
                    else
                    {
                        receivedMessages = 0;
                    }
                }
                else
                {
                    receivedMessages = 0;
                }

                if (receivedMessages == GeneralSWVersionTagModifierEndOffset + 1)
                {
                    workParameterSets.UpdateSwitch = UpdateSwitchWPS.GeneralSWVersionTagWorkparset;
                    lastInterpretedwps = workParameterSets.Clone() as WorkParameterSets;
                    return true;
                }
            }



            // SW config: modifiers 61 to 77 taken in the order of GeneralSWConfigUDTRecOrderList,
            // with the cursor as an index into that list.
            if (caliInputData.Modifier >= GeneralSWConfigUDTRecOrderList[0] && caliInputData.Modifier <= GeneralSWConfigUDTRecOrderList[GeneralSWConfigUDTRecOrderList.Count - 1])
            {
                if (caliInputData.Modifier == GeneralSWConfigUDTRecOrderList[0])
                {
                    workParameterSets.i32WorkparsetCan = i32WorkparsetCan;
                    workParameterSets.HeaderSignalList.Clear();
                    workParameterSets.FirstCANMessageTimeStamp = caliInputData.TimeStamp;

                    // The first list element restarts at index 0.
                    receivedMessages = 0;
                }

                // The bound check keeps the list lookup in range once the cursor has reached the
                // list length. Example: after 61 the index is 1, and only 62 is accepted next.
                if (receivedMessages < GeneralSWConfigUDTRecOrderList.Count && GeneralSWConfigUDTRecOrderList[(int)receivedMessages] == caliInputData.Modifier)
                {
                    if (ReadSignalList(caliInputData.SignalList, workParameterSets.MeasData.GeneralSWConfig))
                    {
                        receivedMessages++;
                    }
                    else
                    {
                        receivedMessages = 0;
                    }
                }
                else
                {
                    receivedMessages = 0;
                }

                // Index 17 means all 17 messages were read. The cursor is reset so that a later 61
                // starts cleanly.
                if (receivedMessages >= GeneralSWConfigUDTRecOrderList.Count)
                {
                    workParameterSets.UpdateSwitch = UpdateSwitchWPS.GeneralSWConfigWorkparset;
                    lastInterpretedwps = workParameterSets.Clone() as WorkParameterSets;
                    receivedMessages = 0;
                    return true;
                }
            }


            // Stellaris info shares 30000 to 30005 with the TMIB block, which runs first on the
            // same message; this block keeps its own progress in receivedMessages.
            if (caliInputData.Modifier >= GeneralStellarisInfoStartOffset && caliInputData.Modifier <= GeneralStellarisInfoEndOffset)
            {
                if (caliInputData.Modifier == GeneralStellarisInfoStartOffset)
                {
                    workParameterSets.i32WorkparsetCan = i32WorkparsetCan;
                    workParameterSets.HeaderSignalList.Clear();
                    workParameterSets.FirstCANMessageTimeStamp = caliInputData.TimeStamp;

                    receivedMessages = (uint)GeneralStellarisInfoStartOffset;
                }

                if (receivedMessages == caliInputData.Modifier)
                {
                    if (ProcessStellarisMessage(caliInputData))
                    {
                        receivedMessages++;
                    }
                    else
                    {
                        receivedMessages = 0;
                    }
                }
                else
                {
                    receivedMessages = 0;
                }

                // Firmware versions 1.0, 1.1, 2.0, 2.1 and any 10.x close the set after 30005,
                // when the cursor equals DopplerStatusEndOffset + 1 (30006). Other versions also
                // need 30006, which takes the cursor to 30007. The version is read from message
                // 30004, so it is known before 30005 arrives. The comparisons are exact equality
                // with those float literals.
                if (workParameterSets.MeasData.StellarisTag.Firmwareversion == 1.0f || workParameterSets.MeasData.StellarisTag.Firmwareversion == 1.1f || workParameterSets.MeasData.StellarisTag.Firmwareversion == 2.0f || workParameterSets.MeasData.StellarisTag.Firmwareversion == 2.1f || Math.Floor(workParameterSets.MeasData.StellarisTag.Firmwareversion) == 10)
                {
                    if (receivedMessages == DopplerStatusEndOffset + 1)
                    {
                        workParameterSets.UpdateSwitch = UpdateSwitchWPS.GeneralStellarisTag;
                        lastInterpretedwps = workParameterSets.Clone() as WorkParameterSets;
                        return true;
                    }
                }

                if (receivedMessages == GeneralStellarisInfoEndOffset + 1)
                {
                    workParameterSets.UpdateSwitch = UpdateSwitchWPS.GeneralStellarisTag;
                    lastInterpretedwps = workParameterSets.Clone() as WorkParameterSets;
                    return true;
                }
            }


            // Error frequency: header 30080 followed by 30081 to 30096, each task message carrying
            // one task number and two error entries.
            if (caliInputData.Modifier >= StellarisErrorFrequencyStartOffset && caliInputData.Modifier <= StellarisErrorFrequencyEndOffset)
            {
                if (caliInputData.Modifier == StellarisErrorFrequencyStartOffset)
                {
                    workParameterSets.i32WorkparsetCan = i32WorkparsetCan;
                    workParameterSets.HeaderSignalList.Clear();
                    workParameterSets.FirstCANMessageTimeStamp = caliInputData.TimeStamp;

                    receivedMessages = (uint)StellarisErrorFrequencyStartOffset;
                }

                if (receivedMessages == caliInputData.Modifier)
                {
                    if (ProcessStellarisErrorFrequency(caliInputData))
                    {
                        receivedMessages++;
                    }
                    else
                    {
                        receivedMessages = 0;
                    }
                }
                else
                {
                    receivedMessages = 0;
                }

                // After 30096 the set is published only if StellarisErrorFrequency reports all
                // tasks complete. Otherwise the cursor goes back to 30081, so a further run of
                // task messages without a new header keeps filling the same object, and false is
                // returned.
                if (receivedMessages == StellarisErrorFrequencyEndOffset + 1)
                {
                    if (workParameterSets.MeasData.StellarisErrorFrequency.bTasksComplete)
                    {
                        workParameterSets.UpdateSwitch = UpdateSwitchWPS.StellarisErrorFrequency;
                        lastInterpretedwps = workParameterSets.Clone() as WorkParameterSets;
                        return true;
                    }
                    else
                    {
                        receivedMessages = (uint)(StellarisErrorFrequencyStartOffset + 1);
                        return false;
                    }
                }
            }


            // Additional information sets. A shared cursor of 0 marks the first message and
            // restarts the set metadata; ProcessAdditionalWorkparset follows the message index
            // itself and reports when the last index arrives.
            if (caliInputData.Modifier == AdditionalInfosV2Offset || caliInputData.Modifier == AdditionalInfosV3Offset)
            {
                if (receivedMessages == 0)
                {
                    workParameterSets.i32WorkparsetCan = i32WorkparsetCan;
                    workParameterSets.HeaderSignalList.Clear();
                    workParameterSets.FirstCANMessageTimeStamp = caliInputData.TimeStamp;
                }


                if (ProcessAdditionalWorkparset(caliInputData))
                {
                    workParameterSets.UpdateSwitch = UpdateSwitchWPS.AdditionalWps;
                    lastInterpretedwps = workParameterSets.Clone() as WorkParameterSets;
                    // Setting the cursor back to 0 makes the next message of this kind restart the
                    // metadata.
                    receivedMessages = 0;
                    return true;
                }
            }

            // TSDG status, modifiers 30200 to 30202, in order.
            if (caliInputData.Modifier >= TSDGStatusStartOffset && caliInputData.Modifier <= TSDGStatusEndOffset)
            {
                if (caliInputData.Modifier == TSDGStatusStartOffset)
                {
                    workParameterSets.i32WorkparsetCan = i32WorkparsetCan;
                    workParameterSets.HeaderSignalList.Clear();
                    workParameterSets.FirstCANMessageTimeStamp = caliInputData.TimeStamp;

                    receivedMessages = (uint)TSDGStatusStartOffset;
                }

                if (receivedMessages == caliInputData.Modifier)
                {
                    if (ProcessTSDGStatus(caliInputData))
                    {
                        receivedMessages++;
                    }
                    else
                    {
                        receivedMessages = 0;
                    }
                }
                else
                {
                    receivedMessages = 0;
                }

                if (receivedMessages == TSDGStatusEndOffset + 1)
                {
                    workParameterSets.UpdateSwitch = UpdateSwitchWPS.TSDGStatusWorkparset;
                    lastInterpretedwps = workParameterSets.Clone() as WorkParameterSets;
                    return true;
                }
            }


            // Doppler lock detect is a single message. It is published only if the data length is
            // above 2 and both the up and down signals are present; a new DopplerLockDetectClass
            // then replaces the old one.
            if (caliInputData.Modifier == DopplerLockDetectOffset)
            {
                // The header is cleared and the time stamp set even when the message turns out
                // unusable.
                workParameterSets.i32WorkparsetCan = i32WorkparsetCan;
                workParameterSets.HeaderSignalList.Clear();
                workParameterSets.FirstCANMessageTimeStamp = caliInputData.TimeStamp;

                if (iDataLength > 2)
                {
                    int i32LockDetectUp = 0;
                    int i32LockDetectDown = 0;

                    int i32NrFoundSignals = 0;

                    foreach (Signal s in caliInputData.SignalList)
                    {
                        if (s.Name == "Lock_Detect_Up")
                        {
                            i32LockDetectUp = Convert.ToInt32(s.Value);

                            i32NrFoundSignals++;
                        }
                        if (s.Name == "Lock_Detect_Down")
                        {
                            i32LockDetectDown = Convert.ToInt32(s.Value);

                            i32NrFoundSignals++;
                        }
                    }

                    // Each name is counted every time it appears, so a repeated up signal with no
                    // down signal also reaches 2.
                    if (i32NrFoundSignals == 2)
                    {
                        DopplerLockDetectClass cDopplerLockDetect = new DopplerLockDetectClass();
                        cDopplerLockDetect.i32LockDetectUp = i32LockDetectUp;
                        cDopplerLockDetect.i32LockDetectDown = i32LockDetectDown;

                        workParameterSets.MeasData.DopplerLockDetect = cDopplerLockDetect;

                        workParameterSets.UpdateSwitch = UpdateSwitchWPS.DopplerLockDetect;
                        lastInterpretedwps = workParameterSets.Clone() as WorkParameterSets;
                        return true;
                    }
                }
            }

            // Gyro data, modifiers 30300 to 30304, same ordered pattern; ProcessGyroSensorData
            // reads each message.
            if (caliInputData.Modifier >= GyroSensorDataStartOffset && caliInputData.Modifier <= GyroSensorDataEndOffset)
            {
                if (caliInputData.Modifier == GyroSensorDataStartOffset)
                {
                    workParameterSets.i32WorkparsetCan = i32WorkparsetCan;
                    workParameterSets.HeaderSignalList.Clear();
                    workParameterSets.FirstCANMessageTimeStamp = caliInputData.TimeStamp;

                    receivedMessages = (uint)GyroSensorDataStartOffset;
                }

                if (receivedMessages == caliInputData.Modifier)
                {
                    if (ProcessGyroSensorData(caliInputData))
                    {
                        receivedMessages++;
                    }
                    else
                    {
                        receivedMessages = 0;
                    }
                }
                else
                {
                    receivedMessages = 0;
                }

                if (receivedMessages == GyroSensorDataEndOffset + 1)
                {
                    workParameterSets.UpdateSwitch = UpdateSwitchWPS.GyroSensorData;
                    lastInterpretedwps = workParameterSets.Clone() as WorkParameterSets;
                    return true;
                }
            }

            // Accelerometer data, modifiers 30310 to 30313, same ordered pattern.
            if (caliInputData.Modifier >= AccSensorDataStartOffset && caliInputData.Modifier <= AccSensorDataEndOffset)
            {
                if (caliInputData.Modifier == AccSensorDataStartOffset)
                {
                    workParameterSets.i32WorkparsetCan = i32WorkparsetCan;
                    workParameterSets.HeaderSignalList.Clear();
                    workParameterSets.FirstCANMessageTimeStamp = caliInputData.TimeStamp;

                    receivedMessages = (uint)AccSensorDataStartOffset;
                }

                if (receivedMessages == caliInputData.Modifier)
                {
                    if (ProcessAccSensorData(caliInputData))
                    {
                        receivedMessages++;
                    }
                    else
                    {
                        receivedMessages = 0;
                    }
                }
                else
                {
                    receivedMessages = 0;
                }

                if (receivedMessages == AccSensorDataEndOffset + 1)
                {
                    workParameterSets.UpdateSwitch = UpdateSwitchWPS.AccSensorData;
                    lastInterpretedwps = workParameterSets.Clone() as WorkParameterSets;
                    return true;
                }
            }

            // Compass data, modifiers 30320 to 30326, same ordered pattern.
            if (caliInputData.Modifier >= CompassDataStartOffset && caliInputData.Modifier <= CompassDataEndOffset)
            {
                if (caliInputData.Modifier == CompassDataStartOffset)
                {
                    workParameterSets.i32WorkparsetCan = i32WorkparsetCan;
                    workParameterSets.HeaderSignalList.Clear();
                    workParameterSets.FirstCANMessageTimeStamp = caliInputData.TimeStamp;

                    receivedMessages = (uint)CompassDataStartOffset;
                }

                if (receivedMessages == caliInputData.Modifier)
                {
                    if (ProcessCompassSensorData(caliInputData))
                    {
                        receivedMessages++;
                    }
                    else
                    {
                        receivedMessages = 0;
                    }
                }
                else
                {
                    receivedMessages = 0;
                }

                if (receivedMessages == CompassDataEndOffset + 1)
                {
                    workParameterSets.UpdateSwitch = UpdateSwitchWPS.CompassData;
                    lastInterpretedwps = workParameterSets.Clone() as WorkParameterSets;
                    return true;
                }
            }
            #endregion //#region General Wps

            #region FreqRangeSet Udt Wps: New UDT for changing FreqRangeSets are interpreted here
            // FreqRangeSet. With the default base, 11040 to 11045 are six header messages read
            // into FreqRangeSet by field name. 11046 carries one target value per message,
            // repeated until Nof_Obj of them have been counted.
            if ((caliInputData.Modifier >= (caliModifierOffset + 1040) && caliInputData.Modifier <= (caliModifierOffset + 1040 + 6)))
            {
                // Only the channel and the header list are reset for every FreqRangeSet message;
                // the time stamp comes from the message that carries Nof_Obj.
                workParameterSets.i32WorkparsetCan = i32WorkparsetCan;
                workParameterSets.HeaderSignalList.Clear();

                // A target message is processed only once the header cursor stands at 11046 and
                // exactly six header messages were counted. Short-circuit evaluation keeps
                // ProcessParsetMessage from being called otherwise, and it returns true on the
                // message that completes all targets.
                if (caliInputData.Modifier == (caliModifierOffset + 1040 + 6))
                {
                    if (caliModifierOffset + 1040 + 6 == FreqRangeSetNrHeaderNextModifier && FreqRangeSetNrHeaderObjectsReceived == FreqRangeSetNrHeaderObjectsToGet && ProcessParsetMessage(caliInputData.SignalList) == true)
                    {
                        lastInterpretedwps = workParameterSets.Clone() as WorkParameterSets;
                        return true;
                    }
                }
                else
                {
                    // 11040 resets header tracking before the count below, so it counts as the
                    // first of six.
                    if (caliInputData.Modifier == (caliModifierOffset + 1040 ))
                    {
                        ResetFreqRangeSetHeaderRec(); // this starts the complete dump !
                    }

                    // Every header message is counted even when out of order, while the next
                    // expected modifier only moves on an exact match. A lost or repeated header
                    // leaves the two out of step and blocks the targets until 11040 starts again.
                    // Example: 11040 to 11045 in order give a count of 6 with 11046 expected.
                    FreqRangeSetNrHeaderObjectsReceived++;

                    if (FreqRangeSetNrHeaderNextModifier == caliInputData.Modifier)
                    {
                        FreqRangeSetNrHeaderNextModifier++;

                        // A failed read still advances the expected modifier; only a Nof_Obj found
                        // in a successfully read header message resets the targets.
                        if (ReadSignalList(caliInputData.SignalList, workParameterSets.MeasData.FreqRangeSet))
                        {
                            foreach (Signal s in caliInputData.SignalList)
                            {
                                if (s.Name == "Nof_Obj")
                                {
                                    ResetFreqRangeTargetsRec();

                                    // The announced count becomes the target total and presizes
                                    // the index list.
                                    FreqRangeSetNrObjectsToGet = Convert.ToInt32(s.Value);
                                    lock (lockUDTRecList)
                                    {
                                        RecUDTIndicesList.Capacity = FreqRangeSetNrObjectsToGet;
                                    }

                                    // write time stamp in first FreqRangSet modifier
                                    workParameterSets.FirstCANMessageTimeStamp = caliInputData.TimeStamp;
                                }
                            }
                        }
                    }

                }
            }
            #endregion // #region FreqRangeSet Udt Wps New UDT for changing FreqRangeSets 

            #region FreqRangeSet2 Udt Wps: New UDT for changing FreqRangeSets are interpreted here
            // FreqRangeSet2. For each type, header messages (message index 0 to 4) come first,
            // with the shared cursor as index; data messages follow on the second modifier once
            // the cursor has reached 5. Every type in the list is tested against the same message.
            foreach (UpdateSwitchWPS update in  FreqRangeTypesDict)
            {
                // Example: a type whose enum value is N listens on caliModifierOffset + N and
                // caliModifierOffset + N + 1.
                int i32Offset = (int)update;

                if ((caliInputData.Modifier >= (caliModifierOffset + i32Offset) && caliInputData.Modifier <= (caliModifierOffset + i32Offset + 1)))
                {
                    int i32NrRawFreqPoints = 1; // Always 1 for Tx only FreqRangeSets

                    workParameterSets.i32WorkparsetCan = i32WorkparsetCan;
                    workParameterSets.HeaderSignalList.Clear();

                    // Data messages count only after all five header messages. Before that they
                    // fall to the header branch, where a missing message index resets the cursor.
                    if (caliInputData.Modifier == (caliModifierOffset + i32Offset + 1) && receivedMessages == 5)
                    {
                        // Data are taken only when SetExpectedTargetsSignal returns true. Each
                        // data message becomes one SingleDataInfoClass entry, and an entry that is
                        // not fully read is dropped without resetting anything.
                        if (workParameterSets.MeasData.FreqRangeSet2.SetExpectedTargetsSignal())
                        {
                            FreqRangeSetData2.SingleDataInfoClass cMeasData = new FreqRangeSetData2.SingleDataInfoClass(i32NrRawFreqPoints);

                            if (ReadSignalList(caliInputData.SignalList, cMeasData) && cMeasData.CheckAllFound())
                            {
                                workParameterSets.MeasData.FreqRangeSet2.MeasValueList.Add(cMeasData);
                            }

                            // The set is complete when the entry count equals the expected target
                            // count and every entry passes CheckAllFound. A failed final check
                            // clears the data with ReInit so that a new run can start.
                            bool bAllRecFound = workParameterSets.MeasData.FreqRangeSet2.i32NrTargetsExpected == workParameterSets.MeasData.FreqRangeSet2.MeasValueList.Count;

                            if (bAllRecFound)
                            {
                                bAllRecFound = workParameterSets.MeasData.FreqRangeSet2.CheckAllFound();

                                if (!bAllRecFound)
                                {
                                    workParameterSets.MeasData.FreqRangeSet2.ReInit(i32NrRawFreqPoints); // Retry
                                }
                            }

                            if (bAllRecFound)
                            {
                                workParameterSets.UpdateSwitch = update;
                                lastInterpretedwps = workParameterSets.Clone() as WorkParameterSets;
                                // bReturnVal is used instead of return, so the loop and the later
                                // blocks still run for this message.
                                bReturnVal = true;
                            }

                        }
                    }
                    else // receive general header info
                    {
                        // Header messages are ordered by the Modsig_u16_message_index signal
                        // rather than by modifier.
                        bool bMessageIndexFound = false;
                        uint u32MessageIndex = 0;

                        foreach (Signal rec in caliInputData.SignalList)
                        {
                            if (rec.Name == "Modsig_u16_message_index")
                            {
                                bMessageIndexFound = true;
                                u32MessageIndex = Convert.ToUInt32(rec.Value);
                            }
                        }

                        // Index 0 on the first modifier restarts the set: the data are cleared,
                        // the time stamp is taken and the cursor is set to 0.
                        if (caliInputData.Modifier == (caliModifierOffset + i32Offset) && bMessageIndexFound && u32MessageIndex == 0)
                        {
                            workParameterSets.MeasData.FreqRangeSet2.ReInit(i32NrRawFreqPoints);

                            // write time stamp in first FreqRangSet modifier
                            workParameterSets.FirstCANMessageTimeStamp = caliInputData.TimeStamp;

                            receivedMessages = 0;
                        }

                        // The index must equal the cursor, so indexes arrive as 0, 1, 2, 3, 4. Any
                        // other value or a failed read resets the cursor to 0.
                        if (bMessageIndexFound && u32MessageIndex == receivedMessages)
                        {
                            if (ReadSignalList(caliInputData.SignalList, workParameterSets.MeasData.FreqRangeSet2.Header))
                            {
                                receivedMessages++;
                            }
                            else
                            {
                                receivedMessages = 0;
                            }
                        }
                        else
                        {
                            receivedMessages = 0;
                        }
                    }
                }
            }
            #endregion // #region FreqRangeSet Udt Wps New UDT for changing FreqRangeSets 


            #region ACCC Udt Wps: New UDT for changing angle correction values are intergreted here
            // ACCC. caliModifierOffset + 1025 to + 1028 are header messages read by field name,
            // and + 1029 carries one angle per message until Nof_Obj angles have arrived. The
            // else-if chain below belongs to this if, so mode header and mode data handling is
            // skipped for ACCC messages.
            if ((caliInputData.Modifier >= (caliModifierOffset + 1025) && caliInputData.Modifier <= (caliModifierOffset + 1025 + 4)))
            {
                workParameterSets.i32WorkparsetCan = i32WorkparsetCan;
                workParameterSets.HeaderSignalList.Clear();

                if (caliInputData.Modifier == (caliModifierOffset + 1025 + 4))
                {
                    // ProcessACCCMessage returns true on the last announced angle, and only then
                    // is the clone published.
                    if (ProcessACCCMessage(caliInputData) == true)
                    {
                        lastInterpretedwps = workParameterSets.Clone() as WorkParameterSets;
                        return true;
                    }
                }
                else
                {
                    // A header message carrying Nof_Obj restarts the angle count and takes the
                    // time stamp.
                    if (ReadSignalList(caliInputData.SignalList, workParameterSets.MeasData.ACCC))
                    {
                        foreach (Signal s in caliInputData.SignalList)
                        {
                            if (s.Name == "Nof_Obj")
                            {
                                ACCCNrObjectsRead = 0;
                                ACCCNrObjectsToGet = Convert.ToInt32(s.Value);

                                // write time stamp in first ACCC modifier
                                workParameterSets.FirstCANMessageTimeStamp = caliInputData.TimeStamp;
                            }
                        }
                    }
                }
            }
            #endregion //#region ACCC Udt Wps New UDT for changing angle correction values

            #region Mode Specific UDT Wps: All predefined UDTs changing behavior is interpreted here
            // each wps must create new WorkparameterSets object and fills he SignalList with new Signals to have correct parameterset processing
            // The template cal must keep the structure that a Mode specific wps start with the general data in Modifier 0,1,2,3 and continues with a ParSetDiff reinit und subscribing UDT in Modifier N+1 .. Nmax

            else if (caliInputData.Modifier == caliModifierOffset) // New workparset startet!
            {
                // everything was correct for an last cycle?

                if (bfirstcycle == false && expectedMessages == receivedMessages && expectedMessagesHeader == receivedMessagesHeader)
                {
                    // A new mode header closes the previous mode set if that set had a full header
                    // pair and exactly the announced number of data messages. Example: Nof_Obj 3
                    // gives expectedMessages 3; after the header pair and three counted messages
                    // the next header publishes, while with two counted the set is dropped without
                    // notice.
                    workParameterSets.UpdateSwitch = currentUpdateSwitchWPS;

                    bool bAddWps = true;
                    // Cal32BitMeasData also needs every value found and InsertAdditionalDimensions
                    // to report no error; otherwise the collected set is discarded.
                    if (currentUpdateSwitchWPS == UpdateSwitchWPS.Cal32BitMeasData)
                    {
                        bool bAllMeasValueFounds = workParameterSets.MeasData.Cal32BitMeasData.CheckAllFound();
                        
                        string strErrorMeasvaluelistCreation = string.Empty;
                        // The error text starts empty and counts as a failure as soon as
                        // InsertAdditionalDimensions writes anything into it.
                        workParameterSets.MeasData.Cal32BitMeasData.InsertAdditionalDimensions(ref strErrorMeasvaluelistCreation);

                        bAddWps = bAllMeasValueFounds && strErrorMeasvaluelistCreation.Length == 0;
                    }

                    if (bAddWps)
                    {
                        //add to streamer if last UDT was a good one
                        lastInterpretedwps = workParameterSets.Clone() as WorkParameterSets;
                        bReturnVal = true;
                    }
                }

                //Message starts
                bfirstcycle = true;
                //Get header signals
                //Get Expected messages
                expectedMessages = 0;
                // The header is processed even on the very first call, which is why bfirstcycle is
                // cleared only afterwards. A fresh WorkParameterSets replaces the old one, so
                // later data messages fill the new object.
                expectedMessagesHeader = 2;
                workParameterSets = new WorkParameterSets();
                foreach (Signal s in caliInputData.SignalList)
                {
                    // A missing Nof_Obj leaves expectedMessages at 0, and a missing Parsetnr keeps
                    // the previous mode.
                    if (s.Name == "Nof_Obj")
                    {
                        expectedMessages = Convert.ToUInt32(s.Value);
                    }

                    if (s.Name == "Parsetnr")
                    {
                        // The raw Parsetnr value is cast to the enum as it is; only values named
                        // in the mode checks below select a data window.
                        currentUpdateSwitchWPS = (UpdateSwitchWPS)Convert.ToUInt32(s.Value);
                    }
                }
                workParameterSets.FirstCANMessageTimeStamp = caliInputData.TimeStamp;
                // Header signals are kept separately from the data SignalList.
                workParameterSets.HeaderSignalList.AddRange(caliInputData.SignalList);
                // The header counts as the first of the two header messages, and the data count
                // starts at 0.
                receivedMessagesHeader = 1;
                receivedMessages = 0;
                bfirstcycle = false;
            }
            else if (caliInputData.Modifier == caliModifierOffset + 1 && receivedMessagesHeader == 1)
            {
                // The second header is only taken right after the first. A repeat finds
                // receivedMessagesHeader already at 2 and falls to the data branch.
                workParameterSets.HeaderSignalList.AddRange(caliInputData.SignalList);
                receivedMessagesHeader++;
            }
            else
            {
                // Every message that is not an ACCC message or a header reaches this branch,
                // including messages the general blocks handled without returning. Only the mode
                // together with the modifier windows decides whether a message counts. Windows
                // that set bProcess have their signals appended at the end; windows that call
                // ProcessParsetMessage count the message directly.
                if (currentUpdateSwitchWPS == UpdateSwitchWPS.FlashSoftwareTag && (caliInputData.Modifier >= caliModifierOffset + 5 && caliInputData.Modifier <= caliModifierOffset + 6))
                {
                    bProcess = true;
                }
                if (currentUpdateSwitchWPS == UpdateSwitchWPS.SensorConfig && (caliInputData.Modifier >= caliModifierOffset + 30 && caliInputData.Modifier <= caliModifierOffset + 55))    
                {
                    bProcess = true;
                }
                if (currentUpdateSwitchWPS == UpdateSwitchWPS.CaliSoftwareVersion && (caliInputData.Modifier >= caliModifierOffset + 10 && caliInputData.Modifier <= caliModifierOffset + 13))
                {
                    bProcess = true;
                }
                // NoiseMeas data messages at + 115 are parsed into per-chip noise data.
                if (currentUpdateSwitchWPS == UpdateSwitchWPS.NoiseMeas && caliInputData.Modifier == caliModifierOffset + 115)
                {
                    ProcessParsetMessage(caliInputData.SignalList);
                    receivedMessages++;
                }
                if (currentUpdateSwitchWPS == UpdateSwitchWPS.CalErrorReport)
                {
                    // CalErrorReport: 10751 starts the sequence, and each following message must
                    // carry the next object number in its second signal. Example: after 10751
                    // object 0 is accepted, then 1, 2 and so on; a jump from 1 to 3 resets the
                    // count and sets the previous number to 0, so only object 1 is accepted next.
                    // The second signal is read for every other message in this mode, so each
                    // needs at least two signals.
                    if (caliInputData.Modifier == 10751)
                    {
                        bProcess = true;
                        iPrevObjNumber = -1;
                    }
                    else if (((caliInputData.Modifier << 8 | Convert.ToUInt16(caliInputData.SignalList[1].Value)) >= CalErrorReportStartOffset) && ((caliInputData.Modifier << 8 | Convert.ToUInt16(caliInputData.SignalList[1].Value)) <= CalErrorReportEndOffset) && (caliInputData.Identifier == uWorkparsetIdentifier))
                    {
                        if (Convert.ToUInt16(caliInputData.SignalList[1].Value) - iPrevObjNumber == 1)
                        {
                            bProcess = true;
                            iPrevObjNumber = Convert.ToUInt16(caliInputData.SignalList[1].Value);
                        }
                        else
                        {
                            iPrevObjNumber = 0;
                            bProcess = false;
                            receivedMessages = 0;
                        }
                    }
                }
                // The order of parsets/messages has to be defined due to e.g. Tag Mails are setting "switch case" in DataPro
                // 1. Mode Header can handle only one message, header must be send with modifier = caliModifierOffset
                // 2. The second mandatory message provide the used parset id, it is send with occording parset id message additiongal to 500 with modifier 1 : caliModifierOffset+1 
                // 3. The followed valid parset number messages a send by smartcores in increasing order with increased modifier to count expected number of messages 

                // Eco message template 
                // reset receivedMessages if first message is received

                if (currentUpdateSwitchWPS == UpdateSwitchWPS.Cal32BitMeasData)
                {
                    // Cal32BitMeasData accepts two layouts. On the special identifier, Modifier 0
                    // is the header and Modifier 1 a data message. On the regular identifier, the
                    // raw modifier 10239 is the header and a combined value Modifier << 8 | second
                    // signal above 10239 and up to 10495 is a data message. Data are taken only
                    // after a header (cursor above 0).
                    bool bWasUdtCal32 = false;
                    // The combined value reads the second signal whenever the first alternative
                    // fails, so messages in this mode need at least two signals.
                    if ((caliInputData.Modifier == 1 && receivedMessages > 0 && caliInputData.Identifier == u32SpecialWorkparsetIdentifier) ||
                         ((caliInputData.Modifier << 8 | Convert.ToUInt16(caliInputData.SignalList[1].Value)) > V3cal32BitWpsStartOffset && (caliInputData.Modifier << 8 | Convert.ToUInt16(caliInputData.SignalList[1].Value)) <= V3cal32BitWpsEndOffset
                            && receivedMessages > 0 && caliInputData.Identifier == uWorkparsetIdentifier))
                    {
                        int i32MeasDataVersion = 0;
                        string strErrorMsg = string.Empty;
                        // The header's version selects the layout of every data entry.
                        workParameterSets.MeasData.Cal32BitMeasData.Header.GetVersion(ref i32MeasDataVersion, ref strErrorMsg);
                        bWasUdtCal32 = true;

                        // A data entry is added only when SetExpectedTargetsSignal returns true
                        // and every expected value of the entry was found.
                        if (workParameterSets.MeasData.Cal32BitMeasData.SetExpectedTargetsSignal())
                        {
                            CalMeasData32Bit.SingleDataInfoClass cMeasData = new CalMeasData32Bit.SingleDataInfoClass(i32MeasDataVersion);

                            if (ReadSignalList(caliInputData.SignalList, cMeasData) && cMeasData.CheckAllFound())
                            {
                                workParameterSets.MeasData.Cal32BitMeasData.MeasValueList.Add(cMeasData);
                            }
                        }
                    }
                    else if ((caliInputData.Modifier == 0 && caliInputData.Identifier == u32SpecialWorkparsetIdentifier) || (caliInputData.Modifier == V3cal32BitWpsStartOffset && caliInputData.Identifier == uWorkparsetIdentifier))
                    {
                        int i32MeasDataVersion = 1;
                        bWasUdtCal32 = true;
                        // Only a header arriving with the cursor at 0 reinitializes the data, at
                        // version 1; a repeated header is read into the current one.
                        if (receivedMessages == 0)
                        {
                            workParameterSets.MeasData.Cal32BitMeasData.ReInit(i32MeasDataVersion);
                        }

                        // The header is read both before and after ReinitFromFoundSignals.
                        ReadSignalList(caliInputData.SignalList, workParameterSets.MeasData.Cal32BitMeasData.Header);
                        workParameterSets.MeasData.Cal32BitMeasData.ReinitFromFoundSignals();
                        ReadSignalList(caliInputData.SignalList, workParameterSets.MeasData.Cal32BitMeasData.Header);
                    }

          
                    // Headers and data messages both count toward the total compared with Nof_Obj,
                    // rejected data messages included.
                    if (bWasUdtCal32)
                    {
                        receivedMessages++;
                    }
                }


                // LevelOffset, Bias, PllMeas and PTUObjects each have a single data modifier
                // (+120, +125, +130, +110). Their messages are decoded by ProcessParsetMessage and
                // counted whether or not decoding found anything.
                if (currentUpdateSwitchWPS == UpdateSwitchWPS.LevelOffset && caliInputData.Modifier == caliModifierOffset + 120)    // specific
                {
                    ProcessParsetMessage(caliInputData.SignalList);
                    receivedMessages++;
                }

                if (currentUpdateSwitchWPS == UpdateSwitchWPS.Bias && caliInputData.Modifier == caliModifierOffset + 125)    // specific
                {
                    ProcessParsetMessage(caliInputData.SignalList);
                    receivedMessages++;
                }

                if (currentUpdateSwitchWPS == UpdateSwitchWPS.PllMeas && caliInputData.Modifier == caliModifierOffset + 130)    // specific
                {
                    // Here the count is raised before decoding. ProcessParsetMessage does not read
                    // receivedMessages, so the order has no effect.
                    receivedMessages++;
                    ProcessParsetMessage(caliInputData.SignalList);
                }


                if (currentUpdateSwitchWPS == UpdateSwitchWPS.PTUObjects && caliInputData.Modifier == caliModifierOffset + 110)    // specific
                {
                    ProcessParsetMessage(caliInputData.SignalList);
                    receivedMessages++;
                }

                // SpecMeas and SpecMeasCW: + 105 and + 106 are kept as raw signals, and + 107 is
                // decoded per target by ProcessParsetMessage.
                if (currentUpdateSwitchWPS == UpdateSwitchWPS.SpecMeas || currentUpdateSwitchWPS == UpdateSwitchWPS.SpecMeasCW) // two wps!
                {

                    //Measurement
                    if (caliInputData.Modifier >= caliModifierOffset + 105 && caliInputData.Modifier <= caliModifierOffset + 106) // specific
                    {
                        // Process Max.2 messages and stop it
                        bProcess = true;

                    }
                    else if (caliInputData.Modifier == caliModifierOffset + 107) // specific // Module 3802
                    {
                        ProcessParsetMessage(caliInputData.SignalList);
                        receivedMessages++;
                    }
                }
                // DiagnosticValues keeps + 100 and + 101 as raw signals.
                if (currentUpdateSwitchWPS == UpdateSwitchWPS.DiagnosticValues && (caliInputData.Modifier >= caliModifierOffset + 100 && caliInputData.Modifier <= caliModifierOffset + 101))    // specific
                {
                    bProcess = true;
                }

                // CalExtendedInfo keeps several windows as raw signals: + 100 to + 101, + 10 to +
                // 13, + 5 to + 6 and + 30 to + 55. They do not overlap, so each message counts at
                // most once.
                if (currentUpdateSwitchWPS == UpdateSwitchWPS.CalExtendedInfo)    // specific
                {
                    //Diagnostic
                    if (caliInputData.Modifier >= caliModifierOffset + 100 && caliInputData.Modifier <= caliModifierOffset + 101) // specific
                    {
                        // Process Max.2 messages and stop it
                        bProcess = true;
                    }

                    //Cal error report / status
                    if (caliInputData.Modifier >= caliModifierOffset + 10 && caliInputData.Modifier <= caliModifierOffset + 13)
                    {
                        bProcess = true;
                    }

                    //hardware version
                    if (caliInputData.Modifier >= caliModifierOffset + 5 && caliInputData.Modifier <= caliModifierOffset + 6) // specific
                    {
                        //Process message in terms of data presentation (text out...)
                        bProcess = true;
                    }

                    //sensor configuration
                    if (caliInputData.Modifier >= caliModifierOffset + 30 && caliInputData.Modifier <= caliModifierOffset + 55) // specific
                    {
                        bProcess = true;
                    }
                }
            }
            #endregion // #region Mode Specific UDT Wps 

            #region Add current interpreted signals, calculate time stamps and delta times
            // Data counted here raise receivedMessages once per message, and the next mode header
            // compares that count with Nof_Obj.
            if (bProcess)
            {
                receivedMessages++;
                workParameterSets.SignalList.AddRange(caliInputData.SignalList);
            }
            #endregion  #region Add current interpreted signals, calculate time stamps and delta times

            // False unless FreqRangeSet2 or a mode header completed a set during this call.
            return bReturnVal;
        }

        /// <summary>
        /// Decodes one mode data message by its index signals. The first loop collects chip,
        /// target, channel, antenna, message, frequency and the channel-specific flag into
        /// tempUDTIndices and counts how many were present. That count, together with the current
        /// mode, picks one branch, which builds the expected value names from the indices and
        /// stores the values in MeasData. Only the FreqRangeSet branch can return true, on the last
        /// target.
        /// </summary>
        private bool ProcessParsetMessage(List<Signal> signalList)
        {
            bool bCurrentFillTarget = true;

            tempUDTIndices = new UpdatedUDTIndices();

            // Counts index signals only; Object_Number and the UDT index signal are read but not
            // counted.
            int i32SignalListCount = 0;

            foreach (Signal s in signalList)
            {
                // Object_Number is checked before the float filter, so it is taken whatever its
                // data type.
                if (s.Name == strObjectNumber)
                {
                    tempUDTIndices.ObjectNumber = Convert.ToInt32(s.Value);
                }

                else if (s.DataType == DataType.SP_FLOAT)
                {
                    // Float signals are skipped here and in every branch below.
                    continue;
                }

                else if (s.Name == strUDTIndexModeSingal)
                {
                    tempUDTIndices.MessageOffset = Convert.ToInt32(s.Value);
                }
                else if (s.Name == "Modsig_u4_chip")
                {
                    tempUDTIndices.Chip = Convert.ToInt32(s.Value);
                    i32SignalListCount++;
                }

                else if (s.Name == "Modsig_u4_target_index")
                {
                    tempUDTIndices.Target = Convert.ToInt32(s.Value);
                    i32SignalListCount++;
                }
                else if (s.Name == "Modsig_u3_channel_index")
                {
                    tempUDTIndices.Channel = Convert.ToInt32(s.Value);
                    i32SignalListCount++;
                }
                else if (s.Name == "Modsig_u4_chan_index")
                {
                    tempUDTIndices.Channel = Convert.ToInt32(s.Value);
                    i32SignalListCount++;
                }
                else if (s.Name == "Modsig_u1_chann_spezific")
                {
                    // Counted like an index. Its value switches the SpecMeas branch between
                    // per-channel amplitude and phase and per-target positions; it stays true when
                    // the signal is absent.
                    bCurrentFillTarget = Convert.ToBoolean(s.Value);
                    i32SignalListCount++;
                }
                else if (s.Name == "Modsig_u4_ant_index")
                {
                    tempUDTIndices.Antenna = Convert.ToInt32(s.Value);
                    i32SignalListCount++;
                }

                else if (s.Name == "Modsig_u4_message_index")
                {
                    tempUDTIndices.Message = Convert.ToInt32(s.Value);
                    i32SignalListCount++;
                }

                else if (s.Name == "Modsig_u8_message_index")
                {
                    tempUDTIndices.Message = Convert.ToInt32(s.Value);
                    i32SignalListCount++;
                }

                else if (s.Name == "Modsig_u3_intertwined_freq")
                {
                    tempUDTIndices.Freq = Convert.ToInt32(s.Value);
                    i32SignalListCount++;
                }
            }

            // FreqRangeSet target branch: exactly two index signals, and the UDT index signal
            // equal to caliModifierOffset + 1046. The index set is looked up under the lock. An
            // index set seen before means the sequence started over, so header and target tracking
            // are reset and false is returned.
            if (i32SignalListCount == 2 && tempUDTIndices.MessageOffset == caliModifierOffset + 1040 + 6)
            {
                bool bTempUdtIndexFoundInList = false;

                lock (lockUDTRecList)
                {
                    foreach (UpdatedUDTIndices cUpIndices in RecUDTIndicesList)
                    {
                        // Duplicates are compared on object, offset, chip, target, channel,
                        // message and frequency; the antenna is left out.
                        bTempUdtIndexFoundInList = tempUDTIndices.ObjectNumber == cUpIndices.ObjectNumber;
                        bTempUdtIndexFoundInList = bTempUdtIndexFoundInList && tempUDTIndices.MessageOffset == cUpIndices.MessageOffset;
                        bTempUdtIndexFoundInList = bTempUdtIndexFoundInList && tempUDTIndices.Chip == cUpIndices.Chip;
                        bTempUdtIndexFoundInList = bTempUdtIndexFoundInList && tempUDTIndices.Target == cUpIndices.Target;
                        bTempUdtIndexFoundInList = bTempUdtIndexFoundInList && tempUDTIndices.Channel == cUpIndices.Channel;
                        bTempUdtIndexFoundInList = bTempUdtIndexFoundInList && tempUDTIndices.Message == cUpIndices.Message;
                        bTempUdtIndexFoundInList = bTempUdtIndexFoundInList && tempUDTIndices.Freq == cUpIndices.Freq;

                        if (bTempUdtIndexFoundInList)
                        {
                            break;
                        }
                    }

                    if (!bTempUdtIndexFoundInList)
                    {
                        RecUDTIndicesList.Add(tempUDTIndices);
                    }
                }

                if (bTempUdtIndexFoundInList)
                {
                    ResetFreqRangeSetHeaderRec(); // restart at beginning
                    ResetFreqRangeTargetsRec();
                    return false;
                }

                // RawFreqPoints grows with empty points up to the object number, so object numbers
                // may arrive in any order.
                while (workParameterSets.MeasData.FreqRangeSet.RawFreqPoints.Count <= tempUDTIndices.ObjectNumber)
                {
                    workParameterSets.MeasData.FreqRangeSet.RawFreqPoints.Add(new RawFreqPoint());
                }

                // Messages 0 to 2 go to the point by field name and count once each. Message 3
                // carries amplitude and power and counts once, when power is found; message 4
                // carries the diff phase and counts once. The Nof_Obj total is compared with this
                // count, not with the number of points.
                if (tempUDTIndices.Message < 3)// ampl and power have the same message counter
                {
                    ReadSignalList(signalList, workParameterSets.MeasData.FreqRangeSet.RawFreqPoints[tempUDTIndices.ObjectNumber]);
                    FreqRangeSetNrObjectsRead ++;
                }
                else
                {
                    string channelA = fsrAmplitude + tempUDTIndices.Channel.ToString();
                    string channelP = fsrPower + tempUDTIndices.Channel.ToString();
                    string channelD = fsrDiffPhase + tempUDTIndices.Channel.ToString();

                    // The channel lists are padded with zeros up to the channel index before the
                    // value is written.
                    if (tempUDTIndices.Message == 3)
                    {
                        while (workParameterSets.MeasData.FreqRangeSet.RawFreqPoints[tempUDTIndices.ObjectNumber].ChannelAmplitudes.Count <= tempUDTIndices.Channel)
                        {
                           workParameterSets.MeasData.FreqRangeSet.RawFreqPoints[tempUDTIndices.ObjectNumber].ChannelAmplitudes.Add(0);
                        }

                        while (workParameterSets.MeasData.FreqRangeSet.RawFreqPoints[tempUDTIndices.ObjectNumber].ChannelPower.Count <= tempUDTIndices.Channel)
                        {
                            workParameterSets.MeasData.FreqRangeSet.RawFreqPoints[tempUDTIndices.ObjectNumber].ChannelPower.Add(0);
                        }
                    }
                    else if (tempUDTIndices.Message == 4)
                    {
                        while (workParameterSets.MeasData.FreqRangeSet.RawFreqPoints[tempUDTIndices.ObjectNumber].ChannelDiffPhase.Count <= tempUDTIndices.Channel)
                        {
                            workParameterSets.MeasData.FreqRangeSet.RawFreqPoints[tempUDTIndices.ObjectNumber].ChannelDiffPhase.Add(0);
                        }
                    }

                    foreach (Signal s in signalList)
                    {
                        if (s.DataType == DataType.SP_FLOAT)
                        {
                            continue;
                        }


                        else if (tempUDTIndices.Message == 3 && s.Name == channelA)
                        {
                            workParameterSets.MeasData.FreqRangeSet.RawFreqPoints[tempUDTIndices.ObjectNumber].ChannelAmplitudes[tempUDTIndices.Channel] = Convert.ToInt16(s.Value);
                            i32SignalListCount ++;
                        }
                        else if (tempUDTIndices.Message == 3 && s.Name == channelP)
                        {
                            workParameterSets.MeasData.FreqRangeSet.RawFreqPoints[tempUDTIndices.ObjectNumber].ChannelPower[tempUDTIndices.Channel] = Convert.ToInt16(s.Value);
                            i32SignalListCount++;

                            FreqRangeSetNrObjectsRead ++;
                        }
                        else if (tempUDTIndices.Message == 4 && s.Name == channelD)
                        {
                            workParameterSets.MeasData.FreqRangeSet.RawFreqPoints[tempUDTIndices.ObjectNumber].ChannelDiffPhase[tempUDTIndices.Channel] = Convert.ToInt16(s.Value );
                            i32SignalListCount ++;

                            FreqRangeSetNrObjectsRead ++;
                        }
                    }
                 }



                // Completion also needs every header field and every point field to be non-null.
                // If one is still null, false is returned and the counts are left as they are.
                if (FreqRangeSetNrObjectsToGet > 0 && FreqRangeSetNrObjectsRead == FreqRangeSetNrObjectsToGet)
                {
                    bool bRawFreqPointsOk = workParameterSets.MeasData.FreqRangeSet.i16_cal_day != null ;
                    bRawFreqPointsOk = bRawFreqPointsOk && workParameterSets.MeasData.FreqRangeSet.i16_cal_month != null;
                    bRawFreqPointsOk = bRawFreqPointsOk && workParameterSets.MeasData.FreqRangeSet.i16_cal_year != null;
                    bRawFreqPointsOk = bRawFreqPointsOk && workParameterSets.MeasData.FreqRangeSet.i32_center_frequency != null;
                    bRawFreqPointsOk = bRawFreqPointsOk && workParameterSets.MeasData.FreqRangeSet.i32_ctap_frequency != null;
                    bRawFreqPointsOk = bRawFreqPointsOk && workParameterSets.MeasData.FreqRangeSet.Nof_Obj != null;
                    bRawFreqPointsOk = bRawFreqPointsOk && workParameterSets.MeasData.FreqRangeSet.u16_ctap_dacvalue != null;
                    bRawFreqPointsOk = bRawFreqPointsOk && workParameterSets.MeasData.FreqRangeSet.u16_nof_freq_measurements != null;
                    bRawFreqPointsOk = bRawFreqPointsOk && workParameterSets.MeasData.FreqRangeSet.u16_nof_pll_measurements != null;
                    bRawFreqPointsOk = bRawFreqPointsOk && workParameterSets.MeasData.FreqRangeSet.u16_nof_rx_antennas != null;
                    bRawFreqPointsOk = bRawFreqPointsOk && workParameterSets.MeasData.FreqRangeSet.u16_nof_rx_channels != null;
                    bRawFreqPointsOk = bRawFreqPointsOk && workParameterSets.MeasData.FreqRangeSet.u16_nof_tx_power_measures != null;
                    bRawFreqPointsOk = bRawFreqPointsOk && workParameterSets.MeasData.FreqRangeSet.u16_opt_tx_power_selector != null;
                    bRawFreqPointsOk = bRawFreqPointsOk && workParameterSets.MeasData.FreqRangeSet.u16_raw_frequency_select != null;
                    bRawFreqPointsOk = bRawFreqPointsOk && workParameterSets.MeasData.FreqRangeSet.u32_center_pseudodac != null;
                    bRawFreqPointsOk = bRawFreqPointsOk && workParameterSets.MeasData.FreqRangeSet.RawFreqPoints != null;

                    if (bRawFreqPointsOk)
                    {
                        foreach (var rawFrequencyPoint in workParameterSets.MeasData.FreqRangeSet.RawFreqPoints)
                        {
                            bRawFreqPointsOk = bRawFreqPointsOk && rawFrequencyPoint.ChannelAmplitudes != null;
                            bRawFreqPointsOk = bRawFreqPointsOk && rawFrequencyPoint.ChannelDiffPhase != null;
                            bRawFreqPointsOk = bRawFreqPointsOk && rawFrequencyPoint.ChannelPower != null;
                            bRawFreqPointsOk = bRawFreqPointsOk && rawFrequencyPoint.i16_measured_power != null;
                            bRawFreqPointsOk = bRawFreqPointsOk && rawFrequencyPoint.i32_raw_frequency != null;
                            bRawFreqPointsOk = bRawFreqPointsOk && rawFrequencyPoint.u16_dac_value != null;
                            bRawFreqPointsOk = bRawFreqPointsOk && rawFrequencyPoint.u16_raw_freq_select != null;
                        }
                    }

                    if (bRawFreqPointsOk)
                    {
                        workParameterSets.UpdateSwitch = UpdateSwitchWPS.FreqRangeSet;
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }


            else if (i32SignalListCount == 4 && (currentUpdateSwitchWPS == UpdateSwitchWPS.PTUObjects))
            {
                // PTUObjects branch, with four index signals; the count is reused to count value
                // signals. Names carry chip, target and antenna, so chip 1, target 2, antenna 0
                // gives "ai16_level_ant_chip1_tgt2_ant0".
                i32SignalListCount = 0;

                int i32Level = 0;
                int i32DiffPhase = 0;
                int i32DiffLevle = 0;

                string temp1 = "ai16_level_ant_chip" + tempUDTIndices.Chip.ToString() + "_tgt" + tempUDTIndices.Target.ToString() + "_ant" + tempUDTIndices.Antenna.ToString();
                string temp2 = "ai16_diffphase_chip" + tempUDTIndices.Chip.ToString() + "_tgt" + tempUDTIndices.Target.ToString() + "_ant" + tempUDTIndices.Antenna.ToString();
                string temp3 = "ai16_difflevel_chip" + tempUDTIndices.Chip.ToString() + "_tgt" + tempUDTIndices.Target.ToString() + "_ant" + tempUDTIndices.Antenna.ToString();

                foreach (Signal s in signalList)
                {
                    if (s.DataType == DataType.SP_FLOAT)
                    {
                        continue;
                    }
                    else if (tempUDTIndices.Message == 0 && s.Name == temp1)
                    {
                        i32Level = Convert.ToInt32(s.Value);
                        i32SignalListCount++;
                    }
                    else if (tempUDTIndices.Message == 0 && s.Name == temp2)
                    {
                        i32DiffPhase = Convert.ToInt32(s.Value);
                        i32SignalListCount++;

                    }
                    else if (tempUDTIndices.Message == 1 && s.Name == temp3)
                    {
                        i32DiffLevle = Convert.ToInt32(s.Value);
                        i32SignalListCount++;
                    }
                }

                // The chip, target and antenna lists grow even when the message holds no matching
                // values.
                while (tempUDTIndices.Chip >= workParameterSets.MeasData.Chips.Count)
                {
                    workParameterSets.MeasData.Chips.Add(new MeasChipData());
                }

                while (tempUDTIndices.Target >= workParameterSets.MeasData.Chips[tempUDTIndices.Chip].Targets.Count)
                {
                    workParameterSets.MeasData.Chips[tempUDTIndices.Chip].Targets.Add(new MeasTargetData());
                }

                while (tempUDTIndices.Antenna >= workParameterSets.MeasData.Chips[tempUDTIndices.Chip].Targets[tempUDTIndices.Target].Antennas.Count)
                {
                    workParameterSets.MeasData.Chips[tempUDTIndices.Chip].Targets[tempUDTIndices.Target].Antennas.Add(new MeasAntData());
                }

                // two PTUobj messages for each target and antenna // first message contain all data
                if (tempUDTIndices.Message == 0 && i32SignalListCount == 2)
                {
                    workParameterSets.MeasData.Chips[tempUDTIndices.Chip].Targets[tempUDTIndices.Target].Antennas[tempUDTIndices.Antenna].LevelAntenna = i32Level;
                    workParameterSets.MeasData.Chips[tempUDTIndices.Chip].Targets[tempUDTIndices.Target].Antennas[tempUDTIndices.Antenna].DiffPhase = i32DiffPhase;
                }
                // Message 0 must carry both level and diff phase; message 1 carries the diff level
                // alone.
                if (tempUDTIndices.Message == 1 && i32SignalListCount == 1)
                {
                    workParameterSets.MeasData.Chips[tempUDTIndices.Chip].Targets[tempUDTIndices.Target].Antennas[tempUDTIndices.Antenna].DiffLevel = i32DiffLevle;
                }
            }

            else if (i32SignalListCount == 2 && currentUpdateSwitchWPS == UpdateSwitchWPS.Bias)
            {
                // Bias branch, with two index signals (chip and channel). The values are stored
                // only if both bias and bias RMS are present.
                i32SignalListCount = 0;

                int i32Bias = 0;
                int i32BiasRMS = 0;

                string strBias = "ai16_bias_chip" + tempUDTIndices.Chip.ToString() + "_chan" + tempUDTIndices.Channel.ToString();
                string strBiasRMS = "ai16_bias_rms_chip" + tempUDTIndices.Chip.ToString() + "_chan" + tempUDTIndices.Channel.ToString();
                foreach (Signal s in signalList)
                {
                    if (s.DataType == DataType.SP_FLOAT)
                    {
                        continue;
                    }

                    if (s.Name == strBias)
                    {
                        i32Bias = Convert.ToInt32(s.Value);
                        i32SignalListCount++;
                    }
                    else if (s.Name == strBiasRMS)
                    {
                        i32BiasRMS = Convert.ToInt32(s.Value);
                        i32SignalListCount++;
                    }
                }
                if (i32SignalListCount == 2)
                {
                    while (tempUDTIndices.Chip >= workParameterSets.MeasData.Chips.Count)
                    {
                        workParameterSets.MeasData.Chips.Add(new MeasChipData());
                    }

                    while (tempUDTIndices.Channel >= workParameterSets.MeasData.Chips[tempUDTIndices.Chip].BiasChannelData.Count)
                    {
                        workParameterSets.MeasData.Chips[tempUDTIndices.Chip].BiasChannelData.Add(new BiasMeasChannelData());
                    }
                    workParameterSets.MeasData.Chips[tempUDTIndices.Chip].BiasChannelData[tempUDTIndices.Channel].Bias = i32Bias;
                    workParameterSets.MeasData.Chips[tempUDTIndices.Chip].BiasChannelData[tempUDTIndices.Channel].BiasRMS = i32BiasRMS;
                }

            }

            else if (i32SignalListCount == 2 && currentUpdateSwitchWPS == UpdateSwitchWPS.PllMeas)
            {
                // PllMeas branch, with two index signals. One name per PLL value is built for the
                // chip, and the message index picks which pair is stored: message 0 stores raw
                // frequency and number of measurements, and message 7 stores the filtered DAC
                // position alone. Each message must carry exactly the matching number of names.
                i32SignalListCount = 0;

                int i32RawFreq = 0;
                string strRawFreq = "ai16_rawfreq_chip" + tempUDTIndices.Chip.ToString();
                int i32NofMeasurements = 0;
                string strNofMeasurements = "au16_nof_measurements_chip" + tempUDTIndices.Chip.ToString();
                int i32SuccMeasurements = 0;
                string strSuccMeasurements = "au16_succ_measurements_chip" + tempUDTIndices.Chip.ToString();
                int i32PllCenteredPos = 0;
                string strPllCenteredPos = "au16_pll_centerdacpos_chip" + tempUDTIndices.Chip.ToString();
                int i32PllMidcorrOffset = 0;
                string strPllMidcorrOffset = "ai16_pll_midcorr_offset_chip" + tempUDTIndices.Chip.ToString();
                int i32Aktdacpos = 0;
                string strAktdacpos = "af_akt_dacpos_chip" + tempUDTIndices.Chip.ToString();
                int i32Aktdacposm1 = 0;
                string strAktdacposm1 = "af_akt_dacpos_m1_chip" + tempUDTIndices.Chip.ToString();
                int i32Aktdacposm2 = 0;
                string strAktdacposm2 = "af_akt_dacpos_m2_chip" + tempUDTIndices.Chip.ToString();
                int i32Maxposdiff = 0;
                string strMaxposdiff = "af_maxposdiff_chip" + tempUDTIndices.Chip.ToString();
                int i32Filtdacposm1 = 0;
                string strFiltdacposm1 = "af_filt_dacpos_m1_chip" + tempUDTIndices.Chip.ToString();
                int i32Filtdacposm2 = 0;
                string strFiltdacposm2 = "af_filt_dacpos_m2_chip" + tempUDTIndices.Chip.ToString();
                int i32Diffaktdaciterdac = 0;
                string strDiffaktdaciterdac = "af_diff_aktdac_filterdac_chip" + tempUDTIndices.Chip.ToString();
                int i32Filtdacposchange = 0;
                string strFiltdacposchange = "af_filt_dacpos_change_chip" + tempUDTIndices.Chip.ToString();
                int i32Pllfreq = 0;
                string strPllfreq = "af_pll_freq_chip" + tempUDTIndices.Chip.ToString();
                int i32Filtdacpos = 0;
                string strFiltdacpos = "af_filt_dacpos_chip" + tempUDTIndices.Chip.ToString();
                foreach (Signal s in signalList)
                {
                    if (s.DataType == DataType.SP_FLOAT)
                    {
                        continue;
                    }

                    if (s.Name == strRawFreq)
                    {
                        i32RawFreq = Convert.ToInt32(s.Value);
                        i32SignalListCount++;
                    }
                    else if (s.Name == strNofMeasurements)
                    {
                        i32NofMeasurements = Convert.ToInt32(s.Value);
                        i32SignalListCount++;
                    }
                    else if (s.Name == strSuccMeasurements)
                    {
                        i32SuccMeasurements = Convert.ToInt32(s.Value);
                        i32SignalListCount++;
                    }
                    else if (s.Name == strPllCenteredPos)
                    {
                        i32PllCenteredPos = Convert.ToInt32(s.Value);
                        i32SignalListCount++;
                    }
                    else if (s.Name == strPllMidcorrOffset)
                    {
                        i32PllMidcorrOffset = Convert.ToInt32(s.Value);
                        i32SignalListCount++;
                    }
                    else if (s.Name == strAktdacpos)
                    {
                        i32Aktdacpos = Convert.ToInt32(s.Value);
                        i32SignalListCount++;
                    }
                    else if (s.Name == strAktdacposm1)
                    {
                        i32Aktdacposm1 = Convert.ToInt32(s.Value);
                        i32SignalListCount++;
                    }
                    else if (s.Name == strAktdacposm2)
                    {
                        i32Aktdacposm2 = Convert.ToInt32(s.Value);
                        i32SignalListCount++;
                    }
                    else if (s.Name == strMaxposdiff)
                    {
                        i32Maxposdiff = Convert.ToInt32(s.Value);
                        i32SignalListCount++;
                    }
                    else if (s.Name == strFiltdacposm1)
                    {
                        i32Filtdacposm1 = Convert.ToInt32(s.Value);
                        i32SignalListCount++;
                    }
                    else if (s.Name == strFiltdacposm2)
                    {
                        i32Filtdacposm2 = Convert.ToInt32(s.Value);
                        i32SignalListCount++;
                    }
                    else if (s.Name == strDiffaktdaciterdac)
                    {
                        i32Diffaktdaciterdac = Convert.ToInt32(s.Value);
                        i32SignalListCount++;
                    }
                    else if (s.Name == strFiltdacposchange)
                    {
                        i32Filtdacposchange = Convert.ToInt32(s.Value);
                        i32SignalListCount++;
                    }
                    else if (s.Name == strPllfreq)
                    {
                        i32Pllfreq = Convert.ToInt32(s.Value);
                        i32SignalListCount++;
                    }
                    else if (s.Name == strFiltdacpos)
                    {
                        i32Filtdacpos = Convert.ToInt32(s.Value);
                        i32SignalListCount++;
                    }
                }

                while (tempUDTIndices.Chip >= workParameterSets.MeasData.Chips.Count)
                {
                    workParameterSets.MeasData.Chips.Add(new MeasChipData());
                }
                if (tempUDTIndices.Message == 0 && i32SignalListCount == 2)
                {
                    workParameterSets.MeasData.Chips[tempUDTIndices.Chip].PLLMeasData.rawfreq = i32RawFreq;
                    workParameterSets.MeasData.Chips[tempUDTIndices.Chip].PLLMeasData.nofmeasurements = i32NofMeasurements;

                }
                if (tempUDTIndices.Message == 1 && i32SignalListCount == 2)
                {
                    workParameterSets.MeasData.Chips[tempUDTIndices.Chip].PLLMeasData.succmeasurements = i32SuccMeasurements;
                    workParameterSets.MeasData.Chips[tempUDTIndices.Chip].PLLMeasData.pllcenterdacpos = i32PllCenteredPos;
                }
                if (tempUDTIndices.Message == 2 && i32SignalListCount == 2)
                {
                    workParameterSets.MeasData.Chips[tempUDTIndices.Chip].PLLMeasData.pllmidcorroffset = i32PllMidcorrOffset;
                    workParameterSets.MeasData.Chips[tempUDTIndices.Chip].PLLMeasData.aktdacpos = i32Aktdacpos;
                }
                if (tempUDTIndices.Message == 3 && i32SignalListCount == 2)
                {
                    workParameterSets.MeasData.Chips[tempUDTIndices.Chip].PLLMeasData.aktdacposm1 = i32Aktdacposm1;
                    workParameterSets.MeasData.Chips[tempUDTIndices.Chip].PLLMeasData.aktdacposm2 = i32Aktdacposm2;
                }
                if (tempUDTIndices.Message == 4 && i32SignalListCount == 2)
                {
                    workParameterSets.MeasData.Chips[tempUDTIndices.Chip].PLLMeasData.maxposdiff = i32Maxposdiff;
                    workParameterSets.MeasData.Chips[tempUDTIndices.Chip].PLLMeasData.filtdacposm1 = i32Filtdacposm1;
                }
                if (tempUDTIndices.Message == 5 && i32SignalListCount == 2)
                {
                    workParameterSets.MeasData.Chips[tempUDTIndices.Chip].PLLMeasData.filtdacposm2 = i32Filtdacposm2;
                    workParameterSets.MeasData.Chips[tempUDTIndices.Chip].PLLMeasData.diffaktdacfilterdac = i32Diffaktdaciterdac;
                }
                if (tempUDTIndices.Message == 6 && i32SignalListCount == 2)
                {
                    workParameterSets.MeasData.Chips[tempUDTIndices.Chip].PLLMeasData.filtdacposchange = i32Filtdacposchange;
                    workParameterSets.MeasData.Chips[tempUDTIndices.Chip].PLLMeasData.pllfreq = i32Pllfreq;
                }
                if (tempUDTIndices.Message == 7 && i32SignalListCount == 1)
                {
                    workParameterSets.MeasData.Chips[tempUDTIndices.Chip].PLLMeasData.filtdacpos = i32Filtdacpos;
                }
            }


            else if (i32SignalListCount == 3 && currentUpdateSwitchWPS == UpdateSwitchWPS.LevelOffset)
            {
                // LevelOffset branch, with three index signals. Message 0 carries offset and
                // deviation, message 1 the standard deviation.
                i32SignalListCount = 0;

                int i32LevelOffset = 0;
                int i32LevelOffsetDeviation = 0;
                int i32LevelOffsetSdtDeviation = 0;

                string temp1 = "ai16_pegeloffset_chip" + tempUDTIndices.Chip.ToString() + "_chan" + tempUDTIndices.Channel.ToString();
                string temp2 = "ai16_pegeloffset_abw_chip" + tempUDTIndices.Chip.ToString() + "_chan" + tempUDTIndices.Channel.ToString();
                string temp3 = "ai16_pegeloffset_stabwn_chip" + tempUDTIndices.Chip.ToString() + "_chan" + tempUDTIndices.Channel.ToString();
                foreach (Signal s in signalList)
                {
                    if (s.DataType == DataType.SP_FLOAT)
                    {
                        continue;
                    }

                    else if (tempUDTIndices.Message == 0 && s.Name == temp1)
                    {
                        i32LevelOffset = Convert.ToInt32(s.Value);
                        i32SignalListCount++;
                    }
                    else if (tempUDTIndices.Message == 0 && s.Name == temp2)
                    {
                        i32LevelOffsetDeviation = Convert.ToInt32(s.Value);
                        i32SignalListCount++;
                    }
                    else if (tempUDTIndices.Message == 1 && s.Name == temp3)
                    {
                        i32LevelOffsetSdtDeviation = Convert.ToInt32(s.Value);
                        i32SignalListCount++;
                    }
                }
                while (tempUDTIndices.Chip >= workParameterSets.MeasData.Chips.Count)
                {
                    workParameterSets.MeasData.Chips.Add(new MeasChipData());
                }

                while (tempUDTIndices.Channel >= workParameterSets.MeasData.Chips[tempUDTIndices.Chip].LevelOffsetChannelData.Count)
                {
                    workParameterSets.MeasData.Chips[tempUDTIndices.Chip].LevelOffsetChannelData.Add(new LevelOffsetMeasChannelData());
                }

                // Values are written only if the message carried exactly the names of its own
                // message number.
                if (tempUDTIndices.Message == 0 && i32SignalListCount == 2)
                {
                    workParameterSets.MeasData.Chips[tempUDTIndices.Chip].LevelOffsetChannelData[tempUDTIndices.Channel].LevelOffset = i32LevelOffset;
                    workParameterSets.MeasData.Chips[tempUDTIndices.Chip].LevelOffsetChannelData[tempUDTIndices.Channel].LevelOffsetDeviation = i32LevelOffsetDeviation;
                }
                if (tempUDTIndices.Message == 1 && i32SignalListCount == 1)
                {
                    workParameterSets.MeasData.Chips[tempUDTIndices.Chip].LevelOffsetChannelData[tempUDTIndices.Channel].LevelOffsetSdtDeviation =i32LevelOffsetSdtDeviation;
                }

            }

            else if (i32SignalListCount == 2 && currentUpdateSwitchWPS == UpdateSwitchWPS.NoiseMeas)
            {
                // NoiseMeas branch, with two index signals. Noise and maximum noise must both be
                // present.
                i32SignalListCount = 0;
                int i32Noise = 0;
                int i32NoiseMax = 0;
                string strNoise = "au16_noise_chip" + tempUDTIndices.Chip.ToString() + "_chan" + tempUDTIndices.Channel.ToString();
                string strNoiseMax = "au16_max_noise_chip" + tempUDTIndices.Chip.ToString() + "_chan" + tempUDTIndices.Channel.ToString();
                foreach (Signal s in signalList)
                {
                    if (s.DataType == DataType.SP_FLOAT)
                    {
                        continue;
                    }

                    if (s.Name == strNoise)
                    {
                        i32Noise = Convert.ToInt32(s.Value);
                        i32SignalListCount++;
                    }
                    else if (s.Name == strNoiseMax)
                    {
                        i32NoiseMax = Convert.ToInt32(s.Value);
                        i32SignalListCount++;
                    }
                }

                if (i32SignalListCount == 2)
                {
                    while (tempUDTIndices.Chip >= workParameterSets.MeasData.Chips.Count)
                    {
                        workParameterSets.MeasData.Chips.Add(new MeasChipData());
                    }

                    while (tempUDTIndices.Channel >= workParameterSets.MeasData.Chips[tempUDTIndices.Chip].NoiseChannelData.Count)
                    {
                        workParameterSets.MeasData.Chips[tempUDTIndices.Chip].NoiseChannelData.Add(new NoiseMeasChannelData());
                    }
                    workParameterSets.MeasData.Chips[tempUDTIndices.Chip].NoiseChannelData[tempUDTIndices.Channel].Noise = i32Noise;
                    workParameterSets.MeasData.Chips[tempUDTIndices.Chip].NoiseChannelData[tempUDTIndices.Channel].NoiseMax = i32NoiseMax;
                }
            }

            else if (i32SignalListCount == 5)
            {
                // SpecMeas branch, with five index signals, used in both SpecMeas modes. The
                // channel-specific flag chooses between the two layouts below.
                if (currentUpdateSwitchWPS == UpdateSwitchWPS.SpecMeas || currentUpdateSwitchWPS == UpdateSwitchWPS.SpecMeasCW)
                {
                    i32SignalListCount = 0; // is reset afterwards in 5 cases:
                    // Version 1
                    // i16 target level Reg X 
                    // i16 target Phase Reg X
                    // Version 2
                    // i16 target pre absolute usf Reg X
                    // i16 target absolute usf Reg X
                    // i16 target is valid

                    if (bCurrentFillTarget)
                    {
                        // Amplitude and phase per chip, target, frequency and channel, stored only
                        // when both are found.
                        int i32Ampl = 0;
                        int i32Phase = 0;
                        string temp1 = "ai16_target_ampl_chip" + tempUDTIndices.Chip.ToString() + "_tgt" + tempUDTIndices.Target.ToString() + "_f" + tempUDTIndices.Freq.ToString() + "_chan" + tempUDTIndices.Channel.ToString();
                        string temp2 = "ai16_target_phase_chip" + tempUDTIndices.Chip.ToString() + "_tgt" + tempUDTIndices.Target.ToString() + "_f" + tempUDTIndices.Freq.ToString() + "_chan" + tempUDTIndices.Channel.ToString();
                        foreach (Signal s in signalList)
                        {
                            if (s.DataType == DataType.SP_FLOAT)
                            {
                                continue;
                            }

                            if (s.Name == temp1)
                            {
                                i32Ampl = Convert.ToInt32(s.Value);
                                i32SignalListCount++;
                            }
                            else if (s.Name == temp2)
                            {
                                i32Phase = Convert.ToInt32(s.Value);
                                i32SignalListCount++;
                            }
                        }

                        if (i32SignalListCount == 2)
                        {
                            while (tempUDTIndices.Chip >= workParameterSets.MeasData.Chips.Count)
                            {
                                workParameterSets.MeasData.Chips.Add(new MeasChipData());
                            }

                            while (tempUDTIndices.Target >= workParameterSets.MeasData.Chips[tempUDTIndices.Chip].Targets.Count)
                            {
                                workParameterSets.MeasData.Chips[tempUDTIndices.Chip].Targets.Add(new MeasTargetData());
                            }

                            while (tempUDTIndices.Freq >= workParameterSets.MeasData.Chips[tempUDTIndices.Chip].Targets[tempUDTIndices.Target].Freqs.Count)
                            {
                                workParameterSets.MeasData.Chips[tempUDTIndices.Chip].Targets[tempUDTIndices.Target].Freqs.Add(new SpecMeasFreqData());
                            }

                            while (tempUDTIndices.Channel >= workParameterSets.MeasData.Chips[tempUDTIndices.Chip].Targets[tempUDTIndices.Target].Freqs[tempUDTIndices.Freq].Channels.Count)
                            {
                                workParameterSets.MeasData.Chips[tempUDTIndices.Chip].Targets[tempUDTIndices.Target].Freqs[tempUDTIndices.Freq].Channels.Add(new SpecMeasChannelData());
                            }

                            workParameterSets.MeasData.Chips[tempUDTIndices.Chip].Targets[tempUDTIndices.Target].Freqs[tempUDTIndices.Freq].Channels[tempUDTIndices.Channel].Amplitude = i32Ampl;
                            workParameterSets.MeasData.Chips[tempUDTIndices.Chip].Targets[tempUDTIndices.Target].Freqs[tempUDTIndices.Freq].Channels[tempUDTIndices.Channel].Phase = i32Phase;
                        }
                    }
                    else
                    {
                        // Target validity and both bin positions per chip and target, stored only
                        // when all three are found.
                        int i32TargetValid = 0;
                        int i32TargetPreAbsBinPos = 0;
                        int i32TargetAbsBinPos = 0;
                        string temp1 = "ai16_target_pre_abs_binpos_chip" + tempUDTIndices.Chip.ToString() + "_tgt" + tempUDTIndices.Target.ToString();
                        string temp2 = "ai16_target_abs_binpos_chip" + tempUDTIndices.Chip.ToString() + "_tgt" + tempUDTIndices.Target.ToString();
                        string temp3 = "ai16_target_valid_chip" + tempUDTIndices.Chip.ToString() + "_tgt" + tempUDTIndices.Target.ToString();
                        foreach (Signal s in signalList)
                        {
                            if (s.DataType == DataType.SP_FLOAT)
                            {
                                continue;
                            }

                            if (s.Name == temp3)
                            {
                                i32TargetValid = Convert.ToInt32(s.Value);
                                i32SignalListCount++;
                            }
                            else if (s.Name == temp1)
                            {
                                i32TargetPreAbsBinPos = Convert.ToInt32(s.Value);
                                i32SignalListCount++;
                            }
                            else if (s.Name == temp2)
                            {
                                i32TargetAbsBinPos = Convert.ToInt32(s.Value);
                                i32SignalListCount++;
                            }
                        }

                        if (i32SignalListCount == 3)
                        {
                            while (tempUDTIndices.Chip >= workParameterSets.MeasData.Chips.Count)
                            {
                                workParameterSets.MeasData.Chips.Add(new MeasChipData());
                            }

                            while (tempUDTIndices.Target >= workParameterSets.MeasData.Chips[tempUDTIndices.Chip].Targets.Count)
                            {
                                workParameterSets.MeasData.Chips[tempUDTIndices.Chip].Targets.Add(new MeasTargetData());
                            }

                            workParameterSets.MeasData.Chips[tempUDTIndices.Chip].Targets[tempUDTIndices.Target].ValidTarget = i32TargetValid;
                            workParameterSets.MeasData.Chips[tempUDTIndices.Chip].Targets[tempUDTIndices.Target].TargetAbsBinPos = i32TargetAbsBinPos;
                            workParameterSets.MeasData.Chips[tempUDTIndices.Chip].Targets[tempUDTIndices.Target].TargetPreAbsBinPos = i32TargetPreAbsBinPos;
                        }
                    }
                }
            }
            // Every branch except a completed FreqRangeSet ends here with false.
            return false;
        }


          
        // This function fills a list with signals representind all interpreted messages to be send
        // This list will be the list for all messages to be send virtually to the external hardware interface and be
        // shown in the Raw Data output window in SmartWave by adding these messages to the external HW incoming CAN and to
        // to the mon file if calibration is running
        // 1. NEW UpdateSwitchWPS shall be added in case new WPS has been added - "UpdateSwitchWPS thisCorrectUpdateSwitchWPS" will be with correct enum value
        internal bool UnInterpreteWPS(WorkParameterSets wps, out List<InterpretedCANMessage> interpretedMessagesToSend)
        {
            // Builds the outgoing messages for the set types listed; any other UpdateSwitch value
            // leaves the list empty.
            interpretedMessagesToSend = new List<InterpretedCANMessage>();
            switch (wps.UpdateSwitch)
            {
                case UpdateSwitchWPS.ACCC:
                    UnInterpreteACCC(wps, ref interpretedMessagesToSend);
                    break;
                case UpdateSwitchWPS.FreqRangeSet:
                    UnInterpreteFreqRangeSet(wps, ref interpretedMessagesToSend);
                    break;

                case UpdateSwitchWPS.FreqRangeSet2_HF_Tx_Ant0:
                case UpdateSwitchWPS.FreqRangeSet2_HF_Tx_Ant1:
                case UpdateSwitchWPS.FreqRangeSet2_BASE_Tx_Ant0:
                case UpdateSwitchWPS.FreqRangeSet2_BASE_Tx_Ant1:
                    UnInterpreteFreqRangeSet2(wps, ref interpretedMessagesToSend);
                    break;
            }
               // The result is false in every case; callers use the out list.
               return false;
        }


        /// <summary>
        /// Copies signals into the public fields of any object by name, through reflection. Each
        /// non-float signal is matched by AliasName, or by Name when the alias is empty, and the
        /// first field of that name receives the value unchanged, so its runtime type must suit the
        /// field or SetValue throws. The result is true only if every non-float signal found a
        /// field; an empty list, or one with only float signals, gives true.
        /// </summary>
        private bool ReadSignalList(List<Signal> list, object wps)
        {
            int i32SignalListCount = 0;
            int i32FoundDimensions = 0;
            foreach (Signal s in list)
            {
                // Float signals are not counted at all, so they neither help nor hurt the result.
                if (s.DataType == DataType.SP_FLOAT)
                {
                    continue;
                }
                i32SignalListCount++;
                foreach (FieldInfo f in wps.GetType().GetFields())
                {
                    // Example: three non-float signals, one of them without a field, give 3
                    // against 2 and return false, although the other two were written.
                    string strCompareName = string.IsNullOrEmpty(s.AliasName) ? s.Name : s.AliasName;
                    if (strCompareName == f.Name)
                    {
                        f.SetValue(wps, s.Value);
                        i32FoundDimensions++;
                        break;
                    }
                }
            }
            return i32SignalListCount == i32FoundDimensions;
        }

        /// <summary>
        /// Generic form for sets that list the names they expect. Each non-float signal, matched by
        /// Name only and optionally renamed through ExtraTestDict, is recorded in
        /// FoundSignalsDictionary under the first expected entry whose ToString equals it. Without
        /// an expected list nothing is read and false is returned.
        /// </summary>
        private bool ReadSignalList<T>(List<Signal> list, InterpretedWorkparsetAbstractClass<T> wps, Dictionary<string, T> ExtraTestDict)
        {
            if (wps.TExpectedSignalsList == null)
            {
                return false;
            }

            List<T> TsignalNameList = wps.TExpectedSignalsList;
            int i32SignalListCount = 0;
            int i32FoundDimensions = 0;
            foreach (Signal s in list)
            {
                if (s.DataType == DataType.SP_FLOAT)
                {
                    continue;
                }
                i32SignalListCount++;

                // When ExtraTestDict has the received name, the text of its mapped entry is
                // searched instead of the received name.
                bool bExtraDicHasname = ExtraTestDict.ContainsKey(s.Name);
                string sSearchName = s.Name;
                if (bExtraDicHasname)
                {
                    sSearchName = ExtraTestDict[s.Name].ToString();
                }

                foreach(T tSearchName in TsignalNameList)
                {
                    if (sSearchName == tSearchName.ToString())
                    {
                        // A name already recorded is not stored again and does not count, so a
                        // repeated signal makes the result false.
                        if (!wps.FoundSignalsDictionary.ContainsKey(tSearchName))
                        {
                            wps.FoundSignalsDictionary.Add(tSearchName, s.Value);
                            i32FoundDimensions++;
                            break;
                        }
                    }
                }
            }

            return i32SignalListCount == i32FoundDimensions;
        }

        /// <summary>
        /// Same as the overload above, with no renaming.
        /// </summary>
        private bool ReadSignalList<T>(List<Signal> list, InterpretedWorkparsetAbstractClass<T> wps)
        {
            return ReadSignalList<T>(list, wps, new Dictionary<string, T>());
        }


        /// <summary>
        /// Rebuilds one FreqRangeSet message from wps.UpdatedUDTIndices: modifier
        /// caliModifierOffset + 1040 + MessageOffset, the UDT index signal first, then the fields
        /// belonging to that offset. Offset 6 adds the message, channel and object index signals
        /// and the values of one raw point, selected by Message. CreateSignal yields null for an
        /// unknown field, and that null is added to the list as it is.
        /// </summary>
        private void UnInterpreteFreqRangeSet(WorkParameterSets wps, ref List<InterpretedCANMessage> interpretedMessagesToSend)
        {

            InterpretedCANMessage cannew = new InterpretedCANMessage();
            FreqRangeSet frs = wps.MeasData.FreqRangeSet;
            UpdatedUDTIndices ui = wps.UpdatedUDTIndices;

            cannew.Identifier = uWorkparsetIdentifier;
            cannew.can = i32WorkparsetCan;
            // Here MessageOffset is read as 0 to 6, so offset 6 gives 11046 with the default base.
            cannew.Modifier = caliModifierOffset + 1040 + ui.MessageOffset;

            cannew.SignalList = new List<Basic.CANSpec.Signal>();
            Signal cFSRSignal = new Signal();
            cFSRSignal.Name = strUDTIndexModeSingal;
            cFSRSignal.Value = cannew.Modifier;
            cannew.SignalList.Add(cFSRSignal);
            if (ui.MessageOffset == 0)
            {
                // Each lambda ignores its parameter; only the member name of its body is used.
                cannew.SignalList.Add(CreateSignal(frs, GetFieldName(x => frs.i32_center_frequency)));
                cannew.SignalList.Add(CreateSignal(frs, GetFieldName(x => frs.i16_cal_year)));
            }
            else if (ui.MessageOffset == 1)
            {
                cannew.SignalList.Add(CreateSignal(frs, GetFieldName(x => frs.u32_center_pseudodac)));
                cannew.SignalList.Add(CreateSignal(frs, GetFieldName(x => frs.i16_cal_month)));
            }
            else if (ui.MessageOffset == 2)
            {
                cannew.SignalList.Add(CreateSignal(frs, GetFieldName(x => frs.i32_ctap_frequency)));
                cannew.SignalList.Add(CreateSignal(frs, GetFieldName(x => frs.i16_cal_day)));
            }
            else if (ui.MessageOffset == 3)
            {
                cannew.SignalList.Add(CreateSignal(frs, GetFieldName(x => frs.u16_raw_frequency_select)));
                cannew.SignalList.Add(CreateSignal(frs, GetFieldName(x => frs.u16_opt_tx_power_selector)));
                cannew.SignalList.Add(CreateSignal(frs, GetFieldName(x => frs.u16_ctap_dacvalue)));
            }
            else if (ui.MessageOffset == 4)
            {
                cannew.SignalList.Add(CreateSignal(frs, GetFieldName(x => frs.u16_nof_rx_antennas)));
                cannew.SignalList.Add(CreateSignal(frs, GetFieldName(x => frs.u16_nof_rx_channels)));
                cannew.SignalList.Add(CreateSignal(frs, GetFieldName(x => frs.u16_nof_tx_power_measures)));
            }
            else if (ui.MessageOffset == 5)
            {
                cannew.SignalList.Add(CreateSignal(frs, GetFieldName(x => frs.u16_nof_pll_measurements)));
                cannew.SignalList.Add(CreateSignal(frs, GetFieldName(x => frs.u16_nof_freq_measurements)));
                cannew.SignalList.Add(CreateSignal(frs, GetFieldName(x => frs.Nof_Obj)));
            }
            else if (ui.MessageOffset == 6)
            {
                Signal cMessageOffsetIndex = new Signal();
                cMessageOffsetIndex.Name = "Modsig_u4_message_index";
                cMessageOffsetIndex.Value = ui.Message;
                cannew.SignalList.Add(cMessageOffsetIndex);

                Signal cChannelIndexIndex = new Signal();
                cChannelIndexIndex.Name = "Modsig_u4_chan_index";
                cChannelIndexIndex.Value = ui.Channel;
                cannew.SignalList.Add(cChannelIndexIndex);

                Signal cObjectIndex = new Signal();
                cObjectIndex.Name = "Object_Number";
                cObjectIndex.Value = ui.ObjectNumber;
                cannew.SignalList.Add(cObjectIndex);

                // Message numbers 0 to 4 select the same value groups that ProcessParsetMessage
                // stores per message.
                if (ui.Message == 0)
                {
                    cannew.SignalList.Add(CreateSignal(frs.RawFreqPoints[ui.ObjectNumber], GetFieldName(x => frs.RawFreqPoints[ui.ObjectNumber].i32_raw_frequency)));
                }
                if (ui.Message == 1)
                {
                    cannew.SignalList.Add(CreateSignal(frs.RawFreqPoints[ui.ObjectNumber], GetFieldName(x => frs.RawFreqPoints[ui.ObjectNumber].u16_raw_freq_select)));
                    cannew.SignalList.Add(CreateSignal(frs.RawFreqPoints[ui.ObjectNumber], GetFieldName(x => frs.RawFreqPoints[ui.ObjectNumber].u16_dac_value)));
                }
                if (ui.Message == 2)
                {
                    cannew.SignalList.Add(CreateSignal(frs.RawFreqPoints[ui.ObjectNumber], GetFieldName(x => frs.RawFreqPoints[ui.ObjectNumber].i16_measured_power)));
                }
                if (ui.Message == 3)
                {
                    // Channel values are sent under the prefix plus channel number that
                    // ProcessParsetMessage expects.
                    cannew.SignalList.Add(new Signal(fsrAmplitude + ui.Channel.ToString(), frs.RawFreqPoints[ui.ObjectNumber].ChannelAmplitudes[ui.Channel] ));
                    cannew.SignalList.Add(new Signal(fsrPower + ui.Channel.ToString(), frs.RawFreqPoints[ui.ObjectNumber].ChannelPower[ui.Channel]));                }

                if (ui.Message == 4)
                {
                    cannew.SignalList.Add(new Signal(fsrDiffPhase + ui.Channel.ToString(), frs.RawFreqPoints[ui.ObjectNumber].ChannelDiffPhase[ui.Channel]));
                }
            }
            // Exactly one message is produced per call.
            interpretedMessagesToSend.Add(cannew);
        }

        /// <summary>
        /// FreqRangeSet2 messages come from the set's own UnInterprete, keyed by message number.
        /// Each goes out at caliModifierOffset + the enum value + that number, led by the UDT index
        /// signal.
        /// </summary>
        private void UnInterpreteFreqRangeSet2(WorkParameterSets wps, ref List<InterpretedCANMessage> interpretedMessagesToSend)
        {
            FreqRangeSetData2 frs = wps.MeasData.FreqRangeSet2;
            UpdateSwitchWPS update = wps.UpdateSwitch;

           foreach(KeyValuePair<int, List<Signal>> Message in frs.UnInterprete())
            {
                int i32MessageNumber = Message.Key;

                InterpretedCANMessage UnIntMsg = new InterpretedCANMessage();

                UnIntMsg.Identifier = uWorkparsetIdentifier;
                UnIntMsg.can = i32WorkparsetCan;
                // Example: key 0 gives the type's header modifier and key 1 its data modifier.
                UnIntMsg.Modifier = caliModifierOffset + (int) update + i32MessageNumber;

                UnIntMsg.SignalList = new List<Basic.CANSpec.Signal>();
                Signal cFSRSignal = new Signal();
                cFSRSignal.Name = strUDTIndexModeSingal;
                cFSRSignal.Value = UnIntMsg.Modifier;
                UnIntMsg.SignalList.Add(cFSRSignal);

                UnIntMsg.SignalList.AddRange(Message.Value);

                interpretedMessagesToSend.Add(UnIntMsg);
            }
        }

        /// <summary>
        /// Reads one TMIB status message. Each modifier offset from 0 to 5 (30000 to 30005) has its
        /// own expected names, matched through the MsgNameClass lists with AliasName preferred, and
        /// true is returned only if all names of that message were found. Offset 0 creates a new
        /// TMIBStatus object that later messages write into, so the others must follow it.
        /// </summary>
        private bool ProcessTmibStatusMessage(InterpretedCANMessage caliInputData)
        {
            int i32StartMsgNumber = GeneralTMIBStatusStartOffset;

            int receivedSignalCounterTmibStatus = 0;
            string currentName = string.Empty;

            bool bAlwaysFillWorkparset = false;

            if (caliInputData.Modifier == (i32StartMsgNumber) + 0)
            {
                receivedSignalCounterTmibStatus = 0;

                uint u32_StatusFlags = 0;
                uint u32_ErrorFlag = 0;
                uint u32_NofConnectedUmrr = 0;
                uint u32_NofAssignedUmrr = 0;

                foreach (Signal s in caliInputData.SignalList)
                {
                    currentName = string.IsNullOrEmpty(s.AliasName) ? s.Name : s.AliasName;
                    // Each name is checked against every list, so a name present in two lists
                    // counts twice.
                    if (TMIBStatusInterpretedParsetClass.MsgNameClass.StatusFlags.Contains(currentName))
                    {
                        u32_StatusFlags = Convert.ToUInt32(s.Value);
                        receivedSignalCounterTmibStatus++;
                    }
                    if (TMIBStatusInterpretedParsetClass.MsgNameClass.ErrorFlag.Contains(currentName))
                    {
                        u32_ErrorFlag = Convert.ToUInt32(s.Value);
                        receivedSignalCounterTmibStatus++;
                    }
                    if (TMIBStatusInterpretedParsetClass.MsgNameClass.NofConnectedUmrr.Contains(currentName))
                    {
                        u32_NofConnectedUmrr = Convert.ToUInt32(s.Value);
                        receivedSignalCounterTmibStatus++;
                    }
                    if (TMIBStatusInterpretedParsetClass.MsgNameClass.NofAssignedUmrr.Contains(currentName))
                    {
                        u32_NofAssignedUmrr = Convert.ToUInt32(s.Value);
                        receivedSignalCounterTmibStatus++;
                    }
                }


                // The status object is replaced only when all four header values are present;
                // otherwise the previous object stays and false is returned.
                if (receivedSignalCounterTmibStatus == 4)
                {
                    TMIBStatusInterpretedParsetClass cNewTMIB = new TMIBStatusInterpretedParsetClass();
                    cNewTMIB.StatusFlags = u32_StatusFlags;
                    cNewTMIB.ErrorFlag = u32_ErrorFlag;
                    cNewTMIB.NofConnectedUmrr = u32_NofConnectedUmrr;
                    cNewTMIB.NofAssignedUmrr = u32_NofAssignedUmrr;

                    workParameterSets.MeasData.TMIBStatus = cNewTMIB;
                    bAlwaysFillWorkparset = true;
                }
            }

            // Values from later messages are written as they are found, even when the message as a
            // whole fails the count.
            if (caliInputData.Modifier == (i32StartMsgNumber) + 1)
            {
                receivedSignalCounterTmibStatus = 0;

                foreach (Signal s in caliInputData.SignalList)
                {
                    currentName = string.IsNullOrEmpty(s.AliasName) ? s.Name : s.AliasName;

                    if (TMIBStatusInterpretedParsetClass.MsgNameClass.TmibId.Contains(currentName))
                    {
                        workParameterSets.MeasData.TMIBStatus.TmibId = Convert.ToUInt32(s.Value);
                        receivedSignalCounterTmibStatus++;
                    }
                    if (TMIBStatusInterpretedParsetClass.MsgNameClass.Runtime.Contains(currentName))
                    {
                        // Runtime is stored both in the time data and on the status object.
                        workParameterSets.MeasData.TMIBStatus.cTimeData.u32Runtime = Convert.ToUInt32(s.Value);
                        workParameterSets.MeasData.TMIBStatus.Runtime = Convert.ToUInt32(s.Value);
                        receivedSignalCounterTmibStatus++;
                    }
                }

                if (receivedSignalCounterTmibStatus == 2)
                {
                    bAlwaysFillWorkparset = true;
                }
            }

            // Offset 2 carries second, minute, hour, day and month, and all five are needed.
            if (caliInputData.Modifier == (i32StartMsgNumber) + 2)
            {
                receivedSignalCounterTmibStatus = 0;

                foreach (Signal s in caliInputData.SignalList)
                {
                    currentName = string.IsNullOrEmpty(s.AliasName) ? s.Name : s.AliasName;
                    if (TMIBStatusInterpretedParsetClass.MsgNameClass.TimeSecond.Contains(currentName))
                    {
                        workParameterSets.MeasData.TMIBStatus.cTimeData.u32Second = Convert.ToUInt32(s.Value);
                        receivedSignalCounterTmibStatus++;
                    }
                    if (TMIBStatusInterpretedParsetClass.MsgNameClass.TimeMinute.Contains(currentName))
                    {
                        workParameterSets.MeasData.TMIBStatus.cTimeData.u32Minute = Convert.ToUInt32(s.Value);
                        receivedSignalCounterTmibStatus++;
                    }
                    if (TMIBStatusInterpretedParsetClass.MsgNameClass.TimeHour.Contains(currentName))
                    {
                        workParameterSets.MeasData.TMIBStatus.cTimeData.u32Hour = Convert.ToUInt32(s.Value);
                        receivedSignalCounterTmibStatus++;
                    }
                    if (TMIBStatusInterpretedParsetClass.MsgNameClass.TimeDay.Contains(currentName))
                    {
                        workParameterSets.MeasData.TMIBStatus.cTimeData.u32Day = Convert.ToUInt32(s.Value);
                        receivedSignalCounterTmibStatus++;
                    }
                    if (TMIBStatusInterpretedParsetClass.MsgNameClass.TimeMonth.Contains(currentName))
                    {
                        workParameterSets.MeasData.TMIBStatus.cTimeData.u32Month = Convert.ToUInt32(s.Value);
                        receivedSignalCounterTmibStatus++;
                    }
                }

                if (receivedSignalCounterTmibStatus == 5)
                {
                    bAlwaysFillWorkparset = true;
                }
            }

            if (caliInputData.Modifier == (i32StartMsgNumber) + 3)
            {
                receivedSignalCounterTmibStatus = 0;

                foreach (Signal s in caliInputData.SignalList)
                {
                    currentName = string.IsNullOrEmpty(s.AliasName) ? s.Name : s.AliasName;
                    if (TMIBStatusInterpretedParsetClass.MsgNameClass.TimeYear.Contains(currentName))
                    {
                        workParameterSets.MeasData.TMIBStatus.cTimeData.u32Year = Convert.ToUInt32(s.Value);
                        receivedSignalCounterTmibStatus++;
                    }
                    if (TMIBStatusInterpretedParsetClass.MsgNameClass.Lifetime.Contains(currentName))
                    {
                        workParameterSets.MeasData.TMIBStatus.Lifetime = Convert.ToUInt32(s.Value);
                        receivedSignalCounterTmibStatus++;
                    }
                }

                if (receivedSignalCounterTmibStatus == 2)
                {
                    bAlwaysFillWorkparset = true;
                }
            }

            if (caliInputData.Modifier == (i32StartMsgNumber) + 4)
            {
                // Story: TMIB software version - handle floats good in Datapro
                receivedSignalCounterTmibStatus = 0;

                foreach (Signal s in caliInputData.SignalList)
                {                    
                    currentName = string.IsNullOrEmpty(s.AliasName) ? s.Name : s.AliasName;
                    if (TMIBStatusInterpretedParsetClass.MsgNameClass.Firmwareversion.Contains(currentName))
                    {
                        workParameterSets.MeasData.TMIBStatus.Firmwareversion = Convert.ToSingle(s.Value);
                        receivedSignalCounterTmibStatus++;
                    }
                }

                if (receivedSignalCounterTmibStatus == 1)
                {
                    bAlwaysFillWorkparset = true;
                }
            }

            if (caliInputData.Modifier == (i32StartMsgNumber) + 5)
            {
                receivedSignalCounterTmibStatus = 0;

                foreach (Signal s in caliInputData.SignalList)
                {
                    currentName = string.IsNullOrEmpty(s.AliasName) ? s.Name : s.AliasName;
                    if (TMIBStatusInterpretedParsetClass.MsgNameClass.VersionAtx.Contains(currentName))
                    {
                        workParameterSets.MeasData.TMIBStatus.VersionAtx = Convert.ToUInt32(s.Value);
                        receivedSignalCounterTmibStatus++;
                    }
                    if (TMIBStatusInterpretedParsetClass.MsgNameClass.ProductNumber.Contains(currentName))
                    {
                        workParameterSets.MeasData.TMIBStatus.ProductNumber = Convert.ToUInt32(s.Value);
                        receivedSignalCounterTmibStatus++;
                    }
                }

                if (receivedSignalCounterTmibStatus == 2)
                {
                    bAlwaysFillWorkparset = true;
                }
            }

            if (caliInputData.Modifier == (i32StartMsgNumber) + 6)
            {
                // Story TMIB temperature - another from type floatof
                receivedSignalCounterTmibStatus = 0;

                foreach (Signal s in caliInputData.SignalList)
                {
                    currentName = string.IsNullOrEmpty(s.AliasName) ? s.Name : s.AliasName;
                    if (TMIBStatusInterpretedParsetClass.MsgNameClass.Temperature.Contains(currentName))
                    {
                        workParameterSets.MeasData.TMIBStatus.Temperature = Convert.ToSingle(s.Value);
                        receivedSignalCounterTmibStatus++;
                    }
                }

                if (receivedSignalCounterTmibStatus == 1)
                {
                    bAlwaysFillWorkparset = true;
                }
            }

            return bAlwaysFillWorkparset;
        }

        /// <summary>
        /// Reads one Stellaris task status message. 30025 gives the task count and output version,
        /// 30026 creates a task entry keyed by its object number, and 30027 completes an existing
        /// entry. True is returned when all names of the message were found.
        /// </summary>
        private bool ProcessStellarisTaskStatusMessage(InterpretedCANMessage caliInputData)
        {
            int i32StartMsgNumber = GeneralStellarisTaskStatusStartOffset;

            int receivedSignalCounterStellarisTaskStatus = 0;
            uint u32Object_number = 0;
            bool bAlwaysFillWorkparset = false;

            if (caliInputData.Modifier == (i32StartMsgNumber) + 0)
            {
                uint u32Nof_Tasks = 0;
                uint u32OutputVersion = 0;

                foreach (Signal s in caliInputData.SignalList)
                {
                    // 8 * 16Bit
                    if (GeneralStellarisTaskStatusClass.MsgNameClass.NumberOfTasks.Contains(s.Name))
                    {
                        u32Nof_Tasks = Convert.ToUInt32(s.Value);
                        receivedSignalCounterStellarisTaskStatus++;
                    }

                    if (GeneralStellarisTaskStatusClass.MsgNameClass.OutputVersion.Contains(s.Name))
                    {
                        u32OutputVersion = Convert.ToUInt32(s.Value);
                        receivedSignalCounterStellarisTaskStatus++;
                    }

                    // This check sits inside the loop, so both values are stored as soon as the
                    // second of them is seen.
                    if (receivedSignalCounterStellarisTaskStatus == 2)
                    {
                        workParameterSets.MeasData.GeneralStellarisTaskStatus.u32NofTasks = u32Nof_Tasks;
                        workParameterSets.MeasData.GeneralStellarisTaskStatus.u32OutputVersion = u32OutputVersion;
                        bAlwaysFillWorkparset = true;
                    }
                }
            }

            // u32Object_number starts at 0 on each call and holds only the value from this
            // message.
            if (caliInputData.Modifier == (i32StartMsgNumber) + 1)
            {

                uint u32Errorflag_0 = 0;
                uint u32Nof_data_Queue_low = 0;


                foreach (Signal s in caliInputData.SignalList)
                {                    
                    // 3 * 16Bit 
                    if (GeneralStellarisTaskStatusClass.MsgNameClass.ObjectNumber.Contains(s.Name))
                    {
                        u32Object_number = Convert.ToUInt32(s.Value);
                        receivedSignalCounterStellarisTaskStatus++;
                    }
                    if (GeneralStellarisTaskStatusClass.MsgNameClass.NofDataQueueLow.Contains(s.Name))
                    {
                        u32Nof_data_Queue_low = Convert.ToUInt32(s.Value);
                        receivedSignalCounterStellarisTaskStatus++;
                    }
                    if (GeneralStellarisTaskStatusClass.MsgNameClass.ErrorFlag0.Contains(s.Name))
                    {
                        u32Errorflag_0 = Convert.ToUInt32(s.Value);
                        receivedSignalCounterStellarisTaskStatus++;
                    }
                }

                // The entry is added with the flag for its first part set; Messages is keyed by
                // the object number.
                if (receivedSignalCounterStellarisTaskStatus == 3)
                {
                    GeneralStellarisTaskStatusSingleMessageClass cNewTask = new GeneralStellarisTaskStatusSingleMessageClass();
                    cNewTask.u32Errorflag_0 = u32Errorflag_0;
                    cNewTask.u32Nof_data_Queue_low = u32Nof_data_Queue_low;
                    cNewTask.bPartMsg01Read = true;
                    workParameterSets.MeasData.GeneralStellarisTaskStatus.Messages.Add(u32Object_number,cNewTask);
                    bAlwaysFillWorkparset = true;
                }
            }
            if (caliInputData.Modifier == (i32StartMsgNumber) + 2)
            {
                uint u32Nof_data_Queue_high = 0;
                uint u32Errorflag_1 = 0;

                foreach (Signal s in caliInputData.SignalList)
                {
                    if (GeneralStellarisTaskStatusClass.MsgNameClass.ObjectNumber.Contains(s.Name))
                    {
                        u32Object_number = Convert.ToUInt32(s.Value);
                        receivedSignalCounterStellarisTaskStatus++;
                    }
                    if (GeneralStellarisTaskStatusClass.MsgNameClass.NofDataQueueHigh.Contains(s.Name))
                    {
                        u32Nof_data_Queue_high = Convert.ToUInt32(s.Value);
                        receivedSignalCounterStellarisTaskStatus++;
                    }
                    if (GeneralStellarisTaskStatusClass.MsgNameClass.ErrorFlag1.Contains(s.Name))
                    {
                        u32Errorflag_1 = Convert.ToUInt32(s.Value);
                        receivedSignalCounterStellarisTaskStatus++;
                    }
                }

                if (receivedSignalCounterStellarisTaskStatus == 3)
                {
                    // Only entries whose object number is below the count of stored entries are
                    // completed; the message still returns true when all three names were present.
                    if (workParameterSets.MeasData.GeneralStellarisTaskStatus.Messages.Count > (int)u32Object_number)
                    {
                        GeneralStellarisTaskStatusSingleMessageClass cTask = workParameterSets.MeasData.GeneralStellarisTaskStatus.Messages[u32Object_number];
                        cTask.u32Errorflag_1 = u32Errorflag_1;
                        cTask.u32Nof_data_Queue_high = u32Nof_data_Queue_high;
                        cTask.bPartMsg02Read = true;
                    }

                    bAlwaysFillWorkparset = true;
                }
            }
            return bAlwaysFillWorkparset;
        }

        /// <summary>
        /// Reads one Stellaris info message. Offset 0 creates a new StellarisTag object that the
        /// later messages fill, offset 5 is accepted without reading any signal, and offset 6
        /// carries temperature and active configuration.
        /// </summary>
        private bool ProcessStellarisMessage(InterpretedCANMessage caliInputData)
        {
            int i32StartMsgNumber = GeneralStellarisInfoStartOffset;

            int receivedSignalCounterStellarisTag = 0;
            string currentName = string.Empty;

            bool bAlwaysFillWorkparset = false;

            if (caliInputData.Modifier == (i32StartMsgNumber) + 0)
            {
                receivedSignalCounterStellarisTag = 0;

                int i32_StatusFlags = 0;

                foreach (Signal s in caliInputData.SignalList)
                {
                    currentName = string.IsNullOrEmpty(s.AliasName) ? s.Name : s.AliasName;

                    if (StellarisTagInterpretedparsetClass.MsgNameClass.StatusFlags.Contains(currentName))
                    {
                        i32_StatusFlags = Convert.ToInt32(s.Value);
                        receivedSignalCounterStellarisTag++;
                    }
                }

                // The tag is replaced only when the status flags are present.
                if (receivedSignalCounterStellarisTag == 1)
                {
                    StellarisTagInterpretedparsetClass cNewStellaris = new StellarisTagInterpretedparsetClass();
                    cNewStellaris.StatusFlags = i32_StatusFlags;

                    workParameterSets.MeasData.StellarisTag = cNewStellaris;
                    bAlwaysFillWorkparset = true;
                }
            }

            if (caliInputData.Modifier == (i32StartMsgNumber) + 1)
            {
                receivedSignalCounterStellarisTag = 0;

                foreach (Signal s in caliInputData.SignalList)
                {
                    currentName = string.IsNullOrEmpty(s.AliasName) ? s.Name : s.AliasName;

                    if (StellarisTagInterpretedparsetClass.MsgNameClass.Runtime.Contains(currentName))
                    {
                        workParameterSets.MeasData.StellarisTag.cTimeData.u32Runtime = Convert.ToUInt32(s.Value);
                        workParameterSets.MeasData.StellarisTag.Runtime = Convert.ToUInt32(s.Value);
                        receivedSignalCounterStellarisTag++;
                    }
                }
                if (receivedSignalCounterStellarisTag == 1)
                {
                    bAlwaysFillWorkparset = true;
                }
            }

            if (caliInputData.Modifier == (i32StartMsgNumber) + 2)
            {
                receivedSignalCounterStellarisTag = 0;

                foreach (Signal s in caliInputData.SignalList)
                {
                    currentName = string.IsNullOrEmpty(s.AliasName) ? s.Name : s.AliasName;

                    if (StellarisTagInterpretedparsetClass.MsgNameClass.TimeSecond.Contains(currentName))
                    {
                        workParameterSets.MeasData.StellarisTag.cTimeData.u32Second = Convert.ToUInt32(s.Value);
                        receivedSignalCounterStellarisTag++;
                    }
                    if (StellarisTagInterpretedparsetClass.MsgNameClass.TimeMinute.Contains(currentName))
                    {
                        workParameterSets.MeasData.StellarisTag.cTimeData.u32Minute = Convert.ToUInt32(s.Value);
                        receivedSignalCounterStellarisTag++;
                    }
                    if (StellarisTagInterpretedparsetClass.MsgNameClass.TimeHour.Contains(currentName))
                    {
                        workParameterSets.MeasData.StellarisTag.cTimeData.u32Hour = Convert.ToUInt32(s.Value);
                        receivedSignalCounterStellarisTag++;
                    }
                    if (StellarisTagInterpretedparsetClass.MsgNameClass.TimeDay.Contains(currentName))
                    {
                        workParameterSets.MeasData.StellarisTag.cTimeData.u32Day = Convert.ToUInt32(s.Value);
                        receivedSignalCounterStellarisTag++;
                    }
                    if (StellarisTagInterpretedparsetClass.MsgNameClass.TimeMonth.Contains(currentName))
                    {
                        workParameterSets.MeasData.StellarisTag.cTimeData.u32Month = Convert.ToUInt32(s.Value);
                        receivedSignalCounterStellarisTag++;
                    }
                }

                if (receivedSignalCounterStellarisTag == 5)
                {
                    bAlwaysFillWorkparset = true;
                }
            }

            if (caliInputData.Modifier == (i32StartMsgNumber) + 3)
            {
                receivedSignalCounterStellarisTag = 0;

                foreach (Signal s in caliInputData.SignalList)
                {
                    currentName = string.IsNullOrEmpty(s.AliasName) ? s.Name : s.AliasName;

                    if (StellarisTagInterpretedparsetClass.MsgNameClass.TimeYear.Contains(currentName))
                    {
                        workParameterSets.MeasData.StellarisTag.cTimeData.u32Year = Convert.ToUInt32(s.Value);
                        receivedSignalCounterStellarisTag++;
                    }
                    if (StellarisTagInterpretedparsetClass.MsgNameClass.Lifetime.Contains(currentName))
                    {
                        workParameterSets.MeasData.StellarisTag.Lifetime = Convert.ToUInt32(s.Value);
                        receivedSignalCounterStellarisTag++;
                    }
                }

                if (receivedSignalCounterStellarisTag == 2)
                {
                    bAlwaysFillWorkparset = true;
                }
            }

            if (caliInputData.Modifier == (i32StartMsgNumber) + 4)
            {
                receivedSignalCounterStellarisTag = 0;

                foreach (Signal s in caliInputData.SignalList)
                {
                    currentName = string.IsNullOrEmpty(s.AliasName) ? s.Name : s.AliasName;

                    if (StellarisTagInterpretedparsetClass.MsgNameClass.FirmwareVersion.Contains(currentName))
                    {
                        workParameterSets.MeasData.StellarisTag.Firmwareversion = Convert.ToSingle(s.Value);
                        receivedSignalCounterStellarisTag++;
                    }
                }

                if (receivedSignalCounterStellarisTag == 1)
                {
                    bAlwaysFillWorkparset = true;
                }
            }

            // Offset 5 carries nothing that is read here and always succeeds.
            if (caliInputData.Modifier == (i32StartMsgNumber) + 5)
            { 
                receivedSignalCounterStellarisTag = 0;

                bAlwaysFillWorkparset = true;
            }

            if (caliInputData.Modifier == (i32StartMsgNumber) + 6)
            {
                receivedSignalCounterStellarisTag = 0;

                foreach (Signal s in caliInputData.SignalList)
                {
                    currentName = string.IsNullOrEmpty(s.AliasName) ? s.Name : s.AliasName;

                    if (StellarisTagInterpretedparsetClass.MsgNameClass.Temperature.Contains(currentName))
                    {
                        workParameterSets.MeasData.StellarisTag.Temperature = Convert.ToSingle(s.Value);
                        receivedSignalCounterStellarisTag++;
                    }

                    if (StellarisTagInterpretedparsetClass.MsgNameClass.ActiveConfig.Contains(currentName))
                    {
                        workParameterSets.MeasData.StellarisTag.ActiveConfig = Convert.ToUInt16(s.Value);
                        receivedSignalCounterStellarisTag++;
                    }
                }

                if (receivedSignalCounterStellarisTag == 2)
                {
                    bAlwaysFillWorkparset = true;
                }
            }
   
            return bAlwaysFillWorkparset;
        }

        /// <summary>
        /// Reads one error frequency message. 30080 creates a new StellarisErrorFrequencyClass with
        /// the task count. Every other message needs a task number followed by two error entries
        /// whose names start with one of the ErrorNumber prefixes; the rest of such a name is the
        /// sub error number.
        /// </summary>
        private bool ProcessStellarisErrorFrequency(InterpretedCANMessage caliInputData)
        {
            int i32StartMsgNumber = StellarisErrorFrequencyStartOffset;

            int receivedSignalCounterStellarisErrorFrequency = 0;
            // Two error entries per task message; with the task number that makes three signals.
            int iTargetNrExpected = 2;

            string currentName = string.Empty;

            bool bAlwaysFillWorkparset = false;

            if (caliInputData.Modifier == (i32StartMsgNumber) + 0)
            {
                uint u32Nof_tasks = 0;

                foreach (Signal s in caliInputData.SignalList)
                {
                    currentName = string.IsNullOrEmpty(s.AliasName) ? s.Name : s.AliasName;

                    if (StellarisErrorFrequencyClass.MsgNameClass.NumberOfTasks.Contains(currentName))
                    {
                        u32Nof_tasks = Convert.ToUInt32(s.Value);
                        receivedSignalCounterStellarisErrorFrequency++;
                        break;
                    }
                }

                if (receivedSignalCounterStellarisErrorFrequency == 1)
                {
                    // A new header discards all task data collected under the previous one.
                    workParameterSets.MeasData.StellarisErrorFrequency = new StellarisErrorFrequencyClass();
                    workParameterSets.MeasData.StellarisErrorFrequency.u32NofTasks = u32Nof_tasks;
                    bAlwaysFillWorkparset = true;
                }
            }
            else
            {
                uint u32Task = 0;

                foreach (Signal s in caliInputData.SignalList)
                {
                    currentName = string.IsNullOrEmpty(s.AliasName) ? s.Name : s.AliasName;

                    if (StellarisErrorFrequencyClass.MsgNameClass.TaskNumber.Contains(currentName))
                    {
                        u32Task = Convert.ToUInt32(s.Value);
                        // A task number seen before reuses its entry, so repeated rounds add to
                        // the same task.
                        if (!workParameterSets.MeasData.StellarisErrorFrequency.TasksDict.ContainsKey(u32Task))
                        {
                            workParameterSets.MeasData.StellarisErrorFrequency.TasksDict.Add(u32Task, new StellarisErrorFrequencyClass.SingleTaskClass());
                        }
                        receivedSignalCounterStellarisErrorFrequency++;
                    }

                    foreach (string strCompareTagetNr in StellarisErrorFrequencyClass.MsgNameClass.ErrorNumber)
                    {
                        // Error entries count only after the task number and only up to two; error
                        // signals that come before the task number in the list are ignored.
                        if (currentName.StartsWith(strCompareTagetNr) && receivedSignalCounterStellarisErrorFrequency > 0  && receivedSignalCounterStellarisErrorFrequency < iTargetNrExpected + 1 && workParameterSets.MeasData.StellarisErrorFrequency.TasksDict.ContainsKey(u32Task))
                        {
                            uint u32ErrorNumber = Convert.ToUInt32(s.Value);
                            uint u32SubErrorNumber = 0;
                            // A name whose remainder after the prefix is not a whole number is
                            // skipped. Example: the prefix followed by 3 gives sub error 3.
                            if (uint.TryParse(currentName.Replace(strCompareTagetNr, string.Empty), out u32SubErrorNumber))
                            {
                                if (workParameterSets.MeasData.StellarisErrorFrequency.TasksDict[u32Task].ErrorDict.ContainsKey(u32SubErrorNumber))
                                {
                                    // A sub error number already stored for this task stops the
                                    // search without counting, so the message fails the count of
                                    // three.
                                    break; 
                                }
                                workParameterSets.MeasData.StellarisErrorFrequency.TasksDict[u32Task].ErrorDict.Add(u32SubErrorNumber, u32ErrorNumber);
                                receivedSignalCounterStellarisErrorFrequency++;
                                break;
                            }
                        }
                    }
                }

                // True when the task number and two new error entries were read.
                if (receivedSignalCounterStellarisErrorFrequency == iTargetNrExpected+1)
                {
                    bAlwaysFillWorkparset = true;
               }
            }

            return bAlwaysFillWorkparset;
        }


        /// <summary>
        /// Reads an additional information message. Message index 0 resets the stored data, and
        /// later indexes keep bNoGap true only while each follows the previous one by one. Any FPGA
        /// values present are copied, and true is returned when the index equals iMaxMsgNo,
        /// whatever bNoGap says. A message without an index is ignored.
        /// </summary>
        private bool ProcessAdditionalWorkparset(InterpretedCANMessage sCaliInput)
        {
            bool bAllReceived = false;
            bool bMsgIndexFound = false;
            string currentName = string.Empty;
            ushort u16msgNr = 0;

          
            // Only the first message index signal is used.
            foreach (Signal s in sCaliInput.SignalList)
            {
                currentName = string.IsNullOrEmpty(s.AliasName) ? s.Name : s.AliasName;

                if (AdditionalWorkparsetClass.MsgNameClass.MessageIndex.Contains(currentName))
                {
                    u16msgNr = Convert.ToUInt16(s.Value);
                    bMsgIndexFound = true;
                    break;
                }
            }
            
            if (bMsgIndexFound)
            {
                if (u16msgNr == 0)
                {
                    workParameterSets.MeasData.AdditionalWorkparset.Reset();
                }
                else
                {
                    // Example: 0, 1, 2 keep bNoGap true, while 0, 2 makes it false and it stays
                    // false for the following messages.
                    workParameterSets.MeasData.AdditionalWorkparset.bNoGap = workParameterSets.MeasData.AdditionalWorkparset.bNoGap && u16msgNr == workParameterSets.MeasData.AdditionalWorkparset.u16MsgIndex + 1;
                }

                workParameterSets.MeasData.AdditionalWorkparset.u16MsgIndex = u16msgNr;
                foreach (Signal s in sCaliInput.SignalList)
                {
                    currentName = string.IsNullOrEmpty(s.AliasName) ? s.Name : s.AliasName;

                    if (AdditionalWorkparsetClass.MsgNameClass.FpgaId.Contains(currentName))
                    {
                        workParameterSets.MeasData.AdditionalWorkparset.u16FpgaId = Convert.ToUInt16(s.Value);
                    }

                    if (AdditionalWorkparsetClass.MsgNameClass.FpgaRevision.Contains(currentName))
                    {
                        workParameterSets.MeasData.AdditionalWorkparset.u16FpgaRevision = Convert.ToUInt16(s.Value);
                    }

                    if (AdditionalWorkparsetClass.MsgNameClass.FpgaVersion.Contains(currentName))
                    {
                        workParameterSets.MeasData.AdditionalWorkparset.u32FpgaVersion = Convert.ToUInt32(s.Value);
                    }

                    if (AdditionalWorkparsetClass.MsgNameClass.FpgaRfeType.Contains(currentName))
                    {
                        workParameterSets.MeasData.AdditionalWorkparset.u32FpgaRfeType = Convert.ToUInt32(s.Value);
                    }

                    if (AdditionalWorkparsetClass.MsgNameClass.FpgaBuildInfo.Contains(currentName))
                    {
                        workParameterSets.MeasData.AdditionalWorkparset.u16FpgaBuildInfo = Convert.ToUInt16(s.Value);
                    }
                }
                bAllReceived = u16msgNr == AdditionalWorkparsetClass.iMaxMsgNo;
            }
            return bAllReceived;
        }

        /// <summary>
        /// Reads one TSDG status message. Offset 0 creates a new TSDGStatus object, offset 1 adds
        /// both error register numbers and offset 2 the center frequency; true is returned when all
        /// names of that message were found.
        /// </summary>
        private bool ProcessTSDGStatus(InterpretedCANMessage caliInputData)
        {
            int i32StartMsgNumber = TSDGStatusStartOffset;

            int receivedSignalCounterMsg = 0;
            string currentName = string.Empty;

            bool bAlwaysFillWorkparset = false;

            if (caliInputData.Modifier == (i32StartMsgNumber) + 0)
            {
                receivedSignalCounterMsg = 0;

                ushort u16_HardwareRevision = 0;
                uint u32_StatusFlags = 0;

                foreach (Signal s in caliInputData.SignalList)
                {
                    currentName = string.IsNullOrEmpty(s.AliasName) ? s.Name : s.AliasName;
                    if (TSDGStatusClass.MsgNameClass.HardwareRevision.Contains(currentName))
                    {
                        u16_HardwareRevision = Convert.ToUInt16(s.Value);
                        receivedSignalCounterMsg++;
                    }
                    if (TSDGStatusClass.MsgNameClass.StatusFlags.Contains(currentName))
                    {
                        u32_StatusFlags = Convert.ToUInt32(s.Value);
                        receivedSignalCounterMsg++;
                    }
                }


                if (receivedSignalCounterMsg == 2)
                {
                    TSDGStatusClass cNewStatus = new TSDGStatusClass();
                    cNewStatus.u16HardwareRevision = u16_HardwareRevision;
                    cNewStatus.u32Status = u32_StatusFlags;

                    // Later offsets write into this object, so offset 0 must come first in each
                    // round.
                    workParameterSets.MeasData.TSDGStatus = cNewStatus;
                    bAlwaysFillWorkparset = true;
                }
            }

            if (caliInputData.Modifier == (i32StartMsgNumber) + 1)
            {
                receivedSignalCounterMsg = 0;

                Int16 i16ErrorNumberUpConv = 0;
                Int16 i16ErrorNumbeDownConv = 0;

                foreach (Signal s in caliInputData.SignalList)
                {
                    currentName = string.IsNullOrEmpty(s.AliasName) ? s.Name : s.AliasName;
                    if (TSDGStatusClass.MsgNameClass.UpErrorRegisterNumber.Contains(currentName))
                    {
                        i16ErrorNumberUpConv = Convert.ToInt16(s.Value);
                        receivedSignalCounterMsg++;
                    }

                    if (TSDGStatusClass.MsgNameClass.DownErrorRegisterNumber.Contains(currentName))
                    {
                        i16ErrorNumbeDownConv = Convert.ToInt16(s.Value);
                        receivedSignalCounterMsg++;
                    }
                }

                if (receivedSignalCounterMsg == 2)
                {
                    workParameterSets.MeasData.TSDGStatus.i16ErrorNumberUpConv = i16ErrorNumberUpConv;
                    workParameterSets.MeasData.TSDGStatus.i16ErrorNumberDownConv = i16ErrorNumbeDownConv;
                    bAlwaysFillWorkparset = true;
                }
            }

            if (caliInputData.Modifier == (i32StartMsgNumber) + 2)
            {
                receivedSignalCounterMsg = 0;

                float fCenterFrequency = 0;

                foreach (Signal s in caliInputData.SignalList)
                {
                    currentName = string.IsNullOrEmpty(s.AliasName) ? s.Name : s.AliasName;
                    if (TSDGStatusClass.MsgNameClass.CenterFrequency.Contains(currentName))
                    {
                        fCenterFrequency = Convert.ToSingle(s.Value);
                        receivedSignalCounterMsg++;
                    }
                }

                if (receivedSignalCounterMsg == 1)
                {
                    workParameterSets.MeasData.TSDGStatus.fCenterFrequency = fCenterFrequency;
                    bAlwaysFillWorkparset = true;
                }
            }

            return bAlwaysFillWorkparset;
        }

        /// <summary>
        /// Reads one gyro message: offset 0 holds cycle duration and sample count, offset 1
        /// temperature and filter, and offsets 2 to 4 the X, Y and Z values. Values are stored only
        /// when all names of the message are present.
        /// </summary>
        private bool ProcessGyroSensorData(InterpretedCANMessage sCaliInputData)
        {
            int i32MsgOffset = GyroSensorDataStartOffset;

            int receivedSignalCounter = 0;

            bool bAllReceived = false;
            string currentName = string.Empty;

            if (sCaliInputData.Modifier == (i32MsgOffset) + 0)
            {
                receivedSignalCounter = 0;

                float fCycleDuration = 0;
                int i32NumberOfSamples = 0;

                foreach (Signal s in sCaliInputData.SignalList)
                {
                    currentName = string.IsNullOrEmpty(s.AliasName) ? s.Name : s.AliasName;

                    if (GyroSensorDataClass.MsgNameClass.CycleDuration.Contains(currentName))
                    {
                        fCycleDuration = Convert.ToSingle(s.Value);
                        receivedSignalCounter++;
                    }

                    if (GyroSensorDataClass.MsgNameClass.NumberOfSamples.Contains(currentName))
                    {
                        i32NumberOfSamples = Convert.ToInt32(s.Value);
                        receivedSignalCounter++;
                    }
                }

                if (receivedSignalCounter == 2)
                {
                    workParameterSets.MeasData.GyroSensorData.fCycleDuration = fCycleDuration;
                    workParameterSets.MeasData.GyroSensorData.i32NumberOfSamples = i32NumberOfSamples;
                    bAllReceived = true;
                }
            }

            if (sCaliInputData.Modifier == (i32MsgOffset) + 1)
            {
                receivedSignalCounter = 0;

                float fTemperature = 0;
                int i32Filter = 0;

                foreach (Signal s in sCaliInputData.SignalList)
                {
                    currentName = string.IsNullOrEmpty(s.AliasName) ? s.Name : s.AliasName;

                    if (GyroSensorDataClass.MsgNameClass.Temperature.Contains(currentName))
                    {
                        fTemperature = Convert.ToSingle(s.Value);
                        receivedSignalCounter++;
                    }

                    if (GyroSensorDataClass.MsgNameClass.Filter.Contains(currentName))
                    {
                        i32Filter = Convert.ToInt32(s.Value);
                        receivedSignalCounter++;
                    }
                }

                if (receivedSignalCounter == 2)
                {
                    workParameterSets.MeasData.GyroSensorData.fTemperature = fTemperature;
                    workParameterSets.MeasData.GyroSensorData.i32Filter = i32Filter;
                    bAllReceived = true;
                }
            }

            if (sCaliInputData.Modifier == (i32MsgOffset) + 2)
            {
                receivedSignalCounter = 0;

                float fXVal = 0;

                foreach (Signal s in sCaliInputData.SignalList)
                {
                    currentName = string.IsNullOrEmpty(s.AliasName) ? s.Name : s.AliasName;

                    if (GyroSensorDataClass.MsgNameClass.GyroX.Contains(currentName))
                    {
                        fXVal = Convert.ToSingle(s.Value);
                        receivedSignalCounter++;
                    }
                }

                if (receivedSignalCounter == 1)
                {
                    workParameterSets.MeasData.GyroSensorData.cGyroValues.fXVal = fXVal;
                    bAllReceived = true;
                }
            }

            if (sCaliInputData.Modifier == (i32MsgOffset) + 3)
            {
                receivedSignalCounter = 0;

                float fYVal = 0;

                foreach (Signal s in sCaliInputData.SignalList)
                {
                    currentName = string.IsNullOrEmpty(s.AliasName) ? s.Name : s.AliasName;

                    if (GyroSensorDataClass.MsgNameClass.GyroY.Contains(currentName))
                    {
                        fYVal = Convert.ToSingle(s.Value);
                        receivedSignalCounter++;
                    }
                }

                if (receivedSignalCounter == 1)
                {
                    workParameterSets.MeasData.GyroSensorData.cGyroValues.fYVal = fYVal;
                    bAllReceived = true;
                }
            }

            if (sCaliInputData.Modifier == (i32MsgOffset) + 4)
            {
                receivedSignalCounter = 0;

                float fZVal = 0;

                foreach (Signal s in sCaliInputData.SignalList)
                {
                    currentName = string.IsNullOrEmpty(s.AliasName) ? s.Name : s.AliasName;

                    if (GyroSensorDataClass.MsgNameClass.GyroZ.Contains(currentName))
                    {
                        fZVal = Convert.ToSingle(s.Value);
                        receivedSignalCounter++;
                    }
                }

                if (receivedSignalCounter == 1)
                {
                    workParameterSets.MeasData.GyroSensorData.cGyroValues.fZVal = fZVal;
                    bAllReceived = true;
                }
            }

            return bAllReceived;
        }

        /// <summary>
        /// Reads one accelerometer message: offset 0 carries X and the three calibration values,
        /// offsets 1 and 2 carry Y and Z, and offset 3 the temperature.
        /// </summary>
        private bool ProcessAccSensorData(InterpretedCANMessage sCaliInputData)
        {
            int i32MsgOffset = AccSensorDataStartOffset;

            int receivedSignalCounter = 0;

            bool bAllReceived = false;
            string currentName = string.Empty;

            if (sCaliInputData.Modifier == (i32MsgOffset) + 0)
            {
                receivedSignalCounter = 0;

                float fXVal = 0;
                int i32CalibX = 0;
                int i32CalibY = 0;
                int i32CalibZ = 0;

                foreach (Signal s in sCaliInputData.SignalList)
                {
                    currentName = string.IsNullOrEmpty(s.AliasName) ? s.Name : s.AliasName;

                    if (AccSensorDataClass.MsgNameClass.AccX.Contains(currentName))
                    {
                        fXVal = Convert.ToSingle(s.Value);
                        receivedSignalCounter++;
                    }

                    if (AccSensorDataClass.MsgNameClass.XCalib.Contains(currentName))
                    {
                        i32CalibX = Convert.ToInt32(s.Value);
                        receivedSignalCounter++;
                    }

                    if (AccSensorDataClass.MsgNameClass.YCalib.Contains(currentName))
                    {
                        i32CalibY = Convert.ToInt32(s.Value);
                        receivedSignalCounter++;
                    }

                    if (AccSensorDataClass.MsgNameClass.ZCalib.Contains(currentName))
                    {
                        i32CalibZ = Convert.ToInt32(s.Value);
                        receivedSignalCounter++;
                    }
                }

                // Calibration values and X are stored only when all four are present.
                if (receivedSignalCounter == 4)
                {
                    workParameterSets.MeasData.AccSensorData.cAccValues.i32CalibX = i32CalibX;
                    workParameterSets.MeasData.AccSensorData.cAccValues.i32CalibY = i32CalibY;
                    workParameterSets.MeasData.AccSensorData.cAccValues.i32CalibZ = i32CalibZ;
                    workParameterSets.MeasData.AccSensorData.cAccValues.fXVal = fXVal;

                    bAllReceived = true;
                }
            }

            if (sCaliInputData.Modifier == (i32MsgOffset) + 1)
            {
                receivedSignalCounter = 0;

                float fYVal = 0;

                foreach (Signal s in sCaliInputData.SignalList)
                {
                    currentName = string.IsNullOrEmpty(s.AliasName) ? s.Name : s.AliasName;

                    if (AccSensorDataClass.MsgNameClass.AccY.Contains(currentName))
                    {
                        fYVal = Convert.ToSingle(s.Value);
                        receivedSignalCounter++;
                    }
                }

                if (receivedSignalCounter == 1)
                {
                    workParameterSets.MeasData.AccSensorData.cAccValues.fYVal = fYVal;

                    bAllReceived = true;
                }
            }

            if (sCaliInputData.Modifier == (i32MsgOffset) + 2)
            {
                receivedSignalCounter = 0;

                float fZVal = 0;

                foreach (Signal s in sCaliInputData.SignalList)
                {
                    currentName = string.IsNullOrEmpty(s.AliasName) ? s.Name : s.AliasName;
                    if (AccSensorDataClass.MsgNameClass.AccZ.Contains(currentName))
                    {
                        fZVal = Convert.ToSingle(s.Value);
                        receivedSignalCounter++;
                    }
                }

                if (receivedSignalCounter == 1)
                {
                    workParameterSets.MeasData.AccSensorData.cAccValues.fZVal = fZVal;

                    bAllReceived = true;
                }
            }

            if (sCaliInputData.Modifier == (i32MsgOffset) + 3)
            {
                receivedSignalCounter = 0;

                float fTemperature = 0;

                foreach (Signal s in sCaliInputData.SignalList)
                {
                    currentName = string.IsNullOrEmpty(s.AliasName) ? s.Name : s.AliasName;

                    if (AccSensorDataClass.MsgNameClass.Temperature.Contains(currentName))
                    {
                        fTemperature = Convert.ToSingle(s.Value);
                        receivedSignalCounter++;
                    }
                }

                if (receivedSignalCounter == 1)
                {
                    workParameterSets.MeasData.AccSensorData.fTemperature = fTemperature;

                    bAllReceived = true;
                }
            }

            return bAllReceived;
        }

        /// <summary>
        /// Reads one compass message. Offsets 0 to 6 carry yaw with buffer count, then pitch, roll,
        /// tilt, geomagnetic field, fit error and temperature, one value each.
        /// </summary>
        private bool ProcessCompassSensorData(InterpretedCANMessage sCaliInputData)
        {
            int i32MsgOffset = CompassDataStartOffset;

            // One scratch value is reused by every offset, since each message stores at most one
            // float besides the buffer count.
            float fVal = 0;
            int receivedSignalCounter = 0;

            bool bAllReceived = false;
            string currentName = string.Empty;

            if (sCaliInputData.Modifier == (i32MsgOffset) + 0)
            {
                int i32BufferCount = 0;

                receivedSignalCounter = 0;

                foreach (Signal s in sCaliInputData.SignalList)
                {
                    currentName = string.IsNullOrEmpty(s.AliasName) ? s.Name : s.AliasName;

                    if (CompassDataClass.MsgNameClass.Yaw.Contains(currentName))
                    {
                        fVal = Convert.ToSingle(s.Value);
                        receivedSignalCounter++;
                    }

                    if (CompassDataClass.MsgNameClass.BufferCount.Contains(currentName))
                    {
                        i32BufferCount = Convert.ToInt32(s.Value);
                        receivedSignalCounter++;
                    }
                }

                if (receivedSignalCounter == 2)
                {
                    workParameterSets.MeasData.CompassData.fYaw = fVal;
                    workParameterSets.MeasData.CompassData.i32BufferCount = i32BufferCount;

                    bAllReceived = true;
                }
            }

            if (sCaliInputData.Modifier == (i32MsgOffset) + 1)
            {
                receivedSignalCounter = 0;

                foreach (Signal s in sCaliInputData.SignalList)
                {
                    currentName = string.IsNullOrEmpty(s.AliasName) ? s.Name : s.AliasName;
                    if (CompassDataClass.MsgNameClass.Pitch.Contains(currentName))
                    {
                        fVal = Convert.ToSingle(s.Value);
                        receivedSignalCounter++;
                    }
                }

                if (receivedSignalCounter == 1)
                {
                    workParameterSets.MeasData.CompassData.fPitch = fVal;

                    bAllReceived = true;
                }
            }

            if (sCaliInputData.Modifier == (i32MsgOffset) + 2)
            {
                receivedSignalCounter = 0;

                foreach (Signal s in sCaliInputData.SignalList)
                {
                    currentName = string.IsNullOrEmpty(s.AliasName) ? s.Name : s.AliasName;

                    if (CompassDataClass.MsgNameClass.Roll.Contains(currentName))
                    {
                        fVal = Convert.ToSingle(s.Value);
                        receivedSignalCounter++;
                    }
                }

                if (receivedSignalCounter == 1)
                {
                    workParameterSets.MeasData.CompassData.fRoll = fVal;

                    bAllReceived = true;
                }
            }

            if (sCaliInputData.Modifier == (i32MsgOffset) + 3)
            {
                receivedSignalCounter = 0;

                foreach (Signal s in sCaliInputData.SignalList)
                {
                    currentName = string.IsNullOrEmpty(s.AliasName) ? s.Name : s.AliasName;
                    if (CompassDataClass.MsgNameClass.Tilt.Contains(currentName))
                    {
                        fVal = Convert.ToSingle(s.Value);
                        receivedSignalCounter++;
                    }
                }

                if (receivedSignalCounter == 1)
                {
                    workParameterSets.MeasData.CompassData.fTilt = fVal;


                    bAllReceived = true;
                }
            }

            if (sCaliInputData.Modifier == (i32MsgOffset) + 4)
            {
                receivedSignalCounter = 0;

                foreach (Signal s in sCaliInputData.SignalList)
                {
                    currentName = string.IsNullOrEmpty(s.AliasName) ? s.Name : s.AliasName;

                    if (CompassDataClass.MsgNameClass.GeomagneticField.Contains(currentName))
                    {
                        fVal = Convert.ToSingle(s.Value);
                        receivedSignalCounter++;
                    }
                }

                if (receivedSignalCounter == 1)
                {
                    workParameterSets.MeasData.CompassData.fGeomagneticField = fVal;

                    bAllReceived = true;
                }
            }

            if (sCaliInputData.Modifier == (i32MsgOffset) + 5)
            {
                receivedSignalCounter = 0;

                foreach (Signal s in sCaliInputData.SignalList)
                {
                    currentName = string.IsNullOrEmpty(s.AliasName) ? s.Name : s.AliasName;

                    if (CompassDataClass.MsgNameClass.FitError.Contains(currentName))
                    {
                        fVal = Convert.ToSingle(s.Value);
                        receivedSignalCounter++;
                    }
                }

                if (receivedSignalCounter == 1)
                {
                    workParameterSets.MeasData.CompassData.fFitError = fVal;

                    bAllReceived = true;
                }
            }

            if (sCaliInputData.Modifier == (i32MsgOffset) + 6)
            {
                receivedSignalCounter = 0;

                foreach (Signal s in sCaliInputData.SignalList)
                {
                    currentName = string.IsNullOrEmpty(s.AliasName) ? s.Name : s.AliasName;

                    if (CompassDataClass.MsgNameClass.Temperature.Contains(currentName))
                    {
                        fVal = Convert.ToSingle(s.Value);
                        receivedSignalCounter++;
                    }
                }

                if (receivedSignalCounter == 1)
                {
                    workParameterSets.MeasData.CompassData.fTemperature = fVal;

                    bAllReceived = true;
                }
            }

            return bAllReceived;
        }


        /// <summary>
        /// Handles one ACCC angle message. The Angles list grows with zeros up to the object
        /// number, and the angle is stored when both object number and angle are present. Every
        /// call on the angle modifier counts toward ACCCNrObjectsToGet, even without the signals,
        /// and the set completes on the call that makes the counts equal. Example: Nof_Obj 3
        /// completes on the third angle message after the header.
        /// </summary>
        private bool ProcessACCCMessage(InterpretedCANMessage caliInputData)
        {
            int i32MsgOffset = caliModifierOffset + 1025;

            int receivedSignalCounter = 0;

            // Only the angle modifier does anything here; any other modifier returns false.
            if (caliInputData.Modifier == (i32MsgOffset) + 4)
            {
                int i32ObjectNumber = 0;
                Int16 i16Angle = 0;
                foreach (Signal s in caliInputData.SignalList)
                {
                    if (s.Name == strObjectNumber)
                    {
                        i32ObjectNumber = Convert.ToInt32(s.Value);
                        while (workParameterSets.MeasData.ACCC.Angles.Count <= i32ObjectNumber)
                        {
                            workParameterSets.MeasData.ACCC.Angles.Add(0);
                        }
                        receivedSignalCounter++;
                    }
                    if (s.Name == strAngle)
                    {
                        i16Angle = Convert.ToInt16(s.Value);
                        receivedSignalCounter++;
                    }
                }
                if (receivedSignalCounter == 2)
                {
                    workParameterSets.MeasData.ACCC.Angles[i32ObjectNumber] = i16Angle;
                }
                ACCCNrObjectsRead++;

                // If no header has been seen, the target is 0 while the first count is already 1,
                // so the counts never meet.
                if (ACCCNrObjectsRead == ACCCNrObjectsToGet)
                {
                    workParameterSets.UpdateSwitch = UpdateSwitchWPS.ACCC;
                    return true;
                }
            }
            return false;
        }

        
        /// <summary>
        /// Rebuilds one ACCC message for wps.UpdatedUDTIndices.MessageOffset 0 to 4 at modifier
        /// caliModifierOffset + 1025 + offset, led by the UDT index signal. Offset 4 sends one
        /// object number and its angle.
        /// </summary>
        private void UnInterpreteACCC(WorkParameterSets wps, ref List<InterpretedCANMessage> interpretedMessagesToSend)
        {
            InterpretedCANMessage cannew = new InterpretedCANMessage();

            cannew.Identifier = uWorkparsetIdentifier;
            cannew.can = i32WorkparsetCan;
            // The modifier and the UDT index signal carry the same value.
            cannew.Modifier = caliModifierOffset + 1025 + wps.UpdatedUDTIndices.MessageOffset;
            
            cannew.SignalList = new List<Basic.CANSpec.Signal>();
            Signal cACCCSignal = new Signal();
            cACCCSignal.Name = strUDTIndexModeSingal;
            cACCCSignal.Value = cannew.Modifier;
            cannew.SignalList.Add(cACCCSignal);
            if (wps.UpdatedUDTIndices.MessageOffset == 0)
            {
                cannew.SignalList.Add(CreateSignal(wps.MeasData.ACCC, GetFieldName(x => wps.MeasData.ACCC.i16_angle_correction_table)));
                cannew.SignalList.Add(CreateSignal(wps.MeasData.ACCC, GetFieldName(x => wps.MeasData.ACCC.i16_angle_max_index)));
                cannew.SignalList.Add(CreateSignal(wps.MeasData.ACCC, GetFieldName(x => wps.MeasData.ACCC.i16_angle_step_width)));
                cannew.SignalList.Add(CreateSignal(wps.MeasData.ACCC, GetFieldName(x => wps.MeasData.ACCC.i16_angle_zero_index)));
            }
            else if (wps.UpdatedUDTIndices.MessageOffset == 1)
            {
                cannew.SignalList.Add(CreateSignal(wps.MeasData.ACCC, GetFieldName(x => wps.MeasData.ACCC.i16_angle_min)));
                cannew.SignalList.Add(CreateSignal(wps.MeasData.ACCC, GetFieldName(x => wps.MeasData.ACCC.i16_angle_max)));
                cannew.SignalList.Add(CreateSignal(wps.MeasData.ACCC, GetFieldName(x => wps.MeasData.ACCC.i16_angle_offset)));
            }
            else if (wps.UpdatedUDTIndices.MessageOffset == 2)
            {
                cannew.SignalList.Add(CreateSignal(wps.MeasData.ACCC, GetFieldName(x => wps.MeasData.ACCC.Nof_Obj)));
                cannew.SignalList.Add(CreateSignal(wps.MeasData.ACCC, GetFieldName(x => wps.MeasData.ACCC.u16_rf_serial_id_0)));
            }
            else if (wps.UpdatedUDTIndices.MessageOffset == 3)
            {
                cannew.SignalList.Add(CreateSignal(wps.MeasData.ACCC, GetFieldName(x => wps.MeasData.ACCC.u16_rf_serial_id_1)));
                cannew.SignalList.Add(CreateSignal(wps.MeasData.ACCC, GetFieldName(x => wps.MeasData.ACCC.u16_rf_serial_id_2)));
                cannew.SignalList.Add(CreateSignal(wps.MeasData.ACCC, GetFieldName(x => wps.MeasData.ACCC.u16_rf_serial_id_3)));
            }
            else if (wps.UpdatedUDTIndices.MessageOffset == 4)
            {
                cannew.SignalList.Add(new Signal(strObjectNumber, wps.UpdatedUDTIndices.ObjectNumber));
                cannew.SignalList.Add(new Signal(strAngle, wps.MeasData.ACCC.Angles[wps.UpdatedUDTIndices.ObjectNumber]));
            }
            interpretedMessagesToSend.Add(cannew);
        }


        /// <summary>
        /// Makes a signal named after the field and holding the field's current value. An unknown
        /// field name or an exception gives null; exceptions are first passed to ErrorManager at
        /// Error level.
        /// </summary>
        private Signal CreateSignal(object wps, string fieldName)
        {
            Signal cSig = null;
            try
            {
                FieldInfo cf = wps.GetType().GetField(fieldName);
                if (cf != null)
                {
                    cSig = new Signal(cf.Name, cf.GetValue(wps));
                }
            }
            catch (Exception ex)
            {
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Error);
            }
            return cSig;
        }

        internal string GetFieldName(Expression<Func<string, object>> f)
        {
            // Returns the name of the member accessed in the lambda body; the lambda's parameter
            // is never used.
            return ((f.Body as MemberExpression).Member).Name;
        }


        #endregion //#region Functions

}
}
