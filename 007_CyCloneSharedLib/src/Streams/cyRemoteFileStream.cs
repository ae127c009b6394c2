using CyClone.Core;
using SharedLib.Commands;
using SharedLib.Dispatcher;
using System;
using System.IO;

namespace CyClone.Streams
{
	public class cyRemoteFileStream : Stream, IcyRemoteFileStream
	{
		#region Private Fields

		private IMessageDispatcher dispatcher;
		private int streamHandle;
		private ISyncOperation writeOperation;
		private ISyncOperation readOperation;
		private ISyncOperation baseOperation;
		private ISyncOperation hashOperation;
		private FileAccess access;
		private FileOptions options;
		private bool isDisposed;

		#endregion

		#region Constructors		
		
		private cyRemoteFileStream(IMessageDispatcher dispatcher, FileAccess access, FileOptions options)
			:base()
		{
			DispatcherExtensions.ThrowDispatcherNull(dispatcher);
			this.Dispatcher = dispatcher;
			this.Access = access;
			this.Options = options;
		}

		public cyRemoteFileStream(string fileName, FileMode Mode, FileAccess Access, FileShare Share, int BufferSize, FileOptions Options, IMessageDispatcher Dispatcher)
			:this(Dispatcher, Access, Options)
		{
			this.StreamHandle = cyFile.Open(fileName, Mode, Access, Share, BufferSize, Options, dispatcher);
		}

		public cyRemoteFileStream(int handle, FileAccess access,  FileOptions options, IMessageDispatcher dispatcher)
			: this(dispatcher, access, options)	
		{
			DispatcherExtensions.ThrowDispatcherNull(dispatcher);
			this.Dispatcher = dispatcher;
			this.StreamHandle = handle;
		}
		#endregion

		#region Internal Properties

		public IMessageDispatcher Dispatcher
		{
			get { return dispatcher; }
			protected set { dispatcher = value; }
		}

		public FileAccess Access
		{
			get { return access; }
			protected set { access = value; }
		}

		public FileOptions Options
		{
			get { return options; }
			protected set { options = value; }
		}

		public int StreamHandle
		{
			get { return streamHandle; }
			protected set { streamHandle = value; }
		}

		#endregion

		#region Private Properties

		private ISyncOperation WriteOperation
		{
			get
			{
				if (writeOperation == null)
				{
					writeOperation = Dispatcher.CreateSyncOperation
						(
							CommandType.FileOperation,
							FileOperations.Write,
							StreamHandle);

					if (!writeOperation.IsStarted)
					{
						writeOperation.Start();
						writeOperation.WaitUpdateEx();
					}
				}
				return writeOperation;
			}
			set { writeOperation = value; }
		}

		private ISyncOperation ReadOperation
		{
			get
			{
				if (readOperation == null)
				{
					readOperation = Dispatcher.CreateSyncOperation
						(
							CommandType.FileOperation,
							FileOperations.Read,
							StreamHandle);
					if (!readOperation.IsStarted)
					{
						readOperation.Start();
						readOperation.WaitUpdateEx();
					}
				}

				return readOperation;
			}
			set { readOperation = value; }
		}

		private ISyncOperation BaseOperation
		{
			get
			{
				if (baseOperation == null)
				{
					baseOperation = Dispatcher.CreateSyncOperation
						(
							CommandType.FileOperation,
							FileOperations.BaseStreamOperations,
							StreamHandle);
					if (!baseOperation.IsStarted)
					{
						baseOperation.Start();
						baseOperation.WaitUpdateEx();
					}
				}

				return baseOperation;
			}
			set { baseOperation = value; }
		}

		private ISyncOperation HashOperation
		{
			get
			{
				if (hashOperation == null)
				{
					hashOperation = Dispatcher.CreateSyncOperation
						(
							CommandType.FileOperation,
							FileOperations.MD5HashGet,
							StreamHandle);
					if (!hashOperation.IsStarted)
					{
						hashOperation.Start();
						hashOperation.WaitUpdateEx();
					}
				}

				return hashOperation;
			}
			set { hashOperation = value; }
		}
	
		#endregion

		#region Private Methods

		private void OnWrite(byte[] buffer, int offset, int count)
		{
			if (buffer == null)
			{
				throw new ArgumentNullException("buffer");
			}

			if (offset < 0)
			{
				throw new ArgumentOutOfRangeException("offset");
			}

			if (count < 0)
			{
				throw new ArgumentOutOfRangeException("count");
			}

			if ((buffer.Length < offset + count))
			{
				throw new ArgumentException("offset", "count");
			}

			var rbuffer = ExtractBuffer(buffer, offset, count);

			if (Options.HasFlag(FileOptions.Asynchronous))
			{
				WriteOperation.SendUpdate(rbuffer);
				WriteOperation.WaitUpdateEx();
			}
			else
			{

				WriteOperation.SendUpdate(new object[] { rbuffer, 0, count });
				WriteOperation.WaitUpdateEx();
			}
		}

