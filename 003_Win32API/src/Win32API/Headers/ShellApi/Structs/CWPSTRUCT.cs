/*
 * Sequential layout of a hooked window message: lParam, wParam, message id and target window;
 * field order must match the native layout.
 */
namespace Win32API.Headers.ShellApi.Structures
{
    using System;
    using System.Runtime.InteropServices;

    // https://docs.microsoft.com/zh-cn/windows/win32/api/winuser/ns-winuser-cwpstruct

    [StructLayout(LayoutKind.Sequential)]
    public struct CWPSTRUCT
    {
        public IntPtr lparam;
        public IntPtr wparam;
        public int message;
        public IntPtr hwnd;
    }
}
