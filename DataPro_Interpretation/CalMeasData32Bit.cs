/*
 * Interprets a calibration measurement block made of a header (version, object count and one more
 * value) and a list of records. Each record holds an object number, a type code, a packed
 * dimension-or-component field and a 32-bit raw value. A record decodes its packed field into a
 * dimension dictionary, depending on the version and its type, and reinterprets the raw value
 * through a per-type conversion table. The outer class checks completeness and object numbering,
 * attaches noise-range indices and searches for single records by type and dimensions. It also
 * formats records, plus derived channel ratios and phase differences, as string-keyed
 * dictionaries. Errors are collected in strError fields and ref string parameters, and most
 * exceptions are caught and turned into such text.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Linq;
using DataType = SmartFrame.Modules.DataPro.Interpretation.CalMeasData32Bit.MeasInfoEnum;
using SmartFrame.Modules.DataPro.Interpretation;
#pragma warning disable 1591

namespace SmartFrame.Modules.DataPro.Interpretation {
    /// <summary>
    /// 
    /// @startuml
    /// 	class CalMeasData32Bit  implements ICloneable{
    /// 		.. members ..
    ///        ----
    /// 		.. public ..
    ///         ----
    /// 		.. constructor ..
    /// 		+CalMeasData32Bit()
    /// 		.. public ..
    /// 		+SearchMatchingData()
    /// 		+SearchMatchingDataAsInt64()
    /// 		+GetDimensionsCopy()
    /// 		+CheckAllExpectedDataIncluded()
    /// 		+GetFormatedValues()
    /// 		+InsertAdditionalDimensions()
    /// 		+DoChannelDataCalculations()
    /// 		+ReinitFromFoundSignals()
    /// 		+SetExpectedTargetsSignal()
    /// 		+CheckAllFound()
    /// 		..
    /// 		+Header
    /// 		+MeasValueList
    /// 		+CalMeasData32BitHeaderClass
    /// 		+SingleDataInfoClass
    /// 		+V1to2DimensionEnum (enum)
    /// 		+CalDataConvertEnum (enum)
    /// 		+MeasInfoEnum (enum)
    /// 		+MeasInfoTypeEnum (enum)
    /// 		.. internal ..
    /// 		..
    /// 		..
    /// 		.. private ..
    /// 		+strMyName
    /// 		+i32NrTargetsExpected
    /// 		+bExpectedTargetsAreSet
    /// 		+DataTypeToAdditionalDimensionDict
    /// 		+MeasInfoToTypeEnum
    /// 		+MeasInfoToConvertTypeDict
    /// 		+MeasInfoToSubIndexDimDict
    /// 		..
    /// 	}
    /// @enduml
    /// </summary>
    public class CalMeasData32Bit : ICloneable
    {
        #region ExternalInterpretation
        /// <summary>
        /// Gives each extended-noise record an extra dimension: its position within a run of
        /// records that share type and dimensions. This happens only when the linked dimension-type
        /// record from DataTypeToAdditionalDimensionDict is in the list. InsertDimension adds a
        /// key, so calling this a second time on the same records throws ArgumentException for the
        /// duplicate key.
        /// </summary>
        public void InsertAdditionalDimensions(ref string strError)
        {
            Dictionary<MeasInfoEnum, Int64> EinsertDimensionValueDict = new Dictionary<MeasInfoEnum, Int64>();
            // Only the presence of each dimension type is used below. The values themselves are
            // not read. A second record of the same dimension type overwrites the first entry.
            foreach (SingleDataInfoClass sData in MeasValueList)
                if (sData.BDimensionType(ref strError))
                    EinsertDimensionValueDict[sData.GetDataInfoEnum(ref strError)] = sData.GetDataValueAsInt64(ref strError);
            // Groups the qualifying records by type and keeps list order inside each group. A type
            // qualifies only if its linked dimension-type record was seen in the loop above.
            Dictionary<MeasInfoEnum, List<SingleDataInfoClass>> ToExtendDataDict = new Dictionary<MeasInfoEnum, List<SingleDataInfoClass>>();
            foreach (SingleDataInfoClass sData in MeasValueList)
            {
                MeasInfoEnum currMeasInfo = sData.GetDataInfoEnum(ref strError);
                if (DataTypeToAdditionalDimensionDict.ContainsKey(currMeasInfo) && EinsertDimensionValueDict.ContainsKey(DataTypeToAdditionalDimensionDict[currMeasInfo]))
                {
                    if (!ToExtendDataDict.ContainsKey(currMeasInfo))
                        ToExtendDataDict.Add(currMeasInfo, new List<SingleDataInfoClass>());
                    ToExtendDataDict[currMeasInfo].Add(sData);
                }
            }
            foreach (KeyValuePair<MeasInfoEnum, List<SingleDataInfoClass>> kvp in ToExtendDataDict)
            {
                SingleDataInfoClass sOldData = null;
                Dictionary<V1to2DimensionEnum, int> oldDimDict = null;
                uint i32ObjNumberOffset=0;
                foreach (SingleDataInfoClass sData in kvp.Value)
                {
                    // A new run starts at the first record of a group, or when the record's
                    // dimensions differ in any key or value from those of the run's first record.
                    // oldDimDict is read before InsertDimension runs, so later comparisons stay
                    // between dimensions that do not yet include the inserted one.
                    if (sOldData==null||!sData.CheckForCompletlySameDimensionAndType(oldDimDict,kvp.Key,ref strError))
                    {
                        sOldData = sData;
                        oldDimDict = sData.GetDimensionDict(ref strError);
                        i32ObjNumberOffset= sData.U32GetObjNumber(ref strError);
                    }
                    // The index is the object number minus the object number of the run's first
                    // record. Example: records 10, 11 and 12 with equal dimensions get 0, 1 and 2.
                    // A record 13 with other dimensions starts a new run and gets 0.
                    sData.InsertDimension(DataTypeToAdditionalDimensionDict[kvp.Key], (int)(sData.U32GetObjNumber(ref strError) - i32ObjNumberOffset));
                }
            }
        }
        /// <summary>
        /// Prepares for a data set of the given version. The header picks its expected signals for
        /// the version, all records are dropped, and the expected target count goes back to
        /// int.MaxValue. CheckAllFound then fails until SetExpectedTargetsSignal succeeds again.
        /// </summary>
        public void ReInit(int i32Version)
        {
            strError = string.Empty;
            Header.ReInit(i32Version);
            MeasValueList.Clear();

            strError = string.Empty;
            i32NrTargetsExpected = int.MaxValue;
            bExpectedTargetsAreSet = false;
        }
        /// <summary>
        /// inits all Headers and all MeasData with new Signals 
        /// </summary>
        public void ReinitFromFoundSignals()
        {
            strError = string.Empty;
            // The header takes its version from its own found u16_Version signal. If that signal
            // is missing or cannot be converted, the version stays 0, which the header's ReInit
            // switch does not accept.
            Header.ReinitFromFoundSignals();
            MeasValueList.Clear();
            i32NrTargetsExpected = int.MaxValue;
            bExpectedTargetsAreSet = false;
        }
        /// <summary>
        /// requires header and so extracts the nr expected targets 
        /// </summary>
        /// <returns></returns>
        public bool SetExpectedTargetsSignal()
        {
            // Reads the count only once per data set, and only after the header has as many found
            // signals as it expects. Otherwise the current flag is returned unchanged, so a later
            // call can still succeed once the header is complete.
            if (!bExpectedTargetsAreSet && (Header.FoundSignalsDictionary.Count == Header.TExpectedSignalsList.Count))
                try
                {
                    // Nof_Obj is read with Convert.ToInt32. A missing key or an unconvertible
                    // value lands in the catch block and leaves the flag false.
                    i32NrTargetsExpected
                        = Convert.ToInt32(Header.FoundSignalsDictionary[CalMeasData32BitHeaderClass.ExpectedNamesHeaderV1Enum.Nof_Obj]);
                    bExpectedTargetsAreSet = true;
                }
                catch (System.Exception e)
                {
                    bExpectedTargetsAreSet = false;
                    // Only the first error message is kept in strError, and later failures do not
                    // replace it; the other checks in this class follow the same rule.
                    if (strError.Length == 0)
                        strError += strMyName + "SetExpectedTargetsSignal() +Exception while getting the expected number of data (targets):" + e.ToString();
                }
            return bExpectedTargetsAreSet;
        }
        /// <summary>
        /// Validates the header, every record's signals and the object numbering, then compares the
        /// record count with the expected target count. Every check runs even after an earlier
        /// failure, and the result is the AND of all of them.
        /// </summary>
        public bool CheckAllFound()
        {
            bool bRet = Header.CheckAllFound();
            if ((!bRet) && strError.Length == 0)
                strError += Header.strError;
            // Holds the object number expected at the current list position, so records must be
            // numbered 0, 1, 2, ... in list order. Example: the numbers 0, 1, 3 fail at the third
            // record with found 3, expected 2.
            uint i32ObjectNumberCheck = 0;
            foreach (SingleDataInfoClass item in MeasValueList)
            {
                bool bCheckItem = item.CheckAllFound();
                if (bCheckItem == false && strError.Length == 0)
                    strError += item.strError;

                // A separate error string tells whether this record's object number could be read
                // at all. U32GetObjNumber returns 0 on failure, which could not otherwise be told
                // apart from a real object number 0.
                string strHelpError = string.Empty;
                uint u32ObjNmb = item.U32GetObjNumber(ref strHelpError);

                if (strHelpError.Length > 0)
                {
                    bCheckItem = false;
                    if (strError.Length == 0)
                        strError = strError + "DataListIndex" + i32ObjectNumberCheck.ToString() + " Error: " + strHelpError;
                }
                else
                {
                    if (u32ObjNmb != i32ObjectNumberCheck)
                    {
                        if (strError.Length == 0)
                            strError = strError + strMyName + "Object Number does not increase continuesly, found: " + item.U32GetObjNumber(ref strError).ToString() + " expected: " + i32ObjectNumberCheck.ToString();
                        bCheckItem = false;
                    }
                }
                bRet &= bCheckItem;
                // Advances for every record, failing ones included, so one bad number does not
                // shift the expectation for the records after it.
                i32ObjectNumberCheck++;
            }
            // A count mismatch adds a message and makes the return value false. Until
            // SetExpectedTargetsSignal succeeds, the expected count is int.MaxValue, so this
            // check always fails.
            if (i32NrTargetsExpected != MeasValueList.Count)
            {
                strError = strError + "Expected: " + i32NrTargetsExpected.ToString() + " Received: " + MeasValueList.Count.ToString();
                bRet = false;
            }
            return bRet;
        }
        /// <summary>
        /// Returns the first-error text collected by CheckAllFound and SetExpectedTargetsSignal.
        /// ReInit and ReinitFromFoundSignals clear this text.
        /// </summary>
        public string GetError()
        {
            return strError;
        }
        /// <summary>
        /// Produces one dictionary per record, in list order, with the keys Dimension, Type and
        /// Data as built by GetFormatedList. Errors from all records are appended to the same ref
        /// string.
        /// </summary>
        public List<Dictionary<string, object>> GetFormatedValues(ref string strError)
        {
            List<Dictionary<string, object>> values = new List<Dictionary<string, object>>();
            foreach (SingleDataInfoClass sData in MeasValueList)
                values.Add(sData.GetFormatedList(ref strError));
            return values;
        }
        /// <summary>
        /// Works like GetFormatedValues but leaves out raw AmplitudeRxChan and PhaseRxChan records.
        /// DoChannelDataCalculations then appends the ratio and phase-difference entries derived
        /// from them to the same list.
        /// </summary>
        public void GetFormatedCalculatedValues(List<Dictionary<string, object>> DataDict, ref string strError)
        {
            foreach (SingleDataInfoClass item in MeasValueList)
                if (!item.CheckForSameMeasInfo(MeasInfoEnum.AmplitudeRxChan) && !item.CheckForSameMeasInfo(MeasInfoEnum.PhaseRxChan))
                    DataDict.Add(item.GetFormatedList(ref strError));
            DoChannelDataCalculations(DataDict, ref strError);
        }

        /// <summary>
        /// True only when the list holds at least one AmplitudeRxChan record and at least one
        /// PhaseRxChan record. An empty list gives false.
        /// </summary>
        public bool BAmplitudeAndPhaseRxChan 
        {
            get
            {
                bool amplFound = false;
                bool phaseFound = false;
                foreach (SingleDataInfoClass item in MeasValueList)
                {
                    amplFound = amplFound || item.CheckForSameMeasInfo(MeasInfoEnum.AmplitudeRxChan);
                    phaseFound = phaseFound || item.CheckForSameMeasInfo(MeasInfoEnum.PhaseRxChan);
                }
                return amplFound && phaseFound;
            }
        }

        /// <summary>
        /// Builds derived entries from amplitude and phase records that differ in exactly one
        /// dimension. First come amplitude ratios and phase differences between RX channels, then
        /// phase differences against the records with FSKFreq, TxAnt or SubSeq equal to 0. Each
        /// entry uses the same Dimension/Type/Data keys as GetFormatedList, so both kinds can share
        /// one list.
        /// </summary>
        public void DoChannelDataCalculations(List<Dictionary<string, object>> CalculatedValuesDict, ref string strErrorRet)
        {
            // The keys are dictionary instances, which Dictionary compares by reference.
            // GetDimensionDict builds a new instance on every call, so each record gets its own
            // entry even when two records have identical dimensions.
            Dictionary<Dictionary<V1to2DimensionEnum, int>, int> AmplitudeValListRxChan = new Dictionary<Dictionary<V1to2DimensionEnum, int>, int> ();
            Dictionary<Dictionary<V1to2DimensionEnum, int>, int> PhaseValListRxChan = new Dictionary<Dictionary<V1to2DimensionEnum, int>, int>();
            foreach (SingleDataInfoClass item in MeasValueList)
            {
                if (item.CheckForSameMeasInfo(MeasInfoEnum.AmplitudeRxChan))
                {
                    // The double value is cast to int, which drops any fraction toward zero,
                    // before it is stored.
                    int currVal = (int)item.GetDataValue(ref strErrorRet);
                    AmplitudeValListRxChan.Add(item.GetDimensionDict(ref strErrorRet), currVal);
                }
                if (item.CheckForSameMeasInfo(MeasInfoEnum.PhaseRxChan))
                {
                    int currrVal = (int)item.GetDataValue(ref strErrorRet);
                    PhaseValListRxChan.Add(item.GetDimensionDict(ref strErrorRet), currrVal);
                }
            }
            // RxChannel is the dimension in which amplitude and phase pairs may differ.
            // GetDimensionDict gives these two types an RxChannel key in every version.
            V1to2DimensionEnum subIndexDim = V1to2DimensionEnum.RxChannel;
            // Compares each pair once, taking y after i in the dictionary's enumeration order. A
            // pair qualifies only if the two records differ in RxChannel and nowhere else.
            for (int i = 0; i < AmplitudeValListRxChan.Count; i++)
            {
                KeyValuePair<Dictionary<V1to2DimensionEnum, int>, int> Item0 = AmplitudeValListRxChan.ElementAt(i);
                for (int y= i+1; y < AmplitudeValListRxChan.Count; y++)
                {
                    KeyValuePair<Dictionary<V1to2DimensionEnum, int>, int> Item1 = AmplitudeValListRxChan.ElementAt(y);
                    string restDim = string.Empty;
                    if (CheckForSameDimExceptSubIndex(subIndexDim, Item0, Item1, out restDim))
                    {
                        Dictionary<string, object> newDataDict = new Dictionary<string, object>();
                        newDataDict.Add("Dimension", restDim);
                        // Example: Item0 on RX channel 0 with value 200 and Item1 on RX channel 2
                        // with value 100 give Type AmpRatio20 and Data 0.5. The later record is
                        // divided by the earlier one.
                        newDataDict.Add("Type", "AmpRatio" + Item1.Key[subIndexDim].ToString() + Item0.Key[subIndexDim].ToString());
                        newDataDict.Add("Data", CalcAmplitudeRelation(Item1.Value, Item0.Value));
                        CalculatedValuesDict.Add(newDataDict);
                    }
                }
            }
            // Phase pairs across RX channels are chosen exactly as the amplitude pairs are.
            for (int i = 0; i < PhaseValListRxChan.Count; i++)
            {
                KeyValuePair<Dictionary<V1to2DimensionEnum, int>, int> Item0 = PhaseValListRxChan.ElementAt(i);
                for (int y = i + 1; y < PhaseValListRxChan.Count; y++)
                {
                    KeyValuePair<Dictionary<V1to2DimensionEnum, int>, int> Item1 = PhaseValListRxChan.ElementAt(y);
                    string restDim = string.Empty;
                    if (CheckForSameDimExceptSubIndex(subIndexDim, Item0, Item1, out restDim))
                    {
                        Dictionary<string, object> newDataDict = new Dictionary<string, object>();
                        newDataDict.Add("Dimension", restDim);
                        newDataDict.Add("Type", "PhaseDiff" + Item1.Key[subIndexDim].ToString() + Item0.Key[subIndexDim].ToString());
                        // The arguments run earlier then later, so Data is the later phase minus
                        // the earlier one. As with the amplitude ratio, Type names the later
                        // channel first.
                        newDataDict.Add("Data", CalcPhaseRelation(Item0.Value, Item1.Value));
                        CalculatedValuesDict.Add(newDataDict);
                    }
                }
            }
            // Reference loop: Item0 must have FSKFreq 0 and is paired with each later record whose
            // FSKFreq is not 0 and that differs from it only in FSKFreq. Records decoded for
            // version 3 carry no FSKFreq key, so they produce nothing here.
            for (int i = 0; i < PhaseValListRxChan.Count; i++)
            {
                KeyValuePair<Dictionary<V1to2DimensionEnum, int>, int> Item0 = PhaseValListRxChan.ElementAt(i);
                if (Item0.Key.ContainsKey(V1to2DimensionEnum.FSKFreq) && Item0.Key[V1to2DimensionEnum.FSKFreq] == 0)
                {
                    for (int y = i + 1; y < PhaseValListRxChan.Count; y++)
                    {
                        KeyValuePair<Dictionary<V1to2DimensionEnum, int>, int> Item1 = PhaseValListRxChan.ElementAt(y);
                        string restDim = string.Empty;
                        if (Item1.Key.ContainsKey(V1to2DimensionEnum.FSKFreq) && Item1.Key[V1to2DimensionEnum.FSKFreq] != 0 &&
                            Item0.Key[subIndexDim] == Item0.Key[subIndexDim] &&
                            CheckForSameDimExceptSubIndex(V1to2DimensionEnum.FSKFreq, Item0, Item1, out restDim))
                        {
                            Dictionary<string, object> newDataDict = new Dictionary<string, object>();
                            newDataDict.Add("Dimension", restDim);
                            newDataDict.Add("Type", "PhaseDiff" + V1to2DimensionEnum.FSKFreq.ToString() + Item1.Key[V1to2DimensionEnum.FSKFreq].ToString() + Item0.Key[V1to2DimensionEnum.FSKFreq].ToString());
                            // The arguments are reversed compared with the RX channel case, so
                            // Data is Item0's phase (FSKFreq 0) minus Item1's phase, scaled and
                            // wrapped. Example: FSKFreq 0 with phase 1000 and FSKFreq 2 with phase
                            // 3000 give Type PhaseDiffFSKFreq20 and Data -20.
                            newDataDict.Add("Data", CalcPhaseRelation(Item1.Value,Item0.Value));
                            CalculatedValuesDict.Add(newDataDict);
                        }
                    }
                }
            }
            // Uses the same reference scheme over TxAnt. Records with TxAnt 0 are paired with
            // later records that differ only in a non-zero TxAnt, and Data is again the TxAnt 0
            // phase minus the other phase.
            for (int i = 0; i < PhaseValListRxChan.Count; i++)
            {
                KeyValuePair<Dictionary<V1to2DimensionEnum, int>, int> Item0 = PhaseValListRxChan.ElementAt(i);
                if (Item0.Key.ContainsKey(V1to2DimensionEnum.TxAnt) && Item0.Key[V1to2DimensionEnum.TxAnt] == 0)
                {
                    for (int y = i + 1; y < PhaseValListRxChan.Count; y++)
                    {
                        KeyValuePair<Dictionary<V1to2DimensionEnum, int>, int> Item1 = PhaseValListRxChan.ElementAt(y);
                        string restDim = string.Empty;
                        if (Item1.Key.ContainsKey(V1to2DimensionEnum.TxAnt) && Item1.Key[V1to2DimensionEnum.TxAnt] != 0 &&
                            Item0.Key[subIndexDim]== Item0.Key[subIndexDim] &&
                            CheckForSameDimExceptSubIndex(V1to2DimensionEnum.TxAnt, Item0, Item1, out restDim))
                        {
                            Dictionary<string, object> newDataDict = new Dictionary<string, object>();
                            newDataDict.Add("Dimension", restDim);
                            newDataDict.Add("Type", "PhaseDiff" + V1to2DimensionEnum.TxAnt.ToString() + Item1.Key[V1to2DimensionEnum.TxAnt].ToString() + Item0.Key[V1to2DimensionEnum.TxAnt].ToString());
                            newDataDict.Add("Data", CalcPhaseRelation(Item1.Value, Item0.Value));
                            CalculatedValuesDict.Add(newDataDict);
                        }
                    }
                }
            }
            // Uses the same scheme over SubSeq. Only version 2 decoding adds a SubSeq key, so
            // records of other versions produce nothing here.
            for (int i = 0; i < PhaseValListRxChan.Count; i++)
            {
                KeyValuePair<Dictionary<V1to2DimensionEnum, int>, int> Item0 = PhaseValListRxChan.ElementAt(i);
                if (Item0.Key.ContainsKey(V1to2DimensionEnum.SubSeq) && Item0.Key[V1to2DimensionEnum.SubSeq] == 0)
                {
                    for (int y = i + 1; y < PhaseValListRxChan.Count; y++)
                    {
                        KeyValuePair<Dictionary<V1to2DimensionEnum, int>, int> Item1 = PhaseValListRxChan.ElementAt(y);
                        string restDim = string.Empty;
                        if (Item1.Key.ContainsKey(V1to2DimensionEnum.SubSeq) && Item1.Key[V1to2DimensionEnum.SubSeq] != 0 &&
                            Item0.Key[subIndexDim] == Item0.Key[subIndexDim] &&
                            CheckForSameDimExceptSubIndex(V1to2DimensionEnum.SubSeq, Item0, Item1, out restDim))
                        {
                            Dictionary<string, object> newDataDict = new Dictionary<string, object>();
                            newDataDict.Add("Dimension", restDim);
                            newDataDict.Add("Type", "PhaseDiff" + V1to2DimensionEnum.SubSeq.ToString() + Item1.Key[V1to2DimensionEnum.SubSeq].ToString() + Item0.Key[V1to2DimensionEnum.SubSeq].ToString());
                            newDataDict.Add("Data", CalcPhaseRelation(Item1.Value, Item0.Value));
                            CalculatedValuesDict.Add(newDataDict);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns true when the two dimension sets differ in exactly one key and that key is
        /// eSubIndex. A key of the first item that is missing from the second counts as a
        /// difference; keys found only in the second item are not looked at. strDim collects
        /// abbreviation and value for every shared key except eSubIndex. Example: {TxAnt 1,
        /// RxChannel 0} against {TxAnt 1, RxChannel 2} with RxChannel gives true and TxAnt1.
        /// </summary>
        private static bool CheckForSameDimExceptSubIndex(V1to2DimensionEnum eSubIndex, KeyValuePair<Dictionary<V1to2DimensionEnum, int>, int> AmpItem0, KeyValuePair<Dictionary<V1to2DimensionEnum, int>, int> AmpItem1, out string strDim)
        {
            bool bRet = false;
            int i32DiffrenceCounter = 0;
            strDim = string.Empty;
            foreach (KeyValuePair<V1to2DimensionEnum,int> item0 in AmpItem0.Key)
            {
                if (AmpItem1.Key.ContainsKey(item0.Key))
                {
                    if(item0.Key!= eSubIndex)
                        strDim += SingleDataInfoClass.DimToAbreviationDict[item0.Key] + item0.Value.ToString();
                    if (AmpItem1.Key[item0.Key] != item0.Value)
                    {
                        i32DiffrenceCounter++;
                        if (item0.Key == eSubIndex)
                            bRet = true;
                    }
                }
                else
                    i32DiffrenceCounter++;
            }
            return (i32DiffrenceCounter == 1) && bRet;
        }

        /// <summary>
        /// Returns fPhase2 minus fPhase1, divided by 100 and wrapped into the range -180 to 180 by
        /// whole turns of 360. Example: fPhase1 1000 and fPhase2 35000 give 340, which wraps to
        /// -20. A result of exactly 180 or -180 is left as it is.
        /// </summary>
        private float CalcPhaseRelation(float fPhase1,float fPhase2)
        {
            float retValInDeg = 0.0f;
            retValInDeg = (fPhase2 - fPhase1);
            retValInDeg /= 100;
            for (; retValInDeg > 180.0f; retValInDeg -= 360.0f)
            {}
            for (; retValInDeg < -180.0f; retValInDeg += 360.0f)
            {}
            return retValInDeg;
        }
        /// <summary>
        /// Divides fDividend by fDivisor. A zero divisor returns 0 instead of infinity or NaN.
        /// </summary>
        private float CalcAmplitudeRelation(float fDividend, float fDivisor)
        {
            float fRet = 0.0f;
            if (fDivisor!=0)
            {
                fRet = fDividend / fDivisor;
            }
            return fRet;
        }
        #endregion ExternalInterpretation
        #region ClonableImplementation
        /// <summary>
        /// Makes a deep copy through CloneSpecific, so changes to the copy's header signals or
        /// records, such as inserted dimensions, do not reach this instance.
        /// </summary>
        public object Clone()
        {
            return CloneSpecific();
        }
        public CalMeasData32Bit CloneSpecific()
        {
            // MemberwiseClone copies the scalar fields: error text, expected count and flag. The
            // header and the list are then replaced, so the copy owns its own record objects.
            CalMeasData32Bit ret = MemberwiseClone() as CalMeasData32Bit;
            ret.Header = Header.CloneSpecific();
            ret.MeasValueList = new List<SingleDataInfoClass>();
            foreach (SingleDataInfoClass item in MeasValueList)
                ret.MeasValueList.Add(item.CloneSpecific());
            return ret;
        }

        #endregion ClonableImplementation
        #region InternalInterpretation
        /// <summary>
        /// Checks that every expected (dimensions, type) entry is matched by exactly one record. A
        /// record matches when it has the type and carries every expected dimension with the
        /// expected value. Any extra dimension it has must be 0. Messages for all misses are
        /// appended to strErrorTemp, and the result is false if any entry is found zero times or
        /// several times.
        /// </summary>
        public bool CheckAllExpectedDataIncluded(Dictionary<Dictionary<V1to2DimensionEnum, int>, MeasInfoEnum> DictionaryExpectedData, ref string strErrorTemp)
        {
            bool CheckAllExpected = true;
            // This local text shadows the strError field. It is appended to strErrorTemp only at
            // the end, so the field is not touched here.
            string strError = string.Empty;
            foreach (KeyValuePair<Dictionary<V1to2DimensionEnum, int>, MeasInfoEnum> item in DictionaryExpectedData)
            {
                MeasInfoEnum currSearchInfoEnum = item.Value;
                int i32Found = 0;
                foreach (SingleDataInfoClass sData in MeasValueList)
                {
                    if (currSearchInfoEnum == sData.GetDataInfoEnum(ref strError))
                    {
                        Dictionary<V1to2DimensionEnum, int> dimVal = sData.GetDimensionDict(ref strError);
                        bool bCheckMissingDim = true;
                        // Counts the expected dimensions the record matches. The record's keys are
                        // unique, so reaching item.Key.Count means every expected key was present
                        // with its value. Example: {TxAnt 1, RxChannel 2} matches a record decoded
                        // as FreqMod 0, TxAnt 1, FSKFreq 0, Target 0, RxChannel 2, but not one
                        // with Target 1.
                        int checkCounter = 0;
                        foreach (KeyValuePair<V1to2DimensionEnum, int> dimDict in dimVal)
                        {
                            if (item.Key.ContainsKey(dimDict.Key))
                            {
                                if (item.Key[dimDict.Key] == dimDict.Value)
                                    checkCounter++;
                            }
                            else if (dimDict.Value != 0)
                            {
                                // An extra dimension that is not 0 rules this record out and
                                // records why. An extra dimension equal to 0 is tolerated.
                                bCheckMissingDim = false;
                                strError = strError + "CheckAllExpectedDataIncluded()Type " + currSearchInfoEnum.ToString() + "" +  " Dimension: " + dimDict.Key.ToString() + " is " + dimDict.Value.ToString() + " expected 0";
                            }
                        }
                        if (bCheckMissingDim && checkCounter==item.Key.Count)
                            i32Found++;
                    }
                }
                // Zero matches and several matches both count as failure, and the message gives
                // the number found.
                if (i32Found != 1)
                    strError = strError + "CheckAllExpectedDataIncluded(),Type " + currSearchInfoEnum.ToString() + " found expected data " + i32Found.ToString() + " times";
                CheckAllExpected &= (i32Found == 1);
            }
            strErrorTemp += strError;
            return CheckAllExpected;
        }
        /// <summary>
        /// Unpacks the key-value pair into the dimension and type arguments of the overload below.
        /// </summary>
        public bool SearchMatchingData(List<double> dList,KeyValuePair<Dictionary<V1to2DimensionEnum, int>, MeasInfoEnum> ExpectedDataPointDimensions, ref string strErrorTemp)
        {
            return SearchMatchingData(dList,ExpectedDataPointDimensions.Key, ExpectedDataPointDimensions.Value, ref strErrorTemp);
        }

        /// <summary>
        /// Adds the value to dList only when exactly one record matches and no error text was
        /// produced for it. Record dimensions that are not searched must be 0.
        /// </summary>
        public bool SearchMatchingData(List<double> dList ,Dictionary<CalMeasData32Bit.V1to2DimensionEnum, int> eDimDict, CalMeasData32Bit.MeasInfoEnum eMeasInfo, ref string strErrorTemp)
        {
            // All records are scanned. If several match, dDataVal ends up holding the value of the
            // last match, and that value is not used.
            int i32Found = 0;
            double dDataVal=0.0;
            bool bSearchedData = false;
            string strError = string.Empty;
            foreach (SingleDataInfoClass sData in MeasValueList)
            {
                // Check text is kept per record and merged only for records that match. Messages
                // from records of other types or dimensions therefore do not make the search fail.
                string strCheckError = string.Empty;
                // Lenient matching: every searched dimension must be present with its value, and
                // the record's other dimensions must be 0.
                if (sData.CheckForNearlySameDimensionAndType(eDimDict, eMeasInfo, ref strCheckError))
                {
                    strError += strCheckError;
                    dDataVal= sData.GetDataValue(ref strError);
                    i32Found++;
                }
            }
            if (i32Found != 1)
            {
                // The message lists each searched dimension name and value run together, followed
                // by the type, e.g. TxAnt1RxChannel2 AmplitudeRxChan.
                strError = strError + "SearchMatchingData(), found expected data " + i32Found.ToString() + " times, searched: ";
                foreach (KeyValuePair<V1to2DimensionEnum, int> item in eDimDict)
                {
                    strError = strError + item.Key.ToString() + item.Value.ToString();
                }
                strError = strError + " " + eMeasInfo.ToString();
            }
            else
            {
                // Reached whenever exactly one record matched. The value is added even if error
                // text was collected, but in that case the method returns false.
                dList.Add(dDataVal);
                bSearchedData = (strError.Length == 0);
            }
            strErrorTemp += strError;
            return bSearchedData;
        }

        /// <summary>
        /// Int64 variant of SearchMatchingData with the same lenient matching. The value comes from
        /// GetDataValueAsInt64 and is returned through the out parameter instead of a list. If
        /// several records match, i64DataVal holds the last one's value while the method returns
        /// false, so the out value means something only when the result is true.
        /// </summary>
        public bool SearchMatchingDataAsInt64(out Int64 i64DataVal, Dictionary<CalMeasData32Bit.V1to2DimensionEnum, int> eDimDict, CalMeasData32Bit.MeasInfoEnum eMeasInfo, ref string strErrorTemp)
        {
            int i32Found = 0;
            i64DataVal = 0;
            bool bSearchedData = false;
            string strError = string.Empty;
            foreach (SingleDataInfoClass sData in MeasValueList)
            {
                string strCheckError = string.Empty;
                if(sData.CheckForNearlySameDimensionAndType(eDimDict, eMeasInfo, ref strCheckError))
                {
                    strError += strCheckError;
                    i64DataVal = sData.GetDataValueAsInt64(ref strError);
                    i32Found++;
                }
            }
            if (i32Found != 1)
                strError = strError + "SearchMatchingData(), found expected Data " + i32Found.ToString() + " times";
            else
                bSearchedData = strError.Length == 0;
            strErrorTemp += strError;
            return bSearchedData;
        }
        /// <summary>
        /// gets a copy of the dimensions, so that the original is not changed when modifying this dictionary  
        /// </summary>
        /// <param name="DimDictionarySource"></param>
        /// <returns></returns>
        public static Dictionary<CalMeasData32Bit.V1to2DimensionEnum, int> GetDimensionsCopy(Dictionary<CalMeasData32Bit.V1to2DimensionEnum, int> DimDictionarySource)
        {
            // The entries are int values, so the copy can be changed freely without touching the
            // source.
            Dictionary<CalMeasData32Bit.V1to2DimensionEnum, int> DimDictCopy = new Dictionary<CalMeasData32Bit.V1to2DimensionEnum, int>();
            foreach (KeyValuePair<V1to2DimensionEnum, int> item in DimDictionarySource)
                DimDictCopy.Add(item.Key, item.Value);
            return DimDictCopy;
        }
        #endregion InternalInterpretation

        #region Classes
        /// <summary>
        /// 
        /// @startuml
        /// 
        /// 	class CalMeasData32Bit.CalMeasData32BitHeaderClass implements ICloneable{
        /// 		.. members ..
        ///        ----
        /// 		.. public ..
        ///         ----
        /// 		.. constructor ..
        /// 		+CalMeasData32BitHeaderClass()
        /// 		.. public ..
        /// 		+CloneSpecific()
        /// 		+ReInit()
        /// 		+ReinitFromFoundSignals()
        /// 		..
        /// 		+ExpectedNamesHeaderV1Enum (enum)
        /// 		.. internal ..
        /// 		..
        /// 		..
        /// 		.. private ..
        /// 		+TExpectedNamesHeaderV1List
        /// 		..
        /// 
        /// 		.. inherited ..
        /// 		+Hash<ExpectedNamesHeader> TExpectedSignalsList
        /// 		+Hash<ExpectedNamesHeader,object> FoundSignalsDictionary
        /// 		+String strError
        /// 		+String strMyName
        /// 		+CheckAllFound()
        /// 		..
        /// 	}
        /// @enduml
        /// </summary>
        public class CalMeasData32BitHeaderClass: InterpretedWorkparsetAbstractClass<CalMeasData32BitHeaderClass.ExpectedNamesHeaderV1Enum>
        {
            #region OriginalData
            public CalMeasData32BitHeaderClass() : base("WorkparsetCalMeasData32Bit") { }
            #endregion OriginalData
            /// <summary>
            /// Versions 1, 2 and 3 share the same three header signals. Any other version leaves an
            /// unknown-version message in strError. ReSet from the base class runs first for every
            /// version.
            /// </summary>
            public override void ReInit(int i32Version)
            {
                ReSet(i32Version);
                switch (i32Version)
                {
                    case 1:
                    case 2:
                    case 3:
                        TExpectedSignalsList = TExpectedNamesHeaderV1List;
                        break;
                    default:
                        strError = i32Version.ToString() + " = unkown version";
                        break;
                }
            }

            /// <summary>
            /// Reads the version from the found u16_Version signal, but only when all expected
            /// signals were found, then reinitialises for that version. If the signals are
            /// incomplete or the conversion fails, the version stays 0 and ReInit takes its
            /// unknown-version branch.
            /// </summary>
            public void ReinitFromFoundSignals()
            {
                int i32Version = 0;

                if (CheckAllFound())
                {
                    try
                    {
                        i32Version = Convert.ToInt32(FoundSignalsDictionary[ExpectedNamesHeaderV1Enum.u16_Version]);

                    }
                    catch (System.Exception e)
                    {
                        strError = "error converting version number in Cal32Bit Workpar Header:" + e.ToString();
                    }
                }
                else
                {
                    strError = "Not All Signals found in Cal32Bit Workpar Header";
                }
                ReInit(i32Version);
            }
            #region ClonableImplementation
            public object Clone()
            {
                return CloneSpecific();
            }
            /// <summary>
            /// The clone shares the expected signal list. FoundSignalsDictionary is replaced by a
            /// new dictionary with the same entries, so the clone's set of found signals can change
            /// independently.
            /// </summary>
            public CalMeasData32BitHeaderClass CloneSpecific()
            {
                CalMeasData32BitHeaderClass ret = MemberwiseClone() as CalMeasData32BitHeaderClass;
                ret.FoundSignalsDictionary = new Dictionary<ExpectedNamesHeaderV1Enum, object>();
                foreach (KeyValuePair<ExpectedNamesHeaderV1Enum, object> kvp in FoundSignalsDictionary)
                    ret.FoundSignalsDictionary.Add(kvp.Key, kvp.Value);
                return ret;
            }

            #endregion ClonableImplementation
            /// <summary>
            /// Header signal names, read by key: u16_Version feeds ReInit and Nof_Obj gives the
            /// expected record count.
            /// </summary>
            public enum ExpectedNamesHeaderV1Enum { u16_Version, Nof_Obj, u16_Data2 };
            /// <summary>
            /// The expected header signals for versions 1 to 3. SetExpectedTargetsSignal compares
            /// the count of found signals with the three entries here.
            /// </summary>
            private static List<ExpectedNamesHeaderV1Enum> TExpectedNamesHeaderV1List = new List<ExpectedNamesHeaderV1Enum>(){
                                ExpectedNamesHeaderV1Enum.u16_Version,
                                ExpectedNamesHeaderV1Enum.Nof_Obj, 
                                ExpectedNamesHeaderV1Enum.u16_Data2};
        }
        /// <summary>
        /// Type codes stored in a record's u8_DataType signal. The decoding methods read any code
        /// not defined here as Invalid.
        /// </summary>
        public enum MeasInfoEnum
        {
            Invalid =0, NoiseRxChan=1, MaxNoiseRxChan=2, SignalOffsetRxChan=3, SignalOffsetAbwRxChan=4, SignalOffsetStdAbwRxChan=5,
            BiasRxChan=6, BiasRMSRxChan=7, AmplitudeRxChan=8, PhaseRxChan=9, PreAbsBinPos=10, AbsBinPos=11, ADCValTemperature=12,
            AmplitudeRxAnt=13, DiffPhaseRxAnt=14, DiffLevelRxAnt=15, TargetValid=16, ADCValVoltageRfeSupply=17, ADCValVoltageHalfSupply=18,
            ADCValVoltagePosSupply=19, ADCValVoltageVCOReadback=20, AmplitudeRxChanPolyInterpol=21, FLOAT32_BINPOS=22, ExtNoiseRxChan=23,
            ExtMaxNoiseRxChan=24, FPreBinPosR =25, FBinPosR =26, FPreBinPosV=27, FBinPosV=28, SequenceSampleFreq=29, FrequencyDeltaToSeq0=30,
            SequenceFreqHub=31, SequenceCenterFreq =32, TargetDopplerFreq=33, SequenceCenterFreq_24GHz=34, SequenceCenterFreq_76GHz=35, SequenceSampleTimeDiff =36,
            SequenceTxAntSelect =37, SequenceTxAntPowerSet = 38, SequenceRxAntSelect=39, SequenceRxAntPowerSet =40,
            ExtNoiseVFFTRxChan =41,SequenceCenterFreq_79GHz = 42, Range_FFT_Scalingfactor_datatype = 43, Doppler_FFT_Scalingfactor_datatype = 44, SequenceNumberOfSamples = 50,
            SequenceTxPower = 51,
            DIGITALFILTER_ID = 99,
            DAC = 100, RAWFREQ = 101, CWSampleFreq = 102, TXPOWERSET = 103, TXANTSELECT = 104,
            RXANTSELECT = 105, RXPOWSET = 106, FSK3FMCENTERFREQ = 107, FSK3FMHUB = 108, MODESAMPLEFREQ = 109, MODECENTERFREQ = 110, NOISERANGES = 111,
            MAXNOISERANGES = 112, WAVEFORM_MODE = 113, RXCHANSELECT = 114, NOISERANGESVFFT = 115, Range_FFT_Scalingfactor = 116,
            Doppler_FFT_Scalingfactor = 117, FILTERHASH_bit0to31 =118, FILTERHASH_bit32to63 =119, FILTERHASH_bit64to95=120,
            FILTERHASH_bit96to127 =121,WAVEFORMINDEX = 122, WAVEFORMSCHEME = 123, DELAYSAMPLES = 124,
            WAVEFORM_SEQTYPES = 125, WAVEFORM_NOFTXCHANNELS = 126, WAVEFORM_NOFRXCHANNELS = 127
            
        };
        /// <summary>
        /// The class of a type code, looked up in MeasInfoToTypeEnum. DataType records decode
        /// packed dimensions, all others decode a component index, and DimensionType records enable
        /// InsertAdditionalDimensions.
        /// </summary>
        public enum MeasInfoTypeEnum
        {
            Unknown = 0, DataType = 1, SettingsType = 2, DimensionType = 3
        };
        /// <summary>
        /// Dimension keys used in decoded dimension dictionaries and in search requests. Each one
        /// has an abbreviation in DimToAbreviationDict.
        /// </summary>
        public enum V1to2DimensionEnum
        {
            Target =0,
            FreqMod=1,
            TxAnt=2,
            FSKFreq=3,
            Sequence=4,
            TxPowMod=5,
            RxPowMod=6,
            ADC=7,
            TemperaturSensor=8,
            VoltageSensor=9,
            Chirp=10,
            RxChannel=11,
            RxAntenna=12,
            IndexNr=13,
            Dimension=14,
            NoiseRange=15,
            MaxNoiseRange=16,
            SubSeq=17,
            RFBoard=18,
            FilterUnit = 19,
            WaveformConfig = 20
        };
        /// <summary>
        /// How the 32-bit raw value is reinterpreted, chosen per type by MeasInfoToConvertTypeDict.
        /// </summary>
        private enum CalDataConvertEnum { Int16 = 0, UInt16 = 1, Int32 = 2, UInt32 = 3, FLOAT32=4 }
        /// <summary>
        /// 
        /// @startuml
        /// 
        /// 	class CalMeasData32Bit.SingleDataInfoClass implements ICloneable{
        /// 		.. members ..
        ///        ----
        /// 		.. public ..
        ///         ----
        /// 		.. constructor ..
        /// 		+CalMeasData32Bit.SingleDataInfoClass()
        /// 		+CalMeasData32Bit.SingleDataInfoClass(i32Version)
        /// 		+CheckForSameMeasInfo()
        /// 		..
        /// 		+eCalComponentTypesEnum (enum)
        /// 		+ExpectedNamesV1Enum (enum)
        /// 			.. inherited public ..
        /// 		+ExpectedNamesV1List : List<ExpectedNamesV1Enum>
        /// 		+GetFormatedList(out strError)
        /// 		+GetDimensionDict(out strError)
        /// 		+GetDimensionAndType (Dictionary<V1to2DimensionEnum, int> DimDict, MeasInfoEnum eType, ref strErrorTemp)
        /// 		+CloneSpecific()
        /// 		..
        /// 		.. private ..
        /// 		+ComponentTypesToDimensionDict
        /// 		+DimToAbreviationDict		
        /// 		..
        /// 		+AdditionalDimensionsDictionary
        /// 		..
        /// 		.. internal ..
        /// 		+GetDataValue(out strErrorTemp)
        /// 		+GetDataInfoEnum(out strErrorTemp)
        /// 		+BDataType(out strErrorTemp)
        /// 		+BSettingsType(out strErrorTemp)
        /// 		+BDimensionType(out strErrorTemp)
        /// 		+BIsSearchedType(out strErrorTemp, MeasInfoTypeEnum eType)
        /// 		+CheckForSameDimensionAndType (eDimDict,eMeasInfo, out strErrorTemp,bool bIgnoreDiffrentSubIndex)
        /// 		+CheckForNearlySameDimensionAndType(eDimDict, eMeasInfo, out strErrorTemp)
        /// 		+CheckForCompletlySameDimensionAndType(eDimDict, eMeasInfo, out strErrorTemp)
        /// 		+InsertDimension(CalMeasData32Bit.MeasInfoEnum eInsertDimension, i32Index)
        /// 		+CalMeasData32Bit.SingleDataInfoClass CloneSpecific()
        /// 		+GetDataValueAsInt64()
        /// 		
        /// 		.. private ..
        /// 		+ConvertDepending(eInfo, objData, out strErrorTemp)
        /// 		+ConvertAsInt64(eInfo, objData, out strErrorTemp)
        /// 		..
        /// 	}
        /// @enduml
        /// </summary>
        public class SingleDataInfoClass: InterpretedWorkparsetAbstractClass<SingleDataInfoClass.ExpectedNamesV1Enum>
        {
            #region OriginalData
            /// <summary>
            /// The four signals of one record: i32Data holds the raw value and
            /// u16_DimensionOrComponent holds the packed field that GetDimensionDict decodes.
            /// </summary>
            public enum ExpectedNamesV1Enum { Object_Number, u8_DataType, u16_DimensionOrComponent, i32Data };
            public static List<ExpectedNamesV1Enum> ExpectedNamesV1List = new List<ExpectedNamesV1Enum>(){ExpectedNamesV1Enum.Object_Number, 
                                              ExpectedNamesV1Enum.u8_DataType, 
                                              ExpectedNamesV1Enum.u16_DimensionOrComponent, 
                                              ExpectedNamesV1Enum.i32Data};
            #endregion OriginalData
            /// <summary>
            /// Dimensions added after decoding by InsertDimension. GetDimensionDict appends them to
            /// every dictionary it decodes, and CloneSpecific copies them.
            /// </summary>
            private Dictionary<V1to2DimensionEnum, int> AdditionalDimensionsDictionary=new Dictionary<V1to2DimensionEnum, int>();
            #region ClassMembers
            #region MemberConstants
            #region FirmwareConstants
            #endregion FirmwareConstants
            #endregion MemberConstants
            #region MemberVariables
            #endregion MemberVariables
            #endregion ClassMembers

            #region ClassFunctions

            #region PublicFunctions

            /// <summary>
            /// Component codes of non-data records. The number taken from the packed field is cast
            /// to this enum by position, so FREQMOD is 0.
            /// </summary>
            public enum eCalComponentTypesEnum
            {
                FREQMOD,TXPOWMOD,RXPOWMOD,ADC,TemperaturSensor,VoltageSensor,TXANT,RXANT,DIMENSION,FILTERUNIT,WAVEFORMCONFIG
            }
            /// <summary>
            /// Maps each component to its dimension key. A code outside this table makes the lookup
            /// in GetDimensionDict throw, and the exception is caught there.
            /// </summary>
            public static Dictionary<eCalComponentTypesEnum, V1to2DimensionEnum> ComponentTypesToDimensionDict = new Dictionary<eCalComponentTypesEnum, V1to2DimensionEnum>()
            {
                {eCalComponentTypesEnum.FREQMOD,V1to2DimensionEnum.FreqMod},
                {eCalComponentTypesEnum.TXPOWMOD,V1to2DimensionEnum.TxPowMod},
                {eCalComponentTypesEnum.RXPOWMOD,V1to2DimensionEnum.RxPowMod},
                {eCalComponentTypesEnum.ADC,V1to2DimensionEnum.ADC},
                {eCalComponentTypesEnum.TemperaturSensor,V1to2DimensionEnum.TemperaturSensor},
                {eCalComponentTypesEnum.VoltageSensor,V1to2DimensionEnum.VoltageSensor},
                {eCalComponentTypesEnum.TXANT,V1to2DimensionEnum.TxAnt},
                {eCalComponentTypesEnum.RXANT,V1to2DimensionEnum.RxAntenna},
                {eCalComponentTypesEnum.DIMENSION,V1to2DimensionEnum.Dimension},
                {eCalComponentTypesEnum.FILTERUNIT, V1to2DimensionEnum.FilterUnit},
                { eCalComponentTypesEnum.WAVEFORMCONFIG, V1to2DimensionEnum.WaveformConfig}

            };
            public SingleDataInfoClass() : base("CalMeasData32Bit.SingleDataInfoClass") { }
            /// <summary>
            /// Sets the expected signal list for the version at once, so the record is ready
            /// without a separate ReInit call.
            /// </summary>
            public SingleDataInfoClass(Int32 i32Version) : base("CalMeasData32Bit.SingleDataInfoClass") { ReInit(i32Version); }
            internal bool BDataType(ref string strErrorTemp)
            {
                return BIsSearchedType(ref strErrorTemp,MeasInfoTypeEnum.DataType);
            }
            internal bool BSettingsType(ref string strErrorTemp)
            {
                return BIsSearchedType(ref strErrorTemp, MeasInfoTypeEnum.SettingsType);
            }
            internal bool BDimensionType(ref string strErrorTemp)
            {
                return BIsSearchedType(ref strErrorTemp, MeasInfoTypeEnum.DimensionType);
            }
            /// <summary>
            /// True when MeasInfoToTypeEnum classifies the record's type as eType. A missing type
            /// signal or a type absent from that table gives false, and only the missing-signal
            /// case adds text.
            /// </summary>
            internal bool BIsSearchedType(ref string strErrorTemp, MeasInfoTypeEnum eType)
            {
                bool bRet = false;
                string strError = string.Empty;
                MeasInfoEnum measEnum = this.GetDataInfoEnum(ref strError);
                if (strError.Length == 0 && MeasInfoToTypeEnum.ContainsKey(measEnum))
                    bRet = (MeasInfoToTypeEnum[measEnum] == eType);
                strErrorTemp += strError;
                return bRet;
            }
            /// <summary>
            /// Reads the type code. A missing u8_DataType signal gives Invalid plus a message,
            /// while a code not defined in MeasInfoEnum gives Invalid with no message.
            /// </summary>
            internal MeasInfoEnum GetDataInfoEnum(ref string strErrorTemp)
            {
                MeasInfoEnum dataInfo = MeasInfoEnum.Invalid;
                ExpectedNamesV1Enum eSearchedSignal = ExpectedNamesV1Enum.u8_DataType;
                string strDataVal = string.Empty;
                if (FoundSignalsDictionary.ContainsKey(eSearchedSignal))
                {
                    Int32 i32DataVal = Convert.ToInt32(FoundSignalsDictionary[eSearchedSignal]);
                    if(Enum.IsDefined(typeof(MeasInfoEnum), i32DataVal))
                        dataInfo = (MeasInfoEnum)i32DataVal;
                }
                else
                    strDataVal = strDataVal + "GetDataInfoEnum () could not get InfoEnum, FoundSignalsDictionary does not include " + eSearchedSignal.ToString();
                strErrorTemp += strDataVal;
                return dataInfo;
            }
            /// <summary>
            /// Decodes the packed u16_DimensionOrComponent field. Data-type records yield several
            /// dimensions whose bit layout depends on the version, and all other records yield one
            /// component dimension with its index. Dimensions added by InsertDimension are
            /// appended. On any exception the dimensions collected so far are returned, and the
            /// message goes only to the record's own strError (if that is empty), not to the
            /// parameter.
            /// </summary>
            internal Dictionary<V1to2DimensionEnum, int> GetDimensionDict(ref string strError)
            {
                Dictionary<V1to2DimensionEnum, int> DimDict = new Dictionary<V1to2DimensionEnum, int>();
                try
                {
                    int version = 0;
                    GetVersion(ref version, ref strError);
                    UInt16 u16DimensionOrComponent = Convert.ToUInt16(FoundSignalsDictionary[ExpectedNamesV1Enum.u16_DimensionOrComponent]);
                    if (BDataType(ref strError))
                    {
                        if (version == 3)
                        {
                            // Version 3 layout: bit 0 RFBoard, bits 1-2 Sequence, bits 3-4 TxAnt
                            // and bits 5-8 RxChannel, with no sub-index lookup. Example: 357 gives
                            // RFBoard 1, Sequence 2, TxAnt 0, RxChannel 11.
                            DimDict.Add(V1to2DimensionEnum.RFBoard, u16DimensionOrComponent & 1);
                            DimDict.Add(V1to2DimensionEnum.Sequence, (u16DimensionOrComponent >> 1) & 3);
                            DimDict.Add(V1to2DimensionEnum.TxAnt, (u16DimensionOrComponent >> 3) & 3);
                            DimDict.Add(V1to2DimensionEnum.RxChannel, (u16DimensionOrComponent >> 5) & 0xF);
                        }
                        else if (version == 2)
                        {
                            // Version 2 layout: bits 0-2 TxAnt, 3-4 SubSeq, 5 FreqMod, 6-7
                            // FSKFreq, 8 Target, and 9-14 a sub index whose key depends on the
                            // type. Example: 1098 gives TxAnt 2, SubSeq 1, FreqMod 0, FSKFreq 1,
                            // Target 0 and sub index 2.
                            DimDict.Add(V1to2DimensionEnum.SubSeq,      (u16DimensionOrComponent >> 3) & 3);
                            DimDict.Add(V1to2DimensionEnum.FreqMod,     (u16DimensionOrComponent >> 5) & 1);
                            DimDict.Add(V1to2DimensionEnum.TxAnt,       u16DimensionOrComponent & 0x7);
                            DimDict.Add(V1to2DimensionEnum.FSKFreq,     (u16DimensionOrComponent >> 6) & 3);
                            DimDict.Add(V1to2DimensionEnum.Target,      (u16DimensionOrComponent >> 8) & 1);
                            // The sub-index key comes from MeasInfoToSubIndexDimDict, e.g.
                            // RxChannel for AmplitudeRxChan. A type without an entry there throws
                            // at this point, and decoding ends through the catch block.
                            DimDict.Add(MeasInfoToSubIndexDimDict[GetDataInfoEnum(ref strError)], (u16DimensionOrComponent >> 9) & 0x3F);
                        }
                        else
                        {
                            // Every version other than 2 or 3 uses this layout: bits 0-3 TxAnt,
                            // 4-5 FreqMod, 6-7 FSKFreq, 8 Target and 9-14 the type's sub index.
                            // Example: 1057 gives TxAnt 1, FreqMod 2, FSKFreq 0, Target 0 and sub
                            // index 2.
                            DimDict.Add(V1to2DimensionEnum.FreqMod,     (u16DimensionOrComponent >> 4) & 3);
                            DimDict.Add(V1to2DimensionEnum.TxAnt,       u16DimensionOrComponent & 0xF);
                            DimDict.Add(V1to2DimensionEnum.FSKFreq,     (u16DimensionOrComponent >> 6) & 3);
                            DimDict.Add(V1to2DimensionEnum.Target,      (u16DimensionOrComponent >> 8) & 1);
                            DimDict.Add(MeasInfoToSubIndexDimDict[GetDataInfoEnum(ref strError)], (u16DimensionOrComponent >> 9) & 0x3F);
                        }

                    }
                    else
                    {
                        int i32Index, i32Component;
                        if (version == 3)
                        {
                            // Component records in version 3 use bits 0-3 for the index and bits
                            // 4-8 for the component. Example: 53 gives index 5 and component 3,
                            // which is ADC.
                            i32Index = u16DimensionOrComponent & 0xF;
                            i32Component = (u16DimensionOrComponent >> 4) & 0x1F;
                        }
                        else
                        {
                            // Other versions use the low byte for the index and the high byte for
                            // the component. Example: 515 (0x0203) gives index 3 and component 2,
                            // RXPOWMOD, which is stored under RxPowMod.
                            i32Index = u16DimensionOrComponent & 0xFF;
                            i32Component = (u16DimensionOrComponent >> 8) & 0xFF;
                        }
                        // Casting an out-of-range number to the enum does not throw; the
                        // dictionary lookup on the next line does.
                        eCalComponentTypesEnum eCompType = (eCalComponentTypesEnum)i32Component;
                        DimDict.Add(ComponentTypesToDimensionDict[eCompType], i32Index);
                    }
                    foreach (KeyValuePair<V1to2DimensionEnum, int> item in AdditionalDimensionsDictionary)
                        DimDict.Add(item.Key, item.Value);
                }
                catch (System.Exception e)
                {
                    string eStr = strMyName + "GetDimension()  could not convert object Number,exception: " + e.ToString();
                    if (this.strError.Length == 0)
                        this.strError += eStr;
                }
                return DimDict;
            }
            /// <summary>
            /// Reinterprets the raw i32Data according to the record's type. Undefined type codes
            /// fall back to Invalid, which converts as UInt16. Any exception is appended to
            /// strErrorTemp and 0 is returned; causes include a missing signal, a raw value that is
            /// not a boxed Int32, or a type with no conversion entry.
            /// </summary>
            internal double GetDataValue(ref string strErrorTemp)
            {
                double fVal = 0;
    
                try
                {
                    MeasInfoEnum eDataInfo = MeasInfoEnum.Invalid;
                    Int32 i32IndexVal = Convert.ToInt32(FoundSignalsDictionary[ExpectedNamesV1Enum.u8_DataType]);
                    if (Enum.IsDefined(typeof(MeasInfoEnum), i32IndexVal))
                        eDataInfo = (MeasInfoEnum)i32IndexVal;
                    fVal = ConvertDepending(eDataInfo, FoundSignalsDictionary[ExpectedNamesV1Enum.i32Data], ref strErrorTemp);
                }
                catch (System.Exception e)
                {
                    strErrorTemp += strMyName + "GetDataValue()" + e.ToString();
                }
                return fVal;
            }
            private double ConvertDepending(MeasInfoEnum eInfo,object objData,ref string strErrorTemp)
            {
                // Unboxing with (Int32) requires the stored object to be exactly an Int32. Any
                // other boxed type throws InvalidCastException, which the caller catches.
                Int32 i32Data = (Int32)objData;
                double fRet = (double)i32Data;
                CalDataConvertEnum datConvEnum = MeasInfoToConvertTypeDict[eInfo];
                switch (datConvEnum)
                {
                    default:
                        strErrorTemp += " ConvertDepending(), don't know how to convert Data of type " + MeasInfoToConvertTypeDict[eInfo].ToString();
                        break;
                    case CalDataConvertEnum.Int16:
                        // Only the low 16 bits are used and the upper 16 bits are ignored.
                        // Example: raw 65535 gives -1 as Int16 and 65535 as UInt16.
                        fRet = (short)(i32Data & 0xFFFF);
                        break;
                    case CalDataConvertEnum.UInt16:
                        fRet = (UInt16)(i32Data & 0xFFFF);
                        break;
                    case CalDataConvertEnum.Int32:
                        // Masking to 32 bits and casting back returns the original signed value in
                        // an unchecked context, so -1 stays -1. The UInt32 case turns -1 into
                        // 4294967295.
                        fRet = (Int32)((Int64)i32Data & 0xFFFFFFFF);
                        break;
                    case CalDataConvertEnum.UInt32:
                        fRet = (UInt32)((Int64)i32Data & 0xFFFFFFFF);
                        break;
                    case CalDataConvertEnum.FLOAT32:
                        // GetBytes on the Int64 yields eight bytes and ToSingle reads the first
                        // four. On a little-endian machine these are the low 32 bits,
                        // reinterpreted as an IEEE single. Example: raw 0x3F800000 gives 1.0.
                        fRet = BitConverter.ToSingle(BitConverter.GetBytes((Int64)i32Data & 0xFFFFFFFF),0);
                        break;
                }
                return fRet;
            }
            
            /// <summary>
            /// Uses the same lookup as GetDataValue but returns the reinterpreted value as Int64,
            /// which keeps unsigned 32-bit values exact.
            /// </summary>
            internal Int64 GetDataValueAsInt64(ref string strErrorTemp)
            {
                Int64 i32Val = 0;
                try
                {
                    MeasInfoEnum eDataInfo = MeasInfoEnum.Invalid;
                    Int32 i32IndexVal = Convert.ToInt32(FoundSignalsDictionary[ExpectedNamesV1Enum.u8_DataType]);
                    if (Enum.IsDefined(typeof(MeasInfoEnum), i32IndexVal))
                        eDataInfo = (MeasInfoEnum)i32IndexVal;
                    i32Val = ConvertAsInt64(eDataInfo, FoundSignalsDictionary[ExpectedNamesV1Enum.i32Data], ref strErrorTemp);
                }
                catch (System.Exception e)
                {
                    strErrorTemp += strMyName + "GetDataValue()" + e.ToString();
                }
                return i32Val;
            }
            private Int64 ConvertAsInt64(MeasInfoEnum eInfo, object objData, ref string strErrorTemp)
            {
                Int32 i32Data = (Int32)objData;
                Int64 fRet = (Int64)i32Data;
                CalDataConvertEnum datConvEnum = MeasInfoToConvertTypeDict[eInfo];
                switch (datConvEnum)
                {
                    default:
                        strErrorTemp += " ConvertDepending(), don't know how to convert Data of type " + MeasInfoToConvertTypeDict[eInfo].ToString();
                        break;
                    case CalDataConvertEnum.Int16:
                        fRet = (Int16)(i32Data & 0xFFFF);
                        break;
                    case CalDataConvertEnum.UInt16:
                        fRet = (UInt16)(i32Data & 0xFFFF);
                        break;
                    case CalDataConvertEnum.Int32:
                        fRet = (Int32)((Int64)i32Data & 0xFFFFFFFF);
                        break;
                    case CalDataConvertEnum.UInt32:
                        fRet = (UInt32)((Int64)i32Data & 0xFFFFFFFF);
                        break;
                }
                return fRet;
            }
            /// <summary>
            /// Versions 1 to 3 expect the same four signals. Other versions leave a message in
            /// strError.
            /// </summary>
            public override void ReInit(int i32Version)
            {
                ReSet(i32Version);
                switch (i32Version)
                {
                    case 1:
                    case 2:
                    case 3:
                            TExpectedSignalsList = ExpectedNamesV1List;
                        break;
                    default:
                        strError = i32Version.ToString()+" = version";
                        break;
                }
            }
            public object Clone()
            {
                  return CloneSpecific();
            }
            /// <summary>
            /// Gives the clone its own FoundSignalsDictionary and AdditionalDimensionsDictionary,
            /// so InsertDimension on the clone cannot affect the original and vice versa.
            /// </summary>
            public SingleDataInfoClass CloneSpecific()
            {
                SingleDataInfoClass ret = MemberwiseClone() as CalMeasData32Bit.SingleDataInfoClass;
                ret.FoundSignalsDictionary = new Dictionary<ExpectedNamesV1Enum, object>();
                foreach (KeyValuePair<ExpectedNamesV1Enum, object> kvp in FoundSignalsDictionary)
                    ret.FoundSignalsDictionary.Add(kvp.Key, kvp.Value);
                ret.AdditionalDimensionsDictionary = new Dictionary<V1to2DimensionEnum, int>();
                foreach (KeyValuePair<V1to2DimensionEnum, int> kvp in AdditionalDimensionsDictionary)
                    ret.AdditionalDimensionsDictionary.Add(kvp.Key, kvp.Value);
                return ret;
            }

            #endregion PublicFunctions
            #region InternalFunctions

            #endregion InternalFunctions

            #endregion ClassFunctions          
            /// <summary>
            /// Reads Object_Number with Convert.ToUInt32. On failure it returns 0 and sends the
            /// message to the parameter and, if still empty, to the record's own strError.
            /// </summary>
            internal UInt32 U32GetObjNumber(ref string strError)
            {
                UInt32 ret = 0;
                try
                {
                    ret = Convert.ToUInt32(FoundSignalsDictionary[ExpectedNamesV1Enum.Object_Number]);
                }
                catch (Exception e)
                {
                    string sMassage = strMyName + " could not convert object Number,exception: " + e.ToString();
                    if(this.strError.Length==0)
                        this.strError += sMassage;
                    strError += sMassage;
                }
                return ret;
            }
            /// <summary>
            /// Builds a label from abbreviation-value pairs in the dictionary's enumeration order,
            /// followed by the type name. A type name ending in RxChan or RxAnt has that part
            /// removed. Example: TxAnt 1, then RxChannel 2, with AmplitudeRxChan give
            /// TxAnt1RxChan2Amplitude.
            /// </summary>
            public static string GetDimensionAndType(Dictionary<V1to2DimensionEnum, int> DimDict, MeasInfoEnum eType, ref string strErrorTemp)
            {
                string strTypeDim = string.Empty;
                foreach (KeyValuePair<V1to2DimensionEnum, int> item in DimDict)
                {
                    strTypeDim += DimToAbreviationDict[item.Key] + item.Value.ToString();
                }
                string strType =  eType.ToString();
                // Replace removes every occurrence of the text, not only the trailing one; the
                // EndsWith check only decides whether any replacing happens.
                if (strType.EndsWith("RxChan"))
                    strType = strType.Replace("RxChan", "");
                if (strType.EndsWith("RxAnt"))
                    strType = strType.Replace("RxAnt", "");
                strTypeDim += strType;
                return strTypeDim;
            }
            /// <summary>
            /// Abbreviations used in labels. Every V1to2DimensionEnum value has an entry here, so
            /// lookups on decoded dimensions find one, and NoiseRange and MaxNoiseRange share the
            /// same abbreviation.
            /// </summary>
            static internal Dictionary<V1to2DimensionEnum, string> DimToAbreviationDict=new Dictionary<V1to2DimensionEnum, string>()
                {
                    {V1to2DimensionEnum.Target,"Tar"}, {V1to2DimensionEnum.TxAnt,"TxAnt"}, {V1to2DimensionEnum.FreqMod,"Tun"},{V1to2DimensionEnum.FSKFreq,"FskFreq"},{V1to2DimensionEnum.Sequence,"Seq"}
                    ,{V1to2DimensionEnum.TxPowMod,"TxPowMod"},{V1to2DimensionEnum.RxPowMod,"RxPowMod"},{V1to2DimensionEnum.ADC,"ADC"},{V1to2DimensionEnum.TemperaturSensor,"TemperaturSensor"},
                    {V1to2DimensionEnum.VoltageSensor,"VoltageSensor"},{V1to2DimensionEnum.RxAntenna,"RxAnt"},{V1to2DimensionEnum.RxChannel,"RxChan"},
                    {V1to2DimensionEnum.Chirp,"Chirp"},    {V1to2DimensionEnum.IndexNr,"_"},{V1to2DimensionEnum.Dimension,"Dim"},{V1to2DimensionEnum.NoiseRange,"Range"},
                    {V1to2DimensionEnum.MaxNoiseRange,"Range"},{V1to2DimensionEnum.SubSeq,"SubSequence"},{V1to2DimensionEnum.RFBoard,"RFBoard"},
                    {V1to2DimensionEnum.FilterUnit,"FilterUnit"},{V1to2DimensionEnum.WaveformConfig,"WaveformConfig"}
                };
            /// <summary>
            /// Builds one output entry. Dimension is the abbreviation-value label of the decoded
            /// dimensions, Type is the type name without RxChan or RxAnt, and Data is the converted
            /// value from GetDataValue.
            /// </summary>
            internal Dictionary<string, object> GetFormatedList(ref string strError)
            {
                Dictionary<string, object> formatedlist = new Dictionary<string, object>();
                Dictionary<V1to2DimensionEnum, int> DimDict = GetDimensionDict(ref strError);
                string strTypeDim = string.Empty;
                foreach (KeyValuePair<V1to2DimensionEnum, int> item in DimDict)
                {
                        strTypeDim += DimToAbreviationDict[item.Key] + item.Value.ToString();
                }
                object dataInfo = FoundSignalsDictionary[ExpectedNamesV1Enum.u8_DataType];
                Int32 i32IndexVal = Convert.ToInt32(FoundSignalsDictionary[ExpectedNamesV1Enum.u8_DataType]);
                // A type code missing from MeasInfoEnum is shown as Invalid.
                DataType eDataInfo = MeasInfoEnum.Invalid;
                if (Enum.IsDefined(typeof(MeasInfoEnum), i32IndexVal))
                    eDataInfo = (MeasInfoEnum)i32IndexVal;
                string strType = eDataInfo.ToString();
                if (strType.EndsWith("RxChan"))
                    strType = strType.Replace("RxChan", "");
                if (strType.EndsWith("RxAnt"))
                    strType = strType.Replace("RxAnt", "");
                
                if (strType == MeasInfoEnum.SequenceCenterFreq.ToString() ||
                    strType == MeasInfoEnum.SequenceSampleFreq.ToString() ||
                    strType == MeasInfoEnum.FrequencyDeltaToSeq0.ToString() ||
                    strType == MeasInfoEnum.SequenceFreqHub.ToString() ||
                    strType == MeasInfoEnum.SequenceCenterFreq_24GHz.ToString() ||
                    strType == MeasInfoEnum.SequenceCenterFreq_76GHz.ToString() ||
                    strType == MeasInfoEnum.SequenceCenterFreq_79GHz.ToString() ||
                    strType == MeasInfoEnum.SequenceSampleTimeDiff.ToString() ||
                    strType == MeasInfoEnum.SequenceTxAntSelect.ToString() ||
                    strType == MeasInfoEnum.SequenceTxAntPowerSet.ToString() ||
                    strType == MeasInfoEnum.SequenceRxAntSelect.ToString() ||
                    strType == MeasInfoEnum.SequenceRxAntPowerSet.ToString() ||
                    strType == MeasInfoEnum.Doppler_FFT_Scalingfactor_datatype.ToString() ||
                    strType == MeasInfoEnum.Range_FFT_Scalingfactor_datatype.ToString() ||
                    strType == MeasInfoEnum.SequenceNumberOfSamples.ToString() ||
                    strType == MeasInfoEnum.SequenceTxPower.ToString())
                {
                    // Example: a version-3 record decoded as RFBoard 0, Sequence 1, TxAnt 0,
                    // RxChannel 5 gets the label RFBoard0Seq1TxAnt0RxChan5 when the entries
                    // enumerate in the order they were added. Cutting at 18 characters leaves
                    // RFBoard0Seq1TxAnt0, which drops the RX channel part.
                    strTypeDim = strTypeDim.Remove(18);
                }
                formatedlist.Add("Dimension", strTypeDim);
                formatedlist.Add("Type", strType);
                object value = FoundSignalsDictionary[ExpectedNamesV1Enum.i32Data];
                formatedlist.Add("Data", GetDataValue(ref strError));

                return formatedlist;
            }
            /// <summary>
            /// Lenient match, used by the searches: the record may have dimensions beyond the
            /// request as long as they are 0.
            /// </summary>
            internal bool CheckForNearlySameDimensionAndType(Dictionary<V1to2DimensionEnum, int> eDimDict, MeasInfoEnum eMeasInfo, ref string strErrorTemp)
            {
                return CheckForSameDimensionAndType(eDimDict, eMeasInfo, ref strErrorTemp,true);
            }
            /// <summary>
            /// Strict match, used by InsertAdditionalDimensions: the record may have no dimension
            /// that the request lacks.
            /// </summary>
            internal bool CheckForCompletlySameDimensionAndType(Dictionary<V1to2DimensionEnum, int> eDimDict, MeasInfoEnum eMeasInfo, ref string strErrorTemp)
            {
                return CheckForSameDimensionAndType(eDimDict, eMeasInfo, ref strErrorTemp,false);
            }
            /// <summary>
            /// True when the record has type eMeasInfo and carries every requested dimension with
            /// the requested value. A record dimension absent from the request fails the match in
            /// strict mode, and in lenient mode only when it is not 0. Example: request {TxAnt 1,
            /// RxChannel 2} against a version-1 AmplitudeRxChan record decoded as FreqMod 0, TxAnt
            /// 1, FSKFreq 0, Target 0, RxChannel 2 is true when lenient and false when strict.
            /// </summary>
            private bool CheckForSameDimensionAndType(Dictionary<V1to2DimensionEnum, int> eDimDict, MeasInfoEnum eMeasInfo, ref string strErrorTemp, bool bIgnoreDiffrentSubIndex)
            {
                bool bRet = false;
                string strError = string.Empty;
                if (eMeasInfo == GetDataInfoEnum(ref strError))
                {
                    Dictionary<V1to2DimensionEnum, int> dimVal = GetDimensionDict(ref strError);
                    bool bCheckDim = true;
                    int i32CheckCounter = 0;
                    foreach (KeyValuePair<V1to2DimensionEnum, int> dictEntry in dimVal)
                    {
                        if (eDimDict.ContainsKey(dictEntry.Key))
                        {
                            if (eDimDict[dictEntry.Key] == dictEntry.Value)
                                i32CheckCounter++;
                        }
                        else if (!bIgnoreDiffrentSubIndex || (bIgnoreDiffrentSubIndex && dictEntry.Value != 0))
                        {
                            bCheckDim = false;
                            strError = strError + "CheckAllExpectedDataIncluded()" + "Dimension: " + dictEntry.Key.ToString() + " is " + dictEntry.Value.ToString() + " expected 0";
                        }
                    }
                    // The record's keys are unique, so the count reaches eDimDict.Count only if
                    // every requested key is present with its value. A requested key that the
                    // record lacks leaves the count short.
                    bRet = bCheckDim && i32CheckCounter== eDimDict.Count;
                }
                strErrorTemp += strError;
                return bRet;
            }

            /// <summary>
            /// Compares the type without reporting errors. A missing type signal gives false, and
            /// undefined codes compare as Invalid.
            /// </summary>
            internal bool CheckForSameMeasInfo(MeasInfoEnum measInfoEnum)
            {
                if (FoundSignalsDictionary.ContainsKey(ExpectedNamesV1Enum.u8_DataType))
                {
                    MeasInfoEnum eDataInfo = MeasInfoEnum.Invalid;
                    Int32 i32IndexVal = Convert.ToInt32(FoundSignalsDictionary[ExpectedNamesV1Enum.u8_DataType]);
                    if (Enum.IsDefined(typeof(MeasInfoEnum), i32IndexVal))
                        eDataInfo = (MeasInfoEnum)i32IndexVal;
                    return eDataInfo == measInfoEnum;
                }
                return false;
            }
            /// <summary>
            /// Compares two (dimensions, type) pairs and is true only for the same type and exactly
            /// the same keys with the same values. A differing value gives false without a message,
            /// while a missing key gives false with one.
            /// </summary>
            public static bool CheckForSameDimensionAndType(KeyValuePair<Dictionary<V1to2DimensionEnum, int>, MeasInfoEnum> DataDimAndTypeOrg, KeyValuePair<Dictionary<V1to2DimensionEnum, int>, MeasInfoEnum> DataDimAndTypeToCheck, ref string strErrorTemp)
            {
                bool bRet = false;
                string strError = string.Empty;
                if (DataDimAndTypeOrg.Value == DataDimAndTypeToCheck.Value)
                {
                    bool bCheckDim = true;
                    int i32CheckCounter = 0;
                    foreach (KeyValuePair<V1to2DimensionEnum, int> dictEntry in DataDimAndTypeOrg.Key)
                    {
                        if (DataDimAndTypeToCheck.Key.ContainsKey(dictEntry.Key))
                        {
                            if (DataDimAndTypeToCheck.Key[dictEntry.Key] == dictEntry.Value)
                                i32CheckCounter++;
                        }
                        else
                        {
                            bCheckDim = false;
                            strError = strError + "CheckForSameDimensionAndType()" + "Dimension: " + dictEntry.Key.ToString() + " is " + dictEntry.Value.ToString() + " expected 0";
                        }
                    }
                    bRet = bCheckDim && i32CheckCounter == DataDimAndTypeToCheck.Key.Count;
                }
                strErrorTemp += strError;
                return bRet;
            }
            /// <summary>
            /// Maps the dimension-type code to its dimension key, e.g. NOISERANGES to NoiseRange,
            /// and stores the index under it. Add throws if the same key is inserted a second time.
            /// </summary>
            internal void InsertDimension(MeasInfoEnum eInsertDimension, int i32Index)
            {
                AdditionalDimensionsDictionary.Add(MeasInfoToSubIndexDimDict[eInsertDimension], i32Index);
            }
            /// <summary>
            /// Maps a type to its sub-index dimension. It is used for bits 9-14 in version 1 and 2
            /// decoding and by InsertDimension. Invalid maps to IndexNr, so records with undefined
            /// type codes still decode.
            /// </summary>
            static private Dictionary<MeasInfoEnum, V1to2DimensionEnum> MeasInfoToSubIndexDimDict = new Dictionary<MeasInfoEnum, V1to2DimensionEnum>() 
            {
                {MeasInfoEnum.Invalid,          V1to2DimensionEnum.IndexNr},
                {MeasInfoEnum.NoiseRxChan,      V1to2DimensionEnum.RxChannel},
                {MeasInfoEnum.MaxNoiseRxChan,   V1to2DimensionEnum.RxChannel},
                {MeasInfoEnum.SignalOffsetRxChan,V1to2DimensionEnum.RxChannel},
                {MeasInfoEnum.SignalOffsetAbwRxChan,V1to2DimensionEnum.RxChannel},
                {MeasInfoEnum.SignalOffsetStdAbwRxChan,V1to2DimensionEnum.RxChannel},
                {MeasInfoEnum.BiasRxChan,V1to2DimensionEnum.RxChannel},
                {MeasInfoEnum.BiasRMSRxChan,V1to2DimensionEnum.RxChannel},
                {MeasInfoEnum.AmplitudeRxChan,V1to2DimensionEnum.RxChannel},
                {MeasInfoEnum.AmplitudeRxChanPolyInterpol,V1to2DimensionEnum.RxChannel},
                {MeasInfoEnum.PhaseRxChan,V1to2DimensionEnum.RxChannel},
                {MeasInfoEnum.PreAbsBinPos,V1to2DimensionEnum.IndexNr},
                {MeasInfoEnum.AbsBinPos,V1to2DimensionEnum.IndexNr},
                {MeasInfoEnum.FLOAT32_BINPOS,V1to2DimensionEnum.RxChannel},
                {MeasInfoEnum.AmplitudeRxAnt,V1to2DimensionEnum.RxAntenna},
                {MeasInfoEnum.DiffPhaseRxAnt,V1to2DimensionEnum.RxAntenna},
                {MeasInfoEnum.DiffLevelRxAnt,V1to2DimensionEnum.RxAntenna},
                {MeasInfoEnum.TargetValid,V1to2DimensionEnum.IndexNr},
                {MeasInfoEnum.ExtNoiseRxChan,V1to2DimensionEnum.RxChannel},
                {MeasInfoEnum.ExtMaxNoiseRxChan,V1to2DimensionEnum.RxChannel },
                {MeasInfoEnum.ExtNoiseVFFTRxChan,V1to2DimensionEnum.RxChannel},
                {MeasInfoEnum.ADCValTemperature,V1to2DimensionEnum.IndexNr},
                {MeasInfoEnum.ADCValVoltageRfeSupply,V1to2DimensionEnum.IndexNr},
                {MeasInfoEnum.ADCValVoltageHalfSupply,V1to2DimensionEnum.IndexNr},
                {MeasInfoEnum.ADCValVoltagePosSupply,V1to2DimensionEnum.IndexNr},
                {MeasInfoEnum.ADCValVoltageVCOReadback,V1to2DimensionEnum.IndexNr},
                {MeasInfoEnum.DAC,V1to2DimensionEnum.IndexNr},
                {MeasInfoEnum.RAWFREQ,V1to2DimensionEnum.IndexNr},
                {MeasInfoEnum.CWSampleFreq,V1to2DimensionEnum.IndexNr},
                {MeasInfoEnum.TXPOWERSET,V1to2DimensionEnum.IndexNr},
                {MeasInfoEnum.TXANTSELECT,V1to2DimensionEnum.IndexNr},
                {MeasInfoEnum.RXANTSELECT,V1to2DimensionEnum.IndexNr},
                {MeasInfoEnum.RXPOWSET,V1to2DimensionEnum.IndexNr},
                {MeasInfoEnum.FSK3FMCENTERFREQ,V1to2DimensionEnum.IndexNr},
                {MeasInfoEnum.FSK3FMHUB,V1to2DimensionEnum.IndexNr},
                {MeasInfoEnum.MODESAMPLEFREQ,V1to2DimensionEnum.IndexNr},
                {MeasInfoEnum.NOISERANGES,V1to2DimensionEnum.NoiseRange},
                {MeasInfoEnum.MAXNOISERANGES,V1to2DimensionEnum.MaxNoiseRange},
                {MeasInfoEnum.NOISERANGESVFFT,V1to2DimensionEnum.NoiseRange }
            };
        }

        /// <summary>
        /// Classifies each type and is read by BIsSearchedType. Invalid counts as DataType, so
        /// records with undefined codes are decoded with the data layout.
        /// </summary>
        public static Dictionary<MeasInfoEnum, MeasInfoTypeEnum> MeasInfoToTypeEnum = new Dictionary<MeasInfoEnum, MeasInfoTypeEnum>() 
        {
            {MeasInfoEnum.Invalid,          MeasInfoTypeEnum.DataType},
            {MeasInfoEnum.NoiseRxChan,      MeasInfoTypeEnum.DataType},
            {MeasInfoEnum.MaxNoiseRxChan,   MeasInfoTypeEnum.DataType},
            {MeasInfoEnum.SignalOffsetRxChan,MeasInfoTypeEnum.DataType},
            {MeasInfoEnum.SignalOffsetAbwRxChan,MeasInfoTypeEnum.DataType},
            {MeasInfoEnum.SignalOffsetStdAbwRxChan,MeasInfoTypeEnum.DataType},
            {MeasInfoEnum.BiasRxChan,MeasInfoTypeEnum.DataType},
            {MeasInfoEnum.BiasRMSRxChan,MeasInfoTypeEnum.DataType},
            {MeasInfoEnum.AmplitudeRxChan,  MeasInfoTypeEnum.DataType },
            {MeasInfoEnum.AmplitudeRxChanPolyInterpol,  MeasInfoTypeEnum.DataType },
            {MeasInfoEnum.PhaseRxChan,      MeasInfoTypeEnum.DataType },
            {MeasInfoEnum.PreAbsBinPos,     MeasInfoTypeEnum.DataType },
            {MeasInfoEnum.AbsBinPos,        MeasInfoTypeEnum.DataType },
            {MeasInfoEnum.FLOAT32_BINPOS,   MeasInfoTypeEnum.DataType},
            {MeasInfoEnum.AmplitudeRxAnt,   MeasInfoTypeEnum.DataType },
            {MeasInfoEnum.DiffPhaseRxAnt,   MeasInfoTypeEnum.DataType },
            {MeasInfoEnum.DiffLevelRxAnt,   MeasInfoTypeEnum.DataType },
            {MeasInfoEnum.TargetValid,      MeasInfoTypeEnum.DataType },
            {MeasInfoEnum.ExtNoiseRxChan,   MeasInfoTypeEnum.DataType},
            {MeasInfoEnum.ExtMaxNoiseRxChan,MeasInfoTypeEnum.DataType },
            {MeasInfoEnum.ExtNoiseVFFTRxChan,MeasInfoTypeEnum.DataType},
            {MeasInfoEnum.FPreBinPosR,   MeasInfoTypeEnum.DataType},
            {MeasInfoEnum.FPreBinPosV,   MeasInfoTypeEnum.DataType},
            {MeasInfoEnum.SequenceSampleFreq,   MeasInfoTypeEnum.DataType},
            {MeasInfoEnum.FrequencyDeltaToSeq0,   MeasInfoTypeEnum.DataType},
            {MeasInfoEnum.SequenceFreqHub,   MeasInfoTypeEnum.DataType},
            {MeasInfoEnum.SequenceCenterFreq,   MeasInfoTypeEnum.DataType},
            {MeasInfoEnum.FBinPosR,   MeasInfoTypeEnum.DataType},
            {MeasInfoEnum.FBinPosV,   MeasInfoTypeEnum.DataType},
            {MeasInfoEnum.TargetDopplerFreq,   MeasInfoTypeEnum.DataType},
            {MeasInfoEnum.SequenceCenterFreq_24GHz,   MeasInfoTypeEnum.DataType},
            {MeasInfoEnum.SequenceCenterFreq_76GHz,   MeasInfoTypeEnum.DataType},
            {MeasInfoEnum.SequenceCenterFreq_79GHz,   MeasInfoTypeEnum.DataType},
            {MeasInfoEnum.SequenceSampleTimeDiff,   MeasInfoTypeEnum.DataType},
            {MeasInfoEnum.SequenceTxAntSelect,   MeasInfoTypeEnum.DataType},
            {MeasInfoEnum.SequenceTxAntPowerSet,   MeasInfoTypeEnum.DataType},
            {MeasInfoEnum.SequenceRxAntSelect,   MeasInfoTypeEnum.DataType},
            {MeasInfoEnum.SequenceRxAntPowerSet,   MeasInfoTypeEnum.DataType},
            {MeasInfoEnum.Range_FFT_Scalingfactor_datatype,   MeasInfoTypeEnum.DataType},
            {MeasInfoEnum.Doppler_FFT_Scalingfactor_datatype,   MeasInfoTypeEnum.DataType},
            {MeasInfoEnum.SequenceNumberOfSamples,   MeasInfoTypeEnum.DataType},
            {MeasInfoEnum.SequenceTxPower,   MeasInfoTypeEnum.DataType},
            {MeasInfoEnum.ADCValTemperature,MeasInfoTypeEnum.SettingsType},
            {MeasInfoEnum.ADCValVoltageRfeSupply,MeasInfoTypeEnum.SettingsType},
            {MeasInfoEnum.ADCValVoltageHalfSupply,MeasInfoTypeEnum.SettingsType},
            {MeasInfoEnum.ADCValVoltagePosSupply,MeasInfoTypeEnum.SettingsType},
            {MeasInfoEnum.ADCValVoltageVCOReadback,MeasInfoTypeEnum.SettingsType},
            {MeasInfoEnum.DAC,MeasInfoTypeEnum.SettingsType},
            {MeasInfoEnum.RAWFREQ,MeasInfoTypeEnum.SettingsType},
            {MeasInfoEnum.CWSampleFreq,MeasInfoTypeEnum.SettingsType},
            {MeasInfoEnum.MODESAMPLEFREQ, MeasInfoTypeEnum.SettingsType},
            {MeasInfoEnum.TXPOWERSET,MeasInfoTypeEnum.SettingsType},
            {MeasInfoEnum.TXANTSELECT,MeasInfoTypeEnum.SettingsType},
            {MeasInfoEnum.RXANTSELECT,MeasInfoTypeEnum.SettingsType},
            {MeasInfoEnum.RXPOWSET,MeasInfoTypeEnum.SettingsType},
            {MeasInfoEnum.FSK3FMCENTERFREQ,MeasInfoTypeEnum.SettingsType},
            {MeasInfoEnum.FSK3FMHUB,MeasInfoTypeEnum.SettingsType},
            {MeasInfoEnum.MODECENTERFREQ,MeasInfoTypeEnum.SettingsType},
            {MeasInfoEnum.WAVEFORM_MODE, MeasInfoTypeEnum.SettingsType},
            {MeasInfoEnum.RXCHANSELECT, MeasInfoTypeEnum.SettingsType},
            {MeasInfoEnum.Doppler_FFT_Scalingfactor,   MeasInfoTypeEnum.SettingsType},
            {MeasInfoEnum.Range_FFT_Scalingfactor,   MeasInfoTypeEnum.SettingsType},
            {MeasInfoEnum.FILTERHASH_bit0to31,   MeasInfoTypeEnum.SettingsType},
            {MeasInfoEnum.FILTERHASH_bit32to63,   MeasInfoTypeEnum.SettingsType},
            {MeasInfoEnum.FILTERHASH_bit64to95,   MeasInfoTypeEnum.SettingsType},
            {MeasInfoEnum.FILTERHASH_bit96to127,   MeasInfoTypeEnum.SettingsType},
            {MeasInfoEnum.WAVEFORMINDEX,   MeasInfoTypeEnum.SettingsType},
            {MeasInfoEnum.WAVEFORMSCHEME,  MeasInfoTypeEnum.SettingsType},
            {MeasInfoEnum.DELAYSAMPLES, MeasInfoTypeEnum.SettingsType},
            {MeasInfoEnum.DIGITALFILTER_ID, MeasInfoTypeEnum.SettingsType},
            {MeasInfoEnum.NOISERANGES,MeasInfoTypeEnum.DimensionType},
            {MeasInfoEnum.MAXNOISERANGES,MeasInfoTypeEnum.DimensionType},
            {MeasInfoEnum.NOISERANGESVFFT,MeasInfoTypeEnum.DimensionType},
            {MeasInfoEnum.WAVEFORM_SEQTYPES,   MeasInfoTypeEnum.SettingsType},
            {MeasInfoEnum.WAVEFORM_NOFTXCHANNELS,   MeasInfoTypeEnum.SettingsType},
            {MeasInfoEnum.WAVEFORM_NOFRXCHANNELS,   MeasInfoTypeEnum.SettingsType}
                };
        /// <summary>
        /// Gives the reinterpretation for each type, used by ConvertDepending and ConvertAsInt64. A
        /// type missing here makes those methods throw, and their callers turn the exception into
        /// error text.
        /// </summary>
        static private Dictionary<MeasInfoEnum,CalDataConvertEnum> MeasInfoToConvertTypeDict = new Dictionary<MeasInfoEnum,CalDataConvertEnum>() 
        {
            {MeasInfoEnum.Invalid,          CalDataConvertEnum.UInt16},
            {MeasInfoEnum.NoiseRxChan,      CalDataConvertEnum.UInt16},
            {MeasInfoEnum.MaxNoiseRxChan,   CalDataConvertEnum.UInt16},
            {MeasInfoEnum.SignalOffsetRxChan,CalDataConvertEnum.Int16},
            {MeasInfoEnum.SignalOffsetAbwRxChan,CalDataConvertEnum.Int16},
            {MeasInfoEnum.SignalOffsetStdAbwRxChan,CalDataConvertEnum.Int16},
            {MeasInfoEnum.BiasRxChan,CalDataConvertEnum.Int16},
            {MeasInfoEnum.BiasRMSRxChan,CalDataConvertEnum.Int16},
            {MeasInfoEnum.AmplitudeRxChan,  CalDataConvertEnum.Int16 },
            {MeasInfoEnum.AmplitudeRxChanPolyInterpol,  CalDataConvertEnum.Int16 },
            {MeasInfoEnum.PhaseRxChan,      CalDataConvertEnum.Int16 },
            {MeasInfoEnum.PreAbsBinPos,     CalDataConvertEnum.Int16 },
            {MeasInfoEnum.AbsBinPos,        CalDataConvertEnum.Int16 },
            {MeasInfoEnum.FLOAT32_BINPOS,   CalDataConvertEnum.FLOAT32},
            {MeasInfoEnum.AmplitudeRxAnt,   CalDataConvertEnum.Int16 },
            {MeasInfoEnum.DiffPhaseRxAnt,   CalDataConvertEnum.Int16 },
            {MeasInfoEnum.DiffLevelRxAnt,   CalDataConvertEnum.Int16 },
            {MeasInfoEnum.TargetValid,      CalDataConvertEnum.UInt16 },
            {MeasInfoEnum.ExtNoiseRxChan,   CalDataConvertEnum.FLOAT32},
            {MeasInfoEnum.ExtMaxNoiseRxChan,CalDataConvertEnum.FLOAT32 },
            {MeasInfoEnum.ExtNoiseVFFTRxChan,CalDataConvertEnum.FLOAT32},
            {MeasInfoEnum.FPreBinPosR,   CalDataConvertEnum.FLOAT32},
            {MeasInfoEnum.FPreBinPosV,   CalDataConvertEnum.FLOAT32},
            {MeasInfoEnum.SequenceSampleFreq,   CalDataConvertEnum.FLOAT32},
            {MeasInfoEnum.FrequencyDeltaToSeq0,   CalDataConvertEnum.Int32},
            {MeasInfoEnum.SequenceFreqHub,   CalDataConvertEnum.Int32},
            {MeasInfoEnum.SequenceCenterFreq,   CalDataConvertEnum.FLOAT32},
            {MeasInfoEnum.FBinPosR,   CalDataConvertEnum.FLOAT32},
            {MeasInfoEnum.FBinPosV,   CalDataConvertEnum.FLOAT32},
            {MeasInfoEnum.TargetDopplerFreq,   CalDataConvertEnum.FLOAT32},
            {MeasInfoEnum.SequenceCenterFreq_24GHz,   CalDataConvertEnum.Int32},
            {MeasInfoEnum.SequenceCenterFreq_76GHz,   CalDataConvertEnum.Int32},
            {MeasInfoEnum.SequenceCenterFreq_79GHz,   CalDataConvertEnum.Int32},
            {MeasInfoEnum.SequenceSampleTimeDiff,   CalDataConvertEnum.FLOAT32},
            {MeasInfoEnum.SequenceTxAntSelect,   CalDataConvertEnum.Int16},
            {MeasInfoEnum.SequenceTxAntPowerSet,   CalDataConvertEnum.Int16},
            {MeasInfoEnum.SequenceRxAntSelect,   CalDataConvertEnum.Int16},
            {MeasInfoEnum.SequenceRxAntPowerSet,   CalDataConvertEnum.Int16},
            {MeasInfoEnum.Range_FFT_Scalingfactor_datatype,   CalDataConvertEnum.FLOAT32},
            {MeasInfoEnum.Doppler_FFT_Scalingfactor_datatype,   CalDataConvertEnum.FLOAT32},
            {MeasInfoEnum.SequenceNumberOfSamples,   CalDataConvertEnum.UInt32},
            {MeasInfoEnum.SequenceTxPower,   CalDataConvertEnum.FLOAT32},
            {MeasInfoEnum.ADCValTemperature,CalDataConvertEnum.UInt16},
            {MeasInfoEnum.ADCValVoltageRfeSupply,CalDataConvertEnum.UInt16},
            {MeasInfoEnum.ADCValVoltageHalfSupply,CalDataConvertEnum.UInt16},
            {MeasInfoEnum.ADCValVoltagePosSupply,CalDataConvertEnum.UInt16},
            {MeasInfoEnum.ADCValVoltageVCOReadback,CalDataConvertEnum.UInt16},
            {MeasInfoEnum.DAC,CalDataConvertEnum.Int16},
            {MeasInfoEnum.RAWFREQ,CalDataConvertEnum.Int16},
            {MeasInfoEnum.CWSampleFreq,CalDataConvertEnum.UInt16},
            {MeasInfoEnum.TXPOWERSET,CalDataConvertEnum.Int16},
            {MeasInfoEnum.TXANTSELECT,CalDataConvertEnum.Int16},
            {MeasInfoEnum.RXANTSELECT,CalDataConvertEnum.Int16},
            {MeasInfoEnum.RXPOWSET,CalDataConvertEnum.Int16},
            {MeasInfoEnum.FSK3FMCENTERFREQ,CalDataConvertEnum.Int16},
            {MeasInfoEnum.FSK3FMHUB,CalDataConvertEnum.Int16},
            {MeasInfoEnum.MODESAMPLEFREQ, CalDataConvertEnum.FLOAT32},
            {MeasInfoEnum.MODECENTERFREQ,CalDataConvertEnum.FLOAT32},
            {MeasInfoEnum.WAVEFORM_MODE, CalDataConvertEnum.UInt16},
            {MeasInfoEnum.RXCHANSELECT, CalDataConvertEnum.UInt16},
            {MeasInfoEnum.Doppler_FFT_Scalingfactor, CalDataConvertEnum.FLOAT32},
            {MeasInfoEnum.Range_FFT_Scalingfactor, CalDataConvertEnum.FLOAT32},
            {MeasInfoEnum.FILTERHASH_bit0to31, CalDataConvertEnum.UInt32},
            {MeasInfoEnum.FILTERHASH_bit32to63, CalDataConvertEnum.UInt32},
            {MeasInfoEnum.FILTERHASH_bit64to95, CalDataConvertEnum.UInt32},
            {MeasInfoEnum.FILTERHASH_bit96to127, CalDataConvertEnum.UInt32},
            {MeasInfoEnum.DIGITALFILTER_ID, CalDataConvertEnum.UInt32},
            {MeasInfoEnum.NOISERANGES,CalDataConvertEnum.UInt16},
            {MeasInfoEnum.MAXNOISERANGES,CalDataConvertEnum.UInt16},
            {MeasInfoEnum.NOISERANGESVFFT,CalDataConvertEnum.UInt16},
            {MeasInfoEnum.WAVEFORMINDEX, CalDataConvertEnum.UInt16},
            {MeasInfoEnum.WAVEFORMSCHEME, CalDataConvertEnum.UInt16},
            {MeasInfoEnum.DELAYSAMPLES, CalDataConvertEnum.UInt16},
            {MeasInfoEnum.WAVEFORM_SEQTYPES,   CalDataConvertEnum.UInt16},
            {MeasInfoEnum.WAVEFORM_NOFTXCHANNELS,   CalDataConvertEnum.UInt16},
            {MeasInfoEnum.WAVEFORM_NOFRXCHANNELS,   CalDataConvertEnum.UInt16}
        };
          
        #endregion Classes
        #region PublicMessages
        /// <summary>
        /// Prefix for the outer class's error messages.
        /// </summary>
        private string strMyName = "Cal_MeasData_32Bit";
        #endregion PublicMessages
        #region Members
        #region MemberConstants
        #region FirmwareConstants
        #endregion FirmwareConstants

        #endregion MemberConstants
        #region MemberVariables
        #endregion MemberVariables
        /// <summary>
        /// Header of the block; its signals give the version and the object count.
        /// </summary>
        public CalMeasData32BitHeaderClass Header=new CalMeasData32BitHeaderClass();
        /// <summary>
        /// Records in the order they were received. CheckAllFound requires their object numbers to
        /// run 0, 1, 2, ... along this order.
        /// </summary>
        public List<SingleDataInfoClass> MeasValueList = new List<SingleDataInfoClass>();
        #endregion Members

        #region ClassFunctions
        
        #region PublicFunctions
        public CalMeasData32Bit()
        {
        }
        #region CompareFunctions
        /// <summary>
        /// Links each extended-noise data type to the dimension-type record that must be present
        /// before InsertAdditionalDimensions numbers it. The value also selects the inserted
        /// dimension key through MeasInfoToSubIndexDimDict.
        /// </summary>
        public static Dictionary<MeasInfoEnum, MeasInfoEnum> DataTypeToAdditionalDimensionDict = new Dictionary<MeasInfoEnum, MeasInfoEnum>() 
        {
            {MeasInfoEnum.ExtNoiseRxChan,   MeasInfoEnum.NOISERANGES},
            {MeasInfoEnum.ExtMaxNoiseRxChan,MeasInfoEnum.MAXNOISERANGES },
            {MeasInfoEnum.ExtNoiseVFFTRxChan,MeasInfoEnum.NOISERANGESVFFT},
        };
        #endregion CompareFunctions
        #region Errorhandling
        /// <summary>
        /// First-error text shared by CheckAllFound and SetExpectedTargetsSignal. Methods that take
        /// their own ref string mostly leave it alone.
        /// </summary>
        string strError = string.Empty;
        /// <summary>
        /// Stays at int.MaxValue until SetExpectedTargetsSignal reads Nof_Obj.
        /// </summary>
        private Int32 i32NrTargetsExpected = int.MaxValue;
        /// <summary>
        /// Set once Nof_Obj has been read. After that, further SetExpectedTargetsSignal calls
        /// return true without reading again.
        /// </summary>
        private bool bExpectedTargetsAreSet = false;

        #endregion Errorhandling
        #endregion PublicFunctions
        #region InternalFunctions

        #endregion InternalFunctions

        #endregion ClassFunctions
    }

}
#pragma warning restore 1591
