/*
 * Keyboard event data read from a low-level hook callback's lParam, with flags typed as LLKHF.
 */
using System;
using Win32API.Headers.WinUser.Enumerations;

namespace Win32API.Headers.WinUser.Structures
{
    public struct KBDLLHOOKSTRUCT
    {
        public uint vkCode;
        public uint scanCode;
        public LLKHF flags;
        public uint time;
        public IntPtr dwExtraInfo;
    }
}