		private int OnRead(byte[] buffer, int offset, int count)
		{
			if (buffer == null)
			{
				throw new ArgumentNullException("buffer");
			}

			if (offset < 0)
			{
				throw new ArgumentOutOfRangeException("offset");
			}

			if (count < 0)
			{
				throw new ArgumentOutOfRangeException("count");
			}

			int requested = offset + count;

			if ((buffer.Length < requested))
			{
				throw new ArgumentException("offset", "count");
			}

			ReadOperation.SendUpdate(count);			
			ReadOperation.WaitUpdateEx();
			

			int readCount = (int)((object[])ReadOperation.Data)[0];
			byte[] array = (byte[])((object[])ReadOperation.Data)[1];

			if (readCount > 0)
			{
				int copyCount = (readCount >= count) ? count : readCount;

				if (array == null)
				{
					return 0;
				}

				if (copyCount > array.Length)
				{
					copyCount = array.Length;
				}

				Buffer.BlockCopy(array, 0, buffer, offset, copyCount);

				return copyCount;
			}

			return readCount;
		}

		private long OnSeek(long position, SeekOrigin origin)
		{
			BaseOperation.SendUpdate
				(StreamOperationTypes.Seek, position, origin);
			BaseOperation.WaitUpdateEx();

			return (long)((object[])BaseOperation.Data)[0];
		}

		private void OnSetLength(long value)
		{
			lock (BaseOperation)
			{
				BaseOperation.SendUpdate(StreamOperationTypes.SetLength, value);
				BaseOperation.WaitUpdateEx();
			}			
		}

		private long OnGetLength()
		{
			BaseOperation.SendUpdate(StreamOperationTypes.GetLength);
			BaseOperation.WaitUpdateEx();

			return (long)((object[])BaseOperation.Data)[0];
		}

		private long OnGetPosition()
		{
			BaseOperation.SendUpdate(StreamOperationTypes.GetPosition);
			BaseOperation.WaitUpdateEx();

			return (long)((object[])BaseOperation.Data)[0];
		}
		#endregion

		#region Public Methods
		public string GetMD5Hash(long offset, int length)
		{
			if (!HashOperation.IsStarted)
			{
				HashOperation.Start();
				HashOperation.WaitUpdateEx();
			}

			HashOperation.SendUpdate(offset, length);
			HashOperation.WaitUpdateEx();

			return (string)((object[])HashOperation.Data)[0];
		}

		public string GetMD5Hash()
		{
			if (!HashOperation.IsStarted)
			{
				HashOperation.Start();
				HashOperation.WaitUpdateEx();
			}

			HashOperation.SendUpdate(0L, 0, true);
			HashOperation.WaitUpdateEx();

			return (string)((object[])HashOperation.Data)[0];
		}

		public void Flush(bool flushToDisk)
		{
			lock (BaseOperation)
			{
				BaseOperation.SendUpdate(StreamOperationTypes.Flush, flushToDisk);
				BaseOperation.WaitUpdateEx();
			}
		}

		#endregion

		#region Public Overrides

		public override long Position
		{
			get
			{
				return this.OnGetPosition();
			}
			set
			{
				this.OnSeek(value, SeekOrigin.Begin);
			}
		}

		public override bool CanTimeout
		{
			get { return true; }
		}

		public override bool CanSeek
		{
			get { return true; }
		}

		public override bool CanRead
		{
			get { return Access.HasFlag(FileAccess.Read); }
		}

		public override bool CanWrite
		{
			get { return Access.HasFlag(FileAccess.Write); }
		}

		public override void Flush()
		{
			this.Flush(false);
		}
		

		public override long Length
		{
			get { return OnGetLength(); }
		}

		public override int WriteTimeout
		{
			get
			{
				return WriteOperation.Timeout;
			}
			set
			{
				WriteOperation.Timeout = value;
			}
		}

		public override int ReadTimeout
		{
			get
			{
				return ReadOperation.Timeout;
			}
			set
			{				
				ReadOperation.Timeout = value;
			}
		}		

		public override void Write(byte[] buffer, int offset, int count)
		{
			OnWrite(buffer, offset, count);
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			return OnSeek(offset, origin);
		}

		public override void SetLength(long value)
		{
			OnSetLength(value);
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			return OnRead(buffer, offset, count);
		}
		#endregion

		#region Overrides

		protected override void Dispose(bool disposing)
		{
			if (disposing & !isDisposed)
			{
				try
				{
					BaseOperation.Release();
					WriteOperation.Release();
					ReadOperation.Release();
					HashOperation.Release();

					cyFile.Close(StreamHandle, Dispatcher);
				}
				catch
				{
					throw;
				}
				finally
				{
					isDisposed = true;
				}
			}
			
			base.Dispose(disposing);
		}
		#endregion

		#region Static Methods

		public static byte[] ExtractBuffer(byte[] buffer, int offset, int count)
		{

			int srcLen = buffer.Length;

			if (offset == 0 && count == srcLen)
			{
				return buffer;
			}

			if (srcLen < offset | (srcLen - offset) < count)
			{
				throw new ArgumentException("Buffer does not contain data of specified amount.", "Count");

			}

			var rbuffer = new byte[count];

			Buffer.BlockCopy(buffer, offset, rbuffer, 0, count);

			return rbuffer;
		}
		#endregion
	}
}
