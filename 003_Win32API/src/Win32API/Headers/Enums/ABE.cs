namespace Win32API.Headers.Shell32.Enumerations
{
    public enum ABE : uint
    {
        ABE_BOTTOM = 0,
        ABE_LEFT = 1,
        ABE_RIGHT = 2,
        ABE_TOP = 3
    }
}
