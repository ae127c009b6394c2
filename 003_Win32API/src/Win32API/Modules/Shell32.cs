namespace Win32API.Modules
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security;

    using Win32API.Headers.ShellApi.Structures;

    [SuppressUnmanagedCodeSecurity]
    public static partial class Shell32
    {
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);
    }
}
