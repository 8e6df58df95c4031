/*
 * Holds the block size and four timeouts used for a download, and supplies per-unit, per-path
 * defaults for them. A static constructor fills a lookup keyed by unit type and download path.
 * CreateDefaultDownloadParameterMatrix copies that lookup into a new dictionary, or instead copies
 * the matching entries of an older matrix keyed by communication type and unit type.
 * UpdateDownloadParameterMatrix uses that result to fill gaps in a stored matrix. ToParameterTuple
 * and the two TranslateTuple overloads convert between the old and new key shapes, and return
 * InvalidParameterTuple or an UNDEFINED tuple when no mapping exists. Values are stored through
 * the base settings class's GetValue and SetValue.
 */
using SmartFrame.App.Settings;
using SmartFrame.Basic;
using SmartFrame.Modules.View.SMSDownload.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace SmartFrame.App.Settings.Module.View
{
	/// <summary>
	/// Marked serializable and paired with the serialization constructor below, which hands all
	/// restoring to the base class.
	/// </summary>
	[Serializable]
    [TypeDescriptionProvider(typeof(HMITypeDescriptionProvider))]
    public class DownloadParameter : BaseSettingsSerializable
    {
		/// <summary>
		/// Built in the static constructor with the same five values the property getters pass to
		/// GetValue; the per-unit entries in the lookup are not derived from it.
		/// </summary>
		private static readonly DownloadParameter DefaultDownloadParameter;
		/// <summary>
		/// Default parameters per unit type and download path; the static constructor adds 33
		/// entries. Tuple keys compare by their items, so freshly built tuples find existing
		/// entries. Its Count is what UpdateDownloadParameterMatrix compares a stored matrix
		/// against.
		/// </summary>
		private static readonly Dictionary<Tuple<UnitType, DownloadPath>, DownloadParameter> DefaultDownloadParameterLookup;
		/// <summary>
		/// Invalid tuple is meant to be used as "no-result",
		/// because exceptions are openly disturbing an inherited application (started from SMS-Command)
		/// if exceptions are not caught properly.
		/// The reference has to be checked manually.
		/// </summary>
		public static readonly Tuple<UnitType, DownloadPath> InvalidParameterTuple;

		/// <summary>
		/// Each getter passes GetValue a literal equal to the matching value given to
		/// DefaultDownloadParameter, plus its own name as the key.
		/// </summary>
		[HMIProperty(BrowsableMode.Always, typeof(SMSDownloadSettings),
			"DownloadTimeouts", "BlockSize", "BlockSize")]
		public SMSDownloadSettings.BlockSizes BlockSize
		{
            get { return GetValue(SMSDownloadSettings.BlockSizes.BS_4096, nameof(BlockSize));}
			set { SetValue(value); }
		}

		[HMIProperty(BrowsableMode.Always, typeof(SMSDownloadSettings),
			"DownloadTimeouts", "BlockEndTestTimeOut", "BlockEndTestTimeOut")]
		public ushort BlockEndTestTimeOut
		{
			get { return GetValue((ushort)30, nameof(BlockEndTestTimeOut)); }
			set { SetValue(value); }
		}

		[HMIProperty(BrowsableMode.Always, typeof(SMSDownloadSettings),
			"DownloadTimeouts", "CanChannelAvailableTimeOut", "CanChannelAvailableTimeOut")]
		public ushort CanChannelAvailableTimeOut
		{
			get { return GetValue((ushort)3, nameof(CanChannelAvailableTimeOut)); }
			set { SetValue(value); }
		}

		[HMIProperty(BrowsableMode.Always, typeof(SMSDownloadSettings),
			"DownloadTimeouts", "AnswerTimeOut", "AnswerTimeOut")]
		public ushort AnswerTimeOut
		{
			get { return GetValue((ushort)4, nameof(AnswerTimeOut)); }
			set { SetValue(value); }
		}

		[HMIProperty(BrowsableMode.Always, typeof(SMSDownloadSettings),
			"DownloadTimeouts", "FlashTimeOut", "FlashTimeOut")]
		public ushort FlashTimeOut
		{
			get { return GetValue((ushort)30, nameof(FlashTimeOut)); }
			set { SetValue(value); }
		}



		/// <summary>
		/// Normal Constructor
		/// </summary>
		public DownloadParameter() : base()
		{
		}

		/// <summary>
		/// Serialization constructor
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public DownloadParameter(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		public DownloadParameter(DownloadParameter source) : this()
		{
			// Copies all five properties through their setters. A null source throws
			// NullReferenceException on the first read.
			this.BlockSize = source.BlockSize;
			this.BlockEndTestTimeOut = source.BlockEndTestTimeOut;
			this.CanChannelAvailableTimeOut = source.CanChannelAvailableTimeOut;
			this.AnswerTimeOut = source.AnswerTimeOut;
			this.FlashTimeOut = source.FlashTimeOut;
		}

		public override string ToString()
		{
			// Shows only the block size; ToStringComplette lists all five values.
			return String.Format("DownloadParameter: Blocksize = {0}",
								  BlockSize);
		}

		public string ToStringComplette()
		{
			// Joins each localized label from Resources with its value after a colon, separating
			// pairs by a comma and two spaces; the block size prints as its enum name, such as
			// BS_4096.
			return Resources.disp_BlockSize +
					String.Format(": {0},  ", BlockSize) +
					Resources.disp_BlockEndTestTimeOut +
					String.Format(": {0},  ", BlockEndTestTimeOut) +
					Resources.disp_CanChannelAvailableTimeOut +
					String.Format(": {0},  ", CanChannelAvailableTimeOut) +
					Resources.disp_AnswerTimeOut +
					String.Format(": {0},  ", AnswerTimeOut) +
					Resources.disp_FlashTimeOut +
					String.Format(": {0}", FlashTimeOut);
		}

		//Add Matrix entry here, if you want to support a new unit

		public static Dictionary<Tuple<UnitType, DownloadPath>, DownloadParameter> CreateDefaultDownloadParameterMatrix(Dictionary<Tuple<CommunicationType, UnitType>, DownloadParameter> obsoleteMatrix)
		{
			// Keys are rebuilt as new tuples from the lookup's items and every value is a fresh
			// copy, so changing the result never touches DefaultDownloadParameterLookup.
			var returnValue = new Dictionary<Tuple<UnitType, DownloadPath>, DownloadParameter>();
			foreach (var mapping in DefaultDownloadParameterLookup)
			{
				// With an obsolete matrix, only default keys whose translated old key exists there
				// are included, each holding a copy of the old entry; default keys without a match
				// are left out, not filled with defaults. Example: (BOM, viaMoxa) translates to
				// (RS485, BOM). viaEthernet always translates to eSMSEthernetServer, so an old
				// entry keyed by SMS_ETHERNET is not matched.
				if (obsoleteMatrix != null)
				{
					// viaTMIBV2, viaMoxa and viaRS485 all translate to RS485, so those three
					// paths receive copies of the same obsolete entry.
					var obsoleteKey = TranslateTuple(mapping.Key);
					if (obsoleteMatrix.ContainsKey(TranslateTuple(mapping.Key)))
					{
						returnValue[new Tuple<UnitType, DownloadPath>(mapping.Key.Item1, mapping.Key.Item2)] = new DownloadParameter(obsoleteMatrix[obsoleteKey]);
					}
				}
				else
				{
					// Without an obsolete matrix, each of the 33 default entries is copied.
					returnValue[new Tuple<UnitType, DownloadPath>(mapping.Key.Item1, mapping.Key.Item2)] = new DownloadParameter(mapping.Value);
				}
			}
			return returnValue;
		}

		/// <summary>
		/// If parameter matrix is uncompleted, the actual matrix is updated with default values for new keys (e.g. new unit types).
		/// </summary>
		/// <param name="matrix">The matrix to update if needed.</param>
		/// <returns>True, if available data were copied successfully.</returns>
		public static bool UpdateDownloadParameterMatrix(ref Dictionary<Tuple<UnitType, DownloadPath>, DownloadParameter> matrix)
		{
			//try to add new units if not existing in matrix
			var updateSuccessful = false;
			// A matrix with as many entries as the defaults, 33, is treated as complete and left
			// alone without its keys being compared; a null matrix throws NullReferenceException
			// here.
			if (matrix.Count == DefaultDownloadParameterLookup.Count)
			{
				return false;
			}
			// Starts from a full default matrix and overlays each stored entry whose key is also a
			// default key; stored keys outside the defaults are dropped. Overlaid values are the
			// stored instances themselves, not copies. Example: a stored matrix of 29 default keys
			// comes back with 33 entries, the 4 new ones holding defaults.
			var defaultMatrix = CreateDefaultDownloadParameterMatrix(null);
			foreach (var scan in matrix)
			{
				// Set by the first stored entry, so any non-empty matrix ends with true; an empty
				// matrix skips the loop, stays unchanged and returns false.
				updateSuccessful = true;
				if (defaultMatrix.ContainsKey(scan.Key))
				{
					defaultMatrix[scan.Key] = matrix[scan.Key];
				}
			}
			if (updateSuccessful)
			{
				// Replaces the caller's reference through ref; the dictionary that was passed in
				// is not modified.
				matrix = defaultMatrix;
			}
			return updateSuccessful;
		}

		public static Tuple<UnitType, DownloadPath> ToParameterTuple(UnitType type, CommunicationType connection, UnitType proxy)
		{
			// (UnitType)(-1) marks an absent proxy; any other proxy decides the path alone and the
			// connection type is ignored. Example: (BOM, CAN, TMIB_V2) gives (BOM, viaTMIBV2).
			if (proxy != (UnitType)(-1))
			{
				switch (proxy)
				{
					case UnitType.TMIB_V2:
						return new Tuple<UnitType, DownloadPath>(type, DownloadPath.viaTMIBV2);
					case UnitType.Moxa:
						return new Tuple<UnitType, DownloadPath>(type, DownloadPath.viaMoxa);
					default:
						// A proxy that is neither TMIB_V2 nor Moxa yields the shared invalid tuple,
						// which callers must compare by reference.
						return InvalidParameterTuple;
				}
			}
			// Direct connections map one to one and both Ethernet types give viaEthernet; any
			// other type, such as eMoxa or UNDEFINED, falls through to InvalidParameterTuple.
			switch (connection)
			{
				case CommunicationType.CAN:
					return new Tuple<UnitType, DownloadPath>(type, DownloadPath.viaCAN);
				case CommunicationType.RS485:
					return new Tuple<UnitType, DownloadPath>(type, DownloadPath.viaRS485);
				case CommunicationType.eSMSEthernetServer:
				case CommunicationType.SMS_ETHERNET:
					return new Tuple<UnitType, DownloadPath>(type, DownloadPath.viaEthernet);
				default:
					break;
			}
			return InvalidParameterTuple;
		}

		public static Tuple<UnitType, DownloadPath> TranslateTuple(Tuple<CommunicationType, UnitType> source)
		{
			// Mirrors the direct cases of ToParameterTuple, so it never yields viaTMIBV2 or
			// viaMoxa. For any other communication type the returned invalid tuple does not carry
			// the source's unit type. A null source throws NullReferenceException.
			switch (source.Item1)
			{
				case CommunicationType.RS485:
					return new Tuple<UnitType, DownloadPath>(source.Item2, DownloadPath.viaRS485);
				case CommunicationType.CAN:
					return new Tuple<UnitType, DownloadPath>(source.Item2, DownloadPath.viaCAN);
				case CommunicationType.eSMSEthernetServer:
				case CommunicationType.SMS_ETHERNET:
					return new Tuple<UnitType, DownloadPath>(source.Item2, DownloadPath.viaEthernet);
				default:
					break;
			}
			return InvalidParameterTuple;
		}

		/// <summary>
		/// This direction loses information: proxied paths collapse to RS485 and Ethernet always
		/// becomes eSMSEthernetServer, so a round trip does not restore the original key.
		/// </summary>
		public static Tuple<CommunicationType, UnitType> TranslateTuple(Tuple<UnitType, DownloadPath> source)
		{
			// Any path outside the five listed returns (UNDEFINED, -1) rather than
			// InvalidParameterTuple, because the result has the old key shape.
			switch (source.Item2)
			{
				case DownloadPath.viaCAN:
					return new Tuple<CommunicationType, UnitType>(CommunicationType.CAN, source.Item1);
				case DownloadPath.viaTMIBV2:
				case DownloadPath.viaMoxa:
				case DownloadPath.viaRS485:
					return new Tuple<CommunicationType, UnitType>(CommunicationType.RS485, source.Item1);
				case DownloadPath.viaEthernet:
					return new Tuple<CommunicationType, UnitType>(CommunicationType.eSMSEthernetServer, source.Item1);
				default:
					break;
			}
			return new Tuple<CommunicationType, UnitType>(CommunicationType.UNDEFINED, (UnitType)(-1));
		}


		/// <summary>
		/// Runs before the first use of any static member, so both factory methods always see the
		/// filled lookup and an assigned InvalidParameterTuple.
		/// </summary>
		static DownloadParameter()
		{
			DefaultDownloadParameter = new DownloadParameter
			{
				AnswerTimeOut = 4,
				BlockEndTestTimeOut = 30,
                BlockSize = SMSDownloadSettings.BlockSizes.BS_4096,
				CanChannelAvailableTimeOut = 3,
				FlashTimeOut = 30,
			};
			// Each entry below sets only BlockSize and leaves the four timeouts unassigned. Direct
			// RS485 and CAN paths use BS_32768, and proxied TMIBV2 and Moxa paths use BS_4096.
			// Ethernet uses BS_32768 for BOM, BRD_D_D1_D2_M and the two LOCO types, and BS_4096
			// for the rest.
			DefaultDownloadParameterLookup = new Dictionary<Tuple<UnitType, DownloadPath>, DownloadParameter>();
			//control
			var key = new Tuple<UnitType, DownloadPath>(UnitType.BOM, DownloadPath.viaRS485);
			DefaultDownloadParameterLookup[key] = new DownloadParameter()
			{
                BlockSize = SMSDownloadSettings.BlockSizes.BS_32768,
			};
			//control
			key = new Tuple<UnitType, DownloadPath>(UnitType.BOM, DownloadPath.viaCAN);
			DefaultDownloadParameterLookup[key] = new DownloadParameter()
			{
                BlockSize = SMSDownloadSettings.BlockSizes.BS_32768,
			};
			//control
			key = new Tuple<UnitType, DownloadPath>(UnitType.BOM, DownloadPath.viaEthernet);
			DefaultDownloadParameterLookup[key] = new DownloadParameter()
			{
                BlockSize = SMSDownloadSettings.BlockSizes.BS_32768,
			};

			//V2
			key = new Tuple<UnitType, DownloadPath>(UnitType.BOM, DownloadPath.viaTMIBV2);
			DefaultDownloadParameterLookup[key] = new DownloadParameter()
			{
                BlockSize = SMSDownloadSettings.BlockSizes.BS_4096,
			};
			key = new Tuple<UnitType, DownloadPath>(UnitType.BOM, DownloadPath.viaMoxa);
			DefaultDownloadParameterLookup[key] = new DownloadParameter()
			{
                BlockSize = SMSDownloadSettings.BlockSizes.BS_4096,
			};
			key = new Tuple<UnitType, DownloadPath>(UnitType.BRD_D_D1_D2_M, DownloadPath.viaRS485);
			DefaultDownloadParameterLookup[key] = new DownloadParameter()
			{
                BlockSize = SMSDownloadSettings.BlockSizes.BS_32768,
			};
			key = new Tuple<UnitType, DownloadPath>(UnitType.BRD_D_D1_D2_M, DownloadPath.viaCAN);
			DefaultDownloadParameterLookup[key] = new DownloadParameter()
			{
				BlockSize = SMSDownloadSettings.BlockSizes.BS_32768,
			};
			key = new Tuple<UnitType, DownloadPath>(UnitType.BRD_D_D1_D2_M, DownloadPath.viaEthernet);
			DefaultDownloadParameterLookup[key] = new DownloadParameter()
			{
                BlockSize = SMSDownloadSettings.BlockSizes.BS_32768,
			};
			key = new Tuple<UnitType, DownloadPath>(UnitType.BRD_D_D1_D2_M, DownloadPath.viaTMIBV2);
			DefaultDownloadParameterLookup[key] = new DownloadParameter()
			{
                BlockSize = SMSDownloadSettings.BlockSizes.BS_4096,
			};
			key = new Tuple<UnitType, DownloadPath>(UnitType.BRD_D_D1_D2_M, DownloadPath.viaMoxa);
			DefaultDownloadParameterLookup[key] = new DownloadParameter()
			{
                BlockSize = SMSDownloadSettings.BlockSizes.BS_4096,
			};

			key = new Tuple<UnitType, DownloadPath>(UnitType.BRD_ZEN, DownloadPath.viaRS485);
			DefaultDownloadParameterLookup[key] = new DownloadParameter()
			{
                BlockSize = SMSDownloadSettings.BlockSizes.BS_32768,
			};
			key = new Tuple<UnitType, DownloadPath>(UnitType.BRD_ZEN, DownloadPath.viaCAN);
			DefaultDownloadParameterLookup[key] = new DownloadParameter()
			{
                BlockSize = SMSDownloadSettings.BlockSizes.BS_32768,
			};
			//Ethernet is not yet verified for BRD
			key = new Tuple<UnitType, DownloadPath>(UnitType.BRD_ZEN, DownloadPath.viaEthernet);
			DefaultDownloadParameterLookup[key] = new DownloadParameter()
			{
                BlockSize = SMSDownloadSettings.BlockSizes.BS_4096,
			};
			key = new Tuple<UnitType, DownloadPath>(UnitType.BRD_ZEN, DownloadPath.viaTMIBV2);
			DefaultDownloadParameterLookup[key] = new DownloadParameter()
			{
                BlockSize = SMSDownloadSettings.BlockSizes.BS_4096,
			};
			key = new Tuple<UnitType, DownloadPath>(UnitType.BRD_ZEN, DownloadPath.viaMoxa);
			DefaultDownloadParameterLookup[key] = new DownloadParameter()
			{
                BlockSize = SMSDownloadSettings.BlockSizes.BS_4096,
			};

			// MVB_USB has only Ethernet and Moxa entries, so its RS485, CAN and TMIBV2 paths are
			// absent from any matrix built here.
			key = new Tuple<UnitType, DownloadPath>(UnitType.MVB_USB, DownloadPath.viaEthernet);
			DefaultDownloadParameterLookup[key] = new DownloadParameter()
			{
                BlockSize = SMSDownloadSettings.BlockSizes.BS_4096,
			};
			key = new Tuple<UnitType, DownloadPath>(UnitType.MVB_USB, DownloadPath.viaMoxa);
			DefaultDownloadParameterLookup[key] = new DownloadParameter()
			{
                BlockSize = SMSDownloadSettings.BlockSizes.BS_4096,
			};
			// IRB_D_DC_SM, AC_C3 and TW_D2 each have four entries and no viaTMIBV2 path.
			key = new Tuple<UnitType, DownloadPath>(UnitType.IRB_D_DC_SM, DownloadPath.viaRS485);
			DefaultDownloadParameterLookup[key] = new DownloadParameter()
			{
                BlockSize = SMSDownloadSettings.BlockSizes.BS_32768,
			};
			key = new Tuple<UnitType, DownloadPath>(UnitType.IRB_D_DC_SM, DownloadPath.viaCAN);
			DefaultDownloadParameterLookup[key] = new DownloadParameter()
			{
                BlockSize = SMSDownloadSettings.BlockSizes.BS_32768,
			};
			key = new Tuple<UnitType, DownloadPath>(UnitType.IRB_D_DC_SM, DownloadPath.viaEthernet);
			DefaultDownloadParameterLookup[key] = new DownloadParameter()
			{
                BlockSize = SMSDownloadSettings.BlockSizes.BS_4096,
			};
			key = new Tuple<UnitType, DownloadPath>(UnitType.IRB_D_DC_SM, DownloadPath.viaMoxa);
			DefaultDownloadParameterLookup[key] = new DownloadParameter()
			{
                BlockSize = SMSDownloadSettings.BlockSizes.BS_4096,
			};
			key = new Tuple<UnitType, DownloadPath>(UnitType.AC_C3, DownloadPath.viaRS485);
			DefaultDownloadParameterLookup[key] = new DownloadParameter()
			{
                BlockSize = SMSDownloadSettings.BlockSizes.BS_32768,
			};
			key = new Tuple<UnitType, DownloadPath>(UnitType.AC_C3, DownloadPath.viaCAN);
			DefaultDownloadParameterLookup[key] = new DownloadParameter()
			{
                BlockSize = SMSDownloadSettings.BlockSizes.BS_32768,
			};
			key = new Tuple<UnitType, DownloadPath>(UnitType.AC_C3, DownloadPath.viaEthernet);
			DefaultDownloadParameterLookup[key] = new DownloadParameter()
			{
                BlockSize = SMSDownloadSettings.BlockSizes.BS_4096,
			};
			key = new Tuple<UnitType, DownloadPath>(UnitType.AC_C3, DownloadPath.viaMoxa);
			DefaultDownloadParameterLookup[key] = new DownloadParameter()
			{
                BlockSize = SMSDownloadSettings.BlockSizes.BS_4096,
			};
			key = new Tuple<UnitType, DownloadPath>(UnitType.TW_D2, DownloadPath.viaRS485);
			DefaultDownloadParameterLookup[key] = new DownloadParameter()
			{
                BlockSize = SMSDownloadSettings.BlockSizes.BS_32768,
			};
			key = new Tuple<UnitType, DownloadPath>(UnitType.TW_D2, DownloadPath.viaCAN);
			DefaultDownloadParameterLookup[key] = new DownloadParameter()
			{
                BlockSize = SMSDownloadSettings.BlockSizes.BS_32768,
			};
			key = new Tuple<UnitType, DownloadPath>(UnitType.TW_D2, DownloadPath.viaEthernet);
			DefaultDownloadParameterLookup[key] = new DownloadParameter()
			{
                BlockSize = SMSDownloadSettings.BlockSizes.BS_4096,
			};
			key = new Tuple<UnitType, DownloadPath>(UnitType.TW_D2, DownloadPath.viaMoxa);
			DefaultDownloadParameterLookup[key] = new DownloadParameter()
			{
                BlockSize = SMSDownloadSettings.BlockSizes.BS_4096,
			};
			// The LOCO types have only CAN and Ethernet entries.
			key = new Tuple<UnitType, DownloadPath>(UnitType.LOCO_EM, DownloadPath.viaCAN);
			DefaultDownloadParameterLookup[key] = new DownloadParameter()
			{
                BlockSize = SMSDownloadSettings.BlockSizes.BS_32768,
			};
			key = new Tuple<UnitType, DownloadPath>(UnitType.LOCO_EM, DownloadPath.viaEthernet);
			DefaultDownloadParameterLookup[key] = new DownloadParameter()
			{
                BlockSize = SMSDownloadSettings.BlockSizes.BS_32768,
			};

			key = new Tuple<UnitType, DownloadPath>(UnitType.LOCO_Traction, DownloadPath.viaCAN);
			DefaultDownloadParameterLookup[key] = new DownloadParameter()
			{
                BlockSize = SMSDownloadSettings.BlockSizes.BS_32768,
			};
			key = new Tuple<UnitType, DownloadPath>(UnitType.LOCO_Traction, DownloadPath.viaEthernet);
			DefaultDownloadParameterLookup[key] = new DownloadParameter()
			{
                BlockSize = SMSDownloadSettings.BlockSizes.BS_32768,
			};
			// Assigned last; its unit type is the same (UnitType)(-1) value that ToParameterTuple
			// treats as an absent proxy.
			InvalidParameterTuple = new Tuple<UnitType, DownloadPath>((UnitType)(-1), DownloadPath.viaRS485);
		}
	}


}
