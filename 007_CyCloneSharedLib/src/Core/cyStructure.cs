using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

using CyClone;
using CyClone.Tasks;
using CyClone.Streams;

using CoreLib;
using CoreLib.Threading;
using CoreLib.ComponentModel;

namespace CyClone.Core
{
  [Serializable]
  public partial class cyStructure : cyStructureBase
  {
    string destination;
    /// <summary>
    /// One table per entry Id, with blocks keyed by offset. Null values are skipped when sizing
    /// entries.
    /// </summary>
    Dictionary<int, SortedList<long, byte[]>> hashTable;
    
    /// <summary>
    /// Size in bytes of each source block on which CheckSum is calculated.
    /// </summary>
    int hashSize = 65536;

    HashType hashType;

    /// <summary>
    /// Gets or sets the destination path of this structure.
    /// </summary>
    public string Destination
    {
      get { return destination; }
      set 
      {
        destination = value;
        RaisePropertyChanged("Destination");
      }
    }
    /// <summary>
    /// Created on first read; that creation is not locked.
    /// </summary>
    public Dictionary<int, SortedList<long, byte[]>> HashTable
    {   
      get
      {
        if (hashTable == null)
        {
          hashTable = new Dictionary<int, SortedList<long, byte[]>>();
        }

        return hashTable;
      }
    }

    /// <summary>
    /// Gets or sets size in bytes of each source block on which CheckSum is calculated.
    /// </summary>
    public int HashSize
    {
      get { return hashSize; }
      set 
      { 
        hashSize = value;
        RaisePropertyChanged("HashSize");
      }
    }

    /// <summary>
    /// Gets or sets hash type to be use for hashtable generation.
    /// </summary>
    public HashType HashType
    {
      get { return hashType; }
      set 
      { 
        hashType = value;
        RaisePropertyChanged("HashType");
      }
    }

    long totalSize;
    /// <summary>
    /// Gets total size in bytes of entries contained in ths strucuture.
    /// </summary>
    public override long TotalSize
    {
      get { return totalSize; }
      protected set 
      { 
        totalSize = value;
        RaisePropertyChanged("TotalSize");
      }
    }

    public override long LogicalLength { get; protected set; }



    # region Internal Delegate Methods
    /// <summary>
    /// The delegates are not serialized; the properties below rebuild them on first use.
    /// </summary>
    [NonSerialized]
    CollectStrucutreInfoDelegate collectDelegate;
    [NonSerialized]
    CompareStrucutreDelegate compareDelegate;
    bool isSingleFileStructure;

    public bool IsSingleFile 
    {
      get { return isSingleFileStructure; }
      private set { isSingleFileStructure = value; }
    }

    /// <summary>
    /// Not serialized, while isSingleFileStructure is, so a deserialized single-file structure has
    /// no file and OnCollectFileInfo throws when collecting.
    /// </summary>
    [NonSerialized]
    IcyFileInfo singleFile;

    private IcyFileInfo SingleFile 
    {
      get { return singleFile; }
      set { singleFile = value; }
    }

    /// <summary>
    /// The target is fixed by IsSingleFile on first access and stays cached afterwards.
    /// </summary>
    private CollectStrucutreInfoDelegate CollectDelegate
    {
      get 
      {
        if (collectDelegate == null)
        {
          if (!IsSingleFile)
          {
            collectDelegate = new CollectStrucutreInfoDelegate(OnCollectStrucutreInfo);
          }
          else
          {
            collectDelegate = new CollectStrucutreInfoDelegate(OnCollectFileInfo);
          }
        }

        return collectDelegate;
      }
    }

    private CompareStrucutreDelegate CompareDelegate
    {
      get 
      {
        if (compareDelegate == null)
        {
          compareDelegate = new CompareStrucutreDelegate(Compare);
        }

        return compareDelegate;
      }
    }
    # endregion

    #region PUBLIC CONSTRUCTORS
    public cyStructure() {}
    public cyStructure(string rootPath) : this(new cyDirectoryInfo(rootPath, true)) {}
    public cyStructure(IcyDirectoryInfo directory)
    { 
      FromDirectoryEntry(directory); 
    }
    public cyStructure(IcyFileInfo file)
    { 
      FromFileEntry(file);
    }
    public cyStructure(IcyFileSystemInfo entry) { FromEntry(entry); }
    #endregion

