namespace CyClone.Core
{
	using System;
	using System.IO;
	using System.Threading;
	using SharedLib;
	using Win32API.Headers.Winbase.Enumerations;
	using CoreLib;

	/// <summary>
	/// class cyFileSync.
	/// </summary>
	public abstract class cyFileSyncBase : PropertyChangedNotificator, IcySync
	{
		/// <summary>
		/// The current file information.
		/// </summary>
		protected IcyFileSystemInfo currentFile;

		/// <summary>
		/// The read buffer size
		/// </summary>
		private int readBufferSize = 8192;

		/// <summary>
		/// The write buffer size
		/// </summary>
		private int writeBufferSize = 8192;

		/// <summary>
		/// The pre buffer size
		/// </summary>
		private int preBufferSize = 1048576;

		/// <summary>
		/// The retry count
		/// </summary>
		private int retryCount = 0;

		/// <summary>
		/// The retry wait
		/// </summary>
		private int retryWait = 5000;

		/// <summary>
		/// The current offset
		/// </summary>
		private long currentOffset;

		/// <summary>
		/// The total written
		/// </summary>
		private long totalWritten;

		/// <summary>
		/// The resume on file errors
		/// </summary>
		private bool resumeOnFileErrors = true;

		/// <summary>
		/// The delte incomplete
		/// </summary>
		private bool delteIncomplete = true;

		/// <summary>
		/// The use asynchronous
		/// </summary>
		private bool useAsync;

		public event EventHandler<FileChangedEventArgs> FileChanged;
		public event EventHandler<ExceptionEventArgs> Error;
		public event EventHandler<SyncProgressEventArgs> Progress;

		/// <summary>
		/// Gets or sets a value indicating whether to delete incomplete destination files in case of a error.
		/// </summary>
		/// <value><c>true</c> if [delete incomplete files on failure]; otherwise, <c>false</c>.</value>
		public bool DeleteIncompleteFiles {
			get { return delteIncomplete; }
			set {
				delteIncomplete = value;
				RaisePropertyChanged ( "DeleteIncompleteFiles" );
			}
		}

		///	 <summary>
		///	 Gets the current file being synced.
		///	 </summary>
		///	 <value>The current file.</value>
		public IcyFileSystemInfo CurrentFile {
			get { return currentFile; }
			protected set {
				IcyFileSystemInfo prev = currentFile;

				this.currentFile = value;
				this.RaisePropertyChanged ( "CurrentFile" );
				this.RaiseFileChanged ( value, prev );
			}
		}

		///	 <summary>
		///	 Gets or sets the size of the read buffer.
		///	 <exception cref="ArgumentException">ReadBufferSize cannot be smaller then 8192 bytes.</exception>
		///	 </summary>
		///	 <value>The size of the read buffer.</value>
		public int ReadBufferSize {
			get { return readBufferSize; }
			set {
				if( value < 8192 ) {
					throw new ArgumentException ( "ReadBufferSize cannot be smaller than 8192 bytes." );
				}

				this.readBufferSize = value;
				RaisePropertyChanged ( "ReadBufferSize" );
			}
		}

		///	 <summary>
		///	 Gets or sets the size of the write buffer.
		///	 <exception cref="ArgumentException">WriteBufferSize cannot be smaller then 8192 bytes.</exception>
		///	 </summary>
		///	 <value>The size of the write buffer.</value>
		public int WriteBufferSize {
			get { return writeBufferSize; }
			set {
				if( value < 8192 ) {
					throw new ArgumentException ( "WriteBufferSize cannot be smaller than 8192 bytes." );
				}

				this.writeBufferSize = value;
				RaisePropertyChanged ( "WriteBufferSize" );
			}
		}

		///	 <summary>
		///	 Gets the size of the pre buffer.
		///	 <exception cref="ArgumentException">PreBuffer cannot be smaller then 8192 bytes.</exception>
		///	 </summary>
		///	 <value>The size of the pre buffer.</value>
		public int PreBufferSize {
			get { return preBufferSize; }
			set {
				if( value < 8192 ) {
					throw new ArgumentException ( "PreBufferSize cannot be smaller than 8192 bytes." );
				}

				this.preBufferSize = value;
				RaisePropertyChanged ( "PreBufferSize" );
			}
		}

