/*
 * Holds a trigger point's settings and the bit packing behind its combined vehicle-class and
 * trigger-app parameter, plus an equality comparer. Most scalar settings go through the base
 * GetValue/SetValue with lambda defaults, while the speed, time and range offsets live as scaled
 * integers in BackValueList keyed by the BackValue enum. VehicleClassesToUse and
 * PredefinedTriggerApp are the live form of the PARAM_CLASSES_TRIGGER entry: SetBackValue decodes
 * an incoming integer into them, and GetBackValue re-encodes them before returning, so reading
 * that entry through GetBackValue reflects the current list and app. TriggerPointSettingsComparer
 * compares and hashes these back values plus SpeedDir.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Xml.Serialization;

using SmartFrame.Basic;
using SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay;

namespace SmartFrame.Modules.View.TMConfigurator.Settings
{
    /// <summary>
    /// this class can be used as field of another class (e.g. TargetManagementSettings) - use a 
    /// "List of TriggerPointSettings" ("List" needed for "Collection Editor")
    /// </summary>
    public partial class TriggerPointSettings
    {
        /// <summary>
        /// Output-mode labels come from the resources; AllTriggerSameRelay is also the default of
        /// TriggerSetting, so that setting holds one of these strings itself.
        /// </summary>
        public static string AllTriggerSameRelay = SmartFrameConfigurator.Properties.Resources.str_TPSOutputMode_AllTriggerSameRelay;
        public static string FromStartRelay = SmartFrameConfigurator.Properties.Resources.str_TPSOutputMode_FromStartRelay;
        public static string FromStartRelayNotAssignedOnly = SmartFrameConfigurator.Properties.Resources.str_TPSOutputMode_FromStartRelayNotAssignedOnly;

        #region values, which can not be visible in the propertyGrid and are not numbered

        [Browsable(false)]
        public bool EnableTone
        {
            get { return GetValue<bool>(() => false); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public int ToneFrequency
        {
            get { return GetValue<int>(() => 200); }
            set { SetValue(value); }
        }

        /// <summary>
        /// A plain auto-property outside the GetValue store; it starts true and is set to true
        /// again by AssignedToRelay and by real changes to the range offsets.
        /// </summary>
        public bool NeedsRedraw { get; set; } = true;

        #endregion

        #region values, which can not be visible in the propertyGrid and are numbered

        public const string PropertyPredefinedTriggerApp = "PredefinedTriggerApps";
        /// <summary>
        /// Stored under this fixed key; XmlIgnore keeps it out of XML because the app is persisted
        /// in bits 8-15 of the PARAM_CLASSES_TRIGGER back value instead.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public PredefinedTriggerApps PredefinedTriggerApp
        {
            get { return GetValue<PredefinedTriggerApps>(() => PredefinedTriggerApps.PresenceDetection, PropertyPredefinedTriggerApp); }
            set { SetValue(value, PropertyPredefinedTriggerApp); }
        }
        /// <summary>
        /// -1 means not assigned to any relay, and CheckForErrors reports nothing in that case.
        /// Every set marks NeedsRedraw, even when the value is unchanged.
        /// </summary>
        [Browsable(false)]
        public int AssignedToRelay
        {
            get { return GetValue<int>(() => -1); }
            set { SetValue(value); NeedsRedraw = true; }
        }
        [Browsable(false)]
        public int SpeedDir
        {
            get { return GetValue<int>(() => 0); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public string TriggerSetting
        {
            get { return GetValue(() => AllTriggerSameRelay); }
            set { SetValue(value); }
        }

        #endregion

        #region values, which can be visible in the propertyGrid

        #region in speed domain

        // internally used as float, but saved as int
        private const float speedOffsetScale = 0.10f;
        /// <summary>
        /// Speed offsets are kept as integers in BackValueList and converted with speedOffsetScale
        /// on each get and set.
        /// </summary>
        [Browsable(false)]
        public float SpeedMin
        {
            get { return GetFloatFromInt((int)BackValue.PARAM_SPEED_OFFSET_MIN, speedOffsetScale); }
            // The old value is read before saving and the new one is re-read through the getter,
            // so the notification fires only when the stored value differs beyond
            // CalcUtil.IsEqual.
            set { var tmpOld = SpeedMin; SaveFloatAsInt(value, speedOffsetScale, (int)BackValue.PARAM_SPEED_OFFSET_MIN); if (!CalcUtil.IsEqual(tmpOld, SpeedMin)) NotifyPropertyChanged(nameof(SpeedMin)); }
        }

        [Browsable(false)]
        public float SpeedMax
        {
            get { return GetFloatFromInt((int)BackValue.PARAM_SPEED_OFFSET_MAX, speedOffsetScale); }
            set { var tmpOld = SpeedMax; SaveFloatAsInt(value, speedOffsetScale, (int)BackValue.PARAM_SPEED_OFFSET_MAX); if (!CalcUtil.IsEqual(tmpOld, SpeedMax)) NotifyPropertyChanged(nameof(SpeedMax)); }
        }

        #endregion

        #region in time domain

        /// <summary>
        /// Same scaled-integer pattern as the speed offsets, for the time offset pair.
        /// </summary>
        private const float timeOffsetScale = 0.10f;
        [Browsable(false)]
        public float TimeOffsetMin
        {
            get { return GetFloatFromInt((int)BackValue.PARAM_TIME_OFFSET_MIN, timeOffsetScale); }
            set { var tmpOld = TimeOffsetMin; SaveFloatAsInt(value, timeOffsetScale, (int)BackValue.PARAM_TIME_OFFSET_MIN); if (!CalcUtil.IsEqual(tmpOld, TimeOffsetMin)) NotifyPropertyChanged(nameof(TimeOffsetMin)); }
        }

        [Browsable(false)]
        public float TimeOffsetMax
        {
            get { return GetFloatFromInt((int)BackValue.PARAM_TIME_OFFSET_MAX, timeOffsetScale); }
            set { var tmpOld = TimeOffsetMax; SaveFloatAsInt(value, timeOffsetScale, (int)BackValue.PARAM_TIME_OFFSET_MAX); if (!CalcUtil.IsEqual(tmpOld, TimeOffsetMax)) NotifyPropertyChanged(nameof(TimeOffsetMax)); }
        }

        #endregion

        #region in distance domain

        [Browsable(false)]
        public bool RangeOffsetUsesMZSOffsets
        {
            get { return GetValue<bool>(() => false); }
            set { SetValue(value); }
        }

        private const float rangeOffsetScale = 0.10f;
        [Browsable(false)]
        public float RangeOffsetMin
        {
            get { return GetFloatFromInt((int)BackValue.PARAM_RANGE_OFFSET_MIN, rangeOffsetScale); }
            // Besides notifying, a real change to a range bound also marks NeedsRedraw.
            set { var tmpOld = RangeOffsetMin; SaveFloatAsInt(value, rangeOffsetScale, (int)BackValue.PARAM_RANGE_OFFSET_MIN); if (!CalcUtil.IsEqual(tmpOld, RangeOffsetMin)) { NotifyPropertyChanged(nameof(RangeOffsetMin)); NeedsRedraw = true; } }
        }

        [Browsable(false)]
        public float RangeOffsetMax
        {
            get { return GetFloatFromInt((int)BackValue.PARAM_RANGE_OFFSET_MAX, rangeOffsetScale); }
            set { var tmpOld = RangeOffsetMax; SaveFloatAsInt(value, rangeOffsetScale, (int)BackValue.PARAM_RANGE_OFFSET_MAX); if (!CalcUtil.IsEqual(tmpOld, RangeOffsetMax)) { NotifyPropertyChanged(nameof(RangeOffsetMax)); NeedsRedraw = true; } }
        }
        #endregion in distance domain

        #region in time domain
        /// <summary>
        /// Queue and wrong-direction thresholds are plain GetValue floats, not back values, so they
        /// are not part of the packed parameters and not compared by TriggerPointSettingsComparer.
        /// </summary>
        [Browsable(false)]
        public float QueueMaxSpeed
        {
            get { return GetValue<float>(() => 1.5f); }
            set { SetValue(value); }
        }
        [Browsable(false)]
        public float QueueMinLength
        {
            get { return GetValue<float>(() => 30); }
            set { SetValue(value); }
        }
        #endregion in time domain

        #region in wrong direction domain
        [Browsable(false)]
        public float WDMinMileage
        {
            get { return GetValue<float>(() => 10); }
            set { SetValue(value); }
        }
        [Browsable(false)]
        public float WDMaxHeadingDifference
        {
            get { return GetValue<float>(() => 90); }
            set { SetValue(value); }
        }
        #endregion in wrong direction domain

        #region backing storage of vehicle classes and trigger app, stored on backMap[5] as follows:
        //                  bit 0-7:   lower vehicle classes
        //                  bit 8-15:  trigger app
        //                  bit 16-23: upper vehicle classes

        #region

        private const int maskLowerClasses = 0x000000FF;    // more than 8 bits are not possible, because the modbus client can only read int-values <65536
        private const int maskUpperClasses = 0x00FF0000;    // more than 8 bits are not possible, because the modbus client can only read int-values <65536
        private const int maskAppPersistance = 0x0000FF00;  // more than 8 bits are not possible, because the modbus client can only read int-values <65536

        #endregion

        /// <summary>
        /// Limits the app number to 8 bits after it is shifted down; it equals maskLowerClasses.
        /// </summary>
        private static int maskAppUsage
        {
            get
            {
                return maskLowerClasses;    // more than 8 bits are not possible, because the modbus client can only read int-values <65536
            }
        }
        /// <summary>
        /// Packed class bits, 0x00FF00FF: the two class bytes on either side of the app byte.
        /// </summary>
        private static int maskClassesPersistance
        {
            get
            {
                return (maskUpperClasses | maskLowerClasses);

            }
        }
        /// <summary>
        /// Unpacked class bits, 0x0000FFFF: the upper class byte moved down next to the lower one.
        /// </summary>
        private static int maskClassesUsage
        {
            get
            {
                return (maskLowerClasses | (maskUpperClasses >> 8));
            }
        }

        /// <summary>
        /// Shifts the enum value into the app byte; bits above the lowest eight are dropped.
        /// Example: app value 3 gives 0x0300.
        /// </summary>
        public static int GetBitsApp(PredefinedTriggerApps app)
        {
            return (Convert.ToInt32(app) << 8) & maskAppPersistance;
        }

        public static PredefinedTriggerApps GetApp(int bits)
        {
            return (PredefinedTriggerApps)GetAppAsInt(bits);
        }

        /// <summary>
        /// Reads bits 8-15 back as a number; any value above 7 is replaced by PresenceDetection.
        /// Example: 0x030305 gives 3, while 0x0A00 gives the PresenceDetection value.
        /// </summary>
        public static int GetAppAsInt(int bits)
        {
            //8-15
            int ret = (bits & maskAppPersistance) >> 8;
            ret = ret & maskAppUsage;

            //check for application Range
            if (ret > 7)
            {
                // to save a potentially wrong version, the default of presence detection is used
                return Convert.ToInt32(PredefinedTriggerApps.PresenceDetection);
            }

            return ret;
        }

        /// <summary>
        /// Spreads the 16 unpacked class bits around the app byte: bits 0-7 stay, bits 8-15 move to
        /// 16-23, and input bits 16-23 or above 23 are dropped. Example: 0x0305 becomes 0x030005.
        /// </summary>
        public static int GetPersistanceBitsClasses(int bits)
        {
            // & binds tighter than |, so the persistence mask applies only to the shifted upper
            // byte.
            return maskClassesPersistance & ((bits & ~maskClassesPersistance) << 8) | (bits & maskLowerClasses);
        }


        /// <summary>
        /// Inverse of GetPersistanceBitsClasses: bits 16-23 move down to 8-15, bits 0-7 stay and
        /// the app byte is ignored. Example: 0x030305 gives 0x0305.
        /// </summary>
        public static int GetClassesBits(int persistanceBits)
        {
            return maskClassesUsage & ((persistanceBits & maskUpperClasses) >> 8) | (persistanceBits & maskLowerClasses);
        }


        /// <summary>
        /// The list is persisted only through the packed back value, from which it is rebuilt.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public List<VehicleClasses> VehicleClassesToUse
        {
            get { return GetValue<List<VehicleClasses>>(() => new List<VehicleClasses>()); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Holds the unpacked 16-bit class mask last decoded by BitsToVehicleClassList;
        /// GetObjectClassAndTriggerAppBits builds from the list and does not read it.
        /// </summary>
        public int VehicleClassesBits
        {
            get { return GetValue(() => 0); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Builds the packed PARAM_CLASSES_TRIGGER value from the live list and app. Example:
        /// classes 0, 2 and 8 with app 3 give mask 0x0105, packed 0x010005, plus 0x0300, so
        /// 0x010305.
        /// </summary>
        public int GetObjectClassAndTriggerAppBits()
        {
            int objClassesBits = 0;

            foreach (VehicleClasses vehClass in Enum.GetValues(typeof(VehicleClasses)))
            {
                if (!VehicleClassesToUse.Contains(vehClass))
                    continue;

                // Each enum value is used as a bit position; only bits 0-15 of the result survive
                // the packing below.
                objClassesBits = objClassesBits | (1 << Convert.ToInt32(vehClass));
            }

            return GetPersistanceBitsClasses(objClassesBits) | GetBitsApp(PredefinedTriggerApp);
        }

        /// <summary>
        /// After the base stores the value, a PARAM_CLASSES_TRIGGER write is decoded into the class
        /// list and trigger app, so setting the integer updates the live properties.
        /// </summary>
        public override void SetBackValue(int parNr, int returnValue)
        {
            base.SetBackValue(parNr, returnValue);

            // backValue from Paramter "Persistance vehicle classes" and "TriggerApp"
            if (parNr == (int)BackValue.PARAM_CLASSES_TRIGGER)
            {
                BitsToVehicleClassListAndTriggerApp(BackValueList[parNr]);
            }
        }

        /// <summary>
        /// For PARAM_CLASSES_TRIGGER the stored integer is rebuilt from the list and app before
        /// returning, so direct edits to VehicleClassesToUse or PredefinedTriggerApp show up here
        /// without a SetBackValue.
        /// </summary>
        public override int GetBackValue(int parNr)
        {
            // backValue from Paramter "Persistance vehicle classes" and "TriggerApp"
            if (parNr == (int)BackValue.PARAM_CLASSES_TRIGGER)
            {
                // Calls the base setter directly; this class's override would decode the value
                // back into the list and app it was just built from.
                base.SetBackValue(parNr, GetObjectClassAndTriggerAppBits());
                return BackValueList[parNr];
            }
            return base.GetBackValue(parNr);
        }

        /// <summary>
        /// Rebuilds VehicleClassesToUse from a packed value; the app byte is not used here.
        /// </summary>
        public void BitsToVehicleClassList(int bits)
        {
            // The comparison with the current packed classes has to run before the list is cleared
            // below, or it would always compare against an empty list; only a real change raises
            // the notification.
            bool notifyPropChange = false;
            // recognize if bits have changed -> we have to regenerate our menu
            if (((GetObjectClassAndTriggerAppBits() & (maskClassesPersistance)) != (bits & (maskClassesPersistance))))
                notifyPropChange = true;


            VehicleClassesToUse.Clear();

            // convert the persisted bits into class bits
            bits = GetClassesBits(bits);

            // Stores the unpacked form, e.g. 0x010005 becomes 0x0105, the bits for classes 0, 2
            // and 8.
            VehicleClassesBits = bits;
            foreach (VehicleClasses vehClass in Enum.GetValues(typeof(VehicleClasses)))
            {
                if ((VehicleClassesToUse.Contains(vehClass)))
                    continue;

                // >> binds tighter than &, so this tests bit number vehClass of the unpacked mask.
                int classBit = bits >> Convert.ToInt32(vehClass) & 1;

                if (classBit == 1)
                {
                    VehicleClassesToUse.Add(vehClass);
                }
            }

            if (notifyPropChange)
                NotifyPropertyChanged(nameof(VehicleClassesToUse));
        }

        /// <summary>
        /// Decodes both halves of a packed value, classes first and then the app byte; SetBackValue
        /// and the copy constructor use it.
        /// </summary>
        public void BitsToVehicleClassListAndTriggerApp(int bits)
        {
            BitsToVehicleClassList(bits);

            int appBits = bits & maskAppPersistance;

            PredefinedTriggerApp = GetApp(appBits);
        }
        #endregion

        #endregion

        #region trigger app property shortcuts
        /// <summary>
        /// Raw value 0 as well as Custom_ETA counts as custom.
        /// </summary>
        public static bool isCustomApp(PredefinedTriggerApps app)
        {
            return ((Int32)app == 0 || app == PredefinedTriggerApps.Custom_ETA);
        }
        // speed app has TI in unused fields
        public static bool isCustomOrSpeedApp(PredefinedTriggerApps app)
        {
            return (app == PredefinedTriggerApps.SpeedTrigger || isCustomApp(app));
        }
        // ETA app has SME in unused fields
        public static bool isCustomOrETAApp(PredefinedTriggerApps app)
        {
            return (app == PredefinedTriggerApps.ETA || isCustomApp(app));
        }
        // unknown apps have no limited range
        public static bool isLimitedRangeApp(PredefinedTriggerApps app)
        {
            return (app == PredefinedTriggerApps.ETA || app == PredefinedTriggerApps.SpeedTrigger);
        }
        /// <summary>
        /// True for ETA, SpeedTrigger, raw value 0 and Custom_ETA.
        /// </summary>
        public static bool isUSRestrictedApp(PredefinedTriggerApps app)
        {
            return isLimitedRangeApp(app) || isCustomApp(app);
        }
        /// <summary>
        /// Instance shortcuts apply the static checks to the current PredefinedTriggerApp.
        /// </summary>
        public bool isCustom { get { return isCustomApp(PredefinedTriggerApp); } }
        public bool isCustomOrSpeed { get { return isCustomOrSpeedApp(PredefinedTriggerApp); } }
        public bool isCustomOrETA { get { return isCustomOrETAApp(PredefinedTriggerApp); } }
        public bool isLimitedRange { get { return isLimitedRangeApp(PredefinedTriggerApp); } }
        public bool isUSRestricted { get { return isUSRestrictedApp(PredefinedTriggerApp); } }
        #endregion trigger app property shortcuts
    }

    /// <summary>
    /// Two trigger points are equal when their packed classes-and-app value, the six offset
    /// integers and SpeedDir match; relay, tone, queue, wrong-direction and other GetValue settings
    /// are not compared.
    /// </summary>
    public class TriggerPointSettingsComparer : IEqualityComparer<TriggerPointSettings>
    {
        public bool Equals(TriggerPointSettings x, TriggerPointSettings y)
        {
            if (Object.ReferenceEquals(x, y))
                return true;

            if (x is null || y is null)
                return false;

            // GetBackValue on PARAM_CLASSES_TRIGGER rebuilds and stores the packed value on both
            // objects, so comparing also writes that entry.
            return
                x.GetBackValue((int)TriggerPointSettings.BackValue.PARAM_CLASSES_TRIGGER) == y.GetBackValue((int)TriggerPointSettings.BackValue.PARAM_CLASSES_TRIGGER) &&
                x.GetBackValue((int)TriggerPointSettings.BackValue.PARAM_SPEED_OFFSET_MIN) == y.GetBackValue((int)TriggerPointSettings.BackValue.PARAM_SPEED_OFFSET_MIN) &&
                x.GetBackValue((int)TriggerPointSettings.BackValue.PARAM_SPEED_OFFSET_MAX) == y.GetBackValue((int)TriggerPointSettings.BackValue.PARAM_SPEED_OFFSET_MAX) &&
                x.GetBackValue((int)TriggerPointSettings.BackValue.PARAM_TIME_OFFSET_MIN) == y.GetBackValue((int)TriggerPointSettings.BackValue.PARAM_TIME_OFFSET_MIN) &&
                x.GetBackValue((int)TriggerPointSettings.BackValue.PARAM_TIME_OFFSET_MAX) == y.GetBackValue((int)TriggerPointSettings.BackValue.PARAM_TIME_OFFSET_MAX) &&
                x.GetBackValue((int)TriggerPointSettings.BackValue.PARAM_RANGE_OFFSET_MIN) == y.GetBackValue((int)TriggerPointSettings.BackValue.PARAM_RANGE_OFFSET_MIN) &&
                x.GetBackValue((int)TriggerPointSettings.BackValue.PARAM_RANGE_OFFSET_MAX) == y.GetBackValue((int)TriggerPointSettings.BackValue.PARAM_RANGE_OFFSET_MAX) &&
                x.SpeedDir == y.SpeedDir;
        }

        /// <summary>
        /// XORs the same eight values that Equals compares, so equal objects hash alike; reading
        /// the classes value rewrites its stored entry just as in Equals.
        /// </summary>
        public int GetHashCode(TriggerPointSettings obj)
        {
            return
                obj.GetBackValue((int)TriggerPointSettings.BackValue.PARAM_CLASSES_TRIGGER) ^
                obj.GetBackValue((int)TriggerPointSettings.BackValue.PARAM_SPEED_OFFSET_MIN) ^
                obj.GetBackValue((int)TriggerPointSettings.BackValue.PARAM_SPEED_OFFSET_MAX) ^
                obj.GetBackValue((int)TriggerPointSettings.BackValue.PARAM_TIME_OFFSET_MIN) ^
                obj.GetBackValue((int)TriggerPointSettings.BackValue.PARAM_TIME_OFFSET_MAX) ^
                obj.GetBackValue((int)TriggerPointSettings.BackValue.PARAM_RANGE_OFFSET_MIN) ^
                obj.GetBackValue((int)TriggerPointSettings.BackValue.PARAM_RANGE_OFFSET_MAX) ^
                obj.SpeedDir;
        }
    }
}
