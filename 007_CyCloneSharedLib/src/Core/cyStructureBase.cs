namespace CyClone.Core
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.IO;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;

	using ICSharpCode.SharpZipLib.Core;

	using CoreLib.Threading;
	using SharedLib;
	using TransformLib;

	/// <summary>
	/// Holds scanned entries keyed by the id from GetId. The name filters are not serialized and
	/// are rebuilt lazily from the filter strings.
	/// </summary>
	[Serializable]
	public abstract class cyStructureBase : ItemObject, IcyStructure
	{
		/// <summary>
		/// Current _internalId number
		/// </summary>
		[NonSerialized()]
		protected int internalId;
		[NonSerialized()]
		private NameFilter fileScanner;
		[NonSerialized()]
		private NameFilter directoryScanner;
		/// <summary>
		/// SharpZipLib NameFilter syntax: '+' marks an inclusion and ".*" is a regex matching any
		/// name, so by default everything passes.
		/// </summary>
		[NonSerialized()]
		private static string DEFALT_FILTER_STRING = "+.*";
		private Dictionary<int, IcyFileSystemInfo> internalDictionary;
		private Dictionary<string, IcyFileSystemInfo> intenalNameDictionary;
		private ReadOnlyCollection<IcyFileSystemInfo> extras;
		protected IcyFileSystemInfo rootEntry;
		protected int filesCount;
		protected int directoriesCount;


		protected string source = string.Empty;
		protected string fileFilter = string.Empty;
		protected string directoryFilter = string.Empty;
		protected FileInfoLevel infoLevlel = FileInfoLevel.FileAttributes |
													FileInfoLevel.FileTimes |
													FileInfoLevel.FullPath |
													FileInfoLevel.Name |
													FileInfoLevel.DirectoryNames |
													FileInfoLevel.FileNames;



		/// <summary>
		/// Gets the scanner used to cull the files in the structure
		/// </summary>
		protected NameFilter FileScanner
		{
			get
			{
				// Built lazily from FileFilter. The FileFilter setter clears it so the next access
				// uses the new pattern.
				if (this.fileScanner == null)
					this.fileScanner = new NameFilter(this.FileFilter);
				return this.fileScanner;
			}
			set { this.fileScanner = value; }
		}


		/// <summary>
		/// Gets the scanner used to cull the directories in the structure
		/// </summary>
		protected NameFilter DirectoryScanner
		{
			get 
			{
				if (this.directoryScanner == null)
					this.directoryScanner = new NameFilter(this.DirectoryFilter);
				return this.directoryScanner;
			}
			set { this.directoryScanner = value; }
		}

		/// <summary>
		/// Gets the current _internalId number
		/// </summary>
		protected int InternalId
		{
			get { return this.internalId; }
			set { this.internalId = value; }
		}

		/// <summary>
		/// Gets the underlying information stored in the structure.
		/// </summary>
		protected Dictionary<int, IcyFileSystemInfo> InternalDictionary
		{
			get
			{
				// Created lazily. The same instance is also the lock object for every query below,
				// so it must never be replaced.
				if (this.internalDictionary == null)
					this.internalDictionary = new Dictionary<int, IcyFileSystemInfo>();
				return this.internalDictionary;
			}
		}

		/// <summary>
		/// Gets the underlying information stored in the structure a side of relative string indicing.
		/// </summary>
		protected Dictionary<string, IcyFileSystemInfo> IntenalNameDictionary
		{
			get 
			{
				if (this.intenalNameDictionary == null)
					this.intenalNameDictionary = new Dictionary<string, IcyFileSystemInfo>();
				return this.intenalNameDictionary; 
			}
		}


		/// <summary>
		/// Gets or Sets Oridinal Root structure
		/// </summary>
		public IcyFileSystemInfo Root
		{
			get { return this.rootEntry; }
			set 
			{
				this.rootEntry = value;
				// Setting Root also overwrites Source with the root's full name, or null.
				if (value == null)
					this.Source = null;
				else
					this.Source = this.Root.FullName;
				this.RaisePropertyChanged("Root");
			}
		}

		/// <summary>
		/// Path from which the structure is being drawn from
		/// </summary>
		public string Source
		{
			get { return this.source; }
			set 
			{ 
				this.source = value;
				this.RaisePropertyChanged("Source");
			}
		}

		/// <summary>
		/// Information to be extracted from the file system Binary-Or-able flags
		/// </summary>
		public FileInfoLevel InfoLevel
		{
			get { return this.infoLevlel; }
			set
			{
				this.infoLevlel = value;
				this.RaisePropertyChanged("InfoLevel");
			}
		}

		/// <summary>
		/// Read only collection of files and directories
		/// </summary>
		public ReadOnlyCollection<IcyFileSystemInfo> Entries
		{
			// Returns a snapshot copy. Later additions are not reflected.
			get { return new ReadOnlyCollection<IcyFileSystemInfo>(this.InternalDictionary.Values.ToList()); }
		}

		/// <summary>
		/// Files and directories in the destinations that don't exist in the Structure
		/// </summary>
		public ReadOnlyCollection<IcyFileSystemInfo> Extras
		{
			get
			{
				// Defaults to an empty collection so callers never see null.
				if (this.extras == null)
					this.extras = new ReadOnlyCollection<IcyFileSystemInfo>(new List<IcyFileSystemInfo>());
				return this.extras; 
			}
			internal set
			{
				this.extras = value;
				this.RaisePropertyChanged("Extras");
			}
		}

		/// <summary>
		/// Number of File entries in the structure
		/// </summary>
		public virtual int FilesCount
		{ 
			get {  return this.filesCount; }
			protected set 
			{ 
				this.filesCount = value;
				this.RaisePropertyChanged("FilesCount");
				// TotalEntries is derived from both counts, so it is announced as changed too.
				this.RaisePropertyChanged("TotalEntries");
			}
		}

		/// <summary>
		/// Get the number of directory entries in the structure
		/// </summary>
		public virtual int DirectoriesCount
		{	get { return this.directoriesCount; }
			protected set 
			{ 
				this.directoriesCount = value;
				this.RaisePropertyChanged("DirectoriesCount");
				this.RaisePropertyChanged("TotalEntries");
			}
		}

		/// <summary>
		/// This the sum of the the directory entries and file entries in the structure
		/// </summary>
		public virtual int TotalEntries
		{
			get { return this.DirectoriesCount + this.FilesCount; }
		}

		/// <summary>
		/// Get the sum of all the lengths of the entries
		/// </summary>
		public abstract long TotalSize { get; protected set; }

		/// <summary>
		/// Get the sum of all the lengths of the entries
		/// </summary>
		public abstract long LogicalLength { get; protected set; }

		/// <summary>
		/// string representation of the wildcard filter from the file scanner
		/// </summary>
		public string FileFilter 
		{
			get 
			{
				// A blank filter is replaced by the default and stored.
				if (string.IsNullOrWhiteSpace(this.fileFilter))
					this.fileFilter = DEFALT_FILTER_STRING;
				return this.fileFilter;
			}
			set
			{
				this.fileFilter = value;
				// Dropping the scanner forces it to be rebuilt from the new filter string.
				this.FileScanner = null;
				this.RaisePropertyChanged("FileFilter");
			}
		}

		/// <summary>
		/// string representation of the wildcard filter from the directory scanner
		/// </summary>
		public string DirectoryFilter 
		{
			get 
			{
				if (string.IsNullOrWhiteSpace(this.directoryFilter))
					this.directoryFilter = DEFALT_FILTER_STRING;
				return this.directoryFilter;
			}
			set
			{
				this.directoryFilter = value;
				this.DirectoryScanner = null;
				this.RaisePropertyChanged("DirectoryFilter");
			}
		}

		public long ExtrasSize
		{
			// Sums Length over every extra, directories included.
			get { return this.Extras.Sum(x => x.Length); }
		}



		#region Public Methods

		/// <summary>
		/// Get a dictionary of the entries to key[RelativePath] and value[Name]
		/// </summary>
		/// <returns>key[RelativePath] and value[Name]</returns>
		public Dictionary<string, string> ToDictionary()
		{
			// Keyed by RelativePath, so two entries with the same relative path make this throw.
			lock (this.InternalDictionary)
				return this.InternalDictionary.Values.ToDictionary(entry => entry.RelativePath, entry => entry.Name);
		}

		public virtual byte[] ToByteArray()
		{
			return Transformation.Serialize<cyStructureBase>(this);
		}

		public Task<byte[]> ToByteArrayAsync()
		{
			return Task.Factory.StartNew<byte[]>(() => this.ToByteArray());
		}
		
		/// <summary>
		/// Gets a list of the directories in the structure
		/// </summary>
		/// <returns>list of the directory entries</returns>
		public List<IcyFileSystemInfo> GetDirectories()
		{
			lock (this.InternalDictionary)
				return this.InternalDictionary.Values.Where(x => x.IsDirectory).ToList();
		}

		/// <summary>
		/// Get a list of the files in the structure
		/// </summary>
		public List<IcyFileSystemInfo> GetFiles()
		{
			lock (this.InternalDictionary)
				return this.InternalDictionary.Values.Where(x => x.IsFile).ToList();
		}

		/// <summary>
		/// Get the files in the target folder ignored when dissecting the scanned _source
		/// </summary>
		/// <returns>Files in the _destination folder not included in the structure of the scanned _source</returns>
		public List<IcyFileSystemInfo> GetExtras()
		{
			// Returns a copy of the current extras.
			lock (this.Extras)
				return this.Extras.ToList();
		}

		/// <summary>
		/// Creates the folder structure overwriting any existing files. 
		/// </summary>
		/// <param name="destination">Destination for the Source folder structure(all the sub folders and files).</param>
		public void Create(string destination, bool mirror = false)
		{
			if (string.IsNullOrWhiteSpace(destination))
				throw new ArgumentNullException("destination", "Could not create directory structure. Destination path cannot be null or empty.");
			this.Create(new cyDirectoryInfo(destination, true), mirror);
		}
		
		/// <summary>
		/// Creates the folder structure overwriting any existing files. 
		/// </summary>
		/// <param name="destination">Destination for the Source folder structure(all the sub folders and files).</param>
		public void Create(IcyDirectoryInfo destination, bool mirror = false)
		{
			if (destination is null)
				throw new ArgumentNullException("destination", "Could not create structure. Destination directory info cannot be null.");
			// A missing destination is created and then re-read so its cached data reflects the
			// new directory.
			if (!destination.Exists)
			{
				destination.Create();
				destination.GetFileInfo();
			}


			// Only directories are created; file entries are not written here.
			foreach (IcyDirectoryInfo info in this.GetDirectories())
			{
				IcyDirectoryInfo childDir = destination.GetChildDirectoryInfo(info.RelativePath);
				if (!childDir.Exists)
					childDir.Create();
			}

			//if mirror then remove those directories and files in the destination that aren't in the "true" stucture
			if (mirror)
				this.Mirror(destination);
		}

		/// <summary>
		/// Removes directories and files in the specified directory that don't exists in the structure.
		/// </summary>
		/// <param name="destination"></param>
		public void Mirror(IcyDirectoryInfo destination)
		{
			if (destination is null)
				throw new ArgumentNullException("destination");

			if (!destination.Exists)
				throw new ArgumentException("Mirror destination directory does not exist.", new DirectoryNotFoundException(destination.FullName));

			// Uses GetExtras' default flags, which lack Recurse. An extra directory is therefore
			// listed once without its contents, and removing it is left to its own Delete. Entries
			// whose info can no longer be read are skipped.
			foreach (IcyFileSystemInfo entry in this.GetExtras(destination))
				if (entry.GetFileInfo())
					if (entry.Exists)
						entry.Delete();
		}
		
		/// <summary>
		/// Checks if the IcyFileSystemInfo passed is in a dictionary of files and their corresponding relative path.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="fileList"></param>
		/// <returns></returns>
		public bool IsEntryContained(IcyFileSystemInfo info, Dictionary<string, string> fileList)
		{
			// A match needs both the relative path key and the same name. A null list never
			// matches.
			return !(fileList is null) && fileList.ContainsKey(info.RelativePath) &&
													fileList[info.RelativePath] == info.Name;
		}
		
		/// <summary>
		/// Get the entry from the structure using the entry _internalId
		/// </summary>
		/// <param name="id">the files _internalId number</param>
		/// <returns>the IcyFileSystemInfo with the following _internalId number</returns>
		public IcyFileSystemInfo GetEntry(int id)
		{
			lock (this.InternalDictionary)
				return this.InternalDictionary[id];
		}
		
		/// <summary>
		/// Check if a particular file is preset in the structure
		/// </summary>
		/// <param name="fileId">Entry _internalId number</param>
		/// <returns></returns>
		public bool IsEntryPresent(int fileId)
		{
			lock (this.InternalDictionary)
				return this.InternalDictionary.ContainsKey(fileId);
		}
		
		/// <summary>
		/// Check if the enrty passes the specified filter(s).
		/// </summary>
		/// <param name="info">Entry of any type to determine it's presence in the structure</param>
		/// <returns>true if the scanners filter(s) passes the IcyFileSystemInfo</returns>
		public bool PassFilter(IcyFileSystemInfo info)
		{
			return this.IsIncluded(info) && !this.IsExcluded(info);
		}
		
		/// <summary>
		/// Check if the enrty passes the exclusion filter(s).
		/// </summary>
		/// <param name="info">Entry of any type to determine it's presence in the structure</param>
		/// <returns>true if the scanners exclusion filter(s) passes the IcyFileSystemInfo</returns>
		public bool IsExcluded(IcyFileSystemInfo info)
		{
			if (info is null)
				throw new ArgumentNullException("info");

			// Checked against both Name and FullName; a match on either excludes the entry.
			return info.IsDirectory
				? (this.DirectoryScanner.IsExcluded(info.Name) || this.DirectoryScanner.IsExcluded(info.FullName))
				: (this.FileScanner.IsExcluded(info.Name) || this.FileScanner.IsExcluded(info.FullName));
		}
		
		/// <summary>
		/// Check if the enrty passes the inclusion filter(s).
		/// </summary>
		/// <param name="info">Entry of any type to determine it's presence in the structure</param>
		/// <returns>true if the scanners inclusion filter(s) passes the IcyFileSystemInfo</returns>
		public bool IsIncluded(IcyFileSystemInfo info)
		{
			if (info is null)
				throw new ArgumentNullException("info");

			// Checked against both Name and FullName; a match on either includes the entry.
			return info.IsDirectory
				? (this.DirectoryScanner.IsIncluded(info.Name) || this.DirectoryScanner.IsIncluded(info.FullName))
				: (this.FileScanner.IsIncluded(info.Name) || this.FileScanner.IsIncluded(info.FullName));
		}
		
		/// <summary>
		/// Gets the files in the target directory (_destination argument) and not in the _source
		/// </summary>
		/// <param name="destination"></param>
		/// <returns></returns>
		public List<IcyFileSystemInfo> GetExtras(IcyDirectoryInfo destination, FileInfoLevel infoFlag = FileInfoLevel.DirectoryNames | FileInfoLevel.FileNames, IAbortHandle abortHandle = null)
		{
			if (destination is null)
				throw new ArgumentNullException("Destination", "Destination directory info may not be null.");

			List<IcyFileSystemInfo> results = new List<IcyFileSystemInfo>();
			// The structure's path-to-name map is built once before the walk. The destination is
			// also the root that relative paths are measured from.
			this.OnCollectExtras(destination, destination, infoFlag, results, this.ToDictionary(), abortHandle);
			return results;
		}
		
		/// <summary>
		/// Increment the _internalId number by one
		/// </summary>
		/// <returns>New _internalId number</returns>
		protected int GetId()
		{
			// Atomic, so concurrent scans get distinct ids. Starting from 0, the first id handed
			// out is 1.
			return Interlocked.Increment(ref this.internalId);
		}
		
		#endregion


		#region Protected Members

		/// <summary>
		/// Collects the entries in the destination that are not contained in the structure.
		/// </summary>
		protected virtual void OnCollectExtras(IcyDirectoryInfo destination, IcyDirectoryInfo root, FileInfoLevel infoLevel, List<IcyFileSystemInfo> list, Dictionary<string, string> fileList, IAbortHandle abortHandle = null)
		{
			// The directory being walked must itself pass the filter, otherwise nothing beneath it
			// is collected.
			if (this.PassFilter(destination))
			{
				using (IEnumerationContext context = destination.GetEnumerationContext())
				{
					for (IcyFileSystemInfo info = context.FindFirstInfo(); info != null; info = context.FindNextInfo())
					{
						// Abort is checked per entry. Returning leaves the partial results in the
						// list, and each outer level returns at its next check.
						if (abortHandle != null)
							if (abortHandle.IsAborted)
								return;

						if ((infoLevel & FileInfoLevel.DirectoryNames) == FileInfoLevel.DirectoryNames && info.IsDirectory)
						{
							IcyDirectoryInfo childInfo = (IcyDirectoryInfo)info;
							// Skips the "." and ".." entries so the walk cannot loop.
							if (!childInfo.IsCurrentOrParent)
							{
								// Removes the root path text: root "C:\d" and "C:\d\x\y" give
								// "\x\y", the form the structure's keys are compared in.
								childInfo.RelativePath = childInfo.FullName.Replace(root.FullName, string.Empty);
								if (this.PassFilter(childInfo))
								{
									bool collectDirectoryContents = true;
									// Directories that are in the structure are always descended
									// into. An extra directory is descended into only when Recurse
									// is set.
									if (!this.IsEntryContained(childInfo, fileList))
									{
										list.Add(childInfo);
										collectDirectoryContents = (infoLevel & FileInfoLevel.Recurse) == FileInfoLevel.Recurse;
									}
									if (collectDirectoryContents)
										this.OnCollectExtras(childInfo, root, infoLevel, list, fileList, abortHandle);
								}
							}

						}
						if ((infoLevel & FileInfoLevel.FileNames) == FileInfoLevel.FileNames && info.IsFile)
						{
							IcyFileInfo fileInfo = (IcyFileInfo)info;
							fileInfo.RelativePath = fileInfo.FullName.Replace(root.FullName, string.Empty);

							if (this.PassFilter(fileInfo) && !this.IsEntryContained(fileInfo, fileList))
								list.Add(fileInfo);
						}
					}
				}
			}
		}
		
		#endregion
	}
}
