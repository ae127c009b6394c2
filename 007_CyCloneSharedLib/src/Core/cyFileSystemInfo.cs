/*
 * Keeps a cached snapshot of one file system entry's attributes, timestamps and size. The snapshot
 * is filled either by querying the Win32 attribute API on the entry's UNC path or from a
 * WIN32_FILE_ATTRIBUTE_DATA the caller already has. Both routes pass through GetFileInfo(ref
 * data), which stores the raw struct and converts its split time and size fields into the typed
 * properties. SetFileInfo writes the cached attributes and then the times back to disk. Subclasses
 * decide what Exists and Delete mean.
 */
namespace CyClone.Core
{
	using System;
	using System.Threading.Tasks;
	using System.Security.AccessControl;
	using System.IO;

	using Win32API.Headers.Winbase.Structures;
	using Win32API.Headers.WinNT.Enumerations;
	using Win32API.Modules;
	using SharedLib;

	[Serializable]
	public abstract class cyFileSystemInfo : ItemObject, IcyFileSystemInfo
	{
		[NonSerialized()]
		protected int _dataInitialised;
		private FileAttributes mintAttributes;
		private DateTime mintLastWriteTime;
		private DateTime mintLastAccessTime;
		private DateTime mintCreationTime;
		protected long mintLength;
		protected string name;
		protected string fullName;
		protected string relativePath;

		[NonSerialized()]
		protected WIN32_FILE_ATTRIBUTE_DATA _data;
		[NonSerialized()]
		private bool isVritual;

		public cyFileSystemInfo()
		{
			// -1 means no snapshot has been loaded yet; GetFileInfo(ref ...) changes it to 0.
			this._dataInitialised = -1;
		}

		public cyFileSystemInfo(string fileName, bool getInfo = true)
			: this()
		{
			if (string.IsNullOrWhiteSpace(fileName) || cyPath.IsWindowsUncPath(fileName))
				throw new ArgumentException("File name is invalid or null");

			this.FullName = fileName;
			this.Name = Path.GetFileName(fileName);

			if (getInfo)
				this.GetFileInfo();
		}

		public cyFileSystemInfo(WIN32_FILE_ATTRIBUTE_DATA data, string fileName)
			: this(fileName, false)
		{
			this._data = data;
			this.GetFileInfo(ref data);
		}


		public WIN32_FILE_ATTRIBUTE_DATA Data
		{
			get { return this._data; }
		}

		public DateTime CreationTime 
		{
			get { return this.mintCreationTime; }
			set { this.mintCreationTime = value; }
		}
		
		public DateTime LastWriteTime 
		{
			get { return this.mintLastWriteTime; }
			set { this.mintLastWriteTime = value; }
		}
		
		public DateTime LastAccessTime 
		{
			get { return this.mintLastAccessTime; }
			set { this.mintLastAccessTime = value; }
		}

		public FileAttributes Attributes
		{
			get { return this.mintAttributes; }
			set { this.mintAttributes = value; }
		}

		public virtual long Length
		{
			get { return this.mintLength; }
			set { this.mintLength = value; }
		}

		public string UNCFileName
		{
			get { return cyPath.ToUNCFileName(this.FullName); }
		}

		public bool IsFile
		{
			// The only test is that the Directory bit is clear. Before any info is loaded,
			// Attributes is 0, so the entry reports as a file.
			get { return (this.Attributes & FileAttributes.Directory) != FileAttributes.Directory; }
		}
		
		public bool IsDirectory
		{
			get { return (this.Attributes & FileAttributes.Directory) == FileAttributes.Directory; }
		}

		public bool IsReadOnly
		{
			get
			{
				return (Attributes & FileAttributes.ReadOnly) != 0;
			}
		}

