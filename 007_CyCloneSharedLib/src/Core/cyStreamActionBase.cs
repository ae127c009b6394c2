namespace CyClone.Core
{
    using System;
    using System.IO;

    /// <summary>
    /// Represents the base class for actions acting over a stream.
    /// </summary>
    public abstract class cyStreamActionBase : cyActionBase
    {
        #region Private Attributes
        Stream stream;
        #endregion

        #region Constructor
        /// <summary>
        /// Instantiates a stream action.
        /// </summary>
        /// <param name="stream">The stream to act over.</param>
        protected cyStreamActionBase(Stream stream)
        {
            // A null stream is rejected here, so Stream is never null afterwards unless a derived
            // class assigns null through the protected setter.
            if (stream != null)
                Stream = stream;
            else
                throw new NullReferenceException("Stream cannot be null");
        }

        #endregion
        #region Public Properties

        /// <summary>
        /// Gets the stream where the action will operate.
        /// </summary>
        public Stream Stream
        {
            get { return stream; }
            protected set { stream = value; }
        }

        #endregion
    }
}
