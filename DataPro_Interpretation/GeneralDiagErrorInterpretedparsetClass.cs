using System;

namespace SmartFrame.Modules.DataPro.Interpretation
{
	/// <summary>
	/// General diagnostic error parameter set. Fields are filled by signal name; version 5 and
	/// later sets run over two more messages than version 1.
	/// </summary>
	public class GeneralDiagErrorInterpretedparsetClass : ICloneable
	{
		[System.ComponentModel.Description("Parset_Version")]
		public Object Parset_Version = null;

		/// <summary>
		/// 0 while the version signal has not been read.
		/// </summary>
		public static int GetVersion(GeneralDiagErrorInterpretedparsetClass wps)
		{
			return wps.Parset_Version == null ? 0 : Convert.ToInt32(wps.Parset_Version);
		}

		public object Clone()
		{
			return (this.MemberwiseClone() as GeneralDiagErrorInterpretedparsetClass);
		}
	}
}
