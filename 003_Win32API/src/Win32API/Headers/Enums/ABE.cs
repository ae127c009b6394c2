/*
 * Screen edges an appbar can dock to, as unsigned values 0 to 3.
 */
namespace Win32API.Headers.Shell32.Enumerations
{
    public enum ABE : uint
    {
        ABE_BOTTOM = 3,
        ABE_LEFT = 0,
        ABE_RIGHT = 2,
        ABE_TOP = 1
    }
}
