/*
 * Holds interpreted values for a PLL state and a software configuration, each as an untyped Object
 * field tagged with a Description whose text matches the field name. Both classes clone through
 * MemberwiseClone, so a copy points at the same value objects as its source. The configuration
 * class can also be flattened into a string-keyed dictionary by a static method that lists every
 * field by hand. Fields start as null and keep that value unless something assigns them.
 */
using System;
using System.Collections.Generic;

namespace SmartFrame.Modules.DataPro.Interpretation
{
	/// <summary>
	/// PLL status values whose field names all start with C0_, each one an Object that may hold any
	/// type.
	/// </summary>
	public class GeneralPLLInterpretedparsetClass : ICloneable
	{
		/// <summary>
		/// The Description text equals the field name, so a label read through reflection matches
		/// the field name exactly.
		/// </summary>
		[System.ComponentModel.Description("C0_PLL_Owner")]
		public Object C0_PLL_Owner = null;
		/// <summary>
		/// Each field stays null until set, and a null value is copied as null by Clone.
		/// </summary>
		[System.ComponentModel.Description("C0_Nof_Linearisation")]
		public Object C0_Nof_Linearisation = null;
		[System.ComponentModel.Description("C0_Nof_Mittenfrequenz_Regelung")]
		public Object C0_Nof_Mittenfrequenz_Regelung = null;
		[System.ComponentModel.Description("C0_Nof_Searches")]
		public Object C0_Nof_Searches = null;
		[System.ComponentModel.Description("C0_Measure_State")]
		public Object C0_Measure_State = null;
		[System.ComponentModel.Description("C0_Control_Flag")]
		public Object C0_Control_Flag = null;
		[System.ComponentModel.Description("C0_RAW_FREQ_SELECT_CT")]
		public Object C0_RAW_FREQ_SELECT_CT = null;
		/// <summary>
		/// Point-related fields follow the same Object-and-Description pattern as the others, with
		/// no typing or range checks.
		/// </summary>
		[System.ComponentModel.Description("C0_Last_SuccMeasurement")]
		public Object C0_Last_SuccMeasurement = null;
		[System.ComponentModel.Description("C0_MeasurePoint")]
		public Object C0_MeasurePoint = null;
		[System.ComponentModel.Description("C0_Point_NofMeasurement")]
		public Object C0_Point_NofMeasurement = null;
		[System.ComponentModel.Description("C0_Point_SuccMeasurement")]
		public Object C0_Point_SuccMeasurement = null;
		[System.ComponentModel.Description("C0_Point_CenterDacPos")]
		public Object C0_Point_CenterDacPos = null;
		[System.ComponentModel.Description("C0_Point_FiltDacPos")]
		public Object C0_Point_FiltDacPos = null;
		[System.ComponentModel.Description("C0_Point_FiltDacPosChange")]
		public Object C0_Point_FiltDacPosChange = null;
		[System.ComponentModel.Description("C0_Point_MaxPosDiff")]
		public Object C0_Point_MaxPosDiff = null;

		/// <summary>
		/// A shallow copy: both instances share the same Object references, and replacing a field
		/// on the copy leaves the source unchanged.
		/// </summary>
		public object Clone()
		{
			return (this.MemberwiseClone() as GeneralPLLInterpretedparsetClass);
		}
	}

