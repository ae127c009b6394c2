namespace SharedLib.Management
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// User details that a user group requires.
    /// </summary>
    [Flags]
    public enum UserInfoTypes
    {
        None = 0,
        FirstName = 1,
        LastName = 2,
        BirthDate = 4,
        Address = 8,
        Email = 16,
        Phone = 32
    }

    /// <summary>
    /// Host settings that a user group overrides.
    /// </summary>
    [Flags]
    public enum GroupOverrides
    {
        None = 0,
        ApplicationProfile = 1,
        SecurityProfile = 2,
        Skin = 4,
        Shell = 8
    }

    public interface IHostGroup
    {
        string Name { get; set; }
        int ApplicationProfileId { get; set; }
        int SecurityProfileId { get; set; }
        string SkinName { get; set; }
        bool ShellEnabled { get; set; }
    }

    public interface IUserGroup
    {
        string Name { get; set; }
        string Description { get; set; }
        int ApplicationProfileId { get; set; }
        int SecurityProfileId { get; set; }
        UserInfoTypes RequiredUserInfo { get; set; }
        bool DisablePersonalStorage { get; set; }
        GroupOverrides Overrides { get; set; }
    }

    public interface IRestriction
    {
    }

    public interface ISecurityPolicy
    {
    }

    public interface ISecurityProfile
    {
        string Name { get; set; }
        int DisabledDrives { get; set; }
        List<IRestriction> Restrictions { get; set; }
        List<ISecurityPolicy> Policies { get; set; }
    }
}
