using CyClone.Streams;
using Microsoft.Win32.SafeHandles;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Win32API.Headers.Windows;
using Win32API.Headers.Windows.Structures;
using Win32API.Headers.Winbase;
using static Win32API.Headers.Winbase.Defenitions;
using Win32API.Headers.Winbase.Structures;
using Win32API.Headers.WinNT;
using Win32API.Headers.WinNT.Enumerations;
using Win32API.Headers.WinNT.Enumerations.Desiredaccess;
using Win32API.Modules;
using SharedLib.Commands;
using SharedLib.Dispatcher;

namespace CyClone.Core
{
	/// <summary>
	/// provides static methods for file operations
	/// </summary>
	public static class cyFile
	{
		/// <summary>
		/// FILE_WRITE_ATTRIBUTES access right
		/// </summary>
		private const FileAccess FileWriteAttributes = (FileAccess)0x100;
		/// <summary>
		/// FILE_FLAG_BACKUP_SEMANTICS option
		/// </summary>
		private const FileOptions FileFlagBackupSemantics = (FileOptions)0x02000000;

		/// <summary>
		/// Opens a file stream as specified
		/// </summary>
		/// <param name="fileName">File name to open</param>
		/// <param name="Mode">File mode</param>
		/// <param name="Access">File access type</param>
		/// <param name="Share">File share mode</param>
		/// <param name="BufferSize">Internal buffer size</param>
		/// <param name="Options">File operation options</param>
		/// <returns>a <see cref="FileStream"/> object associated with the file</returns>
		public static FileStream Open(string fileName, FileMode Mode, FileAccess Access, FileShare Share, int BufferSize, FileOptions Options)
		{
			var handle = OpenHandle(fileName, Mode, Access, Share, BufferSize, Options);
            FileAccess streamAccess = 0;
            if ((Access & FileAccess.Write) == FileAccess.Write)
            {
                Debug.WriteLine("create child write handle");
                streamAccess = FileAccess.ReadWrite;
            }
            else
            {
                streamAccess = FileAccess.Read;
            }

            return new FileStream(handle, streamAccess, BufferSize, Options.HasFlag(FileOptions.Asynchronous));
		}
		/// <summary>
		/// Opens a file stream as specified asynchronously
		/// </summary>
		/// <param name="fileName">File name to open</param>
		/// <param name="Mode">File mode</param>
		/// <param name="Access">File access type</param>
		/// <param name="Share">File share mode</param>
		/// <param name="BufferSize">Internal buffer size</param>
		/// <param name="Options">File operation options</param>
		/// <returns>a <see cref="Task"/> that represents this operation</returns>
		public static Task<FileStream> OpenAsync(string fileName, FileMode Mode, FileAccess Access, FileShare Share, int BufferSize, FileOptions Options,CancellationToken token)
		{
			//create file stream in background asynchronously
			return Task.Factory.StartNew(() => {
				return Open(fileName, Mode, Access, Share, BufferSize, Options);
				},			               
			           token);
		}

		//RemotePath Aware

		/// <summary>
		/// Opens a file handle as specified
		/// </summary>
		/// <param name="fileName">File name to open</param>
		/// <param name="Mode">File mode</param>
		/// <param name="Access">File access type</param>
		/// <param name="Share">File share mode</param>
		/// <param name="BufferSize">Internal buffer size</param>
		/// <param name="Options">File operation options</param>
		/// <returns>a <see cref="SafeFileHandle"/> associated with the file</returns>
		public static SafeFileHandle OpenHandle(string fileName, FileMode Mode, FileAccess Access, FileShare Share, int BufferSize, FileOptions Options)
		{
			#region NULL Argument Check
			if (string.IsNullOrWhiteSpace(fileName))
				throw new ArgumentException("File name may not be null or empty", nameof(fileName));
			#endregion

			if (cyPath.IsNormalUNCPath(fileName))
				fileName = cyPath.ToUNCFileName(fileName);

			//Call win32API to open the file
			var handle =
			   Kernel32.CreateFile(
			                       @"\\?\" + fileName,
                                    (uint)Access,
			                       Share,
			                       null,
			                       Mode,
			                       (int)Options,
                                   IntPtr.Zero);

			//Check for error occurence
			if (handle.IsInvalid)
				throw new Win32Exception(Marshal.GetLastWin32Error());

			return handle;
		}