		/// <summary>
		/// Gets or sets the current offset.
		/// </summary>
		/// <value>The current offset.</value>
		public long CurrentOffset {
			get { return currentOffset; }
			protected set {
				currentOffset = value;
				RaisePropertyChanged ( "CurrentOffset" );
			}
		}

		/// <summary>
		/// Gets or sets the total written.
		/// </summary>
		/// <value>The total written.</value>
		public long TotalWritten {
			get { return totalWritten; }
			protected set {
				totalWritten = value;
				RaisePropertyChanged ( "TotalWritten" );
			}
		}

		/// <summary>
		///  Retries the count, in case of connection errors.
		///  <exception cref="ArgumentException">Retry Count cannot be smaller then 0.</exception>
		/// </summary>
		/// <value>The retry count.</value>
		public int RetryCount {
			get { return retryCount; }
			set {
				if( value < 0 ) {

					throw new ArgumentException ( "Retry count must me be greater or equal to zero", "RetryCount" );
				}
				this.retryCount = value;
				RaisePropertyChanged ( "RetryCount" );
			}
		}

		/// <summary>
		/// Gets or sets the retry wait in milliseconds.
		/// </summary>
		/// <value>The retry wait.</value>
		public int RetryWait {
			get { return retryWait; }
			set {
				this.retryWait = value;
				RaisePropertyChanged ( "RetryWait" );
			}
		}

		///	 <summary>
		///	 Continues to the next file or directory while syncing.
		///	 </summary>
		///	 <value><c>true</c> if [resume on errors]; otherwise, <c>false</c>.</value>
		public bool ResumeOnFileErrors {
			get { return resumeOnFileErrors; }
			set {
				resumeOnFileErrors = value;
				RaisePropertyChanged ( "ResumeOnFileErrors" );
			}
		}

		/// <summary>
		/// Gets or sets flag to use asynchronous read/write operations.
		/// </summary>
		/// <value><c>true</c> if [use asynchronous]; otherwise, <c>false</c>.</value>
		public bool UseAsync {
			get { return useAsync; }
			set {
				useAsync = value;
				RaisePropertyChanged ( "UseAsync" );
			}
		}

		/// <summary>
		/// Raises the file changed.
		/// </summary>
		/// <param name="currentFile">The current file.</param>
		/// <param name="previousFile">The previous file.</param>
		protected void RaiseFileChanged ( IcyFileSystemInfo currentFile, IcyFileSystemInfo previousFile )
		{
			if( FileChanged != null ) {
				FileChanged ( this, new FileChangedEventArgs ( currentFile, previousFile ) );
			}
		}

		/// <summary>
		/// Raises the progress event.
		/// </summary>
		/// <param name="args">The <see cref="SyncProgressEventArgs"/> instance containing the event data.</param>
		protected void RaiseProgressEvent ( SyncProgressEventArgs args )
		{
			if( args == null ) {
				throw new ArgumentNullException ( "args" );
			}

			if( Progress != null ) {
				Progress ( this, args );
			}

		}

		/// <summary>
		/// Raises the progress event.
		/// </summary>
		protected virtual void RaiseProgressEvent ()
		{
			SyncProgressEventArgs args = new SyncProgressEventArgs ();
			args.Current = CurrentFile;
			args.CurrentOffset = CurrentOffset;
			args.Progress = ( ( double )CurrentOffset / ( double )CurrentFile.Length ) * 100;

			RaiseProgressEvent ( args );
		}

		/// <summary>
		/// Raises the error event.
		/// </summary>
		/// <param name="ex">The <see cref="System.Exception"/> instance containing the event data.</param>
		protected void RaiseErrorEvent ( Exception ex )
		{
			if( ex == null ) {
				throw new ArgumentNullException ( "ex" );
			}

			if( Error != null ) {
				Error ( this, new ExceptionEventArgs ( ex ) );
			}
		}

		/// <summary>
		/// Raises the or throw error event.
		/// </summary>
		/// <param name="ex">The <see cref="Exception"/> instance containing the event data.</param>
		protected void RaiseOrThrowErrorEvent ( Exception ex )
		{
			if( ResumeOnFileErrors ) {
				this.RaiseErrorEvent ( ex );
			} else {
				throw ex;
			}
		}

