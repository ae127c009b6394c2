/*
 * Computes the write, read and pre-buffer sizes for non-buffered I/O. Instances are built only
 * through the static Get factories. These start every size at 65536 bytes and shrink all three
 * together to the source length when that length is positive but smaller.
 */
namespace CyClone.Core
{
    /// <summary>
    /// Represents the buffer size utilized for non-buffered io.
    /// </summary>
    public class cyBuffer
    {
        /// <summary>
        /// These defaults match the factory defaults, and the private constructor that takes sizes
        /// overwrites them.
        /// </summary>
        int writeBuffer = 65536;
        int readBuffer = 65536;
        int preBuffer = 65536;

        #region Constructors

        private cyBuffer()
        {
        }

        private cyBuffer(int writeBufferSize, int readBufferSize, int preBufferSize)
        {
            writeBuffer = writeBufferSize;
            readBuffer = readBufferSize;
            preBuffer = preBufferSize;
        }

        #endregion
        #region Public Methods

        public static cyBuffer Get(long sourceFileLength, int hostsAmount, int linkSpeed,TransportMode mode)
        {
            // The length is narrowed to int before it is compared with the 65536 default.
            int sizeAdjust = (int)sourceFileLength;
            int writeBuffer = 65536;
            int readBuffer = 65536;
            int preBuffer = 65536;
            
            // Shrinks only for lengths from 1 to 65535. A length of 1000 gives 1000 for all three
            // sizes, while 0 or 200000 keeps 65536.
            if (sizeAdjust < writeBuffer && sizeAdjust > 0)
            {
                writeBuffer = sizeAdjust;
                readBuffer = sizeAdjust;
                preBuffer = sizeAdjust;
            }
            return new cyBuffer(writeBuffer, readBuffer, preBuffer);
        }

        /// <summary>
        /// Applies the same sizing rule as the overload above, using the length alone.
        /// </summary>
        public static cyBuffer Get(long sourceFileLength)
        {
            int sizeAdjust = (int)sourceFileLength;
            int writeBuffer = 65536;
            int readBuffer = 65536;
            int preBuffer = 65536;
            if (sizeAdjust < writeBuffer && sizeAdjust > 0)
            {
                writeBuffer = sizeAdjust;
                readBuffer = sizeAdjust;
                preBuffer = sizeAdjust;
            }
            return new cyBuffer(writeBuffer, readBuffer, preBuffer);
        }

        #endregion
        #region Public Properties

        /// <summary>
        /// Gets the prebufer size to use for non-buffered.
        /// </summary>
        public int PreBufferSize
        {
            get { return preBuffer; }
        }

        /// <summary>
        /// Gets the write buffer size to use for non-buffered.
        /// </summary>
        public int WriteBufferSize
        {
            get { return writeBuffer; }
        }

        /// <summary>
        /// Gets the Read buffer size to use for non-buffered.
        /// </summary>
        public int ReadBufferSize
        {
            get { return readBuffer; }
        }
        #endregion
    }
}
