/*
 * Level comparison modes for the log filter, shown through a resource-based converter.
 */
using System.ComponentModel;
using SmartFrame.App.Manager;
using SmartFrame.Basic;

namespace SmartFrame.Modules.View.LogAnalyzer
{
	[TypeConverter(typeof(ResourceEnumConverter))]
	public enum FilterTypes
	{
		Maximum, Minimum, Only, Exclusive
	}
}