		/// <summary>
		/// Adds the amount to the total written bytes.
		/// </summary>
		/// <param name="amount">The amount.</param>
		protected void AddWritten ( long amount )
		{
			TotalWritten = System.Threading.Interlocked.Add ( ref this.totalWritten, amount );
		}

		/// <summary>
		/// Removes the amount from the total written bytes.
		/// </summary>
		/// <param name="amount">The amount.</param>
		protected void RemoveWritten ( long amount )
		{
			TotalWritten = System.Threading.Interlocked.Add ( ref this.totalWritten, amount * -1 );
		}

		/// <summary>
		/// Throws a file synchronize exception.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="operation">The operation.</param>
		/// <param name="source">The source.</param>
		/// <param name="destination">The destination.</param>
		/// <param name="inner">The inner.</param>
		/// <exception cref="FileSyncException">Returns a file synchronize exception.</exception>
		protected void ThrowFileSyncException ( string message, FileSyncOperation operation, IcyFileInfo source, IcyFileInfo destination, Exception inner )
		{
			throw new FileSyncException ( message, operation, source, destination, inner );
		}

		/// <summary>
		/// Safes the close streams.
		/// </summary>
		/// <param name="sourceStream">The source stream.</param>
		/// <param name="destinationStream">The destination stream.</param>
		protected virtual void SafeCloseStreams ( Stream sourceStream, Stream destinationStream )
		{
			try {
				if( sourceStream != null ) {
					sourceStream.Close ();
				}
			} catch( Exception ex ) {
				this.RaiseErrorEvent ( new Exception ( "Source file stream could not be closed.", ex ) );
			}

			try {
				if( destinationStream != null ) {
					destinationStream.Close ();
				}
			} catch( Exception ex ) {
				this.RaiseErrorEvent ( new Exception ( "Destination file stream could not be closed.", ex ) );
			}
		}

		/// <summary>
		/// Synchronizes the content of the streams.
		/// </summary>
		/// <param name="sourceStream">The source stream.</param>
		/// <param name="destinationStream">The destination stream.</param>
		/// <param name="cToken">The cancelation token.</param>
		protected virtual void SyncStreams ( Stream sourceStream, Stream destinationStream, CancellationToken cToken )
		{
			if( sourceStream == null ) {
				throw new ArgumentNullException ( "sourceStream" );
			}

			if( destinationStream == null ) {
				throw new ArgumentNullException ( "destinationStream" );
			}

			cToken.ThrowIfCancellationRequested ();

			int read = 0;
			long totalRead = 0;
			int preSize = this.PreBufferSize;

			byte[] buffer = new byte[ preSize ];
			try {
				while( ( read = sourceStream.Read ( buffer, 0, preSize ) ) > 0 ) {
					totalRead = totalRead + read;
					CurrentOffset = totalRead;
					cToken.ThrowIfCancellationRequested ();

					destinationStream.Write ( buffer, 0, read );

					this.AddWritten ( read );
					this.RaiseProgressEvent ();
				}
			} catch {
				this.RemoveWritten ( totalRead );
				throw;
			}
			CurrentOffset = 0;
		}

		/// <summary>
		/// Called when synchronize fails with incomplete destination files.
		/// </summary>
		/// <param name="sourceEntry">The source entry.</param>
		/// <param name="destinationEntry">The destination entry.</param>
		/// <exception cref="ArgumentNullException">SourceEntry
		/// or
		/// DestinationEntry</exception>
		protected virtual void OnDeleteIncomplete ( IcyFileInfo sourceEntry, IcyFileSystemInfo destinationEntry )
		{
			if( sourceEntry == null ) {
				throw new ArgumentNullException ( "sourceEntry" );
			}

			if( destinationEntry == null ) {
				throw new ArgumentNullException ( "destinationEntry" );
			}

			if( this.DeleteIncompleteFiles ) {
				try {
					destinationEntry.GetFileInfo ();
					if( destinationEntry.Exists ) {
						destinationEntry.Delete ();
					}
				} catch( Exception ex ) {
					this.RaiseErrorEvent ( new FileSyncException ( "Could not delete incomplete file",
																  FileSyncOperation.IncompleteDelete,
																  sourceEntry,
																  destinationEntry,
																  ex ) );
				}
			}
		}
	}
}
