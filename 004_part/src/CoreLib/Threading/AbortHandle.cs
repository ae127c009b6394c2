namespace CoreLib.Threading
{
    using System;
    using System.Threading;

    public interface IAbortHandle
    {
        bool IsAborted { get; }
        IAsyncResult AsyncResult { get; set; }

        /// <summary>
        /// Marks the work aborted and waits for it to end.
        /// </summary>
        void AbortWait();
    }

    /// <summary>
    /// Handle of asynchronous work that the work polls to learn whether it was aborted.
    /// </summary>
    public class AbortHandle : IAbortHandle
    {
        private volatile bool isAborted;

        public AbortHandle()
        {
        }

        public AbortHandle(Delegate work)
        {
            Work = work;
        }

        /// <summary>
        /// Gets the delegate that runs the work, if any.
        /// </summary>
        public Delegate Work { get; private set; }

        public bool IsAborted
        {
            get { return isAborted; }
        }

        public IAsyncResult AsyncResult { get; set; }

        public void Abort()
        {
            isAborted = true;
        }

        public void AbortWait()
        {
            Abort();
            var result = AsyncResult;
            if (result != null && !result.IsCompleted)
                result.AsyncWaitHandle.WaitOne();
        }

        /// <summary>
        /// Waits up to timeout milliseconds, checking every poll milliseconds, and returns true as soon as the handle is aborted
        /// (false when the time passed without an abort).
        /// </summary>
        public static bool AbortWait(int timeout, int poll, IAbortHandle handle)
        {
            var waited = 0;
            while (waited < timeout)
            {
                if (handle != null && handle.IsAborted)
                    return true;
                Thread.Sleep(Math.Min(poll, timeout - waited));
                waited += poll;
            }
            return handle != null && handle.IsAborted;
        }
    }

    public static class ThreadWait
    {
        /// <summary>
        /// Waits for all handles: none, more than 64, and on STA threads too.
        /// </summary>
        public static void WaitAll(WaitHandle[] handles)
        {
            if (handles == null)
                throw new ArgumentNullException("handles");

            if (handles.Length == 0)
                return;

            if (handles.Length > 64 || Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
            {
                foreach (var handle in handles)
                    handle.WaitOne();
                return;
            }

            WaitHandle.WaitAll(handles);
        }
    }
}
