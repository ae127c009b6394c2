/*
 * Holds a host name, IP address and port for a connection, and each setter raises a change
 * notification through the base class. Endpoint builds an IPEndPoint from these values on every
 * read. A parseable address other than Any is used directly; otherwise the host name is resolved
 * through DNS and the first IPv4 entry is taken. A bad port or any exception yields null. IsValid
 * is only a null check on Endpoint, so reading it can also trigger a DNS lookup.
 */
using System;
using System.Net;
using System.Net.Sockets;
namespace SharedLib.Configuration
{
    [Serializable]
    public class ConnectionSettings : PropertyChangedNotificator
    {
        /// <summary>
        /// NonSerialized means this flag reads false again after binary deserialization.
        /// </summary>
        [NonSerialized]
        bool mboolIsInitialized;
        string hostname;
        string ipAddress;
        int port;
        public string Hostname
        {
            get { return hostname; }
            set { hostname = value;
                RaisePropertyChanged("Hostname");
            }
        }
        public int ServerPort
        {
            get { return port; }
            set { port = value;
                RaisePropertyChanged("ServerPort");
            }
        }
        public IPEndPoint Endpoint
        {
            get
            {
                IPEndPoint point;
                try
                {
                    // With neither value set, the result is null and no lookup happens.
                    if (string.IsNullOrWhiteSpace(IpAddress) && string.IsNullOrWhiteSpace(Hostname))
                    {
                        point = null;
                    }
                    else
                    {
                        IPAddress pAddress = null;
                        // TryParse leaves pAddress null when it fails, so a set Hostname still
                        // reaches the DNS branch below.
                        if (IPAddress.TryParse(IpAddress, out pAddress) || !string.IsNullOrEmpty(Hostname))
                        {
                            if (pAddress == null || pAddress.Equals(IPAddress.Any))
                            {
                                if (string.IsNullOrEmpty(Hostname))
                                {
                                    return null;
                                }
                                // GetHostEntry may throw for unknown names; the catch below turns
                                // that into a null endpoint.
                                var entry = Dns.GetHostEntry(Hostname);
                                foreach (var addr in entry.AddressList)
                                {
                                    if (addr.AddressFamily == AddressFamily.InterNetwork)
                                    {
                                        pAddress = addr;
                                        break;
                                    }
                                }
                            }
                            // Port must lie in 1..65535, so ServerPort 0 or a negative value gives
                            // null even with a resolved address.
                            if (pAddress != null && ServerPort > 0 && ServerPort <= IPEndPoint.MaxPort)
                            {
                                point = new IPEndPoint(pAddress, ServerPort);
                            }
                            else
                            point = null;
                        }
                        else
                        {
                            point = null;
                        }
                    }
                }
                catch
                {
                    // Any failure, DNS included, is reported as null rather than thrown.
                    point = null;
                }
                return point;
            }
        }
        public bool IsInitialized
        {
            get { return mboolIsInitialized; }
            set
            {
                mboolIsInitialized = value;
                RaisePropertyChanged("IsInitialized");
            }
        }
        public string IpAddress
        {
            get { return ipAddress; }
            set
            {
                ipAddress = value;
                RaisePropertyChanged("IpAddress");
            }
        }
        public bool IsValid
        {
            get
            {
                // Each read re-runs the whole Endpoint evaluation.
                if (Endpoint == null)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }
        public override string ToString()
        {
            // Uses Hostname, not IpAddress, so host "srv" and port 8080 give "srv:8080", and an
            // empty host gives ":8080".
            return string.Format("{0}:{1}", Hostname, ServerPort); 
        }
    }
}
