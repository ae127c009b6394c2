using System;

namespace CyClone
{
    /// <summary>
    /// What a scan collects and what a comparison found different. Names of older versions that mean the same
    /// level share its bit; Equal (no difference) is 0.
    /// </summary>
    [Flags]
    public enum FileInfoLevel : uint
    {
        None = 0,
        Equal = 0,
        Missing = 1 << 0,
        MissingInfo = Missing,
        LEVEL_EXISTS = Missing,
        Length = 1 << 1,
        Size = Length,
        LEVEL_SIZE = Length,
        fid_Size = Length,
        Modified = 1 << 2,
        LEVEL_LASTWRITETIME = Modified,
        TimeLastAccess = 1 << 3,
        LEVEL_LASTACCESSTIME = TimeLastAccess,
        TimeCreated = 1 << 4,
        LEVEL_CREATIONTIME = TimeCreated,
        Attributes = 1 << 5,
        FileAttributes = Attributes,
        LEVEL_ATTRIBUTES = Attributes,
        FileTimes = Modified | TimeLastAccess | TimeCreated,
        FullPath = 1 << 6,
        Name = 1 << 7,
        DirectoryNames = 1 << 8,
        Folders = DirectoryNames,
        FileNames = 1 << 9,
        Files = FileNames,
        Recurse = 1 << 10,
        Extras = 1 << 11,
        MD5Hash = 1 << 12,
        HashTable = 1 << 13,
        HashTableDifference = 1 << 14,
        HashTableDifferenceOnly = 1 << 15,
        User = 1 << 16,
        hid_Simple = FullPath | Name | DirectoryNames | FileNames,
        UntilDirAttrs = hid_Simple | Attributes,
        fid_Default = FileAttributes | FileTimes | FullPath | Name | DirectoryNames | FileNames,
        MixdOpt = fid_Default | Size | Missing,
    }

    public enum HashType
    {
        None,
        Adler32,
        CRC32,
        MD5_0,
    }
}
