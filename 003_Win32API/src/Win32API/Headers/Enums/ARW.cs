/*
 * Minimized-window arrangement values: the low two bits pick the starting corner, and higher bits
 * set direction or hiding.
 */
namespace Win32API.Headers.Shell32.Enumerations
{
    using System;

    [Flags]
    public enum ARW
    {
        ARW_BOTTOMLEFT = 0,
        ARW_BOTTOMRIGHT = 0x1,
        ARW_TOPLEFT = 0x2,
        ARW_TOPRIGHT = 0x3,
        ARW_LEFT = ARW.ARW_BOTTOMLEFT,
        ARW_RIGHT = ARW.ARW_BOTTOMLEFT,
        ARW_UP = 0x4,
        ARW_DOWN = 0x4,
        ARW_HIDE = 0x8,
    }
}
