/*
 * Holds the bit-state view's options: bit order, number of bits, on and off colours, and the
 * window index a value must be addressed to. Each option lives in the inherited keyed settings
 * list and is read through GetValue with a default for when nothing is stored. A fresh instance
 * therefore gives MSB order, 16 bits, YellowGreen for off, OrangeRed for on and window 0.
 * BitStatesForm rebuilds or recolours its lamps when PropertyChanged reports the NrOfBits or
 * ColorOfStates name, which are names these setters hand to SetValue.
 */
using System.Collections.Generic;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module;
using System.Drawing;
using System.ComponentModel;
using SmartFrame.Basic;

namespace SmartFrame.App.Settings.Module.View
{
	[System.Serializable]
	public class BitStatesSettings : ViewSettings
	{
		#region Constants
		private const string BitOrderCategory = "BitOrder";
		private const string NrOfBitsCategory = "NrOfBits";
		private const string ColorOfStatesCategory = "ColorOfStates";
		private const string WindowIndexCategory = "WindowIndex";
		#endregion

		[TypeConverter(typeof(ResourceEnumConverter))]
		public enum BitOrderAlignments
		{ 
		  MSB,
		  LSB,
		}

		[TypeConverter(typeof(ResourceEnumConverter))]
		public enum PossibleNrOfBits
		{
			Auto,
			Bits_8,
			Bits_16,
			Bits_32,
		}

		#region Properties

		[HMIProperty(BrowsableMode.Always, typeof(BitStatesSettings), BitOrderCategory, BitOrderCategory, BitOrderCategory)]
		public BitOrderAlignments BitOrder
		{
			get { return GetValue<BitOrderAlignments>(BitOrderAlignments.MSB, BitOrderCategory); }
			// Also passes NrOfBits, the name BitStatesForm answers by rebuilding its lamps; a new
			// order needs this because AddNewStates lays the lamps out by BitOrder.
			set { SetValue(value, BitOrderCategory, NrOfBitsCategory); }
		}


		[HMIProperty(BrowsableMode.Always, typeof(BitStatesSettings), NrOfBitsCategory, NrOfBitsCategory, NrOfBitsCategory)]
		public PossibleNrOfBits NrOfBits
		{
			// Defaults to 16 bits when nothing is stored; Auto lets BitStatesForm.UpdateData size
			// the row from the incoming value's type.
			get { return GetValue<PossibleNrOfBits>(PossibleNrOfBits.Bits_16, NrOfBitsCategory); }
			set { SetValue(value, NrOfBitsCategory); }
		}

		[HMIProperty(BrowsableMode.Always, typeof(BitStatesSettings), ColorOfStatesCategory, "ColorOfStatesOff", "ColorOfStatesOff")]
		public Color ColorOfStatesOff
		{
			get { return GetValue<Color>(Color.YellowGreen, "ColorOfStatesOff"); }
			// Stored under its own key but also reported under the shared ColorOfStates name,
			// which makes the form recolour every lamp; ColorOfStatesOn does the same.
			set { SetValue(value, "ColorOfStatesOff", ColorOfStatesCategory); }
		}

		[HMIProperty(BrowsableMode.Always, typeof(BitStatesSettings), ColorOfStatesCategory, "ColorOfStatesOn", "ColorOfStatesOn")]
		public Color ColorOfStatesOn
		{
			get { return GetValue<Color>(Color.OrangeRed, "ColorOfStatesOn"); }
			set { SetValue(value, "ColorOfStatesOn", ColorOfStatesCategory); }
		}

		/// <summary>
		/// Fixed and never stored, so it is hidden from the property grid.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public Color ColorOfStatesUnknown
		{
			get { return Color.DarkGray; }
		}
		#endregion

		[HMIProperty(BrowsableMode.Always, typeof(BitStatesSettings), WindowIndexCategory, WindowIndexCategory, WindowIndexCategory)]
		public uint WindowIndex
		{
			get { return GetValue<uint>(0, WindowIndexCategory); }
			set { SetValue(value, WindowIndexCategory); }
		}

		public BitStatesSettings()
		{
			this.SetDLLInfo();
			// Default placement and size of the view window for a newly created module.
			settingsList["Location"] = new Point(50, 100);
			settingsList["Size"] = new Size(240, 500);
		}


		public BitStatesSettings(ModuleSettings moduleSettings)
		{
			this.SetDLLInfo();
			this.SettingsList = moduleSettings.SettingsList;
		}


		protected override void SetInterfaceInfoList()
		{
			((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Input));

		}

		protected override void SetDLLInfo()
		{
			base.SetDLLInfo();
			// Name and rectangle colour are filled in only while still empty, so values already in
			// the list are kept.
			if ((string)settingsList["Name"] == string.Empty)
				settingsList["Name"] = "View_BitStates";
			if ((Color)settingsList["ModuleRectColor"] == Color.Empty)
				settingsList["ModuleRectColor"] = Color.LightSteelBlue;
			description = "Display BitStates results/settings";
			SetAttributeCustom(WindowIndexCategory);


		}

	}

}
