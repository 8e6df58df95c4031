/*
 * Tracks which expected signals have been found for a named, versioned parameter set, along with
 * an error text that builds up over time. ReSet clears the found values and the error and sets the
 * version, and the constructor calls it with -1. A derived class fills TExpectedSignalsList and
 * FoundSignalsDictionary through ReInit. CheckAllFound and CheckDataExists then compare the two
 * and append their findings to an error string, which GetVersion reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    public abstract class InterpretedWorkparsetAbstractClass <T>
    {
        public InterpretedWorkparsetAbstractClass(String strMyName)
        {
            this.strMyName = strMyName;
            ReSet(-1);
        }
        public void ReSet(int i32Version)
        {
            this.TExpectedSignalsList = TEmptyList;
            FoundSignalsDictionary.Clear();
            strError = String.Empty;
            this.i32Version = i32Version;
        }
        public Boolean GetVersion(ref Int32 i32Version, ref String strError)
        {
            i32Version = this.i32Version;
            // The error text is the only success test here, so an empty strError means the version
            // is taken as valid. Any error is appended to the caller's string rather than
            // replacing it.
            Boolean bTemp = this.strError.Length == 0;
            if (!bTemp)
            {
                strError += this.strError;
            }
            return bTemp;
        }
        internal Boolean CheckDataExists(T TExpectedData, ref String strError)
        {
            // Adds text only to the caller's string, never to this object's strError, so it can
            // gather reports from several parameter sets.
            Boolean bTemp = FoundSignalsDictionary.ContainsKey(TExpectedData);
            if (!bTemp)
            {
                strError = strError
                         + strMyName + " Version"+ i32Version.ToString()
                         + "Found Signals Dictionary does not include " + TExpectedData?.ToString()
                         + " Errorstring from Workparset: " + this.strError;
            }
            return bTemp;
        }
        public Boolean CheckAllFound()
        {
            // Matching counts are taken as a sign that everything was found, and the detailed list
            // of missing keys is only added when no earlier error text exists.
            Boolean bTemp = FoundSignalsDictionary.Count == TExpectedSignalsList.Count;
            if (!bTemp && strError.Length ==0)
            {
                strError = strError 
                          + strMyName + " Workparsetversion" + i32Version.ToString() 
                          + ": number of Data found: " + FoundSignalsDictionary.Count.ToString()
                          + " expected " + TExpectedSignalsList.Count.ToString();
                foreach (T TTemp in TExpectedSignalsList)
                {
                    if (!FoundSignalsDictionary.ContainsKey(TTemp))
                    {
                        strError = strError
                                 + " " + TTemp?.ToString()
                                 + " is not in FoundSignalsDictionary";
                    }
                }
            }
            // This is true when no error has been recorded yet. It is worked out once, so every
            // null value found after that is appended to the message.
            Boolean bHaveError = this.strError.Length == 0;

            foreach (var TTemp in FoundSignalsDictionary)
            {
                if (TTemp.Value == null)
                {
                    // A found entry whose value is null also counts as not found, even when the
                    // counts match.
                    bTemp = false;
                    if(bHaveError)
                    {
                        this.strError = strError
                                      + strMyName + " Workparsetversion" + i32Version.ToString()
                                      + " Value of " + TTemp.Key?.ToString() + " is null";
                    }
                }
            }
            return bTemp;
        }
        public List<String> GetCopyExpectedSignalsStringsList()
        {
            List<String> strlTemp = new List<string>();
            foreach (T TTemp in TExpectedSignalsList)
            {
                strlTemp.Add(TTemp.ToString());
            }
            return strlTemp;
        }
        public abstract void ReInit(int i32Version);
        internal String strMyName = String.Empty;
        private Int32 i32Version = -1;
        public String strError = String.Empty;
        public List<T> TExpectedSignalsList = new List<T>();
        public Dictionary<T,Object> FoundSignalsDictionary = new Dictionary<T, Object>();
        private static List<T> TEmptyList = new List<T>();
    }
}
