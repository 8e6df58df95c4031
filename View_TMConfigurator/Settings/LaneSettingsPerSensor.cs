/*
 * Holds per-sensor lane layout settings in BaseSettingsSerializable storage. These are the general
 * X position, width and length with their enable flags, a default Y position, distance string
 * drawing options, lane sticking and bending switches, and the list of Lane objects. Every setter
 * compares against the current value and, on a change, marks all lanes for redraw through
 * ForceLanesRedraw before storing. Old-format streams are read field by field in the serialization
 * constructor, GetObjectData writes the same names, and SetDefaultValues installs two lanes.
 * ListEx is a Collection<T> that raises an event when items are inserted, removed or cleared.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using SmartFrame.App.Settings;
using SmartFrame.App.Manager;

namespace SmartFrame.Modules.View.TMConfigurator.Settings
{
    /// <summary>
    /// Collection&lt;T&gt; routes Add and Insert through InsertItem, Remove and RemoveAt through
    /// RemoveItem, and Clear through ClearItems, so each of these raises CountChangeEvent.
    /// Replacing an item through the indexer goes through SetItem, which is not overridden and
    /// raises nothing.
    /// </summary>
    public class ListEx<T> : Collection<T>
    {
        public event EventHandler CountChangeEvent;

        protected override void InsertItem(Int32 index, T item)
        {
            base.InsertItem(index, item);
            CountChange();
        }

        protected override void RemoveItem(Int32 index)
        {
            base.RemoveItem(index);
            CountChange();
        }

        /// <summary>
        /// Fires even when the collection was already empty.
        /// </summary>
        protected override void ClearItems()
        {
            base.ClearItems();
            CountChange();
        }


        /// <summary>
        /// Subscribers run synchronously after the base change has completed, so they see the new
        /// Count.
        /// </summary>
        private void CountChange()
        {
            if (CountChangeEvent != null)
                CountChangeEvent(this, EventArgs.Empty);
        }

    }

    [Serializable]
    public class LaneSettingsPerSensor : BaseSettingsSerializable, ISpecificDefaultSettings
    {

        public Boolean GeneralXPosActive
        {
            get { return GetValue<Boolean>(true); }
            // ForceLanesRedraw runs before SetValue and only when the value differs; every
            // property below uses the same pattern.
            set
            {
                if (GeneralXPosActive != value) ForceLanesRedraw();
                SetValue(value);
            }
        }

        public Single GeneralXPos
        {
            get { return GetValue<Single>(20); }
            set
            {
                if (GeneralXPos != value) ForceLanesRedraw();
                SetValue(value);
            }
        }

        public Boolean GeneralWidthActive
        {
            get { return GetValue<Boolean>(true); }
            set
            {
                if (GeneralWidthActive != value) ForceLanesRedraw();
                SetValue(value);
            }
        }

        public Single GeneralWidth
        {
            get { return GetValue<Single>(4f); }
            set
            {
                if (GeneralWidth != value) ForceLanesRedraw();
                SetValue(value);
            }
        }

        public Boolean GeneralLengthActive
        {
            get { return GetValue<Boolean>(true); }
            set
            {
                if (GeneralLengthActive != value) ForceLanesRedraw();
                SetValue(value);
            }
        }

        public Single GeneralLength
        {
            get { return GetValue<Single>(220f); }
            set
            {
                if (GeneralLength != value) ForceLanesRedraw();
                SetValue(value);
            }
        }

        public Single DefaultYPos
        {
            // Unlike the other general values, this one is not set in the constructor, so new
            // instances rely on the getter default of 0.
            get { return GetValue<Single>(0); }
            set
            {
                if (DefaultYPos != value) ForceLanesRedraw();
                SetValue(value);
            }
        }

        public Boolean DistanceStringDrawingActive
        {
            get { return GetValue<bool>(true); }
            set
            {
                if (DistanceStringDrawingActive != value) ForceLanesRedraw();
                SetValue(value);
            }
        }

        public Single DistanceStringDrawingSpace
        {
            get { return GetValue<Single>(25.0f); }
            set
            {
                if (DistanceStringDrawingSpace != value) ForceLanesRedraw();
                SetValue(value);
            }
        }

        public Boolean StickLanesTogether
        {
            get { return GetValue<Boolean>(true); }
            set
            {
                if (StickLanesTogether != value) ForceLanesRedraw();
                SetValue(value);
            }
        }

        public Boolean LaneBending
        {
            get { return GetValue<Boolean>(false); }
            set
            {
                if (LaneBending != value) ForceLanesRedraw();
                SetValue(value);
            }
        }

        [System.ComponentModel.Browsable(false)]
        public List<Lane> LaneList
        {
            // The lambda supplies a new empty list as the default value.
            get { return @get("LaneList", new Func<List<Lane>>(() => { return new List<Lane>(); })); }
            set
            {
                // The != compares list references, so any different instance triggers a redraw.
                // Because ForceLanesRedraw runs before @set, it marks the lanes of the list being
                // replaced.
                if (LaneList != value) ForceLanesRedraw();
                @set("LaneList", value);
            }
        }

        public LaneSettingsPerSensor()
            : base()
        {
            // Stores the same values the getters fall back on. Each setter here only touches
            // ForceLanesRedraw on whatever LaneList currently holds.
            this.GeneralXPosActive = true;
            this.GeneralXPos = 20f;

            this.GeneralWidthActive = true;
            this.GeneralWidth = 4f;

            this.GeneralLengthActive = true;
            this.GeneralLength = 220;

            this.DistanceStringDrawingActive = true;
            this.DistanceStringDrawingSpace = 25f;

            this.StickLanesTogether = true;
            this.LaneBending = false;
        }

        #region old deserialisation
        public LaneSettingsPerSensor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

            try
            {
                if (isOldPersistence)
                {
                    #region old field loading
                    // LaneList is loaded first, so any setter below whose value differs from its
                    // default marks the loaded lanes for redraw.
                    this.LaneList = get(info, "LaneList", () => { return new List<Lane>(); });
                    this.GeneralXPosActive = info.GetBoolean("GeneralXPosActive");
                    this.GeneralXPos = info.GetSingle("GeneralXPos");
                    this.GeneralWidthActive = info.GetBoolean("GeneralWidthActive");
                    this.GeneralWidth = info.GetSingle("GeneralWidth");
                    this.GeneralLengthActive = info.GetBoolean("GeneralLengthActive");
                    this.GeneralLength = info.GetSingle("GeneralLength");
                    this.DefaultYPos = info.GetSingle("DefaultYPos");

                    // Read through get with fallback values false and 25f. A missing
                    // DistanceStringDrawingActive therefore loads as false, unlike the true that
                    // new instances get.
                    this.DistanceStringDrawingActive = get<bool>(info, "DistanceStringDrawingActive", false);
                    this.DistanceStringDrawingSpace = get(info, "DistanceStringDrawingSpace", 25f);

                    // Member counts above 10 and 11 are taken to mean StickLanesTogether and
                    // LaneBending were written. Otherwise, because this constructor does not call
                    // the default one, the getter defaults of true and false apply.
                    if (info.MemberCount > 10)
                        this.StickLanesTogether = info.GetBoolean("StickLanesTogether");
                    if (info.MemberCount > 11)
                        this.LaneBending = info.GetBoolean("LaneBending");
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Errors are reported at Info and swallowed, so a partly read stream still yields
                // an object.
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Info, false);
            }

        }
        #endregion

        /// <summary>
        /// Writes all twelve entries under the same names the old-format constructor reads, with
        /// the lane list tagged with its runtime type.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("LaneList", LaneList, LaneList.GetType());
            info.AddValue("GeneralXPos", GeneralXPos);
            info.AddValue("GeneralXPosActive", GeneralXPosActive);
            info.AddValue("GeneralWidth", GeneralWidth);
            info.AddValue("GeneralWidthActive", GeneralWidthActive);
            info.AddValue("GeneralLength", GeneralLength);
            info.AddValue("GeneralLengthActive", GeneralLengthActive);
            info.AddValue("DefaultYPos", DefaultYPos);
            info.AddValue("DistanceStringDrawingSpace", DistanceStringDrawingSpace);
            info.AddValue("DistanceStringDrawingActive", DistanceStringDrawingActive);
            info.AddValue("StickLanesTogether", StickLanesTogether);
            info.AddValue("LaneBending", LaneBending);
        }

        /// <summary>
        /// Clears the list the getter returns in place, then adds two lanes at X 20 with width 4
        /// and length 220, one at Y 4 and one at Y 0. Clear and Add act on that instance directly,
        /// so the LaneList setter and its redraw call are not involved; new lanes already start
        /// with NeedsRedraw true.
        /// </summary>
        public void SetDefaultValues()
        {
            this.LaneList.Clear();
            LaneList.Add(new Lane(20, 4, 4, 220));
            LaneList.Add(new Lane(20, 0, 4, 220));
        }
        public void ForceLanesRedraw()
        {
            // Null lanes are skipped, and this method only raises flags, never clears them.
            if (this.LaneList == null) return;

            foreach (var item in this.LaneList)
            {
                if (item != null)
                    item.NeedsRedraw = true;
            }
        }
    }
}
