using SmartFrame.App.Manager;

namespace SmartFrame.Modules.HW.Helper.AuxilaryFct
{
	public class AuxiliaryFctCommon
	{
		#region singelton
		private static AuxiliaryFctCommon instance = null;
		/// <summary>
		/// Created on first access and shared from then on.
		/// </summary>
		public static AuxiliaryFctCommon Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new AuxiliaryFctCommon();
				}
				return instance;
			}
		}
		#endregion //singelton

		#region public functions

		public string GetText(bool bValue)
		{
			if (bValue == true)
				return "On";
			else
				return "Off";
		}

		/// <summary>
		/// Function to round a value to the given decimal places
		/// </summary>
		/// <param name="fValue">Value to round</param>
		/// <param name="iDecPlaces">Decimal places</param>
		public float Round(float fValue, int iDecPlaces)
		{
			// Limitation:
			if (iDecPlaces > 10)
				iDecPlaces = 10;

			// Calculation process:
			return System.Convert.ToSingle(System.Convert.ToInt32(fValue * System.Math.Pow(10, iDecPlaces)))
				/ System.Convert.ToSingle(System.Math.Pow(10, iDecPlaces));
		}


		public bool CheckValue(string strData, ref string strValue, string strMsg, int iDecPlaces)
		{
			double dValue;

			try
			{
				// Commas become dots before parsing, so the text is read with a dot as decimal
				// separator. The result is written back with a dot, e.g. "1.236" at 2 places gives
				// "1.24".
				dValue = System.Convert.ToDouble(strData.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
				// Math.Round rounds halves to even, so 2.5 at 0 places gives 2.
				dValue = System.Math.Round(dValue, iDecPlaces);
			}
			catch
			{
                // On failure, null input included, the error is reported and strValue is left
                // unchanged.
                ErrorManager.Instance.HandleError("Wrong value entered: " + strMsg + ". \nNumber expected.", SwitchLevel.Warning);
				
				return false;
			}

			strValue = System.Convert.ToString(dValue).Replace(",", ".");
			return true;
		}

		/// <summary>
		/// Same check, but the message is handed back in strMsg instead of being reported.
		/// strChan_Val is the label in that message on input and the formatted value on output.
		/// </summary>
		public bool CheckValueHMP(string strData, ref string strChan_Val, ref string strMsg, int iDecPlaces)
		{
			double dValue;

			try
			{
				dValue = System.Convert.ToDouble(strData.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
				dValue = System.Math.Round(dValue, iDecPlaces);
				strMsg = string.Empty;
			}
			catch
			{
				strMsg = strChan_Val + ": Wrong value entered. Number expected";
				return false;
			}

			strChan_Val = System.Convert.ToString(dValue).Replace(",", ".");
			return true;
		}
		#endregion
	}
}
