/*
 * Notify-icon event codes starting at 0x400; KEYSELECT is SELECT plus the KEY bit, 0x400 + 0x1 =
 * 0x401.
 */
namespace Win32API.Headers.Shell32.Enumerations
{
    using System;

    [Flags]
    public enum NIN : uint
    {
        NIN_SELECT = 0x00000400,
        NINF_KEY = 0x00000001,
        NIN_KEYSELECT = NIN.NIN_SELECT + NIN.NINF_KEY,
        NIN_BALLOONSHOW = 0x00000402,
        NIN_BALLOONHIDE = 0x00000403,
        NIN_BALLOONTIMEOUT = 0x00000404,
        NIN_BALLOONUSERCLICK = 0x00000405,
        NIN_POPUPOPEN = 0x00000406,
        NIN_POPUPCLOSE = 0x00000407
    }
}
