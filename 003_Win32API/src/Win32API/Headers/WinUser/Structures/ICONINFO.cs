/*
 * Describes an icon or cursor: hotspot and mask and color bitmaps; fIcon marshals as a four-byte
 * BOOL.
 */
using System;

namespace Win32API.Headers.WinUser.Structures
{
    public struct ICONINFO
    {
        public bool fIcon;
        public int xHotspot;
        public int yHotspot;
        public IntPtr hbmMask;
        public IntPtr hbmColor;
    }
}
