using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using CoreLib.Threading;
using SharedLib.Commands;
using SharedLib.Dispatcher;
using Win32API.Headers.Ioapiset;
using Win32API.Internals;
using Win32API.Modules;


#pragma warning disable 867

namespace CyClone.Core {
    /// <summary>
    /// Exposes static methods for creating, moving and enumerating through directories and subdirectories and junctions.
    /// </summary>
    public static partial class cyDirectory
    {

        #region Enumeration Methods

        /// <summary>
        /// Returns the names of subdirectories (including their paths) in the specified directory.
        /// </summary>
        /// <param name="path">The relative or absolute path to the directory to search. This string is not case-sensitive.</param>
        /// <param name="dispatcher">The contract to dispatch system commands.</param>
        /// <returns>An array of the full names (including paths) of subdirectories in the specified path</returns>
        public static string[] GetDirectories(string path, IMessageDispatcher dispatcher)
        {
           return GetDirectories(path, "*", SearchOption.TopDirectoryOnly, dispatcher);
        }

        /// <summary>
        /// Returns the names of subdirectories (including their paths) in the specified directory.
        /// </summary>
        /// <param name="path">The relative or absolute path to the directory to search. This string is not case-sensitive.</param>
        /// <param name="searchPattern">The search string to match against the names of directories in path.</param>
        /// <param name="dispatcher">The contract to dispatch system commands.</param>
        /// <returns>An array of the full names (including paths) of subdirectories in the specified path</returns>
        public static string[] GetDirectories(string path, string searchPattern, IMessageDispatcher dispatcher)
        {
            return GetDirectories(path, searchPattern, SearchOption.TopDirectoryOnly, dispatcher);
        }

        /// <summary>
        /// Returns the names of subdirectories (including their paths) in the specified directory.
        /// </summary>
        /// <param name="path">The relative or absolute path to the directory to search. This string is not case-sensitive.</param>
        /// <param name="searchPattern">The search string to match against he names of directories in path.</param>
        /// <param name="searchOption">One of the SearchOption values that specifies whether the search operation should include only the current directory or all subdirectories.<br/>
        /// The default value is SearchOption.TopDirectoryOnly.
        /// </param>
        /// <param name="dispatcher">The contract to dispatch system commands.</param>
        /// <returns>An array of the full names (including paths) of subdirectories in the specified path</returns>
        public static string[] GetDirectories(string path, string searchPattern, SearchOption searchOption, IMessageDispatcher dispatcher)
        {
            var operation = dispatcher.CreateSyncOperation(CommandType.FileSystem,
                FileOperations.GetDirectories, path, searchPattern, searchOption);
            operation.Start();
            operation.WaitCompleteEx();
            object[] _values = (object[])operation.Data;
            if (_values.Length > 0)
                return _values as string[];
            return new string[0];
        }

        /// <summary>
        /// Returns the names of files (including their paths) in the specified directory.
        /// Default search option is TopDirectoryOnly.
        /// </summary>
        /// <param name="path">The relative or absolute path to the directory to search. This string is not case-sensitive.</param>
        /// <param name="dispatcher">The contract to dispatch system commands.</param>
        /// <returns>An array of the full names (including paths) of the files in the specified directory.</returns>
        public static string[] GetFiles(string path, IMessageDispatcher dispatcher)
        {
            return GetFiles(path, "*", SearchOption.TopDirectoryOnly, dispatcher);
        }

        /// <summary>
        ///  Returns the names of files (including their paths) in the specified directory.
        ///  Default search option is TopDirectoryOnly.
        /// </summary>
        /// <param name="path">The relative or absolute path to the directory to search. This string is not case-sensitive.</param>
        /// <param name="searchPattern">The search string to match against the names of files in path.</param>
        /// <param name="dispatcher">The contract to dispatch system commands.</param>
        /// <returns>An array of the full names (including paths) of the files in the specified path that match the specified search pattern.</returns>
        public static string[] GetFiles(string path, string searchPattern, IMessageDispatcher dispatcher)
        {
            return GetFiles(path, searchPattern, SearchOption.TopDirectoryOnly, dispatcher);
        }

