/*
 * Window activation states; WA_INACTIVE is zero and both active states are nonzero.
 */
namespace Win32API.Headers.WinUser.Enumerations
{
    public enum WA
    {
        WA_INACTIVE = 0,

        WA_ACTIVE = 1,
        WA_CLICKACTIVE = 2
    }
}
