/*
 * Token elevation query result; a nonzero TokenIsElevated means the token is elevated.
 */
namespace Win32API.Headers
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential)]
    public struct TOKEN_ELEVATION
    {
        public uint TokenIsElevated;
    }
}
