/*
 * Image list size indexes, with LARGE at 0 and JUMBO at 4.
 */
namespace Win32API.Headers.Shell32.Enumerations
{
    public enum SHIL
    {
        SHIL_LARGE = 0,
        SHIL_SMALL = 1,
        SHIL_EXTRALARGE = 2,
        SHIL_SYSSMALL = 3,
        SHIL_JUMBO = 4,
        SHIL_LAST = 5,
    }
}
