/*
 * Sequential layouts of appbar message data; the V2 form adds a trailing int to pad it for 64-bit
 * alignment, so its size differs from the first form.
 */
namespace Win32API.Headers.ShellApi.Structures
{
    using System;
    using System.Runtime.InteropServices;

    using Win32API.Headers.Shell32.Enumerations;

    // https://docs.microsoft.com/zh-cn/windows/desktop/api/shellapi/ns-shellapi-_appbardata

    [StructLayout(LayoutKind.Sequential)]
    public struct APPBARDATA
    {
        /// <summary>
        /// Set to the marshalled size of whichever struct is sent, e.g.
        /// Marshal.SizeOf&lt;APPBARDATA&gt;().
        /// </summary>
        public int cbSize;
        public IntPtr hWnd;
        public uint uCallbackMessage;
        public ABE uEdge;
        public RECT rc;
        public IntPtr lParam;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct _APPBARDATAV2
    {
        public int cbSize;
        public IntPtr hWnd;
        public uint uCallbackMessage;
        public ABE uEdge;
        public RECT rc;
        public IntPtr lParam;
        public int dw64BitAlign;
    }
}
