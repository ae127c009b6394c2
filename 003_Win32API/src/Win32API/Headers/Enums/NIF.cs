/*
 * Flags naming which notify-icon data fields are valid; each is one bit, e.g. MESSAGE | ICON | TIP
 * is 0x7.
 */
namespace Win32API.Headers.Shell32.Enumerations
{
    using System;

    [Flags]
    public enum NIF : uint
    {
        NIF_MESSAGE = 0x00000001,
        NIF_ICON = 0x00000002,
        NIF_TIP = 0x00000004,
        NIF_STATE = 0x00000008,
        NIF_INFO = 0x00000010,
        NIF_GUID = 0x00000020,
        NIF_REALTIME = 0x00000040,
        NIF_SHOWTIP = 0x00000080
    }
}
