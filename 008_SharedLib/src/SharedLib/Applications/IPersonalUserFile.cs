using System;

namespace SharedLib.Applications
{
    public enum PersonalUserFileType
    {
        Path,
        Registry,
    }

    public interface IPersonalUserFile
    {
        string Name { get; }
        string SourcePath { get; }
        PersonalUserFileType Type { get; }
        Guid Guid { get; }
    }
}
