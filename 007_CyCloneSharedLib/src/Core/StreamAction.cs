namespace CyClone.Core
{
    using System;
    using System.IO;

    /// <summary>
    /// Exposes methods to perform actions on a stream.
    /// </summary>
    public class StreamAction : cyStreamActionBase
    {
        #region Private Attributes

        private StreamWriteDelegte writeDelegate;
        private StreamSeekDelegate seekDelegate;
        private StreamCloseDelegate closeDelegate;
        private StreamSetLengthDelegate setLengthDelegate;
        #endregion
        #region Constructors
        /// <summary>
        /// Instantiates a steam action.
        /// </summary>
        /// <param name="stream">The stream to act over.</param>
        public StreamAction(Stream stream)
            : base(stream)
        {
        }
        #endregion
        #region Private Properties


        /// <summary>
        /// Cached so that EndInvoke in each callback runs on the same delegate instance that
        /// started the call.
        /// </summary>
        private StreamWriteDelegte WriteDelegate
        {
            get
            {
                if (writeDelegate == null)
                {
                    writeDelegate = WriteWorker;
                }
                return writeDelegate;
            }
        }

        private StreamSeekDelegate SeekDelegate
        {
            get
            {
                if (seekDelegate == null)
                {
                    seekDelegate = SeekWorker;
                }
                return seekDelegate;
            }
        }

        private StreamCloseDelegate CloseDelegate
        {
            get
            {
                if (closeDelegate == null)
                {
                    closeDelegate = CloseWorker;
                }
                return closeDelegate;
            }
        }

        private StreamSetLengthDelegate SetLengthDelegate
        {
            get
            {
                if (setLengthDelegate == null)
                {
                    setLengthDelegate = SetLengthWorker;
                }
                return setLengthDelegate;
            }
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Starts to write in to the given stream.
        /// </summary>
        /// <param name="buffer">The byte array to write.</param>
        /// <param name="offset">The zero-based byte offset in buffer at which to begin copying bytes to the current stream.</param>
        /// <param name="count">The number of bytes to be written to the current stream.</param>
        public void BginWrite(byte[] buffer, int offset, int count)
        {
            // Reset before starting. Otherwise a fast completion could set the event before the
            // reset, and the wait would never end. Write, close, seek and set-length share this
            // one event and result, so run them one at a time.
            ResetEvent.Reset();
            // The worker writes from this same array, so the caller must not change it until the
            // event is set.
            WriteDelegate.BeginInvoke(buffer, offset, count, new AsyncCallback(CompleteCallBack), null);
        }

        /// <summary>
        /// Starts to close the given stream.
        /// </summary>
        public void BeginClose()
        {
            ResetEvent.Reset();
            // Once the close completes, later operations on this instance fail, and their
            // exception ends up in LastError.
            CloseDelegate.BeginInvoke(new AsyncCallback(CloseCallBack), null);
        }

        /// <summary>
        /// Starts to change the given stream position.
        /// </summary>
        /// <param name="offset">The new asynchronous position within the current steam.</param>
        /// <param name="origin">Indicates from where the new asynchronous operation will be performed on the current stream.</param>
        public void BeginSeek(long offset, SeekOrigin origin)
        {
            ResetEvent.Reset();
            SeekDelegate.BeginInvoke(offset, origin, new AsyncCallback(SeekCallBack), null);
        }

        /// <summary>
        /// Starts to change a given stream length.
        /// </summary>
        /// <param name="length">The new length of the stream.</param>
        public void BeginSetLength(long length)
        {
            ResetEvent.Reset();
            SetLengthDelegate.BeginInvoke(length, new AsyncCallback(SetLengthCallBack), null);
        } 

        #endregion
        #region Private Methods

        private void WriteWorker(byte[] buffer, int offset, int count)
        {
            // Runs on a thread-pool thread; any exception surfaces through EndInvoke in the
            // matching callback.
            Stream.Write(buffer, offset, count);
        }

        private void CloseWorker()
        {
            Stream.Close();
        }

        private void SeekWorker(long offset, SeekOrigin origin)
        {
            Stream.Seek(offset, origin);
        }

        private void SetLengthWorker(long length)
        {
            Stream.SetLength(length);
        }

        private void CompleteCallBack(IAsyncResult result)
        {
            try
            {
                // Stores the worker's exception instead of letting it escape the callback thread.
                // LastError keeps its old value after a success.
                WriteDelegate.EndInvoke(result);
                IsSucessfull = true;
            }
            catch (Exception ex)
            {
                LastError = ex;
                IsSucessfull = false;
            }
            finally
            {
                // Always signal, even on failure, so a waiter on ResetEvent cannot hang.
                ResetEvent.Set();
            }
        }

        private void CloseCallBack(IAsyncResult result)
        {
            try
            {
                CloseDelegate.EndInvoke(result);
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

        private void SeekCallBack(IAsyncResult result)
        {
            try
            {
                SeekDelegate.EndInvoke(result);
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

        private void SetLengthCallBack(IAsyncResult result)
        {
            try
            {
                SetLengthDelegate.EndInvoke(result);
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
    }
}
