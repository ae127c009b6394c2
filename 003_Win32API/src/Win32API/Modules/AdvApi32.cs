namespace Win32API.Modules
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security;

    using Win32API.Headers.Winbase;

    [SuppressUnmanagedCodeSecurity]
    public static partial class AdvApi32
    {
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword,
            Defenitions.LOGON_TYPE dwLogonType, Defenitions.LOGON_PROVIDER dwLogonProvider, out IntPtr phToken);
    }
}
