/*
 * Holds the name of the file a module writes, keeping it on an accepted extension, and tracks that
 * file's size and recorded length. Setting FileName with a different value rebuilds the extension,
 * resets both counters, reads the size of an existing file from disk and raises FileNameChanged.
 * IncrementFilenameSuffix writes the field directly, so it changes the name without raising that
 * event.
 */
using System;
using System.IO;
using SmartFrame.App.Manager;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module.File;
using SmartFrame.Basic;

namespace SmartFrame.App.Module
{
	public abstract class FileModule : DataIOModule, IFileModule
	{
		public bool oneFileNameForAll;

		protected string fileName = "undefined";

		protected int fileLengthTime;

		/// <summary>
		/// Length in bytes of the file found on disk when the name was last set through FileName,
		/// else 0.
		/// </summary>
		protected long fileSize;

		private bool ptuactive;

		private bool ptudata;

		private bool doppleractive;

		private bool dopplerdata;

		public abstract string FileExtension { get; }

		public event EventHandler FileNameChanged;

		public virtual string FileName
		{
			get
			{
				return fileName;
			}
			set
			{
				if (!fileName.Equals(value))
				{
					string nameWithoutExtension = FileUtil.GetCompleteFileNameWithoutExtension(value);
					string extension = FileUtil.GetExtensionWithoutDot(value);
					// The extension is chosen in order: the new value's, then the current name's,
					// then FileExtension. When FileExtensions is null, IsValidExtension is always
					// false, so the result always ends in FileExtension.
					if (string.IsNullOrEmpty(extension) || !IsValidExtension(extension))
					{
						extension = FileUtil.GetExtensionWithoutDot(fileName);
						if (string.IsNullOrEmpty(extension) || !IsValidExtension(extension))
						{
							extension = FileExtension;
						}
					}
					fileName = nameWithoutExtension + "." + extension;
					fileLengthTime = 0;
					fileSize = 0L;
					// A name that already exists on disk starts with its current size, so callers
					// can see it is not empty.
					if (FileUtil.CheckIfFileExists(fileName))
					{
						FileInfo fileInfo = new FileInfo(fileName);
						fileSize = fileInfo.Length;
					}
					this.FileNameChanged?.Invoke(this, new EventArgs());
				}
			}
		}

		protected virtual bool IsValidExtension(string ext)
		{
			if (FileExtensions != null)
			{
				string[] fileExtensions = FileExtensions;
				foreach (string text in fileExtensions)
				{
					if (ext == text)
					{
						return true;
					}
				}
			}
			return false;
		}

		public void IncrementFilenameSuffix()
		{
			// Example with FileExtension "vid": "rec_03.vid" gives base "rec_03", suffix "03"
			// parses to 3, and the new name is "rec_04.vid". "rec.vid" becomes "rec_01.vid", and
			// "rec_a.vid" becomes "rec_a_01.vid". The counter is written with at least two digits.
			string baseName = fileName.Replace("." + FileExtension, null);
			// A name ending in "avi" loses ".avi", but the new name still ends in FileExtension.
			if (fileName.EndsWith("avi"))
			{
				baseName = fileName.Replace(".avi", null);
			}
			string suffix = "";
			fileLengthTime = 0;
			fileSize = 0L;
			if (baseName.Contains("_"))
			{
				suffix = baseName.Substring(baseName.LastIndexOf('_') + 1);
				if (uint.TryParse(suffix, out var result))
				{
					fileName = baseName.Substring(0, baseName.LastIndexOf('_') + 1) + (result + 1).ToString("D2") + "." + FileExtension;
					return;
				}
			}
			fileName = baseName + "_01." + FileExtension;
		}

		public virtual string[] FileExtensions => null;

		public virtual int FileExtensionCount
		{
			get
			{
				// A null or empty list counts as one extension, which matches GetFileExtension(0)
				// returning FileExtension.
				if ((FileExtensions?.Length ?? 0) == 0)
				{
					return 1;
				}
				return FileExtensions.Length;
			}
		}

		public virtual string GetFileExtension(int i)
		{
			if ((FileExtensions?.Length ?? 0) == 0)
			{
				return FileExtension;
			}
			return FileExtensions[i];
		}

		public int FileLengthTime
		{
			get
			{
				return fileLengthTime;
			}
			set
			{
				fileLengthTime = value;
			}
		}

		public long FileSize
		{
			get
			{
				return fileSize;
			}
			set
			{
				fileSize = value;
			}
		}

		public bool DataPTU
		{
			get
			{
				return ptudata;
			}
			set
			{
				// The active flag turns true on the first assignment and is never cleared in this
				// class.
				if (!ptuactive)
				{
					ptuactive = true;
				}
				ptudata = value;
			}
		}

		public bool DataDoppler
		{
			get
			{
				return dopplerdata;
			}
			set
			{
				if (!doppleractive)
				{
					doppleractive = true;
				}
				dopplerdata = value;
			}
		}
	}
}
