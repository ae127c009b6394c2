/*
 * Sequential layout for invoking a shell context-menu command, carrying both ANSI and wide copies
 * of the verb, parameters, directory and title.
 */
namespace Win32API.Headers.ShellApi.Structures
{
    using System;
    using System.Runtime.InteropServices;

    using Win32API.Headers.Shell32.Enumerations;

    // https://docs.microsoft.com/zh-cn/windows/win32/api/shlobj_core/ns-shlobj_core-cminvokecommandinfoex

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct CMINVOKECOMMANDINFOEX
    {
        public int cbSize;
        public CMIC fMask;
        public IntPtr hwnd;
        /// <summary>
        /// Raw pointer, so the caller supplies the verb value directly.
        /// </summary>
        public IntPtr lpVerb;
        /// <summary>
        /// Explicit LPStr overrides the struct's Unicode CharSet, so these three strings marshal as
        /// ANSI while the W fields marshal as UTF-16.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public string lpParameters;
        [MarshalAs(UnmanagedType.LPStr)]
        public string lpDirectory;
        public SW nShow;
        public int dwHotKey;
        public IntPtr hIcon;
        [MarshalAs(UnmanagedType.LPStr)]
        public string lpTitle;
        public IntPtr lpVerbW;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string lpParametersW;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string lpDirectoryW;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string lpTitleW;
        public POINT ptInvoke;
    }
}
