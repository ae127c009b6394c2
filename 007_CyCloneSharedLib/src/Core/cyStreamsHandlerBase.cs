/*
 * Fans stream operations out to a set of streams, which the class holds as the list itself, each
 * paired with an action object in Actions. Close, SetLength and Seek share one pattern under
 * opLock: zero LastWriteAmount, start the operation on every action while collecting its
 * ResetEvent, wait for all of them, then call SetFailed. SetFailed drops each stream whose action
 * did not succeed and records its last error in FailedStreams. The writing itself is left to
 * subclasses; AsyncWrite runs the three-argument Write through a cached delegate, and here Add,
 * SelectStreams and both Write overloads throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CoreLib;
using CoreLib.Collections;
using CoreLib.Threading;
using NetLib;
using SharedLib.Dispatcher;
using TransformLib.Cloning;
using System.Threading;

namespace CyClone.Core
{
    public abstract class cyStreamsHandlerBase : List<Stream>
    {
        /// <summary>
        /// Guards Actions, the stream list and FailedStreams; it is protected so subclass methods
        /// such as Add take the same lock.
        /// </summary>
        protected object opLock = new object();
        
        #region Properties

        /// <summary>
        /// Created on first access; the getter itself takes no lock.
        /// </summary>
        public Dictionary<Stream, Exception> FailedStreams
        {
            get
            {
                if (failedStreams == null)
                {
                    failedStreams = new Dictionary<Stream, Exception>();
                }

                return failedStreams;
            }
        }
        private Dictionary<Stream, Exception> failedStreams;

        /// <summary>
        /// Keyed by stream; each action supplies the ResetEvent that the fan-out methods wait on,
        /// so a stream without an entry is never touched by them.
        /// </summary>
        public Dictionary<Stream, IcyAction> Actions
        {
            get
            {
                if (actions == null)
                {
                    actions = new Dictionary<Stream, IcyAction>();
                }

                return actions;
            }
        }
        private Dictionary<Stream, IcyAction> actions;

        /// <summary>
        /// Zeroed at the start of each fan-out; Close, SetLength and Seek leave it at zero, and
        /// only writes add to it.
        /// </summary>
        public long LastWriteAmount { get; protected set; }
        IAsyncResult Result { get; set;}
        /// <summary>
        /// Built once from Write(byte[], int, int) so that BeginInvoke in AsyncWrite and EndInvoke
        /// in EndWriteAsync use the same delegate instance.
        /// </summary>
        Action<byte[], int, int> WriteDelegate
        {
            get
            {
                if (writeDelegate == null)
                {
                    writeDelegate = Write;
                }
                return writeDelegate;
            }
        }
        Action<byte[], int, int> writeDelegate;

        #endregion

        #region Methods

        /// <summary>
        /// Hides List.Remove so the stream's action goes too; otherwise later fan-outs would still
        /// start and wait on it.
        /// </summary>
        new public void Remove(Stream stream)
        {
            lock (opLock)
            {
                if (Actions.ContainsKey(stream))
                {
                    Actions.Remove(stream);
                }

                base.Remove(stream);
            }
        }

        public void Reset()
        {
            lock (opLock)
            {
                this.FailedStreams.Clear();
                this.Actions.Clear();
                this.Clear();
            }
        }

        public void Close()
        {
            lock (opLock)
            {
                this.LastWriteAmount = 0;

                // Sized from Actions.Count, and each action fills exactly one slot, so the index
                // stays within bounds.
                var events = new WaitHandle[Actions.Count];
                var i = 0;

                foreach (StreamAction value in Actions.Values)
                {
                    events[i] = value.ResetEvent;
                    i++;

                    value.BeginClose();
                }

                ThreadWait.WaitAll(events);

                this.SetFailed();
            }
        }

        public void SetLength(long length)
        {
            lock (opLock)
            {
                this.LastWriteAmount = 0;

                var events = new WaitHandle[Actions.Count];
                var i = 0;

                foreach (StreamAction value in Actions.Values)
                {
                    events[i] = value.ResetEvent;
                    i++;

                    value.BeginSetLength(length);
                }

                ThreadWait.WaitAll(events);

                this.SetFailed();
            }
        }

        public void Seek(long offset, SeekOrigin origin)
        {
            lock (opLock)
            {
                this.LastWriteAmount = 0;

                var events = new WaitHandle[Actions.Count];
                var i = 0;

                foreach (StreamAction value in Actions.Values)
                {
                    events[i] = value.ResetEvent;
                    i++;

                    value.BeginSeek(offset, origin);
                }

                ThreadWait.WaitAll(events);

                this.SetFailed();
            }
        }

        /// <summary>
        /// The values are copied first because Remove changes Actions, which would break
        /// enumeration of Actions.Values; the lock is re-entrant, so calling this from inside
        /// Close, SetLength or Seek still works.
        /// </summary>
        protected void SetFailed()
        {
            lock (opLock)
            {
                var allActions = new List<StreamAction>();

                foreach (StreamAction value in this.Actions.Values)
                {
                    allActions.Add(value);
                }

                foreach (StreamAction value in allActions)
                {
                    if (!value.IsSucessfull)
                    {
                        this.Remove(value.Stream);
                        // A stream that fails, is added again and then fails a second time would
                        // hit the existing key here, and Dictionary.Add throws on a duplicate key.
                        this.FailedStreams.Add(value.Stream, value.LastError);
                    }
                }
            }
        }

        /// <summary>
        /// Adds amount once per successful action, e.g. amount 512 with three successful actions
        /// gives 1536.
        /// </summary>
        protected void UpdateWriteAmount(long amount) 
        {
            lock (opLock)
            {
                foreach (StreamAction value in this.Actions.Values)
                {
                    if (value.IsSucessfull)
                    {
                        LastWriteAmount += amount;
                    }
                }
            }
        }


        #endregion

        #region Virtual Methods

        /// <summary>
        /// Runs Write on another thread through the cached delegate; the returned IAsyncResult must
        /// be passed to EndWriteAsync, which waits for the write and rethrows any exception it
        /// raised.
        /// </summary>
        public virtual IAsyncResult AsyncWrite(byte[] buffer, int offset, int count, AsyncCallback WriteCallBack, object state)
        {
            return WriteDelegate.BeginInvoke(buffer, offset, count, WriteCallBack,state);
        }

        public virtual void EndWriteAsync(IAsyncResult result)
        {
            WriteDelegate.EndInvoke(result);
        }

        public virtual void Add(Stream stream, ISyncOperation operation)
        {
            throw new NotSupportedException();
        }

        public virtual void SelectStreams()
        {
            throw new NotSupportedException();
        }

        public virtual void Write(byte[] buffer, int offset, int count, List<IcyRemoteFileStream> streamList)
        {
            throw new NotSupportedException();
        }

        public virtual void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
