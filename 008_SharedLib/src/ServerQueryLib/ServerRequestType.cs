namespace ServerQueryLib
{
    /// <summary>
    /// Kinds of query packets sent to a game server.
    /// </summary>
    public enum ServerRequestType
    {
        DefaultRequest,
        Status,
        Info,
        Players,
        Rules,
        Team,
        Basic,
        Echo,
        Ping,
        Challenge,
        ChallaengeResponse
    }
}