		/// <summary>
		/// Opens a file on the remote side as specified
		/// </summary>
		/// <param name="fileName">File name to open</param>
		/// <param name="Mode">File mode</param>
		/// <param name="Access">File access type</param>
		/// <param name="Share">File share mode</param>
		/// <param name="BufferSize">Internal buffer size</param>
		/// <param name="Options">File operation options</param>
		/// <returns>the handle of the opened file, 0 if none was returned</returns>
		public static int Open(string fileName, FileMode Mode, FileAccess Access, FileShare Share, int BufferSize, FileOptions Options,IMessageDispatcher dispatcher)
		{
			//create a synchronous operation upon the dispatcher
			var operation = dispatcher.CreateSyncOperation(
			                                               CommandType.LOW_LEVEL_FILE_COMMAND,
			                                               FileOperations.FILE_OPEN,
			                                               fileName,
			                                               Mode,
			                                               Access, 
			                                               Share,
			                                               BufferSize,
			                                               Options);

			//start the operation
			operation.StartEx();

			//wait until completion
			operation.WaitCompleteEx();

			//return output file handle
			return ((object[])operation.Data).Length == 0 ? 0: (int)((object[])operation.Data)[0];
		}
		/// <summary>
		/// Opens a file on the remote side as specified asynchronously
		/// </summary>
		/// <param name="fileName">File name to open</param>
		/// <param name="Mode">File mode</param>
		/// <param name="Access">File access type</param>
		/// <param name="Share">File share mode</param>
		/// <param name="BufferSize">Internal buffer size</param>
		/// <param name="Options">File operation options</param>
		/// <returns>a <see cref="Task"/> that represents this operation</returns>
		public static Task<int> OpenAsync(string fileName, FileMode Mode, FileAccess Access, FileShare Share, int BufferSize, FileOptions Options,IMessageDispatcher dispatcher, CancellationToken token)
		{
			//create file handle in background asynchronously
			return Task.Factory.StartNew(() => {
				return Open(fileName, Mode, Access, Share, BufferSize, Options, dispatcher);
			},
			           token);
		}
		/// <summary>
		/// Close a file handle that is already open
		/// </summary>
		/// <param name="handle"></param>
		/// <param name="dispatcher"></param>
		public static void Close(int handle, IMessageDispatcher dispatcher)
		{
			var operation = dispatcher.CreateSyncOperation(CommandType.LOW_LEVEL_FILE_COMMAND,
			                                               FileOperations.FILE_CLOSE,
			                                               handle);

			//start the operation
			operation.StartEx();

			//wait till end of operation
			operation.WaitCompleteEx();
		}

		/// <summary>
		/// Changes the file creation, last access, and write timastamps of specified file using the given time structures
		/// </summary>
		/// <param name="fileName">The file to operate on</param>
		/// <param name="lpCreationTime">A <see cref="DateTime"/> value representing the creation time of the file</param>
		/// <param name="lpLastAccessTime">A <see cref="DateTime"/> value representing the last access time of the file</param>
		/// <param name="lpLastWriteTime">A <see cref="DateTime"/> value representing the last write time of value</param>
		public static void SetFileTime(string fileName, DateTime lpCreationTime, DateTime lpLastAccessTime, DateTime lpLastWriteTime)
		{
			using (var hfile = OpenHandle(fileName, FileMode.Open, FileWriteAttributes, FileShare.ReadWrite, 0, FileFlagBackupSemantics))
				SetFileTime(hfile, lpCreationTime, lpLastAccessTime, lpLastWriteTime);
		}
		/// <summary>
		/// Changes the file creation, last access, and write timastamps of specified file using the given time structures
		/// </summary>
		/// <param name="handle">The handle to operate on</param>
		/// <param name="lpCreationTime">A <see cref="DateTime"/> value representing the creation time of the file</param>
		/// <param name="lpLastAccessTime">A <see cref="DateTime"/> value representing the last access time of the file</param>
		/// <param name="lpLastWriteTime">A <see cref="DateTime"/> value representing the last write time of value</param>
		public unsafe static void SetFileTime(SafeFileHandle handle, DateTime lpCreationTime, DateTime lpLastAccessTime, DateTime lpLastWriteTime)
		{
			var creaTime = DateTimeToFileTime(lpCreationTime);
			var AcceTime = DateTimeToFileTime(lpLastAccessTime);
			var WriteTime = DateTimeToFileTime(lpLastWriteTime);
			if(!Kernel32.SetFileTime(handle, &creaTime, &AcceTime, &WriteTime))
				throw new Win32Exception(Marshal.GetLastWin32Error());
		}
		/// <summary>
		/// Changes the file creation, last access, and write timastamps of specified file using the given time structures
		/// </summary>
		/// <param name="fileName">The file to operate on</param>
		/// <param name="lpCreationTime">A <see cref="DateTime"/> value representing the creation time of the file</param>
		/// <param name="lpLastAccessTime">A <see cref="DateTime"/> value representing the last access time of the file</param>
		/// <param name="lpLastWriteTime">A <see cref="DateTime"/> value representing the last write time of value</param>
		public static void SetFileTime(string fileName, DateTime lpCreationTime, DateTime lpLastAccessTime, DateTime lpLastWriteTime, IMessageDispatcher dispatcher)
		{
			var operation = dispatcher.CreateSyncOperation(CommandType.LOW_LEVEL_FILE_COMMAND,
			                                               FileOperations.FILE_SETTIME,
			                                               fileName,
			                                               lpCreationTime,
			                                               lpLastAccessTime,
			                                               lpLastWriteTime);

			//start operation
			operation.StartEx();

			//wait until completion
			operation.WaitCompleteEx();
		}

