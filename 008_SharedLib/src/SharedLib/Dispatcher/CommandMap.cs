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
        /// <param name="commandId">original command Id</param>
        /// <param name="commandSourceId">original command source Id</param>
        /// <param name="commandDestinationId">original command destination Id</param>
        /// <param name="localCommandId">generated unique command Id</param>
        /// <param name="localCommandSourceId">sender dispatcher, this dispatcher (source)</param>
        public CommandMap(int commandId, int commandSourceId, int commandDestinationId, int localCommandId, int localCommandSourceId)
        {
            CommandId = commandId;
            CommandSourceId = commandSourceId;
            CommandDestinationId = commandDestinationId;
            LocalCommandId = localCommandId;
            LocalCommandSourceId = localCommandSourceId;
        }

        public int CommandId { get; private set; }
        public int CommandSourceId { get; private set; }
        public int CommandDestinationId { get; private set; }
        public int LocalCommandId { get; private set; }
        public int LocalCommandSourceId { get; private set; }
    }
}
