/*
 * Implicitly numbered tray message kinds, 0 to 3 in declaration order; reordering changes their
 * values.
 */
namespace Win32API.Headers.Shell32.Enumerations
{
    public enum TRAY_MESSAGE
    {
        APPBAR_MESSAGE,
        TRAY_MESSAGE,
        TRAY_INPROC_LOAD,
        ICONIDENTIFIER_MESSAGE
    }
}