    #region PUBLIC METHODS
    public cyStructure FromDiffList(cyDiffList<int, FileInfoLevel> diffList) { return FromDiffList(diffList, true); }
    /// <summary>
    /// Builds a structure with this one's settings that holds only ids present in both diffList and
    /// this structure. When excludeFolders is true, directories are skipped unless flagged Missing.
    /// </summary>
    public cyStructure FromDiffList(cyDiffList<int, FileInfoLevel> diffList, bool excludeFolders)
    {
      lock (InternalDictionary)
      {
        cyStructure struc = GetInstance();
        
        foreach (int id in diffList.Keys)
        {
          if (InternalDictionary.ContainsKey(id))
          {
            IcyFileSystemInfo info = this.InternalDictionary[id];
            if ((!info.IsDirectory || !excludeFolders) || diffList[id].HasFlag(FileInfoLevel.Missing))
            {
              // The hash diff and the flags are both set before Add, for the same reason: Add
              // reads them to size the entry.
              if (diffList.HashDiffList.ContainsKey(id))
              { struc.HashTable.Add(id, diffList.HashDiffList[id]); }

              // The entry object is shared with this structure, so its flags change here as well.
              info.Flags = diffList[id];

              struc.Add(info);
            }
          }
        }

        // Copy extras list
        struc.Extras = new ReadOnlyCollection<IcyFileSystemInfo>(diffList.Extras);

        return struc;
      }
    }

    # endregion

    # region Public Accessors
    private void FromFileEntry(IcyFileInfo file, bool refresh = false)
    {
      if (file == null)
      { throw new ArgumentNullException("file"); }

      IsSingleFile = true;

      if (refresh) { file.GetFileInfo(); }

      if(!file.Exists) 
      { throw new FileNotFoundException("File does not exist or not accessable."); }

      singleFile = file;

      // The root is the file's parent directory, so Source is a folder path. The file's
      // RelativePath is what remains after that path is removed.
      IcyDirectoryInfo dir;

      // Create root entry
      if (file is IcyRemoteFileInfo)
      { dir = new cyRemoteDirectoryInfo(Path.GetDirectoryName(file.FullName), (file as IcyRemoteFileInfo).Dispatcher, true); }
      else
      { dir = new cyDirectoryInfo(Path.GetDirectoryName(file.FullName), true); }

      if (!dir.Exists)
      { throw new DirectoryNotFoundException(dir.FullName); }

      this.source = dir.FullName;
      this.rootEntry = dir;
    }

    private void FromDirectoryEntry(IcyDirectoryInfo directory, bool refresh = false)
    {
      if (directory == null)
      { throw new ArgumentException("directory"); }

      if (refresh)
      { directory.GetFileInfo(); }

      if (!directory.Exists)
      { throw new DirectoryNotFoundException(directory.FullName); }

      this.source = directory.FullName;
      this.rootEntry = directory;
    }

    private void FromEntry(IcyFileSystemInfo entry)
    {
      if (entry is IcyFileInfo)
      { FromFileEntry(entry as IcyFileInfo); }
      else
      { FromDirectoryEntry(entry as IcyDirectoryInfo); }
    }

    public void Add(IcyFileSystemInfo info, long lengthDifference = 0)
    {
      lock (InternalDictionary)
      {
        InternalDictionary.Add(info.Id, info);
        IntenalNameDictionary.Add(info.RelativePath, info);
        // This must run after both index inserts, because GetTotalBlocksLength looks the entry up
        // by Id and throws if it is absent.
        TotalSize += GetTotalBlocksLength(info.Id, lengthDifference);

        if (info.IsFile)
        { FilesCount++ ; }
        else
        { DirectoriesCount++; }
      }
    }

    public void Remove(IcyFileSystemInfo info)
    {
      lock (InternalDictionary)
      {
        // The size is subtracted before the entry leaves the index, since the lookup needs it. The
        // entry's hash table stays in HashTable.
        TotalSize -= GetTotalBlocksLength(info.Id);

        InternalDictionary.Remove(info.Id);
        IntenalNameDictionary.Remove(info.RelativePath);

        if (info.IsFile)
        { FilesCount--; }
        else
        { DirectoriesCount--; }
      }
    }

