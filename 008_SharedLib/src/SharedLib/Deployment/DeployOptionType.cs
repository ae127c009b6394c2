namespace SharedLib.Deployment
{
    using System;

    [Flags]
    public enum DeployOptionType
    {
        None = 0,
        DirectAccess = 1,
        CleanOutDestination = 2,
        IgnoreCleanUp = 4,
        RepairDeploy = 8,
        Recursive = 16
    }
}
