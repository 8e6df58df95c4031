using System;
using System.Collections;
using System.Text.RegularExpressions;
using SmartFrame.Util;
using SmartFrame.Modules.HW.Helper.AuxilaryFct;

namespace SmartFrame.Modules.HW.Helper.Ethernet
{
	/// <summary>
	/// Summary description for Instrument.
	/// </summary>
	public class TCPGPIBInstrument
	{
		#region private attributes

		// detected attributes:
		protected string fullIdentity			= "Not Assigned";
		protected ArrayList fullIdentityList	= new ArrayList();
		protected string model					= "Not Assigned";
		protected string manufacturer			= "Not Assigned";
		protected string serialNumber			= "Not Assigned";
		protected ArrayList optionsList			= new ArrayList();

		// GPIB information
		protected bool canIdentify	= true;
		protected int boardAddress;

		protected TCPGPIBCommandTerminators commandTerminators;

		// error handling 
		protected System.Collections.Generic.List<string> errorList = new System.Collections.Generic.List<string>();
		protected System.Collections.Generic.Dictionary<string, string> errorTypeList = new System.Collections.Generic.Dictionary<string, string>();

		private EthernetCommon.TCPIPHelper gpibTCPConverter;

		/// <summary>
		/// Unit suffixes that the Get...Terminator methods hand out. Fields never assigned stay
		/// null, and a null terminator is returned as it is.
		/// </summary>
		public struct TCPGPIBCommandTerminators
		{
			public string maHz;
			public string Hz;
			public string kHz;
			public string MHz;
			public string GHz;
			public string dBm;
			public string Watt;
			public string uVolt;
			public string mVolt;
			public string Volt;
			public string Percent;
			public string Minute;
			public string Second;
			public string MilliSecond;
			public string MultipleCommandSeperator;
		}

		/// <summary>
		/// Strings sent to the network-to-GPIB converter itself, not to the instrument. Address
		/// gets the decimal primary address appended, e.g. "++addr 5".
		/// </summary>
		private static class ConverterCmd
		{
			#region PUBLIC CONSTANTS
			public const string Address		= "++addr ";
			public const string AutoOn		= "++auto 1";
			public const string AutoOff		= "++auto 0";
			public const string Read        = "++read eoi";
			public const string Mode        = "++mode 1";

			public const string AskMode      = "++mode";
			public const string Version      = "++ver";
			#endregion
		}

		#endregion

		#region constructors/deconstructor

		/// <summary>
		/// Instrument constructor		
		/// </summary>
		public TCPGPIBInstrument()
		{
			// Without an address argument the instrument is addressed at 0.
			this.PrimaryAddress = 0;
		}

		/// <summary>
		/// Instrument constructor
		/// </summary>
		/// <param name="primaryAdress">GPIB address</param>
		public TCPGPIBInstrument(byte primaryAdress)
		{
			this.PrimaryAddress = primaryAdress;
		}

		/// <summary>
		/// Instrument constructor
		/// </summary>
		/// <param name="boardAdress">>GPIB board address</param>
		/// <param name="primaryAdress">GPIB address</param>
		public TCPGPIBInstrument(int boardAdress, byte primaryAdress)
		{
			this.PrimaryAddress = primaryAdress;
		}
		#endregion

		#region helper methods

		// Error helper methods:
		/// <summary>
		/// Adds an error message into the error dictionary list
		/// </summary>
		/// <param name="eErrorType">Key</param>
		/// <param name="strDescription">Value</param>
		protected void AddErrorType<T>(T eErrorType, string strDescription) 
		{
			// Keys are the ToString() text of eErrorType. Registering the same name twice throws
			// ArgumentException, even when the two values come from different enum types.
			this.errorTypeList.Add(eErrorType.ToString(), strDescription);
		}

		/// <summary>
		/// Adds an error message to the error list by using its error type
		/// </summary>
		/// <param name="eError">error type key</param>
		protected void AddErrorToList<T>(T eError) 
		{
			// Same as passing an empty extra text, so the stored message gets no " / " suffix.
			this.AddErrorToList<T>(eError, string.Empty);
		}

		/// <summary>
		/// A call with a plain string binds to this overload rather than the generic one. The text
		/// is stored as given, with no lookup in errorTypeList.
		/// </summary>
		protected void AddErrorToList(string strErrorMsg)
		{
			this.errorList.Add(strErrorMsg);
		}

