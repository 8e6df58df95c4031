using System.Runtime.InteropServices;
using System.ComponentModel;

namespace SmartFrame.Modules.DataPro.UMRR
{
	#region PC_STG_GRID
	/// <summary>
	/// 64000 cells are embedded inline, so this struct is very large. The valid part is given by
	/// s_nofCells, where u32_tot normally equals x times y.
	/// </summary>
	public struct PC_STG_GRID
	{
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 64000)]
		[Description("Cells")]
		public PC_STG_CELL[]					as_cells;				//CellGrid
		[Description("Nof Cells")]
		public PC_STG_NOF_ELEMS					s_nofCells;				//Cell Dimensions
		[Description("Cell CS Origin")]
		public PC_STG_INDEX						s_stgCsOriginCell;		//CA Origin Cell
		[Description("Cell Size")]
		public PC_STG_SIZE						s_cellSize;				//CA Cell Size
		[Description("Vehicle CS")]
		public PC_CS_CART_DEG					s_vehicleCs;			//CA Vehicle
		[Description("Vehicle2STG TF")]
		public PC_CS_TF_CART					s_vehicleToStgTransformationMatrix;				//TF VCS 2 STG
		[Description("STG2Vehicle TF")]
		public PC_CS_TF_CART					s_stgToVehicleTransformationMatrix;				//TF STG 2 VCS
		[Description("Reloc CS Origin")]
		public PC_CS_POS_CART					s_relocationStgCsOrigin;				//Relocation request
		[Description("Reloc Thr Cells")]
		public PC_STG_INDEX						s_relocationThresholdNofCells;			//Relocation Threshold in Cells
		/// <summary>
		/// Sensor slots are capped at 16, the same limit as as_tgtSensorProps in PC_STG_TARGET.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
		[Description("UMRR")]
		public PC_STG_UMRR[]					as_stgSensor;							//Relative positionsd of the UMRR 
	}
	#endregion
}
