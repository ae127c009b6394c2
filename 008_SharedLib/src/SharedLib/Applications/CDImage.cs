namespace SharedLib.Applications
{
    using System;

    /// <summary>
    /// A virtual CD image mounted for an executable.
    /// </summary>
    [Serializable]
    public class CDImage : ItemBase
    {
    }
}
