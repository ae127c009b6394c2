namespace Win32API.Headers.Windows
{
    /// <summary>
    /// File system control codes (winioctl.h).
    /// </summary>
    public enum IOCTLCodesAttributes : uint
    {
        FSCTL_SET_REPARSE_POINT = 0x000900A4,
        FSCTL_GET_REPARSE_POINT = 0x000900A8,
        FSCTL_DELETE_REPARSE_POINT = 0x000900AC,
        FSCTL_SET_SPARSE = 0x000900C4,
    }
}

namespace Win32API.Headers.Windows.Structures
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// A FILETIME: 100-nanosecond intervals since 1601-01-01 UTC.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FILE_TIME
    {
        public uint dwLowDateTime;
        public uint dwHighDateTime;

        public FILE_TIME(long fileTime)
        {
            dwLowDateTime = (uint)(fileTime & 0xFFFFFFFF);
            dwHighDateTime = (uint)(fileTime >> 32);
        }
    }
}
