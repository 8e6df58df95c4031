/*
 * Settings for a view module that shows values taken from CAN messages. CANSingleValueSettings
 * keeps its data in the inherited settingsList dictionary. One constructor seeds defaults. The
 * other takes over an existing module's dictionary and moves older flat keys such as Identifier
 * and Offset into a single CANSingleValueFormSettings entry of a list. Each entry in that list
 * holds one display window's appearance, value, bar, audio and CAN extraction options, serializes
 * itself through ISerializable and raises change events for bound WinForms controls. The
 * collection editor shows these entries in a property grid with add and remove buttons hidden.
 */
using SmartFrame.App.Settings.Editor;
using SmartFrame.App.Settings.Module;
using SmartFrame.Basic;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace SmartFrame.App.Settings.Module.View
{
	/// <summary>
	/// Module settings whose per-window options live in CANSingleValueFormSettingsList; everything
	/// else sits in the shared settingsList dictionary.
	/// </summary>
	[Serializable]
	public class CANSingleValueSettings : ViewSettings
	{
		/// <summary>
		/// SetDLLInfo fills Name, ModuleRectColor and description first; then the module rectangle
		/// gets its default placement at (5,50) with size 120x100.
		/// </summary>
		public CANSingleValueSettings()
		{
			SetDLLInfo();
			settingsList["Location"] = new Point(5,50);
			settingsList["Size"] = new Size(120,100);
		}

		/// <summary>
		/// Adopts the dictionary of an existing ModuleSettings. Migration runs only when the legacy
		/// "Identifier" key exists and no list key is present yet, so a dictionary that was already
		/// converted is not converted again.
		/// </summary>
		public CANSingleValueSettings(ModuleSettings moduleSettings)
		{
			SetDLLInfo();
			base.SettingsList =  moduleSettings.SettingsList;
			if(settingsList.ContainsKey("Identifier")	&& !settingsList.ContainsKey("CANSingleValueFormSettingsList"))
			{
				// The getter supplies the list if it is missing; clearing it leaves the migrated
				// entry below as the only one.
				CANSingleValueFormSettingsList.Clear();
				CANSingleValueFormSettings settings = new CANSingleValueFormSettings();
				
				// If any read or cast fails, the empty catch stops copying at that point. Fields
				// already copied keep their values, the rest keep CANSingleValueFormSettings
				// defaults, and legacy keys after the failing one stay in settingsList.
				try
				{
					// Location, Size and Show are copied but not removed from settingsList, unlike
					// the CAN and style keys that follow.
					settings.Location = (Point)settingsList["Location"];
					settings.Size = (Size)settingsList["Size"];
					settings.Show = (bool)settingsList["Show"];

                    // Each legacy key is removed right after it is copied, so the dictionary does
                    // not hold the value in both places.
                    settings.MiniCANSpecSettings.Identifier = (string)settingsList["Identifier"];
				    settingsList.Remove  ("Identifier")	;

					settings.MiniCANSpecSettings.Offset  = (int)settingsList["Offset"]	;
					settingsList.Remove("Offset")	;

					settings.MiniCANSpecSettings.Resolution  = (float)settingsList["Resolution"];
					settingsList.Remove("Resolution");

					settings.MiniCANSpecSettings.CANChannelNr = (int)settingsList["CANChannelNr"];
					settingsList.Remove("CANChannelNr");

					// These are unboxing casts, so the stored object must be a boxed byte; a boxed
					// int under the same key would throw and end the copy here.
					settings.MiniCANSpecSettings.StartByte= (byte)settingsList["StartByte"];
					settingsList.Remove("StartByte");

					settings.MiniCANSpecSettings.EndByte  = (byte)settingsList["EndByte"];
					settingsList.Remove("EndByte");

					settings.MiniCANSpecSettings.StartBit= (byte)settingsList["StartBit"];
					settingsList.Remove("StartBit");

					settings.MiniCANSpecSettings.EndBit= (byte)settingsList["EndBit"];
					settingsList.Remove("EndBit");

					settings.Font = (Font)settingsList["Font"];
					settingsList.Remove("Font");

					settings.TextColor = (Color)settingsList["TextColor"];
					settingsList.Remove("TextColor");

					settings.BackgroundColor = (Color)settingsList["BackgroundColor"];
					settingsList.Remove("BackgroundColor");

					// The window title comes from the module's Name entry, and Show is read a
					// second time from the same key.
					settings.Title = (string)settingsList["Name"];
					settings.Show = (bool)settingsList["Show"];
					settings.IsChild = (bool)settingsList["IsChild"];



					// Format is read last and is removed in the finally block, so it leaves
					// settingsList even when an earlier step failed.
					settings.MiniCANSpecSettings.Format = (MiniCANSpecSettings.ValueFormat)settingsList["Format"];
				}
				catch
				{
				}
				finally
				{
					// Runs after success or failure alike, so the migration path always adds
					// exactly one entry, possibly only partly filled.
					CANSingleValueFormSettingsList.Add(settings);
					settingsList.Remove("Format");
				}
			}
		}

		/// <summary>
		/// Appends three interface descriptors in the order input, output, input to the list
		/// already stored under "InterfaceInfoList"; the cast requires that entry to exist as a
		/// List&lt;DataInterfaceInfo&gt;.
		/// </summary>
		protected override void SetInterfaceInfoList()
		{
			((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Input));
			((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Output));
			((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Input));
		}

		/// <summary>
		/// Base defaults are applied first, then the module-specific fallbacks below overwrite only
		/// missing or empty values.
		/// </summary>
		protected override void SetDLLInfo()
		{
			base.SetDLLInfo();
			// A null, empty or whitespace Name becomes the "${ModuleName}" placeholder text.
			if(string.IsNullOrWhiteSpace(settingsList["Name"] as string))
			{	settingsList["Name"] = ("${ModuleName}"); }
			// The unboxing cast requires a Color under this key; Color.Empty counts as unset and
			// gets LightSteelBlue.
			if((Color)settingsList["ModuleRectColor"]== Color.Empty)
			{	settingsList["ModuleRectColor"] = (Color.LightSteelBlue); }

			if((string)settingsList["Name"] == string.Empty)
			{ settingsList["Name"] = ("View_CANSingleValue"); }
			if((Color)settingsList["ModuleRectColor"]== Color.Empty)
			{
				settingsList["ModuleRectColor"] = (Color.LightSteelBlue); 
			}
			// Plain description text set on every call, whatever was stored before.
			this.description = "CANSingleValue can display values extracted from CAN Messages";
		}

		/// <summary>
		/// The property grid edits this list through CANSingleValueFormSettingsCollectionEditor;
		/// the list itself is stored in settingsList under its own name.
		/// </summary>
		[LocalizableCategory("CANSingleValueFormSettingsList", typeof(InterpretedCANDataChoiceSettings))]
		[LocalizableDisplayName("CANSingleValueFormSettingsList", typeof(InterpretedCANDataChoiceSettings))]
		[LocalizableDescription("CANSingleValueFormSettingsList", typeof(InterpretedCANDataChoiceSettings))]
		[Editor(typeof(CANSingleValueFormSettingsCollectionEditor), typeof(UITypeEditor))]
		public List<CANSingleValueFormSettings> CANSingleValueFormSettingsList 
		{ 
			get 
			{ 
				// CheckSettings is passed a fresh empty list as the default for this key before
				// the cast reads the stored object.
				this.CheckSettings("CANSingleValueFormSettingsList", new List<CANSingleValueFormSettings>());
				return ((List<CANSingleValueFormSettings>)settingsList["CANSingleValueFormSettingsList"]); 
			} 
			set 
			{ 
				// The same check runs before assigning, then the stored list is replaced by the
				// given value.
				this.CheckSettings("CANSingleValueFormSettingsList", new List<CANSingleValueFormSettings>());
				settingsList["CANSingleValueFormSettingsList"] = value; 
			} 
		}
	}

	#region CANSingleValueFormSettingsCollectionEditor

	/// <summary>
	/// Collection editor for CANSingleValueFormSettings that turns off adding and removing entries
	/// and labels each entry with its title and input source.
	/// </summary>
	public class CANSingleValueFormSettingsCollectionEditor : CustomCollectionEditor
	{
		public CANSingleValueFormSettingsCollectionEditor(Type type) : base(type)
		{}

		/// <summary>
		/// The designer form's controls are found by name inside its first child. If those names
		/// are absent, the buttons stay as they are and only the size below is applied.
		/// </summary>
		protected override CollectionEditor.CollectionForm CreateCollectionForm()
		{
			var form = base.CreateCollectionForm();

			if(form.Controls.Count > 0 && form.Controls[0].Controls.ContainsKey("addRemoveTableLayoutPanel"))
			{
				if(form.Controls[0].Controls["addRemoveTableLayoutPanel"].Controls.ContainsKey("addButton"))
					form.Controls[0].Controls["addRemoveTableLayoutPanel"].Controls["addButton"].Visible = false;

				if(form.Controls[0].Controls["addRemoveTableLayoutPanel"].Controls.ContainsKey("removeButton"))
					form.Controls[0].Controls["addRemoveTableLayoutPanel"].Controls["removeButton"].Visible = false;
			}
			
			// The dialog opens at a fixed 600x650 pixels.
			form.Size = new Size(600, 650);

			return form;
		}

		/// <summary>
		/// For example, Title "Speed" with InputSwitch CAN is listed as "Speed [CAN]". Any other
		/// object falls back to the base text.
		/// </summary>
		protected override string GetDisplayText(object value)
		{
			if(value is CANSingleValueFormSettings)
			{
				return ((CANSingleValueFormSettings)value).Title + " [" + ((CANSingleValueFormSettings)value).InputSwitch.ToString()  + "]";
			}

			return base.GetDisplayText(value);
		}
	}
	#endregion
	#region CANSingleValueFormSettings

	/// <summary>
	/// Options for one value window: CAN extraction via MiniCANSpecSettings, interpretation choice,
	/// colors, font, title, min/max and hex display, a horizontal bar, and tone output, all
	/// binary-serializable.
	/// </summary>
	[Serializable()]
	public class CANSingleValueFormSettings : SimpleFormSettings, ISerializable, INotifyPropertyChanged
	{
		private InputSwitches inputSwitch; 

		[TypeConverter(typeof(ResourceEnumConverter))]
		public enum InputSwitches {CAN, InterpretedCAN} 

		/// <summary>
		/// -1 is the default and is also kept when a stream predates the BitStateWindowIndex key.
		/// </summary>
		private int bitStateIndex = -1; 
		private bool checkConsistency = false;

		[TypeConverter(typeof(ResourceEnumConverter))]
		public enum HorizontalBarOptions {Off, UseEnteredRange, UseMinMaxRange}

		private bool showTitleInWindow = false;
		private bool showValueInHex = false;
		private bool showMinMax = false;
		private HorizontalBarOptions horizontalBarDrawing = HorizontalBarOptions.Off;
		private float rangeMin;
		private PlayAudioModes playAudioMode;
		[TypeConverter(typeof(ResourceEnumConverter))]
		public enum PlayAudioModes {Off, MonotonIfInRange, MonotonIfOutOFRange, DynamicUsingEnteredRange, DynamicUsingMinMaxRange}
		private InterpretedCANDataChoiceSettings interpretedCANDataChoiceSettings= new InterpretedCANDataChoiceSettings();
		private MiniCANSpecSettings miniCANSpecSettings = new MiniCANSpecSettings();
		private Font font = new Font("Tahoma", 20);
		private Color textColor = Color.Aquamarine;
		private Color backgroundOutOfRangeColor = Color.Red;
		private Color backgroundColor = Color.Black;
		private String title= "CANSingleValue";
		private bool show = true;	
		private bool isChild = true;
		private Color horizontalBarColor = Color.NavajoWhite;
		private float rangeMax = 1;
		private int midToneFrequency = 261;
		private int toneDuration = 40;
		private int toneFrequencySpan = 40;

		/// <summary>
		/// Overwrites the base Location and Size so a new window opens at (50,50) with size 200x87.
		/// </summary>
		public CANSingleValueFormSettings()
		{
			Location = new Point(50,50);
			Size = new Size(200,87);
		}

		/// <summary>
		/// Binds the window and its three labels to this object with formatting enabled. Among the
		/// bound properties, only Font has a setter that raises PropertyChanged.
		/// </summary>
		public void SetDataBindings(Form owner, Label lblValue, Label lblTitle, Label lblMinMax)
		{
			lblValue.DataBindings.Add("ForeColor", this, "TextColor", true);
			lblTitle.DataBindings.Add("ForeColor", this, "TextColor", true);
			lblTitle.DataBindings.Add("Text", this, "Title", true);
			lblMinMax.DataBindings.Add("ForeColor", this, "TextColor", true);
			lblValue.DataBindings.Add("Font", this, "Font", true);
			owner.DataBindings.Add("BackColor", this, "BackgroundColor", true);
			owner.DataBindings.Add("Text", this, "Title", true);
		}

		[LocalizableDisplayName("InputSwitch", typeof(CANSingleValueFormSettings))]
		[LocalizableDescription("InputSwitch", typeof(CANSingleValueFormSettings))]
		public InputSwitches InputSwitch { get { return inputSwitch; } set { inputSwitch = value; } }

		/// <summary>
		/// The property name differs from the field bitStateIndex; serialization uses the key
		/// "BitStateWindowIndex".
		/// </summary>
		[LocalizableDisplayName("BitStateWindowIndex", typeof(CANSingleValueFormSettings))]
		[LocalizableDescription("BitStateWindowIndex", typeof(CANSingleValueFormSettings))]
		public int BitStateWindowIndex { get { return bitStateIndex; } set { bitStateIndex = value; } }

		[LocalizableDisplayName("CheckConsistency", typeof(CANSingleValueFormSettings))]
		[LocalizableDescription("CheckConsistency", typeof(CANSingleValueFormSettings))]
		[TypeConverter(typeof(LocalizedBooleanYesNoConverter))]
		public bool CheckConsistency { get { return checkConsistency; } set { checkConsistency = value; } }

		[LocalizableCategory("DataInterpretation", typeof(InterpretedCANDataChoiceSettings))]
		[LocalizableDisplayName("InterpretedCANDataChoiceSettings", typeof(InterpretedCANDataChoiceSettings))]
		[LocalizableDescription("InterpretedCANDataChoiceSettings", typeof(InterpretedCANDataChoiceSettings))]
		public InterpretedCANDataChoiceSettings InterpretedCANDataChoiceSettings { get { return interpretedCANDataChoiceSettings; } set { interpretedCANDataChoiceSettings = value; } }

		[LocalizableCategory("DataInterpretation", typeof(InterpretedCANDataChoiceSettings))]
		[LocalizableDisplayName("MiniCANSpecSettings", typeof(InterpretedCANDataChoiceSettings))]
		[LocalizableDescription("MiniCANSpecSettings", typeof(InterpretedCANDataChoiceSettings))]
		public MiniCANSpecSettings MiniCANSpecSettings 
		{ 
			get { return miniCANSpecSettings; }
			// The replacement object is announced under "MiniCANSpecSettings", so listeners can
			// pick up the new extraction settings.
			set { 
				miniCANSpecSettings = value; 
				NotifyPropertyChanged("MiniCANSpecSettings"); 
			} 
		}

		[LocalizableCategory("WindowStyle", typeof(InterpretedCANDataChoiceSettings))]
		[LocalizableDisplayName("Font", typeof(InterpretedCANDataChoiceSettings))]
		[LocalizableDescription("Font", typeof(InterpretedCANDataChoiceSettings))]
		public Font Font 
		{ 
			get { return font; } 
			set { 
					font = value;
					NotifyPropertyChanged("Font"); 
				} 
		}

		[LocalizableCategory("WindowStyle", typeof(InterpretedCANDataChoiceSettings))]
		[LocalizableDisplayName("TextColor", typeof(InterpretedCANDataChoiceSettings))]
		[LocalizableDescription("TextColor", typeof(InterpretedCANDataChoiceSettings))]
		public Color TextColor { get { return textColor; } set { textColor = value; } }

		[LocalizableCategory("WindowStyle", typeof(InterpretedCANDataChoiceSettings))]
		[LocalizableDisplayName("BackgroundOutOfRangeColor", typeof(InterpretedCANDataChoiceSettings))]
		[LocalizableDescription("BackgroundOutOfRangeColor", typeof(InterpretedCANDataChoiceSettings))]
		public Color BackgroundOutOfRangeColor { get { return backgroundOutOfRangeColor; } set { backgroundOutOfRangeColor = value; } }


		[LocalizableCategory("WindowStyle", typeof(InterpretedCANDataChoiceSettings))]
		[LocalizableDisplayName("BackgroundColor", typeof(InterpretedCANDataChoiceSettings))]
		[LocalizableDescription("BackgroundColor", typeof(InterpretedCANDataChoiceSettings))]
		public Color BackgroundColor { get { return backgroundColor; } set { backgroundColor = value; } }

		[LocalizableCategory("WindowStyle", typeof(InterpretedCANDataChoiceSettings))]
		[LocalizableDisplayName("Title", typeof(InterpretedCANDataChoiceSettings))]
		[LocalizableDescription("Title", typeof(InterpretedCANDataChoiceSettings))]
		public String Title {get {return title;} set {title = value;}}

		[Browsable(false)]
		public bool Show {get {return show;} set {show = value;}}

		[Browsable(false)]
		public bool IsChild {get {return isChild;} set {isChild = value;}}

		[LocalizableCategory("WindowStyle", typeof(InterpretedCANDataChoiceSettings))]
		[LocalizableDisplayName("ShowTitleInWindow", typeof(InterpretedCANDataChoiceSettings))]
		[LocalizableDescription("ShowTitleInWindow", typeof(InterpretedCANDataChoiceSettings))]
		[TypeConverter(typeof(LocalizedBooleanYesNoConverter))]
		public bool ShowTitleInWindow {get {return showTitleInWindow;} set 
			{
				showTitleInWindow= value; 
				NotifyPropertyChanged("DisplayValue");
			}
		}
		
		[LocalizableCategory("ValueDisplay", typeof(InterpretedCANDataChoiceSettings))]
		[LocalizableDisplayName("ShowValueInHex", typeof(InterpretedCANDataChoiceSettings))]
		[LocalizableDescription("ShowValueInHex", typeof(InterpretedCANDataChoiceSettings))]
		[TypeConverter(typeof(LocalizedBooleanYesNoConverter))]
		public bool ShowValueInHex {get {return showValueInHex;} set 
			{
				showValueInHex= value; 
				NotifyPropertyChanged("DisplayValue");
			}
		}

		[LocalizableCategory("ValueDisplay", typeof(InterpretedCANDataChoiceSettings))]
		[LocalizableDisplayName("ShowMinMax", typeof(InterpretedCANDataChoiceSettings))]
		[LocalizableDescription("ShowMinMax", typeof(InterpretedCANDataChoiceSettings))]
		[TypeConverter(typeof(LocalizedBooleanYesNoConverter))]
		public bool ShowMinMax {get {return showMinMax;} set 
			{
				showMinMax= value; 
				NotifyPropertyChanged("DisplayValue");
			}
		}

		[LocalizableCategory("BarAndAudio", typeof(InterpretedCANDataChoiceSettings))]
		[LocalizableDisplayName("HorizontalBarDrawing", typeof(InterpretedCANDataChoiceSettings))]
		[LocalizableDescription("HorizontalBarDrawing", typeof(InterpretedCANDataChoiceSettings))]
		public HorizontalBarOptions HorizontalBarDrawing { get {return horizontalBarDrawing;} set 
			{ 
				horizontalBarDrawing = value;   
				NotifyPropertyChanged("DisplayValue");
				NotifyPropertyChanged("HorizontalBarDrawing");
			}}

		[LocalizableCategory("BarAndAudio", typeof(InterpretedCANDataChoiceSettings))]
		[LocalizableDisplayName("HorizontalBarColor", typeof(InterpretedCANDataChoiceSettings))]
		[LocalizableDescription("HorizontalBarColor", typeof(InterpretedCANDataChoiceSettings))]
		public Color HorizontalBarColor {get {return horizontalBarColor;} set {horizontalBarColor= value; NotifyPropertyChanged("HorizontalBarDrawing");}}


		/// <summary>
		/// With the defaults rangeMin 0 and rangeMax 1, the entered range is 0 to 1 until the user
		/// changes it.
		/// </summary>
		[LocalizableCategory("BarAndAudio", typeof(InterpretedCANDataChoiceSettings))]
		[LocalizableDisplayName("RangeMin", typeof(InterpretedCANDataChoiceSettings))]
		[LocalizableDescription("RangeMin", typeof(InterpretedCANDataChoiceSettings))]
		public float RangeMin {get {return rangeMin;} set {rangeMin = value;}}
		
		[LocalizableCategory("BarAndAudio", typeof(InterpretedCANDataChoiceSettings))]
		[LocalizableDisplayName("RangeMax", typeof(InterpretedCANDataChoiceSettings))]
		[LocalizableDescription("RangeMax", typeof(InterpretedCANDataChoiceSettings))]
		public float RangeMax {get {return rangeMax;} set {rangeMax = value;}}

		[LocalizableCategory("BarAndAudio", typeof(InterpretedCANDataChoiceSettings))]
		[LocalizableDisplayName("PlayAudioMode", typeof(InterpretedCANDataChoiceSettings))]
		[LocalizableDescription("PlayAudioMode", typeof(InterpretedCANDataChoiceSettings))]
		[Browsable(true)]
		public PlayAudioModes PlayAudioMode {get {return playAudioMode;} set {playAudioMode = value;}}
		
		[LocalizableCategory("BarAndAudio", typeof(InterpretedCANDataChoiceSettings))]
		[LocalizableDisplayName("ToneMidFrequency", typeof(InterpretedCANDataChoiceSettings))]
		[LocalizableDescription("ToneMidFrequency", typeof(InterpretedCANDataChoiceSettings))]
		[Browsable(true)]
		public int ToneMidFrequency {get {return midToneFrequency;} set {midToneFrequency = value;}}

		[LocalizableCategory("BarAndAudio", typeof(InterpretedCANDataChoiceSettings))]
		[LocalizableDisplayName("ToneDuration", typeof(InterpretedCANDataChoiceSettings))]
		[LocalizableDescription("ToneDuration", typeof(InterpretedCANDataChoiceSettings))]
		[Browsable(true)]
		public int ToneDuration {get {return toneDuration;} set {toneDuration = value;}}

		[LocalizableCategory("BarAndAudio", typeof(InterpretedCANDataChoiceSettings))]
		[LocalizableDisplayName("ToneFrequencySpan", typeof(InterpretedCANDataChoiceSettings))]
		[LocalizableDescription("ToneFrequencySpan", typeof(InterpretedCANDataChoiceSettings))]
		[Browsable(true)]
		public int ToneFrequencySpan {get {return toneFrequencySpan;} set {toneFrequencySpan = value;}}

		/// <summary>
		/// Writes base data first, then every field under fixed keys that the deserialization
		/// constructor reads back. ToneMidFrequency is stored as "MidToneFrequency". If any
		/// AddValue throws, the empty catch skips every later key.
		/// </summary>
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			try 
			{
				base.GetObjectData(info,context);
			
				info.AddValue("MiniCANSpecSettings", miniCANSpecSettings, miniCANSpecSettings.GetType());

				info.AddValue("Font", font, font.GetType());
				info.AddValue("TextColor", textColor, textColor.GetType());
				info.AddValue("BackgroundColor", backgroundColor, backgroundColor.GetType());
				info.AddValue("Title", title);
				info.AddValue("Show", show);
				info.AddValue("IsChild", isChild);
				info.AddValue("InputSwitch", inputSwitch, inputSwitch.GetType());
				info.AddValue("InterpretedCANDataChoiceSettings", interpretedCANDataChoiceSettings, interpretedCANDataChoiceSettings.GetType());
				info.AddValue("ShowTitleInWindow", showTitleInWindow);
				info.AddValue("ShowValueInHex", showValueInHex);
				info.AddValue("ShowMinMax", showMinMax);
				info.AddValue("HorizontalBarDrawing", horizontalBarDrawing, horizontalBarDrawing.GetType());
				info.AddValue("HorizontalBarColor", horizontalBarColor, horizontalBarColor.GetType());
				info.AddValue("RangeMax", rangeMax);
				info.AddValue("RangeMin", rangeMin);
			
				info.AddValue("PlayAudioMode", playAudioMode, playAudioMode.GetType());
				info.AddValue("MidToneFrequency", midToneFrequency);
				info.AddValue("ToneFrequencySpan", toneFrequencySpan);
				info.AddValue("ToneDuration", toneDuration);
			
				// The last three keys are written after all others; the reading side detects them
				// by counting members rather than by name.
				info.AddValue("BitStateWindowIndex", bitStateIndex);
			
				info.AddValue("CheckConsistency", checkConsistency);
			
				info.AddValue("BackgroundOutOfRangeColor", backgroundOutOfRangeColor, backgroundOutOfRangeColor.GetType());
			}
			catch
			{}
		}

		/// <summary>
		/// Field initializers run before this body, so each GetValue call can use the current
		/// field's type, and any value not reached after a failure keeps its initial default.
		/// </summary>
		public CANSingleValueFormSettings(SerializationInfo info, StreamingContext context):base(info,context)
		{
			try 
			{
			
				font = (Font)info.GetValue("Font", font.GetType());
				textColor = (Color)info.GetValue("TextColor", textColor.GetType());
				backgroundColor = (Color)info.GetValue("BackgroundColor", textColor.GetType());
				title = info.GetString("Title");
				show = info.GetBoolean("Show");
				isChild = info.GetBoolean("IsChild");
				inputSwitch = (InputSwitches)info.GetValue("InputSwitch", inputSwitch.GetType());
				miniCANSpecSettings = (MiniCANSpecSettings)info.GetValue("MiniCANSpecSettings", miniCANSpecSettings.GetType());
				interpretedCANDataChoiceSettings = (InterpretedCANDataChoiceSettings)info.GetValue("InterpretedCANDataChoiceSettings", interpretedCANDataChoiceSettings.GetType());
				showTitleInWindow = info.GetBoolean("ShowTitleInWindow");
				showValueInHex = info.GetBoolean("ShowValueInHex");
				showMinMax = info.GetBoolean("ShowMinMax");
				horizontalBarDrawing = (HorizontalBarOptions)info.GetValue("HorizontalBarDrawing", horizontalBarDrawing.GetType());
				horizontalBarColor = (Color)info.GetValue("HorizontalBarColor", horizontalBarColor.GetType());
				rangeMax = info.GetSingle("RangeMax");
				rangeMin = info.GetSingle("RangeMin");
				playAudioMode = (PlayAudioModes)info.GetValue("PlayAudioMode", playAudioMode.GetType());
				midToneFrequency = info.GetInt32("MidToneFrequency");
				toneFrequencySpan = info.GetInt32("ToneFrequencySpan");
				toneDuration = info.GetInt32("ToneDuration");
			
				// Older streams without the last three keys have fewer members, so these checks
				// leave bitStateIndex at -1, checkConsistency false and the out-of-range color
				// red. Each threshold is one above the previous, matching the order the keys are
				// appended in GetObjectData.
				if(info.MemberCount > 24)
					bitStateIndex = info.GetInt32("BitStateWindowIndex");
				if(info.MemberCount > 25)
					checkConsistency = info.GetBoolean("CheckConsistency");
				if(info.MemberCount > 26)
					backgroundOutOfRangeColor = (Color)info.GetValue("BackgroundOutOfRangeColor", backgroundOutOfRangeColor.GetType());

			}
			catch{}
		}


		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Raises PropertyChanged only when at least one handler is attached; with none, the change
		/// is silently ignored.
		/// </summary>
		private void NotifyPropertyChanged(String p)
		{
			if(PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(p));
			}
		}
	}
	#endregion
}
