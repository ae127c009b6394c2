/*
 * Fans each write out to several registered streams over one multicast connection. Every
 * registered stream gets a MulticastWriteToStreamAction, and each phase waits on the ResetEvent of
 * every action. Write splits the data into chunks and, for each chunk, arms every receiver, sends
 * once, then waits for every receiver to confirm delivery. SetFailed is called after each phase.
 */
using System;
using System.IO;
using System.Threading;
using CoreLib;
using CoreLib.Threading;
using CoreLib.Collections;
using CyClone.Streams;
using NetLib;
using SharedLib.Dispatcher;
using TransformLib.Cloning;

namespace CyClone.Core
{
    public class cyMultiCastStreamsWriter : cyStreamsHandlerBase, IcyStreamsWriter
    {
        public cyMultiCastStreamsWriter(SocketConnection connection)
        {
            if (connection == null)
            {
                throw new ArgumentException("Multicast connection cannot be null.", "Connection");
            }

            MulticastConnection = connection;
        }


        public SocketConnection MulticastConnection { get; protected set; }

        /// <summary>
        /// The Send runs only after every action has signalled its event following
        /// BeginReceiveData, so each receiver is already armed for this chunk's length and its
        /// stream's write timeout.
        /// </summary>
        private void InternalWrite(byte[] buffer)
        {
            var events = new WaitHandle[Actions.Count];
            var i = 0;

            foreach (MulticastWriteToStreamAction value in Actions.Values)
            {
                events[i] = value.ResetEvent;
                value.BeginReceiveData(buffer.Length, value.Stream.WriteTimeout);
                i++;
            }

            ThreadWait.WaitAll(events);

            this.MulticastConnection.Send(buffer);

            this.SetFailed();

            // A second round of waits confirms delivery before the next chunk is armed.
            WaitDataReceived(buffer.Length);
        }
    
        private void WaitDataReceived(long amount)
        {
            var events = new WaitHandle[Actions.Count];
            var i = 0;

            foreach (MulticastWriteToStreamAction value in Actions.Values)
            {
                events[i] = value.ResetEvent;
                value.BeginWaitReceived();
                i++;
            }

            ThreadWait.WaitAll(events);
            // The full chunk length is credited only once every action has signalled.
            UpdateWriteAmount(amount);
            this.SetFailed();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            this.LastWriteAmount = 0;
            var mcBuffer = cyRemoteFileStream.ExtractBuffer(buffer, offset, count);

            var streamSize = mcBuffer.Length;
            var currentIndex = 0;

            while (streamSize > 0)
            {
                byte[] subBuffer;
                // Chunks are capped at 65500 bytes. A 150000-byte write goes out as 65500, 65500
                // and 19000 bytes, each through a full InternalWrite cycle, and a count of zero
                // sends nothing.
                if (streamSize >= 65500)
                {
                    subBuffer = cyRemoteFileStream.ExtractBuffer(mcBuffer, currentIndex, 65500);
                }
                else
                {
                    subBuffer = cyRemoteFileStream.ExtractBuffer(mcBuffer, currentIndex, streamSize);
                }

                currentIndex += subBuffer.Length;
                streamSize -= subBuffer.Length;

                this.InternalWrite(subBuffer);
            }
        }

        public override void Add(Stream stream, ISyncOperation operation)
        {
            // The action is keyed by its stream, and the loops here cast each Actions value to
            // MulticastWriteToStreamAction.
            this.Actions.Add(stream, new MulticastWriteToStreamAction(stream, operation));
            base.Add(stream);
        }

        public override void SelectStreams()
        {
            var events = new WaitHandle[Actions.Count];
            var i = 0;

            foreach (MulticastWriteToStreamAction value in Actions.Values)
            {
                events[i] = value.ResetEvent;
                i++;

                // Each registered stream is expected to be a cyRemoteFileStream, because its
                // StreamHandle is what gets passed on.
                value.BeginSelectStream((value.Stream as cyRemoteFileStream).StreamHandle);
            }

            ThreadWait.WaitAll(events);

            this.SetFailed();
        }
    }
}
