/*
 * Base module that owns a list of data interfaces and fills it once during construction through
 * CreateDataInterfaces.
 */
using System.Collections.Generic;
using SmartFrame.App.Module.IO;

namespace SmartFrame.App.Module
{
	public abstract class IOModule : SmartFrameModule, IIODataInterfaces
	{
		protected List<DataIO> dataInterfaces = new List<DataIO>();

		public List<DataIO> DataInterfaces
		{
			get
			{
				return dataInterfaces;
			}
			set
			{
				dataInterfaces = value;
			}
		}

		public IOModule()
		{
			// Called during construction, so constructor bodies of derived classes have not run
			// yet. The field initializer has already created the list.
			CreateDataInterfaces();
		}

		public abstract void CreateDataInterfaces();
	}
}
