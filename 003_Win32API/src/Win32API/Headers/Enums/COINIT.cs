/*
 * COM initialization options as uint values; multithreaded is zero, so it applies whenever the
 * apartment-threaded bit 0x2 is absent.
 */
namespace Win32API.Headers.Ole2.Enumerations
{
    //
    // Enum COINIT
    //     https://docs.microsoft.com/zh-cn/windows/win32/api/objbase/ne-objbase-coinit
    //

    public enum COINIT : uint
    {
        COINIT_MULTITHREADED = 0x0,

        COINIT_APARTMENTTHREADED = 0x2,

        COINIT_DISABLE_OLE1DDE = 0x4,

        COINIT_SPEED_OVER_MEMORY = 0x8,
    }
}
