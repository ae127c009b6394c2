namespace Win32API.Headers.Winternl.Enumerations
{
    public enum DeviceType
    {
        Disk = 0x00000007,
        FileSystem = 0x00000009,
        NamedPipe = 0x00000011,
        Network = 0x00000012,
        Null = 0x00000015,
        Unknown = 0x00000022,
        MountPointManager = 0x0000006d
    }

    public enum DeviceControlMethod
    {
        Buffered = 0,
        InDirect = 1,
        OutDirect = 2,
        Neither = 3
    }

    public enum DeviceControlAccess
    {
        Any = 0,
        Read = 1,
        Write = 2
    }
}
