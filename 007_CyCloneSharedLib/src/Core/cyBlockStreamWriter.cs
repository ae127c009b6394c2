/*
 * Writes one buffer to a chosen subset of streams: for each listed stream it finds that stream's
 * action, starts the write and collects the action's wait handle, then blocks until every handle
 * is signalled. It adds count to LastWriteAmount once for each stream whose action succeeded, then
 * calls SetFailed to move failed streams into FailedStreams.
 */
using System.Collections.Generic;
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
    public class cyBlockStreamWriter : cyStreamsWriter 
    {
        public override void Write(byte[] buffer, int offset, int count, List<IcyRemoteFileStream> streamList)
        {
            this.LastWriteAmount = 0;
            var events = new WaitHandle[streamList.Count];
            var i = 0;

            // Every listed stream must already have an entry in Actions, or the indexer lookup
            // throws.
            foreach (cyRemoteFileStream rem in streamList)
            {
                var value = this.Actions[rem] as StreamAction;

                events[i] = value.ResetEvent;
                i++;

                value.BginWrite(buffer, offset, count);
            }

            ThreadWait.WaitAll(events);

            foreach (cyRemoteFileStream rem in streamList)
            {
                var value = this.Actions[rem] as StreamAction;
                if (value.IsSucessfull)
                {
                    // Example: count 4096 sent to three streams with one failure gives
                    // LastWriteAmount 8192.
                    LastWriteAmount += count;
                }
            }

            SetFailed();
        }
    }
}
