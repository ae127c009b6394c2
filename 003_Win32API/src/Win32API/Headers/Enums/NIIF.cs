/*
 * Balloon icon choices live in the low four bits under ICON_MASK; NOSOUND at 0x10 combines with
 * any of them.
 */
namespace Win32API.Headers.Shell32.Enumerations
{
    using System;

    [Flags]
    public enum NIIF : uint
    {
        NIIF_NONE = 0x00000000,
        NIIF_INFO = 0x00000001,
        NIIF_WARNING = 0x00000002,
        NIIF_ERROR = 0x00000003,
        NIIF_USER = 0x00000004,
        NIIF_ICON_MASK = 0x0000000F,
        NIIF_NOSOUND = 0x00000010
    }
}