		/// <summary>
		/// Adds an error message to the error list by using its error type
		/// and an additional string value
		/// </summary>
		/// <param name="eError">error type key</param>
		protected void AddErrorToList<T>(T eError, string strAddText) 
		{
			// Example: a type registered as "Read failed", with extra text "addr 5", is stored as
			// "Read failed / addr 5".
			string strExtension = string.IsNullOrEmpty(strAddText) ? string.Empty : " / " + strAddText;

			if (this.errorTypeList.ContainsKey(eError.ToString())) 
			{
				this.errorList.Add(this.errorTypeList[eError.ToString()] + strExtension);
			} 
			else 
			{
				// Unregistered types still add an entry, so every call grows errorList by exactly
				// one.
				this.errorList.Add("unknown error" + strExtension);
			}
		}

		#endregion

		#region property methods
		/// <summary>
		/// GPIB primary address
		/// </summary>
		public byte PrimaryAddress
		{
			get;
			set;
		}
		/// <summary>
		/// BoardAddress
		/// </summary>
		public int BoardAddress
		{
			get { return this.boardAddress; }
		}
		/// <summary>
		/// Model
		/// </summary>
		public string Model
		{
			get { return this.model; }
		}
		/// <summary>
		/// Manufacturer
		/// </summary>
		public string Manufacturer
		{
			get { return this.manufacturer; }
		}
		/// <summary>
		/// Serial Number
		/// </summary>
		public string SerialNumber
		{
			get { return this.serialNumber; }
			set { this.serialNumber = value; }
		}
		/// <summary>
		/// Return the instrument identity string
		/// </summary>
		public string FullIdentity
		{
			get { return this.fullIdentity; }
		}

		public ArrayList FullIdentityList
		{
			get { return this.fullIdentityList; }
		}

		/// <summary>
		/// Options
		/// </summary>
		public ArrayList Options
		{
			get { return this.optionsList; }
		}

		#endregion

		#region general methods

		/// <summary>
		/// Returns Model name of Instrument
		/// </summary>
		public override string ToString()
		{
			return this.Manufacturer + " " + this.Model;
		}

		/// <summary>
		/// Converts frequency to another frequency suffix
		/// </summary>
		/// <param name="frequencySetting">current frequency setting</param>
		/// <param name="frequencySettingSuffix">the frequency suffix used</param>
		/// <param name="desiredFrequencySuffix">the desired frequency suffix to convert into</param>
		public float ConvertFrequency(float frequencySetting, FrequencyEnum frequencySettingSuffix, FrequencyEnum desiredFrequencySuffix)
		{
			return GlobalFcts.ConvertFrequency(frequencySetting, frequencySettingSuffix, desiredFrequencySuffix);
		}

		/// <summary>
		/// Converts an amplitude to another using a new suffix
		/// </summary>
		/// <param name="amplitudeSetting">current amplitude setting</param>
		/// <param name="amplitudeSettingSuffix">amplitude suffix</param>
		/// <param name="desiredAmplitudeSuffix">desired amplitude suffix to convert between</param>
		public float ConvertAmplitude(float amplitudeSetting, AmplitudeEnum amplitudeSettingSuffix, AmplitudeEnum desiredAmplitudeSuffix)
		{
			return GlobalFcts.ConvertAmplitude(amplitudeSetting, amplitudeSettingSuffix, desiredAmplitudeSuffix);
		}

		/// <summary>
		/// Encodes a dBm level as a digit string measured down from 13. Example: -10 gives 13 -
		/// (-10) = 23, reversed to "32" and padded to "320"; 5 gives 8 and "800". The cast
		/// truncates toward zero, so -10.7 also gives 23.
		/// </summary>
		public string GetReversedAmplitudeNumber(float numberToProcess)
		{
			// Reverse the number
			int iNumber = (int)(-(numberToProcess - 13.0f));
			//Level in dBm
			if (iNumber < 10)
				return iNumber.ToString() + "00";
			else
			{
				string iNumberString = iNumber.ToString();
				string iNumberStringReverse = null;
				
				// reverse the string
				for (int i = iNumberString.Length - 1; i >= 0; i--) 
				{
					// Reversal turns a trailing zero into a leading one, e.g. 20 becomes "02". The
					// reparse below drops it and pads a zero on the right, giving "20".
					iNumberStringReverse = iNumberStringReverse + iNumberString.Substring(i, 1);
				}

				// fix if needed
				if ((Int32.TryParse(iNumberStringReverse, out iNumber)) && (iNumber < 100))
				{
					// Two-digit results get one trailing zero. Offsets of 100 or more keep their
					// three reversed digits, e.g. 113 gives "311".
					iNumberStringReverse = iNumber.ToString() + "0";
				}

				return iNumberStringReverse;
			}
		}

