using CyClone.Streams;
using System;
using System.ComponentModel;
using System.IO;
using Win32API.Headers.Winbase.Structures;
using Win32API.Headers.WinNT.Enumerations.Desiredaccess;
using Win32API.Modules;
using SharedLib.Dispatcher;
using SharedLib.Commands;

namespace CyClone.Core
{
	[Serializable]
	public class cyFileInfo : cyFileSystemInfo, IcyFileInfo
	{
		string hashString;

		//Internal
		internal cyFileInfo() : base(){ }


		/// <summary>
		/// Initializes a new instance of <see cref="cyFileSystemInfo"/> type
		/// </summary>
		/// <param name="fileName"></param>
		public cyFileInfo(string fileName, bool getInfo = true) : base(fileName, getInfo) { }
		/// <summary>
		/// Initializes a new instance of <see cref="cyFileSystemInfo"/> type
		/// </summary>
		/// <param name="fileName"></param>
		public cyFileInfo(WIN32_FILE_ATTRIBUTE_DATA data, string fileName) : base(data, fileName) { }
		
		
		/// <summary>
		/// Hash value of the file, if calculated, nul otherwise
		/// </summary>
		public string Hash
		{
			get { return hashString; }
			set { hashString = value;}
		}

		/// <summary>
		/// Shared by every instance. Create() reads it on each call, so changing it affects all
		/// later creates, remote ones included.
		/// </summary>
		internal static int default_buffer_size = 65536;
		#region Public Methods
		/// <summary>
		/// Opens a file stream to the file using specified mode and default values for sharing, buffering and options
		/// </summary>
		/// <param name="Mode">Enumeration value indicating the I/O mode file must be opened with</param>
		/// <returns><see cref="FileStream"/> instance opened at given operation mode</returns>
		public Stream Open(System.IO.FileMode Mode)
		{
			// Opens for exclusive read-write access with no sharing, using a 4096-byte buffer.
			return Open(Mode,
			            FileAccess.ReadWrite,
			            FileShare.None,
			            4096,
			            FileOptions.None);
		}
		/// <summary>
		/// Opens a file stream to the file using specified mode and access level while using default values for sharing, buffering and options
		/// </summary>
		/// <param name="Mode">Enumeration value indicating the I/O mode file must be opened with</param>
		/// <param name="Access">Enumeration value indicating the I/O access level file must be opened with</param>
		/// <returns><see cref="FileStream"/> instance opened at given operation mode</returns>
		public Stream Open(System.IO.FileMode Mode, System.IO.FileAccess Access)
		{
			// Unlike Open(FileMode), this overload shares ReadWrite with other openers.
			return Open(Mode,
			            Access, 
			            System.IO.FileShare.ReadWrite, 
			            4096,
			            System.IO.FileOptions.None);
		}
		/// <summary>
		/// Equival to Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 262144, FileOptions.SequentialScan)
		/// </summary>
		/// <returns><see cref="FileStream"/> opened in ReadMode</returns>
		public Stream OpenRead()
		{
			// The buffer is 256 * 1024 = 262144 bytes, matching the summary.
			return Open(System.IO.FileMode.Open, 
			            System.IO.FileAccess.Read, 
			            System.IO.FileShare.ReadWrite, 
			            256 * 1024, 
			            System.IO.FileOptions.SequentialScan);
		}
		/// <summary>
		/// See <see cref="File.Exists(string)"/> method
		/// </summary>
		public override bool Exists
		{
			get
			{
				// Only a state value of 0 counts as loaded data. -1 and every other non-zero value
				// report false without reading the attributes. Loaded data also reports false when
				// the directory bit is set.
				if (_dataInitialised == -1)
					return false;
				else if (_dataInitialised != 0)
					return false;
				else
					return (_data.fileAttributes & (uint)FileAttributes.Directory) == 0;
			}
		}

		#region Delete Methods
		/// <summary>
		/// Deletes a file system object including it's subentries
		/// </summary>
		public override void Delete()
		{
			//if read only, remove the attribute
			if (IsReadOnly)
			{
				// The cleared read-only flag is written back through the virtual SetAtributes
				// before OnDelete runs. On a remote instance that write goes through the
				// dispatcher, so the remote file is changed too.
				Attributes &= ~FileAttributes.ReadOnly;
				SetAtributes();
			}

			//invoke the delete function
			OnDelete();
		}
		#endregion

		#region Create Functions
		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public virtual Stream Create()
		{
			// Create(int) is virtual, so on a remote instance this call reaches the
			// dispatcher-backed override.
			return Create(default_buffer_size);
		}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="bufferSize"></param>
		/// <returns></returns>
		public virtual Stream Create(int bufferSize)
		{
			// CreateNew asks for a new file rather than reusing an existing one.
			return cyFile.Open(UNCFileName,FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None, bufferSize, FileOptions.None);
		}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="Mode"></param>
		/// <param name="Access"></param>
		/// <param name="Share"></param>
		/// <param name="BufferSize"></param>
		/// <param name="Options"></param>
		/// <returns></returns>
		public virtual Stream Open(FileMode Mode, FileAccess Access, FileShare Share, int BufferSize, FileOptions Options)
		{
			//Open a FileStream object using cyFile class
			return cyFile.Open(UNCFileName, Mode, Access, Share, BufferSize, Options);
		}
		#endregion

