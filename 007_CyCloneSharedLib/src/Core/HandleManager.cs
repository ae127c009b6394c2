/*
 * Tracks open file streams per client connection and hands them out by an integer handle. Open
 * checks the request against the share list, opens the file and registers the handle under its
 * SystemPointer. Later calls find the handle by that number and only the same dispatcher may use
 * it. Each dispatcher is subscribed once to connection changes, and a disconnect closes every
 * handle it still holds. The same class also keeps a set of locked path prefixes and offers
 * helpers for folder size and system-folder checks.
 */
using CoreLib.Threading;
using CyClone.Security;
using SharedLib.Dispatcher;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.AccessControl;

namespace CyClone.Core
{
	public static class HandleManager
	{
		/// <summary>
		/// Guards the handle table and the dispatcher set. The locked-path set is guarded
		/// separately by locking on the set itself.
		/// </summary>
		static object opLock = new object();

		private static cySharesList sharesList;

		/// <summary>
		/// Maps each handle's SystemPointer to its info. The key is the number that clients send
		/// back in later calls.
		/// </summary>
		private static Dictionary<int, IcyHandleInfo> handlesList;
		private static Dictionary<string, cyStructure> structuresList;
		/// <summary>
		/// Holds the dispatchers already subscribed to ConnectionStateChanged, which keeps each one
		/// from being subscribed twice.
		/// </summary>
		private static HashSet<IMessageDispatcher> dispatchers;
		private static HashSet<string> lockedPaths;

		private static Dictionary<int, IcyHandleInfo> Handles
		{
			get
			{
				if (handlesList == null)
				{
					handlesList = new Dictionary<int, IcyHandleInfo>();
				}

				return handlesList;
			}
		}

		private static Dictionary<string, cyStructure> Structures
		{
			get
			{
				if (structuresList == null)
				{
					structuresList = new Dictionary<string, cyStructure>();
				}

				return structuresList;
			}
		}

		private static HashSet<string> LockedPaths
		{
			get
			{
				if (lockedPaths == null)
				{
					lockedPaths = new HashSet<string>();
				}

				return lockedPaths;
			}
		}

		private static HashSet<IMessageDispatcher> Dispatchers
		{
			get
			{
				if (dispatchers == null)
				{
					dispatchers = new HashSet<IMessageDispatcher>();
				}

				return dispatchers;
			}
		}

		/// <summary>
		/// Created empty on first read. The setter rejects null, so readers never have to check for
		/// it.
		/// </summary>
		public static cySharesList SharesList
		{
			get
			{
				if (sharesList == null)
				{
					sharesList = new cySharesList();
				}

				return sharesList;
			}

			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("SharList", "Share list may not be null");
				}

