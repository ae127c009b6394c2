namespace SharedLib
{
    /// <summary>
    /// Window state in which an executable is started.
    /// </summary>
    public enum RunMode
    {
        Normal,
        Maximixed,
        Minimized,
        Hidden
    }
}
