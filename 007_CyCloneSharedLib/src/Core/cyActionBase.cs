/*
 * Holds the completion event and outcome shared by asynchronous stream actions. Each Begin method
 * resets the event, and its callback records success or the caught exception before setting the
 * event.
 */
namespace CyClone.Core
{
    using System;
    using System.Threading;
    /// <summary>
    /// Represents the base class to use with stream based actions.
    /// </summary>
    public class cyActionBase : IcyAction
    {
        #region Private Attributes

        /// <summary>
        /// Created unsignaled, so waiters block until the first callback sets it.
        /// </summary>
        private ManualResetEvent resetEvent = new ManualResetEvent(false);
        bool isSuccessfull;
        Exception lastError;

        #endregion
        #region Public Properties

        public ManualResetEvent ResetEvent
        {
            get { return resetEvent; }
        }

        public bool IsSucessfull
        {
            get { return isSuccessfull; }
            protected set { isSuccessfull = value; }
        }

        public Exception LastError
        {
            get { return lastError; }
            protected set { lastError = value; }
        }

        #endregion
    }
}