		public bool IsHidden
		{
			get
			{
				return (this.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden;
			}
		}

		public bool IsSystem
		{
			get
			{
				return (this.Attributes & FileAttributes.System) == FileAttributes.System;
			}
		}

		public string Extension
		{
			get
			{
				// Scans backwards for the last dot and stops at the first separator.
				// "C:\a.b\c.txt" gives ".txt", "C:\a.b\c" gives an empty string, and "x." gives
				// ".".
				int num = this.FullName.Length;
				int index = num;
				while ((--index) >= 0)
				{
					char ch = this.FullName[index];
					if (ch == '.')
					{
						return this.FullName.Substring(index, num - index);
					}
					if (((ch == Path.DirectorySeparatorChar) || (ch == Path.AltDirectorySeparatorChar)) || (ch == Path.VolumeSeparatorChar))
					{
						break;
					}
				}
				return string.Empty;
			}
		}

		public string RelativePath 
		{
			get
			{
				// Turns a null value into an empty string on first read. As a result,
				// RelativeDirectory returns null for an entry that has no relative path.
				if (relativePath == null)
					relativePath = string.Empty;
				return relativePath;
			}
			set
			{
				relativePath = value;
				this.RaisePropertyChanged("RelativePath");
			}
		}

		public string RelativeDirectory
		{
			get
			{
				return !string.IsNullOrWhiteSpace(this.RelativePath) ? Path.GetDirectoryName(this.RelativePath) : default(string);
			}
		}

		public string ParentDirectory
		{
			get
			{
				// Takes the second-to-last backslash segment. "\sub\file.txt" splits into "",
				// "sub" and "file.txt", which gives "sub". A bare "file.txt" has one segment and
				// gives ".".
				return this.RelativePath != null ? this.RelativePath.Split('\\').Length >= 2 ? this.RelativePath.Split('\\')[this.RelativePath.Split('\\').Length -2] : "." : default(string);
			}
		}
	
		public FileInfoLevel Flags { get; set; }

		public bool IsVirtual
		{
			get { return this.isVritual; }
			set
			{
				this.isVritual = value;
				this.RaisePropertyChanged("IsVirtual");
			}
		}
		
		public virtual string Name 
		{
			get { return this.name; }
			protected set 
			{
				this.name = value;
				this.RaisePropertyChanged("Name");
			}
		}

		public virtual string FullName 
		{
			get { return this.fullName; }
			protected set 
			{ 
				this.fullName = value;
				this.RaisePropertyChanged("FullName");
			}
		}

		public abstract bool Exists { get; }

		public void SetFileInfo()
		{
			this.SetAtributes();
			this.SetFileTimes();
		}
		
		/// <summary>
		/// Get the low level FileInfo( CreationTime, Attributes, etc)
		/// </summary>
		/// <returns>true if successful</returns>
		public virtual bool GetFileInfo()
		{
			WIN32_FILE_ATTRIBUTE_DATA data = default(WIN32_FILE_ATTRIBUTE_DATA);
			// The \\?\ prefix is the Windows extended-length form, which lifts the MAX_PATH limit.
			// On failure the method returns false and leaves the earlier cached values as they
			// were.
			if (Kernel32.GetFileAttributesEx(@"\\?\" + this.UNCFileName, GET_FILEEX_INFO_LEVELS.GetFileExInfoStandard, out data))
			{
				this._data = data;
				return this.GetFileInfo(ref data);
			}
			else
				return false;
		}

		public virtual bool GetFileInfo(ref WIN32_FILE_ATTRIBUTE_DATA FILE_INFO)
		{
			this._dataInitialised = 0;
			this._data = FILE_INFO;
			this.CreationTime = cyFile.FileTimeToDateTime(FILE_INFO.ftCreationTimeHigh, FILE_INFO.ftCreationTimeLow);
			this.LastWriteTime = cyFile.FileTimeToDateTime(FILE_INFO.ftLastWriteTimeHigh, FILE_INFO.ftLastWriteTimeLow);
			this.LastAccessTime = cyFile.FileTimeToDateTime(FILE_INFO.ftLastAccessTimeHigh, FILE_INFO.ftLastAccessTimeLow);
			this.Attributes = (FileAttributes)FILE_INFO.fileAttributes;
			// Combines the high and low 32-bit halves of the size into one 64-bit length.
			this.Length = cyFile.GetFileSize(ref FILE_INFO.fileSizeHigh, ref FILE_INFO.fileSizeLow);
			return true;
		}

		public virtual void MoveTo(string destinationFileName)
		{
			cyFile.MoveFile(this.UNCFileName, cyPath.ToUNCFileName(destinationFileName));
		}

		public virtual bool IsEqual(IcyFileSystemInfo info)
		{
			// Compares only attributes, the three timestamps and length. Names and paths are
			// ignored, so two different files with the same metadata count as equal.
			if (this.Attributes != info.Attributes ||
				this.CreationTime != info.CreationTime ||
				this.LastAccessTime != info.LastAccessTime ||
				this.LastWriteTime != info.LastWriteTime ||
				this.Length != info.Length)
				return false;

			return true;
		}

		public virtual void SetAtributes()
		{
			cyFile.SetFileAttributes(this.UNCFileName, this.Attributes);
		}
		
		public virtual void SetFileTimes()
		{
			cyFile.SetFileTime(this.UNCFileName, this.CreationTime, this.LastAccessTime, this.LastWriteTime);
		}
		
		
		public abstract void Delete();
		public virtual Task DeleteAsync()
		{
			// Runs Delete on a thread-pool task. Any exception it throws is carried by the
			// returned task and is not thrown to the caller.
			return Task.Factory.StartNew(() => this.Delete());
		}

		public override string ToString()
		{
			return this.FullName;
		}
	}
}
