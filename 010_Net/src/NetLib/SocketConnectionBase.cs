/*
 * Provides an abstract, property-notifying wrapper around a `Socket` that adds connection state
 * tracking, chunk and keep-alive settings, and a family of events. Public `Connect`, `Send` and
 * `Receive` overloads all funnel into protected virtual methods. Subclasses override these,
 * because most base versions throw `NotSupportedException`; the abstract `OnReceive` and
 * `OnReceiveFrom` supply the receive loop. `Receive()` runs that loop on an asynchronous delegate,
 * guarded by `OP_LOCK`, and `ReceiveCallBack` clears `IsReceiving` when it ends. Most events fire
 * each subscriber separately through `BeginInvoke`, and the completion callbacks route handler
 * exceptions into `OnHandledException`. That method traces or re-raises them depending on two
 * flags that both default to false.
 */
using System;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Timers;

namespace NetLib
{
    public abstract class SocketConnectionBase : SharedLib.PropertyChangedNotificator, IConnection
    {
        #region : Types & Constructors :

        /// <summary>
        /// Every other constructor chains here, so the socket is never null afterwards. The
        /// connection state is seeded from the socket, so an already connected socket starts as
        /// connected.
        /// </summary>
        public SocketConnectionBase(Socket socket)
        {
            if (socket == null)
                throw new ArgumentNullException("Connection Socket may not be null");

            Socket = socket;
            // If the socket is already connected, this raises `EndpointConnected` during
            // construction, when no handlers can yet be attached.
            IsConnected = socket.Connected;
        }

        /// <summary>
        /// Defaults to an IPv4 TCP stream socket.
        /// </summary>
        public SocketConnectionBase() : this(new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
        {

        }

        public SocketConnectionBase(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType)
            : this(new Socket(addressFamily, socketType, protocolType))
        {

        }

        /// <summary>
        /// Rebuilds a socket from `SocketInformation`, such as one duplicated from another process.
        /// </summary>
        public SocketConnectionBase(SocketInformation socketInformation)
            : this(new Socket(socketInformation))
        {

        }

        #endregion

        #region : Events :

        public event EndpointEventDelegate EndpointConnected;
        public event ConnectionEventDelegate EndpointDisconnected;
        public event EndpointEventDelegate EndpointBound;
        public event EndpointEventDelegate EndpointConnecting;
        public event EndpointEventDelegate EndpointConnectionFailed;

        public event SentRecieveDelegate Sent;
        public event SentRecieveDelegate Received;

        public event SendingReceivingDelegate Sending;
        public event SendingReceivingDelegate Receiving;

        public event ConnectionExceptionDelegate Exception;

        public event NewConnectionDelegate NewConnection;

        #endregion

        #region : Properties :

        public Socket Socket
        {
            get { return socket; }
            protected set
            {
                socket = value;
            }
        }

        public bool IsConnected
        {
            // Both the stored flag and the socket's own `Connected` value must be true. A dropped
            // socket therefore reads as disconnected even though no disconnect event was raised.
            get { return isConnected & Socket.Connected; }
            protected set
            {
                // Events fire only on a real transition, compared against the stored flag rather
                // than the socket. On true to false, disconnect handlers are started
                // asynchronously. On false to true, the connected event gets the socket's remote
                // endpoint, and `RaiseConnectedEvent` throws if that endpoint is null.
                bool previous = isConnected;

                isConnected = value;
                RaisePropertyChanged("IsConnected");

                if (!value & previous != value)
                    RaiseDisconnectedEvent();

                else if (value & previous != value)
                    RaiseConnectedEvent(Socket.RemoteEndPoint);
            }
        }

        public bool IsConnecting
        {
            get { return isConnecting; }
            protected set
            {
                isConnecting = value;
                RaisePropertyChanged("IsConnecting");
            }
        }

        public virtual ulong BytesSent
        {
            get { return dataBytesSent; }
            protected set
            {
                dataBytesSent = value;
                RaisePropertyChanged("BytesSent");
            }
        }

        public virtual ulong BytesReceived
        {
            get { return dataBytesRecieved; }
            protected set
            {
                dataBytesRecieved = value;
                RaisePropertyChanged("BytesReceived");
            }
        }

        public int ReceiveBufferSize
        {
            get
            {
                // No field backs this property; it reads and writes the operating system buffer
                // size on the socket directly.
                return (int)Socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer);
            }

            set
            {
                Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, value);
                RaisePropertyChanged("ReceiveBufferSize");
            }
        }