		/// <summary>
		/// Reverses the digits of a value and pads the right with zeros according to its magnitude.
		/// With MHz, 1.5 gives "15", then "51", then "51000". With KHz, 25 gives "52" plus eight
		/// zeros.
		/// </summary>
		public string GetReversedFrequencyNumber(float singleToReverse, FrequencyEnum frequencySuffixUsed)
		{
			// return value
			string strRevString = null;
			
			// change into string
			string strNumStr = singleToReverse.ToString();
			
			// remove all '.' 
			strNumStr = strNumStr.Replace(".", "");
			
			// reverse the string
			for (int i = strNumStr.Length - 1; i >= 0; i--) 
			{
				strRevString = strRevString + strNumStr.Substring(i, 1);
			}

			// remove all last '0'
			while (strRevString.EndsWith("0"))
			{
				// Trailing zeros at this point were leading zeros of the value, so 0.5 goes "05",
				// "50", "5". A value of 0 shrinks to an empty string before padding.
				strRevString = strRevString.Remove(strRevString.Length - 1, 1);
			}

			// Only KHz and MHz get padding, and only below 1000. Hz, GHz and values of 1000 or
			// more return the reversed digits alone.
			switch (frequencySuffixUsed)
			{
				case FrequencyEnum.KHz:
					if (singleToReverse < 10)
					{
						strRevString = strRevString + "000000000";
					} 
					else if ((singleToReverse >= 10) & (singleToReverse < 100))
					{
						strRevString = strRevString + "00000000";
					}
					else if ((singleToReverse >= 100) & (singleToReverse < 1000))
					{
						strRevString = strRevString + "0000000";
					}
					break;
				case FrequencyEnum.MHz:
					if (singleToReverse < 10)
					{
						strRevString = strRevString + "000";
					} 
					else if ((singleToReverse >= 10) & (singleToReverse < 100))
					{
						strRevString = strRevString + "00";
					}
					else if ((singleToReverse >= 100) & (singleToReverse < 1000))
					{
						strRevString = strRevString + "0";
					}
					break;
			}
			return strRevString;
		} 
		#endregion

		#region serial convert methods

		/// <summary>
		/// Gets a safe single value from a returned instrument data string
		/// </summary>
		/// <param name="strBuffer">buffer of returned data, maybe includes linefeeds or nulls</param>
		public virtual bool ReadSafeSingle(string strBuffer, ref float fValue)
		{
			bool bConvertionSuccess = false;
			try 
			{
				// Only the CR LF pair is removed, wherever it occurs; Trim then strips leading and
				// trailing whitespace, including a lone CR or LF. A null buffer throws here, the
				// exception text goes to errorList and false is returned.
				bConvertionSuccess = HMIConverter.getSafeFloat(strBuffer.Replace("\r\n", "").Trim(), ref fValue);
			}
			catch (Exception e)
			{
				this.AddErrorToList(e.ToString());
			}
			return bConvertionSuccess;
		}
		/// <summary>
		/// Reads a value as single
		/// </summary>
		/// <param name="strBuffer">value to convert</param>
		/// <returns>value as single</returns>
		public virtual float ReadSingle(string strBuffer)
		{
			try
			{
				// Any failure, a null buffer included, returns 0 with nothing recorded, so 0
				// cannot be told apart from a failed parse.
				return HMIConverter.getFloat(strBuffer.Replace("\r\n", "").Trim());
			}
			catch
			{ }
			return 0;
		}

