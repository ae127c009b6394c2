/*
 * Sequential layout identifying a notify icon by window and ID or by GUID, with magic and message
 * ints placed before cbSize.
 */
namespace Win32API.Headers.ShellApi.Structures
{
    using System;
    using System.Runtime.InteropServices;

    // https://docs.microsoft.com/en-us/windows/win32/api/shellapi/ns-shellapi-notifyiconidentifier

    [StructLayout(LayoutKind.Sequential)]
    public struct NOTIFYICONIDENTIFIER
    {
        public int dwMagic;
        public int dwMessage;
        public int cbSize;
        public IntPtr hWnd;
        public uint uID;
        public Guid guidItem;
    }
}
