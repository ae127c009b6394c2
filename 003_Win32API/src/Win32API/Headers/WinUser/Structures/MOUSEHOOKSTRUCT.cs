/*
 * Mouse hook event data: cursor point, target window handle and hit-test code.
 */
using System;

namespace Win32API.Headers.WinUser.Structures
{
    public struct MOUSEHOOKSTRUCT
    {
        public POINT pt;
        public IntPtr hWnd;
        public int hitTest;
        public int extra;
    }
}
