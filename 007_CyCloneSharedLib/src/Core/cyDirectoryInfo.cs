/*
 * Wraps a directory path, with a local implementation and a remote one. cyDirectoryInfo works on
 * the local file system through System.IO and the cy helpers. cyRemoteDirectoryInfo overrides the
 * same virtual members so that every listing, existence check, attribute write, move and delete
 * goes through an IMessageDispatcher to another host. The shorter non-virtual overloads supply "*"
 * and TopDirectoryOnly and forward to the virtual three-argument versions, so a subclass only
 * needs to override those to change where listings come from. Child objects are built by joining
 * FullName with a relative path, and remote children are given the parent's dispatcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Win32API.Modules;
using Win32API.Headers.Winbase.Structures;
using Win32API.Headers.Winbase.Flags.Structures;
using SharedLib.Commands;
using SharedLib.Dispatcher;

namespace CyClone.Core
{
    [Serializable]
    public class cyDirectoryInfo : cyFileSystemInfo, IcyDirectoryInfo
    {
        internal cyDirectoryInfo()
        {

        }

        public cyDirectoryInfo(String path, Boolean getInfo = true)
            : base(path, getInfo)
        {
            
        }

        public cyDirectoryInfo(WIN32_FILE_ATTRIBUTE_DATA data, String fileName)
            : base(data, fileName)
        {

        }

        /// <summary>
        /// Only a _dataInitialised value of 0 lets the attribute test run; -1 and any other value
        /// give false. The attributes must also differ from UInt64.MaxValue and carry the Directory
        /// bit, so a path that names a file reports false.
        /// </summary>
        public override Boolean Exists
        {
            get
            {
                if (_dataInitialised == -1)
                    return false;
                if (_dataInitialised != 0)
                    return false;
                return _data.fileAttributes != UInt64.MaxValue && ((_data.fileAttributes & (UInt32)System.IO.FileAttributes.Directory) != 0);
                
            }
        }

        /// <summary>
        /// Recomputed on every read by walking the directory, not cached.
        /// </summary>
        public virtual ulong TotalSize
        {
            get { return cyDirectory.GetDirectorySize(FullName,true); }
        }

        /// <summary>
        /// Opens an enumeration with the default "*.*" pattern and stops at the first entry other
        /// than "." or "..". A directory holding only those two entries counts as empty. The
        /// context is disposed before the result is returned.
        /// </summary>
        public virtual Boolean IsEmpty
        {
            get 
            {
                var isEmpty = true;
               var context =  GetEnumerationContext();
               var info = context.FindNextEntry();
               while (info != null)
               {
                   if (info.Name != "." & info.Name != "..")
                   {
                       isEmpty = false; //other stuff found so not empty
                       break;
                   }
                    info = context.FindNextEntry();
               }
               context.Dispose();
               return isEmpty;
            }
        }

        public virtual Boolean IsRoot
        {
            get { return cyPath.IsRootPath(FullName); }
        }

        /// <summary>
        /// False for a null Name. True only for a Name that is exactly "." or "..".
        /// </summary>
        public Boolean IsCurrentOrParent
        {
            get
            {
               return (Name != null && (Name == "." | Name == ".."));
                
            }
        }
        
        /// <summary>
        /// The parameterless override always deletes recursively.
        /// </summary>
        public override void Delete()
        {
            Delete(true);
        }

        public virtual void Create()
        {
            System.IO.Directory.CreateDirectory(FullName);
        }

        /// <summary>
        /// Removal goes through OnDelete, so the remote subclass can replace how it happens without
        /// changing this public entry point.
        /// </summary>
        public virtual void Delete(Boolean recursive)
        {
            OnDelete(recursive);
        }

        protected virtual void OnDelete(Boolean recursive)
        {
            cyDirectory.RemoveDirectory(FullName, recursive, 3, null);
        }

        public virtual IcyDriveInfo GetRootInfo()
        {
            return new cyDriveInfo(FullName);
        }

        /// <summary>
        /// The one-argument forms always read attributes for the child on creation.
        /// </summary>
        public IcyDirectoryInfo GetChildDirectoryInfo(String relativePath)
        {
            return GetChildDirectoryInfo(relativePath, true);
        }

        public virtual IcyDirectoryInfo GetChildDirectoryInfo(String relativePath, Boolean getInfo)
        {
            // The child's RelativePath is the argument exactly as given, while FullName comes from
            // cyPath.GetDestinationPath joining it to this directory.
            return new cyDirectoryInfo(cyPath.GetDestinationPath(this.FullName, relativePath), getInfo) { RelativePath = relativePath };
        }

        public IcyFileInfo GetChildFileInfo(String relativePath)
        {
            return GetChildFileInfo(relativePath, true);
        }

        public virtual IcyFileInfo GetChildFileInfo(String relativePath, Boolean getInfo)
        {
            return new cyFileInfo(cyPath.GetDestinationPath(this.FullName, relativePath), getInfo) { RelativePath = relativePath};
        }

        public virtual Boolean ChildDirectoryExists(String relativePath)
        {
            // Reads the child's attributes and uses Exists, so a file at that relative path gives
            // false.
            return GetChildDirectoryInfo(relativePath, true).Exists;
        }

        public virtual Boolean ChildFileExists(String relativePath)
        {
            // The child is built without reading attributes. Only its FullName is used, for a
            // cyFile.Exists check.
            return cyFile.Exists(GetChildFileInfo(relativePath, false).FullName);
        }

        public String[] GetDirectories()
        {
            return GetDirectories("*", SearchOption.TopDirectoryOnly);
        }

        public String[] GetDirectories(String searchPattern)
        {
            return GetDirectories(searchPattern, SearchOption.TopDirectoryOnly);
        }

        public virtual String[] GetDirectories(String searchPattern, SearchOption searchOption)
        {
            return System.IO.Directory.GetDirectories(this.FullName, searchPattern, searchOption);
        }

        public String[] GetFiles()
        {
            return GetFiles("*", SearchOption.TopDirectoryOnly);
        }

        public String[] GetFiles(String searchPattern)
        {
            return GetFiles(searchPattern, SearchOption.TopDirectoryOnly);
        }

        public virtual String[] GetFiles(String searchPattern, SearchOption searchOption)
        {
            return System.IO.Directory.GetFiles(this.FullName, searchPattern, searchOption);
        }

        public IcyFileInfo[] GetFileInfos()
        {
            return GetFileInfos("*", SearchOption.TopDirectoryOnly);
        }

        public IcyFileInfo[] GetFileInfos(String searchPattern)
        {
            return GetFileInfos(searchPattern, SearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// Builds one cyFileInfo per path, in the order GetFiles returns them. RelativePath is left
        /// unset here; GetFileSystemInfos fills it in.
        /// </summary>
        public virtual IcyFileInfo[] GetFileInfos(String searchPattern, SearchOption searchOption)
        {
            var files = GetFiles(searchPattern, searchOption);
            var fileInfos = new IcyFileInfo[files.Length];
            int i = 0;
            foreach (var file in files)
            {
                IcyFileInfo info = new cyFileInfo(file);
                fileInfos[i] = info;
                i++;
            }
            return fileInfos;
        }

        public IcyDirectoryInfo[] GetDirectoryInfos()
        {
            return GetDirectoryInfos("*", SearchOption.TopDirectoryOnly);
        }

        public IcyDirectoryInfo[] GetDirectoryInfos(String searchPattern)
        {
            return GetDirectoryInfos(searchPattern, SearchOption.TopDirectoryOnly);
        }

        public virtual IcyDirectoryInfo[] GetDirectoryInfos(String searchPattern, SearchOption searchOption)
        {
            var dirs = GetDirectories(searchPattern, searchOption);
            var dirInfos = new IcyDirectoryInfo[dirs.Length];
            int i = 0;
            foreach (var dir in dirs)
            {
                cyDirectoryInfo info = new cyDirectoryInfo(dir);
                // RelativePath is FullName with this directory's FullName replaced by "". For
                // example, parent C:\data and child C:\data\a\b (found with AllDirectories) give
                // "\a\b".
                info.RelativePath = info.FullName.Replace(FullName, "");
                dirInfos[i] = info;
                i++;
            }
            return dirInfos;
        }

        /// <summary>
        /// Directory.GetFileSystemEntries with only a pattern searches the top level only.
        /// </summary>
        public virtual String[] GteFileSystemEntries(String searchPattern)
        {
            return System.IO.Directory.GetFileSystemEntries(this.FullName, searchPattern);
        }

        /// <summary>
        /// Files come first, then directories. Every item's RelativePath is recomputed by the same
        /// replacement as in GetDirectoryInfos, which also covers remote children whose
        /// GetDirectoryInfos does not set it.
        /// </summary>
        public virtual List<IcyFileSystemInfo> GetFileSystemInfos(String searchPattern, SearchOption searchOption)
        {
            var list = new List<IcyFileSystemInfo>();
            list.AddRange(GetFileInfos(searchPattern, searchOption));
            list.AddRange(GetDirectoryInfos(searchPattern, searchOption));
            foreach (var item in list)
            {
                item.RelativePath = item.FullName.Replace(FullName, "");
            }
            return list;
        }

        public IEnumerationContext GetEnumerationContext()
        {
            return GetEnumerationContext("*.*");
        }

        /// <summary>
        /// The path passed on is this directory joined with the pattern, e.g. C:\data\*.*. The
        /// caller owns the returned context and must dispose it.
        /// </summary>
        public virtual IEnumerationContext GetEnumerationContext(String pattern)
        {
            return new LocalEnumerationContext(Path.Combine(this.FullName, pattern));
        }

        
    }

    /// <summary>
    /// Remote variant: the overrides below send each operation through Dispatcher instead of
    /// touching the local disk.
    /// </summary>
    [Serializable]
    public class cyRemoteDirectoryInfo:cyDirectoryInfo,IcyRemoteDirectoryInfo
    {
        /// <summary>
        /// Marked NonSerialized, and Dispatcher has only a private setter, so a deserialized
        /// instance carries no dispatcher.
        /// </summary>
        [NonSerialized]
        private IMessageDispatcher dispathcer;

        /// <summary>
        /// Does not chain to the path-taking base constructor; it sets fullName and name directly,
        /// so no local lookup happens. When getInfo is true, attributes are fetched from the remote
        /// host.
        /// </summary>
        public cyRemoteDirectoryInfo(String fileName, IMessageDispatcher dispatcher,Boolean getInfo = true)
            
                {
                    this.fullName = fileName;
                    this.name = Path.GetFileName(fileName);
                    this.Dispatcher = dispatcher;
                    if (getInfo)
                        GetFileInfo();
                }

        /// <summary>
        /// The attribute data is supplied by the caller, so construction makes no remote request.
        /// </summary>
        public cyRemoteDirectoryInfo(WIN32_FILE_ATTRIBUTE_DATA data, String fileName, IMessageDispatcher dispatcher)
            : base(data, fileName)
        {
            this.Dispatcher = dispatcher;
        }

        public IMessageDispatcher Dispatcher
        {
            get { return dispathcer; }
            private set { dispathcer = value; }
        }


        IMessageDispatcher IcyRemoteFileSystemInfo.Dispatcher
        {
            get { return dispathcer; }
        }

        public override string[] GetDirectories(String searchPattern, SearchOption searchOption)
        {
            return cyDirectory.GetDirectories(FullName, searchPattern, searchOption, Dispatcher);
        }

        public override string[] GetFiles(String searchPattern, SearchOption searchOption)
        {
            return cyDirectory.GetFiles(FullName, searchPattern, searchOption, Dispatcher);
        }

        /// <summary>
        /// Unlike the local version, RelativePath is not set here. Each child is built with getInfo
        /// at its default of true, so every directory listed triggers its own remote attribute
        /// request.
        /// </summary>
        public override IcyDirectoryInfo[] GetDirectoryInfos(String searchPattern, SearchOption searchOption)
        {
            var dirs = GetDirectories(searchPattern, searchOption);
            var dirInfos = new IcyDirectoryInfo[dirs.Length];
            int i = 0;
            foreach (var dir in dirs)
            {
                IcyDirectoryInfo info = new cyRemoteDirectoryInfo(dir, Dispatcher);
                dirInfos[i] = info;
                i++;
            }
            return dirInfos;
        }

        /// <summary>
        /// Each child file receives this object's dispatcher, so later calls on it reach the same
        /// host.
        /// </summary>
        public override IcyFileInfo[] GetFileInfos(String searchPattern, SearchOption searchOption)
        {
            var files = GetFiles(searchPattern, searchOption);
            var fileInfos = new IcyFileInfo[files.Length];
            int i = 0;
            foreach (var file in files)
            {
                IcyFileInfo info = new cyRemoteFileInfo(file, Dispatcher);
                fileInfos[i] = info;
                i++;
            }
            return fileInfos;
        }

        public override string[] GteFileSystemEntries(String searchPattern)
        {
            return cyDirectory.GetFileSystemEntries(FullName, searchPattern, Dispatcher);
        }

        public override void Create()
        {
            cyDirectory.Create(FullName, Dispatcher);
        }

        /// <summary>
        /// Only Win32Exception is turned into false; any other exception from the remote call
        /// propagates to the caller.
        /// </summary>
        public override Boolean GetFileInfo()
        {
            try
            {
                var data = new WIN32_FILE_ATTRIBUTE_DATA();
                data = cyFile.GetRemoteFileAttributes(this.FullName, this.Dispatcher);
                return GetFileInfo(ref data);
            }
            catch (System.ComponentModel.Win32Exception) //file not found
            {

                return false;
            }
        }

        /// <summary>
        /// Writes the current Attributes value of this object to the path on the remote host.
        /// </summary>
        public override void SetAtributes()
        {
            cyFile.SetFileAttributes(FullName, this.Attributes, this.Dispatcher);
        }

        public override void SetFileTimes()
        {
            cyFile.SetFileTime(FullName, this.CreationTime, this.LastAccessTime, this.LastWriteTime, Dispatcher);
        }

        public override IcyDirectoryInfo GetChildDirectoryInfo(String relativePath, Boolean getInfo)
        {
            return new cyRemoteDirectoryInfo(cyPath.GetDestinationPath(this.FullName, relativePath), this.Dispatcher, getInfo) { RelativePath = relativePath };
        }

        public override IcyFileInfo GetChildFileInfo(String relativePath, Boolean getInfo)
        {
            return new cyRemoteFileInfo(cyPath.GetDestinationPath(this.FullName, relativePath), this.Dispatcher, getInfo) { RelativePath = relativePath };
        }

        /// <summary>
        /// Builds the child without fetching attributes, then asks the remote host directly whether
        /// the directory exists.
        /// </summary>
        public override Boolean ChildDirectoryExists(String relativePath)
        {
            return cyDirectory.Exists(GetChildDirectoryInfo(relativePath, false).FullName, this.Dispatcher);
        }

        public override Boolean ChildFileExists(String relativePath)
        {
            return cyFile.Exists(GetChildFileInfo(relativePath, false).FullName, Dispatcher);
        }

        /// <summary>
        /// The move of this directory is sent through cyFile.MoveFile with the dispatcher.
        /// </summary>
        public override void MoveTo(String destinationFileName)
        {
            cyFile.MoveFile(FullName, destinationFileName, Dispatcher);
        }

        /// <summary>
        /// Combines path and host, e.g. "C:\data at SERVER1".
        /// </summary>
        public override string  ToString()
        {
            return string.Format("{0} at {1}", this.FullName, this.Dispatcher.Hostname);
        }

        public override IEnumerationContext GetEnumerationContext(string pattern)
        {
            return new RemoteEnumerationContext(Path.Combine(this.FullName, pattern), this.Dispatcher);
        }

        #region IcyDirectoryInfo Members


        /// <summary>
        /// The size is computed by the remote host on every read.
        /// </summary>
        public override ulong TotalSize
        {
            get
            {
                return cyDirectory.GetDirectorySize(FullName, true, this.Dispatcher);
            }
        }



        #endregion


        #region IFileSystemInfo Members


        /// <summary>
        /// Drive details are requested from the remote host rather than built from the local path.
        /// </summary>
        public override IcyDriveInfo GetRootInfo()
        {
            return cyDrive.GetDriveInfo(FullName, Dispatcher);
        }

        #endregion

        protected override void OnDelete(bool recursive)
        {
            cyDirectory.RemoveDirectory(FullName, recursive, this.Dispatcher, 0);
        }
    }
}
