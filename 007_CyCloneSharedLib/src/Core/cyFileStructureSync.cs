using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CoreLib;

namespace CyClone.Core
{
	///	 <summary>
	///	 Class cyFileStructureSync.
	///	 </summary>
	public class cyFileStructureSync : cyFileSyncBase
	{
		/// <summary>
		/// The total
		/// </summary>
		private long total;

		/// <summary>
		/// The source structure
		/// </summary>
		private cyStructure sourceStructure;

		/// <summary>
		/// The total entries
		/// </summary>
		private int totalEntries;

		/// <summary>
		/// The entries left
		/// </summary>
		private int entriesLeft;

		/// <summary>
		/// Initializes a new instance of the <see cref="cyFileStructureSync"/> class.
		/// </summary>
		/// <param name="source">The source.</param>
		public cyFileStructureSync ( cyStructure source )
		{
			if( source == null ) {
				throw new ArgumentNullException ( "source" );
			}
			SourceStructure = source;

			TotalEntries = source.TotalEntries;
			EntriesLeft = source.TotalEntries;
			Total = source.TotalSize;
		}

		/// <summary>
		/// Gets or sets the total.
		/// </summary>
		/// <value>The total.</value>
		public long Total {
			get { return total; }
			protected set {
				total = value;
				RaisePropertyChanged ( "Total" );
			}
		}

		/// <summary>
		/// Gets or sets the total entries.
		/// </summary>
		/// <value>The total entries.</value>
		public int TotalEntries {
			get { return totalEntries; }
			protected set {
				totalEntries = value;
				RaisePropertyChanged ( "TotalEntries" );
			}
		}

		/// <summary>
		/// Gets or sets the entries left.
		/// </summary>
		/// <value>The entries left.</value>
		public int EntriesLeft {
			get { return entriesLeft; }
			set {
				entriesLeft = value;
				RaisePropertyChanged ( "EntriesLeft" );
			}
		}

		///	 <summary>
		///	 Gets or sets the source structure.
		///	 </summary>
		///	 <value>The source structure.</value>
		public cyStructure SourceStructure {
			get { return sourceStructure; }
			protected set {
				sourceStructure = value;
				RaisePropertyChanged ( "SourceStructure" );
			}
		}

		///	 <summary>
		///	 Synchronizes asynchronous using passed in target directory and the SourceStructure.
		///	 </summary>
		///	 <param name="destination">The destination.</param>
		///	 <param name="substractSource">if set to <c>true</c> removes synchronized entries from the source.</param>
		///	 <param name="cToken">The cancelation token.</param>
		///	 <returns>Task.</returns>
		public Task SyncAsync ( IcyDirectoryInfo destination, bool substractSource, CancellationToken cToken )
		{
			return Task.Factory.StartNew ( () =>
			{
				Sync ( destination, substractSource, cToken );
			} );
		}

		/// <summary>
		/// Synchronizes using passed in target directory and the SourceStructure.
		/// </summary>
		/// <param name="destination">The destination.</param>
		/// <param name="substractSource">if set to <c>true</c> substract source.</param>
		/// <param name="cToken">The cancelation token.</param>
		/// <exception cref="ArgumentNullException">Destination</exception>
		public void Sync( IcyDirectoryInfo destination, bool substractSource, CancellationToken cToken )
		{
			if( destination == null ) {
				throw new ArgumentNullException ( "Destination", "Destination may not be null" );
			}

			cyStructure sourceStructure = SourceStructure;

			try {
				if( !destination.Exists ) {
					destination.Create ();
				}

				foreach( var dir in sourceStructure.GetDirectories() ) {
					cToken.ThrowIfCancellationRequested ();
					try {
						CurrentFile = dir;

						//Create destination directory
						var destDir = destination.GetChildDirectoryInfo ( dir.RelativePath );
						if( !destDir.Exists ) {
							destDir.Create ();
						}

						//Update attributes
						cyFile.CopyAttributes ( dir, destDir );
						SubstractLeft ();
						RaiseProgressEvent ();

						if( substractSource ) {
							sourceStructure.Remove ( dir );
						}
					} catch( Exception ex ) {
						RaiseOrThrowErrorEvent ( ex );
					}
				}

				foreach( IcyFileInfo file in sourceStructure.GetFiles().OrderBy ( x => x.Length ) ) {
					try {
						cToken.ThrowIfCancellationRequested ();
						if( !file.Exists ) {
							throw new FileNotFoundException ( file.FullName );
						}

						CurrentFile = file;
						var destFile = destination.GetChildFileInfo ( file.RelativePath );

						long[] offsets = null;
						int blockSize = sourceStructure.HashSize;

						int id = file.Id;
						if( sourceStructure.IsHashTablePresent ( id ) ) {
							offsets = sourceStructure.HashTable[ id ].Keys.ToArray ();
						}

						for( int retry = this.RetryCount; retry >= 0; retry-- ) {
							try {
								SyncFile ( file, destFile, offsets, blockSize, cToken );
								break;
							} catch( OperationCanceledException ) {
								OnDeleteIncomplete ( file, destFile );
								throw;
							} catch( Exception ex ) {
								if( retry > 0 ) {
									RaiseErrorEvent ( ex );

									if( cToken.WaitHandle.WaitOne ( RetryWait ) ) {

										OnDeleteIncomplete ( file, destFile );
										cToken.ThrowIfCancellationRequested ();
									}
									continue;
								} else {
									OnDeleteIncomplete ( file, destFile );
									throw;
								}
							}
						}

						if( substractSource ) {
							sourceStructure.Remove ( file );
						}

						SubstractLeft ();
					} catch( OperationCanceledException ex ) {
						RaiseOrThrowErrorEvent ( ex );
						break;
					} catch( Exception ex ) {
						RaiseOrThrowErrorEvent ( ex );
					}

				} //End File Loop
			} catch( Exception ex ) {
				RaiseOrThrowErrorEvent ( ex );
			}
		} //End Void

