/*
 * Models one queryable game server and fetches its state over UDP. Setting ServerType picks
 * Protocol through GetQueryProtocolType. Query then builds protocol-specific packets through
 * SQRequestFactory, sends them from the shared QuerySocket to IpAddress and QueryPort, answers
 * challenge round trips, and hands the joined reply to a parser for that protocol. The parsers
 * fill the Responses name/value collection and the Players list, and SetInfo maps Responses
 * through FindProperty and FindAlias onto the typed properties, each setter calling
 * RaisePropertyChanged. GetInfo and every QueryTimer tick run Query, DoPing and SetInfo in that
 * order, so the properties reflect the last reply that was parsed. The socket, timer, players,
 * responses, map name and resolved address are left out of serialization; their getters rebuild
 * all of them lazily except the map name, which stays null until the next SetInfo.
 */
using ServerQueryLib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Timers;


namespace ServerQueryLib
{
    /// <summary>
    /// Only fields without NonSerialized survive serialization: host name, ports, password, game
    /// details and flags. After deserialization the socket, timer, players, responses and resolved
    /// address start null, and the lazy getters below recreate them on first use, so a restored
    /// object needs no set-up before Query. The timer comes back disabled with its 1000 ms default,
    /// because RefreshInterval lives in the timer and not in a serialized field.
    /// </summary>
    [Serializable]
    public class SQServer : SharedLib.ItemBase, ISQServer
    {
        /// <summary>
        /// Backing field for QueryTimer; it stays null until that getter runs, which is also where
        /// the Elapsed handler is attached.
        /// </summary>
        [NonSerialized]
        private System.Timers.Timer mQueryTimer;
        /// <summary>
        /// Single UDP socket shared by every Query call on this instance; the QuerySocket getter
        /// creates it with ResponseTimeout as its receive timeout.
        /// </summary>
        [NonSerialized]
        private Socket querySocket;
        /// <summary>
        /// Backing list for Players; the parsers clear and refill it, and FindPlayer updates its
        /// entries in place.
        /// </summary>
        [NonSerialized]
        private ObservableCollection<Player> playersList;
        /// <summary>
        /// Name/value store filled by the parsers, written as Add(value, key). Keys in this
        /// collection type compare without regard to case, and adding a key that already exists
        /// throws, which is why GameSpyParse checks Contains before each Add.
        /// </summary>
        [NonSerialized]
        private Microsoft.VisualBasic.Collection mcollResponses;
        /// <summary>
        /// Serialized, unlike ipAddress, so a restored instance resolves its address again from
        /// this name on the first IpAddress read.
        /// </summary>
        private string mstringHostname;
        [NonSerialized]
        private string mstrServerMapName;
        /// <summary>
        /// Cache behind IpAddress; null means not yet resolved, and the Hostname setter resets it
        /// to null.
        /// </summary>
        [NonSerialized]
        private IPAddress ipAddress;
        private int serverPort;
        private int queryPort;
        private string serverPassword;
        private string serverName;
        private string gameName;
        private string gameType;
        private string gameMode;
        private string version;
        private string minClient;
        private string os;
        private int activePlayers;
        private int maximumPlayers;
        private int minimumPlayers;
        private int privateClients;
        /// <summary>
        /// Milliseconds. Seeds the receive timeout of the IsAlive test socket, and of QuerySocket
        /// at the moment that socket is first created.
        /// </summary>
        private int responseTimeout = 1000;
        private bool isDedicated;
        private bool isPasswordProtected;
        private bool isRanked;
        private bool isMod;
        private bool isAntiCheat;
        private bool isPunkBuster;
        private bool isAllowAnonymous;
        private bool isPure;
        private bool isVoice;
        private bool isAntiLag;
        private bool isFriendlyFire;
        private long ping;
        private string arguments;
        /// <summary>
        /// Normally written through the ServerType setter, which derives it from
        /// GetQueryProtocolType.
        /// </summary>
        private ServerProtocol mintServerProtocol;
        private ServerType mintServerType;
        public SQServer()
        {
        }