        public int SendBufferSize
        {
            get
            {
                return (int)Socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer);
            }

            set
            {
                Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, value);
                RaisePropertyChanged("SendBufferSize");
            }
        }

        public bool IsChunkingSupported
        {
            get { return isChunkingSupported; }
            protected set
            {
                isChunkingSupported = value;
                RaisePropertyChanged("IsChunkingSupported");
            }
        }

        public uint ReceiveChunkSize
        {
            get { return recieveChunkSize; }
            set
            {
                // Values below 8192 are rejected, so the setter keeps the minimum and the initial
                // 65536 default in range. For example, 4096 throws, while 8192 is accepted.
                if (value < 8192)
                    throw new ArgumentException("Invalid chunck size. Minimum value is 8192 bytes", "ReceiveChunkSize");

                recieveChunkSize = value;
                RaisePropertyChanged("ReceiveChunkSize");
            }
        }

        public uint SendChunkSize
        {
            get { return sendChunckSize; }
            set
            {
                if (value < 8192)
                    throw new ArgumentException("Invalid chunck size. Minimum value is 8192 bytes", "SendChunkSize");


                sendChunckSize = value;
                RaisePropertyChanged("SendChunkSize");
            }
        }

        public bool IsChunckingEnabled
        {
            get { return isChunckingEnabeled; }
            set
            {
                // Support is fixed by subclasses through the protected setter and starts false.
                // Until a subclass turns it on, any assignment here throws, even assigning false.
                if (!IsChunkingSupported)
                    throw new ArgumentException("Chunking is not supported by this connection type", "IsChunckingEnabled");

                isChunckingEnabeled = value;
                RaisePropertyChanged("IsChunckingEnabled");
            }
        }

        public bool IsReceiving
        {
            get
            {
                // Reads and writes take `OP_LOCK` so that `Receive` and `ReceiveCallBack` see a
                // consistent value across threads.
                lock (OP_LOCK)
                {
                    return isReceiving;
                }
            }
            protected set
            {
                lock (OP_LOCK)
                {
                    isReceiving = value;
                    RaisePropertyChanged("IsReceiving");
                }
            }
        }

        public bool NoDelay
        {
            get { return Socket.NoDelay; }
            set
            {
                Socket.NoDelay = value;
                RaisePropertyChanged("NoDelay");
            }
        }

        public bool KeepAlive
        {
            // The field is stored before `SetKeepAlive` runs, so it changes even if applying the
            // option to the socket fails.
            get { return keepAlive; }
            set
            {
                keepAlive = value;
                SetKeepAlive(Socket, value, KeepAliveTimeOut, KeepAliveInterval);
                RaisePropertyChanged("KeepAlive");
            }
        }

        public uint KeepAliveTimeOut
        {
            get { return keepAliveTimeOut; }
            set
            {
                // Unlike `KeepAlive`, the socket is updated first, so the field keeps its old
                // value if `SetKeepAlive` throws.
                SetKeepAlive(Socket, KeepAlive, value, KeepAliveInterval);
                keepAliveTimeOut = value;
                RaisePropertyChanged("KeepAliveTimeOut");
            }
        }

        public uint KeepAliveInterval
        {
            get { return keepAliveInterval; }
            set
            {
                SetKeepAlive(Socket, KeepAlive, KeepAliveTimeOut, value);
                keepAliveInterval = value;
                RaisePropertyChanged("KeepAliveInterval");
            }
        }

        public bool RaiseHandledExceptions
        {
            get { return raiseHandledExceptions; }
            set
            {
                raiseHandledExceptions = value;
                RaisePropertyChanged("RaiseHandledExceptions");
            }
        }

        public bool TraceHandledExceptions
        {
            get { return traceHandledExceptions; }
            set
            {
                traceHandledExceptions = value;
                RaisePropertyChanged("TraceHandledExceptions");
            }
        }

        #endregion

        #region : Methods :

        public virtual void ShutDown(SocketShutdown how)
        {
            // Only shuts down the chosen direction; `IsConnected` and the events are left
            // unchanged.
            Socket.Shutdown(how);
        }

        public virtual void Close()
        {
            // Marking the connection false afterwards raises `EndpointDisconnected` only if it was
            // previously marked connected.
            Socket.Close();
            IsConnected = false;
        }

        public virtual void Close(int timeOut)
        {
            Socket.Close(timeOut);
            IsConnected = false;
        }

        public virtual void Connect(string ipAddress, int port)
        {
            // `IPAddress.Parse` accepts literal addresses only, so a host name throws
            // `FormatException` before any connect attempt.
            ConnectInternal(new IPEndPoint(IPAddress.Parse(ipAddress), port));
        }

        public virtual void Connect(EndPoint remoteEP)
        {
            ConnectInternal(remoteEP);
        }

        public virtual void Connect(IPAddress address, int port)
        {
            ConnectInternal(new IPEndPoint(address, port));
        }

        public virtual void Disconnect(bool reuseSocket)
        {
            // With `reuseSocket` true, the same `Socket` can later be connected again through
            // `Connect`, which sets `IsConnected` back to true.
            Socket.Disconnect(reuseSocket);
            IsConnected = false;
        }

        public virtual int Send(byte[] buffer)
        {
            // The whole buffer is sent from offset 0. A null buffer fails on `buffer.Length`
            // before `InternalSend` is reached.
            return InternalSend(buffer, 0, buffer.Length, SocketFlags.None);
        }

        public virtual int Send(byte[] buffer, SocketFlags socketFlags)
        {
            return InternalSend(buffer, 0, buffer.Length, socketFlags);
        }

        public virtual int Send(byte[] buffer, int size, SocketFlags socketFlags)
        {
            return InternalSend(buffer, 0, size, socketFlags);
        }

        public virtual int Send(byte[] buffer, int offset, int size, SocketFlags socketFlags)
        {
            return InternalSend(buffer, offset, size, socketFlags);
        }

        public virtual int SendTo(byte[] buffer, ref EndPoint remoteEP)
        {
            // `remoteEP` is passed by reference so an override of `InternalSendTo` can update it.
            return InternalSendTo(buffer, 0, buffer.Length, SocketFlags.None, ref remoteEP);
        }

        public void Bind(EndPoint localEP)
        {
            // `EndpointBound` is raised only after the bind succeeds. It carries the endpoint as
            // requested, so an endpoint with port 0 is reported as 0, not as the port the system
            // chose.
            Socket.Bind(localEP);
            RaiseBoundEvent(localEP);
        }

        public void Bind(string address, int port)
        {
            Bind(IPAddress.Parse(address), port);
        }

        public void Bind(IPAddress address, int port)
        {
            Bind(new IPEndPoint(address, port));
        }

        public void Listen(int backlog)
        {
            Socket.Listen(backlog);
        }

        public virtual int Receive(byte[] buffer)
        {
            return ReceiveInternal(buffer, 0, buffer.Length, SocketFlags.None);
        }

        public virtual int Receive(byte[] buffer, int size, SocketFlags socketFlags)
        {
            return ReceiveInternal(buffer, 0, size, socketFlags);

        }

        public virtual int Receive(byte[] buffer, int offset, int size, SocketFlags socketFlags)
        {
            return ReceiveInternal(buffer, offset, size, socketFlags);
        }

        public virtual void Receive()
        {
            // The first check gives callers a clear exception without taking the lock. The second
            // check inside the lock closes the window where two threads both pass the first one.
            if (IsReceiving)
            {
                throw new ArgumentException("Receiving is already started on this connection.");
            }

            lock (OP_LOCK)
            {
                if (!IsReceiving)
                {
                    Action receiveProcRef;

                    // Datagram sockets use the `OnReceiveFrom` loop and all others use
                    // `OnReceive`. The delegate is passed as the async state so `ReceiveCallBack`
                    // can call `EndInvoke` on it.
                    if (Socket.SocketType == SocketType.Dgram)
                        receiveProcRef = OnReceiveFrom;

                    else
                        receiveProcRef = OnReceive;

                    receiveProcRef.BeginInvoke(ReceiveCallBack, receiveProcRef);
                    // Set after `BeginInvoke` but still inside `OP_LOCK`. `ReceiveCallBack` needs
                    // the same lock to clear the flag, so a loop that ends at once still cannot
                    // clear it before it is set.
                    IsReceiving = true;
                }
            }
        }

        #endregion

        #region : Internal :

        protected abstract void OnReceiveFrom();
        protected abstract void OnReceive();

        /// <summary>
        /// The base versions of these four methods throw, so the matching public `Send`, `SendTo`
        /// and `Receive(byte[]…)` overloads work only when a subclass overrides them.
        /// </summary>
        protected virtual int InternalSend(byte[] buffer, int offset, int size, SocketFlags socketFlags)
        {
            throw new NotSupportedException();
        }

        protected virtual int InternalSendTo(byte[] buffer, int offset, int size, SocketFlags socketFlags, ref EndPoint remoteEp)
        {
            throw new NotSupportedException();
        }

        protected virtual int ReceiveInternal(byte[] buffer, int offset, int size, SocketFlags socketFlags)
        {
            throw new NotSupportedException();
        }

        protected virtual int ReceiveFromInternal(byte[] buffer, int offset, int size, SocketFlags socketFlags, ref EndPoint remoteEP)
        {
            throw new NotSupportedException();
        }

        protected virtual void ConnectInternal(EndPoint remoteEP)
        {
            try
            {
                // Only a `SocketException` resets the state before being rethrown; any other
                // exception propagates with the state unchanged. Success raises
                // `EndpointConnected` through the `IsConnected` setter.
                Socket.Connect(remoteEP);
                IsConnected = true;
            }
            catch (SocketException ex)
            {
                IsConnected = false;
                throw ex;
            }
        }

        protected void RaiseConnectedEvent(EndPoint endpoint)
        {
            if (endpoint == null)
            {
                throw new ArgumentNullException("endpoint");
            }

            // Unlike the disconnect, new connection, sending, receiving and exception events, the
            // connected, connecting, failed, bound, sent and received events run their handlers
            // synchronously on the calling thread.
            EndpointConnected?.Invoke(this, endpoint);
        }

        protected void RaiseConnectingEvent(EndPoint endpoint)
        {
            if (endpoint == null)
            {
                throw new ArgumentNullException("endpoint");
            }

            EndpointConnecting?.Invoke(this, endpoint);
        }

        protected void RaiseConnectionFailedEvent(EndPoint endpoint)
        {
            if (endpoint == null)
            {
                throw new ArgumentNullException("endpoint");
            }

            EndpointConnectionFailed?.Invoke(this, endpoint);
        }

        protected void RaiseBoundEvent(EndPoint endpoint)
        {
            if (endpoint == null)
            {
                throw new ArgumentNullException("endpoint");
            }

            EndpointBound?.Invoke(this, endpoint);
        }

        /// <summary>
        /// The endpoint is only checked for null; `Sent` handlers receive the connection and the
        /// buffer, not the endpoint.
        /// </summary>
        protected void RaiseDataSentEvent(EndPoint endpoint, byte[] buffer)
        {
            if (endpoint == null)
            {
                throw new ArgumentNullException("endpoint");
            }

            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            Sent?.Invoke(this, buffer);
        }

        protected void RaiseDataReceivedEvent(EndPoint endpoint, byte[] buffer)
        {
            if (endpoint == null)
            {
                throw new ArgumentNullException("endpoint");
            }

            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            Received?.Invoke(this, buffer);
        }

        protected void RaiseNewConnectionEvent(System.Net.Sockets.Socket clientSocket)
        {
            if (clientSocket == null)
            {
                throw new ArgumentNullException("clientSocket");
            }

            // Each handler is started on its own through `BeginInvoke`, so a slow or failing
            // handler cannot block the others or the caller. The handler itself is the async
            // state, so `NewConnectionEventCallBack` can end the right invocation.
            NewConnectionDelegate newConnectionEvent = NewConnection;

            if (newConnectionEvent != null)
            {
                // Raise Events on all connected slots
                foreach (NewConnectionDelegate handler in newConnectionEvent.GetInvocationList())
                {
                    handler.BeginInvoke(this, clientSocket, NewConnectionEventCallBack, handler);
                }
            }
        }

        protected void RaiseDisconnectedEvent()
        {
            // Raised from the `IsConnected` setter, so disconnect handlers run asynchronously and
            // may still be running after `Close` or `Disconnect` returns.
            ConnectionEventDelegate disconnectEvent = EndpointDisconnected;

            if (disconnectEvent != null)
            {
                // Raise Events on all connected slots
                foreach (ConnectionEventDelegate handler in disconnectEvent.GetInvocationList())
                {
                    handler.BeginInvoke(this, DisconnectEventCallBack, handler);
                }
            }
        }

        protected void RaiseDataSendingEvent(EndPoint endpoint, byte[] buffer, int offset, int totalDatSize, int dataLeft)
        {
            if (endpoint == null)
            {
                throw new ArgumentNullException("endpoint");
            }

            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            SendingReceivingDelegate sendingEvent = Sending;

            if (sendingEvent != null)
            {
                // Raise Events on all connected slots
                foreach (SendingReceivingDelegate handler in sendingEvent.GetInvocationList())
                {
                    // `buffer`, `offset`, `totalDatSize` and `dataLeft` are passed unchanged.
                    // Handlers run asynchronously, so they may see the buffer after the sender has
                    // reused it.
                    handler.BeginInvoke(this, buffer, offset, totalDatSize, dataLeft, DataSendingEventCallBack, handler);
                }
            }
        }

        protected void RaiseDataReceivingEvent(EndPoint endpoint, byte[] buffer, int offset, int totalDatSize, int dataLeft)
        {
            if (endpoint == null)
            {
                throw new ArgumentNullException("endpoint");
            }

            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            SendingReceivingDelegate receivingEvent = Receiving;

            if (receivingEvent != null)
            {
                // Raise Events on all connected slots
                foreach (SendingReceivingDelegate handler in receivingEvent.GetInvocationList())
                {
                    handler.BeginInvoke(this, buffer, offset, totalDatSize, dataLeft, DataReceivingEventCallBack, handler);
                }
            }
        }

        protected void RaiseExceptionEvent(Exception ex)
        {
            if (ex == null)
            {
                throw new ArgumentNullException("ex");
            }

            // Each exception handler is started asynchronously. A handler that throws is routed
            // back through `ExceptionEventCallBack` into `OnHandledException`.
            ConnectionExceptionDelegate exceptionEvent = Exception;

            if (exceptionEvent != null)
            {
                // Raise Events on all connected slots
                foreach (ConnectionExceptionDelegate handler in exceptionEvent.GetInvocationList())
                {
                    handler.BeginInvoke(this, ex, ExceptionEventCallBack, handler);
                }
            }
        }

        protected void OnHandledException(Exception ex)
        {
            if (ex == null)
            {
                throw new ArgumentNullException("ex");
            }

            // Tracing and raising are independent opt-ins that both default to false. With neither
            // set, handled exceptions are discarded.
            if (TraceHandledExceptions)
            {
                Trace.WriteLine(string.Format("{0} : {1}", this.GetType(), ex));
            }

            if (RaiseHandledExceptions)
            {
                RaiseExceptionEvent(ex);
            }
        }

        #endregion

        #region : HANDLERS :

        private void DisconnectEventCallBack(IAsyncResult result)
        {
            try
            {
                // `EndInvoke` rethrows any exception the handler threw, so handler failures
                // surface here. The same pattern is repeated in each callback below.
                ConnectionEventDelegate del = result.AsyncState as ConnectionEventDelegate;

                if (del != null)
                {
                    del.EndInvoke(result);
                }
            }

            catch (Exception ex)
            {
                OnHandledException(ex);
            }
        }

        private void DataReceivingEventCallBack(IAsyncResult result)
        {
            try
            {
                SendingReceivingDelegate del = result.AsyncState as SendingReceivingDelegate;

                if (del != null)
                {
                    del.EndInvoke(result);
                }
            }

            catch (Exception ex)
            {
                OnHandledException(ex);
            }
        }

        private void DataSendingEventCallBack(IAsyncResult result)
        {
            try
            {
                SendingReceivingDelegate del = result.AsyncState as SendingReceivingDelegate;

                if (del != null)
                {
                    del.EndInvoke(result);
                }
            }

            catch (Exception ex)
            {
                OnHandledException(ex);
            }
        }

        private void NewConnectionEventCallBack(IAsyncResult result)
        {
            try
            {
                NewConnectionDelegate del = result.AsyncState as NewConnectionDelegate;

                if (del != null)
                {
                    del.EndInvoke(result);
                }
            }

            catch (Exception ex)
            {
                OnHandledException(ex);
            }
        }

        private void ExceptionEventCallBack(IAsyncResult result)
        {
            try
            {
                ConnectionExceptionDelegate del = result.AsyncState as ConnectionExceptionDelegate;

                if (del != null)
                {
                    del.EndInvoke(result);
                }
            }

            catch (Exception ex)
            {
                OnHandledException(ex);
            }
        }

        private void ReceiveCallBack(IAsyncResult result)
        {
            try
            {
                Action del = result.AsyncState as Action;

                if (del != null)
                {
                    // Ending the invocation surfaces any exception from `OnReceive` or
                    // `OnReceiveFrom`, which then goes to `OnHandledException`.
                    del.EndInvoke(result);
                }
            }

            catch (Exception ex)
            {
                OnHandledException(ex);
            }

            finally
            {
                // Runs whether the receive loop ended normally or failed, so `Receive()` can be
                // called again afterwards.
                lock (OP_LOCK)
                {
                    // Check status
                    if (IsReceiving)
                    {
                        IsReceiving = false;
                    }
                }
            }
        }

        #endregion

        #region : Internal Fields :

        /// <summary>
        /// Underlying Socket object
        /// </summary>
        protected Socket socket;
        /// <summary>
        /// These two counters are exposed through the `BytesSent` and `BytesReceived` properties;
        /// nothing in this class updates them.
        /// </summary>
        protected ulong dataBytesSent;
        protected ulong dataBytesRecieved;

        /// <summary>
        /// The raw connection flag. `IsConnected` also requires `Socket.Connected`, and its setter
        /// compares against this field to detect transitions.
        /// </summary>
        protected bool isConnected;
        protected bool isConnecting;
        protected bool isReceiving;

        protected bool isChunckingEnabeled;

        public static void SetKeepAlive(Socket socket, bool on, uint time, uint interval)
        {
            if (socket == null)
            {
                throw new ArgumentNullException("socket");
            }

            // Array to hold input values
            byte[] inOptionValues = new byte[sizeof(uint) * 3];

            // Pack input into byte struct
            BitConverter.GetBytes((uint)(on ? 1 : 0)).CopyTo(inOptionValues, 0);
            BitConverter.GetBytes(time).CopyTo(inOptionValues, sizeof(uint));
            BitConverter.GetBytes(interval).CopyTo(inOptionValues, sizeof(uint) * 2);

            // Create bytestruct for result (bytes pending on server socket)
            var outOptionValues = BitConverter.GetBytes(0);

            // The standard keep-alive socket option is also set, so the flag is applied even where
            // only that option is honored.
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, on);
            socket.IOControl(IOControlCode.KeepAliveValues, inOptionValues, outOptionValues);
        }

        #endregion


        protected bool isChunkingSupported;

        protected bool keepAlive;

        protected bool raiseHandledExceptions;

        protected bool traceHandledExceptions;

        /// <summary>
        /// Both chunk sizes start at 65536 bytes, above the 8192-byte minimum that their setters
        /// enforce.
        /// </summary>
        protected uint recieveChunkSize = 65536;

        protected uint sendChunckSize = 65536;

        /// <summary>
        /// Keep-alive time and interval defaults in milliseconds. They reach the socket only when
        /// `KeepAlive`, `KeepAliveTimeOut` or `KeepAliveInterval` is assigned.
        /// </summary>
        protected uint keepAliveTimeOut = 250;

        protected uint keepAliveInterval = 150;

        /// <summary>
        /// Guards `isReceiving` and the start and end of the receive loop; it is protected so
        /// subclasses can take the same lock.
        /// </summary>
        protected object OP_LOCK = new object();
    }
}