    public void Reset()
    {
      lock (InternalDictionary)
      {
        InternalDictionary.Clear();
        IntenalNameDictionary.Clear();
        HashTable.Clear();

        // Resetting InternalId restarts id numbering, so ids handed out before a reset can be
        // issued again.
        InternalId = 0;
        TotalSize = 0;
        FilesCount = 0;
        DirectoriesCount = 0;
      }
    }

    public cyStructure GetInstance()
    {
      // Copies settings only; entries, hash tables and Extras are not carried over.
      return new cyStructure() { Root = Root, HashSize = HashSize, InfoLevel = InfoLevel, HashType = HashType, Destination = Destination };
    }

    /// <summary>
    /// Missing entries count every block as present. For other entries, the Dictionary indexer
    /// throws KeyNotFoundException when fileId has no table, so check IsHashTablePresent first
    /// where that can happen.
    /// </summary>
    public bool IsBlockPresent(int fileId, long offset)
    {
      if (InternalDictionary[fileId].Flags.HasFlag(FileInfoLevel.Missing))
      { return true; }

      return HashTable[fileId].ContainsKey(offset);
    }

    public bool IsHashTablePresent(int fileId)
    {
      return HashTable.ContainsKey(fileId);
    }

    public void Create(bool mirror)
    {
      Create(Destination, mirror);
    }

    // Dissolves structure into another structure. //
    public void Merge(cyStructure structure, bool addSourceAsEntry = true)
    {
      // Moves every entry of structure into this one and removes it from structure. Ids come from
      // this structure's counter. A ToArray snapshot is iterated because Remove changes the
      // collection.
      if (structure == null)
      { throw new ArgumentNullException("Structure", "Structure may not be null."); }

      if (addSourceAsEntry && structure.Root == null)
      { throw new ArgumentNullException("Root", "Structure root cannot be null."); }

      if (addSourceAsEntry && !structure.IsSingleFile)
      {
        // Add the source structure itself.
        IcyFileSystemInfo srcStruc = structure.Root;
        // The source root object itself is given a new Id and added here. Single-file structures
        // skip this step, since their root is only the parent folder.
        srcStruc.Id = GetId();
        srcStruc.RelativePath = srcStruc.Name;
        Add(srcStruc);
      }

      // NOTE: With merged entries we just want to preserve its location,
      // i.e. if the source path is like F:\test\cdrive and the destination 
      // is F:\test\backup\c, the container path will be cdrive, not its 
      // root path. But if the source is a single file, we want to save 
      // just the file name.

      foreach (var entry in structure.Entries.ToArray())
      {
        // Get hash table first.
        SortedList<long, byte[]> blocks = null;

        if (structure.IsHashTablePresent(entry.Id))
        { blocks = structure.HashTable[entry.Id]; }

        // Remove must see the old Id to subtract the entry's size from the source structure, so
        // the new Id is assigned only afterwards.
        structure.Remove(entry);

        entry.Id = GetId();

        if (structure.IsSingleFile)
        {
          // A single-file structure contributes just the file name, e.g. "a.txt".
          entry.RelativePath = entry.Name;
        }
        else
        {
          // If this is a ue structure we will preserve the relative path to root path.
          // This way if root of source structure is a file then we will use the file name only.
          entry.RelativePath = cyPath.GetDestinationPath(structure.Root.Name, entry.RelativePath);
        }

        // The table is attached before Add, because Add sizes an entry flagged HashTableDifference
        // from HashTable, not from its Length. The same SortedList instance also stays in the
        // source structure's HashTable.
        if (blocks != null)
        { HashTable.Add(entry.Id, blocks); }

        Add(entry);
      }
    }