	/// <summary>
	/// Software configuration values as untyped Objects, plus a helper that exposes them as a
	/// name-to-value dictionary.
	/// </summary>
	public class GeneralSWConfigInterpretedparsetClass : ICloneable
	{
		/// <summary>
		/// Each Description label repeats the field name; GetValuesDictionary uses the same text as
		/// its keys.
		/// </summary>
		[System.ComponentModel.Description("Parset_Version")]
		public Object Parset_Version = null;
		[System.ComponentModel.Description("Parameter_Version")]
		public Object Parameter_Version = null;
		[System.ComponentModel.Description("Reserve")]
		public Object Reserve = null;
		/// <summary>
		/// The raw_tgt_ fields are plain Objects, and nothing here checks or converts their
		/// contents.
		/// </summary>
		[System.ComponentModel.Description("raw_tgt_Spec_Version")]
		public Object raw_tgt_Spec_Version = null;
		[System.ComponentModel.Description("raw_tgt_range_res")]
		public Object raw_tgt_range_res = null;
		[System.ComponentModel.Description("raw_tgt_speed_res")]
		public Object raw_tgt_speed_res = null;
		[System.ComponentModel.Description("raw_tgt_level_select")]
		public Object raw_tgt_level_select = null;
		[System.ComponentModel.Description("raw_tgt_encoding_scheme")]
		public Object raw_tgt_encoding_scheme = null;
		[System.ComponentModel.Description("raw_tgt_level_select_1G")]
		public Object raw_tgt_level_select_1G = null;
		/// <summary>
		/// Like every field in this class, it defaults to null and appears in the dictionary even
		/// while unset.
		/// </summary>
		[System.ComponentModel.Description("OBJECT_LIST_CAN_SPEC")]
		public Object OBJECT_LIST_CAN_SPEC = null;
		[System.ComponentModel.Description("TR_USE_ELEVATION")]
		public Object TR_USE_ELEVATION = null;
		[System.ComponentModel.Description("TR_SELF_CALIBRATION_ACTIVE")]
		public Object TR_SELF_CALIBRATION_ACTIVE = null;
		[System.ComponentModel.Description("VEHICLE_DATA_CAN_SPEC")]
		public Object VEHICLE_DATA_CAN_SPEC = null;
		[System.ComponentModel.Description("VEHICLE_CAN")]
		public Object VEHICLE_CAN = null;
		/// <summary>
		/// The MAX_ fields are stored as they are given, with no bound applied here.
		/// </summary>
		[System.ComponentModel.Description("MAX_NOF_CANS")]
		public Object MAX_NOF_CANS = null;
		[System.ComponentModel.Description("MAX_SMS_CHIPS")]
		public Object MAX_SMS_CHIPS = null;
		[System.ComponentModel.Description("MAX_VIRTUAL_SENSORS")]
		public Object MAX_VIRTUAL_SENSORS = null;
		[System.ComponentModel.Description("MAX_NOF_UMRRS")]
		public Object MAX_NOF_UMRRS = null;
		/// <summary>
		/// ACTIVE_ fields keep whatever object the filling code puts in them.
		/// </summary>
		[System.ComponentModel.Description("ACTIVE_HARDWARE")]
		public Object ACTIVE_HARDWARE = null;
		[System.ComponentModel.Description("ACTIVE_HARDWARE_MOD")]
		public Object ACTIVE_HARDWARE_MOD = null;
		[System.ComponentModel.Description("ACTIVE_ANTENNA")]
		public Object ACTIVE_ANTENNA = null;
		/// <summary>
		/// CAN1 through CAN5 each declare the same four settings: TX and RX data selectors and TX
		/// and RX queue maxima.
		/// </summary>
		[System.ComponentModel.Description("CAN1_TX_DATA_SELECTOR")]
		public Object CAN1_TX_DATA_SELECTOR = null;
		[System.ComponentModel.Description("CAN1_MAX_TX_MB_IN_QUEUE")]
		public Object CAN1_MAX_TX_MB_IN_QUEUE = null;
		[System.ComponentModel.Description("CAN1_RX_DATA_SELECTOR")]
		public Object CAN1_RX_DATA_SELECTOR = null;
		[System.ComponentModel.Description("CAN1_MAX_RX_MB_IN_QUEUE")]
		public Object CAN1_MAX_RX_MB_IN_QUEUE = null;
		[System.ComponentModel.Description("CAN2_TX_DATA_SELECTOR")]
		public Object CAN2_TX_DATA_SELECTOR = null;
		[System.ComponentModel.Description("CAN2_MAX_TX_MB_IN_QUEUE")]
		public Object CAN2_MAX_TX_MB_IN_QUEUE = null;
		[System.ComponentModel.Description("CAN2_RX_DATA_SELECTOR")]
		public Object CAN2_RX_DATA_SELECTOR = null;
		[System.ComponentModel.Description("CAN2_MAX_RX_MB_IN_QUEUE")]
		public Object CAN2_MAX_RX_MB_IN_QUEUE = null;
		[System.ComponentModel.Description("CAN3_TX_DATA_SELECTOR")]
		public Object CAN3_TX_DATA_SELECTOR = null;
		[System.ComponentModel.Description("CAN3_MAX_TX_MB_IN_QUEUE")]
		public Object CAN3_MAX_TX_MB_IN_QUEUE = null;
		[System.ComponentModel.Description("CAN3_RX_DATA_SELECTOR")]
		public Object CAN3_RX_DATA_SELECTOR = null;
		[System.ComponentModel.Description("CAN3_MAX_RX_MB_IN_QUEUE")]
		public Object CAN3_MAX_RX_MB_IN_QUEUE = null;
		[System.ComponentModel.Description("CAN4_TX_DATA_SELECTOR")]
		public Object CAN4_TX_DATA_SELECTOR = null;
		[System.ComponentModel.Description("CAN4_MAX_TX_MB_IN_QUEUE")]
		public Object CAN4_MAX_TX_MB_IN_QUEUE = null;
		[System.ComponentModel.Description("CAN4_RX_DATA_SELECTOR")]
		public Object CAN4_RX_DATA_SELECTOR = null;
		[System.ComponentModel.Description("CAN4_MAX_RX_MB_IN_QUEUE")]
		public Object CAN4_MAX_RX_MB_IN_QUEUE = null;
		[System.ComponentModel.Description("CAN5_TX_DATA_SELECTOR")]
		public Object CAN5_TX_DATA_SELECTOR = null;
		[System.ComponentModel.Description("CAN5_MAX_TX_MB_IN_QUEUE")]
		public Object CAN5_MAX_TX_MB_IN_QUEUE = null;
		[System.ComponentModel.Description("CAN5_RX_DATA_SELECTOR")]
		public Object CAN5_RX_DATA_SELECTOR = null;
		[System.ComponentModel.Description("CAN5_MAX_RX_MB_IN_QUEUE")]
		public Object CAN5_MAX_RX_MB_IN_QUEUE = null;