		/// <summary>
		/// Applies given level of attributes to a file
		/// </summary>
		/// <param name="fullFilePath">The path of the file to change attributes of</param>
		/// <param name="fileAttributes">The new attribute flags of the file</param>
		public unsafe static void SetFileAttributes(string fullFilePath, FileAttributes fileAttributes)
		{
			#region NULL arguments check
			if (string.IsNullOrWhiteSpace(fullFilePath))
				throw new ArgumentNullException("FullFilePath", "File path may not be null or empty.");
			#endregion

			if (cyPath.IsNormalUNCPath(fullFilePath))
				fullFilePath = cyPath.ToUNCFileName(fullFilePath);

			if (!Kernel32.SetFileAttributes(@"\\?\" + fullFilePath, (int)fileAttributes))
				throw new Win32Exception();

			//apply sparse if needs
			if (fileAttributes.HasFlag(FileAttributes.SparseFile))
				SetSparse(fullFilePath);
		}
		/// <summary>
		/// Sets a zero length file as SPARSE file
		/// </summary>
		/// <param name="fullFilePath"></param>
		public unsafe static void SetSparse(string fullFilePath)
		{
			//open file stream with backup enabled
			using (var _handle = OpenHandle(fullFilePath, FileMode.Open, FileWriteAttributes, FileShare.ReadWrite, 0, FileFlagBackupSemantics))
			{
                int result = 0;
			    NativeOverlapped nativeOverlapped = new NativeOverlapped();
                if (!Kernel32.DeviceIoControl(
			                             _handle.DangerousGetHandle(),
			                             (uint)IOCTLCodesAttributes.FSCTL_SET_SPARSE,
			                             IntPtr.Zero,
			                             0,
			                             IntPtr.Zero,
			                             0,
			                             out result,
			                             ref nativeOverlapped))
					throw new Win32Exception();
			}
		}
		/// <summary>
		/// Applies given level of attributes to a file
		/// </summary>
		/// <param name="fileName">The path of the file to change attributes of</param>
		/// <param name="fileAttributes">The new attribute flags of the file</param>
		public static void SetFileAttributes(string fileName, FileAttributes fileAttributes, IMessageDispatcher dispatcher)
		{
			var operation = dispatcher.CreateSyncOperation(
			                                               CommandType.LOW_LEVEL_FILE_COMMAND,
			                                               FileOperations.FILE_SETATTR,
			                                               fileName,
			                                               fileAttributes);

			//start operation
			operation.StartEx();

			//wait until completion
			operation.WaitCompleteEx();
		}


		// Time Conversion Function

		/// <summary>
		/// Converts given Win32 FILETIME (timestamp in UTC format) to a <see cref="DateTime"/> object as UTC time
		/// </summary>
		/// <param name="HighTime"></param>
		/// <param name="LowTime"></param>
		/// <returns></returns>
		public static DateTime FileTimeToDateTimeUtc(uint HighTime, uint LowTime)
		{
			return DateTime.FromFileTimeUtc(Convert.ToInt64(HighTime) << 32 | Convert.ToInt64(LowTime));
		}
		/// <summary>
		/// Converts given Win32 FILETIME structure to a <see cref="DateTime"/> object as local time
		/// </summary>
		/// <param name="HighTime"></param>
		/// <param name="LowTime"></param>
		/// <returns></returns>
		public static DateTime FileTimeToDateTime(uint HighTime, uint LowTime)
		{
			return DateTime.FromFileTime(Convert.ToInt64(HighTime) << 32 | Convert.ToInt64(LowTime));
		}
		/// <summary>
		/// Converts given <see cref="DateTime"/> object to a Win32 FILETIME structure in UTC, using the current time for an unset value
		/// </summary>
		/// <param name="Time"></param>
		/// <returns></returns>
		public static FILE_TIME DateTimeToFileTime(DateTime Time)
		{
            if (Time == DateTime.MinValue)
            {
                Time = DateTime.Now;
                Time = Time.ToUniversalTime();
                return new FILE_TIME(Time.ToFileTimeUtc());
            }
            else
            {
                Time = Time.ToUniversalTime();
                return new FILE_TIME(Time.ToFileTimeUtc());
            }
        }
		/// <summary>
		/// Converts a file size stored in Win32 FromFile APIs to a 64-bit integer
		/// </summary>
		/// <param name="iFileSizeHigh"></param>
		/// <param name="iFileSizeLow"></param>
		/// <returns></returns>
		public static long GetFileSize(ref uint iFileSizeHigh, ref uint iFileSizeLow)
		{
			long lSize;
			// calc file size
			lSize = iFileSizeLow;
			if (iFileSizeLow < 0)
				lSize += Convert.ToInt64(Math.Pow(2, 32));
			if (iFileSizeHigh > 0)
				lSize += iFileSizeHigh * Convert.ToInt64(Math.Pow(2, 32));

			return lSize;
		}

		public static void CopyAttributes(IcyFileSystemInfo source, IcyFileSystemInfo destination)
		{
			#region NULL argument check
			if (source == null)
				throw new ArgumentNullException("Source", "Source file info may not be null");
			if (destination == null)
				throw new ArgumentNullException("Destination", "Destination file info may not be null");
			#endregion

			destination.Attributes = source.Attributes;
			destination.LastAccessTime = source.LastAccessTime;
			destination.LastWriteTime = source.LastWriteTime;
			destination.CreationTime = source.CreationTime;
			destination.SetFileInfo();
		}

		#region Delete
		/// <summary>
		/// Deletes a local file or empty directory
		/// </summary>
		/// <param name="fileName"></param>
		public static void Delete(string fileName)
		{
			#region NULL Check
			if (string.IsNullOrWhiteSpace(fileName))
				throw new ArgumentNullException(nameof(fileName));
			#endregion

			if (cyPath.IsNormalUNCPath(fileName))
				fileName = cyPath.ToUNCFileName(fileName);

			if (!Kernel32.DeleteFile(@"\\?\" + fileName))
				throw new Win32Exception();
		}
		public static Task DeleteAsync(string fileName)
		{
			return Task.Factory.StartNew(() => {
			                             	Delete(fileName);
			                             });
		}
	
		/// <summary>
		/// Deletes a local or remote file or empty directory
		/// </summary>
		/// <param name="fileName"></param>
		public static void Delete(string fileName, IMessageDispatcher dispatcher)
		{
			var operation = dispatcher.CreateSyncOperation(
			                                               CommandType.LOW_LEVEL_FILE_COMMAND,
			                                               FileOperations.FILE_DELETE,
			                                               fileName);

			//start operation
			operation.StartEx();

			//wait till complete
			operation.WaitCompleteEx();
		}
		public static Task DeleteAsync(string fileName, IMessageDispatcher dispatcher)
		{
			return Task.Factory.StartNew(() => {
			                             	Delete(fileName, dispatcher);
			                             });
		}
		#endregion

		#region MoveFile
		public static void MoveFile(string sourceFileName, string destinationFileName)
		{
			MoveFile(sourceFileName, destinationFileName, MOVE_FILE_FLAGS.MOVEFILE_REPLACE_EXISTING);
		}
		public static void MoveFile(string sourceFileName, string destinationFileName, MOVE_FILE_FLAGS flags)
		{
			#region String Argument NULL Check
			if (string.IsNullOrWhiteSpace(sourceFileName))
				throw new ArgumentNullException("Source path may not be null");

			if (string.IsNullOrWhiteSpace(destinationFileName))
				throw new ArgumentNullException("Destination path may not be null");
			#endregion

			if (cyPath.IsNormalUNCPath(sourceFileName))
				sourceFileName = cyPath.ToUNCFileName(sourceFileName);
			if (cyPath.IsNormalUNCPath(destinationFileName))
				destinationFileName = cyPath.ToUNCFileName(destinationFileName);

			if (!Kernel32.MoveFileEx(
                    @"\\?\" + sourceFileName,
                    @"\\?\" + destinationFileName,
			                        flags))
				throw new Win32Exception();
		}
		public static void MoveFile(string sourceFileName, string destinationFileName, IMessageDispatcher dispatcher)
		{
			//create operation
			var operation = dispatcher.CreateSyncOperation(
			                                               CommandType.LOW_LEVEL_FILE_COMMAND,
			                                               FileOperations.FILE_MOVE,
			                                               sourceFileName,
			                                               destinationFileName);

			//start operation
			operation.StartEx();

			//wait until completion
			operation.WaitCompleteEx();
		}
		#endregion
		#region Exists
		public static bool Exists(string fullPath)
		{
			WIN32_FILE_ATTRIBUTE_DATA foundData = new WIN32_FILE_ATTRIBUTE_DATA();
			return TryGetAttributeData(fullPath, out foundData, false)
				&& (foundData.fileAttributes & (uint)FileAttributes.Directory) == 0;
		}
		public static bool Exists(string fullPath, IMessageDispatcher dispatcher)
		{
			//create a synchronous operation
			var operation = dispatcher.CreateSyncOperation(
				CommandType.LOW_LEVEL_FILE_COMMAND,
				FileOperations.FILE_EXISTS,
				fullPath);

			//start it after being ready
			operation.StartEx();

			//wait until it finishes
			operation.WaitCompleteEx();

			return (bool)((object[])operation.Data)[0];
		}
		public static Task<bool> ExistsAsync(string fullPath, IMessageDispatcher dispatcher)
		{
			return Task.Run(() => Exists(fullPath, dispatcher));
		}
		#endregion

		public static WIN32_FILE_ATTRIBUTE_DATA GetRemoteFileAttributes(
			string filename,
			IMessageDispatcher dispatcher)
		{
			//create a syncronous operation
			var operation = dispatcher.CreateSyncOperation(
			                                               CommandType.LOW_LEVEL_FILE_COMMAND,
			                                               FileOperations.FILE_GETATTR,
			                                               filename);

			//start the operation
			operation.StartEx();

			//wait for completion
			operation.WaitCompleteEx();

			//return attribute data
			return (WIN32_FILE_ATTRIBUTE_DATA)((object[])operation.Data)[0];
		}
		
		
		/// <summary>
		/// Compares two instances of <see cref="cyFileInfo"/> type at given comparsion level
		/// </summary>
		/// <param name="sourceEntry">The source entry to be compared</param>
		/// <param name="destinationEntry">The destination entry to be compared</param>
		/// <param name="comparsionLevel">Level of comparsion</param>
		/// <returns></returns>
		public static FileInfoLevel Compare(IcyFileSystemInfo sourceEntry, IcyFileSystemInfo destinationEntry, FileInfoLevel comparsionLevel)
		{
			#region NULL argument check
			if (sourceEntry == null)
				throw new ArgumentException("Source entry may not be null", nameof(sourceEntry));
			if (destinationEntry == null)
				throw new ArgumentException("Destination entry may not be null", nameof(destinationEntry));
			#endregion

			FileInfoLevel flag = 0;
			if (!destinationEntry.Exists)
				flag ^= FileInfoLevel.LEVEL_EXISTS;
			else
			{
				if (comparsionLevel.HasFlag(FileInfoLevel.LEVEL_SIZE) && (!sourceEntry.IsDirectory && destinationEntry.Length != sourceEntry.Length))
					flag ^= FileInfoLevel.LEVEL_SIZE;

				if (comparsionLevel.HasFlag(FileInfoLevel.LEVEL_LASTWRITETIME) && (!sourceEntry.IsDirectory && destinationEntry.LastWriteTime != sourceEntry.LastWriteTime))
					flag ^= FileInfoLevel.LEVEL_LASTWRITETIME;

				if (comparsionLevel.HasFlag(FileInfoLevel.LEVEL_LASTACCESSTIME) && (!sourceEntry.IsDirectory && destinationEntry.LastAccessTime != sourceEntry.LastAccessTime))
					flag ^= FileInfoLevel.LEVEL_LASTACCESSTIME;

				if (comparsionLevel.HasFlag(FileInfoLevel.LEVEL_CREATIONTIME) && destinationEntry.CreationTime != sourceEntry.CreationTime)
					flag ^= FileInfoLevel.LEVEL_CREATIONTIME;

				if (comparsionLevel.HasFlag(FileInfoLevel.LEVEL_ATTRIBUTES) && destinationEntry.Attributes != sourceEntry.Attributes)
					flag ^= FileInfoLevel.LEVEL_ATTRIBUTES;

			}
			return flag;
		}

		/// <summary>
		/// Synchronizes a file changes on destination file via given mode
		/// </summary>
		public static void SyncFile(IcyFileInfo sourceFile, IcyFileInfo destinationFile, FileInfoLevel syncMode)
		{
			Stream sourceStream = null;
			Stream destinationStram = null;
			try {
				sourceStream = sourceFile.Open(FileMode.Open, FileAccess.Read, FileShare.Read, 512 * 1024, FileOptions.SequentialScan);
				destinationStram = destinationFile.Open(FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite, 512 * 1024,FileOptions.None);

				var size = sourceFile.Length;
				destinationStram.SetLength(size);

				long totalReadBytes = 0;
				var buffer = new byte[512*1024];
				var readBytes = sourceStream.Read(buffer, 0, buffer.Length);
				while(readBytes > 0) {
					totalReadBytes += readBytes;
					destinationStram.Write(buffer, 0, readBytes);

					readBytes = sourceStream.Read(buffer, 0, buffer.Length);
				}

				sourceStream?.Close();
				destinationStram?.Close();

				//apply meta data to file as specified
				if ((syncMode & FileInfoLevel.LEVEL_LASTWRITETIME) == FileInfoLevel.LEVEL_LASTWRITETIME)
					destinationFile.LastWriteTime = sourceFile.LastWriteTime;
				if ((syncMode & FileInfoLevel.LEVEL_LASTACCESSTIME) == FileInfoLevel.LEVEL_LASTACCESSTIME)
					destinationFile.LastAccessTime = sourceFile.LastAccessTime;
				if ((syncMode & FileInfoLevel.LEVEL_CREATIONTIME) == FileInfoLevel.LEVEL_CREATIONTIME)
					destinationFile.CreationTime = sourceFile.CreationTime;
				if ((syncMode & FileInfoLevel.LEVEL_ATTRIBUTES) == FileInfoLevel.LEVEL_ATTRIBUTES)
					destinationFile.Attributes = sourceFile.Attributes;

				//save the file meta informations
				destinationFile.SetFileInfo();

			} catch {
				throw;
			} finally {
				sourceStream?.Close();
				destinationStram?.Close();
			}
		}

		#region Other staffs
		/// <summary>
		/// Checks if the path is a path of a file
		/// </summary>
		/// <param name="fullPath">The path of a file or directory</param>
		public static bool IsPathFile(string fullPath)
		{
			var attr = GetAttributes(fullPath);
			return !((attr & FileAttributes.Directory) == FileAttributes.Directory);
		}
		/// <summary>
		/// Checks if the path is a path of a directory
		/// </summary>
		/// <param name="fullPath">The path of a file or directory</param>
		public static bool IsPathDirectory(string fullPath)
		{
			return (GetAttributes(fullPath) & FileAttributes.Directory) == FileAttributes.Directory;
		}
		/// <summary>
		/// Gets combination of File Attributes of a File System Object
		/// </summary>
		/// <param name="fullPath"></param>
		/// <returns></returns>
		public static FileAttributes GetAttributes(string fullPath)
		{
			WIN32_FILE_ATTRIBUTE_DATA found = new WIN32_FILE_ATTRIBUTE_DATA();
			TryGetAttributeData(fullPath, out found, true);
			return (FileAttributes)found.fileAttributes;
		}
		/// <summary>
		/// Gets file attribute data of given file at the FileSystem the application is running on
		/// </summary>
		/// <param name="fileName">The full path of the file</param>
		/// <param name="foundData">The data reference found on operation</param>
		/// <returns></returns>
		public static bool TryGetAttributeData(string fileName, out WIN32_FILE_ATTRIBUTE_DATA foundData, bool throwOnError)
		{
			#region NULL Argument Check
			if (string.IsNullOrWhiteSpace(fileName))
				throw new ArgumentNullException(nameof(fileName));
			#endregion

			if (cyPath.IsNormalUNCPath(fileName))
				fileName = cyPath.ToUNCFileName(fileName);

			foundData = new WIN32_FILE_ATTRIBUTE_DATA();
			var result = Kernel32.GetFileAttributesEx("\\\\?\\" + fileName, GET_FILEEX_INFO_LEVELS.GetFileExInfoStandard, out foundData);
			if (!result && throwOnError)
				throw new Win32Exception();
			return result;
		}
		#endregion
	}
}
