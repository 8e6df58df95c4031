/*
 * Shows a location file path as a readable name behind a prefix caption built from the location
 * file extension. The postfix is always hidden.
 */
using SmartFrame.WPF.Controls.Properties;
using SmartFrame.Basic;

namespace SmartFrame.WPF.Controls
{
	public class LocationName : InfoFieldWithPrefix
	{
		public void Init(string TISFName)
		{
			Init(formatedPath(TISFName), string.Format(Properties.Resources.prefixLocationName, SMSFiles.EXT_TISF), null);
		}

		public void Init(string TISFName, string description)
		{
			string name = formatedPath(TISFName);
			if (!string.IsNullOrEmpty(description))
			{
				// A description is appended after a colon, as in "site [dir]: main hall".
				name += ": " + description;
			}
			Init(name, string.Format(Properties.Resources.prefixLocationName, SMSFiles.EXT_TISF), null);

		}

		/// <summary>
		/// "C:\data\site.tisf" becomes "site [C:\data]", a bare "site.tisf" becomes "site", and
		/// null or empty gives an empty string.
		/// </summary>
		private string formatedPath(string path)
		{
			if (!string.IsNullOrEmpty(path))
			{
				// path and filename
				string dir = System.IO.Path.GetDirectoryName(path);
				if (string.IsNullOrEmpty(dir))
				{
					// filename only
					return System.IO.Path.GetFileNameWithoutExtension(path);
				}
				else
				{
					return string.Format("{0} [{1}]", System.IO.Path.GetFileNameWithoutExtension(path), dir);
				}
			}
			else
			{
				return string.Empty;
			}
		}
	}
}