        /// <summary>
        /// Returns the names of files (including their paths) that match the specified search pattern in the specified directory, using a value to determine whether to search subdirectories.
        /// </summary>
        /// <param name="path">The relative or absolute path to the directory to search. This string is not case-sensitive.</param>
        /// <param name="searchPattern">The search string to match against  the names of files in path.</param>
        /// <param name="searchOption">One of the SearchOption values that specifies whether the search operation should include only the current directory or all subdirectories. 
        /// <para/>The default value is SearchOption.TopDirectoryOnly.</param>
        /// <param name="dispatcher">The contract to dispatch system commands.</param>
        /// <returns>An array of the full names (including paths) of the files in the specified path that match the specified search pattern and option.</returns>
        public static string[] GetFiles(string path, string searchPattern, SearchOption searchOption, IMessageDispatcher dispatcher)
        {
            if (dispatcher != null)
            {
                var operation = dispatcher.CreateSyncOperation(CommandType.FileSystem,
                    FileOperations.GetFiles, path, searchPattern, searchOption);
                operation.Start();
                operation.WaitCompleteEx();
                object[] _values = (object[])operation.Data;
                if (_values.Length > 0)
                    return _values as string[];
                return new string[0];
            }
            else
                throw new NullReferenceException("Dispatcher cannot be null.");
        }

        #endregion 

        #region Create methods

