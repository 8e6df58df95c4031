using System.ComponentModel;

namespace SmartFrame.Modules.DataPro.UMRR
{
	#region PC_SPRAY_DATA

	/// <summary>
	/// Spray counters.
	/// </summary>
	public struct PC_SPRAY_DATA
	{
		/** average number of cells with range gate and beam index */
		[Description("durchschnittliche Trefferanzahl")]
		public ushort u16_avg_hits;
		/** number of cells with range gate and beam index signalling spray in this cycle */
		[Description("aktuelle Trefferanzahl")]
		public ushort u16_current_hits;
		/** number of successive cycles signalling spray */
		[Description("Zyklen mit ausreichend Treffern")]
		public ushort u16_cycles;
	}
	#endregion
}
