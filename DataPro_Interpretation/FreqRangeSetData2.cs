/*
 * Holds one frequency range set as a list of objects: a header of named integer signals, plus a
 * MeasValueList. The first u16NofDataDescript entries of MeasValueList describe what each value of
 * a measurement point means, and the remaining entries hold the values, u16_NofDataPerPoint per
 * point. InterpretedFreqDataClass reads the header counts, decodes the description entries and
 * groups the data entries into per-point lists, which GetFormatedValues turns into named values.
 * Changes arrive through UpdateFreqPointDataList, SetFreqpoint and the header setters, and are
 * recorded in UpdatedObjList or the header's change flag. UnInterprete turns those records into
 * signal lists, and after a table change the data is re-interpreted by force so the decoded lists
 * follow MeasValueList.
 */
using System;
using System.Collections.Generic;


using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using System.Linq;

namespace SmartFrame.Modules.DataPro.Interpretation
{
	/// <summary>
	/// A clone made by CloneSpecific owns its own header, interpreted data, measurement list and
	/// change list, so edits to a copy do not reach the original. Header and MeasValueList are
	/// public fields that the nested classes read directly through the instance passed to them.
	/// </summary>
	public class FreqRangeSetData2 : ICloneable
    {
        /// <summary>
        /// Set once the expected object count has been read from the header; it blocks further
        /// reads until ReInit clears it.
        /// </summary>
        bool bExpectedTargetsAreSet=false;
        /// <summary>
        /// Returns header values first, then one entry per value of every measurement point. If
        /// interpretation fails, the list comes back empty and the reason is in strErrorRet. The
        /// interpretation is not forced, so an already interpreted table is not read again.
        /// </summary>
        public List<KeyValuePair<string, int>> GetFormatedValues(ref string strErrorRet)
        {
            List<KeyValuePair<string, int>> strDataList = new List<KeyValuePair<string, int>>();

            if (!InterpretedFreqData.Interpretate(this, ref strErrorRet))
            {
                return strDataList;
            }
            // Header entries use the enum name as key; a value that is not a boxed int gives 0 and
            // appends an error.
            Header.GetFoundSignalsAsList(strDataList, ref strErrorRet);
            InterpretedFreqData.GetFormatedValues(strDataList, ref strErrorRet);
            return strDataList;
        }
       
