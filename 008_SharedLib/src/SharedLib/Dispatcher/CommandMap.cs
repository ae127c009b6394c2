namespace SharedLib.Dispatcher
{
    /// <summary>
    /// Command mapper for dispatcher pool
    /// </summary>
    public class CommandMap
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="rcId">original command Id</param>
        /// <param name="rcsId">original command source Id</param>
        /// <param name="rcdId">original command destination Id</param>
        /// <param name="lcId">generated unique command Id</param>
        /// <param name="lcsId">sender dispatcher, this dispatcher (source)</param>
        public CommandMap(int rcId, int rcsId, int rcdId, int lcId, int lcsId)
        {
            CommandId = rcId;
            CommandSourceId = rcsId;
            CommandDestinationId = rcdId;
            LocalCommandId = lcId;
            LocalCommandSourceId = lcsId;
        }

        public int CommandId { get; private set; }
        public int CommandSourceId { get; private set; }
        public int CommandDestinationId { get; private set; }
        public int LocalCommandId { get; private set; }
        public int LocalCommandSourceId { get; private set; }
    }
}