		#region CyClone Override
		//Local Delete option
		protected virtual void OnDelete()
		{
			// The local delete goes by FullName, while the remote override uses UNCFileName.
			cyFile.Delete(FullName);
		} 
		#endregion
		#endregion
	}

	[Serializable]
	public class cyRemoteFileInfo : cyFileInfo, IcyRemoteFileInfo
	{
		/// <summary>
		/// This field is not serialized, so a deserialized instance has a null Dispatcher. It stays
		/// null because the setter is private.
		/// </summary>
		[NonSerialized]
		IMessageDispatcher dispathcer;

		/// <summary>
		/// Dispatcher must be assigned before GetFileInfo, because the remote attribute query reads
		/// it.
		/// </summary>
		public cyRemoteFileInfo(string fileName, IMessageDispatcher dispatcher, bool getInfo = true)
		{
			FullName = fileName;
			Name = Path.GetFileName(fileName);
			Dispatcher = dispatcher;

			//get file info if specified
			if (getInfo)
				GetFileInfo();
		}
		/// <summary>
		/// The base constructor takes its state from the supplied data, so no remote query is made
		/// here.
		/// </summary>
		public cyRemoteFileInfo(WIN32_FILE_ATTRIBUTE_DATA data, string fileName, IMessageDispatcher dispatcher) : base(data, fileName)
		{
			Dispatcher = dispatcher;
		}

		/// <summary>
		/// A message dispatcher to use command queue to connect remote computer
		/// </summary>
		public IMessageDispatcher Dispatcher
		{
			get { return dispathcer; }
			private set { dispathcer = value; }
		}
		/// <summary>
		/// The explicit interface member returns the same field as the public property.
		/// </summary>
		IMessageDispatcher IcyRemoteFileSystemInfo.Dispatcher
		{
			get { return dispathcer; }
		}

		/// <summary>
		/// Initializes the file information with the file informations associated with this file name in remote scenario
		/// </summary>
		/// <returns></returns>
		public override bool GetFileInfo()
		{
			// Only Win32Exception is turned into false. Any other exception from the remote query
			// propagates to the caller.
			try
			{
				WIN32_FILE_ATTRIBUTE_DATA data = new WIN32_FILE_ATTRIBUTE_DATA();
				data = cyFile.GetRemoteFileAttributes(UNCFileName, Dispatcher);
				return GetFileInfo(ref data);
			}
			catch (Win32Exception)
			{
				return false;
			}
		}
		/// <summary>
		/// Sets the attributes of the file on the backing store using connection with remote computer
		/// </summary>
		public override void SetAtributes()
		{
			cyFile.SetFileAttributes(this.UNCFileName, this.Attributes, this.Dispatcher);
		}
		/// <summary>
		/// Sets the File Times of the file via remote dispatcher
		/// </summary>
		public override void SetFileTimes()
		{
			cyFile.SetFileTime(this.UNCFileName, CreationTime, LastAccessTime, LastWriteTime, Dispatcher);
		}
		/// <summary>
		/// Opens the remote file using the remote dispatcher instance defined on the instance
		/// </summary>
		/// <param name="Mode"></param>
		/// <param name="Access"></param>
		/// <param name="Share"></param>
		/// <param name="BufferSize"></param>
		/// <param name="Options"></param>
		/// <returns></returns>
		public override Stream Open(FileMode Mode, FileAccess Access, FileShare Share, int BufferSize, FileOptions Options)
		{
			return new cyRemoteFileStream(UNCFileName, Mode, Access, Share, BufferSize, Options, Dispatcher);
		}
		/// <summary>
		/// Creates and opens a remote file using the remote dispatcher instance defined on the instance
		/// </summary>
		/// <param name="bufferSize"></param>
		/// <returns></returns>
		public override Stream Create(int bufferSize)
		{
			return new cyRemoteFileStream(UNCFileName, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None, bufferSize, FileOptions.None, Dispatcher);
		}
		/// <summary>
		/// Returns the full name of file and remote computer name of dispatcher
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Dereferences Dispatcher, so it throws NullReferenceException when Dispatcher is
			// null.
			return $"{FullName} at {Dispatcher.Hostname}";
		}
		/// <summary>
		/// Moves the source file to destination file name using the dispatcher
		/// </summary>
		/// <param name="destinationFileName"></param>
		public override void MoveTo(string destinationFileName)
		{
			// The destination is converted to UNC form before it is passed with the source.
			cyFile.MoveFile(this.UNCFileName, cyPath.ToUNCFileName(destinationFileName), Dispatcher);
		}

		/// <summary>
		/// Deletes the file or directory tree using the remote instance dispatcher
		/// </summary>
		protected override void OnDelete()
		{
			cyFile.Delete(this.UNCFileName, Dispatcher);
		}
	}
}
