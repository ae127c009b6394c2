/*
 * Wraps a seekable stream with an in-memory write-back cache: Buffers maps absolute start offsets
 * to byte blocks, and DirtyRegions maps start to exclusive end for cached bytes not yet written to
 * the base stream. Writes of up to MaxBufferBlockSize bytes go into Buffers and are marked dirty,
 * while larger ones flush the cache and go straight to the base stream. Reads take what they can
 * from Buffers, fetch the rest from the base stream and cache it, reading ahead ReadAheadBlockSize
 * bytes when nothing was cached. Position and Length are logical values, pushed to the base stream
 * only by Seek, Flush, SetLength and Close. Write, Read, SetLength, Seek, Flush and Close
 * serialize on threadLock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace CyClone.Streams
{
	public class CachedStream : Stream
	{
		#region Constructors

		/// <summary>
		/// Length is read once here, so the base stream must support Length (Stream.Length throws
		/// NotSupportedException on non-seekable streams); later growth is tracked only in
		/// LengthInternal. The cache limits keep their field defaults.
		/// </summary>
		public CachedStream(Stream baseStream)
			: base()
		{
			if (baseStream == null)
			{
				throw new ArgumentNullException("baseStream");
			}

			this.BaseStream = baseStream;

			this.LengthInternal = baseStream.Length;
		}

		/// <param name="baseStream"></param>
		/// <param name="bufferSize">The maximum data to be buffered by cache in total, in bytes</param>
		/// <param name="maxBufferBlockSize">The maximum buffer block size, in bytes</param>
		/// <param name="readAheadBlockSize"></param>
		public CachedStream(Stream baseStream, int bufferSize, int maxBufferBlockSize, int readAheadBlockSize)
			: this(baseStream)
		{
			// The setters throw on non-positive sizes. A ReadAheadBlockSize of 0 makes an uncached
			// read fetch exactly the requested count.
			MaxBufferSize = bufferSize;
			MaxBufferBlockSize = maxBufferBlockSize;
			ReadAheadBlockSize = readAheadBlockSize;
		}

		#endregion

		#region Private Properties

		/// <summary>
		/// Set by SetLength when the length does not shrink, so Close applies Length to the base
		/// stream; cleared again when a Write extends the stream.
		/// </summary>
		private bool IsLenghtSet
		{
			get;
			set;
		}

		private long LengthInternal
		{
			get { return length; }
			set { length = value; }
		}

		/// <summary>
		/// Keys are absolute stream offsets; InternalWrite merges overlapping or touching blocks
		/// into one entry.
		/// </summary>
		private SortedDictionary<long, byte[]> Buffers
		{
			get
			{
				if (this.buffers == null)
				{
					this.buffers = new SortedDictionary<long, byte[]>();
				}

				return this.buffers;
			}
		}

		/// <summary>
		/// Value is the exclusive end offset of a range that Flush must write to the base stream.
		/// </summary>
		private SortedDictionary<long, long> DirtyRegions
		{
			get
			{
				if (this.dRegions == null)
				{
					this.dRegions = new SortedDictionary<long, long>();
				}

				return this.dRegions;
			}
		}
		#endregion

		#region Public Proeprties
		public Stream BaseStream
		{
			get { return this.stream; }
			protected set { this.stream = value; }

		}

		public bool IsClosed
		{
			get { return this.isClosed; }
			protected set { this.isClosed = value; }
		}

		public int MaxBufferSize
		{
			get { return this.maxBuffer; }
			protected set
			{
				if (value <= 0)
				{
					throw new ArgumentOutOfRangeException("MaxBufferSize");
				}

				this.maxBuffer = value;
			}
		}

		public int MaxBufferBlockSize
		{
			get { return this.bufferBlockSize; }
			protected set
			{
				if (value <= 0)
				{
					throw new ArgumentOutOfRangeException("MaxBufferBlockSize");
				}

				this.bufferBlockSize = value;
			}
		}

		public int ReadAheadBlockSize
		{
			get { return readAheadBlockSize; }
			set
			{
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException("ReadAheadBlockSize");
				}

				this.readAheadBlockSize = value;
			}
		}

		/// <summary>
		/// Recomputed by summing every block on each call, so FitsBuffer costs time proportional to
		/// the number of blocks.
		/// </summary>
		public long TotalBuffered
		{
			get
			{
				long total = 0;
				foreach (byte[] buffer in this.Buffers.Values)
				{
					total += buffer.Length;
				}
				return total;
			}
		}
		#endregion

		#region Overris Properties
		public override long Length
		{
			get { return this.length; }
		}

		/// <summary>
		/// Logical position only; setting it does not move the base stream, and the next Seek
		/// resyncs the two when they differ.
		/// </summary>
		public override long Position
		{
			get
			{
				return this.position;
			}
			set
			{
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException("Position");
				}

				this.position = value;
			}
		}

		public override bool CanRead
		{
			get { return BaseStream.CanRead; }
		}

		public override bool CanSeek
		{
			get { return BaseStream.CanSeek; }
		}

		public override bool CanTimeout
		{
			get { return BaseStream.CanTimeout; }
		}

		public override bool CanWrite
		{
			get
			{
				return BaseStream.CanWrite;
			}
		}

		public override int WriteTimeout
		{
			get
			{
				return BaseStream.WriteTimeout;
			}
			set
			{
				BaseStream.WriteTimeout = value;
			}
		}

		public override int ReadTimeout
		{
			get
			{
				return BaseStream.ReadTimeout;
			}
			set
			{
				BaseStream.ReadTimeout = value;
			}
		}
		#endregion
		
		#region Public Methods
		/// <summary>
		/// Writes data to cache stream
		/// </summary>
		/// <param name="array"></param>
		/// <param name="offset"></param>
		/// <param name="count"></param>
		/// <param name="position"></param>
		/// <returns>The scale that base stream has been extended by.</returns>
		public int Write(byte[] array, int offset, int count, long position)
		{
			lock (threadLock)
			{
				long s = position;
				long e = position + count;

				// Example with the defaults: a 100-byte write is cached, while a 10000-byte write
				// (over 8192) takes the direct path.
				if (this.ShouldBuffer(count))
				{

					if (!this.FitsBuffer(count))
					{
						// Flush empties all of Buffers, not just the dirty part, so the new block
						// always fits afterwards unless it alone exceeds MaxBufferSize.
						this.Flush(); //flush if buffer is already filled
					}

					this.InternalWrite(array, offset, count, position, true);
					this.Position = e;
				}
				else
				{
					// Dirty bytes must reach the base stream first, or a later Flush would
					// overwrite this direct write with older cached data.
					this.Flush(); //write buffered data first: the write goes straight to the base stream
					this.Seek(position);
					BaseStream.Write(array, offset, count);
					this.Position = e;
				}



				// Example: Length 100, 10 bytes written at 95 gives e = 105, so extcount = 5 and
				// Length becomes 105.
				int extcount = 0;

				if (e > this.Length)
				{
					extcount = (int)(e - this.Length);
					this.LengthInternal += extcount;
					IsLenghtSet = false;
				}

				return extcount;
			}
		}

		public int Read([In, Out]byte[] array, int offset, int count, long position)
		{
			lock (threadLock)
			{
				// The code below copies cached and base-stream bytes to positions relative to
				// index 0, so a non-zero offset is served through a temporary array.
				if (offset != 0)
				{
					var read = new byte[count];
					int readCount = this.Read(read, 0, count, position);
					Buffer.BlockCopy(read, 0, array, offset, readCount);
					return readCount;
				}

				int retCount = 0;

				//Read from cached regions if allread available
				SortedDictionary<long, long> unbufferedRegions;
				// copied is the number of bytes taken from overlapping cache blocks;
				// unbufferedRegions lists start-to-end pairs inside the range that no block
				// covers.
				int copied = InternalRead(array, position, count, out unbufferedRegions);
				retCount += copied;

				//If unbufferedregion count is zero, then the whole buffer was loaded from cache, but some of them read from uncached areas  

				if ((copied > 0) & (copied < count))
				{
					// Each gap is read from the base stream straight into its place in the
					// caller's array; when copied equals count this branch is skipped and the read
					// is served entirely from the cache.
					foreach (KeyValuePair<long, long> region in unbufferedRegions)
					{
						var buffer = region.Value - region.Key;
						var readOffset = region.Key;

						this.Seek(readOffset);

						var insertOffset = (int)(readOffset - position);
						var baseRead = BaseStream.Read(array, insertOffset, (int)buffer);
						this.Position = readOffset + baseRead;
						retCount += baseRead;
					}

					if (this.ShouldBuffer(retCount))
					{
						if (!this.FitsBuffer(retCount))
						{
							this.Flush(); //flush if buffer is already filled
						}

						// write is false, so InternalWrite lays the already-cached blocks back
						// over this data and nothing is marked dirty.
						this.InternalWrite(array, 0, retCount, position,false);
					}
				}

				//Complete Uncached Regions
				else if (copied == 0)
				{
					// Example: count 100 with ReadAheadBlockSize 4096 reads up to 4096 bytes,
					// returns the first 100 and caches all bytes read if their number passes
					// ShouldBuffer.
					var ret = count < ReadAheadBlockSize ? new byte[ReadAheadBlockSize] : new byte[count];
					var retlen = count < ReadAheadBlockSize ? ReadAheadBlockSize : count;

					this.Seek(position);
					var bcount = BaseStream.Read(ret, 0, retlen);


					if (bcount > count)
					{
						Buffer.BlockCopy(ret, 0, array, offset, count);
						retCount = count;
					}
					else
					{
						Buffer.BlockCopy(ret, 0, array, offset, bcount);
						retCount = bcount;
					}

					this.Position = position + bcount;

					if (this.ShouldBuffer(bcount))
					{
						if (!this.FitsBuffer(bcount))
						{
							this.Flush(); //flush if buffer is already filled
						}

						this.InternalWrite(ret, 0, bcount, position, false);
					}
				}

				if (retCount > count)
				{
					throw new InternalBufferOverflowException();
				}

				this.Position = position + retCount;
				return retCount;
			}
		}

		/// <param name="length">New lenght of stream.</param>
		/// <param name="actual"></param>
		public long SetLength(long length, bool actual = false)
		{
			lock (threadLock)
			{
				// Compute and write backround length
				long lngDifference = this.Length - length;

				// The base stream is resized right away when shrinking or when actual is true;
				// growth is otherwise deferred to Close through IsLenghtSet.
				if (actual | (length < this.Length))
				{
					lock (BaseStream)
					{
						BaseStream.SetLength(length);
					}
				}

				if (length < this.Length)
				{
					//Invalidate buffers
					DiscardBuffers(length, this.Length);
				}
				else
				{
					IsLenghtSet = true;
				}

				this.LengthInternal = length;

				// Positive when the stream shrank, negative when it grew; for example, 100 to 60
				// returns 40.
				return lngDifference;				
			}
		}

		public bool IsCachedPositionValid()
		{
			// True when the base stream's real position matches the logical Position, meaning Seek
			// can skip the base seek.
			if (BaseStream.Position != this.Position)
				return false;

			return true;
		}

		public long Seek(long position)
		{
			return this.Seek(position, SeekOrigin.Begin);
		}
				
		public void Flush(bool actual = false, bool closing = false)
		{
			lock (threadLock)
			{
				// Writing dirty regions moves Position, so it is saved and restored at the end.
				long position = this.Position;
				//Flush buffer
				foreach (var item in this.DirtyRegions)
				{
					long startOffset = item.Key;
					long endOffset = item.Value;

					int scount = (int)(endOffset - startOffset);
					var buffer = new byte[scount];


					this.Seek(startOffset);

					// eofSofDetect is false, so only blocks overlapping the region are gathered,
					// not ones merely touching it.
					var rbuffers = this.GetRegionBuffers(startOffset, endOffset,false);
					// The region must be fully covered by cached blocks; a shortfall throws before
					// anything is written for this region.
					if (this.CopyBuffers(buffer, startOffset, endOffset, rbuffers) != scount)
					{
						throw new IOException("Could not read specified ammoun from buffer.");
					}

					this.BaseStream.Write(buffer, 0, scount);
					Position = startOffset + scount;

				}

				this.DirtyRegions.Clear();
				// The whole cache is discarded after writing, so later reads go back to the base
				// stream.
				this.Buffers.Clear(); //discard buffer
				this.Position = position;

				if (actual)
				{
					this.BaseStream.Flush(); //Flush whole data
				}
			}
		}
		#endregion

		#region Base Stream Overrides

		public override void Close()
		{
			lock (threadLock)
			{
				// Closing twice is a no-op.
				if (IsClosed)
				{
					return;
				}

				try
				{
					// Deferred growth from SetLength is applied before dirty data is written.
					if (IsLenghtSet)
					{
						this.BaseStream.SetLength(Length);
					}

					Flush(false, true);
					this.BaseStream.Close();
				}
				catch (Exception ex)
				{
					throw ex;
				}
				finally
				{
					// Marked closed even when closing fails, so Dispose will not try again.
					IsClosed = true;
				}
			}
		} 

		public override void Flush()
		{
			Flush(false, false);
		}

		public override void Write(byte[] array, int offset, int count)
		{
			Write(array, offset, count, Position);
		}

		public override int Read([In, Out]byte[] array, int offset, int count)
		{
			return Read(array, offset, count, Position);
		}

		public override void SetLength(long value)
		{
			SetLength(value, false);
		}

		public override long Seek(long position, SeekOrigin origin)
		{
			lock (threadLock)
			{
				// Converts to an absolute offset; for example, Seek(-4, SeekOrigin.End) with
				// Length 100 gives 96.
				position += origin == SeekOrigin.Current ? this.Position : origin == SeekOrigin.End ? this.Length : 0;
				// The base stream is sought only when the target differs from Position or the base
				// position has drifted, for example after buffered writes or a read-ahead.
				if (!IsInPosition(position) || !IsCachedPositionValid())
				{
					//Seek base stream for real
					this.Position = BaseStream.Seek(position, SeekOrigin.Begin);
				}

				return this.Position;
			}
		}
		#endregion

		#region Overrides

		protected override void Dispose(bool disposing)
		{
			// Exceptions from Close are swallowed during disposal.
			if ((disposing) & (!IsClosed))
			{
				try
				{
					this.Close();
				}
				catch { }

			}

			base.Dispose(disposing);
		}

		#endregion

		#region Private Methods

		private void InternalWrite(byte[] array, int offset, int count, long position, bool write = true)
		{
			// The caller's array is copied so later changes to it do not alter the cache.
			var data = new byte[count];
			Buffer.BlockCopy(array, offset, data, 0, count);

			// eofSofDetect true also gathers blocks that only touch the new range, so adjacent
			// blocks merge into one.
			var buffers = this.GetRegionBuffers(position, position + count, true);

			if (buffers.Count == 0)
			{
				Buffers.Add(position, data);
			}
			else
			{
				//Find boundaries
				long minStart = long.MaxValue;
				long maxEnd = long.MinValue;


				foreach (var buffer in buffers)
				{
					long sOf = buffer.Key;
					long eOf = buffer.Key + buffer.Value.Length;

					if (sOf < minStart)
					{
						minStart = sOf;
					}
					if (eOf > maxEnd)
					{
						maxEnd = eOf;
					}

				}

				//Total unbuffered range that requires preallocation
				long outerStart = (minStart < position ? minStart : position);
				// Example: a block at 100 of 10 bytes (100..110) and a write of 8 bytes at 105
				// give outerStart 100 and outerEnd 113, a 13-byte merged block with the new bytes
				// at index 5.
				long outerEnd = (maxEnd > position + count ? maxEnd : position + count);


				//Buffer to save unbuffered data
				byte[] outerBuffer = new byte[outerEnd - outerStart];

				//Step 1: copy outer buffered data
				this.CopyBuffers(outerBuffer, outerStart, outerEnd, buffers);

				//Step 2: cleanup
				//Discard cleaned buffers
				foreach (var pair in buffers)
				{
					Buffers.Remove(pair.Key);
				}

				//Step 3: overwrite buffers
				//Overwrite buffers
				BufferBlockCopy(outerBuffer, outerStart, outerEnd, new KeyValuePair<long, byte[]>(position, data));
				// For data read from the base stream the old blocks are copied again on top, so
				// cached and still-dirty bytes win over the fetched ones.
				if (!write) //data read from the base stream is older than the buffered data
					this.CopyBuffers(outerBuffer, outerStart, outerEnd, buffers);
				Buffers.Add(outerStart, outerBuffer);
			}

			//Mark dirty
			if (write)
			{
				// Only bytes from this write become dirty; merged neighbours keep their own dirty
				// state.
				MarkDirty(position, position + count);
			}
		}

		/// <summary>
		/// Copies data from buffers to array.
		/// </summary>
		/// <param name="array"></param>
		/// <param name="position">Start position</param>
		/// <param name="count"></param>
		/// <param name="unbufferedRegions">List of Unbuffered regons in reqested region.</param>
		/// <returns></returns>
		private int InternalRead([In, Out]byte[] array, long position, int count, out SortedDictionary<long,long> unbufferedRegions)
		{

			long s = position;
			long e = s + count;

			if (s > e)
			{
				throw new ArgumentOutOfRangeException("Start position is invalid.");
			}


			var bufferedRegions = GetRegionBuffers(s, e);

			// The gaps are computed before copying so Read knows which parts to fetch from the
			// base stream.
			unbufferedRegions = GetUnbufferedRegions(s, e, bufferedRegions);
			
			return CopyBuffers(array, position, e, bufferedRegions);
		}


		/// <summary>
		/// Copies buffers to specified array.
		/// </summary>
		/// <param name="array"></param>
		/// <param name="startPosition"></param>
		/// <param name="endPosition"></param>
		/// <param name="buffers"></param>
		/// <returns></returns>
		private int CopyBuffers([In, Out]byte[] array, long startPosition, long endPosition, [In, Out] SortedDictionary<long, byte[]> buffers)
		{

			int destEnd = 0;

			//Check if buffers contain requested data
			if (buffers.Count > 0)
			{
				//Copy regions to buffer
				foreach (var region in buffers)
				{
					// The result sums the bytes each block contributed, so it equals the range
					// length only when the blocks cover it without overlap.
					destEnd += BufferBlockCopy(array, startPosition, endPosition, region);
				}
			}

			return destEnd;

		}

		/// <summary>
		/// Copies buffer contents to array.
		/// </summary>
		/// <param name="array"></param>
		/// <param name="startPosition">Position of the wanted buffer</param>
		/// <param name="endPosition"></param>
		/// <param name="buffer"></param>
		/// <returns></returns>
		private int BufferBlockCopy([In, Out]byte[] array, long startPosition, long endPosition, [In, Out] KeyValuePair<long, byte[]> buffer)
		{
			var blen = buffer.Value.Length;
			var blockStart = buffer.Key;
			var blockEnd = buffer.Key + blen;
			var buf = buffer.Value;

			int startSrc = 0;
			int startDest = 0;
			int count = 0;

			if (blockStart > startPosition) //If we start copying in the middle of other block
			{
				startSrc = 0;
				// Block starts inside the range: copy from its first byte to its offset within the
				// array.
				startDest = (int)(blockStart - startPosition);

			}
			else if (blockStart == startPosition)
			{
				startSrc = 0;
				startDest = 0;
			}
			else
			{
				// Block starts before the range: skip its leading bytes and copy to the array's
				// start.
				startSrc = (int)(startPosition - blockStart);
				startDest = 0;
			}

			// Example: a block at 110 of 20 bytes with range 100..120 gives startDest 10, startSrc
			// 0, count 10; a block at 100 of 10 bytes with range 105..120 gives startSrc 5, count
			// 5.
			if (blockEnd > endPosition)
			{
				count = (int)(endPosition - blockStart - startSrc);
			}
			else
			{
				count = blen - startSrc;
			}

			// A block lying wholly outside the range yields a negative count or offset and
			// contributes nothing.
			if (startSrc < 0 | startDest < 0 | count < 0)
			{
				return 0;
			}

			Buffer.BlockCopy(buf, startSrc, array, startDest, count);

			return count;
		}
		
		
		/// <summary>
		/// Returns regions that contain specified block.
		/// </summary>
		/// <param name="startOffset"></param>
		/// <param name="endOffset"></param>
		/// <returns></returns>
		private SortedDictionary<long, byte[]> GetRegionBuffers(long startOffset, long endOffset, bool eofSofDetect = false)
		{
			SortedDictionary<long, byte[]> Result = new SortedDictionary<long, byte[]>();

			foreach (var buffer in this.Buffers)
			{
				if (Overlaps(buffer, startOffset, endOffset, eofSofDetect))
				{
					Result.Add(buffer.Key, buffer.Value);
				}
			}


			return Result;
		}

		/// <summary>
		/// Checks if source and destination regions overlap
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="startOffset"></param>
		/// <param name="endOffset"></param>
		/// <returns></returns>
		private bool Overlaps(KeyValuePair<long, byte[]> buffer, long startOffset, long endOffset, bool eofSofDetect = false)
		{
			return Overlaps(buffer.Key, buffer.Key + buffer.Value.Length, startOffset, endOffset, eofSofDetect);

		}

		private bool Overlaps(long sOf, long eOf, long startOffset, long endOffset, bool eofSofDetect = false)
		{
			var result = CyClone.Core.Range.Detect(sOf, eOf, startOffset, endOffset);

			// The outcome relies on CyClone.Core.Range.Detect: anything other than
			// first-before-second or first-after-second counts as overlapping; eofSofDetect also
			// accepts ranges whose ends touch.
			bool overlaped = !((result == CyClone.Core.IntervalOverlapKinds.FirstAfterSecond) | (result == CyClone.Core.IntervalOverlapKinds.FirstBeforeSecond));

			if (eofSofDetect)
			{
				overlaped |= (eOf == startOffset) | (sOf == endOffset);
			}

			return overlaped;
		}

		/// <summary>
		/// Detects unbuffered regions in given requested region.
		/// </summary>
		/// <param name="startPosition"></param>
		/// <param name="endPosition"></param>
		/// <returns></returns>
		private SortedDictionary<long, long> GetUnbufferedRegions(long startPosition, long endPosition, [In, Out]SortedDictionary<long, byte[]> regionBuffers)
		{
			try
			{
				if (regionBuffers == null)
				{
					// With no cached blocks the whole range is one gap, returned as startPosition
					// to endPosition.
					throw new ArgumentNullException("regionBuffers", "Region bufferes may not be null");
				}

				SortedDictionary<long, long> regions = new SortedDictionary<long, long>();

				if (regionBuffers.Count > 0)
				{
					Dictionary<long, long> buffers = regionBuffers.ToDictionary((v) => { return v.Key; }, (v) => { return v.Key + v.Value.Length; });

					SortedSet<long> missing = new SortedSet<long>();


					// Positions are checked one by one against every block, so the cost grows with
					// range length times block count. Example: range 0..10 with a block covering
					// 3..7 marks 4, 5 and 6 present and gives gaps 0→3 and 7→10.
					for (long i = startPosition; i <= endPosition; i++)
					{
						bool present = false;
						foreach (var pair in buffers)
						{
							if ((i > pair.Key) & (i < pair.Value))
								present = true;
						}



						if (!present)
							missing.Add(i);
					}

					if (missing.Count > 0)
					{
						IDictionary<int, SortedSet<long>> missingblocks = new Dictionary<int, SortedSet<long>>();
						SortedSet<long> missingcurrent = null;
						int mcounter = 0;
						// Starting at -2 makes the first position open a new run for any
						// non-negative start.
						long prev = -2;
						foreach (long i in missing)
						{
							if (i - prev != 1)
							{
								mcounter++;
								missingcurrent = new SortedSet<long>();
								missingblocks.Add(mcounter, missingcurrent);
							}

							missingblocks[mcounter].Add(i);

							prev = i;
						}

						foreach (SortedSet<long> pair in missingblocks.Values)
						{
							// Each run is stored as its first and last position, both inclusive.
							regions.Add(pair.First(), pair.Last());
						}
					}

				}
				else
				{
					regions.Add(startPosition, endPosition);
				}

								
				return regions;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		private void MarkDirty(long startPosition, long endPosition)
		{

			List<KeyValuePair<long, long>> coincidingRegions = new List<KeyValuePair<long, long>>();

			foreach (var pair in DirtyRegions)
			{
				// Touching regions count too, so adjacent dirty ranges merge into one entry.
				if (Overlaps(pair.Key, pair.Value, startPosition, endPosition, true))
				{
					coincidingRegions.Add(pair);
				}
			}

			if (coincidingRegions.Count > 0)
			{
				long start = startPosition;
				long end = endPosition;
				// Each coinciding region is removed, and its bounds that extend beyond the new
				// range replace the new range's bounds.
				foreach (var pair in coincidingRegions)
				{
					if (pair.Key < startPosition)
					{
						start = pair.Key;
					}
					if (pair.Value > endPosition)
					{
						end = pair.Value;
					}
					DirtyRegions.Remove(pair.Key);
				}

				DirtyRegions.Add(start, end);

			}
			else
			{
				DirtyRegions.Add(startPosition, endPosition);
			}

		}

		private void DiscardBuffers(long startPosition, long endPostion)
		{
			// Iterates a separate dictionary from GetRegionBuffers, so removing and re-adding
			// entries in Buffers inside the loop is allowed.
			foreach (var buffer in this.GetRegionBuffers(startPosition, endPostion))
			{
				////4) oooooooooo
				//3) sssssoooooo
				//2) ooooossssss
				//1) oooooosooooo

				var sOf = buffer.Key;
				var eOf = buffer.Key + buffer.Value.Length;
				var len = (int)(eOf - sOf);

				var value = buffer.Value;

				// Block wholly inside the discarded range is dropped.
				if ((sOf >= startPosition) & (eOf <= endPostion))
				{
					Buffers.Remove(sOf);
				}
				else if ((sOf < startPosition) & (eOf <= endPostion))
				{
					Buffers.Remove(sOf);
					// Block starting before the range keeps only its head; for example, a block at
					// 90 of 20 bytes with range 100..150 is cut to 10 bytes.
					var newlen = len - (int)(eOf - startPosition);
					Array.Resize(ref value, newlen);
					Buffers.Add(sOf, value);
				}
				else if ((sOf >= startPosition) & (eOf > endPostion))
				{
					Buffers.Remove(sOf);

					// Block running past the range keeps only its tail, re-keyed at endPostion.
					var nsOf = endPostion;
					var nlen = (int)(eOf - endPostion);
					var startSrc = (int)(endPostion - sOf);

					var nvalue = new byte[nlen];

					Buffer.BlockCopy(value, startSrc, nvalue, 0, nlen);

					Buffers.Add(nsOf, nvalue);
				}
			}


			//not neccesary for read operations - only really needed to writes

			//Process invalidated regions too

			foreach (var region in this.DirtyRegions.ToArray())
			{
				// DirtyRegions is iterated as an array snapshot because the loop removes entries
				// and MarkDirty adds them; trimmed parts are re-added through MarkDirty.
				if (Overlaps(region.Key, region.Value, startPosition, endPostion))
				{
					if ((region.Key >= startPosition) & (region.Value <= endPostion))
					{
						DirtyRegions.Remove(region.Key);
					}
					else if (region.Key < startPosition)
					{
						DirtyRegions.Remove(region.Key);
						MarkDirty(region.Key, startPosition);
					}
					else if (region.Value > endPostion)
					{
						DirtyRegions.Remove(region.Key);
						MarkDirty(endPostion, region.Value);
					}
				}
			}
		}

		private bool IsInPosition(long position, bool actual = false)
		{
			// By default compares with the logical Position; actual compares with the base
			// stream's real position.
			if (!actual)
				return position == this.Position;

			return position == BaseStream.Position;
		}

		/// <summary>
		/// Returns true if the data fits into the buffer
		/// </summary>
		/// <param name="count"></param>
		/// <returns></returns>
		private bool FitsBuffer(int count)
		{
			// Example with defaults: 250000 bytes cached plus an 8192-byte block exceeds 262144,
			// so the caller flushes first.
			return this.TotalBuffered + count <= this.MaxBufferSize;
		}

		private bool ShouldBuffer(int count)
		{
			// Zero-length and oversized requests are not cached.
			return ((count <= this.MaxBufferBlockSize) & (count > 0));
		}
		#endregion
		#region Private Fields

		private bool isClosed = false;
		private Stream stream;
		private long position;
		private long length;
		private SortedDictionary<long, byte[]> buffers;
		private SortedDictionary<long, long> dRegions;
		/// <summary>
		/// Defaults used by the single-argument constructor: 256 KiB of cache in total, blocks of
		/// at most 8192 bytes, 4096-byte read-ahead.
		/// </summary>
		private int maxBuffer = 256 * 1024;
		private int bufferBlockSize = 8192;
		private int readAheadBlockSize = 4096;
		private object threadLock = new object();

		#endregion

	}
}