    /// <summary>
    /// Gives the size used for TotalSize. This is the entry's Length, or, for entries flagged
    /// HashTableDifference, the summed lengths of the non-null values in its table, or 0 when it
    /// has no table. Example: values of 10 bytes, null and 20 bytes give 30.
    /// </summary>
    private long GetTotalBlocksLength(int fileId, long lengthDifference = 0)
    {
      if (!InternalDictionary.ContainsKey(fileId))
      { throw new Exception("Entry not found in this structure."); }

      IcyFileSystemInfo entry = InternalDictionary[fileId];

      if (!entry.Flags.HasFlag(FileInfoLevel.HashTableDifference))
      { return entry.Length; }

      lock (HashTable)
      {
        long len = 0;
        if (HashTable.ContainsKey(fileId))
        {
          foreach (byte[] block in HashTable[fileId].Values)
          {
            if (block == null) { continue; }
            len += block.Length;
          }
        }

        return len;
      }
    }

    /// <summary>
    /// Reads all child entries contained within the structure root including the entry itself.
    /// </summary>
    public void Get(IAbortHandle abortHandle = null)
    {
      // Root is cast with as, so a root that is not a cyDirectoryInfo arrives as null and the
      // overload below throws ArgumentNullException.
      Get(this.Root as cyDirectoryInfo, true, abortHandle);
    }

    /// <summary>
    /// Reads child entries contained within the structure root including the entry itself.
    /// </summary>
    /// <param name="recursive">Specifies whether child entries should be scanned for as well.</param>
    public void Get(bool recursive, IAbortHandle abortHandle = null)
    {
      Get(this.Root as cyDirectoryInfo, recursive, abortHandle);
    }


    /// <summary>
    /// Reads child entries contained within <paramref name="root" /> including the entry itself.
    /// </summary>
    /// <param name="recursive">Specifies whether child entries should be scanned for as well.</param>
    public void Get(cyDirectoryInfo root, bool recursive, IAbortHandle abortHandle = null)
    {
      Get(root, recursive, InfoLevel, abortHandle);
    }

    /// <summary>
    /// Reads child entries contained within <paramref name="root" /> including the entry itself based on information level specified.
    /// </summary>
    /// <param name="recursive">Specifies whether child entries should be scanned for as well.</param>
    public void Get(cyDirectoryInfo root, bool recursive, FileInfoLevel infoLevel, IAbortHandle abortHandle = null)
    { 
      if (root != null)
      {
        // Each Get starts from an empty structure, with ids counted from the start.
        Reset();

        this.rootEntry = root;
        this.source = root.FullName;
        this.infoLevlel = infoLevel;

        if (!IsSingleFile)
        {
          OnCollectStrucutreInfo(root, infoLevel, HashSize, HashType, recursive, abortHandle);
        }
        else
        {
          OnCollectFileInfo(root, infoLevel, HashSize, HashType, recursive, abortHandle);
        }
      }
      else
      { throw new ArgumentNullException("Root", "Structure root entry cannot be null."); }
    }

    /// <summary>
    /// Begins an asynchronous operation to read child entries contained within the current root entry including itself.
    /// </summary>
    /// <param name="userCallback">User defined call-back method to be called on completion.</param>
    /// <param name="stateObject">User-provided object that distinguishes this particular asynchronous get request from other requests.</param>
    public IAbortHandle BeginGet(AsyncCallback userCallback, object stateObject)
    {
      return BeginGet(true, userCallback, stateObject);
    }

    /// <summary>
    /// Begins an asynchronous operation to read child entries contained within the current root entry including itself.
    /// </summary>
    /// <param name="recursive">Specifies whether child entries should be read recursively as well.</param>
    /// <param name="userCallback">User defined call-back method to be called on completion.</param>
    /// <param name="stateObject">User-provided object that distinguishes this particular asynchronous get request from other requests.</param>
    public IAbortHandle BeginGet(bool recursive, AsyncCallback userCallback, object stateObject)
    {
      // Reset runs synchronously, so the structure is already empty when this returns. Root is
      // passed as the interface here, unlike Get, which needs a cyDirectoryInfo.
      this.Reset();

      AbortHandle abortHandle = new AbortHandle(CollectDelegate);
      abortHandle.AsyncResult = CollectDelegate.BeginInvoke(this.Root as IcyDirectoryInfo, InfoLevel, HashSize, HashType, 
                                                            recursive, abortHandle, userCallback, stateObject);
      return abortHandle;
    }

