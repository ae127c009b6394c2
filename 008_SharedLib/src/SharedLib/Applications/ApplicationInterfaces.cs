namespace SharedLib.Applications
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// How an application can be played.
    /// </summary>
    [Flags]
    public enum ApplicationModes
    {
        Default = 0,
        SinglePlayer = 1,
        Multiplayer = 2,
        Online = 4
    }

    /// <summary>
    /// When a licence of an executable is reserved for the user.
    /// </summary>
    public enum LicenseReservationType
    {
        OnDeployment,
        OnLogin
    }

    public interface IApplicationProfile
    {
        int ID { get; set; }
        string Title { get; set; }
        Guid Guid { get; set; }
    }

    public interface ICategory
    {
        string Name { get; set; }
        int ParentID { get; set; }
    }

    public interface IExecutable
    {
        int ID { get; set; }
        string ExecutablePath { get; set; }
        IDeploymentProfile DefaultDeploymentProfile { get; }
    }

    public interface IDeploymentProfile
    {
        string Name { get; set; }
        string Source { get; set; }
        string Destination { get; set; }
        Guid Guid { get; set; }
    }

    public interface ILicenseProfile
    {
        string Name { get; set; }
        Guid Guid { get; set; }
    }

    public interface IAppProfile
    {
        string Name { get; set; }
        HashSet<int> Profiles { get; set; }
    }
}