        //  Server IP Address
        public IPAddress IpAddress
        {
            // Resolves lazily and caches the result. A literal address string is parsed directly;
            // otherwise DNS is asked and the first listed address is taken. With Hostname null the
            // getter returns null and caches nothing, so callers such as Query and DoPing receive
            // null.
            get
            {
                if (ipAddress == null && mstringHostname != null)
                {
                    IPAddress addr = null;
                    if (!IPAddress.TryParse(Hostname, out addr))
                    {
                        try
                        {
                            // GetHostEntry blocks the calling thread until resolution finishes or
                            // fails.
                            addr = Dns.GetHostEntry(mstringHostname).AddressList[0];

                        }
                        catch
                        {
                            // Any resolution error, including an empty address list, falls back to
                            // the loopback address, so a bad host name leads to queries against
                            // the local machine instead of an exception.
                            addr = IPAddress.Loopback;
                        }
                    }

                    // Cached until Hostname is set again; the notification fires only on this
                    // first resolution, not on later reads.
                    ipAddress = addr;
                    RaisePropertyChanged("IpAddress");
                }
                return ipAddress;
            }
        }
        //Server Hostname(sv_hostname)
        public string GameServerName
        {
            get
            {
                return serverName;
            }
            set
            {
                serverName = value;
                RaisePropertyChanged("GameServerName");
            }
        }
        //  Name Of The Game For Which This Server Is Hosting
        public string GameName
        {
            get
            {
                return gameName;
            }
            set
            {
                gameName = value;
                RaisePropertyChanged("GameName");
            }
        }
        //  Server Game Type(TDM---FFA--SBP---RUSH)
        public string GameType
        {
            get
            {
                return gameType;
            }
            set
            {
                gameType = value;
                RaisePropertyChanged("GameType");
            }
        }
        //  Server Mode(Coop--MP)
        public string GameMode
        {
            get
            {
                return gameMode;
            }
            set
            {
                gameMode = value;
                RaisePropertyChanged("GameMode");
            }
        }
        //  Number of Active Players on the Server
        public int ActivePlayers
        {
            get
            {
                return activePlayers;
            }
            set
            {
                activePlayers = value;
                RaisePropertyChanged("ActivePlayers");
            }
        }
        //  Server Maxium Players Capacity
        public int MaximumPlayers
        {
            get
            {
                return maximumPlayers;
            }
            set
            {
                maximumPlayers = value;
                RaisePropertyChanged("MaximumPlayers");
            }
        }
        //  Minium Players Required To Start Server(BF2 only)
        public int MinimumPlayers
        {
            get
            {
                return minimumPlayers;
            }
            set
            {
                minimumPlayers = value;
                RaisePropertyChanged("MinimumPlayers");
            }
        }
        //  The UDP Protocol Being Used By This Server
        public ServerProtocol Protocol
        {
            get
            {
                return mintServerProtocol;
            }
            set
            {
                mintServerProtocol = value;
                RaisePropertyChanged("Protocol");
            }
        }
        //  Server password in plain text
        public string Password
        {
            get
            {
                return serverPassword;
            }
            set
            {
                serverPassword = value;
                RaisePropertyChanged("Password");
            }
        }
        //  Determines if Password Should Be Used (sv_password)
        public bool IsPasswordProtected
        {
            get
            {
                return isPasswordProtected;
            }
            set
            {
                isPasswordProtected = value;
                RaisePropertyChanged("IsPasswordProtected");
            }
        }
        //  Currently playing map(sv_map)
        public string MapName
        {
            get
            {
                return mstrServerMapName;
            }
            // Marked NonSerialized, unlike the other game details, so a restored instance has a
            // null map until the next SetInfo.
            set
            {
                mstrServerMapName = value;
                RaisePropertyChanged("MapName");
            }
        }
        //  Game Version
        public string Version
        {
            get
            {
                return version;
            }
            set
            {
                version = value;
                RaisePropertyChanged("Version");
            }
        }
        //  Minimum Client Version (minclient)
        public string MinClient
        {
            get
            {
                return minClient;
            }
            set
            {
                minClient = value;
                RaisePropertyChanged("MinClient");
            }
        }
        //  Determines If The Current Server Is Running Mods(mods)
        public bool IsMod
        {
            get
            {
                return isMod;
            }
            set
            {
                isMod = value;
                RaisePropertyChanged("IsMod");
            }
        }
        //  Determines If This Is A Dedicated-Server(bisdedicated)
        public bool IsDedicated
        {
            get
            {
                return isDedicated;
            }
            set
            {
                isDedicated = value;
                RaisePropertyChanged("IsDedicated");
            }
        }
        //  Deterimes if Unlocks Are Enabled (sv_ranked)
        public bool IsRanked
        {
            get
            {
                return isRanked;
            }
            set
            {
                isRanked = value;
                RaisePropertyChanged("IsRanked");
            }
        }
        //  Operating System
        public string OS
        {
            get
            {
                return os;
            }
            set
            {
                os = value;
                RaisePropertyChanged("OS");
            }
        }
        //   PunkBuster Determines If The Server Is The PunkBuster Environment
        public bool IsPunkBuster
        {
            get
            {
                return isPunkBuster;
            }
            set
            {
                isPunkBuster = value;
                RaisePropertyChanged("IsPunkBuster");
            }
        }
        //  Anonymous(si_anonymous)
        public bool IsAnonymous
        {
            get
            {
                return isAllowAnonymous;
            }
            set
            {
                isAllowAnonymous = value;
                RaisePropertyChanged("IsAnonymous");
            }
        }
        //  Time taken in ms for a ping request made to the server. 
        //  This ping is only an estimation and is used to give a quick idea of whether a server is alive and could be responded to
        //  in a full query
        public long Ping
        {
            get
            {
                return ping;
            }
            set
            {
                ping = value;
                RaisePropertyChanged("Ping");
            }
        }
        //  Indicates the number of private clients on a private server
        public int PrivateClients
        {
            get
            {
                return privateClients;
            }
            set
            {
                privateClients = value;
                RaisePropertyChanged("PrivateClients");
            }
        }
        //  Determines if PURE PATCHED
        public bool IsPure
        {
            get
            {
                return isPure;
            }
            set
            {
                isPure = value;
                RaisePropertyChanged("IsPure");
            }
        }
        //  Determines If The Server Has Anti-Cheat Enabled (sv_pure)
        public bool IsAntiCheat
        {
            get
            {
                return isAntiCheat;
            }
            set
            {
                isAntiCheat = value;
                RaisePropertyChanged("IsAntiCheat");
            }
        }
        //  Determines if ANTI-LAG is enabled
        public bool IsAntiLag
        {
            get
            {
                return isAntiLag;
            }
            set
            {
                isAntiLag = value;
                RaisePropertyChanged("IsAntiLag");
            }
        }
        //  Determines if FRIENDLY FIRE(team damage) is enabled(solider_friendly_fire)
        public bool IsFriendlyFire
        {
            get
            {
                return isFriendlyFire;
            }
            set
            {
                isFriendlyFire = value;
                RaisePropertyChanged("IsFriendlyFire");
            }
        }
        //  Determines if VOICE is enabled
        public bool IsVoiceEnabled
        {
            get
            {
                return isVoice;
            }
            set
            {
                isVoice = value;
                RaisePropertyChanged("IsVoiceEnabled");
            }
        }
        //  Fill in the choice of server for accurate results
        public ServerType ServerType
        {
            get
            {
                return mintServerType;
            }
            set
            {
                mintServerType = value;
                RaisePropertyChanged("ServerType");
                // Runs after the ServerType notification and overwrites any Protocol chosen
                // earlier, so a custom Protocol has to be set after ServerType; an unmapped type
                // yields ServerProtocol.Unset.
                Protocol = GetQueryProtocolType(value);
            }
        }
        //  Determines if server is responding
        public bool IsAlive
        {
            get
            {
                // A throwaway socket separate from QuerySocket, so this probe neither reads nor
                // leaves datagrams on the socket Query uses. The getter blocks for up to
                // ResponseTimeout milliseconds.
                Socket TestSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                try
                {
                    // Connect on a UDP socket only fixes the default remote end point and sends
                    // nothing, so Connected becomes true even for an unreachable host. With a null
                    // address or a QueryPort of 0 the socket stays unconnected and the getter
                    // reaches the final return false.
                    if (IpAddress != null & QueryPort != 0)
                        TestSocket.Connect(IpAddress, QueryPort);
                    if (TestSocket.Connected)
                    {
                        TestSocket.ReceiveTimeout = ResponseTimeout;
                        // A GameSpy3 server is probed with a challenge request and every other
                        // protocol with a status request, built through the same factory path
                        // Query uses.
                        TestSocket.Send(CreateRequest(Protocol == ServerProtocol.GameSpy3 ? ServerRequestType.Challenge : ServerRequestType.Status));
                        // Any datagram of one byte or more counts as alive. A receive timeout
                        // throws a SocketException, which the catch turns into false.
                        return TestSocket.Receive(new byte[65536]) > 0;
                    }
                }
                catch
                {
                    return false;
                }
                finally
                {
                    // Cleanup errors are swallowed so they cannot replace the result already
                    // chosen.
                    try
                    {
                        TestSocket.Shutdown(SocketShutdown.Both);
                        TestSocket.Close();
                    }
                    catch { }
                }

                return false;

            }
        }
        //  Returns IP/Hostname with its port number
        public string ServerEndpoint
        {
            get
            {
                if (IpAddress == null)
                {
                    return string.Format("{0}:{1}", Hostname, Port);
                }
                else
                {
                    return string.Format("{0}:{1}", IpAddress, Port);
                }
            }
        }
        private System.Timers.Timer QueryTimer
        {
            get
            {
                // Created on first access with a 1000 ms interval and the tick handler attached. A
                // timer assigned through the setter gets no handler, so its ticks do not run a
                // query.
                if (mQueryTimer == null)
                {
                    mQueryTimer = new System.Timers.Timer();
                    mQueryTimer.Interval = 1000;
                    mQueryTimer.Elapsed += mQueryTimer_Elapsed;
                }
                return mQueryTimer;
            }
            set
            {
                mQueryTimer = value;
            }
        }
        //  Timeout in milliseconds to stop sending query packets if there is no 
        //  response from the server
        public int QueryTimeout
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }
        //  Determines if Query Timer Is Enabled
        public bool Enabled
        {
            get
            {
                return QueryTimer.Enabled;
            }
            set
            {
                // Enabling the timer starts periodic ticks on thread-pool threads, each running
                // mQueryTimer_Elapsed. Reading Enabled or RefreshInterval also creates the timer
                // if it does not exist yet.
                QueryTimer.Enabled = value;
                RaisePropertyChanged("Enabled");
                if (value == true)
                    QueryTimer.Start();
                else
                    QueryTimer.Stop();
            }
        }
        //  Refresh inverval for auto querying
        public double RefreshInterval
        {
            get
            {
                return QueryTimer.Interval;
            }
            set
            {
                // Milliseconds between ticks. The timer rejects zero or negative values with an
                // ArgumentException before any notification is raised.
                QueryTimer.Interval = value;
                RaisePropertyChanged("RefreshInterval");

                //Restart to apply changes
                if (QueryTimer.Enabled)
                {
                    // Stopping and starting an enabled timer begins a fresh countdown, so the
                    // first tick after a change comes one full new interval later.
                    QueryTimer.Stop();
                    QueryTimer.Start();
                }
            }
        }
        //  Contains the name value pair responses from the server query (Old)
        public Microsoft.VisualBasic.Collection Responses
        {
            get
            {
                // Created on first access. The parsers clear and refill it and FindProperty reads
                // from it, so between queries it holds the last parsed reply.
                if (object.ReferenceEquals(mcollResponses, null))
                    mcollResponses = new Microsoft.VisualBasic.Collection();
                return mcollResponses;
            }
        }
        //  Determines the argument for launching the game
        public string Arguments
        {
            get
            {
                return arguments;
            }
            set
            {
                arguments = value;
                RaisePropertyChanged("Arguments");
            }
        }
        //  Contains objectcollection of the players which are online on the server
        public ObservableCollection<Player> Players
        {
            get
            {
                // Created on first read; a list assigned through the setter becomes the one the
                // parsers clear and fill.
                if (playersList == null)
                {
                    playersList = new ObservableCollection<Player>();
                }
                return playersList;
            }
            set
            {
                playersList = value;
                RaisePropertyChanged("Players");
            }
        }
        //  Server Hostname or IP address
        public string Hostname
        {
            get
            {
                return mstringHostname;
            }
            set
            {
                mstringHostname = value;
                // Clearing the cached address makes the next IpAddress read resolve the new name;
                // no lookup happens here.
                ipAddress = null;
                RaisePropertyChanged("Hostname");
            }
        }
        //  Server port number
        public int Port
        {
            get
            {
                return serverPort;
            }
            set
            {
                serverPort = value;
                RaisePropertyChanged("Port");
            }
        }
        //  This is the port where the query response is retured from the player or server on return
        public int QueryPort
        {
            get
            {
                return queryPort;
            }
            set
            {
                queryPort = value;
                RaisePropertyChanged("QueryPort");
            }
        }
        //  Response timeout correlated to the ReceieveTimeout socket function
        public int ResponseTimeout
        {
            get
            {
                return responseTimeout;
            }
            set
            {
                responseTimeout = value;
                RaisePropertyChanged("ResponseTimeout");
            }
        }
        //  Response timeout correlated to the ReceieveTimeout socket function.
        //  This is the amount of time to wait for a response from the remote host
        public int ReceieveTimeout
        {
            get
            {
                // Reads and writes the live QuerySocket, creating it if needed, whereas
                // ResponseTimeout only seeds a socket at creation. Once the socket exists, only
                // this property changes how long Query waits for each packet.
                return QuerySocket.ReceiveTimeout;
            }
            set
            {
                QuerySocket.ReceiveTimeout = value;
                RaisePropertyChanged("ReceieveTimeout");
            }
        }
        public Socket QuerySocket
        {
            get
            {
                // IPv4 UDP socket, unbound until Query's first SendTo binds it to a local port; it
                // is kept and reused for every later query.
                if (object.ReferenceEquals(querySocket, null))
                    querySocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp) { ReceiveTimeout = ResponseTimeout };
                return querySocket;
            }
        }
        //	Optional Username Setting For Server Requests
        public string LoginUsername { get; set; }
        //  Optional Password Setting For Server Requests
        public string LoginPassword { get; set; }

        //	Get string from data buffer
        private string GetString(ref byte[] Bytes, ref int StartIndex)
        { return GetString(ref Bytes, ref StartIndex, 0); }

        //  Gets a string from the current buffer an advances the start index to 
        //  the next packet
        private string GetString(ref byte[] Bytes, ref int StartIndex, int SplitChar)
        {
            // Collects bytes from StartIndex up to the byte equal to SplitChar, mapping each byte
            // to the char with the same code, then moves StartIndex just past that separator.
            // Example: bytes 'a','b',0,'c' read from index 0 give "ab" and leave StartIndex at 3.
            // If no separator occurs before the end, null is returned and StartIndex is not moved.
            StringBuilder sb = new StringBuilder();
            for (int i = StartIndex; i < Bytes.Length; i++)
            {
                if (Bytes[i] == SplitChar)
                {
                    StartIndex = i + 1;
                    return sb.ToString();
                }
                else
                    sb.Append(Convert.ToChar(Bytes[i]));
            }
            return null;
        }

        //	Create request to send to server which includes a response from the server(i.e. Challenge Response).
        //	The challenge protocol is specified by the query protocol types source, gamesource, gamespy3, or gamespy depending
        //	on the server
        private byte[] CreateRequest(ServerRequestType RequestType, ServerRequestType ChallengeResponseType, byte[] ChallengeResponse)
        {

            // ChallengeResponse carries the raw challenge packet received from the server, and
            // ChallengeResponseType the request that should follow it. The protocol comes from
            // this instance, so Protocol must be set before a request is built.
            return SQRequestFactory.CreateRequest(RequestType, ChallengeResponseType, ChallengeResponse, this.Protocol);
        }

        //	Create request to send to server using default request as IP for challenge response
        private byte[] CreateRequest(ServerRequestType RequestType, ServerRequestType ChallengeResponseType)
        {
            // Same as the full form without a challenge packet; RequestType is sent as given under
            // the current Protocol.
            return SQRequestFactory.CreateRequest(RequestType, ChallengeResponseType, null, this.Protocol);
        }

        //	Create request to send to server using default request as IP for challenge response
        private byte[] CreateRequest(ServerRequestType RequestType)
        {
            // Plain request with DefaultRequest as the follow-up type, the form Query and IsAlive
            // use for their first packet.
            return SQRequestFactory.CreateRequest(RequestType, ServerRequestType.DefaultRequest, null, this.Protocol);
        }

        //	Create request to send to server using default request as IP for challenge response
        private byte[] CreateRequest()
        {
            // Unlike the other overloads, this one passes ServerProtocol.Unset rather than the
            // instance Protocol and asks for Status.
            return SQRequestFactory.CreateRequest(ServerRequestType.Status, ServerRequestType.DefaultRequest, null, ServerProtocol.Unset);
        }

        //  Returns a specific property from the response
        public string FindProperty(string PropertyName)
        {
            // Alias fallback is on for this overload. Example: for "map", a reply parsed under the
            // key "mapname" has no "map" entry, so the alias list is searched and the "mapname"
            // value is returned.
            return FindProperty(PropertyName, true);
        }


        //  Finds a property and force searching aliases also
        public string FindProperty(string PropertyName, bool ForceAlias)
        {
            // Exact key first. Values are stored as strings, ints, bytes or chars depending on the
            // parser, and ToString turns them into text, so a stored int 1 comes back as "1".
            if (Responses.Contains(PropertyName))
                return Responses[PropertyName].ToString();
            else
            {
                // A null alias list, as for "minclient" or "anonymous", means only the exact key
                // could have matched, and the result is null.
                Array Aliases = this.FindAlias(PropertyName);
                if (Aliases == null)
                    return null;
                else if (Aliases.Length > 0)
                {
                    // Aliases are tried in array order and the first one present wins, so earlier
                    // entries in FindAlias take priority when a reply holds several of them.
                    foreach (string Alias in Aliases)
                        if (Responses.Contains(Alias))
                            return Responses[Alias].ToString();
                    return null;
                }
                else
                    return null;
            }
        }

        //  Returns the valid alias names for a response
        public Array FindAlias(string PropertyName)
        {
            // Maps a canonical name used by SetInfo to the protocol-specific keys it may appear
            // under. The match on PropertyName is exact and case-sensitive, and names outside the
            // list return null.
            string[] Aliases = null;
            try
            {
                switch (PropertyName)
                {
                    case "map":
                        Aliases = new string[] { "p1073741825", "mapname", "si_map" };
                        break;
                    case "maxplayers":
                        Aliases = new string[] { "si_maxplayers", "sv_maxclients" };
                        break;
                    case "numplayers":
                        Aliases = new string[] { "si_numplayers" };
                        break;
                    case "version":
                        Aliases = new string[] { "gamever", "*version", "engineversion", "shortversion", "si_version" };
                        break;
                    case "minplayers":
                        Aliases = new string[] { "si_minplayers" };
                        break;
                    case "gametype":
                        Aliases = new string[] { "g_gametype", "g_gametpestring", "si_gametype" };
                        break;
                    case "anticheat":
                        Aliases = new string[] { "sv_pure", "bf2142_pure", "si_pure", "secure" };
                        break;
                    case "password":
                        Aliases = new string[] { "pswrd", "si_usepass", "si_needpass" };
                        break;
                    case "punkbuster":
                        Aliases = new string[] { "sv_punkbuster", "net_serverpunkbusterenabled" };
                        break;
                    case "privateclients":
                        Aliases = new string[] { "sv_privateclients" };
                        break;
                    case "dedicated":
                        Aliases = new string[] { "bisdedicated", "net_serverdedicated" };
                        break;
                    case "ranked":
                        Aliases = new string[] { "bf2142_ranked", "official" };
                        break;
                    case "voice":
                        Aliases = new string[] { "sv_voice", "bf2142voip", "si_voicechat", "voicecomm" };
                        break;
                    case "antilag":
                        Aliases = new string[] { "si_antilag", "sv_antilag" };
                        break;
                    case "friendlyfire":
                        Aliases = new string[] { "solider_friendly_fire", "bf2142_friendlyfire", "frendlyfirescale", "scr_friendlyfire", "sv_friendlyfire" };
                        break;
                    case "hostname":
                        Aliases = new string[] { "sv_hostname", "si_name" };
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }
            return Aliases;
        }

        //  Sets the info parse functions from the async callback to update the sqserver object
        public void SetInfo()
        {
            SetInfo(ServerRequestType.Status);
        }

        //  Sets the info parse for either GetStatus or GetInfo
        public void SetInfo(ServerRequestType InfoType)
        {
            // Only Info and Status are handled; any other type returns without touching the
            // properties. It reads Responses as the last parser left it, so it belongs after
            // Query; if Query returned before parsing, the previous reply's values are applied
            // again.
            switch (InfoType)
            {
                case ServerRequestType.Info:
                case ServerRequestType.Status:
                    //  All Game Server Query
                    this.GameName       = this.ServerType.ToString();
                    this.GameServerName = FindProperty("hostname");                  //  Game Server Name
                    this.Version        = FindProperty("version");                   //  Server Version
                    this.MinClient      = FindProperty("minclient");                 //  Min Client Version Needed
                    this.GameType       = FindProperty("gametype");                  //  Type of gameplay (TDM, FFA, SBP, RUSH)
                    this.MapName        = FindProperty("map");                       //  Current Map
                    this.IsAntiCheat    = Extensions.BoolParse(FindProperty("anticheat"));      //  Pure Server
                    this.IsDedicated    = Extensions.BoolParse(FindProperty("dedicated"));      //  Defines if server is a dedicated server
                    this.IsPunkBuster   = Extensions.BoolParse(FindProperty("punkbuster"));     //  PunkBuster Enabled
                    this.IsAntiLag      = Extensions.BoolParse(FindProperty("antilag"));        //  Antilag Protection Enabled
                    this.IsAnonymous    = Extensions.BoolParse(FindProperty("anonymous"));      //  Only Ranked players allowed
                    this.IsPasswordProtected = Extensions.BoolParse(FindProperty("password"));  //  Determines if server password protected
                    this.IsRanked       = Extensions.BoolParse(FindProperty("ranked"));         //  Ranked Server (Official Servers)
                    this.ActivePlayers  = Extensions.IntParse(FindProperty("numplayers"));      //  Current Number Of Players
                    this.MinimumPlayers = Extensions.IntParse(FindProperty("minplayers"));      //  Min players to lock to tickets
                    this.MaximumPlayers = Extensions.IntParse(FindProperty("maxplayers"));      //  Maximum allowed players for server
                    this.PrivateClients = Extensions.IntParse(FindProperty("privateclients"));  //  Number of players with a server password
                    break;

            }
        }

        /// <summary>
        /// Fixed table from ServerType to a default query port. The result is not stored, so the
        /// caller must assign QueryPort. Types outside the table, such as TeamFortress2 or Prey,
        /// print a message and return 0, and a QueryPort of 0 makes IsAlive report false without
        /// sending.
        /// </summary>
        public int GetQueryPort(ServerType ServerType)
        {
            switch (ServerType)
            {
                case ServerType.AmericasArmy:
                    return 1717;
                case ServerType.AremedAssault:
                    return 4000;
                //Battlefield Series
                case ServerType.Battlefield1942:
                case ServerType.BattlefieldVietnamm:
                    return 23000;
                case ServerType.Battlefield2:
                case ServerType.Battlefield2142:
                    return 29900;
                //Call of duty 
                case ServerType.CallOfDuty:
                case ServerType.CallOfDutyUO:
                case ServerType.CallOfDuty2:
                case ServerType.CallOfDuty4:
                    return 28960;
                //Crytek Engine Games
                case ServerType.FarCry:
                    return 49001;
                case ServerType.Crysis:
                    return 64087;
                //Doom Series
                case ServerType.Doom3:
                    return 27666;
                case ServerType.Fear:
                    return 27888;
                case ServerType.GhostRecon:
                    return 2348;
                //Medal of honour
                case ServerType.MedalOfHonorAlliedAssault:
                case ServerType.MedalOfHonorSpearhead:
                    return 12300;
                case ServerType.MedalOfHonorPacificAssault:
                    return 13200;
                case ServerType.Halo:
                    return 2302;
                //Star wars series
                case ServerType.StarWarsBattleFront:
                case ServerType.StarWarsBattleFront2:
                    return 3658;
                case ServerType.StarWarsJediKnight:
                    return 29070;
                case ServerType.RedOrchestra:
                    return 7767;
                //Source Engine Games
                case ServerType.CounterStrikeSource:
                case ServerType.CounterStrike16:
                case ServerType.DayOfDefeat:
                case ServerType.DayOfDefeatSource:
                case ServerType.FortressForever:
                case ServerType.HalfLife:
                case ServerType.HalfLife2:
                case ServerType.HalfLifeTF:
                case ServerType.Insurgency:
                case ServerType.NaturalSelection:
                    return 27015;
                case ServerType.FrontlinesFuleOfWar:
                    return 5478;
                //Quake series
                case ServerType.Quake:
                    return 27500;
                case ServerType.Quake2:
                    return 27910;
                case ServerType.Quake3:
                    return 27960;
                case ServerType.Quake4:
                    return 28004;
                case ServerType.QuakeWars:
                    return 27733;
                //Solider of fortune series
                case ServerType.SoliderOfFortune:
                case ServerType.SoliderOfFortune2:
                    return 28910;
                case ServerType.Swat4:
                    return 13000;
                case ServerType.UnrealTournament:
                case ServerType.UnrealTournament2003:
                case ServerType.UnrealTournament2004:
                    return 7778;
                case ServerType.UnrealTournament3:
                    return 6500;
                default:
                    Console.WriteLine("No default query port assigned for this server");
                    return 0;
            }
        }

        //Set default port parameters for the specified game selected
        public int GetPort(ServerType ServerType)
        {
            // Default game Port per type, with the same table and values as GetQueryPort; unlisted
            // types print a message and return 0.
            switch (ServerType)
            {
                case ServerType.AmericasArmy:
                    return 1717;
                case ServerType.AremedAssault:
                    return 4000;
                //Battlefield Series
                case ServerType.Battlefield1942:
                case ServerType.BattlefieldVietnamm:
                    return 23000;
                case ServerType.Battlefield2:
                case ServerType.Battlefield2142:
                    return 29900;
                //Call of duty 
                case ServerType.CallOfDuty:
                case ServerType.CallOfDutyUO:
                case ServerType.CallOfDuty2:
                case ServerType.CallOfDuty4:
                    return 28960;
                //Crytek Engine Games
                case ServerType.FarCry:
                    return 49001;
                case ServerType.Crysis:
                    return 64087;
                //Doom Series
                case ServerType.Doom3:
                    return 27666;
                case ServerType.Fear:
                    return 27888;
                case ServerType.GhostRecon:
                    return 2348;
                //Medal of honour
                case ServerType.MedalOfHonorAlliedAssault:
                case ServerType.MedalOfHonorSpearhead:
                    return 12300;
                case ServerType.MedalOfHonorPacificAssault:
                    return 13200;
                case ServerType.Halo:
                    return 2302;
                //Star wars series
                case ServerType.StarWarsBattleFront:
                case ServerType.StarWarsBattleFront2:
                    return 3658;
                case ServerType.StarWarsJediKnight:
                    return 29070;
                case ServerType.RedOrchestra:
                    return 7767;
                //Source Engine Games
                case ServerType.CounterStrikeSource:
                case ServerType.CounterStrike16:
                case ServerType.DayOfDefeat:
                case ServerType.DayOfDefeatSource:
                case ServerType.FortressForever:
                case ServerType.HalfLife:
                case ServerType.HalfLife2:
                case ServerType.HalfLifeTF:
                case ServerType.Insurgency:
                case ServerType.NaturalSelection:
                    return 27015;
                case ServerType.FrontlinesFuleOfWar:
                    return 5478;
                //Quake series
                case ServerType.Quake:
                    return 27500;
                case ServerType.Quake2:
                    return 27910;
                case ServerType.Quake3:
                    return 27960;
                case ServerType.Quake4:
                    return 28004;
                case ServerType.QuakeWars:
                    return 27733;
                //Solider of fortune series
                case ServerType.SoliderOfFortune:
                case ServerType.SoliderOfFortune2:
                    return 28910;
                case ServerType.Swat4:
                    return 13000;
                case ServerType.UnrealTournament:
                case ServerType.UnrealTournament2003:
                case ServerType.UnrealTournament2004:
                    return 7778;
                case ServerType.UnrealTournament3:
                    return 6500;
                default:
                    Console.WriteLine("No default query port assigned for this server");
                    return 0;
            }
        }

        //  Analzyze the GameSpy udp response
        private bool GameSpyParse(byte[] Response)
        {
            // Status makes the full overload clear Responses before loading.
            return GameSpyParse(Response, ServerRequestType.Status);
        }

        private bool GameSpyParse(byte[] Response, ServerRequestType QueryType)
        {

            try
            {
                // Info and Status replies replace the collection; other query types add their keys
                // to what is already there.
                if (QueryType == ServerRequestType.Info || QueryType == ServerRequestType.Status)
                {
                    this.Responses.Clear();
                }

                // The reply is a backslash-separated list that begins with a separator, so element
                // 0 is empty, odd indexes are keys and each following even index is the value.
                // Example: "\hostname\Alpha\numplayers\4" splits into "", hostname, Alpha,
                // numplayers, 4, giving hostname=Alpha and numplayers=4. A key with no value makes
                // i + 1 run past the array, and the catch returns false with the earlier pairs
                // kept.
                string[] ResponseArray = System.Text.Encoding.Default.GetString(Response).Split('\\');
                for (int i = 1; i <= ResponseArray.GetUpperBound(0); i = i + 2)
                {
                    //  This is a hack to get around the bf42 duplicate queryid problem
                    if ((this.Responses.Contains(ResponseArray[i])) == false)
                        this.Responses.Add(ResponseArray[i + 1], ResponseArray[i], null, null);
                }

                return false;

            }
            catch
            {
                return false;
            }
        }

        //  Parses the battlefield 2 responses
        private bool GameSpy2Parse(byte[] Response)
        {
            return GameSpy2Parse(Response, ServerRequestType.DefaultRequest);
        }

        //  Parses the battlefield 2 responses
        private bool GameSpy2Parse(byte[] Response, ServerRequestType QueryType)
        {
            return false;
        }

        /// <summary>
        /// Chooses the layout from the type byte at index 4, right after the four-byte packet
        /// header, and stores each field in Responses, or Players, under fixed keys, several of
        /// which SetInfo reads directly or through FindAlias. It returns true once a branch
        /// finishes, or when the type byte matches none of them and nothing changes. An index past
        /// the end of a short packet throws, and the catch returns false with whatever was already
        /// added.
        /// </summary>
        private bool SourceEngineParse(byte[] Response)
        {
            try
            {
                if (Response[4] == '\x49')
                {
                    // Source Engine reponse
                    this.Responses.Clear();
                    // Index 6 skips the header, the type byte and the protocol byte at index 5.
                    // Five NUL-terminated strings follow, then a two-byte app id read by
                    // BitConverter in the machine's byte order, then single bytes for players, max
                    // players, bots, dedicated, os, password and secure, and finally the version
                    // string. The dedicated and os bytes are stored as chars, the counts and flags
                    // as ints.
                    int StartIndex = 6;
                    //  Server Protocol
                    this.Responses.Add(Response[5], "protocol", null, null);

                    //  Server Hostname
                    this.Responses.Add(this.GetString(ref Response, ref StartIndex), "hostname", null, null);

                    //  Server Map Name
                    this.Responses.Add(this.GetString(ref Response, ref StartIndex), "mapname", null, null);

                    //  Game Type
                    this.Responses.Add(this.GetString(ref Response, ref StartIndex), "gametype", null, null);

                    //  Game Description
                    this.Responses.Add(this.GetString(ref Response, ref StartIndex), "description", null, null);

                    //  App ID
                    this.Responses.Add(BitConverter.ToInt16(Response, StartIndex), "appid", null, null); StartIndex += 2;

                    //  Num Players
                    this.Responses.Add(Convert.ToInt32(Response[StartIndex]), "numplayers", null, null); StartIndex++;

                    //  Max Players
                    this.Responses.Add(Convert.ToInt32(Response[StartIndex]), "maxplayers", null, null); StartIndex++;

                    //  Num of Bots
                    this.Responses.Add(Convert.ToInt32(Response[StartIndex]), "numbots", null, null); StartIndex++;

                    // Server Type
                    this.Responses.Add((char)Response[StartIndex], "dedicated", null, null); StartIndex++;

                    // Server Type
                    this.Responses.Add((char)Response[StartIndex], "os", null, null); StartIndex++;

                    //  Is Password Protected
                    this.Responses.Add(Convert.ToInt32(Response[StartIndex]), "password", null, null); StartIndex++;

                    // Pure Server (Anti-Cheat)
                    this.Responses.Add(Convert.ToInt32(Response[StartIndex]), "secure", null, null); StartIndex++;

                    //  Game Version
                    this.Responses.Add(this.GetString(ref Response, ref StartIndex), "version", null, null);

                }
                else if (Response[4] == '\x6d')
                {
                    // GoldSource Engine Response
                    this.Responses.Clear();
                    // This layout reads a game IP string, then hostname, map, game type and
                    // description strings, then single bytes for players, max players, version,
                    // dedicated, os, password and the mod flag. Only when the stored mod flag
                    // reads back as "1" through FindProperty do info and download URL strings, an
                    // unused string, two four-byte integers and two more bytes follow. Both paths
                    // end with the secure and bot-count bytes.
                    int StartIndex = 5;
                    //  Server Protocol
                    this.Responses.Add(Response[5], "protocol", null, null);

                    //  Game IP Address
                    this.Responses.Add(this.GetString(ref Response, ref StartIndex), "gameip", null, null);

                    //  Server Hostname
                    this.Responses.Add(this.GetString(ref Response, ref StartIndex), "hostname", null, null);

                    //  Server Map Name
                    this.Responses.Add(this.GetString(ref Response, ref StartIndex), "mapname", null, null);

                    //  Game Type
                    this.Responses.Add(this.GetString(ref Response, ref StartIndex), "gametype", null, null);

                    //  Game Description
                    this.Responses.Add(this.GetString(ref Response, ref StartIndex), "description", null, null);

                    //  Num Players
                    this.Responses.Add(Convert.ToInt32(Response[StartIndex]), "numplayers", null, null); StartIndex++;

                    //  Max Players
                    this.Responses.Add(Convert.ToInt32(Response[StartIndex]), "maxplayers", null, null); StartIndex++;

                    //  Server Version
                    this.Responses.Add(Convert.ToInt32(Response[StartIndex]), "version", null, null); StartIndex++;

                    // Server Type
                    this.Responses.Add((char)Response[StartIndex], "dedicated", null, null); StartIndex++;

                    // Server Type
                    this.Responses.Add((char)Response[StartIndex], "os", null, null); StartIndex++;

                    //  Is Password Protected
                    this.Responses.Add(Convert.ToInt32(Response[StartIndex]), "password", null, null); StartIndex++;

                    //Is Server Mod
                    this.Responses.Add(Convert.ToInt32(Response[StartIndex]), "ismod", null, null); StartIndex++;

                    //  Server is running mods
                    if (FindProperty("ismod") == 1.ToString())
                    {
                        //  Url For Mod Info
                        this.Responses.Add(this.GetString(ref Response, ref StartIndex), "urlinfo", null, null);

                        //  Url For Mod Download
                        this.Responses.Add(this.GetString(ref Response, ref StartIndex), "urldl", null, null);

                        //  Unused
                        this.Responses.Add(this.GetString(ref Response, ref StartIndex), "unused", null, null);

                        //  Mod Version
                        this.Responses.Add(BitConverter.ToInt32(Response, StartIndex), "modversion", null, null); StartIndex += 4;

                        //  Mod Size
                        this.Responses.Add(BitConverter.ToInt32(Response, StartIndex), "modsize", null, null); StartIndex += 4;

                        //  Server Only
                        this.Responses.Add(Convert.ToInt32(Response[StartIndex]), "svonly", null, null); StartIndex++;

                        //  Client DLL
                        this.Responses.Add(Convert.ToInt32(Response[StartIndex]), "cidll", null, null); StartIndex++;

                        // Pure Server (Anti-Cheat)
                        this.Responses.Add(Convert.ToInt32(Response[StartIndex]), "secure", null, null); StartIndex++;

                        //  Number of Bots Hosted
                        this.Responses.Add(Convert.ToInt32(Response[StartIndex]), "numbots", null, null);
                    }
                    else
                    {
                        // Pure Server (Anti-Cheat)
                        this.Responses.Add(Convert.ToInt32(Response[StartIndex]), "secure", null, null); StartIndex++;

                        //  Number of Bots Hosted
                        this.Responses.Add(Convert.ToInt32(Response[StartIndex]), "numbots", null, null);
                    }
                }
                else if (Response[4] == '\x44')
                {
                    // Player response
                    this.Players.Clear();
                    // Player replies rebuild Players from scratch and leave Responses as it was.
                    Player player = default(Player);

                    int StartIndex = 6;

                    // Query hands over the received bytes plus one trailing zero byte, so Length -
                    // 1 is the real data length and the loop stops at the end of the datagram.
                    // Each record is an index byte, a NUL-terminated name, a four-byte frag count
                    // and a four-byte float of seconds connected.
                    while (StartIndex < (Response.Length - 1))
                    {
                        player = new Player();
                        player.Index = Convert.ToInt32(Response[StartIndex]); StartIndex++;
                        player.Name = this.GetString(ref Response, ref StartIndex);
                        player.Frags = BitConverter.ToInt32(Response, StartIndex); StartIndex = StartIndex + 4;

                        //  Time needs to be converted
                        TimeSpan ObjPlayerTimeOn = TimeSpan.FromSeconds(BitConverter.ToSingle(Response, StartIndex));
                        // Seconds become a TimeSpan string; for example, 75.5 seconds is stored as
                        // "00:01:15.5000000".
                        player.Time = ObjPlayerTimeOn.ToString();
                        StartIndex = StartIndex + 4;

                        this.Players.Add(player);
                    }
                }
                else if (Response[4] == '\x45')
                {
                    // Rules response
                    this.Responses.Clear();
                    // Bytes 5 and 6 hold the rule count, stored as "totalrules"; rule name and
                    // value strings start at index 7.
                    int StartIndex = 7;

                    this.Responses.Add(Convert.ToInt32(BitConverter.ToInt16(Response, 5)), "totalrules", null, null);

                    while (StartIndex < (Response.Length - 1))
                    {
                        string RuleName = this.GetString(ref Response, ref StartIndex);
                        // Writes the backing field directly; the Responses getter used above has
                        // already created it. A rule name that repeats throws on Add and ends the
                        // parse through the catch, keeping the rules read so far.
                        this.mcollResponses.Add(this.GetString(ref Response, ref StartIndex), RuleName, null, null);
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        //  Parses the doom3 server response
        private bool Doom3Parse(byte[] Response)
        {
            // Responses is emptied before the disconnect check, so a disconnect packet leaves it
            // empty and the method returns false.
            this.Responses.Clear();
            // Parsing starts at index 2. The first string there is compared with "disconnect"
            // regardless of case, and then eight more bytes are passed over before the key/value
            // section.
            int StartIndex = 2;

            //  Disconnected Packet
            if (string.Compare(GetString(ref Response, ref StartIndex), "disconnect", true) == 0)
                return false;

            // Skip 8 bytes to account for "challenge"
            StartIndex = StartIndex + 8;

            while (StartIndex < (Response.Length - 1))
            {
                string Key = GetString(ref Response, ref StartIndex), Value = GetString(ref Response, ref StartIndex);
                // An empty key followed by an empty value marks the end of the key/value section;
                // the player records begin at the StartIndex reached here.
                if (Key == "" && Value == "")
                    break;
                this.Responses.Add(Value, Key, null, null);
            }

            //  Player Information
            this.Players.Clear();
            // The reader covers only the bytes after the key/value section and decodes name
            // characters with Encoding.Default.
            BinaryReader br = new BinaryReader(new MemoryStream(Response, StartIndex, Response.Length - StartIndex), System.Text.Encoding.Default);
            for (; ; )
            {
                Player ObjPlayer = new Player();
                // Each record is one signed byte of index, a two-byte ping, a four-byte rate, then
                // name characters up to a NUL. Running out of bytes before the end marker throws
                // an EndOfStreamException, which is not caught here; Query's parse catch logs it.
                ObjPlayer.Index = br.ReadSByte();

                //  End Response
                if (ObjPlayer.Index == 32)
                    break;

                ObjPlayer.Ping = br.ReadInt16();
                ObjPlayer.Rate = br.ReadInt32();

                StringBuilder PlayerBuilder = new StringBuilder();
                while (br.PeekChar() != '\0')
                {
                    PlayerBuilder.Append(Convert.ToChar(br.ReadChar()));
                }

                ObjPlayer.Name = PlayerBuilder.ToString();
                this.Players.Add(ObjPlayer);

                // Consumes the NUL that ended the name, so the next record starts at its index
                // byte.
                br.Read();
            }

            return true;
        }

        //  Analyze Generic Reponses For Server
        private bool AnalyzeGenericResponse(byte[] Response)
        {
            // Handles replies made of lines. After a header line, the first line holds
            // backslash-separated server keys and values, and each following line holds one player
            // as frags, ping and a quoted name. Any parse error is swallowed, leaving the
            // collections filled only as far as parsing got.
            try
            {
                this.Responses.Clear();
                this.Players.Clear();
                string strData = System.Text.Encoding.Default.GetString(Response);

                //  Remove Header
                strData = strData.Remove(0, strData.IndexOf('\n') + 1);

                //  Load players
                string[] arrData = strData.Split('\n');
                // The last element after the final newline is not a player, so the count is the
                // upper bound minus one. Example: once the header is removed, "\a\1\n10 50
                // "Bob"\n" splits into the info line, one player line and an empty string, upper
                // bound 2, giving one player. With no newline in the reply at all, IndexOf returns
                // -1 and the header removal removes nothing.
                int intNumPlayers = arrData.GetUpperBound(0) - 1;

                //  Fill  Players
                for (int intIndex = 1; intIndex <= intNumPlayers; intIndex++)
                {
                    Player player = new Player();
                    player.Index = intIndex;
                    // Splitting on single spaces means a line must start with frags and then ping;
                    // the three-way split below keeps spaces inside the name and strips the
                    // quotes.
                    player.Frags = int.Parse(arrData[intIndex].Split(' ')[0]);
                    player.Ping = int.Parse(arrData[intIndex].Split(' ')[1]);
                    player.Name = arrData[intIndex].Split(new[] { ' ' }, 3)[2].Replace("\"", "");

                    // Players was cleared above, so a match here can only be an earlier line of
                    // this same reply with the same name, ignoring case; that entry is updated in
                    // place and no second one is added.
                    if (!FindPlayer(player))
                        this.Players.Add(player);
                }

                //  Fill Server Info
                string[] arrItems = arrData[0].Split('\\');

                // The locked block adds numplayers from the counted lines before the reply's own
                // keys. If the info line also carries a numplayers key, that Add throws and the
                // catch skips the remaining keys.
                lock (this.Responses)
                {
                    //  Num Players
                    this.Responses.Add(intNumPlayers, "numplayers", null, null);

                    //  Load Other Items
                    for (int intIndex = 1; intIndex < arrItems.Length; intIndex = intIndex + 2)
                    {
                        // Odd indexes are keys because the info line begins with a backslash; a
                        // trailing key with no value reads past the array end and ends the loop
                        // through the catch.
                        this.Responses.Add(arrItems[intIndex + 1], arrItems[intIndex], null, null);
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        //  Checks if a player exists on the server, does not care about teams
        public bool FindPlayer(Player Player)
        {
            // Convenience form that discards the matched entry.
            Player ExistingPlayer = null;
            return FindPlayer(Player, ref ExistingPlayer);
        }

        //  Checks if player exists and updates the existing entry
        public bool FindPlayer(Player Player, ref Player ExistingPlayer)
        {
            // Iterates a snapshot array and matches names case-insensitively. The first match gets
            // every stat field copied from Player, so objects already bound to Players keep their
            // identity, and the method returns true. No match returns false without adding
            // anything.
            foreach (Player ServerPlayer in this.Players.ToArray())
            {
                if ((string.Compare(ServerPlayer.Name, Player.Name, true) == 0))
                {
                    ServerPlayer.Ping = Player.Ping;
                    ServerPlayer.Deaths = Player.Deaths;
                    ServerPlayer.ExtraInfo = Player.ExtraInfo;
                    ServerPlayer.Frags = Player.Frags;
                    ServerPlayer.Index = Player.Index;
                    ServerPlayer.Ping = Player.Ping;
                    ServerPlayer.PunkBusterGUID = Player.PunkBusterGUID;
                    ServerPlayer.Rank = Player.Rank;
                    ServerPlayer.Rate = Player.Rate;
                    ServerPlayer.Score = Player.Score;
                    ServerPlayer.Team = Player.Team;
                    ServerPlayer.TeamName = Player.TeamName;
                    ServerPlayer.Time = Player.Time;
                    return true;
                }
            }
            return false;
        }

        //  Gets the server informations, Ping, Query, and parse results...GetStatus
        public void GetInfo()
        {
            // Blocking sequence on the caller's thread: Query fills Responses and Players, DoPing
            // measures Ping, and SetInfo copies Responses into the properties. Query's result is
            // not checked, so after a failed query SetInfo applies the previous reply again.
            Query();
            DoPing();
            SetInfo();
        }

        //  Sends the query to the server and returns a response
        private bool Query()
        {
            // Status is the query type used by GetInfo and by the timer.
            return Query(ServerRequestType.Status);
        }

        //  Sends the query to the server and returns a response
        private bool Query(ServerRequestType QueryType)
        {
            //  Outgoing Endpoint
            IPEndPoint ep = new IPEndPoint(IpAddress, QueryPort);

            // The end point built above sits outside every try, so a null IpAddress (no Hostname)
            // throws ArgumentNullException to the caller, and a QueryPort outside the valid port
            // range throws ArgumentOutOfRangeException.
            byte[] QueryRequest = null;
            // 65537 bytes fits any UDP datagram, so a single ReceiveFrom does not truncate a
            // packet.
            byte[] RecieveBuffer = new byte[65536 + 1];
            // Picks the first packet. GameSpy3 starts with a challenge request whatever QueryType
            // is; SourceEngine sends Info or Status directly and opens other types with a
            // challenge; every other protocol sends QueryType as it is.
            switch (this.Protocol)
            {
                case ServerProtocol.GameSpy3:
                    QueryRequest = CreateRequest(ServerRequestType.Challenge);
                    break;
                case ServerProtocol.SourceEngine:
                    if ((QueryType != ServerRequestType.Info & QueryType != ServerRequestType.Status))
                    {
                        QueryRequest = CreateRequest(ServerRequestType.Challenge);
                    }
                    else
                    {
                        QueryRequest = CreateRequest(QueryType);
                    }

                    break;
                default:
                    QueryRequest = CreateRequest(QueryType);
                    break;
            }


            try
            {
                //  Query Failed, No Packet Request ID
                if (QueryRequest == null)
                    return false;

                // SendTo binds QuerySocket to a local port on first use; a socket error here
                // reaches the outer catch and the method returns false.
                this.QuerySocket.SendTo(QueryRequest, ep);

                try
                {
                    //  Query succeeded a response from the server is waiting for your retrieval
                    byte[] Response = new byte[1];
                    // Response begins as one zero byte, and each accepted datagram is placed in
                    // front of a trailing zero byte (see the copy below). strFinal collects
                    // GameSpy packet text, and objLastIds the packet ids already taken.
                    string strFinal = null;
                    int packetCount = 0;
                    // The protocol switch clears this once the reply is complete; a challenge
                    // reply keeps the loop going for another round trip.
                    bool receiving = true;
                    Microsoft.VisualBasic.Collection objLastIds = new Microsoft.VisualBasic.Collection();
                    while (receiving)
                    {
                        try
                        {
                            EndPoint remoteEndPoint = new IPEndPoint(IPAddress.Any, 0);
                            // Blocks for up to the socket's receive timeout. A timeout, including
                            // one while waiting for a later packet of a multi-packet reply, lands
                            // in the catch below and the whole query returns false.
                            int Count = QuerySocket.ReceiveFrom(RecieveBuffer, ref remoteEndPoint);

                            // Every datagram is counted, but only one whose source matches the
                            // query end point is appended and analysed; datagrams from other
                            // sources are dropped and the loop waits again.
                            packetCount++;

                            //  Check if an longfinal query is being sent
                            if ((ep.ToString() == remoteEndPoint.ToString()))
                            {
                                //  Extend the buffer for multiple packet handling
                                Array.Resize(ref Response, Response.GetUpperBound(0) + Count + 1);
                                // Resize grows Response by Count, and the copy starts at the old
                                // upper bound, overwriting the previous trailing zero. Example: a
                                // first 20-byte packet turns the 1-byte array into 21 bytes with
                                // data at 0..19; a second 10-byte packet makes it 31 bytes, copied
                                // to 20..29, with a zero left at 30.
                                Array.Copy(RecieveBuffer, 0, Response, Response.GetUpperBound(0) - Count, Count);

                                //  Analyze received bytes
                                switch (this.Protocol)
                                {
                                    case ServerProtocol.GameSpy:
                                        // Each GameSpy packet is checked by itself: its last two
                                        // backslash fields must be "queryid" and an id not seen
                                        // yet, and only then is its text appended to strFinal, so
                                        // a resent packet is not added twice. A packet with no
                                        // backslash makes the Length - 2 index negative, and the
                                        // query fails through the catch.
                                        string strTemp = System.Text.Encoding.ASCII.GetString(RecieveBuffer, 0, Count);
                                        string[] arrTemp = strTemp.Split('\\');
                                        if (arrTemp[arrTemp.Length - 2] == "queryid" & objLastIds.Contains(arrTemp[arrTemp.Length - 1]) == false)
                                        {
                                            objLastIds.Add(arrTemp[arrTemp.Length - 1], arrTemp[arrTemp.Length - 1], null, null);
                                            strFinal = strFinal + strTemp;
                                        }

                                        //  Check if query is finished
                                        if (strTemp.Contains("\\final\\"))
                                        {
                                            //  Return final response
                                            Response = System.Text.Encoding.Default.GetBytes(strFinal);
                                            // From here Response holds the joined text of all
                                            // accepted packets, without the trailing zero byte,
                                            // rather than the raw accumulated buffer.
                                            System.Diagnostics.Trace.Write("Final Part Receieved");
                                            receiving = false;
                                        }
                                        break;
                                    // The byte at index 4 of the accumulated reply decides the
                                    // next step. 'A' is answered by sending a challenge response
                                    // built from that packet for the original QueryType, after
                                    // which Response is reset so the next packet is read on its
                                    // own; any other byte ends the loop. A reply shorter than five
                                    // bytes throws, and the query returns false.
                                    case ServerProtocol.SourceEngine:
                                        //	Source Engine Response;
                                        if (Response[4] == 'A')
                                        {
                                            //	Challenge response request
                                            QuerySocket.SendTo(CreateRequest(ServerRequestType.ChallaengeResponse, QueryType, Response), ep);
                                            Response = new byte[1];
                                        }
                                        else
                                            receiving = false;

                                        break;
                                    // Same round trip for GameSpy3, where a first byte equal to 9
                                    // marks the challenge packet.
                                    case ServerProtocol.GameSpy3:
                                        //  GameSpy3 Response
                                        if (Response[0] == '\x9')
                                        {
                                            //  Challenge response request
                                            QuerySocket.SendTo(this.CreateRequest(ServerRequestType.ChallaengeResponse, QueryType, Response), ep);

                                            Response = new byte[1];
                                        }
                                        else
                                            receiving = false;

                                        break;
                                    // The remaining protocols take the first matching datagram as
                                    // the whole reply.
                                    default:
                                        receiving = false;
                                        break;
                                }
                            }
                        }
                        catch
                        {
                            //  Request has timedout or is not available, or receive buffer is corrupt
                            return false;
                        }
                    }

                    //  Analyze server response
                    //  Nothing available
                    if ((packetCount == 0 | Response == null))
                        return false;

                    // The parser is chosen from the backing protocol field and its return value is
                    // ignored. Protocols not listed, such as CryEngine and Unset, have their
                    // replies received but not parsed, leaving Responses unchanged.
                    try
                    {
                        switch (this.mintServerProtocol)
                        {
                            case ServerProtocol.GameSpy:
                                GameSpyParse(Response, QueryType);
                                break;
                            case ServerProtocol.GameSpy2:
                            case ServerProtocol.GameSpy3:
                                this.GameSpy2Parse(Response);
                                break;
                            case ServerProtocol.SourceEngine:
                                this.SourceEngineParse(Response);
                                break;
                            case ServerProtocol.CallOfDuty:
                            case ServerProtocol.QuakeWorld:
                                this.AnalyzeGenericResponse(Response);
                                break;
                            case ServerProtocol.Doom3:
                                this.Doom3Parse(Response);
                                break;
                            case ServerProtocol.Battlefield2:
                                this.GameSpy2Parse(Response, QueryType);
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A parser exception is only logged and the method still returns true, so
                        // true means a reply was received, not that it was parsed.
                        Console.WriteLine("Failed parsing response : " + ex.Message);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    return false;
                }

                return true;
            }
            catch
            {

            }

            return false;
        }


        //  Determine Ping
        public void DoPing()
        {
            // Sends one ICMP echo with a 1000 ms timeout. On timeout or any other non-success
            // status RoundtripTime is 0, so Ping reads 0 for an unreachable host. A null IpAddress
            // makes Send throw, and nothing here catches it.
            Ping Pinger = new Ping();
            this.Ping = Pinger.Send(this.IpAddress, 1000).RoundtripTime;
        }

        //  Obtain argument for launching gametype
        public string GetArgument()
        {
            return string.Empty;
        }

        //  Determines the correct query protocol for the type of server specified
        public ServerProtocol GetQueryProtocolType(ServerType Server)
        {
            // Pure lookup, with no side effect besides the console message for unmapped types; the
            // ServerType setter calls it. Several types share a protocol, for example Quake2 and
            // Quake3 both use ServerProtocol.CallOfDuty, and some mapped types, such as
            // TeamFortress2, have no entry in GetQueryPort.
            switch (Server)
            {
                //  Quake Protocol
                case ServerType.Quake:
                    return ServerProtocol.QuakeWorld;

                //  Single Order Protocol (Similar To Half-Life 1, But GameName/Type Is First)
                case ServerType.CallOfDuty:
                case ServerType.CallOfDutyUO:
                case ServerType.CallOfDuty2:
                case ServerType.CallOfDuty4:
                case ServerType.Quake2:
                case ServerType.Quake3:
                case ServerType.StarWarsJediKnight:
                    return ServerProtocol.CallOfDuty;

                //  Synchronous Challenge Response Protocol
                case ServerType.Doom3:
                case ServerType.Prey:
                case ServerType.Quake4:
                case ServerType.QuakeWars:
                    return ServerProtocol.Doom3;

                //  GameSpy Response Protocol Type
                case ServerType.Battlefield1942:
                case ServerType.MedalOfHonorAlliedAssault:
                case ServerType.MedalOfHonorBreakThrough:
                case ServerType.MedalOfHonorSpearhead:
                case ServerType.RedOrchestra:
                case ServerType.UnrealTournament:
                case ServerType.UnrealTournament2003:
                case ServerType.UnrealTournament2004:
                    return ServerProtocol.GameSpy;

                //  Seperate Player Info From Server Info Protocol
                case ServerType.AmericasArmy:
                case ServerType.AremedAssault:
                case ServerType.BattlefieldVietnamm:
                case ServerType.GhostReconAdvancedWarFighter:
                case ServerType.GhostReconAdvancedWarFighter2:
                case ServerType.Halo:
                case ServerType.Halo2:
                case ServerType.PainKiller:
                case ServerType.Fear:
                case ServerType.StarWarsBattleFront:
                case ServerType.StarWarsBattleFront2:
                case ServerType.Swat4:
                case ServerType.TribesVengance:
                case ServerType.Vietcong:
                case ServerType.Vietcong2:
                    return ServerProtocol.GameSpy2;

                //  Battlefield 2
                case ServerType.Battlefield2:
                    return ServerProtocol.Battlefield2;


                //  GameSpy Version 3 Response Protocol Type (Has New Packet IDs for Player and Rules Responses)
                case ServerType.Battlefield2142:
                case ServerType.Crysis:
                case ServerType.StalkerShadowOfChernobyl:
                case ServerType.UnrealTournament3:
                    return ServerProtocol.GameSpy3;

                // CryEngine Protocol
                case ServerType.FarCry:
                    return ServerProtocol.CryEngine;

                //  Valve SourceEngine Protocol
                case ServerType.CounterStrikeSource:
                case ServerType.CounterStrike16:
                case ServerType.DayOfDefeat:
                case ServerType.DayOfDefeatSource:
                case ServerType.FortressForever:
                case ServerType.HalfLife:
                case ServerType.HalfLife2:
                case ServerType.HalfLifeTF:
                case ServerType.Insurgency:
                case ServerType.NaturalSelection:
                case ServerType.TeamFortress2:
                    return ServerProtocol.SourceEngine;

                //  Unsupported Protocol
                default:
                    Console.WriteLine("This server does not have any assigned protocol");
                    return ServerProtocol.Unset;
            }
        }

        //  Returns a template of this class
        public static SQServer GetTemplate()
        {
            // Setting ServerType to Unselected runs the setter, which maps it to
            // ServerProtocol.Unset and prints the unassigned-protocol message; every other field
            // keeps its default, including the 1000 ms ResponseTimeout.
            SQServer ServerTemplate = new SQServer();
            ServerTemplate.ServerType = ServerType.Unselected;
            return ServerTemplate;
        }

        //  Query the server and set the values currently in the timer events
        private void mQueryTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            //  Skip the tick while the previous one is still querying
            if (!System.Threading.Monitor.TryEnter(sender))
                return;
            try
            {
                // Same Query, DoPing, SetInfo order as GetInfo, run on a thread-pool thread, so
                // changes to the Players collection are raised on that thread. Since sender is
                // this instance's timer, the lock only keeps ticks of the same server from
                // overlapping.
                Query();
                DoPing();
                SetInfo();
            }
            finally
            {
                // Released in finally, so an exception from any of the three calls cannot leave
                // every later tick skipped.
                System.Threading.Monitor.Exit(sender);
            }
        }
    }
}