		/// <summary>
		/// Copies all 41 fields into a new dictionary keyed by field name, so callers can look up
		/// values by name instead of by field.
		/// </summary>
		public static Dictionary<string, Object> GetValuesDictionary(GeneralSWConfigInterpretedparsetClass SwConfigWorkparset)
		{
			// A new dictionary is built on every call, so changing it does not affect the source
			// object.
			Dictionary<string, Object> values = new Dictionary<string, Object>();
			// A null argument returns an empty dictionary, not null, so callers can iterate the
			// result without a null check.
			if (SwConfigWorkparset != null)
			{
				// Dictionary.Add throws on a duplicate key, so any key added here must be distinct
				// from the others.
				values.Add("Parset_Version", SwConfigWorkparset.Parset_Version);
				values.Add("Parameter_Version", SwConfigWorkparset.Parameter_Version);
				values.Add("Reserve", SwConfigWorkparset.Reserve);
				values.Add("raw_tgt_Spec_Version", SwConfigWorkparset.raw_tgt_Spec_Version);
				values.Add("raw_tgt_range_res", SwConfigWorkparset.raw_tgt_range_res);
				values.Add("raw_tgt_speed_res", SwConfigWorkparset.raw_tgt_speed_res);
				// Null field values are stored as null entries, so a key is present even when its
				// value is unset.
				values.Add("raw_tgt_level_select", SwConfigWorkparset.raw_tgt_level_select);
				values.Add("raw_tgt_encoding_scheme", SwConfigWorkparset.raw_tgt_encoding_scheme);
				values.Add("raw_tgt_level_select_1G", SwConfigWorkparset.raw_tgt_level_select_1G);
				values.Add("OBJECT_LIST_CAN_SPEC", SwConfigWorkparset.OBJECT_LIST_CAN_SPEC);
				values.Add("TR_USE_ELEVATION", SwConfigWorkparset.TR_USE_ELEVATION);
				values.Add("TR_SELF_CALIBRATION_ACTIVE", SwConfigWorkparset.TR_SELF_CALIBRATION_ACTIVE);
				values.Add("VEHICLE_DATA_CAN_SPEC", SwConfigWorkparset.VEHICLE_DATA_CAN_SPEC);
				values.Add("VEHICLE_CAN", SwConfigWorkparset.VEHICLE_CAN);
				values.Add("MAX_NOF_CANS", SwConfigWorkparset.MAX_NOF_CANS);
				values.Add("MAX_SMS_CHIPS", SwConfigWorkparset.MAX_SMS_CHIPS);
				values.Add("MAX_VIRTUAL_SENSORS", SwConfigWorkparset.MAX_VIRTUAL_SENSORS);
				// A field declared in the class but not added here is left out of the dictionary.
				values.Add("MAX_NOF_UMRRS", SwConfigWorkparset.MAX_NOF_UMRRS);
				values.Add("ACTIVE_HARDWARE", SwConfigWorkparset.ACTIVE_HARDWARE);
				values.Add("ACTIVE_HARDWARE_MOD", SwConfigWorkparset.ACTIVE_HARDWARE_MOD);
				values.Add("ACTIVE_ANTENNA", SwConfigWorkparset.ACTIVE_ANTENNA);
				// The five CAN blocks add four keys each, 20 entries in total, following the same
				// order as their declarations.
				values.Add("CAN1_TX_DATA_SELECTOR", SwConfigWorkparset.CAN1_TX_DATA_SELECTOR);
				values.Add("CAN1_MAX_TX_MB_IN_QUEUE", SwConfigWorkparset.CAN1_MAX_TX_MB_IN_QUEUE);
				values.Add("CAN1_RX_DATA_SELECTOR", SwConfigWorkparset.CAN1_RX_DATA_SELECTOR);
				values.Add("CAN1_MAX_RX_MB_IN_QUEUE", SwConfigWorkparset.CAN1_MAX_RX_MB_IN_QUEUE);
				values.Add("CAN2_TX_DATA_SELECTOR", SwConfigWorkparset.CAN2_TX_DATA_SELECTOR);
				values.Add("CAN2_MAX_TX_MB_IN_QUEUE", SwConfigWorkparset.CAN2_MAX_TX_MB_IN_QUEUE);
				values.Add("CAN2_RX_DATA_SELECTOR", SwConfigWorkparset.CAN2_RX_DATA_SELECTOR);
				values.Add("CAN2_MAX_RX_MB_IN_QUEUE", SwConfigWorkparset.CAN2_MAX_RX_MB_IN_QUEUE);
				values.Add("CAN3_TX_DATA_SELECTOR", SwConfigWorkparset.CAN3_TX_DATA_SELECTOR);
				values.Add("CAN3_MAX_TX_MB_IN_QUEUE", SwConfigWorkparset.CAN3_MAX_TX_MB_IN_QUEUE);
				values.Add("CAN3_RX_DATA_SELECTOR", SwConfigWorkparset.CAN3_RX_DATA_SELECTOR);
				values.Add("CAN3_MAX_RX_MB_IN_QUEUE", SwConfigWorkparset.CAN3_MAX_RX_MB_IN_QUEUE);
				values.Add("CAN4_TX_DATA_SELECTOR", SwConfigWorkparset.CAN4_TX_DATA_SELECTOR);
				values.Add("CAN4_MAX_TX_MB_IN_QUEUE", SwConfigWorkparset.CAN4_MAX_TX_MB_IN_QUEUE);
				values.Add("CAN4_RX_DATA_SELECTOR", SwConfigWorkparset.CAN4_RX_DATA_SELECTOR);
				values.Add("CAN4_MAX_RX_MB_IN_QUEUE", SwConfigWorkparset.CAN4_MAX_RX_MB_IN_QUEUE);
				values.Add("CAN5_TX_DATA_SELECTOR", SwConfigWorkparset.CAN5_TX_DATA_SELECTOR);
				values.Add("CAN5_MAX_TX_MB_IN_QUEUE", SwConfigWorkparset.CAN5_MAX_TX_MB_IN_QUEUE);
				values.Add("CAN5_RX_DATA_SELECTOR", SwConfigWorkparset.CAN5_RX_DATA_SELECTOR);
				values.Add("CAN5_MAX_RX_MB_IN_QUEUE", SwConfigWorkparset.CAN5_MAX_RX_MB_IN_QUEUE);
			}
			// For a non-null argument the result holds 41 entries, one for each field.
			return values;
		}
		public object Clone()
		{
			// Only the references are copied, so the copy and the source share the same value
			// objects until a field on either one is reassigned.
			return (this.MemberwiseClone() as GeneralSWConfigInterpretedparsetClass);
		}
	}
}