		/// <summary>
		/// Gets a safe double value from a returned instrument data string
		/// </summary>
		/// <param name="strBuffer">buffer of returned data, maybe includes linefeeds or nulls</param>
		/// <returns>true if the conversion succeeded</returns>
		public virtual bool ReadSafeDouble(string strBuffer, ref double dValue)
		{
			bool bConvertionSuccess = false;
			try
			{
				bConvertionSuccess = HMIConverter.getSafeDouble(strBuffer.Replace("\r\n", "").Trim(), ref dValue);
			}
			catch (Exception e)
			{				
				this.AddErrorToList(e.ToString());
			}
			return bConvertionSuccess;
		}

		/// <summary>
		/// Reads a value as double
		/// </summary>
		/// <param name="strBuffer">value to convert</param>
		/// <returns>value as double</returns>
		public virtual double ReadDouble(string strBuffer)
		{
			try
			{
				return HMIConverter.getDouble(strBuffer.Replace("\r\n", "").Trim());
			}
			catch (Exception e)
			{
				this.AddErrorToList(e.ToString());
			}
			return 0.0;
		}

		/// <summary>
		/// Gets a safe integer value from a returned instrument data string
		/// </summary>
		/// <param name="strBuffer">buffer of returned data, maybe includes linefeeds or nulls</param>
		/// <returns>true if the conversion succeeded</returns>
		public virtual bool ReadSafeInteger(string strBuffer, ref int iValue)
		{
			bool bConvertionSuccess = false;
			try
			{
				bConvertionSuccess = HMIConverter.getSafeInt(strBuffer.Replace("\r\n", "").Trim(), ref iValue);
			}
			catch (Exception e)
			{
				this.AddErrorToList(e.ToString());
			}
			return bConvertionSuccess;
		}

		/// <summary>
		/// Gets the safe integer value from the returned string
		/// </summary>
		/// <param name="strBuffer">buffer to parse the integer value from</param>
		/// <returns>The integer value</returns>
		public virtual int ReadInteger(string strBuffer)
		{
			try
			{
				return HMIConverter.getInt(strBuffer.Replace("\r\n", "").Trim());
			}
			catch (Exception e)
			{
				this.AddErrorToList(e.ToString());
			}
			return 0;
		}

		/// <summary>
		/// Reads a value as int16
		/// </summary>
		/// <param name="strBuffer">value to convert</param>
		/// <returns>value as int16</returns>
		public virtual short ReadInt16(string strBuffer)
		{
			short result = 0;
			try
			{
				// Out-of-range text such as "40000", non-numbers and null all give 0 without an
				// error entry. ReadInt32 and ReadInt64 behave the same way.
				result = Convert.ToInt16(strBuffer.Replace("\r\n", "").Trim());
			}
			catch
			{ }
			return result;
		}

		/// <summary>
		/// Reads a value as int32
		/// </summary>
		/// <param name="strBuffer">value to convert</param>
		/// <returns>value as int32</returns>
		public virtual int ReadInt32(string strBuffer)
		{
			int result = 0;
			try
			{
				result = Convert.ToInt32(strBuffer.Replace("\r\n", "").Trim());
			}
			catch
			{ }
			return result;
		}

		/// <summary>
		/// Reads a value as int64
		/// </summary>
		/// <param name="strBuffer">value to convert</param>
		/// <returns>value as int64</returns>
		public virtual long ReadInt64(string strBuffer)
		{
			long result = 0;
			try
			{
				result = Convert.ToInt64(strBuffer.Replace("\r\n", "").Trim());
			}
			catch
			{ }
			return result;
		}
		#endregion

		#region communication synchronization methods

		/// <summary>
		/// Processes which device is connect by checking its identity string
		/// </summary>
		/// <param name="identityToProcess">the instrument identity to process</param>
		/// <param name="delimeters">delimeters used to split string</param>
		public virtual void ProcessIdentity(string identityToProcess, char[] delimeters)
		{
			// Process Identity
			this.fullIdentity = Regex.Replace(identityToProcess, @"[\r\n]+", string.Empty);

			// fullIdentity has already lost every CR and LF, so no field carries a line break.
			this.fullIdentityList.Clear();
			// Split always yields at least one element, so manufacturer is always set. With fewer
			// than two fields, model keeps its previous value. Example: "A,B,C,D" split on ','
			// gives manufacturer A, model B and options C and D.
			this.fullIdentityList.AddRange(this.fullIdentity.Split(delimeters));
			if (this.fullIdentityList.Count > 0)
			{
				this.manufacturer = Convert.ToString(this.fullIdentityList[0]);
			}
			if (this.fullIdentityList.Count > 1)
			{
				this.model = Convert.ToString(this.fullIdentityList[1]);
			}

			// Every field from the third on goes to the options list; serialNumber is not set
			// here.
			if (this.fullIdentityList.Count > 2)
			{
				for (int iCount = 2; iCount <= (this.fullIdentityList.Count - 1); iCount++)
				{
					this.optionsList.Add(this.fullIdentityList[iCount]);
				}
			}
		}

