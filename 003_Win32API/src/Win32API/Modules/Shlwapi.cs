namespace Win32API.Modules
{
    using System.Runtime.InteropServices;
    using System.Security;

    /// <summary>
    /// Path checks of the shell light-weight utility library.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public static class Shlwapi
    {
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PathIsUNC(string pszPath);

        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PathIsUNCServer(string pszPath);

        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PathIsUNCServerShare(string pszPath);

        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PathIsRoot(string pszPath);
    }
}