				sharesList = value;
			}
		}


		public static IcyHandleInfo Open(string fileName,
											FileMode Mode,
											FileAccess Access,
											FileShare Share,
											int BufferSize,
											FileOptions Options,
											IMessageDispatcher dispatcher)
		{
			if (dispatcher == null)
			{
				throw new ArgumentNullException("Dispatcher", "Dispatcher may not be null");
			}

			// Access is checked before the lock is taken and before anything is opened, so a
			// refused request leaves no stream or registration behind.
			SharesList.VerifyAccess(fileName, Access, dispatcher, Mode);

			lock (opLock)
			{ 
				// The dispatcher stays in the set after a disconnect, so a later Open from it does
				// not attach a second handler.
				if (Dispatchers.Contains(dispatcher) == false)
				{
					Dispatchers.Add(dispatcher);
					dispatcher.ConnectionStateChanged += OnDispatcherConnectionStateChanged;
				}
			}

			FileStream fileStream = cyFile.Open(fileName, Mode, Access, Share, BufferSize, Options);

			cyHandleInfo handleInfo = new cyHandleInfo(fileName, fileStream, (uint)Access, dispatcher);

			// Registration happens after the stream is open. Dictionary.Add throws if the same
			// SystemPointer is already registered.
			Add(handleInfo);

			return handleInfo;
		}

		/// <summary>
		/// Gives back an existing handle only to the dispatcher that opened it. Another dispatcher
		/// gets UnauthorizedAccessException, and an unknown handle number gets
		/// FileNotFoundException.
		/// </summary>
		public static IcyHandleInfo Open(int handle, IMessageDispatcher dispatcher)
		{
			if (dispatcher == null)
			{
				throw new ArgumentNullException("Dispatcher", "Dispatcher may not be null");
			}

			lock (opLock)
			{
				if (Handles.ContainsKey(handle))
				{
					IcyHandleInfo handleInfo = Handles[handle];

					if (handleInfo.Dispatcher != dispatcher)
					{
						Exception winEx = new Win32Exception(Win32Exceptions.ERROR_ACCESS_DENIED);

						throw new UnauthorizedAccessException("Acces denied", winEx);
					}

					return handleInfo;
				}

				Exception win32Ex = new Win32Exception(Win32Exceptions.ERROR_FILE_NOT_FOUND);

				throw new FileNotFoundException("File handle not found.", win32Ex);
			}
		}

		/// <summary>
		/// Closes by the handle's SystemPointer, so it has the same ownership and not-found checks
		/// as the integer overload.
		/// </summary>
		public static void Close(IcyHandleInfo handleInfo, IMessageDispatcher dispatcher)
		{
			if (dispatcher == null)
			{
				ThrowDispatcherNull();
			}
			else if (handleInfo == null)
			{
				ThrowHandleInfoNull();
			}
			else
			{
				lock (opLock)
				{
					Close(handleInfo.SystemPointer, dispatcher);
				}
			}
		}

		public static void Close(IMessageDispatcher dispatcher)
		{
			if (dispatcher == null)
			{
				ThrowDispatcherNull();
			}

			lock (opLock)
			{
				// The matching handles are copied with ToArray first, because each Close removes
				// its entry from Handles while the loop runs.
				foreach (IcyHandleInfo handleInfo in Handles.Values.Where(handle => handle.Dispatcher == dispatcher && !handle.IsClosed).ToArray())
				{
					try
					{
						Close(handleInfo, dispatcher);
					}
					catch (Exception ex)
					{
						// A failure is only traced, so one bad handle does not keep the
						// dispatcher's other handles open.
						Trace.WriteLine(string.Format("Could not close file {0}", ex));
					}
				}
			}
		}

		public static void Close(int handle, IMessageDispatcher dispatcher)
		{
			if (dispatcher == null)
			{
				ThrowDispatcherNull();
			}

			lock (opLock)
			{
				if (Handles.ContainsKey(handle))
				{
					IcyHandleInfo handleInfo = Handles[handle];
					if (handleInfo.Dispatcher == dispatcher)
					{
						// The stream is closed before the entry is removed, so a failing Close
						// leaves the handle still registered.
						handleInfo.Close();
						Remove(handleInfo);
					}
					else
					{
						Exception ex = new Win32Exception(Win32Exceptions.ERROR_ACCESS_DENIED);

						throw new UnauthorizedAccessException("Access Denied", ex);
					}
				}
				else
				{
					Exception ex = new Win32Exception(Win32Exceptions.ERROR_FILE_NOT_FOUND);
					
					throw new FileNotFoundException("File handle not found.", ex);

				}
			}
		}

		private static void Add(IcyHandleInfo handleInfo)
		{
			if (handleInfo == null)
			{
				ThrowHandleInfoNull();
			}

			// add handle
			lock (opLock)
			{
				Handles.Add(handleInfo.SystemPointer, handleInfo);
			}
		}

		private static void Remove(IcyHandleInfo handleInfo)
		{
			if (handleInfo == null)
			{
				ThrowHandleInfoNull();
			}

			// remove handle
			lock (opLock)
			{
				if (Handles.ContainsKey(handleInfo.SystemPointer))
				{
					Handles.Remove(handleInfo.SystemPointer);
				}
			}
		}
	
		private static void ThrowDispatcherNull()
		{
			throw new ArgumentNullException("Dispatcher", "Dispatcher may not be null");
		}

		private static void ThrowHandleInfoNull()
		{
			throw new ArgumentNullException("HandleInfo", "HandleInfo may not be null");
		}

		/// <summary>
		/// Builds a structure holding only simple and size data, with no abort handle and no
		/// hashing, and returns its TotalSize.
		/// </summary>
		public static UInt64 GetFolderSize(string path, bool recursive = true)
		{
			cyStructure structure = GetStructure(path, recursive, 
				FileInfoLevel.hid_Simple | FileInfoLevel.fid_Size, null, 65536, HashType.None);

			return (UInt64)structure.TotalSize;
		}
		
		public static cyStructure GetStructure(string path, bool recursive = true,
			FileInfoLevel infoLevel = FileInfoLevel.fid_Default, IAbortHandle abortHandle = null, 
			int hashSize = 65536, HashType hashType = HashType.None)
		{
			cyStructure container = new cyStructure(path)
			{
				HashType = hashType,
				HashSize = hashSize
			};

			// The container fills itself by walking the directory. Recursion and info level are
			// passed through, and abortHandle may be null.
			container.Get(new cyDirectoryInfo(path, true), recursive, infoLevel, abortHandle);

			return container;
		}

		public static bool IsPathLocked(string path)
		{
			if (string.IsNullOrWhiteSpace(path))
			{
				throw new ArgumentNullException("Path", "Path may not be null.");
			}

			if (Path.IsPathRooted(path) == false)
			{
				throw new ArgumentException("Only absolute paths allowed.");
			}

			lock (LockedPaths)
			{
				foreach (string p in LockedPaths)
				{
					if (path.StartsWith(p))
					{
						return true;
					}
				}

				return false;
			}
		}

		/// <summary>
		/// IsPathLocked takes the same lock again, which works because Monitor locks are
		/// re-entrant. The duplicate check and the Add therefore happen as one step.
		/// </summary>
		public static void LockPath(string path)
		{
			lock (LockedPaths)
			{
				// This also refuses any path that lies under an already-locked entry.
				if (IsPathLocked(path))
				{
					throw new ArgumentException("Specified path is already locked.");
				}

				LockedPaths.Add(path);
			}
		}

		public static void UnlockPath(string path)
		{
			lock (LockedPaths)
			{
				if (IsPathLocked(path) == false)
				{
					throw new ArgumentException("Specified path is not locked.");
				}

				LockedPaths.Remove(path);
			}
		}

		/// <summary>
		/// Returns true when the path begins with the Windows, System, SystemX86 or ApplicationData
		/// folder of the current machine and user. The comparison is a plain prefix match.
		/// </summary>
		public static bool IsSystemPath(string path)
		{
			if (string.IsNullOrWhiteSpace(path))
			{
				throw new ArgumentNullException("Path", "Path may not be null.");
			}

			// Test for Windows path
			if (path.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.Windows)))
			{
				return true;
			}

			// Test for system path
			if (path.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.System)))
			{
				return true;
			}

			// Test for system x86 path
			if (path.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.SystemX86)))
			{
				return true;
			}

			// Test for application data path
			if (path.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)))
			{
				return true;
			}

			// it's not a system path
			return false;
		}

		/// <summary>
		/// Only a disconnect acts: it closes every open handle of that dispatcher.
		/// </summary>
		private static void OnDispatcherConnectionStateChanged(IMessageDispatcher sender, bool connected)
		{
			if (connected == false)
			{
				Close(sender);
			}
		}
	}
}
