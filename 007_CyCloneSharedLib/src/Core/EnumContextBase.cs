/*
 * Base for directory enumeration contexts that turn one search pattern into a sequence of
 * file-system info objects. The constructor keeps two forms of the name: FileName, used to build
 * entry paths, and SearchPathName, passed to the subclass's native search. Subclasses supply
 * FindFirst/FindNext, IsOpen and Close. The base turns raw find data into cyFileInfo or
 * cyDirectoryInfo objects, and adds task wrappers plus a FindNextEntry call that opens the search
 * on first use.
 */
using Win32API.Headers.Productinfo.Flags.Winnt;
using Win32API.Headers.Winbase.Flags.Structures;
using Win32API.Headers.Winbase.Structures;
using Win32API.Headers.Winerror.Flags;
using Win32API.Modules;
using System;
using System.Threading.Tasks;

namespace CyClone.Core
{
    public abstract class EnumContextBase:IEnumerationContext, IDisposable
    {
        public EnumContextBase(String fileName)
        {
            if(String.IsNullOrWhiteSpace(fileName))
                throw new ArgumentNullException("fileName");

            // When cyPath recognises a Windows UNC form, the normal name is derived from it and
            // the original is kept for searching. A normal UNC name is converted the other way,
            // and any other name is used for both.
            String normalPath, searchPathName;
            if (cyPath.IsWindowsUncPath(fileName))
            {
                normalPath = cyPath.ToNormalName(fileName);
                searchPathName = fileName;
            }
            else if (cyPath.IsNormalUNCPath(fileName))
            {
                normalPath = fileName;
                searchPathName = cyPath.ToUNCFileName(fileName);
            }
            else
            {
                normalPath = fileName;
                searchPathName = fileName;
            }
            this.FileName = normalPath;
            this.SearchPathName = searchPathName;
            
            // Taken from the normal form, so entry names built in ParseFindData use that form,
            // e.g. C:\data\*.txt gives C:\data.
            DirectoryName = System.IO.Path.GetDirectoryName(normalPath);
        }
        public String FileName
        {
            get;
            protected set;
        }

        public String DirectoryName
        {
            get;
            protected set;
        }

        public String SearchPathName
        {
            get;
            protected set;
        }

        public abstract bool IsOpen
        {
            get;
        }



        public abstract IcyFileSystemInfo FindFirstInfo();

        public abstract IcyFileSystemInfo FindNextInfo();

        internal abstract bool FindFirst(ref WIN32_FIND_DATA findData);

        internal abstract bool FindNext(ref WIN32_FIND_DATA findData);


        #region IDisposable Members
        protected abstract void OnDispose(bool disposing);

        public void Dispose()
        {
            OnDispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        public abstract void Close();

        /// <summary>
        /// Each wrapper runs the synchronous call on a task via Task.Factory.StartNew, and all
        /// these tasks act on the context's single search state.
        /// </summary>
        public virtual Task<IcyFileSystemInfo> FindFirstInfoAsync()
        {
            return Task.Factory.StartNew<IcyFileSystemInfo>(() =>
            {
                return this.FindFirstInfo();
            });
        }

        public virtual Task<IcyFileSystemInfo> FindNextInfoAsync()
        {
            return Task.Factory.StartNew<IcyFileSystemInfo>(() =>
            {
                return this.FindNextInfo();
            });
        }

        public virtual Task CloseAsync()
        {
            return Task.Factory.StartNew(()=>
            {
                this.Close();
            });
        }

        protected virtual IcyFileSystemInfo CreateInfo(String fileName, WIN32_FIND_DATA data)
        {

            // A bit test on the directory attribute picks the info type, so attributes 0x30
            // (directory plus archive) still give cyDirectoryInfo.
            if ((data.dwFileAttributes & (UInt32)System.IO.FileAttributes.Directory) == (UInt32)System.IO.FileAttributes.Directory)
                return new cyDirectoryInfo(data.ToAttributeData(), fileName);
            else
                return new cyFileInfo(data.ToAttributeData(), fileName);

        }

        protected virtual IcyFileSystemInfo ParseFindData(WIN32_FIND_DATA data)
        {
            var fullName = System.IO.Path.Combine(DirectoryName, data.cFileName);
            return CreateInfo(fullName, data);
        }


        /// <summary>
        /// Opens the search when IsOpen is false and otherwise continues it. A first search that
        /// found nothing leaves IsOpen false, so the next call starts the search again.
        /// </summary>
        public IcyFileSystemInfo FindNextEntry()
        {
            if (IsOpen)
                return FindNextInfo();
            else
                return FindFirstInfo();
        }


        public Task<IcyFileSystemInfo> FindNextEntryAsync()
        {
            return Task.Factory.StartNew<IcyFileSystemInfo>(() =>
            {
                return this.FindNextEntry();
            });
        }
    }
}
