namespace CyClone.Core
{
    using SharedLib.Commands;
    using SharedLib.Dispatcher;
    using System;
    using System.IO;

    /// <summary>
    /// Exposes methods to notify multicast receivers to write data into the underlying stream.
    /// </summary>
    public class MulticastWriteToStreamAction : StreamAction
    {
        #region Privates Attributes

        private ReceiveDataDelegate recieveDataDelegate;
        private WaitRecievedDelegate waitReceivedDelegate;
        private SelectStreamDelegate selectStreamDelegate;

        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance for MulticastWriteToStreamAction.
        /// </summary>
        /// <param name="stream">The stream where multicast receivers will write data.</param>
        /// <param name="operation">The operations that affects all multicast hosts.</param>
        public MulticastWriteToStreamAction(Stream stream, ISyncOperation operation)
            : base(stream)
        {
            // The base constructor runs first, so a null stream is rejected before the operation
            // is checked.
            if (operation == null)
            {
                throw new NullReferenceException("Multicast Operation cannot be null.");
            }
            MulticastOperation = operation;
        }

        #endregion
        #region Private Properties

        /// <summary>
        /// The delegate is created once and cached, so each callback calls EndInvoke on the same
        /// instance that began the call. A fresh delegate would not match the async result.
        /// </summary>
        private ReceiveDataDelegate ReceiveDelegate
        {
            get
            {
                if (recieveDataDelegate == null)
                {
                    recieveDataDelegate = ReceiveDataWorker;
                }
                return recieveDataDelegate;
            }
        }

        private WaitRecievedDelegate WaitDelegate
        {
            get
            {
                if (waitReceivedDelegate == null)
                {
                    waitReceivedDelegate = WaitReceivedWorker;
                }
                return waitReceivedDelegate;
            }
        }

        private SelectStreamDelegate SelectDelegate
        {
            get
            {
                if (selectStreamDelegate == null)
                {
                    selectStreamDelegate = SelectStreamWorker;
                }
                return selectStreamDelegate;
            }
        }

        private ISyncOperation MulticastOperation { get; set; }

        #endregion
        #region Public Methods

        /// <summary>
        /// Notified the multicast receivers to start receiving data into the underlying stream.
        /// </summary>
        /// <param name="amount">The amount of data each receiver needs to receive.</param>
        /// <param name="timeout">The timeout for data reception.</param>
        public void BeginReceiveData(int amount, int timeout)
        {
            // Reset must come before BeginInvoke. The callback sets the event when done, and a
            // later reset could erase that signal and leave waiters blocked. One event serves
            // every operation, so only one Begin call should be outstanding per instance.
            ResetEvent.Reset();
            ReceiveDelegate.BeginInvoke(amount, timeout, new AsyncCallback(CompleteCallBack), null);
        }

        /// <summary>
        /// Notifies the multicast receivers all where the data has finish downloading.
        /// </summary>
        public void BeginWaitReceived()
        {
            ResetEvent.Reset();
            // Sends nothing to the receivers; it only waits for their next update, such as the end
            // of a receive started earlier.
            WaitDelegate.BeginInvoke(new AsyncCallback(DataReceivedCallback), null);
        }

        /// <summary>
        /// Starts to change the position of the underlying stream in all multicast receivers.
        /// </summary>
        /// <param name="handle">The handle to the sturct containing the position.</param>
        public void BeginSelectStream(int handle)
        {
            ResetEvent.Reset();
            SelectDelegate.BeginInvoke(handle, new AsyncCallback(SelectStreamCallBack), null);
        } 

        #endregion
        #region Delegate Methods

        private void SelectStreamWorker(int handle)
        {
            // The payload is the operation code followed by its arguments in this order. The call
            // then blocks this pool thread until the receivers answer.
            MulticastOperation.SendUpdate(new object[] { MulticastOperations.SelectStream, handle });
            MulticastOperation.WaitUpdateEx();
        }

        private void ReceiveDataWorker(int amount, int timeout)
        {
            // Same layout: the Read code, then amount, then timeout.
            MulticastOperation.SendUpdate(new object[] { MulticastOperations.Read,amount,timeout });
            MulticastOperation.WaitUpdateEx();
        }

        private void WaitReceivedWorker()
        {
            // Unlike the other workers, this one only waits and never calls SendUpdate.
            MulticastOperation.WaitUpdateEx();
        }

        #endregion
        #region Callbacks

        private void CompleteCallBack(IAsyncResult result)
        {
            try
            {
                // EndInvoke rethrows any exception from the worker, and it is stored here instead
                // of escaping the pool thread. LastError is not cleared on success, so read it
                // only when IsSucessfull is false.
                ReceiveDelegate.EndInvoke(result);
                IsSucessfull = true;
            }
            catch (Exception ex)
            {
                LastError = ex;
                IsSucessfull = false;
            }
            finally
            {
                // Set in finally, so waiters wake whether the operation succeeded or failed.
                ResetEvent.Set();
            }
        }

        private void DataReceivedCallback(IAsyncResult result)
        {
            try
            {
                WaitDelegate.EndInvoke(result);
                IsSucessfull = true;
            }
            catch (Exception ex)
            {
                LastError = ex;
                IsSucessfull = false;
            }
            finally
            {
                ResetEvent.Set();
            }
        }

        private void SelectStreamCallBack(IAsyncResult result)
        {
            try
            {
                SelectDelegate.EndInvoke(result);
                IsSucessfull = true;
            }
            catch (Exception ex)
            {
                LastError = ex;
                IsSucessfull = false;
            }
            finally
            {
                ResetEvent.Set();
            }
        }

        #endregion
        #region Delegates

        private delegate void ReceiveDataDelegate(int amount, int timeout);
        private delegate void SelectStreamDelegate(int handle);
        private delegate void WaitRecievedDelegate();


        #endregion
    }
}
