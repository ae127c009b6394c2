/*
 * Transaction type modifier bits 0x2, 0x4 and 0x8, combinable with OR.
 */
namespace Win32API.Headers
{
    public enum XTYPF : uint
    {
        XTYPF_NOBLOCK = 0x0002,
        XTYPF_NODATA = 0x0004,
        XTYPF_ACKREQ = 0x0008,
    }
}
