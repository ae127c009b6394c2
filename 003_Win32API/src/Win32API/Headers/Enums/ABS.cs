/*
 * Appbar state values; the two low bits combine autohide and always-on-top.
 */
namespace Win32API.Headers.Shell32.Enumerations
{
    public enum ABS
    {
        ABS_MANUAL = 0,
        ABS_AUTOHIDE = 1,
        ABS_ALWAYSONTOP = 2,
        ABS_AUTOHIDEANDONTOP = 3, // ABS_AUTOHIDE | ABS_ALWAYSONTOP
    }
}