        /// <summary>
        /// Creates all directories and subdirectories in the specified path unless they already exist.
        /// </summary>
        /// <param name="path">The directory path to create.</param>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="System.ComponentModel.Win32Exception"/>
        public static void Create(string path)
        {
            if (String.IsNullOrWhiteSpace(path))
                throw new ArgumentNullException("path");

            if (cyPath.IsNormalUNCPath(path))
                path = cyPath.ToUNCFileName(path);
            var parent = Path.GetDirectoryName(path);
            if (!String.IsNullOrEmpty(parent) && !Exists(parent))
                Create(parent);
            if (!Kernel32.CreateDirectory(@"\\?\" + path, IntPtr.Zero) && Marshal.GetLastWin32Error() != 183) // ERROR_ALREADY_EXISTS
                throw new Win32Exception();
        }

        /// <summary>
        /// Creates all directories and subdirectories in the specified path unless they already exist.
        /// </summary>
        /// <param name="path">The directory path to create.</param>
        public static Task CreateAsync(string path)
        {
            return Task.Factory.StartNew(() =>
            {
                Create(path);
            });
        }

        /// <summary>
        /// Creates all directories and subdirectories in the specified path unless they already exist.
        /// </summary>
        /// <param name="path">The directory path to create.</param>
        /// <param name="dispatcher">The contract which dispatches system commands.</param>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="System.ComponentModel.Win32Exception"/>
        /// <exception cref="InvalidDispatcherException"/>
        public static void Create(string path, IMessageDispatcher dispatcher)
        {
            if (String.IsNullOrWhiteSpace(path))
                throw new ArgumentNullException("path");
            dispatcher.ThrowIfInvalidDispatcher();
            var operation = dispatcher.CreateSyncOperation(
                CommandType.FileSystem, FileOperations.CreateDirectory, path);
            operation.Start();
            operation.WaitCompleteEx();
        }

        /// <summary>
        /// Creates all directories and subdirectories in the specified path unless they already exist.
        /// </summary>
        /// <param name="path">The directory path to create.</param>
        /// <param name="dispatcher">The contract which dispatches system commands.</param>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="System.ComponentModel.Win32Exception"/>
        /// <exception cref="InvalidDispatcherException"/>
        public static Task CreateAsync(string path, IMessageDispatcher dispatcher)
        {
            return Task.Factory.StartNew(() =>
            {
                Create(path, dispatcher);
            });
        }

        #endregion

        #region I/O methods

        /// <summary>
        /// Requests the list of differences for the given directory structure through the dispatcher.
        /// </summary>
        /// <param name="structure">The formatted directory structure.</param>
        /// <param name="dispatcher">The contract to dispatch system commands.</param>
        /// <param name="timeout">The timeout in milliseconds in case of a remote operation.</param>
        /// <param name="operation">An instance of the ISyncOperation created for perfoming the operation.</param>
        public static cyDiffList<int, FileInfoLevel> GetDiffList(byte[] structure, IMessageDispatcher dispatcher, int timeout, ref ISyncOperation operation)
        {
            operation = dispatcher.CreateSyncOperation(CommandType.FileSystem, timeout,
                FileOperations.GetDiffList, structure);
            operation.Start();
            operation.WaitCompleteEx();
            var _data = (object[])operation.Data;
            return _data[0] as cyDiffList<int, FileInfoLevel>;
        }

        /// <summary>
        /// Requests the list of differences for the given directory structure through the dispatcher.
        /// </summary>
        /// <param name="structure">The formatted directory structure.</param>
        /// <param name="dispatcher">The contract to dispatch system commands.</param>
        /// <param name="timeout">The timeout in milliseconds in case of a remote operation.</param>
        public static cyDiffList<int, FileInfoLevel> GetDiffList(byte[] structure, IMessageDispatcher dispatcher, int timeout)
        {
            ISyncOperation operation = null;
            return GetDiffList(structure, dispatcher, timeout, ref operation);
        }

        /// <summary>
        /// Requests the list of differences for the given directory structure through the dispatcher.
        /// </summary>
        /// <param name="structure">The directory structure.</param>
        /// <param name="dispatcher">The contract to dispatch system commands.</param>
        /// <param name="timeout">The timeout in milliseconds in case of a remote operation.</param>
        /// <param name="operation">An instance of the ISyncOperation created for perfoming the operation.</param>
        public static cyDiffList<int, FileInfoLevel> GetDiffList(cyStructure structure, IMessageDispatcher dispatcher, int timeout, ref ISyncOperation operation)
        {
            operation = dispatcher.CreateSyncOperation(CommandType.FileSystem, timeout,
                FileOperations.GetDiffList, structure.ToByteArray());
            operation.Start();
            operation.WaitCompleteEx();
            var _data = (object[])operation.Data;
            return _data[0] as cyDiffList<int, FileInfoLevel>;
        }

        /// <summary>
        /// Returns an array of file system entries that match the specified search criteria.
        /// </summary>
        /// <param name="path">The relative or absolute path to the directory to search. This string is not case-sensitive.</param>
        /// <param name="searchPattern">The search string to match against the names of files in path.</param>
        public static string[] GetFileSystemEntries(string path, string searchPattern)
        {
            return Directory.GetFileSystemEntries(path, searchPattern);
        }

        /// <summary>
        /// Returns an array of file system entries that match the specified search criteria.
        /// </summary>
        /// <param name="path">The relative or absolute path to the directory to search. This string is not case-sensitive.</param>
        /// <param name="searchPattern">The search string to match against the names of files in path.</param>
        /// <param name="dispatcher">The contract to dispatch system commands.</param>
        public static string[] GetFileSystemEntries(string path, string searchPattern, IMessageDispatcher dispatcher)
        {
            var operation = dispatcher.CreateSyncOperation(CommandType.FileSystem, 
                FileOperations.GetFileSystemEntries, path, searchPattern);
            operation.StartEx();
            operation.WaitCompleteEx();
            return (object[])operation.Data as string[];
        }

        /// <summary>
        /// Returns size of the specified directory in bytes.
        /// </summary>
        public static ulong GetDirectorySize(string path, bool recursive, out IcyStructure foundStructure)
        {
            var _structure = new cyStructure(path);
            _structure.InfoLevel = FileInfoLevel.UntilDirAttrs | FileInfoLevel.Size;
            _structure.Get(recursive);
            foundStructure = _structure;
            return (ulong)_structure.TotalSize;
         }

        /// <summary>
        /// Returns size of the specified directory in bytes.
        /// </summary>
        public static ulong GetDirectorySize(string path, bool recursive)
        {
            return GetDirectorySize(path, recursive, out _);
        }

        /// <summary>
        /// Returns size of the specified directory in bytes.
        /// </summary>
        /// <param name="dispatcher">The contract to request operations on the remote system.</param>
        public static ulong GetDirectorySize(string path, bool recursive, IMessageDispatcher dispatcher)
        {
            // Send a remote request using the supplied RemoteDispatcher object
            var operation = dispatcher.CreateSyncOperation(CommandType.FileSystem,
                FileOperations.GetDirectorySize, path, recursive);
            operation.StartEx();
            operation.WaitCompleteEx();
            return (ulong)((object[])operation.Data)[0];
        }

        /// <summary>
        /// Determines whether the given path refers to an existing directory on disk.
        /// </summary>
        /// <param name="path">The path to test.</param>
        public static bool Exists(string path)
        {
            Win32API.Headers.Winbase.Structures.WIN32_FILE_ATTRIBUTE_DATA _attrData = new  Win32API.Headers.Winbase.Structures.WIN32_FILE_ATTRIBUTE_DATA();
            return cyFile.TryGetAttributeData(path, out _attrData, false) && (_attrData.fileAttributes & Constants.FILE_ATTRIBUTE_DIRECTORY) != 0;
        }

        /// <summary>
        /// Determines whether the given path refers to an existing directory on disk.
        /// </summary>
        /// <param name="fullPath">The path to test.</param>
        /// <param name="dispatcher">The contract to request operations on the remote system.</param>
        public static bool Exists(string fullPath, IMessageDispatcher dispatcher)
        {
            var operation = dispatcher.CreateSyncOperation(CommandType.FileSystem,
                FileOperations.DirectoryExists, fullPath);
            operation.StartEx();
            operation.WaitCompleteEx();
            return (bool)((object[])operation.Data)[0];
        }

        /// <summary>
        /// Determines whether the given path refers to an existing directory on disk.
        /// </summary>
        /// <param name="fullPath">The path to test.</param>
        /// <param name="dispatcher">The contract to request operations on the remote system.</param>
        public static Task<bool> ExistsAsync(string fullPath, IMessageDispatcher dispatcher)
        {
            return Task.Factory.StartNew(() =>
            {
                return Exists(fullPath, dispatcher);
            });
        }

        /// <summary>
        /// Deletes the specified directory and, if indicated, any subdirectories and files in the directory.
        /// </summary>
        /// <param name="fullPath">The directory path, to be removed.</param>
        /// <param name="recursive">Indicates whether to delete subdirectories and files as well.</param>
        /// <param name="retryCount">Number of attempts to retry directory removal. This indicator can sometimes be useful after deleting files, error codes 32, 5 and so on are possible.</param>
        /// <param name="abortHandle">The class for performing synchronization of background and main threads.</param>
        /// <exception cref="System.ComponentModel.Win32Exception"/>
        /// <exception cref="IOException"/>
        /// <exception cref="ArgumentException"/>
        /// <exception cref="ArgumentOutOfRangeException"/>
        /// <exception cref="DirectoryNotFoundException"/>
        public static void RemoveDirectory(string fullPath, bool recursive = false, int retryCount = 3, IAbortHandle abortHandle = null)
        {
            if (String.IsNullOrWhiteSpace(fullPath))
                throw new ArgumentException("Directory path may not be null or empty", "FullPath");
            // Retry count must be a positive value
            if (retryCount <= 0)
                throw new ArgumentOutOfRangeException("RetryCount");
            var _dirPath = new cyDirectoryInfo(fullPath, true);
            if (!_dirPath.Exists)
                throw new DirectoryNotFoundException(); // if folder doesn't exist, no point in continuing
            if (!recursive && !_dirPath.IsEmpty) // However, if recursive param == false and the directory is not empty,
                throw new IOException("Directory is not empty."); // then throw a corresponding exception

            if (recursive)
            {
                // Enumerate sub directories
                using (var _enumerationContext = _dirPath.GetEnumerationContext())
                {
                    var _entry = _enumerationContext.FindFirstInfo();
                    while (_entry != null)
                    {
                        // Check if background operation is aborted
                        if (abortHandle != null)
                            if (abortHandle.IsAborted)
                                return;
                        if (_entry.IsFile || (_entry.IsDirectory && !((IcyDirectoryInfo)_entry).IsCurrentOrParent))
                        {
                            _entry.Delete();
                        }
                        _entry = _enumerationContext.FindNextInfo();
                    }
                }
            }

            for (int i = retryCount; i > 0; i--)
            {
                try // Finally try to remove it if we have not been aborted
                {
                    if (_dirPath.IsReadOnly)
                    {
                        _dirPath.Attributes -= FileAttributes.ReadOnly;
                        _dirPath.SetAtributes();
                    }                                   
                    DeleteDirectory(fullPath);
                }
                // e.g., IO exception code 32 (sharing violation), continue for a while then give up
                catch (Win32Exception _err)
                {
                    if (i <= 1)
                        throw;
                    // 145 ERROR_DIR_NOT_EMPTY
                    if (i > 0 & _err.NativeErrorCode == 145)
                        continue;
                    throw;
                }
                break;
            }
        }

        /// <summary>
        /// Deletes the specified directory and, if indicated, any subdirectories and files in the directory.
        /// </summary>
        /// <param name="fullPath">The directory path, to be removed.</param>
        /// <param name="recursive">Indicates whether or not to delete subdirectories and files as well.</param>
        /// <param name="dispatcher">The contract to perform directory removal in case of remote operation.</param>
        /// <param name="timeout">The timeout in milliseconds to wait for the operation to complete.</param>
        public static void RemoveDirectory(string fullPath, bool recursive, IMessageDispatcher dispatcher, int timeout = 0)
        {
            var operation = dispatcher.CreateSyncOperation(CommandType.FileSystem, timeout,
                FileOperations.DeleteDirectory, fullPath, recursive);
            operation.Start();
            operation.WaitCompleteEx();
        }

        /// <summary>
        /// Removes an empty directory from the specified path.
        /// </summary>
        /// <param name="path">The name of the directory to remove.</param>
        /// <exception cref="ArgumentException"/>
        /// <exception cref="System.ComponentModel.Win32Exception"/>
        public static void DeleteDirectory(string path)
        {
            if (String.IsNullOrWhiteSpace(path))
                throw new ArgumentException("Directory path may not be null or empty", "path");

            if (cyPath.IsNormalUNCPath(path))
                path = cyPath.ToUNCFileName(path);
            if (!Kernel32.RemoveDirectory(@"\\?\" + path))
                throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        #endregion

        #region Junction Methods

        /// <summary>
        /// Creates a directory junction.
        /// </summary>
        /// <param name="junctionPoint">The directory junction.</param>
        /// <param name="target">The target path of the junction (can be file or directory).</param>
        /// <param name="overwrite">true to overwrite an existing junction; otherwise, false.</param>
        public static void JunctionCreate(string junctionPoint, string target, bool overwrite)
        {
            JunctionPoint.Create(junctionPoint, target, overwrite);
        }

        /// <summary>
        /// Creates a directory junction.
        /// </summary>
        /// <param name="junctionPoint">The directory junction.</param>
        /// <param name="target">The target path of the junction (can be file or directory).</param>
        /// <param name="overwrite">true to overwrite an existing junction; otherwise, false.</param>
        public static Task JunctionCreateAsync(string junctionPoint, string target, bool overwrite)
        {
            return Task.Factory.StartNew(() =>
            {
                JunctionCreate(junctionPoint, target, overwrite);
            });
        }

        /// <summary>
        /// Creates a directory junction.
        /// </summary>
        /// <param name="junctionPoint">The directory junction.</param>
        /// <param name="target">The target path of the junction (can be file or directory).</param>
        /// <param name="overwrite">true to overwrite an existing junction; otherwise, false.</param>
        /// <param name="dispatcher">The contract to request operations on the remote system.</param>
        public static void JunctionCreate(string junctionPoint, string target, bool overwrite, IMessageDispatcher dispatcher)
        {
            dispatcher.ThrowIfInvalidDispatcher();
            var operation = dispatcher.CreateSyncOperation(CommandType.FileSystem,
                FileOperations.JunctionCreate, junctionPoint, target, overwrite);
            operation.StartEx();
            operation.WaitCompleteEx();
        }

        /// <summary>
        /// Creates a directory junction.
        /// </summary>
        /// <param name="junctionPoint">The directory junction.</param>
        /// <param name="target">The target path of the junction (can be file or directory).</param>
        /// <param name="overwrite">true to overwrite an existing junction; otherwise, false.</param>
        /// <param name="dispatcher">The contract to request operations on the remote system.</param>
        public static Task JunctionCreateAsync(string junctionPoint, string target, bool overwrite, IMessageDispatcher dispatcher)
        {
            return Task.Factory.StartNew(() =>
            {
                JunctionCreate(junctionPoint, target, overwrite, dispatcher);
            });
        }

        /// <summary>
        /// Deletes a junction point at the specified source directory along with the directory itself. 
        /// Does nothing if the junction point does not exist.
        /// </summary>
        /// <param name="junctionPoint">A path to the junction point.</param>
        public static void JunctionDelete(string junctionPoint)
        {
            JunctionPoint.Delete(junctionPoint);
        }

        /// <summary>
        /// Deletes a junction point at the specified source directory along with the directory itself. 
        /// Does nothing if the junction point does not exist.
        /// </summary>
        /// <param name="junctionPoint">A path to the junction point.</param>
        public static Task JunctionDeleteAsync(string junctionPoint)
        {
            return Task.Factory.StartNew(() =>
            {
                JunctionDelete(junctionPoint);
            });
        }

        /// <summary>
        /// Deletes a junction point at the specified source directory along with the directory itself. 
        /// Does nothing if the junction point does not exist. Note that this method will work even if this instance points to a file or directory, 
        /// so long as the source directory itself is a junction point. In that case, only the source junction point will be deleted; 
        /// the target path will be unaffected.
        /// </summary>
        /// <param name="junctionPoint">A path to the junction point.</param>
        /// <param name="dispatcher">The contract to request operations on the remote system.</param>
        public static void JunctionDelete(string junctionPoint, IMessageDispatcher dispatcher)
        {
            dispatcher.ThrowIfInvalidDispatcher();
            var operation = dispatcher.CreateSyncOperation(CommandType.FileSystem,
                FileOperations.JunctionDelete, junctionPoint);
            operation.StartEx();
            operation.WaitCompleteEx();
        }

        /// <summary>
        /// Deletes a junction point at the specified source directory along with the directory itself. 
        /// Does nothing if the junction point does not exist. Note that this method will work even if this instance points to a file or directory, 
        /// so long as the source directory itself is a junction point. In that case, only the source junction point will be deleted; 
        /// the target path will be unaffected.
        /// </summary>
        /// <param name="junctionPoint">A path to the junction point.</param>
        /// <param name="dispatcher">The contract to request operations on the remote system.</param>
        public static Task JunctionDeleteAsync(string junctionPoint, IMessageDispatcher dispatcher)
        {
            return Task.Factory.StartNew(() =>
            {
                JunctionDelete(junctionPoint, dispatcher);
            });
        }

        /// <summary>
        /// Determines whether the given path refers to an existing directory junction on disk.
        /// </summary>
        /// <param name="path">The path to test.</param>
        public static bool JunctionExists(string path)
        {
            return JunctionPoint.Exists(path);
        }

        /// <summary>
        /// Determines whether the given path refers to an existing directory junction on disk.
        /// </summary>
        /// <param name="path">The path to test.</param>
        public static Task<bool> JunctionExistsAsync(string path)
        {
            return Task.Factory.StartNew(() =>
            {
                return JunctionExists(path);
            });
        }

        /// <summary>
        /// Determines whether the given path refers to an existing directory junction on disk.
        /// </summary>
        /// <param name="path">The path to test.</param>
        /// <param name="dispatcher">The contract to request operations on the remote system.</param>
        public static bool JunctionExists(string path, IMessageDispatcher dispatcher)
        {
            dispatcher.ThrowIfInvalidDispatcher();
            var operation = dispatcher.CreateSyncOperation(CommandType.FileSystem,
                FileOperations.JunctionExists, path);
            operation.StartEx();
            operation.WaitCompleteEx();
            return (bool)((object[])operation.Data)[0];
        }

        /// <summary>
        /// Determines whether the given path refers to an existing directory junction on disk.
        /// </summary>
        /// <param name="path">The path to test.</param>
        /// <param name="dispatcher">The contract to request operations on the remote system.</param>
        public static Task<bool> JunctionExistsAsync(string path, IMessageDispatcher dispatcher)
        {
            return Task.Factory.StartNew(() =>
            {
                return JunctionExists(path, dispatcher);
            }); 
        }

        #endregion

    }

}