    /// <summary>
    /// Waits for the pending asynchronous get operation to complete.
    /// </summary>
    /// <param name="asyncResult">An IAsyncResult that represents an asynchronous call.</param>
    public void EndGet(IAsyncResult asyncResult)
    { 
      if (asyncResult != null)
      {
        asyncResult.AsyncWaitHandle.WaitOne();
        // EndInvoke rethrows any exception raised during the collection.
        CollectDelegate.EndInvoke(asyncResult); 
      }
      else
      { throw new ArgumentNullException("AsyncResult", "Async Result may not be null."); }
    }

    /// <summary>
    /// Waits for the pending asynchronous get operation to complete.
    /// </summary>
    /// <param name="abortHandle">Abort handle associated with the asynchronous get request.</param>
    public void EndGet(IAbortHandle abortHandle)
    {
      if (abortHandle != null)
      { this.EndGet(abortHandle.AsyncResult); }
      else
      { throw new ArgumentNullException("AbortHandle", "AbortHandle may not be null."); }
    }

    public cyDiffList<int, FileInfoLevel> Compare(IcyDirectoryInfo destination) { return Compare(destination, InfoLevel); }
    public cyDiffList<int, FileInfoLevel> Compare(IcyDirectoryInfo destination, FileInfoLevel infoLevel) 
    { 
      return Compare(destination, infoLevel, null); 
    }

    /// <summary>
    /// The whole comparison runs under the InternalDictionary lock, destination file reads
    /// included, so Add, Remove and Reset wait until it ends. An abort stops the scan early and
    /// returns the partial list, still followed by extras collection.
    /// </summary>
    public cyDiffList<int, FileInfoLevel> Compare(IcyDirectoryInfo destination, FileInfoLevel infoLevel, IAbortHandle abortHandle)
    { 
      lock (InternalDictionary)
      {
        cyDiffList<int, FileInfoLevel> diffList = new cyDiffList<int, FileInfoLevel>();
        
        // If destination root does not exist then every entry is missing.
        if (!destination.Exists)
        {
          // On this path no length differences, hash diffs or extras are recorded.
          foreach (IcyFileSystemInfo info in this.Entries)
          { diffList.Add(info.Id, FileInfoLevel.Missing); }

          // No further checking required.
          return diffList;
        }

        foreach (IcyFileSystemInfo sourceInfo in this.Entries)
        {
          if (abortHandle != null && abortHandle.IsAborted)
          { break; }

          // Files are compared only with the Files flag and directories only with Folders. An
          // entry fails at most one of the two checks.
          if (infoLevel.HasFlag(FileInfoLevel.Files) || !sourceInfo.IsFile)
          {
            if (infoLevel.HasFlag(FileInfoLevel.Folders) || !sourceInfo.IsDirectory)
            {
              IcyFileSystemInfo entry = null;

              if (sourceInfo.IsFile)
              {
                entry = destination.GetChildFileInfo(sourceInfo.RelativePath);
              }
              else
              {
                entry = destination.GetChildDirectoryInfo(sourceInfo.RelativePath);
              }

              FileInfoLevel entryDifference = cyFile.Compare(sourceInfo, entry, infoLevel);

              if (infoLevel.HasFlag(FileInfoLevel.MD5Hash) || infoLevel.HasFlag(FileInfoLevel.HashTable))
              {
                if (entry.IsFile && entry.Exists)
                {

                  using (Stream stream = ((cyFileInfo)entry).OpenRead())
                  {
                    if (infoLevel.HasFlag(FileInfoLevel.MD5Hash))
                    {
                      if (stream.GetMD5Hash() != (sourceInfo as IcyFileInfo).Hash)
                      { entryDifference ^= FileInfoLevel.MD5Hash; }
                    }
                    // With HashTableDifferenceOnly, block tables are compared only when a
                    // difference was already found. Sources without a table are never compared
                    // block by block.
                    if ((infoLevel.HasFlag(FileInfoLevel.HashTable) && !infoLevel.HasFlag(FileInfoLevel.HashTableDifferenceOnly)) ||
                        (infoLevel.HasFlag(FileInfoLevel.HashTableDifferenceOnly) && entryDifference != FileInfoLevel.Equal))
                    {
                      if (HashTable.ContainsKey(sourceInfo.Id))
                      {
                        SortedList<long, byte[]> sourceBlocks = HashTable[sourceInfo.Id];
                        SortedList<long, byte[]> destinationBlocks = stream.GetHashTable(HashSize, HashType);

                        SortedList<long, byte[]> diff = sourceBlocks.CompareHashTable(destinationBlocks);
                        if (diff.Count != 0)
                        {
                          // Keyed by source Id; FromDiffList later moves it into the new
                          // structure's HashTable.
                          diffList.HashDiffList.Add(sourceInfo.Id, diff);
                          entryDifference ^= FileInfoLevel.HashTableDifference;
                        }
                      }
                    }
                  }
                }
              }

              // Example: a file whose only difference is Attributes, with source
              // Archive|SparseFile and destination Archive, is not recorded. Directories never get
              // this exemption.
              if (entryDifference != FileInfoLevel.Equal)
              {
                // Ignore if 'SparseFile' attribute is the only difference between the require comparison ifnormation.
                if (entryDifference != FileInfoLevel.Attributes || !sourceInfo.IsFile ||
                   (entry.Attributes & ~FileAttributes.SparseFile) != (sourceInfo.Attributes & ~FileAttributes.SparseFile))
                {
                  diffList.Add(sourceInfo.Id, entryDifference);
                  if (entryDifference.HasFlag(FileInfoLevel.Length) && !sourceInfo.IsDirectory)
                  {
                    // Destination minus source; e.g. a 100-byte source and a 40-byte destination
                    // give -60.
                    long lengthDiff = entry.Length - sourceInfo.Length;
                    diffList.SetLengthDifference(sourceInfo.Id, lengthDiff);
                  }
                }
              }
            }
          }
        }

        // Collect extras
        if (infoLevel.HasFlag(FileInfoLevel.Extras))
        { diffList.Extras.AddRange(GetExtras(destination, infoLevel, abortHandle)); }

        return diffList;
      }
    }

