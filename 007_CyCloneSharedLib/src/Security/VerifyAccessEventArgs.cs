namespace CyClone.Security
{
    using SharedLib.Dispatcher;
    using System;
    using System.IO;

    /// <summary>
    /// Holds the details of an access verification.
    /// </summary>
    public class VerifyAccessEventArgs : EventArgs
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of VerifyAccessEventArgs.
        /// </summary>
        /// <param name="path">The verified path.</param>
        /// <param name="dispatcher">The dispatcher requesting access.</param>
        /// <param name="access">The requested access.</param>
        /// <param name="mode">The requested file mode.</param>
        /// <param name="sucess">True if access was granted; otherwise false.</param>
        public VerifyAccessEventArgs(string path, IMessageDispatcher dispatcher, FileAccess access, FileMode mode, bool sucess = true)
        {
            // Recorded in local time when these arguments are created.
            TimeStamp = DateTime.Now;
            Access = access;
            Mode = mode;
            // No argument is validated, so path and dispatcher may be null.
            Path = path;
            Dispatcher = dispatcher;
            // Defaults to true, so a caller reporting a denied access must pass false explicitly.
            Sucess = sucess;
        }

        #endregion
        #region Public Properties

        /// <summary>
        /// Gets the requested access.
        /// </summary>
        public FileAccess Access { get; private set; }

        /// <summary>
        /// Gets the dispatcher requesting access.
        /// </summary>
        public IMessageDispatcher Dispatcher { get; private set; }

        /// <summary>
        /// Gets the verified path.
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// Gets a value indicating if access was granted.
        /// </summary>
        public bool Sucess { get; private set; }

        /// <summary>
        /// Gets the requested file mode.
        /// </summary>
        public FileMode Mode { get; private set; }

        /// <summary>
        /// Gets the time of the verification.
        /// </summary>
        public DateTime TimeStamp { get; protected set; }

        #endregion
    }
}
