/*
 * Sequential layout for minimized-window metrics: width, horizontal and vertical gaps, and an ARW
 * arrangement; cbSize must hold the struct's marshalled size.
 */
namespace Win32API.Headers.ShellApi.Structures
{
    using System.Runtime.InteropServices;

    using Win32API.Headers.Shell32.Enumerations;

    // https://docs.microsoft.com/zh-cn/windows/win32/api/winuser/ns-winuser-minimizedmetrics

    [StructLayout(LayoutKind.Sequential)]
    public struct MINIMIZEDMETRICS
    {
        public uint cbSize;
        public int iWidth;
        public int iHorzGap;
        public int iVertGap;
        public ARW iArrange;
    }
}