		/// <summary>
		/// Check if device has an option installed
		/// </summary>
		/// <param name="requestedOption">the option to check for</param>
		/// <returns>true if requested is installed, false if not</returns>
		public bool HasOption(string requestedOption)
		{
			foreach (string option in this.optionsList)
			{
				// Exact, case-sensitive match. Fields are not trimmed, so " B" does not match "B".
				if (option == requestedOption)
				{
					return true;
				}
			}
			return false;
		}
		#endregion

		#region gpib terminator methods
		public virtual string GetFrequencyTerminator(FrequencyEnum frequencySuffix)
		{
			// Values not listed here give an empty string. A listed unit whose field was never
			// assigned gives null.
			switch (frequencySuffix)
			{
				case FrequencyEnum.Hz:
					return this.commandTerminators.Hz;
				case FrequencyEnum.KHz:
					return this.commandTerminators.kHz;
				case FrequencyEnum.MHz:
					return this.commandTerminators.MHz;
				case FrequencyEnum.GHz:
					return this.commandTerminators.GHz;
			}
			return "";
		}

		public virtual string GetAmplitudeTerminator(AmplitudeEnum amplitudeSuffix)
		{
			// Only dBm has a terminator; dBW, W and mW give an empty string.
			if (amplitudeSuffix == AmplitudeEnum.dBm)
			{
				return this.commandTerminators.dBm;
			}
			else
			{
				return "";
			}
		}

		public virtual string GetTimeTerminator(TimeEnum timeSuffix)
		{
			// MicroSeconds, NanoSeconds and undefined values give an empty string.
			switch (timeSuffix)
			{
				case TimeEnum.Minutes:
					return this.commandTerminators.Minute;
				case TimeEnum.Seconds:
					return this.commandTerminators.Second;
				case TimeEnum.MilliSeconds:
					return this.commandTerminators.MilliSecond;
			}
			return "";
		}

		#endregion


		#region comm methods


		public string Read()
		{
			// Without a converter nothing is sent and null is returned.
			string Data = null;
			if (this.gpibTCPConverter != null)
			{
				this.ComRead(this.PrimaryAddress, ref Data);
			}
			return Data;
		}

		public void Write(string data)
		{
			// Without a converter the data is dropped without notice.
			if (this.gpibTCPConverter != null)
			{
				this.ComSend(this.PrimaryAddress, data);
			}
		}

		#endregion

		/// <summary>
		/// Read and Write do nothing until this is set.
		/// </summary>
		public EthernetCommon.TCPIPHelper GPIBTCPConverter
		{
			set { this.gpibTCPConverter = value; }
			get { return this.gpibTCPConverter; }
		}

		/// <summary>
		/// Sets the GPIB Adress and sends the data.
		/// </summary>
		private void ComSend(int iGPIBAddress, string strData)
		{
			// The address goes out before every payload, so each write reaches PrimaryAddress even
			// if the converter was pointed at another device in between.
			this.gpibTCPConverter.Write(ConverterCmd.Address + iGPIBAddress, true);
			// Sent before every payload; replies are fetched only through ComRead.
			this.gpibTCPConverter.Write(ConverterCmd.AutoOff, true);
			this.gpibTCPConverter.Write(strData, true);
		}

		/// <summary>
		/// Reads the data returned by the GPIB device
		/// </summary>
		private void ComRead(int iGPIBAddress, ref string strOutput)
		{
			// iGPIBAddress is not sent here, so the reply comes from whichever device the last
			// ComSend addressed. A Write to the same address must come first.
			this.gpibTCPConverter.Write(ConverterCmd.Read, true);
			this.gpibTCPConverter.Read(ref strOutput);
		}
	}
}