    public IAbortHandle BeginCompare(IcyDirectoryInfo destination, AsyncCallback userCallback, object stateObject)
    {
      IAbortHandle abortHandle = new AbortHandle(this.CompareDelegate);
      // The asynchronous form always uses the structure's own InfoLevel.
      abortHandle.AsyncResult = this.CompareDelegate.BeginInvoke(destination, this.InfoLevel, abortHandle, userCallback, stateObject);
      return abortHandle;
    }

    public cyDiffList<int, FileInfoLevel> EndCompare(IAsyncResult asyncResult)
    {
      if (asyncResult != null)
      {
        asyncResult.AsyncWaitHandle.WaitOne();
        // EndInvoke rethrows any exception raised during the comparison.
        return this.CompareDelegate.EndInvoke(asyncResult);
      }
      else
      { throw new ArgumentNullException("AsyncResult", "Async Result may not be null."); }
    }

    public cyDiffList<int, FileInfoLevel> EndCompare(IAbortHandle abortHandle)
    {
      if (abortHandle != null)
      { return this.EndCompare(abortHandle.AsyncResult); }
      else
      { throw new ArgumentNullException("AbortHandle", "AbortHandle may not be null."); }
    }
    # endregion

    # region Protected Virtual Methods
    /// <summary>
    /// Depth-first walk in which a directory is added before its children are scanned. With
    /// recursive false, directories are neither added nor entered, so only top-level files are
    /// collected.
    /// </summary>
    protected virtual void OnCollectStrucutreInfo(IcyDirectoryInfo source, FileInfoLevel infoLevel, int hashBlockSize, HashType hashType, 
                                                  bool recursive, IAbortHandle abortHandle)
    {
      using (IEnumerationContext context = source.GetEnumerationContext())
      {
        IcyFileSystemInfo fsInfo = context.FindFirstInfo();

        while (fsInfo != null)
        {
          // An abort returns from this level only; the levels above stop at their next check.
          if (abortHandle != null && abortHandle.IsAborted)
          { return; }

          // Add to structure here (recursive)
          if (infoLevel.HasFlag(FileInfoLevel.Folders) && fsInfo.IsDirectory && recursive)
          {
            IcyDirectoryInfo directory = fsInfo as IcyDirectoryInfo;
            if (!directory.IsCurrentOrParent && PassFilter(directory))
            {
              directory.Id = GetId();
              // Source is removed ignoring case, e.g. Source C:\Data and c:\data\x\y.txt give
              // \x\y.txt.
              directory.RelativePath = directory.FullName.Replace(this.Source, "", StringComparison.InvariantCultureIgnoreCase);
              Add(directory);
              // Recursively scan directories.
              OnCollectStrucutreInfo(directory, infoLevel, hashBlockSize, hashType, recursive, abortHandle);
            }
          }

          // Add to structure here
          if (infoLevel.HasFlag(FileInfoLevel.Files) && fsInfo.IsFile)
          {
            IcyFileInfo file = fsInfo as IcyFileInfo;
            if (PassFilter(file))
            {
              // The Id is set before hashing because the hash table is keyed by it. The entry is
              // added last.
              file.Id = GetId();
              file.RelativePath = file.FullName.Replace(this.Source, "", StringComparison.InvariantCultureIgnoreCase);
              OnCollectHashInfoIfRequired(file, infoLevel, hashBlockSize, hashType, abortHandle);
              Add(file);
            }
          }

          fsInfo = context.FindNextInfo();
        }
      }
    }

