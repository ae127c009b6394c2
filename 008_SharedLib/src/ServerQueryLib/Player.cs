namespace ServerQueryLib
{
    /// <summary>
    /// A player reported by a game server query.
    /// </summary>
    public class Player
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public int Frags { get; set; }
        public string Time { get; set; }
        public int Ping { get; set; }
        public int Rate { get; set; }
        public int Deaths { get; set; }
        public string ExtraInfo { get; set; }
        public string PunkBusterGUID { get; set; }
        public int Rank { get; set; }
        public int Score { get; set; }
        public int Team { get; set; }
        public string TeamName { get; set; }
    }
}
