using System.ComponentModel;

namespace SmartFrame.Modules.DataPro.UMRR
{
	#region PC_STG_UMRR
	/// <summary>
	/// Per-sensor transforms. Each forward matrix is paired with its reverse, so the pairs should
	/// be updated together.
	/// </summary>
	public struct PC_STG_UMRR
	{
		[Description("Sensor CS")]
		public PC_CS_CART_DEG		s_sensorCsInVehicleCs;					//samllest preferred format to use in stg
		[Description("Sensor2Vehicle TF")]
		public PC_CS_TF_CART		s_sensorToVehicleTransformationMatrix;	//Transfornmationmatrix Sensor to Vehicle		//calculated by stg
		[Description("Sensor2STG TF")]
		public PC_CS_TF_CART		s_sensorToStgTransformationMatrix;		//sensor 2 STG								//calculated by stg
		[Description("Vehicle2Sensor TF")]
		public PC_CS_TF_CART		s_vehicleToSensorTransformationMatrix;	//reverse Vehicle->Sensor						//calculated by stg
		[Description("STG2Sensor TF")]
		public PC_CS_TF_CART		s_stgToSensorTransformationMatrix;		//reverse stg->Sensor							//calculated by stg
	};
	#endregion
}
