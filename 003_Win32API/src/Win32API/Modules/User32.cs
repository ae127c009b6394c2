namespace Win32API.Modules
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security;

    using Win32API.Headers;

    [SuppressUnmanagedCodeSecurity]
    public static partial class User32
    {
        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DestroyIcon(IntPtr hIcon);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);
    }
}