    protected virtual void OnCollectFileInfo(IcyDirectoryInfo sourceFile, FileInfoLevel infoLevel, int hashBlockSize, HashType hashType, 
                                             bool recursive, IAbortHandle abortHandle)
    {
      // SingleFile is set only when the structure was built from a file.
      if (SingleFile == null)
      { throw new NullReferenceException("Single file not set for this structure."); }

      IcyFileInfo info = SingleFile;

      info.Id = GetId();
      // Unlike the directory walk, this Replace is case-sensitive.
      info.RelativePath = info.FullName.Replace(this.Source, "");

      OnCollectHashInfoIfRequired(info, infoLevel, hashBlockSize, hashType, abortHandle);
      Add(info);
    }

    protected virtual void OnCollectHashInfoIfRequired(IcyFileInfo file, FileInfoLevel infoLevel, int hashBlockSize, HashType hashType, IAbortHandle abortHandle)
    {
      // Only calculate hash if required.
      if (infoLevel.HasFlag(FileInfoLevel.MD5Hash) || infoLevel.HasFlag(FileInfoLevel.HashTable))
      {
        using (Stream stream = file.OpenRead())
        {
          if (infoLevel.HasFlag(FileInfoLevel.MD5Hash))
          {  file.Hash = stream.GetMD5Hash(); }

          if (infoLevel.HasFlag(FileInfoLevel.HashTable))
          {
            SortedList<long, byte[]> blocks = stream.GetHashTable(HashSize, hashType);
            // HashTable.Add throws if this Id already has a table, so ids must not repeat since
            // the last Reset.
            this.HashTable.Add(file.Id, blocks);
          }
        }
      }
    }
    #endregion

    # region Task-based Methods (EXPERIMENTAL)
    /// <summary>
    /// Gets child entries contained within the current root entry including itself.
    /// </summary>
    public Task GetAsync()
    { 
      return GetAsync(CancellationToken.None, true); 
    }

    /// <summary>
    /// Gets child entries contained within the current root entry including itself.
    /// </summary>
    /// <param name="cToken">A CancellationToken for cancelling task with.</param>
    /// <param name="recursive">Specifies whether child entries should be scanned for as well.</param>
    public Task GetAsync(CancellationToken cToken, bool recursive)
    {
      return GetAsync(this.Root as cyDirectoryInfo, recursive, InfoLevel, cToken);
    }

