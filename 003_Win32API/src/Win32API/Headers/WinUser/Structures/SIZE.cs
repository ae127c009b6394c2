/*
 * Width and height pair, cx and cy, as signed 32-bit integers.
 */
namespace Win32API.Headers.WinUser.Structures
{
    public struct SIZE
    {
        public int cx;
        public int cy;
    }
}
