using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using SharedLib.Commands;
using SharedLib.Dispatcher.Exceptions;

namespace SharedLib.Dispatcher
{
    /// <summary>
    /// Static class for pool dispatcher support.
    /// </summary>
    public static class DispatcherPool
    {
        #region proeprties (get dispatchers & maps)

        static int dispatcherId = 0;
        static object OP_LOCK = new object();

        /// <summary>
        /// Dispatcher pool map, key(int): dispatcher id, value(MessageDispatcherBase): dispatcher object.
        /// </summary>
        static Dictionary<int, MessageDispatcherBase> pool;
        static Dictionary<int, MessageDispatcherBase> Dispatchers
        {
            get
            {
                if (DispatcherPool.pool == null)
                {
                    lock (OP_LOCK)
                    {
                        if (DispatcherPool.pool == null)
                        {
                            DispatcherPool.pool = (new Dictionary<int, MessageDispatcherBase>());
                        }
                    }
                }
                return DispatcherPool.pool;
            }
        }

        /// <summary>
        /// Dispatcher pool destination command map, key(int): dispatcher id, value(Dictionary<int, CommandMap>): command map.
        /// </summary>
        static Dictionary<int, Dictionary<int, CommandMap>> destinationMap;
        static Dictionary<int, Dictionary<int, CommandMap>> DestinationMap
        {
            get
            {
                if (destinationMap == null)
                {
                    lock (OP_LOCK)
                    {
                        if (destinationMap == null)
                        {
                            destinationMap = (new Dictionary<int, Dictionary<int, CommandMap>>());
                        }
                    }
                }
                return destinationMap;
            }
        }

        /// <summary>
        /// Dispatcher pool source command map, key(int): dispatcher id, value(Dictionary<int, CommandMap>): command map.
        /// </summary>
        static Dictionary<int, Dictionary<int, CommandMap>> sourceMap;
        static Dictionary<int, Dictionary<int, CommandMap>> SourceMap
        {
            get
            {
                if (sourceMap == null)
                {
                    lock (OP_LOCK)
                    {
                        if (sourceMap == null)
                        {
                            sourceMap = (new Dictionary<int, Dictionary<int, CommandMap>>());
                        }
                    }
                }
                return sourceMap;
            }
        }

        static Dictionary<int, Dictionary<int, CommandMap>> releaseMap;
        static Dictionary<int, Dictionary<int, CommandMap>> ReleaseMap
        {
            get
            {
                if (releaseMap == null)
                {
                    lock (OP_LOCK)
                    {
                        if (releaseMap == null)
                        {
                            releaseMap = (new Dictionary<int, Dictionary<int, CommandMap>>());
                        }
                    }
                }
                return releaseMap;
            }
        }

        /// <summary>
        /// Gets enumerator for existing dispatchers.
        /// </summary>
        public static IEnumerable<IMessageDispatcher> Pool
        {
            get
            {
                return Dispatchers.Values;
            }
        }
        #endregion

        /// <summary>
        /// Dispatcher unique identifier generator.
        /// Every dispatcher in pool gets this Id, Id generated from this method is thread safe.
        /// This finction uses static version of "Interlocked" class.
        /// </summary>
        /// <returns>thread safe unique identifier for a dispatcher</returns>
        static int GetDispatcherId()
        {
            return Interlocked.Increment(ref dispatcherId);
        }

        /// <summary>
        /// Called from "MessageDispatcherBase.constructor" for adding a (new) dispatcher to pool.
        /// </summary>
        /// <param name="dispatcher">dispatcher to add</param>
        internal static void OnCreate(MessageDispatcherBase dispatcher)
        {
            dispatcher.ThrowDispatcherNull();
            dispatcher.Id = GetDispatcherId();
            Attach(dispatcher);
        }

