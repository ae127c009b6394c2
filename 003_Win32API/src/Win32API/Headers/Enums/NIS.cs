/*
 * Notify-icon state bits: hidden is 0x1 and shared icon is 0x2.
 */
namespace Win32API.Headers.Shell32.Enumerations
{
    public enum NIS
    {
        NIS_HIDDEN = 0x00000001,
        NIS_SHAREDICON = 0x00000002
    }
}
