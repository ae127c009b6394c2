/*
 * Share types: the base kind 0 to 3 sits in the low bits, and TEMPORARY and SPECIAL are high bits.
 */
namespace Win32API.Headers
{
    public enum STYPE : uint
    {
        STYPE_DISKTREE = 0x00000000,
        STYPE_PRINTQ = 0x00000001,
        STYPE_DEVICE = 0x00000002,
        STYPE_IPC = 0x00000003,
        STYPE_TEMPORARY = 0x40000000,
        STYPE_SPECIAL = 0x80000000,
    }
}