        /// <summary>
        /// Called from "MessageDispatcherBase.Dispatch(byte[] data)" when dispatcher trys
        /// to pool dispatch a command.
        /// For dispatching a command, targets destination/source dispatcher must be present at
        /// time of calling this method, and also procotolVersion of both dispatchers must be
        /// greater than 0.
        /// </summary>
        /// <param name="dispatcher">the dispatcher Sending the command</param>
        /// <param name="cmd">the command to dispatcher</param>
        /// <param name="rawCommandData">the binary data (completly constructed) for the command</param>
        internal static void OnPoolDispatch(MessageDispatcherBase dispatcher, IDispatcherCommand cmd, byte[] rawCommandData)
        {
            try
            {
                dispatcher.ThrowDispatcherNull();

                MessageDispatcherBase destinationDispatcher;
                if (!TryGet(cmd.DestinationID, out destinationDispatcher))
                    throw new DispatcherException(dispatcher, "Destination dispatcher not found.");

                if (dispatcher.ProtocolVersion <= 0 || destinationDispatcher.ProtocolVersion <= 0)
                    throw new PoolDispatchFailedException("Protocol does not support pool dispatching.");

                //Check for command assignment (no response expected).
                //Commands with no response expected have ReqID set to 0.
                Command command = new Command(cmd);
                if (command.RequestType == RequestsType.NONE)
                {
                    command.RequestID = 0;

                    int originalCmdId = command.Id;

                    int originalCmdSourceId = command.SourceID;
                    int originalCmdDestinationId = command.DestinationID;

                    int localCmdId = destinationDispatcher.GetCommandId();

                    command.Id = localCmdId;
                    command.SourceID = dispatcher.Id;

                    var cmdMap = new CommandMap(
                        originalCmdId, originalCmdSourceId, originalCmdDestinationId,
                        localCmdId, dispatcher.Id);

                    lock (OP_LOCK)
                    {
                        DestinationMap[originalCmdDestinationId].Add(localCmdId, cmdMap);
                        SourceMap[dispatcher.Id].Add(originalCmdId, cmdMap);
                    }
                }
                else
                {
                    CommandMap cmdMap = null;

                    lock (OP_LOCK)
                    {
                        // destinationId is dispatcher (this), sourceId is original sender of request command.
                        DestinationMap.TryGetValue(dispatcher.Id, out Dictionary<int, CommandMap> destinationMap);

                        // destinationId is original requested of request command, sourceId is (this) dispatcher.
                        SourceMap.TryGetValue(dispatcher.Id, out Dictionary<int, CommandMap> sourceMap);

                        // Raw release map for (this) dispatcher
                        ReleaseMap.TryGetValue(dispatcher.Id, out Dictionary<int, CommandMap> releaseMap);

                        // Response of original request command
                        if (destinationMap.TryGetValue(command.RequestID, out cmdMap) &&
                            command.DestinationID == cmdMap.LocalCommandSourceId)
                        {
                            bool removable = false;
                            switch (command.RequestType)
                            {
                                case RequestsType.RESPONSE:
                                    switch (command.State)
                                    {
                                        case CommandStates.ACCEPT:
                                        case CommandStates.FAILCOMPLETED:
                                        case CommandStates.REJECT:
                                        case CommandStates.RESOLVE:
                                        case CommandStates.FAILSTUCK:
                                        case CommandStates.INVALID:
                                            removable = true;
                                            break;
                                    }
                                    break;

                                case RequestsType.OPERATION:
                                    switch (command.OperationState)
                                    {
                                        case OperationState.NONE:
                                        case OperationState.STARTED:
                                        case OperationState.EXECUTING:
                                            break;
                                        default:
                                            removable = true;
                                            break;
                                    }
                                    break;
                            }

                            if (removable)
                            {
                                if (SourceMap.TryGetValue(cmdMap.LocalCommandSourceId, out Dictionary<int, CommandMap> orgCmdMap))
                                    orgCmdMap.Remove(cmdMap.CommandId);

                                destinationMap.Remove(command.RequestID);
                            }

                            //check for a loop abort request (Sent from dispatcher to another dispatcher, then sent back)
                            if (releaseMap.TryGetValue(cmdMap.LocalCommandId, out CommandMap releaseCmd))
                            {
                                releaseMap.Remove(cmdMap.LocalCommandId);
                                return; //takes a RETURN on ABORT
                            }

                            command.SourceID = dispatcher.Id;
                            command.DestinationID = cmdMap.CommandSourceId;
                            command.RequestID = cmdMap.CommandId;
                        }
                        // Request cmd
                        else if (sourceMap.TryGetValue(command.RequestID, out cmdMap)
                            && dispatcher.Id == cmdMap.LocalCommandSourceId)
                        {
                            command.SourceID = dispatcher.Id;
                            command.RequestID = cmdMap.LocalCommandId;
                            command.DestinationID = 0;
                        }
                        else
                        {
                            //didnt dispatch to destination, remote dispatched local response of requested command.
                            //Or, didnt find the destination
                            //I- its impossible because every response is mapped with source and destination with respect to
                            //the request.
                            //II- real situation is that the request dispatcher has terminated.
                            throw new PoolDispatchFailedException("Request map not found");
                        }
                    }
                }

                Buffer.BlockCopy(destinationDispatcher.CommandToBinary(command), 0, rawCommandData,
                    MessageDispatcherBase.BINARY_COMMAND_HEADER_SIZE, MessageDispatcherBase.BINARY_COMMAND_SIZE);

                destinationDispatcher.Send(rawCommandData);
            }
            catch (Exception e)
            {
                throw new PoolDispatchFailedException(e);
            }
        }

        /// <summary>
        /// Called from "MessageDispatcherBase.OnProcess(byte[] data)" when dispatcher
        /// Processes a command and finds out that the command is not meant for this dispatcher.
        /// </summary>
        /// <param name="dispatcher">this dispatcher</param>
        /// <param name="command">the command for dispatching</param>
        internal static void OnPoolProcess(MessageDispatcherBase dispatcher, IDispatcherCommand command)
        {
            try
            {
                dispatcher.ThrowDispatcherNull();
                Get(command.DestinationID).OnProcessCommand(command);
            }
            catch (Exception e)
            {
                throw new PoolProcessFailedException(e);
            }
        }

