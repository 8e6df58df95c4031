/*
 * Holds one sensor's trigger setup as a list of measurement lines, each a list of per-lane trigger
 * point settings, plus a trigger line mode. Relay usage and relay numbers are packed into and out
 * of plain integers, with 8 bits per line for usage and 4 bits per point for the relay number.
 * Because SetRelayMap only writes points already marked as used, MeasPointRelayUsage must be set
 * before it, as SetDefaultValues does. GetStoreMode and CheckTriggerPointsForErrors read the same
 * nested list, limited to the line and lane counts the caller passes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using SmartFrame.App.Manager;
using SmartFrame.App.Settings;
using SmartFrame.Basic;

namespace SmartFrame.Modules.View.TMConfigurator.Settings
{
    [Serializable]
    public class TriggerSettingsPerSensor : BaseSettingsSerializable, ISpecificDefaultSettings
    {
        /// <summary>
        /// Equality rule for Distinct in GetStoreMode, used to decide whether all lanes of a line
        /// hold the same trigger point settings.
        /// </summary>
        TriggerPointSettingsComparer tpsComparer = new TriggerPointSettingsComparer();

        /// <summary>
        /// Mode in which HW TMIB Trigger Line works
        /// </summary>
        public TriggerLineMode TriggerLineMode
        {
            get
            {
                // When nothing is stored yet, the mode reads as Normal.
                return GetValue(() => TriggerLineMode.Normal);
            }
            set { SetValue(value); }
        }

        /// <summary>
        /// List of all trigger point settings for all measurement lines
        /// </summary>
        [Browsable(false)]
        public List<List<TriggerPointSettings>> TriggerPointSettings
        {
            get { return GetValue(() => new List<List<TriggerPointSettings>>()); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        [XmlIgnore]
        public int MeasPointRelayUsage
        {
            get
            {
                int res = 0;
                for (int ml = 0; ml < TriggerPointSettings.Count; ml++)
                {
                    for (int l = 0; l < TriggerPointSettings[ml].Count; l++)
                    {
                        int bitId = 1 << ml * 8 + l;
                        if (TriggerPointSettings[ml][l].AssignedToRelay >= 0)
                        {
                            res |= bitId;
                        }
                        else
                        {
                            res &= ~bitId;
                        }
                    }
                }
                return res;
            }
            set
            {
                for (int ml = 0; ml < TriggerPointSettings.Count; ml++)
                {
                    for (int l = 0; l < TriggerPointSettings[ml].Count; l++)
                    {
                        int bitId = ml * 8 + l;
                        // Only used versus unused survives: a clear bit gives -1 (unused) and a
                        // set bit gives relay 0. Real relay numbers are written afterwards through
                        // SetRelayMap.
                        TriggerPointSettings[ml][l].AssignedToRelay = ((value >> bitId) & 0x1) == 0 ? -1 : 0;
                    }
                }
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public TriggerSettingsPerSensor() { }

        /// <summary>
        /// Deserialization constructor
        /// </summary>
        /// <param name="info">serialization info</param>
        /// <param name="context">streamingcontext</param>
        public TriggerSettingsPerSensor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            try
            {
                // Old-format streams are read field by field. TriggerLineMode is read only when
                // the stream holds more than one member, so shorter streams keep the Normal
                // default. Any read failure falls back to SetDefaultValues.
                if (isOldPersistence)
                {
                    TriggerPointSettings = (List<List<TriggerPointSettings>>)info.GetValue("TriggerPointSettings", TriggerPointSettings.GetType());
                    if (info.MemberCount > 1)
                    {
                        TriggerLineMode = (TriggerLineMode)info.GetInt32("TriggerLineMode");
                    }
                }
            }
            catch
            {
                this.SetDefaultValues();
            }
        }

        /// <summary>
        /// Serialization method
        /// </summary>
        /// <param name="info">serialization info</param>
        /// <param name="context">streamingcontext</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("TriggerPointSettings", TriggerPointSettings, TriggerPointSettings.GetType());
            info.AddValue("TriggerLineMode", TriggerLineMode);
        }

        /// <summary>
        /// Getter: for measurement point relay bit mask
        /// </summary>
        /// <param name="measLine">measurement line</param>
        [Browsable(false)]
        public int GetRelayMap(int measLine)
        {
            // A line index past the list yields an empty map rather than an exception.
            if (TriggerPointSettings.Count <= measLine)
            {
                return 0;
            }

            int res = 0;
            for (int i = 0; i < TriggerPointSettings[measLine].Count; i++)
            {
                if (TriggerPointSettings[measLine][i].AssignedToRelay != -1)
                {
                    // Each point's relay number takes the nibble at bit i*4; for example, points 0
                    // to 3 on relays 0, 1, 2 and 3 give 0x3210. Unused points leave their nibble
                    // 0.
                    res += (TriggerPointSettings[measLine][i].AssignedToRelay) << i * 4;
                }
            }
            return res;
        }

        /// <summary>
        /// Setter: sets relay mappning
        /// </summary>
        /// <param name="value">relay numbers of the points, 4 bits per point</param>
        /// <param name="measLine">measurement line</param>
        public void SetRelayMap(int value, int measLine)
        {
            if (TriggerPointSettings.Count <= measLine)
            {
                return;
            }

            for (int i = 0; i < TriggerPointSettings[measLine].Count; i++)
            {
                // Points marked unused (-1) keep that value and ignore their nibble, so only used
                // points receive a relay number.
                if (TriggerPointSettings[measLine][i].AssignedToRelay != -1)
                {
                    TriggerPointSettings[measLine][i].AssignedToRelay = (value >> i * 4) & 0xf;
                }
            }
        }
        
        /// <summary>
        /// function for setting default values
        /// </summary>
        public void SetDefaultValues()
        {
            TriggerPointSettings.Add(new List<TriggerPointSettings>());
            TriggerPointSettings[0].Add(new TriggerPointSettings());
            TriggerPointSettings[0].Add(new TriggerPointSettings());
            this.MeasPointRelayUsage = 0x0f0f0f0f;
            this.SetRelayMap(0x3210, 0);
            TriggerLineMode = TriggerLineMode.Normal;
        }

        /// <summary>
        /// Returns 0 when fewer lines exist than requested. nrLanes must not exceed any line's
        /// point count, or RemoveRange throws.
        /// </summary>
        public int GetStoreMode(int nrMeasLines, int nrLanes)
        {
            if (TriggerPointSettings.Count < nrMeasLines)
            {
                return 0;
            }
            int storeMode = 0;

            List<TriggerPointSettings> tempList;
            List<TriggerPointSettings> tempListAll = new List<TriggerPointSettings>();
            
            for (int ml=0; ml < nrMeasLines; ml++)
            {                            
                // The copy keeps the stored list intact while it is trimmed to the first nrLanes
                // points.
                tempList = new List<TriggerPointSettings>(TriggerPointSettings[ml]);
                tempList.RemoveRange(nrLanes, tempList.Count - nrLanes);
                // The bit at position ml*3 is set only when every compared lane of this line is
                // equal. With nrLanes 0, Distinct yields no items, so the bit is reset.
                storeMode = ((tempList.Distinct<TriggerPointSettings>(this.tpsComparer).Count() == 1 ? CalcUtil.SetBit(storeMode, ml * 3) : CalcUtil.ResetBit(storeMode, ml * 3)));
                tempListAll.AddRange(tempList);
            }
            // Position 12 records whether all compared points across all requested lines are equal
            // to one another.
            storeMode = ((tempListAll.Distinct<TriggerPointSettings>(this.tpsComparer).Count() == 1 ? CalcUtil.SetBit(storeMode, 0xc) : CalcUtil.ResetBit(storeMode, 0xc)));
                        
            return storeMode;
        }

        /// <summary>
        /// Method for checking potential errors of all TPS. Returns false if any trigger/edge setting contains errors
        /// </summary>
        /// <param name="errorStringAll">error description</param>
        /// <param name="nrMeasLines">number of measurement lines TMIB supports</param>
        /// <param name="nrLanes">configured number of lanes</param>
        /// <returns></returns>
        public bool CheckTriggerPointsForErrors(ref string errorStringAll, int nrMeasLines, int nrLanes)
        {
            bool result = true;
            // The report starts from the resource header. Each failing point appends its line,
            // lane and error text, separated by blank lines.
            errorStringAll = SmartFrameConfigurator.Properties.Resources.stringCheckError;
            for (int ml = 0; ml < TriggerPointSettings.Count && ml < nrMeasLines; ml++)
            {
                for (int l = 0; l < TriggerPointSettings[ml].Count && l< nrLanes; l++)
                {
                    string errorText = "";
                    // CheckForErrors returns true when it found errors and fills errorText.
                    if (TriggerPointSettings[ml][l].CheckForErrors(ref errorText))
                    {
                        result = false;
                        errorStringAll += SmartFrameConfigurator.Properties.Resources.stringMeasLine + ": " + ml.ToString() + " " + SmartFrameConfigurator.Properties.Resources.stringLane
                            + ": " + l.ToString() + " :\n" + errorText + "\n\n";
                    }
                }
            }

            if (!result)
            {
                // The collected text is reported once, and only if at least one point failed.
                ErrorManager.Error(errorStringAll);
            }

            return result;
        }
    }
}
