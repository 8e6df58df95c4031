/*
 * Holds per-sensor drawing options for targets, number labels, beams and tails. Each property's
 * getter asks GetValue for the value stored under the property's name, passing a default or a
 * factory, and each setter passes the value to SetValue. Attributes set how a property shows in a
 * property grid: localized category, name and description, a yes/no converter for flags, Browsable
 * to hide it, and lists of user levels or app types. GetObjectData writes named entries after the
 * base data. The serialization constructor reads those entries back only when isOldPersistence is
 * set.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Runtime.Serialization;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module.App;
using SmartFrame.Basic;
using SmartFrame.Modules.View.TargetDraw.Properties;

namespace SmartFrame.App.Settings.Module.View
{
	[Serializable]
	public class SensorDrawingSettings : BaseSettingsSerializable
	{
		/// <summary>
		/// Same text as the "Target" category literal that the target-related attributes below
		/// spell out.
		/// </summary>
		private const string TargetCategory = "Target";

		/// <summary>
		/// Same text as the "SensorBeam" category literal used by the beam properties below.
		/// </summary>
		private const string SensorBeamCategory = "SensorBeam";

		/// <summary>
		/// Hidden from the grid, but written and read by name in both serialization paths.
		/// </summary>
		[Browsable(false)]
		public string SensorName
		{
			get
			{
				// The default name comes from the module's resource strings, not from a literal.
				return GetValue(Resources.def_SensorName, "SensorName");
			}
			set
			{
				SetValue(value);
			}
		}

		[LocalizableCategory("VelocityVector", typeof(SensorDrawingSettings))]
		[LocalizableDescription(typeof(SensorDrawingSettings), "ShowVelocityVector")]
		[LocalizableDisplayName(typeof(SensorDrawingSettings), "ShowVelocityVector")]
		[TypeConverter(typeof(LocalizedBooleanYesNoConverter))]
		[Browsable(true)]
		public bool ShowVelocityVector
		{
			get
			{
				// Every flag in this class reads the same way: a bool default passed to GetValue
				// with the property name as key, and a yes/no converter for display.
				return GetValue(defaultValue: false, "ShowVelocityVector");
			}
			set
			{
				SetValue(value);
			}
		}

		/// <summary>
		/// This and the other NumberDrawingSettings properties pass a factory rather than an
		/// instance, so a new object is built only when the getter needs a default. Serialization
		/// calls GetType() on the getter's result, so the getter must not return null.
		/// </summary>
		[LocalizableCategory("ObjectNumberSettings", typeof(SensorDrawingSettings))]
		[LocalizableDescription(typeof(SensorDrawingSettings), "ObjectNumberSettings")]
		[LocalizableDisplayName(typeof(SensorDrawingSettings), "ObjectNumberSettings")]
		[SFPropertyAccessControl(NotAllowedUserLevels = new SFUserLevel[]
		{
			SFUserLevel.ExpertUser,
			SFUserLevel.Intermedate,
			SFUserLevel.NewUser
		})]
		[Browsable(true)]
		public NumberDrawingSettings ObjectNumberSettings
		{
			get
			{
				return GetValue(() => new NumberDrawingSettings(), "ObjectNumberSettings");
			}
			set
			{
				SetValue(value);
			}
		}

		[LocalizableCategory("ObjectIDSettings", typeof(SensorDrawingSettings))]
		[LocalizableDescription(typeof(SensorDrawingSettings), "ObjectIDSettings")]
		[LocalizableDisplayName(typeof(SensorDrawingSettings), "ObjectIDSettings")]
		[SFPropertyAccessControl(NotAllowedUserLevels = new SFUserLevel[]
		{
			SFUserLevel.ExpertUser,
			SFUserLevel.Intermedate,
			SFUserLevel.NewUser
		})]
		[Browsable(true)]
		public NumberDrawingSettings ObjectIDSettings
		{
			get
			{
				return GetValue(() => new NumberDrawingSettings(), "ObjectIDSettings");
			}
			set
			{
				SetValue(value);
			}
		}

		/// <summary>
		/// Unlike the object number settings, this one has no access-control list, so every user
		/// level and app type sees it.
		/// </summary>
		[LocalizableCategory("SensorNumberSettings", typeof(SensorDrawingSettings))]
		[LocalizableDescription(typeof(SensorDrawingSettings), "SensorNumberSettings")]
		[LocalizableDisplayName(typeof(SensorDrawingSettings), "SensorNumberSettings")]
		[Browsable(true)]
		public NumberDrawingSettings SensorNumberSettings
		{
			get
			{
				return GetValue(() => new NumberDrawingSettings(), "SensorNumberSettings");
			}
			set
			{
				SetValue(value);
			}
		}

		[LocalizableCategory("SensorNumberSettings", typeof(SensorDrawingSettings))]
		[LocalizableDescription(typeof(SensorDrawingSettings), "ShowSensorNumber")]
		[LocalizableDisplayName(typeof(SensorDrawingSettings), "ShowSensorNumber")]
		[TypeConverter(typeof(LocalizedBooleanYesNoConverter))]
		[Browsable(true)]
		public bool ShowSensorNumber
		{
			get
			{
				return GetValue(defaultValue: false, "ShowSensorNumber");
			}
			set
			{
				SetValue(value);
			}
		}

		[LocalizableCategory("SensorNumberSettings", typeof(SensorDrawingSettings))]
		[LocalizableDescription(typeof(SensorDrawingSettings), "ShowSensorName")]
		[LocalizableDisplayName(typeof(SensorDrawingSettings), "ShowSensorName")]
		[TypeConverter(typeof(LocalizedBooleanYesNoConverter))]
		[Browsable(true)]
		public bool ShowSensorName
		{
			get
			{
				return GetValue(defaultValue: false, "ShowSensorName");
			}
			set
			{
				SetValue(value);
			}
		}

		/// <summary>
		/// Defaults to (0, 0), so the sensor label is drawn with no shift until an offset is set.
		/// </summary>
		[LocalizableCategory("SensorNumberSettings", typeof(SensorDrawingSettings))]
		[LocalizableDescription(typeof(SensorDrawingSettings), "ShowSensorNumberOffset")]
		[LocalizableDisplayName(typeof(SensorDrawingSettings), "ShowSensorNumberOffset")]
		[Browsable(true)]
		public Point ShowSensorNumberOffset
		{
			get
			{
				return GetValue(() => new Point(0, 0), "ShowSensorNumberOffset");
			}
			set
			{
				SetValue(value);
			}
		}

		[LocalizableCategory("ObjectClassNumberSettings", typeof(SensorDrawingSettings))]
		[LocalizableDescription(typeof(SensorDrawingSettings), "ObjectClassNumberSettings")]
		[LocalizableDisplayName(typeof(SensorDrawingSettings), "ObjectClassNumberSettings")]
		[SFPropertyAccessControl(NotAllowedUserLevels = new SFUserLevel[]
		{
			SFUserLevel.ExpertUser,
			SFUserLevel.Intermedate,
			SFUserLevel.NewUser
		})]
		[Browsable(true)]
		public NumberDrawingSettings ObjectClassNumberSettings
		{
			get
			{
				return GetValue(() => new NumberDrawingSettings(), "ObjectClassNumberSettings");
			}
			set
			{
				SetValue(value);
			}
		}

		/// <summary>
		/// This property is restricted by app type rather than by user level. It is blocked in the
		/// four listed app types.
		/// </summary>
		[LocalizableCategory("CustomNumberSettings", typeof(SensorDrawingSettings))]
		[LocalizableDescription(typeof(SensorDrawingSettings), "CustomNumberSettings")]
		[LocalizableDisplayName(typeof(SensorDrawingSettings), "CustomNumberSettings")]
		[SFPropertyAccessControl(NotAllowedAppTypes = new SFAppType[]
		{
			SFAppType.SmartStudio,
			SFAppType.Client,
			SFAppType.TargetOnMap,
			SFAppType.Server
		})]
		[Browsable(true)]
		public NumberDrawingSettings CustomNumberSettings
		{
			get
			{
				return GetValue(() => new NumberDrawingSettings(), "CustomNumberSettings");
			}
			set
			{
				SetValue(value);
			}
		}

		/// <summary>
		/// Has no stored value of its own on read: the getter returns TailSettings.Duration. The
		/// setter also stores the value, so the two stay in step only through this setter.
		/// </summary>
		[LocalizableCategory("Target", typeof(SensorDrawingSettings))]
		[LocalizableDisplayName(typeof(SensorDrawingSettings), "PersistenceDuration")]
		[SFPropertyAccessControl(NotAllowedUserLevels = new SFUserLevel[]
		{
			SFUserLevel.Customer
		})]
		[Browsable(true)]
		public float PersistenceDuration
		{
			get
			{
				// Reading through TailSettings means a duration changed directly on TailSettings
				// is what this property reports.
				return TailSettings.Duration;
			}
			set
			{
				SetValue(value);
				// Writes the same value into the tail settings object the getter reads from. For
				// example, setting 5f makes both SetValue's entry and TailSettings.Duration 5f.
				TailSettings.Duration = value;
			}
		}

		/// <summary>
		/// Not read by the old-format constructor. After deserialization it comes from the getter's
		/// factory, and PersistenceDuration's setter then writes into it.
		/// </summary>
		[TypeConverter(typeof(TailDrawingSettingsConverter))]
		[LocalizableCategory("Target", typeof(SensorDrawingSettings))]
		[LocalizableDisplayName(typeof(SensorDrawingSettings), "TailSettings")]
		[LocalizableDescription(typeof(SensorDrawingSettings), "TailSettings")]
		[SFPropertyAccessControl(NotAllowedUserLevels = new SFUserLevel[]
		{
			SFUserLevel.Customer
		})]
		[Browsable(true)]
		public TailDrawingSettings TailSettings
		{
			get
			{
				return GetValue(() => new TailDrawingSettings(), "TailSettings");
			}
			set
			{
				SetValue(value);
			}
		}

		/// <summary>
		/// Defaults to 255, the highest byte value.
		/// </summary>
		[LocalizableCategory("Target", typeof(SensorDrawingSettings))]
		[LocalizableDescription(typeof(SensorDrawingSettings), "AlphaValue")]
		[LocalizableDisplayName(typeof(SensorDrawingSettings), "AlphaValue")]
		[SFPropertyAccessControl(NotAllowedUserLevels = new SFUserLevel[]
		{
			SFUserLevel.ExpertUser,
			SFUserLevel.Intermedate,
			SFUserLevel.NewUser
		})]
		[Browsable(true)]
		public byte AlphaValue
		{
			get
			{
				return GetValue((byte)255, "AlphaValue");
			}
			set
			{
				SetValue(value);
			}
		}

		/// <summary>
		/// Struct default passed directly. When deserializing, its runtime type is taken from this
		/// value.
		/// </summary>
		[LocalizableCategory("Target", typeof(SensorDrawingSettings))]
		[LocalizableDescription(typeof(SensorDrawingSettings), "TargetColor")]
		[LocalizableDisplayName(typeof(SensorDrawingSettings), "TargetColor")]
		[Browsable(true)]
		public Color TargetColor
		{
			get
			{
				return GetValue(Color.LightBlue, "TargetColor");
			}
			set
			{
				SetValue(value);
			}
		}

		/// <summary>
		/// Defaults to -1. Nothing in this class checks the value, so any int is stored as given.
		/// </summary>
		[LocalizableCategory("Target", typeof(SensorDrawingSettings))]
		[LocalizableDescription(typeof(SensorDrawingSettings), "HeightFilterID")]
		[LocalizableDisplayName(typeof(SensorDrawingSettings), "HeightFilterID")]
		[Browsable(true)]
		public int HeightFilterID
		{
			get
			{
				return GetValue(-1, "HeightFilterID");
			}
			set
			{
				SetValue(value);
			}
		}

		[LocalizableCategory("Target", typeof(SensorDrawingSettings))]
		[LocalizableDescription(typeof(SensorDrawingSettings), "DrawTargets")]
		[LocalizableDisplayName(typeof(SensorDrawingSettings), "DrawTargets")]
		[TypeConverter(typeof(LocalizedBooleanYesNoConverter))]
		[Browsable(true)]
		public bool DrawTargets
		{
			get
			{
				return GetValue(defaultValue: true, "DrawTargets");
			}
			set
			{
				SetValue(value);
			}
		}

		/// <summary>
		/// Unlike its neighbours, this property uses plain Description and DisplayName attributes,
		/// so its grid texts are not localized.
		/// </summary>
		[LocalizableCategory("Target", typeof(SensorDrawingSettings))]
		[Description("If enabled the targets will be drawn as flat squares instead of 3D meshes")]
		[DisplayName("Optimized Drawing")]
		[TypeConverter(typeof(LocalizedBooleanYesNoConverter))]
		[Browsable(true)]
		public bool OptimizedDrawing
		{
			get
			{
				return GetValue(defaultValue: false, "OptimizedDrawing");
			}
			set
			{
				SetValue(value);
			}
		}

		/// <summary>
		/// Defaults to 1f. It is stored as given, with no range check here.
		/// </summary>
		[LocalizableCategory("Target", typeof(SensorDrawingSettings))]
		[LocalizableDescription(typeof(SensorDrawingSettings), "ZoomTargetsFactor")]
		[LocalizableDisplayName(typeof(SensorDrawingSettings), "ZoomTargetsFactor")]
		[Browsable(true)]
		public float ZoomTargetsFactor
		{
			get
			{
				return GetValue(1f, "ZoomTargetsFactor");
			}
			set
			{
				SetValue(value);
			}
		}

		/// <summary>
		/// Its localized texts are looked up against TargetDrawSettings rather than this class. It
		/// is barred both for the Client app type and for the Customer level.
		/// </summary>
		[LocalizableCategory("Target", typeof(TargetDrawSettings))]
		[LocalizableDescription(typeof(TargetDrawSettings), "ScaleObjectsWithZoomFactor")]
		[LocalizableDisplayName(typeof(TargetDrawSettings), "ScaleObjectsWithZoomFactor")]
		[SFPropertyAccessControl(NotAllowedAppTypes = new SFAppType[]
		{
			SFAppType.Client
		}, NotAllowedUserLevels = new SFUserLevel[]
		{
			SFUserLevel.Customer
		})]
		[Browsable(true)]
		public bool ScaleObjectsWithZoomFactor
		{
			get
			{
				return GetValue(defaultValue: false, "ScaleObjectsWithZoomFactor");
			}
			set
			{
				SetValue(value);
			}
		}

		/// <summary>
		/// Defaults to CENTER. Read together with the lengthwise mode through ObjectAnchor.
		/// </summary>
		[LocalizableCategory("Target", typeof(SensorDrawingSettings))]
		[LocalizableDescription(typeof(SensorDrawingSettings), "ObjectAnchorCrosswise")]
		[LocalizableDisplayName(typeof(SensorDrawingSettings), "ObjectAnchorCrosswise")]
		[Browsable(true)]
		public ObjectAnchorCrosswiseModes ObjectAnchorCrosswise
		{
			get
			{
				return GetValue(ObjectAnchorCrosswiseModes.CENTER, "ObjectAnchorCrosswise");
			}
			set
			{
				SetValue(value);
			}
		}

		/// <summary>
		/// Defaults to SENSORSIDE.
		/// </summary>
		[LocalizableCategory("Target", typeof(SensorDrawingSettings))]
		[LocalizableDescription(typeof(SensorDrawingSettings), "ObjectAnchorLengthwise")]
		[LocalizableDisplayName(typeof(SensorDrawingSettings), "ObjectAnchorLengthwise")]
		[Browsable(true)]
		public ObjectAnchorLengthwiseModes ObjectAnchorLengthwise
		{
			get
			{
				return GetValue(ObjectAnchorLengthwiseModes.SENSORSIDE, "ObjectAnchorLengthwise");
			}
			set
			{
				SetValue(value);
			}
		}

		/// <summary>
		/// Builds a new tuple on every read, lengthwise first and crosswise second. It is not
		/// stored or serialized itself.
		/// </summary>
		[Browsable(false)]
		public Tuple<ObjectAnchorLengthwiseModes, ObjectAnchorCrosswiseModes> ObjectAnchor => new Tuple<ObjectAnchorLengthwiseModes, ObjectAnchorCrosswiseModes>(ObjectAnchorLengthwise, ObjectAnchorCrosswise);

		/// <summary>
		/// The beam group from here to CustomSensorOrientation is hidden from the grid through
		/// Browsable(false). The access list still applies to this one.
		/// </summary>
		[LocalizableCategory("SensorBeam", typeof(SensorDrawingSettings))]
		[LocalizableDescription(typeof(SensorDrawingSettings), "BeamColor")]
		[LocalizableDisplayName(typeof(SensorDrawingSettings), "BeamColor")]
		[SFPropertyAccessControl(NotAllowedUserLevels = new SFUserLevel[]
		{
			SFUserLevel.ExpertUser,
			SFUserLevel.Intermedate,
			SFUserLevel.NewUser
		})]
		[Browsable(false)]
		public Color BeamColor
		{
			get
			{
				return GetValue(Color.Yellow, "BeamColor");
			}
			set
			{
				SetValue(value);
			}
		}

		[LocalizableCategory("SensorBeam", typeof(SensorDrawingSettings))]
		[LocalizableDescription(typeof(SensorDrawingSettings), "DrawRangeCycles")]
		[LocalizableDisplayName(typeof(SensorDrawingSettings), "DrawRangeCycles")]
		[TypeConverter(typeof(LocalizedBooleanYesNoConverter))]
		[Browsable(false)]
		public bool DrawRangeCycles
		{
			get
			{
				return GetValue(defaultValue: true, "DrawRangeCycles");
			}
			set
			{
				SetValue(value);
			}
		}

		[LocalizableCategory("SensorBeam", typeof(SensorDrawingSettings))]
		[LocalizableDescription(typeof(SensorDrawingSettings), "BeamAngle")]
		[LocalizableDisplayName(typeof(SensorDrawingSettings), "BeamAngle")]
		[Browsable(false)]
		public int BeamAngle
		{
			get
			{
				return GetValue(0, "BeamAngle");
			}
			set
			{
				SetValue(value);
			}
		}

		[LocalizableCategory("SensorBeam", typeof(SensorDrawingSettings))]
		[LocalizableDescription(typeof(SensorDrawingSettings), "BeamLength")]
		[LocalizableDisplayName(typeof(SensorDrawingSettings), "BeamLength")]
		[Browsable(false)]
		public int BeamLength
		{
			get
			{
				return GetValue(0, "BeamLength");
			}
			set
			{
				SetValue(value);
			}
		}

		[LocalizableCategory("SensorBeam", typeof(SensorDrawingSettings))]
		[TypeConverter(typeof(LocalizedBooleanYesNoConverter))]
		[Browsable(false)]
		public bool ShowBeamCalc3D
		{
			get
			{
				return GetValue(defaultValue: false, "ShowBeamCalc3D");
			}
			set
			{
				SetValue(value);
			}
		}

		/// <summary>
		/// Not among the named entries in GetObjectData or the legacy reader. It reaches storage
		/// only through SetValue, as do ShowBeamCalc3D and CustomSensorOrientation.
		/// </summary>
		[Browsable(false)]
		public bool ForceDrawingObjectsAsPointObjects
		{
			get
			{
				return GetValue(defaultValue: false, "ForceDrawingObjectsAsPointObjects");
			}
			set
			{
				SetValue(value);
			}
		}

		[Browsable(false)]
		public float CustomSensorOrientation
		{
			get
			{
				return GetValue(0f, "CustomSensorOrientation");
			}
			set
			{
				SetValue(value);
			}
		}

		/// <summary>
		/// Defaults to Unknown. Both reads and writes go through the filter in the setter.
		/// </summary>
		[LocalizableCategory("SensorBeam", typeof(SensorDrawingSettings))]
		[SFPropertyAccessControl(NotAllowedUserLevels = new SFUserLevel[]
		{
			SFUserLevel.Customer
		}, NotAllowedAppTypes = new SFAppType[]
		{
			SFAppType.Client
		})]
		[Browsable(true)]
		public SmartFrame.SensorBeamTypes SensorBeamType
		{
			get
			{
				return GetValue(SmartFrame.SensorBeamTypes.Unknown, "SensorBeamType");
			}
			set
			{
				// Any value found in Unit.ListOfForbiddenAntennas is stored as Unknown instead.
				// This also applies when the legacy constructor assigns it.
				SetValue((!Unit.ListOfForbiddenAntennas.Contains(value)) ? value : SmartFrame.SensorBeamTypes.Unknown);
			}
		}

		/// <summary>
		/// Defaults to -1. It is not written by name in GetObjectData.
		/// </summary>
		[LocalizableCategory("SensorBeam", typeof(SensorDrawingSettings))]
		[SFPropertyAccessControl(NotAllowedUserLevels = new SFUserLevel[]
		{
			SFUserLevel.Customer
		}, NotAllowedAppTypes = new SFAppType[]
		{
			SFAppType.Client
		})]
		[Browsable(true)]
		public int WaveFormIndex
		{
			get
			{
				return GetValue(-1, "WaveFormIndex");
			}
			set
			{
				SetValue(value);
			}
		}

		/// <summary>
		/// Shown in the grid with no category or access list. Defaults to 0.
		/// </summary>
		[Browsable(true)]
		public int UsageType
		{
			get
			{
				return GetValue(0, "UsageType");
			}
			set
			{
				SetValue(value);
			}
		}

		/// <summary>
		/// Lets the base constructor restore its own data first, then, for the old format only,
		/// copies named entries into the properties through their setters. Setter side effects
		/// therefore apply: SensorBeamType filtering and PersistenceDuration's write into
		/// TailSettings.
		/// </summary>
		public SensorDrawingSettings(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			try
			{
				// For the newer format, nothing below is read here. The base constructor's result
				// stands.
				if (!isOldPersistence)
				{
					return;
				}
				// Sixteen entries are read unconditionally, in the order GetObjectData writes
				// them. The type for each GetValue call is taken from the property's current
				// value.
				TargetColor = (Color)info.GetValue("TargetColor", ((object)TargetColor).GetType());
				DrawTargets = info.GetBoolean("DrawTargets");
				ZoomTargetsFactor = info.GetSingle("ZoomTargetsFactor");
				BeamColor = (Color)info.GetValue("BeamColor", ((object)BeamColor).GetType());
				DrawRangeCycles = info.GetBoolean("DrawRangeCycles");
				BeamAngle = info.GetInt32("BeamAngle");
				BeamLength = info.GetInt32("BeamLength");
				ShowSensorNumber = info.GetBoolean("ShowSensorNumber");
				ShowVelocityVector = info.GetBoolean("ShowVelocityVector");
				// Calling the getter first to get the type also creates the default nested object
				// if none is stored.
				SensorNumberSettings = (NumberDrawingSettings)info.GetValue("SensorNumberSettings", SensorNumberSettings.GetType());
				ObjectNumberSettings = (NumberDrawingSettings)info.GetValue("ObjectNumberSettings", ObjectNumberSettings.GetType());
				ObjectClassNumberSettings = (NumberDrawingSettings)info.GetValue("ObjectClassNumberSettings", ObjectClassNumberSettings.GetType());
				ShowSensorNumberOffset = (Point)info.GetValue("ShowSensorNumberOffset", ((object)ShowSensorNumberOffset).GetType());
				SensorName = info.GetString("SensorName");
				AlphaValue = info.GetByte("AlphaValue");
				// Assigning this also updates TailSettings.Duration through the setter.
				PersistenceDuration = info.GetSingle("PersistenceDuration");
				// Each later entry is read only when the stream's member count is above its
				// position. For example, a count of 19 reads OptimizedDrawing,
				// ScaleObjectsWithZoomFactor and SensorBeamType, then stops.
				if (info.MemberCount > 16)
				{
					OptimizedDrawing = info.GetBoolean("OptimizedDrawing");
				}
				if (info.MemberCount > 17)
				{
					ScaleObjectsWithZoomFactor = info.GetBoolean("ScaleObjectsWithZoomFactor");
				}
				if (info.MemberCount > 18)
				{
					// Goes through the base helper get, with CNT passed along, rather than through
					// info directly. The result still passes the setter's filter.
					SensorBeamType = get(info, "SensorBeamType", SmartFrame.SensorBeamTypes.CNT);
				}
				if (info.MemberCount > 19)
				{
					CustomNumberSettings = (NumberDrawingSettings)info.GetValue("CustomNumberSettings", ((object)CustomNumberSettings).GetType());
				}
				// Two entries are read under one check, so the next threshold skips to 22. A count
				// of 21 reads both anchors but not ObjectIDSettings.
				if (info.MemberCount > 20)
				{
					ObjectAnchorCrosswise = (ObjectAnchorCrosswiseModes)info.GetValue("ObjectAnchorCrosswise", ((object)ObjectAnchorCrosswise).GetType());
					ObjectAnchorLengthwise = (ObjectAnchorLengthwiseModes)info.GetValue("ObjectAnchorLengthwise", ((object)ObjectAnchorLengthwise).GetType());
				}
				// Any exception from here up stops reading at that entry. Values already assigned
				// are kept, and the rest keep what the getters and base constructor give.
				if (info.MemberCount > 22)
				{
					ObjectIDSettings = (NumberDrawingSettings)info.GetValue("ObjectIDSettings", ((object)ObjectIDSettings).GetType());
				}
				if (info.MemberCount > 23)
				{
					UsageType = info.GetInt32("UsageType");
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Base data goes in first. The 24 named entries follow in the same order the legacy reader
		/// expects, with newer entries appended at the end.
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Must stay first so the base entries come before this class's named entries.
			base.GetObjectData(info, context);
			info.AddValue("TargetColor", TargetColor, ((object)TargetColor).GetType());
			info.AddValue("DrawTargets", DrawTargets);
			info.AddValue("ZoomTargetsFactor", ZoomTargetsFactor);
			info.AddValue("BeamColor", BeamColor, ((object)BeamColor).GetType());
			info.AddValue("DrawRangeCycles", DrawRangeCycles);
			info.AddValue("BeamAngle", BeamAngle);
			info.AddValue("BeamLength", BeamLength);
			info.AddValue("ShowSensorNumber", ShowSensorNumber);
			info.AddValue("ShowVelocityVector", ShowVelocityVector);
			info.AddValue("SensorNumberSettings", SensorNumberSettings, SensorNumberSettings.GetType());
			info.AddValue("ObjectNumberSettings", ObjectNumberSettings, ObjectNumberSettings.GetType());
			info.AddValue("ObjectClassNumberSettings", ObjectClassNumberSettings, ObjectClassNumberSettings.GetType());
			info.AddValue("ShowSensorNumberOffset", ShowSensorNumberOffset, ((object)ShowSensorNumberOffset).GetType());
			info.AddValue("SensorName", SensorName);
			info.AddValue("AlphaValue", AlphaValue);
			info.AddValue("PersistenceDuration", PersistenceDuration);
			// Entries from here on match the constructor's count-gated reads, one per threshold,
			// with the two anchor entries sharing one.
			info.AddValue("OptimizedDrawing", OptimizedDrawing);
			info.AddValue("ScaleObjectsWithZoomFactor", ScaleObjectsWithZoomFactor);
			info.AddValue("SensorBeamType", SensorBeamType, ((object)SensorBeamType).GetType());
			info.AddValue("CustomNumberSettings", CustomNumberSettings, CustomNumberSettings.GetType());
			info.AddValue("ObjectAnchorCrosswise", ObjectAnchorCrosswise, ((object)ObjectAnchorCrosswise).GetType());
			info.AddValue("ObjectAnchorLengthwise", ObjectAnchorLengthwise, ((object)ObjectAnchorLengthwise).GetType());
			info.AddValue("ObjectIDSettings", ObjectIDSettings, ((object)ObjectIDSettings).GetType());
			info.AddValue("UsageType", UsageType, ((object)UsageType).GetType());
		}

		/// <summary>
		/// Gives each nested number setting a distinct color. Each line reads the object through
		/// its getter and sets NumberColor on it in place, so the color holds only if later reads
		/// return that same object.
		/// </summary>
		public SensorDrawingSettings()
		{
			// ObjectClass, Object, ObjectID and Sensor numbers get blue, red, green and yellow, in
			// that order.
			ObjectClassNumberSettings.NumberColor = Color.Blue;
			ObjectNumberSettings.NumberColor = Color.Red;
			ObjectIDSettings.NumberColor = Color.Green;
			SensorNumberSettings.NumberColor = Color.Yellow;
		}

		/// <summary>
		/// A new entry holding the same values (nested settings are shared, as CopyTo does).
		/// </summary>
		public SensorDrawingSettings Clone()
		{
			// Going through the parameterless constructor means the default colors are set on the
			// clone before CopyTo copies this instance's values over them.
			SensorDrawingSettings clone = new SensorDrawingSettings();
			CopyTo(clone);
			return clone;
		}
	}
}
