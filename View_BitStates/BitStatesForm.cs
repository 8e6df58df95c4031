/*
 * Shows an integer value as a row of round lamps, one per bit, each coloured and labelled on or
 * off. View_BitStates passes each received value to UpdateData, which splits it into a bit list
 * with the low bit first. If the lamp count does not match the NrOfBits setting, UpdateData
 * rebuilds the row through AddNewStates. UpdateStates then repaints only the lamps whose state
 * changed. The settings object is bound through the Settings property, and its PropertyChanged
 * events rebuild the row for NrOfBits and recolour it for ColorOfStates.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.App.View;
using SmartFrame.Basic;
using SmartFrame.Modules.View.BitStates.Controls;
using SmartFrame.Modules.View.BitStates.Properties;

namespace SmartFrame.Modules.View.BitStates
{
	using BitStates = SmartFrame.Modules.View.BitStates.Controls.BitStates;

	public partial class BitStatesForm : SmartFrameForm
	{
		#region class variables
		private BitStatesSettings settings;

		/// <summary>
		/// Lamps in bit order: entry n shows bit n of the value, because AddNewStates reverses the
		/// list after an MSB layout.
		/// </summary>
		private List<StateControl> BitStatesControlList = new List<StateControl>();

		/// <summary>
		/// Set after a colour change so the next UpdateStates rewrites every lamp, not only the
		/// changed ones; UpdateStates clears it again.
		/// </summary>
		private bool colorChanging;
		#endregion

		public BitStatesForm()
		{
			InitializeComponent();
		}

		private void DisposeBitStateList()
		{ 
		  foreach (StateControl toDispose in BitStatesControlList)
		  { 
		    this.Controls.Remove(toDispose);
		    toDispose.Dispose();
		  }
		  BitStatesControlList.Clear();
		}

		private void AddNewStates(int NrOfBits)
		{
			int sensorWidth = 0;
			//add new StateControl, set the properties and add it to the List and this control

			DisposeBitStateList();
      // With the configurator detected, the displayed bit numbers start at 1 instead of 0; the
      // control names keep the zero-based bit number.
      int incraseBitStateID = SmartFrame.App.Manager.SettingsManager.Instance.AppSettings.ModuleManagerSettings.TMConfiguratorDetected ? 1 : 0;
			for (int i = 0; i < NrOfBits; i++)
			{ 
			  StateControl newState = new StateControl();
				// MSB puts the highest bit leftmost: for 8 bits, i = 0 at x = 20 shows bit 7 and i
				// = 7 at x = 174 shows bit 0.
				if (settings.BitOrder == BitStatesSettings.BitOrderAlignments.MSB)
				{
					newState.Name = "StateControl_" + (NrOfBits - 1 - i).ToString();
					newState.BitState.StateControlID = NrOfBits - 1 - i + incraseBitStateID;
				}
				else
				{ 
				  newState.Name = "StateControl_" + i.ToString();
					newState.BitState.StateControlID = i + incraseBitStateID;
				}
        newState.Location = new Point(i * (newState.Size.Width+2) + 20, 20);
        newState.Visible = true;
				// A new StateControl starts as Unknown, so the branch below gives it the unknown
				// colour until UpdateStates sets a real state.
				this.Controls.Add(newState);
				//set the color, to the StateControl.BitState.Color
        if (newState.BitState.State == BitStates.On)
				{
					newState.BitState.StateColor = settings.ColorOfStatesOn;
				}
        else if (newState.BitState.State == BitStates.Off)
        {
          newState.BitState.StateColor = settings.ColorOfStatesOff;
        }
        else
        {
          newState.BitState.StateColor = settings.ColorOfStatesUnknown;
        }

				//Add StateControl to the List of the StateControls
      	this.BitStatesControlList.Add(newState);
        newState.UpdateSensorState();

        sensorWidth = newState.Size.Width;
      }
			if (settings.BitOrder == BitStatesSettings.BitOrderAlignments.MSB)
			{
			  // Makes list index equal bit number, which UpdateStates relies on when it pairs list
			  // entries with the bit list.
			  BitStatesControlList.Reverse();
			}
			// Widens the form to fit the row: 8 lamps of width 20 give 8 * 22 + 50 = 226.
			this.Size = new Size(NrOfBits * (sensorWidth+2) + 50, this.Size.Height);
			this.Update();
		}


		
		#region Properties

		public object Settings 
		{
			get
			{
				return settings;
				
			}
			set 
			{
				// Unbinds and unsubscribes the old settings first, so a replaced object no longer
				// drives this form.
				if (settings != null)
				{
					settings.ResetDataBindings(this);
					settings.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(settings_PropertyChanged);
				}
				settings = (BitStatesSettings)value;

				if (settings != null)
				{
					settings.SetDataBindings(this);
					settings.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(settings_PropertyChanged);
				}
			} 
		}


		private void settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "NrOfBits")
			{
				int numberOfBits = 0;
				// Auto falls to 8 here; UpdateData later resizes the row to the value's own bit
				// count.
				switch ((BitStatesSettings.PossibleNrOfBits)settings.NrOfBits)
				{ 
				  case BitStatesSettings.PossibleNrOfBits.Bits_8:
						numberOfBits = 8;
						break;
					case BitStatesSettings.PossibleNrOfBits.Bits_16:
				  	numberOfBits = 16;
					  break;
					case BitStatesSettings.PossibleNrOfBits.Bits_32:
				  	numberOfBits = 32;
				  	break;
				  default:
				  	numberOfBits = 8;
				  	break;
				}
				AddNewStates(numberOfBits);
			}
			else if (e.PropertyName == "ColorOfStates")
			{
				//set the color, to the StateControl.BitState.Color
				foreach (StateControl sc in BitStatesControlList)
				{ 
				  if (sc.BitState.State == BitStates.On)
						sc.BitState.StateColor = settings.ColorOfStatesOn;
					else if (sc.BitState.State == BitStates.Off)
						sc.BitState.StateColor = settings.ColorOfStatesOff;
					else
						sc.BitState.StateColor = settings.ColorOfStatesUnknown;
		  
				  sc.UpdateSensorState();
				}
				colorChanging = true;
			}
		}
		#endregion

		internal void UpdateData(object value)
		{ 
			if (value == null)
				return;

			var NoOfBits = 0;
		  var BitList = new List<bool>();

			if (value.GetType() == typeof(Int64) || value.GetType() == typeof(UInt64))
			{
				var l = (value is UInt64) ? unchecked((long)(UInt64)value) : (long)value;
				// 64-bit values show only their low 32 bits; a UInt64 is taken bit for bit.
				NoOfBits = 32;
				for (int i = 0; i < NoOfBits; i++)
				{
					BitList.Add(((l & 1) == 1) ? true : false);
					l >>= 1;
				}
			}
			else if (value.GetType() == typeof(Int32) || value.GetType() == typeof(UInt32))
			{
				// A UInt32 is taken bit for bit, so its top bit is kept.
				var i32 = (value is UInt32) ? unchecked((int)(UInt32)value) : (int)value;
				NoOfBits = 32;
				for (int i = 0; i < NoOfBits; i++)
				{
					BitList.Add((i32 & 1) == 1);
					i32 >>= 1;
				}
			}
			else if (value.GetType() == typeof(Int16) || value.GetType() == typeof(UInt16))
			{
				// Only the low 16 bits are read, so sign extension does not matter: Int16 -1 and
				// UInt16 65535 both light all 16 lamps.
				var i32 = Convert.ToInt32(value);
				NoOfBits = 16;
				for (int i = 0; i < NoOfBits; i++)
				{
					BitList.Add((i32 & 1) == 1);
					i32 >>= 1;
				}
			}
			else
			{ 
			  // Any other type goes through Convert.ToInt32 and shows its low 8 bits, so a byte 5
			  // lights bits 0 and 2; a value Convert cannot handle throws, and
			  // View_BitStates.UpdateUI catches it.
			  var b32 = Convert.ToInt32(value);
				NoOfBits = 8;
				for (int i = 0; i < NoOfBits; i++)
				{
					BitList.Add((b32 & 1) == 1);
					b32 >>= 1;
				}
			}

		  // Rebuilds only on a count mismatch; otherwise the existing lamps are reused and merely
		  // updated.
		  if (((settings.NrOfBits == BitStatesSettings.PossibleNrOfBits.Auto) && (this.BitStatesControlList.Count != NoOfBits)) ||
				((settings.NrOfBits == BitStatesSettings.PossibleNrOfBits.Bits_8) && (this.BitStatesControlList.Count != 8)) ||
				((settings.NrOfBits == BitStatesSettings.PossibleNrOfBits.Bits_16) && (this.BitStatesControlList.Count != 16)) ||
				((settings.NrOfBits == BitStatesSettings.PossibleNrOfBits.Bits_32) && (this.BitStatesControlList.Count != 32)))
			{
				// Builds as many controls as the setting asks for, or as the value has bits
				// when the setting is Auto.
				AddNewStates((settings.NrOfBits == BitStatesSettings.PossibleNrOfBits.Bits_8) ? 8 :
					(settings.NrOfBits == BitStatesSettings.PossibleNrOfBits.Bits_16) ? 16 :
					(settings.NrOfBits == BitStatesSettings.PossibleNrOfBits.Bits_32) ? 32 : NoOfBits);
			}
			UpdateStates(BitList);
		}

		private void UpdateStates(List<bool> bitStateList)
		{
			int index = 0;
			foreach (StateControl sc in BitStatesControlList)
			{
				// Lamps beyond the value's bits are marked Unknown, for example lamps 8 to 31 when
				// a byte arrives while the setting is 32 bits.
				if (bitStateList.Count > index)
				{
					var state = bitStateList[index] ? BitStates.On : BitStates.Off;
					// Skips lamps whose state is unchanged, unless a colour change is pending.
					if ((state != sc.BitState.State) || colorChanging)
					{
						sc.BitState.State = state;
						if (bitStateList[index])
						{
							sc.BitState.StateColor = settings.ColorOfStatesOn;
              sc.BitState.StateText = Resources.StateON;
            }
						else
						{
							sc.BitState.StateColor = settings.ColorOfStatesOff;
              sc.BitState.StateText = Resources.StateOFF;
            }
						sc.UpdateSensorState();
					}
				}
				else
				{
					sc.BitState.State = BitStates.Unknown;
					sc.BitState.StateColor = settings.ColorOfStatesUnknown;
				}
				index++;
			}

			if (colorChanging)
				colorChanging = false;
		}

		private void BitStatesForm_Load(object sender, EventArgs e)
		{
			// Builds the initial row before any value arrives, so settings must already be
			// assigned when the form loads.
			int numberOfBits = 0;
			switch ((BitStatesSettings.PossibleNrOfBits)settings.NrOfBits)
			{
				case BitStatesSettings.PossibleNrOfBits.Bits_8:
					numberOfBits = 8;
					break;
				case BitStatesSettings.PossibleNrOfBits.Bits_16:
					numberOfBits = 16;
					break;
				case BitStatesSettings.PossibleNrOfBits.Bits_32:
					numberOfBits = 32;
					break;
				default:
					numberOfBits = 8;
					break;
			}
			AddNewStates(numberOfBits);
		}


		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
			  DisposeBitStateList();
				BitStatesControlList = null;
				// Detaches from the settings so they stop calling into a disposed form.
				if (settings != null)
				{
					settings.ResetDataBindings(this);
					settings.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(settings_PropertyChanged);
				}
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		} 
	}
}