        /// <summary>
        /// Resets the object for a new read of the given version. The expected count goes back to
        /// int.MaxValue, so CheckAllFound fails until SetExpectedTargetsSignal has run again. The
        /// decoded table and the change list are dropped, so later reads start from MeasValueList
        /// alone.
        /// </summary>
        public void ReInit(int i32Version)
        {
            strError= string.Empty;
            Header.ReInit(i32Version);
            MeasValueList.Clear();
            strError = string.Empty;
            i32NrTargetsExpected= int.MaxValue;
            bExpectedTargetsAreSet = false;
            InterpretedFreqData.ReInit();
            UpdatedObjList.Clear();
        }
        /// <summary>
        /// Reads Nof_Obj as the expected object count, but only once every expected header signal
        /// has been found, judged by equal counts of found and expected names. Returns true once
        /// set, and later calls return true without reading again. A value that Convert.ToInt32
        /// cannot convert leaves the flag false and records the exception in strError, but only if
        /// no error was recorded yet.
        /// </summary>
        public bool SetExpectedTargetsSignal()
        {
            if( (!bExpectedTargetsAreSet) && (Header.FoundSignalsDictionary.Count == Header.TExpectedSignalsList.Count))
            {
                try
                {
                    i32NrTargetsExpected = Convert.ToInt32(Header.FoundSignalsDictionary[FreqRangeSetHeaderClass.ExpectedNamesHeaderV1Enum.Nof_Obj]);
                    bExpectedTargetsAreSet = true;
                }
                catch (Exception Err)
                {
                    bExpectedTargetsAreSet = false;
                    if(strError.Length==0)
                    {
                        strError = strError + strMyName + "SetExpectedTargetsSignal() +Exception while getting the expected number of data (targets):"+ Err.ToString();
                    }
                }
            }
            return bExpectedTargetsAreSet;
        }
        /// <summary>
        /// Checks the header and each measurement object, requires object numbers to run 0, 1, 2 in
        /// list order, and requires the list length to equal the expected count. Example: objects
        /// numbered 0, 1, 3 fail at position 2 because 3 is not 2. Only the first per-object error
        /// is kept in strError, while every failure still turns the result false.
        /// </summary>
        public bool CheckAllFound()
        {
            bool bRet = Header.CheckAllFound();
            if ((!bRet) && (strError.Length== 0))
            {
                strError += Header.strError;
            }

            uint u32Cnt = 0;
            foreach(SingleDataInfoClass TheDataInfo in MeasValueList)
            {
                bool bSigInfoOk = TheDataInfo.CheckAllFound();
                if ((!bSigInfoOk) && (strError.Length == 0))
                {
                    strError += TheDataInfo.strError;
                }
                string errStr = string.Empty;

                // A conversion problem shows up as text in errStr rather than in the return value,
                // since the method returns 0 on failure and 0 is also a valid first number.
                uint u32TempObjNumber = TheDataInfo.U32GetObjNumber(ref errStr);
                if (errStr.Length > 0)
                {
                    bSigInfoOk = false;
                    if(strError.Length == 0)
                    {
                        strError += "DataListIndex" + u32Cnt.ToString() +" Error: "+ errStr;
                    }
                    
                }
                else if (u32TempObjNumber != u32Cnt)
                {
                    if (strError.Length == 0)
                    {
                        strError += strMyName + "Object Number does not increase continuesly, found: " + TheDataInfo.U32GetObjNumber(ref strError).ToString() + " expected: " + u32Cnt.ToString();
                    }
                    bSigInfoOk = false;
                }
                // The non-short-circuit & keeps the result false once any object has failed, while
                // the loop still checks the rest.
                bRet = bRet & bSigInfoOk;

                u32Cnt++;
            }
            // A count mismatch is added to strError and makes the return value false.
            if(i32NrTargetsExpected != MeasValueList.Count)
            {
                strError += "Expected: "+ i32NrTargetsExpected.ToString() +" Received: "+MeasValueList.Count.ToString();
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// Returns the accumulated error text, which only ReInit clears.
        /// </summary>
        public string GetError()
        {
            return strError;
        }



        public object Clone()
        { return CloneSpecific(); }
        /// <summary>
        /// MemberwiseClone copies the flags, counts and strError; the reference fields are then
        /// replaced with copies so lists and dictionaries are not shared. Dictionary values inside
        /// the copied header and objects are copied as references.
        /// </summary>
        public FreqRangeSetData2 CloneSpecific()
        {
            FreqRangeSetData2 NewData = MemberwiseClone() as FreqRangeSetData2;
            NewData.InterpretedFreqData = InterpretedFreqData.CloneSpecific();
            NewData.Header = Header.CloneSpecific() ;

            NewData.MeasValueList = new();
            foreach (SingleDataInfoClass SDIC in MeasValueList)
            {
                NewData.MeasValueList.Add(SDIC.CloneSpecific());
            }
            NewData.UpdatedObjList = new();

            foreach (int i in UpdatedObjList)
            {
                NewData.UpdatedObjList.Add(i);
            }
            return NewData;
        }


        
        /// <summary>
        /// Returns MeasValueList entries from i32StartIndex to i32EndIndex inclusive, clipped to
        /// the list. Example: with 10 entries, 2..4 gives entries 2, 3, 4, and 8..12 gives 8 and 9
        /// while appending an EndIndex message. Out-of-range indices are reported in strErrorRet
        /// but do not stop the copy, and a start above the end gives an empty list.
        /// </summary>
        internal List<SingleDataInfoClass> GetMessageRange(int i32StartIndex, int i32EndIndex, ref string strErrorRet)
        {
            List<SingleDataInfoClass> SingleDataList = new List<SingleDataInfoClass>();
            if (i32StartIndex >= MeasValueList.Count)
            {
                strErrorRet = strErrorRet + "GetMessageRange(), StartIndex " + i32StartIndex.ToString() + " is >=  MeasValueList.Count: " + MeasValueList.Count.ToString();
            }
            if (i32EndIndex >= MeasValueList.Count)
            {
                strErrorRet = strErrorRet + "GetMessageRange(), EndIndex " + i32EndIndex.ToString() + " is >=  MeasValueList.Count: " + MeasValueList.Count.ToString();
            }
            // Both conditions are needed: the end index bounds the range, and the count stops
            // reading past the list.
            for (int i = i32StartIndex; (i <= i32EndIndex) && (i < MeasValueList.Count); i++)
            {
                SingleDataList.Add(MeasValueList[i]);
            }
            return SingleDataList;
        }


        /// <summary>
        /// Writes a flat list of raw values back into the object. The first entries of objDataList
        /// belong to header signals, in the order FoundSignalsDictionary enumerates its keys. Each
        /// later entry is the i32_data of one table object after the description objects. Only
        /// values that differ are written: changed header values set the header flag, and changed
        /// objects are added to UpdatedObjList.
        /// </summary>
        public void UpdateFreqPointDataList(List<object> objDataList, ref string strErrorRet)
        {
            string ErrorTemp = string.Empty;
            // Makes sure i32NofObjDataDescript has been read before the index mapping below uses
            // it; errors from this call are discarded.
            InterpretedFreqData.Interpretate(this, ref ErrorTemp);

            // The header count is also the first objDataList index that holds table data.
            int i32EndHeaderIndex = Header.FoundSignalsDictionary.Count;
            int i32EndTablesIndex = objDataList.Count - 1;
            int i32CntDataListIndex = 0;
            Dictionary<FreqRangeSetHeaderClass.ExpectedNamesHeaderV1Enum, object> HeaderDataObjDictT = new Dictionary<FreqRangeSetHeaderClass.ExpectedNamesHeaderV1Enum, object>();

            // A list shorter than the header makes the indexer throw; each missing value is
            // reported and the remaining keys are still tried.
            foreach (FreqRangeSetHeaderClass.ExpectedNamesHeaderV1Enum ExpEnum in Header.FoundSignalsDictionary.Keys)
            {
                try
                {
                    HeaderDataObjDictT.Add(ExpEnum, objDataList[i32CntDataListIndex++]);
                }
                catch (Exception Err)
                {
                    strErrorRet = strErrorRet + "UpdateFreqPointDataList, exception adding value of "+ ExpEnum.ToString() + " to objlist: " + Err?.ToString();
                }
            }

            // Values are compared with object.Equals, so a boxed value of another numeric type,
            // such as a long 5 against an int 5, counts as changed.
            foreach(KeyValuePair<FreqRangeSetHeaderClass.ExpectedNamesHeaderV1Enum, object> kvPair in HeaderDataObjDictT)
            {
                if (!Header.FoundSignalsDictionary[kvPair.Key].Equals(kvPair.Value))
                {
                    Header.BDataChanged = true;
                }
                Header.FoundSignalsDictionary[kvPair.Key]= kvPair.Value;
            }


            int i32HeaderIndex = 0;
            int i32SingleMeasPointIndex = 0;
            try 
            {
                // Maps objDataList index k to MeasValueList index k minus header count plus
                // description count. Example: with 8 header signals and 6 description objects,
                // objDataList[8] goes to MeasValueList[6] and objDataList[10] to MeasValueList[8].
                for (i32HeaderIndex = i32EndHeaderIndex; i32HeaderIndex <= i32EndTablesIndex; i32HeaderIndex++)
                {
                    i32SingleMeasPointIndex = i32HeaderIndex - i32EndHeaderIndex + InterpretedFreqData.i32NofObjDataDescript;
                    object objT = MeasValueList[i32SingleMeasPointIndex].FoundSignalsDictionary[SingleDataInfoClass.ExpectedNamesV1Enum.i32_data];
                    if (!objT.Equals(objDataList[i32HeaderIndex]))
                    {
                        // The index is added each time a change is found, so a value changed by
                        // two calls appears twice in UpdatedObjList.
                        UpdatedObjList.Add(i32SingleMeasPointIndex);
                        MeasValueList[i32SingleMeasPointIndex].FoundSignalsDictionary[SingleDataInfoClass.ExpectedNamesV1Enum.i32_data]=  objDataList[i32HeaderIndex];
                    }
                }
            }
            catch (Exception Err)
            {
                // An index past MeasValueList ends the loop; changes made before it stay in place
                // and stay recorded.
                strErrorRet = strErrorRet + "UpdateFreqPointDataList, exception adding index" + i32SingleMeasPointIndex.ToString() + " MeasValueList: " + Err?.ToString();
            }
            // Rebuilds the decoded points from the updated objects. Errors from both
            // interpretations go to ErrorTemp and are not returned.
            InterpretedFreqData.ForceInterpretate(this, ref ErrorTemp);
        }

        /// <summary>
        /// True when the header was changed or any table object is waiting in UpdatedObjList.
        /// </summary>
        public bool BDataChanged 
        {
            get 
            {
                return Header.BDataChanged || (UpdatedObjList.Count > 0);
            }
        }
        /// <summary>
        /// Builds the signal lists to send: header groups first, when the header was changed, then
        /// one list per entry in UpdatedObjList holding every signal of that object. Each object
        /// list is paired with the header's I32HeaderNofUDTIndezes value. Indices past
        /// MeasValueList are skipped and reported in strError. UpdatedObjList is not cleared here,
        /// so a second call yields the same object lists.
        /// </summary>
        internal List<KeyValuePair<int, List<Signal>>> UnInterprete()
        {
            string strErrorTemp = string.Empty;
            int i32BaseUDTIndex = Header.I32HeaderNofUDTIndezes;


            List<KeyValuePair<int, List<Signal>>> AllSignalsList = new List<KeyValuePair<int, List<Signal>>>();
            Header.UnInterprete(AllSignalsList, ref strErrorTemp);

            foreach (int objIndex in UpdatedObjList)
            {
                List<Signal> SignalList = new List<Signal>();

                if(objIndex < MeasValueList.Count)
                {
                    foreach(var kvPair in MeasValueList[objIndex].FoundSignalsDictionary)
                    {
                        SignalList.Add(new Signal(kvPair.Key.ToString(), kvPair.Value));
                    }
                    AllSignalsList.Add(new KeyValuePair<int, List<Signal>>(i32BaseUDTIndex, SignalList));
                }
                else
                {
                    strErrorTemp += strMyName + "UnInterprete(), Index " + objIndex.ToString()+ "is not in MeasValueList, Count: " + MeasValueList.Count.ToString();
                }

            }

            if (strErrorTemp.Length > 0)
            {
                strError += strErrorTemp;
            }

            return AllSignalsList;
        }


        /// <summary>
        /// Forwards to the header, where only u16_nof_freq_measurements changes; the table is not
        /// re-interpreted here.
        /// </summary>
        public void SetNofFreqMeasurements(int i32NofUsedFreqpoints, ref string strErrorRet)
        {
            Header.SetNofUsedFreqpoints(i32NofUsedFreqpoints, ref strErrorRet);
        }
        /// <summary>
        /// Forwards to the header, which replaces each reference frequency only when it differs
        /// from the stored one by at least i32FreqTolerance.
        /// </summary>
        public void SetRefPointFreqs(int i32RefPointHFFreq, int i32RefPointBaseBandFreq, ref string strErrorRet, int i32FreqTolerance)
        {
            Header.SetRefPointFreqs(i32RefPointHFFreq, i32RefPointBaseBandFreq, ref strErrorRet, i32FreqTolerance);
        }


        /// <summary>
        /// Writes one measurement point, where each DataList entry names a description and the
        /// value to store. The matching objects are updated through InterpretedFreqData, then the
        /// table is re-interpreted by force so the decoded points match. Errors of that
        /// re-interpretation are discarded.
        /// </summary>
        public void SetFreqpoint(int i32Index, List<KeyValuePair<KeyValuePair<T006EnumsClass.SettingAndDataTypes, List<KeyValuePair<T006EnumsClass.ComponentTypes, int>>>, int>> DataList, Dictionary<T006EnumsClass.SettingAndDataTypes, int> SpecialLimitsDict, ref string strErrorTemp)
        {
            InterpretedFreqData.SetFreqpoint(this, i32Index, DataList,SpecialLimitsDict, ref strErrorTemp);
            string strErrorInterpret = string.Empty;
            InterpretedFreqData.ForceInterpretate(this, ref strErrorInterpret);

        }
        /// <summary>
        /// Both checks always run, so strErrorRet collects the differences of header and list
        /// alike, and &amp; combines the two results.
        /// </summary>
        public bool CheckForIdentical(FreqRangeSetData2 freqRangeSetData2, ref string strErrorRet)
        {
            bool bHeaderOk = Header.CheckForIdentical(freqRangeSetData2.Header, ref strErrorRet);

            bool bMessageIdentical = CheckForSameMeassageList(freqRangeSetData2.MeasValueList, ref strErrorRet);
            return bMessageIdentical & bHeaderOk;
        }

        /// <summary>
        /// Compares the lists position by position. A length mismatch ends the check without
        /// comparing objects. Otherwise each signal of this list's object must exist in the other
        /// object with a value equal by object.Equals. Keys present only in the other object are
        /// caught by the count check, not reported by name.
        /// </summary>
        bool CheckForSameMeassageList(List<SingleDataInfoClass> MeassageListToCompare, ref string strErrorRet)
        {
            bool bSameMetaMessageList = true;
            if(MeasValueList.Count != MeassageListToCompare.Count)
            {
                bSameMetaMessageList = false;

                strErrorRet = strErrorRet + "CheckForSameMeassageList() - Message number is " + MeasValueList.Count.ToString() + ", MeassageListToCompare includes " + MeassageListToCompare.Count.ToString() + "Messages";
            }
            else
            {
                for (int i = 0; i < MeasValueList.Count; i++)
                {
                    SingleDataInfoClass SingleData  = MeasValueList[i];
                    SingleDataInfoClass SingleDataToCompare = MeassageListToCompare[i];

                    if (SingleData.FoundSignalsDictionary.Count != SingleDataToCompare.FoundSignalsDictionary.Count)
                    {
                        bSameMetaMessageList = false;

                        strErrorRet = strErrorRet + "CheckForSameMeassageList() - index "+i.ToString() +", Signals number is " + SingleData.FoundSignalsDictionary.Count.ToString() + ", MeassageListToCompare includes " + SingleDataToCompare.FoundSignalsDictionary.Count.ToString() + "Signals";
                    }

                    foreach(var kvPair in SingleData.FoundSignalsDictionary)
                    {
                        if(SingleDataToCompare.FoundSignalsDictionary.ContainsKey(kvPair.Key))
                        {
                            if(!kvPair.Value.Equals( SingleDataToCompare.FoundSignalsDictionary[kvPair.Key]))
                            {

                                bSameMetaMessageList = false;
                                strErrorRet = strErrorRet + "CheckForSameMeassageList() - " + kvPair.Key.ToString() + " Value is " + kvPair.Value?.ToString() + " SignalDataToCompare Value " + SingleDataToCompare.FoundSignalsDictionary[kvPair.Key]?.ToString();
                            }
                        }
                        else
                        {
                            bSameMetaMessageList = false;
                            strErrorRet = strErrorRet + "CheckForSameMeassageList() - SignalDataToCompare does not include Signal: " + kvPair.Key.ToString();
                        }
                    }
                }
            }

            return bSameMetaMessageList;
        }






        /// <summary>
        /// Decoded view of MeasValueList: Interpretate fills it, and ForceInterpretate rebuilds it
        /// after changes.
        /// </summary>
        public InterpretedFreqDataClass InterpretedFreqData = new InterpretedFreqDataClass();
        /// <summary>
        /// Header signals whose integer values give the counts that split MeasValueList into
        /// description and data objects.
        /// </summary>
        public FreqRangeSetHeaderClass Header = new FreqRangeSetHeaderClass();
        /// <summary>
        /// All objects in received order: description objects first, then data objects,
        /// u16_NofDataPerPoint per measurement point.
        /// </summary>
        public List<SingleDataInfoClass> MeasValueList = new List<SingleDataInfoClass>();

        /// <summary>
        /// index in MeasValueList (withouth Header Items)
        /// </summary>
        internal List<int> UpdatedObjList = new List<int>();

        /// <summary>
        /// Prefix for error messages created in this class.
        /// </summary>
        private string strMyName = "FreqRangeSetData2";
        /// <summary>
        /// Holds the first error from the per-object checks plus any count mismatch; read through
        /// GetError.
        /// </summary>
        private string strError = string.Empty;

        /// <summary>
        /// Stays at int.MaxValue until Nof_Obj has been read, so no list length can match before
        /// that.
        /// </summary>
        internal int i32NrTargetsExpected = int.MaxValue;

        /// <summary>
        /// Reads the header counts and splits MeasValueList into a description section and a data
        /// section. It keeps the decoded descriptions and the values grouped per measurement point.
        /// A position inside a measurement point is also the index of its description in
        /// DataDescriptionList.
        /// </summary>
        public class InterpretedFreqDataClass : ICloneable
        {
            /// <summary>
            /// Set after a complete successful read; Interpretate skips the work while it is true,
            /// and ForceInterpretate does not.
            /// </summary>
            bool bDataIsInterpreted;
            /// <summary>
            /// One entry per value position in a measurement point: a data type with its list of
            /// component types and amounts.
            /// </summary>
            List<KeyValuePair<T006EnumsClass.SettingAndDataTypes, List<KeyValuePair<T006EnumsClass.ComponentTypes, int>>>> DataDescriptionList = new List<KeyValuePair<T006EnumsClass.SettingAndDataTypes, List<KeyValuePair<T006EnumsClass.ComponentTypes, int>>>>();
            /// <summary>
            /// Values grouped per measurement point; each inner list holds u16_NofDataPerPoint
            /// values.
            /// </summary>
            List<List<int>> DataPointsListList = new();
            /// <summary>
            /// Header counts copied in by ReadData; they keep their new values even when a later
            /// step of the same read fails.
            /// </summary>
            internal int i32NofObjects = 0;
            public int i32NofMeasPoints = 0;
            internal int i32NofDataPerMeasPoint = 0;
            internal int i32NofObjDataDescript = 0;
            internal int i32NofUsedFreqpoints = 0;
            internal int i32refpoint_tx_freq = 0;
            internal int i32refpoint_baseband_freq = 0;
            public bool Interpretate(FreqRangeSetData2 FreqRangeData, ref string strErrorRet)
            {
                return ReadData(FreqRangeData, ref strErrorRet,false);
            }

            public bool ForceInterpretate(FreqRangeSetData2 FreqRangeData,  ref string strErrorRet)
            {
                return ReadData(FreqRangeData, ref strErrorRet, true);
            }
            /// <summary>
            /// Does the actual read when the data is not yet interpreted or when the read is
            /// forced. Example: with u16NofDataDescript 6, u16_NofDataPerPoint 2,
            /// u16_max_table_entries 3 and Nof_Obj 12, objects 0..5 are decoded as descriptions and
            /// objects 6..11 as three points of two values. Returns true without reading when
            /// already interpreted and not forced.
            /// </summary>
            bool ReadData(FreqRangeSetData2 FreqRangeData, ref string strErrorRet, bool bForceInterpretation)
            {
                if (!bDataIsInterpreted | bForceInterpretation)
                {
                    bool ReadingOK = true;
                    bool CheckOk = false;

                    // Convert.ToInt32 is applied to every header value. A value outside int range,
                    // such as a uint above int.MaxValue, throws OverflowException, which this
                    // method does not catch.
                    Dictionary<FreqRangeSetHeaderClass.ExpectedNamesHeaderV1Enum, int> HeaderDataDict = FreqRangeData.Header.GetDataDict();


                    // All seven lookups run even after one fails, so every missing header name is
                    // reported in one pass.
                    CheckOk = CheckHeaderDataExists(ref i32NofObjects, HeaderDataDict, FreqRangeSetHeaderClass.ExpectedNamesHeaderV1Enum.Nof_Obj, ref strErrorRet);
                    ReadingOK &= CheckOk;

                    CheckOk = CheckHeaderDataExists(ref i32NofMeasPoints, HeaderDataDict, FreqRangeSetHeaderClass.ExpectedNamesHeaderV1Enum.u16_max_table_entries, ref strErrorRet);
                    ReadingOK &= CheckOk;

                    CheckOk = CheckHeaderDataExists(ref i32NofDataPerMeasPoint, HeaderDataDict, FreqRangeSetHeaderClass.ExpectedNamesHeaderV1Enum.u16_NofDataPerPoint, ref strErrorRet);
                    ReadingOK &= CheckOk;

                    CheckOk = CheckHeaderDataExists(ref i32NofObjDataDescript, HeaderDataDict, FreqRangeSetHeaderClass.ExpectedNamesHeaderV1Enum.u16NofDataDescript, ref strErrorRet);
                    ReadingOK &= CheckOk;

                    CheckOk = CheckHeaderDataExists(ref i32NofUsedFreqpoints, HeaderDataDict, FreqRangeSetHeaderClass.ExpectedNamesHeaderV1Enum.u16_nof_freq_measurements, ref strErrorRet);
                    ReadingOK &= CheckOk;

                    CheckOk = CheckHeaderDataExists(ref i32refpoint_tx_freq, HeaderDataDict, FreqRangeSetHeaderClass.ExpectedNamesHeaderV1Enum.u32_refpoint_tx_freq, ref strErrorRet);
                    ReadingOK &= CheckOk;

                    CheckOk = CheckHeaderDataExists(ref i32refpoint_baseband_freq, HeaderDataDict, FreqRangeSetHeaderClass.ExpectedNamesHeaderV1Enum.u32_refpoint_baseband_freq, ref strErrorRet);
                    ReadingOK &= CheckOk;

                    // A failed read keeps bDataIsInterpreted at its earlier value.
                    if (!ReadingOK)
                    {
                        return false;
                    }

                    int i32StartDataDescriptionIndex = 0;
                    int i32EndDataDescriptionIndex = i32NofObjDataDescript - 1;
                    int i32StartDataIndex = i32EndDataDescriptionIndex + 1;
                    int i32EndDataIndex = i32NofObjects - 1;

                    if (!InterpreteAsDataPointDescription(FreqRangeData.GetMessageRange(i32StartDataDescriptionIndex, i32EndDataDescriptionIndex, ref strErrorRet), i32NofDataPerMeasPoint, ref strErrorRet))
                    {
                        return false;
                    }
                    // Range messages from GetMessageRange do not make the decoders fail, so the
                    // error text is checked separately. Any text already in strErrorRet on entry
                    // also stops the read here.
                    if(strErrorRet.Length > 0)
                    {
                        return false;
                    }
                    if(!InterpreteAsDataPoints(FreqRangeData.GetMessageRange(i32StartDataIndex, i32EndDataIndex, ref strErrorRet), i32NofMeasPoints, i32NofDataPerMeasPoint, ref strErrorRet))
                    {
                        return false;
                    }
                    if (strErrorRet.Length > 0)
                    {
                        return false;
                    }
                    // Reached only when both sections decoded without any error text.
                    bDataIsInterpreted = true;
                }



                return bDataIsInterpreted;
            }

            /// <summary>
            /// Copies one header value into i32Data; when the name is missing, i32Data keeps its
            /// old value and the name is reported.
            /// </summary>
            private bool CheckHeaderDataExists(ref int i32Data, Dictionary<FreqRangeSetHeaderClass.ExpectedNamesHeaderV1Enum, int> HeaderDataDict, FreqRangeSetHeaderClass.ExpectedNamesHeaderV1Enum eData, ref string strErrorRet)
            {
                bool CheckOk = false;
                if (HeaderDataDict.ContainsKey(eData))
                {
                    i32Data = HeaderDataDict[eData];
                    CheckOk = true;
                }
                else
                {
                    strErrorRet = strErrorRet + "FreqRangeSet2.ReadData() " + eData.ToString() + " is not in Header Signals";
                }

                return CheckOk;
            }



            /// <summary>
            /// Requires exactly points times values-per-point data objects, then cuts their
            /// i32_data values into consecutive groups. Example: 3 points with 2 values need 6
            /// objects, grouped as [v0,v1], [v2,v3], [v4,v5]. The field is replaced only on
            /// success, so a failed read leaves the previous groups in place.
            /// </summary>
            private bool InterpreteAsDataPoints(List<SingleDataInfoClass> DataMessageList, int i32NofMeasPoints, int i32NofDataPerMeasPoint, ref string strErrorRet)
            {
                // This local list shadows the field until the read has succeeded.
                List<List<int>> DataPointsListList = new List<List<int>>();

                if (DataMessageList.Count != i32NofMeasPoints * i32NofDataPerMeasPoint)
                {
                    strErrorRet = strErrorRet + "InterpreteAsDataPoints(), DataList inlcudes Meassages" + DataMessageList.Count.ToString() + " should have " + i32NofMeasPoints.ToString() + "*" + i32NofDataPerMeasPoint.ToString();
                    return false;
                }

                int i32DataIndex = 0;

                List<int> SingleMesPoint = new List<int>(i32NofDataPerMeasPoint);

                foreach (SingleDataInfoClass TheMessage in DataMessageList)
                {
                    // GetDataValue returns 0 on failure and appends to strErrorRet; the check
                    // after the loop turns that into a failed read.
                    SingleMesPoint.Add(TheMessage.GetDataValue(ref strErrorRet));
                    i32DataIndex++;
                    if (i32DataIndex >= i32NofDataPerMeasPoint)
                    {
                        DataPointsListList.Add(SingleMesPoint);
                        i32DataIndex = 0;
                        SingleMesPoint = new List<int>();
                    }
                }

                if (strErrorRet.Length > 0)
                {
                    return false;
                }

                this.DataPointsListList = DataPointsListList;
                return true;
            }


            //The Data Decsription Messages are in the after UDT Data Sections from while we could not decide if 
            //this is the Header or the TableData section - otherwise we had to merge the sections together
            private bool InterpreteAsDataPointDescription(List<SingleDataInfoClass> DataDescrMessageList, int i32NofExpectedDataDescriptions, ref string strErrorRet)
            {
                // Decodes description objects as groups. Each group starts with one type object,
                // whose GetInfoPair gives a data type and how many component objects follow, then
                // holds that many component objects. Example: a type object with count 2, followed
                // by two component objects, yields one description with two components, and the
                // next object starts a new group. A group cut off by the end of the list is not
                // added. The number of complete groups must equal u16_NofDataPerPoint.
                bool bNewPairExpected = false;
                string strDataError = string.Empty;
                KeyValuePair<T006EnumsClass.SettingAndDataTypes, int> kvPairMeasType = new();

                List<KeyValuePair<T006EnumsClass.ComponentTypes, int>> PairListList = new List<KeyValuePair<T006EnumsClass.ComponentTypes, int>>();

                List<KeyValuePair<T006EnumsClass.SettingAndDataTypes, List<KeyValuePair<T006EnumsClass.ComponentTypes, int>>>> CompleteList = new List<KeyValuePair<T006EnumsClass.SettingAndDataTypes, List<KeyValuePair<T006EnumsClass.ComponentTypes, int>>>>();

                foreach (SingleDataInfoClass TheMessage in DataDescrMessageList)
                {
                    strDataError = string.Empty;

                    if (!bNewPairExpected)
                    {
                        // Reading the type object opens a new group with an empty component list.
                        kvPairMeasType = TheMessage.GetInfoPair(ref strDataError);
                        bNewPairExpected = true;
                        PairListList = new List<KeyValuePair<T006EnumsClass.ComponentTypes, int>>();
                    }
                    else
                    {
                        if (PairListList.Count < kvPairMeasType.Value)
                        {
                            KeyValuePair<T006EnumsClass.ComponentTypes, int> kvPairCompo = TheMessage.GetComponentInfoPair(ref strDataError);
                            PairListList.Add(kvPairCompo);
                        }
                        // Checked right after adding, so a group closes on its last component and
                        // the next object is read as a type again.
                        if (PairListList.Count == kvPairMeasType.Value)
                        {
                            CompleteList.Add(new KeyValuePair<T006EnumsClass.SettingAndDataTypes, List<KeyValuePair<T006EnumsClass.ComponentTypes, int>>>(kvPairMeasType.Key, PairListList));
                            bNewPairExpected = false;
                        }
                    }
                    // Stops at the first object whose decoding reported into strDataError; the
                    // field is left unchanged.
                    if (strDataError.Length > 0)
                    {
                        strErrorRet = strErrorRet + strDataError;
                        return false;
                    }
                }

                if (CompleteList.Count != i32NofExpectedDataDescriptions)
                {
                    strErrorRet = strErrorRet + "InterpreteAsDataPointDescription() read " + CompleteList.Count.ToString() + " DataDescriptions, expected  " + i32NofExpectedDataDescriptions.ToString();
                    return false;
                }

                // Replaced only after the count check, so a failed read keeps the previous
                // descriptions.
                this.DataDescriptionList = CompleteList;
                return true;
            }

            /// <summary>
            /// Names each value MeasPoint&lt;point&gt;_ followed by its description string.
            /// Example: value 1 of point 2 gets MeasPoint2_ plus the text for
            /// DataDescriptionList[1]. This relies on each point holding no more values than there
            /// are descriptions, which ReadData ensures by checking both against
            /// u16_NofDataPerPoint.
            /// </summary>
            internal void GetFormatedValues(List<KeyValuePair<string, int>> strDataList, ref string strErrorRet)
            {
                int i32MeasPointIndex = 0;
                foreach (List<int> SingleMeasPoint in DataPointsListList)
                {
                    int SingleDataIndex = 0;
                    foreach (int data in SingleMeasPoint)
                    {

                        string str = "MeasPoint" + i32MeasPointIndex.ToString() + "_";
                        str = str + GetDataDescriptionString(DataDescriptionList[SingleDataIndex]);
                        strDataList.Add(new KeyValuePair<string, int>(str, data));
                        SingleDataIndex++;
                    }
                    i32MeasPointIndex++;
                }

            }
            /// <summary>
            /// Builds the type name followed by _ plus component name and amount for each
            /// component. Example: a type T with components (C, 3) and (D, 1) gives T_C3_D1, where
            /// the letters stand for the enum names.
            /// </summary>
            string GetDataDescriptionString(KeyValuePair<T006EnumsClass.SettingAndDataTypes, List<KeyValuePair<T006EnumsClass.ComponentTypes, int>>> SingleDataDescription)
            {
                string str = SingleDataDescription.Key.ToString();

                foreach (KeyValuePair<T006EnumsClass.ComponentTypes, int> kvPair in SingleDataDescription.Value)
                {
                    str = str + "_" + kvPair.Key.ToString() + kvPair.Value.ToString();
                }
                return str;
            }
            /// <summary>
            /// Clears the decoded state so the next Interpretate reads again.
            /// </summary>
            internal void ReInit()
            {
                bDataIsInterpreted = false;
                i32NofDataPerMeasPoint = 0;
                i32NofMeasPoints = 0;
                i32NofObjDataDescript= 0;
                i32NofObjects = 0;
                i32NofUsedFreqpoints= 0;
                i32refpoint_tx_freq= 0;
                i32refpoint_baseband_freq= 0;
                DataPointsListList.Clear();
                DataDescriptionList = new List<KeyValuePair<T006EnumsClass.SettingAndDataTypes, List<KeyValuePair<T006EnumsClass.ComponentTypes, int>>>>();
            }

            public object Clone()
            { return CloneSpecific(); }
            /// <summary>
            /// Copies both decoded lists down to their inner lists, so the clone can be rebuilt or
            /// cleared without touching the original; the scalar counts come from MemberwiseClone.
            /// </summary>
            public InterpretedFreqDataClass CloneSpecific()
            {
                InterpretedFreqDataClass NewData = MemberwiseClone() as InterpretedFreqDataClass;



                NewData.DataDescriptionList = new();
                foreach (KeyValuePair<T006EnumsClass.SettingAndDataTypes, List<KeyValuePair<T006EnumsClass.ComponentTypes, int>>> kvp in DataDescriptionList)
                {
                    List<KeyValuePair<T006EnumsClass.ComponentTypes, int>> CompTempList = new();
                    foreach (KeyValuePair<T006EnumsClass.ComponentTypes, int> kppT in kvp.Value)
                    {
                        CompTempList.Add(new KeyValuePair<T006EnumsClass.ComponentTypes, int>(kppT.Key, kppT.Value));
                    }
                    NewData.DataDescriptionList.Add(new KeyValuePair<T006EnumsClass.SettingAndDataTypes, List<KeyValuePair<T006EnumsClass.ComponentTypes, int>>>(kvp.Key, CompTempList));
                }

                NewData.DataPointsListList = new();
                foreach(List<int> intListT in DataPointsListList)
                {
                    List<int> intListNew = new List<int>();
                    foreach(int i in intListT)
                    {
                        intListNew.Add(i);
                    }
                    NewData.DataPointsListList.Add(intListNew);
                }
                return NewData;
            }

            /// <summary>
            /// For each requested description, finds the one matching position in
            /// DataDescriptionList and writes the value into the object at BaseIndex plus that
            /// position. Example: with 2 values per point and 6 description objects, point 3 gives
            /// BaseIndex 12, so position 1 targets MeasValueList[13]. Zero or several matches are
            /// reported, and nothing is written for that entry.
            /// </summary>
            internal void SetFreqpoint(FreqRangeSetData2 freqRangeSetData2, int i32Index,List<KeyValuePair<KeyValuePair<T006EnumsClass.SettingAndDataTypes, List<KeyValuePair<T006EnumsClass.ComponentTypes, int>>>, int>> DataList, Dictionary<T006EnumsClass.SettingAndDataTypes, int> SpecialLimitsDict, ref string strErrorRet)
            {
                int BaseIndex = (i32NofDataPerMeasPoint * i32Index) + i32NofObjDataDescript;


                foreach (KeyValuePair<KeyValuePair<T006EnumsClass.SettingAndDataTypes, List<KeyValuePair<T006EnumsClass.ComponentTypes, int>>>, int> kpvT in DataList)
                {
                    int i32ResultIndex = 0;
                    int i32CurrentIndex = 0;
                    int i32NofFoundSigns = 0;
                    T006EnumsClass.SettingAndDataTypes eSettingDataType = T006EnumsClass.SettingAndDataTypes.AMPLITUDE;
                    foreach (KeyValuePair<T006EnumsClass.SettingAndDataTypes, List<KeyValuePair<T006EnumsClass.ComponentTypes, int>>> kpvF in DataDescriptionList)
                    {
                        string strErrorTemp = string.Empty;
                        // Mismatch messages go into a local string that is dropped, since every
                        // non-matching description would otherwise add one.
                        if (CheckForSameDescription(kpvT.Key, kpvF, ref strErrorTemp))
                        {
                            eSettingDataType = kpvF.Key;

                            i32ResultIndex = i32CurrentIndex + BaseIndex;
                            i32NofFoundSigns++;
                        }
                        i32CurrentIndex++;
                    }
                    if (i32NofFoundSigns == 1)
                    {
                        try
                        {
                            int i32CurrentData = freqRangeSetData2.MeasValueList[i32ResultIndex].GetDataValue(ref  strErrorRet);
                            // Writes only when the value differs and either no special limit
                            // exists for that data type or the difference exceeds the limit.
                            // Example: with limit 3 and stored 10, a new 12 is not written because
                            // the gap of 2 is within the limit, while a new 14 is written.
                            if ((i32CurrentData != kpvT.Value) && ((!SpecialLimitsDict.ContainsKey(eSettingDataType)) || (!(Math.Abs((double)i32CurrentData - (double)kpvT.Value) <= SpecialLimitsDict[eSettingDataType]))))
                            {
                                freqRangeSetData2.MeasValueList[i32ResultIndex].FoundSignalsDictionary[SingleDataInfoClass.ExpectedNamesV1Enum.i32_data]= kpvT.Value;
                                // Records the object for UnInterprete; the decoded points are
                                // refreshed by the caller's forced re-interpretation.
                                freqRangeSetData2.UpdatedObjList.Add(i32ResultIndex);
                            }
                        }
                        catch (Exception Err)
                        {
                            strErrorRet = strErrorRet + "SetFreqpoint(), Error writing value to found signals dict, exception " + Err.ToString();
                        }
                    }
                    else
                    {
                        strErrorRet = strErrorRet + "SetFreqpoint(), Error found " + i32NofFoundSigns.ToString() + " Matching Measpoint Data for " + GetDataDescriptionString(kpvT.Key);
                    }
                }
            }

            /// <summary>
            /// Two descriptions match when the data type, the number of components, and each
            /// component type and amount agree in the same order; the same components in another
            /// order count as a mismatch.
            /// </summary>
            private bool CheckForSameDescription(KeyValuePair<T006EnumsClass.SettingAndDataTypes, List<KeyValuePair<T006EnumsClass.ComponentTypes, int>>> DataDescription1, KeyValuePair<T006EnumsClass.SettingAndDataTypes, List<KeyValuePair<T006EnumsClass.ComponentTypes, int>>> DataDescription2, ref string strErrorRet)
            {
                bool bSameDescription = true;
                bSameDescription = bSameDescription && DataDescription1.Key == DataDescription2.Key;

                bSameDescription = bSameDescription && (DataDescription1.Value.Count == DataDescription2.Value.Count);

                if (bSameDescription)
                {
                    for (int i = 0; i < DataDescription1.Value.Count; i++)
                    {
                        bSameDescription = bSameDescription && (DataDescription1.Value[i].Key == DataDescription2.Value[i].Key);
                        bSameDescription = bSameDescription && (DataDescription1.Value[i].Value == DataDescription2.Value[i].Value);

                    }
                }

                if (!bSameDescription)
                {
                    strErrorRet = strErrorRet + "Error, DataDescriptions not equal: " +
                        " Descr1: " +
                            GetDataDescriptionString(DataDescription1) +
                        "Descr2: " +
                            GetDataDescriptionString(DataDescription2);

                }

                return bSameDescription;
            }

        }

        /// <summary>
        /// Header signals of a frequency range set, with version 1 naming eight expected values.
        /// The setters here and the BDataChanged setter mark bHeaderChanged, which decides whether
        /// UnInterprete emits the header at all.
        /// </summary>
        public class FreqRangeSetHeaderClass : InterpretedWorkparsetAbstractClass<FreqRangeSetHeaderClass.ExpectedNamesHeaderV1Enum>
        {
            public enum ExpectedNamesHeaderV1Enum
            {
                u16_Version = 0,
                Nof_Obj,
                u16_max_table_entries,
                u16_NofDataPerPoint,
                u16NofDataDescript,
                u16_nof_freq_measurements,
                u32_refpoint_tx_freq,
                u32_refpoint_baseband_freq
                        }

            /// <summary>
            /// Expected names for version 1. ReInit assigns this list as TExpectedSignalsList, and
            /// SetExpectedTargetsSignal compares its count with the found signals.
            /// </summary>
            private static List<ExpectedNamesHeaderV1Enum> TExpectedNamesHeaderV1List = new List<ExpectedNamesHeaderV1Enum> {
                ExpectedNamesHeaderV1Enum.u16_Version,  // version of this data structure 
                ExpectedNamesHeaderV1Enum.Nof_Obj,
                ExpectedNamesHeaderV1Enum.u16_max_table_entries,
                ExpectedNamesHeaderV1Enum.u16_NofDataPerPoint,
                ExpectedNamesHeaderV1Enum.u16NofDataDescript,
                ExpectedNamesHeaderV1Enum.u16_nof_freq_measurements,
                ExpectedNamesHeaderV1Enum.u32_refpoint_tx_freq,
                ExpectedNamesHeaderV1Enum.u32_refpoint_baseband_freq
            };

            /// <summary>
            /// Groups the header signals into five outgoing messages; the key is sent as
            /// Modsig_u16_message_index with each non-empty group.
            /// </summary>
            private static Dictionary<int, List<ExpectedNamesHeaderV1Enum>> UDTHeaderMessagesSubIndexDict = new Dictionary<int, List<ExpectedNamesHeaderV1Enum>>
        {
            {0,
                new List<ExpectedNamesHeaderV1Enum>
                {
                    ExpectedNamesHeaderV1Enum.u16_Version,
                    ExpectedNamesHeaderV1Enum.Nof_Obj
                }
            },
            {1,
                new List<ExpectedNamesHeaderV1Enum>
                {
                    ExpectedNamesHeaderV1Enum.u16_max_table_entries,
                    ExpectedNamesHeaderV1Enum.u16_NofDataPerPoint
                }
            },
            {2,
                new List<ExpectedNamesHeaderV1Enum>
                {
                    ExpectedNamesHeaderV1Enum.u16NofDataDescript,
                    ExpectedNamesHeaderV1Enum.u16_nof_freq_measurements
                }
            },
            {3,
                new List<ExpectedNamesHeaderV1Enum>
                {
                    ExpectedNamesHeaderV1Enum.u32_refpoint_tx_freq
                }
            },
            {4,
                new List<ExpectedNamesHeaderV1Enum>
                {
                    ExpectedNamesHeaderV1Enum.u32_refpoint_baseband_freq
                }
            }
        };

            /// <summary>
            /// Set when a header value was replaced, cleared by ReInit, and exposed as
            /// BDataChanged.
            /// </summary>
            private bool bHeaderChanged;

            public FreqRangeSetHeaderClass() : base("FreqRangeSetHeaderClass")
            {

            }
            /// <summary>
            /// For versions other than 1, the error is set and TExpectedSignalsList is not assigned
            /// here.
            /// </summary>
            public override void ReInit(int i32Version)
            {
                ReSet(i32Version);
                bHeaderChanged = false;

                if (i32Version != 1)
                {
                    strError = i32Version.ToString() + " = version";
                    return;
                }

                TExpectedSignalsList = TExpectedNamesHeaderV1List;
            }

            /// <summary>
            /// Converts every found header value with Convert.ToInt32. Null gives 0, and a value
            /// that cannot convert throws to the caller.
            /// </summary>
            internal Dictionary<ExpectedNamesHeaderV1Enum, int> GetDataDict()
            {
                Dictionary<ExpectedNamesHeaderV1Enum, int> OutDataDict = new Dictionary<ExpectedNamesHeaderV1Enum, int>();
                foreach (KeyValuePair<ExpectedNamesHeaderV1Enum, object> kvPair in FoundSignalsDictionary)
                {
                    OutDataDict.Add(kvPair.Key, Convert.ToInt32(kvPair.Value));
                }
                return OutDataDict;
            }

            public object Clone()
            { return CloneSpecific(); }
            /// <summary>
            /// Copies the found-signal dictionary so the clone can change its values; the flag and
            /// other fields come from MemberwiseClone.
            /// </summary>
            public FreqRangeSetHeaderClass CloneSpecific()
            {
                FreqRangeSetHeaderClass NewData = MemberwiseClone() as FreqRangeSetHeaderClass;
                NewData.FoundSignalsDictionary = new Dictionary<ExpectedNamesHeaderV1Enum, object>();
                foreach (var kvPair in FoundSignalsDictionary)
                {
                    NewData.FoundSignalsDictionary.Add(kvPair.Key, kvPair.Value);
                }
                return NewData;
            }


            /// <summary>
            /// Adds one name/value pair per found header signal; values that are not boxed ints
            /// become 0 and add an error.
            /// </summary>
            internal void GetFoundSignalsAsList(List<KeyValuePair<string, int>> strDataList, ref string strErrorRet)
            {
                foreach (KeyValuePair<ExpectedNamesHeaderV1Enum, object> kvPair in FoundSignalsDictionary)
                {
                    strDataList.Add(new KeyValuePair<string, int>(kvPair.Key.ToString(), GetDataValue(kvPair.Value, ref strErrorRet)));
                }
            }
            internal int GetDataValue(object objData, ref string strErrorTemp)
            {
                int i32Ret = 0;
                try
                {
                    // The cast succeeds only if the value is a boxed int. Any other type, or null,
                    // gives 0 and records the error in strError and in the ref argument.
                    i32Ret = (int)objData;
                }
                catch (Exception Err)
                {
                    strError = strError + strMyName + "GetDataValue()" + Err.ToString();
                    strErrorTemp = strErrorTemp + strMyName + "GetDataValue()" + Err.ToString();
                }
                return i32Ret;
            }

            internal int I32HeaderNofUDTIndezes
            { get { return (1); } } //we send in 1 DataBlocks
            /// <summary>
            /// Runs only when the header changed. Builds one signal list per group in
            /// UDTHeaderMessagesSubIndexDict and tags non-empty lists with the group key. Every
            /// group list is added with UDT index 0, including lists left empty because none of
            /// their names were found.
            /// </summary>
            internal void UnInterprete(List<KeyValuePair<int, List<Signal>>> SignalListList, ref string strErrorRet)
            {
                if (bHeaderChanged)
                {
                    int i32UDTIndex = 0;
                    foreach (KeyValuePair<int, List<ExpectedNamesHeaderV1Enum>> kvPair in UDTHeaderMessagesSubIndexDict)
                    {
                        List<Signal> SignalList = new List<Signal>();
                        foreach (ExpectedNamesHeaderV1Enum singleEnum in kvPair.Value)
                        {
                            if (FoundSignalsDictionary.ContainsKey(singleEnum))
                            {
                                SignalList.Add(new Signal(singleEnum.ToString(), FoundSignalsDictionary[singleEnum]));
                            }
                            else
                            {
                                strErrorRet = strErrorRet + strMyName + "UnInterprete(), " + singleEnum.ToString() + " is not in SignalDictionary, can not send Data, last error: " + strError;
                            }
                        }
                        if (SignalList.Count > 0)
                        {
                            SignalList.Add(new Signal("Modsig_u16_message_index", kvPair.Key));
                        }

                        SignalListList.Add(new KeyValuePair<int, List<Signal>>(i32UDTIndex, SignalList));
                    }
                }
            }

            /// <summary>
            /// Also set from outside by UpdateFreqPointDataList when a header value differs.
            /// </summary>
            internal bool BDataChanged
            {
                get
                {
                    return bHeaderChanged;
                }
                set
                {
                    bHeaderChanged = value;
                }
            }
            /// <summary>
            /// Stores the new count only when it differs by object.Equals; a missing signal is
            /// reported and nothing is set.
            /// </summary>
            internal void SetNofUsedFreqpoints(int i32NofUsedFreqpoints, ref string strErrorRet)
            {
                if (FoundSignalsDictionary.ContainsKey(FreqRangeSetHeaderClass.ExpectedNamesHeaderV1Enum.u16_nof_freq_measurements))
                {
                    if (!FoundSignalsDictionary[FreqRangeSetHeaderClass.ExpectedNamesHeaderV1Enum.u16_nof_freq_measurements].Equals(i32NofUsedFreqpoints))
                    {
                        bHeaderChanged = true;
                        FoundSignalsDictionary[FreqRangeSetHeaderClass.ExpectedNamesHeaderV1Enum.u16_nof_freq_measurements] = i32NofUsedFreqpoints;
                    }

                }
                else
                {
                    strErrorRet = strErrorRet + "SetNofUsedFreqpoints, does not contain " + FreqRangeSetHeaderClass.ExpectedNamesHeaderV1Enum.u16_nof_freq_measurements.ToString() + " can not set value";
                }

            }
            /// <summary>
            /// Each reference frequency is replaced when it differs from the stored value by at
            /// least i32FreqTolerance. Example: with stored 1000 and tolerance 5, 1004 is ignored
            /// and 1005 is stored. With tolerance 0 the comparison always holds, so the header is
            /// marked changed even for equal values. The stored value is unboxed as int, so another
            /// boxed type throws InvalidCastException to the caller.
            /// </summary>
            internal void SetRefPointFreqs(int i32RefPointHFFreq, int i32RefPointBaseBandFreq, ref string strErrorRet, int i32FreqTolerance)
            {
                if (FoundSignalsDictionary.ContainsKey(FreqRangeSetHeaderClass.ExpectedNamesHeaderV1Enum.u32_refpoint_tx_freq))
                {
                    if (Math.Abs((double)(int)FoundSignalsDictionary[FreqRangeSetHeaderClass.ExpectedNamesHeaderV1Enum.u32_refpoint_tx_freq] - (double)i32RefPointHFFreq) >= i32FreqTolerance)
                    {
                        bHeaderChanged = true;
                        FoundSignalsDictionary[FreqRangeSetHeaderClass.ExpectedNamesHeaderV1Enum.u32_refpoint_tx_freq] = i32RefPointHFFreq;
                    }

                }
                else
                {
                    strErrorRet = strErrorRet + "SetRefPointFreqs, does not contain refpoint_tx_freq, can not set value";
                }

                if (FoundSignalsDictionary.ContainsKey(FreqRangeSetHeaderClass.ExpectedNamesHeaderV1Enum.u32_refpoint_baseband_freq))
                {
                    if (Math.Abs((double)(int)FoundSignalsDictionary[FreqRangeSetHeaderClass.ExpectedNamesHeaderV1Enum.u32_refpoint_baseband_freq] - (double)i32RefPointBaseBandFreq) >= i32FreqTolerance)
                    {
                        bHeaderChanged = true;
                        FoundSignalsDictionary[FreqRangeSetHeaderClass.ExpectedNamesHeaderV1Enum.u32_refpoint_baseband_freq] = i32RefPointBaseBandFreq;
                    }
                }
                else
                {
                    strErrorRet = strErrorRet + "SetRefPointFreqs, does not contain u32_refpoint_baseband_freq, can not set value";
                }
            }


            /// <summary>
            /// A count mismatch is recorded, but the key-by-key comparison still runs, so all
            /// differences seen from this side are reported.
            /// </summary>
            internal bool CheckForIdentical(FreqRangeSetHeaderClass HeaderToCompare, ref string strErrorRet)
            {
                bool bHeaderIdentical = true;
                if (FoundSignalsDictionary.Count != HeaderToCompare.FoundSignalsDictionary.Count)
                {
                    bHeaderIdentical = false;

                    strErrorRet = strErrorRet + "Header,CheckForIdentical() - Signals number is " + FoundSignalsDictionary.Count.ToString() + ", HeaderToCompare includes " + HeaderToCompare.FoundSignalsDictionary.Count.ToString() + "Signals";
                }

                foreach (var kvPair in FoundSignalsDictionary)
                {
                    if (HeaderToCompare.FoundSignalsDictionary.ContainsKey(kvPair.Key))
                    {
                        if (!kvPair.Value.Equals(HeaderToCompare.FoundSignalsDictionary[kvPair.Key]))
                        {
                            bHeaderIdentical = false;

                            strErrorRet = strErrorRet + "Header,CheckForIdentical() - " + kvPair.Key.ToString() + " Value is " + kvPair.Value?.ToString() + " HeaderToCompare Value " + HeaderToCompare.FoundSignalsDictionary[kvPair.Key]?.ToString();
                        }
                    }
                    else
                    {
                        bHeaderIdentical = false;
                        strErrorRet = strErrorRet + "Header,CheckForIdentical() - HeaderToCompare does not include Signal: " + kvPair.Key.ToString();
                    }
                }

                return bHeaderIdentical;
            }
        }

        /// <summary>
        /// One table object with two signals: its position number and a 32-bit data word.
        /// Description objects pack type and count into the data word, while data objects hold a
        /// plain value there.
        /// </summary>
        public class SingleDataInfoClass : InterpretedWorkparsetAbstractClass<SingleDataInfoClass.ExpectedNamesV1Enum>
        {
            public enum ExpectedNamesV1Enum
            {
                Object_Number,
                i32_data
            }

            public static List<ExpectedNamesV1Enum> ExpectedNamesV1List = new List<ExpectedNamesV1Enum> {
                ExpectedNamesV1Enum.Object_Number,
                ExpectedNamesV1Enum.i32_data
            };

            public SingleDataInfoClass() : base("FreqRangeSetData2.SingleDataInfoClass")
            { }
            /// <summary>
            /// Sets up the expected signals for the version right away.
            /// </summary>
            public SingleDataInfoClass(int i32Version) : base("FreqRangeSetData2.SingleDataInfoClass")
            {
                ReInit(i32Version);
            }
            /// <summary>
            /// Splits the data word: the low 16 bits give the data type and the high 16 bits the
            /// number of component objects that follow. Example: 0x00020005 gives type value 5 and
            /// count 2. On failure it returns the default pair and records the exception in this
            /// object's strError if that is still empty.
            /// </summary>
            internal KeyValuePair<T006EnumsClass.SettingAndDataTypes, int> GetInfoPair(ref string strError)
            {
                try
                {
                    int i32Data = Convert.ToInt32(FoundSignalsDictionary[ExpectedNamesV1Enum.i32_data]);
                    UInt16 u16Amount = (UInt16)((i32Data >> 16) & (0xffff));
                    return new KeyValuePair<T006EnumsClass.SettingAndDataTypes, int>((T006EnumsClass.SettingAndDataTypes)((UInt16)(i32Data & 0xffff)), ((int)u16Amount));
                }
                catch (Exception Err)
                {
                    string strErrorTemp = strMyName + "GetDimension()  could not convert object Number,exception: " + Err.ToString();
                    if (this.strError.Length == 0)
                    {
                        this.strError += strErrorTemp;
                    }
                }
                return new KeyValuePair<T006EnumsClass.SettingAndDataTypes, int>();
            }
            /// <summary>
            /// Reads only bits 0-7 as component type and bits 16-23 as amount; bits 8-15 and 24-31
            /// are ignored. Example: 0x00030007 gives component value 7 and amount 3.
            /// </summary>
            internal KeyValuePair<T006EnumsClass.ComponentTypes, int> GetComponentInfoPair(ref string strError)
            {
                try
                {
                    int i32Data = Convert.ToInt32(FoundSignalsDictionary[ExpectedNamesV1Enum.i32_data]);
                    UInt16 u16Amount = (UInt16)((i32Data >> 16) & (0xff));
                    T006EnumsClass.ComponentTypes ComponentType = (T006EnumsClass.ComponentTypes)((UInt16)(i32Data & 0xff));

                    return new KeyValuePair<T006EnumsClass.ComponentTypes, int>(ComponentType, ((int)u16Amount));
                }
                catch (Exception Err)
                {
                    string strErrorTemp = strMyName + "GetDimension()  could not convert object Number,exception: " + Err.ToString();
                    if (this.strError.Length == 0)
                    {
                        this.strError += strErrorTemp;
                    }
                }
                return new KeyValuePair<T006EnumsClass.ComponentTypes, int>();
            }
            internal int GetDataValue(ref string strErrorTemp)
            {
                int i32Ret = 0;
                try
                {
                    // Like the header version, only a boxed int converts. On failure the method
                    // returns 0 and the error is recorded in this object's strError and in the
                    // ref argument.
                    i32Ret = (int)FoundSignalsDictionary[ExpectedNamesV1Enum.i32_data];
                }
                catch (Exception Err)
                {
                    strError = strError + strMyName + "GetDataValue()" + Err.ToString();
                    strErrorTemp = strErrorTemp + strMyName + "GetDataValue()" + Err.ToString();
                }
                return i32Ret;
            }

            /// <summary>
            /// Version 1 expects Object_Number and i32_data; other versions only set strError.
            /// </summary>
            public override void ReInit(int i32Version)
            {
                ReSet(i32Version);
                if (i32Version != 1)
                {
                    strError = i32Version.ToString() + " = version";
                    return;
                }
                TExpectedSignalsList = ExpectedNamesV1List;
            }

            public object Clone()
            { return CloneSpecific(); }
            /// <summary>
            /// Copies the signal dictionary so SetFreqpoint can change the clone's i32_data without
            /// touching the original.
            /// </summary>
            public SingleDataInfoClass CloneSpecific()
            {
                SingleDataInfoClass NewData = MemberwiseClone() as SingleDataInfoClass;
                NewData.FoundSignalsDictionary = new Dictionary<ExpectedNamesV1Enum, object>();
                foreach (var kvPair in FoundSignalsDictionary)
                {
                    NewData.FoundSignalsDictionary.Add(kvPair.Key, kvPair.Value);
                }
                return NewData;
            }

            /// <summary>
            /// The parameter strError shadows the field. this.strError gets the message only if it
            /// is empty, while the parameter always gets it appended. Convert.ToUInt32 throws on a
            /// negative number, and the indexer throws on a missing one, so the method then returns
            /// 0.
            /// </summary>
            internal uint U32GetObjNumber(ref string strError)
            {
                uint u32Ret = 0;
                try
                {
                    u32Ret = Convert.ToUInt32(FoundSignalsDictionary[ExpectedNamesV1Enum.Object_Number]);
                }
                catch (Exception Err)
                {
                    string strErrorTemp = strMyName + " could not convert object Number,exception: " + Err.ToString();
                    if (this.strError.Length == 0)
                    {
                        this.strError += strErrorTemp;
                    }

                    strError = strError + strErrorTemp;
                }
                return u32Ret;
            }
        }
    }
}
