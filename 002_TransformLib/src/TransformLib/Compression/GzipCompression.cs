/*
 * Compresses and decompresses gzip data, either whole byte arrays in memory or a bounded number of
 * bytes copied between caller-supplied streams, and sums the uncompressed sizes recorded in a zip
 * archive. The byte-array methods wrap the input in a MemoryStream and copy it through a buffer
 * sized from the input length. The stream methods treat a level from 1 to 9 as "use gzip" and any
 * other level as a plain copy. Their return values differ: gzip compression returns the Length
 * reported by the gzip stream after finishing, while gzip decompression returns the number of
 * uncompressed bytes written.
 */
namespace TransformLib.Compression
{
    using System;
    using System.IO;
    using ICSharpCode.SharpZipLib.Core;
    using ICSharpCode.SharpZipLib.GZip;
    using ICSharpCode.SharpZipLib.Zip;

    public static class GzipCompression
    {
        public static byte[] GzipCompress(byte[] data, int level)
        {
            using (var inputStream = new MemoryStream(data))
            using (var outputStream = new MemoryStream())
            using (var gzipOutputStream = new GZipOutputStream(outputStream))
            {
                gzipOutputStream.SetLevel(level);
                int dataLength = data.Length;
                // The buffer matches the input only when the input is between 129 and 8191 bytes;
                // otherwise it is 8192. For example, 1000 bytes gives a 1000-byte buffer, while
                // 100 bytes or 20000 bytes gives 8192.
                int bufferSize = dataLength < 8192 & dataLength > 128 ? dataLength : 8192;
                byte[] buffer = new byte[bufferSize];
                StreamUtils.Copy(inputStream, gzipOutputStream, buffer);
                // Finish writes the remaining deflated data and the gzip trailer before ToArray
                // reads the result. The gzip stream is only disposed after the return value is
                // taken, so without this call the returned bytes would be incomplete.
                gzipOutputStream.Finish();
                return outputStream.ToArray();
            }
        }

        public static byte[] GzipDecompress(byte[] data)
        {
            using (var inputStream = new MemoryStream(data))
            using (var outputStream = new MemoryStream())
            using (var gzipInputStream = new GZipInputStream(inputStream))
            {
                int dataLength = data.Length;
                int bufferSize = dataLength < 8192 & dataLength > 128 ? dataLength : 8192;
                byte[] buffer = new byte[bufferSize];
                StreamUtils.Copy(gzipInputStream, outputStream, buffer);

                return outputStream.ToArray();
            }
        }

