namespace ServerQueryLib
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// A queried game server.
    /// </summary>
    public interface ISQServer
    {
        string Hostname { get; set; }
        int QueryPort { get; set; }
        ServerType ServerType { get; set; }
        string GameServerName { get; set; }
        string MapName { get; set; }
        ObservableCollection<Player> Players { get; set; }
        long Ping { get; set; }
        void GetInfo();
    }
}