		/// <summary>
		/// Synchronizes the file.
		/// </summary>
		/// <param name="sourceFile">The source file.</param>
		/// <param name="destinationFile">The destination file.</param>
		/// <param name="offsets">The offsets.</param>
		/// <param name="blockSize">Size of the block.</param>
		/// <param name="cToken">The cancelation token.</param>
		/// <exception cref="FileSyncException">
		/// </exception>
		protected virtual void SyncFile ( IcyFileInfo sourceFile, IcyFileInfo destinationFile, long[] offsets, int blockSize, CancellationToken cToken )
		{
			Stream sourceStream = null;
			Stream destinationStream = null;

			try {
				//Readonly Attribute
				try {
					if( destinationFile.IsReadOnly ) {
						destinationFile.Attributes = destinationFile.Attributes & ~System.IO.FileAttributes.ReadOnly;
						destinationFile.SetAtributes ();
					}
				} catch( Exception ex ) {
					this.ThrowFileSyncException ( "Destination file readonly attribute could not be cleared",
												  FileSyncOperation.UpdateAttribute,
												  sourceFile,
												  destinationFile,
												  ex );
				}

				var options = FileOptions.SequentialScan;

				if( UseAsync ) {
					options |= FileOptions.Asynchronous;
				}

				//SourceFile
				try {
					sourceStream = sourceFile.Open ( FileMode.Open,
												FileAccess.Read,
												FileShare.ReadWrite,
												ReadBufferSize,
												options );
				} catch( Exception ex ) {
					ThrowFileSyncException ( "Source file could not be opened",
											 FileSyncOperation.OpenSource,
											 sourceFile,
											 destinationFile,
											 ex );
				}

				//DestinationFile
				try {
					destinationStream = destinationFile.Open ( FileMode.OpenOrCreate,
														  FileAccess.ReadWrite,
														  FileShare.None,
														  WriteBufferSize,
														  options );
				} catch( Exception ex ) {
					this.ThrowFileSyncException ( "Destination file could not be opened",
											 FileSyncOperation.OpenDestination,
											 sourceFile,
											 destinationFile,
											 ex );
				}
				//SourceFile Length
				try {
					if( sourceFile.Length != destinationFile.Length ) {
						destinationStream.SetLength ( sourceFile.Length );
					}
				} catch( Exception ex ) {
					this.ThrowFileSyncException ( "Could not set destination file length", FileSyncOperation.SetLength, sourceFile, destinationFile, ex );
				}

				try {

					this.SyncStreams ( sourceStream, destinationStream, cToken );

				} catch( OperationCanceledException ) {
					throw;
				} catch( Exception ex ) {
					this.ThrowFileSyncException ( "Streams synchronization failed.", FileSyncOperation.Copy, sourceFile, destinationFile, ex );
				}

				try {
					if( sourceStream != null ) {
						sourceStream.Close ();
					}
				} catch( Exception ex ) {
					ThrowFileSyncException ( "Source file stream could not be closed",
											 FileSyncOperation.CloseSource,
											 sourceFile,
											 destinationFile,
											 ex );
				}

				try {
					if( destinationStream != null ) {
						destinationStream.Close ();
					}
				} catch( Exception ex ) {
					this.ThrowFileSyncException ( "Destination file stream could not be closed",
											 FileSyncOperation.CloseDestination,
											 sourceFile,
											 destinationFile,
											 ex );
				}

			} catch {
				SafeCloseStreams ( sourceStream, destinationStream );
				throw;
			}

			try {
				cyFile.CopyAttributes ( sourceFile, destinationFile );
			} catch( Exception ex ) {
				this.ThrowFileSyncException ( "Could not set destination file attributes",
										 FileSyncOperation.UpdateAttribute,
										 sourceFile,
										 destinationFile,
										 ex );
			}
		}

		/// <summary>
		/// Substracts the left.
		/// </summary>
		/// <returns>System.Int32.</returns>
		private int SubstractLeft ()
		{
			return Interlocked.Add ( ref entriesLeft, -1 );
		}

		/// <summary>
		/// Raises the progress event.
		/// </summary>
		protected override void RaiseProgressEvent ()
		{
			StructureSyncProgressEventArgs args = new StructureSyncProgressEventArgs ();
			args.EntriesLeft = EntriesLeft;
			args.Current = CurrentFile;
			args.CurrentOffset = CurrentOffset;
			args.Progress = ( ( double )CurrentOffset / ( double )CurrentFile.Length ) * 100;
			args.TotalProgress = ( ( double )TotalWritten / ( double )Total ) * 100;

			RaiseProgressEvent ( args );
		}
	}
}
