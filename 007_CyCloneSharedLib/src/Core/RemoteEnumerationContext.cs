namespace CyClone.Core
{
	using System;
	using System.IO;
	using SharedLib;
	using SharedLib.Dispatcher;
	using SharedLib.Commands;
	using Win32API.Headers.Winbase.Structures;

	/// <summary>
	/// Represents a remote enumeration context.
	/// </summary>
	public class RemoteEnumerationContext : LocalEnumerationContext
	{
		ISyncOperation operation;

		/// <summary>
		/// Initializes a new instance of the <see cref="RemoteEnumerationContext"/> class.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		/// <param name="dispatcher">The dispatcher.</param>
		public RemoteEnumerationContext ( string fileName, IMessageDispatcher dispatcher ) : base ( fileName )
		{
			if ( dispatcher == null ) {
				throw new ArgumentException ( "Dispatcher instance may not be null" );
			}

			this.Dispatcher = dispatcher;
		}

		/// <summary>
		/// Gets the dispatcher.
		/// </summary>
		/// <value>The dispatcher.</value>
		public IMessageDispatcher Dispatcher { get; protected set; }

		/// <summary>
		/// Gets or sets the operation.
		/// </summary>
		/// <value>The operation.</value>
		protected ISyncOperation Operation {
			get
			{
				if( operation == null ) {
					operation = this.Dispatcher.CreateSyncOperation ( CommandType.FileOperation, FileOperations.GetFileDataList, FileName );
					operation.StartEx ();
				}
				return operation;
			}
			set { operation = value; }
		}

		/// <summary>
		/// Closes the context if open.
		/// </summary>
		public override void Close ()
		{
			if( this.IsOpen ) {
				Operation.SendUpdate ( ContextEnumerationTypes.CloseHandle );
				Operation.WaitUpdateEx ();
				if( ( ( object[] )Operation.Data ).Length == 1 ) {
					this.SearchHandle = IntPtr.Zero;
					Operation.Release ();
					Operation = null;
				}
			}
		}

		internal override bool FindFirst ( ref WIN32_FIND_DATA findData )
		{
			Operation.SendUpdate ( ContextEnumerationTypes.FindFirst );
			Operation.WaitUpdateEx ();
			if( ( ( object[] )Operation.Data )[ 1 ] != null ) {
				findData = ( WIN32_FIND_DATA )( ( object[] )Operation.Data )[ 1 ];
				base.SearchHandle = new IntPtr( 1 );

				return true;
			}
			return false;
		}

		internal override bool FindNext ( ref WIN32_FIND_DATA findData )
		{
			Operation.SendUpdate ( ContextEnumerationTypes.FindNext );
			Operation.WaitUpdateEx ();
			if( ( ( object[] )Operation.Data )[ 1 ] != null ) {
				findData = ( WIN32_FIND_DATA )( ( object[] )Operation.Data )[ 1 ];

				return true;
			}
			return false;
		}

		/// <summary>
		/// Creates the file or directory info using the fileName and data information
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		/// <param name="data">The data.</param>
		/// <returns>
		///	IcyFileSystem class
		/// </returns>
		protected override IcyFileSystemInfo CreateInfo ( string fileName, WIN32_FIND_DATA data )
		{
			if( ( data.dwFileAttributes & ( uint )FileAttributes.Directory ) == ( uint )FileAttributes.Directory ) {
				return new cyRemoteDirectoryInfo ( data.ToAttributeData (), fileName, Dispatcher );
			} else {
				return new cyRemoteFileInfo ( data.ToAttributeData (), fileName, Dispatcher );
			}
		}
	}
}
