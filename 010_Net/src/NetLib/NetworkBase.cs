/*
 * Provides a base for a network layer that owns one stream connection and one datagram connection,
 * creates each lazily, and reports every replacement through an overridable hook and a
 * `ConnectionChanged` event. Subclasses supply the real work by overriding `OnInitialize`,
 * `OnDeinitialize` and the network change hooks. `Initialize` and `Deinitialize` serialize on
 * `NET_OP_LOCK` and keep `IsNetworkInitialized` in step with the overrides' results. System
 * address and availability notifications are forwarded to the overrides, and any exception they
 * throw is traced and swallowed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Timers;

namespace NetLib
{
    public class NetworkBase : SharedLib.PropertyChangedBase, INetwork
    {
        private bool isNetworkInitialized;
        private SocketConnection streamConnection;
        private SocketConnection dataGramConnection;
        private Timer connectionTimer;
        private long datarx;
        private long datatx;

        /// <summary>
        /// Guards `Initialize` and `Deinitialize`; it is protected so subclasses can serialize
        /// their own network operations on the same lock.
        /// </summary>
        protected object NET_OP_LOCK = new object();

        public NetworkBase()
        {
            // Static `NetworkChange` events keep a reference to this instance through these
            // handlers for as long as they stay attached.
            NetworkChange.NetworkAddressChanged += NetworkAddressChanged;
            NetworkChange.NetworkAvailabilityChanged += NetworkAvailabilityChanged;
        }

        public event EventHandler<ConnectionChangedArgs> ConnectionChanged;

        public virtual SocketConnection StreamConnection
        {
            get
            {
                // The first read creates the connection and reports it as a change from null. Only
                // `ConnectionChanged` is raised on this path, not `PropertyChanged`. If the setter
                // later stores null, the next read creates a fresh connection.
                if (streamConnection == null)
                {
                    streamConnection = new SocketConnection();
                    RaiseConnectionChanged(null, streamConnection);
                }

                return streamConnection;
            }
            protected set
            {
                // The old value is captured before overwrite so listeners receive both the
                // outgoing and the incoming connection.
                var previous = streamConnection;
                streamConnection = value;
                RaisePropertyChanged("StreamConnection");
                RaiseConnectionChanged(previous, value);

            }
        }

        public virtual SocketConnection DataGramConnection
        {
            get
            {
                if (dataGramConnection == null)
                {
                    // The datagram connection is an IPv4 UDP socket, whereas the stream connection
                    // uses the parameterless `SocketConnection` constructor.
                    dataGramConnection = new SocketConnection(System.Net.Sockets.AddressFamily.InterNetwork,
                        System.Net.Sockets.SocketType.Dgram,
                        System.Net.Sockets.ProtocolType.Udp);

                    RaiseConnectionChanged(null, dataGramConnection);
                }

                return dataGramConnection;
            }
            protected set
            {
                var previous = dataGramConnection;
                dataGramConnection = value;
                RaisePropertyChanged("DataGramConnection");
                RaiseConnectionChanged(previous, value);
            }
        }

        public IEnumerable<NetworkInterface> NetworkInterfaces
        {
            get
            {
                // Only interfaces reported as Ethernet are kept, and each read takes a new
                // snapshot as a list. Wireless, loopback and other interface types are excluded.
                return (from nic in NetworkInterface.GetAllNetworkInterfaces()
                        where nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet
                        select nic).ToList();
            }
        }

        /// <summary>
        /// Gets a boolean value that indicates whether any network connection is available
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                return NetworkInterface.GetIsNetworkAvailable();
            }
        }

        public Timer ConnectionTimer
        {
            get
            {
                // Created lazily with default settings. Nothing here starts it or attaches an
                // Elapsed handler.
                if (connectionTimer == null)
                {
                    connectionTimer = new Timer();
                }

                return connectionTimer;
            }
        }
 
        public bool IsNetworkInitialized
        {
            get { return isNetworkInitialized; }
            protected set
            {
                isNetworkInitialized = value;
                RaisePropertyChanged("IsNetworkInitialized");
            }
        }

        public long DataTX
        {
            get { return datatx; }
            protected set
            {
                datatx = value;
                RaisePropertyChanged("DataTX");
            }
        }

        public long DataRX
        {
            get { return datarx; }
            protected set
            {
                datarx = value;
                RaisePropertyChanged("DataRX");
            }
        }

        IConnection INetwork.StreamConnection
        {
            get
            {
                return StreamConnection;
            }
            set
            {
                // The cast throws `InvalidCastException` for any `IConnection` that is not a
                // `SocketConnection`; null passes the cast and clears the field.
                StreamConnection = (SocketConnection)value;
            }
        }

        IConnection INetwork.DataGramConnection
        {
            get
            {
                return DataGramConnection;
            }
            set
            {
                DataGramConnection = (SocketConnection)value;
            }
        }

        private void NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            try
            {
                // Exceptions from the override are caught here so none escape into the system
                // notification thread; they are only written to the trace.
                OnNetworkAvailabilityChanged(sender, e);
            }

            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("NetworkBase:NetworkAvailabilityChanged {0}", ex.ToString()));
            }
        }

        private void NetworkAddressChanged(object sender, EventArgs e)
        {
            try
            {
                OnNetworkAddressChanged(sender, e);
            }

            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("NetworkBase:NetworkAddressChanged {0}", ex.ToString()));
            }
        }

        public void Initialize()
        {
            lock (NET_OP_LOCK)
            {
                // Runs under `NET_OP_LOCK`, so it cannot interleave with `Deinitialize` on another
                // thread. With the base `OnInitialize`, the flag always ends false and
                // `Deinitialize` runs.
                IsNetworkInitialized = OnInitialize();

                if (!IsNetworkInitialized)
                    Deinitialize();
            }
        }

        public void Deinitialize()
        {
            lock (NET_OP_LOCK)
            {
                // A successful `OnDeinitialize` forces the flag to false; a failed one leaves it
                // at its previous value. For example, true with a failed teardown stays true.
                // `PropertyChanged` fires either way.
                IsNetworkInitialized = !OnDeinitialize() && IsNetworkInitialized;
            }

        }

        protected virtual void OnNetworkConnectionChanged(SocketConnection oldConnection, SocketConnection newConnection)
        {

        }

        protected virtual void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {

        }

        protected virtual void OnNetworkAddressChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Returning true marks the network initialized. The base returns false, so subclasses must
        /// override it for `Initialize` to succeed.
        /// </summary>
        protected virtual bool OnInitialize()
        {
            return false;
        }

        /// <summary>
        /// Returning true clears the initialized flag in `Deinitialize`; false leaves the flag as
        /// it was.
        /// </summary>
        protected virtual bool OnDeinitialize()
        {
            return false;
        }

        protected void RaiseConnectionChanged(SocketConnection oldConnection, SocketConnection newConnection)
        {
            try
            {
                // The override runs before external subscribers. Each stage has its own try block,
                // so a failing override still lets the event fire.
                OnNetworkConnectionChanged(oldConnection, newConnection);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("NetworkBase:OnNetworkConnectionChanged:{0}", ex.ToString()));
            }

            // A local copy means a handler unsubscribing concurrently cannot turn the delegate
            // null between the check and the call.
            var connectionChanged = ConnectionChanged;
            if (connectionChanged != null)
            {
                try
                {
                    connectionChanged(this, new ConnectionChangedArgs(oldConnection, newConnection));
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("NetworkBase:ConnectionChanged:{0}", ex.ToString()));
                }
            }
        }
    }
}
