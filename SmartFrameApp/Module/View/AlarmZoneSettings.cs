/*
 * Holds the settings of one alarm zone (polygon coordinates, name, activation hours, drawing
 * options and alarm analysis flags) and shows them in a property grid through localized
 * attributes. Text set through ActiveHoursString is parsed by ParseActiveHours into a list of
 * from/to times of day, and CheckIfAlarmZoneIsActiveNow tests the clock against that list.
 * DisplayText joins the name, the raw hours text and an active or inactive label for drawing. Five
 * setters raise a static PropertyValueChanged event that every zone shares. Persistence goes
 * through ISerializable, whose string keys GetObjectData and the deserialization constructor must
 * keep in step; the file also holds a property-grid editor that picks a file name with an
 * OpenFileDialog.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Drawing.Design;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows.Forms;
using SmartFrame.App.Settings.Module.App;
using SmartFrame.App.Settings.Editor;
using SmartFrame.App.Manager;
using SmartFrame.Basic;
using SmartFrame.App.Properties;
using System.Linq;

namespace SmartFrame.App.Module.View
{
	/// <summary>
	/// The formatter needs the attribute, and implementing ISerializable routes writing through
	/// GetObjectData and reading through the (SerializationInfo, StreamingContext) constructor
	/// instead of automatic field copying.
	/// </summary>
	[Serializable]
    public class AlarmZoneSettings:ISerializable
    {
        /// <summary>
        /// Der Name dieser Alarmzone in Texform
        /// </summary>
        private string zoneName = "";
        /// <summary>
        /// Der Alarmzeit
        /// </summary>
        [Browsable(false)]
        public double AlarmTime;
        /// <summary>
        /// Not serialized, so a loaded zone starts in ActiveNoAlarm, the enum's first value;
        /// DisplayText reads it to pick the active or inactive label.
        /// </summary>
        [Browsable(false)]
        public AlarmZoneStates State;
        /// <summary>
        /// Aktivierungsinformationen der Warnzone
        /// </summary>
        private string activeHoursString = "";

        // Painting Panal
        private Point alarmZoneNameDrawingPosition = new Point(-1, -1);
        /// <summary>
        /// Not serialized, so this is also the color of every deserialized zone until something
        /// sets it.
        /// </summary>
        private Color alarmZoneColor = Color.Chocolate;
        private Font alarmZoneNameFont = new Font("Verdana", 12);
        private bool showAlarmZoneNames;
        /// <summary>
        /// When true, DisplayText appends the raw activeHoursString directly after the name.
        /// </summary>
        private bool showActiveTime;


        /// <summary>
        /// Enthaellt alle aktiven Zeitspannen. 
        /// Key:Von; Value:Bis
        /// </summary>
        private List<KeyValuePair<TimeSpan, TimeSpan>> activeTimeSpans = new List<KeyValuePair<TimeSpan, TimeSpan>>();
        /// <summary>
        /// All of these flags are persisted except activateByAlarmByte, which is false again after
        /// loading.
        /// </summary>
        private bool activateExtendedAlarmAnalysis;
        private bool activateSecondAlarmTime;
        private bool oneAlarmPerTrack;
        private bool activateAlarmByte;
        private bool activateByAlarmByte;
        #region GMS Settings
        /// <summary>
        /// Der Zustand eines Fahrzeuges in der GMS
        /// </summary>
        private bool activationStateGMS = true;
        /// <summary>
        /// Liste aller Bumper, die zu der Warnung geführt haben
        /// </summary>
        private List<int> alarmRaisedBumperList = new List<int>();
        #endregion

        /// <summary>
        /// Static, so one handler list serves every AlarmZoneSettings instance and handlers must
        /// tell zones apart by the sender; only the Coordinates, DependsOnTime, ZoneName,
        /// ActiveHoursString and ActivateAlarmByte setters raise it.
        /// </summary>
        public static event PropertyChangedEventHandler PropertyValueChanged;
        private void NotifyPropertyChanged(String info)
        {
            // With no subscribers the null-conditional call is skipped, so setters work without
            // any listener attached.
            PropertyValueChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }
        #region Common
        [Editor(typeof(CoordinatesCollectionEditor), typeof(UITypeEditor))]
        [LocalizableCategory("Common", typeof(AlarmZoneSettings))]
        [LocalizableDescription("AzCoordinates", typeof(AlarmZoneSettings))]
        [LocalizableDisplayName("Coordinates", typeof(AlarmZoneSettings))]
        [Browsable(true)]
        public List<PointF> Coordinates
        {
            get { return coordinates; }
            set
            {
                coordinates = value;
                // Only replacing the whole list raises the event; adding or removing points in the
                // returned list notifies nobody.
                NotifyPropertyChanged("Coordinates");
            }
        }
        List<PointF> coordinates = new List<PointF>();
       

        /// <summary>
        /// Gibt an ob die Aktivierung der Alarmzone von der Uhrzeit abhängt.
        /// </summary>
        [TypeConverter(typeof(LocalizedBooleanYesNoConverter))]
        [LocalizableCategory("Activation", typeof(AlarmZoneSettings))]
        [LocalizableDescription("DependsOnTime", typeof(AlarmZoneSettings))]
        [LocalizableDisplayName("DependsOnTime", typeof(AlarmZoneSettings))]
        [Browsable(true)]
        public bool DependsOnTime
        {
            get { return dependsOnTime; }
            set
            {
                // DisplayText adds its second, active or inactive, line only while this is true.
                dependsOnTime = value;
                NotifyPropertyChanged("DependsOnTime");
            }
        }
        private bool dependsOnTime;

        //End: Common-Section ------------------------
        #endregion

        /// <summary>
        /// Gibt den Name der Zone in Text- oder Zahl-Form. Kodiert als string
        /// </summary>
        [LocalizableCategory("Common", typeof(AlarmZoneSettings))]
        [LocalizableDescription("ZoneName", typeof(AlarmZoneSettings))]
        [LocalizableDisplayName("ZoneName", typeof(AlarmZoneSettings))]
        [Browsable(true)]
        public string ZoneName
        {
            get { return zoneName; }
            set
            {
                zoneName = value;
                NotifyPropertyChanged("ZoneName");
            }
        }

	    /// <summary>
	    /// Gibt den Aktivierungszeitraum der Alarmzone in Textform zurück.
	    /// </summary>
        [LocalizableCategory("Activation", typeof(AlarmZoneSettings))]
        [LocalizableDescription("ActiveHoursString", typeof(AlarmZoneSettings))]
        [LocalizableDisplayName("ActiveHoursString", typeof(AlarmZoneSettings))]
        [Browsable(true)]
        public string ActiveHoursString
        {
            get { return activeHoursString; }
            set
            {
                // The raw text is kept whether or not parsing succeeds; on failure only a message
                // box is shown, and activeTimeSpans holds whatever ParseActiveHours left behind.
                activeHoursString = value;

                // Parsing rebuilds activeTimeSpans from scratch, and the event below fires in both
                // outcomes.
                if (ParseActiveHours(value))
                {
                    activeHoursString = value;
                }
                else
                    MessageBox.Show(Resources.error_ParsingActiveTime);

                NotifyPropertyChanged("ActiveHoursString");
            }
        }

        #region Paint
        /// <summary>
        /// Gibt an ob Alarmzonen-Name bei Aktiv-Zustand gezeigt wird.
        /// </summary>
        [TypeConverter(typeof(LocalizedBooleanYesNoConverter))]
        [LocalizableCategory("AlarmZoneRendering", typeof(AlarmZoneSettings))]
        [LocalizableDescription("ShowAlarmZoneNames", typeof(AlarmZoneSettings))]
        [LocalizableDisplayName("ShowAlarmZoneNames", typeof(AlarmZoneSettings))]
        [Browsable(true)]
        public bool ShowAlarmZoneNames
        {
            // Unlike the Common properties, the drawing options raise no PropertyValueChanged
            // event.
            get { return showAlarmZoneNames; }
            set
            {
                showAlarmZoneNames = value;
            }
        }
        
       
       /// <summary>
       /// Gibt die Position von Alarmzonen-Name bei Aktiv-Zustand zurück.
       /// </summary>
       [LocalizableCategory("AlarmZoneRendering", typeof(AlarmZoneSettings))]
        [LocalizableDescription("AlarmZoneNameDrawingPosition", typeof(AlarmZoneSettings))]
        [LocalizableDisplayName("AlarmZoneNameDrawingPosition", typeof(AlarmZoneSettings))]
        [Browsable(true)]
        public Point AlarmZoneNameDrawingPosition
        {
            get { return alarmZoneNameDrawingPosition; }
            set
            {
                alarmZoneNameDrawingPosition = value;
            }
        }

        [Browsable(false)]
		public string DisplayText
		{
			get
			{
				// Built on every read, for example name "Z1", ShowActiveTime on, hours "16",
				// DependsOnTime on and State InActiveAlarm gives "Z116", a line break and the
				// inactive label.
				var alarmZoneDisplayedText = this.zoneName;
                if (showActiveTime)
					alarmZoneDisplayedText += this.activeHoursString;
				if (DependsOnTime) 
				{
					// Only the two InActive states count as inactive; ActiveNoAlarm, ActiveAlarm,
					// PreAlarm and BlockedArea all get the active label.
					if ((this.State == AlarmZoneStates.InActiveNoAlarm) || (this.State == AlarmZoneStates.InActiveAlarm))
						alarmZoneDisplayedText += "\n" + Resources.string_InActiveAlarmZone;
					else
						alarmZoneDisplayedText += "\n" + Resources.string_ActiveAlarmZone;
				}
				return alarmZoneDisplayedText;
			}
		}
        
       
      /// <summary>
      /// Gibt an ob Aktivierungsinformationen in Alarmzonen-Zone Tracks gezeigt wird.
      /// </summary>
      [TypeConverter(typeof(LocalizedBooleanYesNoConverter))]
        [LocalizableCategory("AlarmZoneRendering", typeof(AlarmZoneSettings))]
        [LocalizableDescription("ShowActiveTime", typeof(AlarmZoneSettings))]
        [LocalizableDisplayName("ShowActiveTime", typeof(AlarmZoneSettings))]
      
        [Browsable(true)]
        public bool ShowActiveTime
        {
            get
            {
                return showActiveTime;
            }

            set
            {
                showActiveTime = value;
            }
        }

        [Browsable(false)]
        public Color AlarmZoneColor
        {
            get
            {
                return alarmZoneColor;
            }

            set
            {
                alarmZoneColor = value;
            }
        }


        /// <summary>
        /// Neither set by this class nor serialized, so it starts false for every new or loaded
        /// zone.
        /// </summary>
        [Browsable(false)]
        public bool IsActive { get; set; }

        /// <summary>
        /// Gibt die Schrift bei Alarmzurückgab
        /// </summary>
        [LocalizableCategory("AlarmZoneRendering", typeof(AlarmZoneSettings))]
        [LocalizableDescription("AlarmZoneNameFont", typeof(AlarmZoneSettings))]
        [LocalizableDisplayName("AlarmZoneNameFont", typeof(AlarmZoneSettings))]
        public Font AlarmZoneNameFont
        {
            get { return alarmZoneNameFont; }
            set
            {
                alarmZoneNameFont = value;
            }
        }
        #endregion
        /// <summary>
        /// Parst die Zeitspannen getrennt mit Semikolon (;) und setzt diese in der Listen-Form 'activeTimeSpans'.
        /// Format einer Zeitspanne:
        /// "[20:26-06:26];16;[10-14];07"
        ///   => Parst in {<20:26, 23:59>, <00:00, 06:26>, <16:00, 16:59>, <10:00, 14:59>, <7:00, 7:59>}
        /// </summary>
        public bool ParseActiveHours(string hours)
        {
            // Any exception, for example the one from calling Split on a null argument, ends
            // parsing with false through the catch below.
            try
            {
                // An empty string clears the list and counts as success, leaving the zone with no
                // active periods.
                if (hours == "" || hours == String.Empty)
                {
                    this.activeTimeSpans.Clear();
                    return true;
                }

                char[] splitCharacters = new char[] { ';' };

                string[] timeSpanStrings = hours.Split(splitCharacters);
                // The list is cleared only after Split succeeds, so a null argument keeps the old
                // entries; a later false return leaves only the entries parsed before the bad
                // item.
                this.activeTimeSpans.Clear();

                foreach (string item in timeSpanStrings)
                {
                    KeyValuePair<TimeSpan, TimeSpan> timeSpan;

                    // A range needs an opening bracket, a closing bracket and a dash; an item with
                    // only some of these three markers falls to the final else and is rejected.
                    if (item.StartsWith("[") && item.EndsWith("]") && item.Contains("-"))
                    {
                        // For "[20:26-06:26]" the dash is at index 6, so fromText is "20:26"
                        // (start 1, length 5) and toText starts at 7 with length 13 - 6 - 2 = 5,
                        // giving "06:26" with both brackets dropped.
                        string fromText = item.Substring(1, item.IndexOf('-') - 1);
                        string toText = item.Substring(item.IndexOf('-') + 1, item.Length - item.IndexOf('-') - 2);

                        string[] perSplit = fromText.Split(new char[] { ':' });
                        int fromHour = HelperMethods.Instance.ParseToInt(perSplit[0]);
                        // Missing minutes default to 0 for the start and 59 for the end, so
                        // "[10-14]" reads as 10:00 to 14:59.
                        int fromMinute = 0;
                        
                        if (perSplit.Length > 1)
                            fromMinute = HelperMethods.Instance.ParseToInt(perSplit[1]);

                        perSplit = toText.Split(new char[] { ':' });
                        int toHour = HelperMethods.Instance.ParseToInt(perSplit[0]);
                        int toMinute = 59;
                        if (perSplit.Length > 1)
                            toMinute = HelperMethods.Instance.ParseToInt(perSplit[1]);

                        // TimeSpan itself would accept 25 hours as one day and one hour, so this
                        // check is what keeps every period inside one day.
                        if (fromHour < 0 || fromHour > 23 || fromMinute < 0 || fromMinute > 59 ||
                            toHour < 0 || toHour > 23 || toMinute < 0 || toMinute > 59)
                            return false;
                        TimeSpan fromTimeSpan = new TimeSpan(fromHour, fromMinute, 0);
                        // End times get 59 seconds so the whole last minute counts, for example
                        // 14:59 becomes 14:59:59.
                        TimeSpan toTimeSpan = new TimeSpan(toHour, toMinute, 59);
                        // A start hour after the end hour wraps past midnight and is split in two:
                        // "[20:26-06:26]" gives 20:26:00 to 23:59:59 here and 00:00:00 to 06:26:59
                        // as timeSpan2, which is added first.
                        if (fromHour > toHour)
                        {
                            timeSpan = new KeyValuePair<TimeSpan, TimeSpan>(fromTimeSpan, new TimeSpan(23, 59, 59));
                            KeyValuePair<TimeSpan, TimeSpan> timeSpan2 = new KeyValuePair<TimeSpan, TimeSpan>(new TimeSpan(0, 0, 0), toTimeSpan);
                            if (!this.activeTimeSpans.Contains(timeSpan2))
                            {
                                this.activeTimeSpans.Add(timeSpan2);
                            }
                        }
                        else
                        {
                            // The same hour with a later start minute is not treated as overnight;
                            // the bounds are swapped instead, so "[10:40-10:20]" builds 10:40:00
                            // and 10:20:59 and stores 10:20:59 to 10:40:00.
                            if (fromHour == toHour && fromMinute > toMinute)
                            {
                                TimeSpan timecopy;
                                timecopy = toTimeSpan;
                                toTimeSpan = fromTimeSpan;
                                fromTimeSpan = timecopy;
                            }

                            timeSpan = new KeyValuePair<TimeSpan, TimeSpan>(fromTimeSpan, toTimeSpan);
                        }
                    }
                    else if (!item.StartsWith("[") && !item.EndsWith("]") && !item.Contains("-"))
                    {
                        // A bare hour such as "16" covers 16:00:00 to 16:59:00; unlike bracketed
                        // ends, its end has 0 seconds.
                        int hoursInt = HelperMethods.Instance.ParseToInt(item);

                        if (hoursInt < 0 || hoursInt > 23)
                            return false;

                        timeSpan = new KeyValuePair<TimeSpan, TimeSpan>(new TimeSpan(hoursInt, 0, 0), new TimeSpan(hoursInt, 59, 0));
                    }
                    else
                        return false;

                    // KeyValuePair equality compares both key and value, so "16;16" stores the
                    // period only once.
                    if (!this.activeTimeSpans.Contains(timeSpan))
                    {
                        this.activeTimeSpans.Add(timeSpan);
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Prüft ob aktuelle Zeitraum in der Zeitspanne einer der activeTimeSpans liegt
        /// und gibt das Ergebnis als bool-Wert zurück.
        /// </summary>
        public bool CheckIfAlarmZoneIsActiveNow()
        {
            // Uses the local time of day with strict comparisons, so the exact start and end count
            // as inactive, and with "16" a time of 16:59:30 is already outside; an empty list
            // always gives false, and DependsOnTime and State are not read here.
            TimeSpan currentTime = System.DateTime.Now.TimeOfDay;

            foreach (KeyValuePair<TimeSpan, TimeSpan> timeSpan in this.activeTimeSpans)
            {
                TimeSpan start = timeSpan.Key;
                TimeSpan end = timeSpan.Value;

                if ((currentTime > start) && (currentTime < end))
                    return true;
            }
            return false;
        }

        #region ISerializable Members

        [TypeConverter(typeof(LocalizedBooleanYesNoConverter))]
        [LocalizableCategory("Alarmzone", typeof(AlarmZoneSettings))]
        [LocalizableDescription("ActivationStateGMS", typeof(AlarmZoneSettings))]
        [LocalizableDisplayName("ActivationStateGMS", typeof(AlarmZoneSettings))]
        [Browsable(false)]
        public bool ActivationStateGMS
        {
            // Not serialized, so it is true again after loading.
            get { return activationStateGMS; }
            set { activationStateGMS = value; }
        }

        /// <summary>
        /// Only the reference is exposed: the list cannot be replaced but its contents can be
        /// changed through it; it is not serialized and is empty after loading.
        /// </summary>
        [Browsable(false)]
        public List<int> AlarmRaisedBumperList { get { return alarmRaisedBumperList; } }

        #region ISerializable
        /// <summary>
        /// Keeps every field initializer default.
        /// </summary>
        public AlarmZoneSettings()
        {
        }

        /// <summary>
        /// Erzeuge eine neue Alarmzone
        /// </summary>
        /// <param name="name">Die Bezeichnung der Alarmzone</param>
        /// <param name="color">Die Farbe zur Darstellung</param>
        /// <param name="thickness">Die Lienienstärke zur Darstellung</param>
        /// <param name="coords">Die Koordinaten der Alarmzone</param>
        public AlarmZoneSettings(string name,Color color,int thickness,List<PointF> coords)
        {
            // Sets fields and properties that raise no event, so constructing a zone notifies
            // nobody; the coordinate list is stored by reference and stays shared with the caller.
            zoneName = name;
            this.AlarmZoneColor = color;
            this.Thickness = thickness;
            this.coordinates = coords;
        }

        /// <summary>
        /// Constructor für Deserialisation
        /// </summary>
        public AlarmZoneSettings(SerializationInfo info, StreamingContext context)
        {
            // The first missing or mistyped key throws into the empty catch, so that value and
            // every later one keep their defaults; data without "ShowActiveTime" also loses the
            // position, alarm byte, track settings and logicJoin.
            try
            {
                this.dependsOnTime = info.GetBoolean("DependsOnTime");
                this.zoneName = info.GetString("ZoneName");
                // GetType() works on these fields because field initializers run before this
                // constructor body.
                this.coordinates = (List<PointF>)info.GetValue("Coordinates", this.coordinates.GetType());
                this.activeHoursString = info.GetString("ActiveHours");
                // Parses directly rather than through the ActiveHoursString setter, so loading
                // shows no message box and raises no event, and a parse failure is ignored.
                ParseActiveHours(this.activeHoursString);
                this.AlarmZoneNameFont = (Font)info.GetValue("AlarmZoneNameFont", this.alarmZoneNameFont.GetType());
                #region Paint
                this.showAlarmZoneNames = info.GetBoolean("ShowAlarmZoneNames");
                this.showActiveTime = info.GetBoolean("ShowActiveTime");
                this.alarmZoneNameDrawingPosition = (Point)info.GetValue("AlarmZoneNameDrawingPosition", this.alarmZoneNameDrawingPosition.GetType());
                this.activateAlarmByte = info.GetBoolean("ActivateAlarmZoneByte");
                this.activateExtendedAlarmAnalysis = info.GetBoolean("ActivateExtendedAlarmAnalysis");
                this.AlarmLiveTime = info.GetUInt32("AlarmLiveTime");
                this.activateSecondAlarmTime = info.GetBoolean("ActivateSecondAlarmTime");
                this.oneAlarmPerTrack = info.GetBoolean("OneAlarmPerTrack");
                this.logicJoin = info.GetString("logicJoin");
                #endregion
            }
            catch
            { }
        }

        /// <summary>
        /// Serialisiere
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Every key must match the one read in the deserialization constructor, and some
            // differ from the property names, such as "ActiveHours" and "ActivateAlarmZoneByte";
            // only the raw hours text is stored, and the periods are rebuilt by parsing on load.
            info.AddValue("DependsOnTime", dependsOnTime);
            info.AddValue("ZoneName", this.zoneName);
            info.AddValue("Coordinates", this.coordinates, this.coordinates.GetType());
            info.AddValue("ActiveHours", this.activeHoursString);
            info.AddValue("AlarmZoneNameFont", this.alarmZoneNameFont, this.alarmZoneNameFont.GetType());
            #region Paint
            info.AddValue("ShowAlarmZoneNames", showAlarmZoneNames);
            info.AddValue("ShowActiveTime", showActiveTime);
            info.AddValue("AlarmZoneNameDrawingPosition", alarmZoneNameDrawingPosition, alarmZoneNameDrawingPosition.GetType());
            info.AddValue("ActivateAlarmZoneByte", this.activateAlarmByte);
            info.AddValue("ActivateExtendedAlarmAnalysis", this.activateExtendedAlarmAnalysis);
            info.AddValue("AlarmLiveTime", this.AlarmLiveTime);
            info.AddValue("ActivateSecondAlarmTime", this.activateSecondAlarmTime);
            info.AddValue("OneAlarmPerTrack", this.oneAlarmPerTrack);
            info.AddValue("logicJoin", this.logicJoin);
            #endregion
        }
        #endregion
        #region V3_ALARM_USER_STORY_1898

        [TypeConverter(typeof(LocalizedBooleanYesNoConverter))]
        [LocalizableCategory("AlarmZoneTrackSettings", typeof(AlarmZoneSettings))]
        [LocalizableDescription("ActivateExtendedAlarmAnalysis", typeof(AlarmZoneSettings))]
        [LocalizableDisplayName("ActivateExtendedAlarmAnalysis", typeof(AlarmZoneSettings))]
        [SFPropertyAccessControl(NotAllowedUserLevels = new[] { SFUserLevel.VW3_Controller, SFUserLevel.VW3_SDL, SFUserLevel.VW3_ServiceTech })]
        [Browsable(true)]
        public bool ActivateExtendedAlarmAnalysis
        {
            get { return activateExtendedAlarmAnalysis; }
            set { activateExtendedAlarmAnalysis = value; }
        }

        [TypeConverter(typeof(LocalizedBooleanYesNoConverter))]
        [LocalizableCategory("AlarmZoneTrackSettings", typeof(AlarmZoneSettings))]
        [LocalizableDescription("ActivateSecondAlarmTime", typeof(AlarmZoneSettings))]
        [LocalizableDisplayName("ActivateSecondAlarmTime", typeof(AlarmZoneSettings))]
        [SFPropertyAccessControl(NotAllowedUserLevels = new[] { SFUserLevel.VW3_Controller, SFUserLevel.VW3_SDL, SFUserLevel.VW3_ServiceTech })]
        [Browsable(true)]
        public bool ActivateSecondAlarmTime
        {
            get { return activateSecondAlarmTime; }
            set { activateSecondAlarmTime = value; }
        }

        /// <summary>
        /// Defaults to 10 and is persisted as a uint under "AlarmLiveTime".
        /// </summary>
        uint alarmLiveTime = 10;
        [LocalizableCategory("AlarmZoneTrackSettings", typeof(AlarmZoneSettings))]
        [LocalizableDescription("AlarmLiveTime", typeof(AlarmZoneSettings))]
        [LocalizableDisplayName("AlarmLiveTime", typeof(AlarmZoneSettings))]
        [SFPropertyAccessControl(NotAllowedUserLevels = new[] { SFUserLevel.VW3_Controller, SFUserLevel.VW3_SDL, SFUserLevel.VW3_ServiceTech })]
        [Browsable(true)]
        public uint AlarmLiveTime
        {
            get { return alarmLiveTime; }
            set { alarmLiveTime = value; }
        }

        [TypeConverter(typeof(LocalizedBooleanYesNoConverter))]
        [LocalizableCategory("AlarmZoneTrackSettings", typeof(AlarmZoneSettings))]
        [LocalizableDescription("OneAlarmPerTrack", typeof(AlarmZoneSettings))]
        [LocalizableDisplayName("OneAlarmPerTrack", typeof(AlarmZoneSettings))]
        [SFPropertyAccessControl(NotAllowedUserLevels = new[] { SFUserLevel.VW3_Controller, SFUserLevel.VW3_SDL, SFUserLevel.VW3_ServiceTech })]
        [Browsable(true)]
        public bool OneAlarmPerTrack
        {
            get { return oneAlarmPerTrack; }
            set { oneAlarmPerTrack = value; }
        }

        [TypeConverter(typeof(LocalizedBooleanYesNoConverter))]
        [LocalizableCategory("AlarmZoneByteSettings", typeof(AlarmZoneSettings))]
        [LocalizableDescription("ActivateAlarmByte", typeof(AlarmZoneSettings))]
        [LocalizableDisplayName("ActivateAlarmByte", typeof(AlarmZoneSettings))]
        [SFPropertyAccessControl(NotAllowedUserLevels = new[] { SFUserLevel.VW3_Controller, SFUserLevel.VW3_SDL, SFUserLevel.VW3_ServiceTech })]
        [Browsable(true)]
        public bool ActivateAlarmByte {
            get
            {
                return activateAlarmByte;
            }

            set
            {
                activateAlarmByte = value;
                // The event carries the name "AlarmByte", not the property name, so listeners must
                // compare against that string.
                NotifyPropertyChanged("AlarmByte");
            }
        }
     

        string logicJoin = string.Empty;
        /// <summary>
        /// Logisches Verknüfen
        /// </summary>
        [LocalizableCategory("AlarmZoneByteSettings", typeof(AlarmZoneSettings))]
        [LocalizableDescription("logicJoin", typeof(AlarmZoneSettings))]
        [LocalizableDisplayName("logicJoin", typeof(AlarmZoneSettings))]
        [SFPropertyAccessControl(NotAllowedUserLevels = new[] { SFUserLevel.VW3_Controller, SFUserLevel.VW3_SDL, SFUserLevel.VW3_ServiceTech })]
        [Browsable(true)]
        public string LogicJoin
        {
            get { return logicJoin; }
            set
            {
                logicJoin = value;
            }
        }

        [Browsable(false)]
        public bool ActivateByAlarmByte
        {
            get
            {
                return activateByAlarmByte;
            }

            set
            {
                activateByAlarmByte = value;
            }
        }

        /// <summary>
        /// Only the reference is exposed, and the list is not serialized, so a loaded zone starts
        /// with an empty one.
        /// </summary>
        List<cTrackList> alarmTrackList = new List<cTrackList>();
        [Browsable(false)]
        public List<cTrackList> AlarmTrackList
        {
            get { return alarmTrackList; }
        }        
        #endregion
        #endregion
        /// <summary>
        /// Set by the four-argument constructor but not serialized, so a loaded zone is back to 1.
        /// </summary>
        public int Thickness = 1;
        /// <summary>
        /// The member order matters because an unset State, as after loading, is the first member,
        /// ActiveNoAlarm.
        /// </summary>
        public enum AlarmZoneStates
        {
            ActiveNoAlarm,
            ActiveAlarm,
            InActiveAlarm,
            InActiveNoAlarm,
            // States the target view draws: a warning before the alarm, an area that
            // blocks the radar.
            PreAlarm,
            BlockedArea,
        }
    }
    /// <summary>
    /// Gibt die Oberfläche zum Öffnen von Bilddateien
    /// </summary>
    public class FilteredImageFileNameEditor : UITypeEditor
    {
        /// <summary>
        /// A single dialog is created with the editor and reused for every edit.
        /// </summary>
        OpenFileDialog ofd = new OpenFileDialog();

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // Modal makes the property grid show a button whose click calls EditValue.
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // value.ToString() needs a non-null value, and the current path preselects the file
            // name.
            ofd.FileName = value.ToString();
            ofd.Filter = Resources.Image_File;

            if (ofd.ShowDialog() == DialogResult.OK)
            {
                return ofd.FileName;
            }

            // On cancel the base editor hands back the value unchanged, so the property keeps its
            // old path.
            return base.EditValue(context, provider, value);

        }
    }
}
