namespace Win32API.Modules
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    using Win32API.Headers.Shell32.Enumerations;
    using Win32API.Headers.Shlobj.Defenitions;

    /// <summary>
    /// Special and known folder paths.
    /// </summary>
    public static partial class Shell32
    {
        [DllImport("shell32.dll")]
        public static extern void SHFlushSFCache();

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern int SHSetFolderPath(Environment.SpecialFolder csidl, IntPtr hToken, int dwFlags, string pszPath);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern int SHGetFolderPath(IntPtr hwndOwner, Environment.SpecialFolder nFolder, IntPtr hToken, SHGFP dwFlags, StringBuilder pszPath);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern int SHSetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, KF_FLAG dwFlags, IntPtr hToken, string pszPath);

        [DllImport("shell32.dll", EntryPoint = "SHGetKnownFolderPath")]
        private static extern int SHGetKnownFolderPathNative([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, KF_FLAG dwFlags, IntPtr hToken, out IntPtr ppszPath);

        /// <summary>
        /// Gets the path of a known folder; the path the shell allocates is freed here.
        /// </summary>
        public static int SHGetKnownFolderPath(Guid rfid, KF_FLAG dwFlags, IntPtr hToken, out StringBuilder pszPath)
        {
            IntPtr path;
            var result = SHGetKnownFolderPathNative(rfid, dwFlags, hToken, out path);
            pszPath = new StringBuilder(path == IntPtr.Zero ? string.Empty : Marshal.PtrToStringUni(path));
            Marshal.FreeCoTaskMem(path);
            return result;
        }
    }
}