    /// <summary>
    /// Gets child entries contained within <paramref name="root" /> including the entry itself based on information level specified.
    /// </summary>
    /// <param name="recursive">Specifies whether child entries should be scanned for as well.</param>
    public Task GetAsync(cyDirectoryInfo root, bool recursive, FileInfoLevel infoLevel, CancellationToken cToken)
    {
      if (root == null)
      { throw new ArgumentNullException("Root", "Structure root entry cannot be null."); }

      // Reset runs on the calling thread before the task starts. Unlike Get, Root and InfoLevel
      // are set through their properties.
      Reset();

      this.Root = root;
      this.InfoLevel = infoLevel;

      if (!IsSingleFile)
      {
        // If cToken is already cancelled, StartNew returns a cancelled task without running the
        // walk. A cancel during the walk keeps the entries added so far.
        return Task.Factory.StartNew(() =>
        {
          this.OnCollectStrucutreInfoEx(root, infoLevel, HashSize, HashType, recursive, cToken);
        },
        cToken);
      }
      else
      {
        return Task.Factory.StartNew(() =>
        {
          this.OnCollectFileInfoEx(infoLevel, HashSize, HashType, recursive, cToken);
        },
        cToken);
      }
    }

    # endregion

    # region Protected Virtual Methods
    protected virtual void OnCollectStrucutreInfoEx(IcyDirectoryInfo source, FileInfoLevel infoLevel, int hashBlockSize, 
                                                    HashType hashType, bool recursive, CancellationToken cToken)
    {
      using (IEnumerationContext context = source.GetEnumerationContext())
      {
        IcyFileSystemInfo fsInfo = context.FindFirstInfo();

        while (fsInfo != null)
        {
          // Cancellation throws OperationCanceledException, which ends the whole walk rather than
          // just this level.
          cToken.ThrowIfCancellationRequested();

          // Add to structure here (recursive)
          if (infoLevel.HasFlag(FileInfoLevel.Folders) && fsInfo.IsDirectory && recursive)
          {
            IcyDirectoryInfo directory = fsInfo as IcyDirectoryInfo;
            if (!directory.IsCurrentOrParent && PassFilter(directory))
            {
              directory.Id = GetId();
              directory.RelativePath = directory.FullName.Replace(this.Source, "", StringComparison.InvariantCultureIgnoreCase);
              Add(directory);
              // Recursively scan directories.
              OnCollectStrucutreInfoEx(directory, infoLevel, hashBlockSize, hashType, recursive, cToken);
            }
          }

          // Add to structure here
          if (infoLevel.HasFlag(FileInfoLevel.Files) && fsInfo.IsFile)
          {
            IcyFileInfo file = fsInfo as IcyFileInfo;
            if (PassFilter(file))
            {
              file.Id = GetId();
              file.RelativePath = file.FullName.Replace(this.Source, "", StringComparison.InvariantCultureIgnoreCase);
              OnCollectHashInfoIfRequiredEx(file, infoLevel, hashBlockSize, hashType, cToken);
              Add(file);
            }
          }

          fsInfo = context.FindNextInfo();
        }
      }
    }

    protected virtual void OnCollectFileInfoEx(FileInfoLevel infoLevel, int hashBlockSize, HashType hashType, bool recursive,
                                               CancellationToken cToken)
    {
      if (SingleFile == null)
      { throw new ArgumentException("Single file not set for this structure."); }

      IcyFileInfo info = SingleFile;

      info.Id = GetId();
      info.RelativePath = info.FullName.Replace(this.Source, "");

      OnCollectHashInfoIfRequiredEx(info, infoLevel, hashBlockSize, hashType, cToken);
      Add(info);
    }

    protected virtual void OnCollectHashInfoIfRequiredEx(IcyFileInfo file, FileInfoLevel infoLevel, int hashBlockSize, HashType hashType,
                                                         CancellationToken cToken)
    {
      // Only calculate hash if required.
      if (infoLevel.HasFlag(FileInfoLevel.MD5Hash) || infoLevel.HasFlag(FileInfoLevel.HashTable))
      {
        using (Stream stream = file.OpenRead())
        {
          if (infoLevel.HasFlag(FileInfoLevel.MD5Hash))
          {
            using (MD5 md5 = MD5.Create())
            {
              byte[] hash = stream.CalculateHash(md5, 65536, cToken);
              file.Hash = hash.ToHex(true);
            }
          }

          if (infoLevel.HasFlag(FileInfoLevel.HashTable))
          {
            SortedList<long, byte[]> blocks = stream.GetHashTable(HashSize, hashType, cToken);
            this.HashTable.Add(file.Id, blocks);
          }
        }
      }
    }
    #endregion
  }
}
