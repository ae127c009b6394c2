/*
 * Console control signal codes passed to a handler, numbered 0, 1, 2, 5 and 6.
 */
namespace Win32API.Headers.Kernel32
{
    public enum ControlSignalType : uint
    {
        CTRL_C_EVENT = 0,
        CTRL_BREAK_EVENT = 1,
        CTRL_CLOSE_EVENT = 2,
        CTRL_LOGOFF_EVENT = 5,
        CTRL_SHUTDOWN_EVENT = 6
    }
}
