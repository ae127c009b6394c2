/*
 * Cursor state record; cbSize must hold the structure's size before use.
 */
using System;

namespace Win32API.Headers.WinUser.Structures
{
    public struct CURSORINFO
    {
        public int cbSize;
        public int flags;
        public IntPtr hCursor;
        public POINT ptScreenPos;
    }
}
