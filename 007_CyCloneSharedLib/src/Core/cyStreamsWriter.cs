/*
 * Writes one buffer to every registered stream in parallel and keeps the streams that succeed. Add
 * puts each stream into both Actions and the list under opLock so the two stay paired. Write
 * starts every action, waits for all of them, adds count once per successful stream to
 * LastWriteAmount and then drops the failed ones through SetFailed.
 */
using System.IO;
using System.Threading;
using NetLib;
using CoreLib.Threading;
using CoreLib.Collections;

namespace CyClone.Core
{
    public class cyStreamsWriter : cyStreamsHandlerBase, IcyStreamsWriter
    {
        public void Add(Stream stream)
        {
            lock (opLock)
            {
                this.Actions.Add(stream, new StreamAction(stream));
                base.Add(stream);
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            this.LastWriteAmount = 0;
            var events = new WaitHandle[this.Actions.Count];
            var i = 0;

            foreach (StreamAction value in Actions.Values)
            {
                events[i] = value.ResetEvent;
                i++;

                value.BginWrite(buffer, offset, count);
            }

            ThreadWait.WaitAll(events);

            foreach (StreamAction value in this.Actions.Values)
            {
                if (value.IsSucessfull)
                {
                    // Example: count 1000 with two of three streams succeeding gives 2000.
                    LastWriteAmount += count;
                }
            }

            SetFailed();
        }
    }
}
