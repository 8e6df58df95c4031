namespace SmartFrame.Modules.DataPro.Commander.Properties
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	public class Resources
	{
		private static global::System.Resources.ResourceManager resourceMan;
		private static global::System.Globalization.CultureInfo resourceCulture;

		[global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		internal Resources()
		{
		}

		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (object.ReferenceEquals(resourceMan, null))
				{
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SmartFrame.Modules.DataPro.Commander.Properties.Resources", typeof(Resources).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}

		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public static global::System.Globalization.CultureInfo Culture
		{
			get
			{
				return resourceCulture;
			}
			set
			{
				resourceCulture = value;
			}
		}

		public static string desc_BaseIfcOnly
		{
			get
			{
				return ResourceManager.GetString("desc_BaseIfcOnly", resourceCulture);
			}
		}

		public static string desc_CANBasedOnly
		{
			get
			{
				return ResourceManager.GetString("desc_CANBasedOnly", resourceCulture);
			}
		}

		public static string desc_CheckInactive
		{
			get
			{
				return ResourceManager.GetString("desc_CheckInactive", resourceCulture);
			}
		}

		public static string desc_IgnoreInactiveBus
		{
			get
			{
				return ResourceManager.GetString("desc_IgnoreInactiveBus", resourceCulture);
			}
		}

		public static string desc_PortBasedOnly
		{
			get
			{
				return ResourceManager.GetString("desc_PortBasedOnly", resourceCulture);
			}
		}

		public static string disp_BaseIfcOnly
		{
			get
			{
				return ResourceManager.GetString("disp_BaseIfcOnly", resourceCulture);
			}
		}

		public static string disp_CANBasedOnly
		{
			get
			{
				return ResourceManager.GetString("disp_CANBasedOnly", resourceCulture);
			}
		}

		public static string disp_CheckInactive
		{
			get
			{
				return ResourceManager.GetString("disp_CheckInactive", resourceCulture);
			}
		}

		public static string disp_IgnoreInactiveBus
		{
			get
			{
				return ResourceManager.GetString("disp_IgnoreInactiveBus", resourceCulture);
			}
		}

		public static string disp_PortBasedOnly
		{
			get
			{
				return ResourceManager.GetString("disp_PortBasedOnly", resourceCulture);
			}
		}

		public static string disp_RegisteredInterfaces
		{
			get
			{
				return ResourceManager.GetString("disp_RegisteredInterfaces", resourceCulture);
			}
		}

		public static string err_ArgumentNotSupported
		{
			get
			{
				return ResourceManager.GetString("err_ArgumentNotSupported", resourceCulture);
			}
		}

		public static string err_ContentFileNotFound
		{
			get
			{
				return ResourceManager.GetString("err_ContentFileNotFound", resourceCulture);
			}
		}

		public static string err_InvalidArgument
		{
			get
			{
				return ResourceManager.GetString("err_InvalidArgument", resourceCulture);
			}
		}

		public static string err_InvalidInterfaceFormat
		{
			get
			{
				return ResourceManager.GetString("err_InvalidInterfaceFormat", resourceCulture);
			}
		}

		public static string err_NotSupportedInterfaceFormat
		{
			get
			{
				return ResourceManager.GetString("err_NotSupportedInterfaceFormat", resourceCulture);
			}
		}

		public static string err_NotSupportedPortContent
		{
			get
			{
				return ResourceManager.GetString("err_NotSupportedPortContent", resourceCulture);
			}
		}

		public static string ModuleName
		{
			get
			{
				return ResourceManager.GetString("ModuleName", resourceCulture);
			}
		}

		public static string str_CSF_NameOfFiles
		{
			get
			{
				return ResourceManager.GetString("str_CSF_NameOfFiles", resourceCulture);
			}
		}

		public static string str_PARAM_And_SCF_NameOfFiles
		{
			get
			{
				return ResourceManager.GetString("str_PARAM_And_SCF_NameOfFiles", resourceCulture);
			}
		}

		public static string str_SFResult_CommandInUse
		{
			get
			{
				return ResourceManager.GetString("str_SFResult_CommandInUse", resourceCulture);
			}
		}

		public static string str_SFResult_EmptyName
		{
			get
			{
				return ResourceManager.GetString("str_SFResult_EmptyName", resourceCulture);
			}
		}

		public static string str_SFResult_ErrorSendingBatch
		{
			get
			{
				return ResourceManager.GetString("str_SFResult_ErrorSendingBatch", resourceCulture);
			}
		}

		public static string str_SFResult_ErrorSendingData
		{
			get
			{
				return ResourceManager.GetString("str_SFResult_ErrorSendingData", resourceCulture);
			}
		}

		public static string str_SFResult_ErrorSequenceStructure
		{
			get
			{
				return ResourceManager.GetString("str_SFResult_ErrorSequenceStructure", resourceCulture);
			}
		}

		public static string str_SFResult_InfiniteRecursion
		{
			get
			{
				return ResourceManager.GetString("str_SFResult_InfiniteRecursion", resourceCulture);
			}
		}

		public static string str_SFResult_InvalidCmd
		{
			get
			{
				return ResourceManager.GetString("str_SFResult_InvalidCmd", resourceCulture);
			}
		}

		public static string str_SFResult_InvalidName
		{
			get
			{
				return ResourceManager.GetString("str_SFResult_InvalidName", resourceCulture);
			}
		}

		public static string str_SFResult_NameAlreadyUsed
		{
			get
			{
				return ResourceManager.GetString("str_SFResult_NameAlreadyUsed", resourceCulture);
			}
		}

		public static string str_SFResult_NameNotDefined
		{
			get
			{
				return ResourceManager.GetString("str_SFResult_NameNotDefined", resourceCulture);
			}
		}

		public static string str_SFResult_NoMatchingDevice
		{
			get
			{
				return ResourceManager.GetString("str_SFResult_NoMatchingDevice", resourceCulture);
			}
		}

		public static string str_SFResult_NoMatchingDeviceAktive
		{
			get
			{
				return ResourceManager.GetString("str_SFResult_NoMatchingDeviceAktive", resourceCulture);
			}
		}

		public static string str_SFResult_NoMatchingDeviceAktiveOnCH
		{
			get
			{
				return ResourceManager.GetString("str_SFResult_NoMatchingDeviceAktiveOnCH", resourceCulture);
			}
		}

		public static string str_SFResult_NoMatchingDeviceTemplate
		{
			get
			{
				return ResourceManager.GetString("str_SFResult_NoMatchingDeviceTemplate", resourceCulture);
			}
		}

		public static string str_SFResult_NoMatchingDeviceWithSelectedDevID
		{
			get
			{
				return ResourceManager.GetString("str_SFResult_NoMatchingDeviceWithSelectedDevID", resourceCulture);
			}
		}

		public static string str_SFResult_NoValidReceivers
		{
			get
			{
				return ResourceManager.GetString("str_SFResult_NoValidReceivers", resourceCulture);
			}
		}

		public static string str_SFResult_SequenceWithUnknownCmd
		{
			get
			{
				return ResourceManager.GetString("str_SFResult_SequenceWithUnknownCmd", resourceCulture);
			}
		}

		public static string str_SFResult_TimeOut
		{
			get
			{
				return ResourceManager.GetString("str_SFResult_TimeOut", resourceCulture);
			}
		}

		public static string str_SFResult_UnknownItem
		{
			get
			{
				return ResourceManager.GetString("str_SFResult_UnknownItem", resourceCulture);
			}
		}
	}
}
