/*
 * Maps each detailed interpretation type to the base type of its group through one switch in an
 * extension method that keeps no state. The class also holds a public, changeable set that starts
 * with only AutoDetection in it.
 */
using System.Collections.Generic;

namespace SmartFrame.Basic.CANSpec
{
	/// <summary>
	/// Helpers for interpretation types.
	/// </summary>
	public static class InterpretationTypeUtil
	{
		/// <summary>
		/// Interpretation types used for auto detection.
		/// </summary>
		public static HashSet<InterpretationTypes> AutoDetectionTypes = new HashSet<InterpretationTypes>() { InterpretationTypes.AutoDetection };

		/// <summary>
		/// Returns the base interpretation type the given type refers to.
		/// </summary>
		/// <param name="interType">The interpretation type.</param>
		/// <returns></returns>
		public static InterpretationTypes refInterpretationType(this InterpretationTypes interType)
		{
			// Groups each detailed status type under its base type; types not listed map to
			// themselves.
			switch (interType)
			{
				// These three types have no StatusType prefix, yet they map to the same bases as
				// the status groups. For example, TM_SW_TAG gives StatusType_SWInfo, just as
				// StatusType_SWInfo_Version does.
				case InterpretationTypes.TM_SW_TAG:
					return InterpretationTypes.StatusType_SWInfo;
				case InterpretationTypes.WPS_PDI_TM_HW_TAG:
					return InterpretationTypes.StatusType_PDI;
				case InterpretationTypes.Spline_Info_Data:
					return InterpretationTypes.StatusType_Spline;
				// Each base type is listed inside its own group, so a base type maps to itself.
				// Calling the method again on its result changes nothing. Example:
				// StatusType_PDI_MACAddress gives StatusType_PDI, and StatusType_PDI gives
				// StatusType_PDI again.
				case InterpretationTypes.StatusType_PDI:
				case InterpretationTypes.StatusType_PDI_SN:
				case InterpretationTypes.StatusType_PDI_SNs:
				case InterpretationTypes.StatusType_PDI_Type:
				case InterpretationTypes.StatusType_PDI_TypeFull:
				case InterpretationTypes.StatusType_PDI_DSPData:
				case InterpretationTypes.StatusType_PDI_RFData:
				case InterpretationTypes.StatusType_PDI_RadomData:
				case InterpretationTypes.StatusType_PDI_MACAddress:
				case InterpretationTypes.StatusType_PDI_RFType:
				case InterpretationTypes.StatusType_PDI_Housing:
				case InterpretationTypes.StatusType_PDI_HMI:
					return InterpretationTypes.StatusType_PDI;
				case InterpretationTypes.StatusType_SWInfo:
				case InterpretationTypes.StatusType_SWInfo_BaseVer:
				case InterpretationTypes.StatusType_SWInfo_BaseVerMM:
				case InterpretationTypes.StatusType_SWInfo_Version:
				case InterpretationTypes.StatusType_SWInfo_VerMM:
				case InterpretationTypes.StatusType_SWInfo_HMI:
				case InterpretationTypes.StatusType_SWInfo_Config:
					return InterpretationTypes.StatusType_SWInfo;
				// The AppTM and TRK version types form two small groups, where each VerMM type
				// maps to its full version type.
				case InterpretationTypes.StatusType_AppTMVersion:
				case InterpretationTypes.StatusType_AppTM_VerMM:
					return InterpretationTypes.StatusType_AppTMVersion;
				case InterpretationTypes.StatusType_TRKVersion:
				case InterpretationTypes.StatusType_TRK_VerMM:
					return InterpretationTypes.StatusType_TRKVersion;
				case InterpretationTypes.StatusType_Spline:
				case InterpretationTypes.StatusType_Spline_Version:
				case InterpretationTypes.StatusType_Spline_Param:
					return InterpretationTypes.StatusType_Spline;
				// All polygon types fall under the status-only base type, not under a polygon type
				// of their own.
				case InterpretationTypes.Polygon_Status:
				case InterpretationTypes.StatusOnlyInterpretationTypes_Base:
				case InterpretationTypes.StatusType_Polygon_Version:
				case InterpretationTypes.StatusType_Polygon_Param:
				case InterpretationTypes.StatusType_Polygon_Status:
					return InterpretationTypes.StatusOnlyInterpretationTypes_Base;
				// All twelve TMIfcInfo types, the base included, map to StatusType_TMIfcInfo.
				case InterpretationTypes.StatusType_TMIfcInfo:
				case InterpretationTypes.StatusType_TMIfcInfo_Ver:
				case InterpretationTypes.StatusType_TMIfcInfo_VerMM:
				case InterpretationTypes.StatusType_TMIfcInfo_Time:
				case InterpretationTypes.StatusType_TMIfcInfo_VerG:
				case InterpretationTypes.StatusType_TMIfcInfo_Config:
				case InterpretationTypes.StatusType_TMIfcInfo_Region:
				case InterpretationTypes.StatusType_TMIfcInfo_HWType:
				case InterpretationTypes.StatusType_TMIfcInfo_HWSN:
				case InterpretationTypes.StatusType_TMIfcInfo_Acc:
				case InterpretationTypes.StatusType_TMIfcInfo_RFType:
				case InterpretationTypes.StatusType_TMIfcInfo_AppID:
					return InterpretationTypes.StatusType_TMIfcInfo;
				// A new sub type added to the enum needs a case above to join its group. Without
				// one it counts as its own base, as AutoDetection does.
				default:
					return interType;
			}
		}
	}
}
