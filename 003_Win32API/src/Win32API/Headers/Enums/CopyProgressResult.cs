/*
 * Values a progress callback returns to continue, cancel, stop or quiet the copy.
 */
namespace Win32API.Headers.Kernel32
{
    public enum CopyProgressResult : uint
    {
        PROGRESS_CONTINUE = 0,
        PROGRESS_CANCEL = 1,
        PROGRESS_STOP = 2,
        PROGRESS_QUIET = 3,
    }
}