        /// <summary>
        /// Attaches a dispatcher to pool.
        /// </summary>
        /// <param name="dispatcher">dispatcher for attaching</param>
        public static void Attach(MessageDispatcherBase dispatcher)
        {
            dispatcher.ThrowDispatcherNull();
            lock (OP_LOCK)
            {
                Dispatchers.Add(dispatcher.Id, dispatcher);
                DestinationMap.Add(dispatcher.Id, new Dictionary<int, CommandMap>());
                SourceMap.Add(dispatcher.Id, new Dictionary<int, CommandMap>());
                ReleaseMap.Add(dispatcher.Id, new Dictionary<int, CommandMap>());
                dispatcher.ConnectionStateChanged += OnDispatcherConnectionStateChanged;
            }
        }

        /// <summary>
        /// Detaches (removes) a dispatcher from the pool.
        /// </summary>
        /// <param name="dispatcherId">dispatcher to detach</param>
        /// <returns></returns>
        public static bool Detach(int dispatcherId)
        {
            lock (OP_LOCK)
            {
                Get(dispatcherId).ConnectionStateChanged -= OnDispatcherConnectionStateChanged;
                return
                    Dispatchers.Remove(dispatcherId) &
                           DestinationMap.Remove(dispatcherId) &
                           SourceMap.Remove(dispatcherId) &
                           ReleaseMap.Remove(dispatcherId);
            }
        }

        /// <summary>
        /// Checks existence of a dispatcher in pool.
        /// </summary>
        /// <param name="dispatcher">to check it's existance</param>
        /// <returns>true if dispatcher is in pool</returns>
        public static bool Contains(MessageDispatcherBase dispatcher)
        {
            dispatcher.ThrowDispatcherNull();

            lock (OP_LOCK)
                return Dispatchers.ContainsValue(dispatcher);
        }

        /// <summary>
        /// Checks existence of a dispatcher in pool.
        /// </summary>
        /// <param name="dispatcherId">to check it's existance</param>
        /// <returns>true if dispatcher is in pool</returns>
        public static bool Contains(int dispatcherId)
        {
            lock (OP_LOCK)
                return Dispatchers.ContainsKey(dispatcherId);
        }

        /// <summary>
        /// Gets a dispatcher from pool.
        /// </summary>
        /// <param name="dispatcherId">id of the dispatcher to get</param>
        /// <returns>the dispatcher with given id if existed</returns>
        public static MessageDispatcherBase Get(int dispatcherId)
        {
            lock (OP_LOCK)
                return Dispatchers[dispatcherId];
        }

        public static bool TryGet(int dispatcherId, out MessageDispatcherBase dispatcher)
        {
            dispatcher = null;
            lock (OP_LOCK)
                return Dispatchers.TryGetValue(dispatcherId, out dispatcher);
        }

        /// <summary>
        /// Called when a dispatcher disconnects.
        /// </summary>
        /// <param name="sender">the dispatcher wich disconnect</param>
        /// <param name="connected">true if dispatcher connected</param>
        private static void OnDispatcherConnectionStateChanged(IMessageDispatcher sender, bool connected)
        {
            if (connected)
                return;

            List<IGrouping<int, KeyValuePair<int, CommandMap>>> destinationGrouping;
            List<IGrouping<int, KeyValuePair<int, CommandMap>>> sourceGrouping;

            Monitor.Enter(OP_LOCK);
            try
            {
                destinationGrouping = DestinationMap[sender.Id].GroupBy(x => x.Value.LocalCommandSourceId).ToList();
                DestinationMap[sender.Id].Clear();

                sourceGrouping = SourceMap[sender.Id].GroupBy(x => x.Value.CommandDestinationId).ToList();
                SourceMap[sender.Id].Clear();
            }
            catch { throw; }
            finally { Monitor.Exit(OP_LOCK); }

            foreach (var maps in destinationGrouping)
            {
                var dispatcher = Get(maps.Key);
                foreach (var cm in maps)
                {
                    var cmd = dispatcher.GetCommand(CommandType.OPERATION,
                        RequestsType.OPERATION, 0, true, 0, null);

                    cmd.RequestID = cm.Value.CommandId;
                    cmd.DestinationID = cm.Value.CommandSourceId;
                    cmd.SourceID = cm.Value.CommandDestinationId;
                    cmd.OperationState = OperationState.TERMINATED;

                    try { dispatcher.Send(cmd); }
                    catch (SocketException) { break; }
                }
            }

            foreach (var maps in sourceGrouping)
            {
                var dispatcher = Get(maps.Key);
                foreach (var cm in maps)
                {
                    var cmd = dispatcher.GetCommand(CommandType.OPERATION,
                        RequestsType.ABORT, 0, true, 0, null);

                    var map = cm.Value;

                    cmd.RequestID = map.LocalCommandId;
                    cmd.DestinationID = 0;
                    cmd.SourceID = map.LocalCommandSourceId;

                    lock (OP_LOCK) { ReleaseMap[maps.Key].Add(cmd.RequestID, map); }

                    try { dispatcher.Send(cmd); }
                    catch (SocketException)
                    {
                        lock (OP_LOCK) { ReleaseMap[maps.Key].Remove(cmd.RequestID); }
                        break;
                    }
                }
            }
        }
    }
}
