/*
 * Classifies radar detection records (extended targets, raw targets, FFT peaks, stationary grid
 * targets, tracking records) into display kinds and gives each kind a colour, a display name and a
 * plot position as bin and range gate. PlotTarget constructors turn a record into that classified,
 * positioned form. Equality on type, bin and gate is what the tooltip builders and
 * AddExclusiveTarget use to find a record again under a plotted point. The tooltip builders then
 * print the selected fields of the matching records. initMenu builds a menu of the kinds that have
 * a record type, and TargetSymbol holds per-kind drawing settings, with defaults taken from
 * getColor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using SmartFrame.App.Manager.Helper;

namespace SmartFrame.Modules.DataPro.UMRR.Helper
{
	public class Target
	{
		/// <summary>
		/// Shared by every tooltip so that floating values are formatted the same way whatever the
		/// UI culture is.
		/// </summary>
		static CultureInfo nfi = new CultureInfo(CultureInfo.InvariantCulture.Name);

		/// <summary>
		/// Values 0 to 16 are the kinds that getColor, getName and GetTargetTypeObject map; 8 and 9
		/// are unused. From 17 on the values count up one by one and fall to the Black and "Unknown
		/// Peak Type" defaults.
		/// </summary>
		public enum Types
		{
			invalid = -1,
			validExtTarget		= 0,
			deletedExtTarget	= 1,
			MatchExtTarget		= 2,
			MatchCluster1ExtTarget	= 3,
			validRawTarget = 4,
			deletedRawTarget = 5,
			Peak = 6,
			SCPeak = 7,
			stgSTTarget		= 10,
			stgLTTarget		= 11,
			validSTGRawTarget = 12,
			deletedSTGRawTarget = 13,
			t_ttTarget	= 14,
			t_tObject	= 15,
			specTargets = 16,
			// Kinds the target view names: target and detection lists, objects by their
			// situation and by the sensor that saw them.
			TargetList0 = 17,
			TargetList1,
			TargetList2,
			TargetList3,
			SimpleTargetList0,
			SimpleTargetList1,
			SimpleTargetList2,
			SimpleTargetList3,
			PeakList,
			DetectionList,
			ObjectList,
			PointCloud,
			ObjectSide,
			ObjectFalseSide,
			ObjectInBlindSpot,
			OncomingObject,
			ObjectBehind,
			Radar,
			Optical,
			ALGOObject,
			Fusion,
			Iron,
			PrefusionObject,
			Lidar,
		}

		public Types Type;
		public int BinPos;
		public int RangeGate;
		public int SensorNumber;
		public int ObjectNumber;
		public int ObjectClassNumber;

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Two targets are equal when they have the same kind at the same bin and gate; sensor,
		/// object and class numbers are ignored. A raw target and an extended target at one cell
		/// are therefore different, and two sensors' targets at one cell are equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			Target target = obj as Target;
			if (target == null)
				return false;

			return (Type == target.Type)
				&& (BinPos == target.BinPos)
				&& (RangeGate == target.RangeGate);
		}

		public Color color
		{
			get
			{
				return getColor(Type);
			}
		}

		/// <summary>
		/// Kinds without a case, including invalid and every kind from 17 on, draw Black;
		/// TargetSymbol's default invalid entry gets its colour from this.
		/// </summary>
		public static Color getColor(Types TType)
		{
			switch (TType)
			{
				case Types.validExtTarget:
					return Color.White;
				case Types.deletedExtTarget:
					return Color.Violet;
				case Types.MatchExtTarget:
					return Color.Gray;
				case Types.MatchCluster1ExtTarget:
					return Color.DeepPink;
				case Types.validRawTarget:
					return Color.Yellow;
				case Types.deletedRawTarget:
					return Color.Lime;
				case Types.Peak:
					return Color.Orange;
				case Types.SCPeak:
					return Color.Khaki;
				case Types.stgSTTarget:
					return Color.Coral;
				case Types.stgLTTarget:
					return Color.LightGreen;
				case Types.validSTGRawTarget:
					return Color.Yellow;
				case Types.deletedSTGRawTarget:
					return Color.Lime;
				case Types.t_tObject:
					return Color.Coral;
				case Types.t_ttTarget:
					return Color.LightGreen;
				case Types.specTargets:
					return Color.Blue;
			}
			return Color.Black;
		}

		/// <summary>
		/// The strings returned here are also the keys that GetTargetTypeObject matches, and they
		/// become the menu item texts in initMenu, so changing one changes both lookups.
		/// </summary>
		public static string getName(Types TType)
		{
			switch (TType)
			{
				case Types.validExtTarget:
					return "Valid Peak";
				case Types.deletedExtTarget:
					return "Deleted Peak";
				case Types.MatchExtTarget:
					return "Clustered L>1";
				case Types.MatchCluster1ExtTarget:
					return "Clustered L1";
				case Types.validRawTarget:
					return "Raw Target Valid Peak";
				case Types.deletedRawTarget:
					return "Raw Target Deleted Peak";
				case Types.Peak:
					return "Peak";
				case Types.SCPeak:
					return "SC Peak";
				case Types.validSTGRawTarget:
					return "STG Raw Valid Peak";
				case Types.deletedSTGRawTarget:
					return "STG Raw Deleted Peak";
				case Types.stgSTTarget:
					return "Short Time Stat Target";
				case Types.stgLTTarget:
					return "Long Time Stat Target";
				case Types.t_tObject:
					return "Tracking object";
				case Types.t_ttTarget:
					return "Tracking target";
				case Types.specTargets:
					return "Special target";
			}
			return "Unknown Peak Type";
		}

		/// <summary>
		/// Reverse lookup from display name to kind, returning a fresh, empty record of the
		/// matching type. Every unmapped kind shares the name "Unknown Peak Type", and none of them
		/// has a case in the switch, so that name falls through all of them and returns null, as
		/// does any name not produced by getName.
		/// </summary>
		public static object GetTargetTypeObject(string name)
		{
			foreach (string TypeStr in Enum.GetNames(typeof(Types)))
			{
				Types type = (Types)Enum.Parse(typeof(Types), TypeStr);
				if (getName(type).Equals(name))
				{
					switch (type)
					{
						case Types.validExtTarget:
						case Types.deletedExtTarget:
						case Types.MatchExtTarget:
						case Types.MatchCluster1ExtTarget:
							return new PC_DET_EXT_TARGET();
						case Types.Peak:
						case Types.SCPeak:
							return new PC_FFT2D_PEAK();

						case Types.validRawTarget:
						case Types.deletedRawTarget:
						case Types.validSTGRawTarget:
						case Types.deletedSTGRawTarget:
							return new PC_RAW_TARGET();

						case Types.stgSTTarget:
						case Types.stgLTTarget:
							{
								var target = new PC_STG_TARGET();

								// The stationary target is given a 16-slot per-sensor array before
								// it is handed out.
								target.as_tgtSensorProps = new PC_STG_TARGET_UMRR[16];
								return target;
							}

						case Types.t_tObject:
							return new PC_TR_OBJECT();

						case Types.t_ttTarget:
							return new PC_TR_TARGET();
						case Types.specTargets:
							return new PC_SPEZIAL_TARGET();
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Selects which stationary target list a kind reads: short-time targets use list 1, while
		/// long-time targets and every other kind use list 0.
		/// </summary>
		public static int GetListPos(Types TType)
		{
			switch (TType)
			{
				case Types.stgSTTarget:
					return 1;
			}
			return 0;
		}

		public static void GetBinGate(PC_DET_EXT_TARGET T, out int BinPos, out int RangeGate)
		{
			// The float bin position is cast, so it is truncated toward zero: 12.7 gives 12 and
			// -3.4 gives -3.
			BinPos = (int)T.f_abs_binpos;
			RangeGate = T.u16_range_gate;
		}

		public static void GetBinGate(PC_RAW_TARGET T, out int BinPos, out int RangeGate)
		{
			BinPos = T.u16_abs_binpos;
			RangeGate = T.u16_range_gate;
		}

		public static void GetBinGate(PC_FFT2D_PEAK P, out int BinPos, out int RangeGate)
		{
			BinPos = P.u16_vfft_bin;
			RangeGate = P.u16_range_gate;
		}

		/// <summary>
		/// Turns a metric position into grid cell counts by floor division by the cell size, so
		/// negatives round down: X = 5.0 with cell x 2.0 gives 2, X = -1.0 gives -1. A cell size
		/// within 0.1 of zero yields 0 instead of dividing.
		/// </summary>
		public static void GetRelBinGate(ref PC_STG_GRID grid, float X, float Y, out int BinPos, out int RangeGate)
		{
			BinPos = Math.Abs(grid.s_cellSize.f32_y) > 0.1 ? (int)Math.Floor(Y / grid.s_cellSize.f32_y) : 0;

			RangeGate = Math.Abs(grid.s_cellSize.f32_x) > 0.1 ? (int)Math.Floor(X / grid.s_cellSize.f32_x) : 0;
		}

		/// <summary>
		/// For stationary kinds the cell index is mirrored within the grid and shifted by the cell
		/// offset of the vehicle position. Example: 100 cells in y, index y 10, vehicle 3 cells up
		/// gives BinPos 100 - 10 - 1 + 3 = 92. An index outside the grid gives 0 and drops the
		/// vehicle offset. Other kinds pass the raw cell index through.
		/// </summary>
		public static void GetBinGate(PC_STG_TARGET P, Types type, ref PC_STG_GRID grid, out int BinPos, out int RangeGate)
		{
			switch (type)
			{
				case Types.stgLTTarget:
				case Types.stgSTTarget:
					GetRelBinGate(ref grid, grid.s_vehicleCs.s_pos.f32_x, grid.s_vehicleCs.s_pos.f32_y, out BinPos, out RangeGate);

					BinPos = P.s_stgCellIndex.u16_y < grid.s_nofCells.u16_y ? (grid.s_nofCells.u16_y - P.s_stgCellIndex.u16_y - 1) + BinPos : 0;
					RangeGate = P.s_stgCellIndex.u16_x < grid.s_nofCells.u16_x ? (grid.s_nofCells.u16_x - P.s_stgCellIndex.u16_x - 1) + RangeGate : 0;
					break;
				default:
					BinPos = P.s_stgCellIndex.u16_y;
					RangeGate = P.s_stgCellIndex.u16_x;
					break;
			}
		}

		/// <summary>
		/// Field lists for the four main record types are filled before the menu is built, using
		/// dummy instances. A null activeTypes offers every enum name. Listed values must be
		/// defined members, since an undefined value gives a null name that Enum.Parse rejects.
		/// </summary>
		public static ToolStripMenuItem initMenu(EventHandler OnClick, List<Types> activeTypes)
		{
			DescriptionHelper.Instance.FillFieldList(TargetHelper.Instance.GetDummyTarget(TargetHelper.TargetDummyInstanceEnum.PC_DET_EXT_TARGET));
			DescriptionHelper.Instance.FillFieldList(TargetHelper.Instance.GetDummyTarget(TargetHelper.TargetDummyInstanceEnum.PC_RAW_TARGET));
			DescriptionHelper.Instance.FillFieldList(TargetHelper.Instance.GetDummyTarget(TargetHelper.TargetDummyInstanceEnum.PC_FFT2D_PEAK));
			DescriptionHelper.Instance.FillFieldList(TargetHelper.Instance.GetDummyTarget(TargetHelper.TargetDummyInstanceEnum.PC_STG_TARGET));

			string[] names;

			if (activeTypes == null)
				names = Enum.GetNames(typeof(Types));
			else
			{
				names = new string[activeTypes.Count];
				for (int i = 0; i < activeTypes.Count; i++)
					names[i] = Enum.GetName(typeof(Types), activeTypes[i]);
			}

			var TargetDemoItem = new ToolStripMenuItem() { Text = "Setup Target Info" };

			foreach (string name in names)
			{
				// invalid is skipped outright, and any kind for which GetTargetTypeObject finds no
				// record type is skipped below, so the list kinds from 17 on never appear. Every
				// item shares the same OnClick handler and differs only in its text.
				Types type = (Types)Enum.Parse(typeof(Types), name);
				if (type == Types.invalid)
					continue;

				// check if valid target type
				object Target = GetTargetTypeObject(getName(type));
				if (Target == null)
					continue;

				// create new drop down item
				var item = new ToolStripMenuItem();
				item.Text = getName(type);
				item.Click += OnClick;
				TargetDemoItem.DropDownItems.Add(item);
			}

			return TargetDemoItem;
		}

		/// <summary>
		/// Same menu as the two-argument overload, with the heading text replaced by the caller's.
		/// </summary>
		public static ToolStripMenuItem initMenu(EventHandler OnClick, List<Types> activeTypes, string text)
		{
			var item = initMenu(OnClick, activeTypes);
			item.Text = text;
			return item;
		}

		/// <summary>
		/// Writes one line per selected field as two spaces, the value, a tab and the field name.
		/// Null prints "-", enums print their integer value, and float or double prints three
		/// decimals, so 1.5f gives "1.500". An empty selection yields an empty string.
		/// </summary>
		public static string TooltipUMRRTargetTextCreator(DescriptionHelper.ObjectType o, object t, List<string> fieldSelection)
		{
			var sb = new System.Text.StringBuilder();
			foreach (var field in fieldSelection)
			{
				var value = DescriptionHelper.Instance.GetFieldValue(o, field, t);
				sb.Append("  ");
				if (value == null)
				{
					sb.Append("-");
				}
				else if (value.GetType().IsEnum)
				{
					sb.Append((Convert.ToInt32(value)).ToString());
				}
				else if (value is float || value is double)
				{
					// force . instead of , on all languages
					sb.Append(Convert.ToDouble(value).ToString("F03", nfi));
				}
				else
				{
					sb.Append(value.ToString());
				}
				sb.Append("\t" + field + "\n");
			}
			return sb.ToString();
		}

		/// <summary>
		/// Searches the current detection output for the records under a plotted target and appends
		/// a header and field block for each match. The result is null when the source list is
		/// missing. It is an empty string when nothing matches or the kind has no case here, such
		/// as the tracking kinds. When CenterBase is positive, bins at or above it are shown
		/// shifted down by twice CenterBase: CenterBase 64 and BinPos 70 print -58.
		/// </summary>
		public static string TooltipTargetTextCreator(
			Target t, List<string> fieldSelection, DETECTION_OUTPUT umrrOutput, int CenterBase)
		{
			var listpos = GetListPos(t.Type);
			var sb = new System.Text.StringBuilder();
			switch (t.Type)
			{
				case Types.validExtTarget:
				case Types.deletedExtTarget:
				case Types.MatchExtTarget:
				case Types.MatchCluster1ExtTarget:
					{
						if (umrrOutput.as_ext_target_lists_data == null) return null; // crash prevent

						var noftargets = umrrOutput.as_ext_target_lists_data[0].as_ext_target_list_seq[0].as_ext_target_list[0].u16_noftargets;
						if (noftargets > 800) noftargets = 800; // crash prevent

						// Matching goes through PlotTarget, so the deletion and cluster
						// classification must give the same kind as the plotted target, as well as
						// the same bin and gate.
						for (int n = 0; n < noftargets; n++)
						{
							var tgt = umrrOutput.as_ext_target_lists[0].as_ext_target_list_seq[0].as_ext_target_list[0].as_ext_target[n];

							if (new PlotTarget(tgt).Equals(t))
							{
								sb.Append(string.Format("{2} @({0},{1})\n{3}\n",
									(CenterBase > 0 && t.BinPos >= CenterBase) ? t.BinPos - 2 * CenterBase : t.BinPos,
									t.RangeGate, getName(t.Type),
									TooltipUMRRTargetTextCreator(new
										DescriptionHelper.ObjectType(tgt.GetType(),
										DescriptionHelper.FieldTypeSelector.None),
									tgt, fieldSelection)));
							}
						}
					}
					break;

				// Peaks match on bin and gate alone; the kind is fixed by this case.
				case Types.Peak:
					{
						if (umrrOutput.as_peak_lists == null) return null; // crash prevent

						var nofpeaks = umrrOutput.as_peak_lists[0].u16_nof_peaks;

						for (int n = 0; n < nofpeaks; n++)
						{
							var tgt = umrrOutput.as_peak_lists[0].as_peaks[n];

							if (tgt.u16_vfft_bin == t.BinPos &&
								tgt.u16_range_gate == t.RangeGate)
							{
								sb.Append(string.Format("{2} @({0},{1})\n{3}\n",
									(CenterBase > 0 && t.BinPos >= CenterBase) ? t.BinPos - 2 * CenterBase : t.BinPos,
									t.RangeGate, getName(t.Type),
									TooltipUMRRTargetTextCreator(new
										DescriptionHelper.ObjectType(tgt.GetType(),
										DescriptionHelper.FieldTypeSelector.None),
									tgt, fieldSelection)));
							}
						}
					}
					break;

				case Types.SCPeak:
					{
						if (umrrOutput.as_sc_peak_lists == null) return null; // crash prevent

						var nofpeaks = umrrOutput.as_sc_peak_lists[0].u16_nof_peaks;

						for (int n = 0; n < nofpeaks; n++)
						{
							var tgt = umrrOutput.as_sc_peak_lists[0].as_peaks[n];

							if (tgt.u16_vfft_bin == t.BinPos &&
								tgt.u16_range_gate == t.RangeGate)
							{
								sb.Append(string.Format("{2} @({0},{1})\n{3}\n",
									(CenterBase > 0 && t.BinPos >= CenterBase) ? t.BinPos - 2 * CenterBase : t.BinPos,
									t.RangeGate, getName(t.Type),
									TooltipUMRRTargetTextCreator(new
										DescriptionHelper.ObjectType(tgt.GetType(),
										DescriptionHelper.FieldTypeSelector.None),
									tgt, fieldSelection)));
							}
						}
					}
					break;

				case Types.validRawTarget:
				case Types.deletedRawTarget:
				case Types.validSTGRawTarget:
				case Types.deletedSTGRawTarget:
					{
						if (umrrOutput.as_raw_target_lists == null) return null; // crash prevent

						var nofpeaks = umrrOutput.as_raw_target_lists[0].u16_nof_targets;
						if (nofpeaks > 600) nofpeaks = 600; // crash prevent

						for (int n = 0; n < nofpeaks; n++)
						{
							var tgt = umrrOutput.as_raw_target_lists[0].as_raw_target[n];

							// Raw targets must match bin, gate and the kind derived from their
							// status and deletion fields, so a valid and a deleted raw target at
							// one cell are told apart.
							var plott = new PlotTarget(tgt);
							if (tgt.u16_abs_binpos == t.BinPos &&
								tgt.u16_range_gate == t.RangeGate &&
								t.Type == plott.Type)
							{
								sb.Append(string.Format("{2} @({0},{1})\n{3}\n",
									(CenterBase > 0 && t.BinPos >= CenterBase) ? t.BinPos - 2 * CenterBase : t.BinPos,
									t.RangeGate, getName(t.Type),
									TooltipUMRRTargetTextCreator(new
										DescriptionHelper.ObjectType(tgt.GetType(),
										DescriptionHelper.FieldTypeSelector.None),
									tgt, fieldSelection)));
							}
						}
					}
					break;

				case Types.stgSTTarget:
				case Types.stgLTTarget:
					{
						// listpos is only ever 0 or 1 here. A list count equal to listpos is
						// rejected by this check.
						if (listpos > 2 || umrrOutput.s_stgTgtLists.u16_nofStgTargetLists <= listpos) return null; // crash prevent

						var noftargets = umrrOutput.s_stgTgtLists.as_stgTargetLists[listpos].u16_nofStgTargets;
						if (noftargets > 1000) noftargets = 1000; // crash prevent

						// The header prints the raw cell indices x and y rather than the mirrored
						// BinPos and RangeGate used for matching.
						for (int n = 0; n < noftargets; n++)
						{
							var tgt = umrrOutput.s_stgTgtLists.as_stgTargetLists[listpos].as_stgTargets[n];

							if (new PlotTarget(tgt, t.Type, ref umrrOutput.s_stgGrid).Equals(t))
							{
								sb.Append(string.Format("{2} @({0},{1})\n{3}\n",
									tgt.s_stgCellIndex.u16_x, tgt.s_stgCellIndex.u16_y,
									getName(t.Type),
									TooltipUMRRTargetTextCreator(new
										DescriptionHelper.ObjectType(tgt.GetType(),
										DescriptionHelper.FieldTypeSelector.None),
									tgt, fieldSelection)));
							}
						}
					}
					break;
			}
			return sb.ToString();
		}

		/// <summary>
		/// Unlike the detection overload, the record is picked directly by ObjectNumber (and
		/// SensorNumber for tracking targets and raw targets) with no position match. ObjectNumber
		/// is used as the index as it stands. Kinds without a case, and missing source lists,
		/// return null.
		/// </summary>
		public static string TooltipTargetTextCreator(
			Target t, List<string> fieldSelection, TRACKING_OUTPUT trackingOutput, DETECTION_OUTPUT umrrOutput)
		{
			var listpos = GetListPos(t.Type);

			var message = new System.Text.StringBuilder();
			object tg = null;
			switch (t.Type)
			{
				case Types.t_tObject:
					if (trackingOutput.s_objects_tracking_pc.as_obj == null) return null;
					tg = trackingOutput.s_objects_tracking_pc.as_obj[t.ObjectNumber];
					break;
				    
				case Types.t_ttTarget:
					if (trackingOutput.as_target_buffer_pc == null ||
						trackingOutput.as_target_buffer_pc.Length <= t.SensorNumber) return null;
					tg = trackingOutput.as_target_buffer_pc[t.SensorNumber].as_tgt[t.ObjectNumber];
					break;

				case Types.validExtTarget:
				case Types.deletedExtTarget:
				case Types.MatchExtTarget:
				case Types.MatchCluster1ExtTarget:
					if (umrrOutput.as_ext_target_lists_data == null) return null;
					tg = umrrOutput.as_ext_target_lists[0].as_ext_target_list_seq[0].as_ext_target_list[0].as_ext_target[t.ObjectNumber];
					break;

				case Types.validRawTarget:
				case Types.deletedRawTarget:
				case Types.validSTGRawTarget:
				case Types.deletedSTGRawTarget:
					if (umrrOutput.as_raw_target_lists == null ||
						umrrOutput.as_raw_target_lists.Length <= t.SensorNumber) return null;
					tg = umrrOutput.as_raw_target_lists[t.SensorNumber].as_raw_target[t.ObjectNumber];
					break;

				case Types.specTargets:
					if (umrrOutput.as_spezial_tgt_list == null) return null;
					tg = umrrOutput.as_spezial_tgt_list[0].as_spezial_tgt[t.ObjectNumber];
					break;

				case Types.Peak:
					if (umrrOutput.as_peak_lists == null) return null;
					tg = umrrOutput.as_peak_lists[0].as_peaks[t.ObjectNumber];
					break;
			}

			if (tg == null) return null;

			// The field description here is built from the record instance with -1 and 600 as
			// arguments, unlike the type-based descriptions in the detection overload.
			message.Append(string.Format("{1} (Nr. {0})\n{2}\n",
				t.ObjectNumber, getName(t.Type),
				TooltipUMRRTargetTextCreator(new
					DescriptionHelper.ObjectType(tg, -1, 600),
					tg, fieldSelection)));

			return message.ToString();
		}

		/// <summary>
		/// Appends only when no entry is equal by kind, bin and gate, so the first of several equal
		/// targets is the one kept; the check is a linear scan.
		/// </summary>
		public static void AddExclusiveTarget(List<Target> list, Target target)
		{
			foreach (Target t in list)
				if (t.Equals(target))
					return;

			list.Add(target);
		}
	}

	/// <summary>
	/// Adds the plotted value y, an angle, a vertical extent factor and symbol settings. Each
	/// overload taking a value v first classifies the record through its single-record overload,
	/// then stores v.
	/// </summary>
	public class PlotTarget : Target
	{
		public double y;
		public double Angle { get; set; }
		public double ExtentYFactor { get; set; }
		public TargetSymbol.Settings Settings { get; set; }

		/// <summary>
		/// Starts as invalid with angle 0 and extent factor 1; every record constructor chains here
		/// before classifying.
		/// </summary>
		public PlotTarget()
		{
			Type = Types.invalid;
			Angle = 0;
			ExtentYFactor = 1;
		}

		public PlotTarget(PC_DET_EXT_TARGET T, double v)
			: this(T)
		{
			y = v;
		}

		/// <summary>
		/// Order decides the kind: a deletion type above 0 wins even when a match partner is set.
		/// With a partner (index 0 or more), cluster type above 1 gives MatchExtTarget and exactly
		/// 1 gives MatchCluster1ExtTarget. With no partner, or with partner and cluster type 0, the
		/// target stays valid.
		/// </summary>
		public PlotTarget(PC_DET_EXT_TARGET T)
			: this()
		{
			GetBinGate(T, out BinPos, out RangeGate);

			Type = Types.validExtTarget;

			if (T.u16_deltype > 0)
			{
				Type = Types.deletedExtTarget;
				return;
			}

			if (T.i16_matchpartner >= 0)
			{
				if (T.u16_clustertype > 1)
				{
					Type = Types.MatchExtTarget;
					return;
				}

				if (T.u16_clustertype == 1)
				{
					Type = Types.MatchCluster1ExtTarget;
					return;
				}
			}
		}

		public PlotTarget(PC_RAW_TARGET T, double v)
			: this(T)
		{
			y = v;
		}

		public PlotTarget(PC_RAW_TARGET T)
			: this()
		{
			GetBinGate(T, out BinPos, out RangeGate);

			// Bit 36 of the status word (mask 0x1000000000) selects the STG raw kinds, and the
			// deletion type then chooses deleted or valid within the chosen pair.
			Type = (T.u64_status & 0x1000000000UL) == 0x1000000000UL ?
				(T.u16_deltype > 0 ? Types.deletedSTGRawTarget : Types.validSTGRawTarget) :
				(T.u16_deltype > 0 ? Types.deletedRawTarget : Types.validRawTarget);
		}

		public PlotTarget(PC_FFT2D_PEAK P, double v)
			: this(P)
		{
			y = v;
		}

		public PlotTarget(PC_FFT2D_PEAK P)
			: this()
		{
			Type = Types.Peak;
			GetBinGate(P, out BinPos, out RangeGate);
		}

		public PlotTarget(PC_FFT2D_PEAK P, Types T, double v)
			: this(P, T)
		{
			y = v;
		}

		public PlotTarget(PC_FFT2D_PEAK P, Types T)
			: this()
		{
			// Any kind other than SCPeak is stored as Peak.
			Type = T == Types.SCPeak ? Types.SCPeak : Types.Peak;
			GetBinGate(P, out BinPos, out RangeGate);
		}

		public PlotTarget(PC_STG_TARGET P, Types T, ref PC_STG_GRID grid, double v)
			: this(P, T, ref grid)
		{
			y = v;
		}

		/// <summary>
		/// The kind is taken as given, and it decides whether GetBinGate mirrors the grid cell
		/// index.
		/// </summary>
		public PlotTarget(PC_STG_TARGET P, Types T, ref PC_STG_GRID grid)
			: this()
		{
			Type = T;
			GetBinGate(P, T, ref grid, out BinPos, out RangeGate);
		}
	}

	/// <summary>
	/// Settings for target symbols.
	/// </summary>
	public class TargetSymbol
	{
		/// <summary>
		/// Builds a new dictionary on each call, so callers may change it freely. It holds 13
		/// entries: invalid plus the detection, raw, peak and stationary kinds. Tracking, special
		/// and list kinds have no entry. Each entry uses the default shape and size with the colour
		/// from getColor.
		/// </summary>
		public static Dictionary<Target.Types, Settings> getDefaultSymbolSettings()
		{
			return new Dictionary<Target.Types, Settings>() { 
			{ Target.Types.invalid, new Settings() { color = Target.getColor(Target.Types.invalid) } },
			{ Target.Types.deletedExtTarget, new Settings() { color = Target.getColor(Target.Types.deletedExtTarget) } },
			{ Target.Types.deletedRawTarget, new Settings() { color = Target.getColor(Target.Types.deletedRawTarget) } },
			{ Target.Types.deletedSTGRawTarget, new Settings() { color = Target.getColor(Target.Types.deletedSTGRawTarget) } },
			{ Target.Types.MatchCluster1ExtTarget, new Settings() { color = Target.getColor(Target.Types.MatchCluster1ExtTarget) } },
			{ Target.Types.MatchExtTarget, new Settings() { color = Target.getColor(Target.Types.MatchExtTarget) } },
			{ Target.Types.Peak, new Settings() { color = Target.getColor(Target.Types.Peak) } },
			{ Target.Types.SCPeak, new Settings() { color = Target.getColor(Target.Types.SCPeak) } },
			{ Target.Types.validExtTarget, new Settings() { color = Target.getColor(Target.Types.validExtTarget) } },
			{ Target.Types.validRawTarget, new Settings() { color = Target.getColor(Target.Types.validRawTarget) } },
			{ Target.Types.validSTGRawTarget, new Settings() { color = Target.getColor(Target.Types.validSTGRawTarget) } },
			{ Target.Types.stgLTTarget, new Settings() { color = Target.getColor(Target.Types.stgLTTarget) } },
			{ Target.Types.stgSTTarget, new Settings() { color = Target.getColor(Target.Types.stgSTTarget) } }
			};
		}

		/// <summary>
		/// Keeps invalid always and drops every other kind not in the active list;
		/// activeTargetTypes must not be null. The keys are copied first because removing from a
		/// Dictionary while enumerating its Keys throws.
		/// </summary>
		public static Dictionary<Target.Types, Settings> getDefaultSymbolSettings(List<Target.Types> activeTargetTypes)
		{
			var settings = getDefaultSymbolSettings();

			foreach (Target.Types type in new List<Target.Types>(settings.Keys))
			{
				if (type != Target.Types.invalid && !activeTargetTypes.Contains(type))
					settings.Remove(type);
			}

			return settings;
		}

		/// <summary>
		/// The converter lets a property grid expand the shape, size and colour of a settings value
		/// in place.
		/// </summary>
		[Serializable]
		[TypeConverter(typeof(ExpandableObjectConverter))]
		public class Settings
		{
			public Shapes shape { get; set; }
			public int size { get; set; }
			public Color color { get; set; }

			/// <summary>
			/// Defaults are a size-6 AntiqueWhite star; the default dictionaries replace the colour
			/// but keep shape and size.
			/// </summary>
			public Settings()
			{
				size = 6;
				color = Color.AntiqueWhite;
				shape = Shapes.Star;
			}

			/// <summary>
			/// Shows the settings as shape, then size and colour in parentheses, for display in a
			/// property grid.
			/// </summary>
			public override string ToString()
			{
				return string.Format("{0}({1}, {2})", shape, size, color);
			}
		}

		public enum Shapes
		{
			Star = 0,
			Box = 1,
			Diamond = 2,
			Cross = 3,
			XCross = 4,
			UpTriangle = 5,
			DownTriangle = 6,
			Beam = 7,
			Hexagon = 8,
			Octagon = 9,
			FromType = 254,
			None = 255
		}
	}
}