        /// <summary>
        /// Reads at most Length bytes from InputStream and stops early if the input runs out. It
        /// compresses when CompressionLevel is 1 to 9; otherwise it copies the bytes unchanged and
        /// returns the count copied.
        /// </summary>
        public static long GzipCompress(Stream InputStream, Stream OutPutStream, long Length, int CompressionLevel, int ReadBufferSize)
        {
            try
            {
                var Buffer = new byte[ReadBufferSize];
                long ActuallyRead = 0;

                long EndLength = Length;
                long TotalLength = 0;
                Stream _Outstream = null;

                if (CompressionLevel > 0 & CompressionLevel < 10)
                {
                    var gzipOutputStream = new GZipOutputStream(OutPutStream);
                    // The wrapper is not made owner of the caller's stream, so OutPutStream is
                    // left for the caller to manage.
                    gzipOutputStream.IsStreamOwner = false;
                    gzipOutputStream.SetLevel(CompressionLevel);
                    _Outstream = gzipOutputStream;
                }
                else
                {
                    _Outstream = OutPutStream;
                }

                while (TotalLength < Length)
                {
                    // The last chunk shrinks the buffer so no more than Length bytes are consumed.
                    // For example, with Length 100000 and a 65536-byte buffer, the first read
                    // takes 65536, EndLength becomes 34464, and the buffer is reallocated to
                    // 34464.
                    if (EndLength < ReadBufferSize)
                    {
                        Buffer = new byte[EndLength];

                    }

                    ActuallyRead = InputStream.Read(Buffer, 0, Buffer.Length);
                    TotalLength += ActuallyRead;
                    EndLength = Length - TotalLength;

                    // A zero-byte read means the input ended before Length was reached, and
                    // TotalLength then holds only what was really read.
                    if (ActuallyRead == 0)
                        break;

                    _Outstream.Write(Buffer, 0, (int)ActuallyRead);
                }

                // The gzip wrapper is never disposed here, so Finish is the only step that writes
                // the trailer and completes the output.
                if (CompressionLevel > 0 & CompressionLevel < 10)
                {
                    ((GZipOutputStream)_Outstream).Finish();
                    _Outstream.Flush();
                    TotalLength = _Outstream.Length;
                }

                return TotalLength;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public static long GzipCompress(Stream InputStream, Stream OutPutStream, long Length, int CompressionLevel)
        {
            return GzipCompress(InputStream, OutPutStream, Length, CompressionLevel, 65536);
        }

        /// <summary>
        /// Passes level 0, so this overload copies raw bytes without compressing them.
        /// </summary>
        public static long GzipCompress(System.IO.Stream InputStream, System.IO.Stream OutPutStream, long Length)
        {
            return GzipCompress(InputStream, OutPutStream, Length, 0, 65536);
        }

        public static long GzipDecompress(System.IO.Stream InputStream, ref System.IO.Stream OutputStream, long Length,
            int CompressionLevel)
        {
            return GzipDecompress(InputStream, OutputStream, Length, CompressionLevel,
                65536);
        }

        /// <summary>
        /// In gzip mode Length is ignored and the input is inflated until the gzip stream reports
        /// its end. In raw mode it copies up to Length bytes, shrinking the buffer for the last
        /// chunk just as GzipCompress does.
        /// </summary>
        public static long GzipDecompress(System.IO.Stream InputStream, System.IO.Stream OutputStream, long Length,
            int CompressionLevel, int ReadBufferSize)
        {
            var Buffer = new byte[ReadBufferSize];
            long ActuallyRead = 0;
            long EndLength = Length;
            long TotalLength = 0;
            System.IO.Stream _Instream = null;

            if (CompressionLevel > 0 & CompressionLevel < 10)
            {
                var gzipInputStream = new GZipInputStream(InputStream);
                gzipInputStream.IsStreamOwner = false;
                _Instream = gzipInputStream;
                ActuallyRead = _Instream.Read(Buffer, 0, Buffer.Length);
                while (ActuallyRead != 0)
                {
                    TotalLength = TotalLength + ActuallyRead;
                    OutputStream.Write(Buffer, 0, (int)ActuallyRead);
                    ActuallyRead = _Instream.Read(Buffer, 0, Buffer.Length);
                }
            }
            else
            {
                _Instream = InputStream;
                while (TotalLength < Length)
                {
                    if (EndLength < ReadBufferSize)
                    {
                        Buffer = new byte[EndLength];
                    }

                    ActuallyRead = _Instream.Read(Buffer, 0, Buffer.Length);

                    TotalLength += ActuallyRead;
                    EndLength = Length - TotalLength;

                    if (ActuallyRead == 0)
                        break;
                    OutputStream.Write(Buffer, 0, (int)ActuallyRead);
                }
            }

            return TotalLength;
        }

        /// <summary>
        /// Requires a seekable stream, because it first rewinds to the start. It then walks every
        /// entry header and adds up each entry's recorded Size.
        /// </summary>
        public static long GetTotalContentLength(Stream inputStream)
        {
            if (inputStream == null) throw new ArgumentNullException(nameof(inputStream));

            inputStream.Seek(0, SeekOrigin.Begin);
            using (ZipInputStream zis = new ZipInputStream(inputStream))
            {
                long size = 0;
                // Disposing the ZipInputStream at the end of the using block leaves the caller's
                // stream open.
                zis.IsStreamOwner = false;
                ZipEntry theEntry;
                while ((theEntry = zis.GetNextEntry()) != null)
                {
                    zis.CloseEntry();
                    size += theEntry.Size;
                }

                return size;
            }
        }
    }
}
