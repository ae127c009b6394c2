namespace CyClone.Security
{
    using CyClone.Core;
    using SharedLib.Dispatcher;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using CoreLib.Diagnostics;
    using System.Security.AccessControl;

    /// <summary>
    /// Represents the dispatchers that have access to the given share.
    /// </summary>
    public class cyAccessList
    {
        #region Private Attributes

        /// <summary>
        /// Membership uses the dispatchers' own equality, so adding one that is already present
        /// changes nothing.
        /// </summary>
        private HashSet<IMessageDispatcher> dispatchers;
        private FileAccess fileAccess;
        private bool allowAny;
        private object opLock = new object();

        /// <summary>
        /// Access and AllowAny are read and written without taking opLock.
        /// </summary>
        public FileAccess Access
        {
            get { return fileAccess; }
            set { fileAccess = value; }
        }

        /// <summary>
        /// Created lazily. The shown members touch it only while holding opLock, which keeps this
        /// creation from racing.
        /// </summary>
        private HashSet<IMessageDispatcher> Dispatchers
        {
            get
            {
                if (dispatchers == null)
                {
                    dispatchers = new HashSet<IMessageDispatcher>();
                }
                return dispatchers;
            }
        }
        #endregion
        #region Public Properties

        public bool AllowAny
        {
            get { return allowAny; }
            set { allowAny = value; }
        }

        public int ValidDispatchersCount
        {
            get
            {
                lock (opLock)
                {
                    // IsValid is read for each member under the lock, but the count may change as
                    // soon as the lock is released.
                    return Dispatchers.Where(d => d.IsValid).Count();
                }
            }
        }

        public bool HasValidDispatchers
        {
            get
            {
                // Takes the lock through ValidDispatchersCount, so the result is only a snapshot.
                return ValidDispatchersCount > 0;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Add a new <see cref="IMessageDispatcher"/> to the <see cref="cyAccessList"/> class.
        /// </summary>
        /// <param name="dispatcher">The <see cref="IMessageDispatcher"/> to add to the <see cref="cyAccessList"/> class.</param>
        /// <exception cref="ArgumentNullException">Thrown if the dispatcher is null.</exception>
        public void Add(IMessageDispatcher dispatcher)
        {
            // The null check runs before the lock is taken.
            dispatcher.ThrowDispatcherNull();
            lock (opLock)
            {
                Dispatchers.Add(dispatcher);
            }
        }

        /// <summary>
        /// Remove the given <see cref="IMessageDispatcher"/> from the <see cref="cyAccessList"/> class.
        /// </summary>
        /// <param name="dispatcher">The dispatcher to be removed from the <see cref="cyAccessList"/> class.</param>
        /// <returns>True if dispatcher was removed from the list; otherwise false.</returns>
        /// <exception cref="ArgumentNullException">Thrown if the dispatcher is null.</exception>
        public bool Remove(IMessageDispatcher dispatcher)
        {
            dispatcher.ThrowDispatcherNull();
            lock (opLock)
            {
                return Dispatchers.Remove(dispatcher);
            }
        }

        /// <summary>
        /// Checks membership only; neither AllowAny nor the dispatcher's validity is consulted.
        /// </summary>
        public bool Contains(IMessageDispatcher dispatcher)
        {
            dispatcher.ThrowDispatcherNull();
            lock (opLock)
            {
                return Dispatchers.Contains(dispatcher);
            }
        }

        #endregion
    }
}
