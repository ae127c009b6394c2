namespace SharedLib
{
    /// <summary>
    /// Where an executable's run stands, as the client's views show it.
    /// </summary>
    public enum ContextExecutionViewState
    {
        Initial,
        Working,
        Ready,
    }
}
