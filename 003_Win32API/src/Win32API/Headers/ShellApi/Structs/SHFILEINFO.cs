namespace Win32API.Headers.ShellApi.Structures
{
    using System;
    using System.Runtime.InteropServices;

    // https://docs.microsoft.com/en-us/windows/win32/api/shellapi/ns-shellapi-shfileinfow

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct SHFILEINFO
    {
        public IntPtr hIcon;
        public int iIcon;
        public uint dwAttributes;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string szTypeName;
    }
}
