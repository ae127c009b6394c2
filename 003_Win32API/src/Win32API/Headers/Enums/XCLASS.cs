/*
 * Transaction class values; masking with 0xFC00 keeps the class, e.g. 0x4000 stays 0x4000.
 */
namespace Win32API.Headers
{
    public enum XCLASS : uint
    {
        XCLASS_MASK = 0xFC00,
        XCLASS_BOOL = 0x1000,
        XCLASS_DATA = 0x2000,
        XCLASS_FLAGS = 0x4000,
        XCLASS_NOTIFICATION = 0x8000,
    }
}
