using System;
using System.IO;
using System.Runtime.InteropServices;
using Win32API.Headers.Errhandlingapi;
using Win32API.Headers.Fileapi;
using Win32API.Headers.Winnt;
using Win32API.Modules;
using Microsoft.Win32.SafeHandles;
using SharedLib.Dispatcher;

namespace CyClone.Core
{
	/// <summary>
	/// cyHandleInfo class, contains elementary Windows API Handle information
	/// </summary>
	public class cyHandleInfo : IcyHandleInfo
	{
		private IMessageDispatcher dispatcher;
		private SafeFileHandle handle;
		private string fullName;
		private FileStream fileStream;
		private int systemPointer;
		private bool isClosed;
		private uint openAccess;

		internal cyHandleInfo ( string fullName, FileStream stream, uint openAccess, IMessageDispatcher dispatcher )
		{
			// Whitespace-only names are rejected as well as null and empty ones.
			if( String.IsNullOrWhiteSpace ( fullName ) ) {
				throw new ArgumentException ( "Full Name may not be null or empty", "FullName" );
			}

			if( stream == null ) {
				throw new ArgumentNullException ( "FileStream", "FileStream may not be null" );
			}

			if( dispatcher == null ) {
				throw new ArgumentNullException ( "Dispatcher", "Dispatcher may not be null" );
			}

			// SafeHandle is the stream's own handle, so closing the stream also closes it.
			this.SafeHandle = stream.SafeFileHandle;
			// ToInt32 throws OverflowException if the handle value does not fit in 32 bits, so
			// construction fails rather than truncating. The value is read once and is not cleared
			// by Close.
			this.SystemPointer = stream.SafeFileHandle.DangerousGetHandle ().ToInt32 ();
			this.FileStream = stream;
			this.FullName = fullName;
			this.Dispatcher = dispatcher;
			this.OpenAcess = openAccess;
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is closed.
		/// </summary>
		/// <value><c>true</c> if this instance is closed; otherwise, <c>false</c>.</value>
		public bool IsClosed {
			get { return isClosed; }
			protected set { isClosed = value; }
		}

		/// <summary>
		/// Gets the dispatcher.
		/// </summary>
		/// <value>The dispatcher.</value>
		public IMessageDispatcher Dispatcher {
			get { return dispatcher; }
			protected set { dispatcher = value; }
		}

		/// <summary>
		/// Gets the safe handle.
		/// </summary>
		/// <value>The safe handle.</value>
		public SafeFileHandle SafeHandle {
			get { return handle; }
			protected set { handle = value; }
		}

		/// <summary>
		/// Gets the full name of the handle
		/// </summary>
		/// <value>The full name of the file handle.</value>
		public string FullName {
			get { return fullName; }
			protected set { fullName = value; }
		}

		/// <summary>
		/// Gets the file stream.
		/// </summary>
		/// <value>The file stream.</value>
		public FileStream FileStream {
			get { return fileStream; }
			protected set { fileStream = value; }
		}

		/// <summary>
		/// Gets the system pointer.
		/// </summary>
		/// <value>The system pointer.</value>
		public int SystemPointer {
			get { return systemPointer; }
			protected set { systemPointer = value; }
		}

		/// <summary>
		/// Gets the open acess.
		/// </summary>
		/// <value>The open acess.</value>
		public uint OpenAcess {
			get { return openAccess; }
			protected set { openAccess = value; }
		}

		/// <summary>
		/// Closes the file stream.
		/// </summary>
		public void Close ()
		{
			try {
				// Guards against closing the stream twice.
				if (!IsClosed) {
					FileStream.Close ();
				}
			} catch {
				throw;
			} finally {
				// Set in finally so that a failed stream close still marks the instance closed;
				// the exception still reaches the caller, and later calls do nothing.
				this.IsClosed = true;
			}
		}
	}
}
