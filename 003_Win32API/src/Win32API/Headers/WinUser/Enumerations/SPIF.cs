/*
 * Flags that can be OR-combined; SPIF_SENDCHANGE is an alias sharing SPIF_SENDWININICHANGE's
 * value.
 */
namespace Win32API.Headers.WinUser.Enumerations
{
    public enum SPIF
    {
        SPIF_UPDATEINIFILE = 0x01,
        SPIF_SENDWININICHANGE = 0x02,
        SPIF_SENDCHANGE = 0x02,
    }
}
