using System.ComponentModel;
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
	#region PC_SBD_DATA

	/// <summary>
	/// Sideband detection result. The German labels are the display texts and are kept as they are.
	/// </summary>
	public struct PC_SBD_DATA
	{
		/** range distribution (rough target distribution in each range gate) */
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
		[Description("Rohzielverteilung je Entfernungsgate")]
		public ushort[] au16_range_dist;
		/** average percentage of cells with range gate target candidates */
		[Description("durchschnittliche Trefferdichte")]
		public ushort u16_avg_perc_hit;
		/** noise amplitude of the overall spectrum, estimated within the sideband detection */
		[Description("Rauschen Gesamtspektrum")]
		public ushort u16_noise;
		/** max. power amplitude of a target candidate belonging to receiving channel 0, used to evaluate the sensor range */
		[Description("Auslenkung Gesamtspektrum")]
		public ushort u16_ampl;
		/** number of all targets with high range gate index(>25) regardless speed, excluding wideband range profile targets */
		[Description("Summe der Ziele in hoeheren Entfernungen")]
		public ushort u16_high_range_sum;
		/** number of cycles, where there is no target and no amplitude, used to switch off the sensor receiver gain */
		[Description("Zyklen ohne Ziele bei geringer Auslenkung")]
		public ushort u16_no_tgt_no_ampl_count;
		/** number of cycles with toggling gain (gain on) */
		[Description("Anteil Zyklen mit Verstaerkung an")]
		public ushort u16_gain_on;
		/** number of cycles with toggling gain (gain toggle) */
		[Description("Anteil Zyklen mit toggelnder Verstaerkung")]
		public ushort u16_gain_toggle;
		[Description("Zyklen mit hoher TDC deviation")]
		public ushort u16_tdc_dev_count;
		/** filtered energy value of tdc burst, calculated during sbd cycles */
		[Description("gefilterter Wert TDC Energy chirp 0")]
		public ushort u16_tdc_filt_energy_0;
		/** filtered energy value of tdc burst, calculated during sbd cycles */
		[Description("gefilterter Wert TDC Energy chirp 1")]
		public ushort u16_tdc_filt_energy_1;
		/** number of cycles where the measured value crosses the hard limit */
		[Description("Zyklen mit Abweichung TDC energy chirp 0")]
		public ushort u16_tdc_energy_warn_count_0;
		/** number of cycles where the measured value crosses the hard limit */
		[Description("Zyklen mit Abweichung TDC energy chirp 1")]
		public ushort u16_tdc_energy_warn_count_1;
		/** flag to detect spray, calculated within the sideband detection */
		[Description("Flag Gischterkennung")]
		public ushort u16_spray_warning;
		/** detection status after SBD */
		[Description("Status Detektion")]
		public ushort u16_status_det;
		/** distance of the detected guardrail, calculated within tracking */
		[Description("Reichweite des Leitplankentrackings")]
		public float f32_filt_range_gr;
		/** number of measurement cycles without updates from the guardrail tracking */
		[Description("Zyklen ohne Leitplankeninfo")]
		public ushort u16_nof_cycles_without_gr_range;
		/** number of targets, which are used for the guardrail tracking, 0 is possible */
		[Description("Ziele, die aus dem Leitplankentracking ausgewertet werden")]
		public ushort u16_nof_targets_gr;
		/** status of guardrail tracking */
		[Description("Status Tracking")]
		public ushort u16_status_tr;
		/** status of cycle (overall status) */
		[Description("Status gesamt")]
		public ushort u16_status;
		/** TDC data available in this cycle if set to TRUE */
		[Description("TDC Daten verfuegbar")]
		public ushort u16_tdc;
		/** detected spray available if set to TRUE */
		[Description("Gischt verfuegbar")]
		public ushort u16_spray;
		/** gain in u16_spray_warning available if set to TRUE */
		[Description("Verstaerkungsumschaltung verfuegbar")]
		public ushort u16_gain;
		/** guardrail in f32_filt_range_gr available if set to TRUE */
		[Description("Leitplankentracking verfuegbar")]
		public ushort u16_guardrail;
	};
	#endregion
}
