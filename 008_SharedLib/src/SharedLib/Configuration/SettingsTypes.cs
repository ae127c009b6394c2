namespace SharedLib.Configuration
{
    /// <summary>
    /// What the client machine does after a user logs out.
    /// </summary>
    public enum LogoutAction
    {
        None,
        Reboot,
        TurnOff,
        LogOff
    }

    /// <summary>
    /// Rules by which the client may allocate free disk space.
    /// </summary>
    public enum FreeSpaceAllocations
    {
        All,
        Half,
        Quota
    }

    /// <summary>
    /// How the user is warned that the session time runs out.
    /// </summary>
    public enum TimeLeftWarningType
    {
        Notification,
        Dialog,
        Overlay
    }

    /// <summary>
    /// A drive or folder mapping configured for clients.
    /// </summary>
    public interface IMappingsConfiguration
    {
    }
}
